/*
 * Plain definition records filled from the goods and industries JSON files by System.Text.Json.
 * Their properties are init-only, and `required` ones must be present in the JSON.
 * JsonPropertyName maps keys that differ from the C# names. The JsonIgnore `Index` and `GoodIndex`
 * fields are never read from JSON; `GameData.Index` fills them after loading, so they hold
 * positions in the loaded lists and are zero until then.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

public sealed class GoodsFile
{
    /// <summary>
    /// The JSON key `$schema` is not a valid C# identifier, so it is mapped explicitly. This lets a
    /// data file carry its schema reference without breaking deserialization.
    /// </summary>
    [JsonPropertyName("$schema")] public string? Schema { get; init; }
    public required int Version { get; init; }
    public required List<GoodDef> Goods { get; init; }
}

public sealed class GoodDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    [JsonPropertyName("name_en")] public required string NameEn { get; init; }
    public required GoodCategory Category { get; init; }
    public required string Unit { get; init; }
    public required WagonType Wagon { get; init; }
    public required long BasePrice { get; init; }
    public required double Elasticity { get; init; }
    public required int DecayDaysAtStation { get; init; }
    public required int Era { get; init; }
    public TownDemandDef? Town { get; init; }
    public bool Service { get; init; }

    /// <summary>
    /// Position of this good in `GameData.Goods`. `GameData.Index` assigns it, which is why the
    /// setter is internal.
    /// </summary>
    [JsonIgnore] public int Index { get; internal set; }
}

public sealed class TownDemandDef
{
    public required TownCategory Category { get; init; }
    public required double DemandPerThousand { get; init; }
    public int? UntilYear { get; init; }
}

public sealed class IndustriesFile
{
    [JsonPropertyName("$schema")] public string? Schema { get; init; }
    public required int Version { get; init; }
    public required List<IndustryDef> Industries { get; init; }
}

public sealed class IndustryDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    [JsonPropertyName("name_en")] public required string NameEn { get; init; }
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
    /// Position of this industry in `GameData.Industries`, assigned by `GameData.Index`.
    /// </summary>
    [JsonIgnore] public int Index { get; internal set; }

    /// <summary>
    /// Levels are 1-based and clamped to the array length before conversion to a 0-based index.
    /// Level 0 or below reads the first entry, and levels past the end reuse the last. For example,
    /// with three entries, level 5 clamps to 3 and reads index 2. An empty array makes `Math.Clamp`
    /// throw, because its minimum (1) exceeds its maximum (0).
    /// </summary>
    public int Capacity(int level) => CapacityPerLevel[System.Math.Clamp(level, 1, CapacityPerLevel.Length) - 1];
    public int Workers(int level) => WorkersPerLevel[System.Math.Clamp(level, 1, WorkersPerLevel.Length) - 1];
    public int Staff(int level) => StaffPerLevel[System.Math.Clamp(level, 1, StaffPerLevel.Length) - 1];
}

public sealed class RecipeDef
{
    public required List<RecipeItemDef> Inputs { get; init; }
    public required List<RecipeItemDef> Outputs { get; init; }
}

public sealed class RecipeItemDef
{
    public required string Good { get; init; }
    public required int PerCycle { get; init; }

    /// <summary>
    /// Index of the good named by `Good`, resolved by `GameData.Index` through the goods
    /// dictionary.
    /// </summary>
    [JsonIgnore] public int GoodIndex { get; internal set; }
}

public sealed class PlacementDef
{
    public required PlacementNeed Needs { get; init; }
    public ResourceKind? Resource { get; init; }
    public double? MinTownDistanceKm { get; init; }
    public double? MaxTownDistanceKm { get; init; }
    public double? MaxInputDistanceKm { get; init; }
    public int? MinTownPopulation { get; init; }
}
