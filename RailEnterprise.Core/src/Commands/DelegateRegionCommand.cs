using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>
/// Delegates a region's local rail-building to a trusted district manager: hands it a budget and an
/// objective, and the manager — a player-company stand-in — pushes track deterministically (§6, §13).
/// The "cheap alternative" to direct line building, the EP2-style delegation system.
/// </summary>
public sealed record DelegateRegionCommand(RegionId Region, string Objective, Money Budget) : GameCommand
{
    /// <summary>
    /// Fixed kind whatever the objective or budget; the record validates neither, so empty or zero
    /// values reach the processor unchanged.
    /// </summary>
    public override CommandType Type => CommandType.DelegateRegion;
}
