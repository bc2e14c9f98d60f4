/*
 * Layers user customizations onto a difficulty preset. Apply walks (key, value) pairs in order,
 * checks each value against a per-field range, and builds a new DifficultyDef through record
 * `with` copies, so the preset passed in is not modified. Keys lists the names the switch accepts.
 * Every value arrives as a double, and integer and enum fields are truncated after their range
 * check. A NaN, infinite, out-of-range or unknown entry throws ArgumentException, and the caller
 * gets no partial result.
 */
namespace RailEnterprise.Core.Data;

/// <summary>Pure-function overrides Preset + personalizzazioni.</summary>
public static class DifficultyOverrides
{
    /// <summary>Chiavi supportate da Apply.</summary>
    public static readonly string[] Keys =
    {
        "initialCapital", "initialCredit", "baseInterestRate",
        "constructionCostMultiplier", "tariffMultiplier", "wearMultiplier",
        "marketVolatilityMultiplier", "aiCompetitors", "aiCapitalMultiplier",
        "aiCostDiscount", "playerTakeover", "takeoverRansomYears",
        "bankruptcyDays", "publicFromStart", "playerShareAtStart",
        "ironman", "depletion",
    };

    /// <summary>
    /// Each step starts from the previous copy, so for a duplicate key the later pair wins, and an
    /// empty sequence returns the preset instance itself. Example: [("aiCompetitors", 3.7),
    /// ("depletion", 2)] gives AiCompetitors 3 and Depletion (DepletionRate)2.
    /// </summary>
    public static DifficultyDef Apply(DifficultyDef preset,
                                      IEnumerable<(string Key, double Value)> overrides)
    {
        var d = preset;
        foreach (var (key, v) in overrides)
        {
            // This check runs before the switch because NaN is false for both comparisons in Range
            // and would otherwise pass. It also means a NaN value on an unknown key reports the
            // value, not the key.
            if (double.IsNaN(v) || double.IsInfinity(v))
                throw new ArgumentException($"Valore non valido per {key}");
            // Integer and enum fields are range-checked as doubles and then cast, which truncates
            // toward zero: aiCompetitors 8.9 fails, but 7.9 becomes 7. publicFromStart has no
            // range, and any nonzero value, including a negative one, means true.
            d = key switch
            {
                "initialCapital" => d with { InitialCapital = NonNegativeLong(key, v) },
                "initialCredit" => d with { InitialCredit = NonNegativeLong(key, v) },
                "baseInterestRate" => d with { BaseInterestRate = Range(key, v, 0.0, 1.0) },
                "constructionCostMultiplier" => d with { ConstructionCostMultiplier = Range(key, v, 0.1, 10) },
                "tariffMultiplier" => d with { TariffMultiplier = Range(key, v, 0.1, 10) },
                "wearMultiplier" => d with { WearMultiplier = Range(key, v, 0, 10) },
                "marketVolatilityMultiplier" => d with { MarketVolatilityMultiplier = Range(key, v, 0, 10) },
                "aiCompetitors" => d with { AiCompetitors = (int)Range(key, v, 0, 8) },
                "aiCapitalMultiplier" => d with { AiCapitalMultiplier = Range(key, v, 0, 10) },
                "aiCostDiscount" => d with { AiCostDiscount = Range(key, v, 0.0, 0.9) },
                "playerTakeover" => d with { PlayerTakeover = (TakeoverRule)(int)Range(key, v, 0, 2) },
                "takeoverRansomYears" => d with { TakeoverRansomYears = (int)Range(key, v, 0, 50) },
                "bankruptcyDays" => d with { BankruptcyDays = (int)Range(key, v, 1, 3600) },
                "publicFromStart" => d with { PublicFromStart = v != 0 },
                "playerShareAtStart" => d with { PlayerShareAtStart = Range(key, v, 0.0, 1.0) },
                "ironman" => d with { Ironman = (IronmanRule)(int)Range(key, v, 0, 2) },
                "depletion" => d with { Depletion = (DepletionRate)(int)Range(key, v, 0, 2) },
                _ => throw new ArgumentException($"Campo di difficoltà sconosciuto: {key}"),
            };
        }
        return d;
    }

    /// <summary>
    /// Both bounds are inclusive; baseInterestRate, for example, accepts exactly 0 and exactly 1.
    /// </summary>
    private static double Range(string key, double v, double min, double max)
    {
        if (v < min || v > max) throw new ArgumentException($"{key} fuori dai limiti ({min}–{max})");
        return v;
    }

    /// <summary>
    /// The 1e17 cap is far below long.MaxValue (about 9.2e18), so the cast cannot overflow; 1500.9
    /// becomes 1500.
    /// </summary>
    private static long NonNegativeLong(string key, double v)
    {
        if (v < 0 || v > 1e17) throw new ArgumentException($"{key} fuori dai limiti");
        return (long)v;
    }
}
