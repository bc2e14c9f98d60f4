using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Simulation;

/// <summary>
/// Stime previsionali usate identiche dall'IA e dalla UI: lo stesso numero su cui ragiona chi gioca è su
/// cui ragiona l'IA.
/// </summary>
public static class Estimators
{
    /// <summary>Tariffa merci a tonnellata su un tragitto di km, al prezzo di listino mondiale attuale.</summary>
    public static double FreightPerUnit(World w, int good, double km)
    {
        var t = w.Data.Balance.Tariffs;
        // Factor is FixedWeight + PriceWeight × (global price / base price); with weights 0.5 and
        // 0.5 and the price at twice base, it is 0.5 + 0.5 × 2 = 1.5.
        double priceFactor = t.FreightFixedWeight + t.FreightPriceWeight * w.Market.GlobalPrice[good] / w.Data.Goods[good].BasePrice;
        // Distance is floored at 0.1 km, so a zero or negative route still gets a positive fare
        // instead of a zero or non-positive base for Pow.
        return t.FreightBaseRate * priceFactor * DMath.Pow(Math.Max(km, 0.1), t.FreightKmExponent) * w.Difficulty.TariffMultiplier;
    }

    /// <summary>Tariffa passeggeri per viaggio di una classe su un tragitto di km.</summary>
    public static double PassengerPerTrip(World w, PaxClass cls, double km)
    {
        var t = w.Data.Balance.Tariffs;
        // Every class other than Staff is priced with the "worker" multiplier.
        double mul = t.ClassMultipliers[cls == PaxClass.Staff ? "staff" : "worker"];
        return t.PaxBaseFare * DMath.Pow(Math.Max(km, 0.1), t.PaxKmExponent) * mul * w.Difficulty.TariffMultiplier;
    }

    /// <summary>Durata in giorni di un giro completo: andata e ritorno alla velocità pianificata più due soste.</summary>
    public static double RoundTripDays(World w, double km, double maxSpeedKmh)
    {
        var p = w.Data.Ai.Planning;
        // Two legs plus two dwells, with effective speed floored at 1 km/h against division by
        // zero; 60 km at 60 km/h, factor 1, 10-minute dwell gives 120 + 20 = 140 minutes.
        double minutes = 2 * km / Math.Max(1, maxSpeedKmh * p.SpeedFactor) * 60 + 2 * p.DwellMinutes;
        return w.Calendar.TrainMinutesToDays(minutes);
    }

    /// <summary>Costo operativo/anno di un'unità completa, con il margine manutenzione previsto dalla pianificazione.</summary>
    public static double TrainCostPerYear(World w, VehicleDef loco, VehicleDef car, int cars)
    {
        double share = w.Data.Ai.Planning.MaintenanceCostShare;
        // Locomotive 10000, car 2000, 5 cars, share 0.1 gives (10000 + 10000) × 1.1 = 22000.
        return (loco.RunningCostPerYear + car.RunningCostPerYear * cars) * (1 + share);
    }

    /// <summary>Prezzo di listino di un'unità completa.</summary>
    public static long TrainPrice(VehicleDef loco, VehicleDef car, int cars) => loco.Price + car.Price * cars;

    /// <summary>Costo di costruzione stazione con i moltiplicatori di compagnia (stesso conto del comando).</summary>
    public static long StationCost(World w, Company c, int platforms)
    {
        double mult = RailCommandHandlers.CostMultiplier(w, c);
        // The cast to long truncates the multiplied cost toward zero; the same holds for depot and
        // track costs.
        return (long)((w.Data.Construction.Costs.StationBase + w.Data.Construction.Costs.StationPerPlatform * platforms) * mult);
    }

    /// <summary>Costo di costruzione deposito per taglia con i moltiplicatori di compagnia.</summary>
    public static long DepotCost(World w, Company c, string size)
    {
        return (long)(w.Data.Construction.Costs.DepotBySize[size] * RailCommandHandlers.CostMultiplier(w, c));
    }

    /// <summary>Costo di costruzione binario rustico su un percorso con i moltiplicatori di compagnia.</summary>
    public static long RoughTrackCost(World w, Company c, double km)
    {
        // BasePerMeter × 1000 turns the per-metre rate into a per-km rate.
        return (long)(w.Data.Construction.Costs.BasePerMeter * 1000.0 * km * RailCommandHandlers.CostMultiplier(w, c));
    }

    /// <summary>Miglior locomotiva disponibile (valida nell'era, trazione né elettrica né alta velocità, la più recente).</summary>
    public static VehicleDef? BestLocomotive(World w, int year)
    {
        VehicleDef? best = null;
        // A null EraTo means no end year; on equal EraFrom the first match found is kept.
        foreach (var def in w.Data.Vehicles)
            if (def.Kind == VehicleKind.Locomotive && def.EraFrom <= year && !(def.EraTo is int to && year > to)
                && def.Traction is not (Traction.Electric or Traction.HighSpeed))
                if (best is null || def.EraFrom > best.EraFrom) best = def;
        return best;
    }

    /// <summary>Carro più economico dell'era adatto alla merce.</summary>
    public static VehicleDef? WagonFor(World w, int good, int year)
    {
        VehicleDef? best = null;
        // On equal price the first wagon found is kept; null when no wagon of the era carries the
        // good.
        foreach (var def in w.Data.Vehicles)
            if (def.Kind == VehicleKind.Wagon && def.EraFrom <= year && !(def.EraTo is int to && year > to)
                && System.Array.IndexOf(def.GoodIndices, good) >= 0)
                if (best is null || def.Price < best.Price) best = def;
        return best;
    }

    /// <summary>Carrozza più economica della classe data nell'era.</summary>
    public static VehicleDef? CoachFor(World w, PaxClass cls, int year)
    {
        VehicleDef? best = null;
        foreach (var def in w.Data.Vehicles)
            if (def.Kind == VehicleKind.Coach && def.Class == cls && def.EraFrom <= year && !(def.EraTo is int to && year > to))
                if (best is null || def.Price < best.Price) best = def;
        return best;
    }
}
