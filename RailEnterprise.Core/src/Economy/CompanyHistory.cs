using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Economy;

/// <summary>One year's figures of a company, one row of its history.</summary>
public readonly record struct CompanyYear(int Year, long NetWorthCents, long CashCents, long RevenueCents,
                                          long ProfitCents, int Tier, int Trains, double TrackKm,
                                          long SharePriceCents);

/// <summary>A dated event in a company's history.</summary>
public readonly record struct CompanyMilestone(long Day, string Text);

/// <summary>How and when the game ended, and who won, if anyone.</summary>
public sealed class GameOverState
{
    public required long Day { get; init; }
    public required GameOverReason Reason { get; init; }
    public required string Text { get; init; }
    /// <summary>
    /// Stays None when the game ended without a winner.
    /// </summary>
    public CompanyId Winner { get; init; } = CompanyId.None;
}
