/*
 * Each new day, when local transport is enabled, moves goods by road with no rail involved. Every
 * open producer first serves nearby industries with service goods and with recipe inputs. It then
 * fills nearby towns' stock and exports to nearby hubs. Afterwards hubs import spare parts,
 * machinery and recipe inputs into industries within the radius. A per-output daily quota caps
 * what one producer ships across all these destinations, and Sell and Buy move the money through
 * the external account for each transfer. Neighbour lists come from a cache that is rebuilt only
 * when the number of industries or towns changes.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Spedizioni da carico offroad entro la categoria massima di camion: macchinari alla domanda dei consumatori, materiali agli input non saturi.</summary>
public sealed class LocalTransportSystem : ISimSystem
{
    public string Name => "LocalTransport";

    public void Step(WorldContext ctx)
    {
        // Everything below runs at most once per simulated day.
        if (!ctx.IsNewDay) return;
        var w = ctx.World;
        var lt = w.Data.Balance.LocalTransport;
        if (!lt.Enabled) return;

        // Must run before the producer loop, which indexes the neighbour arrays by the producer's
        // Id value.
        RebuildCache(w, lt);
        if (ctx.IsNewMonth)
            foreach (var h in w.Hubs)
            {
                // Reset before today's shipments so that they are counted in the new month's
                // totals.
                h.UsedThisMonth = 0;
                Array.Clear(h.ImportedThisMonth);
                Array.Clear(h.ExportedThisMonth);
            }

        int dpm = w.Calendar.DaysPerMonth;
        foreach (var prod in w.Industries)
        {
            if (prod.Closed) continue;
            var outputs = prod.Def.Recipe.Outputs;
            for (int o = 0; o < outputs.Count; o++)
            {
                int good = outputs[o].GoodIndex;
                // Example: 40 units in stock with a DailyShare of 0.25 gives ceil(10) = 10, cut to
                // 8 if MaxUnitsPerDay is 8. Because of the ceiling, any positive stock yields at
                // least 1 unit while MaxUnitsPerDay is at least 1.
                int quota = Math.Min(lt.MaxUnitsPerDay, (int)Math.Ceiling(prod.OutputStock[o] * lt.DailyShare));
                if (quota <= 0) continue;
                // Industry and town deliveries pay the producer this global price, while hub
                // exports further down pay hub.BuyPrice.
                double producerPrice = w.Market.GlobalPrice[good];
                // Macchinari prima dei materiali: la fabbrica cliente alza output e stipendi.
                foreach (var (idx, _) in _nearIndustries[prod.Id.Value])
                {
                    if (quota <= 0) break;
                    var cons = w.Industries[idx]; if (cons.Closed) continue;
                    // ReceiveService returns the units the consumer accepted, so only that amount
                    // leaves stock and quota.
                    int got = IndustryMath.ReceiveService(w, cons, good, quota, w.Market.GlobalPrice[good]);
                    if (got > 0) { prod.OutputStock[o] -= got; quota -= got; Sell(w, prod, o, got, producerPrice); }
                    // Materiali ai consumatori vicini (3b): il camion riempie gli input non saturi.
                    int inIdx = cons.InputIndexOf(good);
                    // The same consumer can take the good both as a service and as a recipe input
                    // in one visit, with the quota already reduced by the first.
                    if (inIdx >= 0)
                    {
                        // Space is negative when stock exceeds capacity, which makes take
                        // non-positive so the consumer is skipped.
                        int space = IndustryMath.InputCapacity(cons, inIdx, dpm) - cons.InputStock[inIdx];
                        int take = Math.Min(quota, space);
                        // The producer is paid and the consumer is charged separately, each
                        // against the external account.
                        if (take > 0) { double buyPrice = w.Market.GlobalPrice[good]; prod.OutputStock[o] -= take; cons.InputStock[inIdx] += take; quota -= take; Sell(w, prod, o, take, producerPrice); Buy(w, cons, take, buyPrice); }
                    }
                }
                // Poi le scorte dei centri abitati (3c): chi e' gia' coperto non assorbe la portata,
                // la prende il centro successivo.
                foreach (var (ti, _) in _nearTowns[prod.Id.Value])
                {
                    if (quota <= 0) break;
                    var town = w.Towns[ti];
                    double need = town.DemandToday[good];
                    if (need <= 0) continue;
                    // Example: daily need 3 with StockDays 5 gives ceil(15) = 15, and with 12 in
                    // stock the cap is 3. A town already at or above target gives cap <= 0, so the
                    // remaining quota passes to the next town.
                    int cap = (int)Math.Ceiling(need * w.Data.Balance.Town.StockDays) - town.Stock[good];
                    int take = Math.Min(quota, cap);
                    if (take > 0) { prod.OutputStock[o] -= take; town.Stock[good] += take; quota -= take; Sell(w, prod, o, take, producerPrice); }
                }
                foreach (var (hi, _) in _nearHubs[prod.Id.Value])
                {
                    if (quota <= 0) break;
                    var hub = w.Hubs[hi];
                    // Exports are bounded by the hub's remaining monthly capacity.
                    int x = Math.Min(quota, hub.RemainingCapacity);
                    if (x <= 0) continue;
                    prod.OutputStock[o] -= x;
                    hub.UsedThisMonth += x;
                    hub.ExportedThisMonth[good] += x;
                    w.Goods.Exported[good] += x;
                    quota -= x;
                    Sell(w, prod, o, x, hub.BuyPrice(w.Market.GlobalPrice[good]));
                }
            }
        }

        // Autotrasporto in arrivo (3c): bisogni degli stabilimenti entro il raggio —
        // ricambi, macchinari e input delle ricette (3b).
        // L'impresa paga il prezzo di vendita dell'hub (SellPrice) e l'hub conta un import.
        foreach (var hub in w.Hubs)
        {
            if (hub.RemainingCapacity <= 0) continue;
            foreach (var prod in w.Industries)
            {
                // Scans every industry rather than the cache and compares in metres, so an
                // industry within range of several hubs can be supplied by each of them.
                if (prod.Closed || Vec2.Distance(hub.Position, prod.Position) > lt.RadiusKm * 1000.0) continue;
                ImportService(w, hub, prod, w.Data.SparePartsGood, lt);
                ImportService(w, hub, prod, w.Data.MachineryGood, lt);
                var inputs = prod.Def.Recipe.Inputs;
                for (int k = 0; k < inputs.Count; k++)
                {
                    int good = inputs[k].GoodIndex;
                    int space = IndustryMath.InputCapacity(prod, k, dpm) - prod.InputStock[k];
                    // Example: MaxUnitsPerDay 8, input space 5 and hub capacity 20 give take 5.
                    int take = Math.Min(Math.Min(lt.MaxUnitsPerDay, space), hub.RemainingCapacity);
                    if (take <= 0) continue;
                    prod.InputStock[k] += take;
                    hub.UsedThisMonth += take;
                    hub.ImportedThisMonth[good] += take;
                    w.Goods.Imported[good] += take;
                    // The industry pays the hub's sell price on the global price for imported
                    // inputs.
                    Buy(w, prod, take, hub.SellPrice(w.Market.GlobalPrice[good]));
                }
            }
        }
    }

    /// <summary>
    /// Offers the smaller of the daily cap, the consumer's service need and the hub's remaining
    /// capacity, then books only what ReceiveService actually accepted.
    /// </summary>
    private static void ImportService(World w, Hub hub, Industry consumer, int good, LocalTransportBalance lt)
    {
        int take = Math.Min(Math.Min(lt.MaxUnitsPerDay, IndustryMath.ServiceNeed(w, consumer, good)), hub.RemainingCapacity);
        if (take <= 0) return;
        take = IndustryMath.ReceiveService(w, consumer, good, take, hub.SellPrice(w.Market.GlobalPrice[good]));
        hub.UsedThisMonth += take;
        hub.ImportedThisMonth[good] += take;
        w.Goods.Imported[good] += take;
    }

    /// <summary>Vendita offroad in cassa: il conto esterno paga il produttore.</summary>
    private static void Sell(World w, Industry producer, int outputIndex, int units, double unitPrice)
    {
        // The amount is rounded to cents, and only output index 0 counts toward ShippedToday.
        var amount = Money.FromCentsRounded(units * unitPrice);
        w.Money.Transfer(Account.External, Account.Of(producer.Id), amount, LedgerEntry.Other);
        producer.SalesToday += amount.Cents;
        if (outputIndex == 0) producer.ShippedToday += units;
    }

    /// <summary>Bilancio del compratore (3b): il trasporto di un input non saturo e'
    /// un'operazione d'acquisto dell'impresa sul mercato esterno, non un articolo gratuito.</summary>
    private static void Buy(World w, Industry consumer, int units, double unitPrice)
    {
        var amount = Money.FromCentsRounded(units * unitPrice);
        // Mirrors Sell: the consumer's account pays the external account.
        w.Money.Transfer(Account.Of(consumer.Id), Account.External, amount, LedgerEntry.Other);
        consumer.PurchasesToday += amount.Cents;
    }

    // Vicini entro il raggio, ordinati per distanza (Id a parità): impianti, centri abitati (bordo), hub.
    private int _cachedIndustryCount = -1;
    /// <summary>
    /// The starting value of -1 never equals a real count, so the first Step always builds the
    /// cache.
    /// </summary>
    private int _cachedTownCount = -1;
    /// <summary>
    /// Each slot holds the neighbours of one industry as (index into the world list, distance in
    /// kilometres).
    /// </summary>
    private List<(int, double)>[] _nearIndustries = System.Array.Empty<List<(int, double)>>();
    private List<(int, double)>[] _nearTowns = System.Array.Empty<List<(int, double)>>();
    private List<(int, double)>[] _nearHubs = System.Array.Empty<List<(int, double)>>();

    private void RebuildCache(World w, LocalTransportBalance lt)
    {
        // The cache is rebuilt only when the industry count or the town count changes.
        if (_cachedIndustryCount == w.Industries.Count && _cachedTownCount == w.Towns.Count) return;
        _cachedIndustryCount = w.Industries.Count;
        _cachedTownCount = w.Towns.Count;
        int n = w.Industries.Count;
        _nearIndustries = new List<(int, double)>[n];
        _nearTowns = new List<(int, double)>[n];
        _nearHubs = new List<(int, double)>[n];
        // radiusM holds the radius in metres. Distances are compared in metres and stored in
        // kilometres.
        double radiusM = lt.RadiusKm * 1000.0;
        for (int i = 0; i < n; i++)
        {
            var p = w.Industries[i];
            var near = new List<(int, double)>();
            for (int j = 0; j < n; j++)
            {
                if (j == i) continue;
                double d = Vec2.Distance(p.Position, w.Industries[j].Position);
                if (d <= radiusM) near.Add((j, d / 1000.0));
            }
            // Sorting by distance with index as tie-break keeps the visiting order deterministic.
            near.Sort((a1, a2) => a1.Item2 != a2.Item2 ? a1.Item2.CompareTo(a2.Item2) : a1.Item1.CompareTo(a2.Item1));
            _nearIndustries[i] = near;

            var towns = new List<(int, double)>();
            foreach (var town in w.Towns)
            {
                // Town distance is measured to the town's edge in kilometres, so it is compared
                // with RadiusKm directly.
                var d = w.TownEdgeDistanceKm(town, p.Position);
                // Stores the town's Id value, which the Step loop uses to index w.Towns.
                if (d <= lt.RadiusKm) towns.Add((town.Id.Value, d));
            }
            towns.Sort((a1, a2) => a1.Item2 != a2.Item2 ? a1.Item2.CompareTo(a2.Item2) : a1.Item1.CompareTo(a2.Item1));
            _nearTowns[i] = towns;

            var hubs = new List<(int, double)>();
            foreach (var h in w.Hubs)
            {
                double d = Vec2.Distance(p.Position, h.Position);
                if (d <= radiusM) hubs.Add((h.Id.Value, d / 1000.0));
            }
            hubs.Sort((a1, a2) => a1.Item2 != a2.Item2 ? a1.Item2.CompareTo(a2.Item2) : a1.Item1.CompareTo(a2.Item1));
            _nearHubs[i] = hubs;
        }
    }
}
