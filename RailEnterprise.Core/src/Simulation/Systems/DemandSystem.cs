/*
 * Adds each day's expected demand into the market's DemandToday, per good. Towns add consumer
 * demand, and industries add their recipe inputs and a fixed spare-parts need. The per-town and
 * per-industry figures are also stored on those objects.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Fase 1: raccolta della domanda prevista sul mercato globale (il mercato aggrega, §3.7).
/// Domanda delle città per le merci di consumo (§3.6), elasticità limitata dal prezzo globale.
/// </summary>
public sealed class DemandSystem : ISimSystem
{
    public string Name => "Demand";

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay) return;
        var w = ctx.World;
        var d = w.Data;
        var mkt = w.Market;
        int year = ctx.Year;

        foreach (var town in w.Towns)
        {
            for (int g = 0; g < d.GoodCount; g++)
            {
                double dem = TownDemand(w, town, g, year);
                town.DemandToday[g] = dem;
                mkt.DemandToday[g] += dem;
            }
        }

        int dim = w.Calendar.DaysPerMonth;
        var mb = d.Balance.IndustryMaintenance;
        foreach (var ind in w.Industries)
        {
            if (ind.Closed || ind.Level <= 0)
            {
                // Closed or zero-level industries have their input demand zeroed, so old values do
                // not linger. They add no spare-parts demand.
                Array.Clear(ind.InputDemandToday);
                continue;
            }
            // il ricambio tecnico è domanda fissa del mercato merci
            mkt.DemandToday[d.SparePartsGood] += (double)IndustryMath.MonthlyPartsUse(ind, mb) / dim;
            // The output rate is the lower of worker and staff coverage, scaled by the profit and
            // condition multipliers.
            double eff = Math.Min(ind.CovWorkers, ind.CovStaff) * IndustryMath.ProfitFactor(ind, d.Balance.Industry)
                         * IndustryMath.ConditionMultiplier(ind.Condition, d.Balance.IndustryMaintenance);
            double cyclesToday = ind.CyclesPerDayAtFullCapacity(dim) * eff;
            var inps = ind.Def.Recipe.Inputs;
            for (int i = 0; i < inps.Count; i++)
            {
                double need = cyclesToday * inps[i].PerCycle;
                ind.InputDemandToday[i] = need;
                mkt.DemandToday[inps[i].GoodIndex] += need;
            }
        }
    }

    public static double TownDemand(World w, RailEnterprise.Core.Economy.Town town, int good, int year)
    {
        var gd = w.Data.Goods[good];
        // Demand is zero when the good has no town profile, is not yet introduced (Era after
        // year), or has been retired from UntilYear on.
        if (gd.Town is not { } td || gd.Era > year || (td.UntilYear is { } until && year >= until))
            return 0;
        // Elasticità limitata dal prezzo GLOBALE (§3.6).
        var rel = w.Market.GlobalPrice[good] / gd.BasePrice;
        var tm = w.Data.Balance.Town;
        // At 1.5× base price with elasticity 1, rel^-1 ≈ 0.67, then clamped to the configured
        // bounds. With population 20000 and 2 per thousand, that gives 20·2·0.67 ≈ 26.7.
        double adj = DMath.Clamp(DMath.Pow(rel, -gd.Elasticity), tm.DemandPriceFactorMin, tm.DemandPriceFactorMax);
        return town.Population / 1000.0 * td.DemandPerThousand * adj;
    }
}
