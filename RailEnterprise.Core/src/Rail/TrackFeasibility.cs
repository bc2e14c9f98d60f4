using RailEnterprise.Core.Common;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Rail;

/// <summary>Player request for a surveyed route.</summary>
public sealed record TrackPlanRequest
{
    public required IReadOnlyList<Vec2> Polyline { get; init; }
    public double HeightOffsetM { get; init; }
    public bool AllowBridges { get; init; } = true;
    public bool AllowTunnels { get; init; } = true;
    public string TrackClass { get; init; } = "c60";
    public bool DoubleTrack { get; init; }
    public bool Electrified { get; init; }
    public CompanyId Company { get; init; }
    /// <summary>Height in metres at the start of the polyline, used in edit mode to
    /// make the new stretch join the neighbouring line smoothly.</summary>
    public double? StartHeightM { get; init; }
    /// <summary>Height in metres at the end of the polyline.</summary>
    public double? EndHeightM { get; init; }
}

/// <summary>Result of validation. `Valid` requires no Error-severity issues.</summary>
public sealed class TrackPlan
{
    public required TrackPlanRequest Request { get; init; }
    public required TrackGeometry Geometry { get; init; }
    /// <summary>
    /// The issue and sample lists are get-only and created with the plan; callers add to them
    /// instead of replacing them.
    /// </summary>
    public List<PlanIssue> Errors { get; } = new();
    public List<PlanIssue> Warnings { get; } = new();
    /// <summary>
    /// Only Errors decide validity; a plan with warnings alone, or with no issues at all, is valid.
    /// </summary>
    public bool Valid => Errors.Count == 0;

    /// <summary>
    /// Read through from Geometry, so length and minimum radius can never disagree with the
    /// geometry the plan holds.
    /// </summary>
    public double LengthM => Geometry.Length;
    /// <summary>Works portion of the bill (RRM-1502).</summary>
    public Money WorksCost { get; set; }
    /// <summary>Severance + compensation, billed once at route registration (RRM-1401).</summary>
    public Money LandCost { get; set; }
    /// <summary>
    /// Computed on every read, so it always reflects the current WorksCost and LandCost rather than
    /// a stored total.
    /// </summary>
    public Money TotalCost => WorksCost + LandCost;
    public int Days { get; set; }
    public double MaxGradient { get; set; }
    public double GradientLimit { get; set; }
    public double MinRadiusM => Geometry.MinRadius;
    public double ClassSpeedKmh { get; set; }
    public List<ProfileSample> Samples { get; } = new();
    /// <summary>Major-feature spans the carriageway covers entirely elevated or in tunnel.
    /// These feed RRM-1409 minor-structure exclusion.</summary>
    public List<Work> Works { get; } = new();
    public string? BridgeType { get; set; }

    /// <summary>
    /// Sums the lengths of every work of the given kind; with no matching works the result is 0.
    /// </summary>
    public double LengthOf(WorkKind kind) =>
        Works.Where(w => w.Kind == kind).Sum(w => w.LengthM);
}

/// <summary>One contact with an existing line. The probe detects passing under (negative
/// offset) or over (positive). Natural ground (T = 0 or T = lenM) is excluded.</summary>
public readonly record struct TrackCrossing(double T, double OtherHeightM, bool Foreign);

/// <summary>GDD inputs the feasibility engine needs but that don't belong on the request
/// (which the player edits). Test fixtures can supply a flat sampler and empty data file.</summary>
public sealed class TrackPlanContext
{
    public required Data.GameData Data { get; init; }
    public required Map.TerrainSampler Sampler { get; init; }
    public required int Year { get; init; }
    public double CostMultiplier { get; init; } = 1;
    /// <summary>Obstacle test providers. When null, RRM-1303 checks are skipped.</summary>
    public ITrackObstacles? Obstacles { get; init; }
    /// <summary>Distance in km from a point to the nearest population-zone boundary. When
    /// null RRM-0502 (education restricted zone) does not score.</summary>
    public Func<Vec2, double>? NearestTownEdgeKm { get; init; }
}
