/*
 * Serves game-data text from a path-to-content dictionary, turning backslashes into forward
 * slashes before lookup so callers can pass either separator. Snapshot builds such a dictionary
 * from every JSON file under a folder source, ready to pass to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RailEnterprise.Core.Data;

/// <summary>Dati di gioco tenuti in memoria, per gli asset embedded in un'applicazione autonoma.</summary>
public sealed class MemoryDataSource : IDataSource
{
    private readonly IReadOnlyDictionary<string, string> files;
    private readonly string description;

    public MemoryDataSource(IReadOnlyDictionary<string, string> files, string description = "memoria")
    {
        this.files = files;
        this.description = description;
    }

    public string Description => description;

    /// <summary>
    /// Keys are expected with forward slashes, since only the queried path is normalised, never the
    /// dictionary's keys.
    /// </summary>
    public bool Exists(string relativePath) => files.ContainsKey(Normalize(relativePath));

    public string ReadText(string relativePath)
    {
        if (!files.TryGetValue(Normalize(relativePath), out var text))
        {
            // A missing entry throws the same exception type as a missing file on disk, reporting
            // the caller's unnormalised path.
            throw new FileNotFoundException(relativePath);
        }

        return text;
    }

    private static string Normalize(string path) => path.Replace('\\', '/');

    /// <summary>Carica in memoria tutti i file JSON di una sorgente su cartella.</summary>
    public static Dictionary<string, string> Snapshot(DirectoryDataSource source)
    {
        // Ordinal comparison keeps keys case-sensitive, so Lines/a.json and lines/a.json stay
        // distinct entries.
        var snapshot = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var file in Directory.EnumerateFiles(source.Root, "*.json", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(source.Root, file).Replace('\\', '/');
            snapshot[relative] = File.ReadAllText(file);
        }

        return snapshot;
    }
}
