/*
 * Describes the construction tuning file as a tree of read-only settings. ConstructionFile is the
 * root and holds a version, a curve speed factor, a list of speed classes and one object per group
 * of settings (profile, gradients, costs, crews, rules, wear, structures, stations, operations,
 * physics). System.Text.Json fills the whole tree in one pass. Every member except Schema is
 * required, so a file missing any of these keys fails to deserialize instead of leaving defaults.
 * GradientLimits.For is the only method, and it chooses a gradient cap from a Traction value.
 */
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

// Schema del file di taratura delle costruzioni (TECH_SPEC.md §3.4, §6).

public sealed class ConstructionFile
{
    /// <summary>
    /// Mapped by attribute because a C# identifier cannot begin with a dollar sign; it is the only
    /// member in this file that is not required, so files without the key still load.
    /// </summary>
    [JsonPropertyName("$schema")]
    public string? Schema { get; init; }
    public required int Version { get; init; }
    public required ProfileParams Profile { get; init; }
    public required GradientLimits MaxGradientByTraction { get; init; }
    /// <summary>
    /// Kept as a List, so entries stay in the order they appear in the JSON array.
    /// </summary>
    public required List<SpeedClassDef> SpeedClasses { get; init; }
    public required double CurveSpeedFactor { get; init; }
    public required ConstructionCosts Costs { get; init; }
    public required CrewParams Crews { get; init; }
    public required ConstructionRules Rules { get; init; }
    public required TrackWearParams TrackWear { get; init; }
    public required StructureParams Structures { get; init; }
    public required StationParams Stations { get; init; }
    public required OperationsParams Operations { get; init; }
    public required PhysicsParams Physics { get; init; }
}


public sealed class StationParams
{
    public required double CatchmentKm { get; init; }
    public required double AreaRadiusM { get; init; }
    public required int MaxPlatforms { get; init; }
    public required double SnapM { get; init; }
    /// <summary>
    /// Loading rates are doubles, so fractional per-minute rates load, unlike the whole-number
    /// platform limit above.
    /// </summary>
    public required double FreightUnitsPerMinutePerWagon { get; init; }
    public required double PaxPerMinutePerCoach { get; init; }
    public required double MinDwellMinutes { get; init; }
    public required long UpkeepPerPlatformPerYear { get; init; }
    /// <summary>
    /// String keys are taken verbatim from the JSON object's property names.
    /// </summary>
    public required Dictionary<string, long> DepotUpkeepPerYear { get; init; }
}

public sealed class OperationsParams
{
    /// <summary>Veicoli massimi per treno.</summary>
    public required int MaxVehiclesPerTrain { get; init; }
    /// <summary>Curvatura oltre la quale non circolano i treni.</summary>
    public required double MaxTurnDeg { get; init; }
    public required double LookaheadMarginM { get; init; }
    public required int WaitWarningDays { get; init; }
    public required int DefaultMaxWaitDays { get; init; }
    /// <summary>Margine con il quale il bilancio di percorso calcola il tempo di corsa.</summary>
    public required double LineRunTimeMargin { get; init; }
    public required double DefaultLineSpeedKmh { get; init; }
}


public sealed class ProfileParams
{
    /// <summary>Distanza fra due campionamenti lungo il profilo: passo fine per rilevare il dettaglio
    /// della linea, non la densità di celle della mappa.</summary>
    public required double SampleSpacingM { get; init; }
    /// <summary>Banda fissa attorno alla quota del terreno entro cui il tratto resta in superficie.</summary>
    public required double HeightOffsetRangeM { get; init; }
    public required int SmoothingWindow { get; init; }
    /// <summary>Oltre questa distanza dal terreno il tratto è viadotto o galleria; entro, segue il terreno.</summary>
    public required double NaturalToleranceM { get; init; }
    public required double EmbankmentMaxM { get; init; }
    public required double CuttingMaxM { get; init; }
    public required double RiverClearanceM { get; init; }
    public required double NavigableClearanceM { get; init; }
    public required int NavigableMinWidthCells { get; init; }
    /// <summary>
    /// A plain array, so values are matched by position and their order in the JSON file matters.
    /// </summary>
    public required double[] RiverWidthMByClass { get; init; }
    public required double SnapAngleDeg { get; init; }
}

public sealed class GradientLimits
{
    public required double Steam { get; init; }
    public required double Diesel { get; init; }
    public required double Electric { get; init; }
    public required double HighSpeed { get; init; }

    /// <summary>
    /// Steam, Diesel and Electric each return their own field. Every other value, including
    /// undefined numeric values cast to Traction, falls to the discard arm and returns HighSpeed,
    /// so the method never throws.
    /// </summary>
    public double For(Traction traction) => traction switch
    {
        Traction.Steam => Steam,
        Traction.Diesel => Diesel,
        Traction.Electric => Electric,
        _ => HighSpeed,
    };
}



public sealed class SpeedClassDef
{
    public required string TrackClass { get; init; }
    /// <summary>Raggio minimo del tratto per la classe.</summary>
    public required double MinRadiusM { get; init; }
    /// <summary>Moltiplicatore del prezzo di costruzione del tratto in questa classe.</summary>
    public required double CostMultiplier { get; init; }
}

public sealed class ConstructionCosts
{
    public required double BasePerMeter { get; init; }
    public required double Natural { get; init; }
    public required double EmbankmentPerM { get; init; }
    public required double CuttingPerM { get; init; }
    public required double BridgeBase { get; init; }
    public required double BridgePerM { get; init; }
    public required double Tunnel {  get; init; }
    public required Dictionary<string, double> TerrainModifiers { get; init; }
    public required LandCostParams Land { get; init; }
    public required double DoubleTrackMultiplier {  get; init; }
    public required double ElectrificationExtra {  get; init; }
    /// <summary>
    /// Station and depot prices are long while the per-metre costs above are double, so these JSON
    /// values must be whole numbers or deserialization throws.
    /// </summary>
    public required long StationBase {  get; init; }
    public required long StationPerPlatform {  get; init; }
    public required Dictionary<string , long> DepotBySize {  get; init; }
    public required double DemolitionRefund {  get; init; }
}




public sealed class LandCostParams
{
    public required long BasePerCell  {  get; init; }
    public required double NearTownKm {  get; init; }
    public required double NearTownMultiplier { get; init; }
    public required double FieldMultiplier { get; init; }
}

public sealed class CrewParams
{
    /// <summary>
    /// Keyed by string, so any key present in the JSON object loads as written; the keys are not
    /// checked against a fixed set.
    /// </summary>
    public required Dictionary<string , double> MetersPerDay {  get; init; }
    public required int[] CrewsByTier {  get; init; }
    public required bool UpgradeClosure {  get; init; }
}

public sealed class ConstructionRules
{
    public required bool ForbidTownFootprint {  get; init; }
    public required bool ForbidIndustryFootprint {  get; init; }
    public required bool ForbidForeignStations {  get; init; }
    public required bool ForeignCrossingNeedsOverpass {  get; init; }
    public required double OverpassClearanceM {  get; init; }
}

public sealed class TrackWearParams
{
    public required double K { get; init; }
    public required double GradientWeight { get; init; }
    public required double SpeedWeight { get; init; }
    public required double MaintenanceDriftPerDay { get; init; }
    /// <summary>
    /// Integer daily cost per kilometre, unlike the wear factors above, which are doubles; the JSON
    /// value must be a whole number.
    /// </summary>
    public required long MaintenanceCostPerKmPerDay { get; init; }
    public required double LimitBelow60 { get; init; }
    public required double LimitBelow30 { get; init; }
    public required double FailureChanceBelow30 { get; init; }
    public required double RenewalCostShare { get; init; }
    public required double RenewalDaysPerKm { get; init; }
}

public sealed class StructureParams
{
    public required double InspectionCostShare { get; init; }
    /// <summary>
    /// Held as whole days; the JSON value cannot be fractional.
    /// </summary>
    public required int InspectionIntervalDays { get; init; }
    public required int RenewalYears { get; init; }
    public required double MissedInspectionWearPerDay { get; init; }
    public required double SpeedLimitBelow { get; init; }
    public required double SpeedLimitFactor { get; init; }
    public required double CloseBelow { get; init; }
    public required double ClosedSpeedFactor { get; init; }
    public required double AgingYearsToZero { get; init; }
}

public sealed class PhysicsParams
{
    /// <summary>
    /// Physics values are all doubles, and CxByKind below is the one lookup table in this group.
    /// </summary>
    public required double Gravity { get; init; }
    public required double Adhesion { get; init; }
    public required double AdhesionFactor { get; init; }
    public required double RollingResistance { get; init; }
    public required double AeroCoefficient { get; init; }
    /// <summary>
    /// Keyed by string rather than by an enum, so the keys are whatever names the JSON object
    /// lists.
    /// </summary>
    public required Dictionary<string, double> CxByKind { get; init; }
    public required double BrakingMs2 { get; init; }
    public required double StallSpeedKmh { get; init; }
    public required double StallSeconds { get; init; }
    public required double PassengerMassT { get; init; }
}
