#pragma warning disable CS8618 // Non-nullable field is uninitialized.
#pragma warning disable CS8601 // Possible null reference assignment.
#pragma warning disable CS8603 // Possible null reference return.
#pragma warning disable CS8604 // Possible null reference argument for parameter.
#pragma warning disable CA1507 // Use nameof to express symbol names
#pragma warning disable CA1869 // Avoid creating a new `JsonSerializerOptions` instance for every serialization operation.

namespace RailEnterprise.Core.Data
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::RailEnterprise.Core.Data;

    public sealed partial class DataJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::RailEnterprise.Core.Data.FinanceBalance> Create_FinanceBalance(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.FinanceBalance>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.FinanceBalance> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::RailEnterprise.Core.Data.FinanceBalance> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.FinanceBalance { RatingSpreads = (Dictionary<string, double>)args[0], RatingByScore = (double[])args[1], ProfitMarginWeight = (double)args[2], LeverageWeight = (double)args[3], LoanTermMonths = (int)args[4], LoanStep = (long)args[5], StartingRating = (global::RailEnterprise.Core.Data.CreditRating)args[6], DepreciationYearsTrack = (int)args[7], BookValueFloor = (double)args[8] },
                    PropertyMetadataInitializer = _ => FinanceBalancePropInit(options),
                    ConstructorParameterMetadataInitializer = FinanceBalanceCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.EmptyTypes),
                    SerializeHandler = FinanceBalanceSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] FinanceBalancePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[9];

            var info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, double>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).RatingSpreads,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RatingSpreads",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("RatingSpreads", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.Dictionary<string, double>), global::System.Type.EmptyTypes, null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<double[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).RatingByScore,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RatingByScore",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("RatingByScore", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double[]), global::System.Type.EmptyTypes, null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).ProfitMarginWeight,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ProfitMarginWeight",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("ProfitMarginWeight", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Type.EmptyTypes, null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsRequired = true;

            var info3 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).LeverageWeight,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LeverageWeight",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("LeverageWeight", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Type.EmptyTypes, null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsRequired = true;

            var info4 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).LoanTermMonths,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LoanTermMonths",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("LoanTermMonths", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Type.EmptyTypes, null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsRequired = true;

            var info5 = new JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).LoanStep,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LoanStep",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("LoanStep", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Type.EmptyTypes, null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsRequired = true;

            var info6 = new JsonPropertyInfoValues<global::RailEnterprise.Core.Data.CreditRating>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).StartingRating,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StartingRating",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("StartingRating", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::RailEnterprise.Core.Data.CreditRating), global::System.Type.EmptyTypes, null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6].IsRequired = true;

            var info7 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).DepreciationYearsTrack,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DepreciationYearsTrack",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("DepreciationYearsTrack", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Type.EmptyTypes, null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);
            properties[7].IsRequired = true;

            var info8 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.FinanceBalance)obj).BookValueFloor,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BookValueFloor",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FinanceBalance).GetProperty("BookValueFloor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Type.EmptyTypes, null),
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);
            properties[8].IsRequired = true;

            return properties;
        }
        private void FinanceBalanceSerializeHandler(Utf8JsonWriter writer, global::RailEnterprise.Core.Data.FinanceBalance? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_ratingSpreads);
            DictionaryStringDoubleSerializeHandler(writer, value.RatingSpreads);
            writer.WritePropertyName(PropName_ratingByScore);
            DoubleArraySerializeHandler(writer, value.RatingByScore);
            writer.WriteNumber(PropName_profitMarginWeight, value.ProfitMarginWeight);
            writer.WriteNumber(PropName_leverageWeight, value.LeverageWeight);
            writer.WriteNumber(PropName_loanTermMonths, value.LoanTermMonths);
            writer.WriteNumber(PropName_loanStep, value.LoanStep);
            writer.WritePropertyName(PropName_startingRating);
            JsonSerializer.Serialize(writer, value.StartingRating, this.CreditRating);
            writer.WriteNumber(PropName_depreciationYearsTrack, value.DepreciationYearsTrack);
            writer.WriteNumber(PropName_bookValueFloor, value.BookValueFloor);
            writer.WriteEndObject();
        }
        private static JsonParameterInfoValues[] FinanceBalanceCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "RatingSpreads",
                ParameterType = typeof(global::System.Collections.Generic.Dictionary<string, double>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RatingByScore",
                ParameterType = typeof(double[]),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ProfitMarginWeight",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LeverageWeight",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LoanTermMonths",
                ParameterType = typeof(int),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LoanStep",
                ParameterType = typeof(long),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "StartingRating",
                ParameterType = typeof(global::RailEnterprise.Core.Data.CreditRating),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DepreciationYearsTrack",
                ParameterType = typeof(int),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BookValueFloor",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            }
        };

        public JsonTypeInfo<global::RailEnterprise.Core.Data.Footprint> Footprint
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _Footprint ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.Footprint>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.Footprint));
        }

        private JsonTypeInfo<global::RailEnterprise.Core.Data.Footprint> Create_Footprint(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.Footprint>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.Footprint> jsonTypeInfo))
            {
                JsonConverter converter = ExpandConverter(typeof(global::RailEnterprise.Core.Data.Footprint), new JsonStringEnumConverter<global::RailEnterprise.Core.Data.Footprint>(), options, isValueConverter: true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::RailEnterprise.Core.Data.Footprint>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public JsonTypeInfo<global::RailEnterprise.Core.Data.GoodCategory> GoodCategory
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _GoodCategory ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.GoodCategory>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.GoodCategory));
        }

        private JsonTypeInfo<global::RailEnterprise.Core.Data.GoodCategory> Create_GoodCategory(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.GoodCategory>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.GoodCategory> jsonTypeInfo))
            {
                JsonConverter converter = ExpandConverter(typeof(global::RailEnterprise.Core.Data.GoodCategory), new JsonStringEnumConverter<global::RailEnterprise.Core.Data.GoodCategory>(), options, isValueConverter: true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::RailEnterprise.Core.Data.GoodCategory>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public JsonTypeInfo<global::RailEnterprise.Core.Data.GoodDef> GoodDef
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _GoodDef ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.GoodDef>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.GoodDef));
        }

        private JsonTypeInfo<global::RailEnterprise.Core.Data.GoodDef> Create_GoodDef(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.GoodDef>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.GoodDef> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::RailEnterprise.Core.Data.GoodDef> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.GoodDef { Id = (string)args[0], NameIt = (string)args[1], NameEn = (string)args[2], Category = (global::RailEnterprise.Core.Data.GoodCategory)args[3], Unit = (string)args[4], Wagon = (global::RailEnterprise.Core.Data.WagonType)args[5], BasePrice = (long)args[6], Elasticity = (double)args[7], DecayDaysAtStation = (int)args[8], Era = (int)args[9], Town = (global::RailEnterprise.Core.Data.TownDemandDef)args[10], Service = (bool)args[11] },
                    PropertyMetadataInitializer = _ => GoodDefPropInit(options),
                    ConstructorParameterMetadataInitializer = GoodDefCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.GoodDef).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.EmptyTypes),
                    SerializeHandler = GoodDefSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS8618 // Non-nullable field is uninitialized.
#pragma warning restore CS8601 // Possible null reference assignment.
#pragma warning restore CS8603 // Possible null reference return.
#pragma warning restore CS8604 // Possible null reference argument for parameter.
#pragma warning restore CA1507 // Use nameof to express symbol names
#pragma warning restore CA1869 // Avoid creating a new `JsonSerializerOptions` instance for every serialization operation.
