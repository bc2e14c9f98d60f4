/*
 * Runs once per game day: it hands free crew slots to each company's unfinished projects, moves
 * every crewed project on by one day, and completes the ones that reach their total. It then
 * applies daily wear to the lines. The queue runs before wear, so a line finished or renewed today
 * is already Active and back at full condition when wear is charged. Wear turns each edge's
 * traffic tonnage into lost condition, and maintenance is either paid or, for a bankrupt owner,
 * replaced by extra drift. Bridges and tunnels also get inspections and age. ConditionFactor turns
 * both condition values into a speed multiplier.
 */
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Coda dei lavori (crew non modellati: numero per livello tecnologico e tutti impegnati),
/// avanzamento giornaliero e consegna. Usura giornaliera delle linee e manutenzione.
/// </summary>
public sealed class ConstructionSystem : ISimSystem
{
    public string Name => "Construction";

    public void Step(WorldContext ctx)
    {
        // Returning on non-new-day ticks means each project gains exactly one ProgressDays per
        // day, whatever the tick length.
        if (!ctx.IsNewDay) return; // il lavoro lento è giornaliero, il traffico orario
        var w = ctx.World;
        Projects(ctx, w);
        Wear(ctx, w);
    }

    /// <summary>Crew disponibili della società (per livello tecnologico).</summary>
    public static int Crews(World w, RailEnterprise.Core.Economy.Company c)
    {
        var by = w.Data.Construction.Crews.CrewsByTier;
        // The tier is clamped into 1..Length before the 0-based lookup. With three entries, tier 0
        // reads index 0 and tier 5 reads index 2.
        return by[Math.Clamp(c.Tier, 1, by.Length) - 1];
    }

    private static void Projects(WorldContext ctx, World w)
    {
        var net = w.Network;

        // assegna i crew liberi - ognuno per la SUA società, che così non compete
        // con altre per i propri cantieri
        foreach (var c in w.Companies)
        {
            var crews = Crews(w, c);
            // This counts the slots already held by this company's unfinished projects, so only
            // the remaining capacity is handed out below.
            var busy = 0;
            foreach (var p in net.Projects)
                if (!p.Done && p.Owner == c.Id && p.Crew >= 0)
                    busy++;

            // Slots go to waiting projects in list order. Once busy reaches the crew count, later
            // projects wait for a future day. With zero crews nothing is ever assigned.
            foreach (var p in net.Projects)
            {
                if (p.Done || p.Owner != c.Id || p.Crew >= 0) continue;
                if (busy >= crews) break;
                p.Crew = FreeCrew(net, c.Id, crews);
                p.StartedDay = ctx.Day;
                busy++;
            }
        }

        // ogni cantiere avanza con il suo crew
        foreach (var p in net.Projects)
        {
            if (p.Done || p.Crew < 0) continue;
            p.ProgressDays += 1.0;
            // The 1e-9 tolerance keeps a whole TotalDays from being missed through floating error.
            // A 30-day project completes on its 30th daily increment.
            if (p.ProgressDays + 1e-9 >= p.TotalDays)
                Complete(ctx, w, p);
        }
    }

    /// <summary>Scenario/test: porta tutti i cantieri al termine.</summary>
    public static void CompleteAllNow(World w)
    {
        foreach (var p in w.Network.Projects)
            if (!p.Done)
            {
                // Setting progress to the total makes the completion event report TotalDays as the
                // duration.
                p.ProgressDays = p.TotalDays;
                Complete(w.Context, w, p);
            }
    }

    private static int FreeCrew(
        RailEnterprise.Core.Rail.RailNetwork net,
        RailEnterprise.Core.Common.CompanyId company,
        int crews
    )
    {
        // Returns the lowest slot index not held by an unfinished project of the same company. If
        // every slot 0..crews-1 is taken, it falls back to the last slot.
        for (var i = 0; i < crews; i++)
        {
            var used = false;
            foreach (var p in net.Projects)
            {
                if (p.Done || p.Owner != company || p.Crew != i) continue;
                used = true;
                break;
            }
            if (!used) return i;
        }
        return crews - 1;
    }

    private static void Complete(WorldContext ctx, World w, ConstructionProject p)
    {
        var net = w.Network;
        p.Done = true;
        // A crew of -1 frees the slot, so the next day's assignment pass can reuse it.
        p.Crew = -1;
        foreach (var id in p.Edges)
        {
            var e = net.Edges[id.Value];
            // Demolished edges keep their state and project link. They are only skipped here.
            if (e.State == EdgeState.Demolished)
                continue;
            e.Project = -1;
            switch (p.Kind)
            {
                case ProjectKind.NewTrack:
                    e.BuiltDay = ctx.Day;
                    e.LastRenewalDay = ctx.Day;
                    e.LastInspectionDay = ctx.Day;
                    break;
                case ProjectKind.Renewal:
                    e.Condition = 100;
                    e.StructureCondition = 100;
                    e.LastRenewalDay = ctx.Day;
                    e.LastInspectionDay = ctx.Day; // il rinnovo comprende l'ispezione
                    break;
                case ProjectKind.Upgrade:
                    ApplyUpgrade(w, e, p);
                    break;
            }
            e.State = EdgeState.Active;
            e.ResetBlocks();
        }
        // Touch is called once, after all edges of the project have changed state.
        net.Touch();

        var msg =
            p.Kind == ProjectKind.NewTrack
                ? "Binario completato"
                : p.Kind == ProjectKind.Renewal
                    ? "Rinnovo completato"
                    : "Ammodernamento completato";
        // The length sums every edge of the project, in metres converted to km, including any
        // skipped as demolished.
        var km = p.Edges.Sum(id => net.Edges[id.Value].Length) / 1000.0;
        ctx.World.Events.Add(new GameEvent(ctx.Day, EventKind.Construction, EventSeverity.Info, $"{msg}: {km:F1} km in {p.ProgressDays:F0} giorni",
                EntityKind.Track, -1, p.Owner));
    }

    private static void ApplyUpgrade(World w, TrackEdge e, ConstructionProject p)
    {
        var trackClasses = w.Data.Eras.TrackClasses;
        double from = trackClasses[e.TrackClass].SpeedKmh, to = trackClasses[p.UpgradeClass].SpeedKmh;
        for (var i = 0; i < e.SpeedLimitKmh.Length; i++)
            // i limiti locali più bassi restano; gli altri salgono al nuovo massimo
            e.SpeedLimitKmh[i] = e.SpeedLimitKmh[i] < from - 1e-9 ? Math.Min(to, e.SpeedLimitKmh[i]) : to;
        e.TrackClass = p.UpgradeClass;
        e.DoubleTrack = p.UpgradeDouble;
        e.Electrified = p.UpgradeElectrified;
        e.Condition = 100;
    }

    /// <summary>
    /// Usura giornaliera da traffico e manutenzione delle linee; ispezione e
    /// invecchiamento di ponti e gallerie (§3.12).
    /// </summary>
    private static void Wear(WorldContext ctx, World w)
    {
        var tw = w.Data.Construction.TrackWear;
        var pm = w.Data.Construction.Structures;
        int dpy = w.Calendar.DaysPerYear;

        foreach (var e in w.Network.Edges)
        {
            // Edges still being built or already demolished throw away today's tonnage without
            // wearing or costing anything.
            if (e.State is EdgeState.UnderConstruction or EdgeState.Demolished)
            {
                e.WearToday = 0;
                continue;
            }
            var company = w.Companies[e.Owner.Value];
            double before = e.Condition;

            // With K 1000, 5000 tonnes today and a multiplier of 1, the line loses 5 points. The
            // condition is clamped at 0 below.
            double drift = e.WearToday / tw.K * w.Difficulty.WearMultiplier;
            e.TonnesThisYear += e.WearToday; // K tonnellate erodono un punto
            e.WearToday = 0;
            // manutenzione non coperta: la linea peggiora; a bilancio sano si paga
            if (company.Bankrupt)
                drift += tw.MaintenanceDriftPerDay;
            else
            {
                // Length is in metres. The daily cost is per km, and double track pays twice.
                var cost = Money.FromCentsRounded((e.Length / 1000.0) * tw.MaintenanceCostPerKmPerDay * (e.DoubleTrack ? 2 : 1));
                w.Money.Transfer(Account.Of(company.Id), Account.External, cost, LedgerEntry.TrackMaintenance);
            }
            e.Condition = Math.Max(0, e.Condition - drift);

            // The warning fires only on the day the condition crosses below 60, not every day it
            // stays under.
            if (before >= 60 && e.Condition < 60)
                w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Warning,
                        $"Binario {e.Id.Value}: condizione sotto 60, velocità ridotta al {tw.LimitBelow60 * 100:F0}%",
                        EntityKind.Track, e.Id.Value, company.Id));

            // Ponti e gallerie a parte: vecchi o in bilancio inadeguato si chiudono o
            // si rallentano (§3.12)
            double special = e.LengthOf(WorkKind.Bridge) + e.LengthOf(WorkKind.Tunnel);
            if (special <= 0)
                continue;

            // An inspection charges a share of the build cost, scaled by the bridge-plus-tunnel
            // fraction of the length. Max(1, Length) avoids dividing by zero. Bankrupt owners skip
            // the inspection.
            if (ctx.Day - e.LastInspectionDay >= pm.InspectionIntervalDays && !company.Bankrupt)
            {
                var part = special / Math.Max(1, e.Length);
                var cost = Money.FromCentsRounded(e.BuildCostCents * part * pm.InspectionCostShare);
                w.Money.Transfer(Account.Of(company.Id), Account.External, cost, LedgerEntry.TrackMaintenance);
                e.LastInspectionDay = ctx.Day;
            }
            double yearsSinceRenewal = (double)(ctx.Day - e.LastRenewalDay) / dpy;

            double sBefore = e.StructureCondition;
            // The strict > means a line inspected on schedule never takes this penalty. Only an
            // overdue inspection, such as one skipped under bankruptcy, does.
            if (ctx.Day - e.LastInspectionDay > pm.InspectionIntervalDays)
                e.StructureCondition -= pm.MissedInspectionWearPerDay;
            // Past RenewalYears, aging takes 100/(AgingYearsToZero·dpy) per day, so a structure at
            // 100 reaches 0 in AgingYearsToZero years.
            if (yearsSinceRenewal > pm.RenewalYears)
                e.StructureCondition -= 100.0 / (pm.AgingYearsToZero * dpy);
            e.StructureCondition = Math.Max(0, e.StructureCondition);

            // Like the 60 warning, this critical event fires only when the structure condition
            // crosses CloseBelow.
            if (sBefore >= pm.CloseBelow && e.StructureCondition < pm.CloseBelow)
                w.Events.Add(new GameEvent(ctx.Day, EventKind.Maintenance, EventSeverity.Critical,
                        $"Binario {e.Id.Value}: ponti e gallerie da rinnovare, velocità minima",
                        EntityKind.Track, e.Id.Value, company.Id));
        }
    }

    /// <summary>
    /// Fattore velocità da stato e struttura. Soglie: §3.12; ammodernamento e rinnovo
    /// ripristinano a piena capacità. Multiplicativo col resto della cap.
    /// </summary>
    public static double ConditionFactor(World w, TrackEdge e)
    {
        var tw = w.Data.Construction.TrackWear;
        var st = w.Data.Construction.Structures;
        // Track condition picks one factor: below 30, below 60, or full speed. The structure
        // checks can only lower it further through Min. For example, Condition 45 with sound
        // structures gives LimitBelow60.
        double f = e.Condition < 30 ? tw.LimitBelow30
            : e.Condition < 60 ? tw.LimitBelow60
            : 1.0;
        if (e.StructureCondition < st.SpeedLimitBelow)
            f = Math.Min(f, st.SpeedLimitFactor);
        if (e.StructureCondition < st.CloseBelow)
            f = Math.Min(f, st.ClosedSpeedFactor);
        return f;
    }
}
