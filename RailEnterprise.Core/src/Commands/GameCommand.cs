using System.Text.Json.Serialization;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

// Each discrete action a player can take.
//
// Being a record means two commands with the same values compare equal.
//
[JsonPolymorphic]
[JsonDerivedType(typeof(SetMaintenancePolicyCommand))]
[JsonDerivedType(typeof(ScheduleServiceCommand))]
[JsonDerivedType(typeof(OrderPartsCommand))]
[JsonDerivedType(typeof(AcceptAgreementCommand))]
[JsonDerivedType(typeof(RejectAgreementCommand))]
[JsonDerivedType(typeof(BuyGoodsCommand))]
[JsonDerivedType(typeof(SellGoodsCommand))]
[JsonDerivedType(typeof(BuyIndustryCommand))]
[JsonDerivedType(typeof(OverhaulIndustryCommand))]
[JsonDerivedType(typeof(RenewTrackCommand))]
[JsonDerivedType(typeof(UpgradeTrackCommand))]
[JsonDerivedType(typeof(DemolishCommand))]
[JsonDerivedType(typeof(BuildStationCommand))]
[JsonDerivedType(typeof(BuildDepotCommand))]
[JsonDerivedType(typeof(PlaceSignalCommand))]
[JsonDerivedType(typeof(BuyVehicleCommand))]
[JsonDerivedType(typeof(SellVehicleCommand))]
[JsonDerivedType(typeof(CreateLineCommand))]
[JsonDerivedType(typeof(EditLineCommand))]
[JsonDerivedType(typeof(AssignTrainCommand))]
[JsonDerivedType(typeof(SendToDepotCommand))]
[JsonDerivedType(typeof(SetReserveCommand))]
[JsonDerivedType(typeof(TakeLoanCommand))]
[JsonDerivedType(typeof(RepayLoanCommand))]
[JsonDerivedType(typeof(SetIndustryPolicyCommand))]
[JsonDerivedType(typeof(UpgradeIndustryCommand))]
[JsonDerivedType(typeof(IpoCommand))]
[JsonDerivedType(typeof(BuySharesCommand))]
[JsonDerivedType(typeof(SellSharesCommand))]
[JsonDerivedType(typeof(PayDividendCommand))]
[JsonDerivedType(typeof(LaunchBidCommand))]
[JsonDerivedType(typeof(RespondBidCommand))]
[JsonDerivedType(typeof(BuyConcessionCommand))]
[JsonDerivedType(typeof(AcceptContractCommand))]
[JsonDerivedType(typeof(FundResearchCommand))]
[JsonDerivedType(typeof(DelegateRegionCommand))]
[JsonDerivedType(typeof(MergeCompanyCommand))]
[JsonDerivedType(typeof(BuildTrackCommand))]
[JsonDerivedType(typeof(ComposeTrainCommand))]
public abstract record GameCommand
{
    /// <summary>
    /// Each derived record returns one fixed value. Describe lowercases its name, so
    /// CommandType.BuyGoods gives "buygoods"; override it for anything richer.
    /// </summary>
    public abstract CommandType Type { get; }

    /// <summary>The company that sends the command; the server sets it from the session.</summary>
    public CompanyId Issuer { get; init; }

    /// <summary>The client's sequence number, handed back in the CommandResult.</summary>
    public uint Seq { get; init; }

    // Plain-language note for the command. Not parsed, so there is no second
    // copy of the rules to keep in step.
    public virtual string Describe() => Type.ToString().ToLowerInvariant();
}
