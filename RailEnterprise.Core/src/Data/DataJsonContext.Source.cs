using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data
{
    /// <summary>
    /// System.Text.Json source-generated context for the top-level data file types.
    /// The runtime deserializer reflects over type metadata (per-property converter
    /// lookup, object creation through constructor reflection, JsonPropertyInfo
    /// construction), which does not survive trimming. This context precompiles the
    /// type metadata at build time.
    ///
    /// Adding a new top-level type:
    ///   1. Add a [JsonSerializable(typeof(YourType))] attribute on the partial
    ///      class below.
    ///   2. The source generator picks it up automatically.
    /// </summary>
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy           = JsonKnownNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive    = true,
        UseStringEnumConverter         = true,
        ReadCommentHandling            = JsonCommentHandling.Disallow,
        AllowTrailingCommas            = false,
        UnmappedMemberHandling         = JsonUnmappedMemberHandling.Disallow,
        NumberHandling                 = JsonNumberHandling.Strict,
        WriteIndented                  = true)]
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
