using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>Demolishes a track, station, or structure (CMD-03), and removes dependent routes (§7).</summary>
public sealed record DemolishCommand(DemolishTarget Target, int Id) : GameCommand
{
    /// <summary>
    /// One kind for all targets; Id has meaning only together with Target.
    /// </summary>
    public override CommandType Type => CommandType.Demolish;
}
