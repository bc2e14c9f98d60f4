using System.Collections.Generic;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

public sealed class ConstructionProject
{
	public required int Id { get; init; }
	public required CompanyId Owner { get; set; }
	public required ProjectKind Kind { get; init; }
	/// <summary>The edges this project touches.</summary>
	public required List<EdgeId> Edges { get; init; }
	/// <summary>The work this project has to get through, one <see cref="Work"/> per task.</summary>
	public List<Work> Works { get; init; } = [];
	/// <summary>
	/// -1 until a crew is assigned.
	/// </summary>
	public int Crew { get; set; } = -1;
	/// <summary>
	/// -1 until work starts.
	/// </summary>
	public long StartedDay { get; set; } = -1;
	public double ProgressDays { get; set; }
	public required double TotalDays { get; init; }
	/// <summary>Day on which the project was placed in the backlog; orders it.</summary>
	public long QueuedDay { get; init; }
	public bool Done { get; set; }

	public bool UpgradeDouble { get; init; }
	public bool UpgradeElectrified { get; init; }
	/// <summary>Track speed class applied by an upgrade; <c>-1</c> when none is set.</summary>
	public int UpgradeClass { get; init; } = -1;
}
