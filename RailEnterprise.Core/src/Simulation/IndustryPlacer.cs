using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;

namespace RailEnterprise.Core.Simulation;

/// <summary>
/// Crea/distrugge impianti. Il sito si sceglie secondo il vincolo della categoria — giacimento,
/// centro abitato, bosco, oppure vicino a chi produce gli ingressi — e si tiene il primo punto valido
/// entro <c>attempts</c> tentativi. Chiudere un impianto riporta la sua impronta a terreno libero.
/// </summary>
public static class IndustryPlacer
{
    public static Industry Create(World w, IndustryDef def, string name, int cellX, int cellY,
        int footprint, int level, ResourceSiteId site)
    {
        var bal = w.Data.Balance.Industry;
        // The id is taken from the list size before the add, so each id equals the plant's index
        // in w.Industries. NextIds is then synced to the new size.
        var ind = new Industry
        {
            Id = new IndustryId(w.Industries.Count), Def = def, Name = name,
            CellX = cellX, CellY = cellY, FootprintCells = footprint,
            Position = w.Terrain.CellCenter(cellX, cellY),
            Level = level, Site = site,
            InputStock = new int[def.Recipe.Inputs.Count],
            OutputStock = new int[def.Recipe.Outputs.Count],
            ProducedToday = new int[def.Recipe.Outputs.Count],
            InputDemandToday = new double[def.Recipe.Inputs.Count],
            // Un impianto che apre da solo parte con la quota di manodopera presente sul posto;
            // senza personale richiesto la copertura del personale è piena.
            CovWorkers = bal.OnSiteWorkerShare,
            CovStaff = def.StaffPerLevel[0] == 0 ? 1.0 : bal.OnSiteStaffShare
        };
        w.Industries.Add(ind);
        w.NextIds.Industry = w.Industries.Count;

        int dpm = w.Calendar.DaysPerMonth;
        // Starting stock covers InitialStockDays of full-capacity running. With 4 cycles a day and
        // 3 days, that is 12 cycles, and an input of 2.5 per cycle starts at 30 units. Math.Round
        // rounds halves to even, so 12.5 becomes 12.
        double startCycles = ind.CyclesPerDayAtFullCapacity(dpm) * bal.InitialStockDays;
        for (int i = 0; i < def.Recipe.Inputs.Count; i++)
        {
            var inp = def.Recipe.Inputs[i];
            int q = (int)Math.Round(startCycles * inp.PerCycle);
            ind.InputStock[i] = q;
            // Starting stock is counted as produced, so good totals include goods that no cycle
            // made.
            w.Goods.Produced[inp.GoodIndex] += q;
        }
        for (int i = 0; i < def.Recipe.Outputs.Count; i++)
        {
            var outp = def.Recipe.Outputs[i];
            int q = (int)Math.Round(startCycles * outp.PerCycle);
            ind.OutputStock[i] = q;
            w.Goods.Produced[outp.GoodIndex] += q;
        }

        // Spare parts: the initial stock covers InitialPartsMonths of the plant's monthly use.
        var maintenance = w.Data.Balance.IndustryMaintenance;
        ind.SpareParts = (int)Math.Round(Systems.IndustryMath.MonthlyPartsUse(ind, maintenance)
                                          * maintenance.InitialPartsMonths);
        // Spare parts are counted as produced in the same way as the starting stock.
        w.Goods.Produced[w.Data.SparePartsGood] += ind.SpareParts;

        // Starting cash comes from the External account, not from another company.
        w.Money.Transfer(Account.External, Account.Of(ind.Id), new Money(bal.StartingCash), LedgerEntry.Other);
        // The footprint is marked as Industry, so later Valid checks keep the spacing margin
        // around this plant.
        MarkFootprint(w, cellX, cellY, footprint, CellType.Industry);
        return ind;
    }

    /// <summary>
    /// Un nuovo produttore di <paramref name="good"/>: fra le categorie già disponibili nell'anno che
    /// fabbricano quella merce e i cui ingressi hanno tutti almeno un impianto aperto che li produce,
    /// ne estrae una a caso pesando per <c>SpawnWeight</c> e le prova finché una trova un sito.
    /// Il nome prende la città più vicina, poi un nome di luogo, poi un numero. Torna null se non
    /// s'apre nulla.
    /// </summary>
    public static Industry? TrySpawnProducer(World w, int good, int year)
    {
        var rng = w.Stream("industries.spawn");
        // A recipe with no inputs passes the All check. A type needing an input that no open plant
        // makes is never chosen.
        var defs = w.Data.Industries.Where(d => d.Era <= year
            && d.Recipe.Outputs.Any(o => o.GoodIndex == good)
            && d.Recipe.Inputs.All(input => w.Industries.Any(i => !i.Closed && i.OutputIndexOf(input.GoodIndex) >= 0)))
            .ToList();
        while (defs.Count > 0)
        {
            // Roulette pick. With weights 1 and 3, the total is 4. A roll of 2.5 leaves 1.5 after
            // the first weight, then goes below zero on the second, so index 1 wins. Zero-weight
            // types are never picked while any positive weight remains.
            double total = defs.Sum(c => c.SpawnWeight);
            double roll = rng.NextDouble() * total;
            // This default covers a roll that never goes below zero, such as when all weights are
            // zero.
            int pick = defs.Count - 1;
            for (int i = 0; i < defs.Count; i++)
            {
                roll -= defs[i].SpawnWeight;
                if (roll < 0) { pick = i; break; }
            }

            var def = defs[pick];
            // Each tried type is removed, so the loop ends after every type fails.
            defs.RemoveAt(pick);
            if (TryFindSite(w, def, rng, out var cx, out var cy, out var site))
            {
                int size = FootprintCells(w, def.Footprint);
                var city = w.Towns.Count == 0 ? ""
                    : w.Towns.MinBy(t => w.TownEdgeDistanceKm(t, w.Terrain.CellCenter(cx, cy))).Name;
                var name = def.NameIt + " di " + city;
                var extra = w.Data.Regions.FeatureNames;
                // Each try draws a fresh offset, so a feature name can repeat. There are at most
                // FeatureNames.Count tries.
                for (int t = 0; t < extra.Count && w.Industries.Any(i => i.Name == name); t++)
                    name = def.NameIt + " " + extra[(t + rng.NextInt(extra.Count)) % extra.Count];
                if (w.Industries.Any(i => i.Name == name))
                    name = $"{def.NameIt} di {city} ({w.Industries.Count + 1})";
                return Create(w, def, name, cx, cy, size, 1, site);
            }
        }
        return null;
    }

    /// <summary>
    /// Il posto per un impianto nuovo, secondo il vincolo della categoria: dentro un giacimento scoperto,
    /// con riserve e senza impianto aperto; attorno a una città abbastanza popolosa, alla distanza
    /// prevista; su una cella di bosco; altrimenti entro il raggio d'un impianto che produce un ingresso.
    /// </summary>
    private static bool TryFindSite(World w, IndustryDef def, Rng rng, out int x, out int y,
        out ResourceSiteId site)
    {
        var pl = def.Placement;
        var gen = w.Data.Balance.Map.Industries;
        int size = FootprintCells(w, def.Footprint);
        double cellM = w.Terrain.CellSizeM;
        site = ResourceSiteId.None;
        x = y = -1;
        for (int attempt = 0; attempt < gen.PlacementAttempts; attempt++)
        {
            int cx, cy;
            switch (pl.Needs)
            {
                case PlacementNeed.Deposit:
                {
                    var deposits = w.Sites
                        .Where(s => s.Kind == pl.Resource && s.Discovered && s.ReserveTonnes > 0
                                    && !w.Industries.Any(i => !i.Closed && i.Site == s.Id))
                        .ToList();
                    // Without a free deposit no attempt can succeed, so the search stops instead
                    // of spending the remaining attempts.
                    if (deposits.Count == 0) return false;
                    var d2 = deposits[rng.NextInt(deposits.Count)];
                    cx = d2.CellX + rng.NextInt(-d2.RadiusCells, d2.RadiusCells + 1);
                    cy = d2.CellY + rng.NextInt(-d2.RadiusCells, d2.RadiusCells + 1);
                    if (!Valid(w, def, cx, cy, size)) continue;
                    // Only deposit sites record a ResourceSiteId. Every other need leaves site as
                    // None.
                    x = cx; y = cy; site = d2.Id;
                    return true;
                }
                case PlacementNeed.Plain:
                case PlacementNeed.Town:
                {
                    var hosts = w.Towns.Where(t => t.Population >= (pl.MinTownPopulation ?? 0)).ToList();
                    if (hosts.Count == 0) return false;
                    var t2 = hosts[rng.NextInt(hosts.Count)];
                    double angle = rng.NextDouble() * Math.Tau;
                    // The ring sits outside the town radius plus three quarters of the footprint.
                    // The distance is converted from km to cells: with 250 m cells, 2 km adds 8
                    // cells. When unset, the range is 0 to 3 km.
                    double radCells = t2.RadiusCells + size * 0.75
                        + rng.NextDouble(pl.MinTownDistanceKm ?? 0, pl.MaxTownDistanceKm ?? 3) * 1000.0 / cellM;
                    cx = (int)Math.Round(t2.CellX + DMath.Cos(angle) * radCells);
                    cy = (int)Math.Round(t2.CellY + DMath.Sin(angle) * radCells);
                    break;
                }
                case PlacementNeed.Forest:
                    cx = rng.NextInt(w.Terrain.Width);
                    cy = rng.NextInt(w.Terrain.Height);
                    if (w.Terrain.TypeAt(cx, cy) != CellType.Forest) continue;
                    break;
                default:
                {
                    var parents = w.Industries.Where(i => !i.Closed && def.Recipe.Inputs
                        .Any(inp => i.OutputIndexOf(inp.GoodIndex) >= 0)).ToList();
                    if (parents.Count == 0) return false;
                    var p2 = parents[rng.NextInt(parents.Count)];
                    double angle = rng.NextDouble() * Math.Tau;
                    // The radius is uniform, so points cluster near the parent. The 12 km default
                    // only shapes sampling, while Valid checks MaxInputDistanceKm only when it is
                    // set.
                    double radCells = rng.NextDouble() * (pl.MaxInputDistanceKm ?? 12.0) * 1000.0 / cellM;
                    cx = (int)Math.Round(p2.CellX + DMath.Cos(angle) * radCells);
                    cy = (int)Math.Round(p2.CellY + DMath.Sin(angle) * radCells);
                    break;
                }
            }
            if (Valid(w, def, cx, cy, size)) { x = cx; y = cy; return true; }
        }
        return false;
    }

    /// <summary>
    /// Il sito tiene l'impianto: impronta e margine dentro la mappa, impronta senza acqua, mare o bosco
    /// (se non è il bosco che la categoria chiede) e sotto la pendenza massima, nessun impianto nel
    /// margine né città se la categoria non le ammette, distanza dalle città nei limiti di categoria,
    /// e per ogni ingresso un impianto aperto che lo produce entro il raggio.
    /// </summary>
    private static bool Valid(World w, IndustryDef def, int cx, int cy, int footprint)
    {
        var terrain = w.Terrain;
        var gen = w.Data.Balance.Map.Industries;
        var (left, bottom) = GeneratedMap.FootprintOrigin(cx, cy, footprint);
        int spacing = gen.SpacingCells;
        bool mayBeTown = def.Placement.Needs == PlacementNeed.Town;

        for (int row = bottom - spacing; row < bottom + footprint + spacing; row++)
        for (int col = left - spacing; col < left + footprint + spacing; col++)
        {
            // The spacing margin must also lie on the map, so sites near the edge are rejected.
            if (!terrain.InBounds(col, row)) return false;
            var type = terrain.TypeAt(col, row);
            bool inFootprint = col >= left && col < left + footprint
                               && row >= bottom && row < bottom + footprint;
            if (inFootprint)
            {
                if (type is CellType.Water or CellType.Sea
                    || (type == CellType.Forest && def.Placement.Needs != PlacementNeed.Forest)) return false;
                if (w.Sampler.CellSlope(col, row) > gen.MaxSlope) return false;
            }
            else if (type == CellType.Industry || (type == CellType.Town && !mayBeTown)) return false;
        }

        var pos = terrain.CellCenter(cx, cy);
        // With no towns the distance is MaxValue, so any MaxTownDistanceKm rejects every site.
        var townDistKm = w.Towns.Count == 0 ? double.MaxValue
            : w.Towns.Min(town => w.TownEdgeDistanceKm(town, pos));
        if (def.Placement.MinTownDistanceKm is { } minKm && townDistKm < minKm) return false;
        if (def.Placement.MaxTownDistanceKm is { } maxKm && townDistKm > maxKm) return false;
        if (def.Placement.MaxInputDistanceKm is { } maxIn)
        {
            foreach (var input in def.Recipe.Inputs)
            {
                bool far = !w.Industries.Any(i => !i.Closed && i.OutputIndexOf(input.GoodIndex) >= 0
                    && Vec2.Distance(i.Position, pos) <= maxIn * 1000.0);
                if (far) return false;
            }
        }
        return true;
    }

    public static int FootprintCells(World w, Footprint footprint) =>
        w.Data.Balance.Industry.FootprintCells[footprint.ToString().ToLowerInvariant()];

    /// <summary>
    /// Cleared cells always become Plain, whatever they were before the plant.
    /// </summary>
    public static void ClearFootprint(World w, Industry ind) =>
        MarkFootprint(w, ind.CellX, ind.CellY, ind.FootprintCells, CellType.Plain);

    private static void MarkFootprint(World w, int cx, int cy, int size, CellType type)
    {
        var (left, bottom) = GeneratedMap.FootprintOrigin(cx, cy, size);
        // Off-map cells are skipped, so marking never fails at the edge.
        for (int row = bottom; row < bottom + size; row++)
        for (int col = left; col < left + size; col++)
            if (w.Terrain.InBounds(col, row)) w.Terrain.SetType(col, row, type);
        // TerrainHash is zeroed after every footprint change, including a clear.
        w.TerrainHash = 0;
    }
}
