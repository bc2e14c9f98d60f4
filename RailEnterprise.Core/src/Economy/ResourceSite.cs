using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Economy;

/// <summary>
/// One mappable mineral site with a fixed initial reserve.
/// </summary>
public sealed class ResourceSite
{
    public required ResourceSiteId Id { get; init; }
    public required ResourceKind Kind { get; init; }
    public required int CellX { get; init; }
    public required int CellY { get; init; }
    public required int RadiusCells { get; init; }
    /// <summary>
    /// This fixed figure is the denominator of ReserveFraction.
    /// </summary>
    public required long InitialReserveTonnes { get; init; }
    /// <summary>Tonnes still in the ground.</summary>
    public double ReserveTonnes { get; set; }
    /// <summary>Mappable discovery status; true by default.</summary>
    public bool Discovered { get; set; } = true;
    /// <summary>Share of the original reserve still in the ground; 0 rather than a divide by zero
    /// when the site started empty.</summary>
    public double ReserveFraction =>
        InitialReserveTonnes > 0 ? ReserveTonnes / InitialReserveTonnes : 0;
}
