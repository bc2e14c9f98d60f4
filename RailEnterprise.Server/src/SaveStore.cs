using System.Globalization;
using System.IO.Compression;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Persistence;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Protocol.Messages;
using SaveInfo = RailEnterprise.Protocol.Messages.SaveInfo;

namespace RailEnterprise.Server;

/// <summary>
/// Salvataggi compressi del mondo, uno per file in
/// <c>{dataDir}/saves/{id}.vfsave</c>. L'id del file è lo stesso ovunque:
/// uscita del comando <c>save</c>, <c>SaveInfo.SaveId</c> e argomento di
/// <c>save load {id}</c>.
/// Autosalvataggi in rotazione con prefisso riservato: <c>save load autosave-…</c>.
/// </summary>
public sealed class SaveStore
{
    /// <summary>Estensione dei salvataggi.</summary>
    public const string Extension = ".vfsave";

    /// <summary>Prefisso riservato agli autosalvataggi in rotazione.</summary>
    public const string AutosavePrefix = "autosave-";

    /// <summary>Autosalvataggi tenuti dalla rotazione.</summary>
    public const int AutosaveKeep = 5;

    private readonly string _gameVersion;

    public SaveStore(string directory, string gameVersion)
    {
        _gameVersion = gameVersion;
        Directory = directory;
    }

    public string Directory { get; }

    /// <summary>Percorso del salvataggio con questo id (sanificato come nome di file).</summary>
    public string PathOf(string id) => Path.Combine(Directory, SaveFile.SafeFileName(id) + Extension);

    public bool Exists(string id) => File.Exists(PathOf(id));

    /// <summary>Salva con nome manuale, id nel formato nome-aaaammgg-hhmmss (UTC).</summary>
    public SaveInfo Save(World w, string name)
    {
        // Write puts the file straight into this directory, so the directory must exist first.
        System.IO.Directory.CreateDirectory(Directory);
        string stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        // The id has one-second resolution. Two saves with the same name in the same second get
        // the same id, and the later one replaces the earlier.
        string id = SaveFile.SafeFileName(name) + "-" + stamp;
        return Write(w, id);
    }

    /// <summary>Autosalvataggio in rotazione: tiene solo i <see cref="AutosaveKeep"/> più recenti.</summary>
    public SaveInfo Autosave(World w)
    {
        System.IO.Directory.CreateDirectory(Directory);
        // Milliseconds keep back-to-back autosaves distinct. The fixed-width stamp also sorts by
        // time under ordinal comparison.
        string stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture);
        SaveInfo info = Write(w, AutosavePrefix + stamp);
        // This runs after the write, so the new autosave is one of the five kept. Saves are
        // ordered by last write time, then by id, both newest first; everything past the fifth is
        // deleted.
        var rotated = List()
            .Where(s => s.Autosave)
            .OrderByDescending(s => s.SavedUnixMs)
            .ThenByDescending(s => s.SaveId, StringComparer.Ordinal)
            .Skip(AutosaveKeep);
        foreach (SaveInfo stale in rotated)
        {
            File.Delete(PathOf(stale.SaveId));
        }
        return info;
    }

    /// <summary>
    /// Writes to a temporary file, then renames it over the target. A failed write leaves any
    /// earlier save with this id intact.
    /// </summary>
    private SaveInfo Write(World w, string id)
    {
        string path = PathOf(id);
        // The ".tmp" suffix keeps the partial file out of List's "*.vfsave" match.
        string tmp = path + ".tmp";
        SaveFile.SaveToFile(w, tmp, _gameVersion, CompressionLevel.Optimal);
        File.Move(tmp, path, overwrite: true);
        // The header is read back at once. A file that cannot be described is reported as an
        // IOException rather than returned as a save.
        return Describe(path) ?? throw new IOException("Salvataggio illeggibile: " + path);
    }

    /// <summary>
    /// Carica da file. Le eccezioni di salvataggio corrotto, di versione o di
    /// dati diversi arrivano al chiamante.
    /// </summary>
    public World Load(GameData data, string id) => SaveFile.LoadFromFile(data, PathOf(id));

    /// <summary>Salvataggi validi nella directory, dal più recente: ordine deterministico (data, id ordinale).</summary>
    public List<SaveInfo> List()
    {
        // A missing saves directory means there are no saves, not an error.
        if (!System.IO.Directory.Exists(Directory))
        {
            return [];
        }
        var result = new List<SaveInfo>();
        foreach (string file in System.IO.Directory.GetFiles(Directory, "*" + Extension))
        {
            SaveInfo? info = Describe(file);
            if (info is not null)
            {
                result.Add(info);
            }
        }
        // Newest first by file modification time; equal times fall back to ascending ordinal id.
        result.Sort((a, b) =>
            b.SavedUnixMs != a.SavedUnixMs ? b.SavedUnixMs.CompareTo(a.SavedUnixMs)
            : string.CompareOrdinal(a.SaveId, b.SaveId));
        return result;
    }

    /// <summary>L'autosalvataggio più recente, per il ripristino all'avvio del server.</summary>
    public string? LatestAutosave() => List().FirstOrDefault(s => s.Autosave)?.SaveId;

    /// <summary>
    /// Legge solo la testa del file (al massimo 4096 byte) per il
    /// <see cref="SaveInfo"/>: niente decompressione del mondo. La validazione
    /// completa avviene a ogni caricamento.
    /// </summary>
    private static SaveInfo? Describe(string path)
    {
        try
        {
            var fi = new FileInfo(path);
            using FileStream fs = File.OpenRead(path);
            // Files under 4096 bytes are read whole.
            byte[] head = new byte[(int)Math.Min(fi.Length, 4096)];
            fs.ReadExactly(head);
            RailEnterprise.Core.Persistence.SaveInfo sf = SaveFile.ReadInfo(head);
            // The id is the file name, not anything stored inside the file, so renaming the file
            // renames the save.
            string id = Path.GetFileNameWithoutExtension(path);
            // SavedUnixMs is the file's modification time, not the in-game date.
            return new SaveInfo
            {
                SaveId = id,
                Name = sf.CompanyName,
                GameDate = sf.Date,
                SizeBytes = fi.Length,
                SavedUnixMs = new DateTimeOffset(fi.LastWriteTimeUtc).ToUnixTimeMilliseconds(),
                Autosave = id.StartsWith(AutosavePrefix, StringComparison.Ordinal),
            };
        }
        catch (Exception)
        {
            return null; // file non conforme, ignorato dalla list
        }
    }
}
