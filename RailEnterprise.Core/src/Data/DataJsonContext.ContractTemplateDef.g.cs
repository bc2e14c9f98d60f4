#pragma warning disable CS0162 // Unreachable code due to serializer being disabled via a switch.
#pragma warning disable CS0219 // Variable is assigned but never used.
#pragma warning disable CS8618 // Non-nullable field is uninitialized.
#pragma warning disable CS8620 // Nullability mismatch due to covariant annotation.
#pragma warning disable CS8714 // Type cannot be used as type parameter due to nullability constraint mismatch.
#pragma warning disable IDE0059 // Value assigned is not used in any execution path.
#pragma warning disable SA1130 // This 'switch' statement can be simplified.
#nullable enable annotations

namespace RailEnterprise.Core.Data
{
    public sealed partial class DataJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ContractTemplateDefPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[12];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).Id,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            property0.IsRequired = true;
            property0.IsGetNullable = false;
            property0.IsSetNullable = false;
            properties[0] = property0;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.ContractKind>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).Kind,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.ContractKind), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::RailEnterprise.Core.Data.ContractKind>(options, info1);
            property1.IsRequired = true;
            properties[1] = property1;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).NameIt,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NameIt",
                JsonPropertyName = "name_it",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("NameIt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property2 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            property2.IsRequired = true;
            property2.IsGetNullable = false;
            property2.IsSetNullable = false;
            properties[2] = property2;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).TextIt,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TextIt",
                JsonPropertyName = "text_it",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("TextIt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property3 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            property3.IsRequired = true;
            property3.IsGetNullable = false;
            property3.IsSetNullable = false;
            properties[3] = property3;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).DurationYears,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DurationYears",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("DurationYears", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property4 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int[]>(options, info4);
            property4.IsRequired = true;
            property4.IsGetNullable = false;
            property4.IsSetNullable = false;
            properties[4] = property4;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).MaxMinutes,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxMinutes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("MaxMinutes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property5 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int[]>(options, info5);
            properties[5] = property5;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).Quantity,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Quantity",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("Quantity", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property6 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int[]>(options, info6);
            properties[6] = property6;

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).LengthKm,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LengthKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("LengthKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(double[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property7 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double[]>(options, info7);
            properties[7] = property7;

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).Reward,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Reward",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("Reward", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(long), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property8 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<long>(options, info8);
            property8.IsRequired = true;
            properties[8] = property8;

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).Prestige,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Prestige",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("Prestige", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property9 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info9);
            property9.IsRequired = true;
            properties[9] = property9;

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).Penalty,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Penalty",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("Penalty", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(long), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property10 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<long>(options, info10);
            property10.IsRequired = true;
            properties[10] = property10;

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ContractTemplateDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ContractTemplateDef)obj).MinYear,
                Setter = static (_, _) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MinYear",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ContractTemplateDef).GetProperty("MinYear", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property11 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info11);
            property11.IsRequired = true;
            properties[11] = property11;

            return properties;
        }

        private void ContractTemplateDefSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.ContractTemplateDef? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_id, value.Id);
            writer.WritePropertyName(PropName_kind);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, this.ContractKind);
            writer.WriteString(PropName_name_it, value.NameIt);
            writer.WriteString(PropName_text_it, value.TextIt);
            writer.WritePropertyName(PropName_durationYears);
            Int32ArraySerializeHandler(writer, value.DurationYears);
            writer.WritePropertyName(PropName_maxMinutes);
            Int32ArraySerializeHandler(writer, value.MaxMinutes);
            writer.WritePropertyName(PropName_quantity);
            Int32ArraySerializeHandler(writer, value.Quantity);
            writer.WritePropertyName(PropName_lengthKm);
            DoubleArraySerializeHandler(writer, value.LengthKm);
            writer.WriteNumber(PropName_reward, value.Reward);
            writer.WriteNumber(PropName_prestige, value.Prestige);
            writer.WriteNumber(PropName_penalty, value.Penalty);
            writer.WriteNumber(PropName_minYear, value.MinYear);

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]? ContractTemplateDefCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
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
                Name = "Kind",
                ParameterType = typeof(global::RailEnterprise.Core.Data.ContractKind),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "NameIt",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TextIt",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DurationYears",
                ParameterType = typeof(int[]),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MaxMinutes",
                ParameterType = typeof(int[]),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Quantity",
                ParameterType = typeof(int[]),
                Position = 6,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LengthKm",
                ParameterType = typeof(double[]),
                Position = 7,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Reward",
                ParameterType = typeof(long),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Prestige",
                ParameterType = typeof(int),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Penalty",
                ParameterType = typeof(long),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MinYear",
                ParameterType = typeof(int),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.Generation.CoverParams> CoverParams
        {
            get => _CoverParams ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.Generation.CoverParams>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.Generation.CoverParams));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.Generation.CoverParams> Create_CoverParams(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.Generation.CoverParams>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.Generation.CoverParams> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.Generation.CoverParams>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.Generation.CoverParams { RockPercentile = ((double)args[0]), RockMinSlope = ((double)args[1]), MountainPercentile = ((double)args[2]), HillMinSlope = ((double)args[3]), HillPercentile = ((double)args[4]), ForestMinSlope = ((double)args[5]), ForestMaxSlope = ((double)args[6]), ForestNoiseThreshold = ((double)args[7]), ForestWavelengthKm = ((double)args[8]), MarshMaxPercentile = ((double)args[9]), MarshRiverDistanceCells = ((int)args[10]), MarshMaxSlope = ((double)args[11]), MarshNoiseThreshold = ((double)args[12]), FieldRadiusCells = ((int)args[13]), FieldShare = ((double)args[14]) },
                    PropertyMetadataInitializer = _ => CoverParamsPropInit(options),
                    ConstructorParameterMetadataInitializer = CoverParamsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.Generation.CoverParams).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoverParamsSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.Generation.CoverParams>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

    }
}
