using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Economy;

/// <summary>
/// A loan in force: the principal taken, what remains, the rate and the term.
/// </summary>
public sealed class Loan
{
    public required LoanId Id { get; init; }
    public required Money Principal { get; init; }
    public Money Remaining { get; set; }
    public required double AnnualRate { get; init; }
    public required int TermMonths { get; init; }
    public int MonthsLeft { get; set; }
}

/// <summary>
/// A rail company: cash, debt, shares, ledger entries and standing.
/// </summary>
public sealed class Company
{
    public required CompanyId Id { get; init; }
    public required string Name { get; set; }
    public required bool IsPlayer { get; init; }
    public string? AiPersonality { get; init; }      // AI only
    public required string Color { get; init; }      // hex

    public Money Cash { get; set; }                 // liquid balance
    public Money BaseCredit { get; set; }

    public Money AssetBookValue { get; set; }

    /// <summary>Cash plus assets plus portfolio minus debt.</summary>
    public Money NetWorth => Cash + AssetBookValue + PortfolioValue - Debt;

    /// <summary>
    /// New companies start at BB.
    /// </summary>
    public CreditRating Rating { get; set; } = CreditRating.BB;

    public MaintenancePolicy MaintenancePolicy { get; set; } = MaintenancePolicy.Standard;

    public int Tier { get; set; } = 1;

    /// <summary>Consecutive days with cash below zero.</summary>
    public int NegativeCashDays { get; set; }
    public bool Bankrupt { get; set; }
    public bool Merged { get; set; }
    public CompanyId MergedInto { get; set; } = CompanyId.None;

    /// <summary>The company controlling this one, and since which day; -1 when none.</summary>
    public CompanyId ControlledBy { get; set; } = CompanyId.None;
    /// <summary>
    /// -1 while no company controls this one; the same sentinel is used for the other day fields
    /// below.
    /// </summary>
    public long ControlSinceDay { get; set; } = -1;

    public bool Receivership { get; set; }
    public long ReceivershipUntilDay { get; set; } = -1;
    public CompanyId ReceivershipBy { get; set; } = CompanyId.None;
    public bool Liquidated { get; set; }
    public long BankruptDay { get; set; } = -1;
    public long FoundedDay { get; init; }
    /// <summary>
    /// Only bankruptcy or a merger makes a company defunct; receivership and liquidation flags do
    /// not.
    /// </summary>
    public bool Defunct => Bankrupt || Merged;

    /// <summary>Value of held securities; counted in net worth.</summary>
    public Money PortfolioValue { get; set; }

    public Money Debt
    {
        // Recomputed from the loans on every read, so Remaining is the only place debt is stored.
        get { var c = 0L; foreach (var l in Loans) c += l.Remaining.Cents; return new Money(c); }
    }

    public List<Loan> Loans { get; } = new();

    /// <summary>Ledger entry streams for this month, this year and last year.</summary>
    public const int EntryCount = 21;
    /// <summary>
    /// All three ledgers are EntryCount long and share slot meanings. OperatingProfit adds cost
    /// slots 5–9 and 17, so a cost lowers profit only when stored negative. Revenue floors slots
    /// 12, 16, 19 and 20 at zero.
    /// </summary>
    public long[] MonthEntries { get; } = new long[EntryCount];
    public long[] YearEntries { get; } = new long[EntryCount];
    public long[] LastYearEntries { get; } = new long[EntryCount];

    /// <summary>Operating profit: the six revenue streams plus the six
    /// operating cost streams of a ledger entry array.</summary>
    public static long OperatingProfit(long[] entries)
        => entries[(int)LedgerEntry.FreightRevenue] + entries[(int)LedgerEntry.PassengerRevenue]
           + entries[(int)LedgerEntry.Trading] + entries[(int)LedgerEntry.Contracts]
           + entries[(int)LedgerEntry.Industries] + entries[(int)LedgerEntry.Subsidiaries]
           + entries[(int)LedgerEntry.RunningCosts] + entries[(int)LedgerEntry.TrackMaintenance]
           + entries[(int)LedgerEntry.FleetMaintenance] + entries[(int)LedgerEntry.Wages]
           + entries[(int)LedgerEntry.Interest] + entries[(int)LedgerEntry.Penalties];

    /// <summary>Operating revenue: the six revenue streams OperatingProfit
    /// also draws on, the last four floored at zero.</summary>
    public static long Revenue(long[] entries)
        => entries[(int)LedgerEntry.FreightRevenue] + entries[(int)LedgerEntry.PassengerRevenue]
          + Math.Max(0, entries[(int)LedgerEntry.Trading]) + Math.Max(0, entries[(int)LedgerEntry.Contracts])
          + Math.Max(0, entries[(int)LedgerEntry.Industries]) + Math.Max(0, entries[(int)LedgerEntry.Subsidiaries]);

    public ShareRegister Shares { get; } = new();
    public double Sentiment { get; set; } = 1.0;
    public double SharePrice { get; set; }
    public double ExtraSentiment { get; set; }

    /// <summary>12-month profit ring; <see cref="AnnualProfit"/> sums it.</summary>
    public long[] ProfitRing { get; } = new long[12];
    /// <summary>
    /// Slot within ProfitRing. AnnualProfit ignores it and sums all twelve, so unfilled months
    /// count as zero.
    /// </summary>
    public int ProfitRingIndex { get; set; }
    public long LastAnnualProfit { get; set; }

    public long AnnualProfit
    {
        get { var s = 0L; foreach (var p in ProfitRing) s += p; return s; }
    }

    /// <summary>Last twelve months' dividend totals.</summary>
    public long[] DividendRing { get; } = new long[12];

    public bool Listed { get; set; }
    public List<double> PriceHistory { get; } = new();
    /// <summary>The company's yearly history.</summary>
    public List<CompanyYear> History { get; } = new();
    /// <summary>Milestones the company has reached.</summary>
    public List<CompanyMilestone> Milestones { get; } = new();

    /// <summary>Share price times shares outstanding.</summary>
    public double MarketCap => SharePrice * Shares.Outstanding;
}
