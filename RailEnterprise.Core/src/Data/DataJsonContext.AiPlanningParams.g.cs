#pragma warning disable CS0618 // Some JsonSerializerOptions members marked as obsolete are guaranteed to be ignored by the serializer.

namespace RailEnterprise.Core.Data
{
    public sealed partial class DataJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void AiPlanningParamsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.AiPlanningParams? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_intervalDays, value.IntervalDays);
            writer.WriteNumber(PropName_maxCandidates, value.MaxCandidates);
            writer.WriteNumber(PropName_maxProjectsPerMonth, value.MaxProjectsPerMonth);
            writer.WriteNumber(PropName_candidateMaxDistanceKm, value.CandidateMaxDistanceKm);
            writer.WriteNumber(PropName_candidateMinDistanceKm, value.CandidateMinDistanceKm);
            writer.WriteNumber(PropName_pathSlopePenalty, value.PathSlopePenalty);
            writer.WriteNumber(PropName_pathWaterPenalty, value.PathWaterPenalty);
            writer.WriteNumber(PropName_steepPenalty, value.SteepPenalty);
            writer.WriteNumber(PropName_steepGradeFactor, value.SteepGradeFactor);
            writer.WriteNumber(PropName_pathMarginRetryKm, value.PathMarginRetryKm);
            writer.WriteNumber(PropName_trainsPerLine, value.TrainsPerLine);
            writer.WriteNumber(PropName_wagonsPerTrain, value.WagonsPerTrain);
            writer.WriteNumber(PropName_cashReserveMonths, value.CashReserveMonths);
            writer.WriteNumber(PropName_revenueHorizonYears, value.RevenueHorizonYears);
            writer.WriteNumber(PropName_maxRejectedShare, value.MaxRejectedShare);
            writer.WriteNumber(PropName_maxConcurrentProjects, value.MaxConcurrentProjects);
            writer.WriteNumber(PropName_evaluateTop, value.EvaluateTop);
            writer.WriteNumber(PropName_pathMarginKm, value.PathMarginKm);
            writer.WriteNumber(PropName_simplifyToleranceM, value.SimplifyToleranceM);
            writer.WritePropertyName(PropName_stationOffsetsM);
            DoubleArraySerializeHandler(writer, value.StationOffsetsM);
            writer.WriteNumber(PropName_depotOffsetM, value.DepotOffsetM);
            writer.WriteNumber(PropName_platforms, value.Platforms);
            writer.WriteNumber(PropName_hubPlatforms, value.HubPlatforms);
            writer.WriteNumber(PropName_assumedEfficiency, value.AssumedEfficiency);
            writer.WriteNumber(PropName_speedFactor, value.SpeedFactor);
            writer.WriteNumber(PropName_dwellMinutes, value.DwellMinutes);
            writer.WriteNumber(PropName_maintenanceCostShare, value.MaintenanceCostShare);
            writer.WriteNumber(PropName_trackUpkeepPerKmPerYear, value.TrackUpkeepPerKmPerYear);
            writer.WriteNumber(PropName_maxTrainsPerLine, value.MaxTrainsPerLine);
            writer.WriteNumber(PropName_addTrainWaitingTrips, value.AddTrainWaitingTrips);
            writer.WriteNumber(PropName_minCommuters, value.MinCommuters);
            writer.WriteNumber(PropName_commuterCoverage, value.CommuterCoverage);
            writer.WriteNumber(PropName_hubShare, value.HubShare);
            writer.WriteNumber(PropName_noPartsFactor, value.NoPartsFactor);
            writer.WriteNumber(PropName_townBonus, value.TownBonus);
            writer.WriteNumber(PropName_townRoiFactor, value.TownRoiFactor);
            writer.WriteNumber(PropName_repayCashMonths, value.RepayCashMonths);
            writer.WriteNumber(PropName_planningDaySpacing, value.PlanningDaySpacing);
            writer.WriteNumber(PropName_failedMemory, value.FailedMemory);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AiPlanningParamsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "IntervalDays",
                ParameterType = typeof(int),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxCandidates",
                ParameterType = typeof(int),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxProjectsPerMonth",
                ParameterType = typeof(int),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "CandidateMaxDistanceKm",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "CandidateMinDistanceKm",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PathSlopePenalty",
                ParameterType = typeof(double),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PathWaterPenalty",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SteepPenalty",
                ParameterType = typeof(double),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SteepGradeFactor",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PathMarginRetryKm",
                ParameterType = typeof(double),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TrainsPerLine",
                ParameterType = typeof(int),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "WagonsPerTrain",
                ParameterType = typeof(int),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "CashReserveMonths",
                ParameterType = typeof(double),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RevenueHorizonYears",
                ParameterType = typeof(double),
                Position = 13,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxRejectedShare",
                ParameterType = typeof(double),
                Position = 14,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxConcurrentProjects",
                ParameterType = typeof(int),
                Position = 15,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "EvaluateTop",
                ParameterType = typeof(int),
                Position = 16,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PathMarginKm",
                ParameterType = typeof(double),
                Position = 17,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SimplifyToleranceM",
                ParameterType = typeof(double),
                Position = 18,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "StationOffsetsM",
                ParameterType = typeof(double[]),
                Position = 19,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DepotOffsetM",
                ParameterType = typeof(double),
                Position = 20,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Platforms",
                ParameterType = typeof(int),
                Position = 21,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HubPlatforms",
                ParameterType = typeof(int),
                Position = 22,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AssumedEfficiency",
                ParameterType = typeof(double),
                Position = 23,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SpeedFactor",
                ParameterType = typeof(double),
                Position = 24,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DwellMinutes",
                ParameterType = typeof(double),
                Position = 25,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaintenanceCostShare",
                ParameterType = typeof(double),
                Position = 26,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TrackUpkeepPerKmPerYear",
                ParameterType = typeof(long),
                Position = 27,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxTrainsPerLine",
                ParameterType = typeof(int),
                Position = 28,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AddTrainWaitingTrips",
                ParameterType = typeof(double),
                Position = 29,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MinCommuters",
                ParameterType = typeof(int),
                Position = 30,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "CommuterCoverage",
                ParameterType = typeof(double),
                Position = 31,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HubShare",
                ParameterType = typeof(double),
                Position = 32,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "NoPartsFactor",
                ParameterType = typeof(double),
                Position = 33,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TownBonus",
                ParameterType = typeof(double),
                Position = 34,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TownRoiFactor",
                ParameterType = typeof(double),
                Position = 35,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RepayCashMonths",
                ParameterType = typeof(double),
                Position = 36,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PlanningDaySpacing",
                ParameterType = typeof(int),
                Position = 37,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "FailedMemory",
                ParameterType = typeof(int),
                Position = 38,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.BalanceFile> BalanceFile
        {
            get => _BalanceFile ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.BalanceFile>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.BalanceFile));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.BalanceFile> Create_BalanceFile(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.BalanceFile>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.BalanceFile> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.BalanceFile>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.BalanceFile() { Schema = (string)args[0], Version = (int)args[1], Time = (global::RailEnterprise.Core.Data.TimeBalance)args[2], Map = (global::RailEnterprise.Core.Data.MapBalance)args[3], Market = (global::RailEnterprise.Core.Data.MarketBalance)args[4], LocalPrice = (global::RailEnterprise.Core.Data.LocalPriceBalance)args[5], Industry = (global::RailEnterprise.Core.Data.IndustryBalance)args[6], Growth = (global::RailEnterprise.Core.Data.GrowthBalance)args[7], Town = (global::RailEnterprise.Core.Data.TownBalance)args[8], Migration = (global::RailEnterprise.Core.Data.MigrationBalance)args[9], Employment = (global::RailEnterprise.Core.Data.EmploymentBalance)args[10], LocalTransport = (global::RailEnterprise.Core.Data.LocalTransportBalance)args[11], Hubs = (global::RailEnterprise.Core.Data.HubsBalance)args[12], Tariffs = (global::RailEnterprise.Core.Data.TariffBalance)args[13], Finance = (global::RailEnterprise.Core.Data.FinanceBalance)args[14], StockMarket = (global::RailEnterprise.Core.Data.StockMarketBalance)args[15], IndustryMaintenance = (global::RailEnterprise.Core.Data.IndustryMaintenanceBalance)args[16] },
                    PropertyMetadataInitializer = _ => BalanceFilePropInit(options),
                    ConstructorParameterMetadataInitializer = BalanceFileCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.BalanceFile).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null)!,
                    SerializeHandler = BalanceFileSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.BalanceFile>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0618
