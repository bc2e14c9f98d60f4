/*
 * Reads the little-endian binary layout that SaveWriter produces from a window of a byte array,
 * advancing a cursor. It throws InvalidDataException whenever a read would cross the window's end.
 * Strings carry a 32-bit length prefix, and a negative value means null. Arrays carry an element
 * count, which is checked against the bytes left before anything is allocated.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace RailEnterprise.Core.Persistence;

public sealed class SaveReader
{
    private readonly byte[] _buffer;
    private readonly int _end;
    private int _position;

    public SaveReader(byte[] buffer, int offset = 0, int? length = null)
    {
        _buffer = buffer;
        // With no length given, the window runs to the end of the buffer; _end is exclusive.
        _end = offset + (length ?? buffer.Length - offset);
        _position = offset;
    }

    public bool AtEnd => _position >= _end;

    /// <summary>
    /// Every read goes through here, so short or corrupt input always fails with one exception
    /// type; the returned span points into the shared buffer rather than a copy.
    /// </summary>
    private ReadOnlySpan<byte> Take(int count)
    {
        if (count < 0 || _position + count > _end)
            throw new InvalidDataException("Salvataggio troncato o corrotto");
        var span = _buffer.AsSpan(_position, count);
        _position += count;
        return span;
    }

    public byte ReadByte() => Take(1)[0];
    public bool ReadBool() => Take(1)[0] != 0;
    public short ReadInt16() => BinaryPrimitives.ReadInt16LittleEndian(Take(2));
    public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
    public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    public uint ReadUInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
    public long ReadInt64() => BinaryPrimitives.ReadInt64LittleEndian(Take(8));
    public ulong ReadUInt64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
    public double ReadDouble() => BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64LittleEndian(Take(8)));
    public float ReadSingle() => BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32LittleEndian(Take(4)));

    public string? ReadString()
    {
        var length = ReadInt32();
        if (length < 0) return null;
        return Encoding.UTF8.GetString(Take(length));
    }

    public string ReadRequiredString() => ReadString() ?? throw new InvalidDataException("Stringa mancante nel salvataggio");

    public byte[] ReadBytes() => Take(ReadInt32()).ToArray();

    public int[] ReadInt32Array()
    {
        var count = ReadCount(4);
        var values = new int[count];
        for (var i = 0; i < count; i++) values[i] = ReadInt32();
        return values;
    }

    public long[] ReadInt64Array()
    {
        var count = ReadCount(8);
        var values = new long[count];
        for (var i = 0; i < count; i++) values[i] = ReadInt64();
        return values;
    }

    public double[] ReadDoubleArray()
    {
        var count = ReadCount(8);
        var values = new double[count];
        for (var i = 0; i < count; i++) values[i] = ReadDouble();
        return values;
    }

    public bool[] ReadBoolArray()
    {
        var count = ReadCount(1);
        var values = new bool[count];
        for (var i = 0; i < count; i++) values[i] = ReadBool();
        return values;
    }

    public ushort[] ReadUInt16Array()
    {
        var count = ReadCount(2);
        // Claims the whole block with one bounds check, then decodes each two-byte pair from that
        // slice.
        var bytes = Take(count * 2);
        var values = new ushort[count];
        for (var i = 0; i < count; i++) values[i] = BinaryPrimitives.ReadUInt16LittleEndian(bytes[(i * 2)..]);
        return values;
    }

    public int ReadCount(int bytesPerItem)
    {
        var count = ReadInt32();
        // The long product avoids int overflow. A count that claims more items than the remaining
        // bytes could hold is rejected before any array is allocated: a count of 1000 with 4-byte
        // items needs at least 4000 bytes left.
        if (count < 0 || (long)count * bytesPerItem > _end - _position)
            throw new InvalidDataException("Conteggio non valido nel salvataggio");
        return count;
    }
}
