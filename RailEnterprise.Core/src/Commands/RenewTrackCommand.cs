using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>
/// Renews (rebuilds) an edge at full service life (POL-CAP-INVEST, §7). Doubles as the deferred-
/// maintenance catch-up backlog: the player pays for lost service life, not just cosmetic upkeep.
/// Speed: changes effective speed via condition (POL-SPEED-COND).
/// </summary>
public sealed record RenewTrackCommand(EdgeId Edge) : GameCommand
{
    /// <summary>
    /// Fixed kind; the command carries only the edge, with no cost or condition data.
    /// </summary>
    public override CommandType Type => CommandType.RenewTrack;
}
