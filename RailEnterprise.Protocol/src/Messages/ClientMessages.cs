using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Protocol.Messages;

/// <summary>Identifica la versione del protocollo server/client. Inviato alla prima connessione.</summary>
public sealed class Hello : IMessage
{
    /// <summary>La versione del protocollo di comunicazione.</summary>
    public ushort ProtocolVersion { get; init; } = Frame.ProtocolVersion;
    /// <summary>La versione del client.</summary>
    public string ClientVersion { get; init; } = "";
    /// <summary>Il codice univoco del client volto all'identificazione della connessione.</summary>
    public string Token { get; init; } = "";
    /// <summary>La riattivazione di una sessione già esistente. 0 se nuova sessione.</summary>
    public ulong ResumeSessionId { get; init; }
    /// <summary>L'impronta dei dati statici.</summary>
    public ulong DataHash { get; init; }

    public MessageId Id => MessageId.Hello;
    public void Write(ref SpanWriter w)
    {
        // The wire carries no field tags, so Read must take the fields in exactly this order.
        w.U16(ProtocolVersion);
        w.String(ClientVersion);
        w.String(Token);
        w.U64(ResumeSessionId);
        w.U64(DataHash);
        // Every message ends with a flags byte, always 0 here. The reader tolerates its absence at
        // the end of the message.
        w.Flags(0);
    }
    public static Hello Read(ref SpanReader r)
    {
        // Initializers run in textual order, so this list is the wire order, and reordering it
        // breaks decoding.
        Hello hello = new()
        {
            ProtocolVersion = r.U16(), ClientVersion = r.String(), Token = r.String(),
            ResumeSessionId = r.U64(), DataHash = r.U64()
        };
        // The flags value is read and discarded.
        r.Flags();
        return hello;
    }
}

/// <summary>Messaggio lanciato per mantenere attivo il canale WebSocket finché la connessione è utilizzata.</summary>
public sealed class Ping : IMessage
{
    /// <summary>Il valore che identifica il ping.</summary>
    public ulong Nonce { get; init; }
    public MessageId Id => MessageId.Ping;
    public void Write(ref SpanWriter w)
    {
        w.U64(Nonce);
        w.Flags(0);
    }
    public static Ping Read(ref SpanReader r)
    {
        Ping ping = new() { Nonce = r.U64() };
        r.Flags();
        return ping;
    }
}

/// <summary>Richiesta di seguire un rettangolo della mappa a un dato livello di dettaglio.</summary>
public sealed class Subscribe : IMessage
{
    /// <summary>Coordinata di partenza sull'asse x.</summary>
    public int X0 { get; init; }
    /// <summary>Coordinata di partenza sull'asse y.</summary>
    public int Y0 { get; init; }
    /// <summary>Coordinata di arrivo sull'asse x.</summary>
    public int X1 { get; init; }
    /// <summary>Coordinata di arrivo sull'asse y.</summary>
    public int Y1 { get; init; }
    /// <summary>Il livello di dettaglio della mappa (zoom).</summary>
    public byte Lod { get; init; }
    public MessageId Id => MessageId.Subscribe;
    public void Write(ref SpanWriter w)
    {
        // Four i32 values and then the LOD byte make 17 bytes before the flags.
        w.I32(X0); w.I32(Y0); w.I32(X1); w.I32(Y1);
        w.U8(Lod);
        w.Flags(0);
    }
    public static Subscribe Read(ref SpanReader r)
    {
        Subscribe subscribe = new()
        {
            X0 = r.I32(), Y0 = r.I32(), X1 = r.I32(), Y1 = r.I32(), Lod = r.U8()
        };
        r.Flags();
        return subscribe;
    }
}

/// <summary>Trasporta un comando di gioco.</summary>
public sealed class CommandMessage : IMessage
{
    /// <summary>Numero progressivo del comando, assegnato dal client.</summary>
    public uint Seq { get; init; }
    /// <summary>Il comando di gioco, trasportato come corpo del messaggio.</summary>
    public required GameCommand Command { get; init; }
    
    public MessageId Id => MessageId.Command;
    public void Write(ref SpanWriter w)
    {
        w.U32(Seq);
        w.U16((ushort)Command.Type);
        // The body is encoded on its own so it can travel with a length prefix. The reader then
        // hands the codec only those bytes.
        SpanWriter b = new(64);
        CommandCodec.Write(ref b, Command);
        w.Bytes(b.Written);
        w.Flags(0);
    }
    public static CommandMessage Read(ref SpanReader r)
    {
        uint seq = r.U32();
        ushort type = r.U16();
        // Bytes the codec leaves unread in the body are dropped without error.
        byte[] body = r.Bytes();
        SpanReader br = new(body);
        // Seq comes from the message header and is set on the command.
        GameCommand command = CommandCodec.Read((CommandType)type, ref br) with { Seq = seq };
        // The flags byte follows the body, outside the length-prefixed part.
        r.Flags();
        return new CommandMessage { Seq = seq, Command = command };
    }
}

/// <summary>Imposta la velocità di gioco (pausa, velocità).</summary>
public sealed class SetSpeed : IMessage
{
    /// <summary>La velocità di progressione.</summary>
    public byte Speed { get; init; }
    public MessageId Id => MessageId.SetSpeed;
    public void Write(ref SpanWriter w)
    {
        w.U8(Speed);
        w.Flags(0);
    }
    public static SetSpeed Read(ref SpanReader r)
    {
        SetSpeed speed = new() { Speed = r.U8() };
        r.Flags();
        return speed;
    }
}

/// <summary>Richiede l'elenco dei salvataggi.</summary>
public sealed class ListSaves : IMessage
{
    public MessageId Id => MessageId.ListSaves;
    /// <summary>
    /// The body is only the flags byte, so an empty body decodes as well.
    /// </summary>
    public void Write(ref SpanWriter w) => w.Flags(0);
    public static ListSaves Read(ref SpanReader r)
    {
        r.Flags();
        return new ListSaves();
    }
}

/// <summary>Salva il mondo attivo di gioco con il nome dato.</summary>
public sealed class Save : IMessage
{
    /// <summary>Il nome del salvataggio.</summary>
    public string Name { get; init; } = "";
    public MessageId Id => MessageId.Save;
    public void Write(ref SpanWriter w) { w.String(Name); w.Flags(0); }
    public static Save Read(ref SpanReader r)
    {
        Save save = new() { Name = r.String() };
        r.Flags();
        return save;
    }
}

/// <summary>Ricarica il mondo da un salvataggio.</summary>
public sealed class Load : IMessage
{
    /// <summary>L'identificativo del salvataggio da caricare.</summary>
    public string SaveId { get; init; } = "";
    public MessageId Id => MessageId.Load;
    public void Write(ref SpanWriter w) { w.String(SaveId); w.Flags(0); }
    public static Load Read(ref SpanReader r)
    {
        Load load = new() { SaveId = r.String() };
        r.Flags();
        return load;
    }
}

/// <summary>Avvia una nuova partita.</summary>
public sealed class NewGame : IMessage
{
    /// <summary>Il seme generatore del mondo.</summary>
    public ulong Seed { get; init; }
    /// <summary>La larghezza di mappa in kilometri.</summary>
    public int SizeKm { get; init; }
    /// <summary>L'anno di partenza richiesto.</summary>
    public int StartYear { get; init; }
    /// <summary>Il preset di difficoltà.</summary>
    public string DifficultyPreset { get; init; } = "";
    /// <summary>Un elenco di costanti di gioco da sovrascrivere, in coppie chiave/valore.</summary>
    public List<(string Key, double Value)> Overrides { get; init; } = [];
    /// <summary>I flag della modalità senza fine.</summary>
    public uint EndlessFlags { get; init; }
    public MessageId Id => MessageId.NewGame;
    public void Write(ref SpanWriter w)
    {
        w.U64(Seed);
        w.I32(SizeKm);
        w.I32(StartYear);
        w.String(DifficultyPreset);
        // Overrides go as a count followed by key and value pairs.
        w.Count(Overrides.Count);
        foreach ((string key, double value) in Overrides)
        {
            w.String(key);
            w.F64(value);
        }
        w.U32(EndlessFlags);
        w.Flags(0);
    }
    public static NewGame Read(ref SpanReader r)
    {
        ulong seed = r.U64();
        int size = r.I32(), year = r.I32();
        string difficulty = r.String();
        int count = r.Count();
        // The capacity taken from the count is bounded by the checks in Count.
        List<(string, double)> overrides = new(count);
        // Tuple elements are evaluated left to right, so the key is read before the value, as
        // written.
        for (int i = 0; i < count; i++) overrides.Add((r.String(), r.F64()));
        // EndlessFlags is read here, after the overrides, which matches Write.
        NewGame game = new()
        {
            Seed = seed, SizeKm = size, StartYear = year, DifficultyPreset = difficulty, Overrides = overrides,
            EndlessFlags = r.U32()
        };
        r.Flags();
        return game;
    }
}
