using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>
/// Upgrades an edge: higher track class (fewer rail types), double track, electrification
/// (POL-RAIL-PIECEWISE). Re-choice of structures at higher class: tunnels become cut-and-cover,
/// shallow-arch bridges become deep-truss, slope is re-applied at the new standard gradient.
/// </summary>
public sealed record UpgradeTrackCommand(EdgeId Edge, string TrackClass, bool DoubleTrack, bool Electrified) : GameCommand
{
    /// <summary>
    /// Fixed kind; unlike BuildTrackCommand, TrackClass, DoubleTrack and Electrified have no
    /// defaults, so callers pass all three.
    /// </summary>
    public override CommandType Type => CommandType.UpgradeTrack;
}
