using RailEnterprise.Core.Common;

namespace RailEnterprise.Protocol.Messages;

/// <summary>Sessione aperta: l'id per riprenderla e il quadro della partita.</summary>
public sealed class Welcome : IMessage
{
    /// <summary>L'id da rimandare in <see cref="Hello.ResumeSessionId"/> per riprendere la sessione.</summary>
    public ulong SessionId { get; init; }
    public WorldSummary Summary { get; init; } = new();
    /// <summary>L'impronta dei dati statici del server.</summary>
    public ulong DataHash { get; init; }
    /// <summary>Il preset di difficoltà della partita.</summary>
    public string Difficulty { get; init; } = "";
    public MessageId Id => MessageId.Welcome;
    public void Write(ref SpanWriter w)
    {
        w.U64(SessionId);
        Summary.Write(ref w);
        w.U64(DataHash);
        w.String(Difficulty);
        w.Flags(0);
    }
    public static Welcome Read(ref SpanReader r)
    {
        Welcome welcome = new()
        {
            SessionId = r.U64(), Summary = WorldSummary.Read(ref r), DataHash = r.U64(), Difficulty = r.String()
        };
        r.Flags();
        return welcome;
    }
}

/// <summary>Il quadro della partita: mappa, calendario e impresa del giocatore.</summary>
public sealed class WorldSummary : IWritable
{
    public ulong Seed { get; init; }
    public int SizeKm { get; init; }
    public int StartYear { get; init; }
    public long Tick { get; init; }
    public string Date { get; init; } = "";
    /// <summary>L'impresa guidata dalla sessione.</summary>
    public int CompanyId { get; init; }
    public string CompanyName { get; init; } = "";
    public string RegionId { get; init; } = "";
    public int WidthCells { get; init; }
    public int HeightCells { get; init; }
    public double CellSizeM { get; init; }
    public int ChunkCells { get; init; }
    public byte Speed { get; init; }
    public ulong TerrainHash { get; init; }
    /// <summary>Il moltiplicatore dei costi di costruzione dell'impresa, per il preventivo.</summary>
    public double CostMultiplier { get; init; }

    public void Write(ref SpanWriter w)
    {
        w.U64(Seed); w.I32(SizeKm); w.I32(StartYear); w.I64(Tick); w.String(Date);
        w.I32(CompanyId); w.String(CompanyName); w.String(RegionId);
        w.I32(WidthCells); w.I32(HeightCells); w.F64(CellSizeM); w.I32(ChunkCells);
        w.U8(Speed); w.U64(TerrainHash); w.F64(CostMultiplier);
        w.Flags(0);
    }
    public static WorldSummary Read(ref SpanReader r)
    {
        WorldSummary summary = new()
        {
            Seed = r.U64(), SizeKm = r.I32(), StartYear = r.I32(), Tick = r.I64(), Date = r.String(),
            CompanyId = r.I32(), CompanyName = r.String(), RegionId = r.String(),
            WidthCells = r.I32(), HeightCells = r.I32(), CellSizeM = r.F64(), ChunkCells = r.I32(),
            Speed = r.U8(), TerrainHash = r.U64(), CostMultiplier = r.F64()
        };
        r.Flags();
        return summary;
    }
}

/// <summary>Sessione rifiutata, col motivo.</summary>
public sealed class Reject : IMessage
{
    public RejectCode Code { get; init; }
    public string Reason { get; init; } = "";
    public MessageId Id => MessageId.Reject;
    public void Write(ref SpanWriter w)
    {
        // RejectCode is a ushort enum, so it travels as two bytes.
        w.U16((ushort)Code);
        w.String(Reason);
        w.Flags(0);
    }
    public static Reject Read(ref SpanReader r)
    {
        Reject reject = new() { Code = (RejectCode)r.U16(), Reason = r.String() };
        r.Flags();
        return reject;
    }
}

/// <summary>Risposta a <see cref="Ping"/>, col tick del server.</summary>
public sealed class Pong : IMessage
{
    public ulong Nonce { get; init; }
    public ulong ServerTick { get; init; }
    public MessageId Id => MessageId.Pong;
    public void Write(ref SpanWriter w) { w.U64(Nonce); w.U64(ServerTick); w.Flags(0); }
    public static Pong Read(ref SpanReader r)
    {
        Pong pong = new() { Nonce = r.U64(), ServerTick = r.U64() };
        r.Flags();
        return pong;
    }
}

/// <summary>Un blocco di terreno: altezze, tipi e fiumi, riga per riga.</summary>
public sealed class MapChunk : IMessage
{
    public int Cx { get; init; }
    public int Cy { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public ushort[] Heights { get; init; } = [];
    public byte[] Types { get; init; } = [];
    public byte[] RiverWidth { get; init; } = [];
    public MessageId Id => MessageId.MapChunk;
    public void Write(ref SpanWriter w)
    {
        w.I32(Cx); w.I32(Cy); w.I32(Width); w.I32(Height);
        // Heights go one u16 at a time, so the byte order never depends on the machine.
        w.Count(Heights.Length);
        foreach (ushort h in Heights) w.U16(h);
        w.Bytes(Types);
        w.Bytes(RiverWidth);
        w.Flags(0);
    }
    public static MapChunk Read(ref SpanReader r)
    {
        int cx = r.I32(), cy = r.I32(), width = r.I32(), height = r.I32();
        ushort[] heights = new ushort[r.Count()];
        for (int i = 0; i < heights.Length; i++) heights[i] = r.U16();
        MapChunk chunk = new()
        {
            Cx = cx, Cy = cy, Width = width, Height = height, Heights = heights, Types = r.Bytes(), RiverWidth = r.Bytes()
        };
        r.Flags();
        return chunk;
    }
}

/// <summary>Tutte le entità, in sostituzione di quelle note.</summary>
public sealed class EntitySnapshot : IMessage
{
    public long Tick { get; init; }
    public EntityLists Entities { get; init; } = new();
    public MessageId Id => MessageId.EntitySnapshot;
    public void Write(ref SpanWriter w) { w.I64(Tick); Entities.Write(ref w); w.Flags(0); }
    public static EntitySnapshot Read(ref SpanReader r)
    {
        EntitySnapshot snapshot = new() { Tick = r.I64(), Entities = EntityLists.Read(ref r) };
        r.Flags();
        return snapshot;
    }
}

/// <summary>Le entità cambiate e quelle sparite dall'ultimo invio.</summary>
public sealed class EntityDelta : IMessage
{
    public long Tick { get; init; }
    public EntityLists Changed { get; init; } = new();
    public List<(EntityType Type, int Id)> Removed { get; init; } = [];
    public MessageId Id => MessageId.EntityDelta;
    public void Write(ref SpanWriter w)
    {
        w.I64(Tick);
        Changed.Write(ref w);
        // Each removal is its type byte and its id: five bytes, no flags of its own.
        w.Count(Removed.Count);
        foreach ((EntityType type, int id) in Removed) { w.U8((byte)type); w.I32(id); }
        w.Flags(0);
    }
    public static EntityDelta Read(ref SpanReader r)
    {
        long tick = r.I64();
        EntityLists changed = EntityLists.Read(ref r);
        List<(EntityType, int)> removed = [];
        for (int n = r.Count(), i = 0; i < n; i++) removed.Add(((EntityType)r.U8(), r.I32()));
        r.Flags();
        return new EntityDelta { Tick = tick, Changed = changed, Removed = removed };
    }
}

/// <summary>Sezioni di binario nuove o cambiate, e gli id di quelle tolte.</summary>
public sealed class TrackWorks : IMessage
{
    public List<EdgeInfo> Edges { get; init; } = [];
    public List<int> Removed { get; init; } = [];
    public MessageId Id => MessageId.TrackWorks;
    public void Write(ref SpanWriter w)
    {
        w.List(Edges);
        w.I32s([.. Removed]);
        w.Flags(0);
    }
    public static TrackWorks Read(ref SpanReader r)
    {
        TrackWorks works = new() { Edges = r.List(EdgeInfo.Read), Removed = [.. r.I32s()] };
        r.Flags();
        return works;
    }
}

/// <summary>Il moto di un treno: il percorso dalla coda alla tratta riservata e la testa lungo di esso.</summary>
public sealed class TrainMotion : IMessage
{
    public int TrainId { get; init; }
    public long Tick { get; init; }
    public byte State { get; init; }
    public float Condition { get; init; }
    /// <summary>La velocità in m/s.</summary>
    public float Speed { get; init; }
    public float LengthM { get; init; }
    /// <summary>La distanza della testa dall'inizio del primo segmento.</summary>
    public double HeadDistance { get; init; }
    public List<MotionSegment> Segments { get; init; } = [];
    public MessageId Id => MessageId.TrainMotion;
    public void Write(ref SpanWriter w)
    {
        w.I32(TrainId); w.I64(Tick); w.U8(State); w.F32(Condition); w.F32(Speed); w.F32(LengthM);
        w.F64(HeadDistance);
        w.List(Segments);
        w.Flags(0);
    }
    public static TrainMotion Read(ref SpanReader r)
    {
        TrainMotion motion = new()
        {
            TrainId = r.I32(), Tick = r.I64(), State = r.U8(), Condition = r.F32(), Speed = r.F32(), LengthM = r.F32(),
            HeadDistance = r.F64(), Segments = r.List(MotionSegment.Read)
        };
        r.Flags();
        return motion;
    }
}

/// <summary>Un tratto del moto su una sezione, da <paramref name="FromS"/> a <paramref name="ToS"/>.</summary>
/// <param name="Forward">Falso quando il treno va da B ad A: allora ToS è minore di FromS.</param>
public sealed record MotionSegment(int Edge, bool Forward, double FromS, double ToS) : IWritable
{
    /// <summary>La lunghezza del tratto; non viaggia, si ricava.</summary>
    public double Length => Math.Abs(ToS - FromS);
    public void Write(ref SpanWriter w) { w.I32(Edge); w.Bool(Forward); w.F64(FromS); w.F64(ToS); w.Flags(0); }
    public static MotionSegment Read(ref SpanReader r)
    {
        MotionSegment segment = new(r.I32(), r.Bool(), r.F64(), r.F64());
        r.Flags();
        return segment;
    }
}

/// <summary>Il riepilogo del giorno per una sessione.</summary>
public sealed class DailyDigest : IMessage
{
    public long Day { get; init; }
    public long Tick { get; init; }
    public string Date { get; init; } = "";
    public Money Cash { get; init; }
    public Money NetWorth { get; init; }
    public string Rating { get; init; } = "";
    /// <summary>I prezzi globali delle merci, nell'ordine dei dati.</summary>
    public List<Money> Prices { get; init; } = [];
    public List<EventInfo> Events { get; init; } = [];
    public ulong StateHash { get; init; }
    /// <summary>Vero quando il server ha dovuto rallentare.</summary>
    public bool Slow { get; init; }
    public byte Speed { get; init; }
    public float TickMs { get; init; }
    public MessageId Id => MessageId.DailyDigest;
    public void Write(ref SpanWriter w)
    {
        w.I64(Day); w.I64(Tick); w.String(Date); w.Money(Cash); w.Money(NetWorth); w.String(Rating);
        w.Count(Prices.Count);
        foreach (Money p in Prices) w.Money(p);
        w.List(Events);
        w.U64(StateHash); w.Bool(Slow); w.U8(Speed); w.F32(TickMs);
        w.Flags(0);
    }
    public static DailyDigest Read(ref SpanReader r)
    {
        long day = r.I64(), tick = r.I64();
        string date = r.String();
        Money cash = r.Money(), worth = r.Money();
        string rating = r.String();
        List<Money> prices = [];
        for (int n = r.Count(), i = 0; i < n; i++) prices.Add(r.Money());
        DailyDigest digest = new()
        {
            Day = day, Tick = tick, Date = date, Cash = cash, NetWorth = worth, Rating = rating, Prices = prices,
            Events = r.List(EventInfo.Read), StateHash = r.U64(), Slow = r.Bool(), Speed = r.U8(), TickMs = r.F32()
        };
        r.Flags();
        return digest;
    }
}

/// <summary>Un fatto della partita.</summary>
public sealed class EventInfo : IWritable
{
    public long Day { get; init; }
    public byte Kind { get; init; }
    public byte Severity { get; init; }
    public string Text { get; init; } = "";
    /// <summary>L'impresa interessata; -1 per un fatto del mondo.</summary>
    public int Company { get; init; } = -1;
    public byte Entity { get; init; }
    public int EntityIndex { get; init; }
    public void Write(ref SpanWriter w)
    {
        w.I64(Day); w.U8(Kind); w.U8(Severity); w.String(Text); w.I32(Company); w.U8(Entity); w.I32(EntityIndex);
        w.Flags(0);
    }
    public static EventInfo Read(ref SpanReader r)
    {
        EventInfo info = new()
        {
            Day = r.I64(), Kind = r.U8(), Severity = r.U8(), Text = r.String(), Company = r.I32(),
            Entity = r.U8(), EntityIndex = r.I32()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Un fatto che non aspetta il riepilogo del giorno.</summary>
public sealed class Notification : IMessage
{
    public EventInfo Event { get; init; } = new();
    public MessageId Id => MessageId.Notification;
    public void Write(ref SpanWriter w) { Event.Write(ref w); w.Flags(0); }
    public static Notification Read(ref SpanReader r)
    {
        Notification notification = new() { Event = EventInfo.Read(ref r) };
        r.Flags();
        return notification;
    }
}

/// <summary>Un componente di un treno va in manutenzione presto.</summary>
public sealed class MaintenanceAlert : IMessage
{
    public int Train { get; init; }
    public int Depot { get; init; }
    public string Component { get; init; } = "";
    public float Condition { get; init; }
    public int DueDays { get; init; }
    public string Text { get; init; } = "";
    public MessageId Id => MessageId.MaintenanceAlert;
    public void Write(ref SpanWriter w)
    {
        w.I32(Train); w.I32(Depot); w.String(Component); w.F32(Condition); w.I32(DueDays); w.String(Text);
        w.Flags(0);
    }
    public static MaintenanceAlert Read(ref SpanReader r)
    {
        MaintenanceAlert alert = new()
        {
            Train = r.I32(), Depot = r.I32(), Component = r.String(), Condition = r.F32(), DueDays = r.I32(), Text = r.String()
        };
        r.Flags();
        return alert;
    }
}

/// <summary>L'esito di un comando, col numero che gli aveva dato il client.</summary>
public sealed class CommandResultMessage : IMessage
{
    public uint Seq { get; init; }
    public ushort Type { get; init; }
    /// <summary>Zero quando il comando è riuscito.</summary>
    public ushort Error { get; init; }
    public string Message { get; init; } = "";
    /// <summary>Gli indici delle entità create.</summary>
    public int[] Created { get; init; } = [];
    public long Tick { get; init; }
    public MessageId Id => MessageId.CommandResult;
    public void Write(ref SpanWriter w)
    {
        w.U32(Seq); w.U16(Type); w.U16(Error); w.String(Message); w.I32s(Created); w.I64(Tick);
        w.Flags(0);
    }
    public static CommandResultMessage Read(ref SpanReader r)
    {
        CommandResultMessage result = new()
        {
            Seq = r.U32(), Type = r.U16(), Error = r.U16(), Message = r.String(), Created = r.I32s(), Tick = r.I64()
        };
        r.Flags();
        return result;
    }
}

/// <summary>L'elenco dei salvataggi.</summary>
public sealed class SaveList : IMessage
{
    public List<SaveInfo> Saves { get; init; } = [];
    public MessageId Id => MessageId.SaveList;
    public void Write(ref SpanWriter w) { w.List(Saves); w.Flags(0); }
    public static SaveList Read(ref SpanReader r)
    {
        SaveList list = new() { Saves = r.List(SaveInfo.Read) };
        r.Flags();
        return list;
    }
}

/// <summary>Un salvataggio: l'id per caricarlo e i dati della sua testa.</summary>
public sealed class SaveInfo : IWritable
{
    public string SaveId { get; init; } = "";
    public string Name { get; init; } = "";
    public string GameDate { get; init; } = "";
    public long SizeBytes { get; init; }
    public long SavedUnixMs { get; init; }
    public bool Autosave { get; init; }
    public void Write(ref SpanWriter w)
    {
        w.String(SaveId); w.String(Name); w.String(GameDate); w.I64(SizeBytes); w.I64(SavedUnixMs); w.Bool(Autosave);
        w.Flags(0);
    }
    public static SaveInfo Read(ref SpanReader r)
    {
        SaveInfo info = new()
        {
            SaveId = r.String(), Name = r.String(), GameDate = r.String(), SizeBytes = r.I64(),
            SavedUnixMs = r.I64(), Autosave = r.Bool()
        };
        r.Flags();
        return info;
    }
}
