using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Simulation.Systems;

/// <summary>
/// Fase 9 — Industrie (docs/SIMULATION.md '9'): produzione deterministica, consumo vincolato dal limitante, stipendi
/// giornalieri, EMA, pianificazione trimestrale (crescita/chiusura) e aperture guidate dalla domanda insoddisfatta.
/// </summary>
public sealed class IndustrySystem : ISimSystem
{
    public string Name => "Industries";

    public void Step(WorldContext ctx)
    {
        if (!ctx.IsNewDay) return;
        var w = ctx.World;
        foreach (var ind in w.Industries)
            if (!ind.Closed)
                Produce(ctx, ind);

        // The quarter review is skipped on day 0.
        if (ctx.IsNewQuarter && ctx.Day > 0) Quarter(ctx);

        // The yearly counter is reset before spawning, so the new year's cap applies on its first
        // day.
        if (ctx.IsNewYear) w.SpawnedThisYear = 0;
        SpawnForUnmetDemand(ctx);
    }

    // ---------------------------------------------------------------- produzione + bilancio giornaliero -----

    private static void Produce(WorldContext ctx, Industry ind)
    {
        var w = ctx.World;
        var data = w.Data;
        var bal = data.Balance.Industry;
        int dpm = w.Calendar.DaysPerMonth;
        var recipe = ind.Def.Recipe;

        // 1) coperture di personale → efficienza (docs/ALGORITHMS.md §4.2)
        double rw = ind.JobsWorkers > 0 ? ind.WorkersPresent / ind.JobsWorkers : 1.0;
        double rs = ind.JobsStaff > 0 ? ind.StaffPresent / ind.JobsStaff : 1.0;
        ind.CovWorkers = Ema.Step(ind.CovWorkers, rw, bal.CoverageWindowDays);
        ind.CovStaff = Ema.Step(ind.CovStaff, rs, bal.CoverageWindowDays);

        double fMargine = IndustryMath.ProfitFactor(ind, bal);   // f_margine (docs/ALGORITHMS.md §4.3)
        double fCondizione = IndustryMath.ConditionMultiplier(ind.Condition, data.Balance.IndustryMaintenance);   // macchinario usurato → rendimento calante

        // Tassi calcolati
        double effective = System.Math.Min(ind.CovWorkers, ind.CovStaff) * fMargine * fCondizione;
        // Fermo per revisione/ammodernamento/incidente: nessun avanzamento né capacità di offerta.
        bool stopped = ind.IsStopped(ctx.Day);
        // A stopped plant still pays wages, updates its EMAs and counts quarter days.
        if (stopped) effective = 0;
        // Giacimento in esaurimento: sotto la soglia frazionaria l'uscita cala in proporzione.
        double depletionMul = 1.0;
        var refSite = ind.Site.IsValid ? w.Sites[ind.Site.Value] : null;   // gli impianti senza sito non hanno giacimento
        if (ind.Def.Depletable && refSite is not null)
        {
            double fraction = refSite.ReserveFraction;
            if (fraction <= 0)
            {
                // An exhausted reserve closes the plant at once. That day's wages and EMAs are
                // skipped.
                Close(ctx, ind, ind.Name + ": giacimento esaurito, l'attività chiude");
                return;
            }
            // For example, with a start fraction of 0.2, a fraction of 0.05 gives a multiplier of
            // 0.25.
            if (fraction < bal.DepletionStartFraction) depletionMul = fraction / bal.DepletionStartFraction;
        }
        double theoretical = ind.CyclesPerDayAtFullCapacity(dpm) * effective * depletionMul;

        // Offerta teorica del giorno, prima della limitazione da materie.
        for (int o = 0; o < recipe.Outputs.Count && !stopped; o++)   // fermo (revisione/ammodernamento/incidente) = niente offerta
            w.Market.CapacityToday[recipe.Outputs[o].GoodIndex] += ind.CyclesPerDayAtFullCapacity(dpm) * depletionMul * recipe.Outputs[o].PerCycle;

        // Limitazione da ingressi (per singolo input, docs/ALGORITHMS.md §4.1)
        double perInput = 1.0;
        for (int i = 0; i < recipe.Inputs.Count; i++)
        {
            double need = theoretical * recipe.Inputs[i].PerCycle;
            // When theoretical output is 0, need is 0 and perInput stays 1.
            if (need > 0)
                perInput = System.Math.Min(perInput, ind.InputStock[i] / need);
        }
        perInput = System.Math.Min(1.0, perInput);
        ind.CovInput = Ema.Step(ind.CovInput, recipe.Inputs.Count == 0 ? 1.0 : perInput, bal.CoverageWindowDays);

        // Cicli di questo giorno: parte intera + accumulatore (MAI arrotondamento: non restituisce produzioni inesistenti).
        double totalAfterInput = theoretical * perInput + ind.CycleAccumulator;
        // For example, at 0.4 cycles/day the running totals go 0.4, 0.8, 1.2. One cycle happens on
        // the third day and 0.2 is carried over.
        long cicli = (long)System.Math.Floor(totalAfterInput);
        // Un ciclo completo si compie solo se tutti gli ingressi possono sostenerlo davvero.
        for (int i = 0; i < recipe.Inputs.Count; i++)
            cicli = System.Math.Min(cicli, (long)(ind.InputStock[i] / recipe.Inputs[i].PerCycle));
        // When stock caps the cycle count, any excess beyond one cycle is dropped, so the
        // accumulator never exceeds 1.
        ind.CycleAccumulator = System.Math.Clamp(totalAfterInput - cicli, 0, 1);

        // Ingressi
        for (int i = 0; i < recipe.Inputs.Count; i++)
        {
            // The cast truncates, so a fractional PerCycle consumes whole units only.
            var consumed = (int)(cicli * recipe.Inputs[i].PerCycle);
            ind.InputStock[i] -= consumed;
            w.Goods.Consumed[recipe.Inputs[i].GoodIndex] += consumed;
        }

        // Uscite: produzione giornaliera, giacenza e offerta nazionale del giorno.
        for (int o = 0; o < recipe.Outputs.Count; o++)
        {
            int good = recipe.Outputs[o].GoodIndex;
            var produced = (int)(cicli * recipe.Outputs[o].PerCycle);
            ind.ProducedToday[o] = produced;
            ind.OutputStock[o] += produced;
            w.Goods.Produced[good] += produced;
            w.Market.SupplyToday[good] += produced;

            int capacity = IndustryMath.OutputCapacity(ind, o, dpm);
            // Excess over capacity is counted as decayed and earns nothing.
            if (ind.OutputStock[o] > capacity)   // merce sovrapprodotta che non trova posto oltre il magazzino
            {
                int spoiled = ind.OutputStock[o] - capacity;
                ind.OutputStock[o] = capacity;
                w.Goods.Decayed[good] += spoiled;   // nessuna monetizzazione
            }
        }

        // Consumo naturale del giacimento legato all'impianto: solo dall'unità realmente estratta.
        if (refSite is not null && ind.Def.Depletable)
        {
            // Only the first output draws down the reserve.
            double extracted = cicli * recipe.Outputs[0].PerCycle * data.Difficulty.DepletionMultipliers.For(w.Difficulty.Depletion);
            refSite.ReserveTonnes = System.Math.Max(0, refSite.ReserveTonnes - extracted);
        }

        // 2) efficienza REALE = copertura × f_margine × condizione × limitazioni materiali
        ind.Efficiency = effective * perInput * depletionMul;

        // 3) stipendi giornalieri (1/dpm del mensile), pagati dalla cassa della fabbrica.
        var wages = Money.FromCentsRounded(
            (ind.WorkersPresent * bal.WagePerWorkerPerMonth + ind.StaffPresent * bal.WagePerStaffPerMonth) / dpm);
        // Wages are paid even when the plant is stopped or short of inputs. For example,
        // (10·300000 + 2·500000)/30 = 133333 cents.
        w.Money.Transfer(Account.Of(ind.Id), Account.External, wages, LedgerEntry.Wages);

        // 4) medie mobili di ricavi e costi, una volta al giorno
        ind.RevenueEma = Ema.Step(ind.RevenueEma, ind.SalesToday, bal.MarginWindowDays);
        // The cost EMA takes wages plus purchases accumulated since the last run, including
        // maintenance and deliveries.
        ind.CostEma = Ema.Step(ind.CostEma, wages.Cents + ind.PurchasesToday, bal.MarginWindowDays);
        ind.SalesToday = 0;
        ind.PurchasesToday = 0;

        // Quarter production counts the first output only, to match against shipments.
        ind.QuarterProduced += cicli * recipe.Outputs[0].PerCycle;
        ind.QuarterShipped += ind.ShippedToday;
        ind.ShippedToday = 0;
        ind.QuarterCoverageSum += System.Math.Min(ind.CovInput, System.Math.Min(ind.CovWorkers, ind.CovStaff));
        ind.QuarterDays++;
    }

    // ---------------------------------------------------------------- pianificazione trimestrale ------------

    private static void Quarter(WorldContext ctx)
    {
        var w = ctx.World;
        var g = w.Data.Balance.Growth;
        foreach (var ind in w.Industries)
        {
            if (ind.Closed) continue;
            // The shipped ratio is capped at 1. A quarter with no production scores 0.
            double shipped = ind.QuarterProduced > 0 ? System.Math.Min(1.0, (double)ind.QuarterShipped / ind.QuarterProduced) : 0;
            double coverage = ind.QuarterDays > 0 ? ind.QuarterCoverageSum / ind.QuarterDays : 0;
            // FlowScore = somma pesata di vendute, copertura e profittabilità normalizzata (margine [-1;1] → [0;1]).
            double profitability = System.Math.Clamp((ind.Margin + 1) / 2, 0.0, 1.0);
            double score = g.WeightShipped * shipped + g.WeightCoverage * coverage + g.WeightProfit * profitability;
            ind.LastScore = score;
            ind.QuarterProduced = 0;
            ind.QuarterShipped = 0;
            ind.QuarterCoverageSum = 0;
            ind.QuarterDays = 0;

            // Chiusura e cambi di livello valgono solo per gli impianti serviti nell'ultimo trimestre.
            if (!ind.ServedWithin(ctx.Day, g.QuarterDays)) continue;
            if (ind.Level == 0)
            {
                ind.QuartersAtZero++;
                // Closure requires CloseQuartersAtZero consecutive served quarters at level 0.
                if (ind.QuartersAtZero >= g.CloseQuartersAtZero)
                {
                    Close(ctx, ind, ind.Name + " chiude dopo un anno di inattività");
                    continue;
                }
            }
            else ind.QuartersAtZero = 0;

            if (score > g.UpgradeThreshold)
            {
                ind.QuartersAboveUpgrade++;
                // At MaxLevel the streak keeps growing without any level change.
                if (ind.QuartersAboveUpgrade >= g.UpgradeQuarters && ind.Level < g.MaxLevel)
                {
                    ind.Level += 1;
                    ind.QuartersAboveUpgrade = 0;
                    ctx.Emit(EventKind.Industry, EventSeverity.Opportunity,
                        $"{ind.Name} si espande al livello {ind.Level}", EntityKind.Industry, ind.Id.Value);
                }
            }
            else
            {
                ind.QuartersAboveUpgrade = 0;
                // A downgrade takes a single quarter. Between the two thresholds nothing changes,
                // but the upgrade streak resets.
                if (score < g.DowngradeThreshold && ind.Level > 0)
                {
                    ind.Level -= 1;
                    ctx.Emit(EventKind.Industry, EventSeverity.Warning,
                        $"{ind.Name} riduce l'attività (livello {ind.Level})", EntityKind.Industry, ind.Id.Value);
                }
            }
        }
    }

    /// <summary>Chiusura dell'impianto (docs/ALGORITHMS.md §4.4): le merci in magazzino decadono, l'area dell'impianto
    /// torna libera e i contratti dei pendolari verso di esso vengono annullati.</summary>
    public static void Close(WorldContext ctx, Industry ind, string reason)
    {
        var w = ctx.World;
        ind.Closed = true;
        // Level 0 makes the capacity and parts functions return 0.
        ind.Level = 0;
        var recipe = ind.Def.Recipe;
        for (int i = 0; i < recipe.Inputs.Count; i++)
        {
            w.Goods.Decayed[recipe.Inputs[i].GoodIndex] += ind.InputStock[i];
            ind.InputStock[i] = 0;
        }
        for (int o = 0; o < recipe.Outputs.Count; o++)
        {
            w.Goods.Decayed[recipe.Outputs[o].GoodIndex] += ind.OutputStock[o];
            ind.OutputStock[o] = 0;
        }
        IndustryPlacer.ClearFootprint(w, ind);   // l'area torna libera
        // Commutes to this plant are dropped, so no workers are assigned to it any more.
        w.Commutes.RemoveAll(c => c.Workplace.Kind == WorkplaceKind.Industry && c.Workplace.Index == ind.Id.Value);
        ctx.Emit(EventKind.Industry, EventSeverity.Warning, reason, EntityKind.Industry, ind.Id.Value);
    }

    // ---------------------------------------------------------------- apertura AI guidata dalla domanda -----

    /// <summary>
    /// Apertura di nuove industrie: una merce la cui domanda nazionale resta insoddisfatta per SpawnUnmetDays giorni
    /// (Market.UnmetDays) fa tentare l'apertura di un produttore, fino a SpawnMaxPerYear aperture l'anno.
    /// </summary>
    private static void SpawnForUnmetDemand(WorldContext ctx)
    {
        var w = ctx.World;
        var g = w.Data.Balance.Growth;
        // The cap is checked first, so no UnmetDays counter is reset once it has been reached.
        if (w.SpawnedThisYear >= g.SpawnMaxPerYear) return;
        for (int good = 0; good < w.Data.GoodCount; good++)
        {
            if (w.Market.UnmetDays[good] < g.SpawnUnmetDays) continue;
            // The counter resets even if spawning fails. A retry needs another full SpawnUnmetDays
            // window.
            w.Market.UnmetDays[good] = 0;   // il conteggio riparte dopo ogni tentativo
            var spawned = IndustryPlacer.TrySpawnProducer(w, good, ctx.Year);
            if (spawned is null) continue;
            w.SpawnedThisYear++;
            ctx.Emit(EventKind.Industry, EventSeverity.Opportunity,
                $"Apre {spawned.Name}: la domanda di {w.Data.Goods[good].NameIt.ToLowerInvariant()} è rimasta insoddisfatta per un anno",
                EntityKind.Industry, spawned.Id.Value);
            // Scanning stops at the cap. Lower good indices are always tried first.
            if (w.SpawnedThisYear >= g.SpawnMaxPerYear) return;
        }
    }
}
