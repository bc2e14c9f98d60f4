/*
 * Supplies System.Text.Json metadata and write paths for a vehicles document: a VehiclesFile
 * holding a schema string, a version number and a list of VehicleDef entries, plus the VehicleKind
 * and WagonType enums and the WearParams object. Each public type-info property asks Options for
 * its type once and caches the result in a field. The matching Create_ method builds that
 * metadata, unless the options already carry a custom converter for the type. Object types are
 * read by collecting values into an args array, ordered by the CtorParamInit tables, and are
 * written by handlers that emit properties in a fixed order. Enums travel as member names, and
 * nullable enums and ints wrap an inner converter so that null maps to a JSON null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace RailEnterprise.Core.Data
{
    public sealed partial class DataJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes one VehicleDef as a JSON object with every property in a fixed order. No member
        /// is ever skipped, so a vehicle with no passenger capacity still gets its PaxCapacity key,
        /// with a null value.
        /// </summary>
        private void VehicleDefSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.VehicleDef? value)
        {
            // A null VehicleDef, such as a null entry in the vehicle list, is written as JSON null
            // instead of an object, and nothing else is emitted for it.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // WriteString with a null string writes a JSON null literal, so a missing Id or name
            // comes out as null instead of failing here.
            System.Text.Json.JsonEncodedText PROPNAME_0 = PropName_id;
            string? valueId = value.Id;
            writer.WriteString(PROPNAME_0, valueId);

            // Kind goes through the VehicleKind type info below. It is written as the enum
            // member's name, unless a converter registered in Options replaces it.
            writer.WritePropertyName(PropName_kind);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, this.VehicleKind);

            System.Text.Json.JsonEncodedText PROPNAME_1 = PropName_name_it;
            string? valueNameIt = value.NameIt;
            writer.WriteString(PROPNAME_1, valueNameIt);

            System.Text.Json.JsonEncodedText PROPNAME_2 = PropName_name_en;
            string? valueNameEn = value.NameEn;
            writer.WriteString(PROPNAME_2, valueNameEn);

            // Non-nullable numbers are written directly. The double members keep their fractional
            // part, while Price and RunningCostPerYear are written as whole long values.
            writer.WriteNumber(PropName_eraFrom, value.EraFrom);

            // EraTo is int?, so an open-ended era is written as an explicit null through the
            // NullableInt32 info rather than being left out.
            writer.WritePropertyName(PropName_eraTo);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.EraTo, NullableInt32);

            writer.WriteNumber(PropName_powerKw, value.PowerKw);

            writer.WriteNumber(PropName_tractiveEffortKn, value.TractiveEffortKn);

            writer.WriteNumber(PropName_maxSpeedKmh, value.MaxSpeedKmh);

            writer.WriteNumber(PropName_massT, value.MassT);

            writer.WriteNumber(PropName_lengthM, value.LengthM);

            writer.WriteNumber(PropName_price, value.Price);

            writer.WriteNumber(PropName_runningCostPerYear, value.RunningCostPerYear);

            writer.WriteNumber(PropName_lifeYears, value.LifeYears);

            // Traction, Capacity, WagonType, PaxCapacity and Class share one pattern: the name is
            // written first, then the nullable type info writes either the value or null.
            writer.WritePropertyName(PropName_traction);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Traction, NullableTraction);

            // Components and Goods go to the shared dictionary and list handlers. The property
            // name is already on the writer, so each handler must write exactly one complete
            // value.
            writer.WritePropertyName(PropName_components);
            DictionaryStringDoubleSerializeHandler(writer, value.Components);

            writer.WritePropertyName(PropName_capacity);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Capacity, NullableInt32);

            writer.WritePropertyName(PropName_wagonType);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.WagonType, NullableWagonType);

            writer.WritePropertyName(PropName_goods);
            ListStringSerializeHandler(writer, value.Goods);

            writer.WritePropertyName(PropName_paxCapacity);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.PaxCapacity, NullableInt32);

            writer.WritePropertyName(PropName_class);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Class, NullablePaxClass);

            // The object has to be closed before the writer accepts the next array element or
            // sibling property.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the 21 VehicleDef members that are collected while reading and handed to the
        /// object creator as an args array. Each Position is the index of that member's value in
        /// the array, so changing a Position alone sends values to the wrong member or breaks the
        /// cast that reads them.
        /// </summary>
        private static JsonParameterInfoValues[] VehicleDefCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // IsMemberInitializer marks each value as set through an object initializer rather
                // than through a real constructor parameter. IsNullable is false for Id, the two
                // names, Components and the numbers. It is true for EraTo, Traction, Capacity,
                // WagonType, Goods, PaxCapacity and Class.
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Kind",
                ParameterType = typeof(global::RailEnterprise.Core.Data.VehicleKind),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "NameIt",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "NameEn",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "EraFrom",
                ParameterType = typeof(int),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "EraTo",
                ParameterType = typeof(int?),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "PowerKw",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "TractiveEffortKn",
                ParameterType = typeof(double),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "MaxSpeedKmh",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "MassT",
                ParameterType = typeof(double),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "LengthM",
                ParameterType = typeof(double),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Price",
                ParameterType = typeof(long),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "RunningCostPerYear",
                ParameterType = typeof(long),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "LifeYears",
                ParameterType = typeof(int),
                Position = 13,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Traction",
                ParameterType = typeof(global::RailEnterprise.Core.Data.Traction?),
                Position = 14,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Components",
                ParameterType = typeof(System.Collections.Generic.Dictionary<string, double>),
                Position = 15,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Capacity",
                ParameterType = typeof(int?),
                Position = 16,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "WagonType",
                ParameterType = typeof(global::RailEnterprise.Core.Data.WagonType?),
                Position = 17,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Goods",
                ParameterType = typeof(System.Collections.Generic.List<string>),
                Position = 18,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "PaxCapacity",
                ParameterType = typeof(int?),
                Position = 19,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Class",
                ParameterType = typeof(global::RailEnterprise.Core.Data.PaxClass?),
                Position = 20,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };
        /// <summary>
        /// The first read asks Options.GetTypeInfo, which resolves back through this context. Later
        /// reads return the stored instance from the field.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.VehicleKind> VehicleKind
        {
            get => _VehicleKind ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.VehicleKind>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.VehicleKind));
        }

        /// <summary>
        /// Builds the VehicleKind metadata. The string enum converter makes a value read and write
        /// as its member name rather than as its underlying number.
        /// </summary>
        private JsonTypeInfo<global::RailEnterprise.Core.Data.VehicleKind> Create_VehicleKind(JsonSerializerOptions options)
        {
            // If the options hold a converter for VehicleKind added at runtime, its info is used
            // and the string enum setup below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.VehicleKind>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.VehicleKind> jsonTypeInfo))
            {
                // ExpandConverter resolves the converter against the options, because a converter
                // factory has to yield the concrete converter for the type before it can be used.
                JsonConverter converter = ExpandConverter(typeof(global::RailEnterprise.Core.Data.VehicleKind), new JsonStringEnumConverter<global::RailEnterprise.Core.Data.VehicleKind>(), options, isNonNullableReferenceType: true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::RailEnterprise.Core.Data.VehicleKind>(options, converter);
            }

            // Set on both branches, so every returned info names this context as its originating
            // resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Type info for a whole vehicles document, the one to pass to JsonSerializer when reading
        /// or writing the full file.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.VehiclesFile> VehiclesFile
        {
            get => _VehiclesFile ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.VehiclesFile>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.VehiclesFile));
        }

        /// <summary>
        /// ObjectCreator is null, so there is no instance to fill while reading. The three values
        /// are gathered first, and the object is built once at the end with all of them.
        /// </summary>
        private JsonTypeInfo<global::RailEnterprise.Core.Data.VehiclesFile> Create_VehiclesFile(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.VehiclesFile>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.VehiclesFile> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::RailEnterprise.Core.Data.VehiclesFile> objectInfo = new JsonObjectInfoValues<global::RailEnterprise.Core.Data.VehiclesFile>
                {
                    // The casts must line up with VehiclesFileCtorParamInit: args[0] is Schema as
                    // string?, args[1] is Version as int, and args[2] is the VehicleDef list. If
                    // two Positions there were swapped, unboxing a string as int here would throw
                    // InvalidCastException. The attribute provider looks up the parameterless
                    // constructor by reflection only when it is called.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.VehiclesFile{Schema = (string?)args[0], Version = (int)args[1], Vehicles = (System.Collections.Generic.List<global::RailEnterprise.Core.Data.VehicleDef>)args[2]},
                    PropertyMetadataInitializer = _ => VehiclesFilePropInit(options),
                    ConstructorParameterMetadataInitializer = VehiclesFileCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.VehiclesFile).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, Array.Empty<Type>(), modifiers: null),
                    SerializeHandler = VehiclesFileSerializeHandler
                };

                // CreateObjectInfo combines the property list, the parameter table and the write
                // handler into one info bound to these options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.VehiclesFile>(options, objectInfo);
                // With a null NumberHandling the type adds no rule of its own, so Version follows
                // Options.NumberHandling, which by default accepts only JSON numbers.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lists the three VehiclesFile properties for metadata-driven reading and writing. Every
        /// setter throws, because the properties are init-only and get their values through the
        /// args creator instead.
        /// </summary>
        private static JsonPropertyInfo[] VehiclesFilePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[3];

            // Schema is optional and nullable, and its JSON name is fixed to "$schema" whatever
            // naming policy the options apply.
            var info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.VehiclesFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.VehiclesFile)obj).Schema,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Schema",
                JsonPropertyName = "$schema",
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.VehiclesFile).GetProperty("Schema", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(string), Array.Empty<Type>(), modifiers: null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            // Version has no fixed JSON name, so its key comes from PropertyName together with any
            // naming policy in the options.
            var info1 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.VehiclesFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.VehiclesFile)obj).Version,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.VehiclesFile).GetProperty("Version", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(int), Array.Empty<Type>(), modifiers: null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            // With Version required, reading fails with a JsonException when the key is absent,
            // rather than leaving the value at 0.
            properties[1].IsRequired = true;

            // Vehicles is the payload: required, and non-nullable for both reading and writing.
            var info2 = new JsonPropertyInfoValues<System.Collections.Generic.List<global::RailEnterprise.Core.Data.VehicleDef>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.VehiclesFile),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.VehiclesFile)obj).Vehicles,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Vehicles",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.VehiclesFile).GetProperty("Vehicles", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(System.Collections.Generic.List<global::RailEnterprise.Core.Data.VehicleDef>), Array.Empty<Type>(), modifiers: null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            // Being required only checks that the key is present. A key holding null is governed
            // by the two flags that follow.
            properties[2].IsRequired = true;
            // These flags declare that the list is never null. When the options turn on respecting
            // nullable annotations, a JSON null here becomes a JsonException instead of a null
            // list.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // The array order matches the write order used by VehiclesFileSerializeHandler below.
            return properties;
        }

        /// <summary>
        /// Writes a VehiclesFile in three steps: the schema string, the version number, then the
        /// vehicle list.
        /// </summary>
        private void VehiclesFileSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.VehiclesFile? value)
        {
            // A null file is written as JSON null, with no keys.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The Schema key comes from a pre-encoded name, so it is not escaped again on every
            // write. A null Schema still writes the key, with a JSON null.
            System.Text.Json.JsonEncodedText PROPNAME_0 = EncodedPropName_24736368656D61;
            string? valueSchema = value.Schema;
            writer.WriteString(PROPNAME_0, valueSchema);

            writer.WriteNumber(PropName_version, value.Version);

            // The list handler receives the writer after the name and must write the whole array
            // value itself.
            writer.WritePropertyName(PropName_vehicles);
            ListVehicleDefSerializeHandler(writer, value.Vehicles);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Must match the casts in the VehiclesFile creator: Position 0 is Schema, which accepts
        /// null, 1 is Version and 2 is Vehicles.
        /// </summary>
        private static JsonParameterInfoValues[] VehiclesFileCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "Schema",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Version",
                ParameterType = typeof(int),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Vehicles",
                ParameterType = typeof(System.Collections.Generic.List<global::RailEnterprise.Core.Data.VehicleDef>),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        /// <summary>
        /// Cached like VehicleKind. Its metadata is built by Create_WagonType.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.WagonType> WagonType
        {
            get => _WagonType ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.WagonType>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.WagonType));
        }

        /// <summary>
        /// Works like Create_VehicleKind: a runtime converter wins, and otherwise WagonType reads
        /// and writes as its member name.
        /// </summary>
        private JsonTypeInfo<global::RailEnterprise.Core.Data.WagonType> Create_WagonType(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.WagonType>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.WagonType> jsonTypeInfo))
            {
                JsonConverter converter = ExpandConverter(typeof(global::RailEnterprise.Core.Data.WagonType), new JsonStringEnumConverter<global::RailEnterprise.Core.Data.WagonType>(), options, isNonNullableReferenceType: true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::RailEnterprise.Core.Data.WagonType>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Used by the VehicleDef handler for WagonType, which may be absent on some vehicles.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.WagonType?> NullableWagonType
        {
            get => _NullableWagonType ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.WagonType?>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.WagonType?));
        }

        private JsonTypeInfo<global::RailEnterprise.Core.Data.WagonType?> Create_NullableWagonType(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.WagonType?>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.WagonType?> jsonTypeInfo))
            {
                // GetNullableConverter wraps the plain WagonType converter taken from the options.
                // A value is written as its member name and null as JSON null, and reading a JSON
                // null gives null.
                JsonConverter converter = JsonMetadataServices.GetNullableConverter<global::RailEnterprise.Core.Data.WagonType>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::RailEnterprise.Core.Data.WagonType?>(options, converter);
            }

            // As with the other infos, the result is marked as coming from this context whether or
            // not a runtime converter was found.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached accessor for the WearParams object metadata built by Create_WearParams.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.WearParams> WearParams
        {
            get => _WearParams ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.WearParams>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.WearParams));
        }

        /// <summary>
        /// Builds WearParams the same way as VehiclesFile, with no parameterless creator: all eight
        /// values are read first, then the object is created in one step.
        /// </summary>
        private JsonTypeInfo<global::RailEnterprise.Core.Data.WearParams> Create_WearParams(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.WearParams>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.WearParams> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::RailEnterprise.Core.Data.WearParams> objectInfo = new JsonObjectInfoValues<global::RailEnterprise.Core.Data.WearParams>
                {
                    // The args order is GradientThreshold 0, GradientWeight 1, HighSpeedThreshold
                    // 2, HighSpeedWeight 3, LoadWeight 4, AgeStepYears 5, AgeStepFactor 6 and
                    // DistanceScale 7. AgeStepYears is the only int, so a parameter table that
                    // placed a double at index 5 would make its cast throw.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.WearParams{GradientThreshold = (double)args[0], GradientWeight = (double)args[1], HighSpeedThreshold = (double)args[2], HighSpeedWeight = (double)args[3], LoadWeight = (double)args[4], AgeStepYears = (int)args[5], AgeStepFactor = (double)args[6], DistanceScale = (double)args[7]},
                    PropertyMetadataInitializer = _ => WearParamsPropInit(options),
                    ConstructorParameterMetadataInitializer = WearParamsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.WearParams).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, Array.Empty<Type>(), modifiers: null),
                    SerializeHandler = WearParamsSerializeHandler
                };

                // Pairs WearParamsPropInit and WearParamsCtorParamInit with the write handler for
                // these options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.WearParams>(options, objectInfo);
                // As with VehiclesFile, a null setting leaves number handling for the thresholds
                // and weights to the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, so a runtime converter's info also reports this context as its
            // resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
