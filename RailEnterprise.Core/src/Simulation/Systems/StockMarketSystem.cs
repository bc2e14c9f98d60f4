using System;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Borsa e finanza societaria: prezzo delle azioni, valore delle partecipazioni, offerte
/// pubbliche d'acquisto, controllo e sussidiarie, fallimenti e aste degli attivi,
/// amministrazione controllata e acquisizione del giocatore da parte di un concorrente.
///
/// Tutto ciò che vale soldi usa il ledger a somma zero: il denaro che esce dal mondo delle
/// società transita dal conto esterno.
/// </summary>
public sealed class StockMarketSystem : ISimSystem
{
    public string Name => "StockMarket";

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay) return;

        var w = ctx.World;
        // The order matters. Prices go first because portfolios are valued at today's SharePrice.
        // Bids settle before UpdateControl, so shares bought today change the controller on the
        // same day. Bankruptcies queue auctions that close no sooner than AuctionDays later.
        UpdatePrices(w, ctx);
        UpdatePortfolios(w);
        ProcessBids(ctx);
        UpdateControl(ctx);
        HandleBankruptcies(ctx);
        ProcessAuctions(ctx);
        Receivership(ctx);

        if (ctx.IsNewMonth && ctx.Day > 0)
            foreach (var c in w.Companies)
                if (!c.Defunct)
                {
                    c.PriceHistory.Add(c.SharePrice);
                    while (c.PriceHistory.Count > w.Data.Balance.StockMarket.PriceHistoryMonths)
                        c.PriceHistory.RemoveAt(0);
                    // This runs after the month roll-over, so it pays out the profit of the month
                    // that just closed.
                    PaySubsidiaryProfit(w, c);
                }

        if (ctx.IsNewYear && ctx.Day > 0)
        {
            foreach (var c in w.Companies)
                if (!c.Merged)
                {
                    // The loop filters on Merged, not Defunct, so companies that are defunct but
                    // not merged are still archived.
                    RecordPreviousYear(w, c);
                    // Next year's earnings change in UpdatePrices is measured against this value.
                    c.LastAnnualProfit = c.AnnualProfit;
                }
            NewCompetitors(ctx);
        }

        // Open bids are never removed here. Closed ones stay for BidDurationDays after ClosedDay.
        w.Bids.RemoveAll(b => b.State != BidState.Open && ctx.Day - b.ClosedDay > w.Data.Balance.StockMarket.BidDurationDays);
    }

    // ============================================================ prezzi

    private static void UpdatePrices(World w, WorldContext ctx)
    {
        var sm = w.Data.Balance.StockMarket;
        var mkt = w.Data.Balance.Market;
        double years = (double)ctx.Day / w.Calendar.DaysPerYear;
        // The cycle peaks at Amplitude times the difficulty multiplier a quarter of PeriodYears
        // into each period.
        double cycle = mkt.World.Amplitude * w.Difficulty.MarketVolatilityMultiplier
                     * DMath.Sin(2 * Math.PI * years / mkt.World.PeriodYears);

        foreach (var c in w.Companies)
        {
            if (c.Defunct) continue;
            double fundamental = Corporate.FundamentalPrice(w, c);

            // Utile dell'anno rispetto a quello dell'anno precedente: variazione relativa,
            // limitata tra -1 e 1, con un denominatore mai inferiore al 5 % del patrimonio netto.
            long profit = c.AnnualProfit;
            // The floor of 1 keeps the division defined when net worth is zero or negative.
            // Example: last profit 0 and net worth 1,000,000 give a denominator of 50,000, so a
            // profit of 20,000 gives a change of 0.4.
            double denom = Math.Max(Math.Max(Math.Abs(c.LastAnnualProfit), c.NetWorth.Cents * 0.05), 1.0);
            double earningsChange = Math.Clamp((profit - c.LastAnnualProfit) / denom, -1.0, 1.0);

            // Dividendi distribuiti nei mesi registrati, rapportati alla capitalizzazione.
            long dividendTotal = 0;
            foreach (long d in c.DividendRing) dividendTotal += d;
            double payoutCap = Math.Max(1.0, fundamental * c.Shares.Outstanding);
            // The capitalization floor of 1 avoids dividing by zero. The yield is kept between 0
            // and 0.5.
            double payoutYield = Math.Clamp((double)dividendTotal / payoutCap, 0, 0.5);

            double raw = 1.0 + sm.SentimentEarningsWeight * earningsChange
                             + sm.SentimentCycleWeight * cycle
                             + sm.SentimentDividendWeight * payoutYield
                             + c.ExtraSentiment;
            double target = Math.Clamp(raw, sm.SentimentMin, sm.SentimentMax);
            c.Sentiment = Ema.Step(c.Sentiment, target, sm.SentimentSmoothingDays);
            // The extra sentiment fades linearly and never goes below zero. A full
            // ExtraDividendDecayDividendBoost is gone after ExtraDividendDecayDays days.
            c.ExtraSentiment = Math.Max(0, c.ExtraSentiment - sm.ExtraDividendSentimentBoost / sm.ExtraDividendDecayDays);
            // The price never drops below 0.01.
            c.SharePrice = Math.Max(Corporate.MinPrice, fundamental * c.Sentiment);
        }
    }

    /// <summary>Quanto vale ogni società come pezzo di un'altra: azioni in mano × il loro prezzo.
    /// È ciò che fa salire un controllante quando una sussidiaria va bene.</summary>
    private static void UpdatePortfolios(World w)
    {
        foreach (var owner in w.Companies)
        {
            double value = 0;
            foreach (var held in w.Companies)
            {
                // Self-holdings and defunct companies add nothing. Defunct owners are still
                // valued.
                if (held.Id == owner.Id || held.Defunct) continue;
                long n = held.Shares.Of(owner.Id);
                if (n > 0) value += n * held.SharePrice;
            }
            owner.PortfolioValue = Money.FromCentsRounded(value);
        }
    }

    // ============================================================ offerte pubbliche d'acquisto

    private static void ProcessBids(WorldContext ctx)
    {
        var w = ctx.World;
        var sm = w.Data.Balance.StockMarket;

        foreach (var bid in w.Bids)
        {
            if (bid.State != BidState.Open) continue;
            var target = w.Company(bid.Target);
            var bidder = w.Company(bid.Bidder);
            if (target.Defunct || bidder.Defunct) { Close(w, bid, BidState.Failed); continue; }

            // Premio rispetto al prezzo di mercato → frazione di flottante che si offre ogni
            // giorno. Un prezzo non sopra il mercato non attira adesioni; uno molto sopra ne
            // attira fino al doppio della quota giornaliera.
            double premium = bid.PricePerShare / Math.Max(0.01, target.SharePrice) - 1;
            // Example: with BidPremiumMin 0.1, a premium of 0.05 tenders half of TenderDailyShare
            // a day. A premium of 0.2 or more tenders twice that.
            double pressure = premium <= 0 ? 0 : sm.TenderDailyShare * Math.Clamp(premium / sm.BidPremiumMin, 0, 2);
            long free = Corporate.FreeFloat(w, target);
            // Rounding up means any positive pressure tenders at least one share while the float
            // is not empty.
            long tendered = (long)Math.Ceiling(free * pressure);
            bid.TenderedPublic += Math.Min(free, tendered);

            // Il fondatore di una società non del giocatore cede le sue azioni solo se il premio
            // è abbastanza alto.
            if (!target.IsPlayer && bid.TenderedFounder == 0 && premium >= w.Data.Ai.Market.FounderAcceptPremium)
                bid.TenderedFounder = target.Shares.Founder;

            // Settlement is tried before expiry, so reaching the threshold on the last day still
            // succeeds.
            if (Committed(w, bid) >= Needed(bid, target))
                Settle(ctx, bid);
            else if (ctx.Day >= bid.EndDay)
            {
                Close(w, bid, BidState.Failed);
                ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Info,
                    $"Offerta di {bidder.Name} su {target.Name} scaduta: adesioni insufficienti",
                    EntityKind.Company, target.Id.Value, bidder.Id));
            }
        }
    }

    /// <summary>Quote impegnate su un'offerta: già possedute + adesioni.</summary>
    public static long Committed(World w, TakeoverBid bid)
    {
        var target = w.Company(bid.Target);
        long n = target.Shares.Of(bid.Bidder) + bid.TenderedPublic + bid.TenderedFounder;
        // Accepting companies count at their current holdings, read again every day.
        foreach (var c in bid.Accepted) n += target.Shares.Of(c);
        return n;
    }

    public static long Needed(TakeoverBid bid, Company target)
        => (long)Math.Ceiling(bid.TargetShare * target.Shares.Outstanding);

    private static void Settle(WorldContext ctx, TakeoverBid bid)
    {
        var w = ctx.World;
        var target = w.Company(bid.Target);
        var bidder = w.Company(bid.Bidder);
        long tendered = bid.TenderedPublic + bid.TenderedFounder;
        foreach (var c in bid.Accepted) tendered += target.Shares.Of(c);
        var cost = Money.FromCentsRounded(tendered * bid.PricePerShare);
        // Cash is checked against the whole cost before any transfer, so a bid never settles in
        // part.
        if (bidder.Cash < cost)
        {
            Close(w, bid, BidState.Failed);
            ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Warning,
                $"Offerta di {bidder.Name} su {target.Name} fallita: cassa insufficiente al pagamento",
                EntityKind.Company, target.Id.Value, bidder.Id));
            return;
        }

        double price = bid.PricePerShare;
        long total = bid.TenderedPublic + bid.TenderedFounder;
        // Public and founder sellers have no account, so their payment leaves to External.
        // Accepting companies are paid directly below.
        w.Money.Transfer(Account.Of(bidder.Id), Account.External,
            Money.FromCentsRounded(total * price), LedgerEntry.Shares);
        target.Shares.Public -= bid.TenderedPublic;
        target.Shares.Founder -= bid.TenderedFounder;
        target.Shares.Add(bidder.Id, total);
        foreach (var c in bid.Accepted)
        {
            long n = target.Shares.Of(c);
            if (n <= 0) continue;
            w.Money.Transfer(Account.Of(bidder.Id), Account.Of(c), Money.FromCentsRounded(n * price), LedgerEntry.Shares);
            target.Shares.ByCompany[c.Value] = 0;
            target.Shares.Add(bidder.Id, n);
        }
        Close(w, bid, BidState.Succeeded);
        ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Critical,
            $"{bidder.Name} conclude l'offerta su {target.Name}: ora possiede il {target.Shares.FractionOf(bidder.Id) * 100:0.0} %",
            EntityKind.Company, target.Id.Value, bidder.Id));
    }

    private static void Close(World w, TakeoverBid bid, BidState state)
    {
        bid.State = state;
        // Step uses ClosedDay to decide when the bid is discarded.
        bid.ClosedDay = w.Clock.Day;
    }

    // ============================================================ controllo e sussidiarie

    /// <summary>La maggioranza delle azioni fa girare un'altra società. Al cambio di controllante
    /// entrambe registrano un traguardo e parte un evento; se la società controllata è quella del
    /// giocatore, scatta la sua acquisizione.</summary>
    private static void UpdateControl(WorldContext ctx)
    {
        var w = ctx.World;
        foreach (var c in w.Companies)
        {
            if (c.Defunct) continue;
            var who = Corporate.Controller(w, c);
            if (who == c.ControlledBy) continue;
            c.ControlledBy = who;
            // -1 means no controller. Losing control updates these fields silently, with no
            // milestone or event.
            c.ControlSinceDay = who.IsValid ? ctx.Day : -1;
            if (!who.IsValid) continue;
            var holder = w.Company(who);
            Corporate.Milestone(w, holder, "prende il controllo di " + c.Name);
            Corporate.Milestone(w, c, "passa sotto il controllo di " + holder.Name);
            ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Critical,
                holder.Name + " prende il controllo di " + c.Name,
                EntityKind.Company, c.Id.Value, holder.Id));
            if (c.IsPlayer) Corporate.PlayerTakenOver(ctx, holder);
        }
    }

    /// <summary>Al controllante arriva la sua quota dell'utile del mese appena chiuso della
    /// controllata: solo se l'utile è positivo, e mai oltre la cassa disponibile.</summary>
    private static void PaySubsidiaryProfit(World w, Company c)
    {
        if (!c.ControlledBy.IsValid || c.Bankrupt) return;
        // Reads the slot just before ProfitRingIndex, which is the month that just closed.
        // Example: index 0 gives slot 11.
        int slot = (c.ProfitRingIndex + c.ProfitRing.Length - 1) % c.ProfitRing.Length;
        long profit = c.ProfitRing[slot];
        if (profit <= 0) return;
        var amount = Money.FromCentsRounded(profit * c.Shares.FractionOf(c.ControlledBy));
        // The payout never exceeds cash and is never negative. Example: profit 100,000 at 60 % is
        // 60,000, but with 40,000 cash only 40,000 is paid.
        amount = Money.Min(amount, Money.Max(Money.Zero, c.Cash));
        if (amount.Cents <= 0) return;
        // The money goes through External, so the subsidiary books it as Dividends and the
        // controller as Subsidiaries. The two legs cancel in the zero-sum ledger.
        w.Money.Transfer(Account.Of(c.Id), Account.External, amount, LedgerEntry.Dividends);
        w.Money.Transfer(Account.External, Account.Of(c.ControlledBy), amount, LedgerEntry.Subsidiaries);
    }

    // ============================================================ amministrazione controllata

    /// <summary>Amministrazione controllata del giocatore: se il fondatore torna a possedere la
    /// quota di riscatto ne esce; scaduto il termine, la partita finisce con l'acquisizione.
    /// Nel frattempo, a ogni trimestre, una parte degli utili va ai soci.</summary>
    private static void Receivership(WorldContext ctx)
    {
        var w = ctx.World;
        var player = w.Player;
        if (!player.Receivership || w.GameOver != null) return;
        var sm = w.Data.Balance.StockMarket;
        // The ransom check comes before the deadline, so reaching RansomShare on the last day
        // still frees the company.
        if (player.Shares.FounderFraction >= sm.RansomShare)
        {
            player.Receivership = false;
            player.ReceivershipBy = CompanyId.None;
            player.ReceivershipUntilDay = -1;
            Corporate.Milestone(w, player, "esce dall'amministrazione controllata");
            ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Info,
                $"{player.Name} esce dall'amministrazione controllata: il fondatore ha di nuovo il {player.Shares.FounderFraction * 100:0} %",
                EntityKind.Company, player.Id.Value, player.Id));
            return;
        }
        if (ctx.Day >= player.ReceivershipUntilDay)
        {
            var bidder = player.ReceivershipBy.IsValid ? w.Company(player.ReceivershipBy) : null;
            Corporate.EndGame(ctx, GameOverReason.ReceivershipExpired,
                $"scaduti i termini per il riscatto: {player.Name} passa definitivamente a " + (bidder?.Name ?? "un concorrente"),
                player.ReceivershipBy);
            return;
        }
        // A ogni trimestre una quota dell'utile degli ultimi tre mesi va ai soci come dividendo.
        if (!ctx.IsNewQuarter || ctx.Day <= 0) return;
        long quarter = 0;
        for (int i = 1; i <= 3; i++)
            quarter += player.ProfitRing[(player.ProfitRingIndex + player.ProfitRing.Length - i) % player.ProfitRing.Length];
        if (quarter <= 0) return;
        var cedola = Money.FromCentsRounded(quarter * sm.ReceivershipDividend);
        cedola = Money.Min(cedola, Money.Max(Money.Zero, player.Cash));
        if (cedola.Cents > 0) Dividends.Distribute(w, player, cedola);
    }

    // ============================================================ fallimenti e aste

    private static void HandleBankruptcies(WorldContext ctx)
    {
        var w = ctx.World;
        var sm = w.Data.Balance.StockMarket;
        foreach (var c in w.Companies)
        {
            if (!c.Bankrupt || c.Merged) continue;
            // A non-negative BankruptDay marks the bankruptcy as handled, so each one is processed
            // once. A rescue in PlayerInsolvency resets it to -1.
            if (c.BankruptDay >= 0) continue; // già gestito

            c.BankruptDay = ctx.Day;
            Corporate.CloseBidsOn(w, c.Id);

            // Il giocatore ha una procedura a parte
            if (c.IsPlayer)
            {
                PlayerInsolvency(ctx, c);
                continue;
            }

            // Book values are refreshed first so the auction floor reflects current assets.
            FinanceSystem.UpdateBookValues(w);

            // Example: book value 1,000,000 with AuctionMinBookShare 0.3 gives a floor of 300,000.
            // The floor is always at least 1.
            long minBid = (long)(c.AssetBookValue.Cents * sm.AuctionMinBookShare);
            w.Auctions.Add(new Auction
            {
                Seller = c.Id, StartDay = ctx.Day, EndDay = ctx.Day + sm.AuctionDays,
                MinPriceCents = Math.Max(1, minBid),
            });
            ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Info,
                $"Asta degli attivi di {c.Name}: base d'asta {new Money(Math.Max(1, minBid))}, chiusura tra {sm.AuctionDays} giorni",
                EntityKind.Company, c.Id.Value, c.Id));
        }
    }

    /// <summary>Insolvenza del giocatore: se la difficoltà lo consente, il concorrente più ricco
    /// in grado di coprire i debiti rileva la società, ne salda prestiti e scoperto e ne prende
    /// tutte le azioni. Altrimenti la partita finisce con il fallimento.</summary>
    private static void PlayerInsolvency(WorldContext ctx, Company player)
    {
        var w = ctx.World;
        if (w.Difficulty.PlayerTakeover == TakeoverRule.Disabled || w.GameOver != null)
        { Corporate.EndGame(ctx, GameOverReason.Bankruptcy, $"{player.Name} fallisce dopo {player.NegativeCashDays} giorni di cassa negativa", CompanyId.None); return; }
        // The amount a buyer must be able to cover: debt not already covered by cash, or zero.
        long needed = Math.Max(0, player.Debt.Cents - player.Cash.Cents);
        Company buyer = null;
        foreach (var firm in w.Companies)
        {
            if (firm.IsPlayer || firm.Defunct || firm.Cash.Cents < needed) continue;
            // Picks the richest qualifying firm. On equal cash the earlier one in the list wins.
            if (buyer == null || firm.Cash > buyer.Cash) buyer = firm;
        }
        if (buyer == null)
        {
            Corporate.EndGame(ctx, GameOverReason.Bankruptcy, $"{player.Name} fallisce: nessun concorrente rileva i debiti", CompanyId.None);
            return;
        }
        foreach (var loan in player.Loans)
            w.Money.Transfer(Account.Of(buyer.Id), Account.External, loan.Remaining, LedgerEntry.Shares);
        player.Loans.Clear();
        if (player.Cash.IsNegative)
            w.Money.Transfer(Account.Of(buyer.Id), Account.Of(player.Id),
                -player.Cash, LedgerEntry.Shares);
        var s = player.Shares;
        s.Founder = 0; s.Public = 0; s.Treasury = 0;
        Array.Clear(s.ByCompany);
        s.Add(buyer.Id, s.Total);
        // Clearing these flags stops the next day's bankruptcy pass from treating the player as
        // insolvent again.
        player.Bankrupt = false;
        player.BankruptDay = -1;
        player.NegativeCashDays = 0;
        ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Critical,
            $"I creditori vendono {player.Name} a {buyer.Name}, che ne salda i debiti",
            EntityKind.Company, player.Id.Value, buyer.Id));
        // Setting the controller here means UpdateControl reacts only if the computed controller
        // differs from the buyer.
        player.ControlledBy = buyer.Id;
        player.ControlSinceDay = ctx.Day;
        Corporate.PlayerTakenOver(ctx, buyer);
    }

    private static void ProcessAuctions(WorldContext ctx)
    {
        var w = ctx.World;
        foreach (var a in w.Auctions)
        {
            if (a.Closed || ctx.Day < a.EndDay) continue;
            a.Closed = true;
            var seller = w.Company(a.Seller);
            if (a.BestBidder.IsValid && !w.Company(a.BestBidder).Defunct)
            {
                var buyer = w.Company(a.BestBidder);
                // The buyer must still afford the price when the auction closes. Otherwise the
                // company is liquidated below.
                if (buyer.Cash.Cents >= a.BestPriceCents)
                {
                    w.Money.Transfer(Account.Of(buyer.Id), Account.External, new Money(a.BestPriceCents), LedgerEntry.IndustryPurchase);
                    // The price goes to External, not to the seller. The seller's loans are
                    // dropped and negative cash is brought back to zero from External.
                    seller.Loans.Clear();
                    if (seller.Cash.IsNegative)
                        w.Money.Transfer(Account.External, Account.Of(seller.Id), -seller.Cash, LedgerEntry.Other);
                    Corporate.TransferAssets(w, seller, buyer);
                    // Merged makes the bankruptcy pass and the yearly records skip this company
                    // from now on.
                    seller.Merged = true;
                    seller.MergedInto = buyer.Id;
                    ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Info,
                        $"{buyer.Name} si aggiudica all'asta gli attivi di {seller.Name} per {new Money(a.BestPriceCents)}",
                        EntityKind.Company, seller.Id.Value, buyer.Id));
                    continue;
                }
            }
            // Nessuna offerta coperta: la società viene liquidata
            Corporate.Liquidate(ctx, seller);
        }
        // Closed auctions stay visible for AuctionDays after EndDay.
        w.Auctions.RemoveAll(a => a.Closed && ctx.Day - a.EndDay > w.Data.Balance.StockMarket.AuctionDays);
    }

    // ======================================================= bilanci e concorrenti

    /// <summary>A inizio anno archivia il bilancio dell'anno appena chiuso.</summary>
    private static void RecordPreviousYear(World w, Company c)
    {
        Corporate.AddYear(w, c, Corporate.Snapshot(w, c, w.Clock.Year - 1, c.LastYearEntries));
    }

    /// <summary>Nuovo concorrente quando una società concentra una quota eccessiva dei ricavi:
    /// al più uno per periodo di attesa e mai oltre il numero massimo di società.</summary>
    private static void NewCompetitors(WorldContext ctx)
    {
        var w = ctx.World;
        var sm = w.Data.Balance.StockMarket;
        if (ctx.Year - w.LastCompetitorYear < sm.NewCompetitorCooldownYears) return;
        int active = 0;
        long revenue = 0, maxRevenue = 0;
        Company biggest = null;
        foreach (var c in w.Companies)
        {
            if (c.Defunct) continue;
            active++;
            long r = Company.Revenue(c.LastYearEntries);
            revenue += r;
            // On equal revenue the first company found stays the biggest.
            if (r > maxRevenue) { maxRevenue = r; biggest = c; }
        }
        if (biggest == null || revenue <= 0) return;
        // Counts active companies and the whole list, defunct ones included, which is capped at
        // twice MaxCompanies.
        if (active >= sm.MaxCompanies || w.Companies.Count >= sm.MaxCompanies * 2) return;
        // Example: 600 out of 1,000 revenue gives 0.6, compared with ConcentrationThreshold.
        double concentration = (double)maxRevenue / revenue;
        if (concentration <= sm.ConcentrationThreshold) return;
        var c2 = WorldFactory.CreateAiCompany(w, w.Stream("companies"));
        // The cooldown restarts only when a competitor is actually created.
        w.LastCompetitorYear = ctx.Year;
        ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Warning,
            $"Entra nel mercato {c2.Name}: {biggest.Name} controlla il {concentration * 100:0} % dei trasporti",
            EntityKind.Company, c2.Id.Value, c2.Id));
    }
}
