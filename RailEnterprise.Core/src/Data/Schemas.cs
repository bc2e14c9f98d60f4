/*
 * Declares the record shapes that JSON data files deserialize into, for reading through
 * DataJsonContext. Each top-level *File record wraps lists, string-keyed dictionaries or nested
 * balance records. Under that context's options, any JSON key with no matching member throws.
 * Absent keys are handled in three ways: positional parameters fall back to their type default or
 * declared default, initializers on the init-only records supply fallback values, and the
 * `required` members of IndustryMaintenanceBalance throw when missing. Records with no
 * JsonPropertyName attributes get their key names from the context's camelCase policy.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

/// <summary>
/// A missing "goods" key and an explicit JSON null both yield a null list rather than an empty one,
/// so readers must tell null apart from zero goods.
/// </summary>
public sealed record GoodsFile(
    [property: JsonPropertyName("goods")]       List<GoodDef>?       Goods);

/// <summary>
/// The two lists are read independently, and either one can be null while the other is filled. An
/// extra top-level key beside "industries" and "pays" is rejected under DataJsonContext's
/// unmapped-member setting.
/// </summary>
public sealed record IndustriesFile(
    [property: JsonPropertyName("industries")]  List<IndustryDef>?   Industries,
    [property: JsonPropertyName("pays")]        List<GoodPay>?       Pays);

/// <summary>
/// Follows the same single-list pattern as GoodsFile: an absent or null "vehicles" key gives a null
/// list.
/// </summary>
public sealed record VehiclesFile(
    [property: JsonPropertyName("vehicles")]    List<VehicleDef>?    Vehicles);

public sealed record ErasFile(
    [property: JsonPropertyName("eras")]        List<EraDef>?        Eras);

public sealed record TiersFile(
    [property: JsonPropertyName("tiers")]       List<TierDef>?       Tiers);

/// <summary>
/// Dictionary keys are stored exactly as written. The camelCase policy renames properties only, and
/// no dictionary key policy is set. Case-insensitive matching also applies only to property names,
/// so "Foo" and "foo" become two separate entries.
/// </summary>
public sealed record BalanceFile(
    [property: JsonPropertyName("loadStabilizationPerPack")] Dictionary<string, double>? LoadStabilizationPerPack,
    [property: JsonPropertyName("maintenance")]              MaintenanceBalance? Maintenance);

/// <summary>
/// Each sub-block is a nullable reference, so a file that leaves out, say, "track" gets a null
/// Track rather than a zero-filled TrackUsageBalance.
/// </summary>
public sealed record MaintenanceBalance(
    [property: JsonPropertyName("locomotive")]    LocomotiveUsageBalance? Locomotive,
    [property: JsonPropertyName("car")]           CarUsageBalance? Car,
    [property: JsonPropertyName("track")]         TrackUsageBalance? Track,
    [property: JsonPropertyName("speciesGrowth")] SpeciesGrowthBalance? SpeciesGrowth);

/// <summary>
/// All parameters are value types with no declared defaults. An omitted key therefore yields 0
/// silently rather than an error. For example, leaving out "breakdownDaysMax" produces
/// BreakdownDaysMax = 0. Nothing here checks that the Min/Max or AtOrBelow/ClearAtOrAbove pairs are
/// ordered.
/// </summary>
public sealed record LocomotiveUsageBalance(
    [property: JsonPropertyName("conditionPoolMax")]                    double ConditionPoolMax,
    [property: JsonPropertyName("motionPoolPerTileMillis")]             double MotionPoolPerTileMillis,
    [property: JsonPropertyName("slopePoolPerTileMillis")]              double SlopePoolPerTileMillis,
    [property: JsonPropertyName("idleAbsorbFraction")]                  double IdleAbsorbFraction,
    [property: JsonPropertyName("partsShareOfConditionStock")]          double PartsShareOfConditionStock,
    [property: JsonPropertyName("partsPerKmPerPoint")]                  double PartsPerKmPerPoint,
    [property: JsonPropertyName("speciesConditionDepreciatePerKmAtMax")] double SpeciesConditionDepreciatePerKmAtMax,
    [property: JsonPropertyName("breakdownAtOrBelow")]                  double BreakdownAtOrBelow,
    [property: JsonPropertyName("breakdownClearAtOrAbove")]             double BreakdownClearAtOrAbove,
    [property: JsonPropertyName("breakdownDaysMin")]                    int BreakdownDaysMin,
    [property: JsonPropertyName("breakdownDaysMax")]                    int BreakdownDaysMax);

/// <summary>
/// Has a different key set from the locomotive block: it has "cargoShareOfPool" but no
/// "slopePoolPerTileMillis" or "idleAbsorbFraction". Copying one of those keys into the car object
/// is rejected as unmapped.
/// </summary>
public sealed record CarUsageBalance(
    [property: JsonPropertyName("conditionPoolMax")]                    double ConditionPoolMax,
    [property: JsonPropertyName("motionPoolPerTileMillis")]             double MotionPoolPerTileMillis,
    [property: JsonPropertyName("cargoShareOfPool")]                    double CargoShareOfPool,
    [property: JsonPropertyName("partsShareOfConditionStock")]          double PartsShareOfConditionStock,
    [property: JsonPropertyName("partsPerKmPerPoint")]                  double PartsPerKmPerPoint,
    [property: JsonPropertyName("speciesConditionDepreciatePerKmAtMax")] double SpeciesConditionDepreciatePerKmAtMax,
    [property: JsonPropertyName("breakdownAtOrBelow")]                  double BreakdownAtOrBelow,
    [property: JsonPropertyName("breakdownClearAtOrAbove")]             double BreakdownClearAtOrAbove,
    [property: JsonPropertyName("breakdownDaysMin")]                    int BreakdownDaysMin,
    [property: JsonPropertyName("breakdownDaysMax")]                    int BreakdownDaysMax);

/// <summary>
/// This block's key is "speciesConditionDepreciatePerKm", without the "AtMax" suffix the vehicle
/// blocks use. A key copied from a vehicle block will not match here. The two obstruction close-day
/// bounds are integers, so a fractional JSON value fails to parse.
/// </summary>
public sealed record TrackUsageBalance(
    [property: JsonPropertyName("conditionPoolMax")]                   double ConditionPoolMax,
    [property: JsonPropertyName("trafficPoolPerTileMillis")]           double TrafficPoolPerTileMillis,
    [property: JsonPropertyName("slopePoolPerTileMillis")]             double SlopePoolPerTileMillis,
    [property: JsonPropertyName("weatherPoolPerDegreeDay")]            double WeatherPoolPerDegreeDay,
    [property: JsonPropertyName("partsShareOfConditionStock")]         double PartsShareOfConditionStock,
    [property: JsonPropertyName("partsPerKmPerPoint")]                 double PartsPerKmPerPoint,
    [property: JsonPropertyName("speciesConditionDepreciatePerKm")]    double SpeciesConditionDepreciatePerKm,
    [property: JsonPropertyName("budgetUndercutTrafficMultiplier")]    double BudgetUndercutTrafficMultiplier,
    [property: JsonPropertyName("budgetUndercutClosureMultiplier")]    double BudgetUndercutClosureMultiplier,
    [property: JsonPropertyName("obstructionMinCloseDays")]            int ObstructionMinCloseDays,
    [property: JsonPropertyName("obstructionMaxCloseDays")]            int ObstructionMaxCloseDays);

/// <summary>
/// EndPartsAction is the only string member and is kept as raw text. UseStringEnumConverter affects
/// enum-typed members only, so no value check happens at load. The day fields are ints, and the
/// remaining tuning values are doubles that default to 0 when absent.
/// </summary>
public sealed record SpeciesGrowthBalance(
    [property: JsonPropertyName("growthStartDay")]                    int GrowthStartDay,
    [property: JsonPropertyName("growthEndDay")]                      int GrowthEndDay,
    [property: JsonPropertyName("shrinkStartDay")]                    int ShrinkStartDay,
    [property: JsonPropertyName("shrinkHalfLifeDays")]                int ShrinkHalfLifeDays,
    [property: JsonPropertyName("smoothingDampeningFactor")]          double SmoothingDampeningFactor,
    [property: JsonPropertyName("newPartDeliveryMinDays")]            int NewPartDeliveryMinDays,
    [property: JsonPropertyName("newPartDeliveryMaxDays")]            int NewPartDeliveryMaxDays,
    [property: JsonPropertyName("partsBudgetStockpileMin")]           double PartsBudgetStockpileMin,
    [property: JsonPropertyName("partsBudgetStockpileMax")]           double PartsBudgetStockpileMax,
    [property: JsonPropertyName("partsBudgetDeletionFloor")]          double PartsBudgetDeletionFloor,
    [property: JsonPropertyName("partsBudgetRecoveryRate")]           double PartsBudgetRecoveryRate,
    [property: JsonPropertyName("constructionConditionThreshold")]    double ConstructionConditionThreshold,
    [property: JsonPropertyName("constructionProactiveFraction")]     double ConstructionProactiveFraction,
    [property: JsonPropertyName("constructionDeltaFloor")]            double ConstructionDeltaFloor,
    [property: JsonPropertyName("decrementMinDays")]                  int DecrementMinDays,
    [property: JsonPropertyName("decrementMaxDays")]                  int DecrementMaxDays,
    [property: JsonPropertyName("smDelta")]                           double SmDelta,
    [property: JsonPropertyName("mdDelta")]                           double MdDelta,
    [property: JsonPropertyName("lgDelta")]                           double LgDelta,
    [property: JsonPropertyName("decrementSpeciesFloor")]             double DecrementSpeciesFloor,
    [property: JsonPropertyName("endPartsAction")]                    string? EndPartsAction,
    [property: JsonPropertyName("npcDemandDelta")]                    double NpcDemandDelta,
    [property: JsonPropertyName("mtfDelta")]                          double MtfDelta,
    [property: JsonPropertyName("serviceRatioWeight")]                double ServiceRatioWeight,
    [property: JsonPropertyName("obstructionRatioWeight")]            double ObstructionRatioWeight,
    [property: JsonPropertyName("brokenStockWeight")]                 double BrokenStockWeight,
    [property: JsonPropertyName("brokenStockTargetMonths")]           double BrokenStockTargetMonths);

/// <summary>
/// Level and StartErasCompleted default to 0 when missing. Levels keeps its string keys verbatim,
/// with no naming policy or case folding applied to them.
/// </summary>
public sealed record DifficultyFile(
    [property: JsonPropertyName("level")]              int Level,
    [property: JsonPropertyName("startErasCompleted")] int StartErasCompleted,
    [property: JsonPropertyName("levels")]             Dictionary<string, DifficultyDef>? Levels);

/// <summary>
/// The last two parameters have declared defaults, and the serializer uses those when their keys
/// are absent. A missing "newspaperAnchorRate" gives 0.0. A missing "contractSpeciesAware" stays
/// null, which keeps "not set" distinct from an explicit false. This type is also registered
/// directly on DataJsonContext, so it can be read as a standalone document.
/// </summary>
public sealed record DifficultyDef(
    [property: JsonPropertyName("npcSpeedMult")]         double NpcSpeedMult,
    [property: JsonPropertyName("secondStreakAvail")]    double SecondStreakAvail,
    [property: JsonPropertyName("thirdStreakAvail")]     double ThirdStreakAvail,
    [property: JsonPropertyName("playerOpsCostMult")]    double PlayerOpsCostMult,
    [property: JsonPropertyName("rateContractPenalty")]  double RateContractPenalty,
    [property: JsonPropertyName("tierALiveryRate")]      double TierALiveryRate,
    [property: JsonPropertyName("landGrantRate")]        double LandGrantRate,
    [property: JsonPropertyName("newspaperAnchorRate")]  double NewspaperAnchorRate  = 0.0,
    [property: JsonPropertyName("contractSpeciesAware")] bool? ContractSpeciesAware = null);

/// <summary>
/// The per-day tile limits and ForbiddenCheckMinFreightTiles are ints and reject fractional values.
/// ContractBlock is nullable, so omitting "contractBlock" leaves the whole nested block null rather
/// than zeroed.
/// </summary>
public sealed record ConstructionFile(
    [property: JsonPropertyName("costPerTrackTile")]               double CostPerTrackTile,
    [property: JsonPropertyName("maxTrackTilesPerDay")]            int MaxTrackTilesPerDay,
    [property: JsonPropertyName("minLineTilesPerDay")]             int MinLineTilesPerDay,
    [property: JsonPropertyName("lineTripShortCutoverRatio")]      double LineTripShortCutoverRatio,
    [property: JsonPropertyName("lineTripShortFraction")]          double LineTripShortFraction,
    [property: JsonPropertyName("contractRateBonusPerToken")]      double ContractRateBonusPerToken,
    [property: JsonPropertyName("contractBlock")]                   ContractBlockBalance? ContractBlock,
    [property: JsonPropertyName("forbiddenCheckMinFreightTiles")]  int ForbiddenCheckMinFreightTiles);

/// <summary>
/// The token fields are whole numbers. RewardByClass is again nullable, so an absent
/// "rewardByClass" gives null rather than a record of zeros.
/// </summary>
public sealed record ContractBlockBalance(
    [property: JsonPropertyName("minTokens")]                       int MinTokens,
    [property: JsonPropertyName("holdingTokenWeight")]              int HoldingTokenWeight,
    [property: JsonPropertyName("freightCorridorFixedBudgetTokens")] int FreightCorridorFixedBudgetTokens,
    [property: JsonPropertyName("rewardByClass")]                   RewardByClassBalance? RewardByClass);

/// <summary>
/// Each class has its own fixed property, so supporting a new class key in data needs a new member
/// here; otherwise the unmapped key is rejected. A class left out of the JSON reads as 0.
/// </summary>
public sealed record RewardByClassBalance(
    [property: JsonPropertyName("township")]                         int Township,
    [property: JsonPropertyName("constituency")]                     int Constituency,
    [property: JsonPropertyName("countryTown")]                      int CountryTown,
    [property: JsonPropertyName("oreBasin")]                         int OreBasin,
    [property: JsonPropertyName("shallowPit")]                       int ShallowPit,
    [property: JsonPropertyName("settlerCrossroads")]                int SettlerCrossroads,
    [property: JsonPropertyName("settlerFarmingCommunity")]          int SettlerFarmingCommunity,
    [property: JsonPropertyName("settlerTimberPost")]                int SettlerTimberPost,
    [property: JsonPropertyName("settlerLivestockProducers")]        int SettlerLivestockProducers,
    [property: JsonPropertyName("settlerVillage")]                   int SettlerVillage,
    [property: JsonPropertyName("settlerTownship")]                  int SettlerTownship,
    [property: JsonPropertyName("settlerMiningVillage")]             int SettlerMiningVillage,
    [property: JsonPropertyName("provincialManufacturing")]          int ProvincialManufacturing,
    [property: JsonPropertyName("provincialMetallurgy")]             int ProvincialMetallurgy,
    [property: JsonPropertyName("provincialHarbour")]                int ProvincialHarbour,
    [property: JsonPropertyName("crimsonCrossing")]                  int CrimsonCrossing,
    [property: JsonPropertyName("customDepotWaterStorageNegligible")] int CustomDepotWaterStorageNegligible,
    [property: JsonPropertyName("customDepotDetourNegligible")]      int CustomDepotDetourNegligible,
    [property: JsonPropertyName("customDepotDemandLargeDelaying")]   int CustomDepotDemandLargeDelaying,
    [property: JsonPropertyName("customDepotScarcityDelaying")]      int CustomDepotScarcityDelaying);

/// <summary>
/// Both halves are nullable and independent, so a maintenance file may carry only "industries" or
/// only "vehicles".
/// </summary>
public sealed record MaintenanceFile(
    [property: JsonPropertyName("industries")] MaintenanceFileIndustries? Industries,
    [property: JsonPropertyName("vehicles")]   MaintenanceFileVehicles?   Vehicles);

public sealed record MaintenanceFileIndustries(
    [property: JsonPropertyName("balance")]    IndustryMaintenanceBalance? Balance);

/// <summary>
/// The properties carry no JsonPropertyName, so under DataJsonContext their keys come from
/// camelCase naming, e.g. WearPerDay matches "wearPerDay". Because each member is `required`, a
/// missing key makes deserialization throw instead of defaulting to 0. This is the opposite of the
/// positional balance records above.
/// </summary>
public sealed record IndustryMaintenanceBalance
{
    public required double WearPerDay                    { get; init; }
    public required double EfficiencyFullAbove           { get; init; }
    /// <summary>
    /// Camel-casing lowercases only the leading letter and keeps the digits, so this member matches
    /// "efficiencyAt20", and EfficiencyBelow20 matches "efficiencyBelow20".
    /// </summary>
    public required double EfficiencyAt20                { get; init; }
    public required double EfficiencyBelow20             { get; init; }
    public required double BreakdownBase                 { get; init; }
    public required double BreakdownPivot                { get; init; }
    public required double BreakdownScale                { get; init; }
    /// <summary>
    /// `required` only demands that the key be present. The array length is not checked here, and
    /// by default the serializer does not reject an explicit JSON null for this non-nullable array.
    /// </summary>
    public required int[] BreakdownDays                  { get; init; }
    public required double BreakdownTownSatisfaction     { get; init; }
    public required double AccidentBelow                 { get; init; }
    public required int AccidentDays                     { get; init; }
    public required double AccidentPopulationLoss        { get; init; }
    /// <summary>
    /// Budget keys are taken verbatim, like the other dictionaries in this file, so their spelling
    /// and case must match whatever looks them up.
    /// </summary>
    public required Dictionary<string, IndustryBudgetParams> Budgets { get; init; }
    public required double NoPartsRecoveryFactor         { get; init; }
    public required int OverhaulDays                     { get; init; }
    public required int OverhaulMachineryPerLevel        { get; init; }
    public required double OverhaulMinStaffCoverage      { get; init; }
    public required int UpgradeMachineryPerLevel         { get; init; }
    public required int UpgradeDays                      { get; init; }
    public required double NpcUpgradeMargin              { get; init; }
    public required int NpcUpgradeYears                  { get; init; }
    public required double NpcHighMargin                 { get; init; }
    public required double NpcOverhaulBelow              { get; init; }
    public required double PartsTargetMonths             { get; init; }
    public required double InitialPartsMonths            { get; init; }
    public required int MaxOrderedParts                  { get; init; }
    public required double TownEffectRadiusKm            { get; init; }
    public required int StopHistoryLength                { get; init; }
    /// <summary>
    /// Declared as long rather than int, so cash reserves above the 32-bit range load. A fractional
    /// JSON number is still rejected.
    /// </summary>
    public required long OwnerCashReserve                { get; init; }
    /// <summary>
    /// A required nested object, so the "purchase" key must appear even though its own members are
    /// defined elsewhere.
    /// </summary>
    public required IndustryPurchaseParams Purchase      { get; init; }
}

/// <summary>
/// Each vehicle class has its own record type with its own key set. A missing class block is null.
/// </summary>
public sealed record MaintenanceFileVehicles(
    [property: JsonPropertyName("shunter")]     ShunterMaintenanceBalance? Shunter,
    [property: JsonPropertyName("goodsCar")]    GoodsCarMaintenanceBalance? GoodsCar,
    [property: JsonPropertyName("lightRail")]   LightRailMaintenanceBalance? LightRail);

/// <summary>
/// Unlike the positional records, this one is built first and then filled through init setters.
/// Property initializers therefore act as fallbacks for absent keys. An explicit JSON null on a
/// nullable array replaces the fallback with null.
/// </summary>
public sealed record ShunterMaintenanceBalance
{
    /// <summary>
    /// The "slotFraction" key here must be a JSON array. GoodsCarMaintenanceBalance uses the same
    /// key as a single number, so copying a value between the two blocks fails to parse. When
    /// absent, the value holds three entries.
    /// </summary>
    [JsonPropertyName("slotFraction")]                  public double[]? SlotFractionParsed          { get; init; }
        = [1.0, 0.6, 0.35];
    /// <summary>
    /// Defaults to three entries when the key is absent. Nothing here forces its length to match
    /// SlotFractionParsed.
    /// </summary>
    [JsonPropertyName("wagonCountMaintenanceMult")]     public double[]? WagonCountMaintenanceMultParsed { get; init; }
        = [1.0, 1.3, 1.5];
    /// <summary>
    /// This member has no initializer, so an absent key leaves it at 0, as it does for the other
    /// uninitialized members.
    /// </summary>
    [JsonPropertyName("tightWagonThreshold")]           public double TightWagonThreshold            { get; init; }
    [JsonPropertyName("tightWagonMaintenancePenalty")]  public double TightWagonMaintenancePenalty    { get; init; }
    [JsonPropertyName("stopsPerBaseline")]              public double StopsPerBaseline               { get; init; }
    /// <summary>
    /// One of the few scalars that falls back to 1.0 instead of 0 when the key is missing.
    /// </summary>
    [JsonPropertyName("haulageWeightDefault")]          public double HaulageWeightDefault           { get; init; }
        = 1.0;
    /// <summary>
    /// Defaults to three weights when absent. An explicit empty array is kept as empty.
    /// </summary>
    [JsonPropertyName("haulageSlotWeightDefaults")]     public double[]? HaulageSlotWeightDefaultsParsed  { get; init; }
        = [1.0, 0.3, 0.1];
    [JsonPropertyName("haulageSpanBonus")]              public double HaulageSpanBonus               { get; init; }
    [JsonPropertyName("idleAbsorbFraction")]            public double IdleAbsorbFraction             { get; init; }
    [JsonPropertyName("conditionPoolMax")]              public double ConditionPoolMax               { get; init; }
    [JsonPropertyName("motionPoolPerTileMillis")]       public double MotionPoolPerTileMillis        { get; init; }
    [JsonPropertyName("cargoShareOfPool")]              public double CargoShareOfPool               { get; init; }
    /// <summary>
    /// Three separate caps, one per kind of motion cost. Each defaults to 0 when its key is absent.
    /// </summary>
    [JsonPropertyName("motionCostCapHaulage")]           public double MotionCostCapHaulage          { get; init; }
    [JsonPropertyName("motionCostCapPassage")]           public double MotionCostCapPassage          { get; init; }
    [JsonPropertyName("motionCostCapOther")]             public double MotionCostCapOther            { get; init; }
    [JsonPropertyName("slopePoolPerTileMillis")]        public double SlopePoolPerTileMillis         { get; init; }
    [JsonPropertyName("partsShareOfConditionStock")]    public double PartsShareOfConditionStock    { get; init; }
    [JsonPropertyName("partsPoolScale")]                public double PartsPoolScale                { get; init; }
    [JsonPropertyName("partsInputSplit")]               public double PartsInputSplit                { get; init; }
    [JsonPropertyName("oilInputPerShortfallFrac")]      public double OilInputPerShortfallFrac       { get; init; }
    [JsonPropertyName("partsPerKmPerPoint")]             public double PartsPerKmPerPoint            { get; init; }
    [JsonPropertyName("speciesConditionDepreciatePerKmAtMax")] public double SpeciesConditionDepreciatePerKmAtMax { get; init; }
    [JsonPropertyName("breakdownAtOrBelow")]             public double BreakdownAtOrBelow            { get; init; }
    [JsonPropertyName("breakdownClearAtOrAbove")]       public double BreakdownClearAtOrAbove       { get; init; }
    /// <summary>
    /// The two day bounds are read as given, with no ordering check between them.
    /// BreakdownAtOrBelow and BreakdownClearAtOrAbove above are likewise unchecked against each
    /// other.
    /// </summary>
    [JsonPropertyName("breakdownDaysMin")]               public int BreakdownDaysMin                 { get; init; }
    [JsonPropertyName("breakdownDaysMax")]               public int BreakdownDaysMax                   { get; init; }
}

/// <summary>
/// Shares many key names with the shunter block, but several types differ. This record has no
/// "partsPoolScale" or "partsInputSplit", and a "breakdownDaysMin" key sent here is rejected as
/// unmapped.
/// </summary>
public sealed record GoodsCarMaintenanceBalance
{
    /// <summary>
    /// A scalar with a 1.0 fallback, rather than the per-slot array used for shunters.
    /// </summary>
    [JsonPropertyName("slotFraction")]                    public double SlotFraction                    { get; init; }
        = 1.0;
    /// <summary>
    /// Falls back to a one-element array when the key is absent.
    /// </summary>
    [JsonPropertyName("wagonCountMaintenanceMult")]       public double[]? WagonCountMaintenanceMultParsed  { get; init; }
        = [1.0];
    [JsonPropertyName("stopsPerBaseline")]                 public double StopsPerBaseline                { get; init; }
    [JsonPropertyName("haulageWeightDefault")]             public double HaulageWeightDefault            { get; init; }
        = 1.0;
    [JsonPropertyName("haulageSpanBonus")]                 public double HaulageSpanBonus                { get; init; }
    [JsonPropertyName("idleAbsorbFraction")]                public double IdleAbsorbFraction              { get; init; }
    [JsonPropertyName("conditionPoolMax")]                  public double ConditionPoolMax                { get; init; }
    [JsonPropertyName("motionPoolPerTileMillis")]           public double MotionPoolPerTileMillis         { get; init; }
    [JsonPropertyName("cargoShareOfPool")]                  public double CargoShareOfPool                { get; init; }
    [JsonPropertyName("motionCostCapHaulage")]               public double MotionCostCapHaulage           { get; init; }
    [JsonPropertyName("motionCostCapPassage")]               public double MotionCostCapPassage           { get; init; }
    [JsonPropertyName("motionCostCapOther")]                 public double MotionCostCapOther             { get; init; }
    [JsonPropertyName("slopePoolPerTileMillis")]            public double SlopePoolPerTileMillis          { get; init; }
    [JsonPropertyName("partsShareOfConditionStock")]        public double PartsShareOfConditionStock     { get; init; }
    [JsonPropertyName("partsPerKmPerPoint")]                 public double PartsPerKmPerPoint             { get; init; }
    [JsonPropertyName("loadingQualityBase")]                public double LoadingQualityBase              { get; init; }
    [JsonPropertyName("loadingWearSplit")]                  public double LoadingWearSplit               { get; init; }
    [JsonPropertyName("loadingMasterQualityMult")]         public double LoadingMasterQualityMult        { get; init; }
    /// <summary>
    /// Declared as int, so the JSON value must be a whole number; a decimal such as 2.5 fails to
    /// parse.
    /// </summary>
    [JsonPropertyName("hazardLossTenths")]                  public int HazardLossTenths                 { get; init; }
    [JsonPropertyName("speciesConditionDepreciatePerKmAtMax")] public double SpeciesConditionDepreciatePerKmAtMax { get; init; }
    /// <summary>
    /// A min/max pair read as given, with no check that min ≤ max.
    /// </summary>
    [JsonPropertyName("runningDamageCondMin")]              public double RunningDamageCondMin             { get; init; }
    [JsonPropertyName("runningDamageCondMax")]              public double RunningDamageCondMax             { get; init; }
    [JsonPropertyName("runningDamageBaseChance")]          public double RunningDamageBaseChance          { get; init; }
    [JsonPropertyName("runningDamageHazardScale")]          public double RunningDamageHazardScale          { get; init; }
    [JsonPropertyName("runningDamageOvertimeBonus")]       public double RunningDamageOvertimeBonus        { get; init; }
    [JsonPropertyName("runningDamageSurfaceBonus")]        public double RunningDamageSurfaceBonus         { get; init; }
    [JsonPropertyName("facilityDamageScale")]              public double FacilityDamageScale              { get; init; }
    /// <summary>
    /// This member and the animal and fertility members that follow default to 0 when absent, like
    /// the other members here without initializers.
    /// </summary>
    [JsonPropertyName("animalFemaleFraction")]             public double AnimalFemaleFraction            { get; init; }
    [JsonPropertyName("fertilityPenaltyAtFloor")]          public double FertilityPenaltyAtFloor            { get; init; }
    [JsonPropertyName("fertilityFullAboveCond")]           public double FertilityFullAboveCond             { get; init; }
    [JsonPropertyName("fertilityNoneBelowCond")]           public double FertilityNoneBelowCond             { get; init; }
    [JsonPropertyName("animalRaiseCostPerAnimal")]         public double AnimalRaiseCostPerAnimal           { get; init; }
    [JsonPropertyName("animalFullAttentionFraction")]      public double AnimalFullAttentionFraction        { get; init; }
    [JsonPropertyName("animalMinCareFraction")]             public double AnimalMinCareFraction             { get; init; }
    [JsonPropertyName("animalResumeTriggerFraction")]      public double AnimalResumeTriggerFraction        { get; init; }
    [JsonPropertyName("animalSickChanceBase")]              public double AnimalSickChanceBase             { get; init; }
    [JsonPropertyName("animalSickNeglectMaxAdd")]           public double AnimalSickNeglectMaxAdd           { get; init; }
    [JsonPropertyName("animalSickMedicalDiscount")]         public double AnimalSickMedicalDiscount            { get; init; }
    /// <summary>
    /// The only int among the sickness settings, so it rejects fractional JSON values.
    /// </summary>
    [JsonPropertyName("animalSicknessModDays")]            public int AnimalSicknessModDays            { get; init; }
    [JsonPropertyName("rawMaterialSicknessRate")]          public double RawMaterialSicknessRate            { get; init; }
    [JsonPropertyName("animalMassDeathFirstFrac")]         public double AnimalMassDeathFirstFrac           { get; init; }
    [JsonPropertyName("animalMassDeathRest")]               public double AnimalMassDeathRest             { get; init; }
}

/// <summary>
/// The smallest vehicle block. Every member lacks an initializer, so each absent key reads as 0,
/// and any key outside these six is rejected.
/// </summary>
public sealed record LightRailMaintenanceBalance
{
    [JsonPropertyName("idleAbsorbFraction")]               public double IdleAbsorbFraction             { get; init; }
    [JsonPropertyName("conditionPoolMax")]                 public double ConditionPoolMax                { get; init; }
    [JsonPropertyName("motionPoolPerTileMillis")]          public double MotionPoolPerTileMillis         { get; init; }
    [JsonPropertyName("runningPoolShareOfInfraMotion")]    public double RunningPoolShareOfInfraMotion  { get; init; }
    [JsonPropertyName("partsShareOfConditionStock")]        public double PartsShareOfConditionStock    { get; init; }
    [JsonPropertyName("partsPerKmPerPoint")]               public double PartsPerKmPerPoint             { get; init; }
}
