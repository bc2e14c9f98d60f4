/*
 * Plans a railway track from a polyline and returns a TrackPlan that carries issues instead of
 * throwing. Plan validates the class, era, length, map bounds and curve radius, then samples the
 * terrain into parallel per-sample arrays. From those arrays it builds lower and upper height
 * bounds, turns them into gradient envelopes and fits a smoothed profile between the envelopes. It
 * then labels each sample with a work kind. BuildWorks groups equal kinds into works with cost and
 * days and adds land cost. Finish fills the per-sample profile and speeds, and adds traction
 * warnings. The first three error exits skip Finish and leave Samples empty.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Map;

namespace RailEnterprise.Core.Rail;

// Progettazione del tracciato: geometria, profilo altimetrico entro i vincoli di quota e di
// pendenza, lavori per tratti omogenei, costi e tempi.
public static class TrackPlanner
{
    public static TrackPlan Plan(TrackPlanContext ctx, TrackPlanRequest req)
    {
        var construction = ctx.Data.Construction;
        var eras = ctx.Data.Eras;
        var terrain = ctx.Sampler.Terrain;

        var trackClass = eras.TrackClasses.FirstOrDefault(t => t.Id == req.TrackClass);
        var speedClass = construction.SpeedClasses.FirstOrDefault(s => s.TrackClass == req.TrackClass);
        // The 200 m fallback only lets the geometry be built; a missing speed class is reported as
        // an error two steps later.
        var minRadius = speedClass?.MinRadiusM ?? 200;

        // The geometry is built before any check so that every returned plan, including the early
        // failures, carries it.
        var geo = TrackGeometry.FromPolyline(req.Polyline, minRadius);
        var plan = new TrackPlan { Request = req, Geometry = geo };

        // This return also protects BuildWorks, whose First lookup on the speed class would throw
        // if no class matched.
        if (trackClass is null || speedClass is null)
        {
            plan.Errors.Add(new PlanIssue(PlanIssueCode.UnknownTrackClass,
                $"Classe di binario sconosciuta: {req.TrackClass}", 0));
            return plan;
        }
        plan.ClassSpeedKmh = trackClass.SpeedKmh;

        // Availability errors do not return. Planning goes on, so the profile and costs are still
        // produced alongside the error.
        if (trackClass.From > ctx.Year)
            plan.Errors.Add(new PlanIssue(PlanIssueCode.ClassNotAvailable,
                $"{trackClass.NameIt} disponibile dal {trackClass.From}", 0));
        if (req.Electrified && eras.ElectrificationFrom > ctx.Year)
            plan.Errors.Add(new PlanIssue(PlanIssueCode.ElectrificationNotAvailable,
                $"Elettrificazione disponibile dal {eras.ElectrificationFrom}", 0));

        double spacing = construction.Profile.SampleSpacingM;
        // The track must be at least two sample spacings long; with a 50 m spacing, the minimum is
        // 100 m.
        if (geo.Length < spacing * 2)
        {
            plan.Errors.Add(new PlanIssue(PlanIssueCode.TooShort,
                $"Binario troppo corto (minimo {spacing * 2:F0} m)", 0));
            return plan;
        }

        // Only the polyline vertices are tested, and a vertex lying exactly on the map edge is
        // accepted.
        foreach (var v in req.Polyline)
            if (v.X < 0 || v.Y < 0 || v.X > terrain.WidthM || v.Y > terrain.HeightM)
            {
                plan.Errors.Add(new PlanIssue(PlanIssueCode.OutOfMap, "Il tracciato esce dalla mappa", 0));
                return plan;
            }

        // The 1e-6 tolerance keeps a radius equal to the minimum from being flagged through
        // rounding. The planning continues after this error.
        if (geo.MinRadius < minRadius - 1e-6)
        {
            var at = AtOfMinRadius(geo);
            plan.Errors.Add(new PlanIssue(PlanIssueCode.RadiusTooSmall,
                $"Curva di raggio {geo.MinRadius:F0} m: la classe {trackClass.SpeedKmh:F0} km/h richiede almeno {minRadius:F0} m",
                at));
        }

        // Pendenza massima: la più alta fra le trazioni disponibili nell'anno (quelle elettriche
        // solo se la linea è elettrificata).
        double gradientLimit = 0;
        // If no traction is available, the limit stays 0 and only a flat profile fits. For
        // example, a 2% non-electric limit and a 3.5% electric one give 2% on a line that is not
        // electrified.
        foreach (var tr in eras.Tractions)
            if (tr.From <= ctx.Year && (!tr.NeedsElectrification || req.Electrified))
                gradientLimit = Math.Max(gradientLimit,
                    construction.MaxGradientByTraction.For(tr.Id));
        plan.GradientLimit = gradientLimit;

        var samples = geo.Sample(spacing);
        int n = samples.Count;
        var terrainH = new double[n];
        var cell = new CellType[n];
        var water = new bool[n];
        var navigable = new bool[n];
        var riverClass = new int[n];
        var bridgePoint = new bool[n];
        var fixedAbove = new double[n];
        // Negative infinity means no overpass requirement, so the Math.Max into lo leaves lo
        // unchanged where there is no crossing.
        Array.Fill(fixedAbove, double.NegativeInfinity);

        for (int i = 0; i < n; i++)
        {
            var p = samples[i].Point;
            terrainH[i] = ctx.Sampler.HeightAt(p);
            var (c, r) = terrain.CellAt(p);
            cell[i] = terrain.TypeAt(c, r);
            water[i] = cell[i] is CellType.Water or CellType.Sea;
            if (water[i])
            {
                int w = terrain.RiverWidth[terrain.Index(c, r)];
                // Sea gets class 0, so BuildWorks measures it as a contiguous water run instead of
                // using a river-width table entry.
                riverClass[i] = cell[i] == CellType.Sea ? 0 : w;
                // Sea, water cells with zero width and rivers at least NavigableMinWidthCells wide
                // take the larger navigable clearance.
                navigable[i] = cell[i] == CellType.Sea || w == 0 || w >= construction.Profile.NavigableMinWidthCells;
                // Sull'acqua vale la quota della cella, se più bassa di quella interpolata.
                terrainH[i] = Math.Min(terrainH[i], terrain.CellHeightM(c, r));
            }
            // Marsh needs a bridge but adds no water clearance, because lo is only raised for
            // water.
            bridgePoint[i] = water[i] || cell[i] == CellType.Marsh;
            // && binds tighter than ||, so each cell type is paired with its own rule.
            if (cell[i] == CellType.Town && construction.Rules.ForbidTownFootprint
                || cell[i] == CellType.Industry && construction.Rules.ForbidIndustryFootprint)
            {
                plan.Errors.Add(new PlanIssue(PlanIssueCode.ForbiddenArea,
                    cell[i] == CellType.Town
                        ? "Il tracciato attraversa l'abitato di una città"
                        : "Il tracciato attraversa un'industria",
                    samples[i].S));
                // With terrainH passed as both the terrain and the profile and no kinds given,
                // Finish records a flat Natural profile that follows the ground.
                return Finish(plan, ctx, samples, terrainH, terrainH, cell);
            }

            // Piazzali di stazione, escluse le estremità del tracciato.
            if (ctx.Obstacles is { } obs && i > 0 && i < n - 1 &&
                obs.IsStationArea(p, req.Company, out bool foreign))
            {
                plan.Errors.Add(new PlanIssue(PlanIssueCode.ForbiddenArea,
                    foreign
                        ? "Il tracciato attraversa una stazione di un'altra compagnia"
                        : "Il tracciato attraversa una stazione: collegalo all'estremità",
                    samples[i].S));
                return Finish(plan, ctx, samples, terrainH, terrainH, cell);
            }
        }

        // Attraversamenti di binari esistenti: quelli altrui si superano in cavalcavia, quelli
        // propri a raso solo alle estremità.
        if (ctx.Obstacles is { } obstacles)
        {
            var hits = new List<TrackCrossing>();
            for (int i = 0; i < n - 1; i++)
            {
                hits.Clear();
                obstacles.FindCrossings(samples[i].Point, samples[i + 1].Point, req.Company, hits);
                foreach (var cr in hits)
                {
                    // Each crossing is charged to the nearer sample of its segment: T = 0.3
                    // between samples 4 and 5 lands on sample 4.
                    int sample = cr.T < 0.5 ? i : i + 1;
                    if (!cr.Foreign)
                    {
                        // A crossing of an own track on an endpoint sample is accepted silently as
                        // a connection. An interior one is an error, but the scan continues.
                        if (sample > 0 && sample < n - 1)
                            plan.Errors.Add(new PlanIssue(PlanIssueCode.CrossesOwnTrack,
                                "Incrocio a raso con un proprio binario: termina il tracciato sul binario esistente",
                                samples[sample].S));
                        continue;
                    }
                    // A foreign crossing forces a bridge and raises the minimum height to the
                    // other track plus the clearance. Max keeps the highest requirement when
                    // several crossings share a sample.
                    bridgePoint[sample] = true;
                    fixedAbove[sample] = Math.Max(fixedAbove[sample],
                        cr.OtherHeightM + construction.Rules.OverpassClearanceM);
                }
            }
        }

        // Ponti disattivati: si segnala il primo punto che ne richiede uno.
        if (!req.AllowBridges)
        {
            // Only the first sample needing a bridge is reported, and planning stops there.
            for (int i = 0; i < n; i++)
                if (bridgePoint[i])
                {
                    string why = water[i] ? "Serve un ponte per attraversare l'acqua"
                        : cell[i] == CellType.Marsh ? "Serve un viadotto sulla palude" : "Serve un cavalcavia";
                    plan.Errors.Add(new PlanIssue(PlanIssueCode.BridgeNeeded, why, samples[i].S));
                    return Finish(plan, ctx, samples, terrainH, terrainH, cell);
                }
        }

        // delta[i] is the distance along the track from sample i to sample i + 1. It is the Δs
        // used by every envelope.
        var delta = new double[n - 1];
        for (int i = 0; i < n - 1; i++) delta[i] = samples[i + 1].S - samples[i].S;

        // A range of 10 m clamps a requested offset of 15 m to 10 m and one of -15 m to -10 m.
        double embankment = Math.Clamp(req.HeightOffsetM,
            -construction.Profile.HeightOffsetRangeM, construction.Profile.HeightOffsetRangeM);

        // Endpoints without a requested height sit on the terrain, so the fixed start and end
        // heights are always defined.
        double startH = req.StartHeightM ?? terrainH[0];
        double endH = req.EndHeightM ?? terrainH[n - 1];

        // Vincoli di quota: estremità fisse, minimo sopra l'acqua e sui cavalcavia, limiti di scavo
        // e di rilevato quando gallerie o ponti sono disattivati.
        var aim = new double[n];
        var lo = new double[n];
        var hi = new double[n];
        for (int i = 0; i < n; i++)
        {
            // Unconstrained samples get infinite bounds. The infinities are what RequiredGradient
            // skips when it looks for real constraints.
            aim[i] = terrainH[i] + embankment;
            lo[i] = double.NegativeInfinity;
            hi[i] = double.PositiveInfinity;
            if (water[i])
                lo[i] = terrainH[i] + (navigable[i]
                    ? construction.Profile.NavigableClearanceM
                    : construction.Profile.RiverClearanceM);
            lo[i] = Math.Max(lo[i], fixedAbove[i]);
            // Without tunnels, the track may not sink deeper than the maximum cutting. Without
            // bridges, it may not rise higher than the maximum embankment. Water samples are left
            // out of both rules.
            if (!req.AllowTunnels && !water[i])
                lo[i] = Math.Max(lo[i], terrainH[i] - construction.Profile.CuttingMaxM);
            if (!req.AllowBridges && !water[i])
                hi[i] = Math.Min(hi[i], terrainH[i] + construction.Profile.EmbankmentMaxM);
        }
        // The endpoints are pinned exactly, and this overrides any water or overpass bound
        // computed for them just above.
        aim[0] = lo[0] = hi[0] = startH;
        aim[n - 1] = lo[n - 1] = hi[n - 1] = endH;

        // Inviluppi di pendenza: dove quello inferiore supera quello superiore non esiste un
        // profilo ammissibile; l'errore indica il punto e la pendenza che servirebbe.
        var downward = MaxEnvelope(lo, delta, gradientLimit);
        var upward = MinEnvelope(hi, delta, gradientLimit);
        for (int i = 0; i < n; i++)
            if (downward[i] > upward[i] + 1e-6)
            {
                double need = RequiredGradient(lo, hi, delta, i);
                string fix = !req.AllowTunnels ? "servirebbe una galleria o un altro tracciato"
                    : "abbassa o alza il tracciato o cambia percorso";
                // If the needed gradient exceeds the limit, the message gives the needed value.
                // Otherwise the pinned heights themselves cannot be joined within the limit.
                string why = need > gradientLimit + 1e-9
                    ? $"Pendenza necessaria {need * 100:F1}% oltre il massimo {gradientLimit * 100:F1}%: {fix}"
                    : $"I vincoli di quota (ponti, attraversamenti, estremità) non si raccordano entro la pendenza massima del {gradientLimit * 100:F1}%: {fix}";
                plan.Errors.Add(new PlanIssue(PlanIssueCode.GradientExceeded, why, samples[i].S));
                return Finish(plan, ctx, samples, terrainH, terrainH, cell);
            }

        // Profilo obiettivo: quota desiderata stretta negli inviluppi, poi entro la pendenza.
        var target = new double[n];
        // The aim is clamped into the band, and MinEnvelope then cuts peaks down to the gradient.
        // The Max restores the lower envelope. The result stays within the gradient, because a
        // maximum of two gradient-limited profiles is itself gradient-limited.
        for (int i = 0; i < n; i++) target[i] = Math.Clamp(aim[i], downward[i], upward[i]);
        target = MinEnvelope(target, delta, gradientLimit);
        for (int i = 0; i < n; i++) target[i] = Math.Max(target[i], downward[i]);

        // Media mobile con finestra ridotta vicino alle estremità, poi di nuovo entro inviluppi e
        // pendenza.
        int half = construction.Profile.SmoothingWindow / 2;
        var smoothed = new double[n];
        smoothed[0] = target[0];
        smoothed[n - 1] = target[n - 1];
        for (int i = 1; i < n - 1; i++)
        {
            int w = Math.Min(half, Math.Min(i, n - 1 - i));
            double sum = 0;
            for (int j = i - w; j <= i + w; j++) sum += target[j];
            smoothed[i] = sum / (2 * w + 1);
        }
        // Averaging can leave the band, so the same clamp, envelope and lower-bound steps run
        // again on the smoothed profile.
        for (int i = 0; i < n; i++) smoothed[i] = Math.Clamp(smoothed[i], downward[i], upward[i]);
        target = MinEnvelope(smoothed, delta, gradientLimit);
        for (int i = 0; i < n; i++) target[i] = Math.Max(target[i], downward[i]);

        // A tolerance of 5 cm is allowed between the final profile and the requested endpoint
        // heights.
        if (Math.Abs(target[0] - startH) > 0.05 || Math.Abs(target[n - 1] - endH) > 0.05)
            plan.Errors.Add(new PlanIssue(PlanIssueCode.EndpointHeight,
                "Dislivello eccessivo alle estremità del tracciato", 0));

        // Pendenza massima effettiva del profilo finale.
        double effective = 0;
        // This takes the steepest absolute slope over all segments. BuildWorks and Finish read it
        // through plan.MaxGradient.
        for (int i = 0; i < n - 1; i++)
            effective = Math.Max(effective, Math.Abs(target[i + 1] - target[i]) / delta[i]);
        plan.MaxGradient = effective;
        if (effective > gradientLimit + 1e-9)
            plan.Errors.Add(new PlanIssue(PlanIssueCode.GradientExceeded,
                $"Pendenza {effective * 100:F2}% oltre il massimo {gradientLimit * 100:F1}%", 0));

        // The order of tests matters. Forced bridge points come first, then ground-level track
        // within tolerance, then fill and cut up to their maxima. Anything higher becomes a bridge
        // and anything deeper a tunnel.
        var kinds = new WorkKind[n];
        var cp = construction.Profile;
        for (int i = 0; i < n; i++)
        {
            double diff = target[i] - terrainH[i];
            if (bridgePoint[i]) kinds[i] = WorkKind.Bridge;
            else if (Math.Abs(diff) <= cp.NaturalToleranceM) kinds[i] = WorkKind.Natural;
            else if (diff > 0 && diff <= cp.EmbankmentMaxM) kinds[i] = WorkKind.Embankment;
            else if (diff < 0 && diff >= -cp.CuttingMaxM) kinds[i] = WorkKind.Cutting;
            else if (diff > cp.EmbankmentMaxM) kinds[i] = WorkKind.Bridge;
            else kinds[i] = WorkKind.Tunnel;
        }

        // Only the first tunnel sample is reported as the position.
        if (!req.AllowTunnels && kinds.Contains(WorkKind.Tunnel))
        {
            int at = Array.IndexOf(kinds, WorkKind.Tunnel);
            plan.Errors.Add(new PlanIssue(PlanIssueCode.TunnelNotAllowed,
                "Il profilo richiede una galleria ma le gallerie sono disattivate", samples[at].S));
        }
        if (!req.AllowBridges && kinds.Contains(WorkKind.Bridge))
        {
            int at = Array.IndexOf(kinds, WorkKind.Bridge);
            plan.Errors.Add(new PlanIssue(PlanIssueCode.BridgeNeeded,
                "Il profilo richiede un viadotto ma i ponti sono disattivati", samples[at].S));
        }

        BuildWorks(plan, ctx, samples, terrainH, target, kinds, cell, water, riverClass);
        return Finish(plan, ctx, samples, terrainH, target, cell, kinds);
    }

    // Lavori per tratti omogenei: campioni consecutivi dello stesso tipo formano un tratto.
    private static void BuildWorks(TrackPlan plan, TrackPlanContext ctx, List<GeometrySample> geo,
        double[] terrainH, double[] h, WorkKind[] kinds, CellType[] cells, bool[] water, int[] riverClass)
    {
        // Each run yields one Work. Its cost is the sum of per-sample cost per metre times the
        // sample's share of length, scaled by the service and context multipliers. Crew days round
        // up per work and add up. Land cost is computed separately, per terrain cell.
        var c = ctx.Data.Construction;
        var eras = ctx.Data.Eras;
        int n = geo.Count;
        // First cannot fail here, because Plan returns early when no speed class matches.
        double classMul = c.SpeedClasses.First(s => s.TrackClass == plan.Request.TrackClass).CostMultiplier;
        // A double-track multiplier of 1.8 and an electrification extra of 0.25 give 1.8 × 1.25 =
        // 2.25.
        double servicesMul = (plan.Request.DoubleTrack ? c.Costs.DoubleTrackMultiplier : 1)
            * (plan.Request.Electrified ? 1 + c.Costs.ElectrificationExtra : 1);
        // With no tunnel limit reached by the year, the limit is 0 and every tunnel run exceeds
        // it.
        double tunnelLimit = eras.TunnelLimits.Where(t => t.From <= ctx.Year).Select(t => t.MaxLengthM).DefaultIfEmpty(0).Max();
        var bridges = eras.BridgeTypes.Where(b => b.From <= ctx.Year).ToList();

        int i = 0;
        double days = 0;
        while (i < n)
        {
            int j = i;
            while (j + 1 < n && kinds[j + 1] == kinds[i])
                j++;
            var kind = kinds[i];
            // Il tratto copre i segmenti dei suoi campioni, non solo i centri: altrimenti
            // resterebbero buchi tra due lavori contigui.
            double start = i == 0 ? 0 : (geo[i - 1].S + geo[i].S) / 2;
            // Boundaries sit at the midpoints between neighbouring samples. With samples at 0, 50,
            // 100 and 150 m and a run over samples 1 to 2, the work spans 25 to 125 m.
            double end = j == n - 1 ? geo[n - 1].S : (geo[j].S + geo[j + 1].S) / 2;

            // Campata: per i fiumi la larghezza della loro classe, altrimenti la lunghezza del
            // tratto d'acqua contiguo.
            double waterSpan = 0;
            // run measures contiguous sea or zero-width water and is reset by land or by a river
            // sample. A river sample instead uses its class width, with classes above 4 capped at
            // 4.
            double run = 0;
            for (int k = i; k <= j; k++)
            {
                if (!water[k]) run = 0;
                else if (riverClass[k] > 0)
                {
                    waterSpan = Math.Max(waterSpan, c.Profile.RiverWidthMByClass[Math.Min(riverClass[k], 4) - 1]);
                    run = 0;
                }
                else
                {
                    run += SampleLength(geo, k);
                    waterSpan = Math.Max(waterSpan, run);
                }
            }

            BridgeTypeDef? bridgeType = null;
            if (kind == WorkKind.Bridge)
            {
                // The cheapest bridge type able to span the water is chosen, with the earliest
                // availability breaking ties. plan.BridgeType ends up holding the type of the last
                // bridge run that found one.
                bridgeType = bridges.Where(b => b.MaxSpanM >= waterSpan)
                    .OrderBy(b => b.CostMultiplier).ThenBy(b => b.From).FirstOrDefault();
                if (bridgeType is null)
                    plan.Errors.Add(new PlanIssue(PlanIssueCode.BridgeTooLong,
                        $"Corso d'acqua di {waterSpan:F0} m oltre la campata massima " +
                        $"({(bridges.Count == 0 ? 0 : bridges.Max(b => b.MaxSpanM)):F0} m) dell'epoca: attraversalo dove è più stretto",
                        start));
                else plan.BridgeType = bridgeType.Id;
            }
            // Tunnel length is the run's extent between midpoints, not the sum of sample spacings.
            if (kind == WorkKind.Tunnel && end - start > tunnelLimit)
                plan.Errors.Add(new PlanIssue(PlanIssueCode.TunnelTooLong,
                    $"Galleria di {end - start:F0} m oltre il limite dell'epoca ({tunnelLimit:F0} m)", start));

            double cost = 0, maxHeight = 0;
            for (int k = i; k <= j; k++)
            {
                // height is positive above the ground and negative below. KindFactor uses only the
                // sign that matters for each kind, while maxHeight stores its magnitude.
                double height = h[k] - terrainH[k];
                maxHeight = Math.Max(maxHeight, Math.Abs(height));
                double perM = c.Costs.BasePerMeter * classMul
                    * TerrainModifier(c, cells[k])
                    * KindFactor(c, kind, height)
                    * (kind == WorkKind.Bridge ? bridgeType?.CostMultiplier ?? 1 : 1);
                cost += perM * SampleLength(geo, k);
            }
            cost *= servicesMul * ctx.CostMultiplier;

            // Days round up per work: 130 m at 50 m/day takes 3 days.
            double perDay = c.Crews.MetersPerDay[KindKey(kind)];
            int d = (int)Math.Ceiling((end - start) / perDay);
            days += d;
            plan.Works.Add(new Work(kind, start, end, maxHeight, (long)Math.Round(cost), d,
                kind == WorkKind.Bridge ? bridgeType?.Id : null));
            i = j + 1;
        }

        plan.WorksCost = new Money(plan.Works.Sum(w => w.CostCents));
        plan.Days = (int)days;

        // Esproprio: una volta per cella attraversata, escluse le gallerie.
        var land = c.Costs.Land;
        // The set charges each terrain cell once, even when the track leaves a cell and later
        // returns to it. Tunnel samples never charge a cell.
        var done = new HashSet<int>();
        double landSum = 0;
        var terrain = ctx.Sampler.Terrain;
        for (int k = 0; k < n; k++)
        {
            if (kinds[k] == WorkKind.Tunnel) continue;
            var (col, row) = terrain.CellAt(geo[k].Point);
            if (!done.Add(terrain.Index(col, row))) continue;
            double mul = 1;
            // The near-town multiplier applies only when a distance function is supplied and the
            // result is within NearTownKm.
            if (ctx.NearestTownEdgeKm is { } twn && twn(geo[k].Point) <= land.NearTownKm)
                mul *= land.NearTownMultiplier;
            if (cells[k] == CellType.Field) mul *= land.FieldMultiplier;
            landSum += land.BasePerCell * mul;
        }
        plan.LandCost = Money.FromCentsRounded(landSum * ctx.CostMultiplier);
    }

    private static TrackPlan Finish(TrackPlan plan, TrackPlanContext ctx, List<GeometrySample> samples,
        double[] terrainH, double[] h, CellType[] cells, WorkKind[]? kinds = null)
    {
        // A plan that failed before the class was resolved has no class speed, so 60 km/h is used
        // as the ceiling. Each sample's speed is the lower of that ceiling and its curve speed.
        var construction = ctx.Data.Construction;
        double vClass = plan.ClassSpeedKmh > 0 ? plan.ClassSpeedKmh : 60;
        for (int i = 0; i < samples.Count; i++)
        {
            double v = Math.Min(vClass, TrackGeometry.CurveSpeedKmh(samples[i].RadiusM, construction.CurveSpeedFactor));
            plan.Samples.Add(new ProfileSample(samples[i].S, samples[i].Point, terrainH[i], h[i],
                kinds != null ? kinds[i] : WorkKind.Natural, cells[i], v));
        }

        // A valid plan gets one warning for each traction available in the year whose gradient
        // limit is below the profile's maximum gradient.
        if (plan.Valid)
            foreach (var tr in ctx.Data.Eras.Tractions)
            {
                if (tr.From > ctx.Year) continue;
                double limit = construction.MaxGradientByTraction.For(tr.Id);
                if (plan.MaxGradient > limit + 1e-9)
                    plan.Warnings.Add(new PlanIssue(PlanIssueCode.SteepForTraction,
                        $"Pendenza {plan.MaxGradient * 100:F1}% oltre il limite della trazione " +
                        $"{tr.NameIt.ToLowerInvariant()} ({limit * 100:F1}%): servirà la doppia trazione", 0));
            }
        return plan;
    }

    /// <summary>
    /// A sample owns half of each adjacent gap, and an endpoint owns only its inner half. Samples
    /// at 0, 40 and 100 m own 20, 50 and 30 m, which add up to the full length.
    /// </summary>
    private static double SampleLength(List<GeometrySample> geo, int i)
    {
        double prev = i == 0 ? 0 : (geo[i].S - geo[i - 1].S) / 2;
        double next = i == geo.Count - 1 ? 0 : (geo[i + 1].S - geo[i].S) / 2;
        return prev + next;
    }

    /// <summary>
    /// d is the profile height above the terrain. Fill cost grows with height, cut cost with depth,
    /// and bridge cost with height above a base. Tunnels use a flat factor. With EmbankmentPerM
    /// 0.1, a 4 m fill gives a factor of 1.4.
    /// </summary>
    private static double KindFactor(ConstructionFile c, WorkKind kind, double d) => kind switch
    {
        WorkKind.Natural => c.Costs.Natural,
        WorkKind.Embankment => 1 + c.Costs.EmbankmentPerM * Math.Max(0, d),
        WorkKind.Cutting => 1 + c.Costs.CuttingPerM * Math.Max(0, -d),
        WorkKind.Bridge => c.Costs.BridgeBase + c.Costs.BridgePerM * Math.Max(0, d),
        _ => c.Costs.Tunnel
    };

    /// <summary>
    /// Modifiers are keyed by the lower-case enum name, and a cell type without an entry costs ×1.
    /// </summary>
    private static double TerrainModifier(ConstructionFile c, CellType cell)
        => c.Costs.TerrainModifiers.TryGetValue(cell.ToString().ToLowerInvariant(), out var m) ? m : 1;

    // Chiave della sezione [crews].
    public static string KindKey(WorkKind kind) => kind switch
    {
        WorkKind.Natural => "natural",
        WorkKind.Embankment => "embankment",
        WorkKind.Cutting => "cutting",
        WorkKind.Bridge => "bridge",
        _ => "tunnel"
    };

    // Il profilo più alto con H[i] ≤ values[i] e |ΔH_i| ≤ g·Δs_i. O(n), una passata in avanti e
    // una all'indietro.
    public static double[] MinEnvelope(double[] values, double[] delta, double g)
    {
        // Example: values [10, 0, 10] with Δs = 100 m and g = 0.01. The forward pass gives [10, 0,
        // 1] and the backward pass gives [1, 0, 1].
        int n = values.Length;
        double[] r = (double[])values.Clone();
        for (int i = 1; i < n; i++) r[i] = Math.Min(r[i], r[i - 1] + g * delta[i - 1]);
        for (int i = n - 2; i >= 0; i--) r[i] = Math.Min(r[i], r[i + 1] + g * delta[i]);
        return r;
    }

    // Duale: il profilo più basso con H[i] ≥ values[i] e la stessa pendenza massima.
    public static double[] MaxEnvelope(double[] values, double[] delta, double g)
    {
        // This is a mirror of MinEnvelope, with Max and a subtracted slope. Both passes are
        // needed, because one pass only propagates constraints in one direction.
        int n = values.Length;
        double[] r = (double[])values.Clone();
        for (int i = 1; i < n; i++) r[i] = Math.Max(r[i], r[i - 1] - g * delta[i - 1]);
        for (int i = n - 2; i >= 0; i--) r[i] = Math.Max(r[i], r[i + 1] - g * delta[i]);
        return r;
    }

    // Pendenza minima necessaria: per ogni vincolo inferiore, il massimo rapporto fra il dislivello
    // verso i vincoli superiori entro 5 km e la loro distanza.
    private static double RequiredGradient(double[] lower, double[] upper, double[] delta, int at)
    {
        // The scan runs from every finite lower bound to every finite upper bound within 5 km
        // cumulative distance, in both directions. A lower bound of 30 m facing an upper bound of
        // 10 m at 1000 m needs 0.02. The cost is O(n × samples in 5 km).
        double req = 0;
        int n = lower.Length;
        for (int i = 0; i < n; i++)
        {
            if (double.IsNegativeInfinity(lower[i])) continue;
            double dist = 0;
            for (int j = i; j < n - 1 && dist < 5000; j++)
            {
                dist += delta[j];
                if (!double.IsPositiveInfinity(upper[j + 1]))
                    req = Math.Max(req, (lower[i] - upper[j + 1]) / dist);
            }
            dist = 0;
            for (int j = i; j > 0 && dist < 5000; j--)
            {
                dist += delta[j - 1];
                if (!double.IsPositiveInfinity(upper[j - 1]))
                    req = Math.Max(req, (lower[i] - upper[j - 1]) / dist);
            }
        }
        return req;
    }

    private static double AtOfMinRadius(TrackGeometry g)
    {
        // s adds up piece lengths until it reaches the first arc whose radius equals the geometry
        // minimum, and returns that arc's start distance. It returns 0 if no arc matches.
        double s = 0;
        foreach (var p in g.Pieces)
        {
            if (p.IsArc && Math.Abs(p.Radius - g.MinRadius) < 1e-9) return s;
            s += p.Length;
        }
        return 0;
    }
}

// Ingressi dell'anteprima del tracciato.
public sealed class TrackPreviewInputs
{
    public required GameData Data { get; init; }
    public required TerrainSampler Sampler { get; init; }
    public required RailNetwork Network { get; init; }
    public required int Year { get; init; }
    public required double CostMultiplier { get; init; }
    /// <summary>
    /// Here the distance function is required, whereas BuildWorks tests the context's counterpart
    /// for null before calling it.
    /// </summary>
    public required Func<Vec2, double> NearestTownEdgeKm { get; init; }
}
