using System;
using System.Collections.Generic;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Rail;

/// <summary>A maintenance facility that appears in a company's roster as a <see cref="IWorkplace"/>.</summary>
public sealed class Depot : IWorkplace
{
	public required DepotId Id { get; init; }
	public required CompanyId Owner { get; set; }
	public required string Name { get; set; }
	public required NodeId Node { get; init; }
	public required Vec2 Position { get; init; }
	public required string Size { get; init; }
	public long BuiltDay { get; init; }
	/// <summary>Recorded when built so that selling it can hand the company back part of what it cost.</summary>
	public long BuildCostCents { get; set; }
	public int SpareParts { get; set; }
	/// <summary>Top-up-to level for the spare parts.</summary>
	public int PartsTarget { get; set; }
	public int Stalls { get; set; }
	/// <summary>Workers needed for the mechanics; staff for the fixed administration.</summary>
	public int JobsWorkers { get; set; }
	public int JobsStaff { get; set; }
	/// <summary>The portion of the contractor reserve directed to this depot.</summary>
	public int ContractedWorkers { get; set; }
	public int ContractedStaff { get; set; }
	public double WorkersPresent { get; set; }
	public double StaffPresent { get; set; }
	public UncoveredReason WorkersReason { get; set; }
	/// <summary>
	/// LineId.None while no line is recorded as the reason.
	/// </summary>
	public LineId WorkersReasonLine { get; set; } = LineId.None;
	public UncoveredReason StaffReason { get; set; }
	public LineId StaffReasonLine { get; set; } = LineId.None;
	/// <summary>True while a parts-low alert has been raised and not yet cleared.</summary>
	public bool PartsAlerted { get; set; }
	public List<WorkshopJob> Jobs { get; } = [];

	/// <summary>
	/// Lets the depot be referred to alongside other workplaces.
	/// </summary>
	public WorkplaceRef Ref => WorkplaceRef.Of(Id);

	/// <summary>
	/// 1 when the depot has no admin jobs; surplus staff is clamped so the ratio never exceeds 1.
	/// Example: 3 present for 4 jobs gives 0.75.
	/// </summary>
	public double StaffRatio => JobsStaff > 0 ? Math.Clamp(StaffPresent / JobsStaff, 0, 1) : 1;
}
