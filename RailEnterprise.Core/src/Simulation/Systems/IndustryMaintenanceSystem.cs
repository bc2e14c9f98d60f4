using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Fase 10 — Manutenzione industriale (docs/MAINTENANCE.md): usura e recupero giornalieri, guasti e incidenti,
/// revisioni e ammodernamenti, consumo mensile dei ricambi e regolazione della cassa con il proprietario.
/// </summary>
public sealed class IndustryMaintenanceSystem : ISimSystem
{
    public string Name => "IndustryMaintenance";

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay) return;
        var w = ctx.World;
        var m = w.Data.Balance.IndustryMaintenance;
        // Stream dedicato: le estrazioni del guasto non spostano la sequenza del nuovo ciclo economico.
        var rng = w.Stream("industry-maintenance");
        foreach (var ind in w.Industries)
            if (!ind.Closed) Daily(ctx, ind, m, rng);

        // Monthly work is skipped on day 0, so parts are not consumed and cash is not settled
        // before any day has run.
        if (ctx.IsNewMonth && ctx.Day > 0)
            foreach (var ind in w.Industries)
                if (!ind.Closed)
                {
                    // Parts are consumed before the owner logic so that NpcOwner's upgrade check
                    // sees this month's PartsShort.
                    ConsumeParts(w, ind, m);
                    if (!ind.Owner.IsValid) NpcOwner(w, ind, m);
                    else SettleWithOwner(w, ind, m);
                }

        if (ctx.IsNewYear) foreach (var ind in w.Industries) ind.MaintenanceSpentYear = 0;
    }

    private static void Daily(WorldContext ctx, Industry ind, IndustryMaintenanceBalance m, Rng rng)
    {
        var w = ctx.World;
        // A stop whose end day has passed is closed first, so an overhaul or upgrade completes
        // before new work is considered. A StoppedUntilDay of -1 means no stop.
        if (ind.StoppedUntilDay >= 0 && !ind.IsStopped(ctx.Day)) EndStop(ctx, ind);

        // Pending work can start on the same day a previous stop ends, but never while a stop is
        // running.
        if (ind.PendingWork != IndustryWork.None && !ind.IsStopped(ctx.Day)) TryStartWork(ctx, ind, m);

        // Plants at level 0 take no wear, pay no continuous maintenance and never break down.
        if (ind.Level <= 0) return;

        var b = m.For(ind.Budget);
        // Wear follows Efficiency, and negative values are clamped to 0. A plant with zero
        // efficiency, such as a stopped one, only recovers.
        double wear = m.WearPerDay * System.Math.Max(0, ind.Efficiency) * ind.Def.WearIntensity * w.Difficulty.WearMultiplier;
        double recovery = b.RecoveryPerDay * (ind.PartsShort ? m.NoPartsRecoveryFactor : 1);   // senza ricambi il recupero si riduce
        // Condition always stays within 0..100.
        ind.Condition = System.Math.Clamp(ind.Condition - wear + recovery, 0, 100);

        // This cost is added to PurchasesToday, so it reaches CostEma the next time Produce folds
        // that counter in.
        if (b.CostShareOfRevenue > 0 && ind.RevenueEma > 0)
        {
            // Quota continua della manutenzione dalla media mobile delle vendite: esce dalla cassa della fabbrica.
            var cost = Money.FromCentsRounded(ind.RevenueEma * b.CostShareOfRevenue);
            w.Money.Transfer(Account.Of(ind.Id), Account.External, cost, LedgerEntry.Other);
            ind.PurchasesToday += cost.Cents;
            ind.MaintenanceSpentYear += cost.Cents;
        }

        // A plant cannot break down while it is stopped or while its condition is at or above the
        // pivot.
        if (ind.IsStopped(ctx.Day) || ind.Condition >= m.BreakdownPivot) return;
        // The probability grows exponentially below the pivot and can exceed 1, which makes a
        // breakdown certain. For example, with base 0.01, pivot 50 and scale 10, a condition of 30
        // gives 0.01·e² ≈ 0.074.
        double p = m.BreakdownBase * DMath.Exp((m.BreakdownPivot - ind.Condition) / m.BreakdownScale);
        // A random draw is taken only below the pivot, so the number of draws from this stream
        // depends on the state.
        if (rng.NextDouble() >= p) return;

        var town = NearestTown(w, ind, m.TownEffectRadiusKm);
        // Farms (placed on plain land) never have accidents. Below AccidentBelow they get an ordinary
        // breakdown instead.
        if (ind.Condition < m.AccidentBelow && ind.Def.Placement.Needs != PlacementNeed.Plain)
        {
            Stop(w, ind, IndustryStop.Accident, m.AccidentDays, m);
            string tail = "";
            if (town != null)
            {
                // The loss is rounded, and population never goes below 0.
                var lost = (int)System.Math.Round(town.Population * m.AccidentPopulationLoss);
                town.Population = System.Math.Max(0, town.Population - lost);
                tail = $"; {town.Name} perde {lost} abitanti";
            }
            ctx.Emit(EventKind.Industry, EventSeverity.Critical,
                $"Incidente grave a {ind.Name}: impianti fermi per {m.AccidentDays} giorni{tail}", EntityKind.Industry, ind.Id.Value);
            return;
        }

        // The duration lies between BreakdownDays[0] and BreakdownDays[1]. This requires [1] ≥
        // [0].
        int breakdownDays = m.BreakdownDays[0] + rng.NextInt(m.BreakdownDays[1] - m.BreakdownDays[0] + 1);
        Stop(w, ind, IndustryStop.Breakdown, breakdownDays, m);
        if (town != null)   // "effetto sociale": cali leggeri della soddisfazione (non la popolazione)
            for (int i = 0; i < Town.CategoryCount; i++)
                town.Satisfaction[i] = System.Math.Max(0, town.Satisfaction[i] - m.BreakdownTownSatisfaction);
        ctx.Emit(EventKind.Industry, EventSeverity.Warning,
            $"Guasto agli impianti di {ind.Name} (condizione {ind.Condition:0}): fermo di {breakdownDays} giorni", EntityKind.Industry, ind.Id.Value);
    }

    /// <summary>Ferma l'attività per <paramref name="days"/> giorni (si allunga se già fermo, mai accorcia).</summary>
    public static void Stop(World w, Industry ind, IndustryStop kind, int days, IndustryMaintenanceBalance m)
    {
        long today = w.Clock.Day;
        // Taking the Max means a new stop can only extend the end day. For example, if a plant is
        // stopped until day 120 and a 5-day stop arrives on day 100, it stays stopped until day
        // 120.
        ind.StoppedUntilDay = System.Math.Max(ind.StoppedUntilDay, today + days);
        ind.StopKind = kind;
        // History keeps the newest StopHistoryLength records and drops the oldest first.
        ind.StopHistory.Add(new IndustryStopRecord(today, days, kind));
        while (ind.StopHistory.Count > m.StopHistoryLength) ind.StopHistory.RemoveAt(0);
    }

    private static void EndStop(WorldContext ctx, Industry ind)
    {
        // The kind is read before it is reset, because the switch below depends on it.
        var why = ind.StopKind;
        ind.StoppedUntilDay = -1;
        ind.StopKind = IndustryStop.None;
        switch (why)
        {
            case IndustryStop.Overhaul:
                // Only an overhaul restores condition. When a breakdown or accident ends,
                // condition is left where it was.
                ind.Condition = 100;
                ctx.Emit(EventKind.Industry, EventSeverity.Info,
                    ind.Name + ": revisione conclusa, impianti come nuovi", EntityKind.Industry, ind.Id.Value);
                break;
            case IndustryStop.Upgrade:
                int max = ctx.World.Data.Balance.Growth.MaxLevel;
                // The level is capped at MaxLevel. Since condition is clamped to 100, the Max on
                // the next line sets it to exactly 100.
                ind.Level = System.Math.Min(max, ind.Level + 1);
                ind.Condition = System.Math.Max(ind.Condition, 100);
                ctx.Emit(EventKind.Industry, EventSeverity.Opportunity,
                    $"{ind.Name}: ammodernamento concluso, ora al livello {ind.Level}", EntityKind.Industry, ind.Id.Value);
                break;
        }
    }

    private static void TryStartWork(WorldContext ctx, Industry ind, IndustryMaintenanceBalance m)
    {
        var w = ctx.World;
        int need = IndustryMath.MachineryRequired(ind, m);
        // Work waits until the full machinery requirement is in stock. Nothing is consumed
        // meanwhile.
        if (ind.Machinery < need) return;   // aspetta un giorno in cui è arrivata la macchineria del mese
        if (ind.PendingWork == IndustryWork.Overhaul)
        {
            if (ind.CovStaff < m.OverhaulMinStaffCoverage) return;   // nessuno che la faccia
            ConsumeMachinery(w, ind, need);
            ind.PendingWork = IndustryWork.None;
            Stop(w, ind, IndustryStop.Overhaul, m.OverhaulDays, m);
            ctx.Emit(EventKind.Industry, EventSeverity.Info,
                $"{ind.Name}: inizia la revisione programmata ({m.OverhaulDays} giorni)", EntityKind.Industry, ind.Id.Value);
        }
        else
        {
            // At the maximum level a pending upgrade is dropped instead of being retried.
            if (ind.Level >= w.Data.Balance.Growth.MaxLevel) { ind.PendingWork = IndustryWork.None; return; }
            var cost = UpgradeCost(ind);
            // An owning company pays from its own cash. Otherwise the plant pays from its own
            // account.
            var from = ind.Owner.IsValid ? Account.Of(ind.Owner) : Account.Of(ind.Id);
            var cash = ind.Owner.IsValid ? w.Company(ind.Owner).Cash : ind.Cash;
            // Cash is checked before machinery is consumed, so a retry does not lose machinery.
            if (cash < cost) return;   // la cassa non copre ancora: si ritenta nei giorni successivi
            w.Money.Transfer(from, Account.External, cost, ind.Owner.IsValid ? LedgerEntry.IndustryPurchase : LedgerEntry.Other);
            ConsumeMachinery(w, ind, need);
            ind.PendingWork = IndustryWork.None;
            Stop(w, ind, IndustryStop.Upgrade, m.UpgradeDays, m);
            ctx.Emit(EventKind.Industry, EventSeverity.Info,
                $"{ind.Name}: inizia l'ammodernamento al livello {ind.Level + 1} ({m.UpgradeDays} giorni)", EntityKind.Industry, ind.Id.Value);
        }
    }

    /// <summary>Costo dell'ammodernamento al livello attuale: più grande la struttura, più costa rinnovarla.</summary>
    public static Money UpgradeCost(Industry ind)
        => new(ind.Def.UpgradeCost * System.Math.Max(1, ind.Level));

    /// <summary>Consuma la macchineria dal magazzino (contatori globali per il bilancio).</summary>
    private static void ConsumeMachinery(World w, Industry ind, int units)
    {
        // Callers ensure Machinery ≥ units, so the stock never goes negative.
        ind.Machinery -= units;
        w.Goods.Consumed[w.Data.MachineryGood] += units;
    }

    private static void ConsumeParts(World w, Industry ind, IndustryMaintenanceBalance m)
    {
        int need = IndustryMath.MonthlyPartsUse(ind, m);
        // Usage is capped at stock. A shortfall sets PartsShort, which reduces recovery until the
        // next monthly check.
        int use = System.Math.Min(need, ind.SpareParts);
        ind.SpareParts -= use;
        w.Goods.Consumed[w.Data.SparePartsGood] += use;   // così il bilancio mensile vede la domanda reale dei ricambi
        ind.PartsShort = use < need;
        // L'ordine in corso si chiude quando i ricambi, prima del consumo del mese, sono tornati all'obiettivo.
        if (ind.PartsOrdered > 0 && ind.SpareParts + use >= IndustryMath.PartsTarget(ind, m)) ind.PartsOrdered = 0;
    }

    /// <summary>Proprietario NPC: margine alto → budget alto, in perdita → nessun budget; revisione o ammodernamento
    /// quando la cassa li copre (docs/MAINTENANCE.md).</summary>
    private static void NpcOwner(World w, Industry ind, IndustryMaintenanceBalance m)
    {
        double margin = ind.Margin;
        // Margin above NpcHighMargin gives High, a negative margin gives None, and anything else
        // gives Base.
        ind.Budget = margin > m.NpcHighMargin ? IndustryBudget.High : margin < 0 ? IndustryBudget.None : IndustryBudget.Base;
        // This counts consecutive months above NpcUpgradeMargin. One month at or below that margin
        // resets it.
        ind.MonthsHighMargin = margin > m.NpcUpgradeMargin ? ind.MonthsHighMargin + 1 : 0;

        // New work is never planned while work is pending, while the plant is stopped, or at level
        // 0.
        if (ind.PendingWork != IndustryWork.None || ind.IsStopped(w.Clock.Day) || ind.Level <= 0) return;

        double machineryPrice = w.Market.GlobalPrice[w.Data.MachineryGood];
        if (ind.Condition < m.NpcOverhaulBelow)
        {
            // This only checks affordability in cents. Machinery is paid for on delivery, through
            // ReceiveService. Low condition always takes precedence over an upgrade.
            double cost = machineryPrice * m.OverhaulMachineryPerLevel * ind.Level;
            if (ind.Cash.Cents >= cost) ind.PendingWork = IndustryWork.Overhaul;
            return;
        }

        // Valutazione di ammodernamento: abbastanza mesi di margine alto, ricambi a regime, cassa per macchineria e lavori.
        bool canUpgrade = ind.MonthsHighMargin >= m.NpcUpgradeYears * w.Calendar.MonthsPerYear
                          && ind.Level < w.Data.Balance.Growth.MaxLevel
                          && ind.SpareParts >= IndustryMath.PartsTarget(ind, m)
                          && !ind.PartsShort;
        if (canUpgrade)
        {
            // The upgrade needs cash for both the machinery and UpgradeCost at the current level.
            double cost = machineryPrice * m.UpgradeMachineryPerLevel * ind.Level + UpgradeCost(ind).Cents;
            if (ind.Cash.Cents >= cost)
            {
                ind.PendingWork = IndustryWork.Upgrade;
                ind.MonthsHighMargin = 0;
            }
        }
    }

    /// <summary>Impianto di una compagnia: la cassa oltre la riserva passa al proprietario, l'ammanco viene ripianato
    /// dal proprietario se non è in bancarotta.</summary>
    private static void SettleWithOwner(World w, Industry ind, IndustryMaintenanceBalance m)
    {
        var owner = w.Company(ind.Owner);
        // The plant keeps OwnerCashReserve cents. For example, with a reserve of 100000, cash of
        // 130000 sends 30000 to the owner. Cash of 80000 makes the owner add 20000, unless the
        // owner is bankrupt.
        long excess = ind.Cash.Cents - m.OwnerCashReserve;
        if (excess > 0) w.Money.Transfer(Account.Of(ind.Id), Account.Of(owner.Id), new Money(excess), LedgerEntry.Industries);
        else if (excess < 0 && !owner.Bankrupt) w.Money.Transfer(Account.Of(owner.Id), Account.Of(ind.Id), new Money(-excess), LedgerEntry.Industries);
    }

    /// <summary>Comune di riferimento dell'impatto: il più vicino entro il raggio, o null.</summary>
    public static Town? NearestTown(World w, Industry ind, double radiusKm)
    {
        Town? best = null;
        // Starting at the radius admits only towns within it, boundary included. On equal distance
        // the later town in the list wins.
        double bestD = radiusKm;
        foreach (var t in w.Towns)
        {
            double d = w.TownEdgeDistanceKm(t, ind.Position);
            if (d <= bestD) { bestD = d; best = t; }
        }
        return best;
    }
}
