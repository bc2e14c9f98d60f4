/*
 * Checks a parsed JSON value against a JSON Schema document and returns readable error messages,
 * each tagged with a path such as $.interventions[0].days. Validate starts a recursive walk in
 * ValidateNode and passes the same root schema all the way down, so every $ref resolves from the
 * top of the schema. ValidateNode sends each value to the object, array, string or number check
 * for its kind, and those checks recurse into child schemas. All checks add to one shared error
 * list instead of stopping at the first failure; only a type mismatch ends the work on a node
 * early. anyOf and oneOf test their alternatives through IsValid against throwaway lists, so the
 * caller sees only a summary message for them.
 */
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RailEnterprise.Core.Data;

/// <summary>
/// Convalida di istanze JSON contro lo schema JSON Schema pubblicato da ciascun catalogo.
///
/// Implementa il sottoinsieme delle parole chiave usate dagli schemi RailEnterprise
/// (type, properties, required, additionalProperties, items, minItems, maxItems,
/// uniqueItems, enum, const, minimum, maximum, exclusiveMinimum, exclusiveMaximum,
/// minLength, maxLength, pattern, $ref, anyOf, oneOf, allOf). Una parola chiave esterna
/// a questo elenco è segnalata, non ignorata: uno schema che usa una regola che non
/// verifichiamo lo dichiara.
/// </summary>
public static class JsonSchemaValidator
{
    /// <summary>Errori di validazione di <paramref name="instance"/> rispetto a <paramref name="schema"/>.</summary>
    public static List<string> Validate(JsonElement instance, JsonElement schema)
    {
        // Errors collect here across the whole recursion, and an empty list means the instance
        // passed.
        var errors = new List<string>();
        // The schema is passed twice: once as the node to check and once as the root that every
        // $ref is resolved against. The path starts at "$".
        ValidateNode(instance, schema, schema, "$", errors);
        return errors;
    }

    /// <summary>
    /// These keywords are actually enforced. Any keyword found in neither this set nor Annotations
    /// produces an error, so a schema that relies on an unchecked rule cannot pass unnoticed.
    /// </summary>
    private static readonly HashSet<string> Supported =
    [
        "type", "properties", "required", "additionalProperties", "items",
        "minItems", "maxItems", "uniqueItems", "enum", "const",
        "minimum", "maximum", "exclusiveMinimum", "exclusiveMaximum",
        "minLength", "maxLength", "pattern", "$ref", "anyOf", "oneOf", "allOf",
    ];

    /// <summary>
    /// These keywords are tolerated without any check. The contents of $defs and definitions are
    /// validated only when a $ref reaches them, never in place.
    /// </summary>
    private static readonly HashSet<string> Annotations =
        ["$schema", "$id", "title", "description", "$comment", "default", "examples", "$defs", "definitions"];

    private static void ValidateNode(JsonElement value, JsonElement schema, JsonElement root, string path, List<string> errors)
    {
        if (schema.ValueKind == JsonValueKind.True) return; // schema vuoto: accetta tutto
        // A false schema rejects any value, for example when items or an allOf entry is false.
        if (schema.ValueKind == JsonValueKind.False) { errors.Add($"{path}: valore non ammesso"); return; }
        // Any other non-object schema, such as a number or a string, is reported, and none of the
        // checks below run.
        if (schema.ValueKind != JsonValueKind.Object) { errors.Add($"{path}: schema non valido"); return; }

        // This check runs at every schema node visited, so a definition reached through several
        // $ref paths reports the same unknown keyword once per visit.
        foreach (var keyword in schema.EnumerateObject())
            if (!Supported.Contains(keyword.Name) && !Annotations.Contains(keyword.Name))
                errors.Add($"{path}: parola chiave di schema non supportata «{keyword.Name}»");

        // $ref is applied first and its sibling keywords are still checked afterwards, so a schema
        // that has both $ref and required enforces both.
        if (schema.TryGetProperty("$ref", out var reference))
        {
            // Resolve returns null for any pointer it cannot follow, and that case becomes an
            // unresolved-reference error rather than an exception.
            JsonElement? resolved = Resolve(root, reference.GetString() ?? "");
            if (resolved is null) errors.Add($"{path}: riferimento non risolto {reference.GetString()}");
            else ValidateNode(value, resolved.Value, root, path, errors);
        }

        // A wrong type returns at once, which skips enum, const, the kind-specific checks and
        // allOf/anyOf/oneOf for this node. Errors already added through $ref stay in the list.
        if (schema.TryGetProperty("type", out var type) && !MatchesType(value, type))
        { errors.Add($"{path}: tipo atteso {TypeText(type)}, trovato {KindText(value)}"); return; }

        if (schema.TryGetProperty("enum", out var enumValues))
        {
            // enum passes when any listed value equals the instance under JsonEquals. For example,
            // enum [1, 2] accepts 2.0 because numbers are compared as doubles.
            bool any = false;
            foreach (var allowed in enumValues.EnumerateArray())
                if (JsonEquals(allowed, value)) { any = true; break; }
            if (!any) errors.Add($"{path}: valore {Short(value)} non tra quelli ammessi");
        }
        if (schema.TryGetProperty("const", out var constant) && !JsonEquals(constant, value))
            errors.Add($"{path}: valore atteso {Short(constant)}");

        // Each kind-specific check reads only its own keywords, so a minLength on a number value
        // is never looked at. Booleans and null get no checks beyond type, enum and const.
        switch (value.ValueKind)
        {
            case JsonValueKind.Object: ValidateObject(value, schema, root, path, errors); break;
            case JsonValueKind.Array: ValidateArray(value, schema, root, path, errors); break;
            case JsonValueKind.String: ValidateString(value, schema, path, errors); break;
            case JsonValueKind.Number: ValidateNumber(value, schema, path, errors); break;
        }

        // allOf adds every error of every subschema straight to the list, all under the same path.
        if (schema.TryGetProperty("allOf", out var all))
            foreach (var sub in all.EnumerateArray()) ValidateNode(value, sub, root, path, errors);
        // Any stops at the first alternative that validates. The reasons the other alternatives
        // failed are thrown away, and only the summary line is kept.
        if (schema.TryGetProperty("anyOf", out var anyOf) &&
            !anyOf.EnumerateArray().Any(sub => IsValid(value, sub, root, path)))
            errors.Add($"{path}: nessuna alternativa di anyOf è soddisfatta");
        if (schema.TryGetProperty("oneOf", out var one))
        {
            // oneOf has to evaluate every alternative to count the matches. A value that satisfies
            // two alternatives reports 2, and one that satisfies none reports 0.
            int satisfied = one.EnumerateArray().Count(sub => IsValid(value, sub, root, path));
            if (satisfied != 1) errors.Add($"{path}: soddisfatte {satisfied} alternative di oneOf invece di una");
        }
    }

    /// <summary>
    /// Runs a full validation into a private list and reports only whether that list stayed empty.
    /// An unsupported keyword or an unresolved $ref inside an alternative therefore makes the
    /// alternative count as failed.
    /// </summary>
    private static bool IsValid(JsonElement value, JsonElement schema, JsonElement root, string path)
    {
        var probe = new List<string>();
        ValidateNode(value, schema, root, path, probe);
        return probe.Count == 0;
    }

    private static void ValidateObject(JsonElement value, JsonElement schema, JsonElement root, string path, List<string> errors)
    {
        // When properties is absent, the out value is a default element of kind Undefined. The
        // ValueKind test in the loop relies on this to skip the lookup.
        schema.TryGetProperty("properties", out var properties);
        if (schema.TryGetProperty("required", out var required))
            foreach (var name in required.EnumerateArray())
            {
                string key = name.GetString() ?? "";
                // Only presence is checked here. A required property that also has its own schema
                // is validated in the loop below.
                if (!value.TryGetProperty(key, out _)) errors.Add($"{path}: manca la proprietà obbligatoria «{key}»");
            }

        // Without additionalProperties, instance properties not listed in properties are accepted
        // with no check at all.
        bool hasAdditional = schema.TryGetProperty("additionalProperties", out var additional);
        foreach (var property in value.EnumerateObject())
        {
            // The raw property name is appended to the path, for example $.depots.stallsBySize,
            // and names that contain dots are not escaped.
            string childPath = $"{path}.{property.Name}";
            if (properties.ValueKind == JsonValueKind.Object && properties.TryGetProperty(property.Name, out var childSchema))
                ValidateNode(property.Value, childSchema, root, childPath, errors);
            else if (hasAdditional)
            {
                // false rejects the extra property and reports it at the parent path. Any other
                // value, including true or an object schema, is validated as a schema at the child
                // path.
                if (additional.ValueKind == JsonValueKind.False)
                    errors.Add($"{path}: proprietà non ammessa «{property.Name}»");
                else
                    ValidateNode(property.Value, additional, root, childPath, errors);
            }
        }
    }

    private static void ValidateArray(JsonElement value, JsonElement schema, JsonElement root, string path, List<string> errors)
    {
        int length = value.GetArrayLength();
        // minItems and maxItems are read with GetInt32, so they must be whole JSON numbers within
        // Int32 range.
        if (schema.TryGetProperty("minItems", out var minItems) && length < minItems.GetInt32())
            errors.Add($"{path}: almeno {minItems.GetInt32()} elementi richiesti, trovati {length}");
        if (schema.TryGetProperty("maxItems", out var maxItems) && length > maxItems.GetInt32())
            errors.Add($"{path}: al massimo {maxItems.GetInt32()} elementi ammessi, trovati {length}");
        if (schema.TryGetProperty("items", out var items))
        {
            int index = 0;
            // items is treated as a single schema applied to every element. The index in the path
            // counts from zero, for example $.tiers[2].
            foreach (var element in value.EnumerateArray()) ValidateNode(element, items, root, $"{path}[{index++}]", errors);
        }
        if (schema.TryGetProperty("uniqueItems", out var unique) && unique.ValueKind == JsonValueKind.True)
        {
            // Each element is compared with every earlier distinct element through JsonEquals, so
            // the cost grows quadratically. Each repeat beyond the first adds its own error; for
            // example, [1, 1.0, 1] yields two.
            var seen = new List<JsonElement>();
            foreach (var element in value.EnumerateArray())
            {
                if (seen.Any(s => JsonEquals(s, element))) errors.Add($"{path}: elemento duplicato {Short(element)}");
                else seen.Add(element);
            }
        }
    }

    private static void ValidateString(JsonElement value, JsonElement schema, string path, List<string> errors)
    {
        // La lunghezza si misura in grafemi, non in unità di codice UTF-16.
        string text = value.GetString() ?? "";
        // StringInfo counts text elements, so an "e" followed by a combining accent counts as 1
        // toward minLength and maxLength.
        int length = new StringInfo(text).LengthInTextElements;
        if (schema.TryGetProperty("minLength", out var minLength) && length < minLength.GetInt32())
            errors.Add($"{path}: stringa troppo corta");
        if (schema.TryGetProperty("maxLength", out var maxLength) && length > maxLength.GetInt32())
            errors.Add($"{path}: stringa troppo lunga");
        if (schema.TryGetProperty("pattern", out var pattern))
        {
            // The pattern is unanchored, so it can match anywhere in the string unless it uses ^
            // and $. A match that runs longer than one second throws RegexMatchTimeoutException
            // instead of adding an error.
            if (!Regex.IsMatch(text, pattern.GetString() ?? "", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1)))
                errors.Add($"{path}: «{text}» non rispetta il formato {pattern.GetString()}");
        }
    }

    private static void ValidateNumber(JsonElement value, JsonElement schema, string path, List<string> errors)
    {
        // Every bound is compared as a double, so 5 and 5.0 behave the same. exclusiveMinimum and
        // exclusiveMaximum are read as numbers, not as booleans.
        double number = value.GetDouble();
        if (schema.TryGetProperty("minimum", out var minimum) && number < minimum.GetDouble())
            errors.Add($"{path}: {Short(value)} minore del minimo {Short(minimum)}");
        if (schema.TryGetProperty("maximum", out var maximum) && number > maximum.GetDouble())
            errors.Add($"{path}: {Short(value)} maggiore del massimo {Short(maximum)}");
        // With exclusiveMinimum 0, a value of 0 fails here, whereas minimum 0 would let it pass.
        if (schema.TryGetProperty("exclusiveMinimum", out var exMin) && number <= exMin.GetDouble())
            errors.Add($"{path}: {Short(value)} deve essere maggiore di {Short(exMin)}");
        if (schema.TryGetProperty("exclusiveMaximum", out var exMax) && number >= exMax.GetDouble())
            errors.Add($"{path}: {Short(value)} deve essere minore di {Short(exMax)}");
    }

    private static JsonElement? Resolve(JsonElement root, string reference)
    {
        // Only document-local pointers that start with #/ are followed. A bare # or an external
        // URI returns null.
        if (!reference.StartsWith("#/", StringComparison.Ordinal)) return null;
        var current = root;
        foreach (string segment in reference[2..].Split('/'))
        {
            // ~1 must be replaced before ~0. The segment a~01 becomes a~1 in this order, while the
            // opposite order would turn it into a/.
            string key = segment.Replace("~1", "/").Replace("~0", "~"); // escape JSON Pointer
            // Only objects are descended into, so a segment that addresses an array index leaves
            // the reference unresolved.
            if (current.ValueKind != JsonValueKind.Object || !current.TryGetProperty(key, out current)) return null;
        }
        return current;
    }

    private static bool MatchesType(JsonElement value, JsonElement typeEl)
    {
        // A type array passes when any listed name matches.
        if (typeEl.ValueKind == JsonValueKind.Array)
            return typeEl.EnumerateArray().Any(t => MatchesSingle(value, t.GetString() ?? ""));
        return MatchesSingle(value, typeEl.GetString() ?? "");
    }

    /// <summary>
    /// Maps a JSON Schema type name to a JsonValueKind test. "integer" also requires a whole value,
    /// and any unrecognised name fails.
    /// </summary>
    private static bool MatchesSingle(JsonElement value, string type) => type switch
    {
        "object" => value.ValueKind == JsonValueKind.Object,
        "array" => value.ValueKind == JsonValueKind.Array,
        "string" => value.ValueKind == JsonValueKind.String,
        "boolean" => value.ValueKind is JsonValueKind.True or JsonValueKind.False,
        "null" => value.ValueKind == JsonValueKind.Null,
        "number" => value.ValueKind == JsonValueKind.Number,
        "integer" => value.ValueKind == JsonValueKind.Number && IsInteger(value),
        _ => false,
    };

    private static bool IsInteger(JsonElement value)
    {
        // A number that fits Int64 is an integer straight away. Others, such as 3.0 or 1e20, fall
        // back to the double test, where 2.5 fails because Floor gives 2.
        if (value.TryGetInt64(out _)) return true;
        double d = value.GetDouble();
        return Math.Floor(d) == d && !double.IsInfinity(d);
    }

    /// <summary>
    /// This structural equality is used by enum, const and uniqueItems. Numbers compare by double
    /// value whatever their spelling (1, 1.0 and 1e0 are equal), strings compare ordinally, and
    /// arrays compare element by element in order.
    /// </summary>
    private static bool JsonEquals(JsonElement a, JsonElement b)
    {
        if (a.ValueKind == JsonValueKind.Number && b.ValueKind == JsonValueKind.Number)
            return a.GetDouble() == b.GetDouble();
        if (a.ValueKind != b.ValueKind) return false;
        switch (a.ValueKind)
        {
            case JsonValueKind.String: return a.GetString() == b.GetString();
            // The kinds already match at this point, so two trues, two falses or two nulls are
            // equal.
            case JsonValueKind.True: case JsonValueKind.False: case JsonValueKind.Null: return true;
            case JsonValueKind.Array:
                if (a.GetArrayLength() != b.GetArrayLength()) return false;
                return a.EnumerateArray().Zip(b.EnumerateArray()).All(p => JsonEquals(p.First, p.Second));
            case JsonValueKind.Object:
                // Both objects' members are sorted by ordinal name, so {"a":1,"b":2} equals
                // {"b":2,"a":1}. After sorting, names and values must match pair by pair.
                var left = a.EnumerateObject().OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
                var right = b.EnumerateObject().OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
                if (left.Count != right.Count) return false;
                for (int i = 0; i < left.Count; i++)
                    if (left[i].Name != right[i].Name || !JsonEquals(left[i].Value, right[i].Value)) return false;
                return true;
            default: return false;
        }
    }

    /// <summary>
    /// Builds the expected type for messages; a type array is joined with |, as in string|null.
    /// </summary>
    private static string TypeText(JsonElement typeEl) =>
        typeEl.ValueKind == JsonValueKind.Array ? string.Join("|", typeEl.EnumerateArray().Select(t => t.GetString())) : typeEl.GetString() ?? "?";

    /// <summary>
    /// Describes the found value in schema terms, so a whole number is reported as integer and a
    /// fractional one as number.
    /// </summary>
    private static string KindText(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Object => "object", JsonValueKind.Array => "array", JsonValueKind.String => "string",
        JsonValueKind.Number => IsInteger(value) ? "integer" : "number",
        JsonValueKind.True or JsonValueKind.False => "boolean", JsonValueKind.Null => "null", _ => "undefined",
    };

    private static string Short(JsonElement value)
    {
        string raw = value.GetRawText();
        // Keeps messages short: text over 40 characters is cut to its first 37 plus "...", which
        // gives exactly 40.
        return raw.Length <= 40 ? raw : raw[..37] + "...";
    }
}
