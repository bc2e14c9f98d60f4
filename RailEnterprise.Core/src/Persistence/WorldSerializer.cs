/*
 * Saves and restores a whole World as one binary body with a fixed field order. Write and Read
 * mirror each other: each value Write emits must be read back at the same position with the same
 * width, or every later field is misread. Write stamps the body version, then writes the good
 * dictionary, settings, terrain, dynamic simulation state, last state hash and event log. The
 * rail, maintenance and corporate sections are appended at the end of WriteDynamic. Read rebuilds
 * a World from the current GameData, using a map built from the saved good ids to translate saved
 * good positions into current ones, and fills sections an older body lacks through the matching
 * Migrate call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Simulation;
namespace RailEnterprise.Core.Persistence
{
    // Serializziamo tutto in modo esplicito, in un ordine fisso.
    // Versione 2 del corpo: in coda la sezione di `MaintenanceSerializer`; un corpo v1
    // non la possiede e viene migrato con `MaintenanceSerializer.Migrate`.
    // Versione **3** in coda al corpo: la sezione di `CorporateSerializer`; un corpo v2
    // non la possiede e viene migrato con `CorporateSerializer.Migrate`.
    public static class WorldSerializer
    {
        /// <summary>
        /// Read accepts any value from 1 up to this one and branches on it to decide which trailing
        /// sections the body contains.
        /// </summary>
        public const int BodyVersion = 3;

        /// <summary>
        /// The order of these calls is the body layout: Read consumes the same pieces in the same
        /// sequence, so inserting or moving a call here needs a matching change there and a new
        /// BodyVersion.
        /// </summary>
        public static void Write(World w, SaveWriter s)
        {
            // Written first so Read can reject an unknown version before it interprets anything
            // else.
            s.Write(BodyVersion);
            // Only the data hash and the good ids are stored, not the definitions themselves; Read
            // uses the ids to build its good map.
            WriteDictionary(w.Data, s);
            WriteSettings(w.Settings, s);
            WriteTerrain(w.Terrain, w.SeaSide, s);
            WriteDynamic(w, s);
            // The state hash and its day follow the whole dynamic section, and Read assigns them
            // only after ReadDynamic has finished consuming it.
            s.Write(w.LastStateHash);
            s.Write(w.LastHashDay);
            WriteEvents(w.Events, s);
        }
        /// <summary>
        /// Public, so the dynamic state can be written on its own; it ends with the rail,
        /// maintenance and corporate sections, which ReadDynamic reads back in the same order.
        /// </summary>
        public static void WriteDynamic(World w, SaveWriter s)
        {
            // Fallback: se l'hash del terreno è 0 lo ricalcoliamo prima di serializzare.
            if (w.TerrainHash == 0UL)
            {
                // A zero hash is treated as not yet computed; this assignment changes the live
                // world, not just the saved copy, and Read restores whatever value is written here
                // without recomputing it.
                w.TerrainHash = w.Terrain.ComputeHash();
            }
            s.Write(w.TerrainHash);
            s.Write(w.Clock.Tick);

            // Flussi RNG.
            var streams = w.Streams.ToList();
            s.Write(streams.Count);
            foreach (var (name, rng) in streams)
            {
                s.Write(name);
                var (s0, s1, s2, s3) = rng.State;
                s.Write(s0); s.Write(s1); s.Write(s2); s.Write(s3);
            }
            // Fifteen id counters, in an order ReadDynamic repeats field for field; a new counter
            // has to be added at the same position on both sides.
            var ids = w.NextIds;
            s.Write(ids.Contract); s.Write(ids.Loan); s.Write(ids.Industry); s.Write(ids.Station);
            s.Write(ids.Node); s.Write(ids.Edge); s.Write(ids.Signal); s.Write(ids.Train);
            s.Write(ids.Vehicle); s.Write(ids.Line); s.Write(ids.Packet); s.Write(ids.Depot);
            s.Write(ids.Work); s.Write(ids.Bid); s.Write(ids.Agreement);
            s.Write(w.SpawnedThisYear);

            // Giacimenti.
            s.Write(w.Sites.Count);
            // Eight fields per site; Kind goes out as a single byte, so its enum values must fit
            // in 0..255.
            foreach (var site in w.Sites)
            {
                s.Write(site.Id.Value);
                s.Write((byte)site.Kind);
                s.Write(site.CellX);
                s.Write(site.CellY);
                s.Write(site.RadiusCells);
                s.Write(site.InitialReserveTonnes);
                s.Write(site.ReserveTonnes);
                s.Write(site.Discovered);
            }

            // Città.
            s.Write(w.Towns.Count);
            // Stock, DemandToday and DemandAccumulator are per-good arrays and go through the good
            // map on read; Satisfaction and CategoryActive are copied back position by position
            // without it.
            foreach (var t in w.Towns)
            {
                s.Write(t.Id.Value);
                s.Write(t.Name);
                s.Write(t.CellX);
                s.Write(t.CellY);
                // X before Y: the reader builds Vec2 from two consecutive doubles, and C#
                // evaluates those arguments left to right.
                s.Write(t.Position.X);
                s.Write(t.Position.Y);
                s.Write(t.RadiusCells);
                s.Write(t.Population);
                s.Write(t.Stock);
                s.Write(t.DemandToday);
                s.Write(t.DemandAccumulator);
                s.Write(t.Satisfaction);
                s.Write(t.CategoryActive);
                s.Write(t.WorkDissatisfaction);
                s.Write(t.EmployedWorkers);
                s.Write(t.EmployedStaff);
                s.Write(t.ServiceJobs);
                s.Write(t.Services);
                s.Write(t.LastGrowth);
            }

            // Scali.
            s.Write(w.Hubs.Count);
            // ImportedThisMonth and ExportedThisMonth are per-good arrays remapped on read; the
            // other hub fields are scalars.
            foreach (var h in w.Hubs)
            {
                s.Write(h.Id.Value);
                s.Write((byte)h.Kind);
                s.Write(h.Name);
                s.Write(h.CellX);
                s.Write(h.CellY);
                s.Write(h.FootprintCells);
                s.Write(h.Position.X);
                s.Write(h.Position.Y);
                s.Write(h.MonthlyCapacity);
                s.Write(h.Duty);
                s.Write(h.UsedThisMonth);
                s.Write(h.ImportedThisMonth);
                s.Write(h.ExportedThisMonth);
            }

            // Industrie.
            s.Write(w.Industries.Count);
            foreach (var ind in w.Industries)
            {
                s.Write(ind.Id.Value);
                // The definition is stored by its string id rather than by an index, and Read
                // refuses the whole save if that id no longer exists in the current data.
                s.Write(ind.Def.Id);
                s.Write(ind.Name);
                s.Write(ind.CellX);
                s.Write(ind.CellY);
                s.Write(ind.FootprintCells);
                s.Write(ind.Position.X);
                s.Write(ind.Position.Y);
                s.Write(ind.Level);
                s.Write(ind.Closed);
                s.Write(ind.Site.Value);
                s.Write(ind.Owner.Value);
                s.Write(ind.Cash.Cents);
                s.Write(ind.Condition);
                s.Write((byte)ind.Budget);
                // Stocks are written as (good id, amount) pairs taken from the recipe items, so
                // Read can match them by good even if the current recipe lists its items in
                // another order.
                WriteRecipeStock(ind.Def.Recipe.Inputs, ind.InputStock, s);
                WriteRecipeStock(ind.Def.Recipe.Outputs, ind.OutputStock, s);
                s.Write(ind.CycleAccumulator);
                s.Write(ind.CovInput);
                s.Write(ind.CovWorkers);
                s.Write(ind.CovStaff);
                s.Write(ind.Efficiency);
                s.Write(ind.WorkersPresent);
                s.Write(ind.StaffPresent);
                s.Write(ind.ContractedWorkers);
                s.Write(ind.ContractedStaff);
                s.Write(ind.RevenueEma);
                s.Write(ind.CostEma);
                s.Write(ind.QuarterProduced);
                s.Write(ind.QuarterShipped);
                s.Write(ind.QuarterCoverageSum);
                s.Write(ind.QuarterDays);
                s.Write(ind.QuartersAboveUpgrade);
                s.Write(ind.QuartersAtZero);
                s.Write(ind.LastScore);
                s.Write(ind.LastServedDay);
                s.Write(ind.SalesToday);
                s.Write(ind.PurchasesToday);
                s.Write(ind.ShippedToday);
                // ProducedToday and InputDemandToday are stored as plain arrays by recipe
                // position, without good ids, and Read copies them back positionally.
                s.Write(ind.ProducedToday);
                s.Write(ind.InputDemandToday);
            }

            // Mercati.
            var market = w.Market;
            // This is the good count at save time; Read uses it to consume exactly that many
            // market entries, including entries for goods the current data no longer has.
            s.Write(w.Data.GoodCount);
            for (int g = 0; g < w.Data.GoodCount; g++)
            {
                s.Write(market.GlobalPrice[g]);
                s.Write(market.Shock[g]);
                s.Write(market.DemandToday[g]);
                s.Write(market.SupplyToday[g]);
                s.Write(market.CapacityToday[g]);
                s.Write(market.UnmetDays[g]);
                // Each rolling window serializes itself; RollingWindow.Load must consume exactly
                // what Save writes, because the next good's fields follow immediately.
                market.Demand[g].Save(s);
                market.Supply[g].Save(s);
                market.PriceHistory[g].Save(s);
            }

            // Aziende.
            s.Write(w.Companies.Count);
            // Each company is followed by its own loan count and loans, so the reader nests a loan
            // loop inside the company loop.
            foreach (var c in w.Companies)
            {
                s.Write(c.Id.Value);
                s.Write(c.Name);
                s.Write(c.IsPlayer);
                s.Write(c.AiPersonality);
                s.Write(c.Color);
                s.Write(c.Cash.Cents);
                s.Write(c.BaseCredit.Cents);
                s.Write((byte)c.Rating);
                s.Write(c.Tier);
                s.Write(c.NegativeCashDays);
                s.Write(c.Bankrupt);
                s.Write(c.FoundedDay); // giorno di fondazione
                // The three ledger arrays are read back with CopyInto, not through the good map,
                // so their slots are not good indexes.
                s.Write(c.MonthEntries);
                s.Write(c.YearEntries);
                s.Write(c.LastYearEntries);
                s.Write(c.AssetBookValue.Cents);
                s.Write(c.Loans.Count);
                foreach (var l in c.Loans)
                {
                    s.Write(l.Id.Value);
                    s.Write(l.Principal.Cents);
                    s.Write(l.AnnualRate);
                    s.Write(l.TermMonths);
                    s.Write(l.Remaining.Cents);
                    s.Write(l.MonthsLeft);
                }
            }
            // The five goods totals that follow are per-good arrays and are remapped on read.
            s.Write(w.Money.External.Cents);
            s.Write(w.Money.TransfersCount);
            s.Write(w.Goods.Produced);
            s.Write(w.Goods.Consumed);
            s.Write(w.Goods.Decayed);
            s.Write(w.Goods.Imported);
            s.Write(w.Goods.Exported);
            s.Write(w.Commutes.Count);
            foreach (var k in w.Commutes)
            {
                s.Write(k.Id.Value);
                s.Write(k.Town.Value);
                // A workplace is stored as its kind byte plus an index, and the route as a count
                // followed by line ids.
                s.Write((byte)k.Workplace.Kind);
                s.Write(k.Workplace.Index);
                s.Write((byte)k.Category);
                s.Write(k.Headcount);
                s.Write(k.Carrier.Value);
                s.Write(k.HomeStation.Value);
                s.Write(k.WorkStation.Value);
                s.Write(k.Route.Count);
                foreach (var ln in k.Route)
                {
                    s.Write(ln.Value);
                }
                s.Write(k.ExpectedMinutes);
                s.Write(k.Coverage);
                s.Write(k.LowCoverageDays);
                s.Write(k.ArrivedToday);
            }

            // These three calls must stay last and in this order: ReadDynamic reads them after the
            // commutes and decides from the body version whether the last two are present.
            RailSerializer.Write(w, s);
            MaintenanceSerializer.Write(w, s);
            CorporateSerializer.Write(w, s);
        }

        private static void WriteRecipeStock(List<RecipeItemDef> items, int[] stock, SaveWriter s)
        {
            // The count lets the reader loop over the saved pairs even when the current recipe has
            // a different number of items.
            s.Write(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                s.Write(items[i].Good);
                // stock is indexed in parallel with items, so it needs at least items.Count
                // entries.
                s.Write(stock[i]);
            }
        }

        private static void WriteDictionary(GameData data, SaveWriter s)
        {
            // Read skips this hash; only the good count and ids matter on load.
            s.Write(data.Hash);
            s.Write(data.GoodCount);
            foreach (var g in data.Goods) s.Write(g.Id);
        }

        private static void WriteSettings(WorldSettings st, SaveWriter s)
        {
            s.Write(st.Seed);
            s.Write(st.SizeKm);
            s.Write(st.StartYear);
            s.Write(st.RegionId);
            // Endless is written as 16 bits and ReadSettings casts it back from ReadUInt16, so its
            // flags must fit in 16 bits.
            s.Write((ushort)st.Endless);
            var d = st.Difficulty;
            // The difficulty is saved value by value rather than by id, so a load restores the
            // values in force at save time; this order must match the object initializer in
            // ReadSettings.
            s.Write(d.Id); s.Write(d.NameIt); s.Write(d.NameEn);
            s.Write(d.InitialCapital); s.Write(d.InitialCredit);
            s.Write(d.BaseInterestRate); s.Write(d.ConstructionCostMultiplier);
            s.Write(d.TariffMultiplier); s.Write(d.WearMultiplier); s.Write(d.MarketVolatilityMultiplier);
            s.Write(d.AiCompetitors); s.Write(d.AiCapitalMultiplier); s.Write(d.AiCostDiscount);
            s.Write((byte)d.PlayerTakeover); s.Write(d.TakeoverRansomYears); s.Write(d.BankruptcyDays);
            s.Write(d.PublicFromStart); s.Write(d.PlayerShareAtStart);
            s.Write((byte)d.Ironman); s.Write((byte)d.Depletion);
        }

        private static void WriteTerrain(Terrain t, MapSide seaSide, SaveWriter s)
        {
            // Dimensions go first because ReadTerrain needs them to construct a Terrain before it
            // can check the sizes of the three arrays that follow.
            s.Write(t.Width);
            s.Write(t.Height);
            s.Write(t.CellSizeM);
            s.Write(t.ChunkCells);
            s.Write((byte)seaSide);
            s.Write(t.Heights);
            s.WriteBytes(t.Types);
            s.WriteBytes(t.RiverWidth);
        }

        private static void WriteEvents(EventLog events, SaveWriter s)
        {
            // The total is kept apart from the recent entries, so the running count survives
            // although only the retained recent events are stored.
            s.Write(events.Total);
            s.Write(events.Recent.Count);
            foreach (var e in events.Recent)
            {
                s.Write(e.Day);
                s.Write((byte)e.Kind);
                s.Write((byte)e.Severity);
                s.Write(e.Text);
                s.Write((byte)e.Entity);
                s.Write(e.EntityIndex);
                s.Write(e.Company.Value);
            }
        }

        /// <summary>
        /// Rebuilds a World against the current GameData, which may differ from the data the save
        /// was made with; it throws InvalidDataException for an unsupported version, mismatched
        /// terrain sizes or a missing industry definition.
        /// </summary>
        public static World Read(GameData data, SaveReader r)
        {
            int version = r.ReadInt32();
            // Zero, negative values and anything newer than BodyVersion are rejected before any
            // other field is read.
            if (version < 1 || version > BodyVersion)
                throw new InvalidDataException($"Versione del salvataggio non supportata: {version}");
            r.ReadUInt64();   // hash dei dati: non usato in lettura.
            int savedGoodCount = r.ReadInt32();
            // goodMap turns a saved good position into the current index, or -1 for a good the
            // current data lacks; if the save listed coal, grain, steel and the data now lists
            // grain, steel, wood, the map is [-1, 0, 1].
            var goodMap = new int[savedGoodCount];
            for (int g = 0; g < savedGoodCount; g++)
            {
                string id = r.ReadRequiredString();
                goodMap[g] = data.TryGoodIndex(id, out int idx) ? idx : -1;
            }
            var settings = ReadSettings(r);
            var (terrain, seaSide) = ReadTerrain(r);
            // The world is built from settings and terrain first; ReadDynamic then fills its
            // collections and state in place.
            var world = new World(data, settings, terrain, seaSide);
            ReadDynamic(world, r, goodMap, version);
            world.LastStateHash = r.ReadUInt64();
            world.LastHashDay = r.ReadInt64();
            ReadEvents(world.Events, r);
            return world;
        }
        private static WorldSettings ReadSettings(SaveReader r)
        {
            ulong seed = r.ReadUInt64();
            int sizeKm = r.ReadInt32();
            int startYear = r.ReadInt32();
            string regionId = r.ReadRequiredString();
            var endless = (EndlessFlags)r.ReadUInt16();
            // Object initializers assign in the order written, so this list is also the read order
            // and must follow WriteSettings field by field.
            var diff = new DifficultyDef
            {
                Id = r.ReadRequiredString(), NameIt = r.ReadRequiredString(), NameEn = r.ReadRequiredString(),
                InitialCapital = r.ReadInt64(), InitialCredit = r.ReadInt64(),
                BaseInterestRate = r.ReadDouble(), ConstructionCostMultiplier = r.ReadDouble(),
                TariffMultiplier = r.ReadDouble(), WearMultiplier = r.ReadDouble(),
                MarketVolatilityMultiplier = r.ReadDouble(), AiCompetitors = r.ReadInt32(),
                AiCapitalMultiplier = r.ReadDouble(), AiCostDiscount = r.ReadDouble(),
                PlayerTakeover = (TakeoverRule)r.ReadByte(), TakeoverRansomYears = r.ReadInt32(),
                BankruptcyDays = r.ReadInt32(), PublicFromStart = r.ReadBool(),
                PlayerShareAtStart = r.ReadDouble(), Ironman = (IronmanRule)r.ReadByte(),
                Depletion = (DepletionRate)r.ReadByte()
            };
            return new WorldSettings { Seed = seed, SizeKm = sizeKm, StartYear = startYear,
                                       RegionId = regionId, Endless = endless, Difficulty = diff };
        }
        private static (Terrain, MapSide) ReadTerrain(SaveReader r)
        {
            int width = r.ReadInt32();
            int height = r.ReadInt32();
            double cellSize = r.ReadDouble();
            int chunk = r.ReadInt32();
            MapSide side = (MapSide)r.ReadByte();
            // The constructor sizes the terrain arrays from the saved dimensions; loaded arrays of
            // any other length stop the load instead of being copied partially.
            var terrain = new Terrain(width, height, cellSize, chunk);
            var heights = r.ReadUInt16Array();
            var types = r.ReadBytes();
            var riverWidth = r.ReadBytes();
            if (heights.Length != terrain.Heights.Length || types.Length != terrain.Types.Length
                || riverWidth.Length != terrain.RiverWidth.Length)
                throw new InvalidDataException("Dimensioni del terreno incoerenti nel salvataggio");
            heights.CopyTo(terrain.Heights, 0);
            types.CopyTo(terrain.Types, 0);
            riverWidth.CopyTo(terrain.RiverWidth, 0);
            return (terrain, side);
        }

        /// <summary>
        /// Mirrors WriteDynamic step by step; goodMap is applied to every per-good array, and
        /// version decides whether the maintenance and corporate sections are read or migrated.
        /// </summary>
        private static void ReadDynamic(World w, SaveReader r, int[] goodMap, int version)
        {
            var data = w.Data;
            int goodCount = data.GoodCount;

            w.TerrainHash = r.ReadUInt64();
            // The clock is restored from the saved tick through Restore rather than assigned
            // directly.
            w.Clock.Restore(r.ReadInt64());

            // Flussi RNG.
            int streamCount = r.ReadInt32();
            for (int i = 0; i < streamCount; i++)
            {
                string name = r.ReadRequiredString();
                // Arguments are evaluated left to right, so the four state words are consumed in
                // the order they were written.
                var rng = Rng.FromState(r.ReadUInt64(), r.ReadUInt64(), r.ReadUInt64(), r.ReadUInt64());
                w.RestoreStream(name, rng);
            }
            var ids = w.NextIds;
            ids.Contract = r.ReadInt32(); ids.Loan = r.ReadInt32(); ids.Industry = r.ReadInt32();
            ids.Station = r.ReadInt32(); ids.Node = r.ReadInt32(); ids.Edge = r.ReadInt32(); ids.Signal = r.ReadInt32();
            ids.Train = r.ReadInt32(); ids.Vehicle = r.ReadInt32(); ids.Line = r.ReadInt32(); ids.Packet = r.ReadInt32();
            ids.Depot = r.ReadInt32(); ids.Work = r.ReadInt32(); ids.Bid = r.ReadInt32(); ids.Agreement = r.ReadInt32();
            w.SpawnedThisYear = r.ReadInt32();

            // Giacimenti.
            int resourceCount = r.ReadInt32();
            for (int i = 0; i < resourceCount; i++)
            {
                // Initializer order is read order; ReserveTonnes and Discovered are read after
                // construction, which keeps the stream order of WriteDynamic.
                var site = new ResourceSite
                {
                    Id = new ResourceSiteId(r.ReadInt32()),
                    Kind = (ResourceKind)r.ReadByte(),
                    CellX = r.ReadInt32(),
                    CellY = r.ReadInt32(),
                    RadiusCells = r.ReadInt32(),
                    InitialReserveTonnes = r.ReadInt64(),
                };
                site.ReserveTonnes = r.ReadDouble();
                site.Discovered = r.ReadBool();
                w.Sites.Add(site);
            }

            // Città.
            int townCount = r.ReadInt32();
            for (int i = 0; i < townCount; i++)
            {
                // The per-good arrays are allocated at the current good count so RemapInto can
                // fill them; slots of goods missing from the save stay zero.
                var town = new Town
                {
                    Id = new TownId(r.ReadInt32()),
                    Name = r.ReadRequiredString(),
                    CellX = r.ReadInt32(),
                    CellY = r.ReadInt32(),
                    Position = new Vec2(r.ReadDouble(), r.ReadDouble()),
                    Stock = new int[goodCount],
                    DemandToday = new double[goodCount],
                    DemandAccumulator = new double[goodCount]
                };
                town.RadiusCells = r.ReadDouble();
                town.Population = r.ReadInt32();
                // With the map [-1, 0, 1], a saved stock of [5, 7, 9] becomes [7, 9, 0]: coal's 5
                // is dropped, grain and steel move to slots 0 and 1, and wood stays 0.
                RemapInto(r.ReadInt32Array(), goodMap, town.Stock);
                RemapInto(r.ReadDoubleArray(), goodMap, town.DemandToday);
                RemapInto(r.ReadDoubleArray(), goodMap, town.DemandAccumulator);
                // These arrays are not remapped: CopyInto copies the shorter length, so extra
                // saved entries are ignored and extra current slots keep what the Town already
                // held.
                CopyInto(r.ReadDoubleArray(), town.Satisfaction);
                CopyInto(r.ReadBoolArray(), town.CategoryActive);
                town.WorkDissatisfaction = r.ReadDouble();
                town.EmployedWorkers = r.ReadInt32();
                town.EmployedStaff = r.ReadInt32();
                town.ServiceJobs = r.ReadInt32();
                town.Services = r.ReadInt32();
                town.LastGrowth = r.ReadDouble();
                w.Towns.Add(town);
            }

            // Scali.
            int hubCount = r.ReadInt32();
            for (int i = 0; i < hubCount; i++)
            {
                var h = new Hub
                {
                    Id = new HubId(r.ReadInt32()),
                    Kind = (HubKind)r.ReadByte(),
                    Name = r.ReadRequiredString(),
                    CellX = r.ReadInt32(),
                    CellY = r.ReadInt32(),
                    FootprintCells = r.ReadInt32(),
                    Position = new Vec2(r.ReadDouble(), r.ReadDouble()),
                    MonthlyCapacity = r.ReadInt32(),
                    Duty = r.ReadDouble(),
                    ImportedThisMonth = new int[goodCount],
                    ExportedThisMonth = new int[goodCount]
                };
                h.UsedThisMonth = r.ReadInt32();
                RemapInto(r.ReadInt32Array(), goodMap, h.ImportedThisMonth);
                RemapInto(r.ReadInt32Array(), goodMap, h.ExportedThisMonth);
                w.Hubs.Add(h);
            }

            // Industrie: se un tipo di industria è sparito dai dati, la partita non si carica.
            int industryCount = r.ReadInt32();
            for (int i = 0; i < industryCount; i++)
            {
                var id = new IndustryId(r.ReadInt32());
                string defId = r.ReadRequiredString();
                // Either a failed lookup or a null definition aborts the load, since the recipe is
                // needed to size the industry's arrays.
                if (!data.TryIndustry(defId, out IndustryDef? def) || def == null)
                    throw new InvalidDataException($"Tipo di industria «{defId}» assente dai dati correnti");
                // Stock and per-day arrays are sized from the current recipe rather than from the
                // save, and the saved values are fitted into that shape afterwards.
                var ind = new Industry
                {
                    Id = id,
                    Def = def,
                    Name = r.ReadRequiredString(),
                    CellX = r.ReadInt32(),
                    CellY = r.ReadInt32(),
                    FootprintCells = r.ReadInt32(),
                    Position = new Vec2(r.ReadDouble(), r.ReadDouble()),
                    InputStock = new int[def.Recipe.Inputs.Count],
                    OutputStock = new int[def.Recipe.Outputs.Count],
                    ProducedToday = new int[def.Recipe.Outputs.Count],
                    InputDemandToday = new double[def.Recipe.Inputs.Count],
                    Level = r.ReadInt32(),
                    Closed = r.ReadBool(),
                    Site = new ResourceSiteId(r.ReadInt32()),
                    Owner = new CompanyId(r.ReadInt32()),
                    Cash = new Money(r.ReadInt64()),
                    Condition = r.ReadDouble(),
                    Budget = (IndustryBudget)r.ReadByte()
                };
                // Saved pairs whose good is no longer in the recipe are read and discarded; recipe
                // items with no saved pair stay at zero.
                ReadRecipeStock(def.Recipe.Inputs, ind.InputStock, r);
                ReadRecipeStock(def.Recipe.Outputs, ind.OutputStock, r);
                ind.CycleAccumulator = r.ReadDouble();
                ind.CovInput = r.ReadDouble();
                ind.CovWorkers = r.ReadDouble();
                ind.CovStaff = r.ReadDouble();
                ind.Efficiency = r.ReadDouble();
                ind.WorkersPresent = r.ReadDouble();
                ind.StaffPresent = r.ReadDouble();
                ind.ContractedWorkers = r.ReadInt32();
                ind.ContractedStaff = r.ReadInt32();
                ind.RevenueEma = r.ReadDouble();
                ind.CostEma = r.ReadDouble();
                ind.QuarterProduced = r.ReadInt64();
                ind.QuarterShipped = r.ReadInt64();
                ind.QuarterCoverageSum = r.ReadDouble();
                ind.QuarterDays = r.ReadInt32();
                ind.QuartersAboveUpgrade = r.ReadInt32();
                ind.QuartersAtZero = r.ReadInt32();
                ind.LastScore = r.ReadDouble();
                ind.LastServedDay = r.ReadInt64();
                ind.SalesToday = r.ReadDouble();
                ind.PurchasesToday = r.ReadDouble();
                ind.ShippedToday = r.ReadInt32();
                CopyInto(r.ReadInt32Array(), ind.ProducedToday);
                CopyInto(r.ReadDoubleArray(), ind.InputDemandToday);
                w.Industries.Add(ind);
            }

            // Mercati.
            var market = w.Market;
            int savedMarketCount = r.ReadInt32();
            // The arrays start as the market's current windows, so a good with no entry in the
            // save keeps its existing windows when Restore installs the arrays.
            var demand = new RollingWindow[goodCount];
            var supply = new RollingWindow[goodCount];
            var hist = new RollingWindow[goodCount];
            for (int g = 0; g < goodCount; g++)
            {
                demand[g] = market.Demand[g];
                supply[g] = market.Supply[g];
                hist[g] = market.PriceHistory[g];
            }
            for (int sg = 0; sg < savedMarketCount; sg++)
            {
                // The bounds check treats entries beyond the saved dictionary's good count as
                // unknown goods.
                int g = sg < goodMap.Length ? goodMap[sg] : -1;
                double price = r.ReadDouble();
                double shock = r.ReadDouble();
                double demandToday = r.ReadDouble();
                double supplyToday = r.ReadDouble();
                double capacity = r.ReadDouble();
                int unmet = r.ReadInt32();
                // Every field of an entry is read before the skip below, so the stream stays
                // aligned even when the good is discarded.
                var dWin = RollingWindow.Load(r);
                var sWin = RollingWindow.Load(r);
                var historyWin = RollingWindow.Load(r);
                if (g < 0) continue; // merce sconosciuta ai dati correnti: scartata
                market.GlobalPrice[g] = price;
                market.Shock[g] = shock;
                market.DemandToday[g] = demandToday;
                market.SupplyToday[g] = supplyToday;
                market.CapacityToday[g] = capacity;
                market.UnmetDays[g] = unmet;
                demand[g] = dWin; supply[g] = sWin; hist[g] = historyWin;
            }
            // Restore receives one window per current good, loaded ones mixed with those left as
            // they were.
            market.Restore(demand, supply, hist);

            // Aziende.
            int companyCount = r.ReadInt32();
            for (int i = 0; i < companyCount; i++)
            {
                var id = new CompanyId(r.ReadInt32());
                // AiPersonality is read with ReadString instead of ReadRequiredString, making it
                // the one company text field that may be absent.
                var company = new Company
                {
                    Id = id,
                    Name = r.ReadRequiredString(),
                    IsPlayer = r.ReadBool(),
                    AiPersonality = r.ReadString(),
                    Color = r.ReadRequiredString(),
                    Cash = new Money(r.ReadInt64()),
                    BaseCredit = new Money(r.ReadInt64()),
                    Rating = (CreditRating)r.ReadByte(),
                    Tier = r.ReadInt32(),
                    NegativeCashDays = r.ReadInt32(),
                    Bankrupt = r.ReadBool(),
                    FoundedDay = r.ReadInt64()
                };
                // Ledgers copy positionally: a saved array longer than the company's is truncated,
                // a shorter one leaves the trailing slots as they were.
                CopyInto(r.ReadInt64Array(), company.MonthEntries);
                CopyInto(r.ReadInt64Array(), company.YearEntries);
                CopyInto(r.ReadInt64Array(), company.LastYearEntries);
                company.AssetBookValue = new Money(r.ReadInt64());
                int loanCount = r.ReadInt32();
                for (int k = 0; k < loanCount; k++)
                {
                    var loan = new Loan
                    {
                        Id = new LoanId(r.ReadInt32()),
                        Principal = new Money(r.ReadInt64()),
                        AnnualRate = r.ReadDouble(),
                        TermMonths = r.ReadInt32(),
                        Remaining = new Money(r.ReadInt64()),
                        MonthsLeft = r.ReadInt32()
                    };
                    company.Loans.Add(loan);
                }
                w.Companies.Add(company);
            }
            w.Money.External = new Money(r.ReadInt64());
            w.Money.TransfersCount = r.ReadInt64();
            // Goods totals are remapped, so totals of dropped goods are lost and goods new to the
            // data start at zero.
            RemapInto(r.ReadInt64Array(), goodMap, w.Goods.Produced);
            RemapInto(r.ReadInt64Array(), goodMap, w.Goods.Consumed);
            RemapInto(r.ReadInt64Array(), goodMap, w.Goods.Decayed);
            RemapInto(r.ReadInt64Array(), goodMap, w.Goods.Imported);
            RemapInto(r.ReadInt64Array(), goodMap, w.Goods.Exported);

            // Pendolarismo: i contratti attivi ricompaiono con il loro `Id`.
            int commuteCount = r.ReadInt32();
            for (int i = 0; i < commuteCount; i++)
            {
                // WorkplaceRef takes its kind and index from two consecutive reads, matching the
                // byte-then-int write.
                var contract = new CommuteContract
                {
                    Id = new ContractId(r.ReadInt32()),
                    Town = new TownId(r.ReadInt32()),
                    Workplace = new WorkplaceRef((WorkplaceKind)r.ReadByte(), r.ReadInt32()),
                    Category = (PaxClass)r.ReadByte(),
                    Headcount = r.ReadInt32(),
                    Carrier = new CompanyId(r.ReadInt32()),
                    HomeStation = new StationId(r.ReadInt32()),
                    WorkStation = new StationId(r.ReadInt32())
                };
                int legs = r.ReadInt32();
                for (int k = 0; k < legs; k++) contract.Route.Add(new LineId(r.ReadInt32()));
                contract.ExpectedMinutes = r.ReadDouble();
                contract.Coverage = r.ReadDouble();
                contract.LowCoverageDays = r.ReadInt32();
                contract.ArrivedToday = r.ReadInt32();
                w.Commutes.Add(contract);
            }

            // The rail section exists in every body version and is read unconditionally, with the
            // good map passed along.
            RailSerializer.Read(w, r, goodMap);
            // A version 1 body ends after the rail section, so both Migrate calls run; a version 2
            // body reads maintenance and migrates only the corporate state.
            if (version >= 2)
                MaintenanceSerializer.Read(w, r);
            else
                MaintenanceSerializer.Migrate(w);
            if (version >= 3)
                CorporateSerializer.Read(w, r);
            else
                CorporateSerializer.Migrate(w);
        }

        private static void ReadRecipeStock(List<RecipeItemDef> items, int[] stock, SaveReader r)
        {
            int count = r.ReadInt32();
            for (int k = 0; k < count; k++)
            {
                string good = r.ReadRequiredString();
                int value = r.ReadInt32();
                // Matching by good id makes the load independent of recipe order; FindIndex
                // returns the first item with that good.
                int idx = items.FindIndex(it => it.Good == good);
                if (idx >= 0) stock[idx] = value;
            }
        }

        private static void ReadEvents(EventLog events, SaveReader r)
        {
            long total = r.ReadInt64();
            int count = r.ReadInt32();
            var recent = new List<GameEvent>(count);
            for (int i = 0; i < count; i++)
            {
                recent.Add(new GameEvent(
                    Day: r.ReadInt64(),
                    Kind: (EventKind)r.ReadByte(),
                    Severity: (EventSeverity)r.ReadByte(),
                    Text: r.ReadRequiredString(),
                    Entity: (EntityKind)r.ReadByte(),
                    EntityIndex: r.ReadInt32(),
                    Company: new CompanyId(r.ReadInt32())));
            }
            // The log receives the saved total along with the rebuilt recent list.
            events.Restore(recent, total);
        }

        /// <summary>Copia un array salvato negli slot di un array nuovo, usando la mappa
        /// salvato→attuale; gli slot di merci nuove restano a zero.</summary>
        private static void RemapInto<T>(T[] saved, int[] goodMap, T[] target)
        {
            // The loop stops at the shorter of the saved array and the map, so entries past the
            // saved good count are ignored; target must be sized to the current good count.
            for (int i = 0; i < saved.Length && i < goodMap.Length; i++)
                if (goodMap[i] >= 0) target[goodMap[i]] = saved[i];
        }

        private static void CopyInto<T>(T[] source, T[] target)
        {
            // Copies from the start the smaller of the two lengths: a source of 6 into a target of
            // 4 copies 4, and into a target of 8 copies 6 and leaves the last two slots untouched.
            Array.Copy(source, target, Math.Min(source.Length, target.Length));
        }
    }
}
