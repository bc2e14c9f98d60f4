#pragma warning disable CS9113 // Parameter 'context' is unread.
#nullable enable annotations
#nullable disable warnings

namespace RailEnterprise.Core.Data
{
    /// <summary>
    /// Source-generated <see cref="JsonSerializerContext"/> for all cached JSON data file types.
    /// </summary>
    public sealed partial class DataJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Gets the <see cref="JsonTypeInfo{T}"/> for <see cref="global::RailEnterprise.Core.Data.ConstructionFile"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ConstructionFile> ConstructionFile
        {
            get => _ConstructionFile ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ConstructionFile>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.ConstructionFile));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ConstructionFile> Create_ConstructionFile(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.ConstructionFile>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ConstructionFile> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.ConstructionFile> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.ConstructionFile(){Schema = (global::System.String)args[0], Version = (global::System.Int32)args[1], Profile = (global::RailEnterprise.Core.Data.ProfileParams)args[2], MaxGradientByTraction = (global::RailEnterprise.Core.Data.GradientLimits)args[3], SpeedClasses = (global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.SpeedClassDef>)args[4], CurveSpeedFactor = (global::System.Double)args[5], Costs = (global::RailEnterprise.Core.Data.ConstructionCosts)args[6], Crews = (global::RailEnterprise.Core.Data.CrewParams)args[7], Rules = (global::RailEnterprise.Core.Data.ConstructionRules)args[8], TrackWear = (global::RailEnterprise.Core.Data.TrackWearParams)args[9], Structures = (global::RailEnterprise.Core.Data.StructureParams)args[10], Stations = (global::RailEnterprise.Core.Data.StationParams)args[11], Operations = (global::RailEnterprise.Core.Data.OperationsParams)args[12], Physics = (global::RailEnterprise.Core.Data.PhysicsParams)args[13]},
                    PropertyMetadataInitializer = _ => ConstructionFilePropInit(options),
                    ConstructorParameterMetadataInitializer = ConstructionFileCtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = ConstructionFileSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ConstructionFilePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[14];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Schema,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Schema",
                JsonPropertyName = "$schema",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Schema", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Version,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Int32), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsRequired = true;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.ProfileParams>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Profile,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Profile",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Profile", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.ProfileParams), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.GradientLimits>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).MaxGradientByTraction,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxGradientByTraction",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("MaxGradientByTraction", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.GradientLimits), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsRequired = true;
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.SpeedClassDef>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).SpeedClasses,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SpeedClasses",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("SpeedClasses", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.SpeedClassDef>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsRequired = true;
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).CurveSpeedFactor,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CurveSpeedFactor",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("CurveSpeedFactor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsRequired = true;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.ConstructionCosts>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Costs,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Costs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Costs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.ConstructionCosts), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6].IsRequired = true;
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.CrewParams>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Crews,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Crews",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Crews", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.CrewParams), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            properties[7].IsRequired = true;
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.ConstructionRules>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Rules,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Rules",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Rules", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.ConstructionRules), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);
            properties[8].IsRequired = true;
            properties[8].IsGetNullable = false;
            properties[8].IsSetNullable = false;

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.TrackWearParams>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).TrackWear,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TrackWear",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("TrackWear", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.TrackWearParams), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);
            properties[9].IsRequired = true;
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.StructureParams>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Structures,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Structures",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Structures", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.StructureParams), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info10);
            properties[10].IsRequired = true;
            properties[10].IsGetNullable = false;
            properties[10].IsSetNullable = false;

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.StationParams>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Stations,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Stations",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Stations", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.StationParams), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info11);
            properties[11].IsRequired = true;
            properties[11].IsGetNullable = false;
            properties[11].IsSetNullable = false;

            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.OperationsParams>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Operations,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Operations",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Operations", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.OperationsParams), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info12);
            properties[12].IsRequired = true;
            properties[12].IsGetNullable = false;
            properties[12].IsSetNullable = false;

            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.PhysicsParams>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ConstructionFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ConstructionFile)obj).Physics,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Physics",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ConstructionFile).GetProperty("Physics", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::RailEnterprise.Core.Data.PhysicsParams), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info13);
            properties[13].IsRequired = true;
            properties[13].IsGetNullable = false;
            properties[13].IsSetNullable = false;

            return properties;
        }
        private void ConstructionFileSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.ConstructionFile? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(EncodedPropName_24736368656D61, value.Schema);
            writer.WriteNumber(PropName_version, value.Version);
            writer.WritePropertyName(PropName_profile);
            ProfileParamsSerializeHandler(writer, value.Profile);
            writer.WritePropertyName(PropName_maxGradientByTraction);
            GradientLimitsSerializeHandler(writer, value.MaxGradientByTraction);
            writer.WritePropertyName(PropName_speedClasses);
            ListSpeedClassDefSerializeHandler(writer, value.SpeedClasses);
            writer.WriteNumber(PropName_curveSpeedFactor, value.CurveSpeedFactor);
            writer.WritePropertyName(PropName_costs);
            ConstructionCostsSerializeHandler(writer, value.Costs);
            writer.WritePropertyName(PropName_crews);
            CrewParamsSerializeHandler(writer, value.Crews);
            writer.WritePropertyName(PropName_rules);
            ConstructionRulesSerializeHandler(writer, value.Rules);
            writer.WritePropertyName(PropName_trackWear);
            TrackWearParamsSerializeHandler(writer, value.TrackWear);
            writer.WritePropertyName(PropName_structures);
            StructureParamsSerializeHandler(writer, value.Structures);
            writer.WritePropertyName(PropName_stations);
            StationParamsSerializeHandler(writer, value.Stations);
            writer.WritePropertyName(PropName_operations);
            OperationsParamsSerializeHandler(writer, value.Operations);
            writer.WritePropertyName(PropName_physics);
            PhysicsParamsSerializeHandler(writer, value.Physics);

            writer.WriteEndObject();
        }
    }
}
#pragma warning restore CS9113 // Parameter 'context' is unread.
