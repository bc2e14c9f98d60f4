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
        var (depot, line) = (new DepotId(Ok(w, new BuildDepotCommand(FreeLand(w), "small"))[0]), StationLine(w));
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
        Assert.Equal("service", w.Data.Maintenance.Interventions[Assert.Single(a.History).Intervention].Id);
        Assert.Equal((TrainId.None, LineId.None), (b.Covering, b.Line));
        Ok(w, new SetReserveCommand(b.Id, false));
        Assert.False(b.Reserve);

        // Depot parts target within 0..max.
        Ok(w, new OrderPartsCommand(depot, 120));
        Assert.Equal(120, w.Network.Depots[depot.Value].PartsTarget);
        Assert.Equal(CommandError.InvalidArgument, Run(w, new OrderPartsCommand(depot, w.Data.Maintenance.Depots.MaxSpareParts + 1)));
        Assert.Equal(CommandError.NotFound, Run(w, new OrderPartsCommand(depot, 10), w.Companies[1].Id));
    }

    [Fact]
    public void AnsweredAgreementsPayTheirFeeAndBreakWithAPenalty()
    {
        var w = TestWorld.Create(seed: 5);
        var plants = w.Industries.Where(i => !i.Closed && i.Level > 0).ToList();
        // Proposals come from rail commuters an industry already gets; here they are laid down.
        CommuteAgreement Propose(Industry ind, CompanyId carrier)
        {
            var a = new CommuteAgreement { Id = new AgreementId(w.NextIds.Agreement++), Industry = ind.Id, Carrier = carrier,
                SeatsPerDay = 40, MonthlyFee = new Money(12_000_00), ProposedDay = w.Clock.Day };
            w.Agreements.Add(a);
            return a;
        }
        var (kept, refused, foreign) = (Propose(plants[0], w.Player.Id), Propose(plants[1], w.Player.Id), Propose(plants[2], w.Companies[1].Id));

        Assert.Equal(CommandError.NotFound, Run(w, new AcceptAgreementCommand(foreign.Id)));
        Ok(w, new RejectAgreementCommand(refused.Id));
        Ok(w, new AcceptAgreementCommand(kept.Id));
        Assert.Equal((AgreementState.Rejected, AgreementState.Active), (refused.State, kept.State));
        Assert.Equal(CommandError.NotAllowed, Run(w, new AcceptAgreementCommand(refused.Id)));
        Assert.Equal(kept.StartDay + 24 * 30, kept.EndDay);

        // The month's fee comes from the industry; seats never filled break the agreement.
        w.RunDays(30);
        Assert.Equal(12_000_00, w.Player.YearEntries[(int)LedgerEntry.Contracts]);
        w.RunDays(30);
        Assert.Equal(AgreementState.Broken, kept.State);
        Assert.Equal(-36_000_00, w.Player.YearEntries[(int)LedgerEntry.Penalties]);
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

        Assert.Equal(CommandError.NotFound, Run(w, new RepayLoanCommand(new LoanId(99), new Money(1))));
        Ok(w, new RepayLoanCommand(loan.Id, new Money(50_000_00)));
        long left = second.Remaining.Cents;
        long before = p.Cash.Cents;
        Ok(w, new RepayLoanCommand(second.Id, new Money(500_000_00)));
        Assert.Equal(before - left, p.Cash.Cents);
        Assert.Equal(loan, Assert.Single(p.Loans));
        p.Receivership = true;
        Assert.Equal(CommandError.Bankrupt, Run(w, new TakeLoanCommand(new Money(1_00))));
    }

    [Fact]
    public void OwnedIndustriesTakeBudgetPartsOverhaulAndUpgrade()
    {
        var w = TestWorld.Create(seed: 2);
        var p = w.Player;
        // Plants within the trucks' reach of a hub get their machinery without rail.
        var (a, b) = (w.Industries[1], w.Industries[2]);
        Assert.All(new[] { a, b }, i => Assert.Contains(w.Hubs, h => Vec2.Distance(h.Position, i.Position) <= 5000));

        // Tier 1 may not buy; tier 2 may, at no less than the valuation (it moves daily).
        Assert.Equal(CommandError.TierLocked, Run(w, new BuyIndustryCommand(a.Id, p.Cash)));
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
        // Each month the owner takes the plants' cash above their reserve or makes up the shortfall.
        long reserve = w.Data.Balance.IndustryMaintenance.OwnerCashReserve;
        Assert.Equal((reserve, reserve), (a.Cash.Cents, b.Cash.Cents));
        Assert.NotEqual(0, p.YearEntries[(int)LedgerEntry.Industries]);
    }

    // ------------------------------------------------------------------ helpers

    private static CommandError Run(World w, GameCommand c, CompanyId? who = null) => TestWorld.Run(w, c, who).Error;

    private static int[] Ok(World w, GameCommand c, CompanyId? who = null)
    {
        var r = TestWorld.Run(w, c, who);
        Assert.True(r.Ok, $"{c.Type}: {r.Error} {r.Message}");
        return r.Created;
    }

    /// <summary>Plain land away from every station and depot.</summary>
    private static Vec2 FreeLand(World w)
    {
        var t = w.Terrain;
        var built = w.Network.Stations.Select(s => s.Position).Concat(w.Network.Depots.Select(d => d.Position)).ToList();
        for (int y = t.Height / 3; y < t.Height; y++)
        for (int x = t.Width / 3; x < t.Width; x++)
        {
            var p = t.CellCenter(x, y);
            if (t.TypeAt(x, y) == CellType.Plain && built.All(b => Vec2.Distance(b, p) > 800)) return p;
        }
        throw new InvalidOperationException("no free land");
    }

    private static LineId StationLine(World w)
    {
        var s1 = new StationId(Ok(w, new BuildStationCommand(FreeLand(w), 1))[0]);
        var s2 = new StationId(Ok(w, new BuildStationCommand(FreeLand(w), 1))[0]);
        return new LineId(Ok(w, new CreateLineCommand("L", "#ffffff", [new LineStop(s1), new LineStop(s2)]))[0]);
    }

    private static Train Train(World w, DepotId depot)
    {
        int loco = Ok(w, new BuyVehicleCommand("steam_freight", depot))[0];
        int car = Ok(w, new BuyVehicleCommand("hopper", depot))[0];
        return w.Trains[Ok(w, new ComposeTrainCommand(depot, [new VehicleId(loco), new VehicleId(car)]))[0]];
    }
}
