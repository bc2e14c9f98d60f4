namespace RailEnterprise.Core.Rail;

#if SECOND_COPY // PlanIssueCode stands in GameVersion.cs, the copy its callers use.
/// <summary>
/// Each PlanIssue pairs one of these codes with a message and an arc-length.
/// </summary>
public enum PlanIssueCode
{
    StructureWithoutSupport,
    BridgeInsideTunnel,
    TunnelInsideBridge,
    CurveTighterThanTrain,
    HeliportUnsupported,
    ElectrificationWithoutTrack,
}
#endif

/// One problem a plan has with the line or a planned structure, anchored at an arc-length.
public readonly record struct PlanIssue(PlanIssueCode Code, string Message, double AtM);
