using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

// Pulls a locomotive out of run rotation for the named intervention.
public sealed record ScheduleServiceCommand(TrainId Train, string Intervention) : GameCommand
{
    public override CommandType Type => CommandType.ScheduleService;
}

// Orders spares for a depot.
public sealed record OrderPartsCommand(DepotId Depot, int Quantity)
    : GameCommand
{
    /// <summary>
    /// Industry sits outside the positional list. Deconstruct leaves it out, but equality counts
    /// it, so two orders that differ only in workshop compare unequal.
    /// </summary>
    public override CommandType Type => CommandType.OrderParts;

    // Which workshop fills it. Left unset it buys from the open market.
    public IndustryId Industry { get; init; } = IndustryId.None;
}

// Answers a contract the company has been offered.
public sealed record AcceptAgreementCommand(AgreementId Agreement)
    : GameCommand
{
    public override CommandType Type => CommandType.AcceptAgreement;
}

/// <summary>
/// Same shape as AcceptAgreementCommand, but record equality includes the runtime type, so an
/// accept and a reject for one agreement never compare equal.
/// </summary>
public sealed record RejectAgreementCommand(AgreementId Agreement)
    : GameCommand
{
    public override CommandType Type => CommandType.RejectAgreement;
}

// Trades goods at a station, bounded by a unit price limit.
public sealed record BuyGoodsCommand(
    StationId Station,
    string Good,
    int Units,
    Money MaxUnitPrice) : GameCommand
{
    public override CommandType Type => CommandType.BuyGoods;
}

/// <summary>
/// Mirror of BuyGoodsCommand, with the price bound as a floor instead of a ceiling.
/// </summary>
public sealed record SellGoodsCommand(
    StationId Station,
    string Good,
    int Units,
    Money MinUnitPrice) : GameCommand
{
    public override CommandType Type => CommandType.SellGoods;
}

// Buys an industry for the offered sum, or overhauls one.
public sealed record BuyIndustryCommand(IndustryId Industry, Money Offer)
    : GameCommand
{
    public override CommandType Type => CommandType.BuyIndustry;
}

public sealed record OverhaulIndustryCommand(IndustryId Industry) : GameCommand
{
    public override CommandType Type => CommandType.OverhaulIndustry;
}
