/*
 * Runs a train's stop at a station, from arrival to departure. Arrive unloads packets ending or
 * changing trains here, loads waiting packets routed onto the train's line, and sets a dwell time
 * from the units moved. Dwell counts that time down each tick. ReadyToDepart lets the train leave
 * once dwell is used up, unless a wait-full stop holds it. Depart then advances the line's stop
 * index. Unloaded freight is paid for, then offered to local buyers. Transfers are re-routed
 * through the owner's line graph and queue in the station's Waiting list, and the per-vehicle load
 * and passenger counts are kept in step with the train's Cargo list.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Station stop handling: unloading, transfers, delivery and revenue, loading and departure.</summary>
public static class StationWork
{
    /// <summary>
    /// Returns null if the train has no line, the line is removed or has no stops, the index is out
    /// of range, or the indexed stop is for another station, so callers treat all of these as an
    /// unscheduled stop.
    /// </summary>
    public static LineStop? CurrentStop(World w, Train t, Station s)
    {
        if (!t.Line.IsValid) return null;
        var line = w.Lines[t.Line.Value];
        if (line.Removed || line.Stops.Count == 0 || t.StopIndex >= line.Stops.Count) return null;
        var stop = line.Stops[t.StopIndex];
        return stop.Station == s.Id ? stop : null;
    }

    public static void Arrive(WorldContext ctx, Train t, Station s)
    {
        World w = ctx.World;
        t.State = TrainState.Loading; t.ArrivedTick = ctx.Tick;
        LineStop? stop = CurrentStop(w, t, s);
        // With no matching stop, transfers are unloaded as well. Packets ending here are always
        // unloaded.
        int unloaded = Unload(ctx, t, s, stop?.Unload ?? true);
        // Loading happens at unscheduled stops or stops with Load set, and never while the train
        // is towed.
        if (stop is null || stop.Load) if (!t.Towed) unloaded += Load(ctx, t, s);
        double perTick = UnitsPerTick(w, t);
        // Dwell is the larger of the minimum dwell in ticks and the units moved divided by
        // throughput. For example, 2 minutes at 10 seconds per tick gives 12 ticks, while 300
        // units at 5 units per tick gives 60.
        t.DwellTicks = Math.Max(w.Data.Construction.Stations.MinDwellMinutes * 60.0 / w.Calendar.TrainSecondsPerTick, unloaded / Math.Max(0.001, perTick));
    }

    /// <summary>
    /// Handling rate per tick, summed over wagons and coaches. For example, 4 wagons at 10 units a
    /// minute give 40 a minute, or 20 per tick at 30 seconds per tick. The rate is floored at 1
    /// unit a minute so the dwell division stays finite.
    /// </summary>
    static double UnitsPerTick(World w, Train t)
    {
        var st = w.Data.Construction.Stations; int wagons = 0, coaches = 0;
        foreach (var v in t.Vehicles) { var k = w.Vehicles[v.Value].Def.Kind; if (k == VehicleKind.Wagon) wagons++; else if (k == VehicleKind.Coach) coaches++; }
        double perMin = wagons * st.FreightUnitsPerMinutePerWagon + coaches * st.PaxPerMinutePerCoach;
        return Math.Max(1.0, perMin) * w.Calendar.TrainSecondsPerTick / 60.0;
    }

    public static void Dwell(WorldContext ctx, Train t)
    {
        World w = ctx.World; t.DwellTicks -= 1;
        // Reloading at a wait-full stop runs once per simulated day, not every tick. The dwell is
        // only extended and is never shortened.
        if (ctx.IsNewDay && t.AtNode.IsValid)
        {
            StationId sid = w.Network.Nodes[t.AtNode.Value].Station;
            if (sid.IsValid)
            {
                Station s = w.Network.Stations[sid.Value];
                LineStop? stop = CurrentStop(w, t, s);
                if (stop is { Load: true, WaitFull: true })
                {
                    int loaded = Load(ctx, t, s);
                    if (loaded > 0) t.DwellTicks = Math.Max(t.DwellTicks, loaded / Math.Max(0.001, UnitsPerTick(w, t)));
                }
            }
        }
    }

    public static bool ReadyToDepart(WorldContext ctx, Train t)
    {
        if (t.DwellTicks > 0) return false;
        World w = ctx.World;
        // A train not at a node, or at a node without a station, leaves as soon as its dwell is
        // spent.
        if (!t.AtNode.IsValid) return true;
        var sid = w.Network.Nodes[t.AtNode.Value].Station;
        if (!sid.IsValid) return true;
        Station s = w.Network.Stations[sid.Value];
        LineStop? stop = CurrentStop(w, t, s);
        if (stop is null || !stop.WaitFull) return true;
        // A stop's own MaxWaitDays wins when positive; otherwise the configured default applies.
        // After that many days since arrival, the train leaves even if it is not full.
        int maxWait = stop.MaxWaitDays > 0 ? stop.MaxWaitDays : w.Data.Construction.Operations.DefaultMaxWaitDays;
        if (ctx.Tick - t.ArrivedTick >= (long)maxWait * w.Calendar.TicksPerDay) return true;
        return IsFull(w, t);
    }

    public static void Depart(WorldContext ctx, Train t)
    {
        World w = ctx.World;
        if (t.Line.IsValid && !w.Lines[t.Line.Value].Removed && t.AtNode.IsValid)
        {
            var line = w.Lines[t.Line.Value]; var node = w.Network.Nodes[t.AtNode.Value];
            // The index is taken modulo the stop count before comparing, and it advances only when
            // the train is really at its current stop's station. Wrapping to 0 makes lines
            // circular.
            if (line.Stops.Count > 0 && node.Station.IsValid && line.Stops[t.StopIndex % line.Stops.Count].Station == node.Station)
                t.StopIndex = (t.StopIndex + 1) % line.Stops.Count;
        }
        t.Platform = -1;
    }

    static int Unload(WorldContext ctx, Train t, Station s, bool unloadOrders)
    {
        World w = ctx.World;
        int n = 0;
        // The loop runs backwards so RemoveAt does not shift packets not yet visited.
        for (int i = t.Cargo.Count - 1; i >= 0; i--)
        {
            Packet p = t.Cargo[i];
            bool final = p.Destination == s.Id;
            // Packets that neither end their hop nor reach their destination here stay on board.
            if (p.HopEnd != s.Id && !final) continue;
            if (!final && !unloadOrders) continue;
            t.Cargo.RemoveAt(i);
            RemoveFromVehicles(w, t, p);
            n += p.Units;
            if (final) Deliver(ctx, t, s, p); else Transfer(ctx, s, p);
        }
        return n;
    }

    static void Deliver(WorldContext ctx, Train t, Station s, Packet p)
    {
        World w = ctx.World;
        // Distance is the straight line from the origin station to this one, divided by 1000.
        // Transit days run from the packet's creation, so time spent waiting at stations counts.
        double km = Vec2.Distance(w.Network.Stations[p.Origin.Value].Position, s.Position) / 1000.0;
        double days = (ctx.Tick - p.CreatedTick) / (double)w.Calendar.TicksPerDay;
        Company c = w.Companies[t.Owner.Value];
        TariffBalance tb = w.Data.Balance.Tariffs;
        if (p.Kind == PacketKind.Freight)
        {
            var good = w.Data.Goods[p.Good];
            Money rev = Tariffs.Freight(
                p.Units, km, w.Market.GlobalPrice[p.Good], good.BasePrice,
                days, p.ExpectedDays, tb, w.Difficulty.TariffMultiplier);
            w.Money.Transfer(Account.External, Account.Of(c.Id), rev, LedgerEntry.FreightRevenue);
            t.RevenueThisYear += rev.Cents;
            // Incoming is only reduced when the array covers this good, and it is clamped at zero.
            if (s.Incoming.Length > p.Good) s.Incoming[p.Good] = Math.Max(0, s.Incoming[p.Good] - p.Units);
            p.AwaitingConsumer = true;
            // Revenue is already booked. Units that no local consumer takes are kept at the
            // station until ExpiresTick.
            p.Units = DeliverToConsumers(w, s, p.Good, p.Units);
            if (p.Units > 0)
            {
                p.ExpiresTick = ctx.Tick + (long)w.Data.Goods[p.Good].DecayDaysAtStation * w.Calendar.TicksPerDay;
                s.Waiting.Add(p);
            }
            return;
        }
        var pax = p.Kind == PacketKind.Staff ? PaxClass.Staff : PaxClass.Worker;
        Money fare = Tariffs.Passenger(p.Units, km, pax, days, p.ExpectedDays, tb, w.Difficulty.TariffMultiplier,
                                      comfort: Fleet.Comfort(w, t, pax));
        w.Money.Transfer(Account.External, Account.Of(c.Id), fare, LedgerEntry.PassengerRevenue);
        t.RevenueThisYear += fare.Cents;
        // Only outbound commute packets with a contract id of 0 or more count toward the contract
        // and create a return trip.
        if (p.ReturnTrip || p.Contract < 0) return;
        var contract = w.Commutes.FirstOrDefault(c => c.Id.Value == p.Contract);
        if (contract is null) return;
        contract.ArrivedToday += p.Units;
        var back = new Packet { Id = w.NextIds.Packet++, Kind = p.Kind, Good = -1, Units = p.Units, Origin = s.Id, Destination = p.Origin,
            CreatedTick = ctx.Tick, ExpiresTick = ctx.Tick + (long)w.Data.Balance.Employment.ReturnBoardDays * w.Calendar.TicksPerDay,
            Contract = p.Contract, ReturnTrip = true };
        // The return packet heads back to the original origin. It is only queued if the graph has
        // a route; otherwise it is not kept.
        if (Route(w, s, ref back)) s.Waiting.Add(back);
    }

    static void Transfer(WorldContext ctx, Station s, Packet p)
    {
        // Passengers with no onward route are not re-queued.
        if (Route(ctx.World, s, ref p)) s.Waiting.Add(p);
        else if (p.Kind == PacketKind.Freight)
        {
            // No onward link: industries still buy at the end of the line.
            p.AwaitingConsumer = true;
            p.Units = DeliverToConsumers(ctx.World, s, p.Good, p.Units);
            if (p.Units > 0) s.Waiting.Add(p);
        }
    }

    public static bool Route(World w, Station from, ref Packet p)
    {
        var graph = w.LineGraphs.For(w, from.Owner);
        // The lookup uses the station owner's graph, filtered by the packet's cargo type. The
        // result only fixes the next hop: line and end station.
        if (!graph.From(from.Id, LineGraph.CargoOf(p)).TryGetValue(p.Destination.Value, out var conn)) return false;
        p.HopLine = conn.First.Line; p.HopEnd = conn.First.To;
        // ExpectedDays is set only when not yet positive, so later re-routing keeps the first
        // estimate used for tariffs.
        if (p.ExpectedDays <= 0) p.ExpectedDays = w.Calendar.TrainMinutesToDays(conn.Minutes);
        return true;
    }

    /// <summary>
    /// Freight arriving at its final station feeds everything that station serves: industries
    /// with matching input, town stock, spare parts to live depots, throughput capacity of hubs.
    /// Returns the units no buyer absorbed.
    /// </summary>
    public static int DeliverToConsumers(World w, Station s, int good, int units)
    {
        // Industry input capacity is sized for one month of days. Buyers are served in a fixed
        // order: industries, towns, depots for spare parts, then hubs. Each returns 0 as soon as
        // nothing is left.
        int days = w.Calendar.DaysPerMonth;
        foreach (var id in s.Industries)
        {
            if (units <= 0) return 0;
            var ind = w.Industries[id.Value];
            if (ind.Closed) continue;
            // Service consumption is taken first. Only the remainder can fill an input slot.
            units -= IndustryMath.ReceiveService(w, ind, good, units, w.Market.GlobalPrice[good]);
            if (units <= 0) return 0;
            int slot = ind.InputIndexOf(good);
            if (slot < 0) continue;
            // Each slot is filled up to capacity minus stock. The industry pays take times the
            // global price, rounded to cents, to the external account.
            int gap = IndustryMath.InputCapacity(ind, slot, days) - ind.InputStock[slot];
            int take = Math.Min(units, Math.Max(0, gap));
            if (take <= 0) continue;
            ind.InputStock[slot] += take;
            ind.LastServedDay = w.Clock.Day;
            units -= take;
            Money cost = Money.FromCentsRounded(take * w.Market.GlobalPrice[good]);
            w.Money.Transfer(Account.Of(ind.Id), Account.External, cost, LedgerEntry.Other);
            ind.PurchasesToday += cost.Cents;
        }
        var townBalance = w.Data.Balance.Town;
        foreach (var id in s.Towns)
        {
            if (units <= 0) return 0;
            var town = w.Towns[id.Value];
            double need = town.DemandToday[good];
            if (need <= 0) continue;
            // Towns fill stock up to StockDays of today's demand, with no payment. For example,
            // demand 4.2 and 3 stock days give ceil(12.6) = 13; with 5 in stock, up to 8 units are
            // taken.
            int gap = (int)Math.Ceiling(need * townBalance.StockDays) - town.Stock[good];
            int take = Math.Min(units, Math.Max(0, gap));
            if (take <= 0) continue;
            town.Stock[good] += take;
            units -= take;
        }
        if (good == w.Data.SparePartsGood)
            foreach (var id in s.Depots)
            {
                if (units <= 0) return 0;
                var depot = w.Network.Depots[id.Value];
                if (!w.Network.IsAlive(depot)) continue;
                // Live depots are topped up to PartsTarget, and their owner is charged as fleet
                // maintenance.
                int take = Math.Min(units, Math.Max(0, depot.PartsTarget - depot.SpareParts));
                if (take <= 0) continue;
                depot.SpareParts += take;
                units -= take;
                Money cost = Money.FromCentsRounded(take * w.Market.GlobalPrice[good]);
                w.Money.Transfer(Account.Of(depot.Owner), Account.External, cost, LedgerEntry.FleetMaintenance);
            }
        foreach (var id in s.Hubs)
        {
            if (units <= 0) return 0;
            var hub = w.Hubs[id.Value];
            // Hubs take up to their remaining monthly capacity, and those units count as exported
            // both per hub and world-wide.
            int take = Math.Min(units, hub.RemainingCapacity);
            if (take <= 0) continue;
            hub.UsedThisMonth += take;
            hub.ExportedThisMonth[good] += take;
            w.Goods.Exported[good] += take;
            units -= take;
        }
        return units;
    }

    /// <summary>Service goods delivered to a station's industries; spare parts also restock its live depots.
    /// Returns the units left over.</summary>
    public static int DeliverService(World w, Station s, int good, int units, double industryPrice)
    {
        foreach (var id in s.Industries)
        {
            if (units <= 0) return 0;
            // Here industries are charged the caller's industryPrice, but depots still pay the
            // global market price.
            units -= IndustryMath.ReceiveService(w, w.Industries[id.Value], good, units, industryPrice);
        }
        if (good != w.Data.SparePartsGood) return units;
        foreach (var id in s.Depots)
        {
            if (units <= 0) return 0;
            var depot = w.Network.Depots[id.Value];
            if (!w.Network.IsAlive(depot)) continue;
            int take = Math.Min(units, Math.Max(0, depot.PartsTarget - depot.SpareParts));
            if (take <= 0) continue;
            depot.SpareParts += take;
            units -= take;
            Money cost = Money.FromCentsRounded(take * w.Market.GlobalPrice[good]);
            w.Money.Transfer(Account.Of(depot.Owner), Account.External, cost, LedgerEntry.FleetMaintenance);
        }
        return units;
    }

    public static int Load(WorldContext ctx, Train t, Station s)
    {
        World w = ctx.World;
        if (!t.Line.IsValid) return 0;
        int moved = 0;
        for (int i = 0; i < s.Waiting.Count; i++)
        {
            Packet p = s.Waiting[i];
            // Only packets whose next hop is this train's line board. Packets parked for local
            // consumers are skipped.
            if (p.AwaitingConsumer || p.HopLine != t.Line) continue;
            int space = FreeCapacity(w, t, p);
            if (space <= 0) continue;
            int take = Math.Min(space, p.Units);
            Packet board = p; board.Units = take;
            // On a partial boarding, the boarded part gets a fresh id. The remainder keeps the
            // original id and is written back with reduced units. For example, 50 units with 30
            // free board 30 and leave 20.
            if (take < p.Units) { board.Id = w.NextIds.Packet++; p.Units -= take; s.Waiting[i] = p; }
            else { s.Waiting.RemoveAt(i); i--; }
            AddToVehicles(w, t, board);
            t.Cargo.Add(board);
            moved += take;
        }
        return moved;
    }

    static int FreeCapacity(World w, Train t, Packet p)
    {
        int free = 0;
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            if (p.Kind == PacketKind.Freight)
            {
                // A wagon counts if its definition lists the good and it is empty (Good below 0)
                // or already holds that good, so one wagon never mixes goods.
                if (v.Def.Kind == VehicleKind.Wagon && Array.IndexOf(v.Def.GoodIndices, p.Good) >= 0 && (v.Good < 0 || v.Good == p.Good))
                    free += v.Def.Capacity.GetValueOrDefault() - v.Load;
            }
            else if (v.Def.Kind == VehicleKind.Coach)
            {
                bool staff = v.Def.Class == PaxClass.Staff;
                // Coaches match by class: staff coaches carry only staff packets, and all other
                // coaches carry only non-staff packets.
                if (staff == (p.Kind == PacketKind.Staff)) free += v.Def.PaxCapacity.GetValueOrDefault() - v.Pax;
            }
        }
        return free;
    }

    /// <summary>
    /// Units are spread over matching vehicles in train order. The same matching rules as
    /// FreeCapacity apply, so a packet sized by FreeCapacity fits completely.
    /// </summary>
    static void AddToVehicles(World w, Train t, Packet p)
    {
        int left = p.Units;
        foreach (var vid in t.Vehicles)
        {
            if (left <= 0) break;
            var v = w.Vehicles[vid.Value];
            if (p.Kind == PacketKind.Freight)
            {
                if (v.Def.Kind == VehicleKind.Wagon && Array.IndexOf(v.Def.GoodIndices, p.Good) >= 0 && (v.Good < 0 || v.Good == p.Good))
                {
                    int take = Math.Min(left, v.Def.Capacity.GetValueOrDefault() - v.Load);
                    if (take <= 0) continue;
                    // Setting Good claims an empty wagon for this good.
                    v.Good = p.Good; v.Load += take; left -= take;
                }
            }
            else if (v.Def.Kind == VehicleKind.Coach && (v.Def.Class == PaxClass.Staff) == (p.Kind == PacketKind.Staff))
            {
                int take = Math.Min(left, v.Def.PaxCapacity.GetValueOrDefault() - v.Pax);
                if (take <= 0) continue;
                v.Pax += take; left -= take;
            }
        }
    }

    static void RemoveFromVehicles(World w, Train t, Packet p)
    {
        int left = p.Units;
        foreach (var vid in t.Vehicles)
        {
            if (left <= 0) break;
            var v = w.Vehicles[vid.Value];
            if (p.Kind == PacketKind.Freight)
            {
                // Freight is taken from any vehicle whose current good matches, in train order.
                if (v.Good != p.Good) continue;
                int take = Math.Min(left, v.Load); v.Load -= take; left -= take;
                // A wagon emptied to zero is released to carry any good again.
                if (v.Load == 0) v.Good = -1;
            }
            else if (v.Def.Kind == VehicleKind.Coach && (v.Def.Class == PaxClass.Staff) == (p.Kind == PacketKind.Staff))
            {
                int take = Math.Min(left, v.Pax); v.Pax -= take; left -= take;
            }
        }
    }

    static bool IsFull(World w, Train t)
    {
        // Any wagon or coach below capacity makes the train not full. Other vehicle kinds are
        // ignored, so a train without wagons or coaches counts as full.
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            if (v.Def.Kind == VehicleKind.Wagon && v.Load < v.Def.Capacity.GetValueOrDefault()) return false;
            if (v.Def.Kind == VehicleKind.Coach && v.Pax < v.Def.PaxCapacity.GetValueOrDefault()) return false;
        }
        return true;
    }
}
