using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Simulation;

/// <summary>Warning del mantenimento: mezzo in attenzione, documento in scadenza o vicino a officina obbligatoria.</summary>
public sealed record FleetAlert(
    CompanyId Company,
    TrainId Train,
    DepotId Depot,
    string Component,
    double Condition,
    int DueDays,
    string Text);
