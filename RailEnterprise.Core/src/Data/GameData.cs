/*
 * Loads twelve JSON definition files from an `IDataSource` and builds one `GameData`. Each file is
 * checked against its schema and deserialized with source-generated type info. Errors from all
 * files go into one list and are thrown together as a `DataValidationException`: once after
 * reading, and again after `DataValidator` checks the assembled data. Every file that passes its
 * schema is rewritten in compact form into a shared buffer in a fixed order, and that buffer is
 * hashed with XxHash64 to give `Hash`. The last step, `Index`, assigns list positions and builds
 * the id dictionaries that all lookups depend on.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Data;

public sealed class GameData
{
    /// <summary>
    /// Lists the same twelve names, in the same order, that `Load` reads.
    /// </summary>
    public static readonly string[] FileNames =
    {
        "goods.json", "industries.json", "vehicles.json", "eras.json", "tiers.json", "balance.json",
        "difficulty.json", "construction.json", "maintenance.json", "ai.json", "contracts.json", "regions.json"
    };

    public required IReadOnlyList<GoodDef> Goods { get; init; }
    public required IReadOnlyList<IndustryDef> Industries { get; init; }
    public required IReadOnlyList<VehicleDef> Vehicles { get; init; }
    public required ErasFile Eras { get; init; }
    public required TiersFile Tiers { get; init; }
    public required BalanceFile Balance { get; init; }
    public required DifficultyFile Difficulty { get; init; }
    public required ConstructionFile Construction { get; init; }
    public required MaintenanceFile Maintenance { get; init; }
    public required AiFile Ai { get; init; }
    public required ContractsFile Contracts { get; init; }
    public required RegionsFile Regions { get; init; }

    /// <summary>
    /// XxHash64 of the canonical bytes built during `Load`. Files are rewritten without
    /// indentation, so whitespace-only edits leave it unchanged, while reordered keys, edited
    /// values or a different read order change it.
    /// </summary>
    public ulong Hash { get; private init; }
    /// <summary>
    /// Good indices for the ids "spare_parts" and "machinery", set by `Index`. The dictionary
    /// indexer throws KeyNotFoundException if either id is missing.
    /// </summary>
    public int SparePartsGood { get; private set; }
    public int MachineryGood { get; private set; }

    public int GoodCount => Goods.Count;

    /// <summary>
    /// These start empty and are replaced by `Index`. Ids are compared ordinally, so lookups are
    /// case-sensitive.
    /// </summary>
    private Dictionary<string, int> _goodIndex = new(StringComparer.Ordinal);
    private Dictionary<string, int> _industryIndex = new(StringComparer.Ordinal);
    private Dictionary<string, int> _vehicleIndex = new(StringComparer.Ordinal);

    public GoodDef Good(string id) => Goods[GoodIndex(id)];

    public int GoodIndex(string id)
    {
        if (!_goodIndex.TryGetValue(id, out var index))
            throw new KeyNotFoundException("Bene sconosciuto: " + id);
        return index;
    }

    /// <summary>
    /// Non-throwing form of `GoodIndex`. It returns false, with `index` set to 0, for an unknown
    /// id.
    /// </summary>
    public bool TryGoodIndex(string id, out int index) => _goodIndex.TryGetValue(id, out index);

    public IndustryDef Industry(string id)
    {
        if (!_industryIndex.TryGetValue(id, out var index))
            throw new KeyNotFoundException("Industria sconosciuta: " + id);
        return Industries[index];
    }

    public bool TryIndustry(string id, out IndustryDef? def)
    {
        // `def` is null and the result is false when the id is unknown.
        def = _industryIndex.TryGetValue(id, out var index) ? Industries[index] : null;
        return def != null;
    }

    public VehicleDef Vehicle(string id)
    {
        if (!_vehicleIndex.TryGetValue(id, out var index))
            throw new KeyNotFoundException("Veicolo sconosciuto: " + id);
        return Vehicles[index];
    }

    public bool TryVehicle(string id, out VehicleDef? def)
    {
        def = _vehicleIndex.TryGetValue(id, out var index) ? Vehicles[index] : null;
        return def != null;
    }

    /// <summary>
    /// Linear search over the presets by exact id. If ids repeat, the first match wins.
    /// </summary>
    public DifficultyDef DifficultyPreset(string id) =>
        Difficulty.Presets.FirstOrDefault(p => p.Id == id)
        ?? throw new KeyNotFoundException("Difficoltà sconosciuta: " + id);

    public static GameData LoadDefault() => Load(DirectoryDataSource.FindDefault());

    public static GameData Load(IDataSource source)
    {
        // A single error list is shared by every `Read` call, so one load reports problems in all
        // files at once.
        var errors = new List<string>();
        var canonical = new ArrayBufferWriter<byte>();

        // The order of these calls fixes the order of records in `canonical`, and therefore the
        // value of `Hash`.
        var goods = Read(source, "goods.json", DataJsonContext.Default.GoodsFile, errors, canonical);
        var industries = Read(source, "industries.json", DataJsonContext.Default.IndustriesFile, errors, canonical);
        var vehicles = Read(source, "vehicles.json", DataJsonContext.Default.VehiclesFile, errors, canonical);
        var eras = Read(source, "eras.json", DataJsonContext.Default.ErasFile, errors, canonical);
        var tiers = Read(source, "tiers.json", DataJsonContext.Default.TiersFile, errors, canonical);
        var balance = Read(source, "balance.json", DataJsonContext.Default.BalanceFile, errors, canonical);
        var difficulty = Read(source, "difficulty.json", DataJsonContext.Default.DifficultyFile, errors, canonical);
        var construction = Read(source, "construction.json", DataJsonContext.Default.ConstructionFile, errors, canonical);
        var maintenance = Read(source, "maintenance.json", DataJsonContext.Default.MaintenanceFile, errors, canonical);
        var ai = Read(source, "ai.json", DataJsonContext.Default.AiFile, errors, canonical);
        var contracts = Read(source, "contracts.json", DataJsonContext.Default.ContractsFile, errors, canonical);
        var regions = Read(source, "regions.json", DataJsonContext.Default.RegionsFile, errors, canonical);

        // Each failure path in `Read` adds an error, so getting past this check means every file
        // was read and the `!` below holds.
        if (errors.Count > 0)
            throw new DataValidationException(errors);

        var data = new GameData
        {
            Goods = goods!.Goods,
            Industries = industries!.Industries,
            Vehicles = vehicles!.Vehicles,
            Eras = eras!,
            Tiers = tiers!,
            Balance = balance!,
            Difficulty = difficulty!,
            Construction = construction!,
            Maintenance = maintenance!,
            Ai = ai!,
            Contracts = contracts!,
            Regions = regions!,
            Hash = XxHash64.Hash(canonical.WrittenSpan, 0ul),
        };

        // Cross-file checks run on the assembled data before indexing. They append to the same
        // list.
        DataValidator.Validate(data, errors);
        if (errors.Count > 0)
            throw new DataValidationException(errors);

        // `Index` looks up recipe and vehicle good ids with the dictionary indexer, which throws
        // on an unknown id, so it runs only after validation has passed.
        data.Index();
        return data;
    }

    private static T? Read<T>(IDataSource source, string file, JsonTypeInfo<T> typeInfo, List<string> errors, ArrayBufferWriter<byte> canonical)
        where T : class
    {
        if (!source.Exists(file))
        {
            errors.Add(file + ": file mancante in " + source.Description);
            return null;
        }

        // For example, "goods.json" becomes "schema/goods.schema.json".
        var schemaPath = "schema/" + file.Replace(".json", ".schema.json", StringComparison.Ordinal);
        if (!source.Exists(schemaPath))
        {
            errors.Add(file + ": schema mancante (" + schemaPath + ")");
            return null;
        }

        try
        {
            // Malformed JSON in either text throws JsonException, which the catch below turns into
            // an error entry. Both documents are disposed when the try block exits.
            using var document = JsonDocument.Parse(source.ReadText(file));
            using var schema = JsonDocument.Parse(source.ReadText(schemaPath));

            var schemaErrors = JsonSchemaValidator.Validate(document.RootElement, schema.RootElement);
            foreach (var error in schemaErrors)
                errors.Add(file + ": " + error);
            // A file that fails its schema is neither hashed nor deserialized.
            if (schemaErrors.Count > 0)
                return null;

            // Each record is the file name, a newline, the compact JSON, and another newline. For
            // example: "goods.json\n{...}\n".
            canonical.Write<byte>(Encoding.UTF8.GetBytes(file));
            canonical.Write("\n"u8);
            // Disposing the writer flushes its bytes into `canonical`, so the closing newline
            // lands after the JSON and not before it.
            using (var writer = new Utf8JsonWriter(canonical, new JsonWriterOptions { Indented = false }))
            {
                document.RootElement.WriteTo(writer);
            }
            canonical.Write("\n"u8);

            // A missing `required` property makes deserialization throw JsonException, which is
            // reported like a parse error.
            return JsonSerializer.Deserialize(document.RootElement, typeInfo);
        }
        catch (JsonException ex)
        {
            errors.Add(file + ": " + ex.Message);
            return null;
        }
    }

    private void Index()
    {
        // If ids repeat, the later entry overwrites the earlier one in the dictionary, while each
        // definition still keeps its own position in `Index`.
        _goodIndex = new Dictionary<string, int>(StringComparer.Ordinal);
        for (int i = 0; i < Goods.Count; i++)
        {
            Goods[i].Index = i;
            _goodIndex[Goods[i].Id] = i;
        }

        _industryIndex = new Dictionary<string, int>(StringComparer.Ordinal);
        for (int i = 0; i < Industries.Count; i++)
        {
            var industry = Industries[i];
            industry.Index = i;
            _industryIndex[industry.Id] = i;
            // Resolves recipe good ids to indices once, so the simulation can use integer indices.
            foreach (var input in industry.Recipe.Inputs)
                input.GoodIndex = _goodIndex[input.Good];
            foreach (var output in industry.Recipe.Outputs)
                output.GoodIndex = _goodIndex[output.Good];
        }

        _vehicleIndex = new Dictionary<string, int>(StringComparer.Ordinal);
        for (int i = 0; i < Vehicles.Count; i++)
        {
            var vehicle = Vehicles[i];
            vehicle.Index = i;
            _vehicleIndex[vehicle.Id] = i;
            // A vehicle with no `Goods` list gets an empty index array, so `GoodIndices` is never
            // null after this point.
            vehicle.GoodIndices = vehicle.Goods?.Select(g => _goodIndex[g]).ToArray() ?? Array.Empty<int>();
        }

        // Each track class's `Index` is set to its position in the `Eras.TrackClasses` list.
        for (int i = 0; i < Eras.TrackClasses.Count; i++)
            Eras.TrackClasses[i].Index = i;

        SparePartsGood = _goodIndex["spare_parts"];
        MachineryGood = _goodIndex["machinery"];
    }
}
