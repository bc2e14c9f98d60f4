using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace RailEnterprise.Core.Data
{
    /// <summary>
    /// Source-gen-энд ойлгогдох бүх DTO-ийн JSON контекст (v0.5 data-packs).
    /// Reflection ашиглахгүй — AOT/trim-safe.
    /// </summary>
    [JsonSourceGenerationOptions(WriteIndented = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Disallow,
        AllowTrailingCommas = false, UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        NumberHandling = JsonNumberHandling.Strict, UseStringEnumConverter = true)]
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
    public sealed partial class DataJsonContext : JsonSerializerContext;
}
