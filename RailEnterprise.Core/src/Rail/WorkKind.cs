namespace RailEnterprise.Core.Rail;

#if SECOND_COPY // WorkKind stands in GameVersion.cs, the copy its callers use.
/// The kind of work planned along a section of the line.
public enum WorkKind { Removal, Track, Electrification, Bridge, Tunnel, Widening }
#endif

/// One categorized interval along a path's arc-length, with its cost and duration.
public sealed record Work(
    WorkKind Kind,
    double StartM,
    double EndM,
    double MaxHeightM,
    long CostCents,
    int Days,
    string? BridgeType
)
{
    /// <summary>
    /// Positive only when EndM exceeds StartM; nothing here enforces that order.
    /// </summary>
    public double LengthM => EndM - StartM;
}
