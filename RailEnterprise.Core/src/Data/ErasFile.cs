/*
 * Defines the objects that era data deserializes into with System.Text.Json. The root lists eras
 * plus traction, bridge, tunnel-limit, track-class and signal definitions, and carries an
 * ElectrificationFrom value. Each of the six definition types has an int From field. The types
 * only hold data and enforce no rule of their own. TrackClassDef.Index is ignored by JSON and can
 * only be set inside the assembly, so it stays 0 until code there assigns it after loading.
 */
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

/// <summary>Root of data/eras.json.</summary>
public sealed class ErasFile
{
    [JsonPropertyName("$schema")] public string? Schema { get; init; }
    public required int Version { get; init; }
    public required List<EraDef> Eras { get; init; }
    public required List<TractionDef> Tractions { get; init; }
    public required List<BridgeTypeDef> BridgeTypes { get; init; }
    public required List<TunnelLimitDef> TunnelLimits { get; init; }
    public required List<TrackClassDef> TrackClasses { get; init; }
    public required List<SignalTypeDef> Signals { get; init; }
    public required int ElectrificationFrom { get; init; }
}

public sealed class EraDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    [JsonPropertyName("name_en")] public required string NameEn { get; init; }
    public required int From { get; init; }
}

public sealed class TractionDef
{
    /// <summary>
    /// The other definitions use string Ids, but this one is the Traction enum. Its JSON value must
    /// therefore be one the serializer's enum handling can convert.
    /// </summary>
    public required Traction Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    public required int From { get; init; }
    public required bool NeedsElectrification { get; init; }
}

public sealed class BridgeTypeDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    public required int From { get; init; }
    public required double MaxSpanM { get; init; }
    public required double CostMultiplier { get; init; }
    public required int LifeYears { get; init; }
}

/// <summary>
/// There is no Id here; entries differ only by From and MaxLengthM.
/// </summary>
public sealed class TunnelLimitDef
{
    public required int From { get; init; }
    public required double MaxLengthM { get; init; }
}

public sealed class TrackClassDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    public required double SpeedKmh { get; init; }
    public required int From { get; init; }

    /// <summary>Indice nell'array `trackClasses`.</summary>
    [JsonIgnore] public int Index { get; internal set; }
}

public sealed class SignalTypeDef
{
    public required string Id { get; init; }
    [JsonPropertyName("name_it")] public required string NameIt { get; init; }
    public required int From { get; init; }
    /// <summary>
    /// Price is a long, like the capital fields in DifficultyDef, not a double.
    /// </summary>
    public required long Price { get; init; }
}
