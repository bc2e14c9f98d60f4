/*
 * Encodes game commands into a binary span and rebuilds them from it, with one switch per
 * direction that must list the same fields in the same order for each command type. Write never
 * emits the command type, and Read takes it as a parameter, so the surrounding framing must carry
 * it. Every encoded command ends with a flags value. It is zero normally, or has bit 0 set when
 * OrderParts or RespondBid carry optional trailing fields, which Read then applies with a
 * with-expression. Line stops and optional strings use helper pairs whose writer and reader mirror
 * each other.
 */
using RailEnterprise.Core.Commands;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;
using RailEnterprise.Core.Rail;

namespace RailEnterprise.Protocol;

/// <summary>
/// Codifica/decodifica binaria dei comandi di gioco.
/// </summary>
public static class CommandCodec
{
    /// <summary>
    /// Writes only the payload fields of the command's runtime type, then a trailing flags value;
    /// the caller is responsible for writing the type tag that Read later needs.
    /// </summary>
    public static void Write(ref SpanWriter w, GameCommand command)
    {
        switch (command)
        {
            case BuildTrackCommand b:
                // The point count is written first so the reader can allocate the polyline array
                // before reading the points.
                w.Count(b.Polyline.Count);
                foreach (var p in b.Polyline) w.Vec2(p);
                w.F64(b.HeightOffsetM); w.Bool(b.AllowBridges); w.Bool(b.AllowTunnels);
                w.String(b.TrackClass); w.Bool(b.DoubleTrack); w.Bool(b.Electrified);
                w.I64(b.ExpectedCostCents);
                break;
            case RenewTrackCommand rn: w.I32(rn.Edge.Value); break;
            case UpgradeTrackCommand u: w.I32(u.Edge.Value); w.String(u.TrackClass); w.Bool(u.DoubleTrack); w.Bool(u.Electrified); break;
            case DemolishCommand d: w.U8((byte)d.Target); w.I32(d.Id); break;
            case BuildStationCommand s: w.Vec2(s.Position); w.I32(s.Platforms); OptionalString(ref w, s.Name); break;
            case BuildDepotCommand d: w.Vec2(d.Position); w.String(d.Size); OptionalString(ref w, d.Name); break;
            case PlaceSignalCommand g: w.I32(g.Edge.Value); w.F64(g.PositionM); break;
            case BuyVehicleCommand v: w.String(v.VehicleType); w.I32(v.Depot.Value); w.I32(v.Count); break;
            case SellVehicleCommand v: w.I32(v.Vehicle.Value); break;
            case ComposeTrainCommand c:
                w.I32(c.Depot.Value); w.Count(c.Vehicles.Count);
                foreach (var v in c.Vehicles) w.I32(v.Value);
                OptionalString(ref w, c.Name); break;
            case CreateLineCommand c: w.String(c.Name); w.String(c.Color); Stops(ref w, c.Stops); break;
            case EditLineCommand l: w.I32(l.Line.Value); Stops(ref w, l.Stops); OptionalString(ref w, l.Name); break;
            case AssignTrainCommand a: w.I32(a.Train.Value); w.I32(a.Line.Value); break;
            case SendToDepotCommand s: w.I32(s.Train.Value); w.I32(s.Depot.Value); break;
            case SetReserveCommand r: w.I32(r.Train.Value); w.Bool(r.Reserve); break;
            case SetMaintenancePolicyCommand p: w.U8((byte)p.Scope); w.I32(p.Target); w.String(p.Policy); break;
            case ScheduleServiceCommand sv: w.I32(sv.Train.Value); w.String(sv.Intervention); break;
            case OrderPartsCommand o:
                w.I32(o.Depot.Value); w.I32(o.Quantity);
                // A valid industry changes the trailer to flags 1 followed by the id, and the
                // return skips the Flags(0) at the end so only one flags value is written. With
                // depot 7, quantity 20 and industry 3 the fields are 7, 20, flags 1, 3; with an
                // invalid industry they are 7, 20, flags 0.
                if (o.Industry.IsValid) { w.Flags(1); w.I32(o.Industry.Value); return; }
                break;
            case TakeLoanCommand t: w.Money(t.Amount); break;
            case RepayLoanCommand r: w.I32(r.Loan.Value); w.Money(r.Amount); break;
            case AcceptAgreementCommand a: w.I32(a.Agreement.Value); break;
            case RejectAgreementCommand r: w.I32(r.Agreement.Value); break;
            case BuyGoodsCommand b: w.I32(b.Station.Value); w.String(b.Good); w.I32(b.Units); w.Money(b.MaxUnitPrice); break;
            case SellGoodsCommand s: w.I32(s.Station.Value); w.String(s.Good); w.I32(s.Units); w.Money(s.MinUnitPrice); break;
            case BuyIndustryCommand b: w.I32(b.Industry.Value); w.Money(b.Offer); break;
            case SetIndustryPolicyCommand p: w.I32(p.Industry.Value); w.U8((byte)p.Budget); break;
            case OverhaulIndustryCommand o: w.I32(o.Industry.Value); break;
            case UpgradeIndustryCommand u: w.I32(u.Industry.Value); break;
            case IpoCommand i: w.F64(i.FloatShare); break;
            case BuySharesCommand b: w.I32(b.Company.Value); w.I64(b.Shares); w.Money(b.MaxPrice); break;
            case SellSharesCommand s: w.I32(s.Company.Value); w.I64(s.Shares); w.Money(s.MinPrice); break;
            case PayDividendCommand p: w.Money(p.PerShare); break;
            case LaunchBidCommand b: w.I32(b.Target.Value); w.Money(b.PricePerShare); w.F64(b.TargetShare); break;
            case RespondBidCommand b:
                w.I32(b.Bid.Value); w.Bool(b.Accept);
                // The extension is written when either the defense differs from its default or the
                // knight is valid. Both fields are then always written together, so a bid with
                // only a defense still sends the knight's raw value.
                if (b.Defense != default(BidDefense) || b.Knight.IsValid)
                {
                    w.Flags(1); w.U8((byte)b.Defense); w.I32(b.Knight.Value); return;
                }
                break;
            case BuyConcessionCommand c: w.I32(c.Region.Value); break;
            case AcceptContractCommand c: w.I32(c.Contract.Value); break;
            case FundResearchCommand f: w.String(f.Project); w.Money(f.Amount); break;
            case DelegateRegionCommand d: w.I32(d.Region.Value); w.String(d.Objective); w.Money(d.Budget); break;
            case MergeCompanyCommand m: w.I32(m.Subsidiary.Value); break;
            // Command types without a case throw before any flags are written, so nothing partial
            // ends with a trailer.
            default: throw new ProtocolException($"comando senza codifica: {command.Type}");
        }
        // Trailer for every command that did not return early above.
        w.Flags(0);
    }

    /// <summary>
    /// Rebuilds a command from a type already read by the caller, then reads the flags trailer and
    /// applies any optional extension fields.
    /// </summary>
    public static GameCommand Read(CommandType type, ref SpanReader r)
    {
        // C# evaluates constructor arguments left to right, so each reader call consumes fields in
        // parameter order. That order must match the field order in Write exactly; swapping two
        // same-typed parameters would silently swap values instead of failing.
        GameCommand command = type switch
        {
            CommandType.BuildTrack => ReadBuildTrack(ref r),
            CommandType.RenewTrack => new RenewTrackCommand(new EdgeId(r.I32())),
            CommandType.UpgradeTrack => new UpgradeTrackCommand(new EdgeId(r.I32()), r.String(), r.Bool(), r.Bool()),
            CommandType.Demolish => new DemolishCommand(Enum<DemolishTarget>(r.U8(), 3), r.I32()),
            CommandType.BuildStation => new BuildStationCommand(r.Vec2(), r.I32(), OptionalString(ref r)),
            CommandType.BuildDepot => new BuildDepotCommand(r.Vec2(), r.String(), OptionalString(ref r)),
            CommandType.PlaceSignal => new PlaceSignalCommand(new EdgeId(r.I32()), r.F64()),
            CommandType.BuyVehicle => new BuyVehicleCommand(r.String(), new DepotId(r.I32()), r.I32()),
            CommandType.SellVehicle => new SellVehicleCommand(new VehicleId(r.I32())),
            CommandType.ComposeTrain => ReadCompose(ref r),
            CommandType.CreateLine => new CreateLineCommand(r.String(), r.String(), Stops(ref r)),
            CommandType.EditLine => new EditLineCommand(new LineId(r.I32()), Stops(ref r), OptionalString(ref r)),
            CommandType.AssignTrain => new AssignTrainCommand(new TrainId(r.I32()), new LineId(r.I32())),
            CommandType.SendToDepot => new SendToDepotCommand(new TrainId(r.I32()), new DepotId(r.I32())),
            CommandType.SetReserve => new SetReserveCommand(new TrainId(r.I32()), r.Bool()),
            CommandType.SetMaintenancePolicy => new SetMaintenancePolicyCommand(
                Enum<MaintenanceScope>(r.U8(), 2), r.I32(), r.String()),
            CommandType.ScheduleService => new ScheduleServiceCommand(new TrainId(r.I32()), r.String()),
            CommandType.OrderParts => new OrderPartsCommand(new DepotId(r.I32()), r.I32()),
            CommandType.TakeLoan => new TakeLoanCommand(r.Money()),
            CommandType.RepayLoan => new RepayLoanCommand(new LoanId(r.I32()), r.Money()),
            CommandType.AcceptAgreement => new AcceptAgreementCommand(new AgreementId(r.I32())),
            CommandType.RejectAgreement => new RejectAgreementCommand(new AgreementId(r.I32())),
            CommandType.BuyGoods => new BuyGoodsCommand(new StationId(r.I32()), r.String(), r.I32(), r.Money()),
            CommandType.SellGoods => new SellGoodsCommand(new StationId(r.I32()), r.String(), r.I32(), r.Money()),
            CommandType.BuyIndustry => new BuyIndustryCommand(new IndustryId(r.I32()), r.Money()),
            CommandType.SetIndustryPolicy => new SetIndustryPolicyCommand(
                new IndustryId(r.I32()), Enum<IndustryBudget>(r.U8(), 2)),
            CommandType.OverhaulIndustry => new OverhaulIndustryCommand(new IndustryId(r.I32())),
            CommandType.UpgradeIndustry => new UpgradeIndustryCommand(new IndustryId(r.I32())),
            CommandType.Ipo => new IpoCommand(r.F64()),
            CommandType.BuyShares => new BuySharesCommand(new CompanyId(r.I32()), r.I64(), r.Money()),
            CommandType.SellShares => new SellSharesCommand(new CompanyId(r.I32()), r.I64(), r.Money()),
            CommandType.PayDividend => new PayDividendCommand(r.Money()),
            CommandType.LaunchBid => new LaunchBidCommand(new CompanyId(r.I32()), r.Money(), r.F64()),
            CommandType.RespondBid => new RespondBidCommand(new BidId(r.I32()), r.Bool()),
            CommandType.BuyConcession => new BuyConcessionCommand(new RegionId(r.I32())),
            CommandType.AcceptContract => new AcceptContractCommand(new ContractId(r.I32())),
            CommandType.FundResearch => new FundResearchCommand(r.String(), r.Money()),
            CommandType.DelegateRegion => new DelegateRegionCommand(new RegionId(r.I32()), r.String(), r.Money()),
            CommandType.MergeCompany => new MergeCompanyCommand(new CompanyId(r.I32())),
            _ => throw new ProtocolException($"tipo di comando sconosciuto: {(ushort)type}"),
        };
        // Only bit 0 is tested; other flag bits are ignored and read no further data.
        if ((r.Flags() & 1) != 0)
        {
            // Only OrderParts and RespondBid read extension fields. For any other type a set bit
            // leaves the command unchanged and consumes nothing more. The Defense byte must be in
            // 0..4.
            command = command switch
            {
                OrderPartsCommand o => o with { Industry = new IndustryId(r.I32()) },
                RespondBidCommand b => b with
                {
                    Defense = Enum<BidDefense>(r.U8(), 4),
                    Knight = new CompanyId(r.I32()),
                },
                _ => command,
            };
        }
        return command;
    }

    private static BuildTrackCommand ReadBuildTrack(ref SpanReader r)
    {
        // The count read here is the one written before the points, and it sizes the array
        // exactly.
        var count = r.Count();
        var polyline = new Vec2[count];
        for (var i = 0; i < count; i++) polyline[i] = r.Vec2();
        // The remaining fields are read as height offset, two bridge/tunnel flags, track class,
        // double-track flag, electrified flag and expected cost, matching the writer's order.
        return new BuildTrackCommand(
            polyline, r.F64(), r.Bool(), r.Bool(), r.String(), r.Bool(), r.Bool(), r.I64());
    }

    private static ComposeTrainCommand ReadCompose(ref SpanReader r)
    {
        // The depot precedes the vehicle count in the stream, so it must be read before the count.
        var depot = new DepotId(r.I32());
        var count = r.Count();
        var vehicles = new VehicleId[count];
        for (var i = 0; i < count; i++) vehicles[i] = new VehicleId(r.I32());
        return new ComposeTrainCommand(depot, vehicles, OptionalString(ref r));
    }

    /// <summary>
    /// Each stop takes a fixed 4+1+1+1+4 bytes, assuming Bool is one byte. The reader below must
    /// keep the same field order. LineInfo uses the same layout.
    /// </summary>
    internal static void Stops(ref SpanWriter w, IReadOnlyList<LineStop> stops)
    {
        // A count prefix lets the reader allocate the stop array up front.
        w.Count(stops.Count);
        foreach (var s in stops)
        {
            w.I32(s.Station.Value); w.Bool(s.Load); w.Bool(s.Unload);
            w.Bool(s.WaitFull); w.I32(s.MaxWaitDays);
        }
    }

    /// <summary>
    /// Reads stops in the writer's field order: station id, then load, unload and wait-full flags,
    /// then maximum wait days.
    /// </summary>
    internal static LineStop[] Stops(ref SpanReader r)
    {
        var count = r.Count();
        var stops = new LineStop[count];
        for (var i = 0; i < count; i++)
            stops[i] = new LineStop(new StationId(r.I32()), r.Bool(), r.Bool(), r.Bool(), r.I32());
        return stops;
    }

    private static void OptionalString(ref SpanWriter w, string? s)
    {
        // A presence flag always precedes the string, so null round-trips as null rather than as a
        // string value.
        w.Bool(s is not null);
        if (s is not null) w.String(s);
    }

    /// <summary>
    /// Consumes the presence flag, and reads the string only when that flag is true, mirroring the
    /// writer.
    /// </summary>
    private static string? OptionalString(ref SpanReader r) => r.Bool() ? r.String() : null;

    /// <summary>
    /// Checks a wire byte against an inclusive upper bound before turning it into an enum. For
    /// example, with max 3, bytes 0 to 3 are accepted and 4 throws a ProtocolException.
    /// </summary>
    private static T Enum<T>(byte value, byte max) where T : struct, Enum
    {
        if (value > max) throw new ProtocolException($"{typeof(T).Name} non valido: {value}");
        // Unboxing the boxed byte as T succeeds only when T's underlying type is byte; any other
        // underlying type would raise an InvalidCastException here.
        return (T)(object)value;
    }
}
