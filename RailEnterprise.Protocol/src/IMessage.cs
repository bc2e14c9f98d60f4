namespace RailEnterprise.Protocol;

/// <summary>
/// Messaggio del protocollo. Ogni tipo sa scrivere il proprio corpo; la lettura vive
/// nel codec (<see cref="Frame"/>).
/// </summary>
public interface IMessage
{
    MessageId Id { get; }
    void Write(ref SpanWriter w);
}

/// <summary>
/// Client-to-server ids stay below 101, server-to-client ids start at 101. Numbers are on the wire
/// and must stay unique; the compiler accepts duplicates.
/// </summary>
public enum MessageId : ushort
{
    Hello = 1,
    Ping = 2,
    Subscribe = 3,
    Command = 4,
    SetSpeed = 5,
    ListSaves = 6,
    Save = 7,
    Load = 8,
    NewGame = 9,

    Welcome = 101,
    Reject = 102,
    Pong = 103,

    MapChunk = 110,
    EntitySnapshot = 111,
    EntityDelta = 112,
    TrackWorks = 113,
    TrainMotion = 114,

    DailyDigest = 120,
    MaintenanceAlert = 121,
    EmploymentReport = 122,
    MarketTape = 123,
    MaintenanceCard = 124,
    WorkshopRegister = 125,

    CommandResult = 130,
    Notification = 131,
    Newspaper = 132,
    SaveList = 133,

    // Aggiunte per ADR 0037.
    CompanyCard = 126,
    IndustryCard = 127,
    Chronicle = 128,
    /// <summary>
    /// Continues the client range after NewGame = 9.
    /// </summary>
    RequestDetail = 10, // client→server
}
