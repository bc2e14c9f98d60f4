/*
 * Holds all game state for one simulation: map entities, companies, rail network, money ledger,
 * clock, and a root random generator from which named streams are forked. Tick runs the system
 * pipeline against the shared WorldContext and only then advances the clock, so every system sees
 * the clock as it was before the advance. Callers queue commands, the pipeline dequeues them, and
 * results collect until DrainResults hands them out. Settings records for a built world and for a
 * new game, plus a block of id counters, sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation.Ai;
using RailEnterprise.Core.Time;

namespace RailEnterprise.Core.Simulation;

/// <summary>
/// Resolved settings fixed at world creation; every property is required, so none can be left
/// unset.
/// </summary>
public sealed class WorldSettings
{
    public required ulong Seed { get; init; }
    public required int SizeKm { get; init; }
    public required int StartYear { get; init; }
    public required string RegionId { get; init; }
    public required DifficultyDef Difficulty { get; init; }
    public required EndlessFlags Endless { get; init; }
}

/// <summary>
/// Defaults for a new game; a null StartYear means the balance data's default year, and
/// DifficultyOverride, when set, replaces the preset named by DifficultyId.
/// </summary>
public sealed record NewGameSettings
{
    public ulong Seed { get; init; } = 1;
    public int SizeKm { get; init; } = 128;
    public int? StartYear { get; init; }
    public string DifficultyId { get; init; } = "imprenditore";
    public DifficultyDef? DifficultyOverride { get; init; }
    public EndlessFlags Endless { get; init; } = EndlessFlags.Default;
    public string RegionId { get; init; } = "valdoria";
    public string PlayerCompanyName { get; init; } = "Società Ferroviaria Valdoria";
}

/// <summary>
/// All game state. The steps of the simulation are in <see cref="SystemPipeline"/>.
/// Nothing in this class decides economics: it holds.
/// </summary>
public sealed class World
{
    /// <summary>
    /// Ordinal comparison keeps stream lookup and ordering independent of culture.
    /// </summary>
    private readonly Dictionary<string, Rng> _streams = new(StringComparer.Ordinal);
    private readonly Queue<GameCommand> _commands = new();
    private readonly List<CommandResult> _results = new();

    // Map
    public List<ResourceSite> Sites { get; } = new();
    public List<Town> Towns { get; } = new();
    public List<Industry> Industries { get; } = new();
    public List<Hub> Hubs { get; } = new();

    // Companies
    public List<Company> Companies { get; } = new();
    public List<CommuteContract> Commutes { get; } = new();
    public List<CommuteAgreement> Agreements { get; } = new();
    public List<TakeoverBid> Bids { get; } = new();
    public List<Auction> Auctions { get; } = new();
    public List<AiState> AiStates { get; } = new();
    /// <summary>
    /// Starts at int.MinValue, below any real year.
    /// </summary>
    public int LastCompetitorYear { get; set; } = int.MinValue;

    // Rail
    public RailNetwork Network { get; } = new();
    public List<Vehicle> Vehicles { get; } = new();
    public List<Train> Trains { get; } = new();
    public List<Line> Lines { get; } = new();
    public Pathfinder Pathfinder { get; } = new();

    /// <summary>Derived per-line graphs.</summary>
    public LineGraphCache LineGraphs { get; } = new();

    // Events and reports
    public EventLog Events { get; } = new();
    public List<FleetAlert> Alerts { get; } = new();

    // Ids for the entities stored in collections the system knows (contracts, loans, packets...).
    public IdCounters NextIds { get; } = new();

    /// <summary>
    /// -1 until a hash day is recorded.
    /// </summary>
    public long LastHashDay { get; internal set; } = -1;

    public World(GameData data, WorldSettings settings, Terrain terrain, MapSide seaSide)
    {
        Data = data;
        Settings = settings;
        Calendar = new Calendar(data.Balance.Time, settings.StartYear);
        Clock = new GameClock(Calendar);
        Rng = new Rng(settings.Seed);
        Terrain = terrain;
        Sampler = new TerrainSampler(terrain);
        SeaSide = seaSide;
        Market = new Market(data);
        Goods = new GoodsCounters(data.GoodCount);
        // The ledger resolves accounts by indexing Companies and Industries with the id value, so
        // every id must equal its list position.
        Money = new MoneyLedger(id => Companies[id.Value], id => Industries[id.Value]);
        // Context is built before Pipeline and is shared by all systems on every tick.
        Context = new WorldContext(this);
        Pipeline = SystemPipeline.CreateDefault();
        TerrainHash = terrain.ComputeHash();
    }

    public GameData Data { get; }
    public WorldSettings Settings { get; }
    public DifficultyDef Difficulty => Settings.Difficulty;
    public Calendar Calendar { get; }
    public GameClock Clock { get; }

    /// <summary>Root of the deterministic tree.</summary>
    public Rng Rng { get; }

    public Terrain Terrain { get; }

    public TerrainSampler Sampler { get; }

    public MapSide SeaSide { get; }
    public ulong TerrainHash { get; internal set; }

    public GameOverState GameOver { get; set; }

    public bool AiPaused { get; set; }
    public Market Market { get; }
    public MoneyLedger Money { get; }
    public GoodsCounters Goods { get; }
    /// <summary>
    /// LINQ First throws if no company has IsPlayer set.
    /// </summary>
    public Company Player => Companies.First(c => c.IsPlayer);

    public WorldContext Context { get; }
    public SystemPipeline Pipeline { get; }

    /// <summary>Hash of the most recent step (determinism).</summary>
    public ulong LastStateHash { get; internal set; }

    /// <summary>Spawns this year.</summary>
    public int SpawnedThisYear { get; internal set; }

    /// <summary>Commands applied, for replay/debug.</summary>
    public List<(long Tick, GameCommand Command)>? CommandLog { get; set; }

    // ---- Random streams at (seed, stream name): insertion order never matters ----

    public Rng Stream(string name)
    {
        // A stream is forked from the root Rng by name on first request and stored, so later calls
        // for the same name return the stored entry, not a new fork.
        if (!_streams.TryGetValue(name, out Rng r))
        {
            r = Rng.Fork(name);
            _streams[name] = r;
        }

        return r;
    }

    /// <summary>Current state of every stream, in ordinal name order.</summary>
    public IEnumerable<KeyValuePair<string, Rng>> Streams =>
        _streams.OrderBy(kv => kv.Key, StringComparer.Ordinal);

    /// <summary>
    /// Overwrites or adds the named stream's state without forking.
    /// </summary>
    internal void RestoreStream(string name, Rng rng) => _streams[name] = rng;

    // ---- Commands: enqueued by the UI, drained by the CommandSystem at the start of the tick ----

    public void Enqueue(GameCommand command) => _commands.Enqueue(command);

    internal bool TryDequeueCommand(out GameCommand? command) => _commands.TryDequeue(out command);

    internal void AddResult(CommandResult result) => _results.Add(result);

    /// <summary>
    /// Copies then clears, so each result is handed out once; a second call with no new commands
    /// returns an empty list.
    /// </summary>
    public List<CommandResult> DrainResults()
    {
        List<CommandResult> r = new(_results);
        _results.Clear();
        return r;
    }

    // ---- Running ----

    /// <summary>Runs exactly one tick (all systems in order).</summary>
    public void Tick()
    {
        // The pipeline runs before Clock.Advance, which is why ClockSystem snapshots the
        // pre-advance values.
        Pipeline.Run(Context);
        Clock.Advance();
    }

    public void RunTicks(long n)
    {
        for (long i = 0; i < n; i++) Tick();
    }

    /// <summary>
    /// days is widened to long before the multiplication, so a large day count times ticks per day
    /// is computed in 64 bits.
    /// </summary>
    public void RunDays(int days) => RunTicks((long)days * Calendar.TicksPerDay);

    public void RunYears(int years) => RunDays(years * Calendar.DaysPerYear);
    /// <summary>
    /// Town, Industry and Company index the lists by id value and rely on ids equalling positions.
    /// </summary>
    public Town Town(TownId id) => Towns[id.Value];

    public Industry Industry(IndustryId id) => Industries[id.Value];

    public Company Company(CompanyId id) => Companies[id.Value];

    /// <summary>Distance from town edge to a point, km (0 inside the town).</summary>
    public double TownEdgeDistanceKm(Town town, Vec2 p) =>
        Math.Max(0.0, (Vec2.Distance(town.Position, p) - (town.RadiusCells * Terrain.CellSizeM)) / 1000.0);

    /// <summary>
    /// Counts a good wherever it sits: freight packets waiting at stations or carried by trains,
    /// town stock, depot and industry holdings, and industry input and output stocks.
    /// </summary>
    public long TotalStock(int good)
    {
        long total = 0;
        foreach (Station s in Network.Stations)
        foreach (Packet p in s.Waiting)
            if (p.Kind == PacketKind.Freight && p.Good == good) total += p.Units;
        foreach (Train t in Trains)
        foreach (Packet p in t.Cargo)
            if (p.Kind == PacketKind.Freight && p.Good == good) total += p.Units;
        foreach (Town t in Towns) total += t.Stock[good];
        // Depots and industries hold spare parts and machinery in dedicated fields, so those are
        // added only when the requested good is that good.
        if (good == Data.SparePartsGood)
            foreach (Depot d in Network.Depots) total += d.SpareParts;
        foreach (Industry ind in Industries)
        {
            if (good == Data.SparePartsGood) total += ind.SpareParts;
            if (good == Data.MachineryGood) total += ind.Machinery;
            // InputIndexOf and OutputIndexOf return a negative index when the industry does not
            // use the good, which skips the add.
            int ii = ind.InputIndexOf(good);
            if (ii >= 0) total += ind.InputStock[ii];
            int oi = ind.OutputIndexOf(good);
            if (oi >= 0) total += ind.OutputStock[oi];
        }

        return total;
    }

    /// <summary>Consistency: all cash in the world, an invariant the ledger guarantees.</summary>
    public long MoneyBalanceSum()
    {
        // Includes the External account, so money moved from it into a company, such as starting
        // capital, leaves the total unchanged.
        long total = Money.External.Cents;
        foreach (Company c in Companies) total += c.Cash.Cents;
        foreach (Industry i in Industries) total += i.Cash.Cents;
        return total;
    }
}

/// <summary>Monotone id counter for mutable collections stored in the world.</summary>
public sealed class IdCounters
{
    /// <summary>
    /// Plain settable ints starting at 0; nothing in this class increments them.
    /// </summary>
    public int Contract { get; set; }
    public int Loan { get; set; }
    public int Industry { get; set; }
    public int Station { get; set; }
    public int Node { get; set; }
    public int Edge { get; set; }
    public int Signal { get; set; }
    public int Train { get; set; }
    public int Vehicle { get; set; }
    public int Line { get; set; }
    public int Packet { get; set; }
    public int Depot { get; set; }
    public int Work { get; set; }
    public int Bid { get; set; }
    public int Agreement { get; set; }
}
