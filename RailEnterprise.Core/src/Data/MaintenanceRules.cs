/*
 * Holds the maintenance rules catalog as a tree of immutable classes filled by JSON
 * deserialization, with MaintenanceFile as the root. Every member except MaintenanceFile.Schema
 * and InterventionDef.RestoreTo is required, so with System.Text.Json a document that omits any of
 * them fails to load rather than leaving a section null. MaintenanceFile also provides lookups of
 * interventions and policies by id; these search their lists in order, so the first entry with a
 * given id wins.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

public sealed class MaintenanceFile
{
    /// <summary>
    /// $schema needs an explicit mapping because it is not a valid C# identifier. It is optional
    /// and holds no rule values.
    /// </summary>
    [JsonPropertyName("$schema")] public string? Schema { get; init; }
    public required int Version { get; init; }
    public required ComponentSets Components { get; init; }
    public required WearParams Wear { get; init; }
    public required FailureParams Failure { get; init; }
    public required ConditionEffects Effects { get; init; }
    public required List<InterventionDef> Interventions { get; init; }
    public required InspectionParams Inspection { get; init; }
    public required ServiceParams Service { get; init; }
    public required OverhaulParams Overhaul { get; init; }
    public required DepotParams Depots { get; init; }
    public required List<PolicyDef> Policies { get; init; }
    public required ServiceIntervals Intervals { get; init; }
    public required PlannerParams Planner { get; init; }

    /// <summary>
    /// When no intervention has the id, this throws KeyNotFoundException with the id in its
    /// message, so an unknown id fails at lookup time instead of returning null.
    /// </summary>
    public InterventionDef Intervention(string id) =>
        Interventions.FirstOrDefault(i => i.Id == id)
        ?? throw new KeyNotFoundException("Intervento sconosciuto: " + id);

    /// <summary>
    /// A missing id returns -1 rather than throwing, so callers must check the result before
    /// indexing Interventions.
    /// </summary>
    public int InterventionIndex(string id) => Interventions.FindIndex(i => i.Id == id);

    /// <summary>
    /// This uses First, so a policy missing from the list throws InvalidOperationException rather
    /// than the KeyNotFoundException that Intervention throws.
    /// </summary>
    public PolicyDef Policy(MaintenancePolicy id) => Policies.First(p => p.Id == id);
}

public sealed class ComponentSets
{
    public required List<ComponentDef> Locomotive { get; init; }
    public required List<ComponentDef> Car { get; init; }
}

public sealed class ComponentDef
{
    public required string Id { get; init; }
    /// <summary>
    /// name_it is mapped explicitly. The JSON names of the other properties depend on the
    /// serializer options used when loading.
    /// </summary>
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    public required double FailureWeight { get; init; }
    public required double WearPer100Km { get; init; }
}

public sealed class WearParams
{
    public required double GradientThreshold { get; init; }
    public required double GradientWeight { get; init; }
    public required double HighSpeedThreshold { get; init; }
    public required double HighSpeedWeight { get; init; }
    public required double LoadWeight { get; init; }
    public required int AgeStepYears { get; init; }
    public required double AgeStepFactor { get; init; }
    public required double DistanceScale { get; init; }
}

public sealed class FailureParams
{
    public required double H0 { get; init; }
    public required double Slope { get; init; }
    public required double Pivot { get; init; }
    public required double Scale { get; init; }
    public required double HealthyDivisor { get; init; }
    public required double MinorShare { get; init; }
    public required double MajorShare { get; init; }
    public required double CatastrophicShare { get; init; }
    public required double CatastrophicMaxCondition { get; init; }
    public required double CatastrophicMinSpeedShare { get; init; }
    public required double MinorSpeedFactor { get; init; }
    public required double RescueSpeedKmh { get; init; }
    public required double RescueExtraHours { get; init; }
    public required int DerailmentTrackDays { get; init; }
    public required double DerailmentSatisfaction { get; init; }
}

public sealed class ConditionEffects
{
    public required double EngineSpeedBelow { get; init; }
    public required double EngineSpeedBase { get; init; }
    public required double EngineSpeedSpan { get; init; }
    public required double FuelPenalty { get; init; }
    public required double ComfortMin { get; init; }
    public required double ComfortMax { get; init; }
}

public sealed class InterventionDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    public required int Days { get; init; }
    public required double CostShare { get; init; }
    public required int SpareParts { get; init; }
    public required InterventionEffect Effect { get; init; }
    /// <summary>
    /// RestoreTo is the only optional rule value in this file and is null when the JSON omits it,
    /// so code that reads it must handle that case.
    /// </summary>
    public double? RestoreTo { get; init; }
}

public sealed class InspectionParams
{
    public required double BrakesTo { get; init; }
    public required double OthersPlus { get; init; }
    public required double HazardFactor { get; init; }
    public required int HazardDays { get; init; }
}

public sealed class ServiceParams { public required double Plus { get; init; } }

public sealed class OverhaulParams { public required double AgeFactorReduction { get; init; } }

public sealed class DepotParams
{
    /// <summary>
    /// The keys are size names exactly as written in the JSON. Reading a size that is not in the
    /// file through the indexer throws KeyNotFoundException.
    /// </summary>
    public required Dictionary<string, int> StallsBySize { get; init; }
    public required int StaffPerStall { get; init; }
    public required double SlowdownAtHalfStaff { get; init; }
    public required int InitialSpareParts { get; init; }
    public required int JobsWorkersPerStall { get; init; }
    public required int TargetSpareParts { get; init; }
    public required int MaxSpareParts { get; init; }
}

public sealed class PolicyDef
{
    /// <summary>
    /// Policy looks entries up by this enum value. If two entries share an Id, the later one can
    /// never be reached through Policy.
    /// </summary>
    public required MaintenancePolicy Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    public required double IntervalFactor { get; init; }
    public required double EffectFactor { get; init; }
    public required double CostFactor { get; init; }
}

public sealed class ServiceIntervals
{
    public required double InspectionKm { get; init; }
    public required int InspectionDays { get; init; }
    public required double ServiceKm { get; init; }
    public required int ServiceDays { get; init; }
    public required int OverhaulYears { get; init; }
}

public sealed class PlannerParams
{
    public required double TargetCondition { get; init; }
    public required int AverageDays { get; init; }
    public required int MarginDays { get; init; }
    public required double AlertCondition { get; init; }
    public required double CriticalCondition { get; init; }
    public required double ReserveMinDays { get; init; }
    public required int HistoryLength { get; init; }
}
