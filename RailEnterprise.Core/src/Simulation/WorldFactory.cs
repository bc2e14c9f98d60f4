/*
 * Builds a new World by generating a map from seed, size, start year and region, then copying its
 * sites, towns, hubs and industries into the world with ids equal to their list index. The player
 * and AI companies are added last. Difficulty comes from an override or a named preset, and the
 * start year from the settings or the balance default. Each company is funded by a transfer of
 * starting capital from the External account and gets its shares set up. Names and personalities
 * for AI companies are drawn from the world's "companies" random stream, so the same seed repeats
 * them.
 */
using System;
using System.Linq;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;

namespace RailEnterprise.Core.Simulation;

/// <summary>
/// Builds the initial world from a map: sites, towns, hubs, industries, companies.
/// </summary>
public static class WorldFactory
{
    /// <summary>
    /// New game: deterministic map from seed, size, start year and region, then the simulation world.
    /// </summary>
    public static World Create(GameData data, NewGameSettings settings)
    {
        // A null StartYear falls back to the balance data's default start year.
        int startYear = settings.StartYear ?? data.Balance.Time.DefaultStartYear;
        GeneratedMap map = MapGenerator.Generate(
            data, new MapSpec(settings.Seed, settings.SizeKm, startYear, settings.RegionId));
        return FromMap(data, map, settings);
    }

    /// <summary>
    /// From any generated map: sites, towns, hubs, industries, then companies.
    /// </summary>
    public static World FromMap(GameData data, GeneratedMap map, NewGameSettings settings)
    {
        // An explicit override wins; otherwise the preset is looked up by DifficultyId.
        DifficultyDef difficulty = settings.DifficultyOverride ?? data.DifficultyPreset(settings.DifficultyId);
        // Size, start year and region come from the map spec rather than from settings, so FromMap
        // keeps the values of whatever map it is given; the seed comes from settings.
        WorldSettings ws = new()
        {
            Seed = settings.Seed,
            SizeKm = map.Spec.SizeKm,
            StartYear = map.Spec.StartYear,
            RegionId = map.Spec.RegionId,
            Difficulty = difficulty,
            Endless = settings.Endless,
        };
        World world = new(data, ws, map.Terrain, map.SeaSide);
        int goodCount = data.GoodCount;

        for (int i = 0; i < map.Sites.Count; i++)
        {
            ResourceSiteSeed s = map.Sites[i];
            // Each site's id is its index, and its current reserve starts equal to its initial
            // reserve.
            world.Sites.Add(new ResourceSite
            {
                Id = new ResourceSiteId(i), Kind = s.Kind,
                CellX = s.CellX, CellY = s.CellY, RadiusCells = s.RadiusCells,
                InitialReserveTonnes = s.ReserveTonnes, ReserveTonnes = s.ReserveTonnes,
            });
        }

        TownBalance tb = data.Balance.Town;
        for (int i = 0; i < map.Towns.Count; i++)
        {
            TownSeed s = map.Towns[i];
            // The per-good arrays are sized to the good count so they can be indexed by good
            // number.
            Town t = new()
            {
                Id = new TownId(i), Name = s.Name,
                CellX = s.CellX, CellY = s.CellY, Position = map.Terrain.CellCenter(s.CellX, s.CellY),
                RadiusCells = s.RadiusCells, Population = s.Population,
                Stock = new int[goodCount], DemandToday = new double[goodCount],
                DemandAccumulator = new double[goodCount],
            };
            // Every satisfaction category starts at the balance's initial value.
            for (int d = 0; d < Town.CategoryCount; d++) t.Satisfaction[d] = tb.InitialSatisfaction;
            world.Towns.Add(t);
        }

        for (int i = 0; i < map.Hubs.Count; i++)
        {
            HubSeed s = map.Hubs[i];
            // Capacity and duty come from balance parameters for the hub kind, not from the map
            // seed.
            HubParams hp = data.Balance.Hubs.For(s.Kind);
            world.Hubs.Add(new Hub
            {
                Id = new HubId(i), Kind = s.Kind, Name = s.Name,
                CellX = s.CellX, CellY = s.CellY, FootprintCells = s.FootprintCells,
                Position = map.Terrain.CellCenter(s.CellX, s.CellY),
                MonthlyCapacity = hp.MonthlyCapacity, Duty = hp.Duty,
                ImportedThisMonth = new int[goodCount], ExportedThisMonth = new int[goodCount],
            });
        }

        foreach (IndustrySeed s in map.Industries)
        {
            IndustryDef def = data.Industries[s.TypeIndex];
            // A negative SiteIndex means the industry has no resource site and maps to
            // ResourceSiteId.None.
            IndustryPlacer.Create(world, def, s.Name, s.CellX, s.CellY, s.FootprintCells, s.Level,
                s.SiteIndex >= 0 ? new ResourceSiteId(s.SiteIndex) : ResourceSiteId.None);
        }

        CreateCompanies(world, settings);
        // Recomputed after all placement, replacing the hash the World constructor took.
        world.TerrainHash = world.Terrain.ComputeHash();
        return world;
    }

    private static void CreateCompanies(World w, NewGameSettings settings)
    {
        GameData data = w.Data;
        DifficultyDef diff = w.Difficulty;
        // Every AI draw below comes from this named stream, so the draw order fixes names and
        // personalities for a given seed.
        Rng rng = w.Stream("companies");

        // The player is added first with id 0, keeping ids equal to list positions for the ledger.
        Company player = new()
        {
            Id = new CompanyId(0), Name = settings.PlayerCompanyName, IsPlayer = true,
            Color = "#e0a526", BaseCredit = new Money(diff.InitialCredit),
            Rating = data.Balance.Finance.StartingRating,
        };
        w.Companies.Add(player);
        w.Money.Transfer(Account.External, Account.Of(player.Id),
            new Money(diff.InitialCapital), LedgerEntry.Other);
        // A player company listed from the start keeps PlayerShareAtStart; otherwise it keeps all
        // shares (1.0).
        Corporate.InitShares(w, player, diff.PublicFromStart,
            diff.PublicFromStart ? diff.PlayerShareAtStart : 1.0);

        for (int i = 0; i < diff.AiCompetitors; i++)
        {
            CreateAiCompany(w, rng);
        }
    }

    /// <summary>Creates an AI company with its starting capital and listed shares.</summary>
    public static Company CreateAiCompany(World w, Rng rng)
    {
        GameData data = w.Data;
        DifficultyDef diff = w.Difficulty;
        // Names already used by any company are excluded, so a listed name is not reused while one
        // is still free.
        var used = new System.Collections.Generic.HashSet<string>(
            w.Companies.Select(c => c.Name), StringComparer.Ordinal);
        var free = data.Ai.CompanyNames.Where(n => !used.Contains(n)).ToList();
        // Counted before the new company is added: the first AI gets 0, so its fallback name is
        // "Compagnia 1" and it takes the first color, with colors wrapping by modulo.
        int aiIndex = w.Companies.Count(c => !c.IsPlayer);
        // The stream is drawn for a name only when free names remain, so an exhausted name list
        // shifts every later draw from this stream by one.
        string name = free.Count > 0 ? free[rng.NextInt(free.Count)] : $"Compagnia {aiIndex + 1}";
        AiPersonalityDef personality = data.Ai.Personalities[rng.NextInt(data.Ai.Personalities.Count)];
        Company c = new()
        {
            Id = new CompanyId(w.Companies.Count), Name = name, IsPlayer = false,
            AiPersonality = personality.Id,
            Color = data.Ai.Colors[aiIndex % data.Ai.Colors.Count],
            BaseCredit = new Money(diff.InitialCredit) * diff.AiCapitalMultiplier,
            Rating = data.Balance.Finance.StartingRating, FoundedDay = w.Clock.Day,
        };
        w.Companies.Add(c);
        w.Money.Transfer(Account.External, Account.Of(c.Id),
            new Money(diff.InitialCapital) * diff.AiCapitalMultiplier, LedgerEntry.Other);
        // AI companies are always listed.
        Corporate.InitShares(w, c, listed: true, 1.0 - data.Balance.StockMarket.AiFloatAtStart);
        return c;
    }
}
