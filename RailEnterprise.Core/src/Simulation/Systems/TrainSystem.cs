/*
 * Advances every train by one tick, choosing the work from its state: trains in a depot or without
 * a route plan a leg, loading trains dwell and depart, running trains move, and broken trains wait
 * for rescue. A moving train first reserves track ahead as its movement authority: signal blocks,
 * direction locks on single track and a free platform. It then takes its speed from traction,
 * resistance and braking limits and advances through its route steps. Each resource it holds
 * records the odometer reading where the train left it, and is released once a full train length
 * has passed that point. Settings are cached into fields at the start of Step, and the helpers
 * read them from there.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Moves every train along its route, integrates braking/traction, enforces
/// signal blocks, single-track locks and platform capacity (the deadlock mechanics).</summary>
public sealed class TrainSystem : ISimSystem
{
    /// <summary>
    /// Kind tags for HeldResource entries; Release switches on them, and HeldPlatform falls into
    /// its default branch.
    /// </summary>
    private const byte HeldBlock = 0, HeldPlatform = 1, HeldLock = 2;

    public string Name { get => "Trains"; }

    /// <summary>
    /// Per-tick copies of settings, refreshed at the top of every Step and read by Move,
    /// LookaheadCap and CutAtReversal; speeds are kept in m/s and _dt is seconds per tick.
    /// </summary>
    private double _dt, _brake, _g, _rolling, _aero, _adhesion, _stallSpeed, _stallSeconds;
    private double _margin, _maxTurn, _cosTurn, _gradeThreshold, _fastShare;
    private int _ticksPerDay;

    public void Step(WorldContext ctx)
    {
        var w = ctx.World;
        var ph = w.Data.Construction.Physics;
        _dt = w.Calendar.TrainSecondsPerTick; _brake = ph.BrakingMs2; _g = ph.Gravity;
        _rolling = ph.RollingResistance; _aero = ph.AeroCoefficient;
        // Effective adhesion is the product of both settings; the stall speed is converted from
        // km/h, so 5 km/h becomes about 1.39 m/s.
        _adhesion = ph.Adhesion * ph.AdhesionFactor; _stallSpeed = ph.StallSpeedKmh / 3.6;
        _stallSeconds = ph.StallSeconds;
        _margin = w.Data.Construction.Operations.LookaheadMarginM;
        _maxTurn = w.Data.Construction.Operations.MaxTurnDeg;
        _ticksPerDay = w.Calendar.TicksPerDay;
        // The cosine of the maximum turn is compared with direction dot products in CutAtReversal;
        // 60 degrees gives 0.5.
        _cosTurn = DMath.Cos(_maxTurn * System.Math.PI / 180);
        _gradeThreshold = w.Data.Maintenance.Wear.GradientThreshold;
        _fastShare = w.Data.Maintenance.Wear.HighSpeedThreshold;

        // Trains are handled in list order, so an earlier train wins a contested block or platform
        // within the same tick.
        foreach (var t in w.Trains)
        {
            if (t.Removed) continue;
            switch (t.State)
            {
                case TrainState.InDepot:
                    if (!WantsToLeaveDepot(w, t)) break;
                    TryPlanLeg(ctx, t);
                    break;
                case TrainState.Loading:
                    StationWork.Dwell(ctx, t);
                    // Dwell may itself change the state, so the train departs only if it is still
                    // Loading.
                    if (t.State == TrainState.Loading && StationWork.ReadyToDepart(ctx, t))
                    {
                        StationWork.Depart(ctx, t);
                        TryPlanLeg(ctx, t);
                    }
                    break;
                case TrainState.NoRoute:
                    // Retries once per day, staggered by id: with 100 ticks per day, train 7
                    // retries at ticks 93, 193 and so on, so stuck trains do not all replan on the
                    // same tick.
                    if ((ctx.Tick + t.Id.Value) % _ticksPerDay == 0) TryPlanLeg(ctx, t);
                    break;
                case TrainState.Waiting:
                case TrainState.Moving:
                case TrainState.Stalled:
                    Move(ctx, t);
                    break;
                case TrainState.Broken:
                    // A negative RescueTick means no rescue is scheduled yet.
                    if (t.RescueTick >= 0 && ctx.Tick >= t.RescueTick) Rescue(ctx, t);
                    break;
            }
        }
    }

    /// Whether an idle depot train should start serving: never pulls itself out of the shed
    /// or the workshop, and waits while units are still outside.
    private static bool WantsToLeaveDepot(World w, Train t)
    {
        if (t.InWorkshop) return false;
        // A maintenance booking takes precedence: the train leaves only if it is not already
        // standing on that depot's node.
        if (t.MaintenanceDepot.IsValid) return w.Network.Depots[t.MaintenanceDepot.Value].Node != t.AtNode;
        if (t.GoingToDepot.IsValid) return w.Network.Depots[t.GoingToDepot.Value].Node != t.AtNode;
        // Otherwise it leaves only when its line still exists and has at least one stop.
        return t.Line.IsValid && !w.Lines[t.Line.Value].Removed && w.Lines[t.Line.Value].Stops.Count > 0;
    }

    private void Rescue(WorldContext ctx, Train t)
    {
        FleetMaintenanceSystem.OnRescued(ctx, t);
        // The state is rebuilt from the state saved when the train failed.
        switch (t.StateBeforeFailure)
        {
            case TrainState.Loading:
                // Killed while serving a platform: resume there rather than bypassing the
                // timetable and boarding logic.
                t.State = TrainState.Loading; t.DwellTicks = 0;
                break;
            case TrainState.Waiting:
            case TrainState.Moving:
            case TrainState.Stalled:
                // Must not plan from AtNode unless the train is actually standing at a node;
                // a train between track sections keeps its route and waits.
                if (t.Route.Count > 0 && !t.AtNode.IsValid)
                {
                    // The route, the reservations and RouteIndex are kept, so Move continues from
                    // the current position once the state is Waiting again.
                    t.State = TrainState.Waiting; t.WaitingSinceTick = ctx.Tick; t.StallSeconds = 0;
                }
                else
                {
                    t.State = TrainState.Waiting;
                    TryPlanLeg(ctx, t);
                }
                break;
            default:
                // Any other earlier state plans a fresh leg from the current node.
                t.State = TrainState.Waiting; TryPlanLeg(ctx, t); break;
        }
    }

    /// <summary>Plans the leg towards the next target (current stop or home depot).
    /// Cuts the route at the first reversal so trains never reverse mid-edge.</summary>
    public void TryPlanLeg(WorldContext ctx, Train t)
    {
        var w = ctx.World; var net = w.Network;
        // Target priority is the depot trip, then the current line stop, then the home depot; a
        // maintenance booking becomes a depot trip unless the train is already in the workshop.
        if (t.MaintenanceDepot.IsValid && !t.InWorkshop && !t.GoingToDepot.IsValid) t.GoingToDepot = t.MaintenanceDepot;

        NodeId target;
        if (t.GoingToDepot.IsValid)
        {
            target = net.Depots[t.GoingToDepot.Value].Node;
        }
        else if (t.Line.IsValid && !w.Lines[t.Line.Value].Removed && w.Lines[t.Line.Value].Stops.Count > 0)
        {
            var line = w.Lines[t.Line.Value];
            // StopIndex wraps to the first stop when it points past the end of the stop list.
            if (t.StopIndex >= line.Stops.Count) t.StopIndex = 0;
            target = net.Stations[line.Stops[t.StopIndex].Station.Value].Node;
        }
        else if (t.HomeDepot.IsValid && net.Depots[t.HomeDepot.Value].Node != t.AtNode)
        {
            target = net.Depots[t.HomeDepot.Value].Node;
        }
        else
        {
            // With no target, the train becomes InDepot only if it stands on a depot node;
            // otherwise its state is left unchanged.
            if (t.AtNode.IsValid && net.Nodes[t.AtNode.Value].Depot.IsValid)
                t.State = TrainState.InDepot;
            return;
        }

        // Already at the target: the train arrives at once without moving.
        if (t.AtNode == target)
        {
            t.Route.Clear();
            Arrive(ctx, t, target);
            return;
        }
        // At a turning point the train may leave in any direction, so no incoming edge is passed;
        // elsewhere the edge it arrived on is handed to the pathfinder.
        var fromEdge = Pathfinder.IsTurningPoint(net, net.Nodes[t.AtNode.Value])
            ? EdgeId.None : t.ArrivedVia;
        if (!w.Pathfinder.FindPath(net, t.Owner, t.AtNode, fromEdge, target,
            t.MaxSpeedKmh, t.NeedsElectrification, _maxTurn, t.Route))
        {
            // An unreachable maintenance depot cancels the booking and plans again toward the
            // normal target.
            if (t.MaintenanceDepot.IsValid && t.GoingToDepot == t.MaintenanceDepot)
            {
                FleetMaintenanceSystem.CancelBooking(t);
                TryPlanLeg(ctx, t);
                return;
            }
            // The warning is raised only on the first failure, not on each daily retry while the
            // train stays NoRoute.
            if (t.State != TrainState.NoRoute)
                ctx.World.Events.Add(new GameEvent(ctx.Day, EventKind.Train, EventSeverity.Warning,
                    t.Name + ": nessun percorso verso la prossima fermata", EntityKind.Train, t.Id.Value, t.Owner));
            t.State = TrainState.NoRoute;
            return;
        }
        // The leg ends at the first sharp turn; arriving at that cut node triggers planning of the
        // rest through Arrive.
        CutAtReversal(net, t);
        // Unload rights vanish at the split point (LeftAt is the odometer, well behind it by now).
        for (int i = 0; i < t.Held.Count; i++)
        {
            var h = t.Held[i];
            if (h.Kind == HeldPlatform && double.IsNaN(h.LeftAt))
            {
                h.LeftAt = t.Odometer;
                t.Held[i] = h;
            }
        }
        // ReservedStep -1 means nothing is reserved, so the first TryReserveNext enters step 0.
        t.RouteIndex = 0; t.StepPos = 0; t.Speed = 0; t.ReservedStep = -1; t.ReservedBlock = -1; t.ArrivalPlatform = -1;
        t.State = TrainState.Waiting; t.WaitingSinceTick = ctx.Tick; t.WaitWarned = false;
        // Clearing AtNode marks the train as being on track; Rescue relies on this to decide
        // whether to replan.
        t.StallSeconds = 0; t.AtNode = NodeId.None;
    }

    /// Cuts the route where a train would have to go back along its own track: at the first
    /// node where the turn onto the next edge is sharper than the allowed turning angle.
    private void CutAtReversal(RailNetwork net, Train t)
    {
        for (int i = 0; i < t.Route.Count - 1; i++)
        {
            var a = t.Route[i]; var b = t.Route[i + 1];
            var edgeA = net.Edges[a.Edge.Value];
            // The node at the end of step i in its direction of travel.
            NodeId atNode = a.Forward ? edgeA.B : edgeA.A;
            // DirectionFrom points away from the node along the edge, so its negation is the
            // direction of travel arriving at the node.
            var dirFwd = -edgeA.DirectionFrom(atNode);
            var dirNext = net.Edges[b.Edge.Value].DirectionFrom(atNode);
            // Going straight on gives a dot product near 1 and passes; turning back gives one near
            // -1 and cuts. The negated test also cuts on NaN.
            if (!(Vec2.Dot(dirFwd, dirNext) >= _cosTurn))
            {
                // Steps 0 through i are kept.
                t.Route.RemoveRange(i + 1, t.Route.Count - i - 1);
                return;
            }
        }
    }

    private static NodeId TargetNode(World w, Train t)
    {
        var net = w.Network;
        if (t.GoingToDepot.IsValid) return net.Depots[t.GoingToDepot.Value].Node;
        if (t.Line.IsValid && !w.Lines[t.Line.Value].Removed && w.Lines[t.Line.Value].Stops.Count > 0)
        {
            var l = w.Lines[t.Line.Value];
            // Uses a modulo instead of resetting StopIndex, so the train is never changed here.
            return net.Stations[l.Stops[t.StopIndex % l.Stops.Count].Station.Value].Node;
        }
        return t.HomeDepot.IsValid ? net.Depots[t.HomeDepot.Value].Node : NodeId.None;
    }

    // ---------------------------------------------------------------------
    private void Move(WorldContext ctx, Train t)
    {
        var w = ctx.World; var net = w.Network;
        // A running train with an empty route drops to NoRoute.
        if (t.Route.Count == 0) { t.State = TrainState.NoRoute; return; }

        // Stopping distance v²/(2b), plus two ticks of travel, plus the margin: at 20 m/s with
        // b=0.5, dt=1 and a 50 m margin this gives 400+40+50=490 m. Authority is extended block by
        // block until it covers this distance or a reservation fails.
        double stopBy = t.Speed * t.Speed / (2 * _brake) + t.Speed * _dt * 2 + _margin;
        double ma = MaDistance(net, t);
        while (ma < stopBy && TryReserveNext(w, t)) ma = MaDistance(net, t);

        var stepRef = t.Route[t.RouteIndex];
        var edge = net.Edges[stepRef.Edge.Value];
        double condFactor = ConstructionSystem.ConditionFactor(w, edge);
        // The limit is the lowest of top speed, the track limit scaled by track condition, and the
        // speed that can still stop within the authority less 1 m: with ma=101 and b=0.5 that is
        // sqrt(100)=10 m/s.
        double limit = System.Math.Min(System.Math.Min(t.TopSpeedKmh,
            LimitAt(edge, stepRef.Forward, t.StepPos) * condFactor) / 3.6, System.Math.Sqrt(2 * _brake * System.Math.Max(0, ma - 1)));
        // Looks 500 m past the stopping distance for lower limits coming up.
        limit = System.Math.Min(limit, LookaheadCap(w, t, stopBy + 500));

        double cargoT = CargoMassT(w, t);
        double m = (t.EmptyMassT + cargoT) * 1000;
        // In the backward direction the grade is read at the mirrored position and its sign is
        // flipped.
        double gradeHere = stepRef.Forward ? edge.GradeAt(t.StepPos) : -edge.GradeAt(edge.Length - t.StepPos);
        double v = t.Speed;
        double resist = m * _g * (_rolling + gradeHere) + _aero * v * v * t.Cx;
        // Traction is the lowest of power divided by speed (speed floored at 1 m/s so it stays
        // finite at a standstill), the tractive effort cap and the adhesion limit on the
        // locomotive mass.
        double traction = System.Math.Min(System.Math.Min(t.PowerKw * 1000 / System.Math.Max(v, 1), t.TractiveKn * 1000),
                                   _adhesion * t.LocoMassT * 1000 * _g);
        double accel = (traction - resist) / m;

        double vNew;
        // Below the limit the train accelerates up to the limit, and accel may be negative; at or
        // above it, the train brakes at the fixed rate down to the limit.
        if (v < limit - 1e-3) vNew = System.Math.Min(limit, v + accel * _dt);
        else vNew = System.Math.Max(limit, v - _brake * _dt);
        if (vNew < 0) vNew = 0;

        // Stall time is counted only when the track would allow more than stall speed, so a train
        // held at a signal does not stall, and the train cannot accelerate.
        if (limit > _stallSpeed && vNew < _stallSpeed && accel <= 0)
        {
            t.StallSeconds += _dt;
            // The event fires only once, on entering Stalled.
            if (t.StallSeconds >= _stallSeconds && t.State != TrainState.Stalled)
            {
                t.State = TrainState.Stalled;
                w.Events.Add(new GameEvent(ctx.Day, EventKind.Train, EventSeverity.Critical,
                    $"{t.Name} non supera la salita del {System.Math.Abs(gradeHere) * 100:F1}%: aggiungi una locomotiva o cambia tracciato",
                    EntityKind.Train, t.Id.Value, t.Owner));
            }
        }
        else if (vNew > _stallSpeed)
        {
            t.StallSeconds = 0;
            // A train running again is not stalled any more, whatever the hill.
            if (t.State == TrainState.Stalled) t.State = TrainState.Moving;
        }

        // Trapezoidal distance for the tick; if it would overrun the authority, the train stops
        // exactly at its end.
        double dist = (v + vNew) / 2 * _dt;
        if (dist >= ma) { dist = System.Math.Max(0, ma); vNew = 0; }
        t.Speed = vNew;
        // Stalled persists until the speed climbs back above stall speed.
        if (t.State != TrainState.Stalled)
            t.State = (vNew > 0.01 || dist > 0.01) ? TrainState.Moving : TrainState.Waiting;

        // WaitingSinceTick holds the last tick spent moving; WaitWarned limits the long-wait
        // warning to one per wait and is cleared only by TryPlanLeg.
        if (t.State == TrainState.Moving) t.WaitingSinceTick = ctx.Tick;
        else if (!t.WaitWarned && ctx.Tick - t.WaitingSinceTick
                 > (long)w.Data.Construction.Operations.WaitWarningDays * _ticksPerDay)
        {
            t.WaitWarned = true;
            w.Events.Add(new GameEvent(ctx.Day, EventKind.Train, EventSeverity.Warning,
                $"{t.Name} è fermo da {w.Data.Construction.Operations.WaitWarningDays} giorni in attesa di via libera: possibile stallo della rete",
                EntityKind.Train, t.Id.Value, t.Owner));
        }

        // The starting speed v is passed on for the statistics and the wear.
        if (dist > 0) Advance(ctx, t, dist, v, cargoT);
        ReleaseBehind(net, t);
    }

    private void Advance(WorldContext ctx, Train t, double dist, double v, double cargoT)
    {
        var w = ctx.World; var net = w.Network;
        // One tick's distance may cross several route steps.
        while (dist > 1e-9)
        {
            var s = t.Route[t.RouteIndex];
            var e = net.Edges[s.Edge.Value];
            double toEnd = e.Length - t.StepPos;
            double d = System.Math.Min(dist, toEnd);
            double before = t.StepPos;
            t.StepPos += d; t.Odometer += d; t.KmThisYear += d / 1000; dist -= d;
            // Service statistics (gradient / speed / load) for the day.
            double gradeHere = System.Math.Abs(s.Forward ? e.GradeAt(before) : e.GradeAt(e.Length - before));
            double kmStep = d / 1000;
            t.DayKm += kmStep;
            if (gradeHere > _gradeThreshold) t.DayGradeKm += kmStep;
            // A kilometre counts as fast when the speed exceeds the configured share of the
            // train's maximum speed.
            if (v * 3.6 > _fastShare * t.MaxSpeedKmh) t.DayFastKm += kmStep;
            if (t.CapacityT > 0) t.DayLoadKm += kmStep * System.Math.Min(1, cargoT / t.CapacityT);
            // Track wear accumulates on every passing train (tonnes × gradient × speed).
            {
                // Wear scales with tonnes times the fraction of the edge covered, raised by grade
                // and by speed relative to the track class speed, which is floored at 1 m/s.
                double vRef = System.Math.Max(1, w.Data.Eras.TrackClasses[e.TrackClass].SpeedKmh / 3.6);
                var tw = w.Data.Construction.TrackWear;
                e.WearToday += (t.EmptyMassT + cargoT) * (d / e.Length)
                             * (1 + tw.GradientWeight * gradeHere)
                             * (1 + tw.SpeedWeight * v / vRef);
            }
            // Blocks passed completely in this sub-step get a leave mark; the end position is
            // clamped just below the length so the last block is marked separately below.
            int blkBefore = BlockOf(e, s.Forward, before);
            int blkAfter = BlockOf(e, s.Forward, System.Math.Min(t.StepPos, e.Length - 1e-6));
            for (int b = blkBefore; b < blkAfter; b++)
                MarkLeft(t, HeldBlock, e.Id.Value, b, s.Forward, t.Odometer);
            // Still inside the section: the tick's distance is used up.
            if (t.StepPos < e.Length - 1e-6) break;

            // Reached the end of the section.
            MarkLeft(t, HeldBlock, e.Id.Value, LastBlock(e), s.Forward, t.Odometer);
            MarkLeft(t, HeldLock, e.Id.Value, 0, s.Forward, t.Odometer);
            NodeId arrived = s.Forward ? e.B : e.A;
            // On the last step the train arrives; any distance left over is discarded.
            if (t.RouteIndex == t.Route.Count - 1)
            {
                Arrive(ctx, t, arrived);
                return;
            }
            var nodeHere = net.Nodes[arrived.Value];
            if (nodeHere.Station.IsValid || nodeHere.Depot.IsValid)
            {
                // Platforms match by station only, so the first unmarked platform of this station
                // is marked as left.
                if (nodeHere.Station.IsValid)
                    MarkLeft(t, HeldPlatform, nodeHere.Station.Value, -1, true, t.Odometer);
                // At a station or depot, resources already left are released a train length
                // early, except the platform of this station.
                for (int i = 0; i < t.Held.Count; i++)
                {
                    var h = t.Held[i];
                    if (double.IsNaN(h.LeftAt)) continue;
                    if (h.Kind == HeldPlatform && h.Id == nodeHere.Station.Value) continue;
                    // Pulling LeftAt back by the train length makes Odometer−LeftAt at least
                    // LengthM, so the ReleaseBehind call below frees these entries at once.
                    h.LeftAt -= t.LengthM;
                    t.Held[i] = h;
                }
                ReleaseBehind(net, t);
            }
            t.RouteIndex++;
            t.StepPos = 0;
        }
    }

    /// <summary>
    /// Marks the first still-held entry matching kind and id; blocks must also match index and
    /// direction, locks must match direction, and platforms match by station only.
    /// </summary>
    private static void MarkLeft(Train t, byte kind, int id, int index, bool forward, double odometer)
    {
        for (int i = 0; i < t.Held.Count; i++)
        {
            var h = t.Held[i];
            if (h.Kind != kind || h.Id != id || !double.IsNaN(h.LeftAt)) continue;
            if (kind == HeldBlock && (h.Index != index || h.Forward != forward)) continue;
            if (kind == HeldLock && h.Forward != forward) continue;
            h.LeftAt = odometer; t.Held[i] = h; return;
        }
    }

    /// <summary>
    /// Iterates backward so RemoveAt does not skip entries; an entry is released once the tail has
    /// cleared it, one train length past its leave point.
    /// </summary>
    private static void ReleaseBehind(RailNetwork net, Train t)
    {
        for (int i = t.Held.Count - 1; i >= 0; i--)
        {
            var h = t.Held[i];
            if (double.IsNaN(h.LeftAt)) continue;
            if (t.Odometer - h.LeftAt < t.LengthM) continue;
            Release(net, t, h);
            t.Held.RemoveAt(i);
        }
    }

    private static void Release(RailNetwork net, Train t, HeldResource h)
    {
        switch (h.Kind)
        {
            case HeldBlock:
            {
                var e = net.Edges[h.Id];
                var arr = h.Forward ? e.BlocksForward : e.BlocksBackward;
                // The block is cleared only if it is in range and still owned by this train.
                if (h.Index < arr.Length && arr[h.Index] == t.Id.Value) arr[h.Index] = -1;
                break;
            }
            case HeldLock:
            {
                var e = net.Edges[h.Id];
                // LockCount counts trains sharing the lock in one direction; the direction is
                // reset to -1 when the last of them leaves.
                if (e.LockCount > 0) e.LockCount--;
                if (e.LockCount == 0) e.LockDir = -1;
                break;
            }
            default:
            {
                var st = net.Stations[h.Id];
                // A negative Index frees every platform of the station that this train occupies.
                for (int i = 0; i < st.PlatformTrain.Length; i++)
                    if (st.PlatformTrain[i] == t.Id.Value && (h.Index < 0 || h.Index == i))
                        st.PlatformTrain[i] = -1;
                break;
            }
        }
    }

    /// <summary>Drops held track under an idle unit (scrapped or abandoned).</summary>
    public static void ReleaseAll(RailNetwork net, Train t)
    {
        foreach (var h in t.Held) Release(net, t, h);
        t.Held.Clear();
    }

    private void Arrive(WorldContext ctx, Train t, NodeId node)
    {
        var w = ctx.World; var net = w.Network;
        var n = net.Nodes[node.Value];
        // Credit for station platform occupancy is kept until the train stops — the platform
        // still physically holds this train until it fully stops.
        for (int i = 0; i < t.Held.Count; i++)
        {
            var h = t.Held[i];
            if (h.Kind == HeldPlatform && h.Id == n.Station.Value && n.Station.IsValid) continue;
            if (double.IsNaN(h.LeftAt)) h.LeftAt = t.Odometer;
            h.LeftAt -= t.LengthM;
            t.Held[i] = h;
        }
        ReleaseBehind(net, t);
        // The last edge is remembered so the next plan knows which way the train came in.
        if (t.Route.Count > 0) t.ArrivedVia = t.Route[t.Route.Count - 1].Edge;
        t.Route.Clear(); t.RouteIndex = 0; t.StepPos = 0; t.Speed = 0; t.AtNode = node;
        t.ReservedStep = -1; t.ReservedBlock = -1;

        // A depot ends the trip if it is the destination depot, or the home depot of a train
        // without a line; everything held, the platform included, is released.
        if (n.Depot.IsValid && (t.GoingToDepot == n.Depot || (!t.Line.IsValid && t.HomeDepot == n.Depot)))
        {
            ReleaseAll(net, t);
            t.State = TrainState.InDepot; t.GoingToDepot = DepotId.None;
            return;
        }
        if (n.Station.IsValid)
        {
            // The platform reserved for the arrival becomes the one the train stands at.
            t.Platform = t.ArrivalPlatform; t.ArrivalPlatform = -1;
            if (node != TargetNode(w, t))
            {
                // Not the target stop: plan onwards.
                t.State = TrainState.Waiting;
                TryPlanLeg(ctx, t);
                return;
            }
            // StationWork takes over the stop.
            StationWork.Arrive(ctx, t, net.Stations[n.Station.Value]);
            return;
        }
        // A plain node, such as a route cut at a reversal: the train plans onwards from here.
        t.State = TrainState.Waiting;
        TryPlanLeg(ctx, t);
    }

    private static double MaDistance(RailNetwork net, Train t)
    {
        // When nothing ahead is reserved the authority is 0, so the train must stop where it is.
        if (t.ReservedStep < t.RouteIndex) return 0;
        double d = 0;
        // Sums from the current position to the end of the reserved block: at 200 m on a 1000 m
        // edge, with block 0 of the next step ending at 300 m, the result is 800+300=1100.
        for (int i = t.RouteIndex; i <= t.ReservedStep; i++)
        {
            var s = t.Route[i]; var e = net.Edges[s.Edge.Value];
            double from = i == t.RouteIndex ? t.StepPos : 0;
            double to = i == t.ReservedStep ? BlockEnd(e, s.Forward, t.ReservedBlock) : e.Length;
            d += System.Math.Max(0, to - from);
        }
        return d;
    }

    private bool TryReserveNext(World w, Train t)
    {
        var net = w.Network;
        // Within the reserved edge, the authority grows by the next block; this fails if another
        // train owns that block.
        if (t.ReservedStep >= 0)
        {
            var s = t.Route[t.ReservedStep]; var e = net.Edges[s.Edge.Value];
            if (t.ReservedBlock < LastBlock(e))
            {
                var arr = s.Forward ? e.BlocksForward : e.BlocksBackward;
                int b = t.ReservedBlock + 1;
                if (arr[b] >= 0 && arr[b] != t.Id.Value) return false;
                arr[b] = t.Id.Value;
                t.Held.Add(new HeldResource { Kind = HeldBlock, Id = e.Id.Value, Index = b, Forward = s.Forward, LeftAt = double.NaN });
                t.ReservedBlock = b;
                return true;
            }
            // The whole route is already reserved.
            if (t.ReservedStep >= t.Route.Count - 1) return false;
        }
        // Otherwise the next step is entered; with ReservedStep -1 that is step 0.
        return EnterStep(w, t, t.ReservedStep + 1);
    }

    private bool EnterStep(World w, Train t, int s)
    {
        var net = w.Network;
        var step = t.Route[s];
        var e = net.Edges[step.Edge.Value];
        if (!e.IsUsable) return false;
        var first = step.Forward ? e.BlocksForward : e.BlocksBackward;
        // The first block in this direction must be free (-1) or already owned by this train.
        if (first[0] >= 0 && first[0] != t.Id.Value) return false;

        // Safe-point lookahead: on a single track the movement authority is extended up to
        // the next safe point (a station, a depot or the start of double track), and all the
        // single-track sections up to there are locked in this direction at once.
        int safeL = s;
        // On single track the stretch extends over the following single-track steps until a step
        // ends at a safe point.
        if (!e.DoubleTrack) while (safeL < t.Route.Count - 1 && !IsSafePoint(net, t, safeL)
                                   && !net.Edges[t.Route[safeL + 1].Edge.Value].DoubleTrack) safeL++;

        // Everything is checked before anything is taken, so a refusal leaves no partial locks.
        // Only a lock in the opposite direction conflicts, since same-direction trains share it
        // through LockCount.
        for (int i = s; i <= safeL; i++)
        {
            var le = net.Edges[t.Route[i].Edge.Value];
            if (le.DoubleTrack || HoldsLock(t, le.Id.Value)) continue;
            int dir = t.Route[i].Forward ? 0 : 1;
            if (!le.IsUsable || (le.LockDir >= 0 && le.LockDir != dir)) return false;
        }

        // Platform at the end of the reserved stretch.
        int plat = -1; StationId psid = StationId.None;
        var upTo = net.Nodes[(t.Route[safeL].Forward ? net.Edges[t.Route[safeL].Edge.Value].B
                                                     : net.Edges[t.Route[safeL].Edge.Value].A).Value];
        // A platform is needed when the stretch ends at a station and either the route ends there
        // or the train entered on single track; a platform already held is not taken twice.
        if (upTo.Station.IsValid && (safeL == t.Route.Count - 1 || !e.DoubleTrack) && !HoldsPlatform(t, upTo.Station.Value))
        {
            var st = net.Stations[upTo.Station.Value];
            // The first free platform (-1) is used; with none free, entry is refused.
            plat = System.Array.IndexOf(st.PlatformTrain, -1);
            if (plat < 0) return false;
            psid = st.Id;
        }

        for (int i = s; i <= safeL; i++)
        {
            var le = net.Edges[t.Route[i].Edge.Value];
            if (le.DoubleTrack || HoldsLock(t, le.Id.Value)) continue;
            int dir = t.Route[i].Forward ? 0 : 1;
            le.LockDir = dir; le.LockCount++;
            t.Held.Add(new HeldResource { Kind = HeldLock, Id = le.Id.Value, Forward = t.Route[i].Forward, LeftAt = double.NaN });
        }

        first[0] = t.Id.Value;
        t.Held.Add(new HeldResource { Kind = HeldBlock, Id = e.Id.Value, Index = 0, Forward = step.Forward, LeftAt = double.NaN });
        if (psid.IsValid)
        {
            var pst = net.Stations[psid.Value];
            pst.PlatformTrain[plat] = t.Id.Value;
            t.Held.Add(new HeldResource { Kind = HeldPlatform, Id = pst.Id.Value, Index = plat, Forward = true, LeftAt = double.NaN });
            // ArrivalPlatform is set only when this platform is at the route end; Arrive then
            // copies it to Platform.
            if (safeL == t.Route.Count - 1) t.ArrivalPlatform = plat;
        }
        // The authority now ends at block 0 of step s.
        t.ReservedStep = s; t.ReservedBlock = 0;
        return true;
    }

    private static bool IsSafePoint(RailNetwork net, Train t, int k)
    {
        // The end of the route always counts as a safe point.
        if (k >= t.Route.Count - 1) return true;
        var e = net.Edges[t.Route[k].Edge.Value];
        var node = net.Nodes[(t.Route[k].Forward ? e.B : e.A).Value];
        if (node.Station.IsValid || node.Depot.IsValid) return true;
        return net.Edges[t.Route[k + 1].Edge.Value].DoubleTrack;
    }

    private static bool HoldsLock(Train t, int edge)
    {
        // Only locks not yet left count as held, so a lock already being released is taken again
        // as a new entry.
        foreach (var h in t.Held) if (h.Kind == HeldLock && h.Id == edge && double.IsNaN(h.LeftAt)) return true;
        return false;
    }

    private static bool HoldsPlatform(Train t, int station)
    {
        foreach (var h in t.Held) if (h.Kind == HeldPlatform && h.Id == station && double.IsNaN(h.LeftAt)) return true;
        return false;
    }

    /// <summary>
    /// An edge with n signals has n+1 blocks, numbered 0 to n.
    /// </summary>
    public static int LastBlock(TrackEdge e) => e.Signals.Count;
    public static double BlockEnd(TrackEdge e, bool forward, int j)
    {
        int n = e.Signals.Count;
        if (j >= n) return e.Length;
        // Backward, the signals are mirrored from the far end in reverse order. For a 1000 m edge
        // with signals at 300 and 700, block ends are 300, 700, 1000 both forward and backward
        // (1000−700, 1000−300).
        return forward ? e.Signals[j] : e.Length - e.Signals[n - 1 - j];
    }
    public static int BlockOf(TrackEdge e, bool forward, double pos)
    {
        int j = 0;
        while (j < e.Signals.Count && pos >= BlockEnd(e, forward, j)) j++;
        return j;
    }

    /// <summary>
    /// Speed-limit samples are indexed by forward position, so a backward position is mirrored
    /// first.
    /// </summary>
    private static double LimitAt(TrackEdge e, bool forward, double pos)
        => e.SpeedLimitKmh[e.SampleIndex(forward ? pos : e.Length - pos)];

    private double LookaheadCap(World w, Train t, double horizon)
    {
        var net = w.Network;
        double result = double.MaxValue, acc = 0;
        // For each limit sample within the horizon, the highest current speed that can still brake
        // down to that limit over distance dd is sqrt(lim²+2b·dd): with lim=10, dd=100 and b=0.5
        // that is about 14.1 m/s. The lowest such speed wins.
        for (int i = t.RouteIndex; i < t.Route.Count && acc < horizon; i++)
        {
            var s = t.Route[i];
            var e = net.Edges[s.Edge.Value];
            double condFactor = ConstructionSystem.ConditionFactor(w, e);
            double pos0 = i == t.RouteIndex ? t.StepPos : 0;
            int n = e.S.Length;
            if (s.Forward)
            {
                for (int k = e.SampleIndex(pos0) + 1; k < n - 1; k++)
                {
                    double dd = acc + e.S[k] - pos0;
                    if (dd > horizon) break;
                    double lim = System.Math.Min(t.TopSpeedKmh, e.SpeedLimitKmh[k] * condFactor) / 3.6;
                    result = System.Math.Min(result, System.Math.Sqrt(lim * lim + 2 * _brake * System.Math.Max(0, dd)));
                }
            }
            else
            {
                double p0 = e.Length - pos0;
                // Backward, the limit of the segment ending at sample k is read from sample k-1.
                for (int k = e.SampleIndex(p0); k > 0; k--)
                {
                    double dd = acc + (p0 - e.S[k]);
                    if (dd > horizon) break;
                    double lim = System.Math.Min(t.TopSpeedKmh, e.SpeedLimitKmh[k - 1] * condFactor) / 3.6;
                    result = System.Math.Min(result, System.Math.Sqrt(lim * lim + 2 * _brake * System.Math.Max(0, dd)));
                }
            }
            acc += e.Length - pos0;
        }
        // If the route ends inside the horizon, the train must also be able to stop at the route
        // end.
        if (acc < horizon) result = System.Math.Min(result, System.Math.Sqrt(2 * _brake * System.Math.Max(0, acc)));
        return result;
    }

    /// <summary>Cargo and passenger mass of all vehicles of the train, in tonnes.</summary>
    private static double CargoMassT(World w, Train t)
    {
        double total = 0;
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            // Passenger mass is a fixed number of tonnes per passenger, taken from the physics
            // settings.
            total += v.Load + v.Pax * w.Data.Construction.Physics.PassengerMassT;
        }
        return total;
    }
}
