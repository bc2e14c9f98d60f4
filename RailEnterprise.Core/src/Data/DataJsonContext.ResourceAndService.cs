/*
 * Supplies System.Text.Json contract metadata and direct writers for ResourceAbundance,
 * ResourceKind and ResourceKind?, ServiceIntervals and ServiceParams, and exposes a cached
 * type-info property for SignalTypeDef. Each public property resolves its JsonTypeInfo through
 * Options on first use and keeps it in a backing field, and the Create_ methods build such info,
 * first deferring to any converter registered on the options at runtime. For an object type, three
 * lists must stay in step: a property list gives each member's getter and required flag, a
 * parameter list gives the same members with positions, and a creator delegate builds the object
 * from an argument array indexed by those positions. Writing can use a handler that emits each
 * member in a fixed order, while reading fills the init-only members only through the creator.
 */
#pragma warning disable CS0618 // 'JsonSerializableAttribute.IgnoreUnknownTypes' is obsolete. IgnoreUnknownTypes is unused by the source generator and retained for compatibility.
#nullable disable annotations // Unconstrained type parameters intentionally receive 'default' values in generated code.
#pragma warning disable CS0162 // Unreachable code: generated null checks when referenced types do not contain nulls.
#pragma warning disable IL3050 // Suppress RequiresDynamicCode since NativeAOT is not supported
#pragma warning disable IL2026 // Suppress RequiresUnreferencedCode since it's a known-safe RUC
#pragma warning disable CA1062 // Suppress null checks since it's a known condition in our code
#pragma warning disable CS1591 // Suppress missing XML documentation warnings

namespace RailEnterprise.Core.Data
{
    using global::System;
    using global::System.Buffers;
    using global::System.Buffers.Binary;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Globalization;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.InteropServices;
    using global::System.Text;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Nodes;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    public sealed partial class DataJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the member list for ResourceAbundance: four double members, Coal, Iron, Stone and
        /// Oil, in that order, each with a getter, a throwing setter and a required flag. The index
        /// of each entry matches the Position given to the same name in
        /// ResourceAbundanceCtorParamInit, and options is handed to every CreatePropertyInfo call
        /// so each member picks up the converters and policies carried by those options.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ResourceAbundancePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length must equal the number of members filled in below; adding a member without
            // growing it makes the extra assignment throw IndexOutOfRangeException.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            // Coal is described as a public, non-virtual instance property of type double; with
            // Converter null, the double converter held by options reads and writes it.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                // The getter casts the boxed object back to ResourceAbundance to read Coal. The
                // setter throws because Coal can only be assigned in an object initializer, so
                // values read from JSON reach it through the creator's argument array instead.
                // With JsonPropertyName null, the JSON name is Coal unless the options carry a
                // naming policy.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ResourceAbundance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ResourceAbundance)obj).Coal,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Coal",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ResourceAbundance).GetProperty("Coal", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            // CreatePropertyInfo combines the values above with options into the runtime
            // descriptor stored at slot 0, the same position Coal has in the parameter list.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info0);
            // Marking Coal required means reading a ResourceAbundance object with no Coal key
            // throws JsonException instead of leaving Coal at 0; for example an object holding
            // only Iron, Stone and Oil is rejected.
            properties[0].IsRequired = true;

            // Iron follows the same pattern as Coal and lands at slot 1, matching Position 1 for
            // Iron in the parameter list.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ResourceAbundance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ResourceAbundance)obj).Iron,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Iron",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ResourceAbundance).GetProperty("Iron", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info1);
            // All four ResourceAbundance members are required, so a valid JSON object must carry
            // every one of their keys.
            properties[1].IsRequired = true;

            // Stone is described like Coal and lands at slot 2, matching Position 2.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ResourceAbundance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ResourceAbundance)obj).Stone,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Stone",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ResourceAbundance).GetProperty("Stone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info2);
            properties[2].IsRequired = true;

            // Oil is described like Coal and fills slot 3, the last slot of the four-element
            // array.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ResourceAbundance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ResourceAbundance)obj).Oil,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Oil",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ResourceAbundance).GetProperty("Oil", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info3);
            properties[3].IsRequired = true;

            // The order of this array is the order the members are visited on the metadata-driven
            // path, and it matches the order ResourceAbundanceSerializeHandler writes them in.
            return properties;
        }

        /// <summary>
        /// Writes a ResourceAbundance straight to the writer without consulting the property list:
        /// a null reference becomes the JSON literal null, anything else an object with four number
        /// members in the order Coal, Iron, Stone, Oil. The member names come from the PropName_
        /// fields, not from the PropertyName values above, so renaming a member means keeping both
        /// in agreement.
        /// </summary>
        private void ResourceAbundanceSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.ResourceAbundance? value)
        {
            // Returning right after WriteNullValue keeps the writer balanced, because no start or
            // end object is written for a null value.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Start and end object calls must pair up; Utf8JsonWriter tracks nesting depth and,
            // with its default validation, rejects output that leaves an object open.
            writer.WriteStartObject();
            // Unlike the metadata path, this writer ignores per-member converters and number
            // handling; each value goes straight to WriteNumber as a double.
            writer.WriteNumber(PropName_coal, value.Coal);
            writer.WriteNumber(PropName_iron, value.Iron);
            writer.WriteNumber(PropName_stone, value.Stone);
            writer.WriteNumber(PropName_oil, value.Oil);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the four values the creator receives, one per member. Position is the index into
        /// the args array the creator reads, so Coal at Position 0 arrives as args[0].
        /// IsMemberInitializer true marks each as an object-initializer member rather than a real
        /// constructor parameter, and ParameterType double must match the unboxing cast the creator
        /// applies to that slot.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ResourceAbundanceCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Each Name must match the PropertyName of the member it feeds, since reading
                // pairs JSON members with creator slots by name; for example a JSON Iron value of
                // 2.5 is placed at Position 1, the slot named Iron.
                Name = "Coal",
                ParameterType = typeof(double),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Iron",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Stone",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Oil",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// The JsonTypeInfo for global::RailEnterprise.Core.Data.ResourceKind
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ResourceKind> ResourceKind
        {
            // The ??= stores the first result in _ResourceKind, so Options.GetTypeInfo runs only
            // while that field is null and later reads reuse it. Two threads reading at the same
            // moment may both call GetTypeInfo, and whichever writes last is kept.
            get => _ResourceKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ResourceKind>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.ResourceKind));
        }

        /// <summary>
        /// Builds the type info for the ResourceKind enum. A converter registered on options at
        /// runtime wins; otherwise ResourceKind is read and written by JsonStringEnumConverter, so
        /// values appear as their member names rather than as numbers.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ResourceKind> Create_ResourceKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.ResourceKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ResourceKind> jsonTypeInfo))
            {
                // JsonStringEnumConverter<T> is a converter factory, so ExpandConverter turns it
                // into the concrete converter for ResourceKind before it is wrapped in a value
                // info.
                var typeInfoCreationHelper = new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::RailEnterprise.Core.Data.ResourceKind>();
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::RailEnterprise.Core.Data.ResourceKind), typeInfoCreationHelper, options, true);

                // CreateValueInfo yields a type info with no member list; the converter alone
                // reads and writes the whole value.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::RailEnterprise.Core.Data.ResourceKind>(options, converter);
            }

            // Set on both branches, so the type info names this context as its source even when it
            // came from a runtime converter.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ResourceKind?> NullableResourceKind
        {
            // Cached like ResourceKind but in its own field, because ResourceKind? resolves to a
            // separate type info.
            get => _NullableResourceKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ResourceKind?>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.ResourceKind?));
        }

        /// <summary>
        /// Builds the type info for ResourceKind?. Unless a runtime converter is registered for it,
        /// GetNullableConverter wraps the converter that options hold for ResourceKind, so a JSON
        /// null maps to a null value and any other token is handed to that underlying converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ResourceKind?> Create_NullableResourceKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.ResourceKind?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ResourceKind?> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::RailEnterprise.Core.Data.ResourceKind>(options);

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::RailEnterprise.Core.Data.ResourceKind?>(options, converter);
            }

            // As with ResourceKind, the source is recorded on both branches before the type info
            // is returned.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ServiceIntervals> ServiceIntervals
        {
            // Same lazy caching, with _ServiceIntervals staying null until the first read.
            get => _ServiceIntervals ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ServiceIntervals>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.ServiceIntervals));
        }

        /// <summary>
        /// Builds the object contract for ServiceIntervals when no runtime converter is registered
        /// for it. Reading goes through ObjectWithParameterizedConstructorCreator: the reader fills
        /// an argument array by matching JSON members to the entries of
        /// ServiceIntervalsCtorParamInit, then the creator builds the object from those five
        /// values. Writing can use ServiceIntervalsSerializeHandler or the getters from
        /// ServiceIntervalsPropInit.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ServiceIntervals> Create_ServiceIntervals(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.ServiceIntervals>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ServiceIntervals> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.ServiceIntervals>
                {
                    // ObjectCreator is null, so there is no path that creates an empty
                    // ServiceIntervals and sets members afterwards; every instance read from JSON
                    // is built in one initializer.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args =>
                    {
                        // For example, members InspectionKm 5000, InspectionDays 30, ServiceKm
                        // 20000, ServiceDays 90 and OverhaulYears 6 arrive as args holding 5000.0,
                        // 30, 20000.0, 90 and 6 at indexes 0 to 4, and each is copied to the
                        // member named at that position.
                        return new global::RailEnterprise.Core.Data.ServiceIntervals
                        {
                            // Values are unboxed with exact-type casts, so each args index must
                            // agree with Position and ParameterType in
                            // ServiceIntervalsCtorParamInit; a mismatch, such as an int slot read
                            // back as double, throws InvalidCastException.
                            InspectionKm = (double)args[0],
                            InspectionDays = (int)args[1],
                            ServiceKm = (double)args[2],
                            ServiceDays = (int)args[3],
                            OverhaulYears = (int)args[4],

                        };
                    },
                    PropertyMetadataInitializer = _ => ServiceIntervalsPropInit(options),
                    ConstructorParameterMetadataInitializer = ServiceIntervalsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ServiceIntervals).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = ServiceIntervalsSerializeHandler
                };

                // CreateObjectInfo turns the values above into the runtime contract; the property
                // and parameter lists come from the initializer delegates, and the property
                // initializer uses the options passed to this method.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.ServiceIntervals>(options, objectInfo);
                // A null NumberHandling leaves number handling to the options, so, for instance,
                // numbers written as JSON strings are accepted only if the options allow them.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            // The source is recorded here for both the runtime-converter result and the object
            // contract built above.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the five ServiceIntervals members in the order InspectionKm, InspectionDays,
        /// ServiceKm, ServiceDays, OverhaulYears. Two are double and three are int, and the generic
        /// argument of each JsonPropertyInfoValues and CreatePropertyInfo call must match the
        /// member's type.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ServiceIntervalsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Sized for exactly five members; the slot indexes below run from 0 to 4.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            // InspectionKm is a double and takes slot 0, matching Position 0 in the parameter
            // list.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                // As with ResourceAbundance, the getter casts back to ServiceIntervals and the
                // setter throws because the member is init-only; reading fills it through the
                // creator.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ServiceIntervals),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ServiceIntervals)obj).InspectionKm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "InspectionKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ServiceIntervals).GetProperty("InspectionKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info0);
            // Every ServiceIntervals member is required, so an object missing, say, OverhaulYears
            // fails to read rather than defaulting it to 0.
            properties[0].IsRequired = true;

            // InspectionDays is an int, so the int converter handles it; a JSON value such as 30.5
            // fails to read because it is not an integer.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                // The reflection lookup passes typeof(int) as the expected property type, so it
                // must change with the member's type or the lookup finds no property.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ServiceIntervals),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ServiceIntervals)obj).InspectionDays,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "InspectionDays",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ServiceIntervals).GetProperty("InspectionDays", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);
            properties[1].IsRequired = true;

            // ServiceKm is a double at slot 2, matching Position 2.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ServiceIntervals),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ServiceIntervals)obj).ServiceKm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "ServiceKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ServiceIntervals).GetProperty("ServiceKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info2);
            properties[2].IsRequired = true;

            // ServiceDays is an int at slot 3, matching Position 3.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ServiceIntervals),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ServiceIntervals)obj).ServiceDays,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "ServiceDays",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ServiceIntervals).GetProperty("ServiceDays", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info3);
            properties[3].IsRequired = true;

            // OverhaulYears is an int and fills the last slot, 4.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ServiceIntervals),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ServiceIntervals)obj).OverhaulYears,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "OverhaulYears",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ServiceIntervals).GetProperty("OverhaulYears", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info4);
            properties[4].IsRequired = true;

            // The returned order matches the write order in ServiceIntervalsSerializeHandler and
            // the positions in ServiceIntervalsCtorParamInit.
            return properties;
        }

        /// <summary>
        /// Writes a ServiceIntervals object directly: null becomes the JSON literal null, otherwise
        /// five number members in the same order as the property list, named by the PropName_
        /// fields.
        /// </summary>
        private void ServiceIntervalsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.ServiceIntervals? value)
        {
            // A null value writes only the literal and skips the object, keeping start and end
            // calls paired.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Member order below is fixed by this code, independent of the array order built in
            // ServiceIntervalsPropInit.
            writer.WriteStartObject();
            writer.WriteNumber(PropName_inspectionKm, value.InspectionKm);
            // This resolves to the int overload of WriteNumber, so 30 is written as 30 with no
            // fractional part, while the double members use the double overload.
            writer.WriteNumber(PropName_inspectionDays, value.InspectionDays);
            writer.WriteNumber(PropName_serviceKm, value.ServiceKm);
            writer.WriteNumber(PropName_serviceDays, value.ServiceDays);
            writer.WriteNumber(PropName_overhaulYears, value.OverhaulYears);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the five creator slots for ServiceIntervals; each ParameterType must equal the
        /// cast the creator applies at that Position, so slots 1, 3 and 4 are int and slots 0 and 2
        /// are double.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ServiceIntervalsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Names match the PropertyName values in ServiceIntervalsPropInit so JSON members
                // are routed to the right slot.
                Name = "InspectionKm",
                ParameterType = typeof(double),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "InspectionDays",
                ParameterType = typeof(int),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ServiceKm",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ServiceDays",
                ParameterType = typeof(int),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "OverhaulYears",
                ParameterType = typeof(int),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ServiceParams> ServiceParams
        {
            // Caches the ServiceParams type info in _ServiceParams after the first lookup through
            // Options.
            get => _ServiceParams ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ServiceParams>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.ServiceParams));
        }

        /// <summary>
        /// Builds the object contract for ServiceParams, which has one double member, Plus; the
        /// shape matches ServiceIntervals, with a single creator slot and one required member.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ServiceParams> Create_ServiceParams(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.ServiceParams>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.ServiceParams> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.ServiceParams>
                {
                    // With ObjectCreator null, ServiceParams read from JSON is always built by the
                    // creator below.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args =>
                    {
                        // Plus is the only parameter, at Position 0, so the creator reads it from
                        // args[0] and unboxes it as double.
                        return new global::RailEnterprise.Core.Data.ServiceParams
                        {
                            Plus = (double)args[0],

                        };
                    },
                    PropertyMetadataInitializer = _ => ServiceParamsPropInit(options),
                    ConstructorParameterMetadataInitializer = ServiceParamsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ServiceParams).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = ServiceParamsSerializeHandler
                };

                // Creates the runtime contract from the values above, with the property list built
                // from the options passed to this method.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.ServiceParams>(options, objectInfo);
                // Number handling is left to the options, as for ServiceIntervals.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the single-entry member list for ServiceParams; the same getter, throwing-setter
        /// and required pattern applies to Plus.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ServiceParamsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // One slot, for Plus only.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.ServiceParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.ServiceParams)obj).Plus,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Plus",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.ServiceParams).GetProperty("Plus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info0);
            // Because Plus is required, an empty JSON object fails to read as ServiceParams
            // instead of yielding Plus = 0.
            properties[0].IsRequired = true;

            return properties;
        }

        /// <summary>
        /// Writes ServiceParams as null or as an object with one number member, Plus.
        /// </summary>
        private void ServiceParamsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.ServiceParams? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // The JSON name comes from PropName_plus, which must stay in agreement with the
            // PropertyName used on the reading side.
            writer.WriteNumber(PropName_plus, value.Plus);
            writer.WriteEndObject();
        }

        /// <summary>
        /// A single creator slot, Plus at Position 0, typed double to match the creator's cast.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ServiceParamsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // This Name must equal the PropertyName of Plus for the reader to route the JSON
                // value into args[0].
                Name = "Plus",
                ParameterType = typeof(double),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.SignalTypeDef> SignalTypeDef
        {
            // Caches the SignalTypeDef type info in _SignalTypeDef in the same way as the other
            // properties, resolving it through Options only while the field is null.
            get => _SignalTypeDef ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.SignalTypeDef>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.SignalTypeDef));
        }
    }
}

#pragma warning restore CS0618
#pragma warning restore CA1062
#pragma warning restore CS0162
#pragma warning restore IL3050
#pragma warning restore IL2026
