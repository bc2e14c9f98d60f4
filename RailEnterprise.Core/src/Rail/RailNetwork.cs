/*
 * Holds the rail network as flat lists in which each node's or edge's id equals its index, and
 * every change bumps Version. Each edge keeps parallel per-sample arrays (arc length, coordinates,
 * heights, kinds, speed limits). SplitEdge cuts those arrays at one sample and rewires the node
 * links. A grid of edge samples in 1 km cells is rebuilt lazily when Version changes. FindAttach
 * and the nested obstacle query use it to snap points onto track and to find where a proposed
 * segment crosses existing edges.
 */
using System.Runtime.CompilerServices;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

/// <summary>Rete ferroviaria: nodi, archi, stazioni, depositi e progetti di costruzione.</summary>
public sealed class RailNetwork
{
    /// <summary>
    /// Cell side in metres; Key and Nearby both divide by it, so the two must use the same value.
    /// </summary>
    private const double GridCellM = 1000;
    /// <summary>
    /// Maps a packed cell key to the (edge index, sample index) pairs whose sample point lies in
    /// that cell; it stays null until the first EnsureGrid call.
    /// </summary>
    private Dictionary<long, List<(int Edge, int Sample)>>? _grid;
    /// <summary>
    /// Starts at -1 so it can never equal Version, which starts at 0 and only increases; the first
    /// query therefore always builds the grid.
    /// </summary>
    private int _gridVersion = -1;

    public List<TrackNode> Nodes { get; } = [];
    public List<TrackEdge> Edges { get; } = [];
    public List<Station> Stations { get; } = [];
    public List<Depot> Depots { get; } = [];
    public List<ConstructionProject> Projects { get; } = [];
    public int NextProject { get; set; }
    /// <summary>Incrementata ad ogni modifica della rete.</summary>
    public int Version { get; private set; }
    public void Touch() => Version++;
    /// <summary>
    /// A station counts as alive only while its node index is in range and that node still names
    /// this station's id, so clearing the link on the node is enough to retire it.
    /// </summary>
    public bool IsAlive(Station s) => s.Node.IsValid && s.Node.Value < Nodes.Count && Nodes[s.Node.Value].Station == s.Id;
    public bool IsAlive(Depot d) => d.Node.IsValid && d.Node.Value < Nodes.Count && Nodes[d.Node.Value].Depot == d.Id;

    public TrackNode AddNode(Vec2 position, double heightM, CompanyId owner)
    {
        // The id is taken from the current count, so ids stay equal to list indices as long as
        // nodes are only appended.
        var node = new TrackNode { Id = new NodeId(Nodes.Count), Position = position, HeightM = heightM, Owner = owner };
        Nodes.Add(node);
        Touch();
        return node;
    }

    public TrackEdge AddEdge(NodeId a, NodeId b, CompanyId owner, TrackPlan plan, int trackClassIndex, long day)
    {
        int n = plan.Samples.Count;
        var edge = new TrackEdge
        {
            Id = new EdgeId(Edges.Count),
            A = a,
            B = b,
            Owner = owner,
            TrackClass = trackClassIndex,
            DoubleTrack = plan.Request.DoubleTrack,
            Electrified = plan.Request.Electrified,
            S = plan.Samples.Select(s => s.S).ToArray(),
            X = plan.Samples.Select(s => s.Point.X).ToArray(),
            Y = plan.Samples.Select(s => s.Point.Y).ToArray(),
            H = plan.Samples.Select(s => s.TrackM).ToArray(),
            Ground = plan.Samples.Select(s => s.TerrainM).ToArray(),
            Kinds = plan.Samples.Select(s => s.Kind).ToArray(),
            SpeedLimitKmh = plan.Samples.Select(s => s.SpeedLimitKmh).ToArray(),
            BuiltDay = day, LastRenewalDay = day, LastInspectionDay = day,
            BuildCostCents = plan.TotalCost.Cents,
        };
        // Fewer than two samples cannot form a segment; the throw comes before any list is
        // changed, so a failed call leaves the network untouched.
        if (n < 2) throw new InvalidOperationException("Arco senza campioni");
        Edges.Add(edge);
        Nodes[a.Value].AddEdge(edge.Id);
        Nodes[b.Value].AddEdge(edge.Id);
        Touch();
        return edge;
    }

    /// <summary>Inserisce un vertice interno all'arco (collegamenti/diramazioni).</summary>
    public TrackNode SplitEdge(TrackEdge edge, int k)
    {
        // k must be an interior sample, because a cut at either end would leave one piece with a
        // single sample.
        if (k <= 0 || k >= edge.S.Length - 1) throw new ArgumentOutOfRangeException(nameof(k));
        var node = AddNode(new Vec2(edge.X[k], edge.Y[k]), edge.H[k], edge.Owner);
        // sk is the arc length at the cut; the second piece subtracts it so its S starts at 0,
        // e.g. S = [0, 400, 900] cut at k = 1 gives [0, 400] and [0, 500].
        double sk = edge.S[k];
        // The second piece takes samples k to the end, so sample k is shared by both pieces as the
        // new node.
        var second = new TrackEdge
        {
            Id = new EdgeId(Edges.Count),
            A = node.Id,
            B = edge.B,
            Owner = edge.Owner,
            TrackClass = edge.TrackClass,
            DoubleTrack = edge.DoubleTrack,
            Electrified = edge.Electrified,
            State = edge.State,
            S = edge.S[k..].Select(s => s - sk).ToArray(),
            X = edge.X[k..],
            Y = edge.Y[k..],
            H = edge.H[k..],
            Ground = edge.Ground[k..],
            Kinds = edge.Kinds[k..],
            SpeedLimitKmh = edge.SpeedLimitKmh[k..],
            Condition = edge.Condition,
            StructureCondition = edge.StructureCondition,
            BuiltDay = edge.BuiltDay,
            LastRenewalDay = edge.LastRenewalDay,
            LastInspectionDay = edge.LastInspectionDay,
            BuildCostCents = (long)Math.Round(edge.BuildCostCents * (edge.Length - sk) / edge.Length),
            Project = edge.Project,
        };
        // If the edge belongs to a project that is not done, the new half is added to that
        // project's edge list as well.
        if (edge.Project >= 0 && edge.Project < Projects.Count && !Projects[edge.Project].Done)
            Projects[edge.Project].Edges.Add(second.Id);
        // Signals past the cut move to the second piece, shifted to its own arc length.
        foreach (double signal in edge.Signals.Where(s => s > sk)) second.Signals.Add(signal - sk);
        second.ResetBlocks();
        // il nodo B originale ora riferisce il secondo tratto
        var old = Nodes[edge.B.Value];
        // The original far node swaps its reference from the first piece to the second.
        old.Edges.Remove(edge.Id);
        old.AddEdge(second.Id);
        // conserva il costo totale per lunghezza
        edge.BuildCostCents -= second.BuildCostCents;
        // The truncation must come after the second piece has copied the tail, or the tail samples
        // would be lost.
        edge.B = node.Id;
        // k + 1 samples are kept so the first piece ends exactly on the new node.
        edge.S = edge.S[..(k + 1)];
        edge.X = edge.X[..(k + 1)];
        edge.Y = edge.Y[..(k + 1)];
        edge.H = edge.H[..(k + 1)];
        edge.Ground = edge.Ground[..(k + 1)];
        edge.Kinds = edge.Kinds[..(k + 1)];
        edge.SpeedLimitKmh = edge.SpeedLimitKmh[..(k + 1)];
        edge.Signals.RemoveAll(s => s >= sk);
        edge.ResetBlocks();
        // The second piece's id was Edges.Count before this Add, and AddNode does not touch Edges,
        // so the id matches its index.
        Edges.Add(second);
        node.AddEdge(edge.Id);
        node.AddEdge(second.Id);
        Touch();
        return node;
    }

    // -------------------------------------------------------------------- aggancio e snap

    public AttachPoint FindAttach(Vec2 p, CompanyId company, double snapM, double stationRadiusM)
    {
        // nodi terminali propri
        foreach (var st in Stations) if (st.Owner == company && IsAlive(st))
                if (Vec2.Distance(st.Position, p) <= stationRadiusM)
                    return new AttachPoint(st.Node, EdgeId.None, -1, Nodes[st.Node.Value].Position, Nodes[st.Node.Value].HeightM);
        // Own stations take priority over own depots, and both take priority over plain nodes; the
        // first match within the radius wins, in list order.
        foreach (var d in Depots) if (d.Owner == company && IsAlive(d))
                if (Vec2.Distance(d.Position, p) <= stationRadiusM)
                    return new AttachPoint(d.Node, EdgeId.None, -1, Nodes[d.Node.Value].Position, Nodes[d.Node.Value].HeightM);
        TrackNode? bestNode = null;
        // The search starts at snapM and uses <=, so a node exactly at snap distance qualifies,
        // and on equal distance the later node in the list wins.
        double bestD = snapM;
        foreach (var n in Nodes)
        {
            if (n.Removed || n.Owner != company) continue;
            double d = Vec2.Distance(n.Position, p);
            if (d <= bestD) { bestD = d; bestNode = n; }
        }
        if (bestNode != null) return new AttachPoint(bestNode.Id, EdgeId.None, -1, bestNode.Position, bestNode.HeightM);
        // nuova diramazione: arco entro il raggio di snap
        EnsureGrid();
        TrackEdge? bestEdge = null;
        int bestK = -1;
        double bestE = snapM;
        // The query pads the radius by 100 m; Nearby returns whole cells, so the distance test
        // below does the real filtering.
        foreach (var (ei, k) in Nearby(p, snapM + 100))
        {
            var e = Edges[ei];
            if (e.Owner != company || e.State is not (EdgeState.UnderConstruction or EdgeState.Active or EdgeState.Closed)) continue;
            // k is the start of a segment, and the last sample has no following segment.
            if (k >= e.S.Length - 1) continue;
            var a = new Vec2(e.X[k], e.Y[k]); var b = new Vec2(e.X[k + 1], e.Y[k + 1]);
            double t;
            double d = DistanceToSegment(p, a, b, out t);
            // The segment end closer in parameter t becomes the branch sample; it must be interior
            // so that SplitEdge will accept it.
            int primary = t < 0.5 ? k : k + 1;
            if (primary <= 0 || primary >= e.S.Length - 1) continue;
            // Equal distances go to the lower edge index, so the result does not depend on the
            // order in which the grid yields items.
            if (d < bestE || (d == bestE && (bestEdge == null || ei < bestEdge.Id.Value)))
            { bestE = d; bestEdge = e; bestK = primary; }
        }
        if (bestEdge != null)
            return new AttachPoint(NodeId.None, bestEdge.Id, bestK, new Vec2(bestEdge.X[bestK], bestEdge.Y[bestK]), bestEdge.H[bestK]);
        // With no match the raw point is returned, with NaN height meaning that no track height is
        // known.
        return new AttachPoint(NodeId.None, EdgeId.None, -1, p, double.NaN);
    }

    /// <summary>
    /// Projects p onto ab and clamps t to [0, 1]; a zero-length segment gives t = 0. Example: a =
    /// (0,0), b = (10,0), p = (4,3) gives t = 0.4 and distance 3.
    /// </summary>
    public static double DistanceToSegment(Vec2 p, Vec2 a, Vec2 b, out double t)
    {
        var ab = b - a;
        double len2 = ab.LengthSquared;
        t = len2 <= 0 ? 0 : Math.Clamp(Vec2.Dot(p - a, ab) / len2, 0, 1);
        return Vec2.Distance(p, a + ab * t);
    }

    // -------------------------------------------------------------------- blocchi

    public static bool IsFree(TrackEdge e) => e.LockCount == 0 && e.BlocksForward.All(b => b < 0) && e.BlocksBackward.All(b => b < 0);

    // -------------------------------------------------------------------- attraversamento

    /// <summary>Risolvitore degli ostacoli per un tracciato tra start ed end.</summary>
    public ITrackObstacles Obstacles(Vec2 start, Vec2 end, double ignoreRadiusM, double stationRadiusM)
        => new ObstacleQuery(this, start, end, ignoreRadiusM, stationRadiusM);

    /// <summary>
    /// Solves a + t·r = p + u·s with 2D cross products; near-parallel or collinear segments return
    /// false. Example: a = (0,0), b = (2,0), p = (1,-1), q = (1,1) give denom 4 and t = u = 0.5.
    /// </summary>
    public static bool SegmentIntersection(Vec2 a, Vec2 b, Vec2 p, Vec2 q, out double t, out double u)
    {
        var r = b - a;
        var s = q - p;
        double denom = Vec2.Cross(r, s);
        t = u = 0;
        if (Math.Abs(denom) < 1e-12) return false;
        var ap = p - a;
        t = Vec2.Cross(ap, s) / denom;
        u = Vec2.Cross(ap, r) / denom;
        return t >= 0 && t <= 1 && u >= 0 && u <= 1;
    }

    // -------------------------------------------------------------------- indice spaziale

    private void EnsureGrid()
    {
        // The whole index is rebuilt whenever Version has changed since the last build; demolished
        // edges are left out.
        if (_grid != null && _gridVersion == Version) return;
        _grid = new Dictionary<long, List<(int Edge, int Sample)>>();
        foreach (var edge in Edges)
        {
            if (edge.State == EdgeState.Demolished) continue;
            for (int i = 0; i < edge.S.Length; i++)
            {
                long key = Key(edge.X[i], edge.Y[i]);
                if (!_grid.TryGetValue(key, out var cell)) _grid[key] = cell = [];
                cell.Add((edge.Id.Value, i));
            }
        }
        _gridVersion = Version;
    }

    /// <summary>
    /// Cell x goes into the high 32 bits and cell y into the low 32 bits as unsigned, so a negative
    /// y does not sign-extend over x. Example: (2500, -300) gives cells (2, -1), i.e. (2 &lt;&lt;
    /// 32) ^ 0xFFFFFFFF.
    /// </summary>
    private static long Key(double x, double y)
        => ((long)Math.Floor(x / GridCellM) << 32) ^ (uint)(int)Math.Floor(y / GridCellM);

    /// <summary>
    /// Walks every cell of the square around p. Callers must run EnsureGrid first, since _grid is
    /// read without a null check.
    /// </summary>
    private IEnumerable<(int Edge, int Sample)> Nearby(Vec2 p, double radius)
    {
        int cx0 = (int)Math.Floor((p.X - radius) / GridCellM);
        int cx1 = (int)Math.Floor((p.X + radius) / GridCellM);
        int cy0 = (int)Math.Floor((p.Y - radius) / GridCellM);
        int cy1 = (int)Math.Floor((p.Y + radius) / GridCellM);
        for (int cy = cy0; cy <= cy1; cy++)
            for (int cx = cx0; cx <= cx1; cx++)
            {
                // This must match the packing in Key, or lookups would miss cells.
                long key = ((long)cx << 32) ^ (uint)cy;
                if (_grid!.TryGetValue(key, out var cell))
                    foreach (var item in cell) yield return item;
            }
    }

    private sealed class ObstacleQuery(RailNetwork net, Vec2 start, Vec2 end, double ignore, double r) : ITrackObstacles
    {
        public void FindCrossings(Vec2 a, Vec2 b, CompanyId company, List<TrackCrossing> results)
        {
            net.EnsureGrid();
            var seen = new HashSet<long>();
            // Searching around the midpoint with the full segment length plus one cell reaches
            // every sample near the segment.
            foreach (var (ei, k) in net.Nearby(Vec2.Lerp(a, b, 0.5), Vec2.Distance(a, b) + GridCellM))
            {
                var e = net.Edges[ei];
                if (e.State == EdgeState.Demolished || k >= e.S.Length - 1) continue;
                // The key packs the edge index and the segment index, so each existing segment is
                // tested only once.
                long key = ((long)ei << 32) | (uint)k;
                if (!seen.Add(key)) continue;
                var p = new Vec2(e.X[k], e.Y[k]); var q = new Vec2(e.X[k + 1], e.Y[k + 1]);
                if (!RailNetwork.SegmentIntersection(a, b, p, q, out double ta, out double u)) continue;
                var point = Vec2.Lerp(a, b, ta);
                // Crossings within the ignore radius of the route's start or end are skipped, so
                // joining existing track there is not counted as crossing it.
                if (Vec2.Distance(point, start) <= ignore || Vec2.Distance(point, end) <= ignore) continue;
                // Track height at the crossing is interpolated along the existing segment by u;
                // the flag marks track of another owner.
                results.Add(new TrackCrossing(ta, e.H[k] + (e.H[k + 1] - e.H[k]) * u, e.Owner != company));
            }
            // Sorted by position along a→b.
            results.Sort((x, y) => x.T.CompareTo(y.T));
        }
        public bool IsStationArea(Vec2 p, CompanyId company, out bool foreign)
        {
            foreign = false;
            foreach (var s in net.Stations)
            {
                if (!net.IsAlive(s) || Vec2.Distance(s.Position, p) > r) continue;
                // An own station near the route's start or end is treated as its terminus and
                // allowed; a foreign station there still blocks. Stations are checked before
                // depots.
                if ((Vec2.Distance(p, start) <= r || Vec2.Distance(p, end) <= r) && s.Owner == company) continue;
                foreign = s.Owner != company;
                return true;
            }
            foreach (var d in net.Depots)
            {
                if (!net.IsAlive(d) || Vec2.Distance(d.Position, p) > r) continue;
                if (d.Owner == company && (Vec2.Distance(p, start) <= r || Vec2.Distance(p, end) <= r)) continue;
                foreign = d.Owner != company;
                return true;
            }
            return false;
        }
    }
}
