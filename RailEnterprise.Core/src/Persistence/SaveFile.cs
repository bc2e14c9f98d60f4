/*
 * Turns a World into a byte image and back: a magic tag, then an uncompressed header of summary
 * fields ending with the body length, then WorldSerializer output compressed with Brotli. ReadInfo
 * decodes only the header. Load also finds where the body starts by re-walking the header layout,
 * and inflates exactly the recorded length. Save, ReadHeader and HeaderLength each walk the same
 * field order, so they must change together.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Simulation;

namespace RailEnterprise.Core.Persistence;

/// <summary>File di salvataggio: intestazione leggibile + corpo compresso Brotli.</summary>
public static class SaveFile
{
    private static readonly byte[] Magic = "RESV"u8.ToArray();
    public const ushort FormatVersion = 1;

    /// <summary>
    /// Formato intero in memoria.
    /// </summary>
    public static byte[] Save(World w, string gameVersion, CompressionLevel level = CompressionLevel.Optimal)
    {
        // The body is serialized first so that its uncompressed length is known when the header is
        // written; the writer grows past 1 MiB if it needs to.
        var body = new SaveWriter(1024 * 1024);
        WorldSerializer.Write(w, body);

        using var stream = new MemoryStream();
        stream.Write(Magic);

        // Intestazione NON compressa: letta per l'elenco salvataggi
        var header = new SaveWriter(512);
        header.Write(FormatVersion);
        header.Write(gameVersion);
        header.Write(w.Data.Hash);
        header.Write(w.LastStateHash);
        header.Write(w.Clock.Tick);
        header.Write(w.Clock.Date.ToString());
        header.Write(w.Companies.FirstOrDefault(c => c.IsPlayer)?.Name ?? "");
        header.Write(w.Settings.Seed);
        header.Write(w.Settings.SizeKm);
        header.Write(w.Settings.Difficulty.Id);
        header.Write(body.Length);

        stream.Write(header.WrittenSpan);
        // Disposing the Brotli stream flushes its final block, which must happen before ToArray;
        // leaveOpen keeps the MemoryStream alive for that call.
        using (var brotli = new BrotliStream(stream, level, leaveOpen: true))
        {
            brotli.Write(body.WrittenSpan);
        }

        return stream.ToArray();
    }

    public static SaveInfo ReadInfo(byte[] file) => ReadHeader(file, out _, out _);

    public static World Load(GameData data, byte[] file)
    {
        ReadHeader(file, out var bodyOffset, out var bodyLength);

        using var raw = new MemoryStream();
        using (var slice = new MemoryStream(file, bodyOffset, file.Length - bodyOffset))
        using (var brotli = new BrotliStream(slice, CompressionMode.Decompress))
        {
            var chunk = new byte[81920];
            // Each read is capped at what remains of bodyLength, so decompression stops at exactly
            // that size; if the stream ends early, the file is reported as truncated.
            while (raw.Length < bodyLength)
            {
                var n = brotli.Read(chunk, 0, (int)Math.Min(chunk.Length, bodyLength - raw.Length));
                if (n == 0) throw new InvalidDataException("Corpo del salvataggio troncato");
                raw.Write(chunk, 0, n);
            }
        }

        // GetBuffer can be longer than the data written, so the reader is bounded by raw.Length.
        return WorldSerializer.Read(data, new SaveReader(raw.GetBuffer(), 0, (int)raw.Length));
    }

    // --- Percorsi file ---

    public static void SaveToFile(World w, string path, string gameVersion,
        CompressionLevel level = CompressionLevel.Optimal)
    {
        var bytes = Save(w, gameVersion, level);
        // Writing a side file first and then moving it over the target means a failed write leaves
        // any existing file at path unchanged.
        var tmp = path + ".tmp";
        File.WriteAllBytes(tmp, bytes);
        File.Move(tmp, path, overwrite: true);
    }

    public static World LoadFromFile(GameData data, string path)
        => Load(data, File.ReadAllBytes(path));

    private static SaveInfo ReadHeader(byte[] file, out int bodyOffset, out int bodyLength)
    {
        if (file.Length < 8 || !file.AsSpan(0, Magic.Length).SequenceEqual(Magic))
            throw new InvalidDataException("Non è un salvataggio di Rail Enterprise");
        var header = new SaveReader(file, offset: Magic.Length);
        var format = header.ReadUInt16();
        // Older or equal format numbers are accepted; only newer ones are refused.
        if (format > FormatVersion)
            throw new InvalidDataException($"Formato di salvataggio più recente del gioco ({format})");
        // Arguments are evaluated left to right, so these reads follow the order in which Save
        // wrote the fields.
        var info = new SaveInfo(format, header.ReadRequiredString(), header.ReadUInt64(), header.ReadUInt64(),
            header.ReadInt64(), header.ReadRequiredString(), header.ReadRequiredString(),
            header.ReadUInt64(), header.ReadInt32(), header.ReadRequiredString());
        bodyLength = header.ReadInt32();
        if (bodyLength < 0)
            throw new InvalidDataException("Lunghezza del corpo non valida nel salvataggio");
        // SaveReader does not expose its position, so the body offset is recomputed from the raw
        // bytes.
        bodyOffset = HeaderLength(file);
        return info;
    }

    /// <summary>Lunghezza dell'intestazione non compressa: ricalcolata per sapere dove inizia il corpo.</summary>
    private static int HeaderLength(byte[] file)
    {
        // Starts after the magic and the two-byte format, then skips each string as a four-byte
        // length plus its payload and each fixed field by its size. With a three-byte game
        // version, the two hashes and the tick take 24 bytes, from offset 13 to 37.
        int p = Magic.Length + 2;
        p = SkipString(file, p); // gameVersion
        p += 8 + 8 + 8;
        p = SkipString(file, p); // date
        p = SkipString(file, p); // company
        p += 8 + 4;
        p = SkipString(file, p); // difficulty
        p += 4; // bodyLength
        return p;
    }

    private static int SkipString(byte[] file, int pos)
    {
        var len = BitConverter.ToInt32(file, pos);
        // A negative length marks a null string with no payload bytes, so only the prefix is
        // skipped.
        return pos + 4 + Math.Max(0, len);
    }

    /// <summary>Nome file sicuro per il salvataggio.</summary>
    public static string SafeFileName(string name)
    {
        var sb = new StringBuilder();
        // Anything other than letters, digits, '-' and '_' becomes '_'; an empty name yields a
        // default name.
        foreach (var c in name) sb.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
        return sb.Length > 0 ? sb.ToString() : "salvataggio";
    }
}
