using System.Buffers.Binary;
using System.Text;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Protocol;

/// <summary>
/// Permette la lettura sequenziale da un buffer.
/// Ogni operazione scorre il cursore in avanti, e se il buffer non basta lancia <see cref="ProtocolException"/>.
/// Da usare nel momento della decodifica di un messaggio.
/// </summary>
public ref struct SpanReader(ReadOnlySpan<byte> data)
{
    private readonly ReadOnlySpan<byte> _data = data;
    private int _position;

    /// <remarks>
    ///     Anche i conteggi si leggono: sono dati che vengono da un client qualunque, e una lunghezza
    ///     non riscontrata basta a far allocare gigabyte a un messaggio di cinque byte.
    /// </remarks>
    public const int MaxCount = 4 * 1024 * 1024;

    /// <summary>Restituisce i byte ancora da leggere nel buffer.</summary>
    public readonly int Remaining => _data.Length - _position;
    /// <summary>La posizione attuale all'interno del frame.</summary>
    public readonly int Position => _position;

    /// <summary>
    /// Every read goes through here, so no read runs past the buffer and a negative size throws.
    /// The slice points into the buffer without copying.
    /// </summary>
    private ReadOnlySpan<byte> Take(int n)
    {
        if (n < 0 || _position + n > _data.Length)
            throw new ProtocolException("messaggio troncato");
        ReadOnlySpan<byte> slice = _data.Slice(_position, n);
        _position += n;
        return slice;
    }

    /// <summary>Un <see langword="bool"/> codificato come un singolo byte con 0/false e 1/true.</summary>
    public bool Bool() => U8() switch
    {
        0 => false,
        1 => true,
        var other => throw new ProtocolException($"booleano non valido: {other}")
    };

    /// <summary>Un intero senza segno a 8 bit.</summary>
    public byte U8() => Take(1)[0];
    /// <summary>Un intero senza segno a 16 bit.</summary>
    public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
    /// <summary>Un intero senza segno a 32 bit.</summary>
    public uint U32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
    /// <summary>Un intero senza segno a 64 bit.</summary>
    public ulong U64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
    /// <summary>Un intero con segno a 16 bit.</summary>
    public short I16() => BinaryPrimitives.ReadInt16LittleEndian(Take(2));
    /// <summary>Un intero con segno a 32 bit.</summary>
    public int I32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    /// <summary>Un intero con segno a 64 bit.</summary>
    public long I64() => BinaryPrimitives.ReadInt64LittleEndian(Take(8));

    /// <summary>Un numero in virgola mobile a 32 bit.</summary>
    public float F32() => BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32LittleEndian(Take(4)));
    /// <summary>Un numero in virgola mobile a 64 bit.</summary>
    public double F64() => BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64LittleEndian(Take(8)));

    /// <summary>Un intero senza segno a lunghezza variabile, sette bit per byte.</summary>
    public ulong VarUInt()
    {
        ulong value = 0;
        // The value comes in groups of seven bits, lowest first, and a set high bit means another
        // byte follows. For example, 0xAC 0x02 gives 300. At most ten bytes are read, and if the
        // tenth still has its high bit set, this throws.
        for (int shift = 0; shift < 64; shift += 7)
        {
            byte b = U8();
            value |= (ulong)(b & 0x7F) << shift;
            if ((b & 0x80) == 0) return value;
        }
        throw new ProtocolException("varuint troppo lungo");
    }

    /// <summary>Legge l'intero senza segno come un conteggio.</summary>
    /// <remarks><see cref="VarUInt()"/> ma eliminando i valori non plausibili.</remarks>
    /// <exception cref="ProtocolException">
    ///     Il conteggio non è plausibile: sono voci che provengono da un client qualsivoglia, così da impedire
    ///     un'allocazione enorme a partire da un messaggio di cinque byte.
    /// </exception>
    public int Count()
    {
        ulong n = VarUInt();
        // A count above MaxCount is refused, and so is one above eight times the remaining bytes
        // plus eight. With 5 bytes left, the limit is 48. The 8L keeps the product from
        // overflowing int, and both limits keep the cast to int in range.
        if (n > MaxCount || n > (ulong)(Math.Max(0, Remaining) * 8L + 8))
            throw new ProtocolException($"conteggio non plausibile: {n}");
        return (int)n;
    }

    /// <summary>Una stringa codificata in UTF-8.</summary>
    public string String()
    {
        // The prefix counts UTF-8 bytes, not characters. Invalid sequences decode to U+FFFD
        // instead of throwing.
        return Encoding.UTF8.GetString(Take(Count()));
    }

    /// <summary>Un array di byte di lunghezza variabile, con prefisso.</summary>
    public byte[] Bytes() => Take(Count()).ToArray();

    /// <summary>Un valore che rappresenta un importo in denaro.</summary>
    public Money Money() => new(I64());
    /// <summary>Un valore che rappresenta le cordinate di un punto nello spazio.</summary>
    public Vec2 Vec2() => new(F64(), F64());

    /// <summary>Un elenco di record, preceduto dal conteggio; ogni elemento lo legge <paramref name="read"/>.</summary>
    public List<T> List<T>(ReadItem<T> read)
    {
        List<T> items = [];
        for (int n = Count(), i = 0; i < n; i++) items.Add(read(ref this));
        return items;
    }

    /// <summary>Un array di interi a 32 bit, preceduto dal conteggio.</summary>
    public int[] I32s()
    {
        int[] values = new int[Count()];
        for (int i = 0; i < values.Length; i++) values[i] = I32();
        return values;
    }

    /// <summary>Il byte dei flag; se il messaggio è finito vale 0. Implementato per tollerare le versioni compatibili.</summary>
    public byte Flags() => Remaining > 0 ? U8() : (byte)0;
}

/// <summary>Legge un elemento di un elenco: il <c>Read</c> statico di un record.</summary>
public delegate T ReadItem<T>(ref SpanReader r);
