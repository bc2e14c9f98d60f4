using System;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Economy;

/// <summary>
/// Freight and passenger fares: pure functions over the balance and the good's market price. Money
/// is computed in doubles and rounded once at the boundary.
/// </summary>
public static class Tariffs
{
    /// <summary>
    /// Freight charge: <c>units·k·g(price)·km^e·lateFactor</c>, scaled by the difficulty multiplier.
    /// </summary>
    public static Money Freight(int units, double km, double globalPrice, double basePrice, double actualDays,
                                double expectedDays, TariffBalance t, double difficultyMultiplier)
    {
        // Non-positive units or distance return before basePrice is used. Otherwise basePrice must
        // be non-zero, or goodFactor is infinite or NaN.
        if (units <= 0 || km <= 0) return Money.Zero;
        // For example, weights 0.5 and 0.5 give 1.0 at the base price and 1.5 at twice the base
        // price.
        var goodFactor = t.FreightFixedWeight + t.FreightPriceWeight * globalPrice / basePrice;
        double cents = units * t.FreightBaseRate * goodFactor * DMath.Pow(km, t.FreightKmExponent)
            * LatenessFactor(actualDays, expectedDays, t) * difficultyMultiplier;
        // Rounding happens only here, so the fractional cents of all the factors carry through to
        // this point.
        return Money.FromCentsRounded(cents);
    }

    /// <summary>
    /// Passenger fare, scaled by the class multiplier, lateness, difficulty and <paramref name="comfort"/>.
    /// </summary>
    public static Money Passenger(int pax, double km, PaxClass paxClass, double actualDays, double expectedDays,
                                   TariffBalance t, double difficultyMultiplier, double comfort = 1.0)
    {
        if (pax <= 0 || km <= 0) return Money.Zero;
        // Every class other than Staff is charged at the worker rate. ClassMultipliers needs both
        // keys.
        var classKey = paxClass == PaxClass.Staff ? "staff" : "worker";
        double cents = pax * t.PaxBaseFare * DMath.Pow(km, t.PaxKmExponent) * t.ClassMultipliers[classKey]
            * LatenessFactor(actualDays, expectedDays, t) * difficultyMultiplier * comfort;
        return Money.FromCentsRounded(cents);
    }

    /// <summary>1.0 inside the free window, then down to the floor; 1.0 when there is no promise.</summary>
    public static double LatenessFactor(double actualDays, double expectedDays, TariffBalance t)
    {
        // A non-positive expectedDays means no promise was made, so the full fare applies.
        if (expectedDays <= 0 || actualDays <= expectedDays * t.LateThreshold) return 1.0;
        var overshoot = actualDays / expectedDays - t.LateThreshold;
        // For example, LateThreshold 1.2, LateFactorMin 0.5, LateFactorSpan 1.0 and a trip twice
        // as long as expected give an overshoot of 0.8 and a factor of 0.6.
        return Math.Max(t.LateFactorMin, 1.0 - (1.0 - t.LateFactorMin) * overshoot / t.LateFactorSpan);
    }
}
