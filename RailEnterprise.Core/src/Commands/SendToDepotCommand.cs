using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>
/// Sends a train to the given depot.
/// </summary>
public sealed record SendToDepotCommand(TrainId Train, DepotId Depot) : GameCommand { public override CommandType Type => CommandType.SendToDepot; }
