/*
 * Immutable seed records say where resource sites, towns, industries and hubs go on a map built
 * from a MapSpec, and GeneratedMap gathers them with the terrain, the sea side and the timing of
 * each generation phase.
 */
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Map;

public sealed record MapSpec(ulong Seed, int SizeKm, int StartYear, string RegionId = "valdoria");

public sealed record ResourceSiteSeed(ResourceKind Kind, int CellX, int CellY, int RadiusCells, long ReserveTonnes);

public sealed record TownSeed(string Name, int CellX, int CellY, int Population, double RadiusCells);

public sealed record IndustrySeed(int TypeIndex, string Name, int CellX, int CellY, int Level, int SiteIndex, int FootprintCells);

public sealed record HubSeed(HubKind Kind, string Name, int CellX, int CellY, int FootprintCells);

public sealed class GeneratedMap
{
    public required MapSpec Spec { get; init; }
    public required Terrain Terrain { get; init; }
    public required MapSide SeaSide { get; init; }
    public required List<ResourceSiteSeed> Sites { get; init; }
    public required List<TownSeed> Towns { get; init; }
    public required List<IndustrySeed> Industries { get; init; }
    public required List<HubSeed> Hubs { get; init; }
    /// <summary>
    /// Finds the top-left cell of a square footprint from its centre cell by halving size minus
    /// one. Size 3 at (10,10) gives (9,9), covering 9 to 11. Size 4 also gives (9,9), so the extra
    /// row and column fall after the centre.
    /// </summary>
    public static (int X, int Y) FootprintOrigin(int cx, int cy, int size) => (cx - (size - 1) / 2, cy - (size - 1) / 2);

    /// <summary>
    /// Wall-clock milliseconds per generation phase (ordinal keys).
    /// </summary>
    public Dictionary<string, long> PhaseMillis { get; } =
        new(StringComparer.Ordinal);
}
