/*
 * Tests the computer-run companies by building seeded worlds, advancing simulated days or years,
 * then inspecting AI planning state, network ownership and company ledgers. One test checks that
 * projects in the Running stage have trains on their line that earn money. Another raises every
 * personality's ROI threshold in an in-memory copy of the data, so no project starts. The third
 * launches a takeover bid against an AI company and checks the board's defence the following day.
 */
using System.Text.Json.Nodes;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Core.Simulation.Ai;

namespace RailEnterprise.Tests;

public class AiTests
{
    /// <summary>
    /// Seed 1 fixes the generated world, so the AI projects checked below come out the same on
    /// every run.
    /// </summary>
    private static World NewGame(GameData data) => WorldFactory.Create(data, new NewGameSettings { Seed = 1 });

    [Fact]
    public void AiCompanyBuildsALineThatRunsTrainsAndEarns()
    {
        var w = NewGame(TestWorld.Data);
        w.RunYears(2);
        var running = w.AiStates.SelectMany(s => s.Projects.Select(p => (s, p)))
            .Where(x => x.p.Stage == AiProjectStage.Running).ToList();
        Assert.NotEmpty(running);
        foreach (var (s, p) in running)
        {
            Assert.True(p.Line.IsValid);
            Assert.NotEmpty(p.Trains);
            Assert.All(p.Trains, t => Assert.Equal(p.Line, w.Trains[t.Value].Line));
            // A train's earnings may sit in either this year's or last year's total, so both are
            // summed before requiring a positive sum.
            Assert.True(p.Trains.Sum(t => w.Trains[t.Value].RevenueThisYear + w.Trains[t.Value].RevenueLastYear) > 0);
            Assert.True(w.Company(s.Company).LastYearEntries[(int)LedgerEntry.FreightRevenue] > 0);
            // Every command went through the processor and the counts follow its results.
            Assert.True(s.Issued > 0 && s.RejectedShare <= w.Data.Ai.Planning.MaxRejectedShare);
        }
    }

    [Fact]
    public void ProjectUnderTheThresholdIsNotStarted()
    {
        var files = MemoryDataSource.Snapshot(DirectoryDataSource.FindDefault());
        var ai = JsonNode.Parse(files["ai.json"])!;
        // With roiThreshold at 100.0 for every personality, no candidate line clears the bar.
        // Within 90 days no AI project, station or track edge may exist, and only the player can
        // own network items.
        foreach (var p in ai["personalities"]!.AsArray()) p!["roiThreshold"] = 100.0;
        files["ai.json"] = ai.ToJsonString();
        // The same game as above, where the AI starts a line on its first planning day.
        var w = NewGame(GameData.Load(new MemoryDataSource(files)));
        w.RunDays(90);
        Assert.All(w.AiStates, s => Assert.Empty(s.Projects));
        Assert.DoesNotContain(w.Network.Stations, st => !w.Company(st.Owner).IsPlayer);
        Assert.DoesNotContain(w.Network.Edges, e => !w.Company(e.Owner).IsPlayer);
    }

    [Fact]
    public void BidForAnAiCompanyGetsItsAnswer()
    {
        var w = TestWorld.Create();
        var player = w.Player;
        // The tier is set to the number of entries in the tier list, which puts the player in the
        // last tier, so the bid is not refused as tier-locked.
        player.Tier = w.Data.Tiers.Tiers.Count;
        // Amounts are in cents, so this grants 1 000 000 000.00 from outside the game to both the
        // bidder and the later white knight.
        w.Money.Transfer(Account.External, Account.Of(player.Id), new Money(1_000_000_000_00), LedgerEntry.Other);
        var target = w.Companies.First(c => !c.IsPlayer);
        var knight = w.Companies.Last(c => !c.IsPlayer);
        w.Money.Transfer(Account.External, Account.Of(knight.Id), new Money(1_000_000_000_00), LedgerEntry.Other);

        // A premium under what the founder takes, over what a holder takes: the board calls in
        // the rich competitor as white knight, which does not then sell to the bidder.
        var price = new Money((long)Math.Ceiling(target.SharePrice * 1.2));
        var r = TestWorld.Run(w, new LaunchBidCommand(target.Id, price, 0.6));
        Assert.True(r.Ok, r.Message);
        var bid = w.Bids.Single(b => b.Id.Value == r.Created[0]);
        w.RunDays(1);
        Assert.Contains(bid.Id.Value, w.AiStates.Single(s => s.Company == target.Id).Responded);
        // Defenses is a bit mask, so this expects the WhiteKnight bit and nothing else, with the
        // last non-player company as the knight.
        Assert.Equal((1 << (int)BidDefense.WhiteKnight, knight.Id), (bid.Defenses, bid.Knight));
        w.RunDays(5);
        Assert.DoesNotContain(knight.Id, bid.Accepted);
    }
}
