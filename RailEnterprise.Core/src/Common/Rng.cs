namespace RailEnterprise.Core.Common;

/// <summary>
/// xoshiro256** seeded tramite SplitMix64, senza classi globali statiche: ogni
/// sistema riceve una sotto-RNG per fork etichettato, cosicché un modulo
/// aggiuntivo possa consumare casualità senza sconvolgere quella degli altri.
/// </summary>
public sealed class Rng
{
    private ulong _s0, _s1, _s2, _s3;

    public Rng(ulong seed)
    {
        ulong x = seed;
        _s0 = SplitMix64(ref x);
        _s1 = SplitMix64(ref x);
        _s2 = SplitMix64(ref x);
        _s3 = SplitMix64(ref x);
        // An all-zero xoshiro state would output zero forever, so one word is forced non-zero.
        if ((_s0 | _s1 | _s2 | _s3) == 0) _s0 = 1;
    }

    private Rng(ulong s0, ulong s1, ulong s2, ulong s3)
    {
        _s0 = s0; _s1 = s1; _s2 = s2; _s3 = s3;
        // Restored or forked states get the same all-zero guard.
        if ((_s0 | _s1 | _s2 | _s3) == 0) _s0 = 1;
    }

    /// <summary>Ripristina da uno stato salvato con <see cref="State"/>.</summary>
    public static Rng FromState(ulong s0, ulong s1, ulong s2, ulong s3) => new(s0, s1, s2, s3);

    /// <summary>
    /// Passing these four words to FromState rebuilds an identical generator.
    /// </summary>
    public (ulong, ulong, ulong, ulong) State => (_s0, _s1, _s2, _s3);

    /// <summary>
    /// Sotto-RNG deterministica derivata DAL CORRENTE stato e dal nome, senza
    /// consumarne casualità: stesso stato e stesso nome danno lo stesso fork.
    /// </summary>
    public Rng Fork(string name)
    {
        ulong h = StableHash.Fnv1a64(name);
        // Mixes all four state words and does not advance them. Forking with one name twice gives
        // identical streams, and drawing before the fork changes it.
        ulong x = _s0 ^ RotateLeft(_s1, 17) ^ RotateLeft(_s2, 31) ^ RotateLeft(_s3, 47) ^ h;
        ulong s0 = SplitMix64(ref x);
        ulong s1 = SplitMix64(ref x);
        ulong s2 = SplitMix64(ref x);
        ulong s3 = SplitMix64(ref x);
        return new Rng(s0, s1, s2, s3);
    }

    /// <summary>Fork legato a un indice (contratto, operatore, personaggio…)
    /// senza allocare una stringa per ogni indice.</summary>
    public Rng Fork(string name, long index)
    {
        // The index is spread by a wrapping multiply with the golden-ratio constant. Index 0
        // contributes nothing, so Fork(name, 0) equals Fork(name).
        ulong h = StableHash.Fnv1a64(name) ^ (ulong)(index * unchecked((long)0x9E3779B97F4A7C15UL));
        ulong x = _s0 ^ RotateLeft(_s1, 17) ^ RotateLeft(_s2, 31) ^ RotateLeft(_s3, 47) ^ h;
        ulong s0 = SplitMix64(ref x);
        ulong s1 = SplitMix64(ref x);
        ulong s2 = SplitMix64(ref x);
        ulong s3 = SplitMix64(ref x);
        return new Rng(s0, s1, s2, s3);
    }

    // ------------------------------------------------------------------
    // Primitive
    // ------------------------------------------------------------------
    public ulong NextU64()
    {
        // The xoshiro256** output is taken from s1 before the state update.
        ulong result = RotateLeft(_s1 * 5, 7) * 9;
        ulong t = _s1 << 17;
        _s2 ^= _s0;
        _s3 ^= _s1;
        _s1 ^= _s2;
        _s0 ^= _s3;
        _s2 ^= t;
        _s3 = RotateLeft(_s3, 45);
        return result;
    }

    public uint NextU32() => (uint)(NextU64() >> 32);

    /// <summary>Intero in [0, maxExclusive), senza bias (Lemire).</summary>
    public int NextInt(int maxExclusive)
    {
        if (maxExclusive <= 0) throw new ArgumentOutOfRangeException(nameof(maxExclusive));
        ulong t = (uint)maxExclusive;
        // Lemire: the high 32 bits of a 32x32-bit product are the result, and the low bits decide
        // rejection.
        ulong m = (NextU64() >> 32) * t;
        ulong low = m & 0xFFFFFFFF;
        if (low < t)
        {
            // This equals 2^32 mod t. Only draws with low bits below it are redrawn, which removes
            // the bias.
            ulong threshold = (0x100000000UL - t) % t;
            while (low < threshold)
            {
                m = (NextU64() >> 32) * t;
                low = m & 0xFFFFFFFF;
            }
        }
        return (int)(m >> 32);
    }

    /// <summary>Intero in [minInclusive, maxExclusive).</summary>
    public int NextInt(int minInclusive, int maxExclusive)
    {
        if (maxExclusive <= minInclusive) throw new ArgumentOutOfRangeException(nameof(maxExclusive));
        return minInclusive + NextInt(maxExclusive - minInclusive);
    }

    /// <summary>Real in [0, 1) (53 bit di precisione).</summary>
    public double NextDouble() => (NextU64() >> 11) * (1.0 / (1UL << 53));

    /// <summary>Real in [min, max)</summary>
    public double NextDouble(double min, double max) => min + (max - min) * NextDouble();

    /// <summary>Vero con probabilità p (mai per p ≤ 0, sempre per p ≥ 1).</summary>
    public bool Chance(double p) => p > 0.0 && (p >= 1.0 || NextDouble() < p);

    /// <summary>
    /// Fisher–Yates with j in [0, i]. Spans of length 0 or 1 consume no randomness.
    /// </summary>
    public void Shuffle<T>(Span<T> items)
    {
        for (int i = items.Length - 1; i > 0; i--)
        {
            int j = NextInt(i + 1);
            (items[i], items[j]) = (items[j], items[i]);
        }
    }

    // ------------------------------------------------------------------
    // Internals
    // ------------------------------------------------------------------
    private static ulong RotateLeft(ulong x, int k) => (x << k) | (x >> (64 - k));

    private static ulong SplitMix64(ref ulong x)
    {
        // Each call advances x by the golden-ratio step, so successive calls give distinct words.
        x += 0x9E3779B97F4A7C15;
        ulong z = x;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
        return z ^ (z >> 31);
    }
}
