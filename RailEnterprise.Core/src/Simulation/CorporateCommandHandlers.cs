/*
 * Validates and carries out a company's stock-market and corporate-control commands: listings and
 * further placements, share trades, dividends, takeover bids and defences, auction bids and
 * mergers. Each public handler checks its preconditions in a fixed order and returns through the
 * reply delegate at the first failure. Only after every check passes does it change share counts,
 * move cash with w.Money.Transfer or add to the world's lists. BuyShares hands purchases of the
 * company's own stock to Buyback, LaunchBid hands off to AuctionBid when the target has an open
 * auction, and RespondBid hands the target company to Defend.
 */
using System;
using System.Linq;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation;

/// <summary>Handler dei comandi di borsa e controllo societario.</summary>
public static class CorporateCommandHandlers
{
    /// <summary>
    /// Handles both a first listing and a later placement by moving shares from the founder block
    /// to the public and crediting the proceeds to the company. The tier check only applies to an
    /// unlisted player company, so AI companies and already listed companies skip it.
    /// </summary>
    public static CommandResult Ipo(World w, Company company, IpoCommand c, RailCommandHandlers.Reply reply)
    {
        var sm = w.Data.Balance.StockMarket;
        if (company.IsPlayer && !company.Listed && !Tiers.Unlocks(w, company).Ipo)
            return reply(CommandError.TierLocked, "La quotazione si sblocca al livello «Grande compagnia»");

        // For a listed company the limit is the headroom left under SecondaryMaxFloat. For
        // example, a 0.6 maximum with 300 of 1000 shares already public leaves 0.3. A first
        // listing is limited by IpoMaxShare instead, and the 1e-9 tolerance accepts a request
        // equal to the limit up to rounding error.
        double maxFloat = company.Listed ? sm.SecondaryMaxFloat - (double)company.Shares.Public / company.Shares.Total : sm.IpoMaxShare;
        // The negated comparison also rejects NaN, because NaN > 0 is false.
        if (!(c.FloatShare > 0) || c.FloatShare > maxFloat + 1e-9)
            return reply(CommandError.Limit, company.Listed ? $"Il flottante non può superare il {sm.SecondaryMaxFloat * 100:0} % del capitale" : $"Si può offrire fino al {sm.IpoMaxShare * 100:0} % del capitale");

        // The offer is rounded from Total and then capped by the founder's holding, so a larger
        // request quietly places fewer shares. For example, 1000 total at 0.25 gives 250, which is
        // cut to 200 if the founder holds only 200.
        long offered = (long)Math.Round(company.Shares.Total * c.FloatShare);
        offered = Math.Min(offered, company.Shares.Founder);
        if (offered <= 0) return reply(CommandError.InvalidArgument, "Nessuna azione da offrire");

        // The share price can only rise here, never fall, so the placement is priced at least at
        // the fundamental value before the bid price is read.
        company.SharePrice = Math.Max(company.SharePrice, Corporate.FundamentalPrice(w, company));
        var proceeds = Money.FromCentsRounded(offered * Corporate.BidPrice(w, company));
        company.Shares.Founder -= offered;
        company.Shares.Public += offered;
        // Captured before Listed is set, because it selects both the milestone text and the event
        // text.
        bool first = !company.Listed;
        company.Listed = true;
        Corporate.Milestone(w, company, first ? $"si quota in borsa ({c.FloatShare * 100:0} %)" : $"aumento di capitale ({c.FloatShare * 100:0} %)");
        w.Money.Transfer(Account.External, Account.Of(company.Id), proceeds, LedgerEntry.Shares);
        w.Events.Add(new GameEvent(w.Clock.Day, EventKind.Company, EventSeverity.Opportunity,
            first ? $"{company.Name} si quota in borsa: collocato il {c.FloatShare * 100:0} % per {proceeds}" : $"{company.Name} colloca un altro {c.FloatShare * 100:0} % del capitale per {proceeds}", EntityKind.Company, company.Id.Value, company.Id));
        return reply(CommandError.None, $"Collocate {offered:N0} azioni per {proceeds}");
    }

    /// <summary>
    /// Buys shares of c.Company at the ask price. Each order is capped at MaxDailyTradeShare of
    /// total shares. A positive MaxPrice works as a limit, while zero or less means no limit. A
    /// purchase of the company's own stock goes to Buyback before the listing, free-float and
    /// control checks.
    /// </summary>
    public static CommandResult BuyShares(World w, Company company, BuySharesCommand c, RailCommandHandlers.Reply reply)
    {
        var sm = w.Data.Balance.StockMarket;
        if (!TryCompany(w, c.Company, out var target) || target.Defunct) return reply(CommandError.NotFound, "Compagnia inesistente");
        if (c.Shares <= 0) return reply(CommandError.InvalidArgument, "Numero di azioni non valido");
        // The cast truncates, so 1000 shares at a 0.055 share allow 55 per order.
        long maxOrder = (long)(target.Shares.Total * sm.MaxDailyTradeShare);
        if (c.Shares > maxOrder) return reply(CommandError.Limit, $"Al massimo {maxOrder:N0} azioni per ordine");
        double ask = Corporate.Ask(w, target);
        if (c.MaxPrice.Cents > 0 && ask > c.MaxPrice.Cents)
            return reply(CommandError.Limit, $"Prezzo di mercato {Money.FromCentsRounded(ask)} sopra il limite");

        if (target.Id == company.Id) return Buyback(w, company, c.Shares, ask, reply);
        if (!target.Listed) return reply(CommandError.NotAllowed, target.Name + " non è quotata");
        long free = Corporate.FreeFloat(w, target);
        if (free < c.Shares) return reply(CommandError.InsufficientStock, $"Sul mercato ci sono solo {free:N0} azioni di {target.Name}");
        // Under the Disabled rule, no purchase may lift a holder's stake in the player company
        // above ControlShare of outstanding shares. For example, holding 400 of 1000 and buying
        // 200 gives 0.6, which fails against a 0.5 threshold.
        if (target.IsPlayer && w.Difficulty.PlayerTakeover == TakeoverRule.Disabled
            && (target.Shares.Of(company.Id) + c.Shares) / (double)target.Shares.Outstanding > sm.ControlShare)
            return reply(CommandError.NotAllowed, "Con questa difficoltà nessuno può controllare la compagnia del giocatore");
        var cost = Money.FromCentsRounded(c.Shares * ask);
        if (company.Cash < cost) return reply(CommandError.InsufficientFunds, $"Servono {cost}");

        // Cash goes to the external account, and shares leave the public pool for the buyer's
        // holding.
        w.Money.Transfer(Account.Of(company.Id), Account.External, cost, LedgerEntry.Shares);
        target.Shares.Public -= c.Shares;
        target.Shares.Add(company.Id, c.Shares);
        return reply(CommandError.None, $"Acquistate {c.Shares:N0} azioni di {target.Name} per {cost} ({target.Shares.FractionOf(company.Id) * 100:0.0} %)");
    }

    /// <summary>
    /// Buys back the company's own stock from the free float first. For a company in receivership,
    /// any shortfall is then bought from the receiver's holding at RansomPremium above the ask. For
    /// example, a request of 100 with a float of 60 and a receiver holding 30 buys 60 at the ask
    /// and 30 at the premium price, 90 in all. Both parts go back to the founder block.
    /// </summary>
    private static CommandResult Buyback(World w, Company company, long shares, double ask, RailCommandHandlers.Reply reply)
    {
        var sm = w.Data.Balance.StockMarket;
        long market = Math.Min(shares, Corporate.FreeFloat(w, company));
        long fromReceiver = 0;
        if (company.Receivership && company.ReceivershipBy.IsValid)
            fromReceiver = Math.Min(shares - market, company.Shares.Of(company.ReceivershipBy));
        if (market + fromReceiver <= 0) return reply(CommandError.NotAllowed, "Nessuna azione propria disponibile da riacquistare");
        double receiverPrice = ask * (1 + sm.RansomPremium);
        var costMarket = Money.FromCentsRounded(market * ask);
        var costRansom = Money.FromCentsRounded(fromReceiver * receiverPrice);
        // Both legs are checked together before any transfer, so either every leg that has shares
        // runs or none does.
        if (company.Cash < costMarket + costRansom) return reply(CommandError.InsufficientFunds, $"Servono {costMarket + costRansom}");
        if (market > 0)
        {
            w.Money.Transfer(Account.Of(company.Id), Account.External, costMarket, LedgerEntry.Shares);
            company.Shares.Public -= market;
            company.Shares.Founder += market;
        }
        if (fromReceiver > 0)
        {
            // The premium part is paid to the receiver's account rather than to the external
            // market, and the shares come out of its holding.
            w.Money.Transfer(Account.Of(company.Id), Account.Of(company.ReceivershipBy), costRansom, LedgerEntry.Shares);
            company.Shares.ByCompany[company.ReceivershipBy.Value] -= fromReceiver;
            company.Shares.Founder += fromReceiver;
        }
        return reply(CommandError.None, $"Riacquistate {market + fromReceiver:N0} azioni per {costMarket + costRansom}: il fondatore ha ora il {company.Shares.FounderFraction * 100:0.0} %");
    }

    /// <summary>
    /// Sells a held stake to the market at the bid price and credits the seller from the external
    /// account. A company's own shares can't be sold here, because new shares reach the market
    /// through Ipo.
    /// </summary>
    public static CommandResult SellShares(World w, Company company, SellSharesCommand c, RailCommandHandlers.Reply reply)
    {
        if (!TryCompany(w, c.Company, out var target) || target.Defunct) return reply(CommandError.NotFound, "Compagnia inesistente");
        if (target.Id == company.Id) return reply(CommandError.NotAllowed, "Per collocare azioni proprie serve la quotazione");
        // The holding check runs first, which guarantees that the seller's ByCompany entry exists
        // and is large enough for the subtraction below.
        if (c.Shares <= 0 || c.Shares > target.Shares.Of(company.Id)) return reply(CommandError.InvalidArgument, "Azioni insufficienti");
        long maxOrder = (long)(target.Shares.Total * w.Data.Balance.StockMarket.MaxDailyTradeShare);
        if (c.Shares > maxOrder) return reply(CommandError.Limit, $"Al massimo {maxOrder:N0} azioni per ordine");
        double bid = Corporate.BidPrice(w, target);
        // A positive MinPrice is a floor: the order fails if the bid is under it.
        if (c.MinPrice.Cents > 0 && bid < c.MinPrice.Cents)
            return reply(CommandError.Limit, $"Prezzo di mercato {Money.FromCentsRounded(bid)} sotto il limite");
        var proceeds = Money.FromCentsRounded(c.Shares * bid);
        target.Shares.ByCompany[company.Id.Value] -= c.Shares;
        target.Shares.Public += c.Shares;
        w.Money.Transfer(Account.External, Account.Of(company.Id), proceeds, LedgerEntry.Shares);
        return reply(CommandError.None, $"Vendute {c.Shares:N0} azioni di {target.Name} per {proceeds}");
    }

    /// <summary>
    /// The gross amount is the per-share cents times outstanding shares, so 5 cents on 200,000
    /// shares is 1,000,000 cents. The whole gross must be in cash before Dividends.Distribute pays
    /// it out.
    /// </summary>
    public static CommandResult PayDividend(World w, Company company, PayDividendCommand c, RailCommandHandlers.Reply reply)
    {
        if (c.PerShare.Cents <= 0) return reply(CommandError.InvalidArgument, "Dividendo non valido");
        var gross = new Money(c.PerShare.Cents * company.Shares.Outstanding);
        if (company.Cash < gross) return reply(CommandError.InsufficientFunds, $"Servono {gross}");
        Dividends.Distribute(w, company, gross);
        return reply(CommandError.None, $"Distribuiti {gross} di dividendi ({c.PerShare} per azione)");
    }

    /// <summary>
    /// Either bids in an open auction for the target's assets or opens a public takeover bid. The
    /// auction lookup comes before the defunct, tier and listing checks, so a defunct seller's
    /// auction can still receive bids.
    /// </summary>
    public static CommandResult LaunchBid(World w, Company company, LaunchBidCommand c, RailCommandHandlers.Reply reply)
    {
        var sm = w.Data.Balance.StockMarket;
        if (!TryCompany(w, c.Target, out var target)) return reply(CommandError.NotFound, "Compagnia inesistente");
        if (target.Id == company.Id) return reply(CommandError.InvalidArgument, "Non si può lanciare un'offerta su sé stessi");
        var active = w.Auctions.FirstOrDefault(a => a.Seller == target.Id && !a.Closed);
        if (active != null) return AuctionBid(w, company, target, active, c, reply);
        if (target.Defunct) return reply(CommandError.NotAllowed, target.Name + " non è più attiva");
        if (company.IsPlayer && !Tiers.Unlocks(w, company).HostileTakeover) return reply(CommandError.TierLocked, "Le scalate ostili si sbloccano al livello «Impero ferroviario»");
        if (!target.Listed) return reply(CommandError.NotAllowed, target.Name + " non è quotata");
        if (target.IsPlayer && w.Difficulty.PlayerTakeover == TakeoverRule.Disabled)
            return reply(CommandError.NotAllowed, "Con questa difficoltà la compagnia del giocatore non è scalabile");
        if (target.ControlledBy == company.Id) return reply(CommandError.NotAllowed, target.Name + " è già controllata");
        // Only one open bid per target is allowed at a time.
        if (w.Bids.Any(b => b.State == BidState.Open && b.Target == target.Id)) return reply(CommandError.NotAllowed, "C'è già un'offerta in corso su " + target.Name);

        // The premium is measured against the current share price, with Math.Max guarding against
        // division by zero. For example, offering 1200 cents on a 1000 cent price gives a premium
        // of 0.2.
        double premium = c.PricePerShare.Cents / Math.Max(0.01, target.SharePrice) - 1;
        if (premium < sm.BidPremiumMin - 1e-9 || premium > sm.BidPremiumMax + 1e-9)
            return reply(CommandError.Limit, $"Il premio deve stare tra il {sm.BidPremiumMin * 100:0} e il {sm.BidPremiumMax * 100:0} % sul prezzo di mercato ({Money.FromCentsRounded(target.SharePrice)})");
        double current = target.Shares.FractionOf(company.Id);
        // The target stake must exceed the current stake and be at most 1. The negation also
        // rejects NaN.
        if (!(c.TargetShare > current) || c.TargetShare > 1) return reply(CommandError.InvalidArgument, "Quota obiettivo non valida");
        // The count rounds up so that the target stake is actually reached. For example, 0.51 of
        // 1001 outstanding shares is 510.51, which becomes 511, and holding 100 leaves 411 to buy.
        // The whole cost must be in cash when the bid is launched.
        long toBuy = (long)Math.Ceiling(c.TargetShare * target.Shares.Outstanding) - target.Shares.Of(company.Id);
        var cost = new Money(toBuy * c.PricePerShare.Cents);
        if (company.Cash < cost) return reply(CommandError.InsufficientFunds, $"Servono {cost} per l'offerta");

        // The id comes from the post-incremented counter, and the bid stays open BidDurationDays
        // from today. Nothing is bought here; the bid only enters w.Bids.
        var bid = new TakeoverBid { Id = new BidId(w.NextIds.Bid++), Bidder = company.Id, Target = target.Id,
            PricePerShare = c.PricePerShare.Cents, TargetShare = c.TargetShare, StartDay = w.Clock.Day, EndDay = w.Clock.Day + sm.BidDurationDays };
        w.Bids.Add(bid);
        w.Events.Add(new GameEvent(w.Clock.Day, EventKind.Company, EventSeverity.Warning,
            $"{company.Name} lancia un'offerta pubblica su {target.Name}: {c.PricePerShare} per azione (+{premium * 100:0} %) fino al {c.TargetShare * 100:0} %", EntityKind.Company, target.Id.Value, company.Id));
        return reply(CommandError.None, $"Offerta lanciata su {target.Name} per {sm.BidDurationDays} giorni", bid.Id.Value);
    }

    /// <summary>
    /// The offer is the per-share price times total shares, giving one price for the seller's
    /// assets. checked turns an overflow into an OverflowException instead of wrapping. The offer
    /// must reach the minimum and strictly beat the best offer so far. Only the best bidder and
    /// price are recorded, and no cash moves.
    /// </summary>
    private static CommandResult AuctionBid(World w, Company company, Company seller, Auction a, LaunchBidCommand c, RailCommandHandlers.Reply reply)
    {
        long total = checked(c.PricePerShare.Cents * seller.Shares.Total);
        if (total < a.MinPriceCents) return reply(CommandError.Limit, $"Base d'asta {new Money(a.MinPriceCents)}");
        if (total <= a.BestPriceCents) return reply(CommandError.Limit, $"Serve più di {new Money(a.BestPriceCents)}");
        if (company.Cash.Cents < total) return reply(CommandError.InsufficientFunds, $"Servono {new Money(total)}");
        a.BestBidder = company.Id;
        a.BestPriceCents = total;
        return reply(CommandError.None, $"Offerta di {new Money(total)} per gli attivi di {seller.Name} (chiusura al giorno {a.EndDay})");
    }

    /// <summary>
    /// The target company is sent to Defend. Any other shareholder except the bidder joins or
    /// leaves the Accepted list. Holdings are checked only at the moment of the response.
    /// </summary>
    public static CommandResult RespondBid(World w, Company company, RespondBidCommand c, RailCommandHandlers.Reply reply)
    {
        var bid = w.Bids.FirstOrDefault(b => b.Id == c.Bid);
        if (bid == null || bid.State != BidState.Open) return reply(CommandError.NotFound, "Offerta inesistente o conclusa");
        var target = w.Company(bid.Target);
        if (company.Id == bid.Target) return Defend(w, company, bid, c, reply);
        if (company.Id == bid.Bidder) return reply(CommandError.NotAllowed, "L'offerente non può aderire alla propria offerta");
        long held = target.Shares.Of(company.Id);
        if (held <= 0) return reply(CommandError.NotAllowed, "La compagnia non possiede azioni di " + target.Name);
        if (!c.Accept) { bid.Accepted.Remove(company.Id); return reply(CommandError.None, "Adesione ritirata"); }
        // Adding only if absent keeps each company in Accepted at most once, however often it
        // accepts.
        if (!bid.Accepted.Contains(company.Id)) bid.Accepted.Add(company.Id);
        return reply(CommandError.None, $"Aderito all'offerta con {held:N0} azioni di {target.Name}");
    }

    /// <summary>
    /// Each defence records itself as one bit in bid.Defenses, shifted by its enum value, so
    /// several defences can be marked on the same bid.
    /// </summary>
    private static CommandResult Defend(World w, Company target, TakeoverBid bid, RespondBidCommand c, RailCommandHandlers.Reply reply)
    {
        var sm = w.Data.Balance.StockMarket;
        switch (c.Defense)
        {
            case BidDefense.Buyback:
            {
                double ask = Corporate.Ask(w, target);
                long free = Corporate.FreeFloat(w, target);
                // Negative cash counts as zero, and the count of affordable shares is rounded
                // down. For example, 10,000 cents at an ask of 300 buys 33 shares, further limited
                // by the free float.
                long buyable = (long)Math.Floor(Math.Max(0, target.Cash.Cents) / Math.Max(0.01, ask));
                long got = Math.Min(free, buyable);
                if (got <= 0) return reply(CommandError.InsufficientFunds, "Nessuna azione riacquistabile con la cassa disponibile");
                var cost = Money.FromCentsRounded(got * ask);
                w.Money.Transfer(Account.Of(target.Id), Account.External, cost, LedgerEntry.Shares);
                target.Shares.Public -= got;
                target.Shares.Founder += got; // tornano al fondatore
                bid.Defenses |= 1 << (int)BidDefense.Buyback;
                return reply(CommandError.None, $"Riacquistate {got:N0} azioni dal mercato per {cost}");
            }
            case BidDefense.ExtraDividend:
            {
                // The extra dividend is ExtraDividendCashShare of non-negative cash, and it also
                // raises ExtraSentiment by the configured boost.
                var gross = Money.FromCentsRounded(Math.Max(0, target.Cash.Cents) * sm.ExtraDividendCashShare);
                if (gross.Cents <= 0) return reply(CommandError.InsufficientFunds, "Cassa insufficiente per un dividendo straordinario");
                Dividends.Distribute(w, target, gross);
                target.ExtraSentiment += sm.ExtraDividendSentimentBoost;
                bid.Defenses |= 1 << (int)BidDefense.ExtraDividend;
                return reply(CommandError.None, $"Dividendo straordinario di {gross}: il titolo diventa più caro");
            }
            case BidDefense.WhiteKnight:
            {
                // The knight must exist, must not be defunct and must be neither the bidder nor
                // the target.
                if (!TryCompany(w, c.Knight, out var knight) || knight.Defunct || knight.Id == bid.Bidder || knight.Id == bid.Target)
                    return reply(CommandError.InvalidArgument, "Cavaliere bianco non valido");
                // An AI knight whose personality has TargetsPlayer set refuses to defend the
                // player's company. A missing personality yields null, which is not true, so the
                // knight does not refuse.
                if (!knight.IsPlayer && w.Data.Ai.Personalities.FirstOrDefault(p => p.Id == knight.AiPersonality)?.TargetsPlayer == true && target.IsPlayer)
                    return reply(CommandError.NotAllowed, knight.Name + " rifiuta di fare da cavaliere bianco");
                // The knight pays the bid price plus WhiteKnightPremium, and the number of shares
                // is bounded by both the free float and the knight's cash.
                double price = bid.PricePerShare * (1 + sm.WhiteKnightPremium);
                long free = Corporate.FreeFloat(w, target);
                long buyable = (long)Math.Floor(Math.Max(0, knight.Cash.Cents) / price);
                long got = Math.Min(free, buyable);
                if (got <= 0) return reply(CommandError.InsufficientFunds, knight.Name + " non ha cassa sufficiente");
                var cost = Money.FromCentsRounded(got * price);
                w.Money.Transfer(Account.Of(knight.Id), Account.External, cost, LedgerEntry.Shares);
                target.Shares.Public -= got;
                target.Shares.Add(knight.Id, got);
                bid.Knight = knight.Id;
                bid.Defenses |= 1 << (int)BidDefense.WhiteKnight;
                w.Events.Add(new GameEvent(w.Clock.Day, EventKind.Company, EventSeverity.Info, $"{knight.Name} interviene come cavaliere bianco e compra {got:N0} azioni di {target.Name}", EntityKind.Company, target.Id.Value, knight.Id));
                return reply(CommandError.None, $"{knight.Name} compra {got:N0} azioni dal mercato");
            }
            // Reject and any other value fall here, marking the bid without moving shares or cash.
            default:
                bid.Defenses |= 1 << (int)BidDefense.Reject;
                return reply(CommandError.None, "Offerta respinta: il consiglio invita gli azionisti a non aderire");
        }
    }

    /// <summary>
    /// Absorbs a subsidiary the caller controls once MergeAfterDays have passed since control
    /// began. The caller's cash must cover the minority shares at the current price. For example,
    /// 300 outside shares at 500 cents need 150,000 cents. The merge itself is done by
    /// Corporate.Merge.
    /// </summary>
    public static CommandResult MergeCompany(World w, Company company, MergeCompanyCommand c, WorldContext ctx, RailCommandHandlers.Reply reply)
    {
        var sm = w.Data.Balance.StockMarket;
        if (!TryCompany(w, c.Subsidiary, out var sub) || sub.Defunct) return reply(CommandError.NotFound, "Compagnia inesistente");
        if (sub.ControlledBy != company.Id) return reply(CommandError.NotAllowed, sub.Name + " non è controllata dalla compagnia");
        if (w.Clock.Day - sub.ControlSinceDay < sm.MergeAfterDays)
            return reply(CommandError.InsufficientStock, $"La fusione è possibile dopo {sm.MergeAfterDays} giorni di controllo");
        double outside = (sub.Shares.Outstanding - sub.Shares.Of(company.Id)) * sub.SharePrice;
        if (company.Cash.Cents < outside) return reply(CommandError.InsufficientFunds, $"Servono {Money.FromCentsRounded(outside)} per liquidare le minoranze");
        // The player's company can only be absorbed once GameOver is set.
        if (sub.IsPlayer && w.GameOver == null) return reply(CommandError.NotAllowed, "La compagnia del giocatore non si può incorporare finché la partita è in corso");
        Corporate.Merge(ctx, company, sub);
        return reply(CommandError.None, sub.Name + " incorporata");
    }

    /// <summary>
    /// Bounds-checks the id against the company list. On failure the out value is null, so callers
    /// must test the result before using it. Defunct companies are still returned.
    /// </summary>
    private static bool TryCompany(World w, CompanyId id, out Company c)
    {
        c = null!;
        if (!id.IsValid || id.Value >= w.Companies.Count) return false;
        c = w.Companies[id.Value];
        return true;
    }
}
