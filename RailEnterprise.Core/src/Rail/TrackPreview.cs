/*
 * Builds the inputs for a track-building preview. Prepare snaps both ends of a BuildTrackCommand
 * polyline to attach points and turns the command into a TrackPlanRequest. It then passes that
 * request, together with a context from Context, to TrackPlanner.Plan and returns the plan along
 * with both attach points.
 */
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

/// <summary>Vorschau-Helfer: Streckenplan-Kontext und Anbindungspunkte fuer die Gleisbau-Vorschau.</summary>
public static class TrackPreview
{
    public static TrackPlanContext Context(TrackPreviewInputs inputs, ITrackObstacles obstacles) => new()
    {
        Data = inputs.Data, Sampler = inputs.Sampler, Year = inputs.Year,
        CostMultiplier = inputs.CostMultiplier, Obstacles = obstacles,
        NearestTownEdgeKm = inputs.NearestTownEdgeKm,
    };

    /// <summary>Bereitet eine <see cref="BuildTrackCommand"/>-Vorschau auf: Endpunkte einrasten,
    /// Attach-Hoehen uebernehmen, Hindernisse sammeln.</summary>
    public static (TrackPlan Plan, AttachPoint Start, AttachPoint End) Prepare(TrackPreviewInputs inputs,
        CompanyId company, BuildTrackCommand c)
    {
        var a = inputs.Data.Construction.Stations;
        var net = inputs.Network;
        var start = net.FindAttach(c.Polyline[0], company, a.SnapM, a.AreaRadiusM);
        var end = net.FindAttach(c.Polyline[^1], company, a.SnapM, a.AreaRadiusM);
        // ToList copies the list, so replacing the first and last points with the snapped
        // positions leaves the command's own polyline unchanged.
        var poly = c.Polyline.ToList();
        poly[0] = start.Position;
        poly[^1] = end.Position;
        // A free attach point passes null as its end height; otherwise the attach point's HeightM
        // is sent for that end.
        var request = new TrackPlanRequest
        {
            Polyline = poly, HeightOffsetM = c.HeightOffsetM,
            AllowBridges = c.AllowBridges, AllowTunnels = c.AllowTunnels,
            TrackClass = c.TrackClass, DoubleTrack = c.DoubleTrack, Electrified = c.Electrified,
            Company = company,
            StartHeightM = start.IsFree ? null : start.HeightM,
            EndHeightM = end.IsFree ? null : end.HeightM,
        };
        // Obstacles are gathered between the snapped end positions, using a search distance 1.0
        // larger than SnapM.
        var plan = TrackPlanner.Plan(Context(inputs, net.Obstacles(start.Position, end.Position, a.SnapM + 1.0, a.AreaRadiusM)), request);
        return (plan, start, end);
    }
}
