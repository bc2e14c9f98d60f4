/*
 * Holds one exposition record read by System.Text.Json; every member is required, and the name
 * comes from the name_it key.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data
{
    public sealed class ExpositionDef
    {
        public required string Id { get; init; }
        [JsonPropertyName("name_it")] public required string NameIt { get; init; }
        public required long Reward { get; init; }
        public required int Prestige { get; init; }
    }
}
