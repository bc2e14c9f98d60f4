using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

/// <summary>
/// One item of work queued at a workshop for a train.
/// </summary>
public sealed class WorkshopJob
{
    public required TrainId Train { get; init; }
    public required int Intervention { get; init; }
    public required long QueuedDay { get; init; }
    /// <summary>
    /// Days can be fractional, while QueuedDay is a whole day count.
    /// </summary>
    public required double Days { get; init; }
    public required int Parts { get; init; }
    public bool InStall { get; set; }
    public bool Started { get; set; }
    public double Progress { get; set; }
    public long CostCents { get; set; }
}
