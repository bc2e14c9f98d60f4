using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

/// <summary>
/// The fastest trip found to a station: its Destination, the whole trip in minutes (line times plus
/// transfer time) and the hops taken, one per line ridden. Hops is nonempty.
/// </summary>
public sealed record Connection(StationId Destination, double Minutes, Hop[] Hops)
{
    /// <summary>
    /// The line ridden first from the origin; Hops is never empty, so Hops[0] always exists.
    /// </summary>
    public Hop First => Hops[0];
}
