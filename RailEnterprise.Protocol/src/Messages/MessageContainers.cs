namespace RailEnterprise.Protocol.Messages;

/// <summary>
/// Tipi di entità nello snapshot.
/// </summary>
public enum EntityType : byte
{
    /// <summary>
    /// Values are written as one byte, so existing numbers must stay fixed.
    /// </summary>
    Company = 0,
    Town = 1,
    Industry = 2,
    Hub = 3,
    Node = 4,
    Station = 5,
    Depot = 6,
    Line = 7,
    Vehicle = 8,
    Train = 9,
    Edge = 10,
}

/// <summary>
/// Record che sa scrivere il proprio corpo dentro un messaggio-contenitore.
/// </summary>
public interface IWritable
{
    void Write(ref SpanWriter w);
}
