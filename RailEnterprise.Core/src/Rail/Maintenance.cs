/*
 * Defines the per-train state: a Train class that keeps composition, driving dynamics, route and
 * reservation state, failure, maintenance and revenue figures as mutable properties. Two small
 * value records go with it: MaintenanceRecord for the entries in History and RouteStep for the
 * entries in Route. Train holds no logic apart from two getters, TopSpeedKmh, which combines base
 * speed, factor and cap, and IsRunning, which classifies State. Many fields start at -1 or a None
 * identifier instead of zero, so an unset value differs from index or id zero.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Rail;

/// <summary>Wartungseintrag: Tag, Eingriff, Kosten, Depot und verbrauchte Teile.</summary>
public readonly record struct MaintenanceRecord(long Day, int Intervention, long CostCents,
    DepotId Depot, int Parts);

/// <summary>Schritt der Zuglaufwegfolge: Kante und Fahrrichtung.</summary>
public readonly record struct RouteStep(EdgeId Edge, bool Forward);

/// <summary>Zug: Zusammenstellung, Fahrdynamik-Parameter, Fahr- und Wartungszustand.</summary>
public sealed class Train
{
    /// <summary>
    /// Id is init-only and cannot change once the train is built, while Owner and Name keep
    /// setters.
    /// </summary>
    public required TrainId Id { get; init; }
    public required CompanyId Owner { get; set; }
    public required string Name { get; set; }
    public int StopIndex { get; set; }
    public DepotId HomeDepot { get; set; } = DepotId.None;
    public List<VehicleId> Vehicles { get; } = new();
    public double EmptyMassT { get; set; }
    public double LocoMassT { get; set; }
    public double PowerKw { get; set; }
    public double TractiveKn { get; set; }
    /// <summary>Zahl der Loks.</summary>
    public int Locomotives { get; set; }

    /// <summary>
    /// TopSpeedKmh scales this base speed by SpeedFactor and caps the result at SpeedCapKmh. For
    /// example, 160 with a factor of 0.5 and a cap of 100 gives min(80, 100) = 80.
    /// </summary>
    public double MaxSpeedKmh { get; set; }
    public double LengthM { get; set; }
    public double Cx { get; set; }
    /// <summary>Hoechstgeschwindigkeit = min(MaxSpeedKmh * SpeedFactor, SpeedCapKmh).</summary>
    public double TopSpeedKmh => Math.Min(MaxSpeedKmh * SpeedFactor, SpeedCapKmh);
    public bool NeedsElectrification { get; set; }
    public TrainState State { get; set; }
    public bool Removed { get; set; }
    public bool Reserve { get; set; }

    public MaintenancePolicy? Policy { get; set; }
    public bool InWorkshop { get; set; }
    public FailureKind Failure { get; set; }
    /// <summary>Fahrzustand vor der Panne.</summary>
    public TrainState StateBeforeFailure { get; set; }
    public bool Towed { get; set; }
    public int AlertLevel { get; set; }
    /// <summary>Wartungssummen je Zug.</summary>
    public long MaintenanceThisYear { get; set; }
    public long MaintenanceLastYear { get; set; }
    public int FailuresThisYear { get; set; }
    public int FailuresTotal { get; set; }

    public double Speed { get; set; }
    public double Odometer { get; set; }
    public double DwellTicks { get; set; }
    public int RouteIndex { get; set; }
    /// <summary>Aktuelle Zuglaufwegfolge.</summary>
    public List<RouteStep> Route { get; } = new();
    /// <summary>
    /// ReservedStep and ReservedBlock start at -1 rather than 0, a value no list index can take.
    /// </summary>
    public int ReservedStep { get; set; } = -1;

    public int ReservedBlock { get; set; } = -1;
    public double StepPos { get; set; }
    public NodeId AtNode { get; set; } = NodeId.None;
    public EdgeId ArrivedVia { get; set; } = EdgeId.None;
    public long ArrivedTick { get; set; }

    public List<HeldResource> Held { get; } = new();

    public double StallSeconds { get; set; }
    /// <summary>
    /// Platform, ArrivalPlatform, FailedComponent and RescueTick share the -1 default, and the
    /// identifiers below start at their None values.
    /// </summary>
    public int Platform { get; set; } = -1;
    public int ArrivalPlatform { get; set; } = -1;
    public int FailedComponent { get; set; } = -1;
    public long RescueTick { get; set; } = -1;
    public VehicleId FailedVehicle { get; set; } = VehicleId.None;
    public TrainId CoveredBy { get; set; } = TrainId.None;
    public TrainId Covering { get; set; } = TrainId.None;

    public double ServiceKmPerDay { get; set; }
    public double CapacityT { get; set; }
    public double SpeedFactor { get; set; } = 1;
    /// <summary>
    /// With the default of positive infinity, TopSpeedKmh is limited only by MaxSpeedKmh times
    /// SpeedFactor until a finite cap is set.
    /// </summary>
    public double SpeedCapKmh { get; set; } = double.PositiveInfinity;
    public long WaitingSinceTick { get; set; }
    public bool WaitWarned { get; set; }
    public double DayKm { get; set; }
    public double DayGradeKm { get; set; }
    public double DayFastKm { get; set; }
    public double DayLoadKm { get; set; }
    public long RevenueThisYear { get; set; }
    public long RevenueLastYear { get; set; }
    public double KmThisYear { get; set; }
    public List<Packet> Cargo { get; } = new();
    /// <summary>Wartungsstandort des Zuges.</summary>
    public DepotId MaintenanceDepot { get; set; } = DepotId.None;
    public int PlannedIntervention { get; set; } = -1;

    public DepotId GoingToDepot { get; set; } = DepotId.None;
    public LineId Line { get; set; } = LineId.None;

    /// <summary>
    /// True only for Moving, Waiting and Stalled, and false for every other TrainState. State is
    /// read once into a local, so all three comparisons test the same value.
    /// </summary>
    public bool IsRunning
    { get { var s = State; return s == TrainState.Moving || s == TrainState.Waiting || s == TrainState.Stalled; } }

    /// <summary>Wartungshistorie.</summary>
    public List<MaintenanceRecord> History { get; } = new();
}
