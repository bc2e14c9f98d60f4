using System;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Distribuzione dei dividendi ai soci in proporzione alle azioni possedute.
/// </summary>
public static class Dividends
{
    /// <summary>Le quote delle società azioniste vanno sui loro conti; il resto (flottante e
    /// fondatore) esce verso il conto esterno. Il totale viene registrato nell'anello dei
    /// dividendi del mese corrente.</summary>
    public static void Distribute(World w, Company payer, Money total)
    {
        var shares = payer.Shares;
        long outstanding = shares.Outstanding;
        if (outstanding <= 0 || total.Cents <= 0) return;
        double perShare = (double)total.Cents / outstanding;
        long paid = 0;
        for (int i = 0; i < shares.ByCompany.Length; i++)
        {
            long n = shares.ByCompany[i];
            // Shares the payer holds in itself get no transfer, so their portion ends up in the
            // external remainder.
            if (n <= 0 || i == payer.Id.Value) continue;
            var amount = Money.FromCentsRounded(n * perShare);
            w.Money.Transfer(Account.Of(payer.Id), Account.Of(new CompanyId(i)), amount, LedgerEntry.Dividends);
            paid += amount.Cents;
        }
        // The remainder covers the founder, the public float, self-held shares and per-holder
        // rounding.
        var rest = new Money(total.Cents - paid);
        if (rest.Cents > 0)
            w.Money.Transfer(Account.Of(payer.Id), Account.External, rest, LedgerEntry.Dividends);
        // Booked in the current month's slot. UpdatePrices sums this ring into the dividend yield.
        payer.DividendRing[payer.ProfitRingIndex] += total.Cents;
    }
}

/// <summary>
/// Tier di «sviluppo aziendale» (bp.md): gradini definiti nei dati, raggiunti per patrimonio
/// netto, rating e città collegate, ciascuno con i propri sblocchi. Si sale in automatico,
/// mai si scende.
/// </summary>
public static class Tiers
{
    public static TierUnlocks Unlocks(World w, Company c)
        => w.Data.Tiers.Tiers[Math.Clamp(c.Tier, 1, w.Data.Tiers.Tiers.Count) - 1].Unlocks;

    /// <summary>Controlla i requisiti del tier successivo; salita in cascata se ne avanzano più
    /// d'uno in un colpo. Ogni salita è un evento e un titolo di cronaca.</summary>
    public static void Evaluate(WorldContext ctx, Company c)
    {
        var w = ctx.World;
        var tiers = w.Data.Tiers.Tiers;
        // tiers[c.Tier] is the next level because list index = level - 1. The loop only moves
        // upward.
        while (c.Tier < tiers.Count && Meets(w, c, tiers[c.Tier].Requirements))
        {
            var next = tiers[c.Tier];
            c.Tier = next.Level;
            Corporate.Milestone(w, c, "diventa «" + next.NameIt + "»");
            ctx.Emit(new GameEvent(ctx.Day, EventKind.Company, EventSeverity.Info,
                $"{c.Name} diventa «{next.NameIt}» (livello {next.Level})",
                EntityKind.Company, c.Id.Value, c.Id));
        }
    }

    public static bool Meets(World w, Company c, TierRequirements req)
    {
        if (c.NetWorth.Cents < req.NetWorth) return false;
        if (c.Rating > req.CreditRating) return false; // un valore minore è un rating migliore
        return ConnectedTowns(w, c.Id, req.ConnectedTownsOver.Population) >= req.ConnectedTownsOver.Count;
    }

    /// <summary>Città con almeno minPopulation abitanti toccate da stazioni proprie, ancora in
    /// esercizio e servite da un treno della società. Ogni città conta una sola volta.</summary>
    public static int ConnectedTowns(World w, CompanyId company, int minPopulation)
    {
        var served = ServedStations(w, company);
        var counted = new bool[w.Towns.Count];
        int connected = 0;
        foreach (var st in w.Network.Stations)
        {
            // A station counts only if it is owned, in service and served by one of the company's
            // trains.
            if (st.Owner != company || !served[st.Id.Value] || !w.Network.IsAlive(st)) continue;
            foreach (var t in st.Towns)
            {
                if (counted[t.Value] || w.Towns[t.Value].Population < minPopulation) continue;
                counted[t.Value] = true;
                connected++;
            }
        }
        return connected;
    }

    /// <summary>Stazioni servite: tutte le fermate delle linee proprie su cui viaggia almeno un
    /// treno proprio.</summary>
    public static bool[] ServedStations(World w, CompanyId company)
    {
        var served = new bool[w.Lines.Count];
        foreach (var tr in w.Trains)
            if (tr.Owner == company && tr.Line.IsValid && !tr.Removed) served[tr.Line.Value] = true;
        var stations = new bool[w.Network.Stations.Count];
        foreach (var l in w.Lines)
            if (l.Owner == company && !l.Removed && served[l.Id.Value])
                foreach (var s in l.Stops) stations[s.Station.Value] = true;
        return stations;
    }
}
