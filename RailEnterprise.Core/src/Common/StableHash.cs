namespace RailEnterprise.Core.Common;

/// <summary>Hashes that stay the same across runs and platforms (string.GetHashCode does not).</summary>
public static class StableHash
{
    /// <summary>64-bit FNV-1a over the UTF-16 code units of the name.</summary>
    public static ulong Fnv1a64(string name)
    {
        ulong h = 14695981039346656037UL;
        foreach (char c in name)
        {
            h ^= (byte)c;
            h *= 1099511628211UL;
            h ^= (byte)(c >> 8);
            h *= 1099511628211UL;
        }
        return h;
    }
}
