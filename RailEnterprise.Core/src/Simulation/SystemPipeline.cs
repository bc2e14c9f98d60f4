/*
 * Runs a fixed list of simulation systems once per call, in list order, against one shared
 * WorldContext. With Profile on, it also adds each system's elapsed stopwatch ticks and its bytes
 * allocated on the calling thread into two arrays indexed like Systems. The default list puts the
 * clock snapshot first and hashing last, so every system in between sees the same tick data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation;

/// <summary>Ordered execution of the world systems. Identical order on every run.</summary>
public sealed class SystemPipeline
{
    public SystemPipeline(IReadOnlyList<ISimSystem> systems)
    {
        Systems = systems;
        // Both arrays have one slot per system and are indexed by position in Systems, so slot i
        // always belongs to Systems[i].
        ElapsedTicks = new long[systems.Count];
        AllocatedBytes = new long[systems.Count];
    }

    public IReadOnlyList<ISimSystem> Systems { get; }

    /// <summary>Measures time and allocations per system: measuring has a small cost.</summary>
    public bool Profile { get; set; }

    public long[] ElapsedTicks { get; }

    public long[] AllocatedBytes { get; }

    /// <summary>
    /// List order is the execution order: ClockSystem must stay first so later systems read the
    /// current tick, and HashSystem stays last.
    /// </summary>
    public static SystemPipeline CreateDefault() => new(new ISimSystem[]
    {
        new ClockSystem(),
        new CommandSystem(),
        new ConstructionSystem(),
        new TrainSystem(),
        new StationSystem(),
        new LocalTransportSystem(),
        new FleetMaintenanceSystem(),
        new DemandSystem(),
        new EmploymentSystem(),
        new IndustrySystem(),
        new IndustryMaintenanceSystem(),
        new TownSystem(),
        new MarketSystem(),
        new FinanceSystem(),
        new StockMarketSystem(),
        new Ai.AiSystem(),
        new HashSystem(),
    });

    public void Run(WorldContext ctx)
    {
        if (!Profile)
        {
            for (int i = 0; i < Systems.Count; i++) Systems[i].Step(ctx);
            return;
        }
        // Totals accumulate across calls and are never reset here; divide by the number of
        // profiled runs to get averages.
        for (int i = 0; i < Systems.Count; i++)
        {
            long alloc0 = GC.GetAllocatedBytesForCurrentThread();
            long t0 = Stopwatch.GetTimestamp();
            Systems[i].Step(ctx);
            ElapsedTicks[i] += Stopwatch.GetTimestamp() - t0;
            AllocatedBytes[i] += GC.GetAllocatedBytesForCurrentThread() - alloc0;
        }
    }

    /// <summary>
    /// Returns the first system of type T; LINQ First throws InvalidOperationException if the list
    /// has none.
    /// </summary>
    public T Get<T>() where T : ISimSystem => Systems.OfType<T>().First();
}
