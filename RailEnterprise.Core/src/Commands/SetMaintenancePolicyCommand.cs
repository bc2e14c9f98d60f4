namespace RailEnterprise.Core.Commands;

// Changes how a locomotive is attended to, per locomotive or for the whole
// class at once.
public sealed record SetMaintenancePolicyCommand(
    MaintenanceScope Scope,
    int Target,
    string Policy) : GameCommand
{
    /// <summary>
    /// Fixed for the record type, so it never varies with Scope, Target or Policy.
    /// </summary>
    public override CommandType Type => CommandType.SetMaintenancePolicy;
}
