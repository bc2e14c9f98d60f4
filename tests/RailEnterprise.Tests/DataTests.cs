/*
 * Checks game data loading against an in-memory copy of the default data files, so a test can edit
 * one file's text before calling GameData.Load. It confirms the copy gives the same hash as the
 * default data. It also checks that a syntax error, an unknown property or an unknown good
 * reference throws DataValidationException with an error naming the file involved.
 */
using RailEnterprise.Core.Data;

namespace RailEnterprise.Tests;

public class DataTests
{
    private static Dictionary<string, string> DefaultFiles() => MemoryDataSource.Snapshot(DirectoryDataSource.FindDefault());

    [Fact]
    public void DefaultDataLoadsWithAStableHash()
    {
        Assert.Equal(TestWorld.Data.Hash, GameData.Load(new MemoryDataSource(DefaultFiles())).Hash);
    }

    [Fact]
    public void AMalformedFileIsNamedInTheError()
    {
        var files = DefaultFiles();
        // The JSON object is cut off after its first property, so the file fails to parse.
        files["tiers.json"] = "{ \"version\": 1, ";
        var ex = Assert.Throws<DataValidationException>(() => GameData.Load(new MemoryDataSource(files)));
        Assert.Contains(ex.Errors, e => e.Contains("tiers.json"));

        // The second check takes a new snapshot rather than reusing the edited dictionary, so
        // tiers.json is back to its default text.
        files = DefaultFiles();
        // An unrecognised "ignoto" property is added beside the version, so unknown fields must be
        // rejected rather than skipped.
        files["goods.json"] = files["goods.json"].Replace("\"version\": 1", "\"version\": 1, \"ignoto\": 2");
        ex = Assert.Throws<DataValidationException>(() => GameData.Load(new MemoryDataSource(files)));
        Assert.Contains(ex.Errors, e => e.Contains("goods.json"));
    }

    [Fact]
    public void ABrokenCrossReferenceIsReported()
    {
        var files = DefaultFiles();
        files["industries.json"] = files["industries.json"].Replace("\"good\": \"coal\"", "\"good\": \"carbone_ignoto\"");
        var ex = Assert.Throws<DataValidationException>(() => GameData.Load(new MemoryDataSource(files)));
        Assert.Contains(ex.Errors, e => e.Contains("industries.json") && e.Contains("carbone_ignoto"));
    }
}
