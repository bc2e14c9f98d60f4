using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>Build a depot at a node position.</summary>
public sealed record BuildDepotCommand(
    Vec2 Position,
    string Size,
    string? Name = null
) : GameCommand
{
    public override CommandType Type => CommandType.BuildDepot;
}

/// <summary>Place a block signal on an edge at the given position.</summary>
public sealed record PlaceSignalCommand(
    EdgeId Edge,
    double PositionM
) : GameCommand
{
    public override CommandType Type => CommandType.PlaceSignal;
}

/// <summary>Buy a vehicle (loco or cars) and place it in a depot.</summary>
public sealed record BuyVehicleCommand(
    string VehicleType,
    DepotId Depot,
    int Count = 1
) : GameCommand
{
    /// <summary>
    /// Count defaults to one and is not range-checked here, so zero or negative counts pass through
    /// unchanged.
    /// </summary>
    public override CommandType Type => CommandType.BuyVehicle;
}

/// <summary>Sell a vehicle.</summary>
public sealed record SellVehicleCommand(
    VehicleId Vehicle
) : GameCommand
{
    public override CommandType Type => CommandType.SellVehicle;
}

/// <summary>Compose a train from loco + cars in a depot.</summary>
public sealed record ComposeTrainCommand(
    DepotId Depot,
    IReadOnlyList<VehicleId> Vehicles,
    string? Name = null
) : GameCommand
{
    /// <summary>
    /// Record equality compares Vehicles by list reference, not contents, so two commands holding
    /// equal vehicle sequences in separate lists are not equal.
    /// </summary>
    public override CommandType Type => CommandType.ComposeTrain;
}

/// <summary>Create a new line with stops.</summary>
public sealed record CreateLineCommand(
    string Name,
    string Color,
    IReadOnlyList<Rail.LineStop> Stops
) : GameCommand
{
    /// <summary>
    /// Stops takes part in record equality by list reference only, as in ComposeTrainCommand.
    /// </summary>
    public override CommandType Type => CommandType.CreateLine;
}

/// <summary>Edit an existing line's stops.</summary>
public sealed record EditLineCommand(
    LineId Line,
    IReadOnlyList<Rail.LineStop> Stops,
    string? Name = null
) : GameCommand
{
    public override CommandType Type => CommandType.EditLine;
}

/// <summary>Assign a train to run a line.</summary>
public sealed record AssignTrainCommand(
    TrainId Train,
    LineId Line
) : GameCommand
{
    public override CommandType Type => CommandType.AssignTrain;
}

/// <summary>Put a train in reserve (or back in service).</summary>
public sealed record SetReserveCommand(TrainId Train, bool Reserve) : GameCommand
{
    public override CommandType Type => CommandType.SetReserve;
}
