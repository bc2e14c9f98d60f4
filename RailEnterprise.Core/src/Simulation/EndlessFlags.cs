namespace RailEnterprise.Core.Simulation;

/// <summary>Příznaky nekonečného módu.</summary>
[Flags]
public enum EndlessFlags : ushort
{
    None = 0,
    Regions = 1 << 0,
    Eras = 1 << 1,
    Decay = 1 << 2,
    Antitrust = 1 << 3,
    Contracts = 1 << 4,
    Dynasty = 1 << 5,
    Holding = 1 << 6,
    /// <summary>
    /// Each flag takes one bit, so the ushort has room for 16. Default includes every flag except
    /// Dynasty, and a new flag is off by default unless added to it.
    /// </summary>
    NewGamePlus = 1 << 7,

    /// <summary>Výchozí sada příznaků.</summary>
    Default = Regions | Eras | Decay | Antitrust | Contracts | Holding | NewGamePlus,
}

/// <summary>Metadata události sdílená běžícím herním výsledkem a statistikami.</summary>
public enum EventSeverity : byte { Info, Opportunity, Warning, Critical }

/// <summary>Druh entity, ke které se událost váže.</summary>
public enum EntityKind : byte { None, Town, Industry, Hub, Company, Station, Train, Depot, Line, Track }

public enum EventKind : byte
{
    General, Market, Industry, Town, Finance, Construction, Train, Maintenance,
    Employment, Company,
}
