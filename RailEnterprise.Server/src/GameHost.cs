/*
 * Runs one game world on a dedicated loop thread and serves every client session from it:
 * connections only enqueue actions on a concurrent queue, and the loop drains that queue before
 * advancing the simulation, so after Start the world and the session tables are used from that one
 * thread. Each pass turns elapsed wall time into ticks, routes command results, alerts and events,
 * then sends full state, daily digests, hash-based deltas and throttled train motion to connected
 * sessions. Client commands get a server sequence number and the session's company before entering
 * the world, and results find their way back through that number. Dropped sessions wait out a
 * resume window, and volatile or interlocked counters let other threads read health and metrics
 * without entering the loop.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Persistence;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Simulation;
using RailEnterprise.Protocol;
using RailEnterprise.Protocol.Messages;
using EventInfo = RailEnterprise.Protocol.Messages.EventInfo;
using SaveInfo = RailEnterprise.Protocol.Messages.SaveInfo;

namespace RailEnterprise.Server;

/// <summary>
/// Il gioco vive qui: un thread avanza la simulazione e serve le sessioni, mentre le connessioni
/// lo toccano solo agendo sulla coda — il mondo non si tocca mai da due parti insieme. Un client
/// non controlla nulla di per sé: chiede di mettere un comando in coda, e il server lo accetta o
/// lo rifiuta controllando anche a chi appartiene la richiesta — la stessa regola della solitaria.
/// </summary>
/// <remarks>
/// Una sessione che cade non butta via la partita: chi si ricollega entro due minuti riprende
/// da dove era rimasto.
/// Quando i calcoli superano il tempo a disposizione la partita rallenta invece di perdere pezzi;
/// finita la salita, il ritmo torna da sé.
/// </remarks>
public sealed class GameHost : IDisposable
{
    /// <summary>
    /// Speeds a client may request; 0 pauses the loop's tick accumulation, and any value not in
    /// this table is replaced with 1 by SetSpeed handling.
    /// </summary>
    public static readonly byte[] Speeds = [0, 1, 2, 4, 8];
    private const long ResumeWindowMs = 120_000;
    /// <summary>
    /// PublishMotion runs at most once per 100 ms of wall time, so at most ten motion passes a
    /// second whatever the tick rate.
    /// </summary>
    private const long MotionIntervalMs = 100;
    /// <summary>
    /// Soft cap for one TrackWorks message, measured with SendTrack's size estimate rather than
    /// real encoded bytes.
    /// </summary>
    private const int TrackBatchBytes = 1 << 20;

    private readonly ServerConfig _config;
    private readonly GameData _data;
    private readonly ILogger _log;
    private readonly SaveStore _saves;
    /// <summary>
    /// The only way other threads reach the game: Run dequeues and executes these in FIFO order at
    /// the start of every loop pass.
    /// </summary>
    private readonly ConcurrentQueue<Action> _inbox = new();
    /// <summary>
    /// Keyed by the random 64-bit session id; disconnected sessions stay here until Publish expires
    /// them after ResumeWindowMs.
    /// </summary>
    private readonly Dictionary<ulong, Session> _sessions = new();
    /// <summary>
    /// Server sequence number → the session that sent the command and the sequence number that
    /// client used, so a result can be answered in the client's own numbering.
    /// </summary>
    private readonly Dictionary<uint, (Session From, uint ClientSeq)> _pending = new();
    /// <summary>
    /// Every event projected during the current day, consumed and cleared by PublishDaily for the
    /// per-company digest.
    /// </summary>
    private readonly List<EventInfo> _dayEvents = [];
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private World _world;
    private Thread? _thread;
    private volatile bool _stop;
    /// <summary>
    /// Speed requested by a client; _effectiveSpeed is what the loop actually uses and may be lower
    /// while ticks are too slow.
    /// </summary>
    private byte _speed = 1;
    private bool _slow;
    private double _effectiveSpeed = 1;
    /// <summary>
    /// Only grows, across world replacements too, so a result from the new world never matches a
    /// stale pending entry by accident.
    /// </summary>
    private uint _serverSeq;
    private long _lastMotionMs;
    private long _lastAutosaveMs;
    private long _lastHeartbeatMs;
    private double _tickMsEma;
    /// <summary>
    /// Set by successful command results and by the daily pass; Publish runs PublishDeltas only
    /// when it is true.
    /// </summary>
    private bool _publishDirty;
    private bool _dailyDue;
    private bool _monthlyDue;
    /// <summary>
    /// Terrain hash of the last daily check; PublishDaily resends chunks only when the new hash
    /// differs.
    /// </summary>
    private ulong _lastTerrainHash;
    private FileStream? _record;

    // contatori letti da fuori senza toccare lo stato del gioco: le metriche leggono questi
    private volatile int _sessionCount;
    /// <summary>
    /// Written by PublishDaily once per game day, so between days they show the last daily count.
    /// </summary>
    private volatile int _trainCount;
    private volatile int _packetCount;
    private volatile int _contractCount;
    /// <summary>
    /// The tick-time average stored as its 64-bit pattern, so another thread reads the double in
    /// one piece through Interlocked.Read.
    /// </summary>
    private long _tickMsBits;
    private long _ticks;

    /// <summary>
    /// Build metadata after a '+' is dropped, so "1.4.0+build" becomes "1.4.0"; without the
    /// attribute the version is "0.0.0".
    /// </summary>
    public string GameVersion { get; } =
        typeof(GameHost).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion.Split('+')[0] ?? "0.0.0";

    public GameHost(ServerConfig config, GameData data, ILogger log, World? world = null)
    {
        _config = config;
        _data = data;
        _log = log;
        // GameVersion is already set here because property initializers run before the constructor
        // body; _saves and _data must be assigned before InitialWorld, which uses both.
        _saves = new SaveStore(config.SavesDir, GameVersion);
        _world = world ?? InitialWorld();
        _lastTerrainHash = _world.Terrain.ComputeHash();

        // Recording: a header, then a full save of the starting world beside the log, then an
        // empty CommandLog list that the world fills and RunTick drains into the file after every
        // tick.
        if (config.RecordPath is { Length: > 0 } recPath)
        {
            _record = new FileStream(recPath, FileMode.Create, FileAccess.Write, FileShare.Read);
            CommandLogFile.WriteHeader(_record);
            SaveFile.SaveToFile(_world, recPath + ".start.vfsave", GameVersion, CompressionLevel.Optimal);
            _world.CommandLog = [];
            _log.LogInformation("Registro dei comandi in {Path}", recPath);
        }
    }

    public SaveStore Saves => _saves;

    public long NowMs => _clock.ElapsedMilliseconds;

    /// <summary>Ha ancora battito di cuore: il quadro clinico lo legge per chi vigila da fuori.</summary>
    public bool Healthy => _thread is { IsAlive: true } && NowMs - Interlocked.Read(ref _lastHeartbeatMs) < 5000;

    public double TickMs => BitConverter.Int64BitsToDouble(Interlocked.Read(ref _tickMsBits));

    public byte Speed => Volatile.Read(ref _speed);

    /// <summary>
    /// Called once from the constructor when no world is passed in; a load failure is logged and
    /// falls through to a fresh world built from the config seed, size and difficulty.
    /// </summary>
    private World InitialWorld()
    {
        // La partita riprende dall'ultimo salvataggio automatico, se c'è: ogni importo e ogni
        // traccia è com'erano. Un salvataggio illeggibile non ferma il server — si parte da capo.
        var resume = _saves.LatestAutosave();
        if (resume != null)
        {
            try
            {
                var loaded = _saves.Load(_data, resume);
                _log.LogInformation("Partita ripresa dal salvataggio automatico {Save} ({Date})",
                    resume, loaded.Clock.Date.ToString());
                return loaded;
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Salvataggio automatico {Save} illeggibile: nuova partita", resume);
            }
        }

        var settings = new NewGameSettings { Seed = _config.Seed, SizeKm = _config.MapSizeKm, DifficultyId = _config.Difficulty };
        var world = WorldFactory.Create(_data, settings);
        _log.LogInformation("Nuova partita: seme {Seed}, mappa {Size} km, difficoltà {Difficulty}",
            settings.Seed, settings.SizeKm, settings.DifficultyId);
        return world;
    }

    public void Start()
    {
        // Starting the autosave timer here means the first autosave waits a full interval after
        // Start, not after construction.
        _lastAutosaveMs = NowMs;
        Interlocked.Exchange(ref _lastHeartbeatMs, NowMs);
        _thread = new Thread(Run) { IsBackground = true, Name = "GameLoop" };
        _thread.Start();
    }

    public void Dispose()
    {
        // The loop checks _stop at the top of each pass and between ticks; Join waits at most five
        // seconds before the recording stream is closed.
        _stop = true;
        _thread?.Join(5000);
        _record?.Dispose();
    }

    // --- coda del gioco ---

    public void Post(Action action) => _inbox.Enqueue(action);

    /// <summary>
    /// Runs f on the game thread and completes the task with its result or exception; asynchronous
    /// continuations keep awaiting code from resuming inside the game loop.
    /// </summary>
    public Task<T> InvokeAsync<T>(Func<World, T> f)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try { tcs.SetResult(f(_world)); }
            catch (Exception ex) { tcs.SetException(ex); }
        });
        return tcs.Task;
    }

    /// <summary>
    /// Chi entra apre una nuova sessione, oppure con l'id di prima riprende quella caduta.
    /// L'azienda non si sceglie: ogni sessione guida quella del giocatore.
    /// </summary>
    public Task<(Session? Session, Reject? Reject)> OpenSessionAsync(Hello hello) =>
        InvokeAsync<(Session?, Reject?)>(w =>
        {
            // Checks run in this order: protocol version, token (skipped when the server token is
            // empty), data hash (skipped when the client sends 0), then resume, then capacity.
            if (hello.ProtocolVersion != Frame.ProtocolVersion)
                return (null, new Reject
                {
                    Code = RejectCode.ProtocolVersion,
                    Reason = $"Versione del protocollo {hello.ProtocolVersion}, il server usa la 1",
                });
            if (_config.Token.Length > 0 && !FixedTimeEquals(hello.Token, _config.Token))
                return (null, new Reject { Code = RejectCode.BadToken, Reason = "Token errato" });
            if (hello.DataHash != 0 && hello.DataHash != _data.Hash)
                return (null, new Reject { Code = RejectCode.DataMismatch, Reason = $"Dati di gioco diversi da quelli del server ({_data.Hash:x16})" });

            // Resume only takes a known session that is currently disconnected; a resume id that
            // is unknown or still connected falls through and opens a new session. Resumes are
            // accepted before the MaxSessions check, so a returning player is never refused as
            // full.
            if (hello.ResumeSessionId != 0 && _sessions.TryGetValue(hello.ResumeSessionId, out var existing) && !existing.Connected)
            {
                existing.Attach();
                existing.Send(Welcome(existing));
                _log.LogInformation("Sessione {Session} ripresa", existing.Id);
                UpdateSessionCount();
                return (existing, null);
            }
            // Only connected sessions count toward the limit; disconnected ones waiting in the
            // resume window do not.
            if (_sessions.Values.Count(s => s.Connected) >= _config.MaxSessions)
                return (null, new Reject { Code = RejectCode.ServerFull, Reason = "Server pieno" });

            ulong id;
            // Random 64-bit id, redrawn while it is 0 (0 means "no resume" in Hello) or already in
            // use.
            do { id = BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8)); } while (id == 0 || _sessions.ContainsKey(id));

            // Every new session is bound to the world's player company; clients never choose it.
            var session = new Session(id, w.Player.Id);
            session.Attach();
            _sessions[id] = session;
            session.Send(Welcome(session));
            _log.LogInformation("Sessione {Session} aperta (client {Client})", id, hello.ClientVersion);
            UpdateSessionCount();
            return (session, null);
        });

    /// <summary>Un messaggio da una sessione — chiamato dal ramo di lettura della connessione.</summary>
    public void Receive(Session session, IMessage message) =>
        Post(() => Handle(session, message));

    /// <summary>
    /// Marking happens on the game thread through the queue, so any message queued before this
    /// still runs, and later ones are dropped by Handle's Connected check.
    /// </summary>
    public void Detach(Session session) =>
        Post(() =>
        {
            session.MarkDisconnected(NowMs);
            _log.LogInformation("Sessione {Session} disconnessa", session.Id);
            UpdateSessionCount();
        });

    // --- thread di gioco ---

    internal static bool FixedTimeEquals(string a, string b) =>
        CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));

    /// <summary>
    /// Recounted on every attach and detach so the metrics thread reads a plain volatile int.
    /// </summary>
    private void UpdateSessionCount() => _sessionCount = _sessions.Values.Count(s => s.Connected);

    private Welcome Welcome(Session s) => new()
    {
        SessionId = s.Id,
        Summary = Projection.Summary(_world, _world.Companies[s.Company.Value], _speed),
        DataHash = _data.Hash,
        Difficulty = _world.Difficulty.Id,
    };

    /// <summary>
    /// Runs only on the game thread from queued actions; messages from a session that is no longer
    /// connected are ignored.
    /// </summary>
    private void Handle(Session s, IMessage message)
    {
        if (!s.Connected) return;
        switch (message)
        {
            case Ping p:
                s.Send(new Pong { Nonce = p.Nonce, ServerTick = (ulong)_world.Clock.Tick });
                break;
            case Subscribe sub:
                // A new viewport sends any chunks not yet sent, then marks every known train's
                // last motion with tick -1 so PublishMotion resends even stationary trains in the
                // new window.
                s.Viewport = sub;
                SendChunks(s);
                foreach (var id in s.MotionSent.Keys.ToList())
                    s.MotionSent[id] = (-1, byte.MaxValue); // che in finestra nuova arrivino tutti i primi
                break;
            case CommandMessage cm:
                // The client's own Seq is remembered in _pending, while the world sees only the
                // server number; Issuer is overwritten with the session's company so a client
                // cannot issue commands for another company.
                uint seq = ++_serverSeq;
                _pending[seq] = (s, cm.Seq);
                _world.Enqueue(cm.Command with { Issuer = s.Company, Seq = seq });
                break;
            case SetSpeed ss:
                // Effective speed is reset to the requested one (at least 1, so the loop's idle
                // computation never divides by zero while paused) and AdjustSpeed lowers it again
                // if ticks are too slow.
                _speed = Speeds.Contains(ss.Speed) ? ss.Speed : (byte)1;
                _effectiveSpeed = Math.Max(1, (int)_speed);
                _slow = false;
                _log.LogInformation("Velocità {Speed}×", _speed);
                break;
            case RequestDetail d:
                SendDetail(s, d);
                break;
            case ListSaves:
                s.Send(new SaveList { Saves = _saves.List() });
                break;
            case Save sv:
                // An empty name saves as "partita"; the refreshed list goes back only to the
                // requesting session.
                SaveNow(sv.Name.Length > 0 ? sv.Name : "partita");
                s.Send(new SaveList { Saves = _saves.List() });
                break;
            case Load ld:
                // On failure the current world stays in place and only the requesting session gets
                // a warning notice.
                try { ReplaceWorld(_saves.Load(_data, ld.SaveId), $"caricato {ld.SaveId}"); }
                catch (Exception ex) { _log.LogWarning(ex, "Caricamento di {Save} fallito", ld.SaveId); s.Send(Notice($"Caricamento non riuscito: {ex.Message}")); }
                break;
            case NewGame ng:
                try
                {
                    // Each empty or zero field falls back: preset to the config difficulty, size
                    // to the config map size, start year to null, endless flags to Default;
                    // overrides apply only when some are given.
                    var baseDif = _data.DifficultyPreset(ng.DifficultyPreset.Length > 0 ? ng.DifficultyPreset : _config.Difficulty);
                    var settings = new NewGameSettings
                    {
                        Seed = ng.Seed,
                        SizeKm = ng.SizeKm > 0 ? ng.SizeKm : _config.MapSizeKm,
                        StartYear = ng.StartYear > 0 ? ng.StartYear : null,
                        DifficultyId = baseDif.Id,
                        DifficultyOverride = ng.Overrides.Count > 0 ? DifficultyOverrides.Apply(baseDif, ng.Overrides) : null,
                        Endless = ng.EndlessFlags != 0 ? (EndlessFlags)ng.EndlessFlags : EndlessFlags.Default,
                    };
                    ReplaceWorld(WorldFactory.Create(_data, settings), $"nuova partita, seme {settings.Seed}");
                }
                catch (Exception ex) { _log.LogWarning(ex, "Nuova partita rifiutata"); s.Send(Notice($"Nuova partita non creata: {ex.Message}")); }
                break;
        }
    }

    private static Notification Notice(string text) => new()
    {
        Event = new EventInfo { Severity = (byte)EventSeverity.Warning, Text = text },
    };

    /// <summary>Salva su richiesta di una sessione — da chiamare sul thread di gioco.</summary>
    public SaveInfo SaveNow(string name)
    {
        var info = _saves.Save(_world, name);
        _log.LogInformation("Salvataggio {Save} ({Bytes} byte)", info.SaveId, info.SizeBytes);
        return info;
    }

    /// <summary>
    /// Swaps the whole game: pending commands and the day's events belonged to the old world, the
    /// terrain hash is rebased so the next daily check compares against the new map, and every
    /// session's caches are reset, with connected ones receiving a fresh Welcome.
    /// </summary>
    private void ReplaceWorld(World world, string why)
    {
        _world = world;
        _pending.Clear(); // i comandi in coda erano per l'altra partita: usciti i risultati li si scarta
        _dayEvents.Clear();
        _lastTerrainHash = world.Terrain.ComputeHash();
        foreach (var session in _sessions.Values)
        {
            session.ResetCaches();
            if (session.Connected) session.Send(Welcome(session));
        }
        _log.LogInformation("Mondo sostituito: {Why}", why);
    }

    private void Run()
    {
        // Counts ticks owed: each pass adds wall time × effective speed ÷ TickMs. With TickMs 50
        // and effective speed 2, 30 ms of wall time adds 1.2 ticks.
        double accumulator = 0;
        var previous = Stopwatch.GetTimestamp();
        while (!_stop)
        {
            var now = Stopwatch.GetTimestamp();
            double wallMs = Stopwatch.GetElapsedTime(previous, now).TotalMilliseconds;
            previous = now;
            try
            {
                // Queued actions run before ticking, so a command or speed change posted during
                // the last sleep applies to this pass.
                while (_inbox.TryDequeue(out var action))
                    action();
                // The debt is capped at four ticks per speed step (8 at effective speed 2), so
                // after a long stall the loop does not race through a backlog; pausing discards
                // it.
                if (_speed > 0)
                    accumulator = Math.Min(accumulator + wallMs * _effectiveSpeed / _config.TickMs, 4 * _effectiveSpeed);
                else
                    accumulator = 0;
                // Catch-up ticks in one pass may use at most one tick's worth of wall time;
                // leftover debt stays in the accumulator for the next pass.
                long deadline = Stopwatch.GetTimestamp() + (long)(Stopwatch.Frequency * _config.TickMs / 1000.0);
                while (accumulator >= 1 && !_stop)
                {
                    RunTick();
                    accumulator -= 1;
                    // un tick lento non deve tenere prigioniero il server: pubblicare conta più del recupero
                    if (Stopwatch.GetTimestamp() > deadline) break;
                }
                AdjustSpeed();
                Publish();
                Autosave();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Errore nel ciclo di gioco");
            }
            Interlocked.Exchange(ref _lastHeartbeatMs, NowMs);
            // si dorme fino al prossimo tick, ma mai più di 10 ms: la coda va servita anche in pausa
            double idleMs = _speed == 0 ? 10 : (1 - accumulator) * _config.TickMs / _effectiveSpeed;
            // Sleep ends about a millisecond early and never lasts over 10 ms. Example:
            // accumulator 0.8, TickMs 50, effective speed 1 gives 10 ms idle, so a 9 ms sleep. If
            // the deadline left a full tick owed, idleMs is zero or negative and the thread only
            // yields.
            if (idleMs >= 2)
                Thread.Sleep((int)Math.Min(idleMs - 1, 10));
            else
                Thread.Yield();
        }
    }

    private void RunTick()
    {
        var world = _world;
        // Day and month flags are read before world.Tick() runs and turned into
        // _dailyDue/_monthlyDue at the end, for Publish to act on after the tick batch.
        bool newDay = world.Clock.IsNewDay;
        bool newMonth = world.Clock.IsNewMonth;
        long before = Stopwatch.GetTimestamp();
        world.Tick();
        double ms = Stopwatch.GetElapsedTime(before).TotalMilliseconds;
        // peso mobile: un tick leggero non fa dimenticare il peso di uno pesante
        _tickMsEma = _tickMsEma == 0 ? ms : _tickMsEma * 0.98 + ms * 0.02;
        Interlocked.Exchange(ref _tickMsBits, BitConverter.DoubleToInt64Bits(_tickMsEma));
        Interlocked.Increment(ref _ticks);

        // Only when recording: each entry is written with its issue tick, the list is emptied so
        // nothing is written twice, and the file is flushed every tick.
        if (_record is { } cmdLog && world.CommandLog is { Count: > 0 } entries)
        {
            foreach (var (issueTick, cmd) in entries)
                CommandLogFile.Append(cmdLog, issueTick, cmd);
            entries.Clear();
            cmdLog.Flush();
        }

        foreach (var result in world.DrainResults())
        {
            if (result.Ok)
                _publishDirty = true;
            // Results whose sequence number is no longer pending (world replaced, session expired,
            // or not a client command) still mark deltas dirty when Ok but are not answered.
            if (!_pending.Remove(result.Seq, out var origin))
                continue;
            origin.From.Send(new CommandResultMessage
            {
                Seq = origin.ClientSeq,
                Type = (ushort)result.Type,
                Error = (ushort)result.Error,
                Message = result.Message,
                Created = result.Created,
                Tick = result.Tick,
            });
        }

        foreach (var alert in world.Alerts)
        {
            var maintenance = new MaintenanceAlert
            {
                Train = alert.Train.Value,
                Depot = alert.Depot.Value,
                Component = alert.Component,
                Condition = (float)alert.Condition,
                DueDays = alert.DueDays,
                Text = alert.Text,
            };
            // Maintenance alerts reach only connected sessions of the alert's company; the list is
            // then cleared so each alert is sent once.
            foreach (var session in _sessions.Values)
                if (session.Connected && session.Company == alert.Company)
                    session.Send(maintenance);
        }
        world.Alerts.Clear();
        foreach (var gameEvent in world.Events.Drain())
        {
            var info = Projection.Event(gameEvent);
            _dayEvents.Add(info);
            // Every event goes into the day summary; only non-Info ones are pushed at once, to all
            // sessions when the event has no valid company, otherwise to that company's sessions.
            if (gameEvent.Severity == EventSeverity.Info)
                continue; // le notizie minori restano nel riepilogo del giorno
            foreach (var session in _sessions.Values)
                if (session.Connected && (!gameEvent.Company.IsValid || gameEvent.Company == session.Company))
                    session.Send(new Notification { Event = info });
        }

        if (newDay) _dailyDue = true;
        if (newMonth) _monthlyDue = true;
    }

    /// <summary>
    /// Example with budget 50 ms and average 30 ms at effective 4×: 120 &gt; 45 halves it to 2×,
    /// then 60 &gt; 45 halves to 1×. It doubles again only once average × effective × 2 &lt; 25,
    /// i.e. below 12.5 ms at 1×, never above the requested speed. _slow also stays true if even 1×
    /// ticks exceed the budget.
    /// </summary>
    private void AdjustSpeed()
    {
        if (_speed == 0 || _tickMsEma <= 0) return;
        // vicino al limite del tempo di un tick la velocità effettiva si dimezza; con ampio margine
        // raddoppia di nuovo, fino a quella scelta dal giocatore
        double budget = _config.TickMs;
        bool wasSlow = _slow;
        if (_tickMsEma * _effectiveSpeed > budget * 0.9 && _effectiveSpeed > 1)
            _effectiveSpeed = Math.Max(1, _effectiveSpeed / 2);
        else if (_effectiveSpeed < _speed && _tickMsEma * _effectiveSpeed * 2 < budget * 0.5)
            _effectiveSpeed = Math.Min(_speed, _effectiveSpeed * 2);
        _slow = _effectiveSpeed < _speed || _tickMsEma > budget;
        if (_slow && !wasSlow)
            _log.LogWarning("Tick medio {TickMs:F2} ms: velocità effettiva ridotta a {Speed}× su {Requested}×",
                _tickMsEma, _effectiveSpeed, _speed);
        else if (!_slow && wasSlow)
            _log.LogInformation("Velocità di nuovo a {Speed}×", _speed);
    }

    private void Autosave()
    {
        if (_config.AutosaveMinutes <= 0) return;
        // Interval measured in wall time, not game time; the timer moves even when the save fails,
        // so a failing save is retried one interval later, not every pass.
        if (NowMs - _lastAutosaveMs < _config.AutosaveMinutes * 60_000L) return;
        _lastAutosaveMs = NowMs;
        try
        {
            var info = _saves.Autosave(_world);
            _log.LogInformation("Salvataggio automatico {Save}", info.SaveId);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Salvataggio automatico fallito");
        }
    }

    /// <summary>Pubblica quel che è cambiato — e una sessione appena collegata riceve tutto.</summary>
    private void Publish()
    {
        // Order matters: full state first, so a newly attached session is up to date before
        // deltas; the daily pass sets the dirty flag so the day's changes follow as deltas in the
        // same pass.
        var now = NowMs;
        foreach (var s in _sessions.Values)
            if (s.Connected && s.NeedsFullState)
                SendFullState(s);

        if (_dailyDue)
        {
            _dailyDue = false;
            PublishDaily();
            _publishDirty = true;
        }
        if (_publishDirty)
        {
            _publishDirty = false;
            PublishDeltas();
        }
        if (now - _lastMotionMs >= MotionIntervalMs)
        {
            _lastMotionMs = now;
            PublishMotion();
        }

        // i collegamenti persi da troppo tempo si chiudono e non ritornano
        foreach (var gone in _sessions.Values.Where(s => !s.Connected && now - s.DisconnectedAtMs > ResumeWindowMs).ToList())
        {
            _sessions.Remove(gone.Id);
            foreach (var seq in _pending.Where(p => ReferenceEquals(p.Value.From, gone)).Select(p => p.Key).ToList())
                _pending.Remove(seq);
        }
    }

    /// <summary>Mappa, anagrafiche e binari per chi si è appena collegato o ha cambiato partita.</summary>
    private void SendFullState(Session s)
    {
        // Caches are rebuilt from what is sent here, so the next PublishDeltas compares against
        // exactly this snapshot; demolished edges are neither sent nor hashed.
        s.ResetCaches();
        s.NeedsFullState = false;

        var lists = Projection.Entities(_world);
        s.Send(new EntitySnapshot { Tick = _world.Clock.Tick, Entities = lists });
        foreach (var (key, hash, _) in Records(lists))
            s.EntityHashes[key] = hash;

        var edges = new List<EdgeInfo>();
        foreach (var edge in _world.Network.Edges)
        {
            if (edge.State == EdgeState.Demolished) continue;
            var info = Projection.Edge(_world, edge);
            edges.Add(info);
            s.EdgeHashes[edge.Id.Value] = Projection.Hash(info);
        }
        SendTrack(s, edges, []);
        SendChunks(s);
    }

    private static void SendTrack(Session s, List<EdgeInfo> edges, List<int> removed)
    {
        var batch = new TrackWorks { Removed = removed };
        long size = 0;
        foreach (var edge in edges)
        {
            // Example: an edge with 10 entries in S and 2 signals counts 64 + 490 + 16 = 570
            // bytes. The Count > 0 test lets a single edge over the cap still go out in its own
            // batch.
            long bytes = 64 + edge.S.Length * 49L + (edge.Signals.Length * 8L); // stima grossolana per non sforare il frame
            if (batch.Edges.Count > 0 && size + bytes > TrackBatchBytes)
            {
                s.Send(batch);
                // The new batch starts with an empty removal list, so removals travel only in the
                // first message.
                batch = new TrackWorks();
                size = 0;
            }
            batch.Edges.Add(edge);
            size += bytes;
        }
        // Nothing is sent when there are neither edges nor removals.
        if (batch.Edges.Count > 0 || batch.Removed.Count > 0)
            s.Send(batch);
    }

    /// <summary>I blocchi di terreno della finestra non ancora inviati alla sessione.</summary>
    private void SendChunks(Session s)
    {
        var view = s.Viewport;
        if (view == null) return;
        var terrain = _world.Terrain;
        int cs = terrain.ChunkCells;
        // un blocco di margine per lato: trascinando la mappa non compare nulla nel mezzo
        int cx0 = Math.Max(0, Math.Min(view.X0, view.X1) / cs - 1);
        int cy0 = Math.Max(0, Math.Min(view.Y0, view.Y1) / cs - 1);
        int cx1 = Math.Min(terrain.ChunksX - 1, Math.Max(view.X0, view.X1) / cs + 1);
        int cy1 = Math.Min(terrain.ChunksY - 1, Math.Max(view.Y0, view.Y1) / cs + 1);
        for (int cy = cy0; cy <= cy1; cy++)
            for (int cx = cx0; cx <= cx1; cx++)
                if (s.SentChunks.Add((cx, cy)))
                {
                    s.ChunkHashes[(cx, cy)] = Projection.ChunkHash(_world, cx, cy);
                    s.Send(Projection.Chunk(_world, cx, cy));
                }
    }

    /// <summary>
    /// Flattens every entity list into (type, id) keys with content hashes, in a fixed type order;
    /// PublishDeltas and SendFullState share these keys.
    /// </summary>
    private static IEnumerable<((EntityType, int) Key, ulong Hash, IWritable Record)> Records(EntityLists e)
    {
        foreach (var r in e.Companies) yield return ((EntityType.Company, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Towns) yield return ((EntityType.Town, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Industries) yield return ((EntityType.Industry, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Hubs) yield return ((EntityType.Hub, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Nodes) yield return ((EntityType.Node, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Stations) yield return ((EntityType.Station, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Depots) yield return ((EntityType.Depot, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Lines) yield return ((EntityType.Line, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Vehicles) yield return ((EntityType.Vehicle, r.Id), Projection.Hash(r), r);
        foreach (var r in e.Trains) yield return ((EntityType.Train, r.Id), Projection.Hash(r), r);
    }

    /// <summary>Solo ciò che è cambiato dall'ultimo giro: confrontando le impronte numeriche.</summary>
    private void PublishDeltas()
    {
        // Projection and hashing run once per pass and are shared by all sessions; only the
        // per-session comparison is repeated.
        var sessions = _sessions.Values.Where(s => s.Connected && !s.NeedsFullState).ToList();
        if (sessions.Count == 0) return;

        var records = Records(Projection.Entities(_world)).ToList();
        var present = records.Select(r => r.Key).ToHashSet();
        var edges = new List<(int Id, ulong Hash, EdgeInfo Info)>();
        foreach (var edge in _world.Network.Edges)
        {
            if (edge.State == EdgeState.Demolished) continue;
            var info = Projection.Edge(_world, edge);
            edges.Add((edge.Id.Value, Projection.Hash(info), info));
        }
        var edgeIdsNow = edges.Select(e => e.Id).ToHashSet();

        foreach (var s in sessions)
        {
            var delta = new EntityLists();
            foreach (var (key, hash, record) in records)
            {
                // Unchanged hash means nothing to send; new or changed records are sent and their
                // hash stored.
                if (s.EntityHashes.TryGetValue(key, out var previous) && previous == hash) continue;
                s.EntityHashes[key] = hash;
                Add(delta, record);
            }
            // Keys this session knew that are no longer present are removal notices, sorted by
            // type then id so the order is stable.
            var gone = s.EntityHashes.Keys.Where(k => !present.Contains(k)).OrderBy(k => k.Item1).ThenBy(k => k.Item2).ToList();
            foreach (var key in gone) s.EntityHashes.Remove(key);
            if (delta.TotalCount > 0 || gone.Count > 0)
                s.Send(new EntityDelta { Tick = _world.Clock.Tick, Changed = delta, Removed = gone });

            var changedEdges = new List<EdgeInfo>();
            foreach (var (id, hash, info) in edges)
            {
                if (s.EdgeHashes.TryGetValue(id, out var previous) && previous == hash) continue;
                s.EdgeHashes[id] = hash;
                changedEdges.Add(info);
            }
            // Same scheme for track: edges that vanished or were demolished since the last pass go
            // out as removals in ascending id order.
            var removedEdges = s.EdgeHashes.Keys.Where(id => !edgeIdsNow.Contains(id)).OrderBy(id => id).ToList();
            foreach (var id in removedEdges) s.EdgeHashes.Remove(id);
            if (changedEdges.Count > 0 || removedEdges.Count > 0)
                SendTrack(s, changedEdges, removedEdges);
        }
    }

    /// <summary>
    /// Puts a record back into the list of its type; a record of any other type is ignored.
    /// </summary>
    private static void Add(EntityLists lists, IWritable record)
    {
        switch (record)
        {
            case CompanyInfo c: lists.Companies.Add(c); break;
            case TownInfo c: lists.Towns.Add(c); break;
            case IndustryInfo c: lists.Industries.Add(c); break;
            case HubInfo c: lists.Hubs.Add(c); break;
            case NodeInfo c: lists.Nodes.Add(c); break;
            case StationInfo c: lists.Stations.Add(c); break;
            case DepotInfo c: lists.Depots.Add(c); break;
            case LineInfo c: lists.Lines.Add(c); break;
            case VehicleInfo c: lists.Vehicles.Add(c); break;
            case TrainInfo c: lists.Trains.Add(c); break;
        }
    }

    /// <summary>Al cambio di giorno: i contatori, il riepilogo, il terreno cambiato e il nastro.</summary>
    private void PublishDaily()
    {
        var world = _world;
        // Counters for Metrics are recomputed here only, once a game day.
        _trainCount = world.Trains.Count(t => !t.Removed);
        _packetCount = world.Network.Stations.Sum(s => s.Waiting.Count) + world.Trains.Sum(t => t.Cargo.Count);
        _contractCount = world.Commutes.Count;

        ulong terrainHash = world.Terrain.ComputeHash();
        bool terrainChanged = terrainHash != _lastTerrainHash;
        _lastTerrainHash = terrainHash;

        foreach (var s in _sessions.Values)
        {
            if (!s.Connected || s.NeedsFullState) continue;
            var company = world.Companies[s.Company.Value];
            // A company below zero in an event marks it as global, so every session's digest
            // includes it.
            var events = _dayEvents.Where(e => e.Company < 0 || e.Company == s.Company.Value).ToList();
            s.Send(Projection.Digest(world, company, events, _slow, _speed, (float)_tickMsEma));

            if (terrainChanged)
            {
                // un blocco rimasto uguale non attraversa il cavo
                foreach (var key in s.SentChunks.OrderBy(k => k.Item2).ThenBy(k => k.Item1))
                {
                    ulong h = Projection.ChunkHash(world, key.Item1, key.Item2);
                    if (s.ChunkHashes.TryGetValue(key, out var previous) && previous == h) continue;
                    s.ChunkHashes[key] = h;
                    s.Send(Projection.Chunk(world, key.Item1, key.Item2));
                }
            }

            // The monthly employment report rides on the daily pass; the flag is cleared after all
            // sessions, so each gets it once.
            if (_monthlyDue) s.Send(Projection.Employment(world, s.Company));
            s.Send(Projection.Tape(world, s.Company));
            // The chronicle is pushed once per session when the game is over; a session can still
            // ask for it again through SendDetail.
            if (world.GameOver != null && !s.ChronicleSent)
            {
                s.Send(Projection.Chronicle(world));
                s.ChronicleSent = true;
            }
        }

        _monthlyDue = false;
        _dayEvents.Clear();
    }

    private void SendDetail(Session s, RequestDetail m)
    {
        var world = _world;
        switch (m.Kind)
        {
            // Targets are indices checked against each list; an out-of-range or ineligible target
            // sends nothing back. Train cards and workshops also require the session's company to
            // own them; company and industry cards do not.
            case DetailKind.TrainCard when m.Target >= 0 && m.Target < world.Trains.Count:
                var train = world.Trains[m.Target];
                if (train != null && !train.Removed && train.Owner == s.Company)
                    s.Send(Projection.Card(world, train));
                break;
            case DetailKind.Workshop when m.Target >= 0 && m.Target < world.Network.Depots.Count:
                var depot = world.Network.Depots[m.Target];
                if (depot != null && depot.Owner == s.Company && world.Network.IsAlive(depot))
                    s.Send(Projection.Workshop(world, depot));
                break;
            case DetailKind.Employment:
                s.Send(Projection.Employment(world, s.Company));
                break;
            case DetailKind.Company when m.Target >= 0 && m.Target < world.Companies.Count:
                s.Send(Projection.CompanyCard(world, world.Companies[m.Target]));
                break;
            case DetailKind.Industry when m.Target >= 0 && m.Target < world.Industries.Count && !world.Industries[m.Target].Closed:
                s.Send(Projection.IndustryCard(world, world.Industries[m.Target]));
                break;
            case DetailKind.Chronicle:
                s.Send(Projection.Chronicle(world));
                break;
        }
    }

    private void PublishMotion()
    {
        var world = _world;
        // Sessions without a viewport get no motion, since there is no window to filter against.
        var sessions = _sessions.Values.Where(s => s.Connected && !s.NeedsFullState && s.Viewport != null).ToList();
        if (sessions.Count == 0) return;
        double cell = world.Terrain.CellSizeM;
        // Viewport bounds are cells; they become metres with one chunk of margin per side. With 10
        // m cells, 32-cell chunks and X 5 to 9: left 50 − 320 = −270, right 100 + 320 = 420. The
        // +1 covers the far cell's width.
        double margin = world.Terrain.ChunkCells * cell;
        var moving = new List<(TrainMotion Motion, Vec2 Head)>();
        foreach (var t in world.Trains)
        {
            var motion = Projection.Motion(world, t);
            var head = Projection.HeadPoint(world, t);
            if (motion != null && head.HasValue) moving.Add((motion, head.Value));
        }
        foreach (var s in sessions)
        {
            var v = s.Viewport!;
            double left = Math.Min(v.X0, v.X1) * cell - margin;
            double right = (Math.Max(v.X0, v.X1) + 1) * cell + margin;
            double bottom = Math.Min(v.Y0, v.Y1) * cell - margin;
            double top = (Math.Max(v.Y0, v.Y1) + 1) * cell + margin;
            foreach (var (motion, head) in moving)
            {
                if (head.X < left || head.X > right || head.Y < bottom || head.Y > top) continue;
                // Moving trains are sent every pass; a stopped train only when never sent, its
                // state changed, or its entry was reset to tick -1 by a new Subscribe.
                bool travelling = motion.Speed > 0;
                if (travelling || !s.MotionSent.TryGetValue(motion.TrainId, out var last)
                    || last.State != motion.State || last.Tick < 0)
                {
                    // scartabile: si segna come inviata solo se è davvero partita
                    if (s.SendDroppable(motion))
                        s.MotionSent[motion.TrainId] = (motion.Tick, motion.State);
                }
            }
        }
    }

    /// <summary>
    /// Text in the Prometheus exposition format, each value a gauge with up to six decimals and '.'
    /// as separator regardless of locale.
    /// </summary>
    public string Metrics()
    {
        var sb = new StringBuilder();
        void Gauge(string name, string help, double value)
        {
            sb.Append("# HELP ").Append(name).Append(' ').Append(help).Append('\n');
            sb.Append("# TYPE ").Append(name).Append(" gauge\n");
            sb.Append(name).Append(' ').Append(value.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
        }
        Gauge("tick_ms", "Durata media di un tick in millisecondi", TickMs);
        Gauge("trains", "Treni in servizio", _trainCount);
        Gauge("packets", "Pacchetti di merci e passeggeri", _packetCount);
        Gauge("contracts", "Contratti di pendolarismo", _contractCount);
        Gauge("sessions", "Sessioni collegate", _sessionCount);
        Gauge("ticks_total", "Tick eseguiti dall'avvio", Interlocked.Read(ref _ticks));
        Gauge("speed", "Velocità richiesta", _speed);
        return sb.ToString();
    }
}
