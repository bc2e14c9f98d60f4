/*
 * Declares the immutable record shapes that the JSON content data is read into, and a
 * source-generated serializer context that binds the listed file types with fixed options. Members
 * without an explicit JSON name are matched through the camel-case policy, while snake_case
 * columns carry their own JsonPropertyName attributes. Name matching ignores case when reading.
 * Enum values are read and written as their member names.
 */
using System.Collections.Frozen;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

/// <summary>
/// Static content catalog loaded from the crate data/*.json. The simulation runs from
/// these instances.
/// </summary>
public readonly record struct Footprint(
    [property: JsonPropertyName("w")] int W,
    [property: JsonPropertyName("h")] int H);

/// <summary>
/// Every column here has an explicit snake_case name because the camel-case policy would otherwise
/// expect keys such as landingSite. Under strict number handling, MinYardTrackLength must be a bare
/// JSON number, so 12.5 is accepted but "12.5" is rejected.
/// </summary>
public sealed record PlacementDef(
    [property: JsonPropertyName("landing_site")] string LandingSite,
    [property: JsonPropertyName("fill_grid")] string[]? FillGrid,   // null = no 9x9 (landing_site-fed buildings)
    [property: JsonPropertyName("track_reach")] string TrackReach,
    [property: JsonPropertyName("min_yard_track_length")] double MinYardTrackLength);

/// <summary>
/// Inputs, Outputs and OutputMax each map JSON object keys to numeric amounts. DownstreamChain is
/// the only member here typed as nullable.
/// </summary>
public sealed record RecipeDef(
    [property: JsonPropertyName("inputs")] FrozenDictionary<string, double> Inputs,
    [property: JsonPropertyName("outputs")] FrozenDictionary<string, double> Outputs,
    [property: JsonPropertyName("output_max")] FrozenDictionary<string, double> OutputMax,
    [property: JsonPropertyName("hourly_volume_method")] string HourlyVolumeMethod,
    [property: JsonPropertyName("daily_volume_method")] string DailyVolumeMethod,
    [property: JsonPropertyName("downstream_chain")] IReadOnlyList<string>? DownstreamChain);

/// <summary>
/// Per-archetype industry columns as they appear in industries.json. Every column is
/// required; <see cref="Index"/> is the catalog position and is never read from or
/// written to JSON.
/// </summary>
public sealed record IndustryDef
{
    /// <summary>
    /// Id has no attribute, so the camel-case policy maps it to the key id. As a required member,
    /// an object that lacks it fails to deserialize.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// The explicit names name_it and name_en replace the nameIt and nameEn keys the policy would
    /// otherwise produce.
    /// </summary>
    [JsonPropertyName("name_it")]
    public required string NameIt { get; init; }

    [JsonPropertyName("name_en")]
    public required string NameEn { get; init; }

    /// <summary>
    /// Because of the string enum converter option, this is read and written as the enum member's
    /// name rather than its integer value.
    /// </summary>
    public required IndustryKind Kind { get; init; }

    public required RecipeDef Recipe { get; init; }

    public required int CycleDays { get; init; }

    public required int[] CapacityPerLevel { get; init; }

    public required int[] WorkersPerLevel { get; init; }

    public required int[] StaffPerLevel { get; init; }

    public required int StorageDays { get; init; }

    public required double WearIntensity { get; init; }

    public required Footprint Footprint { get; init; }

    public required PlacementDef Placement { get; init; }

    public required bool Depletable { get; init; }

    public required int Era { get; init; }

    public required long UpgradeCost { get; init; }

    public required double SpawnWeight { get; init; }

    /// <summary>
    /// Excluded from JSON in both directions, so after deserialization it holds 0 until code in
    /// this assembly assigns it through the internal setter.
    /// </summary>
    [JsonIgnore]
    public int Index { get; internal set; }
}

[JsonSerializable(typeof(RailEnterprise.Core.Data.GoodsFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.IndustriesFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.VehiclesFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.ErasFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.TiersFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.BalanceFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.DifficultyFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.ConstructionFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.MaintenanceFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.AiFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.ContractsFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.RegionsFile))]
[JsonSerializable(typeof(RailEnterprise.Core.Data.DifficultyDef))]
// Strict reading: reject unmapped members, comments, trailing commas and quoted numbers;
// indented output when writing.
[JsonSourceGenerationOptions(
    PropertyNameCaseInsensitive = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    ReadCommentHandling = JsonCommentHandling.Disallow,
    AllowTrailingCommas = false,
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    NumberHandling = JsonNumberHandling.Strict,
    WriteIndented = true)]
public sealed partial class DataJsonContext : JsonSerializerContext;
