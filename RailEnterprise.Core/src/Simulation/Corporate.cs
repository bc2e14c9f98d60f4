/*
 * Runs the corporate side of the simulation: share issue and pricing, control detection, takeover
 * bids, mergers, liquidation and end of game, plus per-company history records. Prices come from
 * FundamentalPrice and are quoted around SharePrice with a spread. Merge pays shareholders through
 * PayFromParent, hands everything over with TransferAssets and closes bids with CloseBidsOn.
 * PlayerTakenOver picks, by difficulty, between doing nothing, EndGame and receivership. EndGame,
 * Merge and PlayerTakenOver record milestones, and EndGame also records a year snapshot through
 * RecordYear and AddYear.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation.Systems;
using System;
using System.Collections.Generic;

namespace RailEnterprise.Core.Simulation
{
    /// <summary>Operations of the corporate finance/ownership game: float, prices, the market,
    /// mergers, liquidation, end games.</summary>
    public static class Corporate
    {
        /// <summary>
        /// Floor on any fundamental price, in cents per share, so a company with zero or negative
        /// worth still has a positive price.
        /// </summary>
        public const double MinPrice = 0.01;

        /// <summary>
        /// Splits the configured share count between founder and public, with no treasury shares.
        /// The clamp keeps founderShare in [0, 1], e.g. 1,000,000 shares at 0.35 give 350,000
        /// founder and 650,000 public.
        /// </summary>
        public static void InitShares(World w, Company c, bool listed, double founderShare)
        {
            long total = w.Data.Balance.StockMarket.Shares;
            c.Shares.Total = total;
            c.Shares.Founder = (long)Math.Round(total * Math.Clamp(founderShare, 0.0, 1.0));
            c.Shares.Public = total - c.Shares.Founder;
            c.Shares.Treasury = 0;
            c.Listed = listed;
            // Priced last because FundamentalPrice divides by the outstanding shares just set.
            c.SharePrice = FundamentalPrice(w, c);
        }

        /// <summary>max(net worth, EarningsMultiple x annual profit) / outstanding shares, floored.</summary>
        public static double FundamentalPrice(World w, Company c)
        {
            StockMarketBalance m = w.Data.Balance.StockMarket;
            // Capital is the larger of book worth and earnings value, e.g. worth 1,000,000,
            // multiple 8 and profit 50,000 give max(1,000,000, 400,000) = 1,000,000. Over 1,000
            // shares that is 1,000 cents each.
            double capital = Math.Max(c.NetWorth.Cents, m.EarningsMultiple * c.AnnualProfit);
            // At least one share, so a company with nothing outstanding never divides by zero.
            long shares = Math.Max(1L, c.Shares.Outstanding);
            return Math.Max(MinPrice, capital / shares);
        }

        /// <summary>What a buyer pays: price x (1 + spread/2). A sell order receives price x (1 - spread/2).</summary>
        public static double Ask(World w, Company c) => c.SharePrice * (1.0 + w.Data.Balance.StockMarket.Spread / 2.0);
        /// <summary>
        /// With a spread of 0.02 and a price of 100, the ask is 101 and the bid is 99.
        /// </summary>
        public static double BidPrice(World w, Company c) => c.SharePrice * (1.0 - w.Data.Balance.StockMarket.Spread / 2.0);

        /// <summary>Who controls the company: some other company holding more than the control threshold.</summary>
        public static CompanyId Controller(World w, Company c)
        {
            double threshold = w.Data.Balance.StockMarket.ControlShare;
            // Scans holders in index order and returns the first whose fraction is strictly above
            // the threshold, so holding exactly the threshold does not give control.
            for (int i = 0; i < c.Shares.ByCompany.Length; i++)
            {
                // The company's own slot is skipped, so shares it holds in itself never make it
                // its own controller.
                if (i == c.Id.Value)
                {
                    continue;
                }
                if (c.Shares.FractionOf(new CompanyId(i)) > threshold)
                {
                    return new CompanyId(i);
                }
            }
            return CompanyId.None;
        }

        /// <summary>Shares still in the free float after subtracting those already tendered into open bids.</summary>
        public static long FreeFloat(World w, Company c)
        {
            long tendered = 0;
            // Only open bids on this target count, since failed or closed bids no longer tie up
            // tendered shares.
            foreach (TakeoverBid b in w.Bids)
            {
                if (b.State == BidState.Open && b.Target == c.Id)
                {
                    tendered += b.TenderedPublic;
                }
            }
            // Clamped at zero, so tenders totalling more than the public shares, e.g. 300 and 800
            // against 1,000, give 0 rather than a negative float.
            return Math.Max(0L, c.Shares.Public - tendered);
        }

        /// <summary>Parent takes over a subsidiary: the public and founder shares and every other company's
        /// holding are bought by the parent at the subsidiary's current share price. Assets, loans and cash
        /// pass to the parent, bids on the subsidiary close, and the merger is recorded in the milestones
        /// of both companies.</summary>
        public static void Merge(WorldContext ctx, Company parent, Company sub)
        {
            World w = ctx.World;
            double price = sub.SharePrice;
            long publicAndFounder = sub.Shares.Public + sub.Shares.Founder;
            // Public and founder holders are paid into the external account at the sub's current
            // price. Payment comes before TransferAssets, which then moves the sub's cash into the
            // parent.
            PayFromParent(w, parent, Account.External, publicAndFounder * price);
            for (int i = 0; i < sub.Shares.ByCompany.Length; i++)
            {
                long theirs = sub.Shares.ByCompany[i];
                // The parent's own stake is not paid for, and the sub's slot is excluded, so only
                // third-party companies are bought out.
                if (theirs == 0 || i == parent.Id.Value || i == sub.Id.Value)
                {
                    continue;
                }
                PayFromParent(w, parent, Account.Of(new CompanyId(i)), theirs * price);
                // Each holder is zeroed once it is paid, so no stake is paid twice.
                sub.Shares.ByCompany[i] = 0;
            }
            TransferAssets(w, sub, parent);
            sub.Merged = true;
            sub.MergedInto = parent.Id;
            sub.ControlledBy = CompanyId.None;
            sub.Listed = false;
            // After assets move, the sub's share record is rebuilt so the parent holds the whole
            // total and no public, founder or treasury shares remain.
            sub.Shares.Public = 0;
            sub.Shares.Founder = 0;
            sub.Shares.Treasury = 0;
            Array.Clear(sub.Shares.ByCompany);
            sub.Shares.Add(parent.Id, 0);
            sub.Shares.ByCompany[parent.Id.Value] = sub.Shares.Total;
            // Bids where the sub is the target or the bidder are failed, since the sub no longer
            // trades.
            CloseBidsOn(w, sub.Id);
            Milestone(w, parent, "incorpora " + sub.Name);
            Milestone(w, sub, "incorporata da " + parent.Name);
            ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Info,
                $"{parent.Name} incorpora {sub.Name}: rete, treni e debiti passano alla capogruppo",
                EntityKind.Company, sub.Id.Value, parent.Id));
        }

        private static void PayFromParent(World w, Company parent, Account to, double cents)
        {
            // The amount is rounded to whole cents, and zero or negative results post nothing, so
            // a zero price or an empty stake leaves no ledger entry.
            Money m = Money.FromCentsRounded(cents);
            if (m.Cents > 0)
            {
                w.Money.Transfer(Account.Of(parent.Id), to, m, LedgerEntry.Shares);
            }
        }

        /// <summary>Ownership everywhere `from` appears -> `to`; loans follow their company; `from`'s cash is moved
        /// to `to` in a single transfer.</summary>
        public static void TransferAssets(World w, Company from, Company to)
        {
            // Ownership is rewritten on every network element, vehicle, train, line and industry,
            // and on commute carriers. Objects owned by others are untouched.
            RailNetwork net = w.Network;
            foreach (TrackNode n in net.Nodes) { if (n.Owner == from.Id) { n.Owner = to.Id; } }
            foreach (TrackEdge e in net.Edges) { if (e.Owner == from.Id) { e.Owner = to.Id; } }
            foreach (Station s in net.Stations) { if (s.Owner == from.Id) { s.Owner = to.Id; } }
            foreach (Depot d in net.Depots) { if (d.Owner == from.Id) { d.Owner = to.Id; } }
            foreach (ConstructionProject p in net.Projects) { if (p.Owner == from.Id) { p.Owner = to.Id; } }
            foreach (Vehicle v in w.Vehicles) { if (v.Owner == from.Id) { v.Owner = to.Id; } }
            foreach (Train t in w.Trains) { if (t.Owner == from.Id) { t.Owner = to.Id; } }
            foreach (Line l in w.Lines) { if (l.Owner == from.Id) { l.Owner = to.Id; } }
            foreach (Industry i in w.Industries) { if (i.Owner == from.Id) { i.Owner = to.Id; } }
            foreach (CommuteContract k in w.Commutes) { if (k.Carrier == from.Id) { k.Carrier = to.Id; } }
            foreach (CommuteAgreement a in w.Agreements) { if (a.Carrier == from.Id) { a.Carrier = to.Id; } }
            to.Loans.AddRange(from.Loans);
            from.Loans.Clear();
            // For each other company, the stake `from` held in it moves to `to`. A stake in `to`
            // itself becomes `to`'s treasury shares rather than a self-holding.
            foreach (Company c in w.Companies)
            {
                long theirs = c.Shares.Of(from.Id);
                if (theirs == 0 || c.Id == from.Id)
                {
                    continue;
                }
                c.Shares.ByCompany[from.Id.Value] = 0;
                if (c.Id == to.Id)
                {
                    c.Shares.Treasury += theirs;
                }
                else
                {
                    c.Shares.Add(to.Id, theirs);
                }
            }
            // The whole cash balance goes to `to` in one transfer, skipped only when it is exactly
            // zero.
            if (from.Cash.Cents != 0)
            {
                w.Money.Transfer(Account.Of(from.Id), Account.Of(to.Id), from.Cash, LedgerEntry.Other);
            }
            // Line graphs are touched and book values recomputed after the ownership changes, so
            // both reflect the new owners.
            w.LineGraphs.Touch();
            FinanceSystem.UpdateBookValues(w);
        }

        /// <summary>
        /// Shuts down the company's operations without moving ownership of track, stations or
        /// depots. The company is flagged, not removed.
        /// </summary>
        public static void Liquidate(WorldContext ctx, Company c)
        {
            World w = ctx.World;
            foreach (Train t in w.Trains)
            {
                if (t.Owner != c.Id || t.Removed)
                {
                    continue;
                }
                // Each live train releases what it holds in the network before it is removed.
                // Freight cargo is added to the per-good decayed totals, and passenger packets are
                // dropped uncounted.
                TrainSystem.ReleaseAll(w.Network, t);
                foreach (Packet p in t.Cargo)
                {
                    if (p.Kind == PacketKind.Freight)
                    {
                        w.Goods.Decayed[p.Good] += p.Units;
                    }
                }
                t.Cargo.Clear();
                t.Removed = true;
                t.Line = LineId.None;
            }
            foreach (Vehicle v in w.Vehicles)
            {
                // Vehicles are only flagged sold; no money is booked here.
                if (v.Owner == c.Id && !v.Sold)
                {
                    v.Sold = true;
                }
            }
            foreach (Line l in w.Lines)
            {
                if (l.Owner == c.Id)
                {
                    l.Removed = true;
                }
            }
            foreach (Depot dep in w.Network.Depots)
            {
                if (dep.Owner == c.Id)
                {
                    dep.Jobs.Clear();
                }
            }
            foreach (Station s in w.Network.Stations)
            {
                if (s.Owner == c.Id)
                {
                    foreach (Packet p in s.Waiting)
                    {
                        if (p.Kind == PacketKind.Freight)
                        {
                            w.Goods.Decayed[p.Good] += p.Units;
                        }
                    }
                    s.Waiting.Clear();
                    // Waiting freight counts as decayed in the same way as train cargo, and
                    // incoming entries are cleared so nothing is still expected at these stations.
                    Array.Clear(s.Incoming);
                }
            }
            foreach (CommuteContract k in w.Commutes)
            {
                if (k.Carrier == c.Id)
                {
                    k.Carrier = CompanyId.None;
                }
            }
            foreach (CommuteAgreement a in w.Agreements)
            {
                // The comparison relies on the AgreementState order, so every state up to Proposed
                // becomes Broken and later states keep theirs.
                if (a.Carrier == c.Id && a.State <= AgreementState.Proposed)
                {
                    a.State = AgreementState.Broken;
                }
            }
            c.Liquidated = true;
            c.Listed = false;
            w.LineGraphs.Touch();
            ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Warning,
                $"{c.Name}: nessun compratore all'asta, treni rottamati e linee chiuse",
                EntityKind.Company, c.Id.Value, c.Id));
        }

        public static void CloseBidsOn(World w, CompanyId company)
        {
            foreach (TakeoverBid b in w.Bids)
            {
                // Any open bid with the company on either side fails and is stamped with today's
                // day; bids already closed keep their state.
                if (b.State == BidState.Open && (b.Target == company || b.Bidder == company))
                {
                    b.State = BidState.Failed;
                    b.ClosedDay = w.Clock.Day;
                }
            }
        }

        public static void EndGame(WorldContext ctx, GameOverReason reason, string text, CompanyId winner)
        {
            World w = ctx.World;
            // The first call wins, so later end conditions cannot overwrite the recorded reason,
            // text or winner.
            if (w.GameOver != null)
            {
                return;
            }
            w.GameOver = new GameOverState { Day = ctx.Day, Reason = reason, Text = text, Winner = winner };
            Milestone(w, w.Player, "fine della partita: " + text);
            // A history snapshot is taken at game end so the final partial year is recorded for
            // the player.
            RecordYear(w, w.Player);
            ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Critical,
                "Fine della partita: " + text, EntityKind.Company, w.Player.Id.Value, w.Player.Id));
        }

        /// <summary>The player lost control to `controller`: end the game or enter receivership with a ransom clock.</summary>
        public static void PlayerTakenOver(WorldContext ctx, Company controller)
        {
            World w = ctx.World;
            Company p = w.Player;
            DifficultyDef diff = w.Difficulty;
            switch (diff.PlayerTakeover)
            {
                // With takeovers disabled, losing control has no effect at all.
                case TakeoverRule.Disabled:
                    return;
                case TakeoverRule.Immediate:
                    EndGame(ctx, GameOverReason.Takeover, controller.Name + " ha preso il controllo di " + p.Name, controller.Id);
                    return;
                default:
                    // An existing receivership is not restarted, so its deadline is never
                    // extended; the ransom is owed to the new controller.
                    if (p.Receivership)
                    {
                        p.ReceivershipBy = controller.Id;
                        return;
                    }
                    p.Receivership = true;
                    p.ReceivershipBy = controller.Id;
                    // The deadline is measured in whole calendar years of days, e.g. 3 years of
                    // 360 days from day 1,000 give day 2,080. The cast to long comes before the
                    // multiplication.
                    p.ReceivershipUntilDay = ctx.Day + (long)diff.TakeoverRansomYears * w.Calendar.DaysPerYear;
                    Milestone(w, p, "in amministrazione controllata da " + controller.Name);
                    ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Critical,
                        $"{p.Name} in amministrazione controllata da {controller.Name}: dividendo obbligatorio del {w.Data.Balance.StockMarket.ReceivershipDividend * 100.0:0} %, niente nuovi prestiti; {diff.TakeoverRansomYears} anni per riacquistare il {w.Data.Balance.StockMarket.RansomShare * 100.0:0} %",
                        EntityKind.Company, p.Id.Value, p.Id));
                    return;
            }
        }

        /// <summary>Year-end history entry built from YearEntries, kept capped.</summary>
        public static void RecordYear(World w, Company c) => AddYear(w, c, Snapshot(w, c, w.Clock.Year, c.YearEntries));

        /// <summary>Appends a snapshot for its year, replacing an existing one for the same year.</summary>
        public static void AddYear(World w, Company c, CompanyYear snapshot)
        {
            // A second snapshot for the year already at the end replaces it, so repeated year-end
            // calls do not add duplicates.
            if (c.History.Count > 0 && c.History[^1].Year == snapshot.Year)
            {
                c.History[^1] = snapshot;
            }
            else
            {
                c.History.Add(snapshot);
            }
            int cap = w.Data.Balance.StockMarket.HistoryYears;
            // Oldest years are dropped until the cap holds, and a cap of zero or less leaves the
            // history empty.
            while (c.History.Count > cap)
            {
                c.History.RemoveAt(0);
            }
        }

        public static CompanyYear Snapshot(World w, Company c, int year, long[] entries)
        {
            double track = 0;
            // Track counts edge Length divided by 1000, summed over owned edges that are not
            // demolished.
            foreach (TrackEdge e in w.Network.Edges)
            {
                if (e.Owner == c.Id && e.State != EdgeState.Demolished)
                {
                    track += e.Length / 1000.0;
                }
            }
            int fleet = 0;
            foreach (Train t in w.Trains)
            {
                if (t.Owner == c.Id && !t.Removed)
                {
                    fleet++;
                }
            }
            // Revenue and operating profit come from the given entries, not the company's current
            // ones, and the share price is rounded to a whole number.
            return new CompanyYear(year, c.NetWorth.Cents, c.Cash.Cents, Company.Revenue(entries),
                Company.OperatingProfit(entries), c.Tier, fleet, track, (long)Math.Round(c.SharePrice));
        }

        public static void Milestone(World w, Company c, string text)
        {
            c.Milestones.Add(new CompanyMilestone(w.Clock.Day, text));
            // Only the 60 most recent milestones are kept; older ones are dropped first.
            while (c.Milestones.Count > 60)
            {
                c.Milestones.RemoveAt(0);
            }
        }
    }
}
