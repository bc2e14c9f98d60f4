namespace RailEnterprise.Core.Time;

/// <summary>Calendar date; Month and Day start at 1.</summary>
public readonly record struct GameDate(int Year, int Month, int Day)
{
    public override string ToString() => $"{Year:D4}-{Month:D2}-{Day:D2}";
}

/// <summary>
/// The world's clock. Only the tick is state: everything else derives from it and the calendar,
/// so Restore(tick) gives back the same clock. On tick 0 every "new" flag is true.
/// </summary>
public sealed class GameClock
{
    private readonly Calendar _calendar;

    public GameClock(Calendar calendar) => _calendar = calendar;

    public long Tick { get; private set; }

    public long Day => Tick / _calendar.TicksPerDay;
    public int Year => _calendar.StartYear + (int)(Day / _calendar.DaysPerYear);
    public double YearsElapsed => Tick / ((double)_calendar.TicksPerDay * _calendar.DaysPerYear);

    public bool IsNewDay => Tick % _calendar.TicksPerDay == 0;
    public bool IsNewMonth => IsNewDay && Day % _calendar.DaysPerMonth == 0;
    /// <summary>A quarter is three months.</summary>
    public bool IsNewQuarter => IsNewMonth && Day / _calendar.DaysPerMonth % 3 == 0;
    public bool IsNewYear => IsNewDay && Day % _calendar.DaysPerYear == 0;

    public GameDate Date
    {
        get
        {
            long dayOfYear = Day % _calendar.DaysPerYear;
            return new GameDate(Year, (int)(dayOfYear / _calendar.DaysPerMonth) + 1, (int)(dayOfYear % _calendar.DaysPerMonth) + 1);
        }
    }

    public void Advance() => Tick++;

    public void Restore(long tick) => Tick = tick;
}
