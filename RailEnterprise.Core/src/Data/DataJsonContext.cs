/*
 * Tells System.Text.Json how to read and write the AgreementBalance and AiFile data types, as part
 * of the DataJsonContext partial class. For AgreementBalance, one static method builds the
 * property descriptors with their getters and required flags. A second lists the nine initializer
 * parameters that reading fills, and an instance handler writes an object straight to a
 * Utf8JsonWriter. For AiFile, a cached property asks the options for the type info. Create_AiFile
 * then builds it from an args-based creator, the property and parameter initializers and a
 * serialize handler, unless its first helper call already supplies one. Property index i in each
 * metadata list lines up with parameter Position i.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System;
using System.Text.Json.Serialization.Converters;

#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable IDE0059 // Unnecessary assignment of a value

namespace RailEnterprise.Core.Data
{
    public sealed partial class DataJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Returns nine descriptors in the same order as positions 0 to 8 in
        /// AgreementBalanceCtorParamInit and as the writes in AgreementBalanceSerializeHandler. The
        /// serializer matches parameters to properties by name, so a new member has to be added to
        /// all three places and the array size raised.
        /// </summary>
        private static JsonPropertyInfo[] AgreementBalancePropInit(JsonSerializerOptions options)
        {
            // The size matches the nine infoN blocks below; a tenth block without raising it would
            // throw IndexOutOfRangeException on its assignment.
            var properties = new JsonPropertyInfo[9];

            // Each block reads through a static getter that casts the boxed instance. The setter
            // throws because these members only receive values as member initializers in the
            // args-based creation path. A null Converter leaves the choice of converter to the
            // options, and AttributeProviderFactory reflects the matching public or non-public
            // instance property only when attributes are asked for.
            var info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).MinSeats,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MinSeats",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("MinSeats", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(int), Array.Empty<Type>(), null),
            };

            // CreatePropertyInfo ties the descriptor to these options, so the same values yield
            // separate metadata for each options instance.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);
            // Required means a JSON object without this member makes deserialization throw a
            // JsonException instead of quietly leaving 0.
            properties[0].IsRequired = true;

            // ProposalChance is a double, so the options' double converter reads and writes it,
            // including fractions such as 0.25.
            var info1 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).ProposalChance,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ProposalChance",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("ProposalChance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(double), Array.Empty<Type>(), null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<double>(options, info1);
            // Same required rule as MinSeats: an input lacking ProposalChance fails rather than
            // defaulting to 0.0.
            properties[1].IsRequired = true;

            // FeePerSeatPerMonth is a long, so values above 2,147,483,647 still round-trip, which
            // an int member could not hold.
            var info2 = new JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).FeePerSeatPerMonth,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FeePerSeatPerMonth",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("FeePerSeatPerMonth", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(long), Array.Empty<Type>(), null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo<long>(options, info2);
            // Required like the others, so a missing fee is an error rather than a zero fee.
            properties[2].IsRequired = true;

            // ProposalDays follows the same int pattern as MinSeats, with a getter-only read path.
            var info3 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).ProposalDays,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ProposalDays",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("ProposalDays", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(int), Array.Empty<Type>(), null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);
            properties[3].IsRequired = true;

            // DurationMonths, another required int read through its getter.
            var info4 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).DurationMonths,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DurationMonths",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("DurationMonths", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(int), Array.Empty<Type>(), null),
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo<int>(options, info4);
            properties[4].IsRequired = true;

            // CooldownMonths, another required int read through its getter.
            var info5 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).CooldownMonths,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CooldownMonths",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("CooldownMonths", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(int), Array.Empty<Type>(), null),
            };

            properties[5] = JsonMetadataServices.CreatePropertyInfo<int>(options, info5);
            properties[5].IsRequired = true;

            // MinCoverage is a double, so the finite-value rule on the write side applies to it.
            var info6 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).MinCoverage,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MinCoverage",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("MinCoverage", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(double), Array.Empty<Type>(), null),
            };

            properties[6] = JsonMetadataServices.CreatePropertyInfo<double>(options, info6);
            properties[6].IsRequired = true;

            // BreakDays, a required int in slot 7.
            var info7 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).BreakDays,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "BreakDays",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("BreakDays", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(int), Array.Empty<Type>(), null),
            };

            properties[7] = JsonMetadataServices.CreatePropertyInfo<int>(options, info7);
            properties[7].IsRequired = true;

            // PenaltyMonths is typed double even though the other month counts are int, so
            // fractional values such as 1.5 are kept as written.
            var info8 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.AgreementBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.AgreementBalance)obj).PenaltyMonths,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PenaltyMonths",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AgreementBalance).GetProperty("PenaltyMonths", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, typeof(double), Array.Empty<Type>(), null),
            };

            properties[8] = JsonMetadataServices.CreatePropertyInfo<double>(options, info8);
            // With this line all nine members are required, so a valid AgreementBalance document
            // must carry every one of them.
            properties[8].IsRequired = true;

            // Array order equals write order in the serialize handler, which keeps the metadata
            // and the direct writer in step.
            return properties;
        }

        /// <summary>
        /// Writes an AgreementBalance directly without consulting the property descriptors, so it
        /// always emits all nine members in fixed order. The member names come from the PropName_
        /// fields. A member added elsewhere but not here is left out of the output without any
        /// error.
        /// </summary>
        private void AgreementBalanceSerializeHandler(Utf8JsonWriter writer, global::RailEnterprise.Core.Data.AgreementBalance? value)
        {
            // A null instance is written as the JSON null literal, not as an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // For example, MinSeats 3 and ProposalChance 0.25 come out as the bare numbers 3 and
            // 0.25 under their property-name keys.
            writer.WriteStartObject();
            writer.WriteNumber(PropName_minSeats, value.MinSeats);
            // The double overload of WriteNumber throws ArgumentException for NaN or infinity
            // because JSON has no literal for them, so ProposalChance has to be finite at write
            // time.
            writer.WriteNumber(PropName_proposalChance, value.ProposalChance);
            // The long overload writes all 64 bits exactly, matching the long descriptor above.
            writer.WriteNumber(PropName_feePerSeatPerMonth, value.FeePerSeatPerMonth);
            writer.WriteNumber(PropName_proposalDays, value.ProposalDays);
            writer.WriteNumber(PropName_durationMonths, value.DurationMonths);
            writer.WriteNumber(PropName_cooldownMonths, value.CooldownMonths);
            // MinCoverage is a double, so the same finite-value rule as ProposalChance applies.
            writer.WriteNumber(PropName_minCoverage, value.MinCoverage);
            writer.WriteNumber(PropName_breakDays, value.BreakDays);
            // PenaltyMonths is also a double and has to be finite to be written.
            writer.WriteNumber(PropName_penaltyMonths, value.PenaltyMonths);
            // Closes the object opened above; every path after the null check writes a balanced
            // start and end.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the nine values the creator receives. IsMemberInitializer true means they are
        /// assigned as property initializers on a new object rather than passed to a constructor,
        /// and Position is each value's slot in the args array.
        /// </summary>
        private static JsonParameterInfoValues[] AgreementBalanceCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Name must equal the property name so that the required MinSeats descriptor and
                // slot 0 are bound to the same JSON member.
                Name = "MinSeats",
                ParameterType = typeof(int),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ProposalChance",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "FeePerSeatPerMonth",
                ParameterType = typeof(long),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ProposalDays",
                ParameterType = typeof(int),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DurationMonths",
                ParameterType = typeof(int),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "CooldownMonths",
                ParameterType = typeof(int),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MinCoverage",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BreakDays",
                ParameterType = typeof(int),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "PenaltyMonths",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            }
        };
        /// <summary>
        /// Metadata for type <see cref="global::RailEnterprise.Core.Data.AiFile"/>.
        /// </summary>
        public JsonTypeInfo<global::RailEnterprise.Core.Data.AiFile> AiFile
        {
            // Caches the first result in _AiFile through ??=, so Options.GetTypeInfo runs only
            // while that field is still null. Later calls return the stored instance, cast to the
            // typed JsonTypeInfo.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _AiFile ??= (JsonTypeInfo<global::RailEnterprise.Core.Data.AiFile>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.AiFile));
        }

        /// <summary>
        /// Builds AiFile metadata for the given options. The result is returned with this context
        /// set as its originating resolver.
        /// </summary>
        private JsonTypeInfo<global::RailEnterprise.Core.Data.AiFile> Create_AiFile(JsonSerializerOptions options)
        {
            // When this helper call succeeds, its returned type info is kept as it is and none of
            // the object metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.AiFile>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.AiFile> jsonTypeInfo))
            {
                // Collects the creator, the two initializers and the serialize handler into one
                // description, which CreateObjectInfo turns into type info.
                var objectInfo = new JsonObjectInfoValues<global::RailEnterprise.Core.Data.AiFile>
                {
                    // No parameterless creator is set, so every AiFile read from JSON comes from
                    // the args-based creator below.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.AiFile
                    {
                        // Each args index follows the Position given by AiFileCtorParamInit, so
                        // reordering one list without the other makes these casts fail with
                        // InvalidCastException or put values into the wrong members. Reference
                        // members use nullable casts, so a null slot leaves Schema, Planning, the
                        // lists and the rest null. Version, an int, is unboxed.
                        Schema = (string?)args[0],
                        Version = (int)args[1],
                        Planning = (global::RailEnterprise.Core.Data.AiPlanningParams?)args[2],
                        Market = (global::RailEnterprise.Core.Data.AiMarketParams?)args[3],
                        Personalities = (global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.AiPersonalityDef>?)args[4],
                        CompanyNames = (global::System.Collections.Generic.List<string>?)args[5],
                        Colors = (global::System.Collections.Generic.List<string>?)args[6]
                    },
                    PropertyMetadataInitializer = _ => AiFilePropInit(options),
                    ConstructorParameterMetadataInitializer = AiFileCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiFile).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, Array.Empty<Type>(), null),
                    SerializeHandler = AiFileSerializeHandler
                };

                // PropertyMetadataInitializer ignores its argument and uses the options captured
                // from this method, so the property descriptors are built for the same options as
                // the type info.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.AiFile>(options, objectInfo);
                // A null NumberHandling adds no type-level override, so number handling comes from
                // the options and from each property.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both paths, so type info from the helper is also recorded as coming from this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
