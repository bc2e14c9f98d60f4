using RailEnterprise.Core;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Wear, failures, the maintenance planner and the workshop queue. It runs once per day, using the kilometres each train ran that day.
///
/// When a piece fails on the line, the train stops where it is and waits for the rescue. A derailment loses the load, closes the track
/// for a number of days and makes the towns along the line more dissatisfied.
/// </summary>
public sealed class FleetMaintenanceSystem : ISimSystem
{
    [ThreadStatic] private static List<(double Key, Depot Depot)> _candidates;
    [ThreadStatic] private static List<RouteStep> _scratchRoute;
    [ThreadStatic] private static double[] _backlog;
    [ThreadStatic] private static int[] _reserved;

    public string Name => "Maintenance";

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay) return;
        var w = ctx.World;
        // Alerts hold only today's entries. Alert adds one only when a level rises, so a train
        // that stays at one level is listed on that day alone.
        w.Alerts.Clear();
        // Closures that run out today are lifted before any train plans, so path searches can use
        // the reopened track.
        RepairTrack(w, ctx.Day);
        foreach (var train in w.Trains)
            if (!train.Removed) Daily(ctx, train);
        foreach (var depot in w.Network.Depots)
            if (w.Network.IsAlive(depot)) Workshop(ctx, depot);
        // Day 0 is skipped so the first new-year tick does not roll totals that have barely
        // started.
        if (ctx.IsNewYear && ctx.Day > 0) RollYear(w);
    }

    // ---------------------------------------------------------------- daily wear

    /// <summary>Damaged track comes back into use on its own once its closure has run out.</summary>
    private static void RepairTrack(World w, long day)
    {
        // -1 marks open track. Example: a derailment on day 10 with 3 closure days sets 13, and
        // the edge reopens at the start of day 13.
        foreach (var edge in w.Network.Edges)
            if (edge.DamagedUntilDay >= 0 && day >= edge.DamagedUntilDay)
                edge.DamagedUntilDay = -1;
    }

    private static void Daily(WorldContext ctx, Train train)
    {
        var w = ctx.World;
        var file = w.Data.Maintenance;
        // The shares below use the raw DayKm, so the distance scale changes the amount of wear but
        // not the mix. Only the load share is clamped to 0..1.
        double km = train.DayKm * file.Wear.DistanceScale;
        double gradeShare = 0, fastShare = 0, load = 0;
        if (train.DayKm > 0)
        {
            gradeShare = train.DayGradeKm / train.DayKm;
            fastShare  = train.DayFastKm / train.DayKm;
            load       = Math.Clamp(train.DayLoadKm / train.DayKm, 0, 1);
        }

        // Every component of every vehicle wears with the day's run; the average over the last days feeds the planner's projection.
        foreach (var id in train.Vehicles)
            Wear(w, w.Vehicles[id.Value], km, gradeShare, fastShare, load);

        // Idle days add zero, so the average falls while a train stands.
        train.ServiceKmPerDay = Ema.Step(train.ServiceKmPerDay, km, file.Planner.AverageDays);
        bool drove = train.DayKm > 0;
        // The counters are cleared before the early return, so a dismantled train does not keep
        // adding to them.
        train.DayKm = train.DayGradeKm = train.DayFastKm = train.DayLoadKm = 0;
        if (train.Vehicles.Count == 0) return;             // fully dismantled: nothing left to look after

        // the failure draw happens only for a train that ran today; in the workshop nothing breaks.
        if (drove && !train.InWorkshop && train.State != TrainState.Broken) CheckFailure(ctx, train);

        UpdateSpeed(w, train);

        // an idle train already standing at its booked depot enters the workshop; otherwise the planner looks at it.
        if (train.State == TrainState.InDepot && !train.InWorkshop && train.MaintenanceDepot.IsValid
            && train.PlannedIntervention >= 0 && w.Network.Depots[train.MaintenanceDepot.Value].Node == train.AtNode)
            Enqueue(w, train, w.Network.Depots[train.MaintenanceDepot.Value]);
        else Plan(ctx, train);
        Alert(ctx, train);
    }

    /// <summary>One day's wear: kilometres scaled by grade, speed and load, and by the vehicle's age.</summary>
    private static void Wear(World w, Vehicle v, double km, double grade, double fast, double load)
    {
        var file = w.Data.Maintenance;
        var comps = Fleet.ComponentsOf(w.Data, v.Def);
        // A change in component count resets the whole wear history to zero.
        if (v.WearEma.Length != v.Components.Length) v.WearEma = new double[v.Components.Length];
        double age = km > 0 ? Fleet.AgeFactor(w, v) : 1;
        for (int i = 0; i < v.Components.Length && i < comps.Count; i++)
        {
            double wear = 0;
            if (km > 0)
            {
                wear = Fleet.DailyWear(comps[i].WearPer100Km * v.Def.Components.GetValueOrDefault(comps[i].Id, 1),
                                       km, grade, fast, load, age, w.Difficulty.WearMultiplier, file.Wear);
                v.Components[i] = Math.Max(0, v.Components[i] - wear);
            }
            // Days without running still step the average with zero wear.
            v.WearEma[i] = Ema.Step(v.WearEma[i], wear, file.Planner.AverageDays);
        }
        v.OdometerKm += km;
    }

    /// <summary>
    /// The speed of the train from the condition of its locomotives' engines: a condition below the threshold cuts it linearly, a minor
    /// failure scales it down further; a towed train is capped at the rescue speed.
    /// </summary>
    public static void UpdateSpeed(World w, Train t)
    {
        var file = w.Data.Maintenance;
        double cap = 1;
        foreach (var id in t.Vehicles)
        {
            var v = w.Vehicles[id.Value];
            if (v.Def.Kind != VehicleKind.Locomotive) continue;
            int engine = Fleet.ComponentIndex(Fleet.ComponentsOf(w.Data, v.Def), "engine");
            if (engine < 0) continue;
            double c = v.Components[engine];
            if (c >= file.Effects.EngineSpeedBelow) continue;
            // The lowest engine sets the cap, and the loop never lifts it above 1. Example: with
            // base 0.5 and span 0.5, an engine at 40 gives 0.7.
            cap = Math.Min(cap, file.Effects.EngineSpeedBase + file.Effects.EngineSpeedSpan * c / 100.0);
        }
        if (t.Failure == FailureKind.Minor) cap *= file.Failure.MinorSpeedFactor;
        t.SpeedFactor = cap;
        t.SpeedCapKmh = t.Towed ? file.Failure.RescueSpeedKmh : double.PositiveInfinity;
    }

    // ---------------------------------------------------------------- the failure detector

    /// <summary>Draws a failure on the component with the highest hazard; its kind follows the configured shares.</summary>
    private static void CheckFailure(WorldContext ctx, Train train)
    {
        var w = ctx.World;
        var file = w.Data.Maintenance;
        double risk = -1;
        Vehicle? worst = null;
        int worstComp = -1;
        foreach (var id in train.Vehicles)
        {
            var v = w.Vehicles[id.Value];
            for (int i = 0; i < v.Components.Length; i++)
            {
                double hazard = Fleet.Hazard(v.Components[i], file.Failure);
                // The factor holds only while the day is before HazardReducedUntilDay.
                if (ctx.Day < v.HazardReducedUntilDay) hazard *= file.Inspection.HazardFactor;   // a recent inspection lowers the hazard
                // Strict comparison keeps the first component found when hazards tie. Starting
                // risk at -1 lets any hazard of zero or more be picked.
                if (hazard > risk) { risk = hazard; worst = v; worstComp = i; }
            }
        }
        if (worst == null) return;
        var rng = w.Stream("fleet");
        // The hazard acts directly as the daily probability; a hazard of 1 or more always fails.
        if (rng.NextDouble() >= risk) return;
        // The kind draw follows the failure draw on the same "fleet" stream, so changing the order
        // or number of draws changes every later result.
        double u = rng.NextDouble();
        var f = file.Failure;
        // Example: with MinorShare 0.6 and MajorShare 0.3, u below 0.6 is minor, below 0.9 is
        // major, and the remaining 0.1 is catastrophic.
        var kind = u < f.MinorShare ? FailureKind.Minor
                 : u < f.MinorShare + f.MajorShare ? FailureKind.Major
                 : FailureKind.Catastrophic;
        // a train at low speed cannot derail
        bool canDerail = train.IsRunning && !train.AtNode.IsValid
                   && train.Speed * 3.6 > f.CatastrophicMinSpeedShare * train.MaxSpeedKmh;
        // A catastrophic draw stands only when the failing component is below the configured
        // condition and the train is running between nodes above the speed share. Otherwise it is
        // demoted to major.
        if (kind == FailureKind.Catastrophic && !(worst.Components[worstComp] < f.CatastrophicMaxCondition && canDerail))
            kind = FailureKind.Major;
        Fail(ctx, train, kind, worst, worstComp);
    }

    /// <summary>A failure happens: it cancels the train's booking and records the failed component; a major one stops the train on the line.</summary>
    public static void Fail(WorldContext ctx, Train t, FailureKind kind, Vehicle v, int component)
    {
        var w = ctx.World;
        t.FailuresThisYear++;
        t.FailuresTotal++;
        string what = Fleet.ComponentsOf(w.Data, v.Def)[component].NameIt.ToLowerInvariant();
        // A train in the workshop keeps its booking, because that booking belongs to the job being
        // worked.
        if (!t.InWorkshop) CancelBooking(t);
        if (kind == FailureKind.Minor)
        {
            // A minor failure does not overwrite a failure already recorded, so an earlier major
            // one keeps its vehicle and component.
            if (t.Failure == FailureKind.None)
            { t.Failure = FailureKind.Minor; t.FailedVehicle = v.Id; t.FailedComponent = component; }
            w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Warning,
                $"{t.Name}: guasto lieve ({what}), velocità dimezzata fino al deposito",
                EntityKind.Train, t.Id.Value, t.Owner));
            UpdateSpeed(w, t);
            return;
        }
        t.Failure = kind;
        t.FailedVehicle = v.Id;
        t.FailedComponent = component;
        if (t.State == TrainState.InDepot || t.InWorkshop)
        {
            // a train standing at a depot's node is booked there for the repair
            if (!t.InWorkshop && t.AtNode.IsValid)
            {
                // Only the booking is made here; the next daily pass finds the idle train at its
                // booked depot and enqueues it.
                var depot = w.Network.Nodes[t.AtNode.Value].Depot;
                if (depot.IsValid) { t.MaintenanceDepot = depot; t.PlannedIntervention = RepairIndex(w, kind); }
            }
            return;
        }
        t.StateBeforeFailure = t.State;
        t.State = TrainState.Broken;
        t.Speed = 0;
        double rescue = RescueHours(w, t);
        // Hours become ticks, rounded up. Example: 1.5 hours at 60 seconds per tick gives 90 ticks
        // after the current one.
        t.RescueTick = ctx.Tick + (long)Math.Ceiling(rescue * 3600.0 / w.Calendar.TrainSecondsPerTick);
        // Derail posts its own event, so it returns before the major-failure message.
        if (kind == FailureKind.Catastrophic) { Derail(ctx, t); return; }
        w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Critical,
            $"{t.Name}: guasto grave ({what}), fermo in linea; soccorso tra {rescue:F1} ore",
            EntityKind.Train, t.Id.Value, t.Owner));
    }

    /// <summary>The intervention that repairs a failure of the given kind.</summary>
    private static int RepairIndex(World w, FailureKind kind) => w.Data.Maintenance.InterventionIndex(kind switch
    {
        FailureKind.Minor => "repair_minor",
        FailureKind.Major => "repair_major",
        _ => "repair_catastrophic",
    });

    /// <summary>Hours until help arrives: from the nearest own depot at tow speed plus the fixed extra, or from a free reserve locomotive at its top speed.</summary>
    public static double RescueHours(World w, Train t)
    {
        var f = w.Data.Maintenance.Failure;
        var pos = Fleet.Position(w, t);
        double best = double.MaxValue;
        foreach (var d in w.Network.Depots)
            if (d.Owner == t.Owner && w.Network.IsAlive(d))
                best = Math.Min(best, Vec2.Distance(d.Position, pos) / 1000.0 / f.RescueSpeedKmh + f.RescueExtraHours);
        foreach (var r in w.Trains)
            if (IsFreeReserve(t.Owner, r))
                best = Math.Min(best, Vec2.Distance(Fleet.Position(w, r), pos) / 1000.0 / Math.Max(1, r.MaxSpeedKmh));
        // With no own depot and no free reserve, only the fixed extra is returned.
        return best == double.MaxValue ? f.RescueExtraHours : best;
    }

    /// <summary>
    /// A reserve locomotive free to help: owned, idle, not in a workshop, not covering or serving a line, with locomotives, healthy and
    /// without a depot booking.
    /// </summary>
    private static bool IsFreeReserve(CompanyId owner, Train r) => !r.Removed && r.Owner == owner && r.Reserve
        && r.State == TrainState.InDepot && !r.InWorkshop
        && !r.Covering.IsValid && !r.Line.IsValid && r.Locomotives > 0 && r.Failure == FailureKind.None
        && !r.MaintenanceDepot.IsValid;

    /// <summary>Derailment: the load aboard is lost, the track under the train is closed, the towns along its line grow dissatisfied.</summary>
    private static void Derail(WorldContext ctx, Train t)
    {
        var w = ctx.World;
        var failure = w.Data.Maintenance.Failure;
        var net = w.Network;
        foreach (var load in t.Cargo)
        {
            if (load.Kind != PacketKind.Freight) continue;
            w.Goods.Decayed[load.Good] += load.Units;                    // what was carried is lost
            if (!load.AwaitingConsumer && load.Destination.IsValid)      // the destination no longer expects it
            {
                var dest = net.Stations[load.Destination.Value];
                dest.Incoming[load.Good] = Math.Max(0, dest.Incoming[load.Good] - load.Units);
            }
        }
        t.Cargo.Clear();
        foreach (var id in t.Vehicles) { var v = w.Vehicles[id.Value]; v.Load = 0; v.Good = -1; v.Pax = 0; }
        if (!t.AtNode.IsValid && t.RouteIndex < t.Route.Count)           // between nodes: the edge under the train is closed
            net.Edges[t.Route[t.RouteIndex].Edge.Value].DamagedUntilDay = ctx.Day + failure.DerailmentTrackDays;
        if (t.Line.IsValid)                                              // the towns along the line suffer dissatisfaction
        {
            // Towns served by several stops of the line are hit once per derailment, and
            // dissatisfaction is capped at 1.
            var hit = new List<int>();
            foreach (var stop in w.Lines[t.Line.Value].Stops)
                foreach (var tid in net.Stations[stop.Station.Value].Towns)
                    if (!hit.Contains(tid.Value)) { hit.Add(tid.Value); w.Towns[tid.Value].WorkDissatisfaction = Math.Min(1, w.Towns[tid.Value].WorkDissatisfaction + failure.DerailmentSatisfaction); }
        }
        w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Critical,
            $"Deragliamento di {t.Name}: carico perso, veicoli da ricostruire, binario chiuso per {failure.DerailmentTrackDays} giorni",
            EntityKind.Train, t.Id.Value, t.Owner));
    }

    /// <summary>Help has arrived: the train is towed towards the nearest depot that can do the repair.</summary>
    public static void OnRescued(WorldContext ctx, Train t)
    {
        var w = ctx.World;
        // Towed is set before UpdateSpeed so the rescue speed cap applies straight away.
        t.RescueTick = -1; t.Towed = true;
        UpdateSpeed(w, t);               // low speed while towed
        // Anything short of catastrophic is repaired as major.
        int iv = RepairIndex(w, t.Failure == FailureKind.Catastrophic ? FailureKind.Catastrophic : FailureKind.Major);
        int parts = Fleet.PartsFor(w, t, w.Data.Maintenance.Interventions[iv]);
        // If no reachable depot has the parts, any reachable depot is taken and the job waits
        // there for them.
        var depot = BestDepot(w, t, parts, requireParts: true) ?? BestDepot(w, t, 0, requireParts: false);
        if (depot != null) { t.MaintenanceDepot = depot.Id; t.PlannedIntervention = iv; }
        w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Info,
            depot == null ? "Soccorso arrivato: " + t.Name + " senza un deposito raggiungibile" : "Soccorso arrivato: " + t.Name + " rimorchiato verso " + depot.Name, EntityKind.Train, t.Id.Value, t.Owner));
    }

    // ---------------------------------------------------------------- the planner

    /// <summary>
    /// Booking rules: a failed train is booked for its repair at once, at a depot with the parts if one can be reached, otherwise at any
    /// depot unless the failure is minor; a healthy train on a line is booked when its next intervention is due, with an inspection
    /// first when that cannot be booked and the inspection is due as well.
    /// </summary>
    private static void Plan(WorldContext ctx, Train t)
    {
        var w = ctx.World;
        var file = w.Data.Maintenance;
        if (t.InWorkshop || t.State == TrainState.Broken) return;
        if (t.MaintenanceDepot.IsValid)
        {
            if (w.Network.IsAlive(w.Network.Depots[t.MaintenanceDepot.Value])) return;      // the booking stands
            CancelBooking(t);                                   // its depot is gone
        }
        if (t.Failure != FailureKind.None)
        {
            int iv = RepairIndex(w, t.Failure);
            int parts = Fleet.PartsFor(w, t, file.Interventions[iv]);
            // A minor failure with no depot holding the parts falls through to the regular due
            // check below.
            if (Book(ctx, t, iv, parts, requireParts: true)) return;    // the nearest depot with the spare parts
            if (t.Failure != FailureKind.Minor)
                { Book(ctx, t, iv, parts, requireParts: false); return; }  // nowhere has them: queue anyway, the workshop waits
        }
        if (!t.Line.IsValid) return;
        var due = Fleet.Next(w, t);
        if (due.Days > 0 || due.Intervention < 0) return;
        var iv2 = file.Interventions[due.Intervention];
        if (Book(ctx, t, due.Intervention, Fleet.PartsFor(w, t, iv2), requireParts: true)) return;
        // The inspection needs no parts, so requireParts has no effect on it.
        if (iv2.Effect != InterventionEffect.Inspection && Fleet.Dues(w, t).Inspection <= 0)
            Book(ctx, t, file.InterventionIndex("inspection"), 0, requireParts: true);   // inspection first
    }

    /// <summary>Books the train at the best depot for the intervention; a train already idle at that depot enters its queue at once. False when no depot qualifies.</summary>
    public static bool Book(WorldContext ctx, Train t, int intervention, int parts, bool requireParts)
    {
        var w = ctx.World;
        var depot = BestDepot(w, t, parts, requireParts);
        if (depot == null) return false;                        // no depot can do it: the train waits
        t.MaintenanceDepot = depot.Id;
        t.PlannedIntervention = intervention;
        if (t.State == TrainState.InDepot && t.AtNode == depot.Node) Enqueue(w, t, depot);  // on the spot, straight into the queue
        return true;
    }

    /// <summary>Drops the train's depot booking, and its trip to that depot if it was on its way.</summary>
    public static void CancelBooking(Train t)
    {
        // This must run before MaintenanceDepot is cleared. A trip to some other depot, such as a
        // reserve going home, is left alone.
        if (t.GoingToDepot == t.MaintenanceDepot) t.GoingToDepot = DepotId.None;
        t.MaintenanceDepot = DepotId.None;
        t.PlannedIntervention = -1;
    }

    /// <summary>
    /// Nearest reachable depot of the owner by travel time at the train's top speed plus the expected queue (backlog spread over its
    /// stalls), with the intervention's parts as a constraint when required; null when none qualifies.
    /// </summary>
    public static Depot BestDepot(World w, Train t, int parts, bool requireParts)
    {
        var net = w.Network;
        var pos = Fleet.Position(w, t);
        double speed = Math.Max(1, t.TopSpeedKmh);
        int n = net.Depots.Count;
        // Both buffers are replaced together, so they always have the same length, which may
        // exceed the depot count. DepotLoads clears only the first n entries.
        if (_backlog == null || _backlog.Length < n) { _backlog = new double[Math.Max(n, 16)]; _reserved = new int[_backlog.Length]; }
        // The train itself is excluded, so its own booking does not add to the queue or claim the
        // parts it is being placed for.
        DepotLoads(w, t, _backlog, _reserved);
        var cand = _candidates ?? (_candidates = new());
        cand.Clear();
        foreach (var d in net.Depots)
        {
            if (d.Owner != t.Owner || !net.IsAlive(d)) continue;
            if (requireParts && parts > 0 && d.SpareParts - _reserved[d.Id.Value] < parts) continue;  // not enough unreserved parts
            // Distance is in metres, so it becomes hours at top speed and then minutes. Example:
            // 120 km at 80 km/h is 90 minutes before conversion to days.
            double travel = w.Calendar.TrainMinutesToDays(Vec2.Distance(pos, d.Position) / 1000.0 / speed * 60.0);
            // Example: 6 backlog days over 3 stalls add 2 days. Max(1) keeps a depot with no
            // stalls from dividing by zero.
            double queue = _backlog[d.Id.Value] / Math.Max(1, d.Stalls);
            cand.Add((travel + queue, d));
        }
        // Ties on the score fall back to the depot id, so the choice does not depend on list
        // order.
        cand.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Depot.Id.Value.CompareTo(b.Depot.Id.Value));
        var from = ReferenceNode(w, t);
        var route = _scratchRoute ?? (_scratchRoute = new());
        foreach (var c in cand)
        {
            var d = c.Depot;
            // With no reference node, the best-scored depot is returned without a path check.
            if (!from.IsValid || from == d.Node) return d;      // already on the spot
            // Candidates are tried in score order and the first reachable one wins, so path
            // searches stop as soon as one succeeds.
            if (w.Pathfinder.FindPath(net, t.Owner, from, EdgeId.None, d.Node, t.MaxSpeedKmh,
                                   t.NeedsElectrification, w.Data.Construction.Operations.MaxTurnDeg, route)) return d;
        }
        return null;
    }

    /// <summary>Work per depot in days: the remaining days of its jobs plus the interventions other trains have booked there; <paramref name="reserved"/> gets the parts claimed by jobs not yet started and by those bookings.</summary>
    public static void DepotLoads(World w, Train except, double[] backlog, int[] reserved)
    {
        var net = w.Network;
        var file = w.Data.Maintenance;
        Array.Clear(backlog, 0, net.Depots.Count);
        Array.Clear(reserved, 0, net.Depots.Count);
        foreach (var depot in net.Depots)
            foreach (var j in depot.Jobs)
            {
                // Remaining days are floored at zero so an overrun job does not reduce the
                // backlog.
                backlog[depot.Id.Value] += Math.Max(0, j.Days - j.Progress);
                // Started jobs have already taken their parts out of SpareParts, so only jobs not
                // yet started count as reserved.
                if (!j.Started) reserved[depot.Id.Value] += j.Parts;
            }
        foreach (var other in w.Trains)
        {
            if (ReferenceEquals(other, except) || other.Removed) continue;
            // a train in the workshop already counts through its job
            if (other.InWorkshop) continue;
            if (other.MaintenanceDepot.IsValid && other.PlannedIntervention >= 0)
            {
                var iv = file.Interventions[other.PlannedIntervention];
                backlog[other.MaintenanceDepot.Value] += iv.Days;
                reserved[other.MaintenanceDepot.Value] += Fleet.PartsFor(w, other, iv);
            }
        }
    }

    /// <summary>The node the train stands at, or the end of its residual route; <see cref="NodeId.None"/> when there is no route.</summary>
    private static NodeId ReferenceNode(World w, Train t)
    {
        if (t.AtNode.IsValid) return t.AtNode;
        if (t.Route.Count == 0) return NodeId.None;
        var last = t.Route[^1];
        var e = w.Network.Edges[last.Edge.Value];
        // The end node of the last step depends on its direction of travel along the edge.
        return last.Forward ? e.B : e.A;
    }

    /// <summary>Puts the train into the depot's queue for its planned intervention.</summary>
    private static void Enqueue(World w, Train t, Depot d)
    {
        // Requires PlannedIntervention to be 0 or more.
        var iv = w.Data.Maintenance.Interventions[t.PlannedIntervention];
        d.Jobs.Add(new WorkshopJob
        {
            Train = t.Id,
            Intervention = t.PlannedIntervention,
            QueuedDay = w.Clock.Day,
            Days = iv.Days,
            Parts = Fleet.PartsFor(w, t, iv),
        });
        t.InWorkshop = true;
        t.GoingToDepot = DepotId.None;
    }

    /// <summary>Effective rate of a depot's work: staff below full slow the work down, linearly to the configured factor at half staff.</summary>
    public static double WorkRate(World w, Depot d)
    {
        double slow = w.Data.Maintenance.Depots.SlowdownAtHalfStaff;
        // Example: with a factor of 2 at half staff, StaffRatio 0.5 gives a rate of 0.5 and
        // StaffRatio 1 gives 1. A ratio above 1 makes the rate exceed 1.
        return 1.0 / (1.0 + (slow - 1.0) * (1.0 - d.StaffRatio) / 0.5);
    }

    /// <summary>
    /// A day of work at the depot: jobs in queue order take a free stall and advance at the depot's rate; a job whose spare parts are
    /// missing keeps its stall and waits, and the owner is warned once until the parts arrive.
    /// </summary>
    private static void Workshop(WorldContext ctx, Depot d)
    {
        var w = ctx.World;
        double rate = WorkRate(w, d);
        int free = d.Stalls;
        foreach (var j in d.Jobs) if (j.InStall) free--;
        bool blocked = false;
        for (int i = 0; i < d.Jobs.Count; i++)
        {
            var job = d.Jobs[i];
            var t = w.Trains[job.Train.Value];
            // The job is removed and the index stepped back so the next job is not skipped; its
            // stall goes back to the free count.
            if (t.Removed || !t.InWorkshop)             // gone from the workshop: the stall is free
            {
                if (job.InStall) free++;
                d.Jobs.RemoveAt(i--);
                continue;
            }
            if (!job.InStall)
            {
                // The loop continues rather than breaking: jobs already in a stall further down
                // the queue must still progress.
                if (free <= 0) continue;                // no more than the stalls allow
                job.InStall = true;
                free--;
            }
            if (!job.Started)
            {
                // The job keeps its stall while it waits for parts. A later job that needs fewer
                // parts can still start, and the blocked flag only drives the depot warning.
                if (d.SpareParts < job.Parts) { blocked = true; continue; }   // waits for the spare parts
                // Start subtracts the parts at once, so stock goes to jobs in queue order within
                // the day.
                Start(ctx, d, job, t, rate);
            }
            job.Progress += rate;
            // The epsilon absorbs rounding from adding a fractional rate day after day, such as
            // ten steps of 0.1 toward 1.0. The freed stall can be taken by a later job on the same
            // day.
            if (job.Progress + 1e-9 >= job.Days) { Complete(ctx, d, job, t); d.Jobs.RemoveAt(i--); free++; }
        }
        // One warning per blocked spell; the flag resets only on a day with no blocked job.
        if (blocked && !d.PartsAlerted)
        {
            d.PartsAlerted = true;
            string msg = d.Name + ": ricambi esauriti, interventi in attesa";
            w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Warning, msg,
                EntityKind.Depot, d.Id.Value, d.Owner));
            w.Alerts.Add(new FleetAlert(d.Owner, TrainId.None, d.Id, "spare_parts", d.SpareParts, 0, msg));
        }
        else if (!blocked) d.PartsAlerted = false;
    }

    /// <summary>The spare parts are consumed and the work paid for when it starts; a long job has a reserve locomotive cover the train's line.</summary>
    private static void Start(WorldContext ctx, Depot d, WorkshopJob job, Train t, double rate)
    {
        var w = ctx.World;
        var file = w.Data.Maintenance;
        var def = file.Interventions[job.Intervention];
        // Parts leave stock here, which is why DepotLoads stops reserving them once a job has
        // started.
        d.SpareParts -= job.Parts;
        w.Goods.Consumed[w.Data.SparePartsGood] += job.Parts;
        var cost = Fleet.CostOf(w, t, def, Fleet.PolicyOf(w, t));
        // Only a positive cost is transferred, but the cost is recorded either way.
        if (cost.IsPositive) w.Money.Transfer(Account.Of(t.Owner), Account.External, cost, LedgerEntry.FleetMaintenance);
        job.CostCents = cost.Cents;
        job.Started = true;
        t.MaintenanceThisYear += cost.Cents;
        // The rate is fixed at start. Example: 6 days at rate 0.5 is 12 expected days, compared
        // with ReserveMinDays.
        if (job.Days / rate >= file.Planner.ReserveMinDays) Cover(ctx, t, d);
    }

    /// <summary>Completion of the work: the intervention is applied and the train leaves the workshop.</summary>
    private static void Complete(WorldContext ctx, Depot d, WorkshopJob job, Train t)
    {
        var w = ctx.World;
        var file = w.Data.Maintenance;
        var def = file.Interventions[job.Intervention];
        Fleet.Apply(w, t, def, Fleet.PolicyOf(w, t));
        bool announce = def.Effect is InterventionEffect.Overhaul or InterventionEffect.Replace;
        // An inspection leaves a recorded failure in place.
        if (def.Effect != InterventionEffect.Inspection)
        {
            t.Failure = FailureKind.None;
            t.FailedVehicle = VehicleId.None;
            t.FailedComponent = -1;
        }
        t.History.Add(new MaintenanceRecord(ctx.Day, job.Intervention, job.CostCents, d.Id, job.Parts));
        while (t.History.Count > file.Planner.HistoryLength) t.History.RemoveAt(0);
        t.InWorkshop = false;
        t.MaintenanceDepot = DepotId.None;
        t.PlannedIntervention = -1;
        // The level is reset to the present condition so later declines alert again.
        t.AlertLevel = AlertLevelOf(w, Fleet.TrainCondition(w, t));
        // Towed is cleared before UpdateSpeed so the rescue cap is lifted.
        t.Towed = false;
        UpdateSpeed(w, t);
        if (t.CoveredBy.IsValid) Uncover(w, t);   // the line gets its train back
        if (announce)
            w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Info,
                $"{t.Name}: {def.NameIt.ToLowerInvariant()} completata a {d.Name}", EntityKind.Train, t.Id.Value, t.Owner));
    }

    // ---------------------------------------------------------------- covering a train out of traffic

    /// <summary>Has the free reserve locomotive nearest to the depot take over the line of a train in the workshop.</summary>
    private static void Cover(WorldContext ctx, Train t, Depot d)
    {
        var w = ctx.World;
        if (!t.Line.IsValid || t.CoveredBy.IsValid) return;
        Train? spare = null;
        double best = double.MaxValue;
        foreach (var r in w.Trains)
        {
            if (!IsFreeReserve(t.Owner, r)) continue;
            double dist = Vec2.Distance(Fleet.Position(w, r), d.Position);
            if (dist < best) { best = dist; spare = r; }
        }
        if (spare == null) return;
        // The reserve picks up the line at the stop the covered train had reached.
        spare.Line = t.Line; spare.StopIndex = t.StopIndex; spare.Covering = t.Id;
        spare.GoingToDepot = DepotId.None;
        t.CoveredBy = spare.Id;
        w.LineGraphs.Touch();
        w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Info,
            $"{spare.Name} (riserva) copre {w.Lines[t.Line.Value].Name} durante l'intervento di {t.Name}",
            EntityKind.Train, spare.Id.Value, t.Owner));
    }

    /// <summary>Ends the cover of a train: the reserve leaves the line and heads back to its home depot.</summary>
    public static void Uncover(World w, Train t)
    {
        var r = w.Trains[t.CoveredBy.Value];
        t.CoveredBy = TrainId.None;
        // CoveredBy is already cleared, so the link is dropped even when the reserve no longer
        // covers this train.
        if (r.Covering != t.Id) return;
        r.Covering = TrainId.None;
        r.Line = LineId.None;
        if (r.HomeDepot.IsValid && w.Network.IsAlive(w.Network.Depots[r.HomeDepot.Value])
            && w.Network.Depots[r.HomeDepot.Value].Node != r.AtNode)
            r.GoingToDepot = r.HomeDepot;
        if (r.State == TrainState.NoRoute) r.State = TrainState.Waiting;
        w.LineGraphs.Touch();
    }

    /// <summary>Warns when the weakest component of the train falls into a worse alert level.</summary>
    private static void Alert(WorldContext ctx, Train t)
    {
        var w = ctx.World;
        var file = w.Data.Maintenance;
        var (v, comp, condition) = Fleet.Weakest(w, t);
        if (v == null) return;
        int level = AlertLevelOf(w, condition);
        // Levels fall only when a job completes.
        if (level <= t.AlertLevel) return;                          // only upward changes
        t.AlertLevel = level;
        var cd = Fleet.ComponentsOf(w.Data, v.Def)[comp];
        var next = Fleet.Next(w, t);
        string planned = t.MaintenanceDepot.IsValid && t.PlannedIntervention >= 0
            ? file.Interventions[t.PlannedIntervention].NameIt.ToLowerInvariant() + " prenotata a " + w.Network.Depots[t.MaintenanceDepot.Value].Name
            : next.Days > 0 ? $"{file.Interventions[next.Intervention].NameIt.ToLowerInvariant()} entro {Math.Ceiling(next.Days):F0} giorni"
            : "nessun deposito con ricambi disponibili";
        string msg = $"{t.Name}: {cd.NameIt.ToLowerInvariant()} al {condition:F0} %, {planned}";
        w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance,
            level == 2 ? EventSeverity.Critical : EventSeverity.Warning,
            msg, EntityKind.Train, t.Id.Value, t.Owner));
        w.Alerts.Add(new FleetAlert(t.Owner, t.Id, t.MaintenanceDepot, cd.Id, condition,
                                    (int)Math.Ceiling(Math.Max(0, next.Days)), msg));
    }

    private static int AlertLevelOf(World w, double condition)
    {
        var p = w.Data.Maintenance.Planner;
        // 2 is critical, 1 is alert, and 0 needs no warning.
        return condition < p.CriticalCondition ? 2 : condition < p.AlertCondition ? 1 : 0;
    }

    // ---------------------------------------------------------------- years

    private static void RollYear(World w)
    {
        foreach (var t in w.Trains)
        {
            t.MaintenanceLastYear = t.MaintenanceThisYear;
            t.MaintenanceThisYear = 0;
            t.FailuresThisYear = 0;
            t.RevenueLastYear = t.RevenueThisYear;
            t.RevenueThisYear = 0;
            t.KmThisYear = 0;
        }
    }
}
