/*
 * Checks a generated world end to end: that it is built with towns, industries, hubs and the
 * expected companies, and that it advances its clock. Other tests check that newly spawned plants
 * avoid the wrong terrain and that save and load round-trip. They also check that a scenario file
 * builds the stated map and that commands are refused for unknown or merged companies. Each test
 * builds its own world from TestWorld or a scenario file, so no state passes between tests.
 */
using System.IO.Compression;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Persistence;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Core.Simulation.Scenarios;

namespace RailEnterprise.Tests;

public class WorldTests
{
    [Fact]
    public void CreatedWorldHasItsMapAndCompaniesAndRuns()
    {
        var w = TestWorld.Create();
        Assert.NotEmpty(w.Towns);
        Assert.NotEmpty(w.Industries);
        Assert.NotEmpty(w.Hubs);
        Assert.True(w.Player.IsPlayer);
        // The number of companies that are not the player must equal the difficulty's AI
        // competitor count.
        Assert.Equal(w.Difficulty.AiCompetitors, w.Companies.Count(c => !c.IsPlayer));
        string start = w.Clock.Date.ToString();
        w.RunDays(60);
        Assert.Equal(60, w.Clock.Day);
        Assert.NotEqual(start, w.Clock.Date.ToString());
    }

    [Fact]
    public void NewPlantsStandOffForestWaterAndSea()
    {
        var w = TestWorld.Create();
        // A copy of the cell types taken before any spawning, so that footprints are checked
        // against the terrain as it stood when each plant was placed.
        var before = (byte[])w.Terrain.Types.Clone();
        int placed = w.Industries.Count;
        // Ten rounds over every good give each producer several tries at the current year, so at
        // least one new plant is expected.
        for (int round = 0; round < 10; round++)
            for (int g = 0; g < w.Data.GoodCount; g++) IndustryPlacer.TrySpawnProducer(w, g, w.Clock.Year);
        Assert.True(w.Industries.Count > placed);
        // A sawmill asks for forest, and stands in it.
        Assert.Contains(w.Industries.Skip(placed), i => i.Def.Placement.Needs == PlacementNeed.Forest);
        foreach (var i in w.Industries.Skip(placed))
        {
            // FootprintOrigin turns the plant's cell into the left and bottom corner of its square
            // footprint, and the loops then visit FootprintCells by FootprintCells cells.
            var (left, bottom) = GeneratedMap.FootprintOrigin(i.CellX, i.CellY, i.FootprintCells);
            for (int y = bottom; y < bottom + i.FootprintCells; y++)
                for (int x = left; x < left + i.FootprintCells; x++)
                    Assert.DoesNotContain((CellType)before[w.Terrain.Index(x, y)], i.Def.Placement.Needs == PlacementNeed.Forest
                        ? new[] { CellType.Water, CellType.Sea } : new[] { CellType.Forest, CellType.Water, CellType.Sea });
        }
    }

    [Fact]
    public void SaveAndLoadGiveTheSameWorld()
    {
        var w = TestWorld.Create();
        w.RunDays(3);
        string path = Path.Combine(Directory.CreateTempSubdirectory("re-save-").FullName, "a.resave");
        SaveFile.SaveToFile(w, path, "test", CompressionLevel.Fastest);

        var loaded = SaveFile.LoadFromFile(TestWorld.Data, path);
        Assert.Equal(w.Clock.Date, loaded.Clock.Date);
        // Matching hashes show the whole simulated state survived the round trip, not just the
        // date.
        Assert.Equal(StateHasher.Compute(w), StateHasher.Compute(loaded));
        // Both go on the same way.
        w.RunDays(1);
        loaded.RunDays(1);
        // Advancing both worlds one more day must still give equal hashes, so the loaded world
        // keeps simulating the same way.
        Assert.Equal(w.LastStateHash, loaded.LastStateHash);

        // ReadInfo works on the raw file bytes and must return the player's company name and the
        // world seed.
        var info = SaveFile.ReadInfo(File.ReadAllBytes(path));
        Assert.Equal((w.Player.Name, w.Settings.Seed), (info.CompanyName, info.Seed));

        byte[] damaged = File.ReadAllBytes(path);
        // Inverting the first byte, and separately cutting the last 20 bytes, must each make Load
        // throw, and any exception type passes.
        damaged[0] ^= 0xFF;
        Assert.ThrowsAny<Exception>(() => SaveFile.Load(TestWorld.Data, damaged));
        Assert.ThrowsAny<Exception>(() => SaveFile.Load(TestWorld.Data, File.ReadAllBytes(path)[..^20]));
    }

    [Fact]
    public void ScenarioBuildsItsTownsIndustriesAndRoutes()
    {
        var file = Path.Combine(AppContext.BaseDirectory, "Data", "scenario.json");
        var s = ScenarioLoader.LoadFile(TestWorld.Data, file);
        Assert.Equal(["Alfa", "Beta"], s.World.Towns.Select(t => t.Name));
        Assert.Equal("Miniera Alfa", Assert.Single(s.World.Industries).Name);
        Assert.Equal(123456789, s.World.Player.Cash.Cents);
        Assert.Equal(1910, s.World.Clock.Year);
        // The route is looked up by its id and owner, and its polyline must start and end at the
        // scenario's two points.
        var route = s.Route("alfa-beta", s.World.Player.Id);
        Assert.Equal(new Vec2(2500, 4000), route.Polyline[0]);
        Assert.Equal(new Vec2(8500, 4000), route.Polyline[^1]);

        // A side written in capitals puts the sea on that side, for the map and for the terrain alike.
        var north = ScenarioLoader.Load(TestWorld.Data, File.ReadAllText(file).Replace("\"east\"", "\"North\""));
        Assert.Equal(MapSide.North, north.World.SeaSide);
        Assert.Equal(CellType.Sea, north.World.Terrain.TypeAt(60, 0));
        Assert.NotEqual(CellType.Sea, north.World.Terrain.TypeAt(119, 40));
    }

    [Fact]
    public void CommandsFromUnknownOrMergedCompaniesAreRefused()
    {
        var w = TestWorld.Create();
        var loan = new TakeLoanCommand(new Money(100_00));
        // An id with no company and CompanyId.None both give UnknownCompany, while an existing
        // company flagged Merged gives NotAllowed.
        Assert.Equal(CommandError.UnknownCompany, TestWorld.Run(w, loan, new CompanyId(99)).Error);
        Assert.Equal(CommandError.UnknownCompany, TestWorld.Run(w, loan, CompanyId.None).Error);
        var ai = w.Companies.First(c => !c.IsPlayer);
        ai.Merged = true;
        Assert.Equal(CommandError.NotAllowed, TestWorld.Run(w, loan, ai.Id).Error);
    }
}
