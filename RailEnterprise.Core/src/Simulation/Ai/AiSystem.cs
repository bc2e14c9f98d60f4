/*
 * Once per new simulated day, unless AI is paused, gives every non-player company an AiState. It
 * then runs each non-defunct company's AiAgent daily, and monthly when the day of the month equals
 * the state's PlanDay. Agents are built fresh each day but share one GridPath, whose caches and
 * buffers persist.
 */
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Simulation.Ai;

public sealed class AiSystem : ISimSystem
{
    private readonly GridPath _path = new();

    public string Name => "AiAgents";

    /// <summary>Diagnostica: sink opzionale per loggare perche' i progetti IA falliscono.</summary>
    public static Action<string>? Trace { get; set; }

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay)
        {
            return;
        }

        World w = ctx.World;
        if (w.AiPaused)
        {
            return;
        }

        EnsureStates(w);
        int dpm = w.Calendar.DaysPerMonth;
        foreach (AiState state in w.AiStates)
        {
            if (w.Company(state.Company).Defunct)
            {
                continue;
            }

            var agent = new AiAgent(w, ctx, state, _path);
            agent.Daily();
            if (ctx.Day % dpm == state.PlanDay)
            {
                agent.Monthly();
            }
        }
    }

    /// <summary>Uno stato per ogni azienda IA, con giorni di pianificazione sfalsati.</summary>
    public static void EnsureStates(World w)
    {
        if (w.AiStates.Count == w.Companies.Count(c => !c.IsPlayer))
        {
            return;
        }

        int dpm = w.Calendar.DaysPerMonth;
        foreach (Company c in w.Companies)
        {
            if (!c.IsPlayer && !w.AiStates.Any(s => s.Company == c.Id))
            {
                // Slot is the count before adding, so days are staggered: with spacing 3 and
                // 30-day months, slots 0, 1 and 2 plan on days 1, 4 and 7, and slot 10 wraps to
                // day 1.
                int slot = w.AiStates.Count;
                w.AiStates.Add(new AiState
                {
                    Company = c.Id,
                    PlanDay = (1 + (slot * w.Data.Ai.Planning.PlanningDaySpacing))
                              % dpm
                });
            }
        }
    }
}
