/*
 * Holds one vehicle's definition as read from JSON, plus two index fields that are left out of
 * JSON and set after loading.
 */
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

/// <summary>JSON-loaded vehicle definition.</summary>
public sealed class VehicleDef
{
    public required string Id { get; init; }
    public required VehicleKind Kind { get; init; }
    /// <summary>
    /// The two display names are read from the keys "name_it" and "name_en".
    /// </summary>
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    [JsonPropertyName("name_en")] public required string NameEn { get; init; }
    public required int EraFrom { get; init; }
    public int? EraTo { get; init; }
    public double PowerKw { get; init; }
    public double TractiveEffortKn { get; init; }
    public required double MaxSpeedKmh { get; init; }
    public required double MassT { get; init; }
    public required double LengthM { get; init; }
    public required long Price { get; init; }
    public required long RunningCostPerYear { get; init; }
    public required int LifeYears { get; init; }
    public Traction? Traction { get; init; }
    /// <summary>
    /// Components is required, so any code that builds the object must set it.
    /// </summary>
    public required Dictionary<string, double> Components { get; init; }

    // Wagon-only
    public int? Capacity { get; init; }
    public WagonType? WagonType { get; init; }
    public List<string>? Goods { get; init; }

    // Passenger
    public int? PaxCapacity { get; init; }
    public PaxClass? Class { get; init; }

    // Load-time index assignment.
    [JsonIgnore] public int Index { get; internal set; }
    /// <summary>
    /// This starts as an empty array, so it is not null before any indices are assigned.
    /// </summary>
    [JsonIgnore] public int[] GoodIndices { get; internal set; } = System.Array.Empty<int>();

}
