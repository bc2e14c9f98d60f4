using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Finanza: costi di esercizio, rate dei prestiti, valutazione del merito
/// creditizio, bancarotta.
/// </summary>
public sealed class FinanceSystem : ISimSystem
{
    public string Name => "Finance";

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay) return;
        World w = ctx.World;

        PayRunningCosts(w);

        // Bancarotta: la valutazione avviene a ogni giorno di cassa negativa
        // per rendere reattivo il rilevamento.
        foreach (Company c in w.Companies)
        {
            if (c.Defunct) continue;
            // The count resets on any day without negative cash, so only consecutive negative days
            // count toward bankruptcy.
            c.NegativeCashDays = c.Cash.IsNegative ? c.NegativeCashDays + 1 : 0;
            if (c.NegativeCashDays >= w.Difficulty.BankruptcyDays)
            {
                c.Bankrupt = true;
                ctx.World.Events.Add(new GameEvent(ctx.Day, EventKind.Finance, EventSeverity.Critical,
                    $"{c.Name}: dichiarata la bancarotta dopo {c.NegativeCashDays} giorni di cassa negativa",
                    EntityKind.Company, c.Id.Value, c.Id));
            }
        }

        if (ctx.IsNewYear && ctx.Day > 0)
        {
            foreach (Company c in w.Companies)
            {
                // The copy must come before the clear, and before the month's close below:
                // ComputeRating reads LastYearEntries for the first 90 days of the year.
                Array.Copy(c.YearEntries, c.LastYearEntries, c.YearEntries.Length);
                Array.Clear(c.YearEntries);
            }
        }

        // Day 0 is skipped so the first tick does not close a month that has no data.
        if (ctx.IsNewMonth && ctx.Day > 0)
        {
            UpdateBookValues(w);

            foreach (Company c in w.Companies)
            {
                if (c.Merged) continue;

                // Rata mensile dei prestiti: interessi (tasso annuo/12) più
                // quota capitale, così da estinguerli nel tempo concordato.
                if (!c.Bankrupt) PayLoans(w, c);

                // Il rating si aggiorna prima della valutazione del livello.
                c.Rating = ComputeRating(w, c);

                // Un'impresa in bancarotta non partecipa alla valutazione del livello.
                if (!c.Bankrupt) Tiers.Evaluate(ctx, c);

                // Avanza l'anello degli ultimi mesi: il mese appena chiuso viene
                // registrato come utile operativo e il dividendo dello slot
                // successivo viene azzerato.
                c.ProfitRing[c.ProfitRingIndex] = Company.OperatingProfit(c.MonthEntries);
                // The ring wraps around. With a length of 12, index 11 advances to 0, overwriting
                // the oldest month.
                c.ProfitRingIndex = (c.ProfitRingIndex + 1) % c.ProfitRing.Length;
                // This clears the slot the new month will fill, so a dividend from a year ago is
                // not carried into it.
                c.DividendRing[c.ProfitRingIndex] = 0L;

                Array.Clear(c.MonthEntries);
            }
        }
    }

    /// <summary>Costi di esercizio annui ripartiti sui giorni dell'anno.</summary>
    private double[] _running = Array.Empty<double>();

    private void PayRunningCosts(World w)
    {
        // The buffer only grows and is reused every day. It is indexed by owner Value, which must
        // match the company's position in w.Companies.
        if (_running.Length < w.Companies.Count) _running = new double[w.Companies.Count];
        // Clear it because it keeps the previous day's totals and may be longer than the company
        // list.
        Array.Clear(_running);
        double daysPerYear = w.Calendar.DaysPerYear;

        foreach (Vehicle v in w.Vehicles)
            if (!v.Sold) _running[v.Owner.Value] += v.Def.RunningCostPerYear / daysPerYear * Fleet.FuelFactor(w, v);

        StationParams sp = w.Data.Construction.Stations;
        foreach (Station s in w.Network.Stations)
            if (w.Network.Nodes[s.Node.Value].Station == s.Id)
                _running[s.Owner.Value] += s.Platforms * sp.UpkeepPerPlatformPerYear / daysPerYear;

        foreach (Depot d in w.Network.Depots)
            if (w.Network.Nodes[d.Node.Value].Depot == d.Id)
                _running[d.Owner.Value] += sp.DepotUpkeepPerYear[d.Size] / daysPerYear;

        for (int i = 0; i < w.Companies.Count; i++)
        {
            if (_running[i] <= 0 || w.Companies[i].Defunct) continue;
            w.Money.Transfer(Account.Of(w.Companies[i].Id), Account.External,
                Money.FromCentsRounded(_running[i]), LedgerEntry.RunningCosts);
        }
    }

    /// <summary>
    /// Valore di libro dell'infrastruttura e del parco: binari e rotabili al
    /// costo storico meno un ammortamento lineare sulla vita utile, con un
    /// pavimento; stazioni e depositi al costo di costruzione.
    /// </summary>
    public static void UpdateBookValues(World w)
    {
        FinanceBalance b = w.Data.Balance.Finance;
        long[] value = new long[w.Companies.Count];
        double daysPerYear = w.Calendar.DaysPerYear;
        long day = w.Clock.Day;

        foreach (TrackEdge e in w.Network.Edges)
        {
            if (e.State == EdgeState.Demolished) continue;
            double age = (day - e.BuiltDay) / daysPerYear;
            value[e.Owner.Value] += (long)(e.BuildCostCents *
                Math.Max(b.BookValueFloor, 1 - age / b.DepreciationYearsTrack));
        }
        foreach (Station s in w.Network.Stations)
            if (w.Network.Nodes[s.Node.Value].Station == s.Id) value[s.Owner.Value] += s.BuildCostCents;
        foreach (Depot d in w.Network.Depots)
            if (w.Network.Nodes[d.Node.Value].Depot == d.Id) value[d.Owner.Value] += d.BuildCostCents;
        foreach (Vehicle v in w.Vehicles)
        {
            if (v.Sold) continue;
            double age = (day - v.BoughtDay) / daysPerYear;
            value[v.Owner.Value] += (long)(v.Def.Price *
                Math.Max(b.BookValueFloor, 1 - age / v.Def.LifeYears));
        }
        for (int i = 0; i < w.Companies.Count; i++) w.Companies[i].AssetBookValue = new Money(value[i]);
    }

    /// <summary>Rata mensile di un finanziamento al tasso annuo indicato.</summary>
    public static Money MonthlyPayment(Money remaining, double annualRate, int monthsLeft)
    {
        if (monthsLeft <= 0) return remaining;
        double r = annualRate / 12;
        // With a zero or negative rate the annuity formula would divide by zero, so the balance is
        // split evenly over the remaining months instead.
        if (r <= 0) return Money.FromCentsRounded((double)remaining.Cents / monthsLeft);
        // Annuity factor. At 12% a year (r = 0.01) over 12 months it is about 0.08885, so 100,000
        // cents remaining gives an instalment of 8,885 cents.
        double payment = r / (1 - DMath.Pow(1 + r, -monthsLeft));
        return Money.FromCentsRounded(remaining.Cents * payment);
    }

    private static void PayLoans(World w, Company c)
    {
        // Walk the loans backwards because a paid-off loan is removed with RemoveAt; a forward
        // walk would skip the loan after each removal.
        for (int i = c.Loans.Count - 1; i >= 0; i--)
        {
            Loan l = c.Loans[i];
            Money interest = Money.FromCentsRounded(l.Remaining.Cents * l.AnnualRate / 12);
            Money instalment = MonthlyPayment(l.Remaining, l.AnnualRate, l.MonthsLeft);
            Money principal = Money.Min(l.Remaining, instalment - interest);
            // Principal is kept at zero or above, so the repayment transfer never moves money back
            // to the company.
            if (principal.IsNegative) principal = Money.Zero;

            w.Money.Transfer(Account.Of(c.Id), Account.External, interest, LedgerEntry.Interest);
            w.Money.Transfer(Account.Of(c.Id), Account.External, principal, LedgerEntry.LoanRepaid);
            l.Remaining -= principal;
            l.MonthsLeft--;
            if (l.Remaining.Cents <= 0 || l.MonthsLeft <= 0)
            {
                // When the last month is reached, any rounding residue still owed is paid in one
                // transfer before the loan is dropped.
                if (l.Remaining.IsPositive)
                    w.Money.Transfer(Account.Of(c.Id), Account.External, l.Remaining, LedgerEntry.LoanRepaid);
                c.Loans.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Merito creditizio sintetico: margine operativo e leva sull'attivo.
    /// Un'impresa in bancarotta riceve sempre il rating più basso.
    /// </summary>
    public static CreditRating ComputeRating(World w, Company c)
    {
        FinanceBalance b = w.Data.Balance.Finance;
        // Il rating resta valido quasi tutto l'anno: prima che l'anno in
        // corso si sia chiuso a sufficienza, si valuta sull'anno appena
        // concluso, per non declassare un'impresa sana a ogni cambio di anno.
        long[] reference = w.Clock.Day % w.Calendar.DaysPerYear < 90
            ? c.LastYearEntries : c.YearEntries;
        long revenue = Company.Revenue(reference);
        long profit = Company.OperatingProfit(reference);
        double margin = revenue > 0 ? (double)profit / revenue : 0;
        // Floored at 1 to avoid dividing by zero or a negative number. If negative cash outweighs
        // the assets, leverage becomes large and the clamp gives it zero weight.
        double assets = Math.Max(1, c.Cash.Cents + c.AssetBookValue.Cents);
        double leverage = c.Debt.Cents / assets;
        // A margin of -0.5 or below scores 0 and +0.5 or above scores 1. Leverage of 0.4 scores
        // 0.6.
        double score = b.ProfitMarginWeight * Math.Clamp(0.5 + margin, 0, 1)
                     + b.LeverageWeight * Math.Clamp(1 - leverage, 0, 1);
        if (c.Bankrupt) return CreditRating.D;

        // The first threshold met picks rating index j, so the thresholds must run from best to
        // worst.
        for (int j = 0; j < b.RatingByScore.Length; j++)
            if (score >= b.RatingByScore[j]) return (CreditRating)j;
        return CreditRating.D;
    }

    /// <summary>Esposizione massima concedibile al livello corrente.</summary>
    public static Money MaxLoan(World w, Company c)
    {
        // Tiers are numbered from 1. Out-of-range tiers are clamped to the first or last tier.
        TierDef t = w.Data.Tiers.Tiers[Math.Clamp(c.Tier, 1, w.Data.Tiers.Tiers.Count) - 1];
        return c.BaseCredit * t.Unlocks.MaxLoanFactor;
    }

    /// <summary>Tasso annuo: base più spread del rating.</summary>
    public static double LoanRate(World w, Company c)
        => w.Difficulty.BaseInterestRate + w.Data.Balance.Finance.RatingSpreads[c.Rating.ToString()];
}

/// <summary>Quote di manutenzione di un rotabile.</summary>
public readonly record struct FleetDues(
    double Inspection, double Service, double Overhaul, double Condition, bool ConditionIsBrakes);

/// <summary>Prossimo intervento di manutenzione e relativa distanza.</summary>
public readonly record struct NextIntervention(int Intervention, double Days);
