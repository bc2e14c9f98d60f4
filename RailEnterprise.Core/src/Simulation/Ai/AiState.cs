/*
 * Per-company AI bookkeeping, one per non-player company, created by AiSystem.EnsureStates
 * together with its monthly planning day.
 */
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Simulation.Ai;

public sealed class AiState
{
    public required CompanyId Company { get; init; }
    public int PlanDay { get; init; }
    public long Issued { get; set; }
    public long Rejected { get; set; }
    public bool PolicySet { get; set; }
    public int NextProjectId { get; set; }
    public int LastIndustryYear { get; set; } = int.MinValue;
    public long LastGridlockDay { get; set; } = -1_000_000;
    /// <summary>
    /// Share of issued items that were rejected, and 0 while nothing is issued; 3 rejected of 12
    /// issued gives 0.25.
    /// </summary>
    public double RejectedShare => Issued == 0 ? 0 : (double)Rejected / Issued;
    public List<AiProject> Projects { get; } = [];
    public List<long> Failed { get; } = [];
    public List<int> Responded { get; } = [];
}
