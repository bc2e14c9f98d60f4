/*
 * Validates and applies player and AI commands on the rail network, fleet and lines against a
 * shared World, and reports each outcome through the caller's Reply delegate. Each handler runs
 * its checks first and returns a rejection before touching any state. Only then does it mutate the
 * network, vehicles, trains or lines and move money between the company account and the external
 * account. Track building goes through the same preview inputs the UI uses, so the server can
 * compare its cost with the client's preview. Stations, depots, vehicles, trains and lines get
 * their ids from their list position, and demolished or sold entries stay in those lists.
 */
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation;

/// <summary>Binari, stazioni, depositi, segnali, rinnovi, flotta, treni e linee.</summary>
public static class RailCommandHandlers
{
    /// <summary>
    /// Builds the CommandResult that every handler returns: an error code, a message, and the ids
    /// of any objects the command created, in the order the handler passes them.
    /// </summary>
    public delegate CommandResult Reply(CommandError error, string message, params int[] created);

    /// <summary>
    /// Construction price factor for a company: the difficulty multiplier, reduced for AI companies
    /// by AiCostDiscount. For example, a multiplier of 1.2 and a discount of 0.25 give 1.2 for the
    /// player and 1.2 × 0.75 = 0.9 for an AI.
    /// </summary>
    public static double CostMultiplier(World w, Company company)
        => w.Difficulty.ConstructionCostMultiplier * (company.IsPlayer ? 1.0 : 1.0 - w.Difficulty.AiCostDiscount);

    /// <summary>Parametri sufficienti ad anteprima e progettazione senza un <c>World</c> vivo.</summary>
    public static TrackPreviewInputs PreviewInputs(World w, Company company) => new()
    {
        Data = w.Data, Sampler = w.Sampler, Network = w.Network, Year = w.Clock.Year,
        CostMultiplier = CostMultiplier(w, company),
        NearestTownEdgeKm = p => w.Towns.Count == 0 ? double.MaxValue : w.Towns.Min(t => w.TownEdgeDistanceKm(t, p)),
    };

    /// <summary>
    /// Wraps the preview inputs into a planning context with optional obstacles, so planners
    /// outside this class price and route with the same data a command will be checked against.
    /// </summary>
    public static TrackPlanContext PlanContext(World w, Company company, ITrackObstacles? obstacles = null)
        => TrackPreview.Context(PreviewInputs(w, company), obstacles);

    /// <summary>La planimetria con i raccordi già forcellati; stesso risultato dell'anteprima nella UI.</summary>
    public static (TrackPlan Plan, AttachPoint A, AttachPoint B) PreparePlan(World w, Company company, BuildTrackCommand c)
        => TrackPreview.Prepare(PreviewInputs(w, company), company.Id, c);

    // ------------------------------------------------------------------ costruzione rete

    public static CommandResult BuildTrack(World w, Company company, BuildTrackCommand c, Reply reply)
    {
        // The checks below run in a fixed order, and each one returns before any mutation. A
        // rejected command therefore leaves the network and the cash untouched.
        if (c.Polyline.Count < 2) return reply(CommandError.InvalidArgument, "Servono almeno due punti");
        var (plan, a, b) = PreparePlan(w, company, c);
        // Only the first plan error is reported, even when the plan has several.
        if (!plan.Valid) return reply(CommandError.InvalidTrack, plan.Errors[0].Message);
        // Coerenza con l'anteprima nella UI, se la specifica era presente.
        if (c.ExpectedCostCents != 0 && c.ExpectedCostCents != plan.TotalCost.Cents)
            return reply(CommandError.PreviewMismatch, $"Il costo calcolato dal server ({plan.TotalCost}) differisce dall'anteprima");
        // Both ends resolving to the same existing node would create a loop edge of zero span, so
        // the command is refused.
        if (a.Node.IsValid && a.Node == b.Node) return reply(CommandError.InvalidTrack, "Le estremità coincidono");

        // A junction cut into an existing edge splits that edge, which is only allowed while no
        // train occupies it.
        foreach (var end in new[] { a, b })
            if (end.SplitEdge.IsValid)
            {
                var e = w.Network.Edges[end.SplitEdge.Value];
                if (!RailNetwork.IsFree(e)) return reply(CommandError.Blocked, "Il binario da raccordare è occupato da un treno");
            }

        // Funds are checked only after every geometric and occupancy check, so the message about
        // cost is shown only for a plan that could otherwise be built.
        if (company.Cash < plan.TotalCost) return reply(CommandError.InsufficientFunds, $"Servono {plan.TotalCost}, in cassa {company.Cash}");

        var net = w.Network;
        // Resolves an attach point to a node: an existing node as is, a split edge by splitting
        // it, otherwise a new node at the terrain height. A is resolved before B, so B sees any
        // node or edge split that A has just created.
        NodeId NodeAt(AttachPoint p)
        {
            if (p.Node.IsValid) return p.Node;
            if (p.SplitEdge.IsValid)
            {
                // L'anteprima al momento della forcella potrebbe non contenere il punto ancora da
                // creare in questo stesso comando: ne conta il risultato.
                var near = net.FindAttach(p.Position, company.Id, 1.0, 0.0);
                if (near.Node.IsValid) return near.Node;
                // When the search finds no edge, the edge and split index from the preview are
                // used as recorded.
                var edge = net.Edges[near.SplitEdge.IsValid ? near.SplitEdge.Value : p.SplitEdge.Value];
                return net.SplitEdge(edge, near.SplitEdge.IsValid ? near.SplitIndex : p.SplitIndex).Id;
            }
            return net.AddNode(p.Position, w.Sampler.HeightAt(p.Position), company.Id).Id;
        }
        var na = NodeAt(a);
        var nb = NodeAt(b);

        // The edge records the class by its Index in the era table, not by its Id string.
        var cls = w.Data.Eras.TrackClasses.First(t => t.Id == c.TrackClass);
        var newEdge = net.AddEdge(na, nb, company.Id, plan, cls.Index, w.Clock.Day);
        // A plan of 0 days still gets a one-day project. The edge and the project are linked
        // through newEdge.Project.
        var project = new ConstructionProject { Id = net.NextProject++, Owner = company.Id, Kind = ProjectKind.NewTrack, Edges = [newEdge.Id],
            TotalDays = Math.Max(1, plan.Days), QueuedDay = w.Clock.Day, Works = plan.Works.ToList() };
        newEdge.Project = project.Id;
        net.Projects.Add(project);

        // The plan's full cost is charged when the project opens, not spread over the construction
        // days.
        w.Money.Transfer(Account.Of(company.Id), Account.External, plan.TotalCost, LedgerEntry.Construction);
        // The created ids are returned in this order: new edge, node A, node B, project.
        return reply(CommandError.None, $"Cantiere aperto: {plan.LengthM / 1000.0:F1} km, {plan.TotalCost}, {plan.Days} giorni",
            newEdge.Id.Value, na.Value, nb.Value, project.Id);
    }

    public static CommandResult BuildStation(World w, Company company, BuildStationCommand c, Reply reply)
    {
        var sp = w.Data.Construction.Stations;
        // The platform count must lie between 1 and MaxPlatforms inclusive. PlatformTrain is sized
        // from it below.
        if (c.Platforms < 1 || c.Platforms > sp.MaxPlatforms) return reply(CommandError.InvalidArgument, $"Binari di stazione tra 1 e {sp.MaxPlatforms}");
        if (!InsideMap(w, c.Position)) return reply(CommandError.InvalidArgument, "Fuori dalla mappa");
        var cellType = w.Sampler.TypeAt(c.Position);
        if (cellType is CellType.Town or CellType.Industry or CellType.Water or CellType.Sea)
            return reply(CommandError.NotAllowed, "La stazione deve stare su terreno libero, fuori da città e industrie");
        // Stations and depots share one spacing rule: no live one of either kind within twice the
        // area radius. With AreaRadiusM at 300, any two must be at least 600 m apart.
        if (w.Network.Stations.Any(s => w.Network.IsAlive(s) && Vec2.Distance(s.Position, c.Position) < sp.AreaRadiusM * 2)
            || w.Network.Depots.Any(d => w.Network.IsAlive(d) && Vec2.Distance(d.Position, c.Position) < sp.AreaRadiusM * 2))
            return reply(CommandError.NotAllowed, "Troppo vicino a un'altra stazione o deposito");

        // Snaps to an existing node or edge of this company within SnapM. When nothing is found, a
        // free-standing node is created further down.
        var attach = w.Network.FindAttach(c.Position, company.Id, sp.SnapM, 0.0);
        if (attach.Node.IsValid)
        {
            var existing = w.Network.Nodes[attach.Node.Value];
            // A node holds at most one station or depot, so a snap onto an occupied node is
            // refused.
            if (existing.Station.IsValid || existing.Depot.IsValid) return reply(CommandError.NotAllowed, "Il nodo ha già una stazione o un deposito");
        }
        if (attach.SplitEdge.IsValid && !RailNetwork.IsFree(w.Network.Edges[attach.SplitEdge.Value]))
            return reply(CommandError.Blocked, "Il binario è occupato da un treno");

        // The base cost plus a per-platform cost, scaled by the company factor. For example, a
        // base of 100,000 plus 20,000 × 3 platforms gives 160,000, and an AI factor of 0.9 makes
        // it 144,000.
        var cost = new Money(w.Data.Construction.Costs.StationBase
                             + w.Data.Construction.Costs.StationPerPlatform * c.Platforms) * CostMultiplier(w, company);
        if (company.Cash < cost) return reply(CommandError.InsufficientFunds, $"Servono {cost}");

        // Same order of preference as track attachment: an existing node, then a split of the
        // snapped edge, then a new node.
        var node = attach.Node.IsValid ? w.Network.Nodes[attach.Node.Value]
            : attach.SplitEdge.IsValid ? w.Network.SplitEdge(w.Network.Edges[attach.SplitEdge.Value], attach.SplitIndex)
            : w.Network.AddNode(c.Position, w.Sampler.HeightAt(c.Position), company.Id);

        var name = c.Name ?? DefaultName(w, node.Position, "Stazione");
        // The id is the current list count, so it matches the station's index in Stations. The
        // code that looks stations up by index relies on this.
        var station = new Station
        {
            Id = new StationId(w.Network.Stations.Count), Owner = company.Id, Name = name, Node = node.Id, Position = node.Position,
            Platforms = c.Platforms, PlatformTrain = Enumerable.Repeat(-1, c.Platforms).ToArray(),
            BuiltDay = w.Clock.Day, BuildCostCents = cost.Cents, Incoming = new int[w.Data.GoodCount],
        };
        // The node must point at the station before UpdateCatchment runs, because that method
        // treats a station whose node points elsewhere as demolished and leaves its catchment
        // empty.
        node.Station = station.Id;
        w.Network.Stations.Add(station);
        w.NextIds.Station = w.Network.Stations.Count;
        UpdateCatchment(w, station);
        w.Network.Touch();
        w.Money.Transfer(Account.Of(company.Id), Account.External, cost, LedgerEntry.Construction);
        return reply(CommandError.None, $"Stazione {name} costruita ({c.Platforms} binari)", station.Id.Value, node.Id.Value);
    }

    public static CommandResult BuildDepot(World w, Company company, BuildDepotCommand c, Reply reply)
    {
        var costs = w.Data.Construction.Costs;
        var sp = w.Data.Construction.Stations;
        // The size must be a key of DepotBySize, and that key also selects the base cost used
        // below.
        if (!costs.DepotBySize.TryGetValue(c.Size, out var baseCost)) return reply(CommandError.InvalidArgument, "Dimensione del deposito: small, medium o large");
        if (!InsideMap(w, c.Position)) return reply(CommandError.InvalidArgument, "Fuori dalla mappa");
        var cellType = w.Sampler.TypeAt(c.Position);
        if (cellType is CellType.Town or CellType.Industry or CellType.Water or CellType.Sea)
            return reply(CommandError.NotAllowed, "Il deposito deve stare su terreno libero");
        if (w.Network.Stations.Any(s => w.Network.IsAlive(s) && Vec2.Distance(s.Position, c.Position) < sp.AreaRadiusM * 2)
            || w.Network.Depots.Any(d => w.Network.IsAlive(d) && Vec2.Distance(d.Position, c.Position) < sp.AreaRadiusM * 2))
            return reply(CommandError.NotAllowed, "Troppo vicino a un'altra stazione o deposito");

        var attach = w.Network.FindAttach(c.Position, company.Id, sp.SnapM, 0.0);
        // Same occupancy and free-track rules as for stations, so a depot and a station never
        // share a node.
        if (attach.Node.IsValid && (w.Network.Nodes[attach.Node.Value].Station.IsValid || w.Network.Nodes[attach.Node.Value].Depot.IsValid))
            return reply(CommandError.NotAllowed, "Il nodo ha già una stazione o un deposito");
        if (attach.SplitEdge.IsValid && !RailNetwork.IsFree(w.Network.Edges[attach.SplitEdge.Value]))
            return reply(CommandError.Blocked, "Il binario è occupato da un treno");

        var cost = new Money(baseCost) * CostMultiplier(w, company);
        if (company.Cash < cost) return reply(CommandError.InsufficientFunds, $"Servono {cost}");

        var node = attach.Node.IsValid ? w.Network.Nodes[attach.Node.Value]
            : attach.SplitEdge.IsValid ? w.Network.SplitEdge(w.Network.Edges[attach.SplitEdge.Value], attach.SplitIndex)
            : w.Network.AddNode(c.Position, w.Sampler.HeightAt(c.Position), company.Id);

        string name = c.Name ?? DefaultName(w, node.Position, "Deposito");
        var depot = new Depot
        {
            Id = new DepotId(w.Network.Depots.Count), Owner = company.Id, Name = name, Node = node.Id, Position = node.Position, Size = c.Size,
            BuiltDay = w.Clock.Day, BuildCostCents = cost.Cents,
            SpareParts = w.Data.Maintenance.Depots.InitialSpareParts, PartsTarget = w.Data.Maintenance.Depots.TargetSpareParts,
        };
        // Spare parts start at the configured initial stock, and the same quantity is recorded as
        // imported goods, so that stock is counted as entering the economy.
        InitDepot(w.Data, depot);
        w.Goods.Imported[w.Data.SparePartsGood] += depot.SpareParts;
        node.Depot = depot.Id;
        w.Network.Depots.Add(depot);
        w.NextIds.Depot = w.Network.Depots.Count;
        // Un nuovo deposito entra nel bacino delle stazioni vicine.
        foreach (var st in w.Network.Stations)
            if (st.Owner == company.Id && w.Network.IsAlive(st) && Vec2.Distance(st.Position, depot.Position) <= sp.CatchmentKm * 1000)
                UpdateCatchment(w, st);
        w.Network.Touch();
        w.Money.Transfer(Account.Of(company.Id), Account.External, cost, LedgerEntry.Construction);
        return reply(CommandError.None, $"{name} costruito", depot.Id.Value, node.Id.Value);
    }

    /// <summary>Costanti di mantenimento legate alle dimensioni: boxe, personale e teste operaie.</summary>
    public static void InitDepot(GameData data, Depot depot)
    {
        var d = data.Maintenance.Depots;
        // A size missing from StallsBySize gives 0 stalls, and so 0 staff and 0 workers. For
        // example, 4 stalls with StaffPerStall 3 give 12 staff jobs.
        depot.Stalls = d.StallsBySize.GetValueOrDefault(depot.Size, 0);
        depot.JobsStaff = depot.Stalls * d.StaffPerStall;
        depot.JobsWorkers = depot.Stalls * d.JobsWorkersPerStall;
    }

    public static CommandResult PlaceSignal(World w, Company company, PlaceSignalCommand c, Reply reply)
    {
        // TryEdge also fails for an edge owned by another company, so foreign edges are reported
        // as nonexistent.
        if (!TryEdge(w, c.Edge, company, out var edge)) return reply(CommandError.NotFound, "Binario inesistente");
        if (edge.State != EdgeState.Active) return reply(CommandError.NotAllowed, "Binario non in esercizio");
        // A signal needs 50 m clear of each end, so on an edge shorter than 100 m every position
        // is rejected.
        if (c.PositionM < 50.0 || c.PositionM > edge.Length - 50.0)
            return reply(CommandError.InvalidArgument, "Il segnale deve stare ad almeno 50 m dalle estremità");
        // Any existing signal within 100 m on either side blocks the new one.
        if (edge.Signals.Any(s => Math.Abs(s - c.PositionM) < 100)) return reply(CommandError.InvalidArgument, "Troppo vicino a un altro segnale");
        if (!RailNetwork.IsFree(edge)) return reply(CommandError.Blocked, "Binario occupato: riprova quando è libero");
        // Il più evoluto messo in produzione entro l'epoca corrente.
        var type = w.Data.Eras.Signals.Where(s => s.From <= w.Clock.Year).OrderByDescending(s => s.From).FirstOrDefault();
        if (type is null) return reply(CommandError.EraLocked, "Nessun segnale disponibile");
        var cost = new Money(type.Price);
        if (company.Cash < cost) return reply(CommandError.InsufficientFunds, $"Servono {cost}");

        // Linear insertion keeps Signals sorted by position. With [200, 600] and a new signal at
        // 400, the index stops at 1 and the list becomes [200, 400, 600].
        int index = 0;
        while (index < edge.Signals.Count && edge.Signals[index] < c.PositionM) index++;
        edge.Signals.Insert(index, c.PositionM);
        // Blocks are rebuilt after the insert because the positions of the signals define them.
        edge.ResetBlocks();
        w.Network.Touch();
        w.Money.Transfer(Account.Of(company.Id), Account.External, cost, LedgerEntry.Construction);
        return reply(CommandError.None, $"{type.NameIt} posato");
    }

    public static CommandResult Demolish(World w, Company company, DemolishCommand c, Reply reply)
    {
        var net = w.Network;
        // The fraction of the recorded build cost paid back on demolition. It is the same for
        // track, stations and depots.
        var refund = w.Data.Construction.Costs.DemolitionRefund;

        switch (c.Target)
        {
            case DemolishTarget.Edge:
            {
                if (!TryEdge(w, new EdgeId(c.Id), company, out var edge)) return reply(CommandError.NotFound, "Binario inesistente");
                if (edge.State == EdgeState.Demolished) return reply(CommandError.NotFound, "Già demolito");
                if (!RailNetwork.IsFree(edge)) return reply(CommandError.Blocked, "Binario occupato da un treno");
                // Projects are looked up by treating the edge's project id as an index into
                // Projects. An unfinished one is marked Done, so work on the removed edge does not
                // continue.
                if (edge.Project >= 0 && !net.Projects[edge.Project].Done) net.Projects[edge.Project].Done = true;
                // The edge stays in Edges with state Demolished, so edge ids remain stable.
                // Unlinking it from both end nodes takes it out of the network's adjacency.
                edge.State = EdgeState.Demolished;
                net.Nodes[edge.A.Value].Edges.Remove(edge.Id);
                net.Nodes[edge.B.Value].Edges.Remove(edge.Id);
                net.Touch();
                var sum = new Money(edge.BuildCostCents) * refund;
                w.Money.Transfer(Account.External, Account.Of(company.Id), sum, LedgerEntry.Construction);
                return reply(CommandError.None, $"Binario demolito, recuperati {sum}");
            }
            // Removes every signal on the edge, not just one; c.Id names the edge. There is no
            // refund.
            case DemolishTarget.Signal:
            {
                if (!TryEdge(w, new EdgeId(c.Id), company, out var edge)) return reply(CommandError.NotFound, "Binario inesistente");
                if (!RailNetwork.IsFree(edge)) return reply(CommandError.Blocked, "Binario occupato da un treno");
                edge.Signals.Clear();
                edge.ResetBlocks();
                net.Touch();
                return reply(CommandError.None, "Segnali rimossi");
            }
            case DemolishTarget.Station:
            {
                if (c.Id < 0 || c.Id >= net.Stations.Count) return reply(CommandError.NotFound, "Stazione inesistente");
                var st = net.Stations[c.Id];
                if (st.Owner != company.Id) return reply(CommandError.NotFound, "Stazione inesistente");
                var nodeOfSt = net.Nodes[st.Node.Value];
                // A station whose node no longer points back to it has already been demolished,
                // because demolition only clears the node's link.
                if (nodeOfSt.Station != st.Id) return reply(CommandError.NotFound, "Stazione già demolita");
                if (st.PlatformTrain.Any(t => t >= 0)) return reply(CommandError.Blocked, "Ci sono treni in stazione");
                // A station used as a stop of any line that is not Removed cannot go. The line has
                // to be edited first.
                if (w.Lines.Any(l => !l.Removed && l.Stops.Any(s => s.Station == st.Id))) return reply(CommandError.NotAllowed, "La stazione è fermata di una linea");
                // Le merci inevase vanno perse: erano in attesa alla stazione.
                if (st.Waiting.Any(p => p.Kind == PacketKind.Freight))
                    foreach (var p in st.Waiting.Where(p => p.Kind == PacketKind.Freight)) w.Goods.Decayed[p.Good] += p.Units;
                // Waiting passengers are dropped without a record; only freight is counted as
                // decayed above.
                st.Waiting.Clear();
                nodeOfSt.Station = StationId.None;
                // The station object stays in Stations with empty catchment lists, so later
                // lookups by index still work.
                st.Industries.Clear(); st.Towns.Clear(); st.Hubs.Clear(); st.Depots.Clear();
                net.Touch();
                var sum = new Money(st.BuildCostCents) * refund;
                w.Money.Transfer(Account.External, Account.Of(company.Id), sum, LedgerEntry.Construction);
                return reply(CommandError.None, $"Stazione demolita, recuperati {sum}");
            }
            // Every target that is not an edge, a signal or a station is handled as a depot.
            default:
            {
                if (c.Id < 0 || c.Id >= net.Depots.Count) return reply(CommandError.NotFound, "Deposito inesistente");
                var depot = net.Depots[c.Id];
                if (depot.Owner != company.Id) return reply(CommandError.NotFound, "Deposito inesistente");
                var node = net.Nodes[depot.Node.Value];
                if (node.Depot != depot.Id) return reply(CommandError.NotFound, "Deposito già demolito");
                // Blocked while any unsold vehicle is parked here or any active train stands at
                // the depot's node.
                if (w.Vehicles.Any(v => !v.Sold && v.Depot == depot.Id) || w.Trains.Any(t => !t.Removed && t.AtNode == depot.Node))
                    return reply(CommandError.Blocked, "Ci sono veicoli nel deposito");
                if (depot.Jobs.Count > 0) return reply(CommandError.Blocked, "L'officina ha lavori in corso");
                node.Depot = DepotId.None;
                // I treni che volevano ricoverarsi qui perdono prenotazione e destinazione.
                foreach (var t in w.Trains.Where(t => !t.Removed && t.MaintenanceDepot == depot.Id && !t.InWorkshop)) FleetMaintenanceSystem.CancelBooking(t);
                foreach (var t in w.Trains.Where(t => !t.Removed && t.GoingToDepot == depot.Id)) t.GoingToDepot = DepotId.None;
                // The depot is removed from the catchment of every station, whatever its owner.
                foreach (var st in net.Stations) st.Depots.Remove(depot.Id);
                net.Touch();
                var sum = new Money(depot.BuildCostCents) * refund;
                w.Money.Transfer(Account.External, Account.Of(company.Id), sum, LedgerEntry.Construction);
                return reply(CommandError.None, $"Deposito demolito, recuperati {sum}");
            }
        }
    }

    public static CommandResult RenewTrack(World w, Company company, RenewTrackCommand c, Reply reply)
    {
        if (!TryEdge(w, c.Edge, company, out var edge)) return reply(CommandError.NotFound, "Binario inesistente");
        if (edge.State != EdgeState.Active) return reply(CommandError.NotAllowed, "Binario non in esercizio");
        if (!RailNetwork.IsFree(edge)) return reply(CommandError.Blocked, "Binario occupato da un treno");
        var wear = w.Data.Construction.TrackWear;
        // Renewal costs a fixed share of what the edge originally cost to build.
        var cost = new Money(edge.BuildCostCents) * wear.RenewalCostShare;
        if (company.Cash < cost) return reply(CommandError.InsufficientFunds, $"Servono {cost}");
        // Il rinnovo richiede un po' di giorni: il binario chiude fino alla fine.
        double days = Math.Max(1.0, Math.Ceiling(edge.Length / 1000.0 * wear.RenewalDaysPerKm));
        StartProject(w, company, edge, ProjectKind.Renewal, days);
        // Renewal is booked as track maintenance, unlike construction and upgrades.
        w.Money.Transfer(Account.Of(company.Id), Account.External, cost, LedgerEntry.TrackMaintenance);
        return reply(CommandError.None, $"Rinnovo avviato: {days:F0} giorni di chiusura, {cost}");
    }

    public static CommandResult UpgradeTrack(World w, Company company, UpgradeTrackCommand c, Reply reply)
    {
        if (!TryEdge(w, c.Edge, company, out var edge)) return reply(CommandError.NotFound, "Binario inesistente");
        if (edge.State != EdgeState.Active) return reply(CommandError.NotAllowed, "Binario non in esercizio");
        if (!RailNetwork.IsFree(edge)) return reply(CommandError.Blocked, "Binario occupato da un treno");
        var cls = w.Data.Eras.TrackClasses.FirstOrDefault(t => t.Id == c.TrackClass);
        if (cls is null) return reply(CommandError.InvalidArgument, "Classe sconosciuta");
        // A class that exists but is not yet available in the current year is refused with
        // EraLocked, not InvalidArgument.
        if (cls.From > w.Clock.Year) return reply(CommandError.EraLocked, $"{cls.NameIt} disponibile dal {cls.From}");
        if (c.Electrified && w.Data.Eras.ElectrificationFrom > w.Clock.Year) return reply(CommandError.EraLocked, "Elettrificazione non ancora disponibile");

        var costs = w.Data.Construction.Costs;
        var speeds = w.Data.Construction.SpeedClasses;
        // Both multipliers come from SpeedClasses by class id. The edge's current class is turned
        // from its stored Index back into an Id first.
        double currentMultiplier = speeds.First(s => s.TrackClass == w.Data.Eras.TrackClasses[edge.TrackClass].Id).CostMultiplier;
        double targetMultiplier = speeds.First(s => s.TrackClass == cls.Id).CostMultiplier;
        // This base uses only the difficulty multiplier, not CostMultiplier, so the AI discount
        // does not apply to upgrades.
        double baseCost = edge.Length * costs.BasePerMeter * w.Difficulty.ConstructionCostMultiplier;
        // Example: 1,000 m at BasePerMeter 50 with difficulty 1.0 gives baseCost 50,000. Going
        // from 1.0 to 1.5 costs 25,000, double track with DoubleTrackMultiplier 1.8 adds 0.8 ×
        // 50,000 × 1.5 = 60,000, and ElectrificationExtra 0.4 adds 30,000. A lower target class
        // contributes 0, not a credit.
        double total = Math.Max(0, targetMultiplier - currentMultiplier) * baseCost
            + (c.DoubleTrack && !edge.DoubleTrack ? (costs.DoubleTrackMultiplier - 1) * baseCost * targetMultiplier : 0)
            + (c.Electrified && !edge.Electrified ? costs.ElectrificationExtra * baseCost * targetMultiplier : 0);
        // Free changes to the same class are refused as no change. A downgrade to another class is
        // accepted at zero cost.
        if (total <= 0 && cls.Index == edge.TrackClass) return reply(CommandError.InvalidArgument, "Nessuna modifica");
        // The total is rounded to whole cents here, after all the fractional parts are added.
        var cost = Money.FromCentsRounded(total);
        if (company.Cash < cost) return reply(CommandError.InsufficientFunds, $"Servono {cost}");

        // Duration follows the crews' "natural" terrain rate. For example, 1,000 m at 250 m/day is
        // 4 days.
        double days = Math.Max(1.0, Math.Ceiling(edge.Length / w.Data.Construction.Crews.MetersPerDay["natural"]));
        // The double-track and electrified flags passed on are ORed with the edge's current
        // values, so an upgrade never removes either one.
        StartProject(w, company, edge, ProjectKind.Upgrade, days, cls.Index, c.DoubleTrack || edge.DoubleTrack, c.Electrified || edge.Electrified);
        w.Money.Transfer(Account.Of(company.Id), Account.External, cost, LedgerEntry.Construction);
        return reply(CommandError.None, $"Ammodernamento avviato: {days:F0} giorni, {cost}");
    }

    /// <summary>Apre un cantiere su un binario: il binario chiude per la durata indicata.</summary>
    static void StartProject(World w, Company company, TrackEdge edge, ProjectKind kind, double days,
        int upgradeClass = -1, bool upgradeDouble = false, bool upgradeElectrified = false)
    {
        var net = w.Network;
        // TotalDays is taken as given; callers have already enforced a minimum of one day.
        var project = new ConstructionProject
        {
            Id = net.NextProject++, Owner = company.Id, Kind = kind, Edges = [edge.Id], TotalDays = days, QueuedDay = w.Clock.Day,
            UpgradeClass = upgradeClass, UpgradeDouble = upgradeDouble, UpgradeElectrified = upgradeElectrified,
        };
        edge.Project = project.Id;
        edge.State = EdgeState.Closed;
        net.Projects.Add(project);
        net.Touch();
    }

    // ------------------------------------------------------------------ flotta

    public static CommandResult BuyVehicle(World w, Company company, BuyVehicleCommand c, Reply reply)
    {
        // The type must exist and resolve to a definition, or the purchase is refused as unknown.
        if (!w.Data.TryVehicle(c.VehicleType, out var def) || def is null) return reply(CommandError.NotFound, "Veicolo sconosciuto");
        if (c.Count < 1 || c.Count > 50) return reply(CommandError.InvalidArgument, "Quantità tra 1 e 50");
        var year = w.Clock.Year;
        // EraFrom and EraTo are both inclusive, and a missing EraTo means the type never goes out
        // of production.
        if (def.EraFrom > year || (def.EraTo is int eto && year > eto))
            return reply(CommandError.EraLocked, $"{def.NameIt} non è in produzione nel {year}");
        if (!c.Depot.IsValid || c.Depot.Value >= w.Network.Depots.Count || w.Network.Depots[c.Depot.Value].Owner != company.Id)
            return reply(CommandError.NotFound, "Deposito inesistente");
        // The node check tells a demolished depot from a live one, since demolition only clears
        // the node's link.
        if (w.Network.Nodes[w.Network.Depots[c.Depot.Value].Node.Value].Depot != c.Depot) return reply(CommandError.NotFound, "Deposito demolito");
        var total = new Money(def.Price) * c.Count;
        if (company.Cash < total) return reply(CommandError.InsufficientFunds, $"Servono {total}");

        var created = new int[c.Count];
        for (int i = 0; i < c.Count; i++)
        {
            // New vehicles are parked in the chosen depot and belong to no train. Their ids match
            // their index in Vehicles.
            var v = new Vehicle { Id = new VehicleId(w.Vehicles.Count), Def = def, Owner = company.Id, BoughtDay = w.Clock.Day, Depot = c.Depot };
            Systems.Fleet.InitVehicle(w.Data, v, w.Clock.Day);
            w.Vehicles.Add(v);
            created[i] = v.Id.Value;
        }
        w.NextIds.Vehicle = w.Vehicles.Count;
        // All vehicles are paid for in one transfer: the price times the count.
        w.Money.Transfer(Account.Of(company.Id), Account.External, total, LedgerEntry.VehiclePurchase);
        return reply(CommandError.None, $"Acquistati {c.Count} × {def.NameIt}", created);
    }

    public static CommandResult SellVehicle(World w, Company company, SellVehicleCommand c, Reply reply)
    {
        if (!c.Vehicle.IsValid || c.Vehicle.Value >= w.Vehicles.Count) return reply(CommandError.NotFound, "Veicolo inesistente");
        var v = w.Vehicles[c.Vehicle.Value];
        if (v.Owner != company.Id || v.Sold) return reply(CommandError.NotFound, "Veicolo inesistente");
        // Only a vehicle standing free can be sold; a composed train has to be split first.
        if (v.Train.IsValid) return reply(CommandError.NotAllowed, "Il veicolo fa parte di un treno: scomponilo prima");
        var value = ResaleValue(w, v);
        // A sold vehicle stays in Vehicles, marked Sold and with no depot, so that ids stay
        // stable.
        v.Sold = true;
        v.Depot = DepotId.None;
        w.Money.Transfer(Account.External, Account.Of(company.Id), value, LedgerEntry.VehicleSale);
        return reply(CommandError.None, $"Venduto per {value}");
    }

    /// <summary>Valore di cessione: a libro scende linearmente fino al pavimento, ridotto dall'usura residua.</summary>
    public static Money ResaleValue(World w, Vehicle v)
    {
        // Book value falls linearly over LifeYears but never below BookValueFloor, and it is then
        // scaled by the average component condition on a 0–100 scale. For example, after 10 of 40
        // years the book value is 0.75; a component average of 80 gives 0.8, so the vehicle sells
        // for 0.6 of its price.
        var years = (w.Clock.Day - v.BoughtDay) / (double)w.Calendar.DaysPerYear;
        var bookValue = Math.Max(w.Data.Balance.Finance.BookValueFloor, 1.0 - years / v.Def.LifeYears);
        // A vehicle with no components counts as being in full mechanical condition.
        var mechanical = v.Components.Length == 0 ? 1.0 : v.Components.Average() / 100.0;
        return new Money(v.Def.Price) * (bookValue * mechanical);
    }

    public static CommandResult ComposeTrain(World w, Company company, ComposeTrainCommand c, Reply reply)
    {
        var ops = w.Data.Construction.Operations;
        if (c.Vehicles.Count == 0 || c.Vehicles.Count > ops.MaxVehiclesPerTrain) return reply(CommandError.InvalidArgument, $"Da 1 a {ops.MaxVehiclesPerTrain} veicoli");
        if (!c.Depot.IsValid || c.Depot.Value >= w.Network.Depots.Count || w.Network.Depots[c.Depot.Value].Owner != company.Id)
            return reply(CommandError.NotFound, "Deposito inesistente");
        // Duplicate ids are refused before the ownership loop, so one vehicle cannot fill two
        // slots.
        if (c.Vehicles.Distinct().Count() != c.Vehicles.Count) return reply(CommandError.InvalidArgument, "Veicoli ripetuti");
        foreach (var id in c.Vehicles)
        {
            if (!id.IsValid || id.Value >= w.Vehicles.Count) return reply(CommandError.NotFound, "Veicolo inesistente");
            var v = w.Vehicles[id.Value];
            if (v.Owner != company.Id || v.Sold) return reply(CommandError.NotFound, "Veicolo inesistente");
            // Each vehicle has to be unassigned and parked in the same depot as the one the train
            // is composed in.
            if (v.Train.IsValid || v.Depot != c.Depot) return reply(CommandError.NotAllowed, $"{v.Def.NameIt} non è libero in questo deposito");
        }
        // The train needs at least one locomotive; wagons alone cannot move.
        if (!c.Vehicles.Any(id => w.Vehicles[id.Value].Def.Kind == VehicleKind.Locomotive)) return reply(CommandError.InvalidArgument, "Serve almeno una locomotiva");

        var depot = w.Network.Depots[c.Depot.Value];
        var train = new Train { Id = new TrainId(w.Trains.Count), Owner = company.Id,
            Name = c.Name ?? $"Treno {w.Trains.Count(t => t.Owner == company.Id) + 1}", HomeDepot = c.Depot, AtNode = depot.Node };
        foreach (var id in c.Vehicles)
        {
            train.Vehicles.Add(id);
            var v = w.Vehicles[id.Value];
            v.Train = train.Id;
            // The vehicles leave the depot's parking as they join the train. Train and Depot are
            // kept so that only one of them is set.
            v.Depot = DepotId.None;
        }
        // Totals are derived before the train is added to Trains.
        RecomputeTrain(w, train);
        w.Trains.Add(train);
        w.NextIds.Train = w.Trains.Count;
        w.LineGraphs.Touch();
        return reply(CommandError.None, $"{train.Name} composto: {train.LengthM:F0} m, {train.EmptyMassT:F0} t, {train.MaxSpeedKmh:F0} km/h", train.Id.Value);
    }

    public static void RecomputeTrain(World w, Train t)
    {
        // The drag coefficients are looked up by the kind name in lower case; Locomotive becomes
        // "locomotive". A kind missing from the table makes the lookup throw.
        var cxByKind = w.Data.Construction.Physics.CxByKind;
        // minSpeed starts at MaxValue so the first vehicle sets it. The train's top speed is its
        // slowest vehicle.
        double mass = 0, locoMass = 0, power = 0, tract = 0, length = 0, cx = 0, cap = 0, minSpeed = double.MaxValue;
        bool electric = false;
        int locos = 0;
        foreach (var id in t.Vehicles)
        {
            var def = w.Vehicles[id.Value].Def;
            mass += def.MassT;
            length += def.LengthM;
            minSpeed = Math.Min(minSpeed, def.MaxSpeedKmh);
            cx += cxByKind[def.Kind.ToString().ToLowerInvariant()];
            // Capacity in tonnes: freight capacity plus seats multiplied by the mass per
            // passenger. For example, 40 t of freight plus 60 seats at 0.08 t gives 44.8 t.
            cap += def.Capacity.GetValueOrDefault() + def.PaxCapacity.GetValueOrDefault() * w.Data.Construction.Physics.PassengerMassT;
            if (def.Kind == VehicleKind.Locomotive)
            {
                locos++;
                locoMass += def.MassT;
                // Power and tractive effort come only from locomotives, and they are summed across
                // all of them.
                power += def.PowerKw;
                tract += def.TractiveEffortKn;
                // A single locomotive whose traction needs wires is enough to mark the whole train
                // as needing electrification.
                if (def.Traction is { } tr && w.Data.Eras.Tractions.First(x => x.Id == tr).NeedsElectrification) electric = true;
            }
        }
        t.EmptyMassT = mass;
        t.LocoMassT = locoMass;
        t.PowerKw = power;
        t.TractiveKn = tract;
        t.LengthM = length;
        t.Cx = cx;
        // A train with no vehicles gets a top speed of 0 instead of MaxValue.
        t.MaxSpeedKmh = minSpeed == double.MaxValue ? 0 : minSpeed;
        t.NeedsElectrification = electric;
        t.Locomotives = locos;
        t.CapacityT = cap;
    }

    // ------------------------------------------------------------------ linee

    public static CommandResult CreateLine(World w, Company company, CreateLineCommand c, Reply reply)
    {
        var problem = ValidateStops(w, company, c.Stops);
        if (problem is not null) return reply(CommandError.InvalidArgument, problem);
        var line = new Line { Id = new LineId(w.Lines.Count), Owner = company.Id,
            Name = string.IsNullOrWhiteSpace(c.Name) ? $"Linea {w.Lines.Count(l => l.Owner == company.Id) + 1}" : c.Name, Color = c.Color };
        // The stops are copied into the line's own list, so later changes to the command do not
        // affect it.
        line.Stops.AddRange(c.Stops);
        w.Lines.Add(line);
        w.NextIds.Line = w.Lines.Count;
        w.LineGraphs.Touch();
        return reply(CommandError.None, $"{line.Name} creata con {line.Stops.Count} fermate", line.Id.Value);
    }

    public static CommandResult EditLine(World w, Company company, EditLineCommand c, Reply reply)
    {
        if (!c.Line.IsValid || c.Line.Value >= w.Lines.Count || w.Lines[c.Line.Value].Owner != company.Id || w.Lines[c.Line.Value].Removed)
            return reply(CommandError.NotFound, "Linea inesistente");
        var problem = ValidateStops(w, company, c.Stops);
        if (problem is not null) return reply(CommandError.InvalidArgument, problem);
        var line = w.Lines[c.Line.Value];
        // The stop list is replaced as a whole; ValidateStops has already accepted the new one.
        line.Stops.Clear();
        line.Stops.AddRange(c.Stops);
        if (c.Name is not null) line.Name = c.Name;
        // Il treno che stava andando alla fermata rimossa riparte dalla prima.
        foreach (var t in w.Trains.Where(t => t.Line == line.Id && t.StopIndex >= line.Stops.Count)) t.StopIndex = 0;
        w.LineGraphs.Touch();
        return reply(CommandError.None, $"{line.Name} aggiornata");
    }

    static string? ValidateStops(World w, Company company, IReadOnlyList<LineStop> stops)
    {
        if (stops.Count < 2) return "Una linea ha almeno due fermate";
        foreach (var s in stops)
        {
            if (!s.Station.IsValid || s.Station.Value >= w.Network.Stations.Count) return "Stazione inesistente";
            var st = w.Network.Stations[s.Station.Value];
            // The station must belong to the company and still be linked from its node, which
            // rules out demolished stations.
            if (st.Owner != company.Id || w.Network.Nodes[st.Node.Value].Station != st.Id) return "Stazione inesistente";
            if (s.MaxWaitDays < 0 || s.MaxWaitDays > 60) return "Attesa massima tra 0 e 60 giorni";
        }
        return null;
    }

    public static CommandResult AssignTrain(World w, Company company, AssignTrainCommand c, Reply reply)
    {
        if (!TryTrain(w, c.Train, company, out var t)) return reply(CommandError.NotFound, "Treno inesistente");
        // An invalid line id is allowed here: it means the train is taken out of service.
        if (c.Line.IsValid && (c.Line.Value >= w.Lines.Count || w.Lines[c.Line.Value].Owner != company.Id || w.Lines[c.Line.Value].Removed))
            return reply(CommandError.NotFound, "Linea inesistente");
        // Chi copre un altro convoglio smette di coprirlo: niente coperture orfane.
        if (t.Covering.IsValid)
        {
            var other = w.Trains[t.Covering.Value];
            if (other.CoveredBy == t.Id) other.CoveredBy = TrainId.None;
            t.Covering = TrainId.None;
        }
        // Assigning a line ends reserve status. Withdrawing a train from service leaves the flag
        // as it was.
        if (c.Line.IsValid) t.Reserve = false;
        t.Line = c.Line;
        // Every assignment restarts the train at the first stop of the line.
        t.StopIndex = 0;
        // Il viaggio verso un deposito si annulla, salvo la chiamata in officina del mantenimento.
        if (!t.MaintenanceDepot.IsValid || t.GoingToDepot != t.MaintenanceDepot) t.GoingToDepot = DepotId.None;
        // A train stuck for lack of a route goes back to Waiting, so it tries to route again.
        if (t.State == TrainState.NoRoute) t.State = TrainState.Waiting;
        w.LineGraphs.Touch();
        return reply(CommandError.None, c.Line.IsValid ? $"{t.Name} assegnato a {w.Lines[c.Line.Value].Name}" : $"{t.Name} tolto dal servizio");
    }

    public static CommandResult SendToDepot(World w, Company company, SendToDepotCommand c, Reply reply)
    {
        if (!TryTrain(w, c.Train, company, out var t)) return reply(CommandError.NotFound, "Treno inesistente");
        if (!c.Depot.IsValid || c.Depot.Value >= w.Network.Depots.Count || w.Network.Depots[c.Depot.Value].Owner != company.Id)
            return reply(CommandError.NotFound, "Deposito inesistente");
        if (t.InWorkshop) return reply(CommandError.NotAllowed, $"{t.Name} è in officina");
        if (t.State == TrainState.Broken) return reply(CommandError.NotAllowed, $"{t.Name} attende il soccorso");
        // An explicit order to a depot replaces any workshop booking, and the train leaves its
        // line.
        FleetMaintenanceSystem.CancelBooking(t);
        if (t.Covering.IsValid)
        {
            var other = w.Trains[t.Covering.Value];
            if (other.CoveredBy == t.Id) other.CoveredBy = TrainId.None;
            t.Covering = TrainId.None;
        }
        t.GoingToDepot = c.Depot;
        t.Line = LineId.None;
        if (t.State == TrainState.NoRoute) t.State = TrainState.Waiting;
        w.LineGraphs.Touch();
        return reply(CommandError.None, $"{t.Name} diretto al deposito");
    }

    // ------------------------------------------------------------------ utilità

    /// <summary>Ricalcola il bacino di una stazione: città, poli, industrie e depositi entro il raggio.</summary>
    public static void UpdateCatchment(World w, Station s)
    {
        double radiusKm = w.Data.Construction.Stations.CatchmentKm;
        s.Industries.Clear();
        s.Towns.Clear();
        s.Hubs.Clear();
        s.Depots.Clear();
        var stNode = w.Network.Nodes[s.Node.Value];
        // The lists are cleared before this check, so a demolished station ends up with an empty
        // catchment.
        if (stNode.Station != s.Id) return;  // morta / demolita: niente bacino
        foreach (var ind in w.Industries)
            if (!ind.Closed && Vec2.Distance(ind.Position, s.Position) <= radiusKm * 1000.0) s.Industries.Add(ind.Id);
        foreach (var town in w.Towns)
            if (w.TownEdgeDistanceKm(town, s.Position) <= radiusKm) s.Towns.Add(town.Id);
        foreach (var hub in w.Hubs)
            if (Vec2.Distance(hub.Position, s.Position) <= radiusKm * 1000.0) s.Hubs.Add(hub.Id);
        foreach (var d in w.Network.Depots)
            if (d.Owner == s.Owner && w.Network.IsAlive(d) && Vec2.Distance(d.Position, s.Position) <= radiusKm * 1000.0) s.Depots.Add(d.Id);
    }

    static string DefaultName(World w, Vec2 p, string kind)
    {
        // Without towns the name is just the kind word, and it is not checked for uniqueness.
        if (w.Towns.Count == 0) return kind;
        var town = w.Towns.MinBy(t => w.TownEdgeDistanceKm(t, p))!;
        string name = $"{kind} di {town.Name}";
        int n = 2;
        while (w.Network.Stations.Any(s => s.Name == name) || w.Network.Depots.Any(d => d.Name == name)) name = $"{kind} di {town.Name} {n++}";
        return name;
    }

    /// <summary>
    /// The lower bounds are inclusive and the upper bounds exclusive, so a point exactly at WidthM
    /// or HeightM lies outside.
    /// </summary>
    static bool InsideMap(World w, Vec2 p) => p.X >= 0 && p.Y >= 0 && p.X < w.Terrain.WidthM && p.Y < w.Terrain.HeightM;

    /// <summary>
    /// Fails for an id out of range or an edge of another company. The edge's state is not checked,
    /// so callers test Active or Demolished themselves.
    /// </summary>
    static bool TryEdge(World w, EdgeId id, Company company, out TrackEdge edge)
    {
        edge = null!;
        if (!id.IsValid || id.Value >= w.Network.Edges.Count) return false;
        edge = w.Network.Edges[id.Value];
        return edge.Owner == company.Id;
    }

    static bool TryTrain(World w, TrainId id, Company company, out Train train)
    {
        train = null!;
        if (!id.IsValid || id.Value >= w.Trains.Count) return false;
        train = w.Trains[id.Value];
        // Removed trains count as not found, as do trains of other companies.
        return train.Owner == company.Id && !train.Removed;
    }
}
