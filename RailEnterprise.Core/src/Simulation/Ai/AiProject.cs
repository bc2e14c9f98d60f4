/*
 * Mutable record of one AI construction project, listed in AiState.Projects. Id, Kind and Key are
 * fixed at creation, while the stage, endpoints, depot, line, money figures and train plan are
 * settable as the project advances.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Ai;

public sealed class AiProject
{
    public required int Id { get; init; }
    public required AiProjectKind Kind { get; init; }
    public int PaxClass { get; init; }
    public int Good { get; init; } = -1;

    /// <summary>Chiave di dedup del progetto.</summary>
    public required long Key { get; init; }
    /// <summary>
    /// Starts at Construction, with station, depot and line ids at their None values.
    /// </summary>
    public AiProjectStage Stage { get; set; } = AiProjectStage.Construction;
    public StationId StationA { get; set; } = StationId.None;
    public StationId StationB { get; set; } = StationId.None;
    public DepotId Depot { get; set; } = DepotId.None;
    public long StartDay { get; set; }
    /// <summary>
    /// Edges and Trains are get-only and created empty with each project, so code fills them in
    /// place because the list reference cannot be replaced.
    /// </summary>
    public List<EdgeId> Edges { get; } = [];
    public LineId Line { get; set; } = LineId.None;
    public long CapitalCents { get; set; }
    public long RevenuePerYearCents { get; set; }
    public List<TrainId> Trains { get; } = [];
    public int TrainsPlanned { get; set; }
    public string Loco { get; set; } = "";
    public string Car { get; set; } = "";
    public int CarsPerTrain { get; set; }
    public long GrowAfterDay { get; set; }

    /// <summary>Linea che alimenta un deposito.</summary>
    public DepotId SupplyFor { get; set; } = DepotId.None;
}
