/*
 * Describes the company tier catalog: a credit rating scale and a list of tiers, each with the
 * requirements to reach it and the features it unlocks. Every member except $schema is required,
 * so each tier must state every requirement and every unlock flag for the file to load.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

public sealed class TiersFile
{
    [JsonPropertyName("$schema")] public string? Schema { get; init; }
    public required int Version { get; init; }
    public required List<CreditRating> RatingScale { get; init; }
    public required List<TierDef> Tiers { get; init; }
}

public sealed class TierDef
{
    public required int Level { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    [JsonPropertyName("name_en")] public required string NameEn { get; init; }
    public required TierRequirements Requirements { get; init; }
    public required TierUnlocks Unlocks { get; init; }
}

public sealed class TierRequirements
{
    /// <summary>
    /// NetWorth is a long, so thresholds beyond Int32 range can be expressed.
    /// </summary>
    public required long NetWorth { get; init; }
    /// <summary>
    /// This requirement is a single object that pairs a town count with a population figure, and
    /// both fields are required.
    /// </summary>
    public required ConnectedTownsRequirement ConnectedTownsOver { get; init; }
    public required CreditRating CreditRating { get; init; }
}

public sealed class ConnectedTownsRequirement
{
    public required int Count { get; init; }
    public required int Population { get; init; }
}

public sealed class TierUnlocks
{
    public required double MaxLoanFactor { get; init; }
    public required int Crews { get; init; }
    public required bool Trading { get; init; }
    public required bool BuyIndustry { get; init; }
    public required bool Ipo { get; init; }
    public required bool HostileTakeover { get; init; }
    public required bool Concessions { get; init; }
}
