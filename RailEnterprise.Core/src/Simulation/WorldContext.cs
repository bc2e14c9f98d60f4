/*
 * Carries one shared state through the simulation steps: the world with its data, the tick, day
 * and year counters, and the new day, month, quarter and year flags, which only internal code can
 * set; events are appended to the world's list.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Simulation;

/// <summary>
/// L'unico stato che attraversa i passi: mondo, dati, tick/giorno/anno, e i flag di nuovo
/// giorno/mese/trimestre/anno.
/// </summary>
public sealed class WorldContext(World world)
{
    public World World { get; } = world;
    public GameData Data => World.Data;

    public long Tick { get; internal set; }
    public long Day { get; internal set; }
    public int Year { get; internal set; }

    public bool IsNewDay { get; internal set; }
    public bool IsNewMonth { get; internal set; }
    public bool IsNewQuarter { get; internal set; }
    public bool IsNewYear { get; internal set; }

    public void Emit(GameEvent e) => World.Events.Add(e);

    /// <summary>
    /// Stamps the event with the current Day and CompanyId.None; with no entity given it records
    /// EntityKind.None and index -1.
    /// </summary>
    public void Emit(EventKind kind, EventSeverity severity, string text,
        EntityKind entity = EntityKind.None, int index = -1)
        => World.Events.Add(new GameEvent(this.Day, kind, severity, text, entity, index, CompanyId.None));
}
