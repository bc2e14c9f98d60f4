using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Economy;

/// <summary>
/// Conservation accounting per good. The books must close:
/// <c>stock == produced + imported - consumed - decayed - exported</c>.
/// </summary>
public sealed class GoodsCounters
{
    /// <summary>
    /// All five arrays share one length, so a good index must lie in 0..goodCount-1 for every
    /// counter and ExpectedStock.
    /// </summary>
    public GoodsCounters(int goodCount)
    {
        Produced = new long[goodCount];
        Consumed = new long[goodCount];
        Decayed = new long[goodCount];
        Imported = new long[goodCount];
        Exported = new long[goodCount];
    }

    /// <summary>
    /// Counters are integers so the stock check closes exactly, with no rounding.
    /// </summary>
    public long[] Produced { get; }
    public long[] Consumed { get; }
    public long[] Decayed { get; }
    public long[] Imported { get; }
    public long[] Exported { get; }

    /// <summary>What stock should be right now, in exact integers.</summary>
    public long ExpectedStock(int good) =>
        Produced[good] + Imported[good] - Consumed[good] - Decayed[good] - Exported[good];
}
