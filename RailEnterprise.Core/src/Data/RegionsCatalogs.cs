/*
 * Describes the regions catalog: concession pricing, the regions with their climate, terrain,
 * resource abundance and hubs, and the word pools used to build names. Every member except $schema
 * is required, so a document lacking any of them fails to load. A region refers to its name pool
 * only through the NamePool string, which is matched against NamePoolDef.Id; nothing here checks
 * that such a pool exists.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

public sealed class RegionsFile
{
    [JsonPropertyName("$schema")] public string? Schema { get; init; }
    public required int Version { get; init; }
    public required ConcessionParams Concessions { get; init; }
    public required List<RegionDef> Regions { get; init; }
    public required List<NamePoolDef> NamePools { get; init; }
    public required List<string> IndustryNameTemplates { get; init; }
    public required List<string> FeatureNames { get; init; }
}

public sealed class ConcessionParams
{
    public required int UnlockTier { get; init; }
    /// <summary>
    /// BasePrice is a long, so prices beyond Int32 range load without overflow.
    /// </summary>
    public required long BasePrice { get; init; }
    public required double PriceGrowth { get; init; }
    public required int MaxRegions { get; init; }
}

public sealed class RegionDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    public required Climate Climate { get; init; }
    public required double TerrainDifficulty { get; init; }
    public required ResourceAbundance Resources { get; init; }
    public required List<HubKind> Hubs { get; init; }
    public required string NamePool { get; init; }
}

public sealed class ResourceAbundance
{
    public required double Coal { get; init; }
    public required double Iron { get; init; }
    public required double Stone { get; init; }
    public required double Oil { get; init; }

    /// <summary>
    /// Any kind other than Coal, Iron or Stone takes the default arm and gets Oil, including a
    /// value cast from an undefined number.
    /// </summary>
    public double For(ResourceKind kind) => kind switch
    {
        ResourceKind.Coal => Coal,
        ResourceKind.Iron => Iron,
        ResourceKind.Stone => Stone,
        _ => Oil,
    };
}

public sealed class NamePoolDef
{
    public required string Id { get; init; }
    public required List<string> Prefixes { get; init; }
    public required List<string> Roots { get; init; }
    public required List<string> Suffixes { get; init; }
    public required List<string> Saints { get; init; }
}
