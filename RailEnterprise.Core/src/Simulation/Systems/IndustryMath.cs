using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Calcoli comuni delle industrie e della loro manutenzione (docs/ALGORITHMS.md §§4.1–4.5).
/// </summary>
public static class IndustryMath
{
    /// <summary>f_margine (docs/ALGORITHMS.md §4.3) — lo stesso margine che guida la fase 11.</summary>
    public static double ProfitFactor(Industry ind, Data.IndustryBalance b)
        => System.Math.Clamp(1.0 + b.ProfitFactorSlope * ind.Margin, b.ProfitFactorMin, b.ProfitFactorMax);

    /// <summary>Rendimento in funzione della condizione: pieno sopra la soglia, lineare fra 20 e la soglia, fisso sotto 20.</summary>
    public static double ConditionMultiplier(double condition, Data.IndustryMaintenanceBalance m)
    {
        // For example, with full above 60 and EfficiencyAt20 0.5, a condition of 40 gives t = 0.5
        // and a multiplier of 0.75. Values below 20 jump to EfficiencyBelow20.
        if (condition >= m.EfficiencyFullAbove) return 1.0;
        if (condition < 20) return m.EfficiencyBelow20;
        double t = (condition - 20) / (m.EfficiencyFullAbove - 20);
        return m.EfficiencyAt20 + (1 - m.EfficiencyAt20) * t;
    }

    /// <summary>Capacità del magazzino dell'uscita <paramref name="outputIndex"/>: StorageDays giorni di produzione
    /// a pieno regime.</summary>
    public static int OutputCapacity(Industry ind, int outputIndex, int daysPerMonth)
    {
        if (ind.Level <= 0) return 0;
        var outs = ind.Def.Recipe.Outputs;
        // Ceiling ensures that any positive rate yields at least one unit of capacity.
        return (int)System.Math.Ceiling(ind.CyclesPerDayAtFullCapacity(daysPerMonth) * outs[outputIndex].PerCycle * ind.Def.StorageDays);
    }

    /// <summary>Capacità dello stock in ingresso <paramref name="inputIndex"/>: StorageDays giorni di consumo a pieno
    /// regime. Chiusa = 0: nessun riordino la riempie.</summary>
    public static int InputCapacity(Industry ind, int inputIndex, int daysPerMonth)
    {
        // A closed plant reports 0 capacity, so nothing restocks its inputs.
        if (ind.Level <= 0 || ind.Closed) return 0;
        var ins = ind.Def.Recipe.Inputs;
        return (int)System.Math.Ceiling(ind.CyclesPerDayAtFullCapacity(daysPerMonth) * ins[inputIndex].PerCycle * ind.Def.StorageDays);
    }

    /// <summary>Ricambi consumati in un mese a regime (0 a livello 0 o impianto chiuso).</summary>
    public static int MonthlyPartsUse(Industry ind, Data.IndustryMaintenanceBalance m)
        => ind.Level > 0 && !ind.Closed ? m.For(ind.Budget).SparePartsPerLevelPerMonth * ind.Level : 0;

    /// <summary>Ricambi-bersaglio = scorta di PartsTargetMonths mesi + ricambi ordinati; chiuso → 0 (niente domanda eterna).</summary>
    public static int PartsTarget(Industry ind, Data.IndustryMaintenanceBalance m)
        => ind.Closed ? 0 : (int)System.Math.Ceiling(MonthlyPartsUse(ind, m) * m.PartsTargetMonths) + ind.PartsOrdered;

    /// <summary>Macchinario-bersaglio: quanto basta a completare il lavoro piazzato, 0 se non ce n'è uno.</summary>
    public static int MachineryRequired(Industry ind, Data.IndustryMaintenanceBalance m) => ind.PendingWork switch
    {
        IndustryWork.Overhaul => m.OverhaulMachineryPerLevel * System.Math.Max(1, ind.Level),
        IndustryWork.Upgrade => m.UpgradeMachineryPerLevel * System.Math.Max(1, ind.Level),
        _ => 0,
    };

    /// <summary>Domanda di riordino manutentivo: ricambi fino al bersaglio, macchinario per il lavoro piazzato. Chiuso → 0.</summary>
    public static int ServiceNeed(World w, Industry ind, int good)
    {
        if (ind.Closed) return 0;
        var m = w.Data.Balance.IndustryMaintenance;
        // Need is clamped at 0 when stock already exceeds the target.
        if (good == w.Data.SparePartsGood) return System.Math.Max(0, PartsTarget(ind, m) - ind.SpareParts);
        if (good == w.Data.MachineryGood) return System.Math.Max(0, MachineryRequired(ind, m) - ind.Machinery);
        return 0;
    }

    /// <summary>Consegna di manutenzione all'impianto: entra in giacenza e la fabbrica la paga al prezzo unitario dato.</summary>
    public static int ReceiveService(World w, Industry ind, int good, int units, double unitPrice)
    {
        // A delivery is capped at current need. Surplus units are neither stored nor charged, and
        // the return value is the number of units accepted.
        var accepted = System.Math.Min(units, ServiceNeed(w, ind, good));
        if (accepted <= 0) return 0;
        if (good == w.Data.SparePartsGood) ind.SpareParts += accepted; else ind.Machinery += accepted;
        var cost = Money.FromCentsRounded(accepted * unitPrice);
        w.Money.Transfer(Account.Of(ind.Id), Account.External, cost, LedgerEntry.Other);
        ind.PurchasesToday += cost.Cents;
        ind.MaintenanceSpentYear += cost.Cents;
        ind.LastServedDay = w.Clock.Day;
        return accepted;
    }

    /// <summary>Margine annuo: (vendite − costi) EMA annualizzato sui giorni di un anno (docs/MAINTENANCE.md).</summary>
    public static double AnnualProfit(World w, Industry ind)
        => (ind.RevenueEma - ind.CostEma) * w.Calendar.DaysPerYear;

    /// <summary>Valore a prendere/lasciare (docs/MAINTENANCE.md): quota dell'impianto + qualche anno di margine.</summary>
    public static Money Valuation(World w, Industry ind)
    {
        var p = w.Data.Balance.IndustryMaintenance.Purchase;
        // For example, with UpgradeCost 1000000, level 2, AssetShare 0.5, ConditionWeight 0.4 and
        // condition 50, the share is 2000000·0.5·(0.6+0.2) = 800000.
        double share = ind.Def.UpgradeCost * System.Math.Max(1, ind.Level) * p.AssetShare
                       * (1 - p.ConditionWeight + p.ConditionWeight * ind.Condition / 100.0);
        // Losses add no earnings, and negative cash is not subtracted.
        double earnings = System.Math.Max(0, AnnualProfit(w, ind)) * p.EarningsMultiple;
        return Money.FromCentsRounded(share + earnings + System.Math.Max(0, ind.Cash.Cents));
    }
}
