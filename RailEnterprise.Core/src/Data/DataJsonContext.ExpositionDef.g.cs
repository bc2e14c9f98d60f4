#nullable enable

namespace RailEnterprise.Core.Data
{
    partial class DataJsonContext
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ErasFileCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Schema",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Version",
                ParameterType = typeof(int),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Eras",
                ParameterType = typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.EraDef>),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Tractions",
                ParameterType = typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.TractionDef>),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BridgeTypes",
                ParameterType = typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.BridgeTypeDef>),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TunnelLimits",
                ParameterType = typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.TunnelLimitDef>),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TrackClasses",
                ParameterType = typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.TrackClassDef>),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Signals",
                ParameterType = typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.SignalTypeDef>),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ElectrificationFrom",
                ParameterType = typeof(int),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ExpositionDef> ExpositionDef
        {
            get => _ExpositionDef ?? (_ExpositionDef = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ExpositionDef>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.ExpositionDef)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ExpositionDef> Create_ExpositionDef(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.ExpositionDef>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ExpositionDef> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.ExpositionDef> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.ExpositionDef>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.ExpositionDef { Id = (string)args[0], NameIt = (string)args[1], Reward = (long)args[2], Prestige = (int)args[3] },
                    PropertyMetadataInitializer = _ => ExpositionDefPropInit(options),
                    ConstructorParameterMetadataInitializer = ExpositionDefCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ExpositionDef).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic |
        global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ExpositionDefSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.ExpositionDef>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ExpositionDefPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ExpositionDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ExpositionDef)obj).Id,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ExpositionDef).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic |
        global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ExpositionDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ExpositionDef)obj).NameIt,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NameIt",
                JsonPropertyName = "name_it",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ExpositionDef).GetProperty("NameIt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic |
        global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ExpositionDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ExpositionDef)obj).Reward,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Reward",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ExpositionDef).GetProperty("Reward", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic |
        global::System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsRequired = true;
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ExpositionDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ExpositionDef)obj).Prestige,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Prestige",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ExpositionDef).GetProperty("Prestige", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic |
        global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsRequired = true;
            return properties;
        }

        private void ExpositionDefSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.ExpositionDef value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name_it, value.NameIt);
            writer.WriteNumber(PropName_reward, value.Reward);
            writer.WriteNumber(PropName_prestige, value.Prestige);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ExpositionDefCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "NameIt",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Reward",
                ParameterType = typeof(long),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Prestige",
                ParameterType = typeof(int),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.FailureParams> FailureParams
        {
            get => _FailureParams ?? (_FailureParams = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.FailureParams>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.FailureParams)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.FailureParams> Create_FailureParams(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.FailureParams>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.FailureParams> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.FailureParams> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.FailureParams>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.FailureParams { H0 = (double)args[0], Slope = (double)args[1], Pivot = (double)args[2], Scale = (double)args[3], HealthyDivisor = (double)args[4], MinorShare = (double)args[5], MajorShare = (double)args[6], CatastrophicShare = (double)args[7], CatastrophicMaxCondition = (double)args[8], CatastrophicMinSpeedShare = (double)args[9], MinorSpeedFactor = (double)args[10], RescueSpeedKmh = (double)args[11], RescueExtraHours = (double)args[12], DerailmentTrackDays = (int)args[13], DerailmentSatisfaction = (double)args[14] },
                    PropertyMetadataInitializer = _ => FailureParamsPropInit(options),
                    ConstructorParameterMetadataInitializer = FailureParamsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.FailureParams).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic |
        global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = FailureParamsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.FailureParams>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
