namespace RailEnterprise.Core.Simulation.Ai;

/// <summary>
/// UNFINISHED: placeholder until the competitor AI lands; it does nothing yet.
/// </summary>
public sealed class AiAgent
{
    public AiAgent(World w, WorldContext ctx, AiState state, GridPath path) { }

    public void Daily() { }

    public void Monthly() { }
}
