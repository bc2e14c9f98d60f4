/*
 * Matches jobs at operating industries and live depots with town labour, first on foot for nearby
 * towns and then by rail along each company's line graph, and records each match as a commute
 * contract in the world. Step acts once per new day: it turns the previous day's arrivals into
 * presence and agreement coverage, on a new month rebuilds all contracts and handles agreement
 * fees and proposals, and finally sends a passenger packet for every rail contract. The contract
 * list, the towns' employed counters, the workplaces' contracted counters and each agreement's
 * daily arrivals are shared by all these steps, so their order in Step matters.
 */
using System;
using System.Collections.Generic;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Occupazione: abbina i posti di lavoro di fabbriche e depositi alle città, a piedi per i vicini
/// o in treno lungo le linee delle compagnie; ogni giorno aggiorna le presenze, le convenzioni e
/// genera i pendolari, ogni mese riassegna i contratti e gestisce quote e proposte di convenzione.
/// </summary>
public sealed class EmploymentSystem : ISimSystem
{
    public string Name => "Commuting";

    public void Step(WorldContext ctx)
    {
        // Ticks within the same day return here, so every step below runs at most once per
        // simulated day.
        if (!ctx.IsNewDay)
            return;
        // Presence comes first because it reads and clears each contract's arrivals and credits
        // them to active agreements, which UpdateAgreements then reads and clears.
        UpdatePresence(ctx);
        UpdateAgreements(ctx);
        if (ctx.IsNewMonth)
        {
            // Rematch runs before MonthlyAgreements so that proposals count seats from this
            // month's rebuilt rail contracts.
            Rematch(ctx);
            MonthlyAgreements(ctx);
        }
        // Runs after any rematch, so contracts created today already send passengers today.
        GeneratePassengers(ctx);
    }

    /// <summary>I posti di lavoro: le fabbriche operative e i depositi funzionanti.</summary>
    public static void Workplaces(World w, List<IWorkplace> into)
    {
        // The list is cleared so callers can reuse it; industries come before depots, which is the
        // order in which workplaces get first pick of walkers and rail commuters.
        into.Clear();
        foreach (var b in w.Industries)
            // Le fabbriche chiuse non assumono.
            if (!b.Closed && b.Level > 0)
                into.Add(b);
        foreach (var d in w.Network.Depots)
            if (w.Network.IsAlive(d))
                into.Add(d);
    }

    /// <summary>
    /// The index is looked up in the depot list or the industry list depending on the kind, so it
    /// must be valid for that list.
    /// </summary>
    public static IWorkplace Workplace(World w, WorkplaceRef r) =>
        r.Kind == WorkplaceKind.Depot ? (IWorkplace)w.Network.Depots[r.Index] : w.Industries[r.Index];

    /// <summary>Il luogo è in servizio: una fabbrica non chiusa, un depot esistente.</summary>
    private static bool Hiring(World w, WorkplaceRef r) =>
        r.Kind == WorkplaceKind.Depot
            ? w.Network.IsAlive(w.Network.Depots[r.Index])
            : !w.Industries[r.Index].Closed && w.Industries[r.Index].Level > 0;

    /// <summary>
    /// Quota dei posti coperta sul posto, senza pendolari: per le fabbriche quella del bilancio
    /// per classe, per i depositi nessuna.
    /// </summary>
    private static double OnSiteShare(World w, IWorkplace p, PaxClass cls)
    {
        // Only industries have an on-site share; depots return zero, so all their jobs must be
        // filled by contracts.
        if (p is not Industry)
            return 0.0;
        var b = w.Data.Balance.Industry;
        return cls == PaxClass.Staff ? b.OnSiteStaffShare : b.OnSiteWorkerShare;
    }

    /// <summary>
    /// Used by MatchRail to decide which stations can act as the work end of a rail trip.
    /// </summary>
    private static bool Serves(Station s, IWorkplace p) => p switch
    {
        Industry i => s.Industries.Contains(i.Id),
        Depot d => s.Depots.Contains(d.Id),
        _ => false,
    };

    /// <summary>
    /// Walking contracts are discarded and regenerated, while rail contracts survive unless
    /// validation dissolves them; town and workplace counters are then rebuilt from the survivors,
    /// so FreeWorkers and OpenJobs see consistent numbers before new matching. Walking matches are
    /// done for every workplace before any rail match, so walkers take priority.
    /// </summary>
    public static void Rematch(WorldContext ctx)
    {
        var w = ctx.World;
        var t = w.Data.Balance.Town;
        var eb = w.Data.Balance.Employment;

        // Clearing these first leaves only rail contracts for validation and frees their headcount
        // for this month's matching.
        w.Commutes.RemoveAll(c => c.Walking); // i contratti a piedi si ricalcolano: mai durevoli

        // I contratti ferroviari che non reggono più si sciolgono.
        ValidateRailContracts(ctx);

        // Base locale: i servizi cittadini, poi gli occupati dei contratti rimasti.
        foreach (var town in w.Towns)
        {
            var cap = town.Workforce(t);
            // Service jobs take a population share capped by the workforce: population 10000 with
            // a share of 0.2 gives 2000, unless Workforce returns less.
            town.ServiceJobs = Math.Min(cap, (int)(town.Population * t.ServiceJobsShare));
            town.EmployedWorkers = town.ServiceJobs;
            // Service jobs count only as workers, so staff employment starts from zero.
            town.EmployedStaff = 0;
        }
        foreach (var c in w.Commutes)
        {
            // The town id's value is used as a position in the Towns list.
            var town = w.Towns[c.Town.Value];
            if (c.Category == PaxClass.Staff)
                town.EmployedStaff += c.Headcount;
            else
                town.EmployedWorkers += c.Headcount;
        }

        // I contratti dei luoghi: fabbriche e depositi.
        foreach (var b in w.Industries)
            b.ContractedWorkers = b.ContractedStaff = 0;
        // Workplace contract totals are zeroed and recounted from the surviving contracts,
        // mirroring the town totals above.
        foreach (var d in w.Network.Depots)
            d.ContractedWorkers = d.ContractedStaff = 0;
        foreach (var c in w.Commutes)
        {
            var p = Workplace(w, c.Workplace);
            if (c.Category == PaxClass.Staff)
                p.ContractedStaff += c.Headcount;
            else
                p.ContractedWorkers += c.Headcount;
        }

        var places = new List<IWorkplace>();
        Workplaces(w, places);
        foreach (var p in places)
        {
            // Reasons are reset only for workplaces still hiring; MatchRail sets them again for
            // any class left uncovered.
            p.WorkersReason = UncoveredReason.None;
            p.StaffReason = UncoveredReason.None;
            p.WorkersReasonLine = LineId.None;
            p.StaffReasonLine = LineId.None;
        }
        // Reused for every workplace to avoid a new list each time.
        var near = new List<(double Km, Town T)>();
        // (1) A piedi, per i vicini.
        foreach (var p in places)
        {
            near.Clear();
            foreach (var town in w.Towns)
            {
                var km = w.TownEdgeDistanceKm(town, p.Position);
                if (km <= eb.WalkRadiusKm)
                    near.Add((km, town));
            }
            if (near.Count == 0)
                continue;
            // Nearest towns are served first; equal distances are ordered by town id so the result
            // is repeatable.
            near.Sort((a, b) => a.Km == b.Km ? a.T.Id.Value.CompareTo(b.T.Id.Value) : a.Km.CompareTo(b.Km));
            // OpenJobs removes the on-site share and existing contracts and rounds up: 10 jobs
            // with share 0.25 and 3 contracted leave ceil(10 - 2.5 - 3) = 5.
            var remW = OpenJobs(p.JobsWorkers, OnSiteShare(w, p, PaxClass.Worker), p.ContractedWorkers);
            var remS = OpenJobs(p.JobsStaff, OnSiteShare(w, p, PaxClass.Staff), p.ContractedStaff);
            foreach (var (km, town) in near)
            {
                if (remW > 0)
                {
                    // Each town gives at most its free workers, so farther towns only get what
                    // nearer ones left.
                    var n = Math.Min(remW, town.FreeWorkers(t));
                    if (n > 0)
                    {
                        // Counters are updated right away so later workplaces see fewer free
                        // people in this town.
                        AddWalking(w, town, p, PaxClass.Worker, n, km, eb);
                        town.EmployedWorkers += n;
                        p.ContractedWorkers += n;
                        remW -= n;
                    }
                }
                if (remS > 0)
                {
                    var n = Math.Min(remS, town.FreeStaff(t));
                    if (n > 0)
                    {
                        AddWalking(w, town, p, PaxClass.Staff, n, km, eb);
                        town.EmployedStaff += n;
                        p.ContractedStaff += n;
                        remS -= n;
                    }
                }
            }
        }

        // (2) In treno, per luogo e per classe, entro la capacità residua delle linee.
        MatchRail(ctx, places);
    }

    /// <summary>
    /// Scioglie i contratti ferroviari il cui posto non assume più, il cui collegamento è sparito
    /// o la cui copertura è rimasta bassa per DissolveDays giorni: la città ne è scontenta.
    /// </summary>
    private static void ValidateRailContracts(WorldContext ctx)
    {
        var w = ctx.World;
        var eb = w.Data.Balance.Employment;
        var t = w.Data.Balance.Town;
        // Iterating backwards lets RemoveAt drop entries without skipping the next one.
        for (int i = w.Commutes.Count - 1; i >= 0; i--)
        {
            var c = w.Commutes[i];
            // I contratti a piedi non dipendono dai treni.
            if (c.Walking)
                continue;
            var hirable = Hiring(w, c.Workplace);
            // The trip still exists when both stations are valid and the carrier's line graph, for
            // this class, reaches the work station from the home station.
            var riding = c.HomeStation.IsValid && c.WorkStation.IsValid
                && (w.LineGraphs.For(w, c.Carrier)
                    .From(c.HomeStation, LineGraph.PaxCargo(c.Category))
                    .ContainsKey(c.WorkStation.Value));
            // A contract survives until its count of consecutive low-coverage days reaches
            // DissolveDays.
            var keep = c.LowCoverageDays < eb.DissolveDays;
            if (hirable && riding && keep)
                continue;
            w.Commutes.RemoveAt(i);
            var town = w.Towns[c.Town.Value];
            // Each dissolved contract raises the town's dissatisfaction by a fixed penalty, capped
            // at 1.0.
            town.WorkDissatisfaction = Math.Min(1.0, town.WorkDissatisfaction + t.WorkSatisfactionPenalty);
            // Causes are tested in order: a closed workplace first; if the trip still exists the
            // contract must have failed on coverage; otherwise the connection is gone.
            var why = !hirable ? "il posto di lavoro non esiste più"
                : riding ? "i treni non li portano al lavoro"
                : "il collegamento non esiste più";
            w.Events.Add(new GameEvent(ctx.Day, EventKind.Employment, EventSeverity.Warning,
                $"{c.Headcount} {(c.Category == PaxClass.Staff ? "tecnici" : "lavoratori")} di {town.Name} perdono il posto: {why}",
                EntityKind.Town, town.Id.Value, c.Carrier));
        }
    }

    /// <summary>Per ogni luogo e classe: i candidati (città, stazione di casa, stazione di lavoro)
    /// entro il tempo massimo, ordinati per durata; i posti aperti si ripartiscono secondo i liberi
    /// di ogni città, poi il resto a chi ne ha ancora, entro la capacità residua delle linee.</summary>
    private static void MatchRail(WorldContext ctx, List<IWorkplace> places)
    {
        // Rail matching sees the open jobs left after walking and charges each new contract to
        // per-class line usage, which starts from the surviving rail contracts.
        var w = ctx.World;
        var eb = w.Data.Balance.Employment;
        var tb = w.Data.Balance.Town;
        var net = w.Network;

        // Posti già occupati sulle linee dai contratti ferroviari, separati per classe.
        var usedWorkers = new Dictionary<int, double>();
        var usedStaff = new Dictionary<int, double>();
        // A contract's headcount is added once for each line in its Route.
        foreach (var c in w.Commutes)
        {
            if (c.Walking)
                continue;
            var used = c.Category == PaxClass.Staff ? usedStaff : usedWorkers;
            foreach (var l in c.Route)
                used[l.Value] = used.GetValueOrDefault(l.Value) + c.Headcount;
        }

        var cands = new List<Candidate>();
        var freeByTown = new Dictionary<int, int>();
        foreach (var p in places)
            foreach (var cls in new[] { PaxClass.Worker, PaxClass.Staff })
            {
                // Recomputed here because walking contracts have already raised the contracted
                // counts.
                var open = cls == PaxClass.Staff
                    ? OpenJobs(p.JobsStaff, OnSiteShare(w, p, cls), p.ContractedStaff)
                    : OpenJobs(p.JobsWorkers, OnSiteShare(w, p, cls), p.ContractedWorkers);
                if (open <= 0)
                    continue;
                var maxMin = cls == PaxClass.Staff ? eb.StaffMaxMinutes : eb.WorkerMaxMinutes;
                cands.Clear();
                bool anyAlive = false;
                // Every live station serving the workplace is a possible work station; every other
                // live station of the same owner from which that owner's graph reaches it is a
                // possible home station, and each town attached to a home station becomes a
                // candidate.
                foreach (var ws in net.Stations)
                {
                    if (!net.IsAlive(ws) || !Serves(ws, p))
                        continue;
                    anyAlive = true;
                    var g = w.LineGraphs.For(w, ws.Owner);
                    // Dividing by 1000 turns the distance into kilometres, then by the speed into
                    // hours and by 60 into minutes: 600 m at 4 km/h is 9 minutes.
                    var toWork = Vec2.Distance(ws.Position, p.Position) / 1000.0 / eb.WalkSpeedKmh * 60.0;
                    foreach (var fs in net.Stations)
                    {
                        if (fs.Owner != ws.Owner || fs.Id == ws.Id || !net.IsAlive(fs))
                            continue;
                        if (!g.From(fs.Id, LineGraph.PaxCargo(cls)).TryGetValue(ws.Id.Value, out var conn))
                            continue;
                        foreach (var tid in fs.Towns)
                        {
                            var town = w.Towns[tid.Value];
                            var toSt = w.TownEdgeDistanceKm(town, fs.Position) / eb.WalkSpeedKmh * 60.0;
                            // Total trip time is the ride plus the walk from town to home station
                            // plus the walk from work station to workplace; for example 20 + 6 + 9
                            // = 35 minutes passes a 40-minute limit.
                            var total = conn.Minutes + toSt + toWork;
                            if (total <= maxMin)
                                cands.Add(new Candidate(total, town, fs, ws, conn));
                        }
                    }
                }
                // Shortest trips first, with town, home and work ids as tie-breakers so the order
                // is repeatable.
                cands.Sort((a, b) => a.Minutes != b.Minutes ? a.Minutes.CompareTo(b.Minutes)
                    : a.Town.Id != b.Town.Id ? a.Town.Id.Value.CompareTo(b.Town.Id.Value)
                    : a.Home.Id != b.Home.Id ? a.Home.Id.Value.CompareTo(b.Home.Id.Value)
                    : a.Work.Id.Value.CompareTo(b.Work.Id.Value));
                // Each town's free count is read once even when it appears in several candidates,
                // so totalFree does not double count.
                freeByTown.Clear();
                int totalFree = 0;
                var anyPool = false;
                foreach (var cand in cands)
                {
                    if (freeByTown.ContainsKey(cand.Town.Id.Value))
                        continue;
                    var fr = cls == PaxClass.Staff ? cand.Town.FreeStaff(tb) : cand.Town.FreeWorkers(tb);
                    freeByTown[cand.Town.Id.Value] = fr;
                    totalFree += fr;
                    if (cand.Town.StaffPool(tb) > 0)
                        anyPool = true;
                }
                // With nobody free, staff shortages where no town has a staff pool count as
                // missing services; with no candidates the cause is distance if a serving station
                // is alive, otherwise the lack of a station.
                if (totalFree <= 0)
                {
                    // Nessuno libero: senza personale disponibile nelle città vicine mancano i servizi.
                    var why = cls == PaxClass.Staff && !anyPool && (cands.Count > 0 || NearbyTownsWithoutServices(w, p))
                        ? UncoveredReason.NoStaffServices
                        : cands.Count == 0 ? (anyAlive ? UncoveredReason.NoTownInReach : UncoveredReason.NoStation)
                        : UncoveredReason.NoFreeWorkers;
                    SetReason(p, cls, why, LineId.None);
                    continue;
                }
                // The open count at this point is kept as the base for proportional shares while
                // open shrinks.
                int want = open;
                var binding = LineId.None;
                foreach (var cand in cands)
                {
                    // Shares follow each town's free people, rounded up: with 10 open and towns of
                    // 30 and 10 free out of 40, the first is offered 8 and the second 3, capped by
                    // what is still open. The share is offered for each candidate route of a town,
                    // and each offer is also capped by that town's remaining free people.
                    var share = (int)Math.Ceiling((double)want * freeByTown[cand.Town.Id.Value] / totalFree);
                    open -= Assign(w, p, cls, cand, Math.Min(open, share), usedWorkers, usedStaff, eb, tb, ref binding);
                }
                // The second pass gives what is still open to candidates in trip-time order, each
                // taking as much as capacity and free people allow.
                foreach (var cand in cands)
                {
                    if (open <= 0)
                        break;
                    open -= Assign(w, p, cls, cand, open, usedWorkers, usedStaff, eb, tb, ref binding);
                }
                // If a line was ever the tightest limit its id is reported as the cause; otherwise
                // missing people is blamed.
                if (open > 0)
                    SetReason(p, cls, binding.IsValid ? UncoveredReason.LineCapacity : UncoveredReason.NoFreeWorkers, binding);
            }
    }

    /// <summary>C'è una città entro il raggio a piedi senza personale disponibile.</summary>
    private static bool NearbyTownsWithoutServices(World w, IWorkplace p)
    {
        var eb = w.Data.Balance.Employment;
        var tb = w.Data.Balance.Town;
        // Checks every town within walking radius of the workplace for an empty staff pool.
        foreach (var town in w.Towns)
            if (w.TownEdgeDistanceKm(town, p.Position) <= eb.WalkRadiusKm && town.StaffPool(tb) == 0)
                return true;
        return false;
    }

    /// <summary>
    /// Writes the reason and its line to the worker or staff fields of the workplace.
    /// </summary>
    private static void SetReason(IWorkplace p, PaxClass cls, UncoveredReason reason, LineId line)
    {
        if (cls == PaxClass.Staff)
        {
            p.StaffReason = reason;
            p.StaffReasonLine = line;
        }
        else
        {
            p.WorkersReason = reason;
            p.WorkersReasonLine = line;
        }
    }

    /// <summary>Assegna al più `limit` della categoria lungo un cammino: quanto la linea col residuo
    /// di capacità più basso tiene ancora, quanto i liberi della città, quanto il posto.</summary>
    private static int Assign(World w, IWorkplace p, PaxClass cls, Candidate cand, int limit,
        Dictionary<int, double> usedWorkers, Dictionary<int, double> usedStaff,
        EmploymentBalance eb, TownBalance t, ref LineId binding)
    {
        // Assign records one contract on one candidate route, limited by the line with the least
        // capacity left, the town's free people and the limit passed in.
        if (limit <= 0)
            return 0;
        var free = cls == PaxClass.Staff ? cand.Town.FreeStaff(t) : cand.Town.FreeWorkers(t);
        var g = w.LineGraphs.For(w, cand.Work.Owner);
        var used = cls == PaxClass.Staff ? usedStaff : usedWorkers;
        // Residual ends as the smallest capacity left over all hops of the route.
        double residual = double.MaxValue;
        var boundLine = LineId.None;
        foreach (var h in cand.Conn.Hops)
        {
            // A line missing from DailyCapacity counts as zero capacity.
            var cap = 0.0;
            if (g.DailyCapacity.TryGetValue(h.Line.Value, out var caps))
                cap = (cls == PaxClass.Staff ? caps.Staff : caps.Workers) * eb.LineCapacityUtilization;
            var left = cap - used.GetValueOrDefault(h.Line.Value);
            if (left < residual)
            {
                residual = left;
                boundLine = h.Line;
            }
        }
        // La linea più stretta diventa il motivo della copertura mancante.
        if (residual < Math.Min(limit, free))
            binding = boundLine;
        // Negative residuals are clamped to zero and fractions rounded down, so a line with 9.7
        // places left takes at most 9.
        int n = Math.Min(limit, Math.Min(free, (int)Math.Floor(Math.Max(0.0, residual))));
        if (n <= 0)
            return 0;
        var c = new CommuteContract
        {
            Id = new ContractId(w.NextIds.Contract++),
            Town = cand.Town.Id,
            Workplace = p.Ref,
            Category = cls,
            Headcount = n,
            Carrier = cand.Work.Owner,
            HomeStation = cand.Home.Id,
            WorkStation = cand.Work.Id,
            ExpectedMinutes = cand.Minutes,
            Coverage = eb.RailStartCoverage,
        };
        // Each hop charges the new headcount to its line so later candidates see less room; Route
        // stores each line once.
        foreach (var h in cand.Conn.Hops)
        {
            if (!c.Route.Contains(h.Line))
                c.Route.Add(h.Line);
            used[h.Line.Value] = used.GetValueOrDefault(h.Line.Value) + n;
        }
        // Town and workplace counters rise immediately so the next candidate's FreeWorkers and the
        // open count reflect this contract.
        w.Commutes.Add(c);
        if (cls == PaxClass.Staff)
        {
            cand.Town.EmployedStaff += n;
            p.ContractedStaff += n;
        }
        else
        {
            cand.Town.EmployedWorkers += n;
            p.ContractedWorkers += n;
        }
        return n;
    }

    /// <summary>
    /// Ogni giorno, per ogni contratto ferroviario, un pacchetto di pendolari alla stazione di
    /// casa diretto alla stazione di lavoro, valido BoardDays giorni.
    /// </summary>
    private static void GeneratePassengers(WorldContext ctx)
    {
        // Each rail contract with a home station sends its whole headcount as one packet toward
        // the work station every day.
        var w = ctx.World;
        var eb = w.Data.Balance.Employment;
        foreach (var c in w.Commutes)
        {
            if (c.Walking)
                continue;
            // Senza stazione di casa non parte nessuno.
            if (!c.HomeStation.IsValid)
                continue;
            var station = w.Network.Stations[c.HomeStation.Value];
            // The packet carries the contract id so arrivals can be credited back to the contract.
            var pkt = new Packet
            {
                Id = w.NextIds.Packet++,
                Kind = c.Category == PaxClass.Staff ? PacketKind.Staff : PacketKind.Workers,
                Good = -1,
                Units = c.Headcount,
                Origin = c.HomeStation,
                Destination = c.WorkStation,
                CreatedTick = ctx.Tick,
                ExpiresTick = ctx.Tick + (long)eb.BoardDays * w.Calendar.TicksPerDay,
                Contract = c.Id.Value,
            };
            // The packet waits at the station only if StationWork.Route accepts it; otherwise
            // nobody travels for that contract today.
            if (StationWork.Route(w, station, ref pkt))
                station.Waiting.Add(pkt);
        }
    }

    /// <summary>
    /// Walking contracts have no carrier or stations; their expected time comes from distance
    /// alone, so 2 km at 5 km/h gives 24 minutes.
    /// </summary>
    private static void AddWalking(World w, Town town, IWorkplace p, PaxClass category, int headcount,
        double km, EmploymentBalance eb)
    {
        w.Commutes.Add(new CommuteContract
        {
            Id = new ContractId(w.NextIds.Contract++),
            Town = town.Id,
            Workplace = p.Ref,
            Category = category,
            Headcount = headcount,
            ExpectedMinutes = km / eb.WalkSpeedKmh * 60.0,
        });
    }

    /// <summary>Quota di lavoratori effettivamente sul luogo.</summary>
    public static double OnSite(int jobs, double share) => jobs * share;

    /// <summary>Posti ancora liberi per chi cerca lavoro: esclusi la quota sul posto e i contratti.</summary>
    public static int OpenJobs(int jobs, double share, int contracted) =>
        Math.Max(0, (int)Math.Ceiling(jobs - OnSite(jobs, share) - contracted - 1e-9));

    // ---------------- presenza quotidiana ----------------

    private static void UpdatePresence(WorldContext ctx)
    {
        var w = ctx.World;
        var ib = w.Data.Balance.Industry;
        var eb = w.Data.Balance.Employment;

        foreach (var b in w.Industries)
        {
            // Industries start from their on-site share of jobs; commuters are added on top below.
            b.WorkersPresent = OnSite(b.JobsWorkers, ib.OnSiteWorkerShare);
            b.StaffPresent = OnSite(b.JobsStaff, ib.OnSiteStaffShare);
        }

        // I pendolari arrivati il giorno prima, per luogo e per CLASSE: si ricalcano da zero.
        foreach (var d in w.Network.Depots)
            d.WorkersPresent = d.StaffPresent = 0;
        // Walking contracts always count as fully arrived, so their coverage tends toward 1.
        foreach (var c in w.Commutes)
        {
            if (c.Walking)
                c.ArrivedToday = c.Headcount;
            // Delivered is the share of the headcount that arrived; a zero headcount counts as
            // nothing delivered.
            var delivered = c.Headcount > 0 ? (double)c.ArrivedToday / c.Headcount : 0.0;
            // Coverage is smoothed over CoverageEmaDays, so one bad day lowers it only partly.
            c.Coverage = Ema.Step(c.Coverage, delivered, eb.CoverageEmaDays);
            // Counts consecutive days below DissolveCoverage, reset by any better day;
            // ValidateRailContracts reads it once a month.
            if (!c.Walking)
                c.LowCoverageDays = c.Coverage < eb.DissolveCoverage ? c.LowCoverageDays + 1 : 0;
            // I pendolari in treno contano come presenti secondo la copertura.
            var eff = c.Walking ? c.Headcount : c.Headcount * Math.Min(1.0, c.Coverage);
            // Rail commuters add their headcount times coverage (at most 1), so 20 commuters at
            // 0.75 coverage count as 15 present.
            IWorkplace p = Workplace(w, c.Workplace);
            if (c.Category == PaxClass.Staff)
                p.StaffPresent += eff;
            else
                p.WorkersPresent += eff;
            if (!c.Walking)
            {
                // Rail arrivals at an industry are credited to the first active agreement for the
                // same industry and carrier.
                if (c.Workplace.Kind == WorkplaceKind.Industry)
                    foreach (var a in w.Agreements)
                        if (a.State == AgreementState.Active && a.Industry.Value == c.Workplace.Index
                            && a.Carrier == c.Carrier)
                        {
                            a.ArrivedToday += c.ArrivedToday;
                            break;
                        }
                // Cleared after use so arrivals for the next day start from zero.
                c.ArrivedToday = 0;
            }
        }

        // Mai più lavoratori presenti dei posti.
        foreach (var b in w.Industries)
        {
            // Presence is capped at the job count, since on-site share plus commuters can exceed
            // it.
            b.WorkersPresent = Math.Min(b.WorkersPresent, b.JobsWorkers);
            b.StaffPresent = Math.Min(b.StaffPresent, b.JobsStaff);
        }
        foreach (var d in w.Network.Depots)
        {
            d.WorkersPresent = Math.Min(d.WorkersPresent, d.JobsWorkers);
            d.StaffPresent = Math.Min(d.StaffPresent, d.JobsStaff);
        }
    }

    /// <summary>
    /// Moves agreements through their states each day: stale proposals expire, active ones end on
    /// closure or at EndDay, and active ones whose smoothed coverage stays low break with a
    /// penalty.
    /// </summary>
    private static void UpdateAgreements(WorldContext ctx)
    {
        var w = ctx.World;
        var balance = w.Data.Balance.Employment;
        var ab = balance.Agreements;
        foreach (var a in w.Agreements)
        {
            var ind = w.Industries[a.Industry.Value];
            if (a.State == AgreementState.Proposed)
            {
                // A proposal still unanswered ProposalDays after it was made expires.
                if (ctx.Day - a.ProposedDay >= ab.ProposalDays)
                {
                    a.State = AgreementState.Expired;
                    a.EndDay = ctx.Day;
                }
                continue;
            }
            if (a.State != AgreementState.Active)
                continue;
            // An active agreement ends without penalty when its industry closes or its end day
            // arrives.
            if (ind.Closed || ctx.Day >= a.EndDay)
            {
                a.State = AgreementState.Ended;
                a.EndDay = ctx.Day;
                w.Events.Add(new GameEvent(ctx.Day, EventKind.Employment, EventSeverity.Info,
                    $"Conclusa la convenzione con {ind.Name}", EntityKind.Industry, ind.Id.Value, a.Carrier));
                continue;
            }
            // Coverage is arrivals over promised seats and can exceed 1; zero promised seats
            // counts as full coverage.
            var share = a.SeatsPerDay > 0 ? (double)a.ArrivedToday / a.SeatsPerDay : 1.0;
            a.ArrivedToday = 0;
            a.Coverage = Ema.Step(a.Coverage, share, balance.CoverageEmaDays);
            // ShortDays counts consecutive days below MinCoverage; any day at or above resets it.
            a.ShortDays = a.Coverage < ab.MinCoverage ? a.ShortDays + 1 : 0;
            if (a.ShortDays >= ab.BreakDays)
            {
                a.State = AgreementState.Broken;
                a.EndDay = ctx.Day;
                // The carrier pays the industry the monthly fee times PenaltyMonths: a fee of 1000
                // and 3 months cost 3000.
                var penalty = a.MonthlyFee * ab.PenaltyMonths;
                w.Money.Transfer(Account.Of(a.Carrier), Account.Of(ind.Id), penalty, LedgerEntry.Penalties);
                w.Events.Add(new GameEvent(ctx.Day, EventKind.Employment, EventSeverity.Warning,
                    $"Convenzione con {ind.Name} saltata: capacità mancante per {ab.BreakDays} giorni, penale di {penalty}",
                    EntityKind.Industry, ind.Id.Value, a.Carrier));
            }
        }
    }

    /// <summary>
    /// Charges active agreements, drops closed ones after their cooldown, then may propose new
    /// agreements for carriers that bring enough commuters to an industry.
    /// </summary>
    private static void MonthlyAgreements(WorldContext ctx)
    {
        var w = ctx.World;
        var ab = w.Data.Balance.Employment.Agreements;

        // Quote mensili. Le convenzioni chiuse restano CooldownMonths mesi, poi sono eliminate.
        foreach (var a in w.Agreements)
            if (a.State == AgreementState.Active)
                w.Money.Transfer(Account.Of(a.Industry), Account.Of(a.Carrier), a.MonthlyFee, LedgerEntry.Contracts);
        // The cooldown is counted in days: 2 months of 30 days keep a closed agreement for 60 days
        // after its end.
        long keep = (long)ab.CooldownMonths * w.Calendar.DaysPerMonth;
        w.Agreements.RemoveAll(a => !a.Open && ctx.Day - a.EndDay > keep);

        // Proposte: fabbriche senza convenzione con una compagnia che vi porta abbastanza pendolari.
        var rng = w.Stream("agreements");
        foreach (var ind in w.Industries)
        {
            if (ind.Closed || ind.Level <= 0)
                continue;
            foreach (var carrier in w.Companies)
            {
                if (carrier.Bankrupt)
                    continue;
                // Seats are the total rail headcount this carrier brings to this industry.
                int seats = 0;
                foreach (var c in w.Commutes)
                    if (!c.Walking && c.Carrier == carrier.Id && c.Workplace == ind.Ref)
                        seats += c.Headcount;
                if (seats < ab.MinSeats)
                    continue;
                // Any agreement for the pair, in any state including closed ones still in
                // cooldown, blocks a new proposal.
                var exists = false;
                foreach (var a in w.Agreements)
                    if (a.Industry == ind.Id && a.Carrier == carrier.Id)
                        exists = true;
                // The random draw happens only for pairs that passed every other check.
                if (exists || rng.NextDouble() >= ab.ProposalChance)
                    continue;
                // The fee is the per-seat monthly fee times the seats: 40 seats at 5 each give 200
                // a month.
                var fee = new Money(ab.FeePerSeatPerMonth) * seats;
                w.Agreements.Add(new CommuteAgreement
                {
                    Id = new AgreementId(w.NextIds.Agreement++),
                    Industry = ind.Id,
                    Carrier = carrier.Id,
                    SeatsPerDay = seats,
                    MonthlyFee = fee,
                    ProposedDay = ctx.Day,
                    State = AgreementState.Proposed,
                });
                w.Events.Add(new GameEvent(ctx.Day, EventKind.Employment, EventSeverity.Opportunity,
                    $"{ind.Name} propone una convenzione: {seats} posti al giorno garantiti per {fee} al mese (Registro degli impieghi)",
                    EntityKind.Industry, ind.Id.Value, carrier.Id));
            }
        }
    }

    /// <summary>
    /// One route option for a town: total minutes, the town, its home station, the work station and
    /// the connection whose hops and ride time were used.
    /// </summary>
    private readonly record struct Candidate(double Minutes, Town Town, Station Home, Station Work, Connection Conn);
}
