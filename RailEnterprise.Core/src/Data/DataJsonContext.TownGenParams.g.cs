using System;
using System.Buffers;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;
using System.Text.Json.Nodes;
using RailEnterprise.Core.Data;

#nullable disable annotations

namespace RailEnterprise.Core.Data
{
    public sealed partial class DataJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] TownGenParamsPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[11];

            var info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).CountBySize,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "CountBySize",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("CountBySize", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.Dictionary<string, int>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).MinDistanceKm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "MinDistanceKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("MinDistanceKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsRequired = true;

            var info2 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).MaxWaterDistanceKm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "MaxWaterDistanceKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("MaxWaterDistanceKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsRequired = true;

            var info3 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).MaxSlope,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "MaxSlope",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("MaxSlope", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsRequired = true;

            var info4 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).MaxHeightPercentile,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "MaxHeightPercentile",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("MaxHeightPercentile", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsRequired = true;

            var info5 = new JsonPropertyInfoValues<int[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).LargestPopulation,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "LargestPopulation",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("LargestPopulation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsRequired = true;
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            var info6 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).ZipfExponent,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "ZipfExponent",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("ZipfExponent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6].IsRequired = true;

            var info7 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).MinPopulation,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "MinPopulation",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("MinPopulation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);
            properties[7].IsRequired = true;

            var info8 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).RadiusBaseCells,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "RadiusBaseCells",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("RadiusBaseCells", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);
            properties[8].IsRequired = true;

            var info9 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).RadiusPerSqrtPop,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "RadiusPerSqrtPop",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("RadiusPerSqrtPop", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);
            properties[9].IsRequired = true;

            var info10 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TownGenParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TownGenParams)obj).RadiusHysteresisCells,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonIgnoreCondition>),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>),
                PropertyName = "RadiusHysteresisCells",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownGenParams).GetProperty("RadiusHysteresisCells", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);
            properties[10].IsRequired = true;


            return properties;
        }

        private void TownGenParamsSerializeHandler(Utf8JsonWriter writer, global::RailEnterprise.Core.Data.TownGenParams? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_countBySize);
            DictionaryStringInt32SerializeHandler(writer, value.CountBySize);
            writer.WriteNumber(PropName_minDistanceKm, value.MinDistanceKm);
            writer.WriteNumber(PropName_maxWaterDistanceKm, value.MaxWaterDistanceKm);
            writer.WriteNumber(PropName_maxSlope, value.MaxSlope);
            writer.WriteNumber(PropName_maxHeightPercentile, value.MaxHeightPercentile);
            writer.WritePropertyName(PropName_largestPopulation);
            Int32ArraySerializeHandler(writer, value.LargestPopulation);
            writer.WriteNumber(PropName_zipfExponent, value.ZipfExponent);
            writer.WriteNumber(PropName_minPopulation, value.MinPopulation);
            writer.WriteNumber(PropName_radiusBaseCells, value.RadiusBaseCells);
            writer.WriteNumber(PropName_radiusPerSqrtPop, value.RadiusPerSqrtPop);
            writer.WriteNumber(PropName_radiusHysteresisCells, value.RadiusHysteresisCells);

            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] TownGenParamsCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "CountBySize",
                ParameterType = typeof(global::System.Collections.Generic.Dictionary<string, int>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "MinDistanceKm",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "MaxWaterDistanceKm",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "MaxSlope",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "MaxHeightPercentile",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "LargestPopulation",
                ParameterType = typeof(int[]),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "ZipfExponent",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "MinPopulation",
                ParameterType = typeof(int),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "RadiusBaseCells",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "RadiusPerSqrtPop",
                ParameterType = typeof(double),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "RadiusHysteresisCells",
                ParameterType = typeof(double),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
        /// <summary>
        /// Defines the source generated JSON serialization contract for the type.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.TrackClassDef> TrackClassDef
        {
            get => _TrackClassDef ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.TrackClassDef>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.TrackClassDef));
        }

        private JsonTypeInfo<global::RailEnterprise.Core.Data.TrackClassDef> Create_TrackClassDef(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.TrackClassDef>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.TrackClassDef> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::RailEnterprise.Core.Data.TrackClassDef> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.TrackClassDef
                    {
                        Id = (string)args[0]!,
                        NameIt = (string)args[1]!,
                        SpeedKmh = (double)args[2]!,
                        From = (int)args[3]!,
                    },
                    PropertyMetadataInitializer = _ => TrackClassDefPropInit(options),
                    ConstructorParameterMetadataInitializer = TrackClassDefCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TrackClassDef).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = TrackClassDefSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling>);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
