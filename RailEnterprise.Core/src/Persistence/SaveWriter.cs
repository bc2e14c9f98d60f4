/*
 * Encodes values into a growable byte array in the little-endian layout that SaveReader expects.
 * Strings are written as a UTF-8 byte-count prefix (-1 for null), and arrays as an element count
 * followed by the items. WrittenSpan exposes the bytes in place, and Reset rewinds the cursor but
 * keeps the buffer for reuse.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace RailEnterprise.Core.Persistence;

public sealed class SaveWriter
{
    private byte[] _buffer;
    private int _position;

    public SaveWriter(int initialCapacity = 64 * 1024) => _buffer = new byte[initialCapacity];

    public int Length => _position;
    /// <summary>
    /// The span aliases the internal buffer, so it stays valid only until a write grows the buffer,
    /// or until a Reset is followed by new writes.
    /// </summary>
    public System.ReadOnlySpan<byte> WrittenSpan => _buffer.AsSpan(0, _position);
    public byte[] ToArray() => _buffer.AsSpan(0, _position).ToArray();
    public void Reset() => _position = 0;

    private Span<byte> Take(int count)
    {
        if (_position + count > _buffer.Length)
        {
            // The buffer at least doubles, or grows straight to the needed size if that is larger:
            // a 1024-byte buffer at position 1000 asked for 100 bytes becomes 2048 bytes.
            var capacity = Math.Max(_buffer.Length * 2, _position + count);
            System.Array.Resize(ref _buffer, capacity);
        }
        var span = _buffer.AsSpan(_position, count);
        _position += count;
        return span;
    }

    public void Write(byte v) => Take(1)[0] = v;
    public void Write(bool v) => Take(1)[0] = (byte)(v ? 1 : 0);
    public void Write(short v) => BinaryPrimitives.WriteInt16LittleEndian(Take(2), v);
    public void Write(ushort v) => BinaryPrimitives.WriteUInt16LittleEndian(Take(2), v);
    public void Write(int v) => BinaryPrimitives.WriteInt32LittleEndian(Take(4), v);
    public void Write(uint v) => BinaryPrimitives.WriteUInt32LittleEndian(Take(4), v);
    public void Write(long v) => BinaryPrimitives.WriteInt64LittleEndian(Take(8), v);
    public void Write(ulong v) => BinaryPrimitives.WriteUInt64LittleEndian(Take(8), v);
    public void Write(double v) => BinaryPrimitives.WriteInt64LittleEndian(Take(8), BitConverter.DoubleToInt64Bits(v));
    public void Write(float v) => BinaryPrimitives.WriteInt32LittleEndian(Take(4), BitConverter.SingleToInt32Bits(v));

    public void Write(string? v)
    {
        if (v is null) { Write(-1); return; }
        // The prefix counts encoded bytes, not characters, because ReadString passes it straight
        // to Take.
        var byteCount = Encoding.UTF8.GetByteCount(v);
        Write(byteCount);
        Encoding.UTF8.GetBytes(v.AsSpan(), Take(byteCount));
    }

    public void WriteBytes(System.ReadOnlySpan<byte> bytes)
    {
        Write(bytes.Length);
        bytes.CopyTo(Take(bytes.Length));
    }

    public void Write(System.ReadOnlySpan<int> values)
    {
        Write(values.Length);
        foreach (var v in values) Write(v);
    }

    public void Write(System.ReadOnlySpan<long> values)
    {
        Write(values.Length);
        foreach (var v in values) Write(v);
    }

    public void Write(System.ReadOnlySpan<double> values)
    {
        Write(values.Length);
        foreach (var v in values) Write(v);
    }

    public void Write(System.ReadOnlySpan<bool> values)
    {
        Write(values.Length);
        foreach (var v in values) Write(v);
    }

    public void Write(System.ReadOnlySpan<ushort> values)
    {
        Write(values.Length);
        // Unlike the other array overloads, this one reserves the whole block at once, which
        // matches ReadUInt16Array.
        var span = Take(values.Length * 2);
        for (var i = 0; i < values.Length; i++)
            BinaryPrimitives.WriteUInt16LittleEndian(span.Slice(i * 2), values[i]);
    }
}
