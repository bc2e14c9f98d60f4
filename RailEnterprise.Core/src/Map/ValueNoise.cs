using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Map;

/// <summary>
/// Deterministic 2D value noise with fbm and ridged octave stacks.
///
/// Each value is a pure function of the seed, an integer lattice point and the
/// octave, so it never depends on evaluation order or map size.
/// </summary>
public readonly struct ValueNoise
{
    private readonly ulong _seed;

    public ValueNoise(ulong seed) => _seed = seed;

    /// <summary>Hash of the lattice point mixed with the SplitMix64 finaliser;
    /// the value is in [0,1). No tables.</summary>
    private double Lattice(long ix, long iy, int octave)
    {
        // The multiplies wrap modulo 2^64. unchecked keeps a checked build from throwing, and
        // negative ix/iy enter as their two's-complement bits.
        unchecked
        {
            ulong h = _seed
                          ^ ((ulong)ix * 0x9E3779B97F4A7C15UL)
                          ^ ((ulong)iy * 0xC2B2AE3D27D4EB4FUL)
                          ^ ((ulong)octave * 0x165667B19E3779F9UL);
            // SplitMix64 finaliser.
            ulong z = (h ^ (h >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            z = z ^ (z >> 31);
            // The top 53 bits scaled by 2^-53 give a double in [0,1) with every step exactly
            // representable.
            return (z >> 11) * (1.0 / (1UL << 53));
        }
    }

    /// <summary>Quintic fade: its first and second derivatives vanish at
    /// integer points, so the lattice does not crease across cell boundaries.</summary>
    private static double Fade(double t) => t * t * t * (t * (t * 6 - 15) + 10);

    /// <summary>Smoothly interpolated value noise in [0,1] for any real point,
    /// negative coordinates included.</summary>
    public double Sample(double x, double y, int octave = 0)
    {
        // Floor rather than a cast, so negatives land in the right cell. For example, -0.25 gives
        // cell -1 with fraction 0.75.
        var x0 = Math.Floor(x);
        var y0 = Math.Floor(y);
        var ix = (long)x0;
        var iy = (long)y0;
        var tx = Fade(x - x0);
        var ty = Fade(y - y0);

        var v00 = Lattice(ix, iy, octave);
        var v10 = Lattice(ix + 1, iy, octave);
        var v01 = Lattice(ix, iy + 1, octave);
        var v11 = Lattice(ix + 1, iy + 1, octave);

        var a = v00 + (v10 - v00) * tx;
        var b = v01 + (v11 - v01) * tx;
        return a + (b - a) * ty;
    }

    /// <summary>Fractal Brownian motion: a sum of octaves, each scaled in
    /// amplitude by <paramref name="persistence"/> and in frequency by
    /// <paramref name="lacunarity"/>. <paramref name="wavelength"/> is the lowest
    /// frequency's period, in the same units as the lattice (1 = one lattice
    /// cell). The result is normalised back to [0,1].</summary>
    public double Fbm(double x, double y, int octaves, double wavelength,
        double persistence, double lacunarity)
    {
        double sum = 0, norm = 0, amplitude = 1.0;
        // octaves must be at least 1: with 0, norm stays 0 and the result is NaN. Dividing by the
        // amplitude sum keeps [0,1]; with persistence 0.5 and 3 octaves, norm = 1.75.
        var freq = 1.0 / wavelength;
        for (var i = 0; i < octaves; i++)
        {
            sum += Sample(x * freq, y * freq, i) * amplitude;
            norm += amplitude;
            amplitude *= persistence;
            freq *= lacunarity;
        }
        return sum / norm;
    }

    /// <summary>Ridged octave stack: each octave folds the noise as
    /// (1 - |2n - 1|)² so ridges form along its mid-level, on octaves kept
    /// apart from <see cref="Fbm"/>'s. Normalised to [0,1].</summary>
    public double Ridged(double x, double y, int octaves, double wavelength,
        double persistence, double lacunarity)
    {
        double sum = 0, norm = 0, amplitude = 1.0;
        var freq = 1.0 / wavelength;
        for (var i = 0; i < octaves; i++)
        {
            // The +17 offset keeps ridged lattices apart from Fbm's octaves 0..16. An Fbm with 18
            // or more octaves would reuse ridged octave 0's lattice.
            var n = Sample(x * freq, y * freq, i + 17);
            // n = 0.5 gives 1 and n = 0 or 1 gives 0. Squaring sharpens the crest: n = 0.25 → 0.5
            // → 0.25.
            var ridge = 1.0 - Math.Abs(2.0 * n - 1.0);
            ridge *= ridge;
            sum += ridge * amplitude;
            norm += amplitude;
            amplitude *= persistence;
            freq *= lacunarity;
        }
        return sum / norm;
    }
}
