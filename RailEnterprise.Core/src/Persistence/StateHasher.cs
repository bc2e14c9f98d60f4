/*
 * Hashes the world's dynamic state with XxHash64 after serializing it into a per-thread writer,
 * which is reset and reused between calls.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Simulation;

namespace RailEnterprise.Core.Persistence;

public static class StateHasher
{
    [System.ThreadStatic]
    private static SaveWriter? _writer;

    public static ulong Compute(World w)
    {
        var writer = _writer ??= new SaveWriter(1024 * 1024);
        writer.Reset();
        WorldSerializer.WriteDynamic(w, writer);
        return XxHash64.Hash(writer.WrittenSpan);
    }
}
