/*
 * Saves and restores the corporate part of a simulation World through a SaveWriter/SaveReader
 * pair: industry maintenance and stop state, company share registers and histories, takeover bids,
 * auctions, the game-over record, and AI planner states with their projects. Write and Read go
 * through the sections in the same fixed order with matching primitive types, so a field added to
 * one must be added at the same position in the other. Read fills industries and companies that
 * already exist in the world, matched by position. It creates new bid, auction and AI state
 * objects and appends them. Migrate is a separate step that recomputes starting spare parts,
 * initial share registers and AI states from balance and difficulty data.
 */
using System;
using System.Linq;

namespace RailEnterprise.Core.Persistence
{
    public static class CorporateSerializer
    {
        /// <summary>
        /// Soubor.Corporate — industrie, firmy, burza, pozice AI. 
        /// Čte se v téže pořadí jako zapisuje.
        /// </summary>
        public static void Write(Simulation.World w, SaveWriter s)
        {
            // Each section starts with its element count so Read knows how many records follow.
            // Industries are written in list order because Read maps the i-th record onto the i-th
            // existing industry.
            s.Write(w.Industries.Count);
            foreach (var x in w.Industries)
            {
                s.Write(x.SpareParts);
                s.Write(x.Machinery);
                s.Write(x.PartsOrdered);
                s.Write(x.PartsShort);
                s.Write(x.StoppedUntilDay);
                // Enums are stored as one byte and cast back on read, so their values must fit in
                // 0–255; the cast keeps only the low byte.
                s.Write((byte)x.StopKind);
                s.Write((byte)x.PendingWork);
                s.Write(x.MonthsHighMargin);
                s.Write(x.MaintenanceSpentYear);
                s.Write(x.AcquiredDay);
                // The stop history is a nested list. Its count comes first, then day, duration and
                // kind for each record, which Read passes to the IndustryStopRecord constructor in
                // that order.
                s.Write(x.StopHistory.Count);
                foreach (var r in x.StopHistory)
                {
                    s.Write(r.Day); s.Write(r.Days); s.Write((byte)r.Kind);
                }
            }
            s.Write(w.Companies.Count);
            foreach (var c in w.Companies)
            {
                var r = c.Shares;
                s.Write(r.Total); s.Write(r.Founder); s.Write(r.Public);
                s.Write(r.Treasury); s.Write(r.ByCompany);
                s.Write(c.Listed); s.Write(c.SharePrice); s.Write(c.Sentiment);
                // ProfitRingIndex is stored next to the ring so the current slot of the ring
                // buffer is kept across a save and load.
                s.Write(c.ExtraSentiment); s.Write(c.ProfitRing);
                s.Write(c.ProfitRingIndex); s.Write(c.DividendRing);
                s.Write(c.LastAnnualProfit); s.Write(c.PortfolioValue.Cents);
                // Company references are stored as their raw integer Value and rebuilt with new
                // CompanyId on read. Bid, station, depot, edge, line and train ids further down
                // are handled the same way.
                s.Write(c.ControlledBy.Value); s.Write(c.ControlSinceDay);
                s.Write(c.Merged); s.Write(c.MergedInto.Value);
                s.Write(c.Receivership); s.Write(c.ReceivershipUntilDay);
                s.Write(c.ReceivershipBy.Value); s.Write(c.BankruptDay);
                s.Write(c.Liquidated);
                // Price history is flattened to an array here and appended back with AddRange on
                // read.
                s.Write(c.PriceHistory.ToArray());
                s.Write(c.History.Count);
                foreach (var y in c.History)
                {
                    // Nine fields are written per year, in the exact order of the CompanyYear
                    // constructor arguments that Read uses.
                    s.Write(y.Year); s.Write(y.NetWorthCents); s.Write(y.CashCents);
                    s.Write(y.RevenueCents); s.Write(y.ProfitCents); s.Write(y.Tier);
                    s.Write(y.Trains); s.Write(y.TrackKm); s.Write(y.SharePriceCents);
                }
                s.Write(c.Milestones.Count);
                foreach (var m in c.Milestones) { s.Write(m.Day); s.Write(m.Text); }
            }
            s.Write(w.Bids.Count);
            foreach (var b in w.Bids)
            {
                s.Write(b.Id.Value); s.Write(b.Bidder.Value); s.Write(b.Target.Value);
                s.Write(b.PricePerShare); s.Write(b.TargetShare);
                s.Write(b.StartDay); s.Write(b.EndDay); s.Write((byte)b.State);
                s.Write(b.TenderedPublic); s.Write(b.TenderedFounder);
                // The accepting companies are flattened to their integer ids so the set can be
                // stored as one int array.
                s.Write(b.Accepted.Select(a => a.Value).ToArray());
                s.Write(b.Defenses); s.Write(b.Knight.Value); s.Write(b.ClosedDay);
            }
            s.Write(w.Auctions.Count);
            foreach (var a in w.Auctions)
            {
                s.Write(a.Seller.Value); s.Write(a.StartDay); s.Write(a.EndDay);
                s.Write(a.MinPriceCents); s.Write(a.BestBidder.Value);
                s.Write(a.BestPriceCents); s.Write(a.Closed);
            }
            // A presence flag comes before the game-over record, and Read checks it before reading
            // any of the record's fields.
            s.Write(w.GameOver != null);
            if (w.GameOver != null)
            {
                s.Write(w.GameOver.Day); s.Write((byte)w.GameOver.Reason);
                s.Write(w.GameOver.Text); s.Write(w.GameOver.Winner.Value);
            }
            s.Write(w.LastCompetitorYear);
            s.Write(w.AiPaused);
            // pozice AI
            s.Write(w.AiStates.Count);
            // The data nests three levels here: state count, fields of each state, then that
            // state's project count and the fields of each project.
            foreach (var a in w.AiStates)
            {
                s.Write(a.Company.Value); s.Write(a.PlanDay); s.Write(a.Issued);
                s.Write(a.Rejected); s.Write(a.PolicySet); s.Write(a.NextProjectId);
                s.Write(a.LastIndustryYear); s.Write(a.LastGridlockDay);
                s.Write(a.Failed.ToArray());
                s.Write(a.Responded.ToArray());
                s.Write(a.Projects.Count);
                foreach (var p in a.Projects)
                {
                    s.Write(p.Id); s.Write((byte)p.Kind); s.Write(p.Good);
                    s.Write(p.PaxClass); s.Write(p.Key); s.Write(p.StationA.Value);
                    s.Write(p.StationB.Value); s.Write(p.Depot.Value);
                    s.Write(p.Edges.Select(e => e.Value).ToArray());
                    s.Write(p.Line.Value);
                    s.Write(p.Trains.Select(t => t.Value).ToArray());
                    s.Write((byte)p.Stage); s.Write(p.StartDay);
                    s.Write(p.CapitalCents); s.Write(p.RevenuePerYearCents);
                    s.Write(p.TrainsPlanned); s.Write(p.Loco); s.Write(p.Car);
                    s.Write(p.CarsPerTrain); s.Write(p.GrowAfterDay);
                    s.Write(p.SupplyFor.Value);
                }
            }
        }

        public static void Read(Simulation.World w, SaveReader r)
        {
            // Industries are not created here. The i-th saved record overwrites fields of
            // w.Industries[i], so the world must already hold at least n industries, in the same
            // order as when it was saved.
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                var x = w.Industries[i];
                x.SpareParts = r.ReadInt32(); x.Machinery = r.ReadInt32();
                x.PartsOrdered = r.ReadInt32(); x.PartsShort = r.ReadBool();
                x.StoppedUntilDay = r.ReadInt64();
                x.StopKind = (Economy.IndustryStop)r.ReadByte();
                x.PendingWork = (Economy.IndustryWork)r.ReadByte();
                x.MonthsHighMargin = r.ReadInt32();
                x.MaintenanceSpentYear = r.ReadInt64();
                x.AcquiredDay = r.ReadInt64();
                // Stop records are appended to the existing StopHistory, so that list is expected
                // to be empty before loading.
                int hN = r.ReadInt32();
                // C# evaluates constructor arguments left to right, which keeps these reads in the
                // day, days, kind order that Write produced.
                for (int j = 0; j < hN; j++)
                    x.StopHistory.Add(new Economy.IndustryStopRecord(r.ReadInt64(), r.ReadInt32(), (Economy.IndustryStop)r.ReadByte()));
            }
            n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                // Companies use the same positional matching: company i in the stream fills
                // w.Companies[i].
                var c = w.Companies[i];
                var reg = c.Shares;
                reg.Total = r.ReadInt64(); reg.Founder = r.ReadInt64();
                reg.Public = r.ReadInt64(); reg.Treasury = r.ReadInt64();
                reg.ByCompany = r.ReadInt64Array();
                c.Listed = r.ReadBool(); c.SharePrice = r.ReadDouble();
                c.Sentiment = r.ReadDouble(); c.ExtraSentiment = r.ReadDouble();
                // The rings are arrays owned by the company, and CopyInto fills them in place
                // instead of assigning the array that was read.
                CopyInto(r.ReadInt64Array(), c.ProfitRing);
                c.ProfitRingIndex = r.ReadInt32();
                CopyInto(r.ReadInt64Array(), c.DividendRing);
                c.LastAnnualProfit = r.ReadInt64();
                c.PortfolioValue = new Common.Money(r.ReadInt64());
                c.ControlledBy = new Common.CompanyId(r.ReadInt32());
                c.ControlSinceDay = r.ReadInt64(); c.Merged = r.ReadBool();
                c.MergedInto = new Common.CompanyId(r.ReadInt32());
                c.Receivership = r.ReadBool(); c.ReceivershipUntilDay = r.ReadInt64();
                c.ReceivershipBy = new Common.CompanyId(r.ReadInt32());
                c.BankruptDay = r.ReadInt64(); c.Liquidated = r.ReadBool();
                // PriceHistory, History and Milestones are appended to, not cleared, so they
                // should start empty.
                c.PriceHistory.AddRange(r.ReadDoubleArray());
                int yN = r.ReadInt32();
                // Arguments are read left to right: year as int, four money values as long, tier
                // and trains as int, track length as double, share price as long. These types must
                // match what Write emitted.
                for (int k = 0; k < yN; k++)
                    c.History.Add(new Economy.CompanyYear(r.ReadInt32(), r.ReadInt64(), r.ReadInt64(), r.ReadInt64(), r.ReadInt64(), r.ReadInt32(), r.ReadInt32(), r.ReadDouble(), r.ReadInt64()));
                int mN = r.ReadInt32();
                for (int k = 0; k < mN; k++)
                    c.Milestones.Add(new Economy.CompanyMilestone(r.ReadInt64(), r.ReadRequiredString()));
            }
            n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                // Object initializer members are assigned in textual order, so the reads inside
                // still follow the stream order. Defenses, Knight and ClosedDay are set after the
                // loop because Accepted sits before them in the stream.
                var b = new Economy.TakeoverBid
                {
                    Id = new Common.BidId(r.ReadInt32()),
                    Bidder = new Common.CompanyId(r.ReadInt32()),
                    Target = new Common.CompanyId(r.ReadInt32()),
                    PricePerShare = r.ReadInt64(), TargetShare = r.ReadDouble(),
                    StartDay = r.ReadInt64(), EndDay = r.ReadInt64(),
                    State = (Economy.BidState)r.ReadByte(),
                    TenderedPublic = r.ReadInt64(), TenderedFounder = r.ReadInt64(),
                };
                foreach (var a in r.ReadInt32Array()) b.Accepted.Add(new Common.CompanyId(a));
                b.Defenses = r.ReadByte(); b.Knight = new Common.CompanyId(r.ReadInt32());
                b.ClosedDay = r.ReadInt64();
                w.Bids.Add(b);
            }
            n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                // BestBidder and the fields after it are read after the initializer, still in the
                // order Write produced them.
                var a = new Economy.Auction
                {
                    Seller = new Common.CompanyId(r.ReadInt32()),
                    StartDay = r.ReadInt64(), EndDay = r.ReadInt64(),
                    MinPriceCents = r.ReadInt64(),
                };
                a.BestBidder = new Common.CompanyId(r.ReadInt32());
                a.BestPriceCents = r.ReadInt64(); a.Closed = r.ReadBool();
                w.Auctions.Add(a);
            }
            // When the flag is false the stream holds nothing else for this record, and w.GameOver
            // keeps whatever value it had.
            if (r.ReadBool())
                w.GameOver = new Economy.GameOverState
                {
                    Day = r.ReadInt64(),
                    Reason = (Economy.GameOverReason)r.ReadByte(),
                    Text = r.ReadRequiredString(),
                    Winner = new Common.CompanyId(r.ReadInt32()),
                };
            w.LastCompetitorYear = r.ReadInt32();
            w.AiPaused = r.ReadBool();
            n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                // Unlike industries and companies, AI states and their projects are created new
                // here and appended.
                var a = new Simulation.Ai.AiState
                {
                    Company = new Common.CompanyId(r.ReadInt32()),
                    PlanDay = r.ReadInt32(),
                };
                a.Issued = r.ReadInt64(); a.Rejected = r.ReadInt64();
                a.PolicySet = r.ReadBool(); a.NextProjectId = r.ReadInt32();
                a.LastIndustryYear = r.ReadInt32(); a.LastGridlockDay = r.ReadInt64();
                // Failed is read as longs and Responded as ints, matching the array types Write
                // emitted for them.
                a.Failed.AddRange(r.ReadInt64Array());
                a.Responded.AddRange(r.ReadInt32Array());
                int pn = r.ReadInt32();
                for (int j = 0; j < pn; j++)
                {
                    var p = new Simulation.Ai.AiProject
                    {
                        Id = r.ReadInt32(), Kind = (Simulation.Ai.AiProjectKind)r.ReadByte(),
                        Good = r.ReadInt32(), PaxClass = r.ReadInt32(), Key = r.ReadInt64(),
                        StationA = new Common.StationId(r.ReadInt32()),
                        StationB = new Common.StationId(r.ReadInt32()),
                        Depot = new Common.DepotId(r.ReadInt32()),
                    };
                    foreach (var e in r.ReadInt32Array()) p.Edges.Add(new Common.EdgeId(e));
                    p.Line = new Common.LineId(r.ReadInt32());
                    foreach (var t in r.ReadInt32Array()) p.Trains.Add(new Common.TrainId(t));
                    p.Stage = (Simulation.Ai.AiProjectStage)r.ReadByte();
                    p.StartDay = r.ReadInt64(); p.CapitalCents = r.ReadInt64();
                    p.RevenuePerYearCents = r.ReadInt64(); p.TrainsPlanned = r.ReadInt32();
                    // Loco and Car are read as required strings, like the milestone and game-over
                    // texts.
                    p.Loco = r.ReadRequiredString(); p.Car = r.ReadRequiredString();
                    p.CarsPerTrain = r.ReadInt32(); p.GrowAfterDay = r.ReadInt64();
                    p.SupplyFor = new Common.DepotId(r.ReadInt32());
                    a.Projects.Add(p);
                }
                w.AiStates.Add(a);
            }
        }

        /// <summary>Doplní record starých uložení, o jakých se má vědět dál.</summary>
        public static void Migrate(Simulation.World w)
        {
            var im = w.Data.Balance.IndustryMaintenance;
            foreach (var x in w.Industries)
            {
                // The loaded spare-parts value is replaced with the rounded product of monthly use
                // and InitialPartsMonths. For example, a use of 2.4 per month over 3 months gives
                // 7.2, which is stored as 7. Math.Round rounds halves to even by default, so 2.5
                // becomes 2.
                x.SpareParts = (int)Math.Round(Simulation.Systems.IndustryMath.MonthlyPartsUse(x, im) * im.InitialPartsMonths);
                // The same amount is added to the produced total of the spare-parts good, so the
                // goods counter includes the stock set here.
                w.Goods.Produced[w.Data.SparePartsGood] += x.SpareParts;
            }
            var d = w.Difficulty;
            foreach (var c in w.Companies)
            {
                // A player company gets the difficulty's PublicFromStart flag, with
                // PlayerShareAtStart as its fraction when that flag is set and 1.0 otherwise. AI
                // companies are always passed true and 1 − AiFloatAtStart; for example, a float of
                // 0.3 gives 0.7.
                if (c.IsPlayer)
                    Simulation.Corporate.InitShares(w, c, d.PublicFromStart,
                        d.PublicFromStart ? d.PlayerShareAtStart : 1.0);
                else
                    Simulation.Corporate.InitShares(w, c, true,
                        1.0 - w.Data.Balance.StockMarket.AiFloatAtStart);
            }
            // This call comes after the share loops, once every company has been passed through
            // InitShares.
            Simulation.Ai.AiSystem.EnsureStates(w);
        }

        private static void CopyInto(long[] source, long[] target)
        {
            // Only the overlapping prefix is copied. A 12-entry saved ring into a 10-slot target
            // copies 10 values, and an 8-entry one fills slots 0–7 and leaves the rest unchanged.
            Array.Copy(source, target, Math.Min(source.Length, target.Length));
        }
    }
}
