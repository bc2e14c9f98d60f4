/*
 * Plans and runs one AI company. Daily and Monthly are the entry points, and every action goes
 * through Run, which executes a player command as this company and counts issued and refused
 * commands in the shared AiState. Monthly grows running lines, reviews the ones losing money, and
 * then lets Plan turn ranked Candidates into Evaluate proposals that Start builds. Daily answers
 * bids and agreements, and Equip buys trains once a project's track is active. A project moves
 * from Construction to Equip to Running, or to Abandoned; a dropped project's key goes into a
 * bounded Failed list so the same pair is not proposed again. All spending checks share one rule:
 * keep a reserve of months of running cost, count the trains still owed to projects, and borrow
 * only within the personality's share of credit.
 */
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation.Ai;

/// <summary>
/// Il cervello di una compagnia IA per un giorno: linee da progettare, costruire, attrezzare, far
/// crescere o abbandonare; prestiti, azioni, industrie, offerte, convenzioni. Agisce solo coi
/// comandi di un giocatore, a nome della sua compagnia. Quel che deve durare sta in AiState.
/// </summary>
public sealed class AiAgent
{
    /// <summary>
    /// Rotations tried, in order, when placing a station or depot: straight ahead first, then pairs
    /// of equal turns to each side, each pair wider than the last.
    /// </summary>
    private static readonly double[] Turns = [0, 0.6, -0.6, 1.2, -1.2, 1.8, -1.8];

    private readonly World _w;
    private readonly WorldContext _ctx;
    private readonly AiState _s;
    private readonly GridPath _path;
    private readonly Company _c;
    private readonly AiPlanningParams _p;
    private readonly AiMarketParams _m;
    private readonly AiPersonalityDef _me;
    /// <summary>
    /// Chosen once, for the year the agent is built; a project stores the ids, and AddTrain falls
    /// back to these when a stored model is out of its era.
    /// </summary>
    private readonly VehicleDef? _loco;
    private readonly VehicleDef? _coach;
    /// <summary>
    /// Caches Estimators.WagonFor per good index, including a null result, so a good with no wagon
    /// is not looked up again.
    /// </summary>
    private readonly Dictionary<int, VehicleDef?> _wagons = [];

    public AiAgent(World w, WorldContext ctx, AiState state, GridPath path)
    {
        (_w, _ctx, _s, _path, _c) = (w, ctx, state, path, w.Company(state.Company));
        (_p, _m) = (w.Data.Ai.Planning, w.Data.Ai.Market);
        // An unknown personality id falls back to the first entry, so the data must define at
        // least one personality.
        _me = w.Data.Ai.Personalities.FirstOrDefault(p => p.Id == _c.AiPersonality) ?? w.Data.Ai.Personalities[0];
        _loco = Estimators.BestLocomotive(w, ctx.Year);
        _coach = Estimators.CoachFor(w, PaxClass.Worker, ctx.Year);
    }

    /// <summary>Capo di una linea: industria, città (Inner è il raggio dell'abitato), polo o stazione
    /// propria.</summary>
    private readonly record struct Anchor(Vec2 Pos, double Inner, int Ref, StationId Station);

    /// <summary>
    /// A rough candidate line. Key identifies the pair for Failed and for running projects, Units
    /// are the daily units already cut by AssumedEfficiency, Supply is valid only for spare-parts
    /// runs to an own depot, and Bonus is extra yearly revenue added before the return is tested.
    /// </summary>
    private sealed record Cand(AiProjectKind Kind, int Good, Anchor A, Anchor B, double Units, long Key,
        double Score, DepotId Supply, double Bonus);

    /// <summary>
    /// One costing of a line. Revenue and Cost are yearly, Capital is in cents, Minutes is one-way
    /// travel time, and Double tells whether the figures assume double track.
    /// </summary>
    private sealed record Est(VehicleDef Car, int Cars, int Trains, double Revenue,
        double Cost, long Capital, double Minutes, bool Double)
    {
        /// <summary>Yearly operating result over the capital.</summary>
        public double Roi => Capital > 0 ? (Revenue - Cost) / Capital : 0;
    }

    /// <summary>
    /// A candidate that passed Evaluate: the station positions, the found path, the depot position
    /// (null for supply runs, which reuse the supplied depot) and the final estimate.
    /// </summary>
    private sealed record Proposal(Cand C, Vec2 A, Vec2 B, List<Vec2> Path, Vec2? Depot, Est E);

    // ------------------------------------------------------------------ turni

    public void Daily()
    {
        // The maintenance policy is sent only once; the flag lives in AiState, so it survives a
        // new agent instance.
        if (!_s.PolicySet)
        {
            Run(new SetMaintenancePolicyCommand(MaintenanceScope.Company, 0, _me.MaintenancePolicy.ToString().ToLowerInvariant()));
            _s.PolicySet = true;
        }

        // A loan before the days in the red add up to bankruptcy.
        if (_c.Cash.IsNegative) Afford(0);
        AnswerBids();
        AnswerAgreements();
        // Projects still in Construction are retried every day; Equip returns at once until all of
        // their edges are active.
        foreach (AiProject pr in _s.Projects)
            if (pr.Stage is AiProjectStage.Construction or AiProjectStage.Equip) Equip(pr);
        Gridlock();
    }

    public void Monthly()
    {
        foreach (AiProject pr in _s.Projects)
            if (pr.Stage == AiProjectStage.Running && !pr.SupplyFor.IsValid) Grow(pr);
        // Review runs before Plan, so a project abandoned this month already counts as stopped
        // when new ones are weighed.
        Review();
        Plan();
        Finance();
        Shares();
        BuyIndustry();
    }

    /// <summary>
    /// Runs at once rather than through w.Enqueue: the agent needs the created ids now, queued
    /// results go to the server's sessions, and a replayed log must not hold what the agent issues
    /// again on replay.
    /// </summary>
    private CommandResult Run(GameCommand cmd)
    {
        // The issuer is forced to this company whatever the command carried.
        CommandResult r = CommandProcessor.Execute(_w, cmd with { Issuer = _c.Id }, _ctx);
        _s.Issued++;
        if (!r.Ok)
        {
            _s.Rejected++;
            // Each refusal raises Rejected; Plan stops once the share of refusals passes
            // MaxRejectedShare, and Equip compares this counter to tell a refusal apart from a
            // lack of cash.
            Trace($"{cmd.Type} rifiutato: {r.Message}");
        }

        return r;
    }

    private void Trace(string msg) => AiSystem.Trace?.Invoke($"{_c.Name} (giorno {_ctx.Day}): {msg}");

    // ------------------------------------------------------------------ denaro

    /// <summary>Costi di un mese: rotabili, stazioni, depositi, binari e rate dei prestiti.</summary>
    private double MonthlyCost()
    {
        var sp = _w.Data.Construction.Stations;
        var net = _w.Network;
        // Every term is yearly: vehicle running costs, platform upkeep per live station, depot
        // upkeep by size (zero for a size missing from the table), and track upkeep per kilometre
        // of edges that are not demolished.
        double year = _w.Vehicles.Where(v => v.Owner == _c.Id && !v.Sold).Sum(v => (double)v.Def.RunningCostPerYear)
            + net.Stations.Where(s => s.Owner == _c.Id && net.IsAlive(s)).Sum(s => s.Platforms * sp.UpkeepPerPlatformPerYear)
            + net.Depots.Where(d => d.Owner == _c.Id && net.IsAlive(d)).Sum(d => sp.DepotUpkeepPerYear.GetValueOrDefault(d.Size))
            + net.Edges.Where(e => e.Owner == _c.Id && e.State != EdgeState.Demolished).Sum(e => e.Length / 1000 * _p.TrackUpkeepPerKmPerYear);
        // The yearly total is spread over the months of the calendar; loan instalments are already
        // monthly, so they are added as they are.
        return year / _w.Calendar.MonthsPerYear
               + _c.Loans.Sum(l => FinanceSystem.MonthlyPayment(l.Remaining, l.AnnualRate, l.MonthsLeft).Cents);
    }

    /// <summary>
    /// Example: 40,000 cents of monthly cost and CashReserveMonths of 3 give a reserve of 120,000
    /// cents.
    /// </summary>
    private long Reserve() => (long)(MonthlyCost() * _p.CashReserveMonths);

    /// <summary>Trains still to buy for the projects under way.</summary>
    private long Committed() => _s.Projects.Where(p => p.Stage is AiProjectStage.Construction or AiProjectStage.Equip)
        .Sum(p => Math.Max(0, p.TrainsPlanned - p.Trains.Count) * (Def(p.Loco)?.Price + Def(p.Car)?.Price * p.CarsPerTrain ?? 0));

    private VehicleDef? Def(string id) => _w.Data.TryVehicle(id, out VehicleDef? d) ? d : null;

    /// <summary>La quota di fido della personalità, meno il debito.</summary>
    private long Credit() => _c.Receivership ? 0
        : Math.Max(0, (long)(FinanceSystem.MaxLoan(_w, _c).Cents * _me.LoanShareOfCredit) - _c.Debt.Cents);

    /// <summary>
    /// Spendable money: cash less reserve and owed trains, plus the credit still open. Plan
    /// compares project capital against this before starting anything.
    /// </summary>
    private long Budget() => _c.Cash.Cents - Reserve() - Committed() + Credit();

    /// <summary>Cassa per una spesa oltre la riserva, col prestito che manca.</summary>
    private bool Afford(long cents)
    {
        // Example: spending 1,000 with a reserve of 500 and cash of 1,200 leaves 300 missing, so a
        // loan of 300 is taken if credit allows. Zero or less needs no loan.
        long missing = cents + Reserve() - _c.Cash.Cents;
        // The loan must cover the whole gap; a partial loan is never taken.
        return missing <= 0 || (missing <= Credit() && Run(new TakeLoanCommand(new Money(missing))).Ok);
    }

    /// <summary>La cassa oltre RepayCashMonths estingue prima i prestiti più cari.</summary>
    private void Finance()
    {
        // Cash kept back for repayment is larger than the normal reserve: RepayCashMonths of
        // running cost plus trains still owed.
        long surplus = _c.Cash.Cents - Committed() - (long)(MonthlyCost() * _p.RepayCashMonths);
        foreach (Loan l in _c.Loans.OrderByDescending(l => l.AnnualRate).ToList())
        {
            // The most expensive loans are paid first, each as far as the surplus reaches. A
            // refused payment leaves the surplus for the next loan.
            long pay = Math.Min(surplus, l.Remaining.Cents);
            if (pay > 0 && Run(new RepayLoanCommand(l.Id, new Money(pay))).Ok) surplus -= pay;
        }
    }

    // ------------------------------------------------------------------ progetti

    private void Forget(long key, string why)
    {
        Trace($"progetto {key:X} scartato: {why}");
        // Oldest keys are dropped first so the list holds at most FailedMemory keys; a limit of
        // zero or less leaves it empty.
        _s.Failed.Add(key);
        while (_s.Failed.Count > Math.Max(0, _p.FailedMemory)) _s.Failed.RemoveAt(0);
    }

    /// <summary>
    /// Only town anchors have a positive Inner, so this is true when either end is a town.
    /// </summary>
    private static bool Town(Cand c) => c.A.Inner > 0 || c.B.Inner > 0;

    /// <summary>
    /// Lines that touch a town are held to a threshold scaled by TownRoiFactor; all others use the
    /// personality's bare threshold.
    /// </summary>
    private double Threshold(Cand c) => _me.RoiThreshold * (Town(c) ? _p.TownRoiFactor : 1);

    private void Plan()
    {
        // Too many refused commands: something is wrong.
        if (_s.RejectedShare > _p.MaxRejectedShare
            || (_s.Projects.Count > 0 && _ctx.Day - _s.Projects.Max(p => p.StartDay) < _p.IntervalDays)) return;
        int started = 0, evaluated = 0;
        foreach (Cand c in Candidates())
        {
            // evaluated++ counts the candidate before the test, so at most EvaluateTop candidates
            // reach Evaluate. Every candidate that is evaluated and fails is also added to Failed.
            if (started >= _p.MaxProjectsPerMonth || evaluated++ >= _p.EvaluateTop
                || _s.Projects.Count(p => p.Stage < AiProjectStage.Running) >= _p.MaxConcurrentProjects) break;
            if (Evaluate(c) is not { } pp) continue;
            // New shares for a project that pays but does not fit the budget.
            if (pp.E.Capital > Budget() && _c.Listed && (double)_c.Shares.Public / _c.Shares.Total + _m.IssueShare
                <= Math.Min(_m.IssueFloatMax, _w.Data.Balance.StockMarket.SecondaryMaxFloat))
                Run(new IpoCommand(_m.IssueShare));
            // Budget is read again here, so cash raised by the issue just above can let the
            // project start in the same pass.
            if (pp.E.Capital <= Budget() && Start(pp)) started++;
        }
    }

    /// <summary>
    /// The Ref bits from 20 upward tag the anchor kind (0 industry, 1 town, 2 hub, 3 station), so
    /// equal ids of different kinds give different keys.
    /// </summary>
    private static Anchor Of(Industry i) => new(i.Position, 0, i.Id.Value, StationId.None);
    /// <summary>
    /// A town's Inner is its radius in metres, so stations are placed measured from the edge of the
    /// built-up area.
    /// </summary>
    private Anchor Of(Town t) => new(t.Position, t.RadiusCells * _w.Terrain.CellSizeM, (1 << 20) | t.Id.Value, StationId.None);
    private static Anchor Of(Hub h) => new(h.Position, 0, (2 << 20) | h.Id.Value, StationId.None);
    /// <summary>
    /// Only a station anchor carries a valid Station; Place and Start then reuse that station
    /// rather than build a new one.
    /// </summary>
    private static Anchor Of(Station s) => new(s.Position, 0, (3 << 20) | s.Id.Value, s.Id);

    private VehicleDef? Wagon(int good) =>
        _wagons.TryGetValue(good, out VehicleDef? v) ? v : _wagons[good] = Estimators.WagonFor(_w, good, _ctx.Year);

    /// <summary>La classe di binario più economica dell'epoca.</summary>
    private (string Id, double MinRadius, double Speed) TrackClass()
    {
        // Among classes open in this year that have a speed class, the one with the lowest cost
        // multiplier wins, with ties going to the faster one; First throws if none qualify.
        var best = _w.Data.Eras.TrackClasses.Where(t => t.From <= _ctx.Year)
            .Select(t => (t, s: _w.Data.Construction.SpeedClasses.FirstOrDefault(s => s.TrackClass == t.Id)))
            .Where(x => x.s is not null).OrderBy(x => x.s!.CostMultiplier).ThenByDescending(x => x.t.SpeedKmh).First();
        return (best.t.Id, best.s!.MinRadiusM, best.t.SpeedKmh);
    }

    /// <summary>
    /// The depot size with the lowest build cost in the table.
    /// </summary>
    private string DepotSize => _w.Data.Construction.Costs.DepotBySize.MinBy(kv => kv.Value).Key;

    /// <summary>
    /// Il conto di una linea a km in linea d'aria (tariffa) e trackKm di binario (tempi): treni per
    /// le unità al giorno, ricavi e costi annui, capitale. Su binario semplice basta un treno (si
    /// incrociano solo in stazione); sul doppio fino a TrainsPerLine e a room. Vale il migliore.
    /// </summary>
    private Est? Estimate(AiProjectKind kind, int good, double km, double trackKm, double units, long infra,
        long single, long dbl, double trackSpeed, int room)
    {
        // Commuter lines carry Worker passengers in the coach chosen at construction; freight
        // lines use the cached wagon for the good.
        VehicleDef? car = kind == AiProjectKind.Freight ? Wagon(good) : _coach;
        if (_loco is null || car is null) return null;
        var sp = _w.Data.Construction.Stations;
        // One vehicle slot is kept for the locomotive.
        int cars = Math.Clamp(_p.WagonsPerTrain, 1, _w.Data.Construction.Operations.MaxVehiclesPerTrain - 1);
        // Trains run at the slowest of track, locomotive and car.
        double days = Estimators.RoundTripDays(_w, trackKm, Math.Min(trackSpeed, Math.Min(_loco.MaxSpeedKmh, car.MaxSpeedKmh)));
        // Units one train moves per day. Example: 5 cars of 40 over a 2-day round trip give 100.
        // Capacity is used before PaxCapacity.
        double perTrain = cars * (car.Capacity ?? car.PaxCapacity ?? 0) / days;
        if (perTrain <= 0) return null;
        // Commuters ride twice a day, to work and back.
        double fare = kind == AiProjectKind.Freight ? Estimators.FreightPerUnit(_w, good, km)
            : 2 * Estimators.PassengerPerTrip(_w, PaxClass.Worker, km);
        // Fixed yearly cost: track upkeep, two stations of Platforms platforms each, and one depot
        // of the cheapest size.
        double fixedCost = trackKm * _p.TrackUpkeepPerKmPerYear + 2 * _p.Platforms * sp.UpkeepPerPlatformPerYear
                           + sp.DepotUpkeepPerYear.GetValueOrDefault(DepotSize);
        Est? best = null;
        foreach (bool two in new[] { false, true })
        {
            // Example: 250 units at 100 per train gives 3 trains. Single track is clamped to 1;
            // double track is clamped to the lesser of TrainsPerLine and room, but never below 1.
            int trains = Math.Clamp((int)Math.Ceiling(units / perTrain), 1, two ? Math.Max(1, Math.Min(_p.TrainsPerLine, room)) : 1);
            // When double track would still run a single train, it cannot beat single track, so
            // the loop stops.
            if (two && trains < 2) break;
            // Revenue counts only what the trains can carry, with at most the supplied units.
            var e = new Est(car, cars, trains, Math.Min(units, trains * perTrain) * _w.Calendar.DaysPerYear * fare,
                fixedCost + trains * Estimators.TrainCostPerYear(_w, _loco, car, cars),
                infra + (two ? dbl : single) + trains * Estimators.TrainPrice(_loco, car, cars),
                days * _w.Calendar.TrainMinutesPerDay / 2, two);
            // Ties keep single track, because it is tried first.
            if (best is null || e.Roi > best.Roi) best = e;
        }

        return best;
    }

    /// <summary>
    /// Coppie con un conto di massima: merci da un'industria non servita a chi le consuma, pendolari
    /// da una città ai posti liberi di un'industria, ricambi per i depositi sotto scorta.
    /// </summary>
    private List<Cand> Candidates()
    {
        var list = new List<Cand>();
        var net = _w.Network;
        var eb = _w.Data.Balance.Employment;
        int dpm = _w.Calendar.DaysPerMonth;
        var track = TrackClass();
        // An industry in any station's catchment gives its goods to that one.
        var served = net.Stations.Where(net.IsAlive).SelectMany(st => st.Industries).ToHashSet();
        foreach (Industry src in _w.Industries)
        {
            if (src.Closed || src.Level <= 0 || served.Contains(src.Id)) continue;
            var outs = src.Def.Recipe.Outputs;
            for (int o = 0; o < outs.Count; o++)
            {
                int g = outs[o].GoodIndex;
                if (_w.Data.Goods[g].Service) continue;
                // A plant whose inputs do not arrive makes nothing.
                double supply = (double)src.Def.Capacity(src.Level) / dpm * outs[o].PerCycle / outs[0].PerCycle
                                * (src.Def.Recipe.Inputs.Count == 0 ? 1 : src.InputStock.Any(x => x > 0) ? src.CovInput : 0);
                // A mine that runs dry before the horizon earns only for the years it has left.
                if (src.Def.Depletable && src.Site.IsValid)
                    supply *= Math.Min(1, _w.Sites[src.Site.Value].ReserveTonnes / (supply * _w.Calendar.DaysPerYear * _p.RevenueHorizonYears));
                foreach (Industry dst in _w.Industries)
                    if (!dst.Closed && dst.Level > 0 && dst.InputIndexOf(g) is int i and >= 0)
                        Add(AiProjectKind.Freight, g, Of(src), Of(dst),
                            Math.Min(supply, dst.CyclesPerDayAtFullCapacity(dpm) * dst.Def.Recipe.Inputs[i].PerCycle));
                foreach (Town t in _w.Towns) Add(AiProjectKind.Freight, g, Of(src), Of(t), Math.Min(supply, t.DemandToday[g]));
                // A hub takes its HubShare of its monthly capacity, turned into a daily amount.
                foreach (Hub h in _w.Hubs) Add(AiProjectKind.Freight, g, Of(src), Of(h), Math.Min(supply, h.MonthlyCapacity * _p.HubShare / dpm));
            }
        }

        foreach (Industry ind in _w.Industries)
        {
            if (ind.Closed || ind.Level <= 0) continue;
            // Open jobs are worker jobs not filled on site, less workers already under contract.
            double open = ind.JobsWorkers * (1 - _w.Data.Balance.Industry.OnSiteWorkerShare) - ind.ContractedWorkers;
            foreach (Town t in _w.Towns)
            {
                double n = Math.Min(open, t.FreeWorkers(_w.Data.Balance.Town)) * _p.CommuterCoverage;
                // A town within walking radius of the industry needs no line.
                if (n >= _p.MinCommuters && _w.TownEdgeDistanceKm(t, ind.Position) > eb.WalkRadiusKm)
                    Add(AiProjectKind.Commuter, -1, Of(t), Of(ind), n);
            }
        }

        // Without spare parts a depot's trains would earn NoPartsFactor of their revenue; the rest
        // counts for the line that brings them.
        int parts = _w.Data.SparePartsGood;
        foreach (Depot d in net.Depots)
        {
            // A depot is skipped when it already has its target stock or when a project still in
            // progress supplies it; a supply project that was abandoned does not block a new one.
            if (d.Owner != _c.Id || !net.IsAlive(d) || d.SpareParts >= d.PartsTarget
                || _s.Projects.Any(p => p.SupplyFor == d.Id && p.Stage != AiProjectStage.Abandoned)) continue;
            // The parts are delivered to the nearest own live station attached to the depot.
            Station? st = net.Stations.Where(s => s.Owner == _c.Id && net.IsAlive(s) && s.Depots.Contains(d.Id))
                .MinBy(s => Vec2.Distance(s.Position, d.Position));
            if (st is null) continue;
            // The daily need is at least one unit spread over a month.
            double need = Math.Max(1.0, d.PartsTarget - d.SpareParts) / dpm;
            double kept = (1 - _p.NoPartsFactor) * _w.Trains.Where(t => !t.Removed && t.HomeDepot == d.Id).Sum(t => t.RevenueLastYear);
            // Sources are industries that make spare parts, and hubs. The kept revenue is passed
            // as the bonus.
            foreach (Industry ind in _w.Industries)
                if (!ind.Closed && ind.Level > 0 && ind.OutputIndexOf(parts) >= 0) Add(AiProjectKind.Freight, parts, Of(ind), Of(st), need, d.Id, kept);
            foreach (Hub h in _w.Hubs) Add(AiProjectKind.Freight, parts, Of(h), Of(st), need, d.Id, kept);
        }

        // Only the MaxCandidates best-scored candidates are returned.
        return list.OrderByDescending(c => c.Score).Take(_p.MaxCandidates).ToList();

        void Add(AiProjectKind kind, int good, Anchor a, Anchor b, double units, DepotId? depot = null, double bonus = 0)
        {
            DepotId supply = depot ?? DepotId.None;
            double km = Vec2.Distance(a.Pos, b.Pos) / 1000;
            // Pairs outside the distance window or with no units are ignored.
            if (units <= 0 || km < _p.CandidateMinDistanceKm || km > _p.CandidateMaxDistanceKm) return;
            // Kind from bit 58, good + 1 from bit 44 (so commuter good -1 becomes 0), A.Ref from
            // bit 22 and B.Ref in the low 22 bits. The fields stay apart while anchor ids are
            // below 2^20.
            long key = ((long)kind << 58) | ((long)(good + 1) << 44) | ((long)a.Ref << 22) | (uint)b.Ref;
            if (_s.Failed.Contains(key) || _s.Projects.Any(p => p.Key == key)) return;
            // Rough: track a fifth longer than the straight line.
            long rough = Estimators.RoughTrackCost(_w, _c, km * 1.2);
            // A supply run builds one station, because its far end is an existing station, and no
            // depot, because it uses the depot it supplies. Other lines pay for two stations and a
            // depot.
            long infra = Estimators.StationCost(_w, _c, _p.Platforms)
                         * (supply.IsValid ? 1 : 2) + (supply.IsValid ? 0 : Estimators.DepotCost(_w, _c, DepotSize));
            if (Estimate(kind, good, km, km * 1.2, units * _p.AssumedEfficiency, infra, rough,
                    (long)(rough * _w.Data.Construction.Costs.DoubleTrackMultiplier), track.Speed, 2 * _p.Platforms - 1) is not { } e
                || (kind == AiProjectKind.Commuter
                    && e.Minutes + 2 * _p.StationOffsetsM.FirstOrDefault() / 1000 / eb.WalkSpeedKmh * 60 > eb.WorkerMaxMinutes)) return;
            var c = new Cand(kind, good, a, b, units * _p.AssumedEfficiency, key, 0, supply, bonus);
            double roi = (e with { Revenue = e.Revenue + bonus }).Roi;
            // The score favours town lines by TownBonus, but the threshold test uses the unboosted
            // return.
            if (roi >= Threshold(c)) list.Add(c with { Score = roi * (Town(c) ? 1 + _p.TownBonus : 1) });
        }
    }

    private bool Free(Vec2 p, params Vec2[] taken)
    {
        Terrain t = _w.Terrain;
        var net = _w.Network;
        // The minimum gap is two station areas plus one metre, and the map edge margin is two
        // cells.
        double gap = _w.Data.Construction.Stations.AreaRadiusM * 2 + 1, edge = 2 * t.CellSizeM;
        return p.X > edge && p.Y > edge && p.X < t.WidthM - edge && p.Y < t.HeightM - edge
               && _w.Sampler.TypeAt(p) is not (CellType.Town or CellType.Industry or CellType.Water or CellType.Sea or CellType.Marsh)
               && !net.Stations.Where(net.IsAlive).Select(s => s.Position)
                   .Concat(net.Depots.Where(net.IsAlive).Select(d => d.Position)).Concat(taken).Any(q => Vec2.Distance(q, p) < gap);
    }

    /// <summary>
    /// Rotates d counter-clockwise by a.
    /// </summary>
    private static Vec2 Turn(Vec2 d, double a) =>
        new(d.X * DMath.Cos(a) - d.Y * DMath.Sin(a), d.X * DMath.Sin(a) + d.Y * DMath.Cos(a));

    /// <summary>Stazione a StationOffsetsM dal capo, verso l'altro o di lato, nel bacino.</summary>
    private Vec2? Place(Anchor a, Vec2 toward, params Vec2[] taken)
    {
        // An existing station anchor keeps its own position.
        if (a.Station.IsValid) return a.Pos;
        Vec2 dir = (toward - a.Pos).Normalized();
        // Offsets beyond the catchment radius are never tried. Nearer offsets in the list are
        // tried before farther ones, and for each offset the turns are tried in Turns order.
        foreach (double off in _p.StationOffsetsM.Where(o => o <= _w.Data.Construction.Stations.CatchmentKm * 1000))
            foreach (double turn in Turns)
                if (a.Pos + Turn(dir, turn) * (a.Inner + off) is var p && Free(p, taken)) return p;
        return null;
    }

    private TrackPlan Preview(IReadOnlyList<Vec2> path, string cls, bool dbl = false) =>
        RailCommandHandlers.PreparePlan(_w, _c, new BuildTrackCommand(path, TrackClass: cls, DoubleTrack: dbl) { Issuer = _c.Id }).Plan;

    /// <summary>Stazioni, percorso, anteprime di binario e raccordo, conto; null se non si fa.</summary>
    private Proposal? Evaluate(Cand c)
    {
        Vec2? a = Place(c.A, c.B.Pos);
        // B is placed toward the chosen A and must keep clear of it.
        Vec2? b = a is null ? null : Place(c.B, a.Value, a.Value);
        if (a is null || b is null) return Drop("nessun posto libero per le stazioni");
        var track = TrackClass();
        List<Vec2>? path = _path.Find(_w, _c.Id, a.Value, b.Value, _p.PathMarginKm, _p.SimplifyToleranceM, track.MinRadius)
                           ?? _path.Find(_w, _c.Id, a.Value, b.Value, _p.PathMarginRetryKm, _p.SimplifyToleranceM, track.MinRadius);
        if (path is null || path.Count < 2) return Drop("nessun percorso");
        // The double-track preview may be invalid; its cost is then set so high that the double
        // option never wins.
        TrackPlan main = Preview(path, track.Id), two = Preview(path, track.Id, true);
        if (!main.Valid) return Drop(main.Errors[0].Message);
        long infra = (c.A.Station.IsValid ? 0 : Estimators.StationCost(_w, _c, Platforms(a.Value)))
                     + (c.B.Station.IsValid ? 0 : Estimators.StationCost(_w, _c, Platforms(b.Value)));
        Vec2? depot = null;
        if (!c.Supply.IsValid)
        {
            // The depot stands behind the first station, on a spur that prolongs the line.
            Vec2 back = (a.Value - path[1]).Normalized();
            foreach (double t in Turns)
            {
                Vec2 p = a.Value + Turn(back, t) * _p.DepotOffsetM;
                // The depot point must be free of both new stations, and its spur from depot to A
                // must preview as valid.
                if (!Free(p, a.Value, b.Value) || Preview([p, a.Value], track.Id) is not { Valid: true } spur) continue;
                depot = p;
                infra += spur.TotalCost.Cents + Estimators.DepotCost(_w, _c, DepotSize);
                break;
            }

            if (depot is null) return Drop("nessun posto per il deposito");
        }

        // An existing far-end station uses its real platform count; a new one uses the count
        // Platforms would build.
        int room = Room(c.A.Station, Platforms(a.Value), c.B.Station,
            c.B.Station.IsValid ? _w.Network.Stations[c.B.Station.Value].Platforms : Platforms(b.Value), LineId.None);
        Est? e = room < 1 ? null : Estimate(c.Kind, c.Good, Vec2.Distance(a.Value, b.Value) / 1000, main.LengthM / 1000,
            c.Units, infra, main.TotalCost.Cents, two.Valid ? two.TotalCost.Cents : long.MaxValue / 4, track.Speed, room);
        if (e is null) return Drop("nessun rotabile adatto o binario di stazione libero");
        // The bonus is added after estimating, so it raises revenue but never changes the number
        // of trains.
        e = e with { Revenue = e.Revenue + c.Bonus };
        if (e.Roi < Threshold(c)) return Drop($"ritorno {e.Roi:P1} sotto la soglia {Threshold(c):P1}");
        return new Proposal(c, a.Value, b.Value, path, depot, e);

        Proposal? Drop(string why)
        {
            // Every rejection records the key, so the same pair is skipped until it falls out of
            // Failed.
            Forget(c.Key, why);
            return null;
        }
    }

    /// <summary>
    /// Trains two stations hold without locking out: one fewer than their platforms, less other
    /// lines' trains. A train claims the far platform before entering single track.
    /// </summary>
    private int Room(StationId a, int platA, StationId b, int platB, LineId line) => platA + platB - 1
        - _w.Trains.Count(t => !t.Removed && t.Line.IsValid && t.Line != line
                               && _w.Lines[t.Line.Value].Stops.Any(s => s.Station == a || s.Station == b));

    private int Platforms(Vec2 p)
    {
        var sp = _w.Data.Construction.Stations;
        // Stations within catchment of a hub get HubPlatforms; the count is always clamped to
        // 1..MaxPlatforms.
        int n = _w.Hubs.Any(h => Vec2.Distance(h.Position, p) <= sp.CatchmentKm * 1000) ? _p.HubPlatforms : _p.Platforms;
        return Math.Clamp(n, 1, sp.MaxPlatforms);
    }

    /// <summary>Stazioni, binario (ExpectedCost dall'anteprima), deposito e raccordo; a un rifiuto
    /// si demolisce il fatto.</summary>
    private bool Start(Proposal pp)
    {
        // The whole capital, trains included, must be affordable before anything is built.
        if (!Afford(pp.E.Capital)) return false;
        var built = new List<(DemolishTarget Target, int Id)>();
        var pr = new AiProject
        {
            Id = _s.NextProjectId++, Kind = pp.C.Kind, Good = pp.C.Good, PaxClass = (int)PaxClass.Worker,
            Key = pp.C.Key, StartDay = _ctx.Day, CapitalCents = pp.E.Capital, RevenuePerYearCents = (long)pp.E.Revenue,
            TrainsPlanned = pp.E.Trains, Loco = _loco!.Id, Car = pp.E.Car.Id, CarsPerTrain = pp.E.Cars,
            SupplyFor = pp.C.Supply, Depot = pp.C.Supply,
        };
        // B is built only if A exists and the track only if B exists, so a failure stops the
        // chain.
        pr.StationA = pp.C.A.Station.IsValid ? pp.C.A.Station : Station(pp.A);
        pr.StationB = !pr.StationA.IsValid ? StationId.None : pp.C.B.Station.IsValid ? pp.C.B.Station : Station(pp.B);
        bool ok = pr.StationB.IsValid && Track(pp.Path, pp.E.Double);
        if (ok && pp.Depot is { } at)
        {
            CommandResult d = Run(new BuildDepotCommand(at, DepotSize));
            // The depot's id is recorded in built before the spur is laid, so a refused spur also
            // demolishes the depot.
            if (d.Ok) built.Add((DemolishTarget.Depot, (pr.Depot = new DepotId(d.Created[0])).Value));
            // The spur from depot to station A is always single track.
            ok = d.Ok && Track([at, pp.A], false);
        }

        if (!ok)
        {
            // Demolition runs in reverse order of building. Stations reused from anchors are never
            // in built and are kept.
            for (int i = built.Count - 1; i >= 0; i--) Run(new DemolishCommand(built[i].Target, built[i].Id));
            Forget(pr.Key, "costruzione rifiutata");
            return false;
        }

        pr.Stage = AiProjectStage.Construction;
        _s.Projects.Add(pr);
        Trace($"progetto {pr.Id} avviato: {pr.Kind} {pr.Good}, {new Money(pr.CapitalCents)}, ritorno {pp.E.Roi:P1}");
        return true;

        StationId Station(Vec2 p)
        {
            CommandResult r = Run(new BuildStationCommand(p, Platforms(p)));
            // Only the first created id is taken as the station.
            if (r.Ok) built.Add((DemolishTarget.Station, r.Created[0]));
            return r.Ok ? new StationId(r.Created[0]) : StationId.None;
        }

        bool Track(IReadOnlyList<Vec2> path, bool dbl)
        {
            string cls = TrackClass().Id;
            TrackPlan plan = Preview(path, cls, dbl);
            // The expected cost from the preview goes with the command.
            CommandResult? r = plan.Valid
                ? Run(new BuildTrackCommand(path, TrackClass: cls, DoubleTrack: dbl, ExpectedCostCents: plan.TotalCost.Cents))
                : null;
            if (r is not { Ok: true }) return false;
            // Only the first created edge id is kept; Equip, Grow and Review treat pr.Edges[0] as
            // the main line.
            built.Add((DemolishTarget.Edge, r.Created[0]));
            pr.Edges.Add(new EdgeId(r.Created[0]));
            return true;
        }
    }

    private VehicleDef? Current(string id, Func<VehicleDef?> instead) =>
        Def(id) is { } d && d.EraFrom <= _ctx.Year && !(d.EraTo is int to && _ctx.Year > to) ? d : instead();

    private bool AddTrain(AiProject pr)
    {
        VehicleDef? loco = Current(pr.Loco, () => _loco);
        VehicleDef? car = Current(pr.Car, () => pr.Kind == AiProjectKind.Freight ? Wagon(pr.Good) : _coach);
        // The fallback locomotive can be null, in which case no train is bought.
        if (loco is null || car is null || !Afford(Estimators.TrainPrice(loco, car, pr.CarsPerTrain))) return false;
        CommandResult l = Run(new BuyVehicleCommand(loco.Id, pr.Depot));
        // Cars are bought in one command for CarsPerTrain vehicles, and only after the locomotive
        // succeeds.
        CommandResult? cs = l.Ok ? Run(new BuyVehicleCommand(car.Id, pr.Depot, pr.CarsPerTrain)) : null;
        CommandResult? t = cs is { Ok: true }
            ? Run(new ComposeTrainCommand(pr.Depot, [new VehicleId(l.Created[0]), .. cs.Created.Select(v => new VehicleId(v))]))
            : null;
        if (t is not { Ok: true }) return false;
        pr.Trains.Add(new TrainId(t.Created[0]));
        // Trains added after the line exists are assigned at once; earlier ones are assigned when
        // Equip creates the line.
        if (pr.Line.IsValid) Run(new AssignTrainCommand(pr.Trains[^1], pr.Line));
        return true;
    }

    /// <summary>A binari aperti: treni, linea, servizio.</summary>
    private void Equip(AiProject pr)
    {
        // Any edge not yet active makes it wait for a later day.
        if (pr.Edges.Any(e => _w.Network.Edges[e.Value].State != EdgeState.Active)) return;
        pr.Stage = AiProjectStage.Equip;
        // Only the Rejected counter tells a refused command from an Afford failure, which issues
        // no command.
        long rejected = _s.Rejected;
        while (pr.Trains.Count < pr.TrainsPlanned)
        {
            if (AddTrain(pr)) continue;
            // Short of cash it waits; a refusal ends the project.
            if (_s.Rejected > rejected)
            {
                pr.Stage = AiProjectStage.Abandoned;
                Forget(pr.Key, "treni rifiutati");
            }

            return;
        }

        if (!pr.Line.IsValid)
        {
            // The line gets an empty name, the company colour and one stop at each station. A
            // refusal keeps the project in Equip for the next day.
            CommandResult r = Run(new CreateLineCommand("", _c.Color, [new LineStop(pr.StationA), new LineStop(pr.StationB)]));
            if (!r.Ok) return;
            pr.Line = new LineId(r.Created[0]);
            foreach (TrainId t in pr.Trains) Run(new AssignTrainCommand(t, pr.Line));
        }

        pr.Stage = AiProjectStage.Running;
        // Growth waits IntervalDays after service starts.
        pr.GrowAfterDay = _ctx.Day + _p.IntervalDays;
    }

    /// <summary>Carichi per AddTrainWaitingTrips viaggi in attesa, o pendolari fermi per la linea:
    /// binario doppio, poi un treno in più.</summary>
    private void Grow(AiProject pr)
    {
        var net = _w.Network;
        Station a = net.Stations[pr.StationA.Value];
        // Growth stops at MaxTrainsPerLine or when the two stations have no room left, with this
        // line's own trains not counted against the room.
        if (_ctx.Day < pr.GrowAfterDay || pr.Trains.Count >= Math.Min(_p.MaxTrainsPerLine,
                Room(pr.StationA, a.Platforms, pr.StationB, net.Stations[pr.StationB.Value].Platforms, pr.Line))) return;
        bool more = pr.Kind == AiProjectKind.Commuter
            ? _w.Industries.Any(i => i.WorkersReason == UncoveredReason.LineCapacity && i.WorkersReasonLine == pr.Line)
            : a.Waiting.Where(p => p.HopLine == pr.Line && !p.AwaitingConsumer).Sum(p => (long)p.Units)
              >= Math.Max(1, _p.AddTrainWaitingTrips * pr.CarsPerTrain * (Def(pr.Car)?.Capacity ?? 0));
        if (!more) return;
        // On single track a second train only waits for the first.
        TrackEdge main = net.Edges[pr.Edges[0].Value];
        bool done;
        if (!main.DoubleTrack)
        {
            // The upgrade is attempted only when the edge is active and free.
            if (main.State != EdgeState.Active || !RailNetwork.IsFree(main)) return;
            var costs = _w.Data.Construction.Costs;
            string cls = _w.Data.Eras.TrackClasses[main.TrackClass].Id;
            // The estimate is the extra over single track: (multiplier − 1) × length × base price
            // per metre × difficulty × speed class cost. One cent is added to the Afford amount.
            double cost = (costs.DoubleTrackMultiplier - 1) * main.Length * costs.BasePerMeter * _w.Difficulty.ConstructionCostMultiplier
                          * _w.Data.Construction.SpeedClasses.First(x => x.TrackClass == cls).CostMultiplier;
            done = Afford((long)cost + 1) && Run(new UpgradeTrackCommand(main.Id, cls, true, main.Electrified)).Ok;
        }
        else if (done = AddTrain(pr))
        {
            // TrainsPlanned follows the actual count so Committed does not count the new train as
            // still owed.
            pr.TrainsPlanned = pr.Trains.Count;
        }

        // Any step, doubling or a new train, restarts the wait of IntervalDays.
        if (done) pr.GrowAfterDay = _ctx.Day + _p.IntervalDays;
    }

    /// <summary>Un treno fermo oltre WaitWarningDays: un treno della linea va in riserva.</summary>
    private void Gridlock()
    {
        // At most one train is withdrawn per IntervalDays across all projects.
        if (_ctx.Day - _s.LastGridlockDay < _p.IntervalDays) return;
        // WaitWarningDays converted to ticks, to compare with WaitingSinceTick.
        long limit = (long)_w.Data.Construction.Operations.WaitWarningDays * _w.Calendar.TicksPerDay;
        AiProject? pr = _s.Projects.FirstOrDefault(p => p.Stage == AiProjectStage.Running && p.Trains.Count > 1
            && p.Trains.Any(t => _w.Trains[t.Value] is { State: TrainState.Waiting } tr && _ctx.Tick - tr.WaitingSinceTick > limit));
        if (pr is null) return;
        _s.LastGridlockDay = _ctx.Day;
        // The last train added goes to reserve. The wait is not restarted when the command is
        // refused.
        if (!Run(new SetReserveCommand(pr.Trains[^1], true)).Ok) return;
        pr.Trains.RemoveAt(pr.Trains.Count - 1);
        // Lowering TrainsPlanned keeps Equip and Committed from buying the train back.
        pr.TrainsPlanned = pr.Trains.Count;
        pr.GrowAfterDay = _ctx.Day + _p.IntervalDays;
    }

    /// <summary>
    /// Dopo un anno di servizio, una linea i cui ricavi annui non coprono quel che fermarla risparmia
    /// (manutenzione di treni e binari) si abbandona: treni in riserva, binario demolito.
    /// </summary>
    private void Review()
    {
        int dpy = _w.Calendar.DaysPerYear;
        foreach (AiProject pr in _s.Projects)
        {
            if (pr.Stage != AiProjectStage.Running || pr.Trains.Count == 0 || pr.SupplyFor.IsValid) continue;
            // Age is taken from the first vehicle of the first train.
            long since = _w.Vehicles[_w.Trains[pr.Trains[0].Value].Vehicles[0].Value].BoughtDay;
            if (_ctx.Day - since < dpy) continue;
            // Scales revenue to a year over the days since the later of purchase and the start of
            // last year. Example: 360-day years, day 1000, bought on day 300: the window starts at
            // 360, so 640 days and a scale of 360/640.
            double scale = (double)dpy / (_ctx.Day - Math.Max(since, _ctx.Day - _ctx.Day % dpy - dpy));
            var trains = pr.Trains.Select(id => _w.Trains[id.Value]).ToList();
            double revenue = trains.Sum(t => (double)t.RevenueLastYear + t.RevenueThisYear) * scale;
            double cost = trains.Sum(t => (double)t.MaintenanceLastYear + t.MaintenanceThisYear) * scale
                          + pr.Edges.Sum(e => _w.Network.Edges[e.Value].Length) / 1000 * _p.TrackUpkeepPerKmPerYear;
            if (revenue >= cost) continue;
            foreach (TrainId id in pr.Trains) Run(new SetReserveCommand(id, true));
            TrackEdge main = _w.Network.Edges[pr.Edges[0].Value];
            // The main edge is demolished only if free; the trains stay in reserve either way.
            if (RailNetwork.IsFree(main)) Run(new DemolishCommand(DemolishTarget.Edge, main.Id.Value));
            pr.Stage = AiProjectStage.Abandoned;
            Forget(pr.Key, $"linea in perdita: {new Money((long)revenue)} di ricavi contro {new Money((long)cost)}");
        }
    }

    // ------------------------------------------------------------------ mercato

    /// <summary>
    /// Offerte: da bersaglio, sotto FounderAcceptPremium (sopra, il fondatore aderisce da sé) ci si
    /// difende: riacquisto, cavaliere bianco o rifiuto; da socio si aderisce da HolderAcceptPremium.
    /// </summary>
    private void AnswerBids()
    {
        // Answers are remembered only for bids still open.
        _s.Responded.RemoveAll(id => !_w.Bids.Any(b => b.Id.Value == id && b.State == BidState.Open));
        foreach (TakeoverBid bid in _w.Bids.ToList())
        {
            if (bid.State != BidState.Open || bid.Bidder == _c.Id || bid.Knight == _c.Id || _s.Responded.Contains(bid.Id.Value)) continue;
            Company target = _w.Company(bid.Target);
            // Premium over the target's current price: a bid of 12 on a price of 10 is 0.2. The
            // divisor is at least 0.01.
            double premium = bid.PricePerShare / Math.Max(0.01, target.SharePrice) - 1;
            if (target.Id != _c.Id)
            {
                // As a holder, it accepts only with shares in the target and a premium of at least
                // HolderAcceptPremium; it answers each bid only once.
                if (target.Shares.Of(_c.Id) <= 0 || premium < _m.HolderAcceptPremium) continue;
                _s.Responded.Add(bid.Id.Value);
                Run(new RespondBidCommand(bid.Id, true));
                continue;
            }

            _s.Responded.Add(bid.Id.Value);
            // At or above FounderAcceptPremium it sends no answer, but the bid is still marked as
            // handled.
            if (premium >= _m.FounderAcceptPremium) continue;
            long free = Corporate.FreeFloat(_w, _c);
            double knightCost = free * bid.PricePerShare * (1 + _w.Data.Balance.StockMarket.WhiteKnightPremium);
            // A knight must be another AI company that is not the bidder and holds cash of at
            // least KnightCashMultiple times the cost of buying the free float at the bid price
            // plus WhiteKnightPremium; the one with the most cash wins.
            Company? knight = _w.Companies.Where(k => !k.IsPlayer && !k.Defunct && k.Id != _c.Id && k.Id != bid.Bidder
                                                      && free > 0 && k.Cash.Cents >= knightCost * _m.KnightCashMultiple)
                .MaxBy(k => k.Cash.Cents);
            Run(new RespondBidCommand(bid.Id, false)
            {
                Defense = free > 0 && free * Corporate.Ask(_w, _c) <= Math.Max(0, _c.Cash.Cents) * _m.BuybackCashShare
                    ? BidDefense.Buyback : knight is null ? BidDefense.Reject : BidDefense.WhiteKnight,
                Knight = knight?.Id ?? CompanyId.None,
            });
        }
    }

    /// <summary>Convenzioni: sì se i pendolari vi arrivano già con CommuterCoverage (saltarle costa).</summary>
    private void AnswerAgreements()
    {
        foreach (CommuteAgreement a in _w.Agreements.Where(a => a.State == AgreementState.Proposed && a.Carrier == _c.Id).ToList())
        {
            // Only walking-free commutes this company already carries to that industry count.
            var mine = _w.Commutes.Where(c => !c.Walking && c.Carrier == _c.Id && c.Workplace == WorkplaceRef.Of(a.Industry)).ToList();
            // With no such commutes the agreement is rejected.
            Run(mine.Count > 0 && mine.Average(c => c.Coverage) >= _p.CommuterCoverage
                ? new AcceptAgreementCommand(a.Id) : new RejectAgreementCommand(a.Id));
        }
    }

    /// <summary>
    /// Borsa: a corto di cassa si vende; senza debiti e con cassa d'avanzo si compra (chi gioca, se
    /// preso di mira, o chi rende di più) e, oltre BidMinStake, si offre per il controllo.
    /// </summary>
    private void Shares()
    {
        var sm = _w.Data.Balance.StockMarket;
        if (_c.Cash.Cents < Reserve())
        {
            // Below the reserve it sells, in the first company where it holds shares, up to the
            // daily trade cap, and buys nothing this month.
            if (_w.Companies.FirstOrDefault(o => o.Id != _c.Id && !o.Defunct && o.Shares.Of(_c.Id) > 0) is { } held)
                Run(new SellSharesCommand(held.Id, Math.Min(held.Shares.Of(_c.Id), (long)(held.Shares.Total * sm.MaxDailyTradeShare)), Money.Zero));
            return;
        }

        long spare = _c.Cash.Cents - Committed() - (long)(MonthlyCost() * _p.RepayCashMonths);
        // Buying needs a personality that buys shares, no debt and positive spare cash.
        if (!_me.BuysShares || _c.Debt.Cents > 0 || spare <= 0) return;
        Company player = _w.Player;
        bool Open(Company o) => o.Listed && !o.Defunct && o.Id != _c.Id && o.ControlledBy != _c.Id;
        // A predatory personality aims at the player until its stake reaches PredatoryStakeTarget;
        // otherwise it picks the profitable company with the best profit-to-market-cap ratio.
        Company? target = _me.TargetsPlayer && Open(player) && player.Shares.FractionOf(_c.Id) < _m.PredatoryStakeTarget
            ? player
            : _w.Companies.Where(o => Open(o) && o.AnnualProfit > 0).MaxBy(o => o.AnnualProfit / Math.Max(1, o.MarketCap));
        if (target is null) return;
        bool shielded = target.IsPlayer && _w.Difficulty.PlayerTakeover == TakeoverRule.Disabled;
        long have = target.Shares.Of(_c.Id);
        // The bid asks for just over the control share, capped at all shares.
        double share = Math.Min(1, sm.ControlShare + 0.01);
        // The premium is kept strictly inside the market's allowed range, and the price is rounded
        // up.
        double price = Math.Ceiling(target.SharePrice * (1 + Math.Clamp(_m.BidPremium, sm.BidPremiumMin + 0.001, sm.BidPremiumMax - 0.001)));
        if (target.Shares.FractionOf(_c.Id) >= _m.BidMinStake && !shielded
            && !_w.Bids.Any(b => b.State == BidState.Open && b.Target == target.Id)
            && _c.Cash.Cents >= (Math.Ceiling(share * target.Shares.Outstanding) - have) * price * _m.BidCashMultiple)
        {
            Run(new LaunchBidCommand(target.Id, new Money((long)price), share));
            return;
        }

        // Shares to buy: SharesCashShare of spare cash at the ask price, capped by the daily trade
        // share and the free float.
        long n = Math.Min((long)(spare * _m.SharesCashShare / Math.Max(0.01, Corporate.Ask(_w, target))),
            Math.Min((long)(target.Shares.Total * sm.MaxDailyTradeShare), Corporate.FreeFloat(_w, target)));
        // A player shielded from takeover is bought only up to the control share.
        if (shielded) n = Math.Min(n, (long)(sm.ControlShare * target.Shares.Outstanding) - have);
        // A predatory buyer stops one share past its target stake.
        if (target.IsPlayer && _me.TargetsPlayer) n = Math.Min(n, (long)(_m.PredatoryStakeTarget * target.Shares.Outstanding) - have + 1);
        if (n > 0) Run(new BuySharesCommand(target.Id, n, Money.Zero));
    }

    /// <summary>Ogni anno l'industria servita più redditizia, oltre IndustryMinMargin e entro
    /// IndustryMaxCashShare della cassa.</summary>
    private void BuyIndustry()
    {
        // One attempt per calendar year, and only once the company's tier unlocks buying industry.
        if (_s.LastIndustryYear == _ctx.Year || !Tiers.Unlocks(_w, _c).BuyIndustry) return;
        _s.LastIndustryYear = _ctx.Year;
        long budget = (long)((_c.Cash.Cents - Reserve() - Committed()) * _m.IndustryMaxCashShare);
        var net = _w.Network;
        // Candidates are unowned, open industries in the catchment of this company's live
        // stations, with at least IndustryMinMargin and a valuation within budget; the highest
        // margin wins.
        Industry? best = net.Stations.Where(s => s.Owner == _c.Id && net.IsAlive(s))
            .SelectMany(s => s.Industries).Distinct().Select(_w.Industry)
            .Where(i => !i.Owner.IsValid && !i.Closed && i.Level > 0 && i.Margin >= _m.IndustryMinMargin
                        && IndustryMath.Valuation(_w, i).Cents <= budget)
            .MaxBy(i => i.Margin);
        if (best is not null) Run(new BuyIndustryCommand(best.Id, IndustryMath.Valuation(_w, best)));
    }
}
