using System.Buffers.Binary;
using System.Text;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Protocol;

/// <summary>Un buffer di scrittura sequenziale che cresce secondo necessità.</summary>
public ref struct SpanWriter
{
    private byte[] _buffer;
    private int _position;

    /// <summary>Definisce la capienza iniziale.</summary>
    public SpanWriter(int capacity)
    {
        // The buffer is never smaller than 16 bytes.
        _buffer = new byte[Math.Max(16, capacity)];
        _position = 0;
    }

    /// <summary>Lavora su un buffer dato, e lo modifica.</summary>
    public SpanWriter(byte[] buffer)
    {
        // Writes land in the given array only until it fills. Growing then replaces it with a
        // larger copy, and later bytes no longer reach the caller's array.
        _buffer = buffer;
        _position = 0;
    }

    /// <summary>La lunghezza attuale del flusso di byte.</summary>
    public readonly int Length => _position;
    /// <summary>I byte scritti finora.</summary>
    public readonly ReadOnlySpan<byte> Written => _buffer.AsSpan(0, _position);
    /// <summary>Una copia dei byte scritti finora.</summary>
    public readonly byte[] ToArray() => _buffer.AsSpan(0, _position).ToArray();

    /// <summary>Riserva gli ulteriori byte disponibili in fondo e porta il cursore avanti.</summary>
    public Span<byte> Reserve(int n)
    {
        // The returned span is valid only until the next write that grows the buffer, because
        // Ensure may swap the array.
        Ensure(n);
        Span<byte> value = _buffer.AsSpan(_position, n);
        _position += n;
        return value;
    }

    /// <summary>Riscrive un intero senza segno a 32 bit alla posizione data.</summary>
    public readonly void PatchU32(int offset, uint value) =>
        BinaryPrimitives.WriteUInt32LittleEndian(_buffer.AsSpan(offset, 4), value);

    private void Ensure(int n)
    {
        if (_position + n <= _buffer.Length) return;
        // The buffer doubles, or jumps straight to the needed size if that is larger. A 16-byte
        // buffer holding 10 bytes that takes 40 more grows to 50.
        int cap = Math.Max(_buffer.Length * 2, _position + n);
        Array.Resize(ref _buffer, cap);
    }

    /// <summary>Un <see langword="bool"/> come singolo byte.</summary>
    public void Bool(bool v) => U8((byte)(v ? 1 : 0));
    /// <summary>Un singolo byte.</summary>
    public void U8(byte v)
    {
        Ensure(1);
        _buffer[_position++] = v;
    }
    /// <summary>Un intero senza segno a 16 bit.</summary>
    public void U16(ushort v) => BinaryPrimitives.WriteUInt16LittleEndian(Reserve(2), v);
    /// <summary>Un intero senza segno a 32 bit.</summary>
    public void U32(uint v) => BinaryPrimitives.WriteUInt32LittleEndian(Reserve(4), v);
    /// <summary>Un intero senza segno a 64 bit.</summary>
    public void U64(ulong v) => BinaryPrimitives.WriteUInt64LittleEndian(Reserve(8), v);
    /// <summary>Un intero con segno a 16 bit.</summary>
    public void I16(short v) => BinaryPrimitives.WriteInt16LittleEndian(Reserve(2), v);
    /// <summary>Un intero con segno a 32 bit.</summary>
    public void I32(int v) => BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), v);
    /// <summary>Un intero con segno a 64 bit.</summary>
    public void I64(long v) => BinaryPrimitives.WriteInt64LittleEndian(Reserve(8), v);
    /// <summary>Un numero in virgola mobile a 32 bit.</summary>
    public void F32(float v) => BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), BitConverter.SingleToInt32Bits(v));
    /// <summary>Un double a 64 bit.</summary>
    public void F64(double v) => BinaryPrimitives.WriteInt64LittleEndian(Reserve(8), BitConverter.DoubleToInt64Bits(v));
    
    /// <summary>Un intero senza segno a lunghezza variabile, sette bit per byte.</summary>
    public void VarUInt(ulong v)
    {
        // This is the layout SpanReader.VarUInt reads: seven bits per byte, lowest first, with the
        // high bit set on every byte but the last. 300 becomes 0xAC 0x02. The byte cast drops the
        // bits above the low eight.
        while (v >= 0x80)
        {
            U8((byte)(v | 0x80));
            v >>= 7;
        }
        U8((byte)v);
    }

    /// <summary>Scrive l'intero senza segno come conteggio.</summary>
    public void Count(int n) => VarUInt((ulong)n);

    /// <summary>Una stringa codificata su un sistema UTF-8.</summary>
    public void String(string s)
    {
        // A null string goes out as empty, so it reads back as "" and not null.
        s ??= "";
        // The prefix is the UTF-8 byte count: "città" is 5 characters but 6 bytes.
        int n = Encoding.UTF8.GetByteCount(s);
        Count(n);
        Encoding.UTF8.GetBytes(s, Reserve(n));
    }

    /// <summary>Un array di byte di lunghezza variabile e con prefisso.</summary>
    public void Bytes(ReadOnlySpan<byte> bytes)
    {
        Count(bytes.Length);
        bytes.CopyTo(Reserve(bytes.Length));
    }

    /// <summary>Un valore che rappresenta un importo in denaro.</summary>
    public void Money(Money m) => I64(m.Cents);

    /// <summary>Un valore che rappresenta le cordinate di un punto nello spazio.</summary>
    public void Vec2(Vec2 v)
    {
        // X goes before Y, the order in which SpanReader.Vec2 reads them.
        F64(v.X);
        F64(v.Y);
    }

    /// <summary>Un elenco di record, preceduto dal conteggio.</summary>
    public void List<T>(IReadOnlyCollection<T> items) where T : Messages.IWritable
    {
        Count(items.Count);
        foreach (T item in items) item.Write(ref this);
    }

    /// <summary>Un array di interi a 32 bit, preceduto dal conteggio.</summary>
    public void I32s(int[] values)
    {
        Count(values.Length);
        foreach (int v in values) I32(v);
    }

    /// <summary>Il byte dei flag, riservato per estendere i messaggi.</summary>
    public void Flags(byte flags) => U8(flags);
}
