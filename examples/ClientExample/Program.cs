// Esempio della libreria client: si collega a un server, segue il centro della mappa,
// prova un binario e lo costruisce.
//   dotnet run --project examples/ClientExample -- ws://127.0.0.1:<porta>/ws [token]
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;
using RailEnterprise.Protocol.Client;
using RailEnterprise.Protocol.Messages;

if (args.Length < 1)
{
    Console.Error.WriteLine("uso: ClientExample <ws://host:porta/ws> [token]");
    return 2;
}

var data = GameData.LoadDefault();
var world = new ClientWorld(data);
await using var client = await ProtocolClient.ConnectAsync(new Uri(args[0]));
var welcome = await client.HandshakeAsync(new Hello { ClientVersion = "example", Token = args.Length > 1 ? args[1] : "", DataHash = data.Hash });
world.Apply(welcome);

// Il riquadro di 40 celle intorno al centro della mappa.
var s = welcome.Summary;
int cx = s.WidthCells / 2, cy = s.HeightCells / 2;
await client.SendAsync(new Subscribe { X0 = cx - 20, Y0 = cy - 20, X1 = cx + 20, Y1 = cy + 20 });
using (var wait = new CancellationTokenSource(TimeSpan.FromSeconds(3)))
{
    try { while (true) world.Apply(await client.ReceiveAsync(wait.Token)); }
    catch (OperationCanceledException) { }
}
Console.WriteLine($"{s.CompanyName}, {s.Date}: {world.Towns.Count} città, {world.Industries.Count} industrie, {world.Chunks.Count} blocchi di mappa");

// Un binario di 3 km verso est dal centro: anteprima col costo, poi il comando con quel costo.
var centre = new Vec2((cx + 0.5) * s.CellSizeM, (cy + 0.5) * s.CellSizeM);
var track = new BuildTrackCommand([centre, centre + new Vec2(3000, 0)]);
var plan = world.PreviewTrack(track);
Console.WriteLine($"Anteprima: {plan.LengthM:F0} m, costo {plan.TotalCost}");
foreach (var issue in plan.Errors.Concat(plan.Warnings))
    Console.WriteLine($"  {issue.Code}: {issue.Message}");

uint seq = await client.SendCommandAsync(track with { ExpectedCostCents = plan.TotalCost.Cents });
using (var wait = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
{
    try
    {
        while (await client.ReceiveAsync(wait.Token) is var m)
        {
            world.Apply(m);
            if (m is CommandResultMessage r && r.Seq == seq)
            {
                Console.WriteLine($"Risultato: {(CommandError)r.Error} {r.Message}");
                return r.Error == 0 ? 0 : 1;
            }
        }
    }
    catch (OperationCanceledException) { }
}
return 1;
