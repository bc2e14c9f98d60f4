using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

/// <summary>Passo del percorso di un treno: una linea, da una stazione
/// alla successiva, con il tempo di viaggio.</summary>
public readonly record struct Hop(LineId Line, StationId From, StationId To, double Minutes);
