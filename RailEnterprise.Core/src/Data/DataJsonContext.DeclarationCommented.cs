using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

[JsonSourceGenerationOptions(
    // Keys like name_it and name_en are handled by
    // explicit JsonPropertyName attributes on the record properties.
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    PropertyNameCaseInsensitive = true,
    UseStringEnumConverter = true,
    ReadCommentHandling = JsonCommentHandling.Disallow,
    AllowTrailingCommas = false,
    // Reject unknown properties
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    // Strict number handling: reject numbers written as strings
    NumberHandling = JsonNumberHandling.Strict,
    // Pretty-print output (one property per line).
    WriteIndented = true)]
[JsonSerializable(typeof(GoodsFile))]
[JsonSerializable(typeof(IndustriesFile))]
[JsonSerializable(typeof(VehiclesFile))]
[JsonSerializable(typeof(ErasFile))]
[JsonSerializable(typeof(TiersFile))]
[JsonSerializable(typeof(BalanceFile))]
[JsonSerializable(typeof(DifficultyFile))]
[JsonSerializable(typeof(ConstructionFile))]
[JsonSerializable(typeof(MaintenanceFile))]
[JsonSerializable(typeof(AiFile))]
[JsonSerializable(typeof(ContractsFile))]
[JsonSerializable(typeof(RegionsFile))]
[JsonSerializable(typeof(DifficultyDef))]
public sealed partial class DataJsonContext : JsonSerializerContext
{
}
