/*
 * Builds a playable world from scenario JSON. It deserializes the file, generates terrain from
 * seeded noise and the declared features, stamps towns and hubs onto terrain cells, and collects
 * town, industry, resource-site and hub seeds into a generated map. New-game settings come from
 * the file, and the world factory builds the world from the map and those settings. When the file
 * gives player cash, the player's balance is swapped for it through two ledger transfers. All file
 * coordinates are kilometres, converted to clamped cell indices by ToCell.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;

namespace RailEnterprise.Core.Simulation.Scenarios;

/// <summary>
/// Scenario → terreno → mappa (città, industrie, hub) → impostazioni → World.
/// Le città vengono marcate sul terreno costruito dallo scenario.
/// </summary>
public static class ScenarioLoader
{
    /// <summary>
    /// Reads the whole file as text and hands it to Load, so file-access errors come from
    /// File.ReadAllText.
    /// </summary>
    public static LoadedScenario LoadFile(GameData data, string path)
        => Load(data, File.ReadAllText(path));

    public static LoadedScenario Load(GameData data, string json)
    {
        // Deserializes through the source-generated context; a JSON null literal yields null,
        // which becomes an InvalidDataException.
        ScenarioFile file = JsonSerializer.Deserialize(json, ScenarioJsonContext.Default.ScenarioFile)
            ?? throw new InvalidDataException("Scenario vuoto");

        // Terrain is built first because towns and hubs are stamped onto its cell types and ToCell
        // clamps against its size; the scenario seed drives its noise.
        Terrain terrain = BuildTerrain(file.Terrain, data.Balance.Map, new Rng(file.Seed));
        double cs = terrain.CellSizeM;

        var towns = new List<TownSeed>();
        TownGenParams tp = data.Balance.Map.Towns;
        foreach (ScenarioTown t in file.Towns)
        {
            (int cx, int cy) = ToCell(t.X, t.Y);
            // Town radius in cells grows with the square root of population, e.g. base 3 and 0.01
            // per root with population 10000 gives 3 + 0.01·100 = 4 cells.
            double radius = tp.RadiusBaseCells + tp.RadiusPerSqrtPop * Math.Sqrt(t.Population);
            towns.Add(new TownSeed(t.Name, cx, cy, t.Population, radius));
            // Towns are stamped after terrain generation, and MarkDisc leaves water cells inside
            // the disc untouched.
            MarkDisc(terrain, cx, cy, radius, CellType.Town);
        }

        var sites = new List<ResourceSiteSeed>();
        var industries = new List<IndustrySeed>();
        foreach (ScenarioIndustry i in file.Industries)
        {
            IndustryDef def = data.Industry(i.Type);
            (int cx, int cy) = ToCell(i.X, i.Y);
            // Footprint size in cells is looked up by the lower-cased footprint enum name in the
            // balance table.
            int fp = data.Balance.Industry.FootprintCells[def.Footprint.ToString().ToLowerInvariant()];
            // Stays -1 when the industry has no resource site; otherwise it is the index of the
            // site appended just below.
            int siteIdx = -1;
            if (def.Placement.Needs == PlacementNeed.Deposit && def.Placement.Resource is { } res)
            {
                siteIdx = sites.Count;
                long[] reserveRange = data.Balance.Map.Deposits.ReserveTonnes[res.ToString().ToLowerInvariant()];
                // Deposit industries get a site at their own cell, using the scenario reserve or,
                // when that is absent, the second element of the balance reserve range for that
                // resource.
                sites.Add(new ResourceSiteSeed(res, cx, cy, 4, i.ReserveTonnes ?? reserveRange[1]));
            }
            industries.Add(new IndustrySeed(def.Index, i.Name, cx, cy, i.Level, siteIdx, fp));
        }

        var hubs = new List<HubSeed>();
        foreach (ScenarioHub h in file.Hubs)
        {
            // Hub kinds are parsed case-insensitively; an unknown kind makes Enum.Parse throw.
            var kind = Enum.Parse<HubKind>(h.Kind, ignoreCase: true);
            (int cx, int cy) = ToCell(h.X, h.Y);
            int fp = data.Balance.Industry.FootprintCells[data.Balance.Hubs.For(kind).Footprint.ToString().ToLowerInvariant()];
            hubs.Add(new HubSeed(kind, h.Name, cx, cy, fp));
            (int ox, int oy) = GeneratedMap.FootprintOrigin(cx, cy, fp);
            for (int iy = oy; iy < oy + fp; iy++)
            for (int ix = ox; ix < ox + fp; ix++)
                if (terrain.InBounds(ix, iy))
                    terrain.SetType(ix, iy, CellType.Industry);
        }

        // Taken from the first sea feature; a missing feature, missing side or unknown value falls
        // back to East, the same default BuildTerrain uses.
        MapSide seaSide = file.Terrain.Features.FirstOrDefault(f => f.Kind == "sea")?.Side?.ToLowerInvariant() switch
        {
            "north" => MapSide.North,
            "south" => MapSide.South,
            "west"  => MapSide.West,
            _       => MapSide.East,
        };
        var map = new GeneratedMap
        {
            Spec = new MapSpec(file.Seed, (int)Math.Round(terrain.WidthM / 1000), file.StartYear, "valdoria"),
            Terrain = terrain,
            SeaSide = seaSide,
            Sites = sites,
            Towns = towns,
            Industries = industries,
            Hubs = hubs,
        };

        var settings = new NewGameSettings
        {
            Seed = file.Seed,
            SizeKm = map.Spec.SizeKm,
            StartYear = file.StartYear,
            DifficultyId = file.Difficulty,
            PlayerCompanyName = file.Player?.Name ?? "Società Ferroviaria Valdoria",
            DifficultyOverride = file.AiCompetitors is int ai
                ? DifficultyOverrides.Apply(data.DifficultyPreset(file.Difficulty), [("aiCompetitors", ai)])
                : null,
        };
        World world = WorldFactory.FromMap(data, map, settings);

        // Override del cash del giocatore.
        if (file.Player?.Cash is long cash)
        {
            Company pc = world.Player;
            // The current balance goes to the external account and the scenario amount comes back,
            // so the balance ends at the scenario value and both moves appear in the ledger.
            world.Money.Transfer(Account.Of(pc.Id), Account.External, pc.Cash, LedgerEntry.Other);
            world.Money.Transfer(Account.External, Account.Of(pc.Id), new Money(cash), LedgerEntry.Other);
        }

        return new LoadedScenario(world, file);

        (int, int) ToCell(double xKm, double yKm)
            => (Math.Clamp((int)(xKm * 1000 / cs), 0, terrain.Width - 1), Math.Clamp((int)(yKm * 1000 / cs), 0, terrain.Height - 1));
    }

    /// <summary>
    /// Heights are built in metres from base height, linear tilts, noise and hills; area features
    /// then set cell types and lower heights, rivers carve channels last, and the result is clamped
    /// at zero and stored in decimetres.
    /// </summary>
    private static Terrain BuildTerrain(ScenarioTerrain spec, MapBalance map, Rng rng)
    {
        var t = new Terrain(spec.WidthCells, spec.HeightCells, map.CellSizeM, map.ChunkCells);
        double cs = t.CellSizeM;
        var noise = new ValueNoise(rng.NextU64());
        var h = new double[t.Width * t.Height];
        for (int iy = 0; iy < t.Height; iy++)
        for (int ix = 0; ix < t.Width; ix++)
        {
            double xk = (ix + 0.5) * cs / 1000, yk = (iy + 0.5) * cs / 1000;
            // Subtracting 0.5 and doubling centres the noise, so NoiseM scales it around the
            // tilted base.
            double e = spec.BaseHeightM + spec.TiltEastMPerKm * xk + spec.TiltSouthMPerKm * yk
                     + (noise.Fbm(ix, iy, 2, 12, 0.5, 2.0) - 0.5) * 2 * spec.NoiseM;
            foreach (ScenarioFeature f in spec.Features)
                if (f.Kind == "hill")
                {
                    double d = Math.Sqrt((xk - f.X) * (xk - f.X) + (yk - f.Y) * (yk - f.Y)) / f.RadiusKm;
                    // The hill profile (1−d²)² is full height at the centre and falls smoothly to
                    // zero at the radius; at d = 0.5 it adds 0.5625 of HeightM.
                    if (d < 1) e += f.HeightM * (1 - d * d) * (1 - d * d);
                }
            h[t.Index(ix, iy)] = e;
        }

        // Area features apply in file order, so a later one overwrites an earlier one except on
        // cells that are already water or sea; a sea band overwrites everything.
        foreach (ScenarioFeature f in spec.Features)
        {
            switch (f.Kind)
            {
                case "marsh":
                case "forest":
                case "field":
                case "lake":
                    CellType ct = f.Kind switch { "marsh" => CellType.Marsh, "forest" => CellType.Forest, "field" => CellType.Field, _ => CellType.Water };
                    double rx = f.RadiusXKm ?? f.RadiusKm, ry = f.RadiusYKm ?? f.RadiusKm;
                    for (int iy = 0; iy < t.Height; iy++)
                    for (int ix = 0; ix < t.Width; ix++)
                    {
                        double xk = (ix + 0.5) * cs / 1000, yk = (iy + 0.5) * cs / 1000;
                        // Ellipse test with separate X and Y radii, each falling back to RadiusKm.
                        if (Sq((xk - f.X) / rx) + Sq((yk - f.Y) / ry) > 1) continue;
                        // Non sovrascrivere fiumi né mare.
                        CellType cur = (CellType)t.Types[t.Index(ix, iy)];
                        if (cur is CellType.Water or CellType.Sea) continue;
                        t.Types[t.Index(ix, iy)] = (byte)ct;
                        if (ct == CellType.Marsh) h[t.Index(ix, iy)] -= 1;   // bassa, non acqua
                        if (ct == CellType.Water) h[t.Index(ix, iy)] -= f.DepthM;
                    }
                    break;

                case "sea":
                    // Band depth in cells along the chosen edge, e.g. 3 km with 200 m cells gives
                    // 15 rows or columns.
                    int depth = (int)Math.Round(f.WidthKm * 1000 / cs);
                    for (int iy = 0; iy < t.Height; iy++)
                    for (int ix = 0; ix < t.Width; ix++)
                    {
                        bool onSea = (f.Side ?? "east").ToLowerInvariant() switch
                        {
                            "north" => iy < depth,
                            "south" => iy >= t.Height - depth,
                            "west"  => ix < depth,
                            _       => ix >= t.Width - depth,
                        };
                        if (onSea) { t.Types[t.Index(ix, iy)] = (byte)CellType.Sea; h[t.Index(ix, iy)] = 0; }
                    }
                    break;
            }
        }

        // Rivers read bed heights from this pre-carving snapshot, so channels already cut do not
        // lower the surface computed for later samples.
        double[] baseH = (double[])h.Clone();
        foreach (ScenarioFeature f in spec.Features.Where(f => f.Kind == "river" && f.Points is { Count: >= 2 }))
        {
            var pts = f.Points!.Select(p => new Vec2(p[0] * 1000, p[1] * 1000)).ToList();
            // Running minimum over all sampled beds, so the water surface never rises as the river
            // proceeds from its first point.
            double surface = double.PositiveInfinity;
            // Samples are a quarter cell apart so cells along each segment are not stepped over.
            double step = cs / 4;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                double dist = Vec2.Distance(pts[i], pts[i + 1]);
                for (double along = 0; along <= dist; along += step)
                {
                    Vec2 q = Vec2.Lerp(pts[i], pts[i + 1], along / dist);
                    (int cx, int cy) = t.CellAt(q);
                    surface = Math.Min(surface, baseH[t.Index(cx, cy)] - f.DepthM);
                    int width = Math.Clamp(f.WidthClass, 1, 4);
                    // Centres the square on the sample, e.g. width 3 gives half 1 and offsets
                    // −1..1, while width 4 gives half 1 and offsets −1..2.
                    int half = (width - 1) / 2;
                    for (int dy = 0; dy < width; dy++)
                    for (int dx = 0; dx < width; dx++)
                    {
                        int cell_x = cx + dx - half, cell_y = cy + dy - half;
                        if (!t.InBounds(cell_x, cell_y)) continue;
                        int index = t.Index(cell_x, cell_y);
                        if (t.Types[index] == (byte)CellType.Sea) continue;   // la foce vince sempre
                        t.Types[index] = (byte)CellType.Water;
                        t.RiverWidth[index] = (byte)width;
                        // Lowers the cell to the river surface but never below 0.5 m and never
                        // raises it.
                        h[index] = Math.Min(h[index], Math.Max(0.5, surface));
                    }
                }
            }
        }
        // Negative heights are clamped to zero before conversion to decimetres.
        for (int i = 0; i < h.Length; i++) t.Heights[i] = Terrain.ToDecimeters(Math.Max(0, h[i]));
        return t;
    }

    private static void MarkDisc(Terrain t, int cx, int cy, double radius, CellType type)
    {
        // Scans the bounding square with the radius rounded up and keeps only cells within the
        // true radius that are not water.
        int r = (int)Math.Ceiling(radius);
        for (int iy = cy - r; iy <= cy + r; iy++)
        for (int ix = cx - r; ix <= cx + r; ix++)
            if (t.InBounds(ix, iy) && Sq(ix - cx) + Sq(iy - cy) <= radius * radius && !t.IsWater(ix, iy))
                t.SetType(ix, iy, type);
    }

    private static double Sq(double v) => v * v;
}
