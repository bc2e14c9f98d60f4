using RailEnterprise.Core;

namespace RailEnterprise.Server;

/// <summary>
/// Configurazione del server dedicato. Un flag da linea di comando ha la
/// precedenza sulla variabile d'ambiente, che ha la precedenza sul default.
/// <c>--local</c> sposta la cartella dati predefinita sotto
/// %LocalAppData%\RailEnterprise.
/// </summary>
public sealed class ServerConfig
{
    /// <summary>Porta TCP di ascolto (default 7400).</summary>
    public int Port { get; init; } = 7400;

    /// <summary>Token pre-condiviso dei client.</summary>
    public string Token { get; init; } = "";

    /// <summary>Modo locale (--local).</summary>
    public bool Local { get; init; }

    /// <summary>Probe del compose (--healthcheck).</summary>
    public bool HealthCheck { get; init; }

    /// <summary>Percorso di registrazione opzionale (--record/RE_RECORD).</summary>
    public string? RecordPath { get; init; }

    /// <summary>Cartella dati.</summary>
    public string DataDir { get; init; } = "/data";

    /// <summary>Cartella dei salvataggi sotto la cartella dati.</summary>
    public string SavesDir => Path.Combine(DataDir, "saves");

    /// <summary>Durata del tick in millisecondi.</summary>
    public int TickMs { get; init; } = 50;

    /// <summary>Intervallo dell'autosalvataggio, in minuti.</summary>
    public int AutosaveMinutes { get; init; } = 10;

    /// <summary>Seme del mondo nuovo.</summary>
    public ulong Seed { get; init; } = 1;

    /// <summary>Lato del mondo nuovo in km.</summary>
    public int MapSizeKm { get; init; } = 128;

    /// <summary>Difficoltà del mondo nuovo.</summary>
    public string Difficulty { get; init; } = "imprenditore";

    /// <summary>Livello di log (RE_LOG_LEVEL).</summary>
    public string LogLevel { get; init; } = "Information";

    /// <summary>Sessioni contemporanee massime.</summary>
    public int MaxSessions { get; init; } = 16;

    /// <summary>
    /// Builds the configuration. Only data dir, record path, port and token accept a command-line
    /// flag; the other settings come from the environment alone.
    /// </summary>
    public static ServerConfig From(string[] args, System.Collections.IDictionary environment)
    {
        // Bare flag, matched anywhere in the arguments.
        var local = args.Contains("--local");
        // Without --data or RE_DATA_DIR, the local flag alone chooses between the per-user folder
        // and /data.
        string dataDir = Arg(args, "--data") ?? Env("RE_DATA_DIR") ?? (local
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RailEnterprise")
            : "/data");
        // Unparseable numbers fall back to their defaults, and TickMs also rejects zero and
        // negatives. MaxSessions is not read here and keeps 16.
        return new ServerConfig
        {
            Local = local,
            HealthCheck = args.Contains("--healthcheck"),
            RecordPath = Arg(args, "--record") ?? Env("RE_RECORD"),
            Port = int.TryParse(Arg(args, "--port") ?? Env("RE_PORT"), out int p) ? p : 7400,
            Token = Arg(args, "--token") ?? Env("RE_TOKEN") ?? "",
            DataDir = dataDir,
            TickMs = int.TryParse(Env("RE_TICK_MS"), out int tick) && tick > 0 ? tick : 50,
            AutosaveMinutes = int.TryParse(Env("RE_AUTOSAVE_MIN"), out int autosaveMinutes) ? autosaveMinutes : 10,
            Seed = ulong.TryParse(Env("RE_SEED"), out ulong seed) ? seed : 1UL,
            MapSizeKm = int.TryParse(Env("RE_MAP_SIZE"), out int size) ? size : 128,
            Difficulty = Env("RE_DIFFICULTY") ?? "imprenditore",
            LogLevel = Env("RE_LOG_LEVEL") ?? "Information",
        };

        string? Arg(string[] a, string name)
        {
            // The loop stops one short of the end, so a flag given as the last argument has no
            // value and counts as absent. The first occurrence wins.
            for (int i = 0; i < a.Length - 1; i++)
            {
                if (a[i] == name)
                {
                    return a[i + 1];
                }
            }
            return null;
        }

        // An empty or non-string value counts as unset and falls through to the next source.
        string? Env(string name) => environment[name] is string s && s.Length > 0 ? s : null;
    }
}
