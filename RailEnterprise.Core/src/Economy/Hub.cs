using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Economy;

/// <summary>
/// A trade hub: goods are bought and sold at the global price adjusted by the
/// hub's duty, up to a monthly capacity.
/// </summary>
public sealed class Hub
{
    public required HubId Id { get; init; }
    public required HubKind Kind { get; init; }
    public required string Name { get; init; }
    public required int CellX { get; init; }
    public required int CellY { get; init; }
    public required int FootprintCells { get; init; }
    public required Vec2 Position { get; init; }
    public required int MonthlyCapacity { get; set; }
    public required double Duty { get; set; }
    public int UsedThisMonth { get; set; }
    /// <summary>
    /// Floored at zero, so use beyond capacity reads as 0 left, not a negative amount.
    /// </summary>
    public int RemainingCapacity => Math.Max(0, MonthlyCapacity - UsedThisMonth);

    /// <summary>
    /// Duty is applied symmetrically. With a global price of 100 and duty 0.1, selling costs 110
    /// and buying pays 90; a duty above 1 makes BuyPrice negative.
    /// </summary>
    public double SellPrice(double globalPrice) => globalPrice * (1.0 + Duty);
    public double BuyPrice(double globalPrice) => globalPrice * (1.0 - Duty);

    public int[] ImportedThisMonth { get; init; } = Array.Empty<int>();
    public int[] ExportedThisMonth { get; init; } = Array.Empty<int>();
}
