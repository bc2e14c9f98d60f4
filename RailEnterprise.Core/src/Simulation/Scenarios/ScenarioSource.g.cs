namespace RailEnterprise.Core.Simulation.Scenarios
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(
        PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
        ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip,
        AllowTrailingCommas = true)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::RailEnterprise.Core.Simulation.Scenarios.ScenarioFile))]
    public sealed partial class ScenarioJsonContext
        : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
