using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data
{
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        UseStringEnumConverter = true,
        ReadCommentHandling = JsonCommentHandling.Disallow,
        AllowTrailingCommas = false,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        NumberHandling = JsonNumberHandling.Strict,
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
}
