using System.Collections.Generic;
using System.Globalization;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Map;

/// <summary>
/// Town names built from Italian-flavoured part pools. Seeded, so the same
/// game gets the same place names. Collisions within one generator are broken
/// with roman numerals ("Valsanta II").
/// </summary>
public sealed class NameGenerator
{
    private NamePoolDef _pool;
    private Rng _rng;
    /// <summary>
    /// Ordinal comparison: names that differ only in case or accent count as different names.
    /// </summary>
    private readonly HashSet<string> _used = new(StringComparer.Ordinal);

    public NameGenerator(NamePoolDef pool, Rng rng)
    {
        _pool = pool;
        _rng = rng;
    }

    /// <summary>
    /// Tries up to 200 plain names first. After that a fresh base name gets numerals from II upward
    /// until one is unused, so the call always returns a name that has not been issued.
    /// </summary>
    public string Next()
    {
        // First form is plain; only on collision do we decorate.
        for (var i = 0; i < 200; i++)
        {
            var name = Compose();
            if (_used.Add(name))
                return name;
        }

        // No free plain name after many tries:
        // decorate with a roman numeral until it's free.
        var baseName = Compose();
        // Numbering starts at 2 because the bare base name is the first form. Past 10 the suffix
        // is plain digits ("Valsanta 11").
        for (var n = 2; ; n++)
        {
            var trial = $"{baseName} {Roman(n)}";
            if (_used.Add(trial))
                return trial;
        }
    }

    /// <summary>Reserve a name (e.g. a player-chosen one) so the generator never issues it.</summary>
    public void Reserve(string name) => _used.Add(name);

    /// <summary>A saint name gets "San " or "Sant'" and no other prefix.</summary>
    private string Compose()
    {
        // About 18% of names come from the saint pool. Every pool must be non-empty, and saints,
        // roots and suffixes must be non-empty strings, or the indexing throws.
        if (_rng.Chance(0.18))
        {
            var saint = _pool.Saints[_rng.NextInt(_pool.Saints.Count)];
            return IsVowel(saint[0]) ? $"Sant'{saint}" : $"San {saint}";
        }
        var prefix = _pool.Prefixes[_rng.NextInt(_pool.Prefixes.Count)];
        // Saint prefixes are dropped here, so "San"/"Sant'" appear only with a real saint name.
        if (prefix == "San " || prefix == "Sant'") prefix = "";
        var root = _pool.Roots[_rng.NextInt(_pool.Roots.Count)];
        var suffix = _pool.Suffixes[_rng.NextInt(_pool.Suffixes.Count)];

        // Elide a vowel between root-ending and suffix-starting vowels
        // (apostole + aggio → apostolaggio; fondi + uto → fonduto).
        if (IsVowel(root[^1]) && IsVowel(suffix[0]))
            root = root[..^1];

        // Capitalise the first letter of the root.
        return prefix + char.ToUpperInvariant(root[0]) + root[1..] + suffix;
    }

    /// <summary>
    /// Accented lowercase vowels count too, both for elision and for choosing "Sant'".
    /// </summary>
    private static bool IsVowel(char c) => "AEIOUaeiouàèéìòù".Contains(c, StringComparison.Ordinal);

    private static string Roman(int n) => n switch
    {
        2 => "II", 3 => "III", 4 => "IV", 5 => "V", 6 => "VI", 7 => "VII", 8 => "VIII", 9 => "IX", 10 => "X",
        _ => n.ToString(CultureInfo.InvariantCulture),
    };
}
