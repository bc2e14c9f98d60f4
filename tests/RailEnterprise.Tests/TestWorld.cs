using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Simulation;

namespace RailEnterprise.Tests;

/// <summary>The default data, loaded once, and worlds driven as the server drives them.</summary>
public static class TestWorld
{
    public static GameData Data { get; } = GameData.LoadDefault();

    public static World Create(ulong seed = 1, int sizeKm = 16) =>
        WorldFactory.Create(Data, new NewGameSettings { Seed = seed, SizeKm = sizeKm });

    /// <summary>Enqueues the command with its issuer, runs one tick and returns its result.</summary>
    public static CommandResult Run(World w, GameCommand command, CompanyId? issuer = null)
    {
        w.Enqueue(command with { Issuer = issuer ?? w.Player.Id, Seq = 1 });
        w.Tick();
        return Assert.Single(w.DrainResults());
    }
}
