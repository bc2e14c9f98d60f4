/*
 * Saves and restores the maintenance state of an existing World as a binary section, and builds
 * default state for saves that lack it. Write and Read walk the same collections in the same
 * order, so each field must be read back with the matching type at the same position. Read and
 * Migrate only fill fields on companies, lines, vehicles, trains, depots, stations, edges and
 * industries that the World already holds; Read creates objects only for workshop jobs, history
 * records, station depot ids and agreements. Counted sections are checked against the live world
 * through Expect, while depots share the workplace encoding and trains and lines share the
 * nullable policy byte.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation;

namespace RailEnterprise.Core.Persistence;

// Stato della manutenzione. Nell'ordine: politiche di compagnia e di linea, veicoli con condizione ed ispezioni, treni con chilometraggio del giorno, guasti e storico degli interventi, depositi con scorta, officina, squadre, presenze e coda dei lavori, stazioni con l'elenco dei propri depositi, archi con danneggiamento, industrie con l'ultimo motivo di scopertura di ciascun organico, accordi pendolari quale che ne sia lo stato.
public static class MaintenanceSerializer {
    public static void Write(World w, SaveWriter s) {
        // Companies and lines get no count prefix, so Read assumes the world has the same number
        // of each. A company policy is a plain byte, while a line policy may be absent.
        foreach (Company c in w.Companies) s.Write((byte)c.MaintenancePolicy);
        foreach (Line l in w.Lines) WritePolicy(s, l.Policy);
        s.Write(w.Vehicles.Count);
        foreach (Vehicle v in w.Vehicles) {
            // The wear array is read back whole with ReadDoubleArray, so its length is not tied to
            // the component count here.
            s.Write(v.WearEma);
            s.Write(v.LastInspectionDay);
            s.Write(v.LastInspectionKm);
            s.Write(v.LastServiceDay);
            s.Write(v.LastServiceKm);
            s.Write(v.LastOverhaulDay);
            s.Write(v.AgeFactorOffset);
            s.Write(v.HazardReducedUntilDay);
        }

        s.Write(w.Trains.Count);
        foreach (Train t in w.Trains) {
            // I campi derivati dalla composizione escono con la sezione: al caricamento non vengono ricalcolati.
            s.Write(t.DayKm);
            s.Write(t.DayGradeKm);
            s.Write(t.DayFastKm);
            s.Write(t.DayLoadKm);
            s.Write(t.ServiceKmPerDay);
            s.Write(t.CapacityT);
            s.Write(t.SpeedFactor);
            s.Write(t.SpeedCapKmh);
            WritePolicy(s, t.Policy);
            // Ids go out as their raw Value and are rewrapped in their id type on read.
            s.Write(t.MaintenanceDepot.Value);
            s.Write(t.PlannedIntervention);
            s.Write(t.InWorkshop);
            // Enum fields are stored as single bytes, so only values from 0 to 255 survive the
            // round trip.
            s.Write((byte)t.Failure);
            s.Write(t.FailedVehicle.Value);
            s.Write(t.FailedComponent);
            s.Write(t.RescueTick);
            s.Write((byte)t.StateBeforeFailure);
            s.Write(t.Towed);
            s.Write(t.CoveredBy.Value);
            s.Write(t.Covering.Value);
            s.Write(t.AlertLevel);
            s.Write(t.MaintenanceThisYear);
            s.Write(t.MaintenanceLastYear);
            s.Write(t.FailuresThisYear);
            s.Write(t.FailuresTotal);
            // Each record is five fields, in the order the MaintenanceRecord constructor takes
            // them on read.
            s.Write(t.History.Count);
            foreach (MaintenanceRecord m in t.History) {
                s.Write(m.Day);
                s.Write(m.Intervention);
                s.Write(m.CostCents);
                s.Write(m.Depot.Value);
                s.Write(m.Parts);
            }
        }

        s.Write(w.Network.Depots.Count);
        foreach (Depot d in w.Network.Depots) {
            s.Write(d.PartsTarget);
            s.Write(d.Stalls);
            s.Write(d.JobsWorkers);
            s.Write(d.JobsStaff);
            // The workplace block sits between JobsStaff and PartsAlerted, and ReadWorkplace must
            // be called at the same point.
            WriteWorkplace(s, d);
            s.Write(d.PartsAlerted);
            s.Write(d.Jobs.Count);
            foreach (WorkshopJob j in d.Jobs) {
                s.Write(j.Train.Value);
                s.Write(j.Intervention);
                s.Write(j.QueuedDay);
                s.Write(j.Days);
                s.Write(j.Parts);
                s.Write(j.InStall);
                s.Write(j.Started);
                s.Write(j.Progress);
                s.Write(j.CostCents);
            }
        }

        s.Write(w.Network.Stations.Count);
        foreach (Station st in w.Network.Stations) {
            // Each station writes its own count, so a station with no depots costs one zero.
            s.Write(st.Depots.Count);
            foreach (DepotId id in st.Depots) s.Write(id.Value);
        }

        s.Write(w.Network.Edges.Count);
        foreach (TrackEdge e in w.Network.Edges) s.Write(e.DamagedUntilDay);

        s.Write(w.Industries.Count);
        foreach (Industry ind in w.Industries) {
            // Industries write only their reasons and reason lines here, not the full workplace
            // block that depots use.
            s.Write((byte)ind.WorkersReason);
            s.Write((byte)ind.StaffReason);
            s.Write(ind.WorkersReasonLine.Value);
            s.Write(ind.StaffReasonLine.Value);
        }

        // Every agreement is written whatever its state, and Read appends them all rather than
        // matching existing ones.
        s.Write(w.Agreements.Count);
        foreach (CommuteAgreement a in w.Agreements) {
            s.Write(a.Id.Value);
            s.Write(a.Industry.Value);
            s.Write(a.Carrier.Value);
            s.Write(a.SeatsPerDay);
            s.Write(a.MonthlyFee.Cents);
            s.Write(a.ProposedDay);
            s.Write((byte)a.State);
            s.Write(a.StartDay);
            s.Write(a.EndDay);
            s.Write(a.Coverage);
            s.Write(a.ShortDays);
            s.Write(a.ArrivedToday);
        }
    }

    public static void Read(World w, SaveReader r) {
        foreach (Company c in w.Companies) c.MaintenancePolicy = (MaintenancePolicy)r.ReadByte();
        foreach (Line l in w.Lines) l.Policy = ReadPolicy(r);

        // Expect consumes the count written by Write and stops the load before any vehicle field
        // is touched if the numbers differ.
        Expect(r, w.Vehicles.Count, "veicoli");
        foreach (Vehicle v in w.Vehicles) {
            v.WearEma = r.ReadDoubleArray();
            v.LastInspectionDay = r.ReadInt64();
            v.LastInspectionKm = r.ReadDouble();
            v.LastServiceDay = r.ReadInt64();
            v.LastServiceKm = r.ReadDouble();
            v.LastOverhaulDay = r.ReadInt64();
            v.AgeFactorOffset = r.ReadDouble();
            v.HazardReducedUntilDay = r.ReadInt64();
        }

        Expect(r, w.Trains.Count, "treni");
        foreach (Train t in w.Trains) {
            t.DayKm = r.ReadDouble();
            t.DayGradeKm = r.ReadDouble();
            t.DayFastKm = r.ReadDouble();
            t.DayLoadKm = r.ReadDouble();
            t.ServiceKmPerDay = r.ReadDouble();
            t.CapacityT = r.ReadDouble();
            t.SpeedFactor = r.ReadDouble();
            t.SpeedCapKmh = r.ReadDouble();
            t.Policy = ReadPolicy(r);
            t.MaintenanceDepot = new DepotId(r.ReadInt32());
            t.PlannedIntervention = r.ReadInt32();
            t.InWorkshop = r.ReadBool();
            t.Failure = (FailureKind)r.ReadByte();
            t.FailedVehicle = new VehicleId(r.ReadInt32());
            t.FailedComponent = r.ReadInt32();
            t.RescueTick = r.ReadInt64();
            t.StateBeforeFailure = (TrainState)r.ReadByte();
            t.Towed = r.ReadBool();
            t.CoveredBy = new TrainId(r.ReadInt32());
            t.Covering = new TrainId(r.ReadInt32());
            t.AlertLevel = r.ReadInt32();
            t.MaintenanceThisYear = r.ReadInt64();
            t.MaintenanceLastYear = r.ReadInt64();
            t.FailuresThisYear = r.ReadInt32();
            t.FailuresTotal = r.ReadInt32();
            // Records are appended to the existing history, so a train that already had entries
            // would keep them ahead of the loaded ones.
            int hn = r.ReadInt32();
            // C# evaluates constructor arguments left to right, which keeps the reads in the
            // written order Day, Intervention, CostCents, Depot, Parts.
            for (int i = 0; i < hn; i++)
                t.History.Add(new MaintenanceRecord(r.ReadInt64(), r.ReadInt32(), r.ReadInt64(), new DepotId(r.ReadInt32()), r.ReadInt32()));
        }

        Expect(r, w.Network.Depots.Count, "depositi");
        foreach (Depot d in w.Network.Depots) {
            d.PartsTarget = r.ReadInt32();
            d.Stalls = r.ReadInt32();
            d.JobsWorkers = r.ReadInt32();
            d.JobsStaff = r.ReadInt32();
            ReadWorkplace(r, d);
            d.PartsAlerted = r.ReadBool();
            int jn = r.ReadInt32();
            // Object initializer members are assigned in textual order, so the reads follow the
            // written order from Train to CostCents.
            for (int i = 0; i < jn; i++)
                d.Jobs.Add(new WorkshopJob {
                    Train = new TrainId(r.ReadInt32()),
                    Intervention = r.ReadInt32(),
                    QueuedDay = r.ReadInt64(),
                    Days = r.ReadDouble(),
                    Parts = r.ReadInt32(),
                    InStall = r.ReadBool(),
                    Started = r.ReadBool(),
                    Progress = r.ReadDouble(),
                    CostCents = r.ReadInt64(),
                });
        }

        Expect(r, w.Network.Stations.Count, "stazioni");
        foreach (Station st in w.Network.Stations) {
            int dn = r.ReadInt32();
            // Depot ids are added to whatever list the station already holds, with no duplicate
            // check.
            for (int i = 0; i < dn; i++) st.Depots.Add(new DepotId(r.ReadInt32()));
        }

        Expect(r, w.Network.Edges.Count, "archi");
        foreach (TrackEdge e in w.Network.Edges) e.DamagedUntilDay = r.ReadInt64();

        Expect(r, w.Industries.Count, "industrie");
        foreach (Industry ind in w.Industries) {
            ind.WorkersReason = (UncoveredReason)r.ReadByte();
            ind.StaffReason = (UncoveredReason)r.ReadByte();
            ind.WorkersReasonLine = new LineId(r.ReadInt32());
            ind.StaffReasonLine = new LineId(r.ReadInt32());
        }

        // There is no Expect here: the count comes from the stream alone, because agreements are
        // created by the load instead of being matched to existing ones.
        int agreements = r.ReadInt32();
        for (int i = 0; i < agreements; i++) {
            var a = new CommuteAgreement {
                Id = new AgreementId(r.ReadInt32()),
                Industry = new IndustryId(r.ReadInt32()),
                Carrier = new CompanyId(r.ReadInt32()),
                SeatsPerDay = r.ReadInt32(),
                MonthlyFee = new Money(r.ReadInt64()),
                ProposedDay = r.ReadInt64(),
            };
            // These reads continue the same sequence after the initializer, from State through
            // ArrivedToday.
            a.State = (AgreementState)r.ReadByte();
            a.StartDay = r.ReadInt64();
            a.EndDay = r.ReadInt64();
            a.Coverage = r.ReadDouble();
            a.ShortDays = r.ReadInt32();
            a.ArrivedToday = r.ReadInt32();
            w.Agreements.Add(a);
        }
    }

    // Per i salvataggi privi di questa sezione: usura azzerata, ultimi interventi fissati al giorno d'acquisto, treni ricalcolati, depositi inizializzati con la scorta obiettivo e stazioni collegate ai depositi dello stesso proprietario entro il raggio di bacino.
    public static void Migrate(World w) {
        // Only TargetSpareParts is taken from these parameters.
        DepotParams dp = w.Data.Maintenance.Depots;
        foreach (Vehicle v in w.Vehicles) {
            // A new array starts at zero, giving one wear value per component.
            v.WearEma = new double[v.Components.Length];
            // A vehicle bought on day 120 gets inspection, service and overhaul all on day 120,
            // with both km counters at 0.
            v.LastServiceDay = v.LastOverhaulDay = v.LastInspectionDay = v.BoughtDay;
            v.LastInspectionKm = v.LastServiceKm = 0;
        }

        foreach (Train t in w.Trains) {
            // Removed trains and trains without vehicles are skipped, so their derived fields keep
            // their current values.
            if (!t.Removed && t.Vehicles.Count > 0) RailCommandHandlers.RecomputeTrain(w, t);
        }

        foreach (Depot d in w.Network.Depots) {
            // InitDepot sets the depot up before the target is overwritten.
            RailCommandHandlers.InitDepot(w.Data, d);
            d.PartsTarget = dp.TargetSpareParts;
            // The spare parts present in each depot after InitDepot are added to the imported
            // total for the spare parts good.
            w.Goods.Imported[w.Data.SparePartsGood] += d.SpareParts;
        }

        // The catchment radius is scaled by 1000 before being compared with Vec2.Distance, so 1.5
        // becomes 1500.
        double reach = w.Data.Construction.Stations.CatchmentKm * 1000.0;
        foreach (Station st in w.Network.Stations) {
            // A depot is linked only if the station is alive and the depot is alive, has the same
            // owner and lies within reach. Running this twice would add the same ids again.
            if (!w.Network.IsAlive(st)) continue;
            foreach (Depot d in w.Network.Depots)
                if (d.Owner == st.Owner && w.Network.IsAlive(d) && Vec2.Distance(d.Position, st.Position) <= reach) st.Depots.Add(d.Id);
        }
    }

    // Organico a contratto, poi le presenze in virgola mobile ed i motivi di scopertura con la linea relativa.
    static void WriteWorkplace(SaveWriter s, IWorkplace p) {
        // The field order here must match ReadWorkplace exactly: two int counts, two double
        // presences, two reason bytes, then two line ids.
        s.Write(p.ContractedWorkers);
        s.Write(p.ContractedStaff);
        s.Write(p.WorkersPresent);
        s.Write(p.StaffPresent);
        s.Write((byte)p.WorkersReason);
        s.Write((byte)p.StaffReason);
        s.Write(p.WorkersReasonLine.Value);
        s.Write(p.StaffReasonLine.Value);
    }

    static void ReadWorkplace(SaveReader r, IWorkplace p) {
        p.ContractedWorkers = r.ReadInt32();
        p.ContractedStaff = r.ReadInt32();
        p.WorkersPresent = r.ReadDouble();
        p.StaffPresent = r.ReadDouble();
        p.WorkersReason = (UncoveredReason)r.ReadByte();
        p.StaffReason = (UncoveredReason)r.ReadByte();
        p.WorkersReasonLine = new LineId(r.ReadInt32());
        p.StaffReasonLine = new LineId(r.ReadInt32());
    }

    // Un byte per la policy, 255 per la sua assenza.
    static void WritePolicy(SaveWriter s, MaintenancePolicy? p) => s.Write((byte)((int?)p ?? 255));
    static MaintenancePolicy? ReadPolicy(SaveReader r) {
        byte b = r.ReadByte();
        return b == 255 ? null : (MaintenancePolicy)b;
    }

    /// <summary>
    /// With 12 vehicles saved and 11 in the world, the load fails with an InvalidDataException that
    /// reports both numbers.
    /// </summary>
    static void Expect(SaveReader r, int expected, string what) {
        int n = r.ReadInt32();
        if (n != expected)
            throw new InvalidDataException($"Salvataggio incoerente: {n} {what} nella sezione di manutenzione, {expected} attesi");
    }
}
