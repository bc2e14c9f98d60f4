namespace RailEnterprise.Core.Persistence;

/// <summary>Dati dell'intestazione di un salvataggio, leggibili senza decomprimere il corpo.</summary>
public sealed record SaveInfo(
    int FormatVersion,
    string GameVersion,
    ulong DataHash,
    ulong StateHash,
    long Tick,
    string Date,
    string CompanyName,
    ulong Seed,
    int SizeKm,
    string Difficulty);
