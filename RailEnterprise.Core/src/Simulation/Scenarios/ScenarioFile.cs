/*
 * Plain settable data classes that describe a scenario to load: ScenarioFile is the root and holds
 * the terrain with its features, the towns, industries and hubs, and a map of named routes.
 * Properties marked required must be set whenever one of these objects is created. Nullable ones
 * let an absent value be told apart from zero, and initialised lists start empty rather than null.
 */
namespace RailEnterprise.Core.Simulation.Scenarios;

/// <summary>
/// Un file di scenario (JSON, letto da ScenarioJsonContext). Coordinate e raggi in km.
/// </summary>
public sealed class ScenarioFile
{
    public ulong Seed { get; set; }
    public int StartYear { get; set; }
    public string Difficulty { get; set; } = "imprenditore";
    /// <summary>
    /// Nullable, so a file that leaves the count out gives null here rather than zero.
    /// </summary>
    public int? AiCompetitors { get; set; }
    public ScenarioPlayer? Player { get; set; }
    /// <summary>
    /// The only required member of the root; the collections fall back to empty lists and Player to
    /// null when the file leaves them out.
    /// </summary>
    public required ScenarioTerrain Terrain { get; set; }
    public List<ScenarioTown> Towns { get; set; } = [];
    public List<ScenarioIndustry> Industries { get; set; } = [];
    public List<ScenarioHub> Hubs { get; set; } = [];
    /// <summary>Tracciati con nome, pronti per il planner (LoadedScenario.Route).</summary>
    public Dictionary<string, ScenarioRoute> Routes { get; set; } = [];
}

public sealed class ScenarioPlayer
{
    public string? Name { get; set; }
    public long? Cash { get; set; }
}

public sealed class ScenarioTerrain
{
    public int WidthCells { get; set; }
    public int HeightCells { get; set; }
    public double BaseHeightM { get; set; }
    public double TiltEastMPerKm { get; set; }
    public double TiltSouthMPerKm { get; set; }
    public double NoiseM { get; set; }
    public List<ScenarioFeature> Features { get; set; } = [];
}

/// <summary>hill, marsh, forest, field, lake, sea, river.</summary>
public sealed class ScenarioFeature
{
    public required string Kind { get; set; }
    /// <summary>Per il mare: north, south, west, east (predefinito east).</summary>
    public string? Side { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double RadiusKm { get; set; }
    /// <summary>
    /// Both per-axis radii are nullable next to the plain RadiusKm, so a feature can give a single
    /// radius and leave these as null.
    /// </summary>
    public double? RadiusXKm { get; set; }
    public double? RadiusYKm { get; set; }
    public double HeightM { get; set; }
    public double DepthM { get; set; }
    public double WidthKm { get; set; }
    /// <summary>Larghezza del fiume in celle, 1..4.</summary>
    public int WidthClass { get; set; } = 1;
    /// <summary>
    /// Each point is a bare double array, so its length is not fixed by the type.
    /// </summary>
    public List<double[]>? Points { get; set; }
}

public sealed class ScenarioTown
{
    public required string Name { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public int Population { get; set; }
}

public sealed class ScenarioIndustry
{
    /// <summary>Id dell'industria in industries.json.</summary>
    public required string Type { get; set; }
    public string Name { get; set; } = "";
    public double X { get; set; }
    public double Y { get; set; }
    public int Level { get; set; } = 1;
    /// <summary>
    /// Null when the file gives no reserve, as distinct from a reserve of zero.
    /// </summary>
    public long? ReserveTonnes { get; set; }
}

public sealed class ScenarioHub
{
    /// <summary>Un HubKind (port, border).</summary>
    public required string Kind { get; set; }
    public required string Name { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
}

public sealed class ScenarioRoute
{
    /// <summary>
    /// Required; the switches and TrackClass below keep their defaults when a route does not set
    /// them.
    /// </summary>
    public required List<double[]> Points { get; set; }
    public double HeightOffsetM { get; set; }
    public bool AllowBridges { get; set; } = true;
    public bool AllowTunnels { get; set; } = true;
    public string TrackClass { get; set; } = "c60";
}
