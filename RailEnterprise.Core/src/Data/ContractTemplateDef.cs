/*
 * Defines a contract template that System.Text.Json fills from JSON. Required members must be
 * present when it is built or deserialized, and the two Italian text fields are read from the
 * snake_case keys name_it and text_it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data
{
    public sealed class ContractTemplateDef
    {
        public required string Id { get; init; }
        public required ContractKind Kind { get; init; }
        [JsonPropertyName("name_it")] public required string NameIt { get; init; }
        [JsonPropertyName("text_it")] public required string TextIt { get; init; }
        public required int[] DurationYears { get; init; }
        /// <summary>
        /// These three arrays are not required and have no initializer, so they stay null when the
        /// JSON omits them; callers must check for null.
        /// </summary>
        public int[] MaxMinutes { get; init; }
        public int[] Quantity { get; init; }
        public double[] LengthKm { get; init; }
        public required long Reward { get; init; }
        public required int Prestige { get; init; }
        public required long Penalty { get; init; }
        public required int MinYear { get; init; }
    }
}
