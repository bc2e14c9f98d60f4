using System;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Persistence;

namespace RailEnterprise.Core.Economy;

/// <summary>
/// The good market: one global price per good and the rolling histories of demand, supply and
/// price. <c>WorldFactor</c> and <c>LocalPrice</c> are pure static functions.
/// </summary>
public sealed class Market
{
    public Market(GameData data)
    {
        var n = data.GoodCount;
        // Demand and supply share this window length, and the price history uses the separate
        // history length.
        var window = data.Balance.Market.WindowDays;
        var history = data.Balance.Market.HistoryDays;
        GlobalPrice = new double[n];
        Shock = new double[n];
        DemandToday = new double[n];
        SupplyToday = new double[n];
        CapacityToday = new double[n];
        UnmetDays = new int[n];
        Demand = new RollingWindow[n];
        Supply = new RollingWindow[n];
        PriceHistory = new RollingWindow[n];
        for (var i = 0; i < n; i++)
        {
            // Prices start at each good's base price, and shocks start at zero.
            GlobalPrice[i] = data.Goods[i].BasePrice;
            Demand[i] = new RollingWindow(window);
            Supply[i] = new RollingWindow(window);
            PriceHistory[i] = new RollingWindow(history);
        }
    }

    /// <summary>World price per good, starting at the good's base price.</summary>
    public double[] GlobalPrice { get; }
    /// <summary>Global shock per good.</summary>
    public double[] Shock { get; }
    /// <summary>Today's demand per good.</summary>
    public double[] DemandToday { get; }
    public double[] SupplyToday { get; }
    /// <summary>Today's supply capacity per good.</summary>
    public double[] CapacityToday { get; }
    /// <summary>
    /// The setters are private so that only Restore can swap in loaded windows.
    /// </summary>
    public RollingWindow[] Demand { get; private set; }
    public RollingWindow[] Supply { get; private set; }
    public RollingWindow[] PriceHistory { get; private set; }
    /// <summary>Consecutive days a good went unserved.</summary>
    public int[] UnmetDays { get; }

    /// <summary>World factor: amplitude times volatility times a sine over the world period, plus the shock.</summary>
    public static double WorldFactor(MarketBalance m, double volatility, double yearsElapsed, double shock) =>
        m.World.Amplitude * volatility * DMath.Sin(2.0 * Math.PI * yearsElapsed / m.World.PeriodYears)
        + shock;

    /// <summary>
    /// Local price follows the global price with a clamped deviation driven by the balance of local
    /// demand and supply.
    /// </summary>
    public static double LocalPrice(double globalPrice, double localDemand, double localSupply, LocalPriceBalance p)
    {
        // The deviation lies between -1 and 1, and Epsilon keeps it defined when demand and supply
        // are both zero, giving 0 and the global price. For example, demand 30 and supply 10 give
        // 0.5.
        var deviation = (localDemand - localSupply) / (localDemand + localSupply + p.Epsilon);
        // For example, Lambda 0.4 and deviation 0.5 give 1.2, which a MaxDeviation of 0.15 cuts to
        // 1.15.
        var factor = Math.Clamp(1.0 + p.Lambda * deviation, 1.0 - p.MaxDeviation, 1.0 + p.MaxDeviation);
        return globalPrice * factor;
    }

    /// <summary>Installs restored rolling windows. Price and shock arrays were loaded in place.</summary>
    internal void Restore(RollingWindow[] demand, RollingWindow[] supply, RollingWindow[] history)
    {
        // Whole arrays are replaced, so references taken before this call keep the old windows.
        Demand = demand;
        Supply = supply;
        PriceHistory = history;
    }
}
