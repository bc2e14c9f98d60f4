using System.Net.WebSockets;
using System.Threading.Channels;
using RailEnterprise.Core.Commands;
using RailEnterprise.Protocol.Messages;

namespace RailEnterprise.Protocol.Client;

/// <summary>
/// Client di rete con l'API dei comandi della simulazione locale — la stessa su cui
/// parla la UI, quindi giocare in rete non cambia nulla della simulazione (ADR 0009).
/// </summary>
public sealed class ProtocolClient : IAsyncDisposable
{
    private readonly ClientWebSocket _socket;
    /// <summary>
    /// Only the receive loop writes; ReceiveAsync and TryReceive may read concurrently. Unbounded,
    /// so a slow reader never stalls the socket.
    /// </summary>
    private readonly Channel<IMessage> _incoming = Channel.CreateUnbounded<IMessage>(
        new UnboundedChannelOptions { SingleReader = false, SingleWriter = true });
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly CancellationTokenSource _cts = new();
    private Task? _receiveLoop;
    private uint _seq;

    /// <summary>Errore che ha chiuso la connessione, nullo finché è viva.</summary>
    public Exception? Fault { get; private set; }

    /// <summary>True finché la connessione è aperta.</summary>
    public bool IsOpen => _socket.State == WebSocketState.Open;

    private ProtocolClient(ClientWebSocket socket) => _socket = socket;

    public static async Task<ProtocolClient> ConnectAsync(Uri uri, CancellationToken ct = default)
    {
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(uri, ct).ConfigureAwait(false);
        var client = new ProtocolClient(socket);
        // The loop starts right after connecting, so a handshake reply arriving early is queued
        // rather than lost.
        client._receiveLoop = Task.Run(client.ReceiveLoopAsync);
        return client;
    }

    /// <summary>
    /// Apre la sessione. Il server risponde con il <see cref="Welcome"/> oppure con
    /// <see cref="Reject"/>, che diventa <see cref="SessionRejectedException"/>.
    /// </summary>
    public async Task<Welcome> HandshakeAsync(Hello hello, CancellationToken ct = default)
    {
        await SendAsync(hello, ct).ConfigureAwait(false);
        // Takes the first queued message, so nothing else may be read before the handshake.
        var reply = await ReceiveAsync(ct).ConfigureAwait(false);
        return reply switch
        {
            Welcome welcome => welcome,
            Reject reject => throw new SessionRejectedException(reject),
            _ => throw new ProtocolException($"risposta inattesa all'Hello: {reply.Id}"),
        };
    }

    public async Task SendAsync(IMessage message, CancellationToken ct = default)
    {
        byte[] frame = Frame.Encode(message); // fuori dal lock: serve solo all'I/O
        // A WebSocket allows only one pending send at a time.
        await _sendLock.WaitAsync(ct).ConfigureAwait(false); // un frame alla volta
        try
        {
            await _socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, ct).ConfigureAwait(false);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>Numero di sequenza per un comando: associa il <c>CommandResult</c> alla ricezione.</summary>
    public uint ReserveSeq() => Interlocked.Increment(ref _seq);

    public async Task<uint> SendCommandAsync(GameCommand command, CancellationToken ct = default)
    {
        // Shares the counter with ReserveSeq, so numbers never repeat until it wraps past
        // uint.MaxValue; the first is 1.
        uint seq = Interlocked.Increment(ref _seq);
        await SendAsync(new CommandMessage { Seq = seq, Command = command }, ct).ConfigureAwait(false);
        return seq;
    }

    /// <summary>Prossimo messaggio dal server, in ordine di arrivo.</summary>
    public async Task<IMessage> ReceiveAsync(CancellationToken ct = default)
    {
        try
        {
            return await _incoming.Reader.ReadAsync(ct).ConfigureAwait(false);
        }
        catch (ChannelClosedException) when (Fault != null)
        {
            // Only a recorded fault is translated; after a clean close the ChannelClosedException
            // propagates.
            throw new ProtocolException($"connessione chiusa: {Fault.Message}");
        }
    }

    /// <summary>Messaggi già decodificati, se ce ne sono — senza aspettare.</summary>
    public bool TryReceive(out IMessage message) => _incoming.Reader.TryRead(out message!);

    private async Task ReceiveLoopAsync()
    {
        var buffer = new byte[64 * 1024];
        var frame = new MemoryStream(); // un messaggio può arrivare in più frammenti
        try
        {
            while (!_cts.IsCancellationRequested && _socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await _socket
                    .ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close) break;
                frame.Write(buffer, 0, result.Count);
                // Checked after each write, so a message may exceed the limit by up to one 64 KB
                // read before being refused.
                if (frame.Length > Frame.MaxFrameBytes) // contro un server che inviasse a vuoto
                    throw new ProtocolException($"frame oltre {Frame.MaxFrameBytes / (1024 * 1024)} MB");
                if (result.EndOfMessage)
                {
                    // Decode must not keep this span: the next message overwrites the same array.
                    IMessage message = Frame.Decode(frame.GetBuffer().AsSpan(0, (int)frame.Length));
                    frame.SetLength(0);
                    await _incoming.Writer.WriteAsync(message, _cts.Token).ConfigureAwait(false);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // chiusura richiesta da noi
        }
        catch (Exception ex)
        {
            Fault = ex;
        }
        finally
        {
            // Fault is null after cancellation or a Close frame, so the channel then completes
            // normally.
            _incoming.Writer.TryComplete(Fault);
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_socket.State == WebSocketState.Open)
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                // Sends our close frame without waiting for the server's; the timeout caps a
                // stalled send at 2 seconds.
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "fine", timeout.Token)
                             .ConfigureAwait(false);
            }
        }
        catch (Exception)
        {
            // La chiusura morbida può fallire se l'altro lato è già sparito: ininfluente.
        }

        // The socket is disposed only after the loop ends, so the loop never touches a disposed
        // socket.
        _cts.Cancel();
        if (_receiveLoop != null)
        {
            try { await _receiveLoop.ConfigureAwait(false); }
            catch (Exception) { /* OCE alla chiusura, o l'errore di un socket morto */ }
        }

        _socket.Dispose();
        _cts.Dispose();
        _sendLock.Dispose();
    }
}
