using System.Buffers.Binary;
using RailEnterprise.Protocol.Messages;

namespace RailEnterprise.Protocol;

/// <summary>Trasporta un messaggio tra il client e il server.</summary>
public static class Frame
{
    /// <summary>La lunghezza di intestazione, in byte: la lunghezza ed il codice del messaggio.</summary>
    public const int HeaderSize = 6;

    /// <summary>Il peso massimo di un singolo frame, lunghezza d'intestazione inclusa.</summary>
    public const int MaxFrameBytes = MaxLength + 4;

    /// <summary>Il peso massimo di un messaggio, senza il campo della lunghezza.</summary>
    public const int MaxLength = 4 * 1024 * 1024 - 4;

    /// <summary>La versione del protocollo.</summary>
    public const ushort ProtocolVersion = 1;

    /// <summary>Codifica un messaggio nel suo frame completo. Utilizzata quando va inviato un messaggio.</summary>
    public static byte[] Encode(IMessage message)
    {
        // A frame is a u32 length, a u16 message id, then the body. The length counts the id and
        // body but not itself.
        SpanWriter w = new(256);
        w.U32(0);
        w.U16((ushort)message.Id);
        message.Write(ref w);
        int length = w.Length - 4;
        // At most 4,194,300 bytes may follow the length field, so a whole frame never goes over 4
        // MiB (MaxFrameBytes).
        if (length > MaxLength)
            throw new ProtocolException($"frame troppo grande: {w.Length} byte");
        w.PatchU32(0, (uint)length);
        return w.ToArray();
    }

    /// <summary>Determina, a partire dal pezzo d'inizio d'un flusso, la lunghezza del frame.</summary>
    /// <remarks>
    ///     Serve a dividere il flusso del WebSocket nei frame del gioco: ce ne possono essere diversi in uno solo, o
    ///     solo parte di uno.
    /// </remarks>
    public static bool TryReadLength(ReadOnlySpan<byte> data, out int frameBytes)
    {
        frameBytes = 0;
        // Fewer than four bytes is not an error: the caller waits for more data.
        if (data.Length < 4) return false;
        uint length = BinaryPrimitives.ReadUInt32LittleEndian(data);
        // A length under 2 cannot hold the message id. An oversized length is refused here, so the
        // caller never buffers for it. A length of 10 gives frameBytes 14.
        if (length is < 2 or > (uint)MaxLength)
            throw new ProtocolException($"lunghezza del frame non valida: {length}");
        frameBytes = (int)length + 4;
        return true;
    }

    /// <summary>Decodifica un messaggio da un frame completo.</summary>
    /// <param name="frame">Un singolo messaggio completo, lunghezza d'intestazione inclusa</param>
    public static IMessage Decode(ReadOnlySpan<byte> frame)
    {
        if (frame.Length < HeaderSize) throw new ProtocolException("frame troppo corto");
        uint length = BinaryPrimitives.ReadUInt32LittleEndian(frame);
        // The span must be exactly one frame, so trailing bytes from a following frame are
        // refused.
        if (length > MaxLength || length + 4 != frame.Length)
            throw new ProtocolException($"lunghezza del frame incoerente: {length} su {frame.Length} byte");
        MessageId id = (MessageId)BinaryPrimitives.ReadUInt16LittleEndian(frame[4..]);
        // The reader covers only the body, after the six header bytes.
        SpanReader r = new(frame[HeaderSize..]);
        return Messages.MessageCodec.Read(id, ref r);
    }
}

/// <summary>Rappresenta uno stato di protocollo errato.</summary>
public sealed class ProtocolException(string message) : Exception(message);
