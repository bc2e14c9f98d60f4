/*
 * Builds a complete game map from a seed and a spec by running timed phases in a fixed order.
 * Relief noise produces elevation, sea is flood-filled in from the borders, and a priority-flood
 * hydrology pass fills depressions, forms lakes and carves rivers. Heights are then quantised into
 * the Terrain grid along with land percentiles, and surface cover is assigned. Deposits, towns,
 * hubs, industries and fields are placed next, each reading the cell types, heights, slopes and
 * seed lists written by the phases before it. The arrays _elev, _slope, _sea and _riverDist are
 * working state shared between phases, and each phase draws randomness from its own forked
 * generator.
 */
using System.Diagnostics;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Map;

/// <summary>
/// One instance serves exactly one generation run, because every phase mutates instance state.
/// </summary>
public sealed class MapGenerator
{
    /// <summary>
    /// The first four entries are the orthogonal steps and the last four are the diagonals. Loops
    /// with d &lt; 4 therefore visit 4-neighbours, and loops with d &lt; 8 visit all eight.
    /// </summary>
    private static readonly int[] Dx8 = { 1, -1, 0, 0, 1, 1, -1, -1 };
    private static readonly int[] Dy8 = { 0, 0, 1, -1, 1, -1, 1, -1 };
    private readonly GameData _data;
    private readonly MapBalance _p;
    private readonly MapSpec _spec;
    private readonly RegionDef _region;
    private readonly Rng _root;
    /// <summary>
    /// The grid is always square. For example, 16 km with 25 m cells gives 640 × 640.
    /// </summary>
    private readonly int _w, _h;
    private readonly double _cs;
    private readonly Terrain _t;

    /// <summary>
    /// Chosen at the start of BuildRelief. Later phases read it for InlandFraction, port naming and
    /// border hub sides.
    /// </summary>
    private MapSide _seaSide;
    private int _landCount;
    /// <summary>
    /// Assigned in Run just before PlaceDeposits. PlaceTowns is the first phase that calls it.
    /// </summary>
    private NameGenerator _names = null!;
    /// <summary>
    /// Row-major arrays indexed y * _w + x. _elev holds working elevation in metres until
    /// WriteHeights quantises it, and _slope is filled by WriteHeights.
    /// </summary>
    private float[] _elev = Array.Empty<float>(), _slope = Array.Empty<float>();
    private bool[] _sea = Array.Empty<bool>();
    /// <summary>
    /// Chessboard step distance to the nearest river cell, as set by Hydrology. Cells beyond the
    /// runoff radius keep int.MaxValue.
    /// </summary>
    private int[] _riverDist = Array.Empty<int>();
    private readonly List<ResourceSiteSeed> _sites = new();
    private readonly List<TownSeed> _towns = new();
    private readonly List<IndustrySeed> _industries = new();
    private readonly List<HubSeed> _hubs = new();
    /// <summary>
    /// Elapsed milliseconds per phase name. They are copied into the result at the end of Run.
    /// </summary>
    private readonly Dictionary<string, long> _phases = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds 101 entries. Entry k is the lowest land height (in Terrain height units) at which the
    /// cumulative land count reaches k percent.
    /// </summary>
    private ushort[] _heightPercentiles = Array.Empty<ushort>();

    private MapGenerator(GameData data, MapSpec spec)
    {
        _data = data;
        _p = data.Balance.Map;
        _spec = spec;
        // An unknown region id fails construction with an ArgumentException before any work is
        // done.
        _region = data.Regions.Regions.FirstOrDefault(r => r.Id == spec.RegionId)
                  ?? throw new ArgumentException("Regione sconosciuta: " + spec.RegionId);
        // Only sizes listed in SizesKm are accepted. The size is also used later as a string key
        // for the town and industry counts.
        if (!_p.SizesKm.Contains(spec.SizeKm))
            throw new ArgumentException($"Dimensione della mappa non ammessa: {spec.SizeKm} km (ammesse: {string.Join(", ", _p.SizesKm)})");
        _root = new Rng(spec.Seed);
        _cs = _p.CellSizeM;
        // For example, 8 km with 20 m cells gives 8000 / 20 = 400 cells per side.
        _w = _h = (int)Math.Round(spec.SizeKm * 1000.0 / _cs);
        _t = new Terrain(_w, _h, _cs, _p.ChunkCells);
    }

    /// <summary>
    /// Each call builds a fresh instance, so no state carries over between maps.
    /// </summary>
    public static GeneratedMap Generate(GameData data, MapSpec spec) => new MapGenerator(data, spec).Run();

    /// <summary>
    /// The phase order is load-bearing. Cover needs the heights and percentiles from WriteHeights,
    /// WriteHeights needs the water types set by Hydrology, and the placement phases each read what
    /// earlier ones marked.
    /// </summary>
    private GeneratedMap Run()
    {
        Phase("rilievo", BuildRelief);
        Phase("mare", MarkSea);
        Phase("idrologia", Hydrology);
        Phase("altezze", WriteHeights);
        Phase("copertura", Cover);

        // First throws if the region's name pool id has no match in NamePools.
        var pool = _data.Regions.NamePools.First(n => n.Id == _region.NamePool);
        _names = new NameGenerator(pool, _root.Fork("map.names"));

        Phase("giacimenti", PlaceDeposits);
        Phase("città", PlaceTowns);
        Phase("hub", PlaceHubs);
        Phase("industrie", PlaceIndustries);
        Phase("campi", Fields);

        var map = new GeneratedMap
        {
            Spec = _spec, Terrain = _t, SeaSide = _seaSide,
            Sites = _sites, Towns = _towns, Industries = _industries, Hubs = _hubs
        };
        // Copies the timings into the result map.
        foreach (var (k, v) in _phases) map.PhaseMillis[k] = v;
        return map;
    }

    private void Phase(string name, Action action)
    {
        // Timing wraps only the action, so a phase that throws records nothing.
        var sw = Stopwatch.StartNew();
        action();
        _phases[name] = sw.ElapsedMilliseconds;
    }

    /// <summary>
    /// For example, 1.5 km with 25 m cells gives 60 cells.
    /// </summary>
    private double KmToCells(double km) => km * 1000.0 / _cs;
    private int Idx(int x, int y) => y * _w + x;

    // ---------------------------------------------------------------- rilievo

    private void BuildRelief()
    {
        // _seaSide is drawn before the noise seeds. Reordering any of these draws changes every
        // map produced from the same seed.
        var rng = _root.Fork("map.relief");
        _seaSide = (MapSide)rng.NextInt(4);
        var noise = new ValueNoise(rng.NextU64());
        var warpX = new ValueNoise(rng.NextU64());
        var warpY = new ValueNoise(rng.NextU64());
        var ridge = new ValueNoise(rng.NextU64());
        var coast = new ValueNoise(rng.NextU64());
        var micro = new ValueNoise(rng.NextU64());

        var n = _p.Noise;
        var rl = _p.Relief;
        double baseWl = KmToCells(n.BaseWavelengthKm);
        double warpWl = KmToCells(n.WarpWavelengthKm);
        double warpStrength = KmToCells(n.WarpStrengthKm);
        double ridgeWl = KmToCells(n.RidgeWavelengthKm);
        // Coastline noise uses 35 % of the base wavelength, so the coast wiggles at a finer scale
        // than the main relief.
        double coastWl = baseWl * 0.35;
        double microWl = KmToCells(rl.MicroWavelengthKm);
        double maxElev = _p.MaxElevationM;

        _elev = new float[_w * _h];
        // Each row iteration writes only its own row of _elev.
        Parallel.For(0, _h, y =>
        {
            for (int x = 0; x < _w; x++)
            {
                double inland = InlandFraction(x, y);
                // Subtracting 0.5 and doubling turns a warp noise value of 0.5 into no offset, and
                // a value of 1 into an offset of +warpStrength cells.
                double sx = x + (warpX.Fbm(x, y, n.WarpOctaves, warpWl, 0.5, 2.0) - 0.5) * 2.0 * warpStrength;
                double sy = y + (warpY.Fbm(x, y, n.WarpOctaves, warpWl, 0.5, 2.0) - 0.5) * 2.0 * warpStrength;
                double b = noise.Fbm(sx, sy, n.Octaves, baseWl, n.Persistence, n.Lacunarity);
                // The mask is 0 until inland reaches MountainStart, then ramps to 1 at the far
                // edge. For example, with MountainStart 0.6 and inland 0.8, the clamp gives 0.2 /
                // 0.4 = 0.5 before smoothing.
                double mask = DMath.SmoothStep(DMath.Clamp((inland - rl.MountainStart) / (1.0 - rl.MountainStart), 0, 1));
                // Ridged noise is evaluated only where the mask is non-zero, since it is
                // multiplied by the mask anyway.
                double r = mask > 0 ? ridge.Ridged(sx, sy, n.RidgeOctaves, ridgeWl, n.Persistence, n.Lacunarity) : 0;
                double cNoise = (coast.Fbm(x, y, 3, coastWl, 0.5, 2.0) - 0.5) * 2.0 * rl.CoastNoiseM;
                double mNoise = (micro.Fbm(x, y, 2, microWl, 0.5, 2.0) - 0.5) * 2.0 * rl.MicroReliefM;
                // Base-noise amplitude rises linearly from NoiseCoastFactor × NoiseAmplitudeM at
                // the sea edge to the full NoiseAmplitudeM on the opposite edge.
                double amp = rl.NoiseAmplitudeM * (rl.NoiseCoastFactor + (1.0 - rl.NoiseCoastFactor) * inland);

                // Elevation is the sum of a rising inland gradient, warped base noise, masked
                // ridges and coast/micro noise, minus a constant sea offset.
                double h = rl.InlandGradientM * DMath.Pow(inland, rl.InlandExponent)
                           + b * amp
                           + r * mask * rl.MountainAmplitudeM
                           - rl.SeaOffsetM + cNoise + mNoise;
                // Inside the sea band, a linear ramp pushes terrain down. The full subtraction
                // applies at inland 0 and fades to zero at SeaBandFraction. For example, with a
                // band of 0.1 and inland 0.05, half the amount is subtracted.
                if (inland < rl.SeaBandFraction)
                    h -= (1.0 - inland / rl.SeaBandFraction) * (rl.SeaOffsetM + rl.CoastNoiseM + amp);
                // Only the top is clamped; negative values are resolved later by MarkSea.
                if (h > maxElev) h = maxElev;
                _elev[y * _w + x] = (float)h;
            }
        });
    }

    /// <summary>0 sul lato mare, 1 al bordo opposto.</summary>
    private double InlandFraction(int x, int y) => _seaSide switch
    {
        MapSide.North => (double)y / (_h - 1),
        MapSide.South => (double)(_h - 1 - y) / (_h - 1),
        MapSide.East => (double)(_w - 1 - x) / (_w - 1),
        _ => (double)x / (_w - 1),
    };

    // ------------------------------------------------------------------ mare

    /// <summary>Il mare è l'area sotto zero collegata ai bordi; le depressioni interne diventano terra a 0,5 m.</summary>
    private void MarkSea()
    {
        // Uses a 4-neighbour flood, so a below-zero cell that touches the sea only diagonally
        // stays out of it.
        _sea = new bool[_w * _h];
        var queue = new Queue<int>();
        // Marks a cell before enqueuing it, so each cell enters the queue at most once.
        void Seed(int x, int y)
        {
            int i = Idx(x, y);
            if (_elev[i] < 0 && !_sea[i]) { _sea[i] = true; queue.Enqueue(i); }
        }
        for (int x = 0; x < _w; x++) { Seed(x, 0); Seed(x, _h - 1); }
        for (int y = 0; y < _h; y++) { Seed(0, y); Seed(_w - 1, y); }
        while (queue.Count > 0)
        {
            int i = queue.Dequeue();
            int x = i % _w, y = i / _w;
            if (x > 0) Seed(x - 1, y);
            if (x < _w - 1) Seed(x + 1, y);
            if (y > 0) Seed(x, y - 1);
            if (y < _h - 1) Seed(x, y + 1);
        }
        // Sea cells are flattened to exactly 0, matching the 0 height that WriteHeights writes for
        // sea.
        for (int i = 0; i < _elev.Length; i++)
        {
            if (_sea[i]) _elev[i] = 0f;
            else if (_elev[i] < 0.5f) _elev[i] = 0.5f; // nessuna terra sotto il livello del mare all'interno
        }
    }

    // ------------------------------------------------------------ idrologia

    private void Hydrology()
    {
        // A priority flood runs from the outlets uphill. Each cell gets a fill level (the lowest
        // water surface that could drain it) and a downstream pointer in next.
        int total = _w * _h;
        var fill = new float[total];
        var next = new int[total];
        var seenFill = new bool[total];
        var order = new int[total];
        int visited = 0;
        // The priority is (elevation, index), so equal elevations dequeue in index order and the
        // result is deterministic.
        var pq = new PriorityQueue<int, (float E, int I)>(Math.Max(16, total / 16));

        for (int y = 0; y < _h; y++)
            for (int x = 0; x < _w; x++)
            {
                int i = Idx(x, y);
                next[i] = -1;
                bool border = x == 0 || y == 0 || x == _w - 1 || y == _h - 1;
                // Sea cells touching land become outlets at level 0. Open-sea cells are marked
                // seen but never enqueued, so the flood does not travel across them.
                if (_sea[i])
                {
                    if (HasLandNeighbor(x, y))
                    {
                        seenFill[i] = true;
                        fill[i] = 0f;
                        pq.Enqueue(i, (0f, i));
                    }
                    else
                    {
                        seenFill[i] = true;
                    }
                }
                else if (border)
                {
                    seenFill[i] = true;
                    fill[i] = _elev[i];
                    pq.Enqueue(i, (_elev[i], i));
                }
            }
        // Cells dequeue from low to high, so order lists land cells from the outlets upstream, and
        // next[ni] always points to an already-processed cell.
        while (pq.TryDequeue(out int i, out _))
        {
            if (!_sea[i]) order[visited++] = i;
            int x = i % _w, y = i / _w;
            for (int d = 0; d < 8; d++)
            {
                int nx = x + Dx8[d], ny = y + Dy8[d];
                if ((uint)nx >= _w || (uint)ny >= _h) continue;
                int ni = Idx(nx, ny);
                if (seenFill[ni]) continue;
                seenFill[ni] = true;
                next[ni] = i;
                // Fill is at least 1 mm above the downstream cell, which gives filled pits a tiny
                // gradient. For example, a pit at 10 m reached over a 12 m rim gets a fill of
                // 12.001.
                float f = Math.Max(_elev[ni], fill[i] + 0.001f);
                fill[ni] = f;
                pq.Enqueue(ni, (f, ni));
            }
        }
        // This is flow accumulation. Every land cell counts itself, and walking order backwards
        // visits each cell before its downstream neighbour, so counts arrive complete. Flow into
        // the sea is not added anywhere.
        var count = new int[total];
        for (int k = 0; k < visited; k++) count[order[k]] = 1;
        for (int k = visited - 1; k >= 0; k--)
        {
            int i = order[k];
            int pn = next[i];
            if (pn >= 0 && !_sea[pn]) count[pn] += count[i];
        }

        var hy = _p.Hydrology;
        // Computed before lakes are flattened. Only depressions whose surface lies at or below
        // this land-height percentile can become lakes.
        float lakeLimit = LandPercentileFloat(hy.LakeMaxPercentile);
        var lake = new bool[total];
        var lakeSeen = new bool[total];
        var stack = new Stack<int>();
        var comp = new List<int>();
        // Groups 4-connected cells whose fill exceeds their elevation by more than LakeMinDepthM,
        // using an explicit stack.
        for (int s = 0; s < total; s++)
        {
            if (lakeSeen[s] || _sea[s] || fill[s] - _elev[s] <= hy.LakeMinDepthM) continue;
            comp.Clear();
            stack.Push(s); lakeSeen[s] = true;
            float surface = float.MaxValue;
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                comp.Add(i);
                int x = i % _w, y = i / _w;
                for (int d = 0; d < 4; d++)
                {
                    int nx = x + Dx8[d], ny = y + Dy8[d];
                    if ((uint)nx >= _w || (uint)ny >= _h) continue;
                    int ni = Idx(nx, ny);
                    if (lakeSeen[ni] || _sea[ni] || fill[ni] - _elev[ni] <= hy.LakeMinDepthM) continue;
                    lakeSeen[ni] = true;
                    stack.Push(ni);
                }
            }
            // The lake surface is the lowest fill level in the component, and accepted lakes are
            // flattened to it.
            foreach (int c in comp) surface = Math.Min(surface, fill[c]);
            // Components that are too small or too high are not lakes. The next loop raises them
            // to their fill level instead.
            if (comp.Count >= hy.LakeMinCells && surface <= lakeLimit)
                foreach (int c in comp) { lake[c] = true; _elev[c] = surface; }
        }
        // Raising every remaining depression to its fill level means every non-lake land cell
        // drains downstream.
        for (int i = 0; i < total; i++)
            if (!_sea[i] && !lake[i] && fill[i] > _elev[i]) _elev[i] = fill[i];

        // Sorgenti alte: un fiume nasce solo se il suo bacino raggiunge una quota sufficiente.
        float sourceLimit = LandPercentileFloat(hy.MinSourcePercentile);
        // Peak is the highest elevation anywhere upstream. It is propagated downstream in the same
        // reverse order used for the counts.
        var peak = new float[total];
        for (int k = 0; k < visited; k++) peak[order[k]] = _elev[order[k]];
        for (int k = visited - 1; k >= 0; k--)
        {
            int i = order[k], pn = next[i];
            if (pn < 0 || _sea[pn]) continue;
            if (peak[i] > peak[pn]) peak[pn] = peak[i];
        }
        // Converts the catchment threshold from km² to cells. For example, 1 km² with 25 m cells
        // gives 1e6 / 625 = 1600 cells.
        double riverMin = hy.RiverThresholdKm2 * 1e6 / (_cs * _cs); // in celle
        var riverSurface = new float[total];
        var riverWidth = new byte[total];
        for (int k = 0; k < visited; k++)
        {
            int i = order[k];
            if (lake[i] || count[i] < riverMin || peak[i] < sourceLimit) continue;
            // Width is the largest s + 1 whose step multiple the catchment reaches. For example,
            // with steps [1, 4, 16] and a count of 5 × riverMin, w is 2.
            int w = 1;
            for (int s = 1; s < hy.RiverWidthSteps.Length; s++)
                if (count[i] >= riverMin * hy.RiverWidthSteps[s]) w = s + 1;
            // The river is carved CarveDepthM per width step below the terrain. Downstream cells
            // are already done (order is ascending), so clamping to the downstream surface keeps
            // river surfaces non-increasing downstream and never below 0.2 m.
            float surface = (float)(_elev[i] - hy.CarveDepthM * w);
            int pn = next[i];
            float floor = pn < 0 || _sea[pn] ? 0.2f : riverWidth[pn] > 0 ? riverSurface[pn] : lake[pn] ? _elev[pn] : _elev[pn];
            if (surface < floor) surface = floor;
            if (surface < 0.2f) surface = 0.2f;
            riverSurface[i] = surface;
            riverWidth[i] = (byte)w;
        }

        // tipi d'acqua e alvei scavati
        var riverWidthOut = _t.RiverWidth;
        var types = _t.Types;
        for (int i = 0; i < total; i++)
        {
            if (_sea[i]) types[i] = (byte)CellType.Sea;
            else if (lake[i]) types[i] = (byte)CellType.Water;
        }
        // Stamps a w × w square around each river cell. For even widths the square extends toward
        // +x and +y; for example, w = 2 gives half 0 and covers x..x+1.
        for (int i = 0; i < total; i++)
        {
            int w = riverWidth[i];
            if (w == 0) continue;
            int x = i % _w, y = i / _w;
            int half = (w - 1) / 2;
            for (int dy = 0; dy < w; dy++)
                for (int dx = 0; dx < w; dx++)
                {
                    int xx = x + dx - half, yy = y + dy - half;
                    if ((uint)xx >= _w || (uint)yy >= _h) continue;
                    int ni = Idx(xx, yy);
                    if (_sea[ni] || lake[ni]) continue;
                    types[ni] = (byte)CellType.Water;
                    // Where stamps overlap, the widest river wins.
                    if (riverWidthOut[ni] < w) riverWidthOut[ni] = (byte)w;
                    float surf = riverSurface[i];
                    if (_elev[ni] > surf) _elev[ni] = surf;
                }
        }
        // Centreline cells are reset to their own surface, because a neighbouring stamp may have
        // lowered them below it.
        for (int i = 0; i < total; i++) if (riverWidth[i] > 0) _elev[i] = riverSurface[i];

        // Valley shaping starts here. An 8-neighbour BFS from river cells carries the bottom
        // elevation of the river cell it came from.
        int valley = hy.ValleyRadiusCells;
        _riverDist = new int[total];
        Array.Fill(_riverDist, int.MaxValue);
        var bottom = new float[total];
        var queue = new Queue<int>();
        for (int i = 0; i < total; i++)
            if (riverWidthOut[i] > 0) { _riverDist[i] = 0; bottom[i] = _elev[i]; queue.Enqueue(i); }
        // The search reaches as far as Cover needs for marshes, even when that is beyond the
        // valley radius.
        int runoff = Math.Max(valley, _p.Cover.MarshRiverDistanceCells);
        while (queue.Count > 0)
        {
            int i = queue.Dequeue();
            int d0 = _riverDist[i];
            if (d0 >= runoff) continue;
            int x = i % _w, y = i / _w;
            for (int d = 0; d < 8; d++)
            {
                int nx = x + Dx8[d], ny = y + Dy8[d];
                if ((uint)nx >= _w || (uint)ny >= _h) continue;
                int ni = Idx(nx, ny);
                if (_riverDist[ni] <= d0 + 1) continue;
                _riverDist[ni] = d0 + 1;
                bottom[ni] = bottom[i];
                queue.Enqueue(ni);
            }
        }
        for (int i = 0; i < total; i++)
        {
            int d0 = _riverDist[i];
            if (d0 == 0 || d0 > valley || _sea[i] || types[i] == (byte)CellType.Water) continue;
            // The bank rises 0.5 m plus 0.8 m per step above the river bottom. The profile lowers
            // terrain by ValleyDepthM tapering with distance; for example, with valley 4, depth 10
            // m and d0 2, it lowers by 10 × (1 − 2 / 5) = 6 m. Terrain is only ever lowered.
            double bank = bottom[i] + 0.5 + d0 * 0.8, profile = _elev[i] - hy.ValleyDepthM * (1.0 - (double)d0 / (valley + 1));
            double e = Math.Max(bank, profile);
            if (e < _elev[i]) _elev[i] = (float)e;
        }
    }

    /// <summary>
    /// Counts diagonal neighbours too, so sea cells touching land only at a corner still become
    /// outlets.
    /// </summary>
    private bool HasLandNeighbor(int x, int y)
    {
        for (int d = 0; d < 8; d++)
        {
            int nx = x + Dx8[d], ny = y + Dy8[d];
            if ((uint)nx < _w && (uint)ny < _h && !_sea[Idx(nx, ny)]) return true;
        }
        return false;
    }

    /// <summary>Percentile sulla terra (campione un punto su sette).</summary>
    private float LandPercentileFloat(double q)
    {
        // Samples every seventh cell, excluding only sea. For example, q = 0.5 over 1000 samples
        // picks sorted index 499; with no land it returns 0.
        var sample = new List<float>(_elev.Length);
        for (int i = 0; i < _elev.Length; i += 7)
            if (!_sea[i]) sample.Add(_elev[i]);
        if (sample.Count == 0) return 0;
        sample.Sort();
        return sample[Math.Clamp((int)(q * (sample.Count - 1)), 0, sample.Count - 1)];
    }

    private void WriteHeights()
    {
        // Sea is written as 0. Land is clamped to at least 0.5 m before conversion, so land never
        // collides with the sea value.
        var heights = _t.Heights;
        Parallel.For(0, _h, y =>
        {
            for (int x = 0; x < _w; x++)
            {
                int i = y * _w + x;
                heights[i] = _sea[i] ? (ushort)0 : Terrain.ToDecimeters(Math.Max(0.5, _elev[i]));
            }
        });
        // Istogramma solo delle terre emerse: il mare, le acque ferme e i fiumi non concorrono alle percentili del terreno.
        var hist = new int[65536];
        _landCount = 0;
        // Water is excluded by reading Terrain types, which Hydrology has already set.
        for (int i = 0; i < heights.Length; i++)
        {
            var t = _t.Types[i];
            if (t == (byte)CellType.Sea || t == (byte)CellType.Water) continue;
            hist[heights[i]]++;
            _landCount++;
        }
        _heightPercentiles = new ushort[101];
        long acc = 0;
        int k = 0;
        for (int v = 0; v < hist.Length; v++)
        {
            acc += hist[v];
            while (k <= 100 && acc >= Math.Ceiling(_landCount * k / 100.0) && acc > 0) _heightPercentiles[k++] = (ushort)v;
        }
        while (k <= 100) _heightPercentiles[k++] = ushort.MaxValue;

        // Slope is sampled from the written Terrain heights, so it must follow the height writes
        // above.
        _slope = new float[_w * _h];
        var sampler = new TerrainSampler(_t);
        Parallel.For(0, _h, y =>
        {
            for (int x = 0; x < _w; x++)
                _slope[y * _w + x] = (float)sampler.CellSlope(x, y);
        });
    }

    /// <summary>
    /// Rounds q to the nearest hundredth; for example, 0.9 reads entry 90.
    /// </summary>
    private ushort Percentile(double q) => _heightPercentiles[Math.Clamp((int)Math.Round(q * 100), 0, 100)];

    /// <summary>
    /// Binary search for the largest k whose entry is at or below the height, returned as k / 100.
    /// For example, if entry 40 is 120 and entry 41 is 125, a height of 123 gives 0.40. Heights
    /// below entry 0 give 0.
    /// </summary>
    private double PercentileOf(ushort heightDm)
    {
        int lo = 0, hi = 100;
        while (lo < hi)
        {
            int mid = (lo + hi + 1) / 2;
            if (_heightPercentiles[mid] <= heightDm) lo = mid; else hi = mid - 1;
        }
        return lo / 100.0;
    }

    /// <summary>Copre la terra con i tipi di superficie secondo quota, pendenza e rumore.</summary>
    private void Cover()
    {
        // Rules are tested in order and the first match wins. Rock needs both height and slope;
        // Mountain needs height alone. Forest is chosen either inside the slope band with noise
        // above the threshold, or on gentler slopes with noise 0.12 higher. Marsh needs low, flat
        // ground near a river with marsh noise. Hill takes steep or high ground, and Plain takes
        // the rest.
        var cp = _p.Cover;
        var rng = _root.Fork("map.cover");
        var forestNoise = new ValueNoise(rng.NextU64());
        var marshNoise = new ValueNoise(rng.NextU64());
        double forestWl = KmToCells(cp.ForestWavelengthKm);
        ushort rockH = Percentile(cp.RockPercentile);
        ushort mountainH = Percentile(cp.MountainPercentile);
        ushort hillH = Percentile(cp.HillPercentile);
        ushort marshH = Percentile(cp.MarshMaxPercentile);

        var types = _t.Types;
        var heights = _t.Heights;
        Parallel.For(0, _h, y =>
        {
            for (int x = 0; x < _w; x++)
            {
                int i = y * _w + x;
                byte st = types[i];
                // Sea and water from Hydrology are left untouched. Each row writes only its own
                // cells.
                if (st == (byte)CellType.Sea || st == (byte)CellType.Water) continue;
                ushort h = heights[i];
                float s = _slope[i];
                double f = forestNoise.Fbm(x, y, 3, forestWl, 0.5, 2.0);
                CellType type;
                if (h >= rockH && s >= cp.RockMinSlope) type = CellType.Rock;
                else if (h >= mountainH) type = CellType.Mountain;
                else if (s >= cp.ForestMinSlope && s <= cp.ForestMaxSlope && f > cp.ForestNoiseThreshold) type = CellType.Forest;
                else if (s < cp.ForestMaxSlope && f > cp.ForestNoiseThreshold + 0.12) type = CellType.Forest;
                else if (h <= marshH && s <= cp.MarshMaxSlope && _riverDist[i] <= cp.MarshRiverDistanceCells && marshNoise.Fbm(x, y, 2, forestWl * 0.5, 0.5, 2.0) > cp.MarshNoiseThreshold) type = CellType.Marsh;
                else if (s >= cp.HillMinSlope || h >= hillH) type = CellType.Hill;
                else type = CellType.Plain;
                types[i] = (byte)type;
            }
        });
    }

    /// <summary>
    /// For example, 640 cells of 25 m on a side give 16 km × 16 km = 256 km².
    /// </summary>
    private double AreaKm2 => _w * _cs / 1000.0 * (_h * _cs / 1000.0);

    // -------------------------------------------------------------- giacimenti

    private void PlaceDeposits()
    {
        var dp = _p.Deposits;
        double spacing = KmToCells(dp.MinSpacingKm);
        // Each resource kind has its own generator keyed by its lowercase name, so changing one
        // kind's settings does not shift the others.
        foreach (ResourceKind kind in Enum.GetValues<ResourceKind>())
        {
            string key = kind.ToString().ToLowerInvariant();
            var rng = _root.Fork("map.deposits." + key);
            // For example, 2 per 1000 km² × a region factor of 1.5 × 256 km² / 1000 = 0.768, which
            // rounds to 1 deposit. A want of 0 makes no tries at all.
            int want = (int)Math.Round(dp.PerThousandKm2[key] * _region.Resources.For(kind) * AreaKm2 / 1000.0);
            double qMin = dp.PreferredMinPercentile[key], qMax = dp.PreferredMaxPercentile[key];
            long[] reserve = dp.ReserveTonnes[key];
            int placed = 0;
            // Tries are capped at 300 per wanted deposit, so difficult terrain silently yields
            // fewer deposits.
            for (int tries = 0; tries < want * 300 && placed < want; tries++)
            {
                int cx = rng.NextInt(_w), cy = rng.NextInt(_h);
                if (!IsLand(cx, cy) || IsNearBorder(cx, cy, 8)) continue;
                double pct = PercentileOf(_t.Heights[Idx(cx, cy)]);
                if (pct < qMin || pct > qMax) continue;
                // Spacing is checked against sites of every kind, so kinds placed earlier in enum
                // order can crowd out later ones.
                if (_sites.Any(s => Dist2(s.CellX, s.CellY, cx, cy) < spacing * spacing)) continue;
                int radius = rng.NextInt(dp.RadiusCells[0], dp.RadiusCells[1] + 1);
                // Reserves are rounded to whole thousands of tonnes; for example, 12 345 678
                // becomes 12 346 000.
                long tonnes = (long)Math.Round(rng.NextDouble(reserve[0], reserve[1]) / 1000.0) * 1000;
                _sites.Add(new ResourceSiteSeed(kind, cx, cy, radius, tonnes));
                placed++;
            }
        }
    }

    // ------------------------------------------------------------------ città

    private void PlaceTowns()
    {
        var tp = _p.Towns;
        var rng = _root.Fork("map.towns");
        // Counts are keyed by the size in invariant-culture text, matching the allowed sizes.
        int target = tp.CountBySize[_spec.SizeKm.ToString(System.Globalization.CultureInfo.InvariantCulture)];
        int maxWaterCells = (int)Math.Ceiling(KmToCells(tp.MaxWaterDistanceKm));
        var waterDistance = DistanceField(i => { var t = _t.Types[i]; return t == (byte)CellType.Sea || t == (byte)CellType.Water; }, maxWaterCells);
        ushort maxH = Percentile(tp.MaxHeightPercentile);

        // Thins the candidate grid to about 400 samples per row; for example, a width of 1200
        // gives a step of 3.
        int step = Math.Max(1, _w / 400);
        int margin = (int)Math.Ceiling(KmToCells(1.5));
        var cands = new List<(double Score, int X, int Y)>();
        for (int y = margin; y < _h - margin; y += step)
            for (int x = margin; x < _w - margin; x += step)
            {
                int i = Idx(x, y);
                byte st = _t.Types[i];
                if (st is not ((byte)CellType.Plain or (byte)CellType.Hill or (byte)CellType.Forest)) continue;
                if (_slope[i] > tp.MaxSlope || _t.Heights[i] > maxH || waterDistance[i] > maxWaterCells) continue;
                // Closeness to water contributes up to 1, flatness up to 0.5 and randomness up to
                // 0.6. One random value is drawn per accepted candidate in scan order, so changing
                // the filters shifts later draws.
                double score = 1.0 - (double)waterDistance[i] / (maxWaterCells + 1) + 0.5 * (1.0 - _slope[i] / tp.MaxSlope) + 0.6 * rng.NextDouble();
                cands.Add((score, x, y));
            }
        // Sorts by score descending, breaking ties by row-major index so the order is
        // deterministic.
        cands.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : (a.Y * _w + a.X).CompareTo(b.Y * _w + b.X));

        double minDist = KmToCells(tp.MinDistanceKm);
        var seeds = new List<(int X, int Y)>();
        // Greedy selection in score order. A candidate is skipped if it is nearer than
        // MinDistanceKm to an accepted town or within six cells of a deposit radius. Fewer than
        // target towns may result.
        foreach (var c in cands)
        {
            if (seeds.Count >= target) break;
            if (seeds.Any(s => Dist2(s.X, s.Y, c.X, c.Y) < minDist * minDist)) continue;
            if (_sites.Any(s => Dist2(s.CellX, s.CellY, c.X, c.Y) < (s.RadiusCells + 6) * (s.RadiusCells + 6))) continue;
            seeds.Add((c.X, c.Y));
        }

        double p0 = rng.NextDouble(tp.LargestPopulation[0], tp.LargestPopulation[1]);
        for (int k = 0; k < seeds.Count; k++)
        {
            // Populations follow Zipf's law from the largest draw, rounded to tens with
            // MinPopulation as a floor. For example, with p0 = 50000 and exponent 1, the third
            // town is 50000 / 3 rounded to 16670.
            int pop = Math.Max(tp.MinPopulation, (int)Math.Round(p0 / DMath.Pow(k + 1, tp.ZipfExponent) / 10) * 10);
            double radius = tp.RadiusBaseCells + tp.RadiusPerSqrtPop * Math.Sqrt(pop);
            (int x, int y) = seeds[k];
            _towns.Add(new TownSeed(_names.Next(), x, y, pop, radius));
            // Town discs are stamped immediately, so later hub and industry footprint checks see
            // them.
            MarkDisc(x, y, radius, CellType.Town);
        }
    }

    private void MarkDisc(int cx, int cy, double radius, CellType type)
    {
        // Scans the bounding square and keeps cells within the Euclidean radius, leaving water
        // cells as they are.
        int R = (int)Math.Ceiling(radius);
        for (int y = cy - R; y <= cy + R; y++)
            for (int x = cx - R; x <= cx + R; x++)
            {
                if (!_t.InBounds(x, y)) continue;
                if (Dist2(x, y, cx, cy) > radius * radius) continue;
                if (_t.IsWater(x, y)) continue;
                _t.SetType(x, y, type);
            }
    }

    // ------------------------------------------------------------------- hub

    private void PlaceHubs()
    {
        var rng = _root.Fork("map.hubs");
        var hp = _data.Balance.Hubs;
        int portSize = FootprintCells(hp.Port.Footprint);
        int borderSize = FootprintCells(hp.Border.Footprint);

        // Each port scans every interior cell and keeps the highest score. Ties keep the first
        // cell in scan order because the comparison is strict. If no cell qualifies, the port is
        // skipped.
        for (int k = 0; k < _p.Hubs.Ports; k++)
        {
            double nearCells = KmToCells(_p.Hubs.PortMinPopulationNearbyKm);
            (double Score, int X, int Y) best = (double.MinValue, -1, -1);
            for (int y = 2; y < _h - 2; y++)
                for (int x = 2; x < _w - 2; x++)
                {
                    // A port site must be land within two cells of Sea (lakes do not count), with
                    // a free footprint whose slope is no more than 0.12. Town cells may sit in its
                    // margin.
                    if (!IsLand(x, y) || !NearSea(x, y, 2) || !FootprintFree(x, y, portSize, true, 0.12)) continue;
                    double score = 0;
                    foreach (var t in _towns)
                    {
                        double d = Math.Sqrt(Dist2(t.CellX, t.CellY, x, y));
                        // Only towns closer than PortMinPopulationNearbyKm contribute, with weight
                        // falling as 1 / (1 + d / 10). For example, 10000 people at 10 cells add
                        // 5000.
                        if (d < nearCells) score += t.Population / (1 + d / 10.0);
                    }
                    score += rng.NextDouble() * 10;
                    // Keeps hubs at least 100 cells apart.
                    if (_hubs.Any(h => Dist2(h.CellX, h.CellY, x, y) < 100.0 * 100.0)) continue;
                    if (score > best.Score) best = (score, x, y);
                }
            if (best.X >= 0)
            {
                string name = "Porto di " + SideName(_seaSide, port: true);
                _hubs.Add(new HubSeed(HubKind.Port, name, best.X, best.Y, portSize));
                // The footprint is marked as Industry so later FootprintFree checks treat it as
                // occupied.
                MarkFootprint(best.X, best.Y, portSize, CellType.Industry);
            }
        }

        // Border crossings are searched every second cell along a line set in by one footprint
        // size on each side except the sea side.
        for (int k = 0; k < _p.Hubs.Borders; k++)
        {
            (double Score, int X, int Y, MapSide Side) best = (double.MinValue, -1, -1, MapSide.North);
            int depth = borderSize;
            foreach (MapSide side in Enum.GetValues<MapSide>())
            {
                if (side == _seaSide) continue;
                for (int along = depth; along < (side is MapSide.North or MapSide.South ? _w : _h) - depth; along += 2)
                {
                    (int x, int y) = side switch
                    {
                        MapSide.North => (along, depth),
                        MapSide.South => (along, _h - 1 - depth),
                        MapSide.East => (_w - 1 - depth, along),
                        _ => (depth, along),
                    };
                    // Crossings reject town cells even in the margin, and allow slopes up to 0.20.
                    if (!IsLand(x, y) || !FootprintFree(x, y, borderSize, false, 0.20)) continue;
                    if (_hubs.Any(h => Dist2(h.CellX, h.CellY, x, y) < 100.0 * 100.0)) continue;
                    // Lower ground is preferred. The negated height percentile plus up to 0.3 of
                    // jitter lets a slightly higher site win occasionally.
                    double score = -PercentileOf(_t.Heights[Idx(x, y)]) + rng.NextDouble() * 0.3;
                    if (score > best.Score) best = (score, x, y, side);
                }
            }
            if (best.X >= 0)
            {
                string name = "Valico " + SideName(best.Side, false);
                _hubs.Add(new HubSeed(HubKind.Border, name, best.X, best.Y, borderSize));
                MarkFootprint(best.X, best.Y, borderSize, CellType.Industry);
            }
        }
    }

    /// <summary>
    /// Ports get the name for the sea side and crossings get a directional phrase. The default arm
    /// repeats the West crossing text.
    /// </summary>
    private static string SideName(MapSide side, bool port) => side switch
    {
        MapSide.West => port ? "Ponente" : "d'Occidente",
        MapSide.East => port ? "Levante" : "d'Oriente",
        MapSide.North => port ? "Tramontana" : "del Nord",
        MapSide.South => port ? "Mezzogiorno" : "del Sud",
        _ => "d'Occidente",
    };

    // ----------------------------------------------------------- industrie

    private void PlaceIndustries()
    {
        var ip = _p.Industries;
        var rng = _root.Fork("map.industries");
        int target = ip.CountBySize[_spec.SizeKm.ToString(System.Globalization.CultureInfo.InvariantCulture)];
        // Only industry types whose Era is no later than the start year are considered anywhere
        // below.
        var eligible = _data.Industries.Where(d => d.Era <= _spec.StartYear).ToList();

        // Indotti: ogni giacimento vicino a un sito adatto.
        for (int siteIndex = 0; siteIndex < _sites.Count; siteIndex++)
        {
            // Each deposit gets at most one industry: the first eligible Deposit type for its
            // resource, in list order. The search runs out to the deposit radius plus two cells,
            // and siteIndex links the industry to its deposit.
            var site = _sites[siteIndex];
            var type = eligible.FirstOrDefault(d => d.Placement.Needs == PlacementNeed.Deposit && d.Placement.Resource == site.Kind);
            if (type == null) continue;
            int size = FootprintCells(type.Footprint);
            if (!FindNear(site.CellX, site.CellY, site.RadiusCells + 2, size, type, out int x, out int y)) continue;
            AddIndustry(type, x, y, size, siteIndex, rng);
        }

        // Completamento col mix per categorie.
        int remaining = Math.Max(0, target - _industries.Count);
        int wantFarms = (int)Math.Round(remaining * ip.Shares.GetValueOrDefault("farm"));
        int wantLoggings = (int)Math.Round(remaining * ip.Shares.GetValueOrDefault("logging"));
        int wantProcessing = (int)Math.Round(remaining * ip.Shares.GetValueOrDefault("processing"));
        int wantTransforms = Math.Max(0, remaining - wantFarms - wantLoggings - wantProcessing);

        // Campi (anche in pianura senza giacimento).
        var plainTypes = eligible.Where(d => d.Placement.Needs == PlacementNeed.Plain).ToList();
        foreach (var type in plainTypes)
        {
            // Farms are split across Plain types in proportion to SpawnWeight. The 1e-9 floor
            // avoids division by zero when all weights are 0. Failed placements are not retried,
            // so fewer may appear.
            int n = (int)Math.Round(wantFarms * type.SpawnWeight / Math.Max(1e-9, plainTypes.Sum(d => d.SpawnWeight)));
            for (int i = 0; i < n; i++) PlaceAroundTown(type, rng, requirePlain: true);
        }

        // Segherie: su celle di bosco scelte a caso.
        var forestTypes = eligible.Where(d => d.Placement.Needs == PlacementNeed.Forest).ToList();
        if (forestTypes.Count > 0)
        {
            var forestCells = new List<int>();
            // Samples every thirteenth cell as candidate forest sites.
            for (int i = 0; i < _t.Types.Length; i += 13)
                if (_t.Types[i] == (byte)CellType.Forest) forestCells.Add(i);
            for (int k = 0; k < wantLoggings && forestCells.Count > 0; k++)
            {
                var type = WeightedPick(forestTypes, rng);
                int size = FootprintCells(type.Footprint);
                for (int attempt = 0; attempt < ip.PlacementAttempts; attempt++)
                {
                    int pick = forestCells[rng.NextInt(forestCells.Count)];
                    int cx = pick % _w, cy = pick / _w;
                    if (!ValidSite(cx, cy, size, type)) continue;
                    AddIndustry(type, cx, cy, size, -1, rng);
                    break;
                }
            }
        }

        // Trasformazioni: in città, in base ai parametri del tipo.
        var townTypes = eligible.Where(d => d.Placement.Needs == PlacementNeed.Town).ToList();
        for (int k = 0; k < wantTransforms && townTypes.Count > 0; k++)
        {
            // The first placements use each type once in list order; after that, types are picked
            // by weight.
            var type = k < townTypes.Count ? townTypes[k] : WeightedPick(townTypes, rng);
            PlaceAroundTown(type, rng, requirePlain: false);
        }

        // Lavorazioni: tipi "any" posizionati vicino ai produttori della propria materia prima.
        var processingTypes = eligible.Where(d => d.Kind == IndustryKind.Processing && d.Placement.Needs == PlacementNeed.Any).ToList();
        for (int k = 0; k < wantProcessing && processingTypes.Count > 0; k++)
        {
            // Uses the same pattern as transforms: each type once in list order, then weighted
            // picks.
            var type = k < processingTypes.Count ? processingTypes[k] : WeightedPick(processingTypes, rng);
            PlaceProcessing(type, rng);
        }
    }

    private void PlaceAroundTown(IndustryDef type, Rng rng, bool requirePlain)
    {
        var pl = type.Placement;
        // Only towns meeting MinTownPopulation are candidates; with none, nothing is placed.
        var towns = _towns.Where(t => t.Population >= (pl.MinTownPopulation ?? 0)).ToList();
        if (towns.Count == 0) return;
        int size = FootprintCells(type.Footprint);
        double minKm = pl.MinTownDistanceKm ?? 0, maxKm = pl.MaxTownDistanceKm ?? 3;

        for (int attempt = 0; attempt < _p.Industries.PlacementAttempts; attempt++)
        {
            var town = towns[rng.NextInt(towns.Count)];
            double angle = rng.NextDouble() * Math.PI * 2;
            // The centre distance is the town radius plus three quarters of the footprint plus a
            // random distance between MinTownDistanceKm and MaxTownDistanceKm (0 and 3 km when
            // unset).
            double dist = town.RadiusCells + size * 0.75 + KmToCells(rng.NextDouble(minKm, maxKm));
            int x = (int)Math.Round(town.CellX + DMath.Cos(angle) * dist);
            int y = (int)Math.Round(town.CellY + DMath.Sin(angle) * dist);
            // With requirePlain, the centre cell must be Plain or Field; other cells under the
            // footprint are checked only by ValidSite.
            if (!_t.InBounds(x, y) || (requirePlain && _t.TypeAt(x, y) is not (CellType.Plain or CellType.Field))) continue;
            if (!ValidSite(x, y, size, type)) continue;
            AddIndustry(type, x, y, size, -1, rng);
            return;
        }
    }

    private void PlaceProcessing(IndustryDef type, Rng rng)
    {
        var pl = type.Placement;
        double inputRange = KmToCells(pl.MaxInputDistanceKm ?? 12);
        // Produttori per ciascun ingresso: senza produzione locale non ha senso piazzarlo.
        var inputSources = type.Recipe.Inputs.Select(input =>
            _industries.Where(ind => _data.Industries[ind.TypeIndex].Recipe.Outputs.Any(o => o.Good == input.Good)).ToList()).ToList();
        // Each recipe input needs at least one existing producer, otherwise the type is skipped.
        // This is why processing is placed last.
        if (inputSources.Any(p => p.Count == 0)) return;
        int size = FootprintCells(type.Footprint);
        for (int attempt = 0; attempt < _p.Industries.PlacementAttempts; attempt++)
        {
            var pick = inputSources[rng.NextInt(inputSources.Count)];
            var src = pick[rng.NextInt(pick.Count)];
            double angle = rng.NextDouble() * Math.PI * 2;
            // The radius is drawn uniformly, so sites cluster more densely near the chosen
            // producer.
            double dist = rng.NextDouble() * inputRange;
            int x = (int)Math.Round(src.CellX + DMath.Cos(angle) * dist);
            int y = (int)Math.Round(src.CellY + DMath.Sin(angle) * dist);
            if (!_t.InBounds(x, y)) continue;
            // Every input must have some producer within range of the site, not only the producer
            // used for sampling.
            if (!inputSources.All(list => list.Any(p => Dist2(p.CellX, p.CellY, x, y) <= inputRange * inputRange))) continue;
            if (!ValidSite(x, y, size, type)) continue;
            AddIndustry(type, x, y, size, -1, rng);
            return;
        }
    }

    /// <summary>
    /// Searches square rings of growing Chebyshev radius, starting with the centre itself. Within a
    /// ring, the first valid cell in row-major order wins. Each ring iterates its full square and
    /// skips inner cells.
    /// </summary>
    private bool FindNear(int cx, int cy, int radius, int size, IndustryDef type, out int fx, out int fy)
    {
        for (int r = 0; r <= radius; r++)
            for (int dy = -r; dy <= r; dy++)
                for (int dx = -r; dx <= r; dx++)
                {
                    if (Math.Max(Math.Abs(dx), Math.Abs(dy)) != r) continue;
                    int x = cx + dx, y = cy + dy;
                    if (!ValidSite(x, y, size, type)) continue;
                    fx = x; fy = y;
                    return true;
                }
        fx = fy = -1;
        return false;
    }

    private bool ValidSite(int x, int y, int size, IndustryDef type)
    {
        var pl = type.Placement;
        bool allowTownMargin = pl.Needs == PlacementNeed.Town;
        // Non-town types reject town cells even in the spacing margin.
        if (!FootprintFree(x, y, size, allowTownMargin, _p.Industries.MaxSlope)) return false;
        var center = _t.CellCenter(x, y);
        double nearest = double.MaxValue;
        // Measures the distance from the footprint centre to the nearest town edge in km. With no
        // towns it stays at MaxValue, so any MaxTownDistanceKm fails.
        foreach (var t in _towns) nearest = Math.Min(nearest, TownEdgeDistanceKm(t, center));
        if (pl.MinTownDistanceKm is { } min && nearest < min) return false;
        if (pl.MaxTownDistanceKm is { } max && nearest > max) return false;
        // Town types also require the nearest town to meet the population minimum.
        if (allowTownMargin && pl.MinTownPopulation is { } minPop)
        {
            var nearestTown = _towns.MinBy(t => TownEdgeDistanceKm(t, center));
            if (nearestTown == null || nearestTown.Population < minPop) return false;
        }
        return true;
    }

    /// <summary>
    /// Distance from the centre of the town's centre cell to the point, minus the town radius,
    /// converted to km and floored at 0. For example, with 25 m cells, a point 2000 m away and a
    /// radius of 40 cells gives 1.0 km.
    /// </summary>
    public static double TownEdgeDistanceKm(TownSeed town, Vec2 point, double cellSizeM) =>
        Math.Max(0, (Vec2.Distance(new Vec2((town.CellX + 0.5) * cellSizeM, (town.CellY + 0.5) * cellSizeM), point) - town.RadiusCells * cellSizeM) / 1000.0);

    private double TownEdgeDistanceKm(TownSeed town, Vec2 point) => TownEdgeDistanceKm(town, point, _cs);

    /// <summary>Superficie utile: terra sgombra e non troppo ripida sotto l'impronta, senza toccare altre industrie nel margine.</summary>
    private bool FootprintFree(int cx, int cy, int size, bool allowTownMargin, double maxSlope)
    {
        // Checks a square of size + 2 × SpacingCells around the footprint origin. Any
        // out-of-bounds cell fails, so footprints can never touch the map edge margin.
        var (ox, oy) = GeneratedMap.FootprintOrigin(cx, cy, size);
        int spacing = _p.Industries.SpacingCells;
        for (int y = oy - spacing; y < oy + size + spacing; y++)
            for (int x = ox - spacing; x < ox + size + spacing; x++)
            {
                if (!_t.InBounds(x, y)) return false;
                bool inArea = x >= ox && x < ox + size && y >= oy && y < oy + size;
                CellType t = _t.TypeAt(x, y);
                if (inArea)
                {
                    // The footprint itself must avoid water, sea, industry and town, and must stay
                    // within the slope limit.
                    if (t is CellType.Water or CellType.Sea or CellType.Industry or CellType.Town) return false;
                    if (_slope[Idx(x, y)] > maxSlope) return false;
                }
                else
                {
                    // The margin only excludes other industries, plus towns when town margins are
                    // disallowed.
                    if (t == CellType.Industry) return false;
                    if (t == CellType.Town && !allowTownMargin) return false;
                }
            }
        return true;
    }

    private void MarkFootprint(int cx, int cy, int size, CellType type)
    {
        var (ox, oy) = GeneratedMap.FootprintOrigin(cx, cy, size);
        // Cells outside the map are skipped.
        for (int y = oy; y < oy + size; y++)
            for (int x = ox; x < ox + size; x++)
                if (_t.InBounds(x, y)) _t.SetType(x, y, type);
    }

    private void AddIndustry(IndustryDef type, int x, int y, int size, int siteIndex, Rng rng)
    {
        int[] levels = _p.Industries.InitialLevels;
        // Only the first and last entries of InitialLevels are used as the bounds of the draw.
        int level = rng.NextInt(levels[0], levels[^1] + 1);
        // The name is chosen before the seed is added, so the duplicate check compares against
        // other industries only.
        string name = IndustryName(type, x, y, rng);
        _industries.Add(new IndustrySeed(type.Index, name, x, y, level, siteIndex, size));
        MarkFootprint(x, y, size, CellType.Industry);
    }

    /// <summary>Nome deterministico dai modelli regionali.</summary>
    private string IndustryName(IndustryDef type, int x, int y, Rng rng)
    {
        var templates = _data.Regions.IndustryNameTemplates;
        var center = _t.CellCenter(x, y);
        // Uses the town nearest by edge distance, or an empty string when there are no towns.
        string town = _towns.Count > 0 ? _towns.MinBy(t => TownEdgeDistanceKm(t, center))!.Name : "";
        for (int tries = 0; tries < 6; tries++)
        {
            string tpl = templates[rng.NextInt(templates.Count)];
            // Town-placed types skip templates with a {feature} slot. A skipped template still
            // uses up one of the six tries.
            if (type.Placement.Needs == PlacementNeed.Town && tpl.Contains("{feature}", StringComparison.Ordinal)) continue;
            // A feature is drawn on every try even if the template has no {feature} slot, which
            // affects later random draws.
            string feature = _data.Regions.FeatureNames[rng.NextInt(_data.Regions.FeatureNames.Count)];
            string name = tpl.Replace("{type}", type.NameIt, StringComparison.Ordinal)
                .Replace("{town}", town, StringComparison.Ordinal)
                .Replace("{feature}", feature, StringComparison.Ordinal);
            if (!_industries.Any(i => i.Name == name)) return name;
        }
        // The fallback appends the running count, so repeated fallbacks stay distinct.
        return $"{type.NameIt} {town} {_industries.Count + 1}";
    }

    /// <summary>
    /// Subtracts weights in list order until the remainder goes negative. For example, with weights
    /// 1 and 3 and r = 2.5, the second type is picked. If all weights are 0, the loop never goes
    /// negative and the last type is returned.
    /// </summary>
    private static IndustryDef WeightedPick(List<IndustryDef> types, Rng rng)
    {
        double total = types.Sum(t => t.SpawnWeight);
        double r = rng.NextDouble() * total;
        foreach (var t in types)
        {
            r -= t.SpawnWeight;
            if (r < 0) return t;
        }
        return types[^1];
    }

    /// <summary>
    /// Looks up the footprint size by the lowercase enum name.
    /// </summary>
    private int FootprintCells(Footprint footprint) =>
        _data.Balance.Industry.FootprintCells[footprint.ToString().ToLowerInvariant()];

    // ------------------------------------------------------------------ campi

    private void Fields()
    {
        var cp = _p.Cover;
        var rng = _root.Fork("map.fields");
        var noise = new ValueNoise(rng.NextU64());
        double wl = KmToCells(0.8);
        // A cell becomes Field when the noise plus a bonus exceeds 1 − FieldShare. For example,
        // with FieldShare 0.3 the threshold is 0.7.
        double threshold = 1.0 - cp.FieldShare;
        // The bonus fades linearly from its full value at the centre to 0 at the radius. Only
        // Plain cells change, so towns, industries and other covers are untouched.
        void Around(int cx, int cy, double radius, double bonus)
        {
            int R = (int)Math.Ceiling(radius);
            for (int y = cy - R; y <= cy + R; y++)
                for (int x = cx - R; x <= cx + R; x++)
                {
                    if (!_t.InBounds(x, y) || _t.TypeAt(x, y) != CellType.Plain) continue;
                    double d = Math.Sqrt(Dist2(x, y, cx, cy));
                    if (d > radius) continue;
                    if (noise.Fbm(x, y, 2, wl, 0.5, 2.0) + bonus * (1.0 - d / radius) > threshold)
                        _t.SetType(x, y, CellType.Field);
                }
        }
        // Towns get a wide ring with a small bonus. Plain-type industries get a tighter ring with
        // a larger bonus, so fields concentrate around farms.
        foreach (var t in _towns) Around(t.CellX, t.CellY, t.RadiusCells + cp.FieldRadiusCells, 0.1);
        foreach (var i in _industries)
        {
            var def = _data.Industries[i.TypeIndex];
            if (def.Placement.Needs == PlacementNeed.Plain) Around(i.CellX, i.CellY, cp.FieldRadiusCells * 0.6, 0.35);
        }
    }

    // --------------------------------------------------------------- utilità

    private bool IsLand(int x, int y) => _t.InBounds(x, y) && !_t.IsWater(x, y);

    private bool IsNearBorder(int x, int y, int margin) =>
        x < margin || y < margin || x >= _w - margin || y >= _h - margin;

    /// <summary>
    /// Looks only for Sea within the (2r + 1)² window; lakes and rivers do not count.
    /// </summary>
    private bool NearSea(int x, int y, int r)
    {
        for (int dy = -r; dy <= r; dy++)
            for (int dx = -r; dx <= r; dx++)
            {
                int xx = x + dx, yy = y + dy;
                if (_t.InBounds(xx, yy) && _t.TypeAt(xx, yy) == CellType.Sea) return true;
            }
        return false;
    }

    /// <summary>
    /// Squared distance, compared against squared radii to avoid square roots.
    /// </summary>
    private static double Dist2(int x1, int y1, int x2, int y2)
    {
        double dx = x1 - x2, dy = y1 - y2;
        return dx * dx + dy * dy;
    }

    /// <summary>
    /// Multi-source BFS over eight neighbours, so distances are chessboard steps; a diagonal
    /// neighbour is at distance 1. Cells farther than maxDist stay at int.MaxValue.
    /// </summary>
    private int[] DistanceField(Func<int, bool> isSource, int maxDist)
    {
        var dist = new int[_w * _h];
        Array.Fill(dist, int.MaxValue);
        var queue = new Queue<int>();
        for (int i = 0; i < dist.Length; i++)
            if (isSource(i)) { dist[i] = 0; queue.Enqueue(i); }
        while (queue.Count > 0)
        {
            int i = queue.Dequeue();
            int d = dist[i];
            if (d >= maxDist) continue;
            int x = i % _w, y = i / _w;
            for (int k = 0; k < 8; k++)
            {
                int nx = x + Dx8[k], ny = y + Dy8[k];
                if ((uint)nx >= _w || (uint)ny >= _h) continue;
                int ni = Idx(nx, ny);
                if (dist[ni] <= d + 1) continue;
                dist[ni] = d + 1;
                queue.Enqueue(ni);
            }
        }
        return dist;
    }
}
