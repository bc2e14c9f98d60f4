using System.Collections.Generic;

namespace RailEnterprise.Core.Commands;

/// <summary>
/// Lays a track — lightweight rail, network extension, shortcut, or branch — to serve demand (CMD-03, §7).
/// Engineering hints (HeightOffsetM, AllowBridges, AllowTunnels) bias the structure planner:
/// the committed polyline is the player's intent; the planner turns it into real structures (bridges/tunnels)
/// at OpenDrive export. A height hint forces a bridge.
/// </summary>
/// <param name="Polyline">Committed alignment, a sequence of geographic waypoints (≥ 2)</param>
/// <param name="HeightOffsetM">Vertical bias vs terrain; positive = elevated, triggers bridge</param>
/// <param name="AllowBridges">False suppresses fresh bridges; a height-offset hint still wins (documented conflict)</param>
/// <param name="AllowTunnels">False suppresses tunnels; steep cuts become slope-capped cuts instead</param>
/// <param name="TrackClass">Track standard to build: "slow" (single-track local), "mainline" (c60 single track), "high" (double-track HSR)</param>
/// <param name="DoubleTrack">Two tracks side by side (POL-RAIL-PIECEWISE)</param>
/// <param name="Electrified">Overhead wires + substations (POL-RAIL-PIECEWISE)</param>
/// <param name="ExpectedCostCents">
/// The client's estimate of what this would cost at submit time (in cents), a server-authoritative
/// guard. The processor checks it against the COMMIT-time cost and rejects with
/// <see cref="CommandError.PreviewMismatch"/> ("price changed, re-estimate") if they differ. <c>0</c> (the
/// default) means the client did no estimate, and the check is skipped.
/// A sim-time guard only: the processor never reads a wallclock (§5.1).
/// </param>
public sealed record BuildTrackCommand(
    IReadOnlyList<RailEnterprise.Core.Common.Vec2> Polyline,
    double HeightOffsetM = 0.0,
    bool AllowBridges = true,
    bool AllowTunnels = true,
    string TrackClass = "c60",
    bool DoubleTrack = false,
    bool Electrified = false,
    long ExpectedCostCents = 0) : GameCommand
{
    /// <summary>
    /// One kind covers every variant (light line, branch, bridge or tunnel hints, double track,
    /// electrification), so the processor tells them apart by fields. Every parameter after
    /// Polyline is optional and trailing, so new ones must be appended with defaults for existing
    /// callers to keep compiling. ExpectedCostCents example: an estimate of 125000 against a commit
    /// cost of 125500 is rejected, and 0 skips the check.
    /// </summary>
    public override CommandType Type => CommandType.BuildTrack;
}
