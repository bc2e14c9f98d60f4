using System;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Economy;

/// <summary>One source or destination of money.</summary>
public readonly record struct Account(AccountKind Kind, int Index)
{
    public static readonly Account External = new(AccountKind.External, 0);
    public static Account Of(CompanyId id) => new(AccountKind.Company, id.Value);
    public static Account Of(IndustryId id) => new(AccountKind.Industry, id.Value);
}

/// <summary>
/// Moves money between accounts. Company cash is adjusted here, and the breakdown arrays in
/// <c>MonthEntries/YearEntries</c> record why the number moved.
/// </summary>
public sealed class MoneyLedger
{
    private readonly Func<CompanyId, Company> _companies;
    private readonly Func<IndustryId, Industry> _industries;

    public MoneyLedger(Func<CompanyId, Company> companies, Func<IndustryId, Industry> industries)
    { _companies = companies; _industries = industries; }

    /// <summary>Net money that flowed into or out of the world.</summary>
    public Money External { get; set; }
    /// <summary>Number of transfers made.</summary>
    public long TransfersCount { get; internal set; }

    /// <summary>
    /// Moves money from one account to another. Zero amounts and transfers to the same account are
    /// ignored. There is no overdraft check: balances may go negative.
    /// </summary>
    public void Transfer(Account from, Account to, Money amount, LedgerEntry entry)
    {
        // Zero and same-account transfers return before the counter, so TransfersCount counts only
        // transfers that moved money.
        if (amount.Cents == 0 || from == to) return;
        // Both sides record the same entry, so a company-to-company transfer books it negative for
        // the payer and positive for the payee.
        Adjust(from, -amount, entry);
        Adjust(to, amount, entry);
        TransfersCount++;
    }

    private void Adjust(Account account, Money delta, LedgerEntry entry)
    {
        switch (account.Kind)
        {
            case AccountKind.External:
                // External has no breakdown: money paid into the world raises it, and money paid
                // out of the world lowers it.
                External += delta;
                break;
            case AccountKind.Company:
                var company = _companies(new CompanyId(account.Index));
                company.Cash += delta;
                // The entry value indexes both arrays, so they need a slot for every LedgerEntry
                // value.
                company.MonthEntries[(int)entry] += delta.Cents;
                company.YearEntries[(int)entry] += delta.Cents;
                break;
            case AccountKind.Industry:
                // Industry accounts keep only a balance, with no per-entry breakdown.
                _industries(new IndustryId(account.Index)).Cash += delta;
                break;
        }
    }

}
