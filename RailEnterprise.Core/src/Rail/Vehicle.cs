/*
 * Holds one vehicle's ownership, assignment, wear and maintenance state as mutable properties. The
 * only logic is Condition, which reduces the per-component values in Components to the lowest one.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Rail;

/// <summary>Fahrzeug: Komponentenzustaende, Verschleiss-EMA je Komponente und
/// Wartungs-Zeitmarken.</summary>
public sealed class Vehicle
{
    public required VehicleId Id { get; init; }
    public required VehicleDef Def { get; init; }
    public required CompanyId Owner { get; set; }
    public required long BoughtDay { get; set; }
    public bool Sold { get; set; }
    public double OdometerKm { get; set; }
    /// <summary>
    /// Both arrays start empty rather than null, so Condition can iterate Components without a null
    /// check.
    /// </summary>
    public double[] Components { get; set; } = Array.Empty<double>();
    public double[] WearEma { get; set; } = Array.Empty<double>();
    public long HazardReducedUntilDay { get; set; } = -1;
    public long LastInspectionDay { get; set; }
    public double LastInspectionKm { get; set; }
    public long LastServiceDay { get; set; }
    public double LastServiceKm { get; set; }
    public long LastOverhaulDay { get; set; }
    /// <summary>Verschiebt den Alters-Faktor.</summary>
    public double AgeFactorOffset { get; set; }

    public TrainId Train { get; set; } = TrainId.None;
    public DepotId Depot { get; set; } = DepotId.None;
    /// <summary>Fracht.</summary>
    public int Good { get; set; } = -1;

    /// <summary>Komponentenzustand Minimum = Fahrzeugzustand.</summary>
    public double Condition
    {
        // Starts from 100 and keeps the minimum, so an empty Components array reads as 100 and
        // values above 100 never raise the result. For example, {80, 45, 90} gives 45.
        get { double m = 100; foreach (var c in Components) m = Math.Min(m, c); return m; }
    }

    /// <summary>Derzeitige Wagenladung.</summary>
    public int Load { get; set; }
    /// <summary>Beförderte Reisende.</summary>
    public int Pax { get; set; }
}
