/*
 * Checks the wire protocol by building a filled instance of every message and command type through
 * reflection, encoding it into a frame, decoding it, comparing the result property by property and
 * then re-encoding it to require the same bytes. Filler produces the values, Same compares them
 * recursively, and RoundTrip joins both around Frame.Encode and Frame.Decode. The theories draw
 * their cases from the message classes and the concrete GameCommand subclasses found by
 * reflection. Further tests expect ProtocolException from malformed frames and logs, and drive a
 * ClientWorld through round-tripped messages to see it rebuild terrain, network and trains.
 */
using System.Collections;
using System.Reflection;
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Data;
using RailEnterprise.Core.Map;
using RailEnterprise.Core.Rail;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;
using RailEnterprise.Protocol;
using RailEnterprise.Protocol.Client;
using RailEnterprise.Protocol.Messages;

namespace RailEnterprise.Tests;

public class ProtocolTests
{
    /// <summary>
    /// Builds an object with every constructor argument and public setter given a distinct value,
    /// so a field that Write leaves out or Read misplaces comes back different.
    /// </summary>
    private sealed class Filler(bool properties = true)
    {
        /// <summary>
        /// Incremented on every Make call, nested ones included, so consecutive values differ; for
        /// example, the first string made is "s1è" and the next is "s2è".
        /// </summary>
        private int _n;

        public object Make(Type t)
        {
            // The counter advances before a Nullable is unwrapped, so a nullable field uses up two
            // numbers.
            int n = ++_n;
            if (Nullable.GetUnderlyingType(t) is { } inner) return Make(inner);
            // Enums get the member whose value is 1, so a value that ends up at the default 0 is
            // detected.
            if (t.IsEnum) return Enum.ToObject(t, 1);
            if (t == typeof(string)) return "s" + n + "è";
            if (t == typeof(bool)) return true;
            // Primitives become n % 200 + 1, which stays between 1 and 200 so that small types
            // such as byte can hold it. Float and double also get an extra 0.5, so n = 7 gives 8
            // for an int and 8.5 for a double.
            if (t.IsPrimitive) return Convert.ChangeType(n % 200 + 1 + (t == typeof(float) || t == typeof(double) ? 0.5 : 0), t);
            // Fields typed GameCommand receive a filled BuildTrackCommand, a concrete subclass
            // that the codec can write.
            if (t == typeof(GameCommand)) return Make(typeof(BuildTrackCommand));
            // Arrays and any generic type whose definition name contains "List" get two elements,
            // so both the count and the order are checked.
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition().Name.Contains("List"))
            {
                Type e = t.IsArray ? t.GetElementType()! : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e))!;
                list.Add(Make(e));
                list.Add(Make(e));
                // Concrete list types get the List<T> itself, while arrays and list interfaces get
                // an array copy, which satisfies both.
                if (!t.IsArray && !t.IsInterface) return list;
                Array array = Array.CreateInstance(e, 2);
                list.CopyTo(array, 0);
                return array;
            }
            // The widest public constructor is chosen so that every positional parameter receives
            // its own value. Types without a public constructor go through
            // Activator.CreateInstance.
            ConstructorInfo? ctor = t.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            // When properties is false, only constructor arguments are set, which leaves optional
            // extensions at their defaults.
            object o = ctor is null ? Activator.CreateInstance(t)! : ctor.Invoke(ctor.GetParameters().Select(p => Make(p.ParameterType)).ToArray());
            // Issuer and Seq travel outside the command codec.
            if (properties)
                foreach (PropertyInfo p in t.GetProperties())
                    if (p.SetMethod is { IsPublic: true } && p.DeclaringType != typeof(GameCommand))
                        p.SetValue(o, Make(p.PropertyType));
            return o;
        }
    }

    /// <summary>Compares public properties, lists element by element.</summary>
    private static void Same(object? a, object? b, string path = "")
    {
        // Nulls, strings and value types are compared with Equals, so structs are compared as
        // wholes and not descended into.
        if (a is null || b is null || a is string || a.GetType().IsValueType)
        {
            Assert.True(Equals(a, b), $"{path}: {a} ≠ {b}");
            return;
        }
        // The runtime types must match exactly, so a decode into a different subclass fails at
        // this point.
        Assert.Equal(a.GetType(), b.GetType());
        // Arrays, lists and any other sequence are compared element by element, with the index
        // added to the path, so a failure reads like "Welcome.Summary.Tick" or "X.Edges[1]".
        if (a is IEnumerable ea)
        {
            var la = ea.Cast<object?>().ToList();
            var lb = ((IEnumerable)b).Cast<object?>().ToList();
            Assert.Equal(la.Count, lb.Count);
            for (int i = 0; i < la.Count; i++) Same(la[i], lb[i], $"{path}[{i}]");
            return;
        }
        // Indexers are skipped because GetValue would need index arguments.
        foreach (PropertyInfo p in a.GetType().GetProperties())
            if (p.GetIndexParameters().Length == 0) Same(p.GetValue(a), p.GetValue(b), path + "." + p.Name);
    }

    /// <summary>
    /// Besides deep equality, this requires that the decoded message re-encodes to the identical
    /// frame. It returns the decoded copy so that callers apply or inspect what came off the wire.
    /// </summary>
    private static IMessage RoundTrip(IMessage m)
    {
        byte[] frame = Frame.Encode(m);
        IMessage back = Frame.Decode(frame);
        Same(m, back, m.GetType().Name);
        Assert.Equal(frame, Frame.Encode(back));
        return back;
    }

    /// <summary>
    /// Collects every class in the protocol assembly that implements IMessage. The list feeds both
    /// the round-trip theory and the id coverage check.
    /// </summary>
    private static readonly Type[] MessageClasses = typeof(IMessage).Assembly.GetTypes()
        .Where(t => typeof(IMessage).IsAssignableFrom(t) && t.IsClass).ToArray();

    public static TheoryData<Type> MessageTypes => new(MessageClasses);

    /// <summary>
    /// Only concrete subclasses of GameCommand in its own assembly qualify.
    /// </summary>
    public static TheoryData<Type> CommandTypes => new(typeof(GameCommand).Assembly.GetTypes()
        .Where(t => t.IsSubclassOf(typeof(GameCommand)) && !t.IsAbstract));

    [Theory, MemberData(nameof(MessageTypes))]
    public void EveryMessageComesBackEqual(Type type)
    {
        // For CommandMessage, only Seq and Command are carried into the rebuilt message, so that
        // both Seq values agree.
        RoundTrip(new Filler().Make(type) switch
        {
            // The command takes its Seq from the message.
            CommandMessage c => new CommandMessage { Seq = c.Seq, Command = c.Command with { Seq = c.Seq } },
            var m => (IMessage)m,
        });
    }

    [Fact]
    public void EveryMessageIdButNewspaperHasAType()
    {
        // Each class is instantiated to read its Id. Sorting both sides makes the assertion
        // require a one-to-one match, so two classes sharing an id, or an id other than Newspaper
        // with no class, fails.
        var ids = MessageClasses.Select(t => ((IMessage)new Filler().Make(t)).Id).Order();
        Assert.Equal(Enum.GetValues<MessageId>().Where(i => i != MessageId.Newspaper).Order(), ids);
    }

    [Theory, MemberData(nameof(CommandTypes))]
    public void EveryCommandComesBackEqual(Type type)
    {
        // Filled: the optional extensions set (OrderParts' industry, RespondBid's defence).
        // Plain: constructor arguments only, so the short form goes on the wire.
        foreach (bool extensions in new[] { true, false })
        {
            // Both passes use Seq 7 on the message and on the command, because the command's Seq
            // comes from the message.
            var command = (GameCommand)new Filler(extensions).Make(type);
            var back = (CommandMessage)RoundTrip(new CommandMessage { Seq = 7, Command = command with { Seq = 7 } });
            // The exact subclass must come back, not merely an equal base shape.
            Assert.Equal(type, back.Command.GetType());
        }
    }

    [Fact]
    public void ExtensionsTravelWithTheirDefaults()
    {
        // Wraps the command with the default Seq, round-trips it and returns the decoded command.
        GameCommand Back(GameCommand c) => ((CommandMessage)RoundTrip(new CommandMessage { Command = c })).Command;
        // Defence alone: the knight stays none; Reject is the last defence the codec accepts.
        var bid = new RespondBidCommand(new BidId(2), false) { Defense = BidDefense.Reject };
        // Record equality covers Defense and every other component, so an extension that the codec
        // drops or alters fails here.
        Assert.Equal(bid, Back(bid));
    }

    [Fact]
    public void BadFramesAreRefused()
    {
        // A valid Ping frame serves as the template that the length and id patches below corrupt.
        byte[] ping = Frame.Encode(new Ping { Nonce = 5 });
        byte[] Patch(byte[] f, int at, params byte[] bytes)
        {
            // Patches a copy so that ping stays intact for the next case.
            byte[] copy = (byte[])f.Clone();
            bytes.CopyTo(copy, at);
            return copy;
        }
        // Hand-builds a frame: a 4-byte length that counts the 2-byte id plus the body, then the
        // id as a ushort, then the body, all in BitConverter's machine byte order. For example, a
        // three-byte body gives a length of 5.
        byte[] Body(MessageId id, params byte[] body) => [.. BitConverter.GetBytes(body.Length + 2), .. BitConverter.GetBytes((ushort)id), .. body];
        byte[][] bad =
        [
            ping[..5],                                    // shorter than the header
            ping[..^1],                                   // shorter than its length says
            [.. ping, 0],                                 // longer than its length says
            Patch(ping, 0, 0xFF, 0xFF, 0xFF, 0x7F),       // length over the limit
            Patch(ping, 4, 132, 0),                       // Newspaper: an id with no type
            Patch(ping, 4, 0xE7, 0x03),                   // an unknown id
            Body(MessageId.Pong, 1, 2, 3),                // body cut short
            Body(MessageId.SaveList, 0xFF, 0xFF, 0x7F),   // count beyond the bytes left
            Body(MessageId.SaveList, [1, 0, 0, 0, .. new byte[16], 2]), // a bool that is neither 0 nor 1
        ];
        // Each case must raise ProtocolException specifically, not an index or cast exception.
        foreach (byte[] frame in bad) Assert.Throws<ProtocolException>(() => Frame.Decode(frame));
        // Size is also checked on encode: a body of MaxLength bytes is refused before it is sent.
        Assert.Throws<ProtocolException>(() => Frame.Encode(new MapChunk { Types = new byte[Frame.MaxLength] }));
        // A Command frame whose payload does not decode into a command is refused too.
        Assert.Throws<ProtocolException>(() => Frame.Decode(Body(MessageId.Command, [.. new byte[4], 0xFF, 0xFF, 0])));
    }

    [Fact]
    public void CommandLogKeepsTickIssuerAndSeq()
    {
        // The header goes first; each Append then stores a tick together with its command.
        var stream = new MemoryStream();
        CommandLogFile.WriteHeader(stream);
        GameCommand a = new RenewTrackCommand(new EdgeId(3)) { Issuer = new CompanyId(2), Seq = 9 };
        GameCommand b = new TakeLoanCommand(new Money(500)) { Issuer = new CompanyId(0), Seq = 10 };
        CommandLogFile.Append(stream, 100, a);
        CommandLogFile.Append(stream, 250, b);
        // Issuer and Seq are part of record equality, so this checks that the log keeps them along
        // with the ticks and their order.
        Assert.Equal(new List<(long, GameCommand)> { (100, a), (250, b) }, CommandLogFile.ReadAll(stream.ToArray()));

        byte[] newer = stream.ToArray();
        // Byte 4 of the stream is treated as the version: a log one version ahead must be
        // rejected.
        newer[4] = (byte)(CommandLogFile.Version + 1);
        Assert.Throws<ProtocolException>(() => CommandLogFile.ReadAll(newer));
        // A log cut by one byte is refused rather than yielding the entries read before the cut.
        Assert.Throws<ProtocolException>(() => CommandLogFile.ReadAll(stream.ToArray()[..^1]));
    }

    [Fact]
    public void ClientWorldRebuildsFromMessages()
    {
        // Every message passes through RoundTrip first, so the world is built from decoded copies
        // only.
        var world = new ClientWorld(GameData.LoadDefault());
        bool Apply(IMessage m) => world.Apply(RoundTrip(m));
        Assert.True(Apply(new Welcome
        {
            SessionId = 9,
            Summary = new() { StartYear = 1900, Tick = 50, WidthCells = 4, HeightCells = 4, CellSizeM = 100, ChunkCells = 2, Speed = 2 }
        }));
        // Year comes from Summary.StartYear, while Tick and Speed are taken as sent.
        Assert.Equal((9ul, 50L, (byte)2, 1900), (world.SessionId, world.Tick, world.Speed, world.Year));

        // Chunk (1, 0) covers cells x 2–3, y 0–1 of the 4×4 map.
        Apply(new MapChunk { Cx = 1, Width = 2, Height = 2, Heights = [1, 2, 3, 4], Types = [5, 6, 7, 8], RiverWidth = [0, 0, 9, 0] });
        // Chunk x 1 with 2-cell chunks starts at map column 2. Local index 2 (x 0, y 1) lands on
        // map cell 1 × 4 + 2 = 6, giving Heights[6] = 3 and RiverWidth[6] = 9. Local index 1 lands
        // on cell 3, giving Types[3] = 6.
        Terrain terrain = world.Terrain!;
        Assert.Equal((ushort)3, terrain.Heights[6]);
        Assert.Equal((byte)6, terrain.Types[3]);
        Assert.Equal((byte)9, terrain.RiverWidth[6]);
        Assert.Contains((1, 0), world.Chunks);

        Apply(new EntitySnapshot
        {
            Tick = 60,
            Entities = new()
            {
                Companies = [new() { Id = 0, Name = "A" }],
                Nodes = [new() { Id = 0, Edges = [0], Depot = 0 }, new() { Id = 1, Position = new Vec2(100, 0), Edges = [0], Station = 0 }],
                Stations = [new() { Id = 0, Node = 1, Name = "S", Platforms = 2 }],
                Depots = [new() { Id = 0, Node = 0, Size = "small" }],
                Trains = [new() { Id = 3 }],
            }
        });
        Assert.Equal(60, world.Tick);
        Assert.Equal(2, world.Network.Nodes.Count);
        Assert.Equal(new StationId(0), world.Network.Nodes[1].Station);
        Assert.Equal(("S", 2), (world.Network.Stations[0].Name, world.Network.Stations[0].Platforms));
        Assert.Equal("small", world.Network.Depots[0].Size);
        Assert.Contains(3, world.Trains.Keys);

        // A two-sample profile at S = 0 and 100 with X running from 0 to 100 and Y zero makes a
        // 100 m edge along the x axis, with one signal at 50 m.
        double[] two = [0, 0];
        Apply(new TrackWorks
        {
            Edges = [new() { Id = 0, A = 0, B = 1, State = (byte)EdgeState.Active, S = [0, 100], X = [0, 100], Y = two, H = two, Ground = two, Kinds = [0, 0], SpeedLimitKmh = [80, 80], Signals = [50] }]
        });
        TrackEdge edge = world.Network.Edges[0];
        Assert.Equal((new NodeId(1), EdgeState.Active, 100d, 1), (edge.B, edge.State, edge.Length, edge.Signals.Count));

        // The head is 20 m in and runs at 10 m/s: after 3 s it is halfway along the edge.
        Apply(new TrainMotion { TrainId = 3, Tick = 70, Speed = 10, HeadDistance = 20, Segments = [new(0, true, 0, 100)] });
        // 20 m plus 3 s × 10 m/s gives 50 m, which is the point (50, 0) on this edge.
        Assert.Equal(new Vec2(50, 0), world.TrainHead(3, 3));

        // Removing the train through a delta also drops its motion record.
        Apply(new EntityDelta { Tick = 80, Changed = new() { Companies = [new() { Id = 0, Name = "B" }] }, Removed = [(EntityType.Train, 3)] });
        Assert.Equal("B", world.Companies[0].Name);
        Assert.Empty(world.Trains);
        Assert.Empty(world.Motions);

        // A removal in TrackWorks takes the edge out of world.Edges, but the network keeps it,
        // marked Closed.
        Apply(new TrackWorks { Removed = [0] });
        Assert.Empty(world.Edges);
        Assert.Equal(EdgeState.Closed, world.Network.Edges[0].State);
    }
}
