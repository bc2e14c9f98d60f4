/*
 * Declares a System.Text.Json serializer context whose source generator emits serialization
 * metadata for each listed game-data file type. Callers pass the generated typed info, such as
 * DataJsonContext.Default.GoodsFile, when reading or writing those files, so every file is handled
 * under the single set of options below.
 */
#pragma warning disable CS1591 // JsonSerializerContext generated types
#nullable disable

namespace RailEnterprise.Core.Data
{
    // Reading is strict: property names match case-insensitively, but comments, trailing commas,
    // JSON properties with no matching member and numbers written as quoted strings all throw
    // JsonException. Writing uses camelCase names, enum names instead of integers, and indented
    // output.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(
        PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        UseStringEnumConverter = true,
        ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Disallow,
        AllowTrailingCommas = false,
        UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
        NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
        WriteIndented = true)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.GoodsFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.IndustriesFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.VehiclesFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.ErasFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.TiersFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.BalanceFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.DifficultyFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.ConstructionFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.MaintenanceFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.AiFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.ContractsFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.RegionsFile))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Data.DifficultyDef))]
    public sealed partial class DataJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
