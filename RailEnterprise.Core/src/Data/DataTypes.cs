namespace RailEnterprise.Core.Data;

/// <summary>Druhy těžených surovin.</summary>
public enum ResourceKind { Coal, Iron, Stone, Oil }

/// <summary>Požadavek na typ pole při umístění.</summary>
public enum PlacementNeed { Deposit, Forest, Plain, Coast, Town, Any }

/// <summary>Kategorie spotřeby obcí.</summary>
public enum TownCategory { Food, Goods, Fuel, Construction }

/// <summary>Kategorie zboží pro vagony a skladování.</summary>
public enum GoodCategory { Bulk, General, Liquid, Perishable }

/// <summary>Typy vagonů.</summary>
public enum WagonType { Hopper, Flat, Tank, Box }

/// <summary>Druhy trakce.</summary>
public enum Traction { Steam, Diesel, Electric, HighSpeed }

/// <summary>Druhy hubů: přístavy a hraniční přechody.</summary>
public enum HubKind { Port, Border }

/// <summary>Velikostní třídy zastavěné plochy.</summary>
public enum Footprint { Small, Medium, Large }

/// <summary>Klimatické pásmo mapy.</summary>
public enum Climate { Temperate, Alpine, Coastal, Dry }

/// <summary>Druhy údržbového zásahu.</summary>
public enum InterventionEffect { Inspection, Service, Overhaul, Repair, Replace }

/// <summary>Úroveň údržbové politiky.</summary>
public enum MaintenancePolicy { Economy, Standard, Thorough }

/// <summary>Pravidlo převzetí v nastavení hry.</summary>
public enum TakeoverRule { Disabled, Ransom, Immediate }

public enum IronmanRule { No, Optional, Yes }

/// <summary>
/// Declared from slowest to fastest, so comparing numeric values orders the rates.
/// </summary>
public enum DepletionRate { Slow, Normal, Fast }

/// <summary>Třídy cestujících za prací.</summary>
public enum PaxClass { Worker, Staff }

/// <summary>Druhy zakázek.</summary>
public enum ContractKind { Connect, Deliver, GreatWork, Service }

/// <summary>
/// Ordered from best to worst, so a larger numeric value means a weaker rating.
/// </summary>
public enum CreditRating { AAA, AA, A, BBB, BB, B, CCC, CC, C, D }

public enum IndustryKind { Primary, Processing, Manufacturing }

public enum VehicleKind { Locomotive, Wagon, Coach }

/// <summary>
/// Paths are relative to whatever root the source wraps. Callers can test Exists before ReadText;
/// the result of reading a missing path depends on the implementation.
/// </summary>
public interface IDataSource
{
    string Description { get; }
    bool Exists(string relativePath);
    string ReadText(string relativePath);
}
