/*
 * Root of the vehicles catalog: an optional $schema link, a required version and the required list
 * of vehicles.
 */
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

public sealed class VehiclesFile
{
    [JsonPropertyName("$schema")] public string? Schema { get; init; }
    public required int Version { get; init; }
    public required List<VehicleDef> Vehicles { get; init; }
}
