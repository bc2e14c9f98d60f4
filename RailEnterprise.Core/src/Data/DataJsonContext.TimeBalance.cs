/*
 * Supplies the System.Text.Json metadata that lets DataJsonContext read and write the TimeBalance
 * and TownBalance configuration records. Each type is exposed through a cached property that asks
 * Options for its JsonTypeInfo. The options resolve that type info through this context, which
 * builds it from property descriptors, constructor-parameter descriptors, a creator delegate and a
 * direct-write handler. Reading goes through the parameterized creator, which fills the init-only
 * members in one object initializer. Writing can use the handler, which emits camelCase names in a
 * fixed order. The context options reject comments, trailing commas, unknown members and quoted
 * numbers, and they write indented output.
 */
using System;
using System.Buffers;
using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Data
{
    /// <summary>Dedicated source-generated serializer context for Core types.</summary>
    [System.Text.Json.Serialization.JsonSourceGenerationOptions(JsonSerializerDefaults.Web, UseStringEnumConverter=true, WriteIndented=true, ReadCommentHandling=System.Text.Json.JsonCommentHandling.Disallow, AllowTrailingCommas=false, UnmappedMemberHandling=System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow, NumberHandling=System.Text.Json.Serialization.JsonNumberHandling.Strict)]
    [System.Text.Json.Serialization.JsonSerializable(typeof(GoodsFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(IndustriesFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(VehiclesFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ErasFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(TiersFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(BalanceFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(DifficultyFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ConstructionFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(MaintenanceFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(AiFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ContractsFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(RegionsFile))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(DifficultyDef))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.2326")]
    public sealed partial class DataJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        // Cache for the TownBalance type info, filled on the first read of the TownBalance
        // property and null until then.
        private JsonTypeInfo<global::RailEnterprise.Core.Data.TownBalance>? _TownBalance;
        // Cache for the TimeBalance type info, filled on the first read of the TimeBalance
        // property and null until then.
        private JsonTypeInfo<global::RailEnterprise.Core.Data.TimeBalance>? _TimeBalance;
        // Names are encoded once, as static fields, so the serialize handler writes escaped UTF-8
        // names without encoding strings on each call; they are spelled in camelCase to match the
        // names the web naming policy produces when reading.
        private static readonly JsonEncodedText PropName_tickMs = JsonEncodedText.Encode("tickMs");
        private static readonly JsonEncodedText PropName_ticksPerDay = JsonEncodedText.Encode("ticksPerDay");
        private static readonly JsonEncodedText PropName_daysPerMonth = JsonEncodedText.Encode("daysPerMonth");
        private static readonly JsonEncodedText PropName_monthsPerYear = JsonEncodedText.Encode("monthsPerYear");
        private static readonly JsonEncodedText PropName_trainClockFactor = JsonEncodedText.Encode("trainClockFactor");
        private static readonly JsonEncodedText PropName_speeds = JsonEncodedText.Encode("speeds");
        private static readonly JsonEncodedText PropName_defaultStartYear = JsonEncodedText.Encode("defaultStartYear");
        public JsonTypeInfo<global::RailEnterprise.Core.Data.TimeBalance> TimeBalance
        {
            // The first read asks Options.GetTypeInfo, which resolves through this context, then
            // stores the result in _TimeBalance so later reads skip the lookup.
            get => _TimeBalance ?? (_TimeBalance = (JsonTypeInfo<global::RailEnterprise.Core.Data.TimeBalance>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.TimeBalance)));
        }
        // Builds the property descriptors that the metadata-driven reader and writer use. Each
        // getter reads straight from the record. Each setter throws because the members are
        // init-only, so values reach the object only through the constructor-parameter path in
        // TimeBalanceCtorParamInit. JsonPropertyName is null, so the JSON name comes from the
        // options' naming policy; the web defaults turn TickMs into tickMs.
        private static JsonPropertyInfo[] TimeBalancePropInit(JsonSerializerOptions options)
        {
            // The array length must equal the number of descriptors filled below, and each index
            // must be written exactly once; an unfilled slot would stay null.
            var properties = new JsonPropertyInfo[7];
            var info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TimeBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TimeBalance)obj).TickMs,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "TickMs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TimeBalance).GetProperty("TickMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            // CreatePropertyInfo binds the descriptor to these options, so the naming policy and
            // the strict number handling apply to this property.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);
            // A required property makes an object without tickMs fail deserialization with a
            // JsonException rather than leaving TickMs at zero; every other TimeBalance property
            // below gets the same flag.
            properties[0].IsRequired = true;
            var info1 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TimeBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TimeBalance)obj).TicksPerDay,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "TicksPerDay",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TimeBalance).GetProperty("TicksPerDay", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<int>(options, info1);
            properties[1].IsRequired = true;
            var info2 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TimeBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TimeBalance)obj).DaysPerMonth,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "DaysPerMonth",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TimeBalance).GetProperty("DaysPerMonth", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<int>(options, info2);
            properties[2].IsRequired = true;
            var info3 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TimeBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TimeBalance)obj).MonthsPerYear,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "MonthsPerYear",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TimeBalance).GetProperty("MonthsPerYear", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);
            properties[3].IsRequired = true;
            // TrainClockFactor is the only floating-point member, and with strict number handling
            // a JSON value of 1.5 is accepted while the quoted string "1.5" is rejected.
            var info4 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TimeBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TimeBalance)obj).TrainClockFactor,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "TrainClockFactor",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TimeBalance).GetProperty("TrainClockFactor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<double>(options, info4);
            properties[4].IsRequired = true;
            // Speeds is the only reference-typed member, so it is the only one whose null handling
            // needs to be set explicitly after creation.
            var info5 = new JsonPropertyInfoValues<int[]?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TimeBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TimeBalance)obj).Speeds,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Speeds",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TimeBalance).GetProperty("Speeds", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int[]), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<int[]>(options, info5);
            properties[5].IsRequired = true;
            // These two flags record that Speeds is non-nullable for both reading and writing; the
            // serializer rejects a null array only when the options respect nullable annotations,
            // which the attribute on this class does not turn on.
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;
            var info6 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::RailEnterprise.Core.Data.TimeBalance),
                Converter = null,
                Getter = static obj => ((global::RailEnterprise.Core.Data.TimeBalance)obj).DefaultStartYear,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "DefaultStartYear",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TimeBalance).GetProperty("DefaultStartYear", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<int>(options, info6);
            properties[6].IsRequired = true;
            return properties;
        }
        // Writes a TimeBalance straight to the writer without consulting the property descriptors,
        // and a null value becomes a JSON null. It must stay in step with TimeBalancePropInit,
        // because a member added there but not here would be left out of output written by this
        // path. Example: TickMs 50 and Speeds [1, 2, 4] give an object containing "tickMs": 50 and
        // "speeds": [1, 2, 4], indented per the options.
        private void TimeBalanceSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.TimeBalance? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteNumber(PropName_tickMs, value.TickMs);
            writer.WriteNumber(PropName_ticksPerDay, value.TicksPerDay);
            writer.WriteNumber(PropName_daysPerMonth, value.DaysPerMonth);
            writer.WriteNumber(PropName_monthsPerYear, value.MonthsPerYear);
            // Utf8JsonWriter refuses NaN and infinity in WriteNumber, so a TrainClockFactor
            // holding either value makes serialization throw here.
            writer.WriteNumber(PropName_trainClockFactor, value.TrainClockFactor);
            // The array value needs its own handler, so the name is written first and
            // Int32ArraySerializeHandler writes the value that follows it.
            writer.WritePropertyName(PropName_speeds);
            Int32ArraySerializeHandler(writer, value.Speeds);
            // DefaultStartYear is written after Speeds, matching the descriptor order, so output
            // keeps the same member order as the property list.
            writer.WriteNumber(PropName_defaultStartYear, value.DefaultStartYear);
            writer.WriteEndObject();
        }
        // Describes the values the reader collects before it creates a TimeBalance. Position is
        // the index of each value in the argument array handed to the creator, and Name ties that
        // value to the property of the same name. IsMemberInitializer marks each value as an
        // init-only member set in an object initializer rather than a real constructor argument,
        // which is why the property setters above never run.
        private static JsonParameterInfoValues[] TimeBalanceCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // The name must match a PropertyName in TimeBalancePropInit, or the value read for
                // that property cannot be matched to this slot.
                Name = "TickMs",
                ParameterType = typeof(int),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "TicksPerDay",
                ParameterType = typeof(int),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "DaysPerMonth",
                ParameterType = typeof(int),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "MonthsPerYear",
                ParameterType = typeof(int),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "TrainClockFactor",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "Speeds",
                ParameterType = typeof(int[]),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "DefaultStartYear",
                ParameterType = typeof(int),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
        public JsonTypeInfo<global::RailEnterprise.Core.Data.TownBalance> TownBalance
        {
            // Lazily resolves and caches the TownBalance type info, in the same way as the
            // TimeBalance property.
            get => _TownBalance ?? (_TownBalance = (JsonTypeInfo<global::RailEnterprise.Core.Data.TownBalance>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.TownBalance)));
        }
        // Builds the TownBalance type info when the options ask this context for it.
        private JsonTypeInfo<global::RailEnterprise.Core.Data.TownBalance> Create_TownBalance(JsonSerializerOptions options)
        {
            // If the options carry a converter registered for TownBalance at runtime, that
            // converter's type info is used as is and the metadata below is never built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.TownBalance>(options, out JsonTypeInfo<global::RailEnterprise.Core.Data.TownBalance> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::RailEnterprise.Core.Data.TownBalance>
                {
                    // With no ObjectCreator, every read goes through the parameterized creator,
                    // which unboxes the collected values by index. For example, args[0] becomes
                    // WorkDissatisfactionDecayDays as an int and args[21] becomes MaxPopulation.
                    // Each index must match the Position given in TownBalanceCtorParamInit;
                    // otherwise a cast throws InvalidCastException, or two values of the same type
                    // land on each other's members.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.TownBalance{ WorkDissatisfactionDecayDays = (int)args[0], DemandPriceFactorMin = (double)args[1], DemandPriceFactorMax = (double)args[2], PopulationMilestone = (int)args[3], BaseGrowth = (double)args[4], SatisfactionWeight = (double)args[5], EmploymentWeight = (double)args[6], EmploymentPivot = (double)args[7], MaxMonthlyGrowth = (double)args[8], SatisfactionPivot = (double)args[9], WorkforceShare = (double)args[10], StaffShare = (double)args[11], StaffMinPopulation = (int)args[12], StaffMinServices = (int)args[13], ServicesSatisfactionThreshold = (double)args[14], BaseServicesPerPopulation = (int)args[15], ServiceJobsShare = (double)args[16], SatisfactionEmaDays = (int)args[17], InitialSatisfaction = (double)args[18], StockDays = (int)args[19], WorkSatisfactionPenalty = (double)args[20], MaxPopulation = (int)args[21] },
                    PropertyMetadataInitializer = _ => TownBalancePropInit(options),
                    ConstructorParameterMetadataInitializer = TownBalanceCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.TownBalance).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = TownBalanceSerializeHandler
                };
                // CreateObjectInfo combines the creator, the property and parameter initializers
                // and the serialize handler into one JsonTypeInfo tied to these options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
				// Null means TownBalance sets no number handling of its own, so the options-level
				// strict setting applies to its numbers.
				jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            // This runs on both the runtime-converter path and the metadata path, so the returned
            // type info always records this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
