using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Economy;

/// <summary>One stop of a plant: when it began, how many days, and why.</summary>
public readonly record struct IndustryStopRecord(long Day, int Days, IndustryStop Kind);

public readonly record struct WorkplaceRef(WorkplaceKind Kind, int Index)
{
    /// <summary>
    /// Index holds the raw id value; Kind tells an industry id apart from a depot id with the same
    /// number.
    /// </summary>
    public static WorkplaceRef Of(IndustryId id) => new(WorkplaceKind.Industry, id.Value);
    public static WorkplaceRef Of(DepotId id) => new(WorkplaceKind.Depot, id.Value);
}

/// <summary>A plant on the map: its recipe and level, stock, staffing,
/// condition and running figures.</summary>
public sealed class Industry : IWorkplace
{
    public required IndustryId Id { get; init; }
    public required IndustryDef Def { get; init; }
    public required string Name { get; set; }
    public required int CellX { get; init; }
    public required int CellY { get; init; }
    public required int FootprintCells { get; init; }
    public required Vec2 Position { get; init; }
    /// <summary>
    /// Same value as WorkplaceRef.Of(Id).
    /// </summary>
    public WorkplaceRef Ref => new(WorkplaceKind.Industry, Id.Value);

    public UncoveredReason WorkersReason { get; set; }
    public UncoveredReason StaffReason { get; set; }
    public LineId WorkersReasonLine { get; set; } = LineId.None;
    public LineId StaffReasonLine { get; set; } = LineId.None;

    /// <summary>The resource site this industry stands on, or none.</summary>
    public ResourceSiteId Site { get; init; } = ResourceSiteId.None;

    /// <summary>The company that owns this plant.</summary>
    public CompanyId Owner { get; set; } = CompanyId.None;

    /// <summary>
    /// Level 0 makes cycles and job counts zero, and the Def lookups are skipped.
    /// </summary>
    public int Level { get; set; }                  // 0 not built yet, 1+ running
    public bool Closed { get; set; }
    public double Condition { get; set; } = 100;
    public Money Cash { get; set; }

    /// <summary>-1 = never acquired.</summary>
    public long AcquiredDay { get; set; } = -1;

    public IndustryBudget Budget { get; set; } = IndustryBudget.Base;

    /// <summary>Stock held per recipe input and output.</summary>
    public int[] InputStock { get; init; } = Array.Empty<int>();
    public int[] OutputStock { get; init; } = Array.Empty<int>();
    public double CovInput { get; set; } = 1.0;

    /// <summary>Machinery and spare-parts state.</summary>
    public int SpareParts { get; set; }
    public int Machinery { get; set; }
    public int PartsOrdered { get; set; }
    public bool PartsShort { get; set; }

    /// <summary>Why and until which day the plant is stopped.</summary>
    public IndustryStop StopKind { get; set; } = IndustryStop.None;
    /// <summary>
    /// IsStopped uses a strict compare, so the plant runs again on StoppedUntilDay itself. -1 never
    /// stops it.
    /// </summary>
    public long StoppedUntilDay { get; set; } = -1;
    public IndustryWork PendingWork { get; set; }

    /// <summary>Smoothed revenue and cost.</summary>
    public double RevenueEma { get; set; }
    public double CostEma { get; set; }
    public int MonthsHighMargin { get; set; }

    /// <summary>The plant's quarter rollup.</summary>
    public long QuarterProduced { get; set; }
    public long QuarterShipped { get; set; }
    public double QuarterCoverageSum { get; set; }
    public int QuarterDays { get; set; }
    public int QuartersAboveUpgrade { get; set; }
    public int QuartersAtZero { get; set; }
    public double LastScore { get; set; }
    /// <summary>
    /// -1 marks never served, which ServedWithin treats as not served.
    /// </summary>
    public long LastServedDay { get; set; } = -1;
    /// <summary>True when the industry was handled within window days of today.
    /// A never-served industry returns false: it has no evidence and says so.</summary>
    public bool ServedWithin(long today, int window)
        => LastServedDay >= 0 && today - LastServedDay <= window;
    // Indexed like the recipe lists.
    public int[] ProducedToday { get; init; } = Array.Empty<int>();
    /// <summary>
    /// Sized to the recipe lists by whoever creates the plant; empty by default.
    /// </summary>
    public double[] InputDemandToday { get; init; } = Array.Empty<double>();
    public double SalesToday { get; set; }
    public double PurchasesToday { get; set; }
    public int ShippedToday { get; set; }

    /// <summary>Production cycles per day at full capacity for the current
    /// level; 0 while not built.</summary>
    public double CyclesPerDayAtFullCapacity(int daysPerMonth)
    {
        // The guard must come before Def.Capacity is called. The first output's PerCycle must be
        // non-zero. For example, capacity 600, PerCycle 2 and 30 days give 10 cycles per day.
        if (Level <= 0) return 0;
        int perCycle = Def.Recipe.Outputs[0].PerCycle;
        return (double)Def.Capacity(Level) / perCycle / daysPerMonth;
    }

    /// <summary>Jobs at the current level; none while not built.</summary>
    public int JobsWorkers => Level > 0 ? Def.Workers(Level) : 0;
    public int JobsStaff => Level > 0 ? Def.Staff(Level) : 0;

    /// <summary>Revenue over cost, normalised by the larger of the two and
    /// clamped to -1..1.</summary>
    public double Margin
    {
        get
        {
            // The floor of 1.0 keeps the divisor positive when both averages are near zero. For
            // example, revenue 150 and cost 100 give 50/150 ≈ 0.33.
            var denom = Math.Max(Math.Max(RevenueEma, CostEma), 1.0);
            return Math.Clamp((RevenueEma - CostEma) / denom, -1.0, 1.0);
        }
    }

    /// <summary>Index of a good in the recipe inputs, or -1.</summary>
    public int InputIndexOf(int good)
    {
        var inputs = Def.Recipe.Inputs;
        // Linear scan; if a good appears twice, the first index wins.
        for (var i = 0; i < inputs.Count; i++)
        {
            if (inputs[i].GoodIndex == good)
                return i;
        }
        return -1;
    }

    /// <summary>Index of a good in the recipe outputs, or -1.</summary>
    public int OutputIndexOf(int good)
    {
        var outputs = Def.Recipe.Outputs;
        for (var i = 0; i < outputs.Count; i++)
        {
            if (outputs[i].GoodIndex == good)
                return i;
        }
        return -1;
    }

    public long MaintenanceSpentYear { get; set; }
    public bool IsStopped(long day) => StoppedUntilDay > day;
    public List<IndustryStopRecord> StopHistory { get; } = new();

    /// <summary>Fractional production cycles carried between days.</summary>
    public double CycleAccumulator { get; set; }

    /// <summary>Share of contracted workers and staff served.</summary>
    public double CovWorkers { get; set; }
    public double CovStaff { get; set; }
    public double Efficiency { get; set; }
    public double WorkersPresent { get; set; }
    public double StaffPresent { get; set; }

    public int ContractedWorkers { get; set; }
    public int ContractedStaff { get; set; }
}
