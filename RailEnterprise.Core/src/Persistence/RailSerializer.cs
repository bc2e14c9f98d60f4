/*
 * Saves and restores the rail network, rolling stock, lines and trains of a World as one flat
 * binary sequence. Write emits each collection as a count followed by its records, and Read
 * consumes exactly the same fields in exactly the same order, so any field added or moved on one
 * side must be mirrored on the other. Most records carry no stored id: on reading, the i-th node,
 * edge, station, depot, vehicle, line and train receives id i, which is why cross-references are
 * kept as plain integers. Goods are remapped through goodMap on load, and freight packets whose
 * good has no counterpart are dropped.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation;
namespace RailEnterprise.Core.Persistence;
/// <summary>
/// Rete e materiale rotabile: binario con le geometrie ed i patrimoni, le stazioni, i depositi, i cantieri
/// collettivi, i veicoli, le linee e i convogli. Ogni riferimento interno è un indice dell'identificativo ed ogni
/// puntatore vivo un indice di collezione.
/// </summary>
public static class RailSerializer
{
    /// <summary>
    /// The order is network nodes, edges, stations, depots and construction projects, then the
    /// world's vehicles, lines and trains. Read relies on this exact sequence and has no markers to
    /// resynchronise with.
    /// </summary>
    public static void Write(World w, SaveWriter s)
    {
        RailNetwork rail = w.Network;
        // The project counter is restored verbatim, unlike node, edge, station, depot, vehicle,
        // line and train ids, which Read rebuilds from record position.
        s.Write(rail.NextProject);
        s.Write(rail.Nodes.Count);
        // Every node is written, removed ones included, because dropping one would shift the
        // position-derived ids of all later nodes and break every stored NodeId.
        foreach (TrackNode n in rail.Nodes)
        {
            s.Write(n.Position.X); s.Write(n.Position.Y); s.Write(n.HeightM);
            s.Write(n.Owner.Value); s.Write(n.Station.Value); s.Write(n.Depot.Value); s.Write(n.Removed);
            s.Write(n.Edges.Count);
            // The node's adjacency list is stored as raw edge indices; Read adds them back
            // unchanged after all nodes are read and before any edge exists.
            foreach (EdgeId e in n.Edges) s.Write(e.Value);
        }
        s.Write(rail.Edges.Count);
        foreach (TrackEdge e in rail.Edges)
        {
            s.Write(e.A.Value); s.Write(e.B.Value);
            s.Write(e.Owner.Value);
            s.Write(e.TrackClass); s.Write(e.DoubleTrack);
            s.Write(e.Electrified); s.Write((byte)e.State);
            // S, X, Y, H and Ground are whole double arrays written in one call each; Read takes
            // them back with ReadDoubleArray in the same order.
            s.Write(e.S);
            // L'altimetria (X, Y), la quota (H) e la terra (Ground) si scrivono con il loro campionamento.
            s.Write(e.X); s.Write(e.Y); s.Write(e.H); s.Write(e.Ground);
            // Kinds is written by hand as a count plus one byte per enum value, and Read rebuilds
            // it with ReadCount followed by that many ReadByte calls.
            s.Write(e.Kinds.Length);
            foreach (WorkKind k in e.Kinds) s.Write((byte)k);
            // SpeedLimitKmh is an array (Read uses ReadDoubleArray), whereas Condition and
            // StructureCondition are single doubles.
            s.Write(e.SpeedLimitKmh); s.Write(e.Condition); s.Write(e.StructureCondition);
            s.Write(e.BuiltDay); s.Write(e.LastRenewalDay); s.Write(e.LastInspectionDay);
            s.Write(e.BuildCostCents); s.Write(e.Project);
            s.Write(e.Signals.Count);
            foreach (double sg in e.Signals) s.Write(sg);
            s.Write(e.LockDir); s.Write(e.LockCount);
            // Both block tables are int arrays, read back with ReadInt32Array.
            s.Write(e.BlocksForward);
            s.Write(e.BlocksBackward);
            s.Write(e.WearToday); s.Write(e.TonnesThisYear);
        }
        s.Write(rail.Stations.Count);
        foreach (Station st in rail.Stations)
        {
            s.Write(st.Owner.Value); s.Write(st.Name);
            s.Write(st.Node.Value);
            s.Write(st.Position.X); s.Write(st.Position.Y);
            s.Write(st.Platforms);
            s.Write(st.BuiltDay); s.Write(st.BuildCostCents);
            // Incoming is an int array laid out by the good indices of the data in use at save
            // time; Read re-indexes it against the current goods.
            s.Write(st.PlatformTrain);
            s.Write(st.Incoming);
            WriteIds(s, st.Industries.Select(i => i.Value));
            WriteIds(s, st.Towns.Select(i => i.Value));
            WriteIds(s, st.Hubs.Select(i => i.Value));
            WritePackets(s, st.Waiting);
        }
        s.Write(rail.Depots.Count);
        foreach (Depot d in rail.Depots)
        {
            s.Write(d.Owner.Value); s.Write(d.Name);
            s.Write(d.Node.Value);
            s.Write(d.Position.X); s.Write(d.Position.Y);
            // Size is a string here, read back with ReadRequiredString.
            s.Write(d.Size);
            s.Write(d.BuiltDay); s.Write(d.BuildCostCents);
            s.Write(d.SpareParts);
        }
        s.Write(rail.Projects.Count);
        foreach (ConstructionProject p in rail.Projects)
        {
            // Projects are the only records whose id is written explicitly; Read assigns this
            // stored value instead of the loop index.
            s.Write(p.Id);
            s.Write(p.Owner.Value);
            s.Write((byte)p.Kind);
            WriteIds(s, p.Edges.Select(e => e.Value));
            s.Write(p.TotalDays); s.Write(p.ProgressDays); s.Write(p.Crew);
            s.Write(p.QueuedDay); s.Write(p.StartedDay); s.Write(p.Done);
            s.Write(p.UpgradeClass); s.Write(p.UpgradeDouble); s.Write(p.UpgradeElectrified);
            s.Write(p.Works.Count);
            foreach (Work k in p.Works)
            {
                s.Write((byte)k.Kind); s.Write(k.StartM); s.Write(k.EndM); s.Write(k.MaxHeightM);
                // BridgeType is read back with ReadString rather than ReadRequiredString, unlike
                // the other strings in this method.
                s.Write(k.CostCents); s.Write(k.Days); s.Write(k.BridgeType);
            }
        }
        s.Write(w.Vehicles.Count);
        foreach (Vehicle v in w.Vehicles)
        {
            // The vehicle definition is stored by its string Id and resolved against the current
            // data on load; an unknown Id makes Read throw.
            s.Write(v.Def.Id);
            s.Write(v.Owner.Value); s.Write(v.BoughtDay);
            s.Write(v.Train.Value);
            s.Write(v.Depot.Value);
            s.Write(v.Sold);
            s.Write(v.Components); s.Write(v.OdometerKm);
            // Good is the save-time good index and is remapped on load; Load and Pax are written
            // unchanged.
            s.Write(v.Good); s.Write(v.Load); s.Write(v.Pax);
        }
        s.Write(w.Lines.Count);
        foreach (Line l in w.Lines)
        {
            s.Write(l.Owner.Value); s.Write(l.Name); s.Write(l.Color); s.Write(l.Removed);
            s.Write(l.Stops.Count);
            foreach (LineStop stop in l.Stops)
            {
                // The five stop fields are written in the order the LineStop constructor takes
                // them in Read.
                s.Write(stop.Station.Value); s.Write(stop.Load); s.Write(stop.Unload);
                s.Write(stop.WaitFull); s.Write(stop.MaxWaitDays);
            }
        }
        s.Write(w.Trains.Count);
        foreach (Train t in w.Trains)
        {
            s.Write(t.Owner.Value); s.Write(t.Name);
            WriteIds(s, t.Vehicles.Select(v => v.Value));
            s.Write(t.HomeDepot.Value);
            s.Write(t.Line.Value); s.Write(t.StopIndex);
            s.Write((byte)t.State); s.Write(t.Removed); s.Write(t.Reserve);
            s.Write(t.GoingToDepot.Value);
            // These physical figures are stored as they are, and Read assigns them back without
            // recomputing them from the vehicles.
            s.Write(t.EmptyMassT); s.Write(t.LocoMassT); s.Write(t.PowerKw); s.Write(t.TractiveKn);
            s.Write(t.MaxSpeedKmh); s.Write(t.LengthM); s.Write(t.Cx);
            s.Write(t.NeedsElectrification); s.Write(t.Locomotives);
            s.Write(t.AtNode.Value);
            s.Write(t.ArrivedVia.Value);
            s.Write(t.Route.Count);
            // Each route step is an edge index followed by its direction flag.
            foreach (RouteStep r in t.Route) { s.Write(r.Edge.Value); s.Write(r.Forward); }
            s.Write(t.RouteIndex); s.Write(t.StepPos); s.Write(t.Speed); s.Write(t.Odometer);
            s.Write(t.ReservedStep);
            s.Write(t.ReservedBlock);
            s.Write(t.ArrivalPlatform);
            s.Write(t.Held.Count);
            foreach (HeldResource h in t.Held)
            { s.Write(h.Kind); s.Write(h.Id); s.Write(h.Index); s.Write(h.Forward); s.Write(h.LeftAt); }
            s.Write(t.DwellTicks); s.Write(t.ArrivedTick); s.Write(t.Platform);
            s.Write(t.StallSeconds); s.Write(t.WaitingSinceTick); s.Write(t.WaitWarned);
            WritePackets(s, t.Cargo);
            s.Write(t.RevenueThisYear); s.Write(t.RevenueLastYear); s.Write(t.KmThisYear);
        }
    }

    /// <summary>
    /// Materialising the sequence first means the lazy Select is enumerated once, so the written
    /// count and the written ids come from the same pass.
    /// </summary>
    private static void WriteIds(SaveWriter s, IEnumerable<int> ids)
    {
        List<int> list = ids.ToList();
        s.Write(list.Count);
        foreach (int id in list) s.Write(id);
    }

    /// <summary>
    /// Shared by station waiting lists and train cargo; the field order must stay identical to the
    /// one ReadPackets consumes.
    /// </summary>
    private static void WritePackets(SaveWriter s, List<Packet> packets)
    {
        s.Write(packets.Count);
        foreach (Packet p in packets)
        {
            s.Write(p.Id); s.Write((byte)p.Kind); s.Write(p.Good); s.Write(p.Units);
            s.Write(p.Origin.Value); s.Write(p.Destination.Value);
            s.Write(p.HopLine.Value); s.Write(p.HopEnd.Value);
            s.Write(p.CreatedTick); s.Write(p.ExpiresTick); s.Write(p.ExpectedDays);
            s.Write(p.Contract); s.Write(p.ReturnTrip); s.Write(p.AwaitingConsumer);
        }
    }

    public static void Read(World w, SaveReader r, int[] goodMap)
    {
        // Saved indices are looked up in goodMap, indices past its end become -1, and negative
        // values pass through unchanged. With goodMap [2, -1, 0]: 0 gives 2, 1 gives -1, 3 gives
        // -1, and -1 stays -1.
        int GoodIndex(int g) => g >= 0 ? (g < goodMap.Length ? goodMap[g] : -1) : g;
        RailNetwork rail = w.Network;
        // Incoming arrays are sized by the current good count, not by the length stored in the
        // file.
        int n = w.Data.GoodCount;
        rail.NextProject = r.ReadInt32();
        int nodes = r.ReadInt32();
        for (int i = 0; i < nodes; i++)
        {
            // The node's id is its position in the stream, matching the order in which Write
            // emitted the nodes.
            var node = new TrackNode
            {
                Id = new NodeId(i),
                Position = new Vec2(r.ReadDouble(), r.ReadDouble()),
                HeightM = r.ReadDouble(),
                Owner = new CompanyId(r.ReadInt32()),
                Station = new StationId(r.ReadInt32()),
                Depot = new DepotId(r.ReadInt32()),
                Removed = r.ReadBool(),
            };
            int ne = r.ReadInt32();
            for (int j = 0; j < ne; j++) node.Edges.Add(new EdgeId(r.ReadInt32()));
            rail.Nodes.Add(node);
        }
        int edges = r.ReadInt32();
        for (int i = 0; i < edges; i++)
        {
            // Object initializer members are assigned in textual order, so these reads happen in
            // the same sequence Write used.
            var e = new TrackEdge
            {
                Id = new EdgeId(i),
                A = new NodeId(r.ReadInt32()),
                B = new NodeId(r.ReadInt32()),
                Owner = new CompanyId(r.ReadInt32()),
                TrackClass = r.ReadInt32(),
                DoubleTrack = r.ReadBool(),
                Electrified = r.ReadBool(),
                State = (EdgeState)r.ReadByte(),
                S = r.ReadDoubleArray(),
                X = r.ReadDoubleArray(), Y = r.ReadDoubleArray(), H = r.ReadDoubleArray(),
                Ground = r.ReadDoubleArray(),
                Kinds = [.. Enumerable.Range(0, r.ReadCount(1)).Select(_ => (WorkKind)r.ReadByte())],
                SpeedLimitKmh = r.ReadDoubleArray(),
            };
            // These fields are read after the initializer, continuing the same stream order.
            e.Condition = r.ReadDouble(); e.StructureCondition = r.ReadDouble();
            e.BuiltDay = r.ReadInt64(); e.LastRenewalDay = r.ReadInt64(); e.LastInspectionDay = r.ReadInt64();
            e.BuildCostCents = r.ReadInt64(); e.Project = r.ReadInt32();
            int sigs = r.ReadInt32();
            for (int k = 0; k < sigs; k++) e.Signals.Add(r.ReadDouble());
            e.LockDir = r.ReadInt32(); e.LockCount = r.ReadInt32();
            e.BlocksForward = r.ReadInt32Array();
            e.BlocksBackward = r.ReadInt32Array();
            e.WearToday = r.ReadDouble(); e.TonnesThisYear = r.ReadDouble();
            rail.Edges.Add(e);
        }
        int stations = r.ReadInt32();
        for (int i = 0; i < stations; i++)
        {
            var st = new Station
            {
                Id = new StationId(i),
                Owner = new CompanyId(r.ReadInt32()),
                Name = r.ReadRequiredString(),
                Node = new NodeId(r.ReadInt32()),
                Position = new Vec2(r.ReadDouble(), r.ReadDouble()),
                Platforms = r.ReadInt32(),
                BuiltDay = r.ReadInt64(), BuildCostCents = r.ReadInt64(),
                PlatformTrain = r.ReadInt32Array(),
            };
            // Le merci del salvataggio si riportano sugli indici dei dati correnti: quelle che non vi
            // trovano corrispondenza si scartano, quelle nuove restano a zero.
            int[] savedIncoming = r.ReadInt32Array();
            st.Incoming = new int[n];
            // Example: saved Incoming [5, 7] with goodMap [1, -1] and three current goods gives
            // [0, 5, 0]; the 7 is discarded.
            for (int g = 0; g < savedIncoming.Length; g++)
            {
                int mapped = GoodIndex(g);
                if (mapped >= 0) st.Incoming[mapped] = savedIncoming[g];
            }
            foreach (int id in ReadIds(r)) st.Industries.Add(new IndustryId(id));
            foreach (int id in ReadIds(r)) st.Towns.Add(new TownId(id));
            foreach (int id in ReadIds(r)) st.Hubs.Add(new HubId(id));
            // Waiting packets are remapped and filtered by ReadPackets, so a station can end up
            // with fewer packets than were saved.
            ReadPackets(r, st.Waiting, GoodIndex);
            rail.Stations.Add(st);
        }
        int depots = r.ReadInt32();
        for (int i = 0; i < depots; i++)
            rail.Depots.Add(new Depot
            {
                Id = new DepotId(i),
                Owner = new CompanyId(r.ReadInt32()),
                Name = r.ReadRequiredString(),
                Node = new NodeId(r.ReadInt32()),
                Position = new Vec2(r.ReadDouble(), r.ReadDouble()),
                Size = r.ReadRequiredString(),
                BuiltDay = r.ReadInt64(), BuildCostCents = r.ReadInt64(),
                SpareParts = r.ReadInt32(),
            });
        int projects = r.ReadInt32();
        for (int i = 0; i < projects; i++)
        {
            int id = r.ReadInt32();
            // The Work constructor arguments are evaluated left to right, which keeps the reads in
            // the order Write emitted Kind, StartM, EndM, MaxHeightM, CostCents, Days and
            // BridgeType.
            var p = new ConstructionProject
            {
                Id = id,
                Owner = new CompanyId(r.ReadInt32()),
                Kind = (ProjectKind)r.ReadByte(),
                Edges = ReadIds(r).Select(x => new EdgeId(x)).ToList(),
                TotalDays = r.ReadDouble(), ProgressDays = r.ReadDouble(),
                Crew = r.ReadInt32(), QueuedDay = r.ReadInt64(), StartedDay = r.ReadInt64(),
                Done = r.ReadBool(),
                UpgradeClass = r.ReadInt32(), UpgradeDouble = r.ReadBool(), UpgradeElectrified = r.ReadBool(),
                Works = [.. Enumerable.Range(0, r.ReadInt32()).Select(_ => new Work((WorkKind)r.ReadByte(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(),
                    r.ReadInt64(), r.ReadInt32(), r.ReadString()))],
            };
            rail.Projects.Add(p);
        }
        // Touch is called once every network collection is filled and before the world-level
        // collections are read.
        rail.Touch();
        int vehicles = r.ReadInt32();
        for (int i = 0; i < vehicles; i++)
        {
            string defId = r.ReadRequiredString();
            // The exception aborts the load part-way through, and the collections already filled
            // keep the records appended to them.
            if (!w.Data.TryVehicle(defId, out VehicleDef? def) || def == null)
                throw new InvalidDataException($"Veicolo «{defId}» assente dai dati correnti");
            Vehicle v = new()
            {
                Id = new VehicleId(i),
                Def = def,
                Owner = new CompanyId(r.ReadInt32()),
                BoughtDay = r.ReadInt64(),
                Train = new TrainId(r.ReadInt32()),
                Depot = new DepotId(r.ReadInt32()),
                Sold = r.ReadBool(),
                Components = r.ReadDoubleArray(),
                OdometerKm = r.ReadDouble(),
            };
            // An unmatched good becomes -1, but the vehicle itself is kept along with its Load
            // value, unlike freight packets, which are dropped.
            v.Good = GoodIndex(r.ReadInt32());
            v.Load = r.ReadInt32();
            v.Pax = r.ReadInt32();
            w.Vehicles.Add(v);
        }
        int lines = r.ReadInt32();
        for (int i = 0; i < lines; i++)
        {
            var l = new Line
            {
                Id = new LineId(i),
                Owner = new CompanyId(r.ReadInt32()),
                Name = r.ReadRequiredString(),
                Color = r.ReadRequiredString(),
                Removed = r.ReadBool(),
            };
            int stops = r.ReadInt32();
            // The constructor arguments are read in the order Station, Load, Unload, WaitFull,
            // MaxWaitDays, which matches Write.
            for (int j = 0; j < stops; j++)
                l.Stops.Add(new LineStop(new StationId(r.ReadInt32()), r.ReadBool(), r.ReadBool(), r.ReadBool(),
                    r.ReadInt32()));
            w.Lines.Add(l);
        }
        int trains = r.ReadInt32();
        for (int i = 0; i < trains; i++)
        {
            // The train id is its position in the stream, and each VehicleId read next refers to
            // the position-derived ids given to vehicles above.
            var t = new Train { Id = new TrainId(i), Owner = new CompanyId(r.ReadInt32()), Name = r.ReadRequiredString() };
            foreach (int id in ReadIds(r)) t.Vehicles.Add(new VehicleId(id));
            t.HomeDepot = new DepotId(r.ReadInt32());
            t.Line = new LineId(r.ReadInt32());
            t.StopIndex = r.ReadInt32();
            t.State = (TrainState)r.ReadByte();
            t.Removed = r.ReadBool();
            t.Reserve = r.ReadBool();
            t.GoingToDepot = new DepotId(r.ReadInt32());
            t.EmptyMassT = r.ReadDouble(); t.LocoMassT = r.ReadDouble(); t.PowerKw = r.ReadDouble();
            t.TractiveKn = r.ReadDouble(); t.MaxSpeedKmh = r.ReadDouble(); t.LengthM = r.ReadDouble();
            t.Cx = r.ReadDouble(); t.NeedsElectrification = r.ReadBool(); t.Locomotives = r.ReadInt32();
            t.AtNode = new NodeId(r.ReadInt32());
            t.ArrivedVia = new EdgeId(r.ReadInt32());
            int route = r.ReadInt32();
            // Each step reads the edge index, then the direction flag.
            for (int j = 0; j < route; j++) t.Route.Add(new RouteStep(new EdgeId(r.ReadInt32()), r.ReadBool()));
            t.RouteIndex = r.ReadInt32(); t.StepPos = r.ReadDouble(); t.Speed = r.ReadDouble(); t.Odometer = r.ReadDouble();
            t.ReservedStep = r.ReadInt32();
            t.ReservedBlock = r.ReadInt32();
            t.ArrivalPlatform = r.ReadInt32();
            int helds = r.ReadInt32();
            for (int j = 0; j < helds; j++)
                t.Held.Add(new HeldResource
                {
                    Kind = r.ReadByte(), Id = r.ReadInt32(), Index = r.ReadInt32(), Forward = r.ReadBool(),
                    LeftAt = r.ReadDouble(),
                });
            t.DwellTicks = r.ReadDouble(); t.ArrivedTick = r.ReadInt64(); t.Platform = r.ReadInt32();
            t.StallSeconds = r.ReadDouble(); t.WaitingSinceTick = r.ReadInt64(); t.WaitWarned = r.ReadBool();
            // Cargo goes through the same remapping and freight filter as station waiting lists.
            ReadPackets(r, t.Cargo, GoodIndex);
            t.RevenueThisYear = r.ReadInt64(); t.RevenueLastYear = r.ReadInt64(); t.KmThisYear = r.ReadDouble();
            w.Trains.Add(t);
        }
    }

    /// <summary>
    /// The list is pre-sized to the count that ReadCount returns, and the ids are returned raw for
    /// the caller to wrap in its own id type.
    /// </summary>
    private static List<int> ReadIds(SaveReader r)
    {
        int count = r.ReadCount(4);
        var ids = new List<int>(count);
        for (int i = 0; i < count; i++) ids.Add(r.ReadInt32());
        return ids;
    }

    /// <summary>
    /// Every packet is read in full, even one that is then discarded, so the reader stays aligned
    /// with the fields that follow.
    /// </summary>
    private static void ReadPackets(SaveReader r, List<Packet> target, Func<int, int> mapGood)
    {
        int count = r.ReadCount(8);
        for (int i = 0; i < count; i++)
        {
            var p = new Packet
            {
                Id = r.ReadInt32(), Kind = (PacketKind)r.ReadByte(),
                Good = mapGood(r.ReadInt32()), Units = r.ReadInt32(),
                Origin = new StationId(r.ReadInt32()), Destination = new StationId(r.ReadInt32()),
                HopLine = new LineId(r.ReadInt32()), HopEnd = new StationId(r.ReadInt32()),
                CreatedTick = r.ReadInt64(), ExpiresTick = r.ReadInt64(), ExpectedDays = r.ReadDouble(),
                Contract = r.ReadInt32(), ReturnTrip = r.ReadBool(), AwaitingConsumer = r.ReadBool(),
            };
            // Non-freight packets are kept whatever their Good value, while freight is kept only
            // if its good mapped to a current index. A freight packet with saved good 1 and
            // goodMap[1] = -1 is dropped.
            if (p.Kind != PacketKind.Freight || p.Good >= 0) target.Add(p);
        }
    }
}
