namespace RailEnterprise.Core.Simulation;

/// <summary>Jeden pojmenovaný podsystém v pevném pořadí Step.</summary>
public interface ISimSystem
{
    string Name { get; }
    /// <summary>
    /// All systems share one WorldContext and run in a fixed order, so a system sees changes from
    /// the systems before it.
    /// </summary>
    void Step(WorldContext ctx);
}
