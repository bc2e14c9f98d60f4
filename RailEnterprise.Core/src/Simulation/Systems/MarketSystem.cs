using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Tâtonnement giornaliero con smorzamento e shock Poisson; vincoli di portata cumulati mensilmente.</summary>
public sealed class MarketSystem : ISimSystem
{
    public string Name => "Market";

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay) return;
        var w = ctx.World;
        var data = w.Data;
        var mb = data.Balance.Market;
        var market = w.Market;
        var rng = w.Stream("market");
        double vol = w.Difficulty.MarketVolatilityMultiplier;
        double t = w.Clock.YearsElapsed;
        // This is the per-day decay factor. With ShockDecayDays 30 it is exp(-1/30) ≈ 0.967, which
        // halves a shock in about 21 days.
        double shockDecay = DMath.Exp(-1.0 / mb.World.ShockDecayDays);
        // The daily chance comes from a yearly rate: 3 shocks a year over 365 days gives about
        // 0.0082 per good per day.
        double shockPerDay = mb.World.ShockChancePerYear / w.Calendar.DaysPerYear;   // Poisson empirico via tick RNG
        var growth = data.Balance.Growth;

        for (int i = 0; i < data.GoodCount; i++)
        {
            var g = data.Goods[i];
            market.Demand[i].Add(market.DemandToday[i]);
            market.Supply[i].Add(market.SupplyToday[i]);
            market.DemandToday[i] = 0; market.SupplyToday[i] = 0;

            market.Shock[i] *= shockDecay;
            if (rng.Chance(shockPerDay))
            {
                double mag = rng.NextDouble(mb.World.ShockMin, mb.World.ShockMax) * vol;
                double sign = rng.Chance(0.5) ? 1 : -1;
                market.Shock[i] += sign * mag;
                var pct = (int)Math.Round(mag * 100);
                ctx.Emit(EventKind.Market, sign > 0 ? EventSeverity.Opportunity : EventSeverity.Warning,
                    $"{g.NameIt}: prezzo mondiale {(sign > 0 ? "in rialzo" : "in calo")} del {pct}%");
            }

            double anchor = g.BasePrice;
            double old = market.GlobalPrice[i];

            // Un bene al di là della sua soglia d'epoca non esiste ancora in questa partita: non domanda,
            // non offre, non carica prezzi — resta bloccato sull'ultimo valore mondiale vivo finché non
            // arriva il suo momento.
            if (g.Era > ctx.Year)
            {
                // A locked good still records its price each day, so every good keeps one history
                // entry per day.
                market.PriceHistory[i].Add(old);
                market.CapacityToday[i] = 0;
                continue;
            }
            double wf = Economy.Market.WorldFactor(mb, vol, t, market.Shock[i]);
            double p = anchor * Math.Max(mb.World.PriceFloor, 1.0 + wf);

            // Soglia elastica: senza questo, un mercato con domanda e offerta entrambe a zero
            // (anche parziale) genera un rapporto 0/0 e azzera il prezzo.
            double demand = market.Demand[i].Sum;
            double supply = market.Supply[i].Sum;
            double D = Math.Max(mb.World.BaselinePerDay * market.Demand[i].Count,
                                mb.World.VolumeShare * (demand + supply) / 2.0);

            double DA = demand + D * DMath.Pow(p / old, mb.World.Elasticity);
            double SA = supply + D * DMath.Pow(old / p, mb.World.Elasticity);
            double ratio = DMath.Clamp(DA / Math.Max(1e-9, SA), mb.RatioMin, mb.RatioMax);
            // The price moves by K times the imbalance: a ratio of 1.2 with K 0.5 raises it 10%
            // before clamping.
            double tentative = old * (1.0 + mb.K * (ratio - 1.0));
            tentative = DMath.Clamp(tentative, mb.MinPriceFactor * anchor, mb.MaxPriceFactor * anchor);

            // Alpha blends the old price toward the tentative one: 0.3 closes 30% of the gap per
            // day.
            market.GlobalPrice[i] = mb.Alpha * tentative + (1 - mb.Alpha) * old;
            market.PriceHistory[i].Add(market.GlobalPrice[i]);

            if (market.Demand[i].Average > growth.SpawnUnmetRatio * market.CapacityToday[i] + mb.World.BaselinePerDay)
                market.UnmetDays[i]++;
            else
                market.UnmetDays[i] = 0;

            // Because capacity is cleared after use, each UnmetDays check sees only capacity added
            // since the previous run.
            market.CapacityToday[i] = 0;
        }
    }
}
