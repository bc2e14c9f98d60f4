/*
 * Holds one town's state and derives labour figures from it. Workforce and staff pools come from
 * population times balance shares, and free workers or staff subtract those employed, floored at
 * zero. Overall satisfaction averages only the categories flagged active, then deducts work
 * dissatisfaction. Satisfaction and CategoryActive are sized by CategoryCount, while Stock and the
 * demand arrays start empty and must be supplied at creation.
 */
using System;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Economy;

/// <summary>A town: its population, employment, stock, demand and satisfaction per category.</summary>
public sealed class Town
{
    public const int CategoryCount = 4;

    public required TownId Id { get; init; }
    public required string Name { get; init; }
    public required int CellX { get; init; }
    public required int CellY { get; init; }
    public required Vec2 Position { get; init; }
    public double RadiusCells { get; set; }
    public int Population { get; set; }
    public double WorkDissatisfaction { get; set; }
    public int EmployedWorkers { get; set; }
    public int EmployedStaff { get; set; }
    public int ServiceJobs { get; set; }
    public int Services { get; set; }
    public double LastGrowth { get; set; }

    /// <summary>Average satisfaction over active categories (0.5 when none is active), less work
    /// dissatisfaction, never below zero.</summary>
    public double OverallSatisfaction
    {
        get
        {
            double sum = 0;
            var active = 0;
            for (var i = 0; i < CategoryCount; i++)
            {
                if (!CategoryActive[i]) continue;
                sum += Satisfaction[i];
                active++;
            }
            // With no active category the average falls back to 0.5. For example, active values
            // 0.6 and 0.8 give 0.7, and a work dissatisfaction of 0.9 then clamps the result to 0.
            var average = active == 0 ? 0.5 : sum / active;
            return Math.Max(0.0, average - WorkDissatisfaction);
        }
    }

    /// <summary>
    /// The cast truncates toward zero: a population of 1,005 with a share of 0.1 gives 100.
    /// </summary>
    public int Workforce(TownBalance b) => (int)(Population * b.WorkforceShare);

    /// <summary>Staff exist only in towns large enough and with enough services.</summary>
    public int StaffPool(TownBalance b) =>
        Population < b.StaffMinPopulation || Services < b.StaffMinServices ? 0 : (int)(Population * b.StaffShare);

    public int FreeWorkers(TownBalance b) => Math.Max(0, Workforce(b) - EmployedWorkers);
    public int FreeStaff(TownBalance b) => Math.Max(0, StaffPool(b) - EmployedStaff);

    public int[] Stock { get; init; } = Array.Empty<int>();
    public double[] DemandToday { get; init; } = Array.Empty<double>();
    public double[] DemandAccumulator { get; init; } = Array.Empty<double>();
    public double[] Satisfaction { get; init; } = new double[CategoryCount];
    public bool[] CategoryActive { get; init; } = new bool[CategoryCount];
}
