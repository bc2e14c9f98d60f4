/*
 * Each new day, refreshes station catchments monthly and on day 0. For every station still
 * attached to its node it drops expired waiting packets and retries late consumer deliveries. In a
 * second pass, stations where one of the owner's lines loads sell spare parts and machinery
 * locally, then turn industry output and hub imports into freight packets routed along the owner's
 * line graph. Each destination station's Incoming counter holds the units headed its way: packet
 * creation raises it, expiry lowers it, and destination choice subtracts it from demand. The
 * shared _candidates list gives both destination searches a deterministic order by station Id.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Stazioni: scadenze merci, ricatturo consegne ritardatarie, aree di gravitazione
/// ricalcolate (cambiano solo col tracciato del proprietario), carico merci.</summary>
public sealed class StationSystem : ISimSystem
{
    // Scratch per ordinamento candidati destinazione (1b): nessun alloc nel flusso.
    private readonly List<(int id, double score)> _candidates = new();

    public string Name => "Stations";

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay) return;
        var w = ctx.World;
        var net = w.Network;

        // The Day == 0 check builds catchments on the first day, before any loading reads them.
        if (ctx.IsNewMonth || ctx.Day == 0)
            foreach (var s in net.Stations)
                if (net.IsAlive(s)) RailCommandHandlers.UpdateCatchment(w, s);

        foreach (var s in net.Stations)
        {
            // A station whose node no longer points back to it has been dismantled and is skipped.
            if (net.Nodes[s.Node.Value].Station != s.Id) continue;   // dismessa
            // Expiry runs before the retry so that packets past their deadline are not delivered.
            Expire(ctx, s);
            RetryDeliveries(w, s);
        }
        // Loading is a separate pass, so every station's Incoming already reflects today's
        // expiries before destinations are scored.
        foreach (var s in net.Stations)
        {
            if (net.Nodes[s.Node.Value].Station != s.Id) continue;
            if (!LoadsHere(w, s)) continue;
            // Local sales run before CollectFreight, so service goods sold locally are not also
            // packed for rail.
            LocalService(w, s, w.Data.SparePartsGood);
            LocalService(w, s, w.Data.MachineryGood);
            CollectFreight(ctx, s);
        }
    }

    /// <summary>Vendita locale (3c): pezzi di ricambio e macchinari escono dai
    /// piazzali senza treno alla prima domanda di uno stabilimento della stazione.</summary>
    private static void LocalService(World w, Station s, int good)
    {
        // The station's total need includes depot spare-part shortfalls when the good is spare
        // parts.
        if (ServiceNeed(w, s, good) <= 0) return;
        // Prima gli impianti del bacino, poi gli hub (3c): niente rotaia di mezzo.
        foreach (var ii in s.Industries)
        {
            var prod = w.Industries[ii.Value];
            int outIdx = prod.OutputIndexOf(good);
            if (prod.Closed || outIdx < 0 || prod.OutputStock[outIdx] <= 0) continue;
            // The whole stock is offered; DeliverService returns the leftover units.
            int take = prod.OutputStock[outIdx];
            int left = StationWork.DeliverService(w, s, good, take, w.Market.GlobalPrice[good]);
            int delivered = take - left;   // quanto la stazione ha effettivamente consegnato
            if (delivered > 0)
            {
                prod.OutputStock[outIdx] -= delivered;
                var amount = Money.FromCentsRounded(delivered * w.Market.GlobalPrice[good]);
                w.Money.Transfer(Account.External, Account.Of(prod.Id), amount, LedgerEntry.Other);
                prod.SalesToday += amount.Cents;
                prod.LastServedDay = w.Clock.Day;
                if (outIdx == 0) prod.ShippedToday += delivered;
            }
        }
        foreach (var hi in s.Hubs)
        {
            var hub = w.Hubs[hi.Value];
            // ServiceNeed is recomputed for each hub rather than reusing the earlier value, and it
            // is capped by the hub's monthly capacity.
            int take = Math.Min(ServiceNeed(w, s, good), hub.RemainingCapacity);
            if (take <= 0) continue;
            int delivered = take - StationWork.DeliverService(w, s, good, take, hub.SellPrice(w.Market.GlobalPrice[good]));
            if (delivered <= 0) continue;
            hub.UsedThisMonth += delivered;
            hub.ImportedThisMonth[good] += delivered;
            w.Goods.Imported[good] += delivered;
        }
    }

    /// <summary>
    /// Returns true if any non-removed line of the station's owner has a stop here with Load set.
    /// </summary>
    private static bool LoadsHere(World w, Station s)
    {
        foreach (var line in w.Lines)
        {
            if (line.Removed || line.Owner != s.Owner) continue;
            foreach (var stop in line.Stops)
                if (stop.Station == s.Id && stop.Load) return true;
        }
        return false;
    }

    private static void Expire(WorldContext ctx, Station s)
    {
        var w = ctx.World;
        // Iterating backwards keeps RemoveAt from skipping entries.
        for (int i = s.Waiting.Count - 1; i >= 0; i--)
        {
            var p = s.Waiting[i];
            // A packet expires once the current tick reaches its ExpiresTick.
            if (p.ExpiresTick > ctx.Tick) continue;
            s.Waiting.RemoveAt(i);
            switch (p.Kind)
            {
                case PacketKind.Freight:
                    w.Goods.Decayed[p.Good] += p.Units;
                    // Only packets still in transit hold units in the destination's Incoming;
                    // Math.Max stops the counter going below zero.
                    if (!p.AwaitingConsumer)
                    {
                        var dest = w.Network.Stations[p.Destination.Value];
                        dest.Incoming[p.Good] = Math.Max(0, dest.Incoming[p.Good] - p.Units);
                    }
                    break;
            }
        }
    }

    /// <summary>Consegna ritardataria (lato consumatore): il pacco in attesa riprova ogni
    /// giorno finché non e' consegnato del tutto.</summary>
    private static void RetryDeliveries(World w, Station s)
    {
        // Iterating backwards lets fully delivered packets be removed in place.
        for (int i = s.Waiting.Count - 1; i >= 0; i--)
        {
            var p = s.Waiting[i];
            if (!p.AwaitingConsumer) continue;
            p.Units = StationWork.DeliverToConsumers(w, s, p.Good, p.Units);
            // Otherwise the reduced unit count is written back into the list.
            if (p.Units <= 0) s.Waiting.RemoveAt(i);
            else s.Waiting[i] = p;
        }
    }

    private void CollectFreight(WorldContext ctx, Station s)
    {
        var w = ctx.World;
        // Only lines of the station's owner can carry freight from here.
        var graph = w.LineGraphs.For(w, s.Owner);
        foreach (var ii in s.Industries)
        {
            var ind = w.Industries[ii.Value];
            if (ind.Closed) continue;
            var outputs = ind.Def.Recipe.Outputs;
            for (int O = 0; O < outputs.Count; O++)
            {
                int good = outputs[O].GoodIndex;
                int stock = ind.OutputStock[O];
                if (stock <= 0) continue;
                // Holds the stations reachable by lines able to carry this good, keyed by station
                // Id.
                var reach = graph.From(s.Id, LineGraph.GoodCargo(good));
                if (reach.Count == 0) continue;                  // nessuna linea idonea: resta in magazzino
                var best = BestDestination(w, s, reach, good);
                if (best is null) continue;                      // nessuna destinazione interessata raggiungibile
                // The packet carries the whole stock. Expiry is DecayDaysAtStation converted to
                // ticks, so 3 days at 100 ticks per day expire 300 ticks after creation.
                var packet = new Packet
                {
                    Id = w.NextIds.Packet++, Kind = PacketKind.Freight, Good = good, Units = stock,
                    Origin = s.Id, Destination = best.Destination, HopLine = best.First.Line, HopEnd = best.First.To,
                    CreatedTick = ctx.Tick, ExpiresTick = ctx.Tick + (long)w.Data.Goods[good].DecayDaysAtStation * w.Calendar.TicksPerDay,
                    ExpectedDays = w.Calendar.TrainMinutesToDays(best.Minutes), Contract = -1,
                };
                // The producer is emptied and paid at the global price as soon as the packet is
                // created, not on delivery.
                ind.OutputStock[O] = 0;
                ind.LastServedDay = ctx.Day;
                s.Waiting.Add(packet);
                // Raises the destination's Incoming so later destination choices see this shipment
                // as covered.
                w.Network.Stations[best.Destination.Value].Incoming[good] += stock;

                var amount = Money.FromCentsRounded(stock * w.Market.GlobalPrice[good]);
                w.Money.Transfer(Account.External, Account.Of(ind.Id), amount, LedgerEntry.Other);
                ind.SalesToday += amount.Cents;
                if (O == 0) ind.ShippedToday += stock;
            }
        }

        // Importazione su domanda dagli hub (3c): ricambi e macchinari vanno alla stazione
        // raggiungibile col maggiore bisogno scoperto, nei limiti della capienza residua degli hub.
        if (s.Hubs.Count > 0)
        {
            ImportServiceGood(ctx, s, graph, w.Data.SparePartsGood);
            ImportServiceGood(ctx, s, graph, w.Data.MachineryGood);
        }
    }

    /// <summary>
    /// Picks the reachable station with the largest uncovered need (service need minus Incoming),
    /// then draws that amount from this station's hubs in list order, one packet per hub. Example:
    /// a need of 10 with hubs holding 6 and 20 units of capacity yields packets of 6 and 4.
    /// </summary>
    private void ImportServiceGood(WorldContext ctx, Station s, LineGraph graph, int good)
    {
        var w = ctx.World;
        var reach = graph.From(s.Id, LineGraph.GoodCargo(good));
        if (reach.Count == 0) return;
        _candidates.Clear();
        foreach (var id in reach.Keys) _candidates.Add((id, 0)); // ordinamento deterministico per Id
        _candidates.Sort((a, b) => a.id.CompareTo(b.id));
        Connection? best = null;
        int bestNeed = 0;
        foreach (var (id, _) in _candidates)
        {
            var pst = w.Network.Stations[id];
            int dom = ServiceNeed(w, pst, good) - pst.Incoming[good];
            // The strict comparison keeps the lowest Id on ties and ignores stations whose need is
            // already covered.
            if (dom > bestNeed) { bestNeed = dom; best = reach[id]; }
        }
        if (best is null) return;
        foreach (var hi in s.Hubs)
        {
            // Stops once the chosen station's need is fully covered.
            if (bestNeed <= 0) return;
            var hub = w.Hubs[hi.Value];
            int take = Math.Min(bestNeed, hub.RemainingCapacity);
            if (take <= 0) continue;
            hub.UsedThisMonth += take;
            hub.ImportedThisMonth[good] += take;
            w.Goods.Imported[good] += take;
            bestNeed -= take;
            s.Waiting.Add(new Packet
            {
                Id = w.NextIds.Packet++, Kind = PacketKind.Freight, Good = good, Units = take,
                Origin = s.Id, Destination = best.Destination, HopLine = best.First.Line, HopEnd = best.First.To,
                CreatedTick = ctx.Tick, ExpiresTick = ctx.Tick + (long)w.Data.Goods[good].DecayDaysAtStation * w.Calendar.TicksPerDay,
                ExpectedDays = w.Calendar.TrainMinutesToDays(best.Minutes), Contract = -1,
            });
            // Only the first hop's destination is credited.
            w.Network.Stations[best.Destination.Value].Incoming[good] += take; // stima di destinazione, single-hop
        }
    }

    /// <summary>Domanda di merce servibile ad una stazione (banchine 3c): bisogno di servizio
    /// degli stabilimenti + ricambi dei depositi.</summary>
    private static int ServiceNeed(World w, Station s, int good)
    {
        // Depot shortfall counts only toward spare parts.
        int need = good == w.Data.SparePartsGood ? DepotNeed(w, s) : 0;
        foreach (var ii in s.Industries)
            need += IndustryMath.ServiceNeed(w, w.Industries[ii.Value], good);
        return need;
    }

    private static int DepotNeed(World w, Station s)
    {
        int need = 0;
        foreach (var did in s.Depots)
        {
            var dep = w.Network.Depots[did.Value];
            // Only live depots count, and a depot at or above PartsTarget adds nothing.
            if (w.Network.IsAlive(dep)) need += Math.Max(0, dep.PartsTarget - dep.SpareParts);
        }
        return need;
    }

    /// <summary>Destinazione migliore: domanda scoperta delle stazioni raggiungibili
    /// (impianti, centri abitati, hub, depositi), pesata sul tempo di viaggio.</summary>
    private Connection? BestDestination(World w, Station from, IReadOnlyDictionary<int, Connection> reach, int good)
    {
        Connection? best = null;
        double bestScore = double.NegativeInfinity;
        int dpm = w.Calendar.DaysPerMonth;
        var tb = w.Data.Balance.Town;
        _candidates.Clear();
        foreach (var id in reach.Keys) _candidates.Add((id, 0));
        _candidates.Sort((a, b) => a.id.CompareTo(b.id));
        foreach (var (id, _) in _candidates)
        {
            var st = w.Network.Stations[id];
            var c = reach[id];
            double demand = 0;
            bool willing = false;
            foreach (var ii in st.Industries)
            {
                var ind = w.Industries[ii.Value];
                if (ind.Closed) continue;
                int need = IndustryMath.ServiceNeed(w, ind, good);      // macchinari (3c)
                if (need > 0) { willing = true; demand += need; }
                int inIdx = ind.InputIndexOf(good);
                if (inIdx >= 0)                                          // input delle ricette (3b)
                {
                    willing = true;
                    // Input space can be negative when stock exceeds capacity, which lowers the
                    // station's demand.
                    demand += IndustryMath.InputCapacity(ind, inIdx, dpm) - ind.InputStock[inIdx];
                }
            }
            foreach (var ti in st.Towns)
            {
                var town = w.Towns[ti.Value];
                if (town.DemandToday[good] <= 0) continue;
                willing = true;
                // Unlike road deliveries, this town target is not rounded up.
                demand += town.DemandToday[good] * tb.StockDays - town.Stock[good];
            }
            // A hub always qualifies and adds its whole remaining monthly capacity.
            foreach (var hi in st.Hubs) { willing = true; demand += w.Hubs[hi.Value].RemainingCapacity; }
            if (good == w.Data.SparePartsGood && st.Depots.Count > 0) { willing = true; demand += DepotNeed(w, st); }
            if (!willing) continue;
            // Subtracting units already en route keeps several producers from all choosing the
            // same station.
            demand -= st.Incoming[good];
            double score = demand / (1.0 + c.Minutes / 60.0);
            if (score > bestScore) { bestScore = score; best = c; }
        }
        return best;
    }
}
