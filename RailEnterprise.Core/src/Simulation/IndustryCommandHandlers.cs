/*
 * Validates and applies a company's commands on industries: buying an unowned one, setting its
 * maintenance budget, scheduling an overhaul or an upgrade, and ordering extra spare parts. Each
 * public handler runs its checks in a fixed order and returns through the supplied reply delegate
 * at the first failure, with an error code and a message. Only when every check passes does it
 * change the Industry and reply with CommandError.None. Ownership lookups go through TryOwned,
 * which builds on TryIndustry, so bad or closed ids become NotFound and other companies'
 * industries become NotAllowed.
 */
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation;

/// <summary>
/// Handler deterministici delle industrie del giocatore: acquisto al valore stimato a prezzo chiaro,
/// politica di budget, lavori di revisione/ammodernamento e ordine dei ricambi.
/// </summary>
public static class IndustryCommandHandlers
{
    /// <summary>Acquista un'industria libera a un'offerta non inferiore al valore stimato: la cassa
    /// della compagnia passa all'esterno e l'industria diventa sua.</summary>
    public static CommandResult BuyIndustry(World w, Company company, BuyIndustryCommand c, RailCommandHandlers.Reply reply)
    {
        // The tier gate comes first, so a locked company gets TierLocked even for an id that does
        // not exist.
        if (!Systems.Tiers.Unlocks(w, company).BuyIndustry)
            return reply(CommandError.TierLocked, "L'acquisto di industrie si sblocca al livello «Compagnia nazionale»");
        if (!TryIndustry(w, c.Industry, out var ind) || ind.Closed) return reply(CommandError.NotFound, "Industria inesistente");
        // This must stay before the next check: an industry the company already owns also has a
        // valid Owner, and would otherwise be reported as belonging to someone else.
        if (ind.Owner == company.Id) return reply(CommandError.NotAllowed, $"{ind.Name} è già della compagnia");
        if (ind.Owner.IsValid) return reply(CommandError.NotAllowed, $"{ind.Name} appartiene a {w.Company(ind.Owner).Name}");
        // Industries at level zero or below cannot be bought.
        if (ind.Level <= 0) return reply(CommandError.NotAllowed, $"{ind.Name} è inattiva e non è in vendita");
        var value = IndustryMath.Valuation(w, ind);
        // An offer equal to the valuation passes: with a value of 50000, an offer of 50000 is
        // accepted and 49999 is refused.
        if (c.Offer < value) return reply(CommandError.InvalidArgument, $"Offerta troppo bassa: i proprietari chiedono almeno {value}");
        if (company.Cash < c.Offer) return reply(CommandError.InsufficientFunds, "Cassa insufficiente");
        // The offer is charged, not the valuation, so overpaying is allowed. The money goes to the
        // external account rather than to another company.
        w.Money.Transfer(Account.Of(company.Id), Account.External, c.Offer, LedgerEntry.IndustryPurchase);
        ind.Owner = company.Id;
        ind.AcquiredDay = w.Clock.Day;
        // The high-margin month count restarts from zero for the new owner.
        ind.MonthsHighMargin = 0;
        w.Events.Add(new GameEvent(w.Clock.Day, EventKind.Industry, EventSeverity.Info,
            $"{company.Name} acquista {ind.Name} per {c.Offer}", EntityKind.Industry, ind.Id.Value, company.Id));
        // The industry index is returned as the result value.
        return reply(CommandError.None, $"{ind.Name} acquistata per {c.Offer}", ind.Id.Value);
    }

    /// <summary>Imposta il budget di mantenimento (nessuno/base/alto) di un'industria propria.</summary>
    public static CommandResult SetPolicy(World w, Company company, SetIndustryPolicyCommand c, RailCommandHandlers.Reply reply)
    {
        if (!TryOwned(w, company, c.Industry, out var ind, out var bad))
            return reply(bad.Code, bad.Reason);
        // The byte comparison rejects any value above High that a caller could cast into the enum.
        if ((byte)c.Budget > (byte)IndustryBudget.High) return reply(CommandError.InvalidArgument, "Budget non valido");
        ind.Budget = c.Budget;
        // The balance entry is only read to describe the new budget in the reply. For example, 2
        // spare parts per level per month at level 3 is reported as 6 parts a month.
        var b = w.Data.Balance.IndustryMaintenance.For(c.Budget);
        return reply(CommandError.None, $"{ind.Name}: budget {BudgetName(c.Budget)} " +
            $"(recupero {b.RecoveryPerDay:0.00} punti al giorno, {b.CostShareOfRevenue * 100.0:0} % dei ricavi, " +
            $"{b.SparePartsPerLevelPerMonth * ind.Level} ricambi al mese)");
    }

    /// <summary>Programma una revisione generale di un'industria propria attiva, non ferma e senza
    /// altri lavori in programma.</summary>
    public static CommandResult Overhaul(World w, Company company, OverhaulIndustryCommand c, RailCommandHandlers.Reply reply)
    {
        if (!TryOwned(w, company, c.Industry, out var ind, out var bad))
            return reply(bad.Code, bad.Reason);
        if (ind.Level <= 0) return reply(CommandError.NotAllowed, $"{ind.Name} è inattiva");
        if (ind.IsStopped(w.Clock.Day)) return reply(CommandError.NotAllowed, $"{ind.Name} è già ferma");
        // Only one pending job is allowed at a time, so an overhaul and an upgrade exclude each
        // other.
        if (ind.PendingWork != IndustryWork.None) return reply(CommandError.NotAllowed, $"{ind.Name} ha già un lavoro programmato");
        var mb = w.Data.Balance.IndustryMaintenance;
        ind.PendingWork = IndustryWork.Overhaul;
        // Machinery stock is not checked here; the reply only shows the requirement next to the
        // current stock.
        int machinery = IndustryMath.MachineryRequired(ind, mb);
        return reply(CommandError.None,
            $"{ind.Name}: revisione programmata ({mb.OverhaulDays} giorni di fermo); servono {machinery} macchinari " +
            $"(in scorta {ind.Machinery}) e personale almeno all'{mb.OverhaulMinStaffCoverage * 100.0:0} %");
    }

    /// <summary>Programma l'ammodernamento al livello successivo: richiede cassa sufficiente a coprirne il costo.</summary>
    public static CommandResult Upgrade(World w, Company company, UpgradeIndustryCommand c, RailCommandHandlers.Reply reply)
    {
        if (!TryOwned(w, company, c.Industry, out var ind, out var bad))
            return reply(bad.Code, bad.Reason);
        if (ind.Level <= 0) return reply(CommandError.NotAllowed, $"{ind.Name} è inattiva");
        // The upgrade goes to Level + 1, so an industry already at MaxLevel is refused.
        if (ind.Level >= w.Data.Balance.Growth.MaxLevel) return reply(CommandError.NotAllowed, $"{ind.Name} è già al livello massimo");
        if (ind.IsStopped(w.Clock.Day)) return reply(CommandError.NotAllowed, $"{ind.Name} è ferma");
        if (ind.PendingWork != IndustryWork.None) return reply(CommandError.NotAllowed, $"{ind.Name} ha già un lavoro programmato");
        var cost = IndustryMaintenanceSystem.UpgradeCost(ind);
        // Cash is only checked; this handler moves no money.
        if (company.Cash < cost) return reply(CommandError.InsufficientFunds, $"Servono {cost} per l'ammodernamento");
        var mb = w.Data.Balance.IndustryMaintenance;
        ind.PendingWork = IndustryWork.Upgrade;
        int machinery = IndustryMath.MachineryRequired(ind, mb);
        return reply(CommandError.None,
            $"{ind.Name}: ammodernamento al livello {ind.Level + 1} programmato ({cost}, {mb.UpgradeDays} giorni); " +
            $"servono {machinery} macchinari (in scorta {ind.Machinery})");
    }

    /// <summary>Ordine manuale dei ricambi, oltre la scorta della politica: limitato dal balance.</summary>
    public static CommandResult OrderParts(World w, Company company, OrderPartsCommand c, RailCommandHandlers.Reply reply)
    {
        if (!TryOwned(w, company, c.Industry, out var ind, out var bad))
            return reply(bad.Code, bad.Reason);
        int max = w.Data.Balance.IndustryMaintenance.MaxOrderedParts;
        // Zero is accepted. Because the next line assigns rather than adds, zero replaces any
        // earlier order.
        if (c.Quantity < 0 || c.Quantity > max) return reply(CommandError.InvalidArgument, $"Ordine tra 0 e {max} unità");
        ind.PartsOrdered = c.Quantity;
        string unit = w.Data.Goods[w.Data.SparePartsGood].Unit;
        return reply(CommandError.None, $"{ind.Name}: ordinati {c.Quantity} {unit} di ricambi oltre la scorta della politica (scorta attuale {ind.SpareParts})");
    }

    /// <summary>Etichetta del budget: nessuno/base/alto.</summary>
    public static string BudgetName(IndustryBudget b) => b switch
    {
        IndustryBudget.None => "Nessuno",
        IndustryBudget.High => "Alto",
        _ => "Base",
    };

    private static bool TryIndustry(World w, IndustryId id, out Industry ind)
    {
        // Gives the out parameter a value on the failure path; callers must not use it when false
        // is returned.
        ind = default!;
        // Rejects invalid ids and indices beyond the industry list before indexing.
        if (!id.IsValid || id.Value >= w.Industries.Count) return false;
        ind = w.Industries[id.Value];
        return true;
    }

    private static bool TryOwned(World w, Company company, IndustryId id, out Industry ind, out (CommandError Code, string Reason) error)
    {
        error = default;
        // Closed industries are reported as not found, as in BuyIndustry.
        if (!TryIndustry(w, id, out ind) || ind.Closed) { error = (CommandError.NotFound, "Industria inesistente"); return false; }
        if (ind.Owner != company.Id) { error = (CommandError.NotAllowed, "L'industria non appartiene alla compagnia"); return false; }
        return true;
    }
}
