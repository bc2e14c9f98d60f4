using System.Text.Json;
using System.Text.Json.Serialization;
namespace RailEnterprise.Core.Data
{
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true, UseStringEnumConverter = true, ReadCommentHandling = JsonCommentHandling.Disallow, AllowTrailingCommas = false, UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow, NumberHandling = JsonNumberHandling.Strict, WriteIndented = true)]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.GoodsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.IndustriesFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.VehiclesFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.ErasFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.TiersFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.BalanceFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.DifficultyFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.ConstructionFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.MaintenanceFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.AiFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.ContractsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.RegionsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Data.DifficultyDef))]
    public sealed partial class DataJsonContext : JsonSerializerContext
    {
    }
}
