/*
 * Cross-checks the loaded game data files against each other and against fixed key lists, and
 * appends one readable message per violation to the caller's list. Validate runs its checks
 * section by section: goods, industries, vehicles, eras and tiers, difficulty, balance,
 * construction, maintenance, AI, contracts and regions. Each message is prefixed with the JSON
 * file name the problem belongs to. Small private helpers (Unique, RequireKeys, NonDecreasing,
 * Increasing, Near1) share the errors list and use that same "file: message" format. A clean run
 * leaves the list unchanged, so callers can test for an empty list.
 */
using System.Globalization;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Data;

/// <summary>
/// Verifiche di coerenza trasversale tra i file di dati, oltre a quelle già eseguite dai
/// tipi di dominio.
/// </summary>
public static class DataValidator
{
    /// <summary>
    /// Keys that balance.json and construction.json dictionaries indexed by size must define;
    /// RequireKeys only reports missing keys, so extra keys are accepted.
    /// </summary>
    private static readonly string[] SizeKeys = ["small", "medium", "large"];
    private static readonly string[] ResourceKeys = ["coal", "iron", "stone", "oil"];
    /// <summary>
    /// Work kinds that crews.metersPerDay must cover.
    /// </summary>
    private static readonly string[] WorkKeys = ["natural", "embankment", "cutting", "bridge", "tunnel"];
    /// <summary>
    /// The only cell type names allowed as keys of costs.terrainModifiers; unlike the other key
    /// lists, this one rejects unknown keys rather than requiring all of them.
    /// </summary>
    private static readonly string[] CellTypeKeys =
    [
        "plain", "hill", "mountain", "forest", "field", "water", "sea", "town", "industry", "rock", "marsh"
    ];

    /// <summary>
    /// Appends every problem to errors and keeps going after each one, so a single run reports all
    /// inconsistencies. Existing entries in the list are left in place.
    /// </summary>
    public static void Validate(GameData d, List<string> errors)
    {
        // Local shorthand that produces the same "file: message" shape the static helpers build by
        // hand.
        void Add(string file, string message) => errors.Add($"{file}: {message}");

        // --- merci -----------------------------------------------------------------
        Unique("goods.json", d.Goods.Select(g => g.Id), errors);
        // The goods count is capped at LineGraph.MaxGoods; the message ties this limit to the line
        // load mask.
        if (d.Goods.Count > LineGraph.MaxGoods)
        {
            Add("goods.json", $"al massimo {LineGraph.MaxGoods} beni (maschera dei carichi delle linee)");
        }

        // Ordinal, case-sensitive set of good ids, reused later by the industry recipe checks and
        // the wagon cargo checks.
        var goodIds = d.Goods.Select(g => g.Id).ToHashSet(StringComparer.Ordinal);
        foreach (var required in new[] { "spare_parts", "machinery" })
        {
            if (!goodIds.Contains(required))
            {
                Add("goods.json", $"manca il bene di servizio obbligatorio «{required}»");
            }
        }

        foreach (var g in d.Goods)
        {
            // Only goods with a town entry that sets UntilYear are checked. Equality also fails,
            // so era 1900 with untilYear 1900 is reported.
            if (g.Town is not null && g.Town.UntilYear is { } untilYear && untilYear <= g.Era)
            {
                Add("goods.json", $"{g.Id}: town.untilYear precedente all'era del bene");
            }
        }

        // --- industrie -------------------------------------------------------------
        Unique("industries.json", d.Industries.Select(i => i.Id), errors);
        foreach (var industry in d.Industries)
        {
            var ctx = $"{industry.Id}:";
            // Inputs and outputs are checked together for unknown goods; duplicates are checked
            // separately per side, so the same good may appear as both an input and an output.
            foreach (var item in industry.Recipe.Inputs.Concat(industry.Recipe.Outputs))
            {
                if (!goodIds.Contains(item.Good))
                {
                    Add("industries.json", $"{ctx} bene sconosciuto «{item.Good}»");
                }
            }
            Unique("industries.json", industry.Recipe.Inputs.Select(x => x.Good), errors, $"{ctx} input");
            Unique("industries.json", industry.Recipe.Outputs.Select(x => x.Good), errors, $"{ctx} output");

            // Primary industries must have no inputs, and every other kind must have at least one.
            // The two conditions cannot both fire for the same industry.
            if (industry.Kind == IndustryKind.Primary && industry.Recipe.Inputs.Count > 0)
            {
                Add("industries.json", $"{ctx} un'industria primaria non ha input");
            }
            if (industry.Kind != IndustryKind.Primary && industry.Recipe.Inputs.Count == 0)
            {
                Add("industries.json", $"{ctx} un'industria di trasformazione richiede input");
            }

            // Each per-level table may stay flat or rise but never drop, and each drop is reported
            // separately.
            NonDecreasing("industries.json", $"{ctx} capacityPerLevel", industry.CapacityPerLevel, errors);
            NonDecreasing("industries.json", $"{ctx} workersPerLevel", industry.WorkersPerLevel, errors);
            NonDecreasing("industries.json", $"{ctx} staffPerLevel", industry.StaffPerLevel, errors);
            // Together with the non-decreasing rule above, a positive level 1 capacity means no
            // later level can be zero or below.
            if (industry.CapacityPerLevel[0] <= 0)
            {
                Add("industries.json", $"{ctx} capacità di livello 1 nulla");
            }
            if (industry.Placement.Needs == PlacementNeed.Deposit && industry.Placement.Resource is null)
            {
                Add("industries.json", $"{ctx} needs=deposit richiede «resource»");
            }
            if (industry.Depletable && industry.Placement.Needs != PlacementNeed.Deposit)
            {
                Add("industries.json", $"{ctx} solo le industrie su giacimento possono esaurirsi");
            }
            // Only fires when both distances are set. min 10 with max 5 is reported, while min 10
            // with max 10 passes.
            if (industry.Placement is { MinTownDistanceKm: { } min } p && p.MaxTownDistanceKm is { } max && max < min)
            {
                Add("industries.json", $"{ctx} maxTownDistanceKm < minTownDistanceKm");
            }
            // L'impronta deve avere una misura in celle nel bilanciamento.
            if (d.Balance.Industry.FootprintCells is { } footKeys &&
                !footKeys.ContainsKey(industry.Footprint.ToString().ToLowerInvariant()))
            {
                Add("balance.json", $"industry.footprintCells non definisce «{industry.Footprint}»");
            }
        }

        // Every good must appear as an output of at least one industry, otherwise it could never
        // be produced.
        foreach (var g in d.Goods)
        {
            if (!d.Industries.Any(i => i.Recipe.Outputs.Any(o => o.Good == g.Id)))
            {
                Add("industries.json", $"nessuna industria produce «{g.Id}»");
            }
        }

        // --- materiale rotabile ----------------------------------------------------
        Unique("vehicles.json", d.Vehicles.Select(v => v.Id), errors);
        // Required component ids per vehicle family. Locomotives must match the locomotive set
        // exactly, and wagons and coaches must match the car set exactly.
        var locoComponents = d.Maintenance.Components.Locomotive.Select(c => c.Id).ToHashSet(StringComparer.Ordinal);
        var carComponents = d.Maintenance.Components.Car.Select(c => c.Id).ToHashSet(StringComparer.Ordinal);

        foreach (var v in d.Vehicles)
        {
            var ctx = $"{v.Id}:";
            // Only vehicles with an end era are checked. The same year for eraFrom and eraTo is
            // accepted.
            if (v.EraTo is { } eraTo && eraTo < v.EraFrom)
            {
                Add("vehicles.json", $"{ctx} eraTo precedente a eraFrom");
            }
            switch (v.Kind)
            {
                case VehicleKind.Locomotive:
                    if (v.Traction is null)
                    {
                        Add("vehicles.json", $"{ctx} una locomotiva richiede «traction»");
                    }
                    // Both power and tractive effort must be strictly positive; zero fails.
                    if (v.PowerKw <= 0 || v.TractiveEffortKn <= 0)
                    {
                        Add("vehicles.json", $"{ctx} potenza e sforzo di trazione devono essere positivi");
                    }
                    // Two passes give an exact set match: the first reports keys the maintenance
                    // data does not know, and the second reports required keys the vehicle lacks.
                    foreach (var key in v.Components.Keys)
                    {
                        if (!locoComponents.Contains(key))
                        {
                            Add("vehicles.json", $"{ctx} componente sconosciuto «{key}»");
                        }
                    }
                    foreach (var key in locoComponents)
                    {
                        if (!v.Components.ContainsKey(key))
                        {
                            Add("vehicles.json", $"{ctx} manca il componente «{key}»");
                        }
                    }
                    break;

                case VehicleKind.Wagon:
                    // All three fields are reported in one message. Goods are still iterated
                    // safely through the empty fallback when the list is null.
                    if (v.Capacity is null || v.WagonType is null || v.Goods is null)
                    {
                        Add("vehicles.json", $"{ctx} un carro richiede capacity, wagonType e goods");
                    }
                    foreach (var g in v.Goods ?? [])
                    {
                        if (!goodIds.Contains(g))
                        {
                            Add("vehicles.json", $"{ctx} bene sconosciuto «{g}»");
                        }
                    }
                    CheckCarComponents(v, carComponents, errors);
                    break;

                case VehicleKind.Coach:
                    if (v.PaxCapacity is null || v.Class is null)
                    {
                        Add("vehicles.json", $"{ctx} una carrozza richiede paxCapacity e class");
                    }
                    CheckCarComponents(v, carComponents, errors);
                    break;
            }
        }

        // Ogni bene trasportabile deve avere almeno un carro adatto.
        foreach (var g in d.Goods)
        {
            // A matching wagon must have the good's wagon type and must also list the good id. A
            // wagon of the right type that omits the good does not count.
            if (!d.Vehicles.Any(v => v.Kind == VehicleKind.Wagon && v.WagonType == g.Wagon && (v.Goods?.Contains(g.Id) ?? false)))
            {
                Add("vehicles.json", $"nessun carro di tipo «{g.Wagon}» trasporta «{g.Id}»");
            }
        }

        // Every PaxClass value needs at least one coach.
        foreach (var cls in Enum.GetValues<PaxClass>())
        {
            if (!d.Vehicles.Any(v => v.Kind == VehicleKind.Coach && v.Class == cls))
            {
                Add("vehicles.json", $"nessuna carrozza per la classe «{cls}»");
            }
        }

        // Only EraFrom is compared with the default start year; EraTo is not consulted here.
        if (!d.Vehicles.Any(v => v.Kind == VehicleKind.Locomotive && v.EraFrom <= d.Balance.Time.DefaultStartYear))
        {
            Add("vehicles.json", "nessuna locomotiva disponibile all'anno di inizio predefinito");
        }

        // --- ere e tecnologie -------------------------------------------------------
        Unique("eras.json", d.Eras.Eras.Select(e => e.Id), errors);
        Unique("eras.json", d.Eras.TrackClasses.Select(e => e.Id), errors);
        Unique("eras.json", d.Eras.BridgeTypes.Select(e => e.Id), errors);
        Unique("eras.json", d.Eras.Signals.Select(e => e.Id), errors);
        // Traction ids are enum values, so they are compared by their names.
        Unique("eras.json", d.Eras.Tractions.Select(e => e.Id.ToString()), errors);

        // Every Traction enum value must have an entry in eras.json.
        foreach (var t in Enum.GetValues<Traction>())
        {
            if (!d.Eras.Tractions.Any(x => x.Id == t))
            {
                Add("eras.json", $"manca la trazione «{t}»");
            }
        }

        // Each sequence must rise strictly. For example, bridge spans of 20, 40, 40 fail on the
        // repeated 40.
        Increasing("eras.json", "eras.from", d.Eras.Eras.Select(e => e.From), errors);
        Increasing("eras.json", "bridgeTypes.from", d.Eras.BridgeTypes.Select(e => e.From), errors);
        Increasing("eras.json", "bridgeTypes.maxSpanM", d.Eras.BridgeTypes.Select(e => e.MaxSpanM), errors);
        Increasing("eras.json", "tunnelLimits.from", d.Eras.TunnelLimits.Select(e => e.From), errors);
        Increasing("eras.json", "tunnelLimits.maxLengthM", d.Eras.TunnelLimits.Select(e => e.MaxLengthM), errors);
        Increasing("eras.json", "trackClasses.speedKmh", d.Eras.TrackClasses.Select(e => e.SpeedKmh), errors);

        var start = d.Balance.Time.DefaultStartYear;
        // Because bridgeTypes.from is required to rise, the first entry is the earliest, so
        // checking only index 0 decides availability at the start year. The same reasoning applies
        // to the tunnel and track entries below.
        if (d.Eras.BridgeTypes[0].From > start)
        {
            Add("eras.json", "nessun tipo di ponte all'anno di inizio");
        }
        if (d.Eras.TunnelLimits[0].From > start)
        {
            Add("eras.json", "nessun limite di galleria all'anno di inizio");
        }
        if (d.Eras.TrackClasses[0].From > start)
        {
            Add("eras.json", "nessuna classe di binario all'anno di inizio");
        }

        var tierLevels = d.Tiers.Tiers.Select(t => t.Level).ToList();
        // Levels must be exactly 1..n in file order, where n is the number of tiers. For example,
        // [1, 2, 4] fails and so does [2, 1, 3].
        if (!tierLevels.SequenceEqual(Enumerable.Range(1, tierLevels.Count)))
        {
            Add("tiers.json", "i livelli devono essere 1, 2, 3, 4, 5 in ordine");
        }
        // The first two tiers may share the same net worth, but every later step must rise
        // strictly. For example, 0, 0, 100 passes, while 0, 100, 100 fails.
        Increasing("tiers.json", "requirements.netWorth", d.Tiers.Tiers.Select(t => t.Requirements.NetWorth), errors, strictFromSecond: true);
        // The scale must list the CreditRating values in the order Enum.GetValues returns them,
        // which is sorted by underlying value, with no entries missing or added.
        if (!d.Tiers.RatingScale.SequenceEqual(Enum.GetValues<CreditRating>()))
        {
            Add("tiers.json", "ratingScale deve elencare i rating da AAA a D");
        }

        // --- difficoltà -------------------------------------------------------------
        Unique("difficulty.json", d.Difficulty.Presets.Select(p => p.Id), errors);
        // The default id must match one of the preset ids exactly.
        if (!d.Difficulty.Presets.Any(p => p.Id == d.Difficulty.Default))
        {
            Add("difficulty.json", $"preset predefinito «{d.Difficulty.Default}» inesistente");
        }

        // --- bilanciamento ---------------------------------------------------------
        var b = d.Balance;
        // The speed list must include both 0 and 1; any other values are allowed.
        if (!b.Time.Speeds.Contains(0) || !b.Time.Speeds.Contains(1))
        {
            Add("balance.json", "time.speeds deve contenere 0 e 1");
        }
        // The bounds must lie strictly on either side of 1. For example, 0.5 and 2 pass, while a
        // minimum of 1 fails.
        if (b.Market.MinPriceFactor >= 1 || b.Market.MaxPriceFactor <= 1)
        {
            Add("balance.json", "market: i fattori di prezzo devono racchiudere 1");
        }
        foreach (var size in b.Map.SizesKm)
        {
            // Invariant formatting makes the dictionary key independent of the current culture's
            // number format.
            var key = size.ToString(CultureInfo.InvariantCulture);
            if (!b.Map.Towns.CountBySize.ContainsKey(key))
            {
                Add("balance.json", $"map.towns.countBySize non definisce {key}");
            }
            if (!b.Map.Industries.CountBySize.ContainsKey(key))
            {
                Add("balance.json", $"map.industries.countBySize non definisce {key}");
            }
        }
        RequireKeys("balance.json", "map.deposits.perThousandKm2", b.Map.Deposits.PerThousandKm2.Keys, ResourceKeys, errors);
        RequireKeys("balance.json", "map.deposits.reserveTonnes", b.Map.Deposits.ReserveTonnes.Keys, ResourceKeys, errors);
        RequireKeys("balance.json", "map.deposits.preferredMinPercentile", b.Map.Deposits.PreferredMinPercentile.Keys, ResourceKeys, errors);
        RequireKeys("balance.json", "map.deposits.preferredMaxPercentile", b.Map.Deposits.PreferredMaxPercentile.Keys, ResourceKeys, errors);
        // Each reserve range must have exactly two entries with 0 < min ≤ max. For example, [0,
        // 500] and [800, 500] both fail.
        foreach (var (resource, range) in b.Map.Deposits.ReserveTonnes)
        {
            if (range.Length != 2 || range[0] > range[1] || range[0] <= 0)
            {
                Add("balance.json", $"map.deposits.reserveTonnes.{resource} deve essere [min, max] positivo");
            }
        }
        // Only the length is checked here; the min and max order is not.
        if (b.Map.Deposits.RadiusCells.Length != 2)
        {
            Add("balance.json", "map.deposits.radiusCells deve essere [min, max]");
        }
        if (b.Map.Towns.LargestPopulation.Length != 2)
        {
            Add("balance.json", "map.towns.largestPopulation deve essere [min, max]");
        }
        if (b.Map.Hydrology.RiverWidthSteps.Length != 4)
        {
            Add("balance.json", "map.hydrology.riverWidthSteps deve avere 4 soglie (larghezze 1–4)");
        }
        RequireKeys("balance.json", "map.industries.shares", b.Map.Industries.Shares.Keys, new[] { "farm", "logging", "processing", "manufacturing" }, errors);
        // The shares may differ from 1 by at most 1e-6 to absorb floating-point rounding.
        if (Math.Abs(b.Map.Industries.Shares.Values.Sum() - 1) > 1e-6)
        {
            Add("balance.json", "map.industries.shares deve sommare a 1");
        }
        // The length is checked first, so the index accesses that follow only run on a two-element
        // array.
        if (b.Map.Industries.InitialLevels.Length != 2 || b.Map.Industries.InitialLevels[0] > b.Map.Industries.InitialLevels[1])
        {
            Add("balance.json", "map.industries.initialLevels deve essere [min, max]");
        }
        RequireKeys("balance.json", "industry.footprintCells", b.Industry.FootprintCells.Keys, SizeKeys, errors);

        RequireKeys("balance.json", "tariffs.classMultipliers", b.Tariffs.ClassMultipliers.Keys, new[] { "worker", "staff" }, errors);
        // Every CreditRating name must have a spread entry.
        RequireKeys("balance.json", "finance.ratingSpreads", b.Finance.RatingSpreads.Keys, Enum.GetNames<CreditRating>(), errors);
        // Exactly nine thresholds are required; the message describes them as running from AAA to
        // C.
        if (b.Finance.RatingByScore.Length != 9)
        {
            Add("balance.json", "finance.ratingByScore deve avere 9 soglie (AAA … C)");
        }
        // Reversing the array before the strict increasing check means the original array must
        // fall strictly. For example, 95, 85, 70 passes, while 95, 95, 70 fails.
        Increasing("balance.json", "finance.ratingByScore (decrescente)", b.Finance.RatingByScore.Reverse(), errors);

        RequireKeys("balance.json", "industryMaintenance.budgets", b.IndustryMaintenance.Budgets.Keys, new[] { "none", "base", "high" }, errors);
        if (b.IndustryMaintenance.BreakdownDays.Length != 2)
        {
            Add("balance.json", "industryMaintenance.breakdownDays deve essere [min, max]");
        }
        // Values from 1 to 5 inclusive are accepted.
        if (b.Growth.MaxLevel is > 5 or < 1)
        {
            Add("balance.json", "growth.maxLevel deve stare tra 1 e 5");
        }

        // --- costruzione ------------------------------------------------------------
        var c = d.Construction;
        // Speed classes are cross-checked in both directions: each entry must name a track class
        // from eras.json, and each track class must have an entry.
        var validClasses = d.Eras.TrackClasses.Select(t => t.Id).ToHashSet(StringComparer.Ordinal);
        foreach (var sc in c.SpeedClasses)
        {
            if (!validClasses.Contains(sc.TrackClass))
            {
                Add("construction.json", $"speedClasses: classe «{sc.TrackClass}» inesistente in eras.json");
            }
        }
        foreach (var id in validClasses)
        {
            if (!c.SpeedClasses.Any(s => s.TrackClass == id))
            {
                Add("construction.json", $"speedClasses non definisce la classe «{id}»");
            }
        }
        // Every work kind in WorkKeys needs a crew rate; extra keys are allowed.
        RequireKeys("construction.json", "crews.metersPerDay", c.Crews.MetersPerDay.Keys, WorkKeys, errors);
        // Exactly five values are required, one per tier, matching the five levels the tiers
        // message expects.
        if (c.Crews.CrewsByTier.Length != 5)
        {
            Add("construction.json", "crews.crewsByTier deve avere 5 valori");
        }
        RequireKeys("construction.json", "costs.depotBySize", c.Costs.DepotBySize.Keys, SizeKeys, errors);
        // Unknown keys are reported, but missing cell types are not. A modifier may be omitted for
        // any cell type.
        foreach (var key in c.Costs.TerrainModifiers.Keys)
        {
            if (!CellTypeKeys.Contains(key))
            {
                Add("construction.json", $"costs.terrainModifiers: tipo di cella sconosciuto «{key}»");
            }
        }
        RequireKeys("construction.json", "physics.cxByKind", c.Physics.CxByKind.Keys, ["locomotive", "wagon", "coach"], errors);
        RequireKeys("construction.json", "stations.depotUpkeepPerYear", c.Stations.DepotUpkeepPerYear.Keys, SizeKeys, errors);
        // The smoothing window must be odd. For example, 4 is reported, while 5 passes.
        if (c.Profile.SmoothingWindow % 2 == 0)
        {
            Add("construction.json", "profile.smoothingWindow deve essere dispari");
        }
        // Exactly four values are required, one per river class from 1 to 4.
        if (c.Profile.RiverWidthMByClass.Length != 4)
        {
            Add("construction.json", "profile.riverWidthMByClass deve avere 4 valori (classi 1–4)");
        }

        // --- manutenzione ----------------------------------------------------------
        var m = d.Maintenance;
        Unique("maintenance.json", m.Interventions.Select(i => i.Id), errors);
        Unique("maintenance.json", m.Components.Locomotive.Select(i => i.Id), errors);
        Unique("maintenance.json", m.Components.Car.Select(i => i.Id), errors);
        // Component failure weights within each family, and the three failure severity shares,
        // must each sum to 1 within 1e-6.
        Near1("maintenance.json", "components.locomotive.failureWeight", m.Components.Locomotive.Sum(x => x.FailureWeight), errors);
        Near1("maintenance.json", "components.car.failureWeight", m.Components.Car.Sum(x => x.FailureWeight), errors);
        Near1("maintenance.json", "failure.*Share", m.Failure.MinorShare + m.Failure.MajorShare + m.Failure.CatastrophicShare, errors);
        // These intervention ids must all exist; additional interventions are allowed.
        foreach (var id in new[] { "inspection", "service", "overhaul", "repair_minor", "repair_major", "repair_catastrophic" })
        {
            if (!m.Interventions.Any(i => i.Id == id))
            {
                Add("maintenance.json", $"manca l'intervento «{id}»");
            }
        }
        foreach (var i in m.Interventions)
        {
            // Only interventions with the Repair effect need restoreTo.
            if (i.Effect == InterventionEffect.Repair && i.RestoreTo is null)
            {
                Add("maintenance.json", $"{i.Id}: una riparazione richiede restoreTo");
            }
        }
        RequireKeys("maintenance.json", "depots.stallsBySize", m.Depots.StallsBySize.Keys, SizeKeys, errors);

        // --- IA ---------------------------------------------------------------------
        Unique("ai.json", d.Ai.Personalities.Select(p => p.Id), errors);

        // --- contratti principali -------------------------------------------------
        Unique("contracts.json", d.Contracts.Templates.Select(t => t.Id), errors);
        foreach (var t in d.Contracts.Templates)
        {
            // A template whose minimum is larger than its maximum, such as [5, 3], is reported. An
            // equal minimum and maximum pass.
            if (t.DurationYears[0] > t.DurationYears[1])
            {
                Add("contracts.json", $"{t.Id}: durationYears [min, max] invertito");
            }
            if (t.Kind == ContractKind.Connect && t.MaxMinutes is null)
            {
                Add("contracts.json", $"{t.Id}: un collegamento richiede maxMinutes");
            }
            // The pattern combines the two kinds first, so both Deliver and Service templates need
            // a quantity.
            if (t.Kind is ContractKind.Deliver or ContractKind.Service && t.Quantity is null)
            {
                Add("contracts.json", $"{t.Id}: richiede quantity");
            }
            if (t.Kind == ContractKind.GreatWork && t.LengthKm is null)
            {
                Add("contracts.json", $"{t.Id}: una grande opera richiede lengthKm");
            }
        }

        // --- regioni ---------------------------------------------------------------
        Unique("regions.json", d.Regions.Regions.Select(r => r.Id), errors);
        Unique("regions.json", d.Regions.NamePools.Select(r => r.Id), errors);
        // Ordinal set of pool ids. Each region must point at one of them, matched
        // case-sensitively.
        var pools = d.Regions.NamePools.Select(p => p.Id).ToHashSet(StringComparer.Ordinal);
        foreach (var r in d.Regions.Regions)
        {
            if (!pools.Contains(r.NamePool))
            {
                Add("regions.json", $"{r.Id}: serbatoio di nomi «{r.NamePool}» inesistente");
            }
        }
    }

    /// <summary>
    /// Same exact-set rule as for locomotives, shared by wagons and coaches. It builds the message
    /// prefix itself because Validate's local Add is not in scope here.
    /// </summary>
    private static void CheckCarComponents(VehicleDef v, HashSet<string> carComponents, List<string> errors)
    {
        foreach (var key in v.Components.Keys)
        {
            if (!carComponents.Contains(key))
            {
                errors.Add($"vehicles.json: {v.Id}: componente sconosciuto «{key}»");
            }
        }
        foreach (var key in carComponents)
        {
            if (!v.Components.ContainsKey(key))
            {
                errors.Add($"vehicles.json: {v.Id}: manca il componente «{key}»");
            }
        }
    }

    /// <summary>
    /// Reports once for every repeat after the first. An id that appears three times yields two
    /// messages, and comparison is case-sensitive.
    /// </summary>
    private static void Unique(string file, IEnumerable<string> ids, List<string> errors, string context = "id")
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var id in ids)
        {
            if (!seen.Add(id))
            {
                errors.Add($"{file}: {context} duplicato «{id}»");
            }
        }
    }

    /// <summary>
    /// Reports each required key that is absent from keys. Extra keys are ignored, and duplicate
    /// keys collapse in the set.
    /// </summary>
    private static void RequireKeys(string file, string what, IEnumerable<string> keys, IEnumerable<string> required, List<string> errors)
    {
        var have = keys.ToHashSet(StringComparer.Ordinal);
        foreach (var key in required)
        {
            if (!have.Contains(key))
            {
                errors.Add($"{file}: {what} non definisce «{key}»");
            }
        }
    }

    /// <summary>
    /// Each adjacent drop is reported separately, so [1, 3, 2, 1] yields two messages. Empty and
    /// single-element lists pass.
    /// </summary>
    private static void NonDecreasing(string file, string what, IReadOnlyList<int> values, List<string> errors)
    {
        for (var i = 1; i < values.Count; i++)
        {
            if (values[i] < values[i - 1])
            {
                errors.Add($"{file}: {what} non deve decrescere");
            }
        }
    }

    /// <summary>
    /// Generic over numeric types so the same check serves int years and fractional spans. A list
    /// with fewer than two values passes.
    /// </summary>
    private static void Increasing<T>(string file, string what, IEnumerable<T> values, List<string> errors, bool strictFromSecond = false)
        where T : struct, System.Numerics.INumber<T>
    {
        T? previous = null;
        var index = 0;
        foreach (var value in values)
        {
            // When strictFromSecond is set, only the comparison between the second and the first
            // value allows equality; every other pair must rise strictly.
            if (previous is { } p && (strictFromSecond && index == 1 ? value < p : value <= p))
            {
                errors.Add($"{file}: {what} deve essere crescente");
            }
            // The previous value is updated even after a failure, so each violating step is
            // reported once against its immediate predecessor.
            previous = value;
            index++;
        }
    }

    /// <summary>
    /// Tolerates a difference of up to 1e-6. The message includes the actual sum, so a total of 0.9
    /// shows how far off it is.
    /// </summary>
    private static void Near1(string file, string what, double sum, List<string> errors)
    {
        if (Math.Abs(sum - 1) > 1e-6)
        {
            errors.Add($"{file}: la somma di {what} deve essere 1 (è {sum})");
        }
    }
}
