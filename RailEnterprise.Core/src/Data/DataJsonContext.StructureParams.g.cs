namespace RailEnterprise.Core.Data
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Immutable;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Globalization;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Provides metadata and configuration for source-generated JSON serialization of the specified types.
    /// </summary>
    /// <remarks>Use this context to enable efficient, AOT-compatible JSON serialization and deserialization
    /// for the included types. This class is typically used by the System.Text.Json source generator and should not
    /// require modification. The generated context improves startup performance and reduces runtime allocations and
    /// can be used in scenarios where reflection-based serialization is not available.</remarks>
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        UseStringEnumConverter = true,
        ReadCommentHandling = JsonCommentHandling.Disallow,
        AllowTrailingCommas = false,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        NumberHandling = JsonNumberHandling.Strict,
        WriteIndented = true)]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.GoodsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.IndustriesFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.VehiclesFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.ErasFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.TiersFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.BalanceFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.DifficultyFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.ConstructionFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.MaintenanceFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.AiFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.ContractsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.RegionsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.DifficultyDef))]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.15.2326")]
    public sealed partial class DataJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void StockMarketBalanceSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.StockMarketBalance? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_shares, value.Shares);
            writer.WriteNumber(PropName_earningsMultiple, value.EarningsMultiple);
            writer.WriteNumber(PropName_sentimentMin, value.SentimentMin);
            writer.WriteNumber(PropName_sentimentMax, value.SentimentMax);
            writer.WriteNumber(PropName_spread, value.Spread);
            writer.WriteNumber(PropName_ipoMaxShare, value.IpoMaxShare);
            writer.WriteNumber(PropName_controlShare, value.ControlShare);
            writer.WriteNumber(PropName_mergeAfterDays, value.MergeAfterDays);
            writer.WriteNumber(PropName_bidPremiumMin, value.BidPremiumMin);
            writer.WriteNumber(PropName_bidPremiumMax, value.BidPremiumMax);
            writer.WriteNumber(PropName_bidDurationDays, value.BidDurationDays);
            writer.WriteNumber(PropName_ransomShare, value.RansomShare);
            writer.WriteNumber(PropName_receivershipDividend, value.ReceivershipDividend);
            writer.WriteNumber(PropName_sentimentEarningsWeight, value.SentimentEarningsWeight);
            writer.WriteNumber(PropName_sentimentCycleWeight, value.SentimentCycleWeight);
            writer.WriteNumber(PropName_sentimentDividendWeight, value.SentimentDividendWeight);
            writer.WriteNumber(PropName_sentimentSmoothingDays, value.SentimentSmoothingDays);
            writer.WriteNumber(PropName_extraDividendSentimentBoost, value.ExtraDividendSentimentBoost);
            writer.WriteNumber(PropName_extraDividendDecayDays, value.ExtraDividendDecayDays);
            writer.WriteNumber(PropName_aiFloatAtStart, value.AiFloatAtStart);
            writer.WriteNumber(PropName_tenderDailyShare, value.TenderDailyShare);
            writer.WriteNumber(PropName_extraDividendCashShare, value.ExtraDividendCashShare);
            writer.WriteNumber(PropName_whiteKnightPremium, value.WhiteKnightPremium);
            writer.WriteNumber(PropName_ransomPremium, value.RansomPremium);
            writer.WriteNumber(PropName_maxDailyTradeShare, value.MaxDailyTradeShare);
            writer.WriteNumber(PropName_secondaryMaxFloat, value.SecondaryMaxFloat);
            writer.WriteNumber(PropName_priceHistoryMonths, value.PriceHistoryMonths);
            writer.WriteNumber(PropName_auctionDays, value.AuctionDays);
            writer.WriteNumber(PropName_auctionMinBookShare, value.AuctionMinBookShare);
            writer.WriteNumber(PropName_concentrationThreshold, value.ConcentrationThreshold);
            writer.WriteNumber(PropName_newCompetitorCooldownYears, value.NewCompetitorCooldownYears);
            writer.WriteNumber(PropName_maxCompanies, value.MaxCompanies);
            writer.WriteNumber(PropName_historyYears, value.HistoryYears);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] StockMarketBalanceCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Shares",
                ParameterType = typeof(int),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "EarningsMultiple",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SentimentMin",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SentimentMax",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Spread",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "IpoMaxShare",
                ParameterType = typeof(double),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ControlShare",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MergeAfterDays",
                ParameterType = typeof(int),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BidPremiumMin",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BidPremiumMax",
                ParameterType = typeof(double),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BidDurationDays",
                ParameterType = typeof(int),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RansomShare",
                ParameterType = typeof(double),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ReceivershipDividend",
                ParameterType = typeof(double),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SentimentEarningsWeight",
                ParameterType = typeof(double),
                Position = 13,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SentimentCycleWeight",
                ParameterType = typeof(double),
                Position = 14,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SentimentDividendWeight",
                ParameterType = typeof(double),
                Position = 15,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SentimentSmoothingDays",
                ParameterType = typeof(int),
                Position = 16,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ExtraDividendSentimentBoost",
                ParameterType = typeof(double),
                Position = 17,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ExtraDividendDecayDays",
                ParameterType = typeof(int),
                Position = 18,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AiFloatAtStart",
                ParameterType = typeof(double),
                Position = 19,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TenderDailyShare",
                ParameterType = typeof(double),
                Position = 20,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ExtraDividendCashShare",
                ParameterType = typeof(double),
                Position = 21,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "WhiteKnightPremium",
                ParameterType = typeof(double),
                Position = 22,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RansomPremium",
                ParameterType = typeof(double),
                Position = 23,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxDailyTradeShare",
                ParameterType = typeof(double),
                Position = 24,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SecondaryMaxFloat",
                ParameterType = typeof(double),
                Position = 25,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PriceHistoryMonths",
                ParameterType = typeof(int),
                Position = 26,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AuctionDays",
                ParameterType = typeof(int),
                Position = 27,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AuctionMinBookShare",
                ParameterType = typeof(double),
                Position = 28,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ConcentrationThreshold",
                ParameterType = typeof(double),
                Position = 29,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "NewCompetitorCooldownYears",
                ParameterType = typeof(int),
                Position = 30,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxCompanies",
                ParameterType = typeof(int),
                Position = 31,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HistoryYears",
                ParameterType = typeof(int),
                Position = 32,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Gets the JSON type information for the <see cref="global::RailEnterprise.Core.Data.StructureParams"/> type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.StructureParams> StructureParams => _StructureParams ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.StructureParams>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.StructureParams));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.StructureParams> Create_StructureParams(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.StructureParams>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.StructureParams> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.StructureParams>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.StructureParams(){ InspectionCostShare = (double)args[0], InspectionIntervalDays = (int)args[1], RenewalYears = (int)args[2], MissedInspectionWearPerDay = (double)args[3], SpeedLimitBelow = (double)args[4], SpeedLimitFactor = (double)args[5], CloseBelow = (double)args[6], ClosedSpeedFactor = (double)args[7], AgingYearsToZero = (double)args[8] },
                    PropertyMetadataInitializer = _ => StructureParamsPropInit(options),
                    ConstructorParameterMetadataInitializer = static () => StructureParamsCtorParamInit(),
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = StructureParamsSerializeHandler
                };

                var propInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.StructureParams>(options, objectInfo);
                propInfo.NumberHandling = null;
                jsonTypeInfo = propInfo;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] StructureParamsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).InspectionCostShare,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InspectionCostShare",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("InspectionCostShare", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info0);
            property0.IsRequired = true;
            properties[0] = property0;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).InspectionIntervalDays,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InspectionIntervalDays",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("InspectionIntervalDays", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);
            property1.IsRequired = true;
            properties[1] = property1;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).RenewalYears,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RenewalYears",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("RenewalYears", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property2 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info2);
            property2.IsRequired = true;
            properties[2] = property2;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).MissedInspectionWearPerDay,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MissedInspectionWearPerDay",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("MissedInspectionWearPerDay", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property3 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info3);
            property3.IsRequired = true;
            properties[3] = property3;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).SpeedLimitBelow,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SpeedLimitBelow",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("SpeedLimitBelow", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property4 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info4);
            property4.IsRequired = true;
            properties[4] = property4;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).SpeedLimitFactor,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SpeedLimitFactor",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("SpeedLimitFactor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property5 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info5);
            property5.IsRequired = true;
            properties[5] = property5;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).CloseBelow,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CloseBelow",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("CloseBelow", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property6 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info6);
            property6.IsRequired = true;
            properties[6] = property6;

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).ClosedSpeedFactor,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ClosedSpeedFactor",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("ClosedSpeedFactor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property7 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info7);
            property7.IsRequired = true;
            properties[7] = property7;

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.StructureParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.StructureParams)obj).AgingYearsToZero,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AgingYearsToZero",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.StructureParams).GetProperty("AgingYearsToZero", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            var property8 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info8);
            property8.IsRequired = true;
            properties[8] = property8;

            return properties;
        }

        private void StructureParamsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.StructureParams? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_inspectionCostShare, value.InspectionCostShare);
            writer.WriteNumber(PropName_inspectionIntervalDays, value.InspectionIntervalDays);
            writer.WriteNumber(PropName_renewalYears, value.RenewalYears);
            writer.WriteNumber(PropName_missedInspectionWearPerDay, value.MissedInspectionWearPerDay);
            writer.WriteNumber(PropName_speedLimitBelow, value.SpeedLimitBelow);
            writer.WriteNumber(PropName_speedLimitFactor, value.SpeedLimitFactor);
            writer.WriteNumber(PropName_closeBelow, value.CloseBelow);
            writer.WriteNumber(PropName_closedSpeedFactor, value.ClosedSpeedFactor);
            writer.WriteNumber(PropName_agingYearsToZero, value.AgingYearsToZero);
            writer.WriteEndObject();
        }
    }
}
