/*
 * Plays rail construction and operation commands through a World from TestWorld.Create on the
 * default data, checking cash, entity states and days of work after each step. The helpers do the
 * searching: BuildCorridor looks for an industry whose first output a town buys and a straight
 * between them whose preview is valid. It then builds both stations and the track, runs days until
 * the track opens and optionally adds a small depot halfway. FlatStretches and SteepPair scan the
 * map on a grid for suitable points, and Preview reads the plan from
 * RailCommandHandlers.PreparePlan so that tests know cost and days in advance. Each test mutates a
 * single world, so every assertion relies on the state left by the commands before it.
 */
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Tests;

/// <summary>The rail jobs played through World on the default data and a generated map.</summary>
public class RailJobTests
{
    [Fact]
    public void TrackIsPaidBuiltByTheCrewsAndOpened()
    {
        // Two 2 km stretches whose plans each need more than one day, so the crew scheduling can
        // be seen day by day.
        var w = TestWorld.Create();
        var stretches = FlatStretches(w, 2000).Take(2).ToList();
        var plans = stretches.Select(c => Preview(w, c)).ToList();
        Assert.All(plans, p => Assert.True(p.Days > 1));

        var cash = w.Player.Cash;
        // Asking for a cost 100 cents above the preview fails with PreviewMismatch, and the cash
        // check after it shows that nothing was charged.
        Assert.Equal(CommandError.PreviewMismatch,
            TestWorld.Run(w, stretches[0] with { ExpectedCostCents = plans[0].TotalCost.Cents + 100 }).Error);
        Assert.Equal(cash, w.Player.Cash);
        // With the exact preview cost, both stretches are accepted and paid for in full at once,
        // before any work is done.
        var built = stretches.Select((c, i) => TestWorld.Run(w, c with { ExpectedCostCents = plans[i].TotalCost.Cents })).ToList();
        Assert.All(built, r => Assert.True(r.Ok, r.Message));
        Assert.Equal(cash - plans[0].TotalCost - plans[1].TotalCost, w.Player.Cash);
        // Created[0] is read as the edge; Created[3] is read further down as the construction
        // project.
        var edges = built.Select(r => w.Network.Edges[r.Created[0]]).ToList();
        Assert.All(edges, e => Assert.Equal(EdgeState.UnderConstruction, e.State));

        // The first tier has one crew: the second site waits for the first, a day of work a day.
        Assert.Equal(1, ConstructionSystem.Crews(w, w.Player));
        // After Days − 1 days the first site is still unfinished, and one more day opens it. The
        // second has not progressed, so it then needs its own full Days.
        w.RunDays(plans[0].Days - 1);
        Assert.Equal(EdgeState.UnderConstruction, edges[0].State);
        w.RunDays(1);
        Assert.Equal(EdgeState.Active, edges[0].State);
        Assert.Equal(EdgeState.UnderConstruction, edges[1].State);
        w.RunDays(plans[1].Days);
        Assert.Equal(EdgeState.Active, edges[1].State);
        Assert.All(built, r => Assert.True(w.Network.Projects[r.Created[3]].Done));
        // The crews' progress over all projects adds up to exactly the planned days, so no day of
        // work is counted twice or lost.
        Assert.Equal(plans[0].Days + plans[1].Days, w.Network.Projects.Sum(p => (int)p.ProgressDays));

        // Refused: too short, off the map, too steep; none of them costs anything.
        cash = w.Player.Cash;
        // A 20 m track from the first stretch's start is too short to be built.
        var a = stretches[0].Polyline[0];
        Assert.Equal(CommandError.InvalidTrack, TestWorld.Run(w, new BuildTrackCommand([a, a + new Vec2(20, 0)])).Error);
        // The line starts at x = −500, outside the map.
        Assert.Equal(CommandError.InvalidTrack, TestWorld.Run(w, new BuildTrackCommand([new Vec2(-500, 100), new Vec2(1500, 100)])).Error);
        var (lo, hi) = SteepPair(w);
        // SteepPair returns points 150 m apart with more than 15 m of height between them, so the
        // grade is above 10%.
        Assert.Equal(CommandError.InvalidTrack, TestWorld.Run(w, new BuildTrackCommand([lo, hi])).Error);
        Assert.Equal(cash, w.Player.Cash);

        // Two curves that want 30 and 10 m of the 20 m between them get 15 and 5 m: the arcs meet, not overlap.
        var arcs = TrackGeometry.FromPolyline([new(-100, 0), new(0, 0), new(0, 20), new(-60, 100)], 30).Pieces.Where(p => p.IsArc).ToList();
        // A precision of 6 decimal places means the first arc ends where the second begins, to
        // within a micrometre.
        Assert.Equal(0, Vec2.Distance(arcs[0].End, arcs[1].Start), 6);
    }

    [Fact]
    public void StationsDepotsAndSignalsAreBuiltAndDemolishedWithARefund()
    {
        var w = TestWorld.Create();
        var costs = w.Data.Construction.Costs;
        var refund = costs.DemolitionRefund;
        // No depot is built here, because a depot is built and measured further down.
        var c = BuildCorridor(w, depot: false);
        var station = w.Network.Stations[c.Mine.Value];
        var edge = w.Network.Edges[c.Edge.Value];
        // The corridor builds stations with 2 platforms, so the cost is the base plus two platform
        // charges.
        Assert.Equal(costs.StationBase + costs.StationPerPlatform * 2, station.BuildCostCents);
        Assert.Equal(station.Node, edge.A);
        Assert.Contains(c.Industry.Id, station.Industries);
        Assert.Contains(c.Town.Id, w.Network.Stations[c.Market.Value].Towns);
        // Another station within twice the area radius is refused.
        Assert.Equal(CommandError.NotAllowed, TestWorld.Run(w, new BuildStationCommand(station.Position + new Vec2(100, 0), 1)).Error);

        // A depot halfway splits the opened track and joins the catchment of the stations in reach.
        var cash = w.Player.Cash;
        // The depot goes exactly at half the edge length, on the track itself.
        var rd = TestWorld.Run(w, new BuildDepotCommand(edge.PointAt(edge.Length / 2), "small"));
        Assert.True(rd.Ok, rd.Message);
        var depot = w.Network.Depots[rd.Created[0]];
        Assert.Equal(cash - new Money(costs.DepotBySize["small"]), w.Player.Cash);
        // The depot's node becomes the B end of the original edge, and with two edges it joins the
        // two halves.
        Assert.Equal(depot.Node, edge.B);
        Assert.Equal(2, w.Network.Nodes[depot.Node.Value].Edges.Count);
        // The depot must appear in the station's Depots exactly when it lies within the catchment,
        // converted from km to metres; the assertion checks both directions.
        Assert.Equal(Vec2.Distance(depot.Position, station.Position) <= w.Data.Construction.Stations.CatchmentKm * 1000, station.Depots.Contains(depot.Id));

        // A signal is paid at its list price and splits the edge in two blocks; removing it refunds nothing.
        var signal = w.Data.Eras.Signals.Where(s => s.From <= w.Clock.Year).MaxBy(s => s.From)!;
        cash = w.Player.Cash;
        Assert.True(TestWorld.Run(w, new PlaceSignalCommand(edge.Id, edge.Length / 2)).Ok);
        Assert.Equal(cash - new Money(signal.Price), w.Player.Cash);
        // One signal splits the edge into two forward blocks; removing it leaves a single block.
        Assert.Equal(2, edge.BlocksForward.Length);
        Assert.True(TestWorld.Run(w, new DemolishCommand(DemolishTarget.Signal, edge.Id.Value)).Ok);
        Assert.Empty(edge.Signals);
        Assert.Single(edge.BlocksForward);
        // Cash is still the post-placement amount, so the removal earned no refund.
        Assert.Equal(cash - new Money(signal.Price), w.Player.Cash);

        // Track, depot and station give back their share of what they cost, once.
        foreach (var (target, id, built) in new[]
                 {
                     (DemolishTarget.Edge, edge.Id.Value, edge.BuildCostCents),
                     (DemolishTarget.Depot, depot.Id.Value, depot.BuildCostCents),
                     (DemolishTarget.Station, station.Id.Value, station.BuildCostCents),
                 })
        {
            cash = w.Player.Cash;
            var r = TestWorld.Run(w, new DemolishCommand(target, id));
            Assert.True(r.Ok, r.Message);
            Assert.Equal(cash + new Money(built) * refund, w.Player.Cash);
            Assert.Equal(CommandError.NotFound, TestWorld.Run(w, new DemolishCommand(target, id)).Error);
        }
        Assert.Equal(EdgeState.Demolished, edge.State);
        // The demolished edge is also unlinked from its A node.
        Assert.DoesNotContain(edge.Id, w.Network.Nodes[edge.A.Value].Edges);
        Assert.False(w.Network.IsAlive(depot));
        Assert.False(w.Network.IsAlive(station));
        Assert.Empty(station.Industries);
    }

    [Fact]
    public void TrackIsRenewedAndUpgraded()
    {
        var w = TestWorld.Create();
        var edge = w.Network.Edges[BuildCorridor(w).Edge.Value];
        var wear = w.Data.Construction.TrackWear;
        // Condition is lowered to 40 so that the renewal has wear to restore.
        edge.Condition = 40;

        var cash = w.Player.Cash;
        var r = TestWorld.Run(w, new RenewTrackCommand(edge.Id));
        Assert.True(r.Ok, r.Message);
        // Renewal costs BuildCostCents × RenewalCostShare, paid up front, and closes the edge; a
        // second request while it is closed is refused.
        Assert.Equal(cash - new Money(edge.BuildCostCents) * wear.RenewalCostShare, w.Player.Cash);
        Assert.Equal(EdgeState.Closed, edge.State);
        Assert.Equal(CommandError.NotAllowed, TestWorld.Run(w, new RenewTrackCommand(edge.Id)).Error);
        // Works last ceil(km × RenewalDaysPerKm) days, plus one more to be sure. For example, 4200
        // m at 2 days per km gives ceil(8.4) + 1 = 10 days.
        w.RunDays((int)Math.Ceiling(edge.Length / 1000 * wear.RenewalDaysPerKm) + 1);
        Assert.Equal(EdgeState.Active, edge.State);
        Assert.Equal(100, edge.Condition, 1);

        // From ordinary to main line, double track: the class difference plus the second track on
        // the whole length is paid, the track closes for the works, then runs faster.
        var k = w.Data.Construction;
        var c90 = w.Data.Eras.TrackClasses.First(t => t.Id == "c90");
        double from = k.SpeedClasses.First(t => t.TrackClass == "c60").CostMultiplier, to = k.SpeedClasses.First(t => t.TrackClass == c90.Id).CostMultiplier;
        // Despite its name, perMeter is the base cost of the whole edge: its length times the base
        // per metre times the difficulty multiplier.
        double perMeter = edge.Length * k.Costs.BasePerMeter * w.Difficulty.ConstructionCostMultiplier;
        // c250 cannot yet be chosen at the game's start, so it is refused with EraLocked.
        Assert.Equal(CommandError.EraLocked, TestWorld.Run(w, new UpgradeTrackCommand(edge.Id, "c250", false, false)).Error);
        cash = w.Player.Cash;
        r = TestWorld.Run(w, new UpgradeTrackCommand(edge.Id, c90.Id, DoubleTrack: true, Electrified: false));
        Assert.True(r.Ok, r.Message);
        // For example, with perMeter 1000, from 1.0, to 1.5 and a double-track multiplier of 1.8,
        // the cost is 0.5 × 1000 + 0.8 × 1000 × 1.5 = 1700 cents.
        Assert.Equal(cash - Money.FromCentsRounded((to - from) * perMeter + (k.Costs.DoubleTrackMultiplier - 1) * perMeter * to), w.Player.Cash);
        Assert.Equal(EdgeState.Closed, edge.State);
        // Upgrade works run at the crews' "natural" metres per day, plus a spare day.
        w.RunDays((int)Math.Ceiling(edge.Length / k.Crews.MetersPerDay["natural"]) + 1);
        Assert.Equal(EdgeState.Active, edge.State);
        Assert.Equal(c90.Index, edge.TrackClass);
        Assert.True(edge.DoubleTrack);
        // The highest speed limit on the edge now equals the speed of the new class.
        Assert.Equal(c90.SpeedKmh, edge.SpeedLimitKmh.Max());
    }

    [Fact]
    public void VehiclesAreBoughtSoldAndComposedIntoATrain()
    {
        var w = TestWorld.Create();
        var c = BuildCorridor(w);
        var depot = c.Depot;
        var loco = w.Data.Vehicles.First(v => v.Kind == VehicleKind.Locomotive && v.EraFrom <= w.Clock.Year);
        var coach = w.Data.Vehicles.First(v => v.Kind == VehicleKind.Coach && v.EraFrom <= w.Clock.Year);

        var cash = w.Player.Cash;
        var rl = TestWorld.Run(w, new BuyVehicleCommand(loco.Id, depot));
        // A count of 3 buys three coaches in one command, one created id each, and all of them are
        // parked in the depot.
        var rc = TestWorld.Run(w, new BuyVehicleCommand(coach.Id, depot, 3));
        Assert.True(rl.Ok && rc.Ok, rl.Message + rc.Message);
        Assert.Equal(cash - new Money(loco.Price) - new Money(coach.Price) * 3, w.Player.Cash);
        Assert.All(rl.Created.Concat(rc.Created), id => Assert.Equal(depot, w.Vehicles[id].Depot));
        // "highspeed_set" is not yet available at the start year, so it is refused with EraLocked.
        Assert.Equal(CommandError.EraLocked, TestWorld.Run(w, new BuyVehicleCommand("highspeed_set", depot)).Error);

        // A loose coach goes back for its resale value.
        var sold = w.Vehicles[rc.Created[2]];
        cash = w.Player.Cash;
        // The resale value is positive and never above the list price; selling credits exactly
        // that amount and marks the vehicle Sold.
        var value = RailCommandHandlers.ResaleValue(w, sold);
        Assert.True(value.Cents > 0 && value.Cents <= coach.Price);
        Assert.True(TestWorld.Run(w, new SellVehicleCommand(sold.Id)).Ok);
        Assert.Equal(cash + value, w.Player.Cash);
        Assert.True(sold.Sold);

        // Coaches alone make no train; with the locomotive they do, standing in the depot.
        var coaches = rc.Created[..2].Select(i => new VehicleId(i)).ToList();
        Assert.Equal(CommandError.InvalidArgument, TestWorld.Run(w, new ComposeTrainCommand(depot, coaches)).Error);
        // Once a vehicle is sold it is no longer found for composition.
        Assert.Equal(CommandError.NotFound, TestWorld.Run(w, new ComposeTrainCommand(depot, [sold.Id, new VehicleId(rl.Created[0])])).Error);
        var rt = TestWorld.Run(w, new ComposeTrainCommand(depot, [new VehicleId(rl.Created[0]), .. coaches]));
        Assert.True(rt.Ok, rt.Message);
        var train = w.Trains[rt.Created[0]];
        Assert.Equal(TrainState.InDepot, train.State);
        Assert.Equal(w.Network.Depots[depot.Value].Node, train.AtNode);
        Assert.Equal(loco.MaxSpeedKmh, train.MaxSpeedKmh);
        // The train's length is the sum of its vehicles' lengths, and its top speed is the
        // locomotive's.
        Assert.Equal(loco.LengthM + coach.LengthM * 2, train.LengthM, 3);
        Assert.All(train.Vehicles, v => Assert.Equal(DepotId.None, w.Vehicles[v.Value].Depot));
        // The vehicles leave the depot's stock when composed, and one that belongs to a train
        // cannot be sold.
        Assert.Equal(CommandError.NotAllowed, TestWorld.Run(w, new SellVehicleCommand(coaches[0])).Error);
    }

    [Fact]
    public void TrainsRunTheirLineCarryFreightAndCommutersAndEarn()
    {
        var w = TestWorld.Create();
        var c = BuildCorridor(w);
        var good = c.Industry.Def.Recipe.Outputs[0].GoodIndex;
        // The wagon must carry the industry's first output, and the coach must take worker
        // passengers, so that both freight and commuter revenue can occur.
        var wagon = w.Data.Vehicles.First(v => v.Kind == VehicleKind.Wagon && v.GoodIndices.Contains(good) && v.EraFrom <= w.Clock.Year);
        var coach = w.Data.Vehicles.First(v => v.Kind == VehicleKind.Coach && v.Class == PaxClass.Worker && v.EraFrom <= w.Clock.Year);
        var loco = w.Data.Vehicles.First(v => v.Kind == VehicleKind.Locomotive && v.EraFrom <= w.Clock.Year);
        var vehicles = new[] { (loco, 1), (wagon, 3), (coach, 2) }
            .SelectMany(x => TestWorld.Run(w, new BuyVehicleCommand(x.Item1.Id, c.Depot, x.Item2)).Created)
            .Select(i => new VehicleId(i)).ToList();
        var train = w.Trains[TestWorld.Run(w, new ComposeTrainCommand(c.Depot, vehicles)).Created[0]];

        // The money total and the start day are recorded to check later that no money was created
        // and that the industry was served.
        var money = w.MoneyBalanceSum();
        var start = w.Clock.Day;
        var rl = TestWorld.Run(w, new CreateLineCommand("Linea", "#c03030", [new LineStop(c.Mine), new LineStop(c.Market)]));
        Assert.True(rl.Ok, rl.Message);
        var line = new LineId(rl.Created[0]);
        Assert.True(TestWorld.Run(w, new AssignTrainCommand(train.Id, line)).Ok);
        // Past a month start, when commuters are matched to the lines.
        var visited = new HashSet<NodeId>();
        // Each tick is checked for the Loading state, and the node where loading happens is
        // recorded, to prove that both stations were served.
        for (int tick = 0; tick < 45 * w.Calendar.TicksPerDay; tick++)
        {
            w.Tick();
            if (train.State == TrainState.Loading) visited.Add(train.AtNode);
        }
        Assert.Contains(w.Network.Stations[c.Mine.Value].Node, visited);
        Assert.Contains(w.Network.Stations[c.Market.Value].Node, visited);
        Assert.True(w.Player.YearEntries[(int)LedgerEntry.FreightRevenue] > 0);
        Assert.True(w.Player.YearEntries[(int)LedgerEntry.PassengerRevenue] > 0);
        Assert.True(train.RevenueThisYear > 0);
        Assert.True(c.Industry.LastServedDay > start);
        // Nothing is made or lost on the way: the money and goods books still close.
        Assert.Equal(money, w.MoneyBalanceSum());
        Assert.All(Enumerable.Range(0, w.Data.GoodCount), g => Assert.Equal(w.Goods.ExpectedStock(g), w.TotalStock(g)));
        // At least one commute by rail, from the market town to the mine station, must have been
        // matched to the line.
        Assert.Contains(w.Commutes, k => !k.Walking && k.WorkStation == c.Mine && k.HomeStation == c.Market);

        // Edited to start at the town without loading there, then sent to the depot, where it stays.
        Assert.True(TestWorld.Run(w, new EditLineCommand(line, [new LineStop(c.Market, Load: false), new LineStop(c.Mine)], "Ritorno")).Ok);
        Assert.Equal(("Ritorno", c.Market, false), (w.Lines[line.Value].Name, w.Lines[line.Value].Stops[0].Station, w.Lines[line.Value].Stops[0].Load));
        Assert.True(TestWorld.Run(w, new SendToDepotCommand(train.Id, c.Depot)).Ok);
        // Sending the train to a depot takes it off its line.
        Assert.Equal(LineId.None, train.Line);
        w.RunDays(3);
        Assert.Equal(TrainState.InDepot, train.State);
        Assert.Equal(w.Network.Depots[c.Depot.Value].Node, train.AtNode);
        var odometer = train.Odometer;
        w.RunDays(2);
        // An unchanged odometer over two more days shows that the train stays in the depot.
        Assert.Equal(odometer, train.Odometer);
        // Back on its line it leaves the depot again.
        Assert.True(TestWorld.Run(w, new AssignTrainCommand(train.Id, line)).Ok);
        w.RunDays(1);
        Assert.True(train.Odometer > odometer);
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>
    /// Stations by an industry whose output a town buys and by that town, the opened track between
    /// them and, unless asked not to, a small depot halfway.
    /// </summary>
    internal sealed record Corridor(Industry Industry, Town Town, StationId Mine, StationId Market, EdgeId Edge, DepotId Depot);

    internal static Corridor BuildCorridor(World w, bool depot = true)
    {
        // Only open industries with a level above zero qualify, and only if their first output
        // good names a town buyer.
        foreach (var ind in w.Industries.Where(i => !i.Closed && i.Level > 0 && w.Data.Goods[i.Def.Recipe.Outputs[0].GoodIndex].Town is not null))
            foreach (var town in w.Towns)
            {
                double d = Vec2.Distance(ind.Position, town.Position);
                // Towns closer than 3 km or farther than 9 km are skipped.
                if (d < 3000 || d > 9000) continue;
                // u is the unit vector from the industry toward the town, scaled by 1/d.
                var u = (town.Position - ind.Position) * (1 / d);
                for (double k = 400; k <= 1200; k += 100)
                    for (double j = 200; j <= 1200; j += 100)
                    {
                        // a moves 400 to 1200 m from the industry toward the town. b stops short
                        // of the town centre by the town's radius in metres plus 200 to 1200 m, in
                        // 100 m steps. The first pair that is buildable at both ends and has a
                        // valid preview is used.
                        Vec2 a = ind.Position + u * k, b = town.Position - u * (town.RadiusCells * w.Terrain.CellSizeM + j);
                        if (!Free(w, a) || !Free(w, b) || !Preview(w, new BuildTrackCommand([a, b])).Valid) continue;
                        var mine = new StationId(TestWorld.Run(w, new BuildStationCommand(a, 2)).Created[0]);
                        var market = new StationId(TestWorld.Run(w, new BuildStationCommand(b, 2)).Created[0]);
                        var track = TestWorld.Run(w, new BuildTrackCommand([a, b]));
                        Assert.True(track.Ok, track.Message);
                        var edge = w.Network.Edges[track.Created[0]];
                        while (edge.State != EdgeState.Active) w.RunDays(1);
                        if (!depot) return new Corridor(ind, town, mine, market, edge.Id, DepotId.None);
                        var rd = TestWorld.Run(w, new BuildDepotCommand(edge.PointAt(edge.Length / 2), "small"));
                        Assert.True(rd.Ok, rd.Message);
                        return new Corridor(ind, town, mine, market, edge.Id, new DepotId(rd.Created[0]));
                    }
            }
        // Raised only when no industry–town pair yields a buildable corridor on this map.
        throw new InvalidOperationException("Nessun tracciato tra un'industria e una città");
    }

    /// <summary>
    /// Returns only the TrackPlan from PreparePlan for the player, with no command run.
    /// </summary>
    static TrackPlan Preview(World w, BuildTrackCommand c) => RailCommandHandlers.PreparePlan(w, w.Player, c).Plan;

    /// <summary>
    /// A point must lie strictly inside the map and on a plain, field, hill or forest cell.
    /// </summary>
    static bool Free(World w, Vec2 p) =>
        p.X > 0 && p.Y > 0 && p.X < w.Terrain.WidthM && p.Y < w.Terrain.HeightM
        && w.Sampler.TypeAt(p) is CellType.Plain or CellType.Field or CellType.Hill or CellType.Forest;

    /// <summary>Gently bent polylines of about the given length, with valid previews and no bridge or tunnel, at least 1 km apart.</summary>
    static IEnumerable<BuildTrackCommand> FlatStretches(World w, double lengthM)
    {
        // Rows are 1 km apart and columns 500 m apart, with a 1 km margin. The midpoint is set 100
        // m aside so the line bends, and the break after the first hit gives at most one stretch
        // per row.
        for (double y = 1000; y < w.Terrain.HeightM - 1000; y += 1000)
            for (double x = 1000; x < w.Terrain.WidthM - lengthM - 1000; x += 500)
            {
                Vec2 a = new(x, y), b = new(x + lengthM, y);
                if (!Free(w, a) || !Free(w, b)) continue;
                var c = new BuildTrackCommand([a, new Vec2(x + lengthM / 2, y + 100), b]);
                var plan = Preview(w, c);
                if (!plan.Valid || plan.Works.Any(k => k.Kind is WorkKind.Bridge or WorkKind.Tunnel)) continue;
                yield return c;
                break;
            }
    }

    /// <summary>Two free points 150 m apart whose height differs by more than 10%.</summary>
    static (Vec2 Low, Vec2 High) SteepPair(World w)
    {
        // Scans a 100 m grid with a 500 m margin for a 150 m pair rising more than 15 m, and
        // throws if the map has none.
        for (double y = 500; y < w.Terrain.HeightM - 500; y += 100)
            for (double x = 500; x < w.Terrain.WidthM - 650; x += 100)
            {
                Vec2 a = new(x, y), b = new(x + 150, y);
                if (Free(w, a) && Free(w, b) && Math.Abs(w.Sampler.HeightAt(a) - w.Sampler.HeightAt(b)) > 15) return (a, b);
            }
        throw new InvalidOperationException("Nessun pendio");
    }
}
