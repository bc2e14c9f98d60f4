using System;
using System.Collections.Generic;
using System.Linq;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Simulation;

namespace RailEnterprise.Core.Rail;

/// <summary>
/// The lines of one company as a graph of station-to-station segments, with the cargo each line carries,
/// its cycle time and daily capacity, and a search for the fastest trips from a station.
/// </summary>
public sealed class LineGraph
{
    /// <summary>Cargo bits of the two passenger classes, above the bits of the goods.</summary>
    public const ulong WorkersCargo = 1UL << MaxGoods;
    /// <summary>
    /// Goods use bits 0 to 61 and these two classes take the top two bits. A good index of 62 or
    /// more would land on a passenger bit.
    /// </summary>
    public const ulong StaffCargo = 1UL << 63;
    /// <summary>
    /// Good indices must stay below this, because bits 62 and 63 belong to the passenger classes.
    /// </summary>
    public const int MaxGoods = 62;

    public static ulong GoodCargo(int good) => 1UL << good;
    public static ulong PaxCargo(PaxClass cls) => cls == PaxClass.Staff ? StaffCargo : WorkersCargo;

    /// <summary>The cargo bit of a packet: one bit per good, one per passenger class.</summary>
    public static ulong CargoOf(in Packet p) => p.Kind switch
    {
        PacketKind.Freight => GoodCargo(p.Good),
        PacketKind.Staff => StaffCargo,
        _ => WorkersCargo,
    };
    public CompanyId Company { get; }
    public int Version { get; }
    /// <summary>Cargo each line carries today: its trains' wagon goods by good index (bits 0..61) and its
    /// coaches' passenger classes, packed as in CargoOf.</summary>
    public Dictionary<int, ulong> Carries { get; } = new(); // line index to cargo bitmask
    /// <summary>Per line with a complete cycle: daily capacity of Workers and Staff seats and of freight units.</summary>
    public Dictionary<int, (double Workers, double Staff, double Freight)> DailyCapacity { get; } = new();
    /// <summary>The cycle length in minutes of each line whose legs all have a path.</summary>
    public Dictionary<int, double> CycleMinutes { get; } = new();
    private readonly Dictionary<int, List<Segment>> _out = new();
    /// <summary>
    /// Reach results keyed by origin station and cargo mask. The graph is not changed after
    /// construction, so cached entries stay valid for this instance.
    /// </summary>
    private readonly Dictionary<(int origin, ulong cargo), Dictionary<int, Connection>> _reach = new();
    private readonly double _transferMinutes;

    private readonly record struct Segment(int From, int To, LineId Line, double Minutes, ulong Carries);

    public LineGraph(World w, CompanyId company, int version)
    {
        Company = company;
        Version = version;
        var op = w.Data.Construction.Operations;
        var st = w.Data.Construction.Stations;
        // Changing lines costs two minimum dwells, for example a 3-minute dwell gives a 6-minute
        // transfer.
        _transferMinutes = st.MinDwellMinutes * 2;
        var net = w.Network;
        var route = new List<RouteStep>();
        foreach (var line in w.Lines)
        {
            if (line.Removed || line.Owner != company || line.Stops.Count < 2)
                continue;
            var lineTrains = w.Trains.Where(t => !t.Removed && t.Line == line.Id).ToList();
            // The slowest train sets the speed for every leg. A line with no trains uses the
            // default line speed.
            double legSpeed = lineTrains.Count > 0 ? lineTrains.Min(t => t.MaxSpeedKmh) : op.DefaultLineSpeedKmh;
            // If any train needs wires, the path search for the whole line is run as electric.
            bool electric = lineTrains.Any(t => t.NeedsElectrification);
            ulong carries = 0;
            foreach (var t in lineTrains)
                foreach (var v in t.Vehicles)
                {
                    var def = w.Vehicles[v.Value].Def;
                    if (def.Kind == VehicleKind.Coach)
                        carries |= PaxCargo(def.Class.GetValueOrDefault());
                    else if (def.Kind == VehicleKind.Wagon)
                        foreach (int g in def.GoodIndices)
                            carries |= GoodCargo(g);
                }
            Carries[line.Id.Value] = carries;
            // Dwell at every stop: the longest time any train needs to unload and reload its full capacity.
            double dwell = st.MinDwellMinutes;
            foreach (var t in lineTrains)
            {
                double cap = 0, perMin = 0;
                foreach (var v in t.Vehicles)
                {
                    var def = w.Vehicles[v.Value].Def;
                    if (def.Kind == VehicleKind.Coach) { cap += def.PaxCapacity.GetValueOrDefault(); perMin += st.PaxPerMinutePerCoach; }
                    else if (def.Kind == VehicleKind.Wagon) { cap += def.Capacity.GetValueOrDefault(); perMin += st.FreightUnitsPerMinutePerWagon; }
                }
                if (perMin > 0)
                    dwell = Math.Max(dwell, 2.0 * cap / perMin);
            }
            double cycle = 0;
            bool reachable = true;
            for (int i = 0; i < line.Stops.Count; i++)
            {
                var from = net.Stations[line.Stops[i].Station.Value];
                // The modulo wraps the last stop back to the first, so the cycle includes the
                // return leg.
                var to = net.Stations[line.Stops[(i + 1) % line.Stops.Count].Station.Value];
                // A repeated consecutive stop adds neither a segment nor time.
                if (from.Id == to.Id)
                    continue;
                // A leg with no path drops only the line's cycle and capacity. Segments from its
                // other legs are still added.
                if (!w.Pathfinder.FindPath(net, company, from.Node, EdgeId.None, to.Node, legSpeed, electric, op.MaxTurnDeg, route))
                { reachable = false; continue; }
                double sec = 0;
                foreach (var r in route)
                    sec += Pathfinder.EdgeTime(net.Edges[r.Edge.Value], legSpeed / 3.6);
                // For example, 600 s with a margin of 1.1 and a 2-minute dwell gives 10 × 1.1 + 2
                // = 13 minutes.
                double leg = sec / 60.0 * op.LineRunTimeMargin + dwell;
                cycle += leg;
                if (!_out.TryGetValue(from.Id.Value, out var outs))
                    _out[from.Id.Value] = outs = new();
                outs.Add(new Segment(from.Id.Value, to.Id.Value, line.Id, leg, carries));
            }
            // The cycle is zero when every stop is the same station.
            if (!reachable || cycle <= 0)
                continue;
            CycleMinutes[line.Id.Value] = cycle;
            // What this line can move in a day: its trains' capacity once per cycle the day allows.
            double departures = w.Calendar.TrainMinutesPerDay / cycle;
            double workers = 0, staff = 0, freight = 0;
            foreach (var t in lineTrains)
                foreach (var v in t.Vehicles)
                {
                    var veh = w.Vehicles[v.Value];
                    if (veh.Def.Kind == VehicleKind.Coach)
                    {
                        if (veh.Def.Class == PaxClass.Staff)
                            staff += veh.Def.PaxCapacity.GetValueOrDefault();
                        else
                            workers += veh.Def.PaxCapacity.GetValueOrDefault();
                    }
                    else if (veh.Def.Kind == VehicleKind.Wagon)
                        freight += veh.Def.Capacity.GetValueOrDefault();
                }
            DailyCapacity[line.Id.Value] = (workers * departures, staff * departures, freight * departures);
        }
        foreach (var outs in _out.Values)
            outs.Sort((x, y) => x.To != y.To ? x.To.CompareTo(y.To) : x.Line.Value.CompareTo(y.Line.Value));
    }

    /// <summary>All stations reachable from <paramref name="origin"/> lifting <paramref name="cargo"/>, each
    /// with its fastest trip. The origin itself is not included.</summary>
    public IReadOnlyDictionary<int, Connection> From(StationId origin, ulong cargo)
    {
        if (_reach.TryGetValue((origin.Value, cargo), out var cached))
            return cached;
        var result = new Dictionary<int, Connection>();
        // A state is a station plus the line arrived on, so the transfer penalty depends on the
        // line. Line -1 means the traveller has not boarded yet.
        var best = new Dictionary<(int node, int line), double>();
        var came = new Dictionary<(int node, int line), ((int node, int line) prev, Segment seg)>();
        var q = new PriorityQueue<(int, int), (double cost, int node, int line)>();
        best[(origin.Value, -1)] = 0;
        q.Enqueue((origin.Value, -1), (0, origin.Value, -1));
        while (q.TryDequeue(out var state, out var qc))
        {
            double cost = qc.cost;
            // Skips stale queue entries that were superseded by a cheaper arrival.
            if (best.TryGetValue(state, out double c) && c < cost)
                continue;
            // Costs are never negative, so the first time a station is popped gives its fastest
            // arrival over any line.
            if (state.Item1 != origin.Value && !result.ContainsKey(state.Item1))
                result[state.Item1] = BuildConnection(state, cost, came, origin.Value);
            if (!_out.TryGetValue(state.Item1, out var outs))
                continue;
            foreach (var seg in outs)
            {
                // A segment qualifies if it carries any requested bit. A cargo mask of 0 reaches
                // nothing.
                if ((seg.Carries & cargo) == 0)
                    continue;
                // Transfer time is charged only when the traveller is already aboard and switches
                // to another line.
                double arrive = cost + seg.Minutes + (state.Item2 >= 0 && state.Item2 != seg.Line.Value ? _transferMinutes : 0);
                var s2 = (seg.To, seg.Line.Value);
                if (best.TryGetValue(s2, out double old) && old <= arrive)
                    continue;
                best[s2] = arrive;
                came[s2] = (state, seg);
                q.Enqueue(s2, (arrive, seg.To, seg.Line.Value));
            }
        }
        // The same dictionary instance is returned on every later call with this origin and cargo.
        _reach[(origin.Value, cargo)] = result;
        return result;
    }

    private static Connection BuildConnection(
        (int, int) state, double cost, Dictionary<(int, int), ((int, int), Segment)> came, int origin)
    {
        var segs = new List<Segment>();
        var cur = state;
        // The walk stops at the origin state, which has no predecessor.
        while (came.TryGetValue(cur, out var prev))
        {
            segs.Add(prev.Item2);
            cur = prev.Item1;
        }
        segs.Reverse();
        // Merge consecutive same-line segments into hops.
        var hops = new List<Hop>();
        foreach (var s in segs)
        {
            // Consecutive segments of one line form a single hop, so Hops has one entry per line
            // ridden.
            if (hops.Count > 0 && hops[^1].Line == s.Line)
            {
                var h = hops[^1];
                hops[^1] = h with { To = new StationId(s.To), Minutes = h.Minutes + s.Minutes };
            }
            else
                hops.Add(new Hop(s.Line, new StationId(s.From), new StationId(s.To), s.Minutes));
        }
        return new Connection(new StationId(state.Item1), cost, hops.ToArray());
    }
}

/// <summary>The line graph, rebuilt lazily when the relevant version inputs change.</summary>
public sealed class LineGraphCache
{
    public int LinesVersion { get; private set; }
    /// <summary>Bumps the version so every cached graph is rebuilt on its next use.</summary>
    public void Touch() => LinesVersion++;
    public LineGraph For(World w, CompanyId company)
    {
        // For example, network version 2 and LinesVersion 5 give 2 × 100003 + 5 = 200011.
        int version = w.Network.Version * 100003 + LinesVersion;
        // Any change to either version causes a rebuild, and the rebuilt graph replaces the old
        // one.
        if (_graphs.TryGetValue(company.Value, out var g) && g.Version == version)
            return g;
        g = new LineGraph(w, company, version);
        _graphs[company.Value] = g;
        return g;
    }

    private readonly Dictionary<int, LineGraph> _graphs = new();
}
