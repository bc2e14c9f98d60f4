/*
 * Tests the game server end to end over loopback WebSocket and HTTP. A shared fixture builds the
 * server through ServerProgram.Build and reads its port back after start. Tests then connect with
 * ProtocolClient, hand over a Hello and read messages until the one they wait for arrives. The
 * main play test feeds every message into a ClientWorld, so the client's copy of the game follows
 * the server through commands, detail requests, pause and save/load. Other tests cover refused
 * handshakes, session resume, the HTTP endpoints behind a bearer token, and a start that resumes
 * the newest autosave while recording commands.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Rail;
using RailEnterprise.Protocol;
using RailEnterprise.Protocol.Client;
using RailEnterprise.Protocol.Messages;
using RailEnterprise.Server;

namespace RailEnterprise.Tests;

/// <summary>One server, built by ServerProgram.Build on a loopback port, shared by the tests.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
    /// <summary>
    /// The same value goes into the server config, into every Hello sent by ConnectAsync, and into
    /// the bearer header for the save archive.
    /// </summary>
    public const string Token = "segreto";
    /// <summary>
    /// Loaded once; its Hash travels in each Hello so the server's data check passes, and flipping
    /// one bit of it gives DataMismatch.
    /// </summary>
    public GameData Data { get; } = GameData.LoadDefault();
    public WebApplication App { get; private set; } = null!;
    public int Port { get; private set; }
    public string SavesDir => Path.Combine(_dir, "saves");
    /// <summary>
    /// A fresh temporary directory per fixture instance, used as the server's DataDir.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("re-server-").FullName;

    public async Task InitializeAsync()
    {
        // Five milliseconds per tick lets game days pass quickly, so daily digests and finished
        // track works arrive well inside the 30-second waits; the map takes the smallest
        // configured size.
        var config = new ServerConfig
        {
            Local = true, Token = Token, DataDir = _dir, TickMs = 5,
            MapSizeKm = Data.Balance.Map.SizesKm.Min(),
        };
        // Built with the fixture's own data so the hash the clients send matches the server's.
        App = ServerProgram.Build(config, data: Data);
        await App.StartAsync();
        // The listening address is only known once the server has started, so the port is read
        // from the first address it reports.
        var addresses = App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses;
        Port = new Uri(addresses.First()).Port;
    }

    public async Task DisposeAsync()
    {
        // Stopped before being disposed.
        await App.StopAsync();
        await App.DisposeAsync();
    }

    /// <summary>
    /// A resume of 0 asks for a new session; a nonzero id asks for that session back, as
    /// DroppedSessionResumesWithItsId does.
    /// </summary>
    public async Task<(ProtocolClient Client, Welcome Welcome)> ConnectAsync(ulong resume = 0)
    {
        var client = await ProtocolClient.ConnectAsync(new Uri($"ws://127.0.0.1:{Port}/ws"));
        var welcome = await client.HandshakeAsync(new Hello { Token = Token, DataHash = Data.Hash, ResumeSessionId = resume });
        return (client, welcome);
    }

    /// <summary>Applies every message to the client world until one satisfies the condition.</summary>
    public static async Task<IMessage> Pump(ProtocolClient client, ClientWorld world, Func<IMessage, bool> done)
    {
        // One timeout spans the whole loop, not each receive, so a condition that never comes true
        // fails the test after 30 seconds instead of hanging it.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (true)
        {
            var m = await client.ReceiveAsync(timeout.Token);
            // Every message is applied before the condition is checked, including ones that do not
            // match, so a condition can read the updated world, as the chunk and town count check
            // does.
            world.Apply(m);
            if (done(m)) return m;
        }
    }

    /// <summary>Reads messages until one of type T matches.</summary>
    public static async Task<T> Next<T>(ProtocolClient client, Func<T, bool>? match = null) where T : IMessage
    {
        // Unlike Pump, nothing is applied to a world and messages of other types are dropped.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (true)
            if (await client.ReceiveAsync(timeout.Token) is T m && (match == null || match(m)))
                return m;
    }
}

/// <summary>
/// All tests in the class share one server and its world, so anything one test builds is still
/// there for the others.
/// </summary>
public class ServerTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    [Fact]
    public async Task HelloGivesWelcomeAndWrongTokenOrVersionIsRejected()
    {
        var (client, welcome) = await server.ConnectAsync();
        await using (client)
        {
            Assert.NotEqual(0UL, welcome.SessionId);
            Assert.False(string.IsNullOrEmpty(welcome.Summary.CompanyName));
            Assert.True(welcome.Summary.WidthCells > 0);
        }
        // Each bad Hello uses its own connection; HandshakeAsync throws SessionRejectedException,
        // whose code must name the cause: wrong token, protocol version 99, or the data hash with
        // its lowest bit flipped.
        foreach (var (hello, code) in new[]
        {
            (new Hello { Token = "sbagliato" }, RejectCode.BadToken),
            (new Hello { Token = ServerFixture.Token, ProtocolVersion = 99 }, RejectCode.ProtocolVersion),
            (new Hello { Token = ServerFixture.Token, DataHash = server.Data.Hash ^ 1 }, RejectCode.DataMismatch),
        })
        {
            await using var other = await ProtocolClient.ConnectAsync(new Uri($"ws://127.0.0.1:{server.Port}/ws"));
            var ex = await Assert.ThrowsAsync<SessionRejectedException>(() => other.HandshakeAsync(hello));
            Assert.Equal(code, ex.Reject.Code);
        }
    }

    [Fact]
    public async Task PlayThroughTheServer()
    {
        var (client, welcome) = await server.ConnectAsync();
        await using var _ = client;
        var world = new ClientWorld(server.Data);
        world.Apply(welcome);

        // Other messages may come first, so the Pong is picked out by its echoed nonce.
        await client.SendAsync(new Ping { Nonce = 77 });
        await ServerFixture.Next<Pong>(client, p => p.Nonce == 77);

        // A viewport brings its chunks; the entities come with the full state.
        var s = welcome.Summary;
        // The centre cell of the map; the subscription covers the 41 by 41 cells around it.
        int cx = s.WidthCells / 2, cy = s.HeightCells / 2;
        await client.SendAsync(new Subscribe { X0 = cx - 20, Y0 = cy - 20, X1 = cx + 20, Y1 = cy + 20 });
        await ServerFixture.Pump(client, world, _ => world.Chunks.Count > 0 && world.Towns.Count > 0);
        Assert.NotEmpty(world.Industries);

        // A command comes back with the client's own seq; a built track arrives as track works.
        uint bad = await client.SendCommandAsync(new TakeLoanCommand(new Money(-5)));
        var refused = (CommandResultMessage)await ServerFixture.Pump(client, world, m => m is CommandResultMessage r && r.Seq == bad);
        Assert.Equal((ushort)CommandError.InvalidArgument, refused.Error);
        // The centre of cell (cx, cy) in metres, that is (cx + 0.5) times the cell size; the
        // second station stands 3 km east of it.
        var centre = new Vec2((cx + 0.5) * s.CellSizeM, (cy + 0.5) * s.CellSizeM);
        var far = centre + new Vec2(3000, 0);
        var stationA = await Command(client, world, new BuildStationCommand(centre, 2));
        var stationB = await Command(client, world, new BuildStationCommand(far, 2));
        var track = new BuildTrackCommand([centre, far]);
        // The client prices the track itself and sends the total as ExpectedCostCents with the
        // command.
        var plan = world.PreviewTrack(track);
        await Command(client, world, track with { ExpectedCostCents = plan.TotalCost.Cents });
        await ServerFixture.Pump(client, world, m => m is TrackWorks);
        Assert.NotEmpty(world.Edges);

        // Once the track is in service: a depot, a train on a line, and the cards that need them.
        await ServerFixture.Pump(client, world, _ => world.Edges.Values.All(e => e.State == (byte)EdgeState.Active));
        // The depot stands 1.5 km east of the centre, halfway towards the second station.
        var depot = await Command(client, world, new BuildDepotCommand(centre + new Vec2(1500, 0), "small"));
        var loco = await Command(client, world, new BuyVehicleCommand("steam_freight", new DepotId(depot.Created[0])));
        var train = await Command(client, world, new ComposeTrainCommand(new DepotId(depot.Created[0]), [new VehicleId(loco.Created[0])]));
        var line = await Command(client, world, new CreateLineCommand("Linea", "#c03030",
            [new LineStop(new StationId(stationA.Created[0])), new LineStop(new StationId(stationB.Created[0]))]));
        await Command(client, world, new AssignTrainCommand(new TrainId(train.Created[0]), new LineId(line.Created[0])));
        await ServerFixture.Pump(client, world, m => m is TrainMotion);
        Assert.NotNull(world.TrainHead(train.Created[0]));
        // All six requests go out before any reply is read. Next drops messages of other types, so
        // the reads below expect the cards back in the order they were asked for.
        foreach (var (kind, target) in new[] { (DetailKind.TrainCard, train.Created[0]), (DetailKind.Workshop, depot.Created[0]),
            (DetailKind.Employment, 0), (DetailKind.Company, 0), (DetailKind.Industry, world.Industries.Keys.First()), (DetailKind.Chronicle, 0) })
            await client.SendAsync(new RequestDetail { Kind = kind, Target = target });
        await ServerFixture.Next<MaintenanceCard>(client);
        await ServerFixture.Next<WorkshopRegister>(client);
        await ServerFixture.Next<EmploymentReport>(client);
        await ServerFixture.Next<CompanyCard>(client);
        await ServerFixture.Next<IndustryCard>(client);
        await ServerFixture.Next<Chronicle>(client);
        // Each day brings its digest and the market tape.
        await ServerFixture.Next<DailyDigest>(client);
        await ServerFixture.Next<MarketTape>(client);

        // Pause: the server tick stops.
        await client.SendAsync(new SetSpeed { Speed = 0 });
        await client.SendAsync(new Ping { Nonce = 1 });
        ulong t1 = (await ServerFixture.Next<Pong>(client, p => p.Nonce == 1)).ServerTick;
        await Task.Delay(300);
        await client.SendAsync(new Ping { Nonce = 2 });
        Assert.Equal(t1, (await ServerFixture.Next<Pong>(client, p => p.Nonce == 2)).ServerTick);
        // Restores normal speed, since the server is shared with the other tests.
        await client.SendAsync(new SetSpeed { Speed = 1 });

        // Save lists the new save; Load sends a new Welcome.
        await client.SendAsync(new Save { Name = "prova" });
        var list = await ServerFixture.Next<SaveList>(client, l => l.Saves.Any(x => x.SaveId.Contains("prova")));
        await client.SendAsync(new Load { SaveId = list.Saves.First(x => x.SaveId.Contains("prova")).SaveId });
        // Loading keeps the session: the new Welcome carries the same id.
        Assert.Equal(welcome.SessionId, (await ServerFixture.Next<Welcome>(client)).SessionId);
    }

    private static async Task<CommandResultMessage> Command(ProtocolClient client, ClientWorld world, GameCommand command)
    {
        // Waits for the result with this seq while applying every other message to the world; an
        // Error of 0 means success, and the server's message is shown on failure.
        uint seq = await client.SendCommandAsync(command);
        var r = (CommandResultMessage)await ServerFixture.Pump(client, world, m => m is CommandResultMessage r && r.Seq == seq);
        Assert.True(r.Error == 0, r.Message);
        return r;
    }

    [Fact]
    public async Task DroppedSessionResumesWithItsId()
    {
        var (client, welcome) = await server.ConnectAsync();
        // Dropping the connection and waiting a moment lets the server see the session as
        // disconnected before the resume attempt.
        await client.DisposeAsync();
        await Task.Delay(200);
        var (again, resumed) = await server.ConnectAsync(welcome.SessionId);
        await using var _ = again;
        Assert.Equal(welcome.SessionId, resumed.SessionId);
    }

    [Fact]
    public async Task HttpEndpointsAndHealthcheck()
    {
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{server.Port}") };
        // Health and metrics answer without a token; the metrics come back as text with TYPE
        // lines.
        Assert.Equal(HttpStatusCode.OK, (await http.GetAsync("/health")).StatusCode);
        string metrics = await http.GetStringAsync("/metrics");
        Assert.Contains("# TYPE ticks_total gauge", metrics);
        Assert.Contains("sessions ", metrics);

        // The save archive asks for the sessions' token.
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.PostAsync("/api/saves?name=rest", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("/api/saves")).StatusCode);
        http.DefaultRequestHeaders.Authorization = new("Bearer", ServerFixture.Token);
        var post = await http.PostAsync("/api/saves?name=rest", null);
        Assert.Equal(HttpStatusCode.Created, post.StatusCode);
        // The id of the new save is read from the JSON body of the Created response, then looked
        // for in the list and downloaded.
        string id = System.Text.Json.JsonDocument.Parse(await post.Content.ReadAsStringAsync()).RootElement.GetProperty("id").GetString()!;
        Assert.Contains($"\"id\":\"{id}\"", await http.GetStringAsync("/api/saves"));
        Assert.NotEmpty(await http.GetByteArrayAsync($"/api/saves/{id}"));
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/api/saves/nessuno")).StatusCode);

        // The healthcheck mode of Main returns 0 when a server answers on the given port and 1 for
        // port 1, where nothing listens.
        Assert.Equal(0, ServerProgram.Main(["--healthcheck", "--port", server.Port.ToString()]));
        Assert.Equal(1, ServerProgram.Main(["--healthcheck", "--port", "1"]));
    }
}

public class ServerStartTests
{
    [Fact]
    public async Task StartResumesTheNewestAutosaveAndRecordsCommands()
    {
        // The autosaves are written into the directory before the server starts there.
        string dir = Directory.CreateTempSubdirectory("re-start-").FullName;
        var store = new SaveStore(Path.Combine(dir, "saves"), "test");
        var w = TestWorld.Create();
        // Two more autosaves than AutosaveKeep are written, yet the list keeps only AutosaveKeep
        // of them.
        for (int i = 0; i < SaveStore.AutosaveKeep + 2; i++)
        {
            w.RunDays(1);
            store.Autosave(w);
        }
        Assert.Equal(SaveStore.AutosaveKeep, store.List().Count(s => s.Autosave));

        string log = Path.Combine(dir, "comandi.log");
        // No Token is set, so the default Hello below is accepted; RecordPath turns on the command
        // log.
        var app = ServerProgram.Build(new ServerConfig { Local = true, DataDir = dir, TickMs = 1000, RecordPath = log }, data: TestWorld.Data);
        await app.StartAsync();
        int port = new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First()).Port;
        await using (var client = await ProtocolClient.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/ws")))
        {
            var welcome = await client.HandshakeAsync(new Hello());
            // The greeting carries the date of the last autosave written, so the server resumed
            // the newest one.
            Assert.Equal(w.Clock.Date.ToString(), welcome.Summary.Date);
            uint seq = await client.SendCommandAsync(new TakeLoanCommand(new Money(1000_00)));
            Assert.Equal(0, (await ServerFixture.Next<CommandResultMessage>(client, r => r.Seq == seq)).Error);

            // A new game replaces the world and greets again; the recording ends with the world
            // that it started from.
            await client.SendAsync(new NewGame { Seed = 5, SizeKm = 16 });
            Assert.Equal(5UL, (await ServerFixture.Next<Welcome>(client)).Summary.Seed);
            seq = await client.SendCommandAsync(new TakeLoanCommand(new Money(1000_00)));
            Assert.Equal(0, (await ServerFixture.Next<CommandResultMessage>(client, r => r.Seq == seq)).Error);
        }
        await app.StopAsync();
        await app.DisposeAsync();

        // Only the loan taken before the new game was recorded, and the log's start save has the
        // resumed autosave's date, so the recording covers only the world it started from.
        var recorded = Assert.Single(CommandLogFile.ReadAll(File.ReadAllBytes(log)));
        Assert.IsType<TakeLoanCommand>(recorded.Command);
        Assert.Equal(w.Clock.Date.ToString(), Core.Persistence.SaveFile.ReadInfo(File.ReadAllBytes(log + ".start.vfsave")).Date);
    }
}
