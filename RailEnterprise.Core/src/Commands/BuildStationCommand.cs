/*
 * Immutable command record holding a station's position, platform count and optional name.
 */
namespace RailEnterprise.Core.Commands;

/// <summary>Places a station (CMD-03, §7).</summary>
public sealed record BuildStationCommand(RailEnterprise.Core.Common.Vec2 Position, int Platforms, string? Name = null) : GameCommand
{
    /// <summary>
    /// Constant tag naming this record's command kind.
    /// </summary>
    public override CommandType Type => CommandType.BuildStation;
}
