/*
 * Rebuilds the player's view of the game only from server messages and answers the UI's drawing
 * and preview queries from it. Apply sends each message to a handler: Welcome wipes everything and
 * sizes an empty terrain and rail network, MapChunk copies terrain rows in, snapshots and deltas
 * upsert entity dictionaries and mirror nodes, stations and depots into the RailNetwork, and
 * TrackWorks rebuilds edges. The RailNetwork lists are indexed by id, so gaps and removals are
 * filled with placeholder entries instead of shrinking the list. Separate version counters rise
 * for terrain, track, entities, details and the market tape, so the UI can tell which layer
 * changed.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Time;
using RailEnterprise.Protocol.Messages;

namespace RailEnterprise.Protocol.Client;

/// <summary>
/// Il mondo come lo vede il giocatore: ricostruito SOLO sui messaggi ricevuti. Mai un oggetto di
/// <c>RailEnterprise.Core.World</c>. Tutto ciò che serve a disegnare l'interfaccia (terreno, rete,
/// entità) sta qui; il motore di simulazione resta invisibile al giocatore.
/// </summary>
public sealed class ClientWorld
{
    /// <summary>
    /// The alert list keeps at most this many entries, newest first; the oldest is dropped from the
    /// tail.
    /// </summary>
    private const int AlertCapacity = 50;

    public ClientWorld(GameData data)
    {
        Data = data;
        // An empty network exists from construction, so the UI can read it before any Welcome;
        // Reset replaces it with a fresh one.
        Network = new RailNetwork();
    }

    public GameData Data { get; }
    public WorldSummary? Summary { get; private set; }
    public Terrain? Terrain { get; private set; }
    public TerrainSampler? Sampler { get; private set; }
    public RailNetwork Network { get; private set; }
    public ulong SessionId { get; private set; }

    public Dictionary<int, CompanyInfo> Companies { get; } = new();
    public Dictionary<int, TownInfo> Towns { get; } = new();
    public Dictionary<int, IndustryInfo> Industries { get; } = new();
    public Dictionary<int, HubInfo> Hubs { get; } = new();
    public Dictionary<int, StationInfo> Stations { get; } = new();
    public Dictionary<int, DepotInfo> Depots { get; } = new();
    public Dictionary<int, LineInfo> Lines { get; } = new();
    public Dictionary<int, VehicleInfo> Vehicles { get; } = new();
    public Dictionary<int, TrainInfo> Trains { get; } = new();
    public Dictionary<int, EdgeInfo> Edges { get; } = new();     // sezioni di binario per id
    /// <summary>
    /// The latest TrainMotion per train id replaces the previous one; motions are cleared with the
    /// entities and when their train is removed.
    /// </summary>
    public Dictionary<int, TrainMotion> Motions { get; } = new();
    /// <summary>
    /// Chunk coordinates received since the last Welcome; cells of chunks not listed here keep what
    /// the Terrain constructor put there.
    /// </summary>
    public HashSet<(int Cx, int Cy)> Chunks { get; } = new();
    public DailyDigest? LastDigest { get; private set; }
    public Dictionary<int, MaintenanceCard> Cards { get; } = new();
    public Dictionary<int, WorkshopRegister> Workshops { get; } = new();
    public EmploymentReport? Employment { get; private set; }
    public MarketTape? Tape { get; private set; }
    public Dictionary<int, CompanyCard> CompanyCards { get; } = new();
    public Dictionary<int, IndustryCard> IndustryCards { get; } = new();
    public Chronicle? Chronicle { get; private set; }
    /// <summary>
    /// Raised only by MarketTape, separately from DetailVersion.
    /// </summary>
    public int TapeVersion { get; private set; }
    public List<MaintenanceAlert> Alerts { get; } = new();
    /// <summary>
    /// Raised by each detail message: maintenance cards, workshop registers, employment, company
    /// and industry cards, chronicle and alerts.
    /// </summary>
    public int DetailVersion { get; private set; }

    /// <summary>Ultimo tick visto dal client (snapshot, delta, motion, digest, pong).</summary>
    public long Tick { get; private set; }
    public byte Speed { get; private set; }

    public int TerrainVersion { get; private set; }   // cresce a ogni MapChunk
    /// <summary>
    /// Raised by each TrackWorks, by each single edge removal and by Reset.
    /// </summary>
    public int TrackVersion { get; private set; }
    public int EntityVersion { get; private set; }

    // =================================================== letture per la UI

    public CompanyId Company => Summary is null ? CompanyId.None : new CompanyId(Summary.CompanyId);

    /// <summary>Stessa formula della simulazione ma sul tick LOCALE: il calendario non è sul filo.</summary>
    public Calendar? Calendar { get; private set; }
    /// <summary>
    /// Integer division counts whole years from the local tick: with StartYear 1900, 100 ticks per
    /// day and 360 days per year, tick 72000 gives 720 days, then 2 years, so 1902. Before a
    /// Welcome the calendar is null and the year is 0.
    /// </summary>
    public int Year => Calendar is { } calendar ? calendar.StartYear + (int)(Tick / calendar.TicksPerDay / calendar.DaysPerYear) : 0;

    // =================================================== applicazione dei messaggi

    /// <summary>Applica un messaggio arrivato dal server. <c>false</c> se non riguarda lo stato del mondo.</summary>
    public bool Apply(IMessage message)
    {
        // Every world-state message returns true after being applied; any other type falls through
        // to false.
        switch (message)
        {
            case Welcome welcome:
                Reset(welcome);
                return true;
            case MapChunk chunk:
                ApplyChunk(chunk);
                return true;
            case EntitySnapshot snapshot:
                // A snapshot is complete, so entities are cleared first and any id missing from it
                // disappears; terrain, edges and the network lists are left as they are.
                ClearEntities();
                ApplyEntities(snapshot.Entities, snapshot.Tick);
                return true;
            case EntityDelta delta:
                ApplyEntities(delta.Changed, delta.Tick);
                // Removals run after the changes, so an id that is both changed and removed in the
                // same delta ends up removed.
                foreach (var (type, id) in delta.Removed) Remove(type, id);
                EntityVersion++;
                return true;
            case TrackWorks works:
                ApplyTrack(works);
                return true;
            case TrainMotion m:
                Motions[m.TrainId] = m;
                // Math.Max keeps the local clock from going back when messages arrive out of
                // order.
                Tick = Math.Max(Tick, m.Tick);
                return true;
            case DailyDigest digest:
                LastDigest = digest;
                Tick = Math.Max(Tick, digest.Tick);
                Speed = digest.Speed;
                return true;
            case Pong pong:
                Tick = Math.Max(Tick, (long)pong.ServerTick);
                return true;
            case MaintenanceCard m:
                Cards[m.Train] = m;
                DetailVersion++;
                return true;
            case WorkshopRegister r:
                Workshops[r.Depot] = r;
                DetailVersion++;
                return true;
            case EmploymentReport e:
                Employment = e;
                DetailVersion++;
                return true;
            case RailEnterprise.Protocol.Messages.MarketTape t:
                Tape = t;
                TapeVersion++;
                return true;
            case CompanyCard c:
                CompanyCards[c.Company] = c;
                DetailVersion++;
                return true;
            case IndustryCard c:
                IndustryCards[c.Industry] = c;
                DetailVersion++;
                return true;
            case Chronicle c:
                Chronicle = c;
                DetailVersion++;
                return true;
            case MaintenanceAlert a:
                // Inserting at index 0 keeps newest first; when the 51st alert arrives the last,
                // oldest one is evicted.
                Alerts.Insert(0, a);
                if (Alerts.Count > AlertCapacity) Alerts.RemoveAt(Alerts.Count - 1);
                DetailVersion++;
                return true;
        }
        return false;
    }

    /// <summary>
    /// Drops every detail and entity and rebuilds calendar, terrain, sampler and network from the
    /// summary, raising the terrain and track versions so the UI redraws them all.
    /// </summary>
    private void Reset(Welcome m)
    {
        Cards.Clear();
        Workshops.Clear();
        Employment = null;
        Tape = null;
        CompanyCards.Clear();
        IndustryCards.Clear();
        Chronicle = null;
        Alerts.Clear();
        Summary = m.Summary;
        SessionId = m.SessionId;
        Tick = m.Summary.Tick;
        Speed = m.Summary.Speed;
        // The calendar combines the local balance time settings with the session's start year,
        // because the calendar is not sent on the wire.
        Calendar = new Calendar(Data.Balance.Time, m.Summary.StartYear);
        Terrain = new Terrain(m.Summary.WidthCells, m.Summary.HeightCells, m.Summary.CellSizeM, m.Summary.ChunkCells);
        // The sampler is built over the new terrain, so it must follow the Terrain assignment.
        Sampler = new TerrainSampler(Terrain);
        Chunks.Clear();
        Network = new RailNetwork();
        Edges.Clear();
        ClearEntities();
        LastDigest = null;
        TerrainVersion++;
        TrackVersion++;
    }

    /// <summary>
    /// Empties the entity dictionaries and motions only; the RailNetwork lists and the Edges
    /// dictionary are untouched.
    /// </summary>
    private void ClearEntities()
    {
        Companies.Clear(); Towns.Clear(); Industries.Clear(); Hubs.Clear(); Stations.Clear();
        Depots.Clear(); Lines.Clear(); Vehicles.Clear(); Trains.Clear(); Motions.Clear();
        EntityVersion++;
    }

    private void ApplyChunk(MapChunk m)
    {
        // A chunk arriving before any Welcome has no terrain to write into and is dropped without
        // being recorded in Chunks.
        if (Terrain is null) return;
        // Chunk coordinates times ChunkCells give the cell origin: with 64-cell chunks, chunk (2,
        // 1) starts at cell (128, 64).
        int ox = m.Cx * Terrain.ChunkCells, oy = m.Cy * Terrain.ChunkCells;
        // A chunk crossing any map border is rejected whole with a ProtocolException, before
        // anything is copied.
        if (ox < 0 || oy < 0 || ox + m.Width > Terrain.Width || oy + m.Height > Terrain.Height)
            throw new ProtocolException("chunk fuori dalla mappa");
        for (int y = 0; y < m.Height; y++)
        {
            // Row y of the chunk lands at row oy + y of the flat terrain arrays: on a 512-wide
            // map, row 0 of chunk (2, 1) starts at 64 × 512 + 128 = 32896.
            int dst = (oy + y) * Terrain.Width + ox;
            m.Heights.AsSpan(y * m.Width, m.Width).CopyTo(Terrain.Heights.AsSpan(dst));
            m.Types.AsSpan(y * m.Width, m.Width).CopyTo(Terrain.Types.AsSpan(dst));
            m.RiverWidth.AsSpan(y * m.Width, m.Width).CopyTo(Terrain.RiverWidth.AsSpan(dst));
        }
        Chunks.Add((m.Cx, m.Cy));
        TerrainVersion++;
    }

    /// <summary>
    /// Upserts every listed entity by id, then mirrors nodes, stations and depots into the network
    /// lists used by the geometry code.
    /// </summary>
    private void ApplyEntities(EntityLists e, long tick)
    {
        Tick = Math.Max(Tick, tick);
        foreach (var c in e.Companies) Companies[c.Id] = c;
        foreach (var t in e.Towns) Towns[t.Id] = t;
        foreach (var i in e.Industries) Industries[i.Id] = i;
        foreach (var h in e.Hubs) Hubs[h.Id] = h;
        foreach (var l in e.Lines) Lines[l.Id] = l;
        foreach (var v in e.Vehicles) Vehicles[v.Id] = v;
        foreach (var t in e.Trains) Trains[t.Id] = t;

        // Touch is called only when nodes, stations or depots arrived; other entity changes leave
        // the network untouched.
        bool networkChanged = e.Nodes.Count + e.Stations.Count + e.Depots.Count > 0;
        foreach (var n in e.Nodes) SetNode(n);
        // Stations and depots are kept twice: the message in the dictionary and a rebuilt Core
        // object at the same index in the network.
        foreach (var s in e.Stations) { Stations[s.Id] = s; SetStation(s); }
        foreach (var d in e.Depots) { Depots[d.Id] = d; SetDepot(d); }
        if (networkChanged) Network.Touch();
        EntityVersion++;
    }

    /// <summary>
    /// Unknown entity types are ignored; nodes are marked Removed and stations and depots replaced
    /// by placeholders, so network indexes keep matching ids.
    /// </summary>
    private void Remove(EntityType type, int id)
    {
        switch (type)
        {
            case EntityType.Company: Companies.Remove(id); break;
            case EntityType.Town: Towns.Remove(id); break;
            case EntityType.Industry: Industries.Remove(id); break;
            case EntityType.Hub: Hubs.Remove(id); break;
            case EntityType.Line: Lines.Remove(id); break;
            case EntityType.Vehicle: Vehicles.Remove(id); break;
            // Dropping the motion too stops TrainHead from placing a train that no longer exists.
            case EntityType.Train: Trains.Remove(id); Motions.Remove(id); break;
            case EntityType.Node:
                // An id outside the list changes nothing, but Touch is still called.
                if (id >= 0 && id < Network.Nodes.Count) Network.Nodes[id].Removed = true;
                Network.Touch();   // gli archi ai capi smettono di risultare utilizzabili
                break;
            case EntityType.Station:
                Stations.Remove(id);
                if (id >= 0 && id < Network.Stations.Count) Network.Stations[id] = PlaceholderStation(id);
                Network.Touch();
                break;
            case EntityType.Depot:
                Depots.Remove(id);
                if (id >= 0 && id < Network.Depots.Count) Network.Depots[id] = PlaceholderDepot(id);
                Network.Touch();
                break;
            case EntityType.Edge: RemoveEdge(id); break;
        }
    }

    /// <summary>
    /// Pads the list with Removed nodes up to the id, then replaces that slot: with 3 nodes and id
    /// 5, ids 3 and 4 are added as Removed and slot 5 gets the new node with the edges listed in
    /// the message.
    /// </summary>
    private void SetNode(NodeInfo n)
    {
        while (Network.Nodes.Count <= n.Id) Network.Nodes.Add(new TrackNode { Id = new NodeId(Network.Nodes.Count), Position = default, HeightM = 0, Removed = true });
        var node = new TrackNode { Id = new NodeId(n.Id), Position = n.Position, HeightM = n.HeightM, Owner = new CompanyId(n.Owner), Station = new StationId(n.Station), Depot = new DepotId(n.Depot) };
        foreach (int e in n.Edges) node.AddEdge(new EdgeId(e));
        Network.Nodes[n.Id] = node;
    }

    /// <summary>
    /// Same padding as nodes, with placeholder stations filling any gap before the id.
    /// </summary>
    private void SetStation(StationInfo s)
    {
        while (Network.Stations.Count <= s.Id) Network.Stations.Add(PlaceholderStation(Network.Stations.Count));
        Network.Stations[s.Id] = new RailEnterprise.Core.Rail.Station
        {
            Id = new StationId(s.Id), Owner = new CompanyId(s.Owner), Name = s.Name,
            Node = new NodeId(s.Node), Position = s.Position, Platforms = s.Platforms
        };
    }

    private void SetDepot(DepotInfo d)
    {
        while (Network.Depots.Count <= d.Id) Network.Depots.Add(PlaceholderDepot(Network.Depots.Count));
        Network.Depots[d.Id] = new RailEnterprise.Core.Rail.Depot { Id = new DepotId(d.Id), Owner = new CompanyId(d.Owner), Name = d.Name, Node = new NodeId(d.Node), Position = d.Position, Size = d.Size };
    }

    /// <summary>
    /// Placeholders have no owner, no node, an empty name and zero platforms, only keeping the
    /// index occupied.
    /// </summary>
    private static RailEnterprise.Core.Rail.Station PlaceholderStation(int id) => new()
        { Id = new StationId(id), Owner = CompanyId.None, Name = "", Node = NodeId.None, Position = default, Platforms = 0 };

    private static RailEnterprise.Core.Rail.Depot PlaceholderDepot(int id) => new()
        { Id = new DepotId(id), Owner = CompanyId.None, Name = "", Node = NodeId.None, Position = default, Size = "" };

    /// <summary>
    /// Each listed edge is upserted in Edges and rebuilt as a TrackEdge at its index; removals run
    /// after, so an edge both sent and removed ends as a placeholder.
    /// </summary>
    private void ApplyTrack(TrackWorks m)
    {
        foreach (var e in m.Edges)
        {
            Edges[e.Id] = e;
            while (Network.Edges.Count <= e.Id) Network.Edges.Add(PlaceholderEdge(Network.Edges.Count));
            var edge = new TrackEdge
            {
                Id = new EdgeId(e.Id), A = new NodeId(e.A), B = new NodeId(e.B), Owner = new CompanyId(e.Owner),
                TrackClass = e.TrackClass, DoubleTrack = e.DoubleTrack, Electrified = e.Electrified,
                State = (EdgeState)e.State, S = e.S, X = e.X, Y = e.Y, H = e.H, Ground = e.Ground,
                Kinds = e.Kinds.Select(k => (WorkKind)k).ToArray(),
                SpeedLimitKmh = e.SpeedLimitKmh,
                Condition = e.Condition,
                StructureCondition = e.StructureCondition
            };
            // Signals are copied into the edge's own list rather than assigned.
            edge.Signals.AddRange(e.Signals);
            Network.Edges[e.Id] = edge;
        }
        foreach (int id in m.Removed) RemoveEdge(id);
        Network.Touch();
        TrackVersion++;
    }

    /// <summary>
    /// Replaces the edge with a placeholder so later indexes do not shift; an id outside the list
    /// still raises TrackVersion.
    /// </summary>
    private void RemoveEdge(int id)
    {
        Edges.Remove(id);
        if (id >= 0 && id < Network.Edges.Count) Network.Edges[id] = PlaceholderEdge(id);
        Network.Touch();
        TrackVersion++;
    }

    /// <summary>Arco "vuoto" a piacere: gli ids del grafo devono restare corrispondenti per indice.</summary>
    private static TrackEdge PlaceholderEdge(int id) => new()
    {
        Id = new EdgeId(id), A = NodeId.None, B = NodeId.None, Owner = CompanyId.None, TrackClass = 0,
        DoubleTrack = false, Electrified = false, State = EdgeState.Closed,
        S = new[] { 0d, 1d }, X = new double[2], Y = new double[2], H = new double[2], Ground = new double[2],
        Kinds = new WorkKind[2], SpeedLimitKmh = new double[2]
    };

    // =================================================== quesiti di viaggio e preventivo

    /// <summary>Distanza minima in km del punto dal bordo dell'abitato più vicino.</summary>
    public double NearestTownEdgeKm(Vec2 p)
    {
        // With no towns or no terrain, double.MaxValue is returned as "no town near".
        if (Towns.Count == 0 || Terrain is null) return double.MaxValue;
        double best = double.MaxValue;
        foreach (var t in Towns.Values)
            best = Math.Min(best, Math.Max(0, Vec2.Distance(t.Position, p) - t.RadiusCells * Terrain.CellSizeM) / 1000);
        return best;
    }

    /// <summary>
    /// Needs a Welcome for summary and sampler; NearestTownEdgeKm is passed as a delegate so the
    /// preview can query town distance itself.
    /// </summary>
    public TrackPreviewInputs PreviewInputs() => Summary is null || Sampler is null
        ? throw new InvalidOperationException("Nessuna partita")
        : new TrackPreviewInputs
        {
            Data = Data, Sampler = Sampler, Network = Network, Year = Year,
            CostMultiplier = Summary.CostMultiplier, NearestTownEdgeKm = NearestTownEdgeKm
        };

    /// <summary>
    /// Only the plan is returned; the second element of the pair from Prepare is discarded.
    /// </summary>
    public TrackPlan PreviewTrack(BuildTrackCommand command) => TrackPreview.Prepare(PreviewInputs(), Company, command).Item1;

    // =================================================== geometria per la UI

    /// <summary>
    /// Posizione sul tracciato del binario per la distanza <paramref name="d"/> percorsa partendo
    /// dall'inizio del moto. Usa solo la geometria già arrivata in qualche <c>TrackWorks</c>; se
    /// manca un arco ritorna <c>null</c>.
    /// </summary>
    public Vec2? PointAlong(TrainMotion motion, double d)
    {
        // Walks the segments adding up their lengths until the one containing d, then interpolates
        // its S range: with lengths 100 and 200 and d 150, the second segment gives f 0.25.
        if (motion.Segments.Count == 0) return null;
        double acc = 0;
        for (int i = 0; i < motion.Segments.Count; i++)
        {
            MotionSegment seg = motion.Segments[i];
            // An edge id beyond the known edges means its geometry has not arrived yet, so no
            // point is returned.
            if (seg.Edge < 0 || seg.Edge >= Network.Edges.Count) return null;
            double len = seg.Length;
            // The last segment always takes d, so a distance past the end clamps to its end and a
            // negative one to the start of the first.
            if (d <= acc + len || i == motion.Segments.Count - 1)
            {
                double f = len <= 0 ? 0 : Math.Clamp((d - acc) / len, 0, 1);
                return Network.Edges[seg.Edge].PointAt(seg.FromS + (seg.ToS - seg.FromS) * f);
            }
            acc += len;
        }
        return null;
    }

    /// <summary>
    /// Sum of the segment lengths; a motion with no segments gives 0.
    /// </summary>
    public static double TotalLength(TrainMotion motion)
    {
        double total = 0;
        foreach (var s in motion.Segments) total += s.Length;
        return total;
    }

    /// <summary>
    /// A train with no motion received yet has no position.
    /// </summary>
    public Vec2? TrainHead(int trainId, double elapsedTrainSeconds = 0)
        => Motions.TryGetValue(trainId, out var m) ? TrainHead(m, elapsedTrainSeconds) : null;

    public Vec2? TrainHead(TrainMotion m, double elapsedTrainSeconds)
    {
        // Extrapolates from the head distance at constant speed, with negative elapsed time
        // counted as 0, capped at the path's end: 500 m plus 20 m/s for 10 s gives 700, cut to 650
        // on a 650 m path.
        double d = Math.Min(m.HeadDistance + m.Speed * Math.Max(0, elapsedTrainSeconds), TotalLength(m));
        return PointAlong(m, d);
    }
}

/// <summary>Eccezione lanciata quando il server rifiuta la sessione.</summary>
public sealed class SessionRejectedException(Reject reject) : Exception(reject.Reason)
{
    /// <summary>Esito riportato dal server.</summary>
    public Reject Reject { get; } = reject;
}
