/*
 * Builds wire records from simulation state; each public method reads a World (and sometimes a
 * company, train, depot or industry) and returns a new protocol object, keeping no state between
 * calls. Entities, Motion, Card and Workshop skip or clip entities the world marks as removed,
 * sold or dead, so list positions need not match entity Ids. Chunk and ChunkHash compute the same
 * clipped chunk rectangle, and Hash serializes any writable record through SpanWriter before
 * hashing it with XxHash64. Employment and Tape take a company so they can filter rows or flag
 * that company's own acceptances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Core.Simulation.Systems;
using RailEnterprise.Protocol;
using RailEnterprise.Protocol.Messages;

namespace RailEnterprise.Server;

/// <summary>World → wire-snapshot projection. Maps simulation state to wire records.</summary>
public static class Projection
{
    /// <summary>
    /// Fills the session header from world settings, clock and terrain. TerrainHash is recomputed
    /// through ComputeHash on every call rather than cached here, and the cost multiplier comes
    /// from RailCommandHandlers for the given company.
    /// </summary>
    public static WorldSummary Summary(World w, Company company, byte speed)
    {
        return new WorldSummary
        {
            Seed = w.Settings.Seed,
            SizeKm = w.Settings.SizeKm,
            StartYear = w.Settings.StartYear,
            Tick = w.Clock.Tick,
            Date = w.Clock.Date.ToString(),
            CompanyId = company.Id.Value,
            CompanyName = company.Name,
            RegionId = w.Settings.RegionId,
            WidthCells = w.Terrain.Width,
            HeightCells = w.Terrain.Height,
            CellSizeM = w.Terrain.CellSizeM,
            ChunkCells = w.Terrain.ChunkCells,
            Speed = speed,
            TerrainHash = w.Terrain.ComputeHash(),
            CostMultiplier = RailCommandHandlers.CostMultiplier(w, company),
        };
    }

    /// <summary>
    /// Copies one chunk of the terrain layers into row-packed arrays; cx and cy must name a chunk
    /// inside the grid, because x0 or y0 at or past the edge leaves cw or ch zero or negative.
    /// </summary>
    public static MapChunk Chunk(World w, int cx, int cy)
    {
        var t = w.Terrain;
        int x0 = cx * t.ChunkCells, y0 = cy * t.ChunkCells;
        // Edge chunks are clipped: with Width 1000 and ChunkCells 64, cx 15 gives x0 960 and cw
        // min(64, 40) = 40, so the last column of chunks is narrower than the rest.
        int cw = Math.Min(t.ChunkCells, t.Width - x0), ch = Math.Min(t.ChunkCells, t.Height - y0);
        // Rows are copied with at most the internal bounds checks: the wire area is [cw, ch] in bounds of the source grid.
        var heights = new ushort[cw * ch];
        var types = new byte[cw * ch];
        var riverWidth = new byte[cw * ch];
        for (int y = 0; y < ch; y++)
        {
            // Source rows use the full grid Width as stride, while destination rows are packed at
            // stride cw, so row y lands at y * cw with no gaps.
            int s = (y0 + y) * t.Width + x0;
            t.Heights.AsSpan(s, cw).CopyTo(heights.AsSpan(y * cw));
            t.Types.AsSpan(s, cw).CopyTo(types.AsSpan(y * cw));
            t.RiverWidth.AsSpan(s, cw).CopyTo(riverWidth.AsSpan(y * cw));
        }
        return new MapChunk { Cx = cx, Cy = cy, Width = cw, Height = ch, Heights = heights, Types = types, RiverWidth = riverWidth };
    }

    /// <summary>Incremental chunk verification compares informational terrain layers; the simulation canary stays in MapDelta.</summary>
    public static ulong ChunkHash(World w, int cx, int cy)
    {
        // Walks the same clipped rectangle as Chunk but only hashes the Types and Heights layers;
        // river widths do not affect this value.
        var t = w.Terrain;
        int x0 = cx * t.ChunkCells, y0 = cy * t.ChunkCells;
        int cw = Math.Min(t.ChunkCells, t.Width - x0), ch = Math.Min(t.ChunkCells, t.Height - y0);
        // The hash is chained: each row call is seeded with the previous result, so the order of
        // rows and of the two layers within a row both change the outcome.
        ulong h = 0;
        for (int y = 0; y < ch; y++)
        {
            int s = (y0 + y) * t.Width + x0;
            h = XxHash64.Hash(t.Types.AsSpan(s, cw), h);
            // Heights are hashed as their raw bytes in the machine's native byte order, two bytes
            // per cell.
            h = XxHash64.Hash(System.Runtime.InteropServices.MemoryMarshal.AsBytes(t.Heights.AsSpan(s, cw)), h);
        }
        return h;
    }

    // ---- Entity lists --------------------
    public static EntityLists Entities(World w)
    {
        // Gathers every entity list in one pass over the world; companies, towns, industries and
        // hubs are copied whole, while nodes, stations, depots, lines, vehicles and trains drop
        // entries flagged removed, dead or sold.
        var n = w.Network;
        var list = new EntityLists();
        foreach (var c in w.Companies)
        {
            list.Companies.Add(new CompanyInfo
            {
                Id = c.Id.Value,
                Name = c.Name,
                Color = c.Color,
                IsPlayer = c.IsPlayer,
                Cash = c.Cash,
                NetWorth = c.NetWorth,
                Rating = c.Rating.ToString(),
                Tier = (byte)c.Tier,
                Bankrupt = c.Bankrupt,
                MaintenancePolicy = (byte)c.MaintenancePolicy,
                Personality = c.AiPersonality ?? "",
                Listed = c.Listed,
                SharePriceCents = System.Math.Round(c.SharePrice, 2),
                Sentiment = (float)c.Sentiment,
                FounderShare = (float)c.Shares.FounderFraction,
                ControlledBy = c.ControlledBy.Value,
                Merged = c.Merged,
                Receivership = c.Receivership,
                ReceivershipUntilDay = c.ReceivershipUntilDay,
                AnnualProfit = new Money(c.AnnualProfit),
            });
        }
        foreach (var tw in w.Towns)
        {
            list.Towns.Add(new TownInfo
            {
                Id = tw.Id.Value,
                Name = tw.Name,
                Position = tw.Position,
                Population = tw.Population,
                RadiusCells = tw.RadiusCells,
                Satisfaction = (float)tw.OverallSatisfaction,
                Services = tw.Services,
            });
        }
        foreach (var ind in w.Industries)
        {
            list.Industries.Add(new IndustryInfo
            {
                Id = ind.Id.Value,
                Type = ind.Def.Id,
                Name = ind.Name,
                Position = ind.Position,
                FootprintCells = ind.FootprintCells,
                Level = ind.Level,
                Closed = ind.Closed,
                Efficiency = (float)ind.Efficiency,
                Condition = (float)System.Math.Round(ind.Condition, 1),
                Owner = ind.Owner.IsValid ? ind.Owner.Value : -1,
                Budget = (byte)ind.Budget,
                SpareParts = ind.SpareParts,
                Machinery = ind.Machinery,
                StoppedUntilDay = ind.StoppedUntilDay,
                StopKind = (byte)ind.StopKind,
                PendingWork = (byte)ind.PendingWork,
                PartsShort = ind.PartsShort,
            });
        }
        foreach (var hub in w.Hubs)
        {
            // Kind is the enum name lowercased, so renaming an enum member changes the string
            // clients receive.
            list.Hubs.Add(new HubInfo { Id = hub.Id.Value, Kind = hub.Kind.ToString().ToLowerInvariant(), Name = hub.Name, Position = hub.Position });
        }
        foreach (var nd in n.Nodes)
        {
            // Skipped nodes keep their Ids unchanged, so clients must look nodes up by Id rather
            // than by position in the list.
            if (nd.Removed)
            {
                continue;
            }
            list.Nodes.Add(new NodeInfo
            {
                Id = nd.Id.Value,
                Position = nd.Position,
                HeightM = nd.HeightM,
                Owner = nd.Owner.Value,
                Station = nd.Station.Value,
                Depot = nd.Depot.Value,
                Edges = nd.Edges.Select(e => e.Value).ToArray(),
            });
        }
        foreach (var st in n.Stations)
        {
            if (!n.IsAlive(st))
            {
                continue;
            }
            // WaitingUnits is the sum of Units over every waiting packet, whatever cargo each
            // packet holds.
            int waiting = 0;
            foreach (var packet in st.Waiting)
            {
                waiting += packet.Units;
            }
            list.Stations.Add(new StationInfo
            {
                Id = st.Id.Value,
                Owner = st.Owner.Value,
                Name = st.Name,
                Node = st.Node.Value,
                Position = st.Position,
                Platforms = st.Platforms,
                WaitingUnits = waiting,
                Industries = st.Industries.Select(x => x.Value).ToArray(),
                Towns = st.Towns.Select(x => x.Value).ToArray(),
            });
        }
        foreach (var dp in n.Depots)
        {
            if (!n.IsAlive(dp))
            {
                continue;
            }
            // Flags the depot when any job sits in a stall, has not started, and needs more parts
            // than the depot holds; with SpareParts 3, one such job needing 5 sets it true even if
            // other jobs are fine.
            bool waitingParts = false;
            foreach (var j in dp.Jobs)
            {
                waitingParts |= j.InStall && !j.Started && dp.SpareParts < j.Parts;
            }
            list.Depots.Add(new DepotInfo
            {
                Id = dp.Id.Value,
                Owner = dp.Owner.Value,
                Name = dp.Name,
                Node = dp.Node.Value,
                Position = dp.Position,
                Size = dp.Size,
                Stalls = dp.Stalls,
                JobsStaff = dp.JobsStaff,
                StaffPercent = (byte)System.Math.Round(dp.StaffRatio * 100d),
                SpareParts = dp.SpareParts,
                PartsTarget = dp.PartsTarget,
                Jobs = dp.Jobs.Count,
                WaitingParts = waitingParts,
            });
        }
        foreach (var ln in w.Lines)
        {
            if (ln.Removed)
            {
                continue;
            }
            list.Lines.Add(new LineInfo
            {
                Id = ln.Id.Value,
                Owner = ln.Owner.Value,
                Name = ln.Name,
                Color = ln.Color,
                Stops = ln.Stops.ToArray(),
                Policy = ln.Policy is MaintenancePolicy p ? (byte)p : (byte)255,
            });
        }
        foreach (var v in w.Vehicles)
        {
            if (v.Sold)
            {
                continue;
            }
            // Vehicle condition is its worst component, floored: components 73.6 and 91 report 73,
            // and a vehicle with no components reports 100.
            double cond = v.Components.Length == 0 ? 100.0 : System.Math.Floor(v.Components.Min());
            list.Vehicles.Add(new VehicleInfo
            {
                Id = v.Id.Value,
                Owner = v.Owner.Value,
                Type = v.Def.Id,
                Depot = v.Depot.Value,
                Train = v.Train.Value,
                Condition = (float)cond,
            });
        }
        foreach (var t in w.Trains)
        {
            if (t.Removed)
            {
                continue;
            }
            int load = 0, cap = 0;
            // Load and capacity add freight and passengers together, treating a missing capacity
            // definition as 0; a wagon carrying 20 of 40 plus a coach with 30 of 60 seats gives 50
            // of 100.
            foreach (var vid in t.Vehicles)
            {
                var v = w.Vehicles[vid.Value];
                load += v.Load + v.Pax;
                cap += (v.Def.Capacity ?? 0) + (v.Def.PaxCapacity ?? 0);
            }
            // A depot is reported only while the train stands at a node, taken from that node's
            // Depot field; otherwise DepotId.None is sent.
            var depot = t.AtNode.IsValid ? n.Nodes[t.AtNode.Value].Depot : DepotId.None;
            // Trains without vehicles skip Fleet.Next and use intervention -1 with 0 days, which
            // sends an empty NextIntervention and a NextDueDays of 0.
            var next = t.Vehicles.Count > 0 ? Fleet.Next(w, t) : new NextIntervention(-1, 0);
            list.Trains.Add(new TrainInfo
            {
                Id = t.Id.Value,
                Owner = t.Owner.Value,
                Name = t.Name,
                Line = t.Line.Value,
                State = (byte)t.State,
                Vehicles = t.Vehicles.Select(x => x.Value).ToArray(),
                MaxSpeedKmh = (float)t.MaxSpeedKmh,
                LengthM = (float)t.LengthM,
                Load = load,
                Capacity = cap,
                Depot = depot.Value,
                Condition = (byte)System.Math.Clamp(System.Math.Floor(Fleet.TrainCondition(w, t)), 0d, 100d),
                Maintenance = MaintenanceStatus(t),
                Reserve = t.Reserve,
                Policy = t.Policy is MaintenancePolicy tp ? (byte)tp : (byte)255,
                NextIntervention = next.Intervention >= 0 ? w.Data.Maintenance.Interventions[next.Intervention].Id : "",
                NextDueDays = (int)System.Math.Clamp(System.Math.Floor(next.Days), -9999d, 9999d),
                MaintenanceDepot = t.MaintenanceDepot.Value,
            });
        }
        return list;
    }

    public static TrainMaintenanceStatus MaintenanceStatus(Train t)
    {
        // Checks run in precedence order: Towed beats Workshop, Workshop beats a failure on the
        // line. A broken train being towed therefore reports Towed, and reordering these checks
        // changes what players see.
        if (t.Towed)
        {
            return TrainMaintenanceStatus.Towed;
        }
        if (t.InWorkshop)
        {
            // A workshop stay caused by a failure reports InWorkshop; a workshop stay with no
            // failure is a planned visit and reports Booked.
            return t.Failure != FailureKind.None ? TrainMaintenanceStatus.InWorkshop : TrainMaintenanceStatus.Booked;
        }
        // Outside the workshop, a minor failure keeps the train on the line as MinorFailure, no
        // failure means InService, and every other failure kind reports Stranded.
        return t.Failure switch
        {
            FailureKind.Minor => TrainMaintenanceStatus.MinorFailure,
            FailureKind.None => TrainMaintenanceStatus.InService,
            _ => TrainMaintenanceStatus.Stranded,
        };
    }

    /// <summary>
    /// Builds the full maintenance view of one train: summary status, each vehicle with its
    /// components, and the train's intervention history.
    /// </summary>
    public static MaintenanceCard Card(World w, Train t)
    {
        var mf = w.Data.Maintenance;
        var next = t.Vehicles.Count > 0 ? Fleet.Next(w, t) : new NextIntervention(-1, 0);
        var card = new MaintenanceCard
        {
            Train = t.Id.Value,
            Day = w.Clock.Day,
            Condition = (float)Fleet.TrainCondition(w, t),
            Status = MaintenanceStatus(t),
            Policy = (byte)Fleet.PolicyOf(w, t).Id,
            PolicyOverride = t.Policy is MaintenancePolicy pp ? (byte)pp : (byte)255,
            Reserve = t.Reserve,
            Failure = (byte)t.Failure,
            FailedVehicle = t.FailedVehicle.Value,
            FailedComponent = t.FailedVehicle.IsValid && t.FailedComponent >= 0 ? Fleet.ComponentsOf(w.Data, w.Vehicles[t.FailedVehicle.Value].Def)[t.FailedComponent].Id : "",
            RescueHours = t.RescueTick >= 0 ? (float)((t.RescueTick - w.Clock.Tick) * w.Calendar.TrainSecondsPerTick / 3600d) : -1,
            NextIntervention = next.Intervention >= 0 ? mf.Interventions[next.Intervention].Id : "",
            NextDueDays = (float)next.Days,
            PlannedIntervention = t.PlannedIntervention >= 0 ? mf.Interventions[t.PlannedIntervention].Id : "",
            MaintenanceDepot = t.MaintenanceDepot.Value,
            ServiceKmPerDay = (float)t.ServiceKmPerDay,
            CostThisYear = new Money(t.MaintenanceThisYear),
            CostLastYear = new Money(t.MaintenanceLastYear),
            FailuresThisYear = t.FailuresThisYear,
            FailuresTotal = t.FailuresTotal,
            CoveredBy = t.CoveredBy.Value,
            Covering = t.Covering.Value,
        };
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            var defs = Fleet.ComponentsOf(w.Data, v.Def);
            var vc = new VehicleCard
            {
                Vehicle = v.Id.Value,
                Type = v.Def.Id,
                OdometerKm = (float)v.OdometerKm,
                AgeYears = (float)((w.Clock.Day - v.BoughtDay) / (double)w.Calendar.DaysPerYear),
                AgeFactor = (float)Fleet.AgeFactor(w, v),
            };
            // The loop stops at the shorter of the vehicle's condition array and its component
            // definitions, so only indices present in both are reported.
            for (int i = 0; i < v.Components.Length && i < defs.Count; i++)
            {
                vc.Components.Add(new ComponentCard
                {
                    Component = defs[i].Id,
                    Condition = (float)v.Components[i],
                    WearPerDay = i < v.WearEma.Length ? (float)v.WearEma[i] : 0,
                });
            }
            card.Vehicles.Add(vc);
        }
        foreach (var h in t.History)
        {
            card.History.Add(new MaintenanceRecordInfo
            {
                Day = h.Day,
                Intervention = mf.Interventions[h.Intervention].Id,
                Cost = new Money(h.CostCents),
                Depot = h.Depot.Value,
                Parts = h.Parts,
            });
        }
        return card;
    }

    /// <summary>
    /// Builds a depot's work register: active jobs plus trains booked to it but not yet inside,
    /// along with staffing and parts figures.
    /// </summary>
    public static WorkshopRegister Workshop(World w, Depot d)
    {
        var mf = w.Data.Maintenance;
        // DepotLoads fills arrays indexed by depot Id for every depot at once, which is why they
        // are sized by the depot count and read here with d.Id.Value.
        double[] trainWork = new double[w.Network.Depots.Count];
        int[] reserved = new int[w.Network.Depots.Count];
        FleetMaintenanceSystem.DepotLoads(w, null, trainWork, reserved);
        var reg = new WorkshopRegister
        {
            Depot = d.Id.Value,
            Day = w.Clock.Day,
            Stalls = d.Stalls,
            JobsStaff = d.JobsStaff,
            StaffPresent = (float)d.StaffPresent,
            WorkRate = (float)FleetMaintenanceSystem.WorkRate(w, d),
            SpareParts = d.SpareParts,
            PartsTarget = d.PartsTarget,
            PartsReserved = reserved[d.Id.Value],
        };
        foreach (var j in d.Jobs)
        {
            reg.Jobs.Add(new WorkshopJobInfo
            {
                Train = j.Train.Value,
                Intervention = mf.Interventions[j.Intervention].Id,
                InStall = j.InStall,
                Started = j.Started,
                Progress = (float)j.Progress,
                Days = (float)j.Days,
                Parts = j.Parts,
                QueuedDay = j.QueuedDay,
            });
        }
        // A train counts as booked here only if it is not removed, not already in a workshop,
        // names this depot, and has a planned intervention.
        foreach (var t in w.Trains)
        {
            if (t.Removed || t.InWorkshop || t.MaintenanceDepot != d.Id || t.PlannedIntervention < 0)
            {
                continue;
            }
            var idef = mf.Interventions[t.PlannedIntervention];
            // QueuedDay -1 marks a booking that has no queue entry yet; its days come from the
            // intervention definition and its parts from Fleet.PartsFor.
            reg.Booked.Add(new WorkshopJobInfo { Train = t.Id.Value, Intervention = idef.Id, Days = (float)idef.Days, Parts = Fleet.PartsFor(w, t, idef), QueuedDay = -1 });
        }
        return reg;
    }

    /// <summary>
    /// Turns an employment shortfall reason into the player-facing text; unknown or absent reasons
    /// give an empty string, which Employment then drops from the joined text.
    /// </summary>
    public static string ReasonText(World w, UncoveredReason reason, LineId line, PaxClass cls)
    {
        switch (reason)
        {
            case UncoveredReason.NoStation:
                return "nessuna stazione serve il posto di lavoro";
            case UncoveredReason.NoTownInReach:
                // The travel limit shown depends on the class: the staff limit for staff, the
                // worker limit otherwise, formatted with no decimals.
                return $"nessuna città raggiungibile entro {(cls == PaxClass.Staff ? w.Data.Balance.Employment.StaffMaxMinutes : w.Data.Balance.Employment.WorkerMaxMinutes):F0} min";
            case UncoveredReason.NoFreeWorkers:
                return "le città raggiungibili non hanno lavoratori liberi";
            case UncoveredReason.NoStaffServices:
                return "città senza servizi per il personale";
            case UncoveredReason.LineCapacity:
                // The line's name is used only when the Id is valid and inside the line list;
                // otherwise a generic word stands in its place.
                return "capacità delle carrozze insufficiente sulla " + (line.IsValid && line.Value < w.Lines.Count ? w.Lines[line.Value].Name : "linea");
            default:
                return "";
        }
    }

    /// <summary>
    /// Reports, for one company, the workplaces it has a stake in, with their commuter sources and
    /// any shortfall reasons, followed by the agreements it carries.
    /// </summary>
    public static EmploymentReport Employment(World w, CompanyId company)
    {
        var report = new EmploymentReport { Day = w.Clock.Day };
        var places = new List<IWorkplace>();
        EmploymentSystem.Workplaces(w, places);
        foreach (var p in places)
        {
            // Only depots can be owned here; an industry never counts as own, so it appears only
            // through this company's commutes or stations.
            bool own = p is Depot d && d.Owner == company;
            var sources = new List<EmploymentSource>();
            foreach (var c in w.Commutes)
            {
                if (c.Workplace != p.Ref)
                {
                    continue;
                }
                // For workplaces the company does not own, only commutes it carries are kept.
                if (!own && c.Carrier != company)
                {
                    continue; // another company's private traffic: no business here
                }
                sources.Add(new EmploymentSource
                {
                    Town = c.Town.Value,
                    HomeStation = c.HomeStation.Value,
                    Line = c.Route.Count > 0 ? c.Route[0].Value : -1,
                    Category = (byte)c.Category,
                    Headcount = c.Headcount,
                    Coverage = (float)c.Coverage,
                });
            }
            // Local is true when one of the company's live stations lists this workplace among its
            // industries; for a workplace that is not an industry it is always false.
            bool local = w.Network.Stations.Any(s => s.Owner == company && w.Network.IsAlive(s) && p is Industry i && s.Industries.Contains(i.Id));
            if (!own && sources.Count == 0 && !local)
            {
                continue; // not this company's business: no row to leak
            }
            // Worker and staff reasons are joined with "; ", keeping only non-empty texts, so a
            // workplace with one problem shows a single phrase.
            string reason = string.Join("; ", new[] { ReasonText(w, p.WorkersReason, p.WorkersReasonLine, PaxClass.Worker), ReasonText(w, p.StaffReason, p.StaffReasonLine, PaxClass.Staff) }.Where(x => x.Length > 0));
            report.Rows.Add(new EmploymentRow
            {
                Industry = p.Ref.Index,
                JobsWorkers = p.JobsWorkers,
                JobsStaff = p.JobsStaff,
                WorkersPresent = (float)p.WorkersPresent,
                StaffPresent = (float)p.StaffPresent,
                Reason = reason,
                Sources = sources,
                Kind = (byte)p.Ref.Kind,
                WorkersReason = (byte)p.WorkersReason,
                StaffReason = (byte)p.StaffReason,
                WorkersReasonLine = p.WorkersReasonLine.Value,
                StaffReasonLine = p.StaffReasonLine.Value,
            });
        }
        foreach (var a in w.Agreements)
        {
            // Only agreements this company carries are listed.
            if (a.Carrier != company)
            {
                continue;
            }
            report.Agreements.Add(new AgreementInfo
            {
                Id = a.Id.Value,
                Industry = a.Industry.Value,
                Carrier = a.Carrier.Value,
                SeatsPerDay = a.SeatsPerDay,
                MonthlyFee = a.MonthlyFee,
                State = (byte)a.State,
                ProposedDay = a.ProposedDay,
                StartDay = a.StartDay,
                EndDay = a.EndDay,
                Coverage = (float)a.Coverage,
                ShortDays = a.ShortDays,
            });
        }
        return report;
    }

    /// <summary>
    /// Converts a track edge for the wire, adding a build progress fraction for edges still under
    /// construction.
    /// </summary>
    public static EdgeInfo Edge(World w, TrackEdge e)
    {
        float progress = 1f;
        // Progress stays 1 when the edge has no project index in range or its project is done.
        if (e.Project >= 0 && e.Project < w.Network.Projects.Count)
        {
            var p = w.Network.Projects[e.Project];
            if (!p.Done)
            {
                // Otherwise progress is days worked over total days, clamped to 0–1: 3 of 12 days
                // gives 0.25, and a TotalDays of 0 is treated as 1.
                progress = (float)Math.Clamp(p.ProgressDays / Math.Max(1d, p.TotalDays), 0d, 1d);
            }
        }
        return new EdgeInfo
        {
            Id = e.Id.Value,
            Owner = e.Owner.Value,
            A = e.A.Value,
            B = e.B.Value,
            TrackClass = (byte)e.TrackClass,
            DoubleTrack = e.DoubleTrack,
            Electrified = e.Electrified,
            State = (byte)e.State,
            Condition = (float)e.Condition,
            StructureCondition = (float)e.StructureCondition,
            Progress = progress,
            S = e.S,
            X = e.X,
            Y = e.Y,
            H = e.H,
            Ground = e.Ground,
            Kinds = e.Kinds.Select(k => (byte)k).ToArray(),
            SpeedLimitKmh = e.SpeedLimitKmh,
            Signals = e.Signals.ToArray(),
        };
    }

    /// <summary>
    /// Describes where a moving train's body lies along its route; returns null when it is removed,
    /// has no route, or sits in a depot, and clients get no motion for it.
    /// </summary>
    public static TrainMotion? Motion(World w, Train t)
    {
        if (t.Removed || t.Route.Count == 0 || t.State == TrainState.InDepot)
        {
            return null;
        }
        var network = w.Network;
        // RouteIndex is clamped into the route, and the head's distance into its edge is capped at
        // that edge's length.
        int head = Math.Clamp(t.RouteIndex, 0, t.Route.Count - 1);
        double tailOffset = Math.Min(t.StepPos, network.Edges[t.Route[head].Edge.Value].Length);
        int tail = head;
        // Walks back from the head until the train's length is covered or the route start is
        // reached: with LengthM 200, StepPos 50 and earlier edges of 100 and 80, remaining goes
        // 150, 50, -30, so the tail sits two edges behind the head.
        double remaining = t.LengthM - tailOffset;
        while (remaining > 0 && tail > 0)
        {
            tail--;
            remaining -= network.Edges[t.Route[tail].Edge.Value].Length;
        }
        // The segment range runs from the occupied tail up to the reserved step ahead of the head.
        int last = Math.Clamp(Math.Max(head, t.ReservedStep), head, t.Route.Count - 1);
        var segments = new List<MotionSegment>(last - tail + 1);
        double headDistance = 0;
        for (int i = tail; i <= last; i++)
        {
            var step = t.Route[i];
            double len = network.Edges[step.Edge.Value].Length;
            // Forward steps run from 0 to the edge length and reverse steps from length to 0, so
            // each segment's direction matches travel.
            segments.Add(step.Forward ? new MotionSegment(step.Edge.Value, true, 0, len) : new MotionSegment(step.Edge.Value, false, len, 0));
            if (i < head)
            {
                headDistance += len;
            }
        }
        // HeadDistance is measured from the start of the first segment: in the example above it is
        // 80 + 100 + 50 = 230.
        headDistance += tailOffset;
        // Reported condition is the lowest component over all vehicles, starting from 100 so an
        // empty train reports 100.
        double worstCondition = 100;
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            foreach (double rc in v.Components)
            {
                worstCondition = Math.Min(worstCondition, rc);
            }
        }
        return new TrainMotion
        {
            TrainId = t.Id.Value,
            Tick = w.Clock.Tick,
            State = (byte)t.State,
            Condition = (float)worstCondition,
            Speed = (float)t.Speed,
            LengthM = (float)t.LengthM,
            HeadDistance = headDistance,
            Segments = segments,
        };
    }

    /// <summary>The train head's map position: the point on the head's edge at its clamped step position, or the node it stands at when it has no route.</summary>
    public static Vec2? HeadPoint(World w, Train t)
    {
        if (t.Route.Count == 0)
        {
            return t.AtNode.IsValid ? w.Network.Nodes[t.AtNode.Value].Position : null;
        }
        int ri = Math.Clamp(t.RouteIndex, 0, t.Route.Count - 1);
        var step = t.Route[ri];
        var e = w.Network.Edges[step.Edge.Value];
        double pos = Math.Min(t.StepPos, e.Length);
        // PointAt measures from the edge's own start, so for a reverse step the distance travelled
        // is taken from the far end.
        return e.PointAt(step.Forward ? pos : e.Length - pos);
    }

    public static EventInfo Event(GameEvent e)
    {
        // Company is -1 when the event has no valid company.
        return new EventInfo { Day = e.Day, Kind = (byte)e.Kind, Severity = (byte)e.Severity, Text = e.Text, Company = e.Company.IsValid ? e.Company.Value : -1, Entity = (byte)e.Entity, EntityIndex = e.EntityIndex };
    }

    /// <summary>
    /// Packages the per-day update for one company: clock, that company's finances, all global
    /// prices rounded to Money, the day's events, and the world's last state hash as stored.
    /// </summary>
    public static DailyDigest Digest(World w, Company company, List<EventInfo> events, bool slow, byte speed, float tickMs)
    {
        return new DailyDigest
        {
            Day = w.Clock.Day,
            Tick = w.Clock.Tick,
            Date = w.Clock.Date.ToString(),
            Cash = company.Cash,
            NetWorth = company.NetWorth,
            Rating = company.Rating.ToString(),
            Prices = w.Market.GlobalPrice.Select(p => Money.FromCentsRounded(p)).ToList(),
            Events = events,
            StateHash = w.LastStateHash,
            Slow = slow,
            Speed = speed,
            TickMs = tickMs,
        };
    }

    /// <summary>Content hash of a message body.</summary>
    public static ulong Hash(IWritable record)
    {
        // Writes the record's wire form into a buffer and hashes exactly the bytes written, seeded
        // with 0, so two records with the same serialized body hash equally.
        var sw = new SpanWriter(128);
        record.Write(ref sw);
        return XxHash64.Hash(sw.Written, 0);
    }

    /// <summary>
    /// Lists every non-defunct company's share data and the open takeover bids; the viewer only
    /// decides each bid's Accepted flag.
    /// </summary>
    public static MarketTape Tape(World w, CompanyId viewer)
    {
        var tape = new MarketTape { Day = w.Clock.Day };
        foreach (var c in w.Companies)
        {
            if (c.Defunct)
            {
                continue;
            }
            // Change compares with the last recorded price, falling back to the current one: 110
            // against a last entry of 100 gives 0.10, and with no history it is 0.
            double prev = c.PriceHistory.Count > 0 ? c.PriceHistory[^1] : c.SharePrice;
            tape.Shares.Add(new SharePrice
            {
                Company = c.Id.Value,
                Price = Money.FromCentsRounded(c.SharePrice),
                Change = prev > 0 ? (float)(c.SharePrice / prev - 1) : 0f,
                Listed = c.Listed,
                PriceCents = Math.Round(c.SharePrice, 4),
                Outstanding = c.Shares.Outstanding,
                FreeFloat = Corporate.FreeFloat(w, c),
                FounderShare = (float)c.Shares.FounderFraction,
                ControlledBy = c.ControlledBy.Value,
            });
        }
        foreach (var b in w.Bids)
        {
            // Only open bids are listed.
            if (b.State != BidState.Open)
            {
                continue;
            }
            var target = w.Company(b.Target);
            tape.Bids.Add(new BidInfo
            {
                Bid = b.Id.Value,
                Bidder = b.Bidder.Value,
                Target = b.Target.Value,
                PricePerShare = new Money(b.PricePerShare),
                TargetShare = b.TargetShare,
                ExpiresDay = b.EndDay,
                State = (byte)b.State,
                CommittedShare = target.Shares.Outstanding > 0 ? (double)StockMarketSystem.Committed(w, b) / target.Shares.Outstanding : 0,
                Defenses = b.Defenses,
                Knight = b.Knight.Value,
                Accepted = b.Accepted.Contains(viewer),
            });
        }
        return tape;
    }

    /// <summary>
    /// Copies one archived company year, turning its cent fields into Money values.
    /// </summary>
    static CompanyYearInfo YearInfo(CompanyYear y) => new()
    {
        Year = y.Year,
        NetWorth = new Money(y.NetWorthCents),
        Cash = new Money(y.CashCents),
        Revenue = new Money(y.RevenueCents),
        Profit = new Money(y.ProfitCents),
        Tier = (byte)y.Tier,
        Trains = y.Trains,
        TrackKm = (float)y.TrackKm,
        SharePrice = new Money(y.SharePriceCents),
    };

    /// <summary>
    /// Cronistoria della compagnia del giocatore: anni, traguardi, primati e, a partita finita,
    /// come è finita.
    /// </summary>
    public static Chronicle Chronicle(World w)
    {
        Company c = w.Player;
        var records = new List<RecordInfo>();
        // Records are built only when history exists, so a company with no completed years sends
        // an empty record list.
        if (c.History.Count > 0)
        {
            CompanyYear revenue = c.History.MaxBy(y => y.RevenueCents);
            CompanyYear worth = c.History.MaxBy(y => y.NetWorthCents);
            CompanyYear trains = c.History.MaxBy(y => y.Trains);
            records.Add(new RecordInfo { Title = "Ricavi più alti", Value = new Money(revenue.RevenueCents).ToString(), Year = revenue.Year });
            records.Add(new RecordInfo { Title = "Patrimonio più alto", Value = new Money(worth.NetWorthCents).ToString(), Year = worth.Year });
            records.Add(new RecordInfo { Title = "Flotta più grande", Value = $"{trains.Trains} treni", Year = trains.Year });
        }
        // When the game is not over, the day and winner are -1, the reason is None and the text is
        // empty.
        return new Chronicle
        {
            Company = c.Id.Value,
            GameOverDay = w.GameOver?.Day ?? -1,
            GameOverReason = (byte)(w.GameOver?.Reason ?? GameOverReason.None),
            GameOverText = w.GameOver?.Text ?? "",
            Winner = w.GameOver?.Winner.Value ?? -1,
            Years = c.History.Select(YearInfo).ToList(),
            Milestones = c.Milestones.Select(m => new MilestoneInfo { Day = m.Day, Text = m.Text }).ToList(),
            Records = records,
        };
    }

    public static CompanyCard CompanyCard(World w, Company c)
    {
        // Holdings start with the founder and public market entries, then add one entry per
        // company index holding a positive number of shares, with Holder set to that index.
        var holdings = new List<HoldingInfo>
        {
            new() { Holder = HoldingInfo.Founder, Shares = c.Shares.Founder },
            new() { Holder = HoldingInfo.Market, Shares = c.Shares.Public },
        };
        for (int i = 0; i < c.Shares.ByCompany.Length; i++)
        {
            if (c.Shares.ByCompany[i] > 0)
            {
                holdings.Add(new HoldingInfo { Holder = i, Shares = c.Shares.ByCompany[i] });
            }
        }
        long dividends = 0;
        // Dividends for the year are the sum of every value in the dividend ring.
        foreach (long d in c.DividendRing)
        {
            dividends += d;
        }
        // Only the first open auction in which this company is the seller is reported; without
        // one, the prices are 0 and the bidder and end day -1.
        var auction = w.Auctions.FirstOrDefault(a => a.Seller == c.Id && !a.Closed);
        return new CompanyCard
        {
            Company = c.Id.Value,
            TotalShares = c.Shares.Total,
            Treasury = c.Shares.Treasury,
            Holdings = holdings,
            PriceHistory = c.PriceHistory.ToList(),
            History = c.History.Select(YearInfo).ToList(),
            AnnualProfit = new Money(c.AnnualProfit),
            DividendsYear = new Money(dividends),
            Debt = c.Debt,
            MarketCap = Money.FromCentsRounded(c.MarketCap),
            ControlDays = c.ControlledBy.IsValid ? w.Clock.Day - c.ControlSinceDay : -1,
            AuctionMin = new Money(auction?.MinPriceCents ?? 0),
            AuctionBest = new Money(auction?.BestPriceCents ?? 0),
            AuctionBestBidder = auction != null ? auction.BestBidder.Value : -1,
            AuctionEndDay = auction?.EndDay ?? -1,
        };
    }

    /// <summary>
    /// Derives an industry's maintenance outlook from its condition, budget tier and the balance
    /// settings.
    /// </summary>
    public static IndustryCard IndustryCard(World w, Industry ind)
    {
        var mb = w.Data.Balance.IndustryMaintenance;
        var ib = mb.For(ind.Budget);
        // Daily wear scales the base rate by efficiency (never below 0), the industry's wear
        // intensity and the difficulty multiplier.
        double wear = mb.WearPerDay * Math.Max(0, ind.Efficiency) * ind.Def.WearIntensity * w.Difficulty.WearMultiplier;
        // Recovery is scaled by the no-parts factor while the industry is short of parts.
        double recovery = ib.RecoveryPerDay * (ind.PartsShort ? mb.NoPartsRecoveryFactor : 1.0);
        // Breakdown risk is zero at or above the pivot condition and grows exponentially below it:
        // with pivot 50, condition 40 and scale 10 the daily chance is the base times e.
        double dailyChance = ind.Condition >= mb.BreakdownPivot ? 0 : mb.BreakdownBase * DMath.Exp((mb.BreakdownPivot - ind.Condition) / mb.BreakdownScale);
        // The yearly chance compounds the daily one over the year with the daily chance capped at
        // 1: 0.001 per day over 365 days gives about 0.306.
        double yearChance = 1 - DMath.Pow(1 - Math.Min(1, dailyChance), w.Calendar.DaysPerYear);
        return new IndustryCard
        {
            Industry = ind.Id.Value,
            Margin = (float)ind.Margin,
            ConditionMultiplier = (float)IndustryMath.ConditionMultiplier(ind.Condition, mb),
            WearPerDay = (float)wear,
            RecoveryPerDay = (float)recovery,
            MaintenanceCostPerDay = Money.FromCentsRounded(ind.RevenueEma * ib.CostShareOfRevenue),
            MaintenanceSpentYear = new Money(ind.MaintenanceSpentYear),
            PartsTarget = IndustryMath.PartsTarget(ind, mb),
            PartsPerMonth = IndustryMath.MonthlyPartsUse(ind, mb),
            PartsOrdered = ind.PartsOrdered,
            MachineryRequired = IndustryMath.MachineryRequired(ind, mb),
            UpgradeCost = IndustryMaintenanceSystem.UpgradeCost(ind),
            Valuation = IndustryMath.Valuation(w, ind),
            Cash = ind.Cash,
            BreakdownChancePerYear = (float)yearChance,
            Stops = ind.StopHistory.Select(h => new IndustryStopInfo { Day = h.Day, Days = h.Days, Kind = (byte)h.Kind }).ToList(),
        };
    }
}
