/*
 * Accepts a WebSocket on the session endpoint, reads the first message under a ten-second deadline
 * and hands a Hello to the host, which returns either a session or a Reject. A rejected client
 * gets the Reject frame and a close; an accepted one runs two loops on a shared linked token: the
 * session's send loop drains its outgoing queue to the socket, and the receive loop decodes each
 * incoming message and passes it to the host. When either loop stops, both are cancelled, the
 * session is detached from the host and the socket is closed.
 */
using System.Net.WebSockets;
using RailEnterprise.Core.Common;
using RailEnterprise.Protocol;
using RailEnterprise.Protocol.Messages;

namespace RailEnterprise.Server;

/// <summary>
/// Endpoint <c>GET /ws</c> con upgrade WebSocket: dopo l'upgrade attende
/// Hello (che può riprendere una sessione) entro un tempo massimo, poi inoltra
/// al socket la coda d'uscita della sessione e all'host i messaggi del client.
/// </summary>
public static class SessionEndpoint
{
    /// <summary>Tempo massimo per ricevere Hello dopo l'upgrade.</summary>
    private static readonly TimeSpan HelloTimeout = TimeSpan.FromSeconds(10);

    public static async Task HandleAsync(HttpContext context, GameHost host, Microsoft.Extensions.Logging.ILogger log)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
        using var buffer = new MemoryStream();
        IMessage? message;
        // The deadline covers only the wait for the first message; the later loops use their own
        // token.
        using var handshakeTimeout = new CancellationTokenSource(HelloTimeout);
        try
        {
            message = await ReceiveAsync(socket, buffer, handshakeTimeout.Token);
        }
        catch (OperationCanceledException)
        {
            await CloseAsync(socket, WebSocketCloseStatus.PolicyViolation, "timeout di handshake");
            return;
        }
        catch (Exception ex) when (ex is ProtocolException or IOException)
        {
            await CloseAsync(socket, WebSocketCloseStatus.PolicyViolation, ex.Message);
            return;
        }
        // A null message means the client sent Close before Hello, so the socket is already
        // closing and no close frame is sent.
        if (message is null)
        {
            return;
        }
        Session? session;
        Reject? reject;
        if (message is Hello hello)
        {
            (session, reject) = await host.OpenSessionAsync(hello);
            // When reject is null the host supplied a session, which is why the dereference below
            // can assume it.
            if (reject is null && log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                log.LogInformation("login {Company} (sessione {Session})", session!.Company, session.Id);
            }
        }
        else
        {
            await CloseAsync(socket, WebSocketCloseStatus.PolicyViolation, "atteso Hello");
            return;
        }

        if (reject is not null)
        {
            try
            {
                // Uses RequestAborted rather than the handshake token, whose ten seconds may
                // already be mostly spent.
                await socket.SendAsync(Frame.Encode(reject), WebSocketMessageType.Binary, endOfMessage: true, context.RequestAborted);
            }
            catch (Exception ex) when (ex is OperationCanceledException or IOException or WebSocketException)
            {
                // il client se n'è già andato
            }
            await CloseAsync(socket, WebSocketCloseStatus.PolicyViolation, reject.Reason);
            return;
        }

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
        // The send loop ends when the session queue is completed (disconnect, re-attach or queue
        // over its limit) or on socket error.
        Task sendLoop = session!.SendLoopAsync(socket, cts.Token);
        Task receiveLoop = ReceiveLoopAsync(socket, session, host, cts.Token);
        try
        {
            // Whichever loop ends first ends the connection.
            await Task.WhenAny(sendLoop, receiveLoop);
            // Cancelling the shared token stops whichever loop is still waiting, so WhenAll can
            // finish.
            cts.Cancel();
            // WhenAll rethrows the failure of either loop; the expected kinds are caught below as
            // a normal disconnect.
            await Task.WhenAll(sendLoop, receiveLoop);
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or WebSocketException or ProtocolException)
        {
            // disconnessione normale
        }
        finally
        {
            // The drop is stamped on the game thread.
            host.Detach(session);
            log.LogInformation("disconnessione {Company} (sessione {Session})", session.Company, session.Id);
            await CloseAsync(socket, WebSocketCloseStatus.NormalClosure, "");
        }
    }

    /// <summary>Passa all'host ogni messaggio del client, fino al close.</summary>
    private static async Task ReceiveLoopAsync(WebSocket socket, Session session, GameHost host, CancellationToken ct)
    {
        using var buffer = new MemoryStream();
        // One buffer serves every message because ReceiveAsync clears its length on each call.
        while (await ReceiveAsync(socket, buffer, ct) is { } message)
        {
            host.Receive(session, message);
        }
    }

    /// <summary>Legge un messaggio intero: null su close; ProtocolException su frame non binario o oltre 4 MB.</summary>
    private static async Task<IMessage?> ReceiveAsync(WebSocket socket, MemoryStream buffer, CancellationToken ct)
    {
        buffer.SetLength(0);
        var chunk = new byte[16 * 1024];
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(chunk, ct);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                return null;
            }
            if (result.MessageType != WebSocketMessageType.Binary)
            {
                throw new ProtocolException("solo messaggi binari");
            }
            buffer.Write(chunk, 0, result.Count);
            // The size is checked after each fragment, so the buffer can grow past the limit by at
            // most one 16 KB fragment before the exception.
            if (buffer.Length > Frame.MaxFrameBytes)
            {
                throw new ProtocolException("frame oltre 4 MB");
            }
        }
        while (!result.EndOfMessage);
        // GetBuffer avoids a copy, but its array can be larger than the data, hence the span cut
        // at Length.
        return Frame.Decode(buffer.GetBuffer().AsSpan(0, (int)buffer.Length));
    }

    private static async Task CloseAsync(WebSocket socket, WebSocketCloseStatus status, string reason)
    {
        try
        {
            // Close is attempted only in Open or CloseReceived; in the other states there is no
            // close handshake left to run.
            if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
            {
                // Two seconds bound the wait for the peer to answer the close, so a silent client
                // cannot hold the handler.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                string safe = reason.Length > 100 ? reason[..100] : reason; // payload close limitato
                await socket.CloseAsync(status, safe, timeout.Token);
            }
        }
        catch (Exception)
        {
            // socket già chiuso: niente da fare
        }
    }
}
