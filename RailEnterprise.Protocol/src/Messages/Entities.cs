/*
 * Binary wire records for the entities of a snapshot or delta. Each class implements IWritable
 * with a Write that emits its properties in a fixed order through SpanWriter, and a static Read
 * that takes them back in that same order from SpanReader. Both end with a flags value, which
 * Write sets to 0 and Read discards. EntityLists bundles one list per entity type through the
 * writer's and reader's List helpers, while EdgeInfo follows the same pattern but is not one of
 * the bundled lists. No field carries a tag, so its position is all that identifies it, and the
 * two halves of every record must change together.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Protocol.Messages;

// The server hashes the bytes each record's Write produces to decide what changed, so every
// property below must be written, or a change to it never reaches the clients.

/// <summary>Le entità di uno snapshot o di un delta, per tipo.</summary>
public sealed class EntityLists : IWritable
{
    /// <summary>
    /// Init-only lists that start empty, so a snapshot or delta built without some entity types
    /// still has a list to write for each of them.
    /// </summary>
    public List<CompanyInfo> Companies { get; init; } = [];
    public List<TownInfo> Towns { get; init; } = [];
    public List<IndustryInfo> Industries { get; init; } = [];
    public List<HubInfo> Hubs { get; init; } = [];
    public List<NodeInfo> Nodes { get; init; } = [];
    public List<StationInfo> Stations { get; init; } = [];
    public List<DepotInfo> Depots { get; init; } = [];
    public List<LineInfo> Lines { get; init; } = [];
    public List<VehicleInfo> Vehicles { get; init; } = [];
    public List<TrainInfo> Trains { get; init; } = [];

    /// <summary>Il numero di entità di tutti gli elenchi; non viaggia.</summary>
    public int TotalCount => Companies.Count + Towns.Count + Industries.Count + Hubs.Count + Nodes.Count
        + Stations.Count + Depots.Count + Lines.Count + Vehicles.Count + Trains.Count;

    /// <summary>
    /// Writes the ten lists back to back with no per-list tag, so Read can only tell them apart by
    /// position; reordering here without the same change in Read hands every later list to the
    /// wrong element reader.
    /// </summary>
    public void Write(ref SpanWriter w)
    {
        // The lists go in EntityType order.
        w.List(Companies); w.List(Towns); w.List(Industries); w.List(Hubs); w.List(Nodes);
        w.List(Stations); w.List(Depots); w.List(Lines); w.List(Vehicles); w.List(Trains);
        // Trailing flags, written as 0; Read consumes the value to stay aligned with whatever
        // follows.
        w.Flags(0);
    }
    public static EntityLists Read(ref SpanReader r)
    {
        // Object initializer assignments run in textual order, so the reader takes the lists in
        // exactly the order written here, and that order must match Write.
        EntityLists lists = new()
        {
            Companies = r.List(CompanyInfo.Read), Towns = r.List(TownInfo.Read), Industries = r.List(IndustryInfo.Read),
            Hubs = r.List(HubInfo.Read), Nodes = r.List(NodeInfo.Read), Stations = r.List(StationInfo.Read),
            Depots = r.List(DepotInfo.Read), Lines = r.List(LineInfo.Read), Vehicles = r.List(VehicleInfo.Read),
            Trains = r.List(TrainInfo.Read)
        };
        // The flags value is read and ignored; leaving this call out would leave the reader
        // positioned on it for the next record.
        r.Flags();
        return lists;
    }
}

/// <summary>Un'impresa ferroviaria.</summary>
public sealed class CompanyInfo : IWritable
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string Color { get; init; } = "";
    public bool IsPlayer { get; init; }
    public Money Cash { get; init; }
    public Money NetWorth { get; init; }
    public string Rating { get; init; } = "";
    public byte Tier { get; init; }
    public bool Bankrupt { get; init; }
    public byte MaintenancePolicy { get; init; }
    public string Personality { get; init; } = "";
    public bool Listed { get; init; }
    /// <summary>
    /// A double, so it goes as F64 while Sentiment and FounderShare next to it go as F32; the
    /// widths must match in Read or every later field is misread.
    /// </summary>
    public double SharePriceCents { get; init; }
    public float Sentiment { get; init; }
    public float FounderShare { get; init; }
    public int ControlledBy { get; init; }
    public bool Merged { get; init; }
    public bool Receivership { get; init; }
    public long ReceivershipUntilDay { get; init; }
    public Money AnnualProfit { get; init; }
    /// <summary>
    /// Writes all twenty properties in declaration order, each with the width of its type: Money
    /// through the writer's Money, byte fields as U8, float as F32 and double as F64. Changing a
    /// property's type therefore also changes the bytes Read must expect.
    /// </summary>
    public void Write(ref SpanWriter w)
    {
        w.I32(Id); w.String(Name); w.String(Color); w.Bool(IsPlayer); w.Money(Cash); w.Money(NetWorth);
        w.String(Rating); w.U8(Tier); w.Bool(Bankrupt); w.U8(MaintenancePolicy); w.String(Personality);
        w.Bool(Listed); w.F64(SharePriceCents); w.F32(Sentiment); w.F32(FounderShare); w.I32(ControlledBy);
        w.Bool(Merged); w.Bool(Receivership); w.I64(ReceivershipUntilDay); w.Money(AnnualProfit);
        w.Flags(0);
    }
    public static CompanyInfo Read(ref SpanReader r)
    {
        // Reads the twenty values back in the order Write put them, relying on the initializer's
        // assignments running top to bottom.
        CompanyInfo info = new()
        {
            Id = r.I32(), Name = r.String(), Color = r.String(), IsPlayer = r.Bool(), Cash = r.Money(), NetWorth = r.Money(),
            Rating = r.String(), Tier = r.U8(), Bankrupt = r.Bool(), MaintenancePolicy = r.U8(), Personality = r.String(),
            Listed = r.Bool(), SharePriceCents = r.F64(), Sentiment = r.F32(), FounderShare = r.F32(), ControlledBy = r.I32(),
            Merged = r.Bool(), Receivership = r.Bool(), ReceivershipUntilDay = r.I64(), AnnualProfit = r.Money()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Una città.</summary>
public sealed class TownInfo : IWritable
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public Vec2 Position { get; init; }
    public int Population { get; init; }
    public double RadiusCells { get; init; }
    public float Satisfaction { get; init; }
    public int Services { get; init; }
    public void Write(ref SpanWriter w)
    {
        // Position goes as one Vec2, RadiusCells as a double and Satisfaction as a float, so the
        // two reals use different widths on the wire.
        w.I32(Id); w.String(Name); w.Vec2(Position); w.I32(Population); w.F64(RadiusCells); w.F32(Satisfaction);
        w.I32(Services);
        w.Flags(0);
    }
    public static TownInfo Read(ref SpanReader r)
    {
        // Mirrors Write's seven fields in the same order.
        TownInfo info = new()
        {
            Id = r.I32(), Name = r.String(), Position = r.Vec2(), Population = r.I32(), RadiusCells = r.F64(),
            Satisfaction = r.F32(), Services = r.I32()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Un'industria.</summary>
public sealed class IndustryInfo : IWritable
{
    public int Id { get; init; }
    /// <summary>L'id del tipo nei dati.</summary>
    public string Type { get; init; } = "";
    public string Name { get; init; } = "";
    public Vec2 Position { get; init; }
    public int FootprintCells { get; init; }
    public int Level { get; init; }
    public bool Closed { get; init; }
    public float Efficiency { get; init; }
    public float Condition { get; init; }
    /// <summary>L'impresa proprietaria; -1 se nessuna.</summary>
    public int Owner { get; init; } = -1;
    public byte Budget { get; init; }
    public int SpareParts { get; init; }
    public int Machinery { get; init; }
    /// <summary>
    /// A long, and the record's only I64 value.
    /// </summary>
    public long StoppedUntilDay { get; init; }
    public byte StopKind { get; init; }
    public byte PendingWork { get; init; }
    public bool PartsShort { get; init; }
    public void Write(ref SpanWriter w)
    {
        // Seventeen properties in declaration order; Type and Name both go as strings back to
        // back, so swapping them here but not in Read would exchange the two without any error.
        w.I32(Id); w.String(Type); w.String(Name); w.Vec2(Position); w.I32(FootprintCells); w.I32(Level);
        w.Bool(Closed); w.F32(Efficiency); w.F32(Condition); w.I32(Owner); w.U8(Budget); w.I32(SpareParts);
        w.I32(Machinery); w.I64(StoppedUntilDay); w.U8(StopKind); w.U8(PendingWork); w.Bool(PartsShort);
        w.Flags(0);
    }
    public static IndustryInfo Read(ref SpanReader r)
    {
        IndustryInfo info = new()
        {
            Id = r.I32(), Type = r.String(), Name = r.String(), Position = r.Vec2(), FootprintCells = r.I32(), Level = r.I32(),
            Closed = r.Bool(), Efficiency = r.F32(), Condition = r.F32(), Owner = r.I32(), Budget = r.U8(), SpareParts = r.I32(),
            Machinery = r.I32(), StoppedUntilDay = r.I64(), StopKind = r.U8(), PendingWork = r.U8(), PartsShort = r.Bool()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Un porto o un valico di confine.</summary>
public sealed class HubInfo : IWritable
{
    public int Id { get; init; }
    /// <summary>Il tipo, in minuscolo.</summary>
    public string Kind { get; init; } = "";
    public string Name { get; init; } = "";
    public Vec2 Position { get; init; }
    /// <summary>
    /// The four fields and the flags fit on one line but follow the same rule: Read must take Id,
    /// Kind, Name and Position in this order.
    /// </summary>
    public void Write(ref SpanWriter w) { w.I32(Id); w.String(Kind); w.String(Name); w.Vec2(Position); w.Flags(0); }
    public static HubInfo Read(ref SpanReader r)
    {
        HubInfo info = new() { Id = r.I32(), Kind = r.String(), Name = r.String(), Position = r.Vec2() };
        r.Flags();
        return info;
    }
}

/// <summary>Un nodo della rete, con le sezioni che vi si attaccano.</summary>
public sealed class NodeInfo : IWritable
{
    public int Id { get; init; }
    public Vec2 Position { get; init; }
    public double HeightM { get; init; }
    public int Owner { get; init; }
    public int Station { get; init; }
    public int Depot { get; init; }
    /// <summary>
    /// Defaults to empty, so a node with no attached sections still has an array to write.
    /// </summary>
    public int[] Edges { get; init; } = [];
    public void Write(ref SpanWriter w)
    {
        w.I32(Id); w.Vec2(Position); w.F64(HeightM); w.I32(Owner); w.I32(Station); w.I32(Depot); w.I32s(Edges);
        w.Flags(0);
    }
    public static NodeInfo Read(ref SpanReader r)
    {
        NodeInfo info = new()
        {
            Id = r.I32(), Position = r.Vec2(), HeightM = r.F64(), Owner = r.I32(), Station = r.I32(), Depot = r.I32(),
            Edges = r.I32s()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Una stazione, con le industrie e le città che serve.</summary>
public sealed class StationInfo : IWritable
{
    public int Id { get; init; }
    public int Owner { get; init; }
    public string Name { get; init; } = "";
    public int Node { get; init; }
    public Vec2 Position { get; init; }
    public int Platforms { get; init; }
    public int WaitingUnits { get; init; }
    /// <summary>
    /// Two int arrays written one after the other with I32s, industries first, then towns, and Read
    /// takes them in that order.
    /// </summary>
    public int[] Industries { get; init; } = [];
    public int[] Towns { get; init; } = [];
    public void Write(ref SpanWriter w)
    {
        w.I32(Id); w.I32(Owner); w.String(Name); w.I32(Node); w.Vec2(Position); w.I32(Platforms); w.I32(WaitingUnits);
        w.I32s(Industries); w.I32s(Towns);
        w.Flags(0);
    }
    public static StationInfo Read(ref SpanReader r)
    {
        StationInfo info = new()
        {
            Id = r.I32(), Owner = r.I32(), Name = r.String(), Node = r.I32(), Position = r.Vec2(), Platforms = r.I32(),
            WaitingUnits = r.I32(), Industries = r.I32s(), Towns = r.I32s()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Un deposito con la sua officina.</summary>
public sealed class DepotInfo : IWritable
{
    public int Id { get; init; }
    public int Owner { get; init; }
    public string Name { get; init; } = "";
    public int Node { get; init; }
    public Vec2 Position { get; init; }
    public string Size { get; init; } = "";
    public int Stalls { get; init; }
    public int JobsStaff { get; init; }
    public byte StaffPercent { get; init; }
    public int SpareParts { get; init; }
    public int PartsTarget { get; init; }
    public int Jobs { get; init; }
    public bool WaitingParts { get; init; }
    public void Write(ref SpanWriter w)
    {
        // Size is a string among I32 counts, and StaffPercent alone goes as a single U8 between
        // them.
        w.I32(Id); w.I32(Owner); w.String(Name); w.I32(Node); w.Vec2(Position); w.String(Size); w.I32(Stalls);
        w.I32(JobsStaff); w.U8(StaffPercent); w.I32(SpareParts); w.I32(PartsTarget); w.I32(Jobs); w.Bool(WaitingParts);
        w.Flags(0);
    }
    public static DepotInfo Read(ref SpanReader r)
    {
        DepotInfo info = new()
        {
            Id = r.I32(), Owner = r.I32(), Name = r.String(), Node = r.I32(), Position = r.Vec2(), Size = r.String(),
            Stalls = r.I32(), JobsStaff = r.I32(), StaffPercent = r.U8(), SpareParts = r.I32(), PartsTarget = r.I32(),
            Jobs = r.I32(), WaitingParts = r.Bool()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Una linea con le sue fermate.</summary>
public sealed class LineInfo : IWritable
{
    public int Id { get; init; }
    public int Owner { get; init; }
    public string Name { get; init; } = "";
    public string Color { get; init; } = "";
    /// <summary>Le fermate, con la stessa codifica dei comandi di linea.</summary>
    public LineStop[] Stops { get; init; } = [];
    /// <summary>La politica di manutenzione della linea; 255 se nessuna.</summary>
    public byte Policy { get; init; } = 255;
    public void Write(ref SpanWriter w)
    {
        w.I32(Id); w.I32(Owner); w.String(Name); w.String(Color); CommandCodec.Stops(ref w, Stops); w.U8(Policy);
        w.Flags(0);
    }
    public static LineInfo Read(ref SpanReader r)
    {
        LineInfo info = new()
        {
            Id = r.I32(), Owner = r.I32(), Name = r.String(), Color = r.String(), Stops = CommandCodec.Stops(ref r),
            Policy = r.U8()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Un veicolo.</summary>
public sealed class VehicleInfo : IWritable
{
    public int Id { get; init; }
    public int Owner { get; init; }
    /// <summary>L'id del tipo nei dati.</summary>
    public string Type { get; init; } = "";
    public int Depot { get; init; }
    public int Train { get; init; }
    public float Condition { get; init; }
    public void Write(ref SpanWriter w)
    {
        w.I32(Id); w.I32(Owner); w.String(Type); w.I32(Depot); w.I32(Train); w.F32(Condition);
        w.Flags(0);
    }
    public static VehicleInfo Read(ref SpanReader r)
    {
        VehicleInfo info = new()
        {
            Id = r.I32(), Owner = r.I32(), Type = r.String(), Depot = r.I32(), Train = r.I32(), Condition = r.F32()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Un treno: composizione, carico e stato di manutenzione.</summary>
public sealed class TrainInfo : IWritable
{
    public int Id { get; init; }
    public int Owner { get; init; }
    public string Name { get; init; } = "";
    public int Line { get; init; }
    public byte State { get; init; }
    public int[] Vehicles { get; init; } = [];
    public float MaxSpeedKmh { get; init; }
    public float LengthM { get; init; }
    public int Load { get; init; }
    public int Capacity { get; init; }
    public int Depot { get; init; }
    /// <summary>La condizione, 0–100.</summary>
    public byte Condition { get; init; }
    /// <summary>
    /// Written as its numeric value cast to byte and cast back in Read; C# does not check that
    /// cast, so the enum's values must stay within 0–255 to round-trip.
    /// </summary>
    public TrainMaintenanceStatus Maintenance { get; init; }
    public bool Reserve { get; init; }
    /// <summary>La politica di manutenzione propria; 255 se nessuna.</summary>
    public byte Policy { get; init; } = 255;
    public string NextIntervention { get; init; } = "";
    public int NextDueDays { get; init; }
    public int MaintenanceDepot { get; init; }
    public void Write(ref SpanWriter w)
    {
        // Eighteen properties in declaration order; Vehicles goes as one I32s array right after
        // State.
        w.I32(Id); w.I32(Owner); w.String(Name); w.I32(Line); w.U8(State); w.I32s(Vehicles); w.F32(MaxSpeedKmh);
        w.F32(LengthM); w.I32(Load); w.I32(Capacity); w.I32(Depot); w.U8(Condition); w.U8((byte)Maintenance);
        w.Bool(Reserve); w.U8(Policy); w.String(NextIntervention); w.I32(NextDueDays); w.I32(MaintenanceDepot);
        w.Flags(0);
    }
    public static TrainInfo Read(ref SpanReader r)
    {
        // The same eighteen values in the same order; Maintenance is rebuilt from its byte here.
        TrainInfo info = new()
        {
            Id = r.I32(), Owner = r.I32(), Name = r.String(), Line = r.I32(), State = r.U8(), Vehicles = r.I32s(),
            MaxSpeedKmh = r.F32(), LengthM = r.F32(), Load = r.I32(), Capacity = r.I32(), Depot = r.I32(),
            Condition = r.U8(), Maintenance = (TrainMaintenanceStatus)r.U8(), Reserve = r.Bool(), Policy = r.U8(),
            NextIntervention = r.String(), NextDueDays = r.I32(), MaintenanceDepot = r.I32()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Una sezione di binario: stato e geometria campionata lungo di essa.</summary>
public sealed class EdgeInfo : IWritable
{
    public int Id { get; init; }
    public int Owner { get; init; }
    public int A { get; init; }
    public int B { get; init; }
    public byte TrackClass { get; init; }
    public bool DoubleTrack { get; init; }
    public bool Electrified { get; init; }
    public byte State { get; init; }
    public float Condition { get; init; }
    public float StructureCondition { get; init; }
    /// <summary>L'avanzamento del cantiere, 0–1.</summary>
    public float Progress { get; init; }
    // One entry per sample: all seven arrays have the same length.
    public double[] S { get; init; } = [];
    public double[] X { get; init; } = [];
    public double[] Y { get; init; } = [];
    public double[] H { get; init; } = [];
    public double[] Ground { get; init; } = [];
    public byte[] Kinds { get; init; } = [];
    public double[] SpeedLimitKmh { get; init; } = [];
    /// <summary>Le posizioni dei segnali lungo la sezione, in metri.</summary>
    public double[] Signals { get; init; } = [];
    public void Write(ref SpanWriter w)
    {
        w.I32(Id); w.I32(Owner); w.I32(A); w.I32(B); w.U8(TrackClass); w.Bool(DoubleTrack); w.Bool(Electrified);
        w.U8(State); w.F32(Condition); w.F32(StructureCondition); w.F32(Progress);
        // Samples go one at a time, 49 bytes each, so the arrays cannot differ in length on the
        // wire.
        w.Count(S.Length);
        // The loop runs to S.Length and indexes the other six arrays with the same i, so an array
        // shorter than S throws IndexOutOfRangeException and entries past S.Length in a longer one
        // are not written.
        for (int i = 0; i < S.Length; i++)
        {
            // At 49 bytes a sample, a section with 10 samples puts 490 bytes of samples after its
            // count, followed by the signal count and 8 bytes per signal.
            w.F64(S[i]); w.F64(X[i]); w.F64(Y[i]); w.F64(H[i]); w.F64(Ground[i]); w.U8(Kinds[i]); w.F64(SpeedLimitKmh[i]);
        }
        // Signals get their own count, so their number is independent of the sample count.
        w.Count(Signals.Length);
        foreach (double s in Signals) w.F64(s);
        w.Flags(0);
    }
    public static EdgeInfo Read(ref SpanReader r)
    {
        // Values go into locals instead of an object initializer because the sample arrays must be
        // allocated from the count and filled in a loop first, and init-only properties cannot be
        // set after construction.
        int id = r.I32(), owner = r.I32(), a = r.I32(), b = r.I32();
        byte trackClass = r.U8();
        bool doubleTrack = r.Bool(), electrified = r.Bool();
        byte state = r.U8();
        float condition = r.F32(), structure = r.F32(), progress = r.F32();
        // One count sizes all seven sample arrays, which gives equal lengths to every EdgeInfo
        // read here; a count of 0 gives seven empty arrays and skips the loop.
        int n = r.Count();
        double[] s = new double[n], x = new double[n], y = new double[n], h = new double[n], ground = new double[n];
        double[] limits = new double[n];
        byte[] kinds = new byte[n];
        for (int i = 0; i < n; i++)
        {
            // Per-sample order matches Write: S, X, Y, H, Ground, the kind byte, then the speed
            // limit.
            s[i] = r.F64(); x[i] = r.F64(); y[i] = r.F64(); h[i] = r.F64(); ground[i] = r.F64(); kinds[i] = r.U8();
            limits[i] = r.F64();
        }
        double[] signals = new double[r.Count()];
        for (int i = 0; i < signals.Length; i++) signals[i] = r.F64();
        // Read after the signals to match Write's trailing flags, then ignored.
        r.Flags();
        return new EdgeInfo
        {
            Id = id, Owner = owner, A = a, B = b, TrackClass = trackClass, DoubleTrack = doubleTrack,
            Electrified = electrified, State = state, Condition = condition, StructureCondition = structure,
            Progress = progress, S = s, X = x, Y = y, H = h, Ground = ground, Kinds = kinds, SpeedLimitKmh = limits,
            Signals = signals
        };
    }
}
