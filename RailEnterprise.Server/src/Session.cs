using System.Net.WebSockets;
using System.Threading.Channels;
using RailEnterprise.Core.Common;
using RailEnterprise.Protocol;
using RailEnterprise.Protocol.Messages;

namespace RailEnterprise.Server;

/// <summary>
/// Una connessione client attaccata a un'impresa. Lo stato di sottoscrizione
/// e le cache per connessione vivono qui e si azzerano a ogni
/// riconnessione. Un client lento non rallenta mai gli altri né la simulazione:
/// oltre un primo limite della coda d'uscita i frame droppabili vengono
/// scartati, oltre il limite riliabile la coda si chiude.
/// </summary>
public sealed class Session
{
    /// <summary>Coda d'uscita oltre cui i frame droppabili (Motion) vengono scartati.</summary>
    public const long DroppableLimitBytes = 256 * 1024;

    /// <summary>Coda d'uscita oltre cui la coda del client lento viene chiusa.</summary>
    public const long ReliableLimitBytes = 64L * 1024 * 1024;

    private long _pendingBytes;
    private long _sentBytes;

    /// <summary>Identificativo di sessione server-side, separato dal CompanyId.</summary>
    public ulong Id { get; }

    /// <summary>Impresa di gioco collegata alla sessione.</summary>
    public CompanyId Company { get; }

    /// <summary>False dopo <see cref="MarkDisconnected"/>, fino al prossimo <see cref="Attach"/>.</summary>
    public bool Connected { get; private set; }

    /// <summary>Millisecondi del momento di disconnessione.</summary>
    public long DisconnectedAtMs { get; private set; }

    /// <summary>Ultimo viewport sottoscritto.</summary>
    public Subscribe? Viewport { get; set; }

    /// <summary>Snapshot cronaca inviato a questa sessione.</summary>
    public bool ChronicleSent { get; set; }

    /// <summary>Chunk già consegnati a questa sessione.</summary>
    public HashSet<(int X, int Y)> SentChunks { get; } = [];

    /// <summary>Hash dei chunk posseduti, per il delta.</summary>
    public Dictionary<(int X, int Y), ulong> ChunkHashes { get; } = [];

    /// <summary>Hash delle entità possedute, per l'invio del solo delta quando l'hash cambia.</summary>
    public Dictionary<(EntityType Type, int Id), ulong> EntityHashes { get; } = [];

    /// <summary>Hash delle tratte possedute, per il delta.</summary>
    public Dictionary<int, ulong> EdgeHashes { get; } = [];

    /// <summary>Ultima motion inviata per treno.</summary>
    public Dictionary<int, (long Tick, byte State)> MotionSent { get; } = [];

    /// <summary>Full state obbligatorio al prossimo invio.</summary>
    public bool NeedsFullState { get; set; } = true;

    /// <summary>
    /// SingleReader: only one send loop drains a given channel.
    /// </summary>
    private Channel<byte[]> _queue = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });

    public Session(ulong id, CompanyId company)
    {
        Id = id;
        Company = company;
    }

    /// <summary>
    /// Aggancia un nuovo socket alla sessione (login o resume), pronto a
    /// ricevere il full state: coda pulita, cache per connessione azzerate.
    /// </summary>
    public void Attach()
    {
        // The old writer is completed before it is replaced, so a send loop still reading it
        // drains what is left and then exits.
        _queue.Writer.TryComplete();
        _queue = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });
        // The byte count starts over with the new, empty queue.
        Interlocked.Exchange(ref _pendingBytes, 0);
        Connected = true;
        ResetCaches();
    }

    /// <summary>Azzera le cache per connessione e richiede il full state.</summary>
    public void ResetCaches()
    {
        SentChunks.Clear();
        ChunkHashes.Clear();
        EntityHashes.Clear();
        EdgeHashes.Clear();
        MotionSent.Clear();
        ChronicleSent = false;
        // Forces a full state next, because the delta caches from the previous socket are gone.
        NeedsFullState = true;
    }

    /// <summary>Chiude la coda e segna la disconnessione; il resto dello stato resta intatto.</summary>
    public void MarkDisconnected(long nowMs)
    {
        // Viewport and company stay; Attach clears the caches later.
        Connected = false;
        DisconnectedAtMs = nowMs;
        _queue.Writer.TryComplete();
    }

    /// <summary>Encoda un frame riliabile e lo accoda all'invio; false se la sessione è chiusa o lenta.</summary>
    public bool Send(IMessage message)
    {
        if (!Connected)
        {
            return false;
        }
        byte[] frame = Frame.Encode(message);
        // The frame is counted before the check, so the limit includes it.
        long pending = Interlocked.Add(ref _pendingBytes, frame.Length);
        if (pending > ReliableLimitBytes)
        {
            // Completing with an error lets the send loop drain what is queued and then fail with
            // IOException, which ends the connection. Connected stays true, and later TryWrite
            // calls fail on the completed writer.
            _queue.Writer.TryComplete(new IOException("coda d'invio oltre il limite"));
            return false;
        }
        // An unbounded channel refuses a write only after completion.
        return _queue.Writer.TryWrite(frame);
    }

    /// <summary>Frame droppabile (Motion): scartato se la coda d'uscita supera i 256 KB.</summary>
    public bool SendDroppable(IMessage message)
    {
        if (!Connected)
        {
            return false;
        }
        // The backlog is checked before this frame is added, so one motion can push it past 256
        // KB.
        if (Interlocked.Read(ref _pendingBytes) > DroppableLimitBytes)
        {
            DroppedMotions++;
            return false;
        }
        return Send(message);
    }

    /// <summary>Motion scartate per coda piena su questa sessione.</summary>
    public long DroppedMotions { get; private set; }

    /// <summary>Byte effettivamente inviati.</summary>
    public long SentBytes => Interlocked.Read(ref _sentBytes);

    /// <summary>Svuota la coda d'uscita sul socket; termina su errore o quando la coda viene completata.</summary>
    public async Task SendLoopAsync(WebSocket socket, CancellationToken ct)
    {
        // The reader is taken once. An Attach that swaps the channel ends this loop rather than
        // moving it to the new queue.
        ChannelReader<byte[]> reader = _queue.Reader;
        while (await reader.WaitToReadAsync(ct).ConfigureAwait(false))
        {
            while (reader.TryRead(out byte[]? frame))
            {
                await socket.SendAsync(frame, WebSocketMessageType.Binary, endOfMessage: true, ct).ConfigureAwait(false);
                // Bytes are released only after SendAsync returns, so frames in flight still count
                // against both limits.
                Interlocked.Add(ref _pendingBytes, -frame.Length);
                Interlocked.Add(ref _sentBytes, frame.Length);
            }
        }
    }
}
