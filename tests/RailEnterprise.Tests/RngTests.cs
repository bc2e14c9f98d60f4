using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Time;

namespace RailEnterprise.Tests;

public class ClockAndRngTests
{
    private static Calendar NewCalendar() => new(new TimeBalance
    {
        TickMs = 100, TicksPerDay = 10, DaysPerMonth = 30, MonthsPerYear = 12,
        TrainClockFactor = 0.05, Speeds = [0, 1, 2, 4, 8], DefaultStartYear = 1900,
    }, 1900);

    [Fact]
    public void ClockFlagsNewDayMonthQuarterAndYear()
    {
        var clock = new GameClock(NewCalendar());
        Assert.True(clock.IsNewDay && clock.IsNewMonth && clock.IsNewQuarter && clock.IsNewYear);
        clock.Advance();
        Assert.False(clock.IsNewDay);

        clock.Restore(10 * 30);        // day 30: a new month, not a new quarter
        Assert.True(clock.IsNewMonth);
        Assert.False(clock.IsNewQuarter);
        clock.Restore(10 * 90);        // day 90: a new quarter
        Assert.True(clock.IsNewQuarter);
        Assert.False(clock.IsNewYear);
        clock.Restore(10 * 360);       // day 360: a new year
        Assert.True(clock.IsNewYear);
        Assert.Equal(1901, clock.Year);
    }

    [Fact]
    public void RestoreFromTickGivesTheSameClock()
    {
        var cal = NewCalendar();
        var a = new GameClock(cal);
        for (int i = 0; i < 10 * 400 + 7; i++) a.Advance();
        var b = new GameClock(cal);
        b.Restore(a.Tick);
        Assert.Equal((a.Day, a.Year, a.Date, a.YearsElapsed), (b.Day, b.Year, b.Date, b.YearsElapsed));
        Assert.Equal("1901-02-11", b.Date.ToString());
        Assert.Equal(cal.TrainMinutesPerDay, cal.TrainMinutesToDays(cal.TrainMinutesPerDay) * cal.TrainMinutesPerDay);
    }

    [Fact]
    public void RngForksStayTheSameForTheSameName()
    {
        var rng = new Rng(42);
        Assert.Equal(rng.Fork("towns").NextU64(), rng.Fork("towns").NextU64());
        Assert.NotEqual(rng.Fork("towns").NextU64(), rng.Fork("industries").NextU64());
        Assert.Equal(rng.Fork("towns").NextU64(), rng.Fork("towns", 0).NextU64());
        Assert.NotEqual(rng.Fork("towns", 1).NextU64(), rng.Fork("towns", 2).NextU64());
        Assert.Equal(XxHash64.Hash([1, 2, 3], 7), XxHash64.Hash([1, 2, 3], 7));
        Assert.NotEqual(XxHash64.Hash([1, 2, 3], 7), XxHash64.Hash([1, 2, 3], 8));
    }
}
