/*
 * Handlers for the player's maintenance commands: reserve trains, maintenance policies, workshop
 * bookings, depot spare-part targets, and accepting or rejecting agreements with industries. Each
 * handler checks the command against the world and the issuing company, changes train, line,
 * depot, company or agreement state, and reports through the reply delegate, whose CommandResult
 * it returns. A failed check returns early with an error code. Trains are looked up through
 * TryTrain, so a train that belongs to another company or has been removed is reported as not
 * found.
 */
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation;

/// <summary>La manutenzione a disposizione del giocatore.</summary>
public static class MaintenanceCommandHandlers
{
    /// <summary>
    /// Making a train a reserve needs a live home depot and no line it is already covering. The
    /// train then drops any line and is sent home unless it is already there or tied up in
    /// maintenance.
    /// </summary>
    public static CommandResult SetReserve(World w, Company company, SetReserveCommand c, RailCommandHandlers.Reply reply)
    {
        if (!TryTrain(w, c.Train, company, out var t))
            return reply(CommandError.NotFound, "Treno inesistente");

        // Clearing the flag skips every other check and leaves the train's destination and line as
        // they are.
        if (!c.Reserve)
        {
            t.Reserve = false;
            return reply(CommandError.None, $"{t.Name} non è più una riserva");
        }

        if (t.Covering.IsValid)
            return reply(CommandError.NotAllowed, $"{t.Name} sta già coprendo una linea");

        // Both conditions are needed: an invalid HomeDepot would break the Depots index, and a
        // depot that is no longer alive cannot take the reserve.
        if (!t.HomeDepot.IsValid || !w.Network.IsAlive(w.Network.Depots[t.HomeDepot.Value]))
            return reply(CommandError.NotAllowed, "Il treno non ha un deposito di appartenenza");

        t.Reserve = true;

        // Una riserva non serve alcuna linea. Se non è già al suo deposito,
        // né in officina o prenotata per la manutenzione, la si manda lì.
        if (t.Line.IsValid)
        {
            // LineGraphs.Touch runs only when a line was actually removed, so a train with no line
            // does not touch the graphs.
            t.Line = LineId.None;
            w.LineGraphs.Touch();
        }

        var home = w.Network.Depots[t.HomeDepot.Value];
        // A train in the workshop or booked at a MaintenanceDepot keeps that trip; it is not
        // redirected home.
        if (t.AtNode != home.Node && !t.InWorkshop && !t.MaintenanceDepot.IsValid)
        {
            t.GoingToDepot = home.Id;
            // A train stuck in NoRoute is set back to Waiting so the new depot destination can be
            // acted on.
            if (t.State == TrainState.NoRoute) t.State = TrainState.Waiting;
        }

        return reply(CommandError.None, $"{t.Name} è una riserva del {home.Name}");
    }

    public static CommandResult SetPolicy(World w, Company company, SetMaintenancePolicyCommand c, RailCommandHandlers.Reply reply)
    {
        // Each unknown string is mapped to the out-of-range value 255 so that it can be told apart
        // from null, which "inherit" and the empty string produce.
        var policy = c.Policy switch
        {
            "economy" => MaintenancePolicy.Economy,
            "standard" => MaintenancePolicy.Standard,
            "thorough" => MaintenancePolicy.Thorough,
            "" or "inherit" => (MaintenancePolicy?)null,
            _ => (MaintenancePolicy?)(MaintenancePolicy)255
        };
        if ((byte?)policy == 255)
            return reply(CommandError.InvalidArgument, "Politica: economy, standard, thorough o inherit");

        // A null policy is described as the general one in every reply.
        string name = policy is { } p ? w.Data.Maintenance.Policy(p).NameIt : "quella generale";

        switch (c.Scope)
        {
            case MaintenanceScope.Company:
                // The fleet policy is the one lines and trains fall back to, so the Company scope
                // cannot be set to inherit.
                if (policy is null)
                    return reply(CommandError.InvalidArgument, "La flotta richiede una politica");
                company.MaintenancePolicy = policy.Value;
                return reply(CommandError.None, $"Politica di manutenzione della flotta: {name}");

            case MaintenanceScope.Line:
                // Short-circuit order matters here: the range test comes before any
                // w.Lines[c.Target] access. Lines owned by other companies or removed are reported
                // as not found.
                if (c.Target < 0 || c.Target >= w.Lines.Count ||
                    w.Lines[c.Target].Owner != company.Id || w.Lines[c.Target].Removed)
                    return reply(CommandError.NotFound, "Linea inesistente");
                w.Lines[c.Target].Policy = policy;
                return reply(CommandError.None, $"{w.Lines[c.Target].Name}: politica {name}");

            case MaintenanceScope.Train:
                // For the Train scope, Target is read as a train index.
                if (!TryTrain(w, new TrainId(c.Target), company, out var t))
                    return reply(CommandError.NotFound, "Treno inesistente");
                t.Policy = policy;
                return reply(CommandError.None, $"{t.Name}: politica {name}");

            default:
                return reply(CommandError.InvalidArgument, "Ambito sconosciuto");
        }
    }

    public static CommandResult ScheduleService(World w, Company company, ScheduleServiceCommand c,
        WorldContext ctx, RailCommandHandlers.Reply reply)
    {
        if (!TryTrain(w, c.Train, company, out var t))
            return reply(CommandError.NotFound, "Treno inesistente");

        var maintenance = w.Data.Maintenance;
        int interventionIndex = maintenance.InterventionIndex(c.Intervention);
        // Only interventions whose Effect is Inspection, Service or Overhaul can be booked by
        // hand. An unknown name gives a negative index and is rejected the same way.
        if (interventionIndex < 0 || maintenance.Interventions[interventionIndex].Effect is not
                (InterventionEffect.Inspection or InterventionEffect.Service or InterventionEffect.Overhaul))
            return reply(CommandError.InvalidArgument, "Intervento: inspection, service o overhaul");

        // These checks run in order, so a train with no vehicles gets that reply even if it is
        // also in the workshop or broken.
        if (t.Vehicles.Count == 0)
            return reply(CommandError.NotAllowed, "Treno senza veicoli");
        if (t.InWorkshop)
            return reply(CommandError.NotAllowed, $"{t.Name} è già in officina");
        if (t.State == TrainState.Broken)
            return reply(CommandError.NotAllowed, $"{t.Name} attende il soccorso");
        if (t.Failure != FailureKind.None)
            return reply(CommandError.NotAllowed, $"{t.Name} ha un guasto: prima la riparazione");

        var intervention = maintenance.Interventions[interventionIndex];
        // The parts count is worked out before booking. It is passed with requireParts set, and it
        // appears in the failure message when it is above zero.
        int parts = Fleet.PartsFor(w, t, intervention);

        // CancelBooking runs before Book is tried, even when Book then fails.
        FleetMaintenanceSystem.CancelBooking(t);
        if (!FleetMaintenanceSystem.Book(ctx, t, interventionIndex, parts, requireParts: true))
            return reply(CommandError.NotFound,
                parts > 0 ? $"Nessun deposito raggiungibile con {parts} ricambi" : "Nessun deposito raggiungibile");

        // The depot is read back from the train's MaintenanceDepot after a successful Book, and
        // its id goes back with the reply.
        var depot = w.Network.Depots[t.MaintenanceDepot!.Value];
        return reply(CommandError.None,
            $"{t.Name}: {intervention.NameIt.ToLowerInvariant()} prenotato a {depot.Name}", depot.Id.Value);
    }

    /// <summary>
    /// With an industry set, the command is handed to IndustryCommandHandlers. Without one, it only
    /// sets the depot's PartsTarget and buys nothing.
    /// </summary>
    public static CommandResult OrderParts(World w, Company company, OrderPartsCommand c, RailCommandHandlers.Reply reply)
    {
        // Con un'industria è un ordine di acquisto; altrimenti si fissa la
        // scorta desiderata di ricambi del deposito.
        if (c.Industry.IsValid)
            return IndustryCommandHandlers.OrderParts(w, company, c, reply);

        // The range test guards the Depots index before ownership and liveness are checked.
        if (!c.Depot.IsValid || c.Depot.Value >= w.Network.Depots.Count)
            return reply(CommandError.NotFound, "Deposito inesistente");
        var depot = w.Network.Depots[c.Depot.Value];
        if (depot.Owner != company.Id || !w.Network.IsAlive(depot))
            return reply(CommandError.NotFound, "Deposito inesistente");

        int max = w.Data.Maintenance.Depots.MaxSpareParts;
        // Both bounds are inclusive: with a maximum of 50, a quantity of 50 is accepted and 51 is
        // rejected.
        if (c.Quantity < 0 || c.Quantity > max)
            return reply(CommandError.InvalidArgument, $"Scorta tra 0 e {max} casse");

        depot.PartsTarget = c.Quantity;
        string unit = w.Data.Goods[w.Data.SparePartsGood].Unit;
        // The reply shows the new target next to the stock held now, read from SpareParts.
        return reply(CommandError.None,
            $"{depot.Name}: scorta desiderata di ricambi {c.Quantity} {unit} (oggi {depot.SpareParts})");
    }

    // --- Le convenzioni con le aziende ---

    public static CommandResult AcceptAgreement(World w, Company company, AcceptAgreementCommand c,
        RailCommandHandlers.Reply reply)
    {
        // Agreements are found by a linear search on Id. A match proposed to another carrier is
        // reported as not found.
        var agreement = w.Agreements.FirstOrDefault(x => x.Id == c.Agreement);
        if (agreement is null || agreement.Carrier != company.Id)
            return reply(CommandError.NotFound, "Convenzione inesistente");
        // Only a Proposed agreement can be accepted or rejected, so a second answer to the same
        // agreement is refused.
        if (agreement.State != AgreementState.Proposed)
            return reply(CommandError.NotAllowed, "La convenzione non è più in attesa di risposta");

        var balance = w.Data.Balance.Employment.Agreements;
        agreement.State = AgreementState.Active;
        agreement.StartDay = w.Clock.Day;
        // The duration is multiplied in long arithmetic. With 12 months and 30 days per month, an
        // agreement accepted on day 100 ends on day 460.
        agreement.EndDay = w.Clock.Day + balance.DurationMonths * (long)w.Calendar.DaysPerMonth;
        // Coverage starts at 1 and ShortDays at 0 from the day of acceptance.
        agreement.Coverage = 1;
        agreement.ShortDays = 0;

        var industry = w.Industries[agreement.Industry!.Value];
        return reply(CommandError.None,
            $"Convenzione con {industry.Name}: {agreement.SeatsPerDay} posti al giorno per {agreement.MonthlyFee} al mese");
    }

    public static CommandResult RejectAgreement(World w, Company company, RejectAgreementCommand c,
        RailCommandHandlers.Reply reply)
    {
        var agreement = w.Agreements.FirstOrDefault(x => x.Id == c.Agreement);
        if (agreement is null || agreement.Carrier != company.Id)
            return reply(CommandError.NotFound, "Convenzione inesistente");
        if (agreement.State != AgreementState.Proposed)
            return reply(CommandError.NotAllowed, "La convenzione non è più in attesa di risposta");

        // Rejection also sets EndDay to today, closing the agreement on the day it was refused.
        agreement.State = AgreementState.Rejected;
        agreement.EndDay = w.Clock.Day;
        return reply(CommandError.None, $"Convenzione con {w.Industries[agreement.Industry!.Value].Name} rifiutata");
    }

    /// <summary>
    /// Returns true only for a train with a valid, in-range id that the company owns and that is
    /// not removed. The out value may hold another company's train when the result is false, so
    /// callers return before using it.
    /// </summary>
    private static bool TryTrain(World w, TrainId id, Company company, out Train train)
    {
        train = null!;
        if (!id.IsValid || id.Value >= w.Trains.Count) return false;
        train = w.Trains[id.Value];
        return train.Owner == company.Id && !train.Removed;
    }
}
