using System.Globalization;
using System.Text;

namespace RailEnterprise.Core.Common;

/// <summary>
/// Denaro con un centesimo di precisione: tutti i conti monetari fra le aziende
/// (tariffe, canoni, fatture) usano questo grano. Aritmetica 64-bit esatta,
/// con controllo di overflow.
/// </summary>
public readonly record struct Money(long Cents) : IComparable<Money>
{
    public static readonly Money Zero = new(0);

    /// <summary>
    /// Rounds half away from zero to the cent: 1.005 lire gives 101 cents. A result outside the
    /// long range throws OverflowException.
    /// </summary>
    public static Money FromLire(decimal lire) => new(decimal.ToInt64(decimal.Round(lire * 100m, MidpointRounding.AwayFromZero)));
    /// <summary>
    /// The checked multiply throws rather than wraps above about 9.2e16 lire.
    /// </summary>
    public static Money FromLire(long lire) => new(checked(lire * 100));
    /// <summary>Frazioni che nascono da moltiplicazioni: arrotondate qui, ToEven, una volta e per tutte.</summary>
    public static Money FromCentsRounded(double cents)
    {
        // A NaN cast to long gives no usable amount, so it is rejected here.
        if (double.IsNaN(cents)) throw new ArgumentException("Importo NaN", nameof(cents));
        // Banker's rounding: 250.5 cents gives 250 and 251.5 gives 252.
        return new((long)Math.Round(cents, MidpointRounding.ToEven));
    }

    public double Lire => Cents / 100.0;
    public bool IsNegative => Cents < 0;
    public bool IsPositive => Cents > 0;

    /// <summary>
    /// All integer arithmetic is checked and throws OverflowException instead of silently wrapping.
    /// </summary>
    public static Money operator +(Money a, Money b) => new(checked(a.Cents + b.Cents));
    public static Money operator -(Money a, Money b) => new(checked(a.Cents - b.Cents));
    /// <summary>
    /// Negating long.MinValue cents throws.
    /// </summary>
    public static Money operator -(Money a) => new(checked(-a.Cents));
    public static Money operator *(Money a, long k) => new(checked(a.Cents * k));
    public static Money operator *(long k, Money a) => new(checked(a.Cents * k));
    /// <summary>Scalatura per un fattore reale: arrotondata una volta qui, ToEven, come ovunque altrove.</summary>
    public static Money operator *(Money a, double k) => FromCentsRounded(a.Cents * k);
    /// <summary>
    /// 333 cents * 0.5 = 166.5, which rounds to 166.
    /// </summary>
    public static Money operator *(double k, Money a) => FromCentsRounded(a.Cents * k);

    public static bool operator <(Money a, Money b) => a.Cents < b.Cents;
    public static bool operator >(Money a, Money b) => a.Cents > b.Cents;
    public static bool operator <=(Money a, Money b) => a.Cents <= b.Cents;
    public static bool operator >=(Money a, Money b) => a.Cents >= b.Cents;

    /// <summary>
    /// On equal amounts Min and Max both return a.
    /// </summary>
    public static Money Min(Money a, Money b) => a.Cents <= b.Cents ? a : b;
    public static Money Max(Money a, Money b) => a.Cents >= b.Cents ? a : b;

    public int CompareTo(Money other) => Cents.CompareTo(other.Cents);

    // ------------------------------------------------------------------
    // Presentazione, nel formato italiano:
    //   "it"   → ‹−₤ 4.178.547› lire intere, con segno davanti.
    //   "it2"  → ‹−₤ 4.178.547,00› (due decimali, per prospetti contabili).
    //   "short"→ ‹₤ 1,24 mld›/‹₤ 187,38 mln› per l'interfaccia.
    //   "cents"→ centesimi grezzi.
    // ------------------------------------------------------------------
    public override string ToString() => ToString("it");

    /// <summary>
    /// Null or an unknown format reaches the default arm and throws FormatException.
    /// </summary>
    public string ToString(string? format)
        => format switch
        {
            "it"    => FormatLire(Cents, decimals: false),
            "it2"   => FormatLire(Cents, decimals: true),
            "short" => FormatShort(Cents),
            "cents" => Cents.ToString(CultureInfo.InvariantCulture),
            _       => throw new FormatException("Formato Money sconosciuto: " + format),
        };

    private static string FormatLire(long cents, bool decimals)
    {
        bool neg = cents < 0;
        // magnitudine senza overflow anche su long.MinValue
        ulong lire = (ulong)(neg ? -(cents + 1) + 1 : cents) / 100;
        // Same magnitude as above; the remainder keeps the cents for "it2" and for rounding.
        ulong restoCent = (ulong)(neg ? -(cents + 1) + 1 : cents) % 100;

        // Half-up on the magnitude, so the sign is symmetric: 50 cents shows "₤ 1" and -50 cents
        // shows "−₤ 1".
        if (!decimals && restoCent >= 50) lire++;   // arrotondamento alla lira intera

        var sb = new StringBuilder();
        // The minus sign (U+2212) is dropped when the printed amount is zero: -49 cents in "it"
        // prints "₤ 0".
        if (neg && (lire > 0 || (decimals && restoCent > 0))) sb.Append('−');
        sb.Append("₤")
          .Append(" ")
          .Append(GroupThousands(lire));
        if (decimals)
        {
            sb.Append(',');
            sb.Append(restoCent.ToString("00", CultureInfo.InvariantCulture));
        }
        return sb.ToString();
    }

    private static string FormatShort(long cents)
    {
        // Miliardi e milioni abbreviati; sotto il milione, lire intere.
        double lire = cents / 100.0;
        double a = Math.Abs(lire);
        string pre = lire < 0 ? "−" : "";
        // Thresholds use the absolute value. A negative amount below one million falls through to
        // FormatLire, which adds its own sign.
        if (a >= 1_000_000_000) return pre + "₤ " + Decimal2(a / 1_000_000_000) + " mld";
        if (a >= 1_000_000) return pre + "₤ " + Decimal2(a / 1_000_000) + " mln";
        return FormatLire(cents, decimals: false);
    }

    private static string Decimal2(double v)
    {
        // Rounding can carry into the next unit: 999,999,999 lire gives "₤ 1.000,00 mln", not
        // "mld".
        long c = (long)Math.Round(v * 100.0, MidpointRounding.AwayFromZero);
        return GroupThousands((ulong)(c / 100)) + "," + (c % 100).ToString("00", CultureInfo.InvariantCulture);
    }

    public static string GroupThousands(ulong value)
    {
        string s = value.ToString(CultureInfo.InvariantCulture);
        if (s.Length <= 3) return s;
        var sb = new StringBuilder(s.Length + s.Length / 3);
        // The leading group holds 1 or 2 digits when the length is not a multiple of 3: 4178547
        // becomes "4" + ".178" + ".547".
        int resto = s.Length % 3;
        if (resto > 0) sb.Append(s, 0, resto);
        for (int i = resto; i < s.Length; i += 3)
        {
            if (sb.Length > 0) sb.Append('.');
            sb.Append(s, i, 3);
        }
        return sb.ToString();
    }
}
