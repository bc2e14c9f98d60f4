using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Time;

/// <summary>
/// The game calendar from balance.json: ticks per day, days per month, months per year,
/// and the train clock, which runs TrainClockFactor times the calendar's time.
/// </summary>
public sealed class Calendar
{
    public Calendar(TimeBalance time, int startYear)
    {
        StartYear = startYear;
        TicksPerDay = time.TicksPerDay;
        DaysPerMonth = time.DaysPerMonth;
        MonthsPerYear = time.MonthsPerYear;
        // A calendar day is 86400 s; the trains see that scaled by TrainClockFactor.
        TrainSecondsPerTick = 86400.0 / time.TicksPerDay * time.TrainClockFactor;
    }

    public int StartYear { get; }
    public int TicksPerDay { get; }
    public int DaysPerMonth { get; }
    public int MonthsPerYear { get; }
    public int DaysPerYear => DaysPerMonth * MonthsPerYear;

    public double TrainSecondsPerTick { get; }
    public double TrainMinutesPerDay => TrainSecondsPerTick * TicksPerDay / 60.0;
    public double TrainMinutesToDays(double minutes) => minutes / TrainMinutesPerDay;
}
