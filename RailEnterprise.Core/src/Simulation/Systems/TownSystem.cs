/*
 * Runs daily town simulation: each day every town consumes stock against demand and updates
 * per-category satisfaction. On a new month after day zero, population changes by a clamped growth
 * rate. On a new year after day zero, unhappy towns lose population to nearby better-satisfied
 * towns, and then town footprints may widen on the terrain. Grow reads the CategoryActive flags
 * and Satisfaction values that Consume writes. Consume uses two instance scratch arrays, so calls
 * must not overlap on one instance.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Domanda/consumo giornaliero, crescita mensile, migrazione ed espansione annuale delle città.</summary>
public sealed class TownSystem : ISimSystem
{
    public string Name => "Towns";

    public void Step(WorldContext ctx)
    {
        // The monthly and yearly steps are nested inside this daily check, so they only run on
        // ticks that also start a new day.
        if (!ctx.IsNewDay) return;
        World w = ctx.World;
        foreach (Town t in w.Towns)
            Consume(w, t);
        if (ctx.IsNewMonth && ctx.Day > 0)
            foreach (Town t in w.Towns)
                Grow(ctx, t);
        if (ctx.IsNewYear && ctx.Day > 0)
        {
            Migrate(ctx);
            foreach (Town t in w.Towns)
                ExpandFootprint(w, t);
        }
    }

    /// <summary>Consuma la domanda giornaliera di ogni bene dalla scorta (a unità intere tramite accumulatore)
    /// e aggiorna la soddisfazione per categoria.</summary>
    private void Consume(World w, Town town)
    {
        GameData d = w.Data;
        TownBalance tb = d.Balance.Town;
        // The scratch totals are shared by all towns, so they are cleared before each town is
        // summed.
        Array.Clear(_catDemand); Array.Clear(_catConsumed);
        for (int c = 0; c < d.GoodCount; c++)
        {
            double demand = town.DemandToday[c];
            // Resetting the accumulator stops a fractional remainder from carrying over once a
            // good is no longer demanded.
            if (demand <= 0) { town.DemandAccumulator[c] = 0; continue; }
            int cat = (int)d.Goods[c].Town.Category;
            int stock = town.Stock[c];
            // Example: demand 0.4/day gives accumulator values 0.4, 0.8 and then 1.2 on day three,
            // so one unit is wanted and 0.2 is kept.
            town.DemandAccumulator[c] += demand;
            int wanted = (int)Math.Floor(town.DemandAccumulator[c]);
            int taken = Math.Min(wanted, stock);
            town.Stock[c] -= taken;
            w.Goods.Consumed[c] += taken;
            // Wanted is subtracted, not taken, so demand that stock could not cover is dropped
            // rather than owed.
            town.DemandAccumulator[c] -= wanted;
            // With wanted 3 and stock 1, k is 1/3. A day with nothing wanted counts as fully met
            // if there is stock, and as unmet if not.
            double k = wanted > 0 ? (double)taken / wanted : stock > 0 ? 1.0 : 0.0;
            _catDemand[cat] += demand;
            _catConsumed[cat] += demand * k;
        }
        for (int cat = 0; cat < Town.CategoryCount; cat++)
        {
            town.CategoryActive[cat] = _catDemand[cat] > 0;
            if (_catDemand[cat] <= 0) continue;
            // Each good counts in proportion to its daily demand, and the result is capped at 1
            // before smoothing.
            double raw = Math.Min(1.0, _catConsumed[cat] / _catDemand[cat]);
            town.Satisfaction[cat] = Ema.Step(town.Satisfaction[cat], raw, tb.SatisfactionEmaDays);
        }
        town.WorkDissatisfaction *= 1.0 - 1.0 / tb.WorkDissatisfactionDecayDays;
    }

    /// <summary>Crescita mensile: servizi, soddisfazione e occupazione determinano il tasso, limitato a ±MaxMonthlyGrowth.</summary>
    private static void Grow(WorldContext ctx, Town town)
    {
        TownBalance tb = ctx.Data.Balance.Town;
        // Math.Max avoids division by zero. With population 2500 and base 1000, this gives 2
        // services, plus one for each active category at or above the threshold.
        int services = town.Population / Math.Max(1, tb.BaseServicesPerPopulation);
        for (int cat = 0; cat < Town.CategoryCount; cat++)
            if (town.CategoryActive[cat] && town.Satisfaction[cat] >= tb.ServicesSatisfactionThreshold) services++;
        town.Services = services;
        double satAll = town.OverallSatisfaction;
        // An empty town counts as zero employment instead of dividing by zero.
        double employmentN = town.Population > 0 ? (double)(town.EmployedWorkers + town.EmployedStaff) / town.Population : 0;
        double gN = tb.BaseGrowth + (tb.SatisfactionWeight * (satAll - tb.SatisfactionPivot)) + (tb.EmploymentWeight * (employmentN - tb.EmploymentPivot));
        gN = Math.Clamp(gN, -tb.MaxMonthlyGrowth, tb.MaxMonthlyGrowth);
        town.LastGrowth = gN;
        int before = town.Population;
        // With population 1000 and rate 0.02, this yields 1020, kept within 0 and MaxPopulation.
        town.Population = Math.Clamp((int)Math.Round(town.Population * (1.0 + gN)), 0, tb.MaxPopulation);
        // The event fires only on the month the milestone is crossed upward.
        if (before < tb.PopulationMilestone && town.Population >= tb.PopulationMilestone)
            ctx.Emit(EventKind.Town, EventSeverity.Opportunity, $"{town.Name} supera i {Money.GroupThousands((ulong)tb.PopulationMilestone)} abitanti", EntityKind.Town, town.Id.Value);
    }

    private static void Migrate(WorldContext ctx)
    {
        World w = ctx.World;
        MigrationBalance mb = w.Data.Balance.Migration;
        // Outflows are fixed before anyone moves, so population received in this pass does not
        // enlarge a town's own outflow.
        var leaving = new List<(Town town, int n)>();
        foreach (Town t in w.Towns)
        {
            if (t.OverallSatisfaction >= mb.SatisfactionThreshold) continue;
            // The cast truncates: population 1500 at share 0.05 gives 75 leavers.
            int n = (int)(t.Population * mb.Share);
            if (n > 0) leaving.Add((t, n));
        }
        foreach ((Town from, int n) in leaving)
        {
            // The km limit is multiplied by 1000 to compare with Vec2 distances.
            List<Town> targets = w.Towns.Where(t => t != from && t.OverallSatisfaction > from.OverallSatisfaction
                                                    && Vec2.Distance(t.Position, from.Position) <= mb.MaxDistanceKm * 1000).ToList();
            from.Population -= n;                       // l'uscita avviene anche senza ricevente
            if (targets.Count == 0)
            {
                // With no target, only this share leaves. For example, n 200 at 0.25 sends 50 away
                // and returns 150.
                int emigrated = (int)(n * mb.EmigrationShareWhenNoTarget);
                from.Population += n - emigrated;
                if (emigrated >= 100) ctx.Emit(EventKind.Town, EventSeverity.Warning, $"{emigrated} abitanti di {from.Name} emigrano fuori regione", EntityKind.Town, from.Id.Value);
                continue;
            }
            double sum = targets.Sum(t => t.OverallSatisfaction * t.Population);
            int moved = 0;
            for (int i = 0; i < targets.Count; i++)
            {
                // Targets get shares weighted by satisfaction times population and floored. The
                // last target takes the remainder, so exactly n arrive.
                int part = i == targets.Count - 1 ? n - moved
                    : (int)Math.Floor(n * targets[i].OverallSatisfaction * targets[i].Population / Math.Max(1e-9, sum));
                targets[i].Population += part;
                moved += part;
            }
            if (n >= 100) ctx.Emit(EventKind.Town, EventSeverity.Warning, $"{n} abitanti lasciano {from.Name} per città meglio servite", EntityKind.Town, from.Id.Value);
        }
    }

    /// <summary>Allarga il raggio urbano con la popolazione (con isteresi) e converte in città le celle di terreno libero.</summary>
    private static void ExpandFootprint(World w, Town town)
    {
        TownGenParams p = w.Data.Balance.Map.Towns;
        double radius = p.RadiusBaseCells + (p.RadiusPerSqrtPop * Math.Sqrt(town.Population));
        // Hysteresis: the radius only grows once it exceeds the stored one by more than
        // RadiusHysteresisCells. A current radius of 5 with 0.5 hysteresis ignores a new value of
        // 5.4.
        if (radius <= town.RadiusCells + p.RadiusHysteresisCells) return;
        town.RadiusCells = radius;
        // The square of half-width r bounds the circle, and the distance check below trims the
        // corners.
        int r = (int)Math.Ceiling(radius);
        bool changed = false;
        for (int y = town.CellY - r; y <= town.CellY + r; y++)
            for (int x = town.CellX - r; x <= town.CellX + r; x++)
            {
                if (!w.Terrain.InBounds(x, y)) continue;
                double dx = x - town.CellX, dy = y - town.CellY;
                if (dx * dx + dy * dy > radius * radius) continue;
                CellType before = w.Terrain.TypeAt(x, y);
                // Only these terrain types are converted to town cells.
                if (before is CellType.Plain or CellType.Forest or CellType.Hill)
                {
                    w.Terrain.SetType(x, y, CellType.Town);
                    changed = true;
                }
            }
        if (changed) w.TerrainHash = 0;
    }

    /// <summary>
    /// These are per-category demand and consumed totals, reused by Consume for each town.
    /// </summary>
    private readonly double[] _catDemand = new double[Town.CategoryCount], _catConsumed = new double[Town.CategoryCount];
}
