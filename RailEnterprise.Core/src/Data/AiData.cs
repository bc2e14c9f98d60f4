/*
 * Carries the tuning numbers for computer-run companies: a flat set of stock-market values and a
 * personality record with an identifier, a display name, thresholds, two flags and a
 * MaintenancePolicy. Every property is required and init-only, so System.Text.Json rejects input
 * lacking any key, and the values stay fixed after loading.
 */
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

// Parametri delle compagnie gestite dal computer: condotta sul mercato azionario e personalità.

public sealed class AiMarketParams
{
    public required double FounderAcceptPremium { get; init; }
    public required double HolderAcceptPremium { get; init; }
    public required double PredatoryStakeTarget { get; init; }
    public required double SharesCashShare { get; init; }
    public required double BidMinStake { get; init; }
    public required double BidPremium { get; init; }
    public required double BidCashMultiple { get; init; }
    public required double BuybackCashShare { get; init; }
    public required double KnightCashMultiple { get; init; }
    public required double IssueFloatMax { get; init; }
    public required double IssueShare { get; init; }
    public required double IndustryMaxCashShare { get; init; }
    public required double IndustryMinMargin { get; init; }
}

public sealed class AiPersonalityDef
{
    public required string Id { get; init; }
    /// <summary>
    /// The explicit attribute fixes the JSON key as name_it, whatever naming policy the serializer
    /// uses.
    /// </summary>
    [JsonPropertyName("name_it")]
    public required string NameIt { get; init; }
    public required double RoiThreshold { get; init; }
    public required double LoanShareOfCredit { get; init; }
    public required bool TargetsPlayer { get; init; }
    public required bool BuysShares { get; init; }
    public required MaintenancePolicy MaintenancePolicy { get; init; }
}
