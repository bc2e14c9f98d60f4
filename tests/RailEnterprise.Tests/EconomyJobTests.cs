using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Tests;

/// <summary>Economy commands and the month's finance, driven through World as the server drives them.</summary>
public class EconomyJobTests
{
    [Fact]
    public void ReserveCoversALineWhileAServiceBookedByHandRuns()
    {
        var w = TestWorld.Create(seed: 3);
        // A station by a hub with the depot in its catchment, and a line from there.
        var hub = w.Hubs[0].Position;
        var s1 = new StationId(Ok(w, new BuildStationCommand(FreeLand(w, q => Vec2.Distance(q, hub) < 1800), 1))[0]);
        var near = w.Network.Stations[s1.Value].Position;
        var depot = new DepotId(Ok(w, new BuildDepotCommand(FreeLand(w, q => Vec2.Distance(q, near) < 1800), "small"))[0]);
        var s2 = new StationId(Ok(w, new BuildStationCommand(FreeLand(w), 1))[0]);
        var line = new LineId(Ok(w, new CreateLineCommand("L", "#ffffff", [new LineStop(s1), new LineStop(s2)]))[0]);
        var (a, b) = (Train(w, depot), Train(w, depot));

        // Policy at every scope; inherit only below the company.
        Ok(w, new SetMaintenancePolicyCommand(MaintenanceScope.Company, 0, "thorough"));
        Assert.Equal(MaintenancePolicy.Thorough, w.Player.MaintenancePolicy);
        Ok(w, new SetMaintenancePolicyCommand(MaintenanceScope.Train, a.Id.Value, "economy"));
        Assert.Equal(MaintenancePolicy.Economy, a.Policy);
        Ok(w, new SetMaintenancePolicyCommand(MaintenanceScope.Line, line.Value, "inherit"));
        Assert.Equal(CommandError.InvalidArgument, Run(w, new SetMaintenancePolicyCommand(MaintenanceScope.Company, 0, "inherit")));
        Assert.Equal(CommandError.InvalidArgument, Run(w, new SetMaintenancePolicyCommand(MaintenanceScope.Train, a.Id.Value, "cheap")));

        // A train on a line that becomes a reserve leaves the line.
        Ok(w, new AssignTrainCommand(b.Id, line));
        Ok(w, new SetReserveCommand(b.Id, true));
        Assert.True(b.Reserve);
        Assert.False(b.Line.IsValid);

        // A service booked by hand takes the train into the workshop of the depot; a job of five
        // days or more has the reserve take over the line.
        Assert.Equal(CommandError.InvalidArgument, Run(w, new ScheduleServiceCommand(a.Id, "repair_major")));
        Ok(w, new AssignTrainCommand(a.Id, line));
        Assert.Equal([depot.Value], Ok(w, new ScheduleServiceCommand(a.Id, "service")));
        w.RunDays(2);
        Assert.True(a.InWorkshop);
        Assert.Equal(CommandError.NotAllowed, Run(w, new ScheduleServiceCommand(a.Id, "inspection")));
        Assert.Equal((a.Id, line), (b.Covering, b.Line));
        Assert.Equal(CommandError.NotAllowed, Run(w, new SetReserveCommand(b.Id, true)));
        w.RunDays(30);
        Assert.False(a.InWorkshop);
        var done = Assert.Single(a.History);
        Assert.Equal("service", w.Data.Maintenance.Interventions[done.Intervention].Id);
        // Priced on the train's vehicles at the train's own (economy) policy.
        double share = w.Data.Maintenance.Interventions[done.Intervention].CostShare * w.Data.Maintenance.Policy(MaintenancePolicy.Economy).CostFactor;
        Assert.Equal(a.Vehicles.Sum(v => w.Vehicles[v.Value].Def.Price) * share, done.CostCents, 0.5);
        Assert.Equal((TrainId.None, LineId.None), (b.Covering, b.Line));
        Ok(w, new SetReserveCommand(b.Id, false));
        Assert.False(b.Reserve);

        // The depot's parts target, within 0..max, is filled from the hub through the station.
        Ok(w, new OrderPartsCommand(depot, 120));
        Assert.Equal(120, w.Network.Depots[depot.Value].PartsTarget);
        w.RunDays(1);
        Assert.Equal(120, w.Network.Depots[depot.Value].SpareParts);
        Assert.Equal(CommandError.InvalidArgument, Run(w, new OrderPartsCommand(depot, w.Data.Maintenance.Depots.MaxSpareParts + 1)));
        Assert.Equal(CommandError.NotFound, Run(w, new OrderPartsCommand(depot, 10), w.Companies[1].Id));
    }

    [Fact]
    public void OfferedAgreementsPayTheirFeeAndBreakWithAPenalty()
    {
        // A line from a town to an industry beyond walking reach: its rail commuters bring an offer.
        var w = TestWorld.Create(seed: 2);
        var c = RailJobTests.BuildCorridor(w);
        var coach = w.Data.Vehicles.First(v => v.Kind == VehicleKind.Coach && v.Class == PaxClass.Worker && v.EraFrom <= w.Clock.Year);
        var loco = w.Data.Vehicles.First(v => v.Kind == VehicleKind.Locomotive && v.EraFrom <= w.Clock.Year);
        var vehicles = new[] { (loco, 1), (coach, 2) }
            .SelectMany(x => Ok(w, new BuyVehicleCommand(x.Item1.Id, c.Depot, x.Item2))).Select(i => new VehicleId(i)).ToList();
        var train = w.Trains[Ok(w, new ComposeTrainCommand(c.Depot, vehicles))[0]];
        var line = new LineId(Ok(w, new CreateLineCommand("L", "#ffffff", [new LineStop(c.Market), new LineStop(c.Mine)]))[0]);
        Ok(w, new AssignTrainCommand(train.Id, line));
        CommuteAgreement NextOffer()
        {
            for (int day = 0; day < 360; day++)
            {
                w.RunDays(1);
                if (w.Agreements.FirstOrDefault(a => a.Carrier == w.Player.Id && a.State == AgreementState.Proposed) is { } a) return a;
            }
            throw new InvalidOperationException("no offer");
        }

        // A refused offer stays closed; once its cooldown is over the industry offers again.
        var refused = NextOffer();
        Assert.Equal(c.Industry.Id, refused.Industry);
        Assert.Equal(CommandError.NotFound, Run(w, new AcceptAgreementCommand(refused.Id), w.Companies[1].Id));
        Ok(w, new RejectAgreementCommand(refused.Id));
        Assert.Equal(CommandError.NotAllowed, Run(w, new AcceptAgreementCommand(refused.Id)));
        var offer = NextOffer();
        Assert.DoesNotContain(refused, w.Agreements);
        Ok(w, new AcceptAgreementCommand(offer.Id));
        Assert.Equal(AgreementState.Active, offer.State);
        Assert.Equal(offer.StartDay + 24 * 30, offer.EndDay);

        // The month's fee comes from the industry; seats no longer filled break the agreement.
        long fees = w.Player.YearEntries[(int)LedgerEntry.Contracts];
        w.RunDays(30);
        Assert.Equal(fees + offer.MonthlyFee.Cents, w.Player.YearEntries[(int)LedgerEntry.Contracts]);
        Ok(w, new SendToDepotCommand(train.Id, c.Depot));
        long penalties = 0;
        for (int day = 0; day < 90 && offer.State == AgreementState.Active; day++)
        {
            penalties = w.Player.YearEntries[(int)LedgerEntry.Penalties];
            w.RunDays(1);
        }
        Assert.Equal(AgreementState.Broken, offer.State);
        Assert.Equal(penalties - 3 * offer.MonthlyFee.Cents, w.Player.YearEntries[(int)LedgerEntry.Penalties]);
    }

    [Fact]
    public void LoansStayWithinTheCreditLimitAndArePaidBack()
    {
        var w = TestWorld.Create(seed: 7);
        var p = w.Player;
        long cash = p.Cash.Cents;
        // Credit limit at tier 1 = base credit (300 000 lire); rate = base 5 % + BBB spread 2 %.
        Ok(w, new TakeLoanCommand(new Money(200_000_00)));
        var loan = Assert.Single(p.Loans);
        Assert.Equal(0.07, loan.AnnualRate, 9);
        Assert.Equal(120, loan.MonthsLeft);
        Assert.Equal(cash + 200_000_00, p.Cash.Cents);
        Assert.Equal(CommandError.CreditLimit, Run(w, new TakeLoanCommand(new Money(100_000_01))));
        Assert.Equal(CommandError.InvalidArgument, Run(w, new TakeLoanCommand(Money.Zero)));
        Ok(w, new TakeLoanCommand(new Money(100_000_00)));
        Assert.Equal(300_000_00, p.Debt.Cents);
        var second = p.Loans[1];

        // The month's instalment: interest on what is owed plus a share of the principal.
        w.RunDays(30);
        Assert.Equal(-(1_166_67 + 583_33), p.YearEntries[(int)LedgerEntry.Interest]);
        Assert.Equal(119, loan.MonthsLeft);
        Assert.InRange(loan.Remaining.Cents, 197_000_00, 199_999_99);

        Ok(w, new RepayLoanCommand(loan.Id, new Money(50_000_00)));
        long left = second.Remaining.Cents;
        long before = p.Cash.Cents;
        Ok(w, new RepayLoanCommand(second.Id, new Money(500_000_00)));
        Assert.Equal(before - left, p.Cash.Cents);
        Assert.Equal(loan, Assert.Single(p.Loans));
        Assert.Equal(CommandError.NotFound, Run(w, new RepayLoanCommand(second.Id, new Money(1))));
    }

    [Fact]
    public void OwnedIndustriesTakeBudgetPartsOverhaulAndUpgrade()
    {
        var w = TestWorld.Create(seed: 2);
        var p = w.Player;
        // Plants within the trucks' reach of a hub get their machinery without rail.
        var reach = w.Data.Balance.LocalTransport.RadiusKm * 1000;
        var near = w.Industries.Where(i => i.Level is > 0 and < 5 && w.Hubs.Any(h => Vec2.Distance(h.Position, i.Position) <= reach)).ToList();
        var (a, b) = (near[0], near[1]);

        // Tier 1 may not buy; tier 2 may, at no less than the valuation (it moves daily).
        var locked = TestWorld.Run(w, new BuyIndustryCommand(a.Id, p.Cash));
        Assert.Equal(CommandError.TierLocked, locked.Error);
        Assert.Contains(UnlockedBy(w, u => u.BuyIndustry), locked.Message);
        Assert.Equal(CommandError.NotAllowed, Run(w, new SetIndustryPolicyCommand(a.Id, IndustryBudget.High)));
        p.Tier = 2;
        var price = IndustryMath.Valuation(w, a);
        Assert.Equal(CommandError.InvalidArgument, Run(w, new BuyIndustryCommand(a.Id, price - new Money(1))));
        long cash = p.Cash.Cents;
        Assert.Equal([a.Id.Value], Ok(w, new BuyIndustryCommand(a.Id, price)));
        Assert.Equal((p.Id, cash - price.Cents), (a.Owner, p.Cash.Cents));
        Assert.Equal(CommandError.NotAllowed, Run(w, new BuyIndustryCommand(a.Id, price)));
        var bought = IndustryMath.Valuation(w, b);
        Ok(w, new BuyIndustryCommand(b.Id, bought));
        Assert.Equal(CommandError.NotAllowed, Run(w, new OverhaulIndustryCommand(a.Id), w.Companies[1].Id));

        Ok(w, new SetIndustryPolicyCommand(a.Id, IndustryBudget.High));
        Assert.Equal(IndustryBudget.High, a.Budget);
        Assert.Equal(CommandError.InvalidArgument, Run(w, new SetIndustryPolicyCommand(a.Id, (IndustryBudget)3)));
        Ok(w, new OrderPartsCommand(DepotId.None, 20) { Industry = a.Id });
        Assert.Equal(20, a.PartsOrdered);
        Assert.Equal(CommandError.InvalidArgument, Run(w, new OrderPartsCommand(DepotId.None, 31) { Industry = a.Id }));

        // Work waits for its machinery, then stops the plant; the owner pays the upgrade when it starts.
        Ok(w, new OverhaulIndustryCommand(a.Id));
        Assert.Equal(CommandError.NotAllowed, Run(w, new UpgradeIndustryCommand(a.Id)));
        Ok(w, new UpgradeIndustryCommand(b.Id));
        int level = b.Level;
        var upgrade = IndustryMaintenanceSystem.UpgradeCost(b);
        w.RunDays(20);
        Assert.Equal((IndustryStop.Overhaul, IndustryStop.Upgrade), (a.StopKind, b.StopKind));
        Assert.Equal(-(price + bought + upgrade).Cents, p.YearEntries[(int)LedgerEntry.IndustryPurchase]);
        w.RunDays(70);
        Assert.Equal((IndustryStop.None, level + 1), (b.StopKind, b.Level));
        Assert.Equal(100, a.Condition);
        // The parts order, once delivered from the hub, is closed at the month's end.
        Assert.Equal(0, a.PartsOrdered);
        // Each month the owner takes the plants' cash above their reserve or makes up the shortfall.
        long reserve = w.Data.Balance.IndustryMaintenance.OwnerCashReserve;
        Assert.Equal((reserve, reserve), (a.Cash.Cents, b.Cash.Cents));
        Assert.NotEqual(0, p.YearEntries[(int)LedgerEntry.Industries]);
    }

    [Fact]
    public void SharesDividendsBidsAndDefencesLeadToAMerger()
    {
        var w = TestWorld.Create(seed: 4);
        var (p, ai, rival) = (w.Player, w.Companies[1], w.Companies[2]);
        long n = w.Data.Balance.StockMarket.Shares / 100;   // 1 % of a company

        // Listing unlocks at tier 3; the float is capped.
        var locked = TestWorld.Run(w, new IpoCommand(0.3));
        Assert.Equal(CommandError.TierLocked, locked.Error);
        Assert.Contains(UnlockedBy(w, u => u.Ipo), locked.Message);
        p.Tier = 3;
        long cash = p.Cash.Cents;
        Ok(w, new IpoCommand(0.3));
        Assert.Equal((70 * n, 30 * n, true), (p.Shares.Founder, p.Shares.Public, p.Listed));
        Assert.True(p.Cash.Cents > cash);
        Assert.Equal(CommandError.Limit, Run(w, new IpoCommand(0.5)));
        // Buying one's own shares takes them back from the market to the founder.
        Ok(w, new BuySharesCommand(p.Id, n, Money.Zero));
        Assert.Equal((71 * n, 29 * n), (p.Shares.Founder, p.Shares.Public));

        // Shares of others: an order is capped at 5 % of the company.
        Assert.Equal(CommandError.Limit, Run(w, new BuySharesCommand(ai.Id, 5 * n + 1, Money.Zero)));
        Ok(w, new BuySharesCommand(ai.Id, 5 * n, Money.Zero));
        Ok(w, new SellSharesCommand(ai.Id, n, Money.Zero));
        Assert.Equal((4 * n, 36 * n), (ai.Shares.Of(p.Id), ai.Shares.Public));
        Assert.Equal(CommandError.InvalidArgument, Run(w, new SellSharesCommand(ai.Id, 4 * n + 1, Money.Zero)));

        // A dividend reaches each holding company for its shares.
        cash = p.Cash.Cents;
        Ok(w, new PayDividendCommand(new Money(1)), ai.Id);
        Assert.Equal(cash + 4 * n, p.Cash.Cents);
        Assert.Equal(CommandError.InsufficientFunds, Run(w, new PayDividendCommand(new Money(1_000_00)), ai.Id));

        // Hostile bids unlock at tier 5, at a premium between 10 and 50 %.
        var offer = Money.FromCentsRounded(ai.SharePrice * 1.4);
        locked = TestWorld.Run(w, new LaunchBidCommand(ai.Id, offer, 0.6));
        Assert.Equal(CommandError.TierLocked, locked.Error);
        Assert.Contains(UnlockedBy(w, u => u.HostileTakeover), locked.Message);
        p.Tier = 5;
        Assert.Equal(CommandError.Limit, Run(w, new LaunchBidCommand(ai.Id, Money.FromCentsRounded(ai.SharePrice * 1.6), 0.6)));
        Ok(w, new LaunchBidCommand(ai.Id, offer, 0.6));
        Ok(w, new LaunchBidCommand(rival.Id, Money.FromCentsRounded(rival.SharePrice * 1.2), 0.6));
        var (bid, bid2) = (w.Bids[0], w.Bids[1]);
        // The targets defend: an extra dividend pays out a share of cash; a buyback takes the
        // float off the market, and the founder's block alone then costs more than the bidder has.
        long aiCash = ai.Cash.Cents;
        Ok(w, new RespondBidCommand(bid.Id, false) { Defense = BidDefense.ExtraDividend }, ai.Id);
        Assert.Equal(aiCash * 8 / 10, ai.Cash.Cents);
        Ok(w, new RespondBidCommand(bid2.Id, false) { Defense = BidDefense.Buyback }, rival.Id);
        Assert.Equal(0, rival.Shares.Public);
        Assert.Equal(CommandError.NotAllowed, Run(w, new RespondBidCommand(bid.Id, true)));
        w.RunDays(1);
        Assert.Equal((BidState.Succeeded, BidState.Failed), (bid.State, bid2.State));
        Assert.Equal(p.Id, ai.ControlledBy);

        // A subsidiary merges after a year of control; its cash and assets pass to the parent.
        Assert.Equal(CommandError.InsufficientStock, Run(w, new MergeCompanyCommand(ai.Id)));
        w.RunDays(360);
        Ok(w, new TakeLoanCommand(new Money(200_000_00)));   // to buy out the minorities
        cash = p.Cash.Cents;
        aiCash = ai.Cash.Cents;
        double minorities = ai.Shares.Public * ai.SharePrice;
        Ok(w, new MergeCompanyCommand(ai.Id));
        Assert.True(ai.Merged);
        Assert.Equal(cash + aiCash - (long)Math.Round(minorities), p.Cash.Cents);
        Assert.Equal(CommandError.NotFound, Run(w, new BuySharesCommand(ai.Id, 1, Money.Zero)));
    }

    [Fact]
    public void TheMonthChargesRunningCostsRatesTheCompanyAndRaisesItsTier()
    {
        var w = WithDifficulty(d => d with { InitialCapital = 800_000_00 });
        var p = w.Player;
        var depot = new DepotId(Ok(w, new BuildDepotCommand(FreeLand(w), "small"))[0]);
        var train = Train(w, depot);
        // Two towns over 5 000 inhabitants joined by a line a train serves.
        var stops = w.Towns.Take(2).Select(t => new LineStop(new StationId(
            Ok(w, new BuildStationCommand(FreeLand(w, q => w.TownEdgeDistanceKm(t, q) < 1.5), 1))[0]))).ToList();
        Ok(w, new AssignTrainCommand(train.Id, new LineId(Ok(w, new CreateLineCommand("L", "#ffffff", stops))[0])));

        // A day's running costs: vehicles, platforms and the depot, a year's worth over 360 days.
        long costs = p.YearEntries[(int)LedgerEntry.RunningCosts];
        w.RunDays(1);
        var sp = w.Data.Construction.Stations;
        double perYear = w.Vehicles.Sum(v => v.Def.RunningCostPerYear) + 2 * sp.UpkeepPerPlatformPerYear + sp.DepotUpkeepPerYear["small"];
        Assert.Equal(-perYear / 360, p.YearEntries[(int)LedgerEntry.RunningCosts] - costs, 1.0);

        // At the month's close: no revenue and no debt rate A, which with the net worth and the
        // towns is enough for tier 2.
        Assert.Equal((CreditRating.BBB, 1), (p.Rating, p.Tier));
        w.RunDays(30);
        Assert.Equal((CreditRating.A, 2), (p.Rating, p.Tier));
        Assert.Contains(p.Milestones, m => m.Text.Contains(w.Data.Tiers.Tiers[1].NameIt));
        // The closed month's operating result is kept in the profit ring.
        Assert.Equal(p.YearEntries[(int)LedgerEntry.RunningCosts], p.ProfitRing[0] + p.MonthEntries[(int)LedgerEntry.RunningCosts]);
        // Tier 2 lends 1.5 times the base credit, and the A rating lowers the rate to 5 + 1 %.
        Ok(w, new TakeLoanCommand(p.BaseCredit * 1.5));
        Assert.Equal(0.06, Assert.Single(p.Loans).AnnualRate, 9);

        // On the year's first day the rating reads the year just closed, not the one before it.
        p.LastYearEntries[(int)LedgerEntry.FreightRevenue] = 1;
        p.LastYearEntries[(int)LedgerEntry.RunningCosts] = -1_000_000_00;
        w.Clock.Restore((long)w.Calendar.DaysPerYear * w.Calendar.TicksPerDay);
        w.Tick();
        Assert.Equal(FinanceSystem.ComputeRating(w, p), p.Rating);
    }

    [Fact]
    public void NegativeCashBankruptsThePlayerAndEndsTheGameWithItsChronicle()
    {
        // Without takeovers the game ends after the days of negative cash.
        var w = Broke(d => d with { PlayerTakeover = TakeoverRule.Disabled, BankruptcyDays = 20 });
        var p = w.Player;
        w.RunDays(60);
        Assert.True(p.Bankrupt);
        Assert.Equal(20, p.NegativeCashDays);
        Assert.Equal(GameOverReason.Bankruptcy, w.GameOver!.Reason);
        Assert.Equal(CommandError.Bankrupt, Run(w, new RepayLoanCommand(p.Loans[0].Id, new Money(1))));
        // The AI goes on.
        Ok(w, new BuySharesCommand(w.Companies[2].Id, 1, Money.Zero), w.Companies[1].Id);

        var chronicle = RailEnterprise.Server.Projection.Chronicle(w);
        Assert.Equal((byte)GameOverReason.Bankruptcy, chronicle.GameOverReason);
        Assert.Equal(w.GameOver.Text, chronicle.GameOverText);
        Assert.Equal(w.Clock.Year, Assert.Single(chronicle.Years).Year);
        Assert.Contains(chronicle.Milestones, m => m.Text.StartsWith("fine della partita"));

        // With the default rule the creditors sell the company to the richest competitor that
        // pays its debts: receivership, each time to whoever now holds the shares, until the
        // ransom years run out.
        w = Broke(d => d with { BankruptcyDays = 20, TakeoverRansomYears = 1 });
        p = w.Player;
        w.RunDays(60);
        Assert.Null(w.GameOver);
        Assert.True(p.Receivership);
        Assert.Equal(CommandError.Bankrupt, Run(w, new TakeLoanCommand(new Money(1_00))));
        Assert.Equal(p.Shares.Total, p.Shares.Of(p.ReceivershipBy));
        w.RunYears(1);
        Assert.Equal((GameOverReason.ReceivershipExpired, p.ReceivershipBy), (w.GameOver!.Reason, w.GameOver.Winner));
        Assert.Equal(p.Shares.Total, p.Shares.Of(p.ReceivershipBy));
    }

    [Fact]
    public void CommandsNotYetAvailableStayRefusedAndChangeNothing()
    {
        var w = TestWorld.Create();
        long cash = w.Player.Cash.Cents;
        GameCommand[] refused =
        [
            new BuyGoodsCommand(new StationId(0), "coal", 10, new Money(1_00)),
            new SellGoodsCommand(new StationId(0), "coal", 10, new Money(1_00)),
            new BuyConcessionCommand(new RegionId(0)),
            new AcceptContractCommand(new ContractId(0)),
            new FundResearchCommand("x", new Money(1_00)),
            new DelegateRegionCommand(new RegionId(0), "grow", new Money(1_00)),
        ];
        Assert.All(refused, c => Assert.Equal(CommandError.NotImplemented, Run(w, c)));
        Assert.Equal(cash, w.Player.Cash.Cents);
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>A player that has borrowed all it may and spent everything on a depot full of vehicles.</summary>
    private static World Broke(Func<DifficultyDef, DifficultyDef> change)
    {
        var w = WithDifficulty(change);
        var p = w.Player;
        Ok(w, new TakeLoanCommand(p.BaseCredit));
        var depot = new DepotId(Ok(w, new BuildDepotCommand(FreeLand(w), "small"))[0]);
        foreach (var type in new[] { "steam_freight", "hopper" })
            for (long n; (n = Math.Min(50, p.Cash.Cents / w.Data.Vehicles.First(v => v.Id == type).Price)) > 0;)
                Ok(w, new BuyVehicleCommand(type, depot, (int)n));
        return w;
    }

    private static World WithDifficulty(Func<DifficultyDef, DifficultyDef> change) => WorldFactory.Create(TestWorld.Data,
        new NewGameSettings { Seed = 1, SizeKm = 16, DifficultyOverride = change(TestWorld.Data.DifficultyPreset("imprenditore")) });

    /// <summary>The name of the first tier whose unlocks pass the test.</summary>
    private static string UnlockedBy(World w, Func<TierUnlocks, bool> unlock) => w.Data.Tiers.Tiers.First(t => unlock(t.Unlocks)).NameIt;

    private static CommandError Run(World w, GameCommand c, CompanyId? who = null) => TestWorld.Run(w, c, who).Error;

    private static int[] Ok(World w, GameCommand c, CompanyId? who = null)
    {
        var r = TestWorld.Run(w, c, who);
        Assert.True(r.Ok, $"{c.Type}: {r.Error} {r.Message}");
        return r.Created;
    }

    /// <summary>Plain land away from every station and depot.</summary>
    private static Vec2 FreeLand(World w, Func<Vec2, bool>? where = null)
    {
        var t = w.Terrain;
        var built = w.Network.Stations.Select(s => s.Position).Concat(w.Network.Depots.Select(d => d.Position)).ToList();
        for (int y = 0; y < t.Height; y++)
        for (int x = 0; x < t.Width; x++)
        {
            var p = t.CellCenter(x, y);
            if (t.TypeAt(x, y) == CellType.Plain && built.All(b => Vec2.Distance(b, p) > 800) && (where?.Invoke(p) ?? true)) return p;
        }
        throw new InvalidOperationException("no free land");
    }

    private static Train Train(World w, DepotId depot)
    {
        int loco = Ok(w, new BuyVehicleCommand("steam_freight", depot))[0];
        int car = Ok(w, new BuyVehicleCommand("hopper", depot))[0];
        return w.Trains[Ok(w, new ComposeTrainCommand(depot, [new VehicleId(loco), new VehicleId(car)]))[0]];
    }
}
