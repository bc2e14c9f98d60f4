/*
 * Executes one game command on behalf of a company. Execute first checks that the issuer exists,
 * has not been merged or gone bankrupt, and is not a player company acting after the game has
 * ended. It then switches on the command's runtime type. Loan requests and repayments are handled
 * in this class; every other known command goes to the industry, corporate, rail or maintenance
 * handler classes. Each result built here comes from one of two local functions that stamp it with
 * the issuer, sequence number, command type and current tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Simulation.Systems;

namespace RailEnterprise.Core.Simulation;

/// <summary>Validates the issuing company and dispatches each command to its handler in the <c>*CommandHandlers</c> classes.</summary>
public static class CommandProcessor
{
    /// <summary>
    /// The checks run in a fixed order, and the first one that fails decides the error. The range
    /// check must come before the index lookup: with three companies, an issuer value of 3 returns
    /// UnknownCompany instead of throwing.
    /// </summary>
    public static CommandResult Execute(World w, GameCommand command, WorldContext ctx)
    {
        CompanyId issuer = command.Issuer;
        // The issuer's value is used directly as an index into w.Companies.
        if (!issuer.IsValid || issuer.Value >= w.Companies.Count)
            return Fail(CommandError.UnknownCompany, "Compagnia sconosciuta");
        Company company = w.Companies[issuer.Value];
        // Merged is checked before Bankrupt, so a company that is both merged and bankrupt gets
        // NotAllowed.
        if (company.Merged)
            return Fail(CommandError.NotAllowed, "La compagnia è stata incorporata");
        if (company.Bankrupt)
            return Fail(CommandError.Bankrupt, "La compagnia è in bancarotta");
        // Only player companies are blocked once GameOver is set; other companies can still issue
        // commands.
        if (company.IsPlayer && w.GameOver is not null)
            return Fail(CommandError.NotAllowed, "Partita conclusa: si osserva il mondo senza poter dare comandi");

        switch (command)
        {
            // The loan methods receive Fail, which never fills Created. The delegated handlers
            // receive Ok, which can report the ids of created objects.
            case TakeLoanCommand c: return TakeLoan(w, company, c, Fail);
            case RepayLoanCommand c: return RepayLoan(w, company, c, Fail);

            case SetIndustryPolicyCommand c: return IndustryCommandHandlers.SetPolicy(w, company, c, Ok);
            case BuyIndustryCommand c: return IndustryCommandHandlers.BuyIndustry(w, company, c, Ok);
            case OverhaulIndustryCommand c: return IndustryCommandHandlers.Overhaul(w, company, c, Ok);
            case UpgradeIndustryCommand c: return IndustryCommandHandlers.Upgrade(w, company, c, Ok);

            case IpoCommand c: return CorporateCommandHandlers.Ipo(w, company, c, Ok);
            case BuySharesCommand c: return CorporateCommandHandlers.BuyShares(w, company, c, Ok);
            case SellSharesCommand c: return CorporateCommandHandlers.SellShares(w, company, c, Ok);
            case PayDividendCommand c: return CorporateCommandHandlers.PayDividend(w, company, c, Ok);
            case LaunchBidCommand c: return CorporateCommandHandlers.LaunchBid(w, company, c, Ok);
            case RespondBidCommand c: return CorporateCommandHandlers.RespondBid(w, company, c, Ok);
            case MergeCompanyCommand c: return CorporateCommandHandlers.MergeCompany(w, company, c, ctx, Ok);

            case BuildTrackCommand c: return RailCommandHandlers.BuildTrack(w, company, c, Ok);
            case BuildStationCommand c: return RailCommandHandlers.BuildStation(w, company, c, Ok);
            case BuildDepotCommand c: return RailCommandHandlers.BuildDepot(w, company, c, Ok);
            case PlaceSignalCommand c: return RailCommandHandlers.PlaceSignal(w, company, c, Ok);
            case DemolishCommand c: return RailCommandHandlers.Demolish(w, company, c, Ok);

            case RenewTrackCommand c: return RailCommandHandlers.RenewTrack(w, company, c, Ok);
            case UpgradeTrackCommand c: return RailCommandHandlers.UpgradeTrack(w, company, c, Ok);

            case BuyVehicleCommand c: return RailCommandHandlers.BuyVehicle(w, company, c, Ok);
            case SellVehicleCommand c: return RailCommandHandlers.SellVehicle(w, company, c, Ok);
            case ComposeTrainCommand c: return RailCommandHandlers.ComposeTrain(w, company, c, Ok);
            case CreateLineCommand c: return RailCommandHandlers.CreateLine(w, company, c, Ok);
            case EditLineCommand c: return RailCommandHandlers.EditLine(w, company, c, Ok);
            case AssignTrainCommand c: return RailCommandHandlers.AssignTrain(w, company, c, Ok);
            case SendToDepotCommand c: return RailCommandHandlers.SendToDepot(w, company, c, Ok);

            case SetReserveCommand c: return MaintenanceCommandHandlers.SetReserve(w, company, c, Ok);
            case SetMaintenancePolicyCommand c: return MaintenanceCommandHandlers.SetPolicy(w, company, c, Ok);
            case ScheduleServiceCommand c: return MaintenanceCommandHandlers.ScheduleService(w, company, c, ctx, Ok);
            case OrderPartsCommand c: return MaintenanceCommandHandlers.OrderParts(w, company, c, Ok);
            case AcceptAgreementCommand c: return MaintenanceCommandHandlers.AcceptAgreement(w, company, c, Ok);
            case RejectAgreementCommand c: return MaintenanceCommandHandlers.RejectAgreement(w, company, c, Ok);

            // Command types with no case here are refused as NotImplemented.
            default: return Fail(CommandError.NotImplemented, $"Comando {command.Type} non ancora disponibile");
        }

        // Builds a result from the outer command and tick, leaving Created unset.
        CommandResult Fail(CommandError error, string message) =>
            new(command.Issuer, command.Seq, command.Type, error, message, ctx.Tick);

        // Created ids are kept only when the error is None. A handler that passes
        // InsufficientFunds together with id 7 produces an empty Created array.
        CommandResult Ok(CommandError error, string message, params int[] created) =>
            new(command.Issuer, command.Seq, command.Type, error, message, ctx.Tick)
            { Created = error is CommandError.None ? created : Array.Empty<int>() };
    }

    private static CommandResult TakeLoan(World w, Company company, TakeLoanCommand c, Func<CommandError, string, CommandResult> result)
    {
        // A zero or negative amount is rejected before any credit is checked.
        if (c.Amount.Cents <= 0) return result(CommandError.InvalidArgument, "Importo non valido");
        if (company.Receivership) return result(CommandError.Bankrupt, "In amministrazione controllata non si possono chiedere prestiti");
        Money lending = FinanceSystem.MaxLoan(w, company);
        // The limit applies to total debt after the loan. For example, if MaxLoan is 1000 and Debt
        // is 700, a request for 400 gives 1100, which fails, and the message reports 300 as
        // available.
        if (company.Debt + c.Amount > lending)
            return result(CommandError.CreditLimit, "Fido insufficiente: disponibili " + (lending - company.Debt));
        FinanceBalance finance = w.Data.Balance.Finance;
        // The post-increment hands out the current counter value as the id and advances the
        // counter for the next loan. The rate is fixed when the loan is taken. Remaining and
        // MonthsLeft start at the full principal and the full term.
        Loan loan = new()
        {
            Id = new LoanId(w.NextIds.Loan++),
            Principal = c.Amount,
            AnnualRate = FinanceSystem.LoanRate(w, company),
            TermMonths = finance.LoanTermMonths,
            Remaining = c.Amount,
            MonthsLeft = finance.LoanTermMonths
        };
        company.Loans.Add(loan);
        // The loan money comes from the external account into the company's account.
        w.Money.Transfer(Account.External, Account.Of(company.Id), c.Amount, LedgerEntry.LoanTaken);
        // The rate is shown as a percentage with one decimal place. The term is shown in whole
        // years by integer division, so 30 months shows as 2.
        return result(CommandError.None, $"Prestito di {c.Amount} al {loan.AnnualRate * 100.0:F1}% per {loan.TermMonths / 12} anni");
    }

    private static CommandResult RepayLoan(World w, Company company, RepayLoanCommand c, Func<CommandError, string, CommandResult> result)
    {
        // Only the issuing company's own loans are searched, so another company's loan id yields
        // NotFound.
        Loan? loan = company.Loans.FirstOrDefault(l => l.Id == c.Loan);
        if (loan is null) return result(CommandError.NotFound, "Prestito inesistente");
        if (c.Amount.Cents <= 0) return result(CommandError.InvalidArgument, "Importo non valido");
        // Overpayment is capped at the balance still owed. With 500 remaining and a request for
        // 800, only 500 is paid.
        Money payment = Money.Min(c.Amount, loan.Remaining);
        // Cash is checked against the capped payment, not the requested amount.
        if (company.Cash < payment) return result(CommandError.InsufficientFunds, "Cassa insufficiente");
        w.Money.Transfer(Account.Of(company.Id), Account.External, payment, LedgerEntry.LoanRepaid);
        loan.Remaining -= payment;
        // A fully repaid loan is removed from the company's list. An unknown id then fails with
        // NotFound.
        if (loan.Remaining.Cents <= 0) company.Loans.Remove(loan);
        return result(CommandError.None, $"Rimborsati {payment}");
    }
}
