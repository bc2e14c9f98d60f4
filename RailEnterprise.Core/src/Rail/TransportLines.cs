using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Rail;

/// <summary>Haltestelle einer Linie mit Lade-, Entlade- und Warteoptionen.</summary>
public sealed record LineStop(StationId Station, bool Load = true, bool Unload = true,
    bool WaitFull = false, int MaxWaitDays = 0);

/// <summary>Linie: eine geordnete Folge von Haltestellen.</summary>
public sealed class Line
{
    public required LineId Id { get; init; }
    public required CompanyId Owner { get; set; }
    public required string Name { get; set; }
    public required string Color { get; set; }
    public bool Removed { get; set; }
    public MaintenancePolicy? Policy { get; set; }
    /// <summary>
    /// The list order is the stop sequence. The list is get-only, so stops are added and removed in
    /// place.
    /// </summary>
    public List<LineStop> Stops { get; } = new();
}
