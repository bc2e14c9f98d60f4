namespace RailEnterprise.Core.Economy;

/// <summary>Druh přírůstku výsledku (agregovaný, nikoli per-transakce).</summary>
public enum LedgerEntry : byte
{
    /// <summary>
    /// Values are implicit and run from zero in declaration order. Inserting an entry in the middle
    /// renumbers every later one, so new entries go at the end.
    /// </summary>
    FreightRevenue, PassengerRevenue,
    Construction, VehiclePurchase, VehicleSale,
    RunningCosts, TrackMaintenance, FleetMaintenance,
    Wages, Interest,
    LoanTaken, LoanRepaid,
    Trading, IndustryPurchase,
    Dividends, Shares, Contracts, Penalties, Other,
    Industries, Subsidiaries,
}

/// <summary>Stav smlouvy o tranzitu.</summary>
public enum AgreementState : byte { Proposed, Active, Rejected, Expired, Broken, Ended }

/// <summary>Důvod konce hry: bankrot, převzetí nebo vypršení nucené správy.</summary>
public enum GameOverReason : byte { None, Bankruptcy, Takeover, ReceivershipExpired }

/// <summary>Stav nabídky převzetí.</summary>
public enum BidState : byte { Open, Succeeded, Failed, Withdrawn }

/// <summary>Obrana proti nabídce převzetí.</summary>
public enum BidDefense : byte { None, Buyback, ExtraDividend, WhiteKnight, Reject }
