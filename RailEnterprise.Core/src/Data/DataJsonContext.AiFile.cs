/*
 * Describes to System.Text.Json how an AiFile and its AiMarketParams section are read from and
 * written to JSON. For reading, every property setter throws because the members are init-only, so
 * values travel as constructor arguments whose positions match the property indexes and are then
 * applied through an object initializer, as the creator lambda for AiMarketParams shows. For
 * writing, AiFileSerializeHandler emits AiFile's members in a fixed order and hands nested objects
 * and lists to sibling handlers in the same context. AiMarketParams metadata is resolved through
 * Options on first access and cached in a field.
 */
using System.Text.Json.Serialization;
namespace RailEnterprise.Core.Data;

public sealed partial class DataJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Cache behind the AiMarketParams property; it stays null until the first get resolves and
    /// stores the type info.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.AiMarketParams>? _AiMarketParams;
    /// <summary>
    /// Pre-encoded JSON key that AiFileSerializeHandler writes before the Schema value; it is
    /// encoded once and reused on every write.
    /// </summary>
    private static readonly global::System.Text.Json.JsonEncodedText EncodedPropName_24736368656D61;
    /// <summary>
    /// Pre-encoded keys for the remaining AiFile members, used by AiFileSerializeHandler in the
    /// same order as they are declared here.
    /// </summary>
    private static readonly global::System.Text.Json.JsonEncodedText PropName_version;
    private static readonly global::System.Text.Json.JsonEncodedText PropName_planning;
    private static readonly global::System.Text.Json.JsonEncodedText PropName_market;
    private static readonly global::System.Text.Json.JsonEncodedText PropName_personalities;
    private static readonly global::System.Text.Json.JsonEncodedText PropName_companyNames;
    private static readonly global::System.Text.Json.JsonEncodedText PropName_colors;

    /// <summary>
    /// Metadata for the root AiFile type; callers pass it to JsonSerializer so no reflection-based
    /// contract has to be built.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.AiFile> AiFile { get; }

    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.AiPersonalityDef> AiPersonalityDef { get; }

    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.AiPlanningParams> AiPlanningParams { get; }

    /// <summary>
    /// Builds the seven property descriptors for AiFile; each array index equals the Position of
    /// the matching constructor parameter in AiFileCtorParamInit, which is how a read value is
    /// routed to the right member.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AiFilePropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            // The Getter casts the boxed object and reads the member for writing, while the Setter
            // always throws, so a value read from JSON can only reach the object through the
            // constructor-parameter path. JsonPropertyName "$schema" overrides the key for Schema
            // only; the other members leave it null and take their key from PropertyName and the
            // options.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::RailEnterprise.Core.Data.AiFile),
            Converter = null,
            Getter = static obj => ((global::RailEnterprise.Core.Data.AiFile)obj).Schema,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Schema",
            JsonPropertyName = "$schema",
            AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiFile).GetProperty("Schema", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // Schema is the only member not marked required, and its constructor parameter is
        // nullable, so a document may leave it out or set it to null.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::RailEnterprise.Core.Data.AiFile),
            Converter = null,
            Getter = static obj => ((global::RailEnterprise.Core.Data.AiFile)obj).Version,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Version",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiFile).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);
        // Version is required: a document that lacks its key fails to deserialize instead of
        // yielding the default 0.
        properties[1].IsRequired = true;

        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.AiPlanningParams>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::RailEnterprise.Core.Data.AiFile),
            Converter = null,
            Getter = static obj => ((global::RailEnterprise.Core.Data.AiFile)obj).Planning,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Planning",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiFile).GetProperty("Planning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::RailEnterprise.Core.Data.AiPlanningParams), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::RailEnterprise.Core.Data.AiPlanningParams>(options, info2);
        properties[2].IsRequired = true;
        // Marking the member non-nullable lets the serializer reject a JSON null for it when the
        // options enable nullable-annotation checks; IsRequired alone only demands that the key be
        // present.
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;

        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::RailEnterprise.Core.Data.AiMarketParams>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::RailEnterprise.Core.Data.AiFile),
            Converter = null,
            Getter = static obj => ((global::RailEnterprise.Core.Data.AiFile)obj).Market,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Market",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiFile).GetProperty("Market", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::RailEnterprise.Core.Data.AiMarketParams), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::RailEnterprise.Core.Data.AiMarketParams>(options, info3);
        properties[3].IsRequired = true;
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;

        // The personalities list is required and non-nullable like the other nested members; its
        // elements are written by ListAiPersonalityDefSerializeHandler.
        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.AiPersonalityDef>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::RailEnterprise.Core.Data.AiFile),
            Converter = null,
            Getter = static obj => ((global::RailEnterprise.Core.Data.AiFile)obj).Personalities,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Personalities",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiFile).GetProperty("Personalities", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.AiPersonalityDef>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.AiPersonalityDef>>(options, info4);
        properties[4].IsRequired = true;
        properties[4].IsGetNullable = false;
        properties[4].IsSetNullable = false;

        // CompanyNames and Colors share the List<string> type, so both descriptors differ only in
        // the getter, the name and the array slot (5 and 6).
        var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<string>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::RailEnterprise.Core.Data.AiFile),
            Converter = null,
            Getter = static obj => ((global::RailEnterprise.Core.Data.AiFile)obj).CompanyNames,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "CompanyNames",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiFile).GetProperty("CompanyNames", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>>(options, info5);
        properties[5].IsRequired = true;
        properties[5].IsGetNullable = false;
        properties[5].IsSetNullable = false;

        var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<string>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::RailEnterprise.Core.Data.AiFile),
            Converter = null,
            Getter = static obj => ((global::RailEnterprise.Core.Data.AiFile)obj).Colors,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Colors",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiFile).GetProperty("Colors", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>>(options, info6);
        properties[6].IsRequired = true;
        properties[6].IsGetNullable = false;
        properties[6].IsSetNullable = false;

        // The caller receives all seven descriptors, with the required and nullability flags
        // already set on every entry except Schema.
        return properties;
    }

    /// <summary>
    /// Writes an AiFile straight to the writer without consulting the property metadata; a null
    /// AiFile becomes a JSON null literal, and otherwise exactly seven keys are written in a fixed
    /// order.
    /// </summary>
    private void AiFileSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::RailEnterprise.Core.Data.AiFile? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // Schema is written with WriteString, which emits a JSON null when the string is null,
        // matching its nullable constructor parameter.
        writer.WriteString(EncodedPropName_24736368656D61, value.Schema);
        writer.WriteNumber(PropName_version, value.Version);
        // Inside an object the writer needs a property name before each value, so every nested
        // member writes its key first and only then calls the handler that writes the value.
        writer.WritePropertyName(PropName_planning);
        AiPlanningParamsSerializeHandler(writer, value.Planning);
        writer.WritePropertyName(PropName_market);
        AiMarketParamsSerializeHandler(writer, value.Market);
        writer.WritePropertyName(PropName_personalities);
        // Delegates the whole array, brackets included, to the list handler for personality
        // definitions.
        ListAiPersonalityDefSerializeHandler(writer, value.Personalities);
        writer.WritePropertyName(PropName_companyNames);
        // CompanyNames and Colors both use ListStringSerializeHandler, so any change to how string
        // lists are written affects both keys.
        ListStringSerializeHandler(writer, value.CompanyNames);
        writer.WritePropertyName(PropName_colors);
        ListStringSerializeHandler(writer, value.Colors);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Declares one parameter per AiFile member; IsMemberInitializer true on every entry means the
    /// collected values are assigned as init-only members rather than passed to a real constructor.
    /// Position is the index into the argument array and must stay aligned with the property
    /// indexes from AiFilePropInit.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AiFileCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            // Only Schema is declared nullable; the other six parameters are non-nullable, in line
            // with the IsGetNullable and IsSetNullable flags on their properties.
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
            Name = "Planning",
            ParameterType = typeof(global::RailEnterprise.Core.Data.AiPlanningParams),
            Position = 2,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Market",
            ParameterType = typeof(global::RailEnterprise.Core.Data.AiMarketParams),
            Position = 3,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Personalities",
            ParameterType = typeof(global::System.Collections.Generic.List<global::RailEnterprise.Core.Data.AiPersonalityDef>),
            Position = 4,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "CompanyNames",
            ParameterType = typeof(global::System.Collections.Generic.List<string>),
            Position = 5,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Colors",
            ParameterType = typeof(global::System.Collections.Generic.List<string>),
            Position = 6,
            IsNullable = false,
            IsMemberInitializer = true,
        },
    };
    /// <summary>
    /// Defines how to serialize and deserialize type <see cref="global::RailEnterprise.Core.Data.AiMarketParams"/>.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.AiMarketParams> AiMarketParams
    {
        // On the first get, the ??= operator asks Options.GetTypeInfo for the type, which resolves
        // through the options' resolver chain and can reach Create_AiMarketParams; later gets
        // return the cached instance.
        get => _AiMarketParams ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.AiMarketParams>)Options.GetTypeInfo(typeof(global::RailEnterprise.Core.Data.AiMarketParams));
    }

    /// <summary>
    /// Produces the AiMarketParams metadata for a given options instance; the object description
    /// below is built only when the options do not supply a runtime custom converter for the type.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.AiMarketParams> Create_AiMarketParams(global::System.Text.Json.JsonSerializerOptions options)
    {
        // When a converter registered on the options applies to AiMarketParams, the helper returns
        // type info built around that converter and the generated creator and serialize handler
        // are not used.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::RailEnterprise.Core.Data.AiMarketParams>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::RailEnterprise.Core.Data.AiMarketParams> jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::RailEnterprise.Core.Data.AiMarketParams>
            {
                // With no ObjectCreator, reading always goes through the argument array: args
                // holds thirteen boxed doubles, and each index is taken in the order listed by
                // AiMarketParamsCtorParamInit. For example, args[0] becomes FounderAcceptPremium
                // and args[12] becomes IndustryMinMargin. Each (double) cast unboxes, so every
                // slot must hold a boxed double and the positions must match or values land in the
                // wrong members.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::RailEnterprise.Core.Data.AiMarketParams(){ FounderAcceptPremium = (double)args[0], HolderAcceptPremium = (double)args[1], PredatoryStakeTarget = (double)args[2], SharesCashShare = (double)args[3], BidMinStake = (double)args[4], BidPremium = (double)args[5], BidCashMultiple = (double)args[6], BuybackCashShare = (double)args[7], KnightCashMultiple = (double)args[8], IssueFloatMax = (double)args[9], IssueShare = (double)args[10], IndustryMaxCashShare = (double)args[11], IndustryMinMargin = (double)args[12] },
                PropertyMetadataInitializer = _ => AiMarketParamsPropInit(options),
                ConstructorParameterMetadataInitializer = AiMarketParamsCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::RailEnterprise.Core.Data.AiMarketParams).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = AiMarketParamsSerializeHandler,

            };
            // Combines the creator, the lazy property and parameter initializers and the serialize
            // handler into one JsonTypeInfo bound to these options.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::RailEnterprise.Core.Data.AiMarketParams>(options, objectInfo);
            // A null NumberHandling sets no type-level override, so number handling for
            // AiMarketParams comes from the options.
            jsonTypeInfo.NumberHandling = null;
        }

        // Both paths, converter-based or object-based, record this context as the resolver that
        // produced the metadata before it is returned.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
