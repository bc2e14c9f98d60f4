namespace RailEnterprise.Core.Commands;

/// <summary>Identifikace druhu příkazu. Numerické hodnoty jsou IMMUTABLE v rámci save verze.</summary>
public enum CommandType : ushort
{
    /// <summary>
    /// Numbering starts at 1, so a zero CommandType matches no command.
    /// </summary>
    BuildTrack = 1, RenewTrack = 2, UpgradeTrack = 3, Demolish = 4,
    BuildStation = 5, BuildDepot = 6, PlaceSignal = 7,
    BuyVehicle = 8, SellVehicle = 9, ComposeTrain = 10,
    CreateLine = 11, EditLine = 12, AssignTrain = 13, SendToDepot = 14,
    SetReserve = 15, SetMaintenancePolicy = 16, ScheduleService = 17, OrderParts = 18,
    TakeLoan = 19, RepayLoan = 20,
    AcceptAgreement = 21, RejectAgreement = 22,
    BuyGoods = 23, SellGoods = 24,
    BuyIndustry = 25, SetIndustryPolicy = 26, OverhaulIndustry = 27, UpgradeIndustry = 28,
    Ipo = 29, BuyShares = 30, SellShares = 31, PayDividend = 32,
    LaunchBid = 33, RespondBid = 34,
    BuyConcession = 35, AcceptContract = 36, FundResearch = 37, DelegateRegion = 38, MergeCompany = 39,
}

/// <summary>Výsledek zpracování příkazu.</summary>
public enum CommandError : ushort
{
    /// <summary>
    /// None is zero, so a default CommandError means success. The other codes have fixed explicit
    /// numbers, so new codes get new numbers.
    /// </summary>
    None = 0, NotImplemented = 1, UnknownCompany = 2, InvalidArgument = 3,
    InsufficientFunds = 4, CreditLimit = 5, NotFound = 6, NotAllowed = 7,
    TierLocked = 8, Bankrupt = 9, InvalidTrack = 10, Blocked = 11,
    PreviewMismatch = 12, EraLocked = 13,
    /// <summary>Above or below a limit set by the market rules (order size, price, premium, auction).</summary>
    Limit = 14,
    /// <summary>Not enough shares on the market.</summary>
    InsufficientStock = 15,
}

public enum DemolishTarget : byte { Edge, Station, Depot, Signal }

public enum MaintenanceScope : byte { Company, Line, Train }
