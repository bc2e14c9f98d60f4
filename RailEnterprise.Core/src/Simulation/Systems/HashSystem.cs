using RailEnterprise.Core.Persistence;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Aggiorna l'hash di stato ai giorni di calcolo (docs/SIMULATION.md §1.8, docs/ALGORITHMS.md §7.2).</summary>
public sealed class HashSystem : ISimSystem
{
    public string Name => "Hash";

    public void Step(WorldContext ctx)
    {
        // The hash is recomputed once per new day, and LastHashDay records which day the stored
        // hash describes.
        if (!ctx.IsNewDay) return;
        var w = ctx.World;
        w.LastStateHash = StateHasher.Compute(w);
        w.LastHashDay = ctx.Day;
    }
}
