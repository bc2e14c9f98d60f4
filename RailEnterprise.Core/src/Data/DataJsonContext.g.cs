#nullable enable

namespace RailEnterprise.Core.Data
{
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Provides metadata for the data schema.
    /// </summary>
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        UseStringEnumConverter = true,
        ReadCommentHandling = JsonCommentHandling.Disallow,
        AllowTrailingCommas = false,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        NumberHandling = JsonNumberHandling.Strict,
        WriteIndented = true)]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.GoodsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.IndustriesFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.VehiclesFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.ErasFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.TiersFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.BalanceFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.DifficultyFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.ConstructionFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.MaintenanceFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.AiFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.ContractsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.RegionsFile))]
    [JsonSerializable(typeof(global::RailEnterprise.Core.Model.Data.DifficultyDef))]
    public sealed partial class DataJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
    }
}
