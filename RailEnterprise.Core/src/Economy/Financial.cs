using System;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Persistence;

namespace RailEnterprise.Core.Economy;

/// <summary>A company's share register: founder, public, treasury and per-company holdings.</summary>
public sealed class ShareRegister
{
    /// <summary>Shares issued in total.</summary>
    public long Total { get; set; }
    /// <summary>Shares the founder holds.</summary>
    public long Founder { get; set; }
    /// <summary>Shares no one holds: the buyable pool.</summary>
    public long Public { get; set; }
    /// <summary>Shares the company holds itself.</summary>
    public long Treasury { get; set; }
    /// <summary>
    /// Treasury shares carry no ownership, so fractions are taken against this figure.
    /// </summary>
    public long Outstanding => Total - Treasury;

    /// <summary>Shares held by each company, indexed by company id; grows to fit.</summary>
    public long[] ByCompany { get; set; } = Array.Empty<long>();

    /// <summary>
    /// Invalid or out-of-range holders read as 0, and reading never grows the array.
    /// </summary>
    public long Of(CompanyId holder) =>
        !holder.IsValid || holder.Value >= ByCompany.Length ? 0L : ByCompany[holder.Value];

    public void Add(CompanyId holder, long shares)
    {
        // Unlike Of, Add does not check IsValid, so the holder id must be non-negative.
        if (holder.Value >= ByCompany.Length)
        {
            // The array is replaced, so references taken earlier keep the old array.
            var grown = new long[holder.Value + 1];
            Array.Copy(ByCompany, grown, ByCompany.Length);
            ByCompany = grown;
        }
        // A negative count removes shares, and nothing keeps the holding at or above zero.
        ByCompany[holder.Value] += shares;
    }

    /// <summary>
    /// The holder's fraction of <i>outstanding</i> shares; treasury shares are not counted.
    /// </summary>
    public double FractionOf(CompanyId holder) =>
        Outstanding <= 0 ? 0.0 : (double)Of(holder) / Outstanding;

    /// <summary>The founder's shares against outstanding shares; treasury shares are not counted.</summary>
    public double FounderFraction => Outstanding <= 0 ? 0.0 : (double)Founder / Outstanding;

    /// <summary>
    /// Counts every holder category, treasury included, for comparison with Total.
    /// </summary>
    public long Sum()
    {
        long sum = Founder + Public + Treasury;
        foreach (var v in ByCompany) sum += v;
        return sum;
    }
}

/// <summary>
/// A takeover offer from one company for another's shares, open between its start and end day.
/// </summary>
public sealed class TakeoverBid
{
    public required BidId Id { get; init; }
    public required CompanyId Bidder { get; init; }
    public required CompanyId Target { get; init; }
    /// <summary>Cents per share.</summary>
    public required long PricePerShare { get; init; }
    /// <summary>Fraction of shares wanted.</summary>
    public required double TargetShare { get; init; }
    /// <summary>
    /// StartDay and EndDay bound the days the offer is open.
    /// </summary>
    public required long StartDay { get; init; }
    public required long EndDay { get; init; }
    /// <summary>
    /// State starts at the enum's default value until it is set.
    /// </summary>
    public BidState State { get; set; }
    /// <summary>Public and founder shares tendered into the open offer.</summary>
    public long TenderedPublic { get; set; }
    public long TenderedFounder { get; set; }
    /// <summary>Defense steps taken.</summary>
    public byte Defenses { get; set; }
    public System.Collections.Generic.List<CompanyId> Accepted { get; } = new();
    /// <summary>
    /// Stays None until a knight is named.
    /// </summary>
    public CompanyId Knight { get; set; } = CompanyId.None;
    /// <summary>Day the outcome became durable, or -1 while the fight is undecided.</summary>
    public long ClosedDay { get; set; } = -1;
}

/// <summary>
/// An open auction with a minimum price, tracking the best bid so far and whether it has closed.
/// </summary>
public sealed class Auction
{
    public required CompanyId Seller { get; init; }
    public required long StartDay { get; init; }
    public required long EndDay { get; init; }
    public required long MinPriceCents { get; init; }
    /// <summary>
    /// BestPriceCents is 0 and BestBidder is None until a bid arrives, so compare against
    /// MinPriceCents for the first bid.
    /// </summary>
    public long BestPriceCents { get; set; }
    public bool Closed { get; set; }
    public CompanyId BestBidder { get; set; } = CompanyId.None;
}
