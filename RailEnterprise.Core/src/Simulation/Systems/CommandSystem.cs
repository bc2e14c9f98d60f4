using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Simulation;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Il commutatore della porta di scambio: dequeue → log → execute. Tutto dentro il tick.</summary>
public sealed class CommandSystem : ISimSystem
{
    public string Name => "Commands";

    public void Step(WorldContext ctx)
    {
        var w = ctx.World;
        while (w.TryDequeueCommand(out var cmd))
        {
            // Logged before execution, so the log holds every dequeued command with its tick,
            // whatever the result.
            w.CommandLog?.Add((ctx.Tick, cmd));
            var result = CommandProcessor.Execute(w, cmd, ctx);
            w.AddResult(result);
        }
    }
}
