using RailEnterprise.Core.Models;

namespace RailEnterprise.Core.Data;

/// <summary>
/// Source-generated <see cref="System.Text.Json.Serialization.JsonSerializerContext"/> for the game-data
/// layer, using camelCase property names matching the on-disk schema.
/// </summary>
[System.Text.Json.Serialization.JsonSourceGenerationOptions(
    PropertyNamingPolicy = System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase,
    PropertyNameCaseInsensitive = true,
    UseStringEnumConverter = true,
    ReadCommentHandling = System.Text.Json.JsonCommentHandling.Disallow,
    AllowTrailingCommas = false,
    UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.Strict,
    WriteIndented = true)]
[System.Text.Json.Serialization.JsonSerializable(typeof(GoodsFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(IndustriesFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(VehiclesFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(ErasFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(TiersFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(BalanceFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(DifficultyFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(ConstructionFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MaintenanceFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(AiFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(ContractsFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(RegionsFile))]
[System.Text.Json.Serialization.JsonSerializable(typeof(DifficultyDef))]
public sealed partial class DataJsonContext : System.Text.Json.Serialization.JsonSerializerContext;
