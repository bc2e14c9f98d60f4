using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

// Trasporto mercantile del mondo (DATA_FORMAT.md §6.8): le richieste di trasporto a
// pagamento che il mondo presenta.

public sealed class ContractsFile
{
    /// <summary>
    /// Optional: when the "$schema" key is absent, the property stays null.
    /// </summary>
    [JsonPropertyName("$schema")]
    public string? Schema { get; init; }
    public required int Version { get; init; }
    public required ContractGenerationParams Generation { get; init; }
    public required List<ContractTemplateDef> Templates { get; init; }
    public required List<ExpositionDef> Expositions { get; init; }
}

public sealed class ContractGenerationParams
{
    /// <summary>Richieste di trasporto presentate al mondo per anno di gioco.</summary>
    public required double PerYear { get; init; }
    /// <summary>Numero massimo di richieste di trasporto aperte.</summary>
    public required int MaxOpen { get; init; }
    /// <summary>Ogni quanti anni un'esposizione si apre.</summary>
    public required int ExpoEveryYears { get; init; }
}
