using RailEnterprise.Core.Common;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Economy;

/// <summary>Druh subjektu účtu (denormalizované zrcadlo Company/IndustryState + external).</summary>
public enum AccountKind : byte { External, Company, Industry }

/// <summary>Druh pracoviště.</summary>
public enum WorkplaceKind : byte { Industry, Depot }

/// <summary>Minimální čtecí rozhraní pracoviště pro obsazovač — má ho industrie i depot.</summary>
public interface IWorkplace
{
    WorkplaceRef Ref { get; }
    string Name { get; }
    Vec2 Position { get; }
    int JobsWorkers { get; }
    int JobsStaff { get; }
    /// <summary>
    /// Jobs are fixed by the workplace, but contracted counts, presence and reasons are settable so
    /// the allocator can write its results back. Presence is fractional while jobs and contracts
    /// are whole numbers.
    /// </summary>
    int ContractedWorkers { get; set; }
    int ContractedStaff { get; set; }
    double WorkersPresent { get; set; }
    double StaffPresent { get; set; }
    /// <summary>
    /// Workers and staff each have their own reason and reason line, matching the two PaxClass
    /// values.
    /// </summary>
    UncoveredReason WorkersReason { get; set; }
    UncoveredReason StaffReason { get; set; }
    LineId WorkersReasonLine { get; set; }
    LineId StaffReasonLine { get; set; }
}

/// <summary>Proč pracoviště nemá obsazení.</summary>
public enum UncoveredReason : byte { None, NoStation, NoTownInReach, NoFreeWorkers, NoStaffServices, LineCapacity }

/// <summary>Rozpočtová úroveň industrie.</summary>
public enum IndustryBudget : byte { None, Base, High }
/// <summary>Probíhající práce na industrii: žádná, generální oprava nebo modernizace.</summary>
public enum IndustryWork : byte { None, Overhaul, Upgrade }
/// <summary>Proč industrie stojí: porucha, nehoda, generální oprava nebo modernizace.</summary>
public enum IndustryStop : byte { None, Breakdown, Accident, Overhaul, Upgrade }
