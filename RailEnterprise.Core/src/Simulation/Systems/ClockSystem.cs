namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// First system: writes the clock snapshot into the context for the other systems.
/// </summary>
public sealed class ClockSystem : ISimSystem
{
    public string Name => "Clock";

    /// <summary>
    /// This must stay first so every later system reads one consistent clock snapshot taken before
    /// World.Tick advances the clock.
    /// </summary>
    public void Step(WorldContext ctx)
    {
        var clock = ctx.World.Clock; // advanced by World.Tick after the pipeline; snapshot now (pre-advance)
        ctx.Tick = clock.Tick;
        ctx.Day = clock.Day;
        ctx.Year = clock.Year;
        ctx.IsNewDay = clock.IsNewDay;
        ctx.IsNewMonth = clock.IsNewMonth;
        ctx.IsNewQuarter = clock.IsNewQuarter;
        ctx.IsNewYear = clock.IsNewYear;
    }
}
