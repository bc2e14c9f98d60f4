/*
 * Defines the objects that difficulty data deserializes into with System.Text.Json. The root holds
 * a schema tag, a version, a Default string, three depletion factors and a list of presets. Each
 * preset is an immutable record with init-only members, which DifficultyOverrides.Apply copies
 * with `with` expressions to layer custom values over it. DepletionMultipliers.For picks one of
 * its three factors from a DepletionRate.
 */
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

/// <summary>Root of data/difficulty.json.</summary>
public sealed class DifficultyFile
{
    /// <summary>
    /// The JSON key starts with a dollar sign, so it cannot match a C# name and has to be mapped
    /// explicitly.
    /// </summary>
    [JsonPropertyName("$schema")] public string? Schema { get; init; }
    public required int Version { get; init; }
    public required string Default { get; init; }
    public required DepletionMultipliers DepletionMultipliers { get; init; }
    public required List<DifficultyDef> Presets { get; init; }
}

/// <summary>Moltiplicatori di usura per i tre ritmi di esaurimento.</summary>
public sealed class DepletionMultipliers
{
    public required double Slow { get; init; }
    public required double Normal { get; init; }
    public required double Fast { get; init; }

    /// <summary>
    /// Any rate other than Slow or Fast gets the Normal factor, including an undefined value such
    /// as (DepletionRate)7.
    /// </summary>
    public double For(DepletionRate rate) => rate switch
    {
        DepletionRate.Slow => Slow,
        DepletionRate.Fast => Fast,
        _ => Normal,
    };
}

/// <summary>One selectable difficulty preset / custom config.</summary>
public sealed record DifficultyDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    [JsonPropertyName("name_en")] public required string NameEn { get; init; }

    // ---- Finanza / avvio ----
    public required long InitialCapital { get; init; }
    /// <summary>
    /// Apply accepts 0 up to 1e17 for this field and the one above, dropping any fractional part.
    /// </summary>
    public required long InitialCredit { get; init; }

    // ---- Economia ----
    public required double BaseInterestRate { get; init; } // tasso annuo iniziale
    /// <summary>
    /// Apply keeps this and TariffMultiplier between 0.1 and 10, so a custom setting cannot zero
    /// out costs or tariffs.
    /// </summary>
    public required double ConstructionCostMultiplier { get; init; }
    public required double TariffMultiplier { get; init; }

    // ---- Manutenzione ----
    public required double WearMultiplier { get; init; } // moltiplicatore dell'usura

    // ---- Mercati azionari ----
    public required double MarketVolatilityMultiplier { get; init; }

    // ---- Competitori ----
    public required int AiCompetitors { get; init; }
    public required double AiCapitalMultiplier { get; init; }
    public required double AiCostDiscount { get; init; }

    // ---- Acquisizioni / fallimento ----
    public required TakeoverRule PlayerTakeover { get; init; }
    public required int TakeoverRansomYears { get; init; }
    /// <summary>
    /// Apply requires at least 1 and at most 3600 here.
    /// </summary>
    public required int BankruptcyDays { get; init; }

    // ---- Struttura societaria iniziale ----
    public required bool PublicFromStart { get; init; }
    /// <summary>
    /// Apply bounds this to 0 through 1.
    /// </summary>
    public required double PlayerShareAtStart { get; init; }

    // ---- Modalità speciali ----
    public required IronmanRule Ironman { get; init; }
    public required DepletionRate Depletion { get; init; }
}
