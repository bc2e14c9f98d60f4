/*
 * Immutable command records for economy actions, one per action. Each record carries its action's
 * parameters as positional properties and reports a fixed CommandType through its Type override,
 * so code holding a GameCommand can read which action it is from Type. Being records, two commands
 * with equal parameters compare equal.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Commands;

public sealed record UpgradeIndustryCommand(IndustryId Industry) : GameCommand
{
    /// <summary>
    /// Type is a computed get-only property, so a with-expression copy of this record cannot change
    /// it.
    /// </summary>
    public override CommandType Type => CommandType.UpgradeIndustry;
}
/// <summary>
/// No range is checked on FloatShare or any other parameter here; values pass through as given.
/// </summary>
public sealed record IpoCommand(double FloatShare) : GameCommand
{
    public override CommandType Type => CommandType.Ipo;
}
public sealed record BuySharesCommand(CompanyId Company, long Shares, Money MaxPrice) : GameCommand
{
    public override CommandType Type => CommandType.BuyShares;
}
public sealed record SellSharesCommand(CompanyId Company, long Shares, Money MinPrice) : GameCommand
{
    public override CommandType Type => CommandType.SellShares;
}
public sealed record PayDividendCommand(Money PerShare) : GameCommand
{
    public override CommandType Type => CommandType.PayDividend;
}
public sealed record LaunchBidCommand(CompanyId Target, Money PricePerShare, double TargetShare) : GameCommand
{
    public override CommandType Type => CommandType.LaunchBid;
}
public sealed record RespondBidCommand(BidId Bid, bool Accept) : GameCommand
{
    public override CommandType Type => CommandType.RespondBid;
    /// <summary>
    /// With no initializer, Defense holds the default BidDefense value when a caller leaves it
    /// unset.
    /// </summary>
    public BidDefense Defense { get; init; }
    /// <summary>
    /// Knight is not a positional parameter, so it stays CompanyId.None unless set in an object
    /// initializer.
    /// </summary>
    public CompanyId Knight { get; init; } = CompanyId.None;
}
public sealed record MergeCompanyCommand(CompanyId Subsidiary) : GameCommand
{
    public override CommandType Type => CommandType.MergeCompany;
}
public sealed record BuyConcessionCommand(RegionId Region) : GameCommand
{
    public override CommandType Type => CommandType.BuyConcession;
}
public sealed record TakeLoanCommand(Money Amount) : GameCommand
{
    public override CommandType Type => CommandType.TakeLoan;
}
public sealed record RepayLoanCommand(LoanId Loan, Money Amount) : GameCommand
{
    public override CommandType Type => CommandType.RepayLoan;
}
public sealed record SetIndustryPolicyCommand(IndustryId Industry, IndustryBudget Budget) : GameCommand
{
    public override CommandType Type => CommandType.SetIndustryPolicy;
}
