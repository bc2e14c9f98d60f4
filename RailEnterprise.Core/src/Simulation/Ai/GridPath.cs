/*
 * Find is the entry point. It rejects endpoints that lie in different land regions and refreshes
 * the mask of the company's own track when the company or the network changed. It then runs
 * Dijkstra over a box of cells, using buffers kept between calls, and walks the predecessor chain
 * back into a cell list. Finally it snaps the list's ends to the exact points and thins it with
 * Simplify and EnforceRadius. The water rule (a river class whose width fits a current bridge) is
 * applied alike in Passable, the Dijkstra neighbour test and SegmentClear. The instance holds
 * mutable caches and buffers shared by every call.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Ai;

/// <summary>
/// Ricerca percorsi dell'IA, in due livelli. Prima la componente
/// connessa della griglia percorribile per l'era corrente dice se
/// un arrivo e' possibile affatto; la scomposizione si ricalcola solo
/// quando cambiano la campata massima dei ponti o la dimensione della
/// griglia. Poi Dijkstra a otto direzioni sulla griglia, dentro un
/// riquadro attorno ai due punti.
/// </summary>
public sealed class GridPath
{
    /// <summary>
    /// Box-local cost and predecessor per cell, row-major with the box width; the arrays only grow,
    /// and each Find resets just their first n entries.
    /// </summary>
    private double[] _dist = [];
    private int[] _prev = [];
    private readonly PriorityQueue<int, double> _queue = new();
    /// <summary>Componenti connesse della griglia percorribile: id di
    /// regione per cella, -1 fuori.</summary>
    private int[] _region = [];
    /// <summary>
    /// The span and the grid cell count that _region was built for; -1 forces the first build.
    /// </summary>
    private double _regionSpan = -1;
    private int _regionCells = -1;
    /// <summary>Celle occupate dai binari dell'azienda per cui si cerca.</summary>
    private bool[] _ownTrack = [];
    /// <summary>
    /// Cache key of _ownTrack: the company, edge count and network version at build time, all -1
    /// until the first build.
    /// </summary>
    private int _ownTrackCompany = -1;
    private int _ownTrackEdges = -1;
    private long _ownTrackVersion = -1;

    /// <summary>
    /// Widest span among the bridge types available by the current year, or 0 when none is.
    /// </summary>
    private static double MaxSpan(World w)
    {
        double s = 0;
        foreach (BridgeTypeDef b in w.Data.Eras.BridgeTypes)
        {
            if (b.From <= w.Clock.Year)
            {
                s = Math.Max(s, b.MaxSpanM);
            }
        }

        return s;
    }

    /// <summary>
    /// Water passes only with a river class above 0 whose width in RiverWidthMByClass fits the
    /// span. Classes past the end of the table use its last entry, e.g. class 5 with three entries
    /// reads index 2. Sea, Town and Industry cells never pass, and all other types do.
    /// </summary>
    private static bool Passable(World w, int x, int y, double maxSpan, double[] riverWidths)
    {
        Terrain t = w.Terrain;
        CellType ct = t.TypeAt(x, y);
        if (ct == CellType.Water)
        {
            int wid = t.RiverWidth[(y * t.Width) + x];
            return wid > 0 && riverWidths[Math.Min(wid, riverWidths.Length) - 1] <= maxSpan;
        }

        return ct != CellType.Sea && ct != CellType.Town && ct != CellType.Industry;
    }

    /// <summary>Due punti stanno nello stesso pezzo di terra percorribile per
    /// l'era corrente? Se no nessun percorso basta ad arrivarci, e cercarlo
    /// col Dijkstra vuol dire esplorare fino a dare forfait.</summary>
    public bool SameRegion(World w, Vec2 a, Vec2 b)
    {
        Terrain t = w.Terrain;
        double span = MaxSpan(w);
        // Regions are rebuilt only when the era's span or the grid size changes; nothing else
        // triggers a rebuild.
        if (span != _regionSpan || _regionCells != t.Width * t.Height)
        {
            BuildRegions(w, span);
        }

        int ra = RegionNear(w, a);
        int rb = RegionNear(w, b);
        // Both points must find a region, so two points with no passable cell nearby both get -1
        // and are not matched.
        return ra >= 0 && ra == rb;
    }

    /// <summary>
    /// Scans squares of radius 0, 1 and 2 around the point's cell, row by row, and returns the
    /// region of the first passable cell. A point on a town or industry cell therefore takes a
    /// neighbouring land region; the result is -1 if the 5 by 5 block has no passable cell.
    /// </summary>
    private int RegionNear(World w, Vec2 p)
    {
        Terrain t = w.Terrain;
        (int cx, int cy) = t.CellAt(p);
        for (int r = 0; r <= 2; r++)
        {
            for (int dy = -r; dy <= r; dy++)
            {
                for (int dx = -r; dx <= r; dx++)
                {
                    int x = cx + dx;
                    int y = cy + dy;
                    if (t.InBounds(x, y) && _region[(y * t.Width) + x] >= 0)
                    {
                        return _region[(y * t.Width) + x];
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Iterative flood fill over four neighbours with an explicit stack; region ids count up from 0
    /// in the row-major order of each region's first cell.
    /// </summary>
    private void BuildRegions(World w, double span)
    {
        Terrain t = w.Terrain;
        double[] riverWidths = w.Data.Construction.Profile.RiverWidthMByClass;
        int cells = t.Width * t.Height;
        _region = new int[cells];
        Array.Fill(_region, -1);
        var stack = new Stack<int>();
        int count = 0;
        for (int start = 0; start < cells; start++)
        {
            if (_region[start] >= 0 || !Passable(w, start % t.Width, start / t.Width, span, riverWidths))
            {
                continue;
            }

            // Cells are labelled when pushed, so each one is pushed at most once.
            _region[start] = count;
            stack.Push(start);
            while (stack.Count > 0)
            {
                int c = stack.Pop();
                int x = c % t.Width;
                int y = c / t.Width;
                for (int i = 0; i < 4; i++)
                {
                    int nx = x + (i == 0 ? 1 : i == 1 ? -1 : 0);
                    int ny = y + (i == 2 ? 1 : i == 3 ? -1 : 0);
                    if (!t.InBounds(nx, ny))
                    {
                        continue;
                    }

                    int n = (ny * t.Width) + nx;
                    if (_region[n] < 0 && Passable(w, nx, ny, span, riverWidths))
                    {
                        _region[n] = count;
                        stack.Push(n);
                    }
                }
            }

            count++;
        }

        _regionSpan = span;
        _regionCells = cells;
    }

    /// <summary>
    /// Marks the cell under every polyline point of the company's edges that are not demolished;
    /// the array is reused when the grid size is unchanged.
    /// </summary>
    private void BuildOwnTrack(World w, CompanyId company)
    {
        Terrain t = w.Terrain;
        int cells = t.Width * t.Height;
        if (_ownTrack.Length != cells)
        {
            _ownTrack = new bool[cells];
        }
        else
        {
            Array.Clear(_ownTrack);
        }

        foreach (TrackEdge edge in w.Network.Edges)
        {
            if (edge.Owner != company || edge.State == EdgeState.Demolished)
            {
                continue;
            }

            for (int k = 0; k < edge.X.Length; k++)
            {
                (int cx, int cy) = t.CellAt(new Vec2(edge.X[k], edge.Y[k]));
                _ownTrack[(cy * t.Width) + cx] = true;
            }
        }

        _ownTrackCompany = company.Value;
        _ownTrackEdges = w.Network.Edges.Count;
        _ownTrackVersion = w.Network.Version;
    }

    /// <summary>Percorso sulle celle tra due punti, secondo i costi di
    /// costruzione del tratto. Null se nessun percorso e' possibile
    /// (mare, citta').</summary>
    public List<Vec2>? Find(World w, CompanyId company, Vec2 from, Vec2 to, double marginKm,
        double toleranceM, double minRadiusM)
    {
        Terrain t = w.Terrain;
        if (!SameRegion(w, from, to))
        {
            return null;
        }

        // Rebuilds the mask when the company differs, or when the edge count or network version
        // changed since the last build.
        if (_ownTrackCompany != company.Value || _ownTrackEdges != w.Network.Edges.Count
            || _ownTrackVersion != w.Network.Version)
        {
            BuildOwnTrack(w, company);
        }

        AiPlanningParams plan = w.Data.Ai.Planning;
        ConstructionCosts costs = w.Data.Construction.Costs;
        (int ox, int oy) = t.CellAt(from);
        (int dx, int dy) = t.CellAt(to);
        // Margin in cells around the bounding box of the two endpoints, e.g. 2 km with 250 m cells
        // gives 8 cells. The box is clamped to the grid, so the search cannot leave the grid.
        int margin = (int)Math.Ceiling(marginKm * 1000 / t.CellSizeM);
        int minX = Math.Max(0, Math.Min(ox, dx) - margin);
        int maxX = Math.Min(t.Width - 1, Math.Max(ox, dx) + margin);
        int minY = Math.Max(0, Math.Min(oy, dy) - margin);
        int maxY = Math.Min(t.Height - 1, Math.Max(oy, dy) + margin);
        int width = maxX - minX + 1;
        int height = maxY - minY + 1;
        int n = width * height;
        // Buffers only grow, so a smaller box reuses the larger arrays.
        if (_dist.Length < n)
        {
            _dist = new double[n];
            _prev = new int[n];
        }

        Array.Fill(_dist, double.PositiveInfinity, 0, n);
        Array.Fill(_prev, -1, 0, n);
        _queue.Clear();

        // L'acqua si attraversa solo dove un ponte dell'era corrente
        // ne copre la larghezza.
        double maxSpan = 0;
        foreach (BridgeTypeDef b in w.Data.Eras.BridgeTypes)
        {
            if (b.From <= w.Clock.Year)
            {
                maxSpan = Math.Max(maxSpan, b.MaxSpanM);
            }
        }

        double[] riverWidths = w.Data.Construction.Profile.RiverWidthMByClass;
        GradientLimits slopes = w.Data.Construction.MaxGradientByTraction;
        // The grade limit is steam's, raised to diesel's once the era with id "diesel" has begun;
        // First throws if the era data lacks that id.
        double steepGrade = slopes.Steam;
        if (w.Clock.Year >= w.Data.Eras.Eras.First(e => e.Id == "diesel").From)
        {
            steepGrade = Math.Max(steepGrade, slopes.Diesel);
        }

        // Start and destination as box-local indices, matching _dist and _prev.
        int startCell = ((oy - minY) * width) + (ox - minX);
        int destCell = ((dy - minY) * width) + (dx - minX);
        _dist[startCell] = 0;
        _queue.Enqueue(startCell, 0);
        double h = t.CellSizeM;
        ReadOnlySpan<int> offX = [1, -1, 0, 0, 1, 1, -1, -1];
        ReadOnlySpan<int> offY = [0, 0, 1, -1, 1, -1, 1, -1];
        while (_queue.TryDequeue(out int cur, out double d))
        {
            // PriorityQueue has no decrease-key, so a cell may be queued several times; entries
            // older than the cell's current best cost are skipped.
            if (d > _dist[cur])
            {
                continue;
            }

            // The destination's cost is final when it is dequeued, so the search stops there.
            if (cur == destCell)
            {
                break;
            }

            int cx = (cur % width) + minX;
            int cy = (cur / width) + minY;
            double curH = t.Heights[(cy * t.Width) + cx] / 10.0;
            for (int i = 0; i < 8; i++)
            {
                (int nx, int ny) = (cx + offX[i], cy + offY[i]);
                if (nx < minX || nx > maxX || ny < minY || ny > maxY)
                {
                    continue;
                }

                int nc = ((ny - minY) * width) + (nx - minX);
                bool endpoint = nc == destCell;
                CellType type = t.TypeAt(nx, ny);
                // Same water rule as Passable: a cell with no river class, or a river too wide for
                // any current bridge, blocks the step.
                if (type == CellType.Water)
                {
                    int wid = t.RiverWidth[(ny * t.Width) + nx];
                    if (wid <= 0 || riverWidths[Math.Min(wid, riverWidths.Length) - 1] > maxSpan)
                    {
                        continue;
                    }
                }

                // Sea cells, and town or industry cells other than the destination, cost infinity
                // and are skipped.
                double cellCost = CellCost(type, costs, plan, endpoint);
                if (double.IsPositiveInfinity(cellCost))
                {
                    continue;
                }

                // Le celle dei propri binari non si attraversano, se non
                // vicino ai due capi.
                if (_ownTrack[(ny * t.Width) + nx]
                    && Vec2.Distance(t.CellCenter(nx, ny), from) > 300
                    && Vec2.Distance(t.CellCenter(nx, ny), to) > 300)
                {
                    continue;
                }

                // Worked step: with 100 m cells, a diagonal step and a scaled height change of 10,
                // ddx = 10 / 141.4 = 0.071. With steepGrade 0.02 and factor 1, SteepPenalty is
                // added, giving cand = d + 1.414 * (cellCost + SteepPenalty) + PathSlopePenalty *
                // 0.071 * 1.414.
                double stepLen = i < 4 ? 1.0 : 1.41421356237;
                double ddx = Math.Abs((t.Heights[(ny * t.Width) + nx] / 10.0) - curH) / (stepLen * h);
                double gradPenalty = ddx > steepGrade * plan.SteepGradeFactor
                    ? plan.SteepPenalty
                    : 0;
                double cand = d + (stepLen * (cellCost + gradPenalty))
                              + (plan.PathSlopePenalty * ddx * stepLen);
                // Only a strictly cheaper cost replaces a cell's entry.
                if (cand >= _dist[nc])
                {
                    continue;
                }

                _dist[nc] = cand;
                _prev[nc] = cur;
                _queue.Enqueue(nc, cand);
            }
        }

        // The destination was not reached: reached cells are counted for the Trace message, then
        // the search gives up with null.
        if (double.IsPositiveInfinity(_dist[destCell]))
        {
            int reached = 0;
            for (int q = 0; q < n; q++)
            {
                if (!double.IsPositiveInfinity(_dist[q]))
                {
                    reached++;
                }
            }

            AiSystem.Trace?.Invoke(
                $"      percorso: obiettivo non raggiunto, celle raggiunte {reached} su {n}, "
                + $"partenza {t.TypeAt(ox, oy)} arrivo {t.TypeAt(dx, dy)} "
                + $"binari propri vicino all'arrivo {_ownTrack[(dy * t.Width) + dx]}");
            return null;
        }

        var cells = new List<Vec2>();
        // Follows predecessors back from the destination; the start cell's predecessor stays -1,
        // which ends the walk.
        for (int c = destCell; c >= 0; c = _prev[c])
        {
            cells.Add(t.CellCenter(c % width + minX, c / width + minY));
        }

        cells.Reverse();
        // A start and destination in the same cell yield a single cell; adding the target makes a
        // two-point path whose ends are then snapped.
        if (cells.Count == 1)
        {
            cells.Add(to);
        }

        // Capi agganciati ai punti esatti; semplificazione e raggio minimo
        // non devono far passare segmenti sopra ostacoli.
        cells[0] = from;
        cells[^1] = to;
        // The ends are snapped before thinning, so both steps work on the exact endpoints; the
        // curve radius gets 5% headroom.
        return EnforceRadius(
            Simplify(cells, toleranceM, (a, b) => SegmentClear(w, a, b, from, to, maxSpan, riverWidths)),
            minRadiusM * 1.05,
            (a, b) => SegmentClear(w, a, b, from, to, maxSpan, riverWidths));
    }

    /// <summary>
    /// Samples the segment at most 25 units apart with both ends included, e.g. 110 units gives 5
    /// steps and 6 samples. Samples within 200 of either endpoint are skipped, so the ends may lie
    /// in towns or industries.
    /// </summary>
    private static bool SegmentClear(World w, Vec2 a, Vec2 b, Vec2 from, Vec2 to,
        double maxSpan, double[] riverWidths)
    {
        Terrain t = w.Terrain;
        double len = Vec2.Distance(a, b);
        int steps = Math.Max(1, (int)Math.Ceiling(len / 25));
        for (int k = 0; k <= steps; k++)
        {
            Vec2 p = Vec2.Lerp(a, b, k / (double)steps);
            if (Vec2.Distance(p, from) < 200 || Vec2.Distance(p, to) < 200)
            {
                continue;
            }

            (int cx, int cy) = t.CellAt(p);
            CellType ct = t.TypeAt(cx, cy);
            if (ct == CellType.Water)
            {
                int wid = t.RiverWidth[(cy * t.Width) + cx];
                if (wid <= 0 || riverWidths[Math.Min(wid, riverWidths.Length) - 1] > maxSpan)
                {
                    return false;
                }

                continue;
            }

            if (ct is CellType.Sea or CellType.Town or CellType.Industry)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Toglie vertici finche' tra due vertici consecutivi c'e'
    /// spazio per le tangenti delle curve al raggio minimo. A ogni passo si
    /// rimuove un vertice del tratto con il deficit maggiore, purche' il
    /// segmento che lo salta sia libero; se nessuno lo e', ci si ferma.</summary>
    public static List<Vec2> EnforceRadius(List<Vec2> points, double radius,
        Func<Vec2, Vec2, bool>? clear = null)
    {
        var pts = new List<Vec2>(points);
        while (pts.Count > 2)
        {
            int n = pts.Count;
            var rs = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                Vec2 inDir = (pts[i] - pts[i - 1]).Normalized();
                Vec2 outDir = (pts[i + 1] - pts[i]).Normalized();
                double delta = Math.Abs(DMath.Atan2(
                    Vec2.Cross(inDir, outDir),
                    Math.Clamp(Vec2.Dot(inDir, outDir), -1, 1)));
                rs[i] = radius * DMath.Tan(delta / 2);
            }

            int worst = -1;
            double worstDeficit = 0;
            for (int i = 0; i < n - 1; i++)
            {
                // worstDeficit starts at 0, so only segments too short for their tangents count.
                double deficit = rs[i] + rs[i + 1] - Vec2.Distance(pts[i], pts[i + 1]);
                if (deficit <= worstDeficit)
                {
                    continue;
                }

                // Of the segment's two vertices, the interior one with the longer tangent is tried
                // first, then the other; at the path ends only the interior vertex qualifies. The
                // first vertex whose removal passes clear is taken.
                int i1 = i == 0 ? 1 : i + 1 == n - 1 ? i : rs[i] >= rs[i + 1] ? i : i + 1;
                int i0 = i1 == i ? i + 1 : i;
                foreach (int j in new[] { i1, i0 })
                {
                    if (j <= 0 || j >= n - 1)
                    {
                        continue;
                    }

                    if (clear == null || clear(pts[j - 1], pts[j + 1]))
                    {
                        worstDeficit = deficit;
                        worst = j;
                        break;
                    }
                }
            }

            if (worst < 0)
            {
                break;
            }

            // One vertex is removed per pass, then all tangents are recomputed; the loop ends at
            // two points or when no short segment has a removable vertex.
            pts.RemoveAt(worst);
        }

        return pts;
    }

    /// <summary>
    /// Cost per unit step: terrain multipliers are read by name from TerrainModifiers, with 1 if
    /// absent. Bridgeable water costs PathWaterPenalty, and open ground and a town or industry
    /// destination cost 1.
    /// </summary>
    private static double CellCost(CellType type, ConstructionCosts costs, AiPlanningParams plan,
        bool endpoint)
    {
        return type switch
        {
            CellType.Sea => double.PositiveInfinity,
            CellType.Town or CellType.Industry => endpoint ? 1 : double.PositiveInfinity,
            CellType.Water => plan.PathWaterPenalty,
            CellType.Rock => costs.TerrainModifiers.GetValueOrDefault("rock", 1),
            CellType.Marsh => costs.TerrainModifiers.GetValueOrDefault("marsh", 1),
            CellType.Mountain => costs.TerrainModifiers.GetValueOrDefault("mountain", 1),
            CellType.Forest => costs.TerrainModifiers.GetValueOrDefault("forest", 1),
            _ => 1
        };
    }

    /// <summary>Ramer-Douglas-Peucker; clear, se presente, rifiuta un
    /// vertice che salterebbe sopra un ostacolo - semplificare non deve
    /// aprire la strada agli attraversamenti di mare.</summary>
    public static List<Vec2> Simplify(List<Vec2> points, double tolerance,
        Func<Vec2, Vec2, bool>? clear = null)
    {
        // Two or fewer points are returned as a new, unchanged list.
        if (points.Count <= 2)
        {
            return [.. points];
        }

        // Works on index ranges with an explicit stack instead of recursion; the first and last
        // points are always kept.
        var keep = new bool[points.Count];
        keep[0] = keep[^1] = true;
        var stack = new Stack<(int, int)>();
        stack.Push((0, points.Count - 1));
        while (stack.Count > 0)
        {
            (int a, int b) = stack.Pop();
            double worst = -1;
            int worstI = -1;
            for (int i = a + 1; i < b; i++)
            {
                double dist = SegmentDistance(points[i], points[a], points[b]);
                if (dist > worst)
                {
                    worst = dist;
                    worstI = i;
                }
            }

            // A range keeps its farthest point when that point lies beyond tolerance, or when the
            // chord itself is not clear, e.g. a bend within tolerance whose chord would cross sea.
            // A range with no interior point has worstI -1 and ends there.
            if (worstI >= 0 && (worst > tolerance || (clear != null && !clear(points[a], points[b]))))
            {
                keep[worstI] = true;
                stack.Push((a, worstI));
                stack.Push((worstI, b));
            }
        }

        var result = new List<Vec2>();
        for (int i = 0; i < points.Count; i++)
        {
            if (keep[i])
            {
                result.Add(points[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Distance to the nearest point of segment ab, with the projection clamped to the ends;
    /// p(5,5), a(0,0), b(10,0) gives t 0.5 and a distance of 5. A zero-length segment uses the
    /// distance to a.
    /// </summary>
    private static double SegmentDistance(Vec2 p, Vec2 a, Vec2 b)
    {
        Vec2 ab = b - a;
        double len2 = ab.LengthSquared;
        if (len2 <= 0)
        {
            return Vec2.Distance(p, a);
        }

        double t = Math.Clamp(Vec2.Dot(p - a, ab) / len2, 0, 1);
        return Vec2.Distance(p, a + (ab * t));
    }
}
