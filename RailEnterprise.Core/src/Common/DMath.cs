using System.Runtime.CompilerServices;

namespace RailEnterprise.Core.Common;

/// <summary>
/// Pure-managed deterministic Math wrapper for gameplay code.
///
/// IEEE-754 sqrt is correctly-rounded by mandate, so <see cref="Sqrt"/> delegates to
/// the .NET implementation. Transcendentals (<see cref="Log"/>, <see cref="Exp"/>,
/// <see cref="Sin"/>, <see cref="Cos"/>, <see cref="Atan"/>, <see cref="Tan"/>, etc.)
/// are hand-rolled so results are bit-identical across x86-64, ARM64, and WASM
/// instead of depending on platform libm routines.
///
/// Implementations use argument reduction followed by a truncated series polynomial.
/// </summary>
public static partial class DMath
{
    public const double Pi = 3.141592653589793;
    public const double TwoPi = 2.0 * Pi;
    public const double HalfPi = 0.5 * Pi;
    public const double E = 2.718281828459045;

    public static double Sqrt(double x) => System.Math.Sqrt(x);

    /// <summary>e^x via range reduction and polynomial.</summary>
    public static double Exp(double x)
    {
        if (double.IsNaN(x)) return x;
        // 709.78 is about ln(double.MaxValue), so anything larger overflows; below −745.13 the
        // result is under the smallest subnormal and becomes zero.
        if (x > 709.782712893384) return double.PositiveInfinity;
        if (x < -745.1332191019411) return 0.0;
        if (x == 0.0) return 1.0;

        // Reduce: x = k*ln2 + r, |r| ≤ ln2/2.
        // Rounding to nearest keeps |r| ≤ ln2/2 ≈ 0.347, the range the truncated series expects.
        // Example: x = 1 gives k = 1, r ≈ 0.3069, e^r ≈ 1.3591, result ≈ 2.718.
        double k = System.Math.Round(x * InvLn2, MidpointRounding.ToEven);
        int ki = (int)k;
        // ln2 is split into high and low parts so that subtracting k·ln2 keeps bits a single
        // rounded product would lose.
        double r = x - k * Ln2Hi - k * Ln2Lo;

        // Taylor polynomial of e^r on |r| ≤ ln2/2.
        double poly = 1.0
                    + r * (1.0
                    + r * (0.5
                    + r * (1.0 / 6.0
                    + r * (1.0 / 24.0
                    + r * (1.0 / 120.0
                    + r * (1.0 / 720.0
                    + r * (1.0 / 5040.0
                    + r * (1.0 / 40320.0
                    + r * (1.0 / 362880.0
                    + r * (1.0 / 3628800.0
                    + r * (1.0 / 39916800.0
                    + r * (1.0 / 479001600.0
                    + r * (1.0 / 6227020800.0
                    + r * (1.0 / 87178291200.0))))))))))))));
        // Reconstruct: result = poly * 2^k.
        return ScaleB(poly, ki);
    }

    /// <summary>Natural logarithm, Cephes-style with argument reduction to [1, 2).</summary>
    public static double Log(double x)
    {
        if (double.IsNaN(x) || x < 0.0) return double.NaN;
        if (x == 0.0) return double.NegativeInfinity;
        if (double.IsPositiveInfinity(x)) return x;
        if (x == 1.0) return 0.0;

        // Extract the exponent and mantissa in [sqrt(1/2), sqrt(2)).
        int ex = 0;
        long bits = BitConverter.DoubleToInt64Bits(x);
        int raw = (int)((bits >> 52) & 0x7FFL);
        // Zero was handled above, so a zero exponent field here means subnormal; scaling by 2^54
        // makes it normal and ex compensates.
        if (raw == 0) // denormal
        {
            x *= 1.8014398509481984E16; // 2^54
            ex = -54;
            bits = BitConverter.DoubleToInt64Bits(x);
            raw = (int)((bits >> 52) & 0x7FFL);
        }
        ex += raw - 1023;
        double m = BitConverter.Int64BitsToDouble((bits & 0xFFFFFFFFFFFFFL) | 0x3FF0000000000000L);

        // Halving above √2 keeps m in [√2/2, √2], so |f| ≤ about 0.172 and the series converges
        // fast. Example: x = 8 gives ex = 3, m = 1, f = 0, result 3·ln2 ≈ 2.079.
        if (m > Sqrt2)
        {
            m *= 0.5;
            ex += 1;
        }

        double f = (m - 1.0) / (m + 1.0);
        double f2 = f * f;
        // Polynomial approximation of ln((1+f)/(1-f)).
        double poly = 1.0
                    + f2 * (1.0 / 3.0
                    + f2 * (1.0 / 5.0
                    + f2 * (1.0 / 7.0
                    + f2 * (1.0 / 9.0
                    + f2 * (1.0 / 11.0
                    + f2 * (1.0 / 13.0
                    + f2 * (1.0 / 15.0
                    + f2 * (1.0 / 17.0
                    + f2 * (1.0 / 19.0
                    + f2 * (1.0 / 21.0))))))))));
        double result = 2.0 * f * poly;
        // The low ln2 part is added to the small series term first, so its bits survive before the
        // large ex·Ln2Hi is added.
        return ex * Ln2Hi + (ex * Ln2Lo + result);
    }

    public static double Log10(double x) => Log(x) * 0.4342944819032518; // 1/ln(10)
    public static double Log2(double x)  => Log(x) * InvLn2;

    /// <summary>x to the y via exp(y * log(x)).</summary>
    public static double Pow(double x, double y)
    {
        // This runs before the NaN check, so Pow(NaN, 0) is 1, while Pow(1, NaN) is NaN because
        // the NaN check precedes x == 1.
        if (y == 0.0) return 1.0;
        if (double.IsNaN(x) || double.IsNaN(y)) return double.NaN;
        if (x == 1.0) return 1.0;
        if (y == 1.0) return x;
        if (y == 2.0) return x * x;
        if (y == 0.5 && x >= 0) return Math.Sqrt(x);
        if (y == -1.0) return 1.0 / x;
        // Exponents of magnitude 2^53 or more count as non-integers here, so a negative base with
        // such an exponent returns NaN.
        bool yIsInt = Math.Floor(y) == y && Math.Abs(y) < 9.007199254740992E15;

        if (x == 0.0)
        {
            if (y > 0) return 0.0;
            return double.PositiveInfinity;
        }

        if (x < 0.0)
        {
            if (!yIsInt) return double.NaN;
            // Negative base: sign follows the parity of the exponent.
            double v = Exp(y * Log(-x));
            // Negative bases always go through Exp/Log, even for small integer y. Example: Pow(−2,
            // 3) computes e^(3·ln2) ≈ 8, then negates it for odd y.
            return (Math.Abs(y % 2.0) == 1.0) ? -v : v;
        }

        // Square-and-multiply avoids Exp/Log error for small integer exponents. Example: y = 5
        // (binary 101) multiplies acc by x, then by x⁴. A negative y takes the reciprocal.
        if (yIsInt && Math.Abs(y) <= 64.0)
        {
            long n = (long)Math.Abs(y);
            double acc = 1.0;
            double b = x;
            while (n > 0)
            {
                if ((n & 1) != 0) acc *= b;
                b *= b;
                n >>= 1;
            }
            return y < 0 ? (1.0 / acc) : acc;
        }

        return Exp(y * Log(x));
    }

    /// <summary>Trigonometric sine, Cephes range-reduction approach.</summary>
    public static double Sin(double x)
    {
        if (double.IsNaN(x) || double.IsInfinity(x)) return double.NaN;
        // Reduce modulo pi/2 and evaluate the kernel polynomial on [-pi/4, pi/4].
        double y = Reduce(x, out int q);
        // q & 3 also maps negative quadrants, since −1 & 3 is 3. Example: x = 2 gives q = 1 and y
        // ≈ 0.4292, so sin 2 = cos 0.4292 ≈ 0.9093.
        return (q & 3) switch
        {
            0 => KernelSin(y),
            1 => KernelCos(y),
            2 => -KernelSin(y),
            _ => -KernelCos(y),
        };
    }

    public static double Cos(double x)
    {
        if (double.IsNaN(x) || double.IsInfinity(x)) return double.NaN;
        double y = Reduce(x, out int q);
        return (q & 3) switch
        {
            0 => KernelCos(y),
            1 => -KernelSin(y),
            2 => -KernelCos(y),
            _ => KernelSin(y),
        };
    }

    public static double Tan(double x) => Sin(x) / Cos(x);

    /// <summary>Arc-tan via two half-angle reductions and a series polynomial.</summary>
    public static double Atan(double x)
    {
        if (double.IsNaN(x)) return x;
        if (double.IsPositiveInfinity(x)) return HalfPi;
        if (double.IsNegativeInfinity(x)) return -HalfPi;

        bool neg = x < 0.0;
        double ax = neg ? -x : x;
        bool inverted = ax > 1.0;

        // Inputs above 1 use atan(x) = π/2 − atan(1/x); inverted applies it at the end.
        if (ax > 1.0) ax = 1.0 / ax;
        // Each step uses atan(a) = 2·atan(a/(1+√(1+a²))). Two steps take ax ≤ 1 down to ≤
        // tan(π/16) ≈ 0.199, hence the factor 4. Example: 1 → 0.4142 → 0.1989, series ≈ 0.1963, ×4
        // ≈ 0.7854.
        ax = ax / (1.0 + Math.Sqrt(1.0 + ax * ax));
        ax = ax / (1.0 + Math.Sqrt(1.0 + ax * ax));

        double t = ax * ax;
        // The alternating series runs through the t^12 term, and 0.04 is 1/25.
        double res = 1.0 - t * (1.0/3.0 - t * (1.0/5.0 - t * (1.0/7.0 - t * (1.0/9.0
            - t * (1.0/11.0 - t * (1.0/13.0 - t * (1.0/15.0 - t * (1.0/17.0
            - t * (1.0/19.0 - t * (1.0/21.0 - t * (1.0/23.0 - t * 0.04)))))))))));
        double angle = 4.0 * ax * res;
        if (inverted) angle = HalfPi - angle;
        return neg ? -angle : angle;
    }

    public static double Atan2(double y, double x)
    {
        if (double.IsNaN(x) || double.IsNaN(y)) return double.NaN;
        if (x == 0.0)
        {
            if (y > 0) return HalfPi;
            if (y < 0) return -HalfPi;
            // With both arguments zero the result is 0 rather than NaN.
            return 0.0;
        }
        double at = Atan(y / x);
        if (x > 0.0) return at;
        // For x < 0 the result shifts by π into the left half-plane; a zero y of either sign gets
        // +π.
        return y >= 0.0 ? at + Pi : at - Pi;
    }

    /// <summary>Hyperbolic tangent. Composed from Exp for ULP stability.</summary>
    public static double Tanh(double x)
    {
        // Beyond ±20, tanh equals ±1 at double precision, and the cutoff keeps Exp(2x) from
        // reaching ∞/∞. NaN still passes through Exp.
        if (x > 20.0) return 1.0;
        if (x < -20.0) return -1.0;
        double e2 = Exp(2.0 * x);
        return (e2 - 1.0) / (e2 + 1.0);
    }

    /// <summary>
    /// A NaN v fails both comparisons and is returned unchanged.
    /// </summary>
    public static double Clamp(double v, double min, double max) =>
        v < min ? min : (v > max ? max : v);

    /// <summary>
    /// A t outside [0, 1] extrapolates.
    /// </summary>
    public static double Lerp(double a, double b, double t) => a + (b - a) * t;

    /// <summary>
    /// No clamping, so t should lie in [0, 1]. It maps 0→0, 0.5→0.5 and 1→1, with zero slope at
    /// both ends.
    /// </summary>
    public static double SmoothStep(double t) => t * t * (3.0 - 2.0 * t);

    // ---- Internal helpers ---------------------------------------------------

    private static double Reduce(double x, out int quadrant)
    {
        // Reduce x by multiples of π/2, returning y in [−π/4, π/4] and a
        // quadrant id for sign resolution.
        if (Math.Abs(x) <= Pi / 4.0)
        {
            // Small inputs skip rounding and subtraction, so they come back bit-for-bit.
            quadrant = 0;
            return x;
        }
        double k = Math.Round(x * InvPio2, MidpointRounding.ToEven);
        quadrant = (int)(long)k;
        // Cephes trick: y = x − k·(π/2 split into 3 parts).
        return x - k * Pio2_1 - k * Pio2_2 - k * Pio2_3;
    }

    private static double KernelSin(double x)
    {
        // Taylor on [-pi/4, pi/4]: sin(x) = x - x³/6 + x⁵/120 - ...
        double x2 = x * x;
        // The Taylor terms run through x^21; the cosine kernel runs through x^20.
        return x * (1.0 - x2 * (1.0/6.0 - x2 * (1.0/120.0 - x2 * (1.0/5040.0
            - x2 * (1.0/362880.0 - x2 * (1.0/39916800.0 - x2 * (1.0/6227020800.0 - x2 * (1.0/1307674368000.0
            - x2 * (1.0/355687428096000.0 - x2 * (1.0/121645100408832000.0))))))))));
    }

    private static double KernelCos(double x)
    {
        double x2 = x * x;
        return 1.0 - x2 * (0.5 - x2 * (1.0/24.0 - x2 * (1.0/720.0 - x2 * (1.0/40320.0
            - x2 * (1.0/3628800.0 - x2 * (1.0/479001600.0 - x2 * (1.0/87178291200.0
            - x2 * (1.0/20922789888000.0 - x2 * (1.0/6402373705728000.0 - x2 * (1.0/2432902008176640000.0))))))))));
    }

    // ----- Constants --------------------------------------------------------
    private const double Ln2Hi   = 6.931_471_803_691_238e-1;
    private const double Ln2Lo   = 1.908_214_929_270_587_700_0e-10;
    private const double InvLn2  = 1.442_695_040_888_963_4;
    private const double Sqrt2   = 1.414_213_562_373_095_145_4;
    private const double Pio2_1  = 1.570_796_326_734_125_614_166_0E+00;
    private const double Pio2_2  = 6.077_100_506_303_966E-11;
    private const double Pio2_3  = 2.022_266_248_711_166_47E-21;
    private const double InvPio2 = 2.0 / Pi;
}
