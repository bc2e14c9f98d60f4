/*
 * Defines the report messages a session receives about its company: employment, the market tape, a
 * train's maintenance card, a depot's workshop register and the chronicle, together with the rows
 * nested inside them. Each type writes its fields in a fixed order through SpanWriter and reads
 * them back in exactly that order through its static Read. Lists go through w.List and r.List,
 * with the element type's own Read passed in for each item. Every type, nested or top-level, ends
 * its fields with a flags value. Because fields are positional and carry no names, any change to
 * one Write must be mirrored in its Read, or every later value, including the rest of the
 * enclosing message, is read from the wrong bytes.
 */
using RailEnterprise.Core.Common;

namespace RailEnterprise.Protocol.Messages;

/// <summary>Il mercato del lavoro visto da un'impresa: i posti che la riguardano e i suoi accordi.</summary>
public sealed class EmploymentReport : IMessage
{
    public long Day { get; init; }
    public List<EmploymentRow> Rows { get; init; } = [];
    public List<AgreementInfo> Agreements { get; init; } = [];
    public MessageId Id => MessageId.EmploymentReport;
    /// <summary>
    /// Wire order is Day, the rows, the agreements, then the trailing flags; Read below consumes
    /// them in the same sequence.
    /// </summary>
    public void Write(ref SpanWriter w) { w.I64(Day); w.List(Rows); w.List(Agreements); w.Flags(0); }
    public static EmploymentReport Read(ref SpanReader r)
    {
        // C# evaluates object initializer assignments in textual order, so the reader calls run
        // left to right and line up with the order Write used; reordering these assignments would
        // change what is read.
        EmploymentReport report = new()
        {
            Day = r.I64(), Rows = r.List(EmploymentRow.Read), Agreements = r.List(AgreementInfo.Read)
        };
        // The flags are read last, after both lists, so the reader ends at the end of this
        // message's body.
        r.Flags();
        return report;
    }
}

/// <summary>Un posto di lavoro: i posti, i presenti, da dove vengono e perché ne mancano.</summary>
public sealed class EmploymentRow : IWritable
{
    /// <summary>L'indice del posto di lavoro, industria o deposito secondo <see cref="Kind"/>.</summary>
    public int Industry { get; init; }
    public int JobsWorkers { get; init; }
    public int JobsStaff { get; init; }
    /// <summary>
    /// Presence travels as F32 while the job counts travel as I32, so a fractional number of people
    /// present can arrive.
    /// </summary>
    public float WorkersPresent { get; init; }
    public float StaffPresent { get; init; }
    /// <summary>Il perché dei posti scoperti, in chiaro; vuoto se nessuno.</summary>
    public string Reason { get; init; } = "";
    public List<EmploymentSource> Sources { get; init; } = [];
    public byte Kind { get; init; }
    public byte WorkersReason { get; init; }
    public byte StaffReason { get; init; }
    public int WorkersReasonLine { get; init; }
    public int StaffReasonLine { get; init; }
    /// <summary>
    /// The Reason string and the Sources list sit between the counts and the single-byte Kind and
    /// reason codes; this interleaving is part of the format and Read must follow it exactly.
    /// </summary>
    public void Write(ref SpanWriter w)
    {
        // Twenty bytes of fixed-size fields come first: three I32 values followed by two F32
        // values.
        w.I32(Industry); w.I32(JobsWorkers); w.I32(JobsStaff); w.F32(WorkersPresent); w.F32(StaffPresent);
        w.String(Reason); w.List(Sources); w.U8(Kind); w.U8(WorkersReason); w.U8(StaffReason);
        w.I32(WorkersReasonLine); w.I32(StaffReasonLine);
        w.Flags(0);
    }
    public static EmploymentRow Read(ref SpanReader r)
    {
        // Each EmploymentSource in Sources carries its own trailing flags, read inside
        // EmploymentSource.Read before the row continues with Kind.
        EmploymentRow row = new()
        {
            Industry = r.I32(), JobsWorkers = r.I32(), JobsStaff = r.I32(), WorkersPresent = r.F32(), StaffPresent = r.F32(),
            Reason = r.String(), Sources = r.List(EmploymentSource.Read), Kind = r.U8(), WorkersReason = r.U8(),
            StaffReason = r.U8(), WorkersReasonLine = r.I32(), StaffReasonLine = r.I32()
        };
        r.Flags();
        return row;
    }
}

/// <summary>I pendolari di una città verso un posto di lavoro.</summary>
public sealed class EmploymentSource : IWritable
{
    public int Town { get; init; }
    public int HomeStation { get; init; }
    /// <summary>La prima linea del tragitto; -1 se nessuna.</summary>
    public int Line { get; init; } = -1;
    public byte Category { get; init; }
    public int Headcount { get; init; }
    public float Coverage { get; init; }
    public void Write(ref SpanWriter w)
    {
        // Line is written as an I32 like the other indices, so the -1 that means no line crosses
        // the wire as a signed value.
        w.I32(Town); w.I32(HomeStation); w.I32(Line); w.U8(Category); w.I32(Headcount); w.F32(Coverage);
        w.Flags(0);
    }
    public static EmploymentSource Read(ref SpanReader r)
    {
        // The -1 default on Line only applies to objects built in code without setting it; Read
        // always overwrites it with the value on the wire.
        EmploymentSource source = new()
        {
            Town = r.I32(), HomeStation = r.I32(), Line = r.I32(), Category = r.U8(), Headcount = r.I32(), Coverage = r.F32()
        };
        r.Flags();
        return source;
    }
}

/// <summary>Un accordo di trasporto dei pendolari con un'industria.</summary>
public sealed class AgreementInfo : IWritable
{
    public int Id { get; init; }
    public int Industry { get; init; }
    public int Carrier { get; init; }
    public int SeatsPerDay { get; init; }
    /// <summary>
    /// MonthlyFee goes through the writer's Money encoding rather than a plain integer, and Read
    /// uses the matching r.Money.
    /// </summary>
    public Money MonthlyFee { get; init; }
    public byte State { get; init; }
    /// <summary>
    /// The three day fields travel as I64, in the order proposed, start, end.
    /// </summary>
    public long ProposedDay { get; init; }
    public long StartDay { get; init; }
    public long EndDay { get; init; }
    public float Coverage { get; init; }
    public int ShortDays { get; init; }
    public void Write(ref SpanWriter w)
    {
        // The order is Id, Industry, Carrier, SeatsPerDay, MonthlyFee, State, the three days,
        // Coverage, then ShortDays; Read below must keep it.
        w.I32(Id); w.I32(Industry); w.I32(Carrier); w.I32(SeatsPerDay); w.Money(MonthlyFee); w.U8(State);
        w.I64(ProposedDay); w.I64(StartDay); w.I64(EndDay); w.F32(Coverage); w.I32(ShortDays);
        w.Flags(0);
    }
    public static AgreementInfo Read(ref SpanReader r)
    {
        AgreementInfo info = new()
        {
            Id = r.I32(), Industry = r.I32(), Carrier = r.I32(), SeatsPerDay = r.I32(), MonthlyFee = r.Money(), State = r.U8(),
            ProposedDay = r.I64(), StartDay = r.I64(), EndDay = r.I64(), Coverage = r.F32(), ShortDays = r.I32()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Il listino di borsa del giorno e le offerte di acquisizione aperte.</summary>
public sealed class MarketTape : IMessage
{
    public long Day { get; init; }
    public List<SharePrice> Shares { get; init; } = [];
    public List<BidInfo> Bids { get; init; } = [];
    public MessageId Id => MessageId.MarketTape;
    /// <summary>
    /// Shares are written before Bids and the flags come after both lists; Read relies on that
    /// order.
    /// </summary>
    public void Write(ref SpanWriter w) { w.I64(Day); w.List(Shares); w.List(Bids); w.Flags(0); }
    public static MarketTape Read(ref SpanReader r)
    {
        MarketTape tape = new() { Day = r.I64(), Shares = r.List(SharePrice.Read), Bids = r.List(BidInfo.Read) };
        r.Flags();
        return tape;
    }
}

/// <summary>La quotazione di un'impresa.</summary>
public sealed class SharePrice : IWritable
{
    public int Company { get; init; }
    public Money Price { get; init; }
    /// <summary>La variazione sull'ultima quotazione registrata: 0.2 vale +20%.</summary>
    public float Change { get; init; }
    public bool Listed { get; init; }
    /// <summary>
    /// The price travels twice, once as Money in Price and once as a double here; nothing in this
    /// type derives one from the other, so a sender fills both.
    /// </summary>
    public double PriceCents { get; init; }
    public long Outstanding { get; init; }
    public long FreeFloat { get; init; }
    public float FounderShare { get; init; }
    public int ControlledBy { get; init; }
    public void Write(ref SpanWriter w)
    {
        // Listed is written as a Bool between Change and PriceCents; moving it would shift every
        // field after it.
        w.I32(Company); w.Money(Price); w.F32(Change); w.Bool(Listed); w.F64(PriceCents); w.I64(Outstanding);
        w.I64(FreeFloat); w.F32(FounderShare); w.I32(ControlledBy);
        w.Flags(0);
    }
    public static SharePrice Read(ref SpanReader r)
    {
        // Fields are read in Write's order, so Outstanding and FreeFloat each take eight bytes
        // after the F64 price.
        SharePrice price = new()
        {
            Company = r.I32(), Price = r.Money(), Change = r.F32(), Listed = r.Bool(), PriceCents = r.F64(),
            Outstanding = r.I64(), FreeFloat = r.I64(), FounderShare = r.F32(), ControlledBy = r.I32()
        };
        r.Flags();
        return price;
    }
}

/// <summary>Un'offerta di acquisizione aperta.</summary>
public sealed class BidInfo : IWritable
{
    public int Bid { get; init; }
    public int Bidder { get; init; }
    public int Target { get; init; }
    public Money PricePerShare { get; init; }
    /// <summary>
    /// TargetShare and CommittedShare are doubles, so the share fractions keep double precision on
    /// the wire.
    /// </summary>
    public double TargetShare { get; init; }
    public long ExpiresDay { get; init; }
    public byte State { get; init; }
    /// <summary>La quota delle azioni del bersaglio già impegnata, 0–1.</summary>
    public double CommittedShare { get; init; }
    public byte Defenses { get; init; }
    public int Knight { get; init; }
    /// <summary>Vero se l'impresa a cui va il listino ha accettato.</summary>
    public bool Accepted { get; init; }
    public void Write(ref SpanWriter w)
    {
        // The order is Bid, Bidder, Target, the price, TargetShare, ExpiresDay, State,
        // CommittedShare, Defenses, Knight, then Accepted.
        w.I32(Bid); w.I32(Bidder); w.I32(Target); w.Money(PricePerShare); w.F64(TargetShare); w.I64(ExpiresDay);
        w.U8(State); w.F64(CommittedShare); w.U8(Defenses); w.I32(Knight); w.Bool(Accepted);
        w.Flags(0);
    }
    public static BidInfo Read(ref SpanReader r)
    {
        // Accepted is read last before the flags; it describes the company that receives the tape,
        // not the bid as a whole.
        BidInfo info = new()
        {
            Bid = r.I32(), Bidder = r.I32(), Target = r.I32(), PricePerShare = r.Money(), TargetShare = r.F64(),
            ExpiresDay = r.I64(), State = r.U8(), CommittedShare = r.F64(), Defenses = r.U8(), Knight = r.I32(),
            Accepted = r.Bool()
        };
        r.Flags();
        return info;
    }
}

/// <summary>La scheda di manutenzione di un treno: stato, veicoli, componenti e interventi passati.</summary>
public sealed class MaintenanceCard : IMessage
{
    public int Train { get; init; }
    public long Day { get; init; }
    public float Condition { get; init; }
    public TrainMaintenanceStatus Status { get; init; }
    public byte Policy { get; init; }
    /// <summary>La politica propria del treno; 255 se nessuna.</summary>
    public byte PolicyOverride { get; init; } = 255;
    public bool Reserve { get; init; }
    public byte Failure { get; init; }
    public int FailedVehicle { get; init; }
    public string FailedComponent { get; init; } = "";
    /// <summary>Le ore all'arrivo dei soccorsi; -1 se nessuno.</summary>
    public float RescueHours { get; init; } = -1;
    public string NextIntervention { get; init; } = "";
    public float NextDueDays { get; init; }
    public string PlannedIntervention { get; init; } = "";
    public int MaintenanceDepot { get; init; }
    public float ServiceKmPerDay { get; init; }
    public Money CostThisYear { get; init; }
    public Money CostLastYear { get; init; }
    public int FailuresThisYear { get; init; }
    public int FailuresTotal { get; init; }
    public int CoveredBy { get; init; }
    public int Covering { get; init; }
    public List<VehicleCard> Vehicles { get; init; } = [];
    public List<MaintenanceRecordInfo> History { get; init; } = [];
    public MessageId Id => MessageId.MaintenanceCard;
    public void Write(ref SpanWriter w)
    {
        // Status is cast to a single byte and Read rebuilds it with the opposite cast, so the
        // round trip holds for enum values from 0 to 255.
        w.I32(Train); w.I64(Day); w.F32(Condition); w.U8((byte)Status); w.U8(Policy); w.U8(PolicyOverride);
        // FailedComponent and the strings after it have variable length, so every field after the
        // first string sits at a position that depends on their content.
        w.Bool(Reserve); w.U8(Failure); w.I32(FailedVehicle); w.String(FailedComponent); w.F32(RescueHours);
        w.String(NextIntervention); w.F32(NextDueDays); w.String(PlannedIntervention); w.I32(MaintenanceDepot);
        w.F32(ServiceKmPerDay); w.Money(CostThisYear); w.Money(CostLastYear); w.I32(FailuresThisYear);
        // Vehicles come before History, and each vehicle carries its own component list, so the
        // card nests three levels of list.
        w.I32(FailuresTotal); w.I32(CoveredBy); w.I32(Covering); w.List(Vehicles); w.List(History);
        w.Flags(0);
    }
    public static MaintenanceCard Read(ref SpanReader r)
    {
        // The defaults of 255 on PolicyOverride and -1 on RescueHours only apply to cards built in
        // code without setting them; Read always takes both from the wire.
        MaintenanceCard card = new()
        {
            Train = r.I32(), Day = r.I64(), Condition = r.F32(), Status = (TrainMaintenanceStatus)r.U8(), Policy = r.U8(),
            PolicyOverride = r.U8(), Reserve = r.Bool(), Failure = r.U8(), FailedVehicle = r.I32(),
            FailedComponent = r.String(), RescueHours = r.F32(), NextIntervention = r.String(), NextDueDays = r.F32(),
            PlannedIntervention = r.String(), MaintenanceDepot = r.I32(), ServiceKmPerDay = r.F32(),
            CostThisYear = r.Money(), CostLastYear = r.Money(), FailuresThisYear = r.I32(), FailuresTotal = r.I32(),
            CoveredBy = r.I32(), Covering = r.I32(), Vehicles = r.List(VehicleCard.Read),
            History = r.List(MaintenanceRecordInfo.Read)
        };
        r.Flags();
        return card;
    }
}

/// <summary>Un veicolo nella scheda di manutenzione.</summary>
public sealed class VehicleCard : IWritable
{
    public int Vehicle { get; init; }
    public string Type { get; init; } = "";
    public float OdometerKm { get; init; }
    public float AgeYears { get; init; }
    public float AgeFactor { get; init; }
    public List<ComponentCard> Components { get; init; } = [];
    public void Write(ref SpanWriter w)
    {
        // Components is the last field before this vehicle's flags, so each vehicle's component
        // list ends before its own flags byte sequence.
        w.I32(Vehicle); w.String(Type); w.F32(OdometerKm); w.F32(AgeYears); w.F32(AgeFactor); w.List(Components);
        w.Flags(0);
    }
    public static VehicleCard Read(ref SpanReader r)
    {
        // ComponentCard.Read runs once per component and reads each component's flags, so this
        // vehicle's flags are read only after the whole list.
        VehicleCard card = new()
        {
            Vehicle = r.I32(), Type = r.String(), OdometerKm = r.F32(), AgeYears = r.F32(), AgeFactor = r.F32(),
            Components = r.List(ComponentCard.Read)
        };
        r.Flags();
        return card;
    }
}

/// <summary>Un componente di un veicolo: condizione e usura media.</summary>
public sealed class ComponentCard : IWritable
{
    public string Component { get; init; } = "";
    public float Condition { get; init; }
    public float WearPerDay { get; init; }
    /// <summary>
    /// A component takes a string and two F32 values, followed by its flags.
    /// </summary>
    public void Write(ref SpanWriter w) { w.String(Component); w.F32(Condition); w.F32(WearPerDay); w.Flags(0); }
    public static ComponentCard Read(ref SpanReader r)
    {
        ComponentCard card = new() { Component = r.String(), Condition = r.F32(), WearPerDay = r.F32() };
        r.Flags();
        return card;
    }
}

/// <summary>Un intervento fatto su un treno.</summary>
public sealed class MaintenanceRecordInfo : IWritable
{
    public long Day { get; init; }
    public string Intervention { get; init; } = "";
    public Money Cost { get; init; }
    public int Depot { get; init; }
    public int Parts { get; init; }
    /// <summary>
    /// Cost uses the Money encoding, while Depot and Parts are plain I32 values.
    /// </summary>
    public void Write(ref SpanWriter w) { w.I64(Day); w.String(Intervention); w.Money(Cost); w.I32(Depot); w.I32(Parts); w.Flags(0); }
    public static MaintenanceRecordInfo Read(ref SpanReader r)
    {
        MaintenanceRecordInfo record = new()
        {
            Day = r.I64(), Intervention = r.String(), Cost = r.Money(), Depot = r.I32(), Parts = r.I32()
        };
        r.Flags();
        return record;
    }
}

/// <summary>Il registro dell'officina di un deposito: lavori in corso e treni prenotati.</summary>
public sealed class WorkshopRegister : IMessage
{
    public int Depot { get; init; }
    public long Day { get; init; }
    public int Stalls { get; init; }
    public int JobsStaff { get; init; }
    public float StaffPresent { get; init; }
    public float WorkRate { get; init; }
    public int SpareParts { get; init; }
    public int PartsTarget { get; init; }
    public int PartsReserved { get; init; }
    /// <summary>
    /// Jobs and Booked hold the same element type and are told apart only by their position: Jobs
    /// is written first.
    /// </summary>
    public List<WorkshopJobInfo> Jobs { get; init; } = [];
    public List<WorkshopJobInfo> Booked { get; init; } = [];
    public MessageId Id => MessageId.WorkshopRegister;
    public void Write(ref SpanWriter w)
    {
        // The counters come first, in the order Depot, Day, Stalls, JobsStaff, StaffPresent,
        // WorkRate, SpareParts, PartsTarget, PartsReserved, then the two lists.
        w.I32(Depot); w.I64(Day); w.I32(Stalls); w.I32(JobsStaff); w.F32(StaffPresent); w.F32(WorkRate);
        w.I32(SpareParts); w.I32(PartsTarget); w.I32(PartsReserved); w.List(Jobs); w.List(Booked);
        w.Flags(0);
    }
    public static WorkshopRegister Read(ref SpanReader r)
    {
        // Both lists are read with WorkshopJobInfo.Read; swapping them here would silently move
        // booked trains into the running jobs.
        WorkshopRegister register = new()
        {
            Depot = r.I32(), Day = r.I64(), Stalls = r.I32(), JobsStaff = r.I32(), StaffPresent = r.F32(),
            WorkRate = r.F32(), SpareParts = r.I32(), PartsTarget = r.I32(), PartsReserved = r.I32(),
            Jobs = r.List(WorkshopJobInfo.Read), Booked = r.List(WorkshopJobInfo.Read)
        };
        r.Flags();
        return register;
    }
}

/// <summary>Un lavoro d'officina, in corso o prenotato.</summary>
public sealed class WorkshopJobInfo : IWritable
{
    public int Train { get; init; }
    public string Intervention { get; init; } = "";
    public bool InStall { get; init; }
    public bool Started { get; init; }
    public float Progress { get; init; }
    public float Days { get; init; }
    public int Parts { get; init; }
    /// <summary>Il giorno d'ingresso in coda; -1 per un treno solo prenotato.</summary>
    public long QueuedDay { get; init; }
    public void Write(ref SpanWriter w)
    {
        // InStall and Started are two separate Bool fields written back to back.
        w.I32(Train); w.String(Intervention); w.Bool(InStall); w.Bool(Started); w.F32(Progress); w.F32(Days);
        w.I32(Parts); w.I64(QueuedDay);
        w.Flags(0);
    }
    public static WorkshopJobInfo Read(ref SpanReader r)
    {
        // QueuedDay is read as I64, so the -1 used for a train that is only booked survives the
        // round trip as a signed value.
        WorkshopJobInfo job = new()
        {
            Train = r.I32(), Intervention = r.String(), InStall = r.Bool(), Started = r.Bool(), Progress = r.F32(),
            Days = r.F32(), Parts = r.I32(), QueuedDay = r.I64()
        };
        r.Flags();
        return job;
    }
}

/// <summary>La cronistoria di un'impresa: gli anni, le tappe, i record e la fine della partita.</summary>
public sealed class Chronicle : IMessage
{
    public int Company { get; init; }
    /// <summary>Il giorno della fine della partita; -1 finché dura.</summary>
    public long GameOverDay { get; init; } = -1;
    public byte GameOverReason { get; init; }
    public string GameOverText { get; init; } = "";
    /// <summary>L'impresa vincitrice; -1 se nessuna.</summary>
    public int Winner { get; init; } = -1;
    public List<CompanyYearInfo> Years { get; init; } = [];
    public List<MilestoneInfo> Milestones { get; init; } = [];
    public List<RecordInfo> Records { get; init; } = [];
    public MessageId Id => MessageId.Chronicle;
    public void Write(ref SpanWriter w)
    {
        // The game-over fields come before the three lists, and Winner closes the fixed-size part
        // of the message.
        w.I32(Company); w.I64(GameOverDay); w.U8(GameOverReason); w.String(GameOverText); w.I32(Winner);
        w.List(Years); w.List(Milestones); w.List(Records);
        w.Flags(0);
    }
    public static Chronicle Read(ref SpanReader r)
    {
        // The -1 defaults on GameOverDay and Winner apply only to objects built in code; Read
        // replaces them with the values on the wire.
        Chronicle chronicle = new()
        {
            Company = r.I32(), GameOverDay = r.I64(), GameOverReason = r.U8(), GameOverText = r.String(), Winner = r.I32(),
            Years = r.List(CompanyYearInfo.Read), Milestones = r.List(MilestoneInfo.Read), Records = r.List(RecordInfo.Read)
        };
        r.Flags();
        return chronicle;
    }
}

/// <summary>Una tappa raggiunta da un'impresa.</summary>
public sealed class MilestoneInfo : IWritable
{
    public long Day { get; init; }
    public string Text { get; init; } = "";
    /// <summary>
    /// A milestone is an I64 day and a string followed by its flags; with these two fields there is
    /// nothing else to order.
    /// </summary>
    public void Write(ref SpanWriter w) { w.I64(Day); w.String(Text); w.Flags(0); }
    public static MilestoneInfo Read(ref SpanReader r)
    {
        MilestoneInfo milestone = new() { Day = r.I64(), Text = r.String() };
        r.Flags();
        return milestone;
    }
}
