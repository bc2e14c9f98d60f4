/*
 * Wraps a bare int in ten identifier structs that share one shape. A non-negative Value marks a
 * real id, and None holds -1 as the sentinel for no id. Ordering compares Value alone, and
 * ToString prints the kind name with either the number or "none". As record structs, their
 * equality and hashing come from Value, so two ids of one kind with the same number are equal and
 * can serve as dictionary keys.
 */
namespace RailEnterprise.Core.Common;

// Le varie Id sono semplici tipi valore: garantiscono, a compile-time, che un
// CompanyId non possa mai essere scambiato per un ContractId.

public readonly record struct CompanyId(int Value) : IComparable<CompanyId>
{
    /// <summary>
    /// Every negative Value counts as invalid, not just -1. default(CompanyId) holds 0, so it is
    /// valid and is not None.
    /// </summary>
    public bool IsValid => Value >= 0;
    /// <summary>
    /// Ordering follows Value only, so None (-1) sorts before every valid id, e.g. None &lt;
    /// Company#0.
    /// </summary>
    public int CompareTo(CompanyId other) => Value.CompareTo(other.Value);
    /// <summary>
    /// Example: new CompanyId(7) prints Company#7, while new CompanyId(-5) prints Company#none just
    /// like None.
    /// </summary>
    public override string ToString() => IsValid ? $"Company#{Value}" : "Company#none";
    public static readonly CompanyId None = new(-1);
}

public readonly record struct PacketId(int Value) : IComparable<PacketId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(PacketId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"Packet#{Value}" : "Packet#none";
    public static readonly PacketId None = new(-1);
}

public readonly record struct ContractId(int Value) : IComparable<ContractId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(ContractId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"Contract#{Value}" : "Contract#none";
    public static readonly ContractId None = new(-1);
}

public readonly record struct DepotId(int Value) : IComparable<DepotId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(DepotId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"Depot#{Value}" : "Depot#none";
    public static readonly DepotId None = new(-1);
}

public readonly record struct RegionId(int Value) : IComparable<RegionId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(RegionId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"Region#{Value}" : "Region#none";
    public static readonly RegionId None = new(-1);
}

/// <summary>
/// Same pattern as the other kinds; its ToString prefix is ResourceSite.
/// </summary>
public readonly record struct ResourceSiteId(int Value) : IComparable<ResourceSiteId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(ResourceSiteId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"ResourceSite#{Value}" : "ResourceSite#none";
    public static readonly ResourceSiteId None = new(-1);
}

public readonly record struct LoanId(int Value) : IComparable<LoanId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(LoanId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"Loan#{Value}" : "Loan#none";
    public static readonly LoanId None = new(-1);
}

public readonly record struct AgreementId(int Value) : IComparable<AgreementId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(AgreementId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"Agreement#{Value}" : "Agreement#none";
    public static readonly AgreementId None = new(-1);
}

public readonly record struct WorkId(int Value) : IComparable<WorkId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(WorkId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"Work#{Value}" : "Work#none";
    public static readonly WorkId None = new(-1);
}

public readonly record struct BidId(int Value) : IComparable<BidId>
{
    public bool IsValid => Value >= 0;
    public int CompareTo(BidId other) => Value.CompareTo(other.Value);
    public override string ToString() => IsValid ? $"Bid#{Value}" : "Bid#none";
    /// <summary>
    /// Same -1 sentinel as the other kinds; IsValid is the broader check, since it also rejects
    /// negatives other than -1 that == None would miss.
    /// </summary>
    public static readonly BidId None = new(-1);
}
