/*
 * Resolves game-data files against one absolute folder. That folder is found by checking an
 * environment variable, then the executable's data subfolder, then each ancestor of the working
 * directory, and the first one containing goods.json wins.
 */
using System;
using System.IO;

namespace RailEnterprise.Core.Data;

/// <summary>Legge i dati di gioco direttamente da una cartella tramite il suo percorso.</summary>
public sealed class DirectoryDataSource : IDataSource
{
    public DirectoryDataSource(string root)
    {
        // Resolving once keeps later reads independent of any change to the working directory.
        Root = Path.GetFullPath(root);
    }

    public string Root { get; }
    public string Description => Root;

    public bool Exists(string relativePath) => File.Exists(Path.Combine(Root, relativePath));

    public string ReadText(string relativePath) => File.ReadAllText(Path.Combine(Root, relativePath));

    /// <summary>Cartella dei dati: variabile d'ambiente, poi la cartella di esecuzione, poi cercando verso l'alto.</summary>
    public static DirectoryDataSource FindDefault()
    {
        var env = Environment.GetEnvironmentVariable("RE_GAME_DATA");
        // The variable is ignored unless it points at a folder holding goods.json, so the search
        // falls through to the next choice.
        if (!string.IsNullOrWhiteSpace(env) && File.Exists(Path.Combine(env, "goods.json")))
        {
            return new DirectoryDataSource(env);
        }

        var beside = Path.Combine(AppContext.BaseDirectory, "data");
        if (File.Exists(Path.Combine(beside, "goods.json")))
        {
            return new DirectoryDataSource(beside);
        }

        var dir = new DirectoryInfo(Directory.GetCurrentDirectory());
        // Parent becomes null at the filesystem root, which ends the upward search before the
        // exception below.
        while (dir is not null)
        {
            var candidate = Path.Combine(dir.FullName, "data");
            if (File.Exists(Path.Combine(candidate, "goods.json")))
            {
                return new DirectoryDataSource(candidate);
            }

            dir = dir.Parent;
        }

        throw new DirectoryNotFoundException("Cartella dei dati di gioco non trovata (imposta RE_GAME_DATA)");
    }
}
