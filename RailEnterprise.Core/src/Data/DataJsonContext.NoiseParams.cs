/*
 * Supplies System.Text.Json metadata for NoiseParams and OperationsParams inside the
 * DataJsonContext partial class, so both types can be read and written without reflecting over
 * their members at run time. For NoiseParams, three pieces must agree on the same nine members.
 * NoiseParamsPropInit describes each property, NoiseParamsCtorParamInit lists them as positioned
 * creation arguments, and NoiseParamsSerializeHandler writes them straight to a Utf8JsonWriter.
 * For OperationsParams, a lazily cached property asks Options for the type info, and
 * Create_OperationsParams assembles it from a creator lambda and helpers defined elsewhere in the
 * class.
 */
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS8601 // Possible null reference assignment

using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace RailEnterprise.Core.Data
{
    /// <summary>
    /// Source-generated JSON context for data classes.
    /// </summary>
    public sealed partial class DataJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds one JsonPropertyInfo per NoiseParams member, bound to the given options. Each
        /// getter casts the boxed object to NoiseParams and reads one value. Each setter always
        /// throws, so deserialization can fill these members only through the positioned creation
        /// arguments, never by assigning them after construction. Array index i here corresponds to
        /// Position i in NoiseParamsCtorParamInit.
        /// </summary>
        private static JsonPropertyInfo[] NoiseParamsPropInit(JsonSerializerOptions options)
        {
            // The length must equal the number of descriptor blocks below. Adding a member to
            // NoiseParams means growing this array, adding a block, adding a matching parameter
            // entry at the next Position, and adding a write call to NoiseParamsSerializeHandler.
            var properties = new JsonPropertyInfo[9];

            // A null Converter makes the runtime use the int converter from options. A null
            // NumberHandling inherits the options setting. A null JsonPropertyName means the JSON
            // name comes from PropertyName, after any naming policy in options.
            // AttributeProviderFactory finds the CLR property by reflection only when attributes
            // are actually requested.
            var info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).Octaves,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Octaves",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("Octaves", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatePropertyInfo turns the plain descriptor into a live JsonPropertyInfo tied to
            // these options, so its converter and name are resolved against them.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);
            // Marked required, so deserializing an object that lacks this member fails with a
            // JsonException instead of leaving Octaves at zero. The same rule is applied to every
            // member below.
            properties[0].IsRequired = true;

            // The first double member, with the same settings as the int block above but using the
            // options' double converter.
            var info1 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).BaseWavelengthKm,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BaseWavelengthKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("BaseWavelengthKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<double>(options, info1);
            properties[1].IsRequired = true;

            var info2 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).Persistence,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Persistence",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("Persistence", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<double>(options, info2);
            properties[2].IsRequired = true;

            var info3 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).Lacunarity,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Lacunarity",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("Lacunarity", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<double>(options, info3);
            properties[3].IsRequired = true;

            // WarpStrengthKm follows the same pattern. Keeping each getter's cast and property
            // name in step with the generic type argument matters, because a double getter
            // returning an int property would not compile.
            var info4 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).WarpStrengthKm,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WarpStrengthKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("WarpStrengthKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<double>(options, info4);
            properties[4].IsRequired = true;

            var info5 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).WarpWavelengthKm,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WarpWavelengthKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("WarpWavelengthKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<double>(options, info5);
            properties[5].IsRequired = true;

            // WarpOctaves switches back to int. The generic argument here must match the
            // ParameterType at Position 6 in NoiseParamsCtorParamInit. Otherwise the boxed value
            // handed to the creator would not unbox to the type it expects.
            var info6 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).WarpOctaves,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WarpOctaves",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("WarpOctaves", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<int>(options, info6);
            properties[6].IsRequired = true;

            var info7 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).RidgeOctaves,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RidgeOctaves",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("RidgeOctaves", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo<int>(options, info7);
            properties[7].IsRequired = true;

            // The last descriptor fills index 8, the final slot of the nine-element array. Writing
            // a tenth block without resizing the array would throw IndexOutOfRangeException when
            // this method first runs.
            var info8 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.NoiseParams),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.NoiseParams)obj).RidgeWavelengthKm,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RidgeWavelengthKm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.NoiseParams).GetProperty("RidgeWavelengthKm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo<double>(options, info8);
            properties[8].IsRequired = true;

            // The runtime uses this array, in index order, for metadata-driven reading and
            // writing, and for matching JSON names to creation parameters.
            return properties;
        }

        /// <summary>
        /// Fast-path writer used when the runtime can skip the metadata path. It emits the nine
        /// members in a fixed order with no per-member null checks, since every member is an int or
        /// a double.
        /// </summary>
        private void NoiseParamsSerializeHandler(Utf8JsonWriter writer, global::RailEnterprise.Core.Data.NoiseParams? value)
        {
            // A null reference becomes a JSON null token rather than an empty object. The
            // required-member checks therefore never apply on the writing side.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Opens the object. Every write below must come before WriteEndObject, or the writer
            // rejects the sequence.
            writer.WriteStartObject();
            // Names come from the PropName_ fields, not from the PropertyName strings above. They
            // must produce the same JSON names the metadata path reads; otherwise a document
            // written here would fail the required checks when read back.
            writer.WriteNumber(PropName_octaves, value.Octaves);
            // Utf8JsonWriter.WriteNumber throws ArgumentException for NaN or infinity. A
            // non-finite double in any of these members stops serialization instead of producing
            // invalid JSON.
            writer.WriteNumber(PropName_baseWavelengthKm, value.BaseWavelengthKm);
            writer.WriteNumber(PropName_persistence, value.Persistence);
            writer.WriteNumber(PropName_lacunarity, value.Lacunarity);
            writer.WriteNumber(PropName_warpStrengthKm, value.WarpStrengthKm);
            writer.WriteNumber(PropName_warpWavelengthKm, value.WarpWavelengthKm);
            writer.WriteNumber(PropName_warpOctaves, value.WarpOctaves);
            writer.WriteNumber(PropName_ridgeOctaves, value.RidgeOctaves);
            writer.WriteNumber(PropName_ridgeWavelengthKm, value.RidgeWavelengthKm);
            // Closes the object, so for a non-null value the output is always exactly one object
            // holding all nine members.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the nine values the creator receives, in argument order. IsMemberInitializer
        /// marks them as init-only properties set through an object initializer, not as real
        /// constructor parameters. Each Name must equal a property name from NoiseParamsPropInit so
        /// the runtime can pair each argument with its JSON member.
        /// </summary>
        private static JsonParameterInfoValues[] NoiseParamsCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Position 0 means the Octaves value is stored at args[0]. IsNullable false makes
                // a JSON null for this member fail rather than becoming zero. All nine entries use
                // the same flags.
                Name = "Octaves",
                ParameterType = typeof(int),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new()
            {
                Name = "BaseWavelengthKm",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new()
            {
                Name = "Persistence",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new()
            {
                Name = "Lacunarity",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new()
            {
                Name = "WarpStrengthKm",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new()
            {
                Name = "WarpWavelengthKm",
                ParameterType = typeof(double),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new()
            {
                Name = "WarpOctaves",
                ParameterType = typeof(int),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new()
            {
                Name = "RidgeOctaves",
                ParameterType = typeof(int),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new()
            {
                Name = "RidgeWavelengthKm",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// The JsonTypeInfo for <see cref="global::RailEnterprise.Core.Data.OperationsParams" />.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.OperationsParams> OperationsParams
        {
            // The ??= caches the result in _OperationsParams, so Options is asked only on the
            // first read. If two threads read it at once, each may call GetTypeInfo; the field
            // then holds whichever result is stored last. GetTypeInfo goes through this context's
            // resolver, which leads to Create_OperationsParams.
            get => _OperationsParams ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.OperationsParams>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.OperationsParams));
        }

        /// <summary>
        /// Builds the type info for OperationsParams against the given options. It does this either
        /// by wrapping a custom converter that the options supply at run time, or by assembling
        /// object metadata from the helpers named in the initializer.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.OperationsParams> Create_OperationsParams(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options carry a converter for OperationsParams, the helper returns type
            // info built around it. The object metadata below is then skipped entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.OperationsParams>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.OperationsParams> jsonTypeInfo))
            {
                // Gathers the pieces the runtime needs to build the object metadata. Property and
                // parameter metadata are supplied as callbacks, so that work runs only when the
                // runtime asks for it.
                var objectInfo = new JsonObjectInfoValues<global::RailEnterprise.Core.Data.OperationsParams>
                {
                    // A null ObjectCreator means the runtime has no parameterless path, so reading
                    // always goes through the args lambda. Its casts fix the argument order. For
                    // example, args[0] must be a boxed int for MaxVehiclesPerTrain and args[1] a
                    // boxed double for MaxTurnDeg. If OperationsParamsCtorParamInit swapped those
                    // two positions, (int)args[0] would meet a boxed double and throw
                    // InvalidCastException.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.OperationsParams{MaxVehiclesPerTrain = (int)args[0], MaxTurnDeg = (double)args[1], LookaheadMarginM = (double)args[2], WaitWarningDays = (int)args[3], DefaultMaxWaitDays = (int)args[4], LineRunTimeMargin = (double)args[5], DefaultLineSpeedKmh = (double)args[6]},
                    PropertyMetadataInitializer = _ => OperationsParamsPropInit(options),
                    ConstructorParameterMetadataInitializer = OperationsParamsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.OperationsParams).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = OperationsParamsSerializeHandler
                };

                // CreateObjectInfo combines the creator, callbacks and serialize handler into a
                // JsonTypeInfo tied to these options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.OperationsParams>(options, objectInfo);
                // A null NumberHandling makes OperationsParams inherit whatever number handling
                // the options define, instead of overriding it for this type.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, including the custom-converter one, so every result records
            // this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            // Returns the finished info. The OperationsParams property above keeps whatever
            // Options.GetTypeInfo hands back for this type.
            return jsonTypeInfo;
        }
    }
}
