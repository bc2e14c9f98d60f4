using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

// Schema del singolo file di taratura dati (DATA_FORMAT.md §6.1). Tutte le costanti
// bilanciabili vivono qui, mai nel codice (principio P3). Il tick resta reale e costante:
// tutte le cadenze economiche si esprimono in giorni di gioco.

public sealed class BalanceFile
{
    /// <summary>
    /// Optional: the "$schema" key only serves editors, and the property stays null when it is
    /// absent.
    /// </summary>
    [JsonPropertyName("$schema")]
    public string? Schema { get; init; }
    /// <summary>
    /// This and every section below are required, so a file that lacks one fails to load instead of
    /// giving null settings.
    /// </summary>
    public required int Version { get; init; }
    public required TimeBalance Time { get; init; }
    public required MapBalance Map { get; init; }
    public required MarketBalance Market { get; init; }
    public required LocalPriceBalance LocalPrice { get; init; }
    public required IndustryBalance Industry { get; init; }
    public required GrowthBalance Growth { get; init; }
    public required TownBalance Town { get; init; }
    public required MigrationBalance Migration { get; init; }
    public required EmploymentBalance Employment { get; init; }
    public required LocalTransportBalance LocalTransport { get; init; }
    public required HubsBalance Hubs { get; init; }
    public required TariffBalance Tariffs { get; init; }
    public required FinanceBalance Finance { get; init; }
    public required StockMarketBalance StockMarket { get; init; }
    public required IndustryMaintenanceBalance IndustryMaintenance { get; init; }
}

public sealed class TimeBalance
{
    /// <summary>Durata del tick in ms: tempo reale.</summary>
    public required int TickMs { get; init; }
    /// <summary>
    /// A game day lasts TickMs × TicksPerDay of real time before the speed multiplier. For example,
    /// 100 ms × 10 ticks = 1 s, and at multiplier 2 the same day passes in 0.5 s.
    /// </summary>
    public required int TicksPerDay { get; init; }
    /// <summary>
    /// A year holds DaysPerMonth × MonthsPerYear game days, for example 30 × 12 = 360.
    /// </summary>
    public required int DaysPerMonth { get; init; }
    public required int MonthsPerYear { get; init; }
    public required double TrainClockFactor { get; init; }
    /// <summary>Velocità disponibili: moltiplicatore del tempo di gioco (costante stesso tick reale).</summary>
    public required int[] Speeds { get; init; }
    public required int DefaultStartYear { get; init; }
}

public sealed class MapBalance
{
    // Griglia e geografia.
    public required double CellSizeM { get; init; }
    /// <summary>Estensioni disponibili della mappa, in chilometri per lato.</summary>
    public required int[] SizesKm { get; init; }
    /// <summary>Dimensione in celle del chunk (per lato).</summary>
    public required int ChunkCells { get; init; }
    /// <summary>Quota massima raggiunta dalle vette.</summary>
    public required double MaxElevationM { get; init; }
    // Topografia
    public required NoiseParams Noise { get; init; }
    public required ReliefParams Relief { get; init; }
    public required HydrologyParams Hydrology { get; init; }
    public required CoverParams Cover { get; init; }
    // Generazione del mondo
    public required DepositGenParams Deposits { get; init; }
    public required TownGenParams Towns { get; init; }
    public required IndustryGenParams Industries { get; init; }
    public required HubGenParams Hubs { get; init; }
}

public sealed class NoiseParams
{
    public required int Octaves { get; init; }
    public required double BaseWavelengthKm { get; init; }
    public required double Persistence { get; init; }
    public required double Lacunarity { get; init; }
    /// <summary>Ampiezza del domain warping in km: rompe la simmetria del noise per-cella.</summary>
    public required double WarpStrengthKm { get; init; }
    public required double WarpWavelengthKm { get; init; }
    public required int WarpOctaves { get; init; }
    /// <summary>Catene di vette: il rilievo non è puro rumore ma ha dorsali.</summary>
    public required int RidgeOctaves { get; init; }
    public required double RidgeWavelengthKm { get; init; }
}

public sealed class ReliefParams
{
    /// <summary>Ampiezza base del dettaglio collinare (metri): il terreno deve respirare, non restare piatto sui plateau.</summary>
    public required double NoiseAmplitudeM { get; init; }
    /// <summary>Quanto il dettaglio collinare cresce con la distanza dalla costa.</summary>
    public required double NoiseCoastFactor { get; init; }
    /// <summary>Rilievo montano: costante di salita della cresta dei monti in metri per cella di terra
    /// entro il sistema montuoso. L'altezza cresce con la distanza verso l'interno.</summary>
    public required double InlandGradientM { get; init; }
    /// <summary>Forma della salita: esponente della curva tra piede e cresta (>1 = piede basso e
    /// rialzo ripido; 1 = rampa lineare costante).</summary>
    public required double InlandExponent { get; init; }
    public required double SeaOffsetM { get; init; }
    public required double MountainAmplitudeM { get; init; }
    /// <summary>Soglia (0..1) della progressione verso l'interno oltre cui il terreno entra nel SISTEMA
    /// MONTUOSO.</summary>
    public required double MountainStart { get; init; }
    /// <summary>Ampiezza della fascia mare incondizionata (0..1).</summary>
    public required double SeaBandFraction { get; init; }
    /// <summary>Frastagliatura della linea di costa (metri): variazione al piede della progressione che
    /// la rende frastagliata anziché a fascia regolare.</summary>
    public required double CoastNoiseM { get; init; }
    /// <summary>Ampiezza del micro-rilievo multi-scala (metri).</summary>
    public required double MicroReliefM { get; init; }
    /// <summary>Lunghezza d'onda del micro-rilievo in km: scala piccola, molto sotto l'orografia.</summary>
    public required double MicroWavelengthKm { get; init; }
}

/// <summary>
/// Width steps start at Strahler order 1, so order n reads entry n − 1.
/// </summary>
public sealed class HydrologyParams
{
    /// <summary>Area di drenaggio in km² sopra cui un flusso entra nella rete fluviale (scala geografica).</summary>
    public required double RiverThresholdKm2 { get; init; }
    /// <summary>Larghezza in celle del letto per ordine di Strahler (dall'ordine 1).</summary>
    public required int[] RiverWidthSteps { get; init; }
    /// <summary>Quota dell'alveo al di sotto del piano del terreno, in metri.</summary>
    public required double CarveDepthM { get; init; }
    /// <summary>Raggio in celle delle valli scavate dall'acqua.</summary>
    public required int ValleyRadiusCells { get; init; }
    public required double ValleyDepthM { get; init; }
    /// <summary>Profondità iniziale minima dei laghi endoreici, in metri.</summary>
    public required double LakeMinDepthM { get; init; }
    /// <summary>Dimensione minima in celle di un avvallamento perché resti un lago: i buchi piccoli si colmano,
    /// quelli grandi restano.</summary>
    public required int LakeMinCells { get; init; }
    /// <summary>Percentile massimo di quota dei laghi endoreici della regione montana.</summary>
    public required double LakeMaxPercentile { get; init; }
    public required double MinSourcePercentile { get; init; }
}

public sealed class CoverParams
{
    public required double RockPercentile { get; init; }
    public required double RockMinSlope { get; init; }
    public required double MountainPercentile { get; init; }
    public required double HillMinSlope { get; init; }
    public required double HillPercentile { get; init; }
    /// <summary>Foresta sui pendii del sistema montuoso: pendenza superiore a questa soglia e inferiore a quella
    /// ripida.</summary>
    public required double ForestMinSlope { get; init; }
    /// <summary>
    /// This is the upper edge of the forest band. It must stay above ForestMinSlope, or no slope
    /// falls strictly between the two.
    /// </summary>
    public required double ForestMaxSlope { get; init; }
    public required double ForestNoiseThreshold { get; init; }
    public required double ForestWavelengthKm { get; init; }
    public required double MarshMaxPercentile { get; init; }
    public required int MarshRiverDistanceCells { get; init; }
    public required double MarshMaxSlope { get; init; }
    public required double MarshNoiseThreshold { get; init; }
    public required int FieldRadiusCells { get; init; }
    public required double FieldShare { get; init; }
}

/// <summary>
/// Every map here is keyed by raw-material name as plain text, and a misspelt key loads without
/// error. A type absent from PerThousandKm2 is never generated. Worked density: 0.5 per 1000 km² on
/// a 64 km map (4096 km²) gives about 0.5 × 4.096 ≈ 2 deposits.
/// </summary>
public sealed class DepositGenParams
{
    /// <summary>Depositi per 1000 km² per tipo di materia prima (omessa la densità, il tipo non è generato).</summary>
    public required Dictionary<string, double> PerThousandKm2 { get; init; }
    public required int[] RadiusCells { get; init; }
    /// <summary>Riserva [minima, massima] in tonnellate per tipo.</summary>
    public required Dictionary<string, long[]> ReserveTonnes { get; init; }
    public required double MinSpacingKm { get; init; }
    /// <summary>Percentile orografico della zona preferita per tipo (omesso: nessuna preferenza).</summary>
    public required Dictionary<string, double> PreferredMinPercentile { get; init; }
    /// <summary>Percentile orografico massimo della zona preferita per tipo.</summary>
    public required Dictionary<string, double> PreferredMaxPercentile { get; init; }
}

/// <summary>
/// CountBySize is keyed by size name as plain text, and the keys are not checked when the file
/// loads.
/// </summary>
public sealed class TownGenParams
{
    public required Dictionary<string, int> CountBySize { get; init; }
    public required double MinDistanceKm { get; init; }
    public required double MaxWaterDistanceKm { get; init; }
    public required double MaxSlope { get; init; }
    public required double MaxHeightPercentile { get; init; }
    /// <summary>Popolazioni dei centri principali.</summary>
    public required int[] LargestPopulation { get; init; }
    public required double ZipfExponent { get; init; }
    public required int MinPopulation { get; init; }
    /// <summary>Impronta del centro: il raggio in celle è <c>base + perSqrtPop·√pop</c>.</summary>
    public required double RadiusBaseCells { get; init; }
    /// <summary>
    /// Worked radius: with base 2 and perSqrtPop 0.02, a town of 10 000 gets 2 + 0.02 × √10 000 = 2
    /// + 2 = 4 cells.
    /// </summary>
    public required double RadiusPerSqrtPop { get; init; }
    public required double RadiusHysteresisCells { get; init; }
}

public sealed class IndustryGenParams
{
    public required Dictionary<string, int> CountBySize { get; init; }
    public required int[] InitialLevels { get; init; }
    public required Dictionary<string, double> Shares { get; init; }
    public required int PlacementAttempts { get; init; }
    public required double MaxSlope { get; init; }
    /// <summary>Distanza minima fra un'impresa e la successiva, in celle.</summary>
    public required int SpacingCells { get; init; }
}

public sealed class HubGenParams
{
    public required int Ports { get; init; }
    public required int Borders { get; init; }
    public required double PortMinPopulationNearbyKm { get; init; }
}

public sealed class MarketBalance
{
    public required double K { get; init; }
    public required double Alpha { get; init; }
    public required int WindowDays { get; init; }
    /// <summary>
    /// MinPriceFactor and MaxPriceFactor load independently, so keeping min ≤ max is up to the
    /// file.
    /// </summary>
    public required double MinPriceFactor { get; init; }
    public required double MaxPriceFactor { get; init; }
    /// <summary>
    /// The same holds for RatioMin and RatioMax.
    /// </summary>
    public required double RatioMin { get; init; }
    public required double RatioMax { get; init; }
    public required WorldMarketParams World { get; init; }
    /// <summary>Giorni conservati per la curva del prezzo mondiale negli scambi.</summary>
    public required int HistoryDays { get; init; }
}

public sealed class WorldMarketParams
{
    /// <summary>
    /// VolumeShare splits the effective volume. At 0.3, 30% follows the world curve and 70% stays
    /// local.
    /// </summary>
    public required double Amplitude { get; init; }
    public required double PeriodYears { get; init; }
    /// <summary>Quota del volume effettivo di mercato alimentato dalla curva mondiale (il resto resta locale).</summary>
    public required double VolumeShare { get; init; }
    /// <summary>Volume di riferimento: il volume a cui la domanda mondiale è al 100%.</summary>
    public required double BaselinePerDay { get; init; }
    /// <summary>Elasticità della domanda al prezzo del mondo: esponente della curva di domanda.</summary>
    public required double Elasticity { get; init; }
    public required double ShockChancePerYear { get; init; }
    /// <summary>
    /// ShockMin and ShockMax load independently, so keeping min ≤ max is up to the file.
    /// </summary>
    public required double ShockMin { get; init; }
    public required double ShockMax { get; init; }
    public required double ShockDecayDays { get; init; }
    /// <summary>Pavimento di prezzo assoluto: l'offerta mondiale non si autoregola a zero.</summary>
    public required double PriceFloor { get; init; }
}

/// <summary>
/// Worked dead zone: with Epsilon 0.05, any local ratio from 0.95 to 1.05 yields exactly the world
/// price.
/// </summary>
public sealed class LocalPriceBalance
{
    public required double Lambda { get; init; }
    /// <summary>Leva della formazione del prezzo sul mercato semplice: quanto il rapporto locale pesa rispetto
    /// al prezzo mondiale.</summary>
    public required double MaxDeviation { get; init; }
    /// <summary>Tolleranza 0..1: rapporto entro questa banda dall'unità → localPrice = world esatto
    /// (zona morta della formula).</summary>
    public required double Epsilon { get; init; }
}

/// <summary>
/// Wages and StartingCash are long accounting money, so the file must give whole numbers. A
/// fractional value fails to load.
/// </summary>
public sealed class IndustryBalance
{
    // Economia dell'impresa (ADR 0001): copertura, utile e capitale
    // proprio su finestre scorrevoli di giorni.
    /// <summary>Lunghezza delle finestre di copertura e capitale proprio, in giorni.</summary>
    public required int CoverageWindowDays { get; init; }
    /// <summary>Pendenza della curva che dalla copertura delta% dà il fattore di domanda.</summary>
    public required double ProfitFactorSlope { get; init; }
    /// <summary>Limiti del fattore di profitto.</summary>
    public required double ProfitFactorMin { get; init; }
    /// <summary>
    /// This bound and ProfitFactorMin load independently, so keeping min ≤ max is up to the file.
    /// </summary>
    public required double ProfitFactorMax { get; init; }
    /// <summary>Finestra mobile del margine complessivo di giornata.</summary>
    public required int MarginWindowDays { get; init; }
    /// <summary>Salario mensile in denaro contabile per lavoratore in pianta: a ogni mese compiuto il denaro lascia il
    /// fondo dell'impresa e arriva alla cittadina.</summary>
    public required long WagePerWorkerPerMonth { get; init; }
    /// <summary>Salario mensile in denaro contabile per il personale.</summary>
    public required long WagePerStaffPerMonth { get; init; }
    public required double OnSiteWorkerShare { get; init; }
    public required double OnSiteStaffShare { get; init; }
    /// <summary>Scorta iniziale, in giorni di consumo medio atteso.</summary>
    public required int InitialStockDays { get; init; }
    /// <summary>Impronta della sede in celle per tipo di industria.</summary>
    public required Dictionary<string, int> FootprintCells { get; init; }
    /// <summary>Frazione del deposito utile oltre la quale il rendimento comincia a calare.</summary>
    public required double DepletionStartFraction { get; init; }
    /// <summary>Fondo di funzionamento iniziale di un'impresa.</summary>
    public required long StartingCash { get; init; }
}

/// <summary>
/// Worked pace: with QuarterDays 90 and UpgradeQuarters 2, a level rises only after at least 180
/// days of quarters scoring above UpgradeThreshold.
/// </summary>
public sealed class GrowthBalance
{
    // Crescita dai risultati (ADR 0001): il livello cresce se le consegne reali servono il mercato;
    // cala e chiude se stagna. Dinamica del punteggio in GrowthSystem.
    /// <summary>Quarto d'anno di valutazione del livello.</summary>
    public required int QuarterDays { get; init; }
    /// <summary>Peso della copertura delle consegne sul punteggio: il mercato chiede al produttore.</summary>
    public required double WeightShipped { get; init; }
    public required double WeightCoverage { get; init; }
    /// <summary>Peso dell'utile del quarto.</summary>
    public required double WeightProfit { get; init; }
    /// <summary>Punteggio minimo per avanzare.</summary>
    public required double UpgradeThreshold { get; init; }
    /// <summary>Quarti consecutivi sopra la soglia per salire di un gradino.</summary>
    public required int UpgradeQuarters { get; init; }
    public required double DowngradeThreshold { get; init; }
    public required int CloseQuartersAtZero { get; init; }
    public required int MaxLevel { get; init; }
    /// <summary>Un'industria che non serve una minima parte del mercato possibile per troppo tempo
    /// produce un'industria concorrente dello stesso tipo (ADR 0001).</summary>
    public required int SpawnUnmetDays { get; init; }
    /// <summary>Quota del possibile sotto cui il periodo conta come mancato.</summary>
    public required double SpawnUnmetRatio { get; init; }
    /// <summary>Concorrenti per tipo e per anno al massimo: il mercato non si riempie di doppioni.</summary>
    public required int SpawnMaxPerYear { get; init; }
}

public sealed class TownBalance
{
    public required int WorkDissatisfactionDecayDays { get; init; }
    /// <summary>[min, max] del fattore di domanda nella città.</summary>
    public required double DemandPriceFactorMin { get; init; }
    /// <summary>
    /// This bound and DemandPriceFactorMin load independently, so keeping min ≤ max is up to the
    /// file.
    /// </summary>
    public required double DemandPriceFactorMax { get; init; }
    public required int PopulationMilestone { get; init; }
    /// <summary>Crescita mensile di base di una città in prosperità.</summary>
    public required double BaseGrowth { get; init; }
    public required double SatisfactionWeight { get; init; }
    public required double EmploymentWeight { get; init; }
    /// <summary>Occupazione attorno a cui ruota la crescita demografica legata ad essa.</summary>
    public required double EmploymentPivot { get; init; }
    public required double MaxMonthlyGrowth { get; init; }
    public required double SatisfactionPivot { get; init; }
    /// <summary>Frazione della popolazione nella forza lavoro.</summary>
    public required double WorkforceShare { get; init; }
    public required double StaffShare { get; init; }
    public required int StaffMinPopulation { get; init; }
    public required int StaffMinServices { get; init; }
    public required double ServicesSatisfactionThreshold { get; init; }
    public required int BaseServicesPerPopulation { get; init; }
    public required double ServiceJobsShare { get; init; }
    public required int SatisfactionEmaDays { get; init; }
    public required double InitialSatisfaction { get; init; }
    public required int StockDays { get; init; }
    public required double WorkSatisfactionPenalty { get; init; }
    /// <summary>Tetto demografico del centro; oltre esso la crescita s'annulla.</summary>
    public required int MaxPopulation { get; init; }
}

public sealed class MigrationBalance
{
    public required double Share { get; init; }
    public required double SatisfactionThreshold { get; init; }
    public required double MaxDistanceKm { get; init; }
    public required double EmigrationShareWhenNoTarget { get; init; }
}

public sealed class EmploymentBalance
{
    public required double WalkRadiusKm { get; init; }
    /// <summary>Minuti massimi per raggiungere la residenza di un lavoratore.</summary>
    public required double WorkerMaxMinutes { get; init; }
    /// <summary>Minuti massimi per raggiungere la sede lavoro del personale.</summary>
    public required double StaffMaxMinutes { get; init; }
    public required int CoverageEmaDays { get; init; }
    public required double DissolveCoverage { get; init; }
    public required int DissolveDays { get; init; }
    /// <summary>
    /// Worked pace: at 5 km/h, one kilometre takes 60 / 5 = 12 minutes on foot.
    /// </summary>
    public required double WalkSpeedKmh { get; init; }
    public required int BoardDays { get; init; }
    public required int ReturnBoardDays { get; init; }
    public required double RailStartCoverage { get; init; }
    /// <summary>Utilizzazione oltre la quale il treno è pieno.</summary>
    public required double LineCapacityUtilization { get; init; }
    public required AgreementBalance Agreements { get; init; }
}

/// <summary>
/// Worked fee: 10 covered seats at 50 per seat per month over a 12-month agreement cost 10 × 50 ×
/// 12 = 6000.
/// </summary>
public sealed class AgreementBalance
{
    public required int MinSeats { get; init; }
    public required double ProposalChance { get; init; }
    /// <summary>Rimborso per posto coperto, per mese, pagato mentre l'accordo vale.</summary>
    public required long FeePerSeatPerMonth { get; init; }
    public required int ProposalDays { get; init; }
    /// <summary>Mesi di durata dell'accordo.</summary>
    public required int DurationMonths { get; init; }
    public required int CooldownMonths { get; init; }
    public required double MinCoverage { get; init; }
    public required int BreakDays { get; init; }
    public required double PenaltyMonths { get; init; }
}

public sealed class LocalTransportBalance
{
    public required bool Enabled { get; init; }
    public required double RadiusKm { get; init; }
    /// <summary>Quota del fondo consegnato che si trasforma in giro locale ogni giorno.</summary>
    public required double DailyShare { get; init; }
    public required int MaxUnitsPerDay { get; init; }
}

public sealed class HubsBalance
{
    public required HubParams Port { get; init; }
    public required HubParams Border { get; init; }

    /// <summary>
    /// Any kind other than Port, including an undefined enum value, resolves to Border.
    /// </summary>
    public HubParams For(HubKind kind) => kind == HubKind.Port ? Port : Border;
}

public sealed class HubParams
{
    /// <summary>
    /// The JSON key stays "name_it" whatever naming policy the serializer options apply.
    /// </summary>
    [JsonPropertyName("name_it")]
    public required string NameIt { get; init; }
    /// <summary>Arrivi mensili a pieno regime.</summary>
    public required int MonthlyCapacity { get; init; }
    public required double Duty { get; init; }
    public required Footprint Footprint { get; init; }
}

/// <summary>
/// ClassMultipliers is keyed by service-class name as plain text, and a misspelt key loads without
/// error.
/// </summary>
public sealed class TariffBalance
{
    public required double FreightBaseRate { get; init; }
    public required double FreightFixedWeight { get; init; }
    public required double FreightPriceWeight { get; init; }
    public required double FreightKmExponent { get; init; }
    public required double PaxBaseFare { get; init; }
    public required double PaxKmExponent { get; init; }
    /// <summary>Moltiplicatori della classe di servizio.</summary>
    public required Dictionary<string, double> ClassMultipliers { get; init; }
    /// <summary>Oltre questa urgenza relativa l'indennità comincia a gravare.</summary>
    public required double LateThreshold { get; init; }
    public required double LateFactorMin { get; init; }
    public required double LateFactorSpan { get; init; }
}

/// <summary>
/// RatingSpreads is keyed by plain text and StartingRating by the CreditRating enum, so the two are
/// never matched when the file loads.
/// </summary>
public sealed class FinanceBalance
{
    /// <summary>Spread di tasso per classe di rischio.</summary>
    public required Dictionary<string, double> RatingSpreads { get; init; }
    public required double[] RatingByScore { get; init; }
    public required double ProfitMarginWeight { get; init; }
    public required double LeverageWeight { get; init; }
    public required int LoanTermMonths { get; init; }
    public required long LoanStep { get; init; }
    public required CreditRating StartingRating { get; init; }
    public required int DepreciationYearsTrack { get; init; }
    public required double BookValueFloor { get; init; }
}

/// <summary>
/// Worked spread: at 0.02, a trade worth 1000 leaves 20 with the market.
/// </summary>
public sealed class StockMarketBalance
{
    public required int Shares { get; init; }
    public required double EarningsMultiple { get; init; }
    public required double SentimentMin { get; init; }
    /// <summary>
    /// SentimentMin and SentimentMax load independently, so keeping min ≤ max is up to the file.
    /// </summary>
    public required double SentimentMax { get; init; }
    /// <summary>Quota di ogni scambio trattenuta dal mercato.</summary>
    public required double Spread { get; init; }
    /// <summary>Frazione massima del capitale offribile in collocamento.</summary>
    public required double IpoMaxShare { get; init; }
    public required double ControlShare { get; init; }
    public required int MergeAfterDays { get; init; }
    public required double BidPremiumMin { get; init; }
    /// <summary>
    /// The same holds for BidPremiumMin and BidPremiumMax.
    /// </summary>
    public required double BidPremiumMax { get; init; }
    public required int BidDurationDays { get; init; }
    public required double RansomShare { get; init; }
    public required double ReceivershipDividend { get; init; }
    public required double SentimentEarningsWeight { get; init; }
    public required double SentimentCycleWeight { get; init; }
    public required double SentimentDividendWeight { get; init; }
    public required int SentimentSmoothingDays { get; init; }
    public required double ExtraDividendSentimentBoost { get; init; }
    public required int ExtraDividendDecayDays { get; init; }
    /// <summary>Frazione del capitale sul mercato al collocamento.</summary>
    public required double AiFloatAtStart { get; init; }
    public required double TenderDailyShare { get; init; }
    public required double ExtraDividendCashShare { get; init; }
    public required double WhiteKnightPremium { get; init; }
    public required double RansomPremium { get; init; }
    public required double MaxDailyTradeShare { get; init; }
    public required double SecondaryMaxFloat { get; init; }
    public required int PriceHistoryMonths { get; init; }
    public required int AuctionDays { get; init; }
    public required double AuctionMinBookShare { get; init; }
    public required double ConcentrationThreshold { get; init; }
    public required int NewCompetitorCooldownYears { get; init; }
    public required int MaxCompanies { get; init; }
    public required int HistoryYears { get; init; }
}

public sealed class IndustryMaintenanceBalance
{
    // Usura dell'industria (ADR 0001).
    public required double WearPerDay { get; init; }
    /// <summary>Sopra questa usura l'industria regge la velocità piena.</summary>
    public required double EfficiencyFullAbove { get; init; }
    public required double EfficiencyAt20 {  get; init; }
    public required double EfficiencyBelow20 {  get; init; }
    public required double BreakdownBase {  get; init; }
    public required double BreakdownPivot {  get; init; }
    public required double BreakdownScale {  get; init; }
    public required int [] BreakdownDays {  get; init; }
    public required double BreakdownTownSatisfaction {  get; init; }
    public required double AccidentBelow {  get; init; }
    public required int AccidentDays {  get; init; }
    public required double AccidentPopulationLoss {  get; init; }
    /// <summary>
    /// The For method below reads exactly the keys "none", "base" and "high".
    /// </summary>
    public required Dictionary<string , IndustryBudgetParams> Budgets {  get; init; }
    public required double NoPartsRecoveryFactor {  get; init; }
    public required int OverhaulDays {  get; init; }
    public required int OverhaulMachineryPerLevel {  get; init; }
    public required double OverhaulMinStaffCoverage {  get; init; }
    public required int UpgradeMachineryPerLevel {  get; init; }
    public required int UpgradeDays {  get; init; }
    public required double NpcUpgradeMargin {  get; init; }
    public required int NpcUpgradeYears {  get; init; }
    public required double NpcHighMargin {  get; init; }
    public required double NpcOverhaulBelow {  get; init; }
    public required double PartsTargetMonths {  get; init; }
    public required double InitialPartsMonths {  get; init; }
    public required int MaxOrderedParts {  get; init; }
    public required double TownEffectRadiusKm {  get; init; }
    public required int StopHistoryLength {  get; init; }
    public required long OwnerCashReserve {  get; init; }
    public required IndustryPurchaseParams Purchase {  get; init; }
    /// <summary>
    /// None maps to "none" and High to "high". Every other value, undefined ones included, uses
    /// "base". The lookup compares keys case-sensitively, so "Base" would not match. If one of
    /// these keys is missing from Budgets, the lookup throws KeyNotFoundException.
    /// </summary>
    public IndustryBudgetParams For(RailEnterprise.Core.Economy.IndustryBudget budget) => Budgets[budget switch
    {
        RailEnterprise.Core.Economy.IndustryBudget.None => "none",
        RailEnterprise.Core.Economy.IndustryBudget.High => "high",
        _ => "base",
    }];
}

public sealed class IndustryPurchaseParams
{
    public required double AssetShare {  get; init; }
    public required double EarningsMultiple {  get; init; }
    public required double ConditionWeight {  get; init; }
}

public sealed class IndustryBudgetParams
{
    public required double RecoveryPerDay {  get; init; }
    public required double CostShareOfRevenue {  get; init; }
    public required int SparePartsPerLevelPerMonth {  get; init; }
}
