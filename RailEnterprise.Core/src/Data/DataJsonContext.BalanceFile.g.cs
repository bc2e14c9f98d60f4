#pragma warning disable CS8669
#nullable enable annotations
#nullable disable warnings

namespace RailEnterprise.Core.Data
{
    public sealed partial class DataJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void BalanceFileSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.BalanceFile? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteString(EncodedPropName_24736368656D61, value.Schema);
            writer.WriteNumber(PropName_version, value.Version);
            writer.WritePropertyName(PropName_time);
            TimeBalanceSerializeHandler(writer, value.Time);
            writer.WritePropertyName(PropName_map);
            MapBalanceSerializeHandler(writer, value.Map);
            writer.WritePropertyName(PropName_market);
            MarketBalanceSerializeHandler(writer, value.Market);
            writer.WritePropertyName(PropName_localPrice);
            LocalPriceBalanceSerializeHandler(writer, value.LocalPrice);
            writer.WritePropertyName(PropName_industry);
            IndustryBalanceSerializeHandler(writer, value.Industry);
            writer.WritePropertyName(PropName_growth);
            GrowthBalanceSerializeHandler(writer, value.Growth);
            writer.WritePropertyName(PropName_town);
            TownBalanceSerializeHandler(writer, value.Town);
            writer.WritePropertyName(PropName_migration);
            MigrationBalanceSerializeHandler(writer, value.Migration);
            writer.WritePropertyName(PropName_employment);
            EmploymentBalanceSerializeHandler(writer, value.Employment);
            writer.WritePropertyName(PropName_localTransport);
            LocalTransportBalanceSerializeHandler(writer, value.LocalTransport);
            writer.WritePropertyName(PropName_hubs);
            HubsBalanceSerializeHandler(writer, value.Hubs);
            writer.WritePropertyName(PropName_tariffs);
            TariffBalanceSerializeHandler(writer, value.Tariffs);
            writer.WritePropertyName(PropName_finance);
            FinanceBalanceSerializeHandler(writer, value.Finance);
            writer.WritePropertyName(PropName_stockMarket);
            StockMarketBalanceSerializeHandler(writer, value.StockMarket);
            writer.WritePropertyName(PropName_industryMaintenance);
            IndustryMaintenanceBalanceSerializeHandler(writer, value.IndustryMaintenance);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] BalanceFileCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Schema",
                ParameterType = typeof(global::System.String),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Version",
                ParameterType = typeof(global::System.Int32),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Time",
                ParameterType = typeof(global::RailEnterprise.Core.Data.TimeBalance),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Map",
                ParameterType = typeof(global::RailEnterprise.Core.Data.MapBalance),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Market",
                ParameterType = typeof(global::RailEnterprise.Core.Data.MarketBalance),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LocalPrice",
                ParameterType = typeof(global::RailEnterprise.Core.Data.LocalPriceBalance),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Industry",
                ParameterType = typeof(global::RailEnterprise.Core.Data.IndustryBalance),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Growth",
                ParameterType = typeof(global::RailEnterprise.Core.Data.GrowthBalance),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Town",
                ParameterType = typeof(global::RailEnterprise.Core.Data.TownBalance),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Migration",
                ParameterType = typeof(global::RailEnterprise.Core.Data.MigrationBalance),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Employment",
                ParameterType = typeof(global::RailEnterprise.Core.Data.EmploymentBalance),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LocalTransport",
                ParameterType = typeof(global::RailEnterprise.Core.Data.LocalTransportBalance),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Hubs",
                ParameterType = typeof(global::RailEnterprise.Core.Data.HubsBalance),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Tariffs",
                ParameterType = typeof(global::RailEnterprise.Core.Data.TariffBalance),
                Position = 13,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Finance",
                ParameterType = typeof(global::RailEnterprise.Core.Data.FinanceBalance),
                Position = 14,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "StockMarket",
                ParameterType = typeof(global::RailEnterprise.Core.Data.StockMarketBalance),
                Position = 15,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "IndustryMaintenance",
                ParameterType = typeof(global::RailEnterprise.Core.Data.IndustryMaintenanceBalance),
                Position = 16,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.BridgeTypeDef> BridgeTypeDef
        {
            get => _BridgeTypeDef ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.BridgeTypeDef>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.BridgeTypeDef));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.BridgeTypeDef> Create_BridgeTypeDef(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.BridgeTypeDef>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.BridgeTypeDef> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.BridgeTypeDef> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.BridgeTypeDef() { Id = (global::System.String)args[0], NameIt = (global::System.String)args[1], From = (global::System.Int32)args[2], MaxSpanM = (global::System.Double)args[3], CostMultiplier = (global::System.Double)args[4], LifeYears = (global::System.Int32)args[5] },
                    PropertyMetadataInitializer = _ => BridgeTypeDefPropInit(options),
                    ConstructorParameterMetadataInitializer = BridgeTypeDefCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.BridgeTypeDef).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = BridgeTypeDefSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] BridgeTypeDefPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.BridgeTypeDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.BridgeTypeDef)obj).Id,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.BridgeTypeDef).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.BridgeTypeDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.BridgeTypeDef)obj).NameIt,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "NameIt",
                JsonPropertyName = "name_it",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.BridgeTypeDef).GetProperty("NameIt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.BridgeTypeDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.BridgeTypeDef)obj).From,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "From",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.BridgeTypeDef).GetProperty("From", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsRequired = true;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.BridgeTypeDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.BridgeTypeDef)obj).MaxSpanM,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "MaxSpanM",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.BridgeTypeDef).GetProperty("MaxSpanM", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsRequired = true;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.BridgeTypeDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.BridgeTypeDef)obj).CostMultiplier,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "CostMultiplier",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.BridgeTypeDef).GetProperty("CostMultiplier", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsRequired = true;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32> info5 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.BridgeTypeDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.BridgeTypeDef)obj).LifeYears,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "LifeYears",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.BridgeTypeDef).GetProperty("LifeYears", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null)
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsRequired = true;

            return properties;
        }

        private void BridgeTypeDefSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.BridgeTypeDef? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name_it, value.NameIt);
            writer.WriteNumber(PropName_from, value.From);
            writer.WriteNumber(PropName_maxSpanM, value.MaxSpanM);
            writer.WriteNumber(PropName_costMultiplier, value.CostMultiplier);
            writer.WriteNumber(PropName_lifeYears, value.LifeYears);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] BridgeTypeDefCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Id",
                ParameterType = typeof(global::System.String),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "NameIt",
                ParameterType = typeof(global::System.String),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "From",
                ParameterType = typeof(global::System.Int32),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxSpanM",
                ParameterType = typeof(global::System.Double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "CostMultiplier",
                ParameterType = typeof(global::System.Double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LifeYears",
                ParameterType = typeof(global::System.Int32),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.Climate> Climate
        {
            get => _Climate ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.Climate>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.Climate));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.Climate> Create_Climate(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.Climate>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.Climate> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::RailEnterprise.Core.Data.Climate), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::RailEnterprise.Core.Data.Climate>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::RailEnterprise.Core.Data.Climate>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ComponentDef> ComponentDef
        {
            get => _ComponentDef ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ComponentDef>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.ComponentDef));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ComponentDef> Create_ComponentDef(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.ComponentDef>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ComponentDef> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.ComponentDef> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.ComponentDef() { Id = (global::System.String)args[0], NameIt = (global::System.String)args[1], FailureWeight = (global::System.Double)args[2], WearPer100Km = (global::System.Double)args[3] },
                    PropertyMetadataInitializer = _ => ComponentDefPropInit(options),
                    ConstructorParameterMetadataInitializer = ComponentDefCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ComponentDef).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ComponentDefSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
