using System.Buffers.Binary;
using RailEnterprise.Core.Commands;

namespace RailEnterprise.Protocol;

/// <summary>Il registro dei comandi del gioco. Nasce accanto a un salvataggio e da quel momento registra, comando per
///     comando, ogni cosa che la tocca: il comando e il tick in cui sarà eseguito.</summary>
/// <remarks>
///     Il formato è il protocollo di rete: la stessa codifica dei comandi, quegli stessi numeri. L'intestazione porta
///     la versione del registro, e il lettore rifiuta schiettamente una versione che non riconosce.
/// </remarks>
public static class CommandLogFile
{
    /// <summary>La versione del formato.</summary>
    public const ushort Version = 1;

    private static ReadOnlySpan<byte> Magic => "RECL"u8;

    /// <summary>L'intestazione: il nastro nuovo, prima del primo comando.</summary>
    public static void WriteHeader(Stream s)
    {
        s.Write(Magic);
        Span<byte> v = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16LittleEndian(v, Version);
        s.Write(v);
    }

    /// <summary>Registra un comando, eseguito al tick dato.</summary>
    public static void Append(Stream s, long tick, GameCommand command)
    {
        // Each record is a u32 length, then tick (8), issuer (4), seq (4) and type (2), then the
        // command body. This fixed part is 18 bytes, which is the smallest length ReadAll accepts.
        SpanWriter w = new(128);
        w.U32(0);                                // lunghezza (a posto a fondo registrazione)
        w.I64(tick);
        w.I32(command.Issuer.Value);
        w.U32(command.Seq);
        w.U16((ushort)command.Type);
        CommandCodec.Write(ref w, command);
        // The length leaves out its own four bytes, so a 10-byte body gives 28.
        w.PatchU32(0, (uint)(w.Length - 4));
        s.Write(w.Written);
    }

    /// <summary>I comandi del nastro, in ordine, col tick in cui vanno dati.</summary>
    /// <exception cref="ProtocolException">Il nastro non si capisce.</exception>
    public static List<(long Tick, GameCommand Command)> ReadAll(byte[] file)
    {
        // Six bytes are the minimum: four of magic and two of version.
        if (file.Length < 6 || !file.AsSpan(0, 4).SequenceEqual(Magic))
            throw new ProtocolException("non è un registro di comandi di Rail Enterprise");
        ushort version = BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(4));
        // Only versions newer than Version are refused.
        if (version > Version)
            throw new ProtocolException($"registro di versione più recente ({version})");
        List<(long Tick, GameCommand Command)> result = [];
        int offset = 6;
        while (offset + 4 <= file.Length)
        {
            // A length above int.MaxValue turns negative in this cast and is caught by the check
            // below.
            int length = (int)BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(offset));
            if (length is < 18 || offset + 4 + length > file.Length)
                throw new ProtocolException("registro troncato");
            // The reader sees only this record, so the codec cannot run into the next one. Any
            // bytes it leaves unread are skipped by the offset step.
            SpanReader r = new(file.AsSpan(offset + 4, length));
            long tick = r.I64();
            Core.Common.CompanyId issuer = new(r.I32());
            uint seq = r.U32();
            // Issuer and Seq are kept in the record header, so they are set on the decoded command
            // here.
            GameCommand cmd = CommandCodec.Read((CommandType)r.U16(), ref r) with { Issuer = issuer, Seq = seq };
            result.Add((tick, cmd));
            offset += 4 + length;
        }
        return result;
    }
}
