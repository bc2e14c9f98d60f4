using RailEnterprise.Core.Common;

namespace RailEnterprise.Protocol.Messages;

/// <summary>Interrogazione sullo stato di una azienda o di una industria.</summary>
/// <remarks>Utilizzo per schede informative in apertura del client.</remarks>
public sealed class RequestDetail : IMessage
{
    /// <summary>La categoria del soggetto richiesto.</summary>
    public DetailKind Kind { get; init; }
    /// <summary>L'identificatore della scheda richiesta (indice azienda o indice industria).</summary>
    public int Target { get; init; }
    public MessageId Id => MessageId.RequestDetail;
    public void Write(ref SpanWriter w)
    {
        // Kind travels as one byte, so DetailKind values must fit in 0–255.
        w.U8((byte)Kind);
        w.I32(Target);
        w.Flags(0);
    }
    public static RequestDetail Read(ref SpanReader r)
    {
        RequestDetail request = new() { Kind = (DetailKind)r.U8(), Target = r.I32() };
        r.Flags();
        return request;
    }
}

/// <summary>Descrive la quota d'azioni d'un detentore.</summary>
public sealed class HoldingInfo : IWritable
{
    /// <summary>Il detentore: un indice d'impresa, oppure <see cref="Founder"/> o <see cref="Market"/>.</summary>
    public int Holder { get; init; }
    /// <summary>Il numero di azioni detenute.</summary>
    public long Shares { get; init; }

    /// <summary>Il detentore che indica il fondatore.</summary>
    public const int Founder = -1;
    /// <summary>Il detentore che indica il flottante di mercato.</summary>
    public const int Market = -2;

    /// <summary>
    /// Each holding takes 13 bytes: holder (4), shares (8) and flags (1).
    /// </summary>
    public void Write(ref SpanWriter w)
    {
        w.I32(Holder);
        w.I64(Shares);
        // Nested items carry their own flags byte. Flags reads a byte whenever any remain, so
        // inside a list this byte must always be written. Otherwise the reader would take the next
        // element's first byte as the flags.
        w.Flags(0);
    }
    public static HoldingInfo Read(ref SpanReader r)
    {
        HoldingInfo holding = new() { Holder = r.I32(), Shares = r.I64() };
        r.Flags();
        return holding;
    }
}

/// <summary>Sintesi di anno d'un'impresa: i conti, la flotta, la rete e il prezzo dell'azione.</summary>
public sealed class CompanyYearInfo : IWritable
{
    public int Year { get; init; }
    public Money NetWorth { get; init; }
    public Money Cash { get; init; }
    public Money Revenue { get; init; }
    public Money Profit { get; init; }
    public byte Tier { get; init; }
    public int Trains { get; init; }
    public float TrackKm { get; init; }
    public Money SharePrice { get; init; }

    /// <summary>
    /// The fields take 53 bytes before the flags: year 4, four amounts 32, tier 1, trains 4, track
    /// km 4 and share price 8.
    /// </summary>
    public void Write(ref SpanWriter w)
    {
        w.I32(Year);
        // A Money value goes as its cents in an i64.
        w.Money(NetWorth);
        w.Money(Cash);
        w.Money(Revenue);
        w.Money(Profit);
        w.U8(Tier);
        w.I32(Trains);
        // TrackKm is a 32-bit float on the wire.
        w.F32(TrackKm);
        w.Money(SharePrice);
        w.Flags(0);
    }
    public static CompanyYearInfo Read(ref SpanReader r)
    {
        // Initializer order is the wire order.
        CompanyYearInfo info = new()
        {
            Year = r.I32(), NetWorth = r.Money(), Cash = r.Money(), Revenue = r.Money(),
            Profit = r.Money(), Tier = r.U8(), Trains = r.I32(), TrackKm = r.F32(),
            SharePrice = r.Money()
        };
        r.Flags();
        return info;
    }
}

/// <summary>Informazioni piene su di un'impresa: la struttura delle quote, la quotazione in storico e la serie dei conti.</summary>
public sealed class CompanyCard : IMessage
{
    /// <summary>L'indice dell'impresa.</summary>
    public int Company { get; init; }
    /// <summary>Il totale delle azioni.</summary>
    public long TotalShares { get; init; }
    /// <summary>Le azioni proprie detenute dall'impresa.</summary>
    public long Treasury { get; init; }
    /// <summary>Gli azionisti, fondatore e mercato inclusi.</summary>
    public List<HoldingInfo> Holdings { get; init; } = [];
    /// <summary>Le quotazioni in ordine cronologico.</summary>
    public List<double> PriceHistory { get; init; } = [];
    /// <summary>Gli anni conclusi.</summary>
    public List<CompanyYearInfo> History { get; init; } = [];

    /// <summary>L'ultimo profitto annuo.</summary>
    public Money AnnualProfit { get; init; }
    /// <summary>I dividendi dell'anno.</summary>
    public Money DividendsYear { get; init; }
    /// <summary>Il debito residuo.</summary>
    public Money Debt { get; init; }
    /// <summary>Il valore totale di quotazione.</summary>
    public Money MarketCap { get; init; }

    /// <summary>I giorni di controllo consecutivo (-1 = nessuno).</summary>
    public long ControlDays { get; init; } = -1;

    /// <summary>L'offerta minima dell'asta in corso.</summary>
    public Money AuctionMin { get; init; }
    /// <summary>Il prezzo più alto ricevuto</summary>
    public Money AuctionBest { get; init; }
    /// <summary>L'offerente con il miglior prezzo sino a quel momento; -1 corrisponde a nessuna proposta ricevuta.</summary>
    public int AuctionBestBidder { get; init; } = -1;
    /// <summary>Il giorno di conclusione dell'asta in corso; -1 corrisponde a nessuna asta in corso.</summary>
    public long AuctionEndDay { get; init; } = -1;
    
    public MessageId Id => MessageId.CompanyCard;
    public void Write(ref SpanWriter w)
    {
        w.I32(Company);
        w.I64(TotalShares);
        w.I64(Treasury);
        // Three lists follow, each as a count and then its elements: holdings, price history and
        // year history. The fixed tail comes after them.
        w.Count(Holdings.Count);
        foreach (HoldingInfo h in Holdings) h.Write(ref w);
        w.Count(PriceHistory.Count);
        foreach (double v in PriceHistory) w.F64(v);
        w.Count(History.Count);
        foreach (CompanyYearInfo y in History) y.Write(ref w);
        w.Money(AnnualProfit);
        w.Money(DividendsYear);
        w.Money(Debt);
        w.Money(MarketCap);
        // -1 for "none" is sent as it is, and the same holds for AuctionBestBidder and
        // AuctionEndDay.
        w.I64(ControlDays);
        w.Money(AuctionMin);
        w.Money(AuctionBest);
        w.I32(AuctionBestBidder);
        w.I64(AuctionEndDay);
        w.Flags(0);
    }
    public static CompanyCard Read(ref SpanReader r)
    {
        int company = r.I32();
        long total = r.I64(), treasury = r.I64();
        List<HoldingInfo> holdings = [];
        for (int n = r.Count(), i = 0; i < n; i++) holdings.Add(HoldingInfo.Read(ref r));
        List<double> prices = [];
        for (int n = r.Count(), i = 0; i < n; i++) prices.Add(r.F64());
        List<CompanyYearInfo> history = [];
        for (int n = r.Count(), i = 0; i < n; i++) history.Add(CompanyYearInfo.Read(ref r));
        // The scalar tail is read only after all three lists, in initializer order, which matches
        // Write.
        CompanyCard card = new()
        {
            Company = company, TotalShares = total, Treasury = treasury,
            Holdings = holdings, PriceHistory = prices, History = history,
            AnnualProfit = r.Money(), DividendsYear = r.Money(), Debt = r.Money(), MarketCap = r.Money(),
            ControlDays = r.I64(), AuctionMin = r.Money(), AuctionBest = r.Money(),
            AuctionBestBidder = r.I32(), AuctionEndDay = r.I64()
        };
        r.Flags();
        return card;
    }
}

/// <summary>Fermata d'un'industria: il giorno e la durata d'impedimento.</summary>
public sealed class IndustryStopInfo : IWritable
{
    /// <summary>Il giorno della fermata.</summary>
    public long Day { get; init; }
    /// <summary>La durata in giorni della fermata.</summary>
    public int Days { get; init; }
    /// <summary>La natura dell'impedimento.</summary>
    public byte Kind { get; init; }

    public void Write(ref SpanWriter w)
    {
        // Each stop takes 14 bytes: day 8, days 4, kind 1 and flags 1.
        w.I64(Day);
        w.I32(Days);
        w.U8(Kind);
        w.Flags(0);
    }
    public static IndustryStopInfo Read(ref SpanReader r)
    {
        IndustryStopInfo stop = new() { Day = r.I64(), Days = r.I32(), Kind = r.U8() };
        r.Flags();
        return stop;
    }
}

/// <summary>Scheda di stato di un'industria: condizione degli impianti, fattori economici ed impedimenti.</summary>
public sealed class IndustryCard : IMessage
{
    /// <summary>L'industria in questione.</summary>
    public int Industry { get; init; }
    /// <summary>Il margine.</summary>
    public float Margin { get; init; }
    /// <summary>Il moltiplicatore dovuto alla condizione degli impianti.</summary>
    public float ConditionMultiplier { get; init; }
    public float WearPerDay { get; init; }
    public float RecoveryPerDay { get; init; }
    public Money MaintenanceCostPerDay { get; init; }
    public Money MaintenanceSpentYear { get; init; }
    /// <summary>L'obiettivo di ricambi.</summary>
    public int PartsTarget { get; init; }
    public int PartsPerMonth { get; init; }
    /// <summary>I ricambi in ordine.</summary>
    public int PartsOrdered { get; init; }
    public int MachineryRequired { get; init; }
    public Money UpgradeCost { get; init; }
    public Money Valuation { get; init; }
    public Money Cash { get; init; }
    public float BreakdownChancePerYear { get; init; }
    /// <summary>Le fermate dell'industria.</summary>
    public List<IndustryStopInfo> Stops { get; init; } = [];
    
    public MessageId Id => MessageId.IndustryCard;
    public void Write(ref SpanWriter w)
    {
        // The fields before the stop list take 80 bytes: 4 for the index, four floats (16), two
        // amounts (16), four i32 (16), three amounts (24) and one float (4).
        w.I32(Industry);
        w.F32(Margin);
        w.F32(ConditionMultiplier);
        w.F32(WearPerDay);
        w.F32(RecoveryPerDay);
        w.Money(MaintenanceCostPerDay);
        w.Money(MaintenanceSpentYear);
        w.I32(PartsTarget);
        w.I32(PartsPerMonth);
        w.I32(PartsOrdered);
        w.I32(MachineryRequired);
        w.Money(UpgradeCost);
        w.Money(Valuation);
        w.Money(Cash);
        w.F32(BreakdownChancePerYear);
        // Stops go last, after every scalar, followed by the card's own flags.
        w.Count(Stops.Count);
        foreach (IndustryStopInfo s in Stops) s.Write(ref w);
        w.Flags(0);
    }
    public static IndustryCard Read(ref SpanReader r)
    {
        // Initializer order is the wire order.
        IndustryCard c = new()
        {
            Industry = r.I32(), Margin = r.F32(), ConditionMultiplier = r.F32(),
            WearPerDay = r.F32(), RecoveryPerDay = r.F32(),
            MaintenanceCostPerDay = r.Money(), MaintenanceSpentYear = r.Money(),
            PartsTarget = r.I32(), PartsPerMonth = r.I32(), PartsOrdered = r.I32(), MachineryRequired = r.I32(),
            UpgradeCost = r.Money(), Valuation = r.Money(), Cash = r.Money(),
            BreakdownChancePerYear = r.F32()
        };
        // Stops is filled after construction because its count comes after the scalars. The list
        // starts empty from its initializer.
        for (int n = r.Count(), i = 0; i < n; i++) c.Stops.Add(IndustryStopInfo.Read(ref r));
        r.Flags();
        return c;
    }
}

/// <summary>Un record della partita: titolo, valore e anno.</summary>
public sealed class RecordInfo : IWritable
{
    /// <summary>Il titolo del record.</summary>
    public string Title { get; init; } = "";
    /// <summary>Il valore del record, come testo.</summary>
    public string Value { get; init; } = "";
    /// <summary>L'anno del record.</summary>
    public int Year { get; init; }

    public void Write(ref SpanWriter w)
    {
        // Two length-prefixed strings come first, then the year and the flags.
        w.String(Title);
        w.String(Value);
        w.I32(Year);
        w.Flags(0);
    }
    public static RecordInfo Read(ref SpanReader r)
    {
        RecordInfo record = new() { Title = r.String(), Value = r.String(), Year = r.I32() };
        r.Flags();
        return record;
    }
}
