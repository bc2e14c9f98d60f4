/*
 * Models vehicle wear and maintenance: each vehicle holds component conditions from 0 to 100, and
 * these drive failure hazard, age-based wear, comfort and fuel use. For each train, Dues turns the
 * policy-scaled intervals and the per-component wear trend into days remaining. Next uses those
 * days to pick an intervention, and CostOf and Apply then price it and carry it out. All these
 * methods share the Vehicle fields Components, WearEma, AgeFactorOffset and the last-inspection,
 * service and overhaul day and km marks. InitVehicle sizes Components and WearEma to the vehicle's
 * component list, so it must run before the other methods touch a vehicle.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>Fahrzeug-Gesundheit kompakt: Komponenten 0..100, Verschleiß pro Kilometer in KOMPONENT-GRUPPEN
/// (Lok und Wagen mit eigenen Gruppen), Intervall-Fälligkeit von KM-ODER-Tage,
/// Ausfallrisiko als Funktion des Zustands, Zustand beeinflusst Komfort und Treibstoff.</summary>
public static class Fleet
{
    /// <summary>
    /// Ids compared with ComponentDef.Id: Brakes gets special treatment in Dues and inspections,
    /// Body sets comfort, Engine sets fuel use.
    /// </summary>
    public const string Engine = "engine", Brakes = "brakes", Body = "body";

    /// <summary>
    /// Positions in the returned list are assumed to match the vehicle's Components array index by
    /// index.
    /// </summary>
    public static List<ComponentDef> ComponentsOf(GameData d, VehicleDef def) =>
        def.Kind == VehicleKind.Locomotive ? d.Maintenance.Components.Locomotive : d.Maintenance.Components.Car;

    /// <summary>
    /// Linear search that returns the first match, or -1 when the id is absent; callers must check
    /// for -1.
    /// </summary>
    public static int ComponentIndex(List<ComponentDef> comps, string id)
    {
        for (int i = 0; i < comps.Count; i++) if (comps[i].Id == id) return i;
        return -1;
    }

    // ---- Verschleiß & Ausfallrisiko (die Formeln) ----
    public static double DailyWear(double wearPer100Km, double serviceKm, double gradeShare, double fastShare,
                                    double load, double ageFactor, double difficulty, WearParams p)
        => wearPer100Km * serviceKm / 100.0 * (1.0 + p.GradientWeight * gradeShare)
           * (1.0 + p.HighSpeedWeight * fastShare) * (1.0 + p.LoadWeight * load)
           * ageFactor * difficulty;

    /// <summary>Ausfallrate einer Komponente bei Zustand `condition`:
    /// h(x) = H0 · e^{k·(P − x)/S} für x < P; flach h(P)/HealthyDivisor darüber.</summary>
    public static double Hazard(double condition, FailureParams f) =>
        condition < f.Pivot
            ? f.H0 * DMath.Exp(f.Slope * (f.Pivot - condition) / f.Scale)
            : f.H0 / f.HealthyDivisor;

    /// <summary>
    /// Reads wear parameters, today's day and days-per-year from the world.
    /// </summary>
    public static double AgeFactor(World w, Vehicle v) => AgeFactor(w.Data.Maintenance.Wear, v, w.Clock.Day, w.Calendar.DaysPerYear);

    /// <summary>Altersfaktor abzüglich Überhol-Nachlass; der Faktor unterschreitet nie 1.0.</summary>
    public static double AgeFactor(WearParams p, Vehicle v, long today, int daysPerYear)
    {
        double raw = RawAgeFactor(p, v, today, daysPerYear);
        // Example: raw 1.3 with offset 0.5 gives 0.8, which is clamped to 1.0.
        return System.Math.Max(1.0, raw - v.AgeFactorOffset);
    }

    static double RawAgeFactor(WearParams p, Vehicle v, long today, int daysPerYear)
    {
        // Fractional age in years, counted from the purchase day.
        double ageYears = (double)(today - v.BoughtDay) / daysPerYear;
        // Only years past the defined lifetime count, so a vehicle within its life gets factor
        // 1.0.
        double extra = System.Math.Max(0, ageYears - v.Def.LifeYears);
        // Stepwise growth: LifeYears 30, age 34.5, AgeStepYears 2 and AgeStepFactor 0.1 give extra
        // 4.5, floor(2.25) = 2, factor 1.2.
        return 1.0 + p.AgeStepFactor * System.Math.Floor(extra / p.AgeStepYears);
    }

    /// <summary>Zustand eines Zuges aus seinen Fahrzeugen (Minimum — der schwächste bestimmt die Beanspruchbarkeit).</summary>
    public static double TrainCondition(World w, Train t)
    {
        // Starting at 100 means a train with no vehicles reports full condition.
        double cond = 100.0;
        foreach (var vid in t.Vehicles) cond = System.Math.Min(cond, w.Vehicles[vid.Value].Condition);
        return cond;
    }

    /// <summary>Die schwächste Komponente eines Zuges (Fahrzeug, Komponenten-Index, Zustand) — Hazard, Defekt-Auswahl.</summary>
    public static (Vehicle vehicle, int component, double condition) Weakest(World w, Train t)
    {
        // Strict less-than keeps the first component found on ties.
        Vehicle? worst = null; int wi = -1; double wc = double.MaxValue;
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            for (int i = 0; i < v.Components.Length; i++)
                if (v.Components[i] < wc) { wc = v.Components[i]; worst = v; wi = i; }
        }
        // With no vehicles or no components, the vehicle is null, the index is -1 and the
        // condition is 100, so callers must check before using them.
        return (worst!, wi, worst == null ? 100 : wc);
    }

    /// <summary>Fuhrpark-Zustand einer Gesellschaft (Mittel über die laufenden Garnituren — UI-Anzeige).</summary>
    public static double FleetCondition(World w, CompanyId company)
    {
        double sum = 0; int n = 0;
        foreach (var t in w.Trains)
        {
            // Removed trains, trains of other companies and empty trains do not enter the mean.
            if (t.Removed || t.Owner != company || t.Vehicles.Count == 0) continue;
            sum += TrainCondition(w, t); n++;
        }
        // A company with no counted trains shows 100.
        return n == 0 ? 100 : sum / n;
    }

    /// <summary>Wirksame Wartungsstrategie eines Zuges (Annahme 74): Zug-Override vor Linie vor Gesellschafts-Grundhaltung.</summary>
    public static PolicyDef PolicyOf(World w, Train t)
    {
        // The line's policy is used only when the line id is valid and within the line list;
        // otherwise the company default applies.
        var p = t.Policy
                ?? ((t.Line.IsValid && t.Line.Value < w.Lines.Count ? w.Lines[t.Line.Value].Policy : null)
                    ?? w.Companies[t.Owner.Value].MaintenancePolicy);
        return w.Data.Maintenance.Policy(p);
    }

    // ---- Fälligkeiten (KM ODER Tage) ----
    public static FleetDues Dues(World w, Train t)
    {
        var mf = w.Data.Maintenance;
        double f = PolicyOf(w, t).IntervalFactor;
        long today = w.Clock.Day;
        double dpYear = w.Calendar.DaysPerYear;
        // The lower bound keeps division safe; a train with no planned km gets huge km-based
        // margins, so the day limits decide.
        double planS = System.Math.Max(t.ServiceKmPerDay, 1e-6);
        // MaxValue means no constraint has been found yet; it stays so for a train with no
        // vehicles.
        double insp = double.MaxValue, serv = double.MaxValue, over = double.MaxValue, cond = double.MaxValue;
        bool brakesFirst = false;
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            double kmSince = v.OdometerKm - v.LastInspectionKm;
            // Days until the km limit or the day limit, whichever comes first, minimum over all
            // vehicles. Example: InspectionKm 20000, f 1, 15000 km run, 500 km/day gives 10;
            // InspectionDays 90 with 85 elapsed gives 5; the result is 5.
            insp = System.Math.Min(insp, System.Math.Min((mf.Intervals.InspectionKm * f - kmSince) / planS,
                                                         mf.Intervals.InspectionDays * f - (today - v.LastInspectionDay)));
            double kmSinceSvc = v.OdometerKm - v.LastServiceKm;
            serv = System.Math.Min(serv, System.Math.Min((mf.Intervals.ServiceKm * f - kmSinceSvc) / planS,
                                                         mf.Intervals.ServiceDays * f - (today - v.LastServiceDay)));
            // Overhaul is due by elapsed time only.
            over = System.Math.Min(over, mf.Intervals.OverhaulYears * f * dpYear - (today - v.LastOverhaulDay));
            var comps = ComponentsOf(w.Data, v.Def);
            // Bounded by both lengths, so a mismatch between the array and the definition list
            // skips the extra entries.
            for (int i = 0; i < v.Components.Length && i < comps.Count; i++)
            {
                // The rate is used as condition points lost per day.
                double rate = i < v.WearEma.Length ? v.WearEma[i] : 0;
                double x = v.Components[i];
                double tpt; // Tage bis zur Planungsschwelle
                // A component already at or below target counts as overdue by the margin.
                if (x <= mf.Planner.TargetCondition) tpt = -mf.Planner.MarginDays;
                else if (rate <= 1e-9) continue;    // kein Verschleiß: keine Fälligkeit erzwingen
                else tpt = (x - mf.Planner.TargetCondition) / rate - mf.Planner.MarginDays;
                // The brakes flag follows whichever component currently sets the minimum.
                if (tpt < cond) { cond = tpt; brakesFirst = comps[i].Id == Brakes; }
            }
        }
        return new FleetDues(insp, serv, over, cond, brakesFirst);
    }

    public static NextIntervention Next(World w, Train t)
    {
        var mf = w.Data.Maintenance;
        var d = Dues(w, t);
        // Condition dues caused by brakes count toward inspection; all other condition dues count
        // toward service.
        double condEff = System.Math.Min(d.Service, d.ConditionIsBrakes ? double.MaxValue : d.Condition),
               inspEff = System.Math.Min(d.Inspection, d.ConditionIsBrakes ? d.Condition : double.MaxValue);
        int iOver = mf.InterventionIndex("overhaul"), iServ = mf.InterventionIndex("service"), iInsp = mf.InterventionIndex("inspection");
        // Overdue cases take priority in the order overhaul, then service, then inspection,
        // whatever the sizes of the overdue amounts.
        if (d.Overhaul <= 0) return new(iOver, d.Overhaul);
        if (condEff <= 0) return new(iServ, condEff);
        if (inspEff <= 0) return new(iInsp, inspEff);
        // nächste fällige Maßnahme
        if (d.Overhaul <= condEff && d.Overhaul <= inspEff) return new(iOver, d.Overhaul);
        return condEff <= inspEff ? new(iServ, condEff) : new(iInsp, inspEff);
    }

    /// <summary>
    /// A repair uses a flat parts count; other interventions need parts per vehicle.
    /// </summary>
    public static int PartsFor(World w, Train t, InterventionDef def)
        => def.Effect == InterventionEffect.Repair ? def.SpareParts : def.SpareParts * t.Vehicles.Count;

    /// <summary>Kosten einer Maßnahme in CENTS: Preis-Anteil × Strategie-Faktor.</summary>
    public static Money CostOf(World w, Train t, InterventionDef def, PolicyDef policy)
    {
        double raw;
        if (def.Effect == InterventionEffect.Repair)
        {
            var failed = t.FailedVehicle;
            // Repair cost is based only on the failed vehicle's price and is 0 when no vehicle is
            // marked failed.
            raw = failed.IsValid ? (double)w.Vehicles[failed.Value].Def.Price : 0;
        }
        else
        {
            long s = 0;
            // Other interventions are priced on the whole consist; summing in a long keeps large
            // fleets from overflowing int.
            foreach (var vid in t.Vehicles) s += w.Vehicles[vid.Value].Def.Price;
            raw = s;
        }
        // Example: price sum 1,000,000, CostShare 0.05, CostFactor 1.2 gives 60,000 cents.
        return Money.FromCentsRounded(raw * def.CostShare * policy.CostFactor);
    }

    /// <summary>Maßnahme anwenden — Komponenten-Anhebung + Effekte.</summary>
    public static void Apply(World w, Train t, InterventionDef def, PolicyDef policy)
    {
        var mf = w.Data.Maintenance;
        long today = w.Clock.Day;
        double ef = policy.EffectFactor;
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            var comps = ComponentsOf(w.Data, v.Def);
            switch (def.Effect)
            {
                case InterventionEffect.Inspection:
                    // Indexes comps by the Components length, so both must have the same size.
                    for (int i = 0; i < v.Components.Length; i++)
                    {
                        // Brakes move toward a fixed target; other components get a flat,
                        // policy-scaled bonus.
                        if (comps[i].Id == Brakes) Raise(v, i, mf.Inspection.BrakesTo, ef);
                        else Add(v, i, mf.Inspection.OthersPlus * ef);
                    }
                    // Sets the end day of the hazard reduction that an inspection grants.
                    v.HazardReducedUntilDay = today + mf.Inspection.HazardDays;
                    MarkInspection(v, today);
                    break;
                case InterventionEffect.Service:
                    for (int i = 0; i < v.Components.Length; i++) Add(v, i, mf.Service.Plus * ef);
                    // A service also counts as an inspection, so both interval clocks restart.
                    MarkInspection(v, today);
                    MarkService(v, today);
                    break;
                case InterventionEffect.Overhaul:
                    for (int i = 0; i < v.Components.Length; i++) Raise(v, i, 100, ef);
                    // Überhol-Nachlass auf den Jahre-über-Lebensdauer-Anteil (Annahme 82: nie unter die Stufenbasis 1.0)
                    double rawAge = RawAgeFactor(mf.Wear, v, today, w.Calendar.DaysPerYear);
                    // The offset grows per overhaul but never past the raw factor's excess over
                    // 1.0. Example: raw 1.3, reduction 0.2 gives 0.2, then min(0.4, 0.3) = 0.3.
                    v.AgeFactorOffset = System.Math.Min(v.AgeFactorOffset + mf.Overhaul.AgeFactorReduction,
                        System.Math.Max(0.0, rawAge - 1.0));
                    MarkInspection(v, today);
                    MarkService(v, today);
                    v.LastOverhaulDay = today;
                    break;
                case InterventionEffect.Repair:
                    // A repair changes only the recorded failed component of the failed vehicle;
                    // bad indexes are ignored.
                    if (v.Id == t.FailedVehicle && t.FailedComponent >= 0 && t.FailedComponent < v.Components.Length)
                        Raise(v, t.FailedComponent, def.RestoreTo ?? 100, ef);
                    break;
                case InterventionEffect.Replace:
                    for (int i = 0; i < v.Components.Length; i++) v.Components[i] = 100;
                    // Resets the vehicle as if newly bought, including wear history.
                    v.BoughtDay = today; v.OdometerKm = 0; v.AgeFactorOffset = 0; System.Array.Clear(v.WearEma);
                    // Runs after the odometer reset, so the km marks restart at 0.
                    MarkInspection(v, today); MarkService(v, today); v.LastOverhaulDay = today;
                    break;
            }
        }
    }

    static void Raise(Vehicle v, int j, double target, double ef)
    {
        double cur = v.Components[j];
        // Closes the fraction ef of the gap to the target and never lowers the condition. Example:
        // 40 toward 100 with ef 0.8 gives 88.
        if (target > cur) v.Components[j] = System.Math.Min(100, cur + (target - cur) * ef);
    }
    /// <summary>
    /// Capped at 100.
    /// </summary>
    static void Add(Vehicle v, int j, double plus) => v.Components[j] = System.Math.Min(100, v.Components[j] + plus);
    static void MarkInspection(Vehicle v, long today) { v.LastInspectionDay = today; v.LastInspectionKm = v.OdometerKm; }
    static void MarkService(Vehicle v, long today) { v.LastServiceDay = today; v.LastServiceKm = v.OdometerKm; }

    /// <summary>Standard-Initialisierung eines Neufahrzeugs (Komponentenmenge, Stichtage, WearEma).</summary>
    public static void InitVehicle(GameData d, Vehicle v, long today)
    {
        int n = ComponentsOf(d, v.Def).Count;
        // A new vehicle starts with every component at full condition and a zero wear trend.
        v.Components = Enumerable.Repeat(100.0, n).ToArray();
        v.WearEma = new double[n];
        v.LastServiceDay = v.LastOverhaulDay = v.LastInspectionDay = today;
        // Km marks take the current odometer, so intervals count from now.
        v.LastInspectionKm = v.LastServiceKm = v.OdometerKm;
    }

    // ---- Komfort & Treibstoff (Effekte des Zustands) ----
    /// <summary>Komfort einer Klasse aus den Personenwagen ihrer Klasse (Body-Komponente, Staff getrennt von
    /// den übrigen Klassen). Bereichs-Mittel; ohne Wagen der Klasse → voller Komfort.</summary>
    public static double Comfort(World w, Train t, PaxClass cls)
    {
        var eff = w.Data.Maintenance.Effects;
        double sum = 0; int n = 0;
        foreach (var vid in t.Vehicles)
        {
            var v = w.Vehicles[vid.Value];
            // Only coaches count, and staff coaches are kept apart from all passenger classes.
            if (v.Def.Kind != VehicleKind.Coach) continue;
            bool isStaff = v.Def.Class.GetValueOrDefault() == PaxClass.Staff;
            if (isStaff != (cls == PaxClass.Staff)) continue;
            int bi = ComponentIndex(ComponentsOf(w.Data, v.Def), Body);
            if (bi < 0) continue;
            sum += v.Components[bi]; n++;
        }
        double mean = n == 0 ? 100 : sum / n;
        // Linear map of mean body condition: mean 60, min 0.5, max 1.0 gives 0.8.
        return eff.ComfortMin + (eff.ComfortMax - eff.ComfortMin) * mean / 100.0;
    }

    /// <summary>Treibstoff-Faktor einer Lok (Motor-Komponente).</summary>
    public static double FuelFactor(World w, Vehicle v)
    {
        // Vehicles other than locomotives keep factor 1.0, as do locomotives without a usable
        // engine index.
        if (v.Def.Kind != VehicleKind.Locomotive) return 1.0;
        int ei = ComponentIndex(ComponentsOf(w.Data, v.Def), Engine);
        if (ei < 0 || ei >= v.Components.Length) return 1.0;
        // Example: FuelPenalty 0.3 with engine at 50 gives 1.15.
        return 1.0 + w.Data.Maintenance.Effects.FuelPenalty * (1.0 - v.Components[ei] / 100.0);
    }

    /// <summary>Position eines Zuges — am Knoten direkt; auf der Strecke aus der Edge-Geometrie.
    /// Leerer Zug ohne HomeDepot → Vec2.Zero (keine Ausnahme).</summary>
    public static Vec2 Position(World w, Train t)
    {
        var net = w.Network;
        if (t.AtNode.IsValid) return net.Nodes[t.AtNode.Value].Position;
        // With no route or the index past its end, the train is placed at its home depot, or at
        // the zero vector when it has none.
        if (t.Route.Count == 0 || t.RouteIndex >= t.Route.Count)
            return t.HomeDepot.IsValid ? net.Depots[t.HomeDepot.Value].Position : default;
        var st = t.Route[t.RouteIndex];
        var e = net.Edges[st.Edge.Value];
        // StepPos is measured along the travel direction, so a reverse step is converted to a
        // distance from the edge start.
        return e.PointAt(st.Forward ? t.StepPos : e.Length - t.StepPos);
    }
}
