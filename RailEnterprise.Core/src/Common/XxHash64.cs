namespace RailEnterprise.Core.Common;

/// <summary>XXH64 over a byte span, returned as a number; the seed lets hashes be chained.</summary>
public static class XxHash64
{
    public static ulong Hash(ReadOnlySpan<byte> data, ulong seed = 0)
        => System.IO.Hashing.XxHash64.HashToUInt64(data, unchecked((long)seed));
}
