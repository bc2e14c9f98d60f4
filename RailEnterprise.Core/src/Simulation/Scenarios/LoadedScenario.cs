/*
 * Pairs a built world with its parsed scenario file and turns a named scenario route into a
 * track-plan request for a given company.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Core.Simulation.Scenarios;

/// <summary>World costruito da scenario + routes gia risolte in metri.</summary>
public sealed record LoadedScenario(World World, ScenarioFile File)
{
    public TrackPlanRequest Route(string name, CompanyId company)
    {
        ScenarioRoute r = File.Routes[name];
        return new TrackPlanRequest
        {
            Polyline = [.. r.Points.Select(p => new Vec2(p[0] * 1000, p[1] * 1000))],
            HeightOffsetM = r.HeightOffsetM,
            AllowBridges = r.AllowBridges,
            AllowTunnels = r.AllowTunnels,
            TrackClass = r.TrackClass,
            Company = company,
        };
    }
}
