using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Economy;

/// <summary>
/// A group of commuters from a town to a workplace, and the carrier and route
/// that take them there.
/// </summary>
public sealed class CommuteContract
{
    public required ContractId Id { get; init; }
    public required TownId Town { get; init; }          // where the people live
    public required WorkplaceRef Workplace { get; init; }
    public required PaxClass Category { get; init; }
    public required int Headcount { get; set; }

    /// <summary>The carrying company; none while the commuters walk.</summary>
    public CompanyId Carrier { get; set; } = CompanyId.None;
    public StationId HomeStation { get; set; } = StationId.None;
    public StationId WorkStation { get; set; } = StationId.None;
    public List<LineId> Route { get; } = new();

    public double ExpectedMinutes { get; set; }          // home to work, by that route
    /// <summary>
    /// Starts at full coverage, 1.0.
    /// </summary>
    public double Coverage { get; set; } = 1.0;
    public int LowCoverageDays { get; set; }
    public int ArrivedToday { get; set; }

    /// <summary>
    /// Derived only from Carrier. Clearing the carrier puts the group on foot, while the stations
    /// and route stay as they were.
    /// </summary>
    public bool Walking => !Carrier.IsValid;
}

public sealed class CommuteAgreement
{
    public required AgreementId Id { get; init; }
    public required IndustryId Industry { get; init; }
    public required CompanyId Carrier { get; set; }
    public required int SeatsPerDay { get; init; }
    public required Money MonthlyFee { get; init; }
    public required long ProposedDay { get; init; }
    public AgreementState State { get; set; } = AgreementState.Proposed;
    /// <summary>
    /// Both days stay -1 until the agreement reaches that point.
    /// </summary>
    public long StartDay { get; set; } = -1;          // -1 until started
    public long EndDay { get; set; } = -1;            // -1 until ended
    public double Coverage { get; set; } = 1.0;
    public int ShortDays { get; set; }
    public int ArrivedToday { get; set; }

    /// <summary>
    /// Only Proposed and Active count as open; every other state is closed.
    /// </summary>
    public bool Open => State is AgreementState.Proposed or AgreementState.Active;
}
