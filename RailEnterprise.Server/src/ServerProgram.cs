using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Hosting;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Protocol.Messages;

namespace RailEnterprise.Server;

/// Entrypoint del processo server. Due modalità, selezionate dagli argomenti:
///   - dedicato (default): sta in ascolto su `Port`;
///   - --local: ascolta su `Port 0` (effimera; il sistema sceglie la porta) e stampa `LISTENING <porta>`
///     su stdout.
public static class ServerProgram
{
    private static readonly ServerJsonContext Json = new(new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    });

    public static int Main(string[] args)
    {
        var config = ServerConfig.From(args, Environment.GetEnvironmentVariables());

        // Sonda per l'healthcheck: termina con 0 se risponde /health, altrimenti 1.
        if (config.HealthCheck)
            return HealthCheck(config);

        using var app = Build(config, args);
        // Start must come before reading the addresses: with port 0 the actual port exists only
        // once the socket is bound.
        app.Start();

        // La porta vera: con --local è effimera (port 0), va scritta dove il client sappia leggerla.
        if (config.Local)
        {
            var addresses = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
                .Features.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>()!.Addresses;
            var port = new Uri(addresses.First()).Port;
            Console.Out.WriteLine($"LISTENING {port}");
            // Flush right away so the client waiting on stdout gets the line even when the output
            // is redirected and buffered.
            Console.Out.Flush();
        }

        // Lo spegnimento passa da GameHost.Dispose, agganciato ad ApplicationStopping.
        app.WaitForShutdown();
        return 0;
    }

    /// `world` e `data` facoltativi sostituiscono il mondo e i dati predefiniti.
    public static WebApplication Build(ServerConfig config, string[]? args = null, World? world = null,
        GameData? data = null)
    {
        var builder = WebApplication.CreateSlimBuilder(args ?? []);

        // I log vanno su stdout, in JSON.
        builder.Logging.ClearProviders();
        builder.Logging.AddJsonConsole(o =>
        {
            o.IncludeScopes = false;
            o.TimestampFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
            o.UseUtcTimestamp = true;
            o.JsonWriterOptions = new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        });
        // An unrecognized level name, in any case, falls back to Information.
        builder.Logging.SetMinimumLevel(Enum.TryParse<LogLevel>(config.LogLevel, ignoreCase: true, out var level)
            ? level
            : LogLevel.Information);

        // With --local the port is 0, so the OS picks a free port on loopback only. The real port
        // is read back from the server addresses after Start.
        builder.WebHost.UseUrls(config.Local ? "http://127.0.0.1:0" : $"http://0.0.0.0:{config.Port}");

        // La casella con il puntatore all'host, riempita a fine `Build`.
        builder.Services.AddSingleton<HostHolder>();
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            // Inserted at position 0 so the source-generated context is consulted before any other
            // resolver in the chain.
            o.SerializerOptions.TypeInfoResolverChain.Insert(0, ServerJsonContext.Default);
            o.SerializerOptions.Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
        });

        var app = builder.Build();
        var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("RailEnterprise.Server");

        data ??= GameData.LoadDefault();
        log.LogInformation("Dati caricati: hash {Hash:x16}", data.Hash);
        var host = new GameHost(config, data, log, world);
        // The game loop starts only once the server is listening, and the host is disposed when
        // shutdown begins.
        app.Lifetime.ApplicationStarted.Register(host.Start);
        app.Lifetime.ApplicationStopping.Register(host.Dispose);

        app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(30) });

        app.Map("/ws", context => SessionEndpoint.HandleAsync(context, host, log));
        app.MapGet("/health", () => host.Healthy ? Results.Text("ok") : Results.Text("ciclo di gioco fermo", statusCode: StatusCodes.Status503ServiceUnavailable));
        app.MapGet("/metrics", () => Results.Text(host.Metrics(), "text/plain; version=0.0.4"));

        // Archivio dei salvataggi: lista, download e salvataggio immediato via REST. Con un token
        // impostato chiede lo stesso delle sessioni, come `Authorization: Bearer <token>`.
        app.Use(async (context, next) =>
        {
            if (config.Token.Length > 0 && context.Request.Path.StartsWithSegments("/api/saves")
                && !GameHost.FixedTimeEquals(context.Request.Headers.Authorization.ToString(), "Bearer " + config.Token))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next(context);
        });
        app.MapGet("/api/saves", () => Results.Json(host.Saves.List().Select(SaveDto.From).ToList(), Json.ListSaveDto));
        // An unknown id returns 404.
        app.MapGet("/api/saves/{id}", (string id) => host.Saves.Exists(id)
            ? Results.File(host.Saves.PathOf(id), "application/octet-stream", Path.GetFileName(host.Saves.PathOf(id)))
            : Results.NotFound());
        app.MapPost("/api/saves", async (string? name) =>
        {
            // A null, empty or whitespace-only name becomes "partita".
            var meta = await host.InvokeAsync(_ => host.SaveNow(string.IsNullOrWhiteSpace(name) ? "partita" : name));
            return Results.Json(SaveDto.From(meta), Json.SaveDto, statusCode: StatusCodes.Status201Created);
        });

        app.Services.GetRequiredService<HostHolder>().Host = host;
        return app;
    }

    /// Modalità `--healthcheck`: niente host né socket, solo la richiesta su loopback.
    private static int HealthCheck(ServerConfig config)
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(4) };
            // Any non-2xx status or exception, including the 4-second timeout and a refused
            // connection, yields exit code 1.
            var response = http.GetAsync($"http://127.0.0.1:{config.Port}/health").GetAwaiter().GetResult();
            return response.IsSuccessStatusCode ? 0 : 1;
        }
        catch (Exception)
        {
            return 1;
        }
    }
}

/// La casella del puntatore all'host, da riempire a fine `Build`.
public sealed class HostHolder
{
    /// <summary>
    /// Null until the end of Build; do not read it while the app is still being built.
    /// </summary>
    public GameHost? Host { get; set; }
}

/// Una riga dell'archivio per il client: metadati e niente altro (il contenuto non gli serve).
public sealed record SaveDto(string Id, string Name, string GameDate, long SizeBytes, long SavedUnixMs, bool Autosave)
{
    public static SaveDto From(SaveInfo s) => new(s.SaveId, s.Name, s.GameDate, s.SizeBytes, s.SavedUnixMs, s.Autosave);
}
