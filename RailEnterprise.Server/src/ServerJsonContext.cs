using System.Text.Json.Serialization;

namespace RailEnterprise.Server;

/// Contesto JSON generato a compile time per le risposte REST dell'archivio.
[JsonSerializable(typeof(SaveDto))]
[JsonSerializable(typeof(List<SaveDto>))]
internal sealed partial class ServerJsonContext : JsonSerializerContext
{
}
