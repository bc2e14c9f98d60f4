/*
 * Typed, immutable shapes for the AI balance file. AiFile is the root and holds the planning
 * parameters, market parameters, personality list, company names and colors, which a JSON reader
 * fills through init-only setters. Every member except the schema string is marked required, so
 * any code that builds these objects must set them all. The types carry no logic or validation, so
 * ranges and relations between values are not checked here.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

/// <summary>
/// The balance-data shapes for <c>data/ai.json</c>. They model file structure only.
/// </summary>
public sealed class AiFile
{
    /// <summary>
    /// Maps the JSON key "$schema", which is not a valid C# identifier. It is the only optional
    /// member and stays null when the file omits it.
    /// </summary>
    [JsonPropertyName("$schema")]
    public string? Schema { get; init; }
    public required int Version { get; init; }
    public required AiPlanningParams Planning { get; init; }
    public required AiMarketParams Market { get; init; }
    public required List<AiPersonalityDef> Personalities { get; init; }
    public required List<string> CompanyNames { get; init; }
    public required List<string> Colors { get; init; }
}

public sealed class AiPlanningParams
{
    /// <summary>
    /// Name suffixes give units: Days, Km, M for metres, Months and Years. Unsuffixed doubles are
    /// factors or shares whose ranges are not checked here.
    /// </summary>
    public required int IntervalDays { get; init; }
    public required int MaxCandidates { get; init; }
    public required int MaxProjectsPerMonth { get; init; }
    /// <summary>
    /// Nothing here checks that CandidateMinDistanceKm stays below this maximum.
    /// </summary>
    public required double CandidateMaxDistanceKm { get; init; }
    public required double CandidateMinDistanceKm { get; init; }
    public required double PathSlopePenalty { get; init; }
    public required double PathWaterPenalty { get; init; }
    public required double SteepPenalty { get; init; }
    public required double SteepGradeFactor { get; init; }
    public required double PathMarginRetryKm { get; init; }
    public required int TrainsPerLine { get; init; }
    public required int WagonsPerTrain { get; init; }
    public required double CashReserveMonths { get; init; }
    public required double RevenueHorizonYears { get; init; }
    public required double MaxRejectedShare { get; init; }
    public required int MaxConcurrentProjects { get; init; }
    public required int EvaluateTop { get; init; }
    public required double PathMarginKm { get; init; }
    public required double SimplifyToleranceM { get; init; }
    /// <summary>
    /// Its length is not fixed or checked here, and it may be empty.
    /// </summary>
    public required double[] StationOffsetsM { get; init; }
    public required double DepotOffsetM { get; init; }
    public required int Platforms { get; init; }
    public required int HubPlatforms { get; init; }
    public required double AssumedEfficiency { get; init; }
    public required double SpeedFactor { get; init; }
    public required double DwellMinutes { get; init; }
    public required double MaintenanceCostShare { get; init; }
    public required long TrackUpkeepPerKmPerYear { get; init; }
    public required int MaxTrainsPerLine { get; init; }
    public required double AddTrainWaitingTrips { get; init; }
    public required int MinCommuters { get; init; }
    public required double CommuterCoverage { get; init; }
    public required double HubShare { get; init; }
    public required double NoPartsFactor { get; init; }
    public required double TownBonus { get; init; }
    public required double TownRoiFactor { get; init; }
    public required double RepayCashMonths { get; init; }
    public required int PlanningDaySpacing { get; init; }
    public required int FailedMemory { get; init; }
}
