#nullable enable

#pragma warning disable CS0618 // Suppress warnings about obsolete properties
#pragma warning disable CS0649 // Suppress warnings about uninitialized fields
#pragma warning disable IL2077 // The source field does not satisfy 'DynamicallyAccessedMembersAttribute' requirements
#pragma warning disable IL3050 // Calling members annotated with 'RequiresDynamicCodeAttribute' may break functionality when AOT compiling.
#pragma warning disable CA1507 // Use nameof to express symbol names

namespace RailEnterprise.Core.Data
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    public sealed partial class DataJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {

        private static JsonPropertyInfo[] EraDefPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[4];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.EraDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.EraDef)obj).Id,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.EraDef).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Type.EmptyTypes, null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.EraDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.EraDef)obj).NameIt,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NameIt",
                JsonPropertyName = "name_it",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.EraDef).GetProperty("NameIt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Type.EmptyTypes, null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.EraDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.EraDef)obj).NameEn,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NameEn",
                JsonPropertyName = "name_en",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.EraDef).GetProperty("NameEn", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Type.EmptyTypes, null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.EraDef),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.EraDef)obj).From,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "From",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.EraDef).GetProperty("From", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(int), System.Type.EmptyTypes, null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);
            properties[3].IsRequired = true;

            return properties;
        }

        private void EraDefSerializeHandler(Utf8JsonWriter writer, global::RailEnterprise.Core.Data.EraDef? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name_it, value.NameIt);
            writer.WriteString(PropName_name_en, value.NameEn);
            writer.WriteNumber(PropName_from, value.From);
            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] EraDefCtorParamInit() => new JsonParameterInfoValues[]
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
                Name = "NameEn",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "From",
                ParameterType = typeof(int),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            }
        };

        /// <summary>
        /// Defines the source-generated JSON serialization contract for <see cref="global::RailEnterprise.Core.Data.ErasFile" />.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.ErasFile> ErasFile
        {
            get => _ErasFile ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.ErasFile>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.ErasFile));
        }

        private JsonTypeInfo<global::RailEnterprise.Core.Data.ErasFile> Create_ErasFile(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.ErasFile>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.ErasFile> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::RailEnterprise.Core.Data.ErasFile>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.ErasFile
                    {
                        Schema = (string)args[0],
                        Version = (int)args[1],
                        Eras = (List<global::RailEnterprise.Core.Data.EraDef>)args[2],
                        Tractions = (List<global::RailEnterprise.Core.Data.TractionDef>)args[3],
                        BridgeTypes = (List<global::RailEnterprise.Core.Data.BridgeTypeDef>)args[4],
                        TunnelLimits = (List<global::RailEnterprise.Core.Data.TunnelLimitDef>)args[5],
                        TrackClasses = (List<global::RailEnterprise.Core.Data.TrackClassDef>)args[6],
                        Signals = (List<global::RailEnterprise.Core.Data.SignalTypeDef>)args[7],
                        ElectrificationFrom = (int)args[8],
                    },
                    PropertyMetadataInitializer = _ => ErasFilePropInit(options),
                    ConstructorParameterMetadataInitializer = ErasFileCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, System.Type.EmptyTypes),
                    SerializeHandler = ErasFileSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.ErasFile>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;

            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] ErasFilePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[9];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).Schema,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Schema",
                JsonPropertyName = "$schema",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("Schema", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Type.EmptyTypes, null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            var info1 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).Version,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("Version", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(int), System.Type.EmptyTypes, null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<int>(options, info1);
            properties[1].IsRequired = true;

            var info2 = new JsonPropertyInfoValues<List<global::RailEnterprise.Core.Data.EraDef>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).Eras,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Eras",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("Eras", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(List<global::RailEnterprise.Core.Data.EraDef>), System.Type.EmptyTypes, null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<List<global::RailEnterprise.Core.Data.EraDef>>(options, info2);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<List<global::RailEnterprise.Core.Data.TractionDef>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).Tractions,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Tractions",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("Tractions", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(List<global::RailEnterprise.Core.Data.TractionDef>), System.Type.EmptyTypes, null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<List<global::RailEnterprise.Core.Data.TractionDef>>(options, info3);
            properties[3].IsRequired = true;
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new JsonPropertyInfoValues<List<global::RailEnterprise.Core.Data.BridgeTypeDef>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).BridgeTypes,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BridgeTypes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("BridgeTypes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(List<global::RailEnterprise.Core.Data.BridgeTypeDef>), System.Type.EmptyTypes, null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<List<global::RailEnterprise.Core.Data.BridgeTypeDef>>(options, info4);
            properties[4].IsRequired = true;
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new JsonPropertyInfoValues<List<global::RailEnterprise.Core.Data.TunnelLimitDef>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).TunnelLimits,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TunnelLimits",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("TunnelLimits", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(List<global::RailEnterprise.Core.Data.TunnelLimitDef>), System.Type.EmptyTypes, null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<List<global::RailEnterprise.Core.Data.TunnelLimitDef>>(options, info5);
            properties[5].IsRequired = true;
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            var info6 = new JsonPropertyInfoValues<List<global::RailEnterprise.Core.Data.TrackClassDef>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).TrackClasses,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TrackClasses",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("TrackClasses", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(List<global::RailEnterprise.Core.Data.TrackClassDef>), System.Type.EmptyTypes, null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<List<global::RailEnterprise.Core.Data.TrackClassDef>>(options, info6);
            properties[6].IsRequired = true;
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            var info7 = new JsonPropertyInfoValues<List<global::RailEnterprise.Core.Data.SignalTypeDef>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).Signals,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Signals",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("Signals", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(List<global::RailEnterprise.Core.Data.SignalTypeDef>), System.Type.EmptyTypes, null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo<List<global::RailEnterprise.Core.Data.SignalTypeDef>>(options, info7);
            properties[7].IsRequired = true;
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;

            var info8 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ErasFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ErasFile)obj).ElectrificationFrom,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ElectrificationFrom",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ErasFile).GetProperty("ElectrificationFrom", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, typeof(int), System.Type.EmptyTypes, null),
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo<int>(options, info8);
            properties[8].IsRequired = true;

            return properties;
        }

        private void ErasFileSerializeHandler(Utf8JsonWriter writer, global::RailEnterprise.Core.Data.ErasFile? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(EncodedPropName_24736368656D61, value.Schema);
            writer.WriteNumber(PropName_version, value.Version);
            writer.WritePropertyName(PropName_eras);
            ListEraDefSerializeHandler(writer, value.Eras);
            writer.WritePropertyName(PropName_tractions);
            ListTractionDefSerializeHandler(writer, value.Tractions);
            writer.WritePropertyName(PropName_bridgeTypes);
            ListBridgeTypeDefSerializeHandler(writer, value.BridgeTypes);
            writer.WritePropertyName(PropName_tunnelLimits);
            ListTunnelLimitDefSerializeHandler(writer, value.TunnelLimits);
            writer.WritePropertyName(PropName_trackClasses);
            ListTrackClassDefSerializeHandler(writer, value.TrackClasses);
            writer.WritePropertyName(PropName_signals);
            ListSignalTypeDefSerializeHandler(writer, value.Signals);
            writer.WriteNumber(PropName_electrificationFrom, value.ElectrificationFrom);
            writer.WriteEndObject();
        }
    }
}
