/*
 * Declares rail-side enums stored as bytes for track edge state, packet kind, construction kind,
 * plan issues, failure severity, project kind and train state, plus two mutable structs and a
 * query interface for track obstacles. Being structs, HeldResource and Packet are copied on
 * assignment, so edits to a copy must be written back.
 */
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

public enum EdgeState : byte { UnderConstruction, Active, Closed, Demolished }

public enum PacketKind : byte { Freight, Workers, Staff }

public struct HeldResource
{
    public byte Kind;
    public int Id;
    public int Index;
    public bool Forward;
    public double LeftAt;
}

public struct Packet
{
    public int Id;
    public PacketKind Kind;
    public int Good;            // Pro Freight
    public int Units;
    public StationId Origin;
    public StationId Destination;
    public LineId HopLine;      // ID of the line the packet waits for
    public StationId HopEnd;    // Endpoint of the hop (origin or destination of the line)
    public long CreatedTick;
    public long ExpiresTick;
    public double ExpectedDays;
    public int Contract;
    public bool ReturnTrip;
    public bool AwaitingConsumer;
}

public enum WorkKind : byte { Natural, Embankment, Cutting, Bridge, Tunnel }

/// <summary>Důvody neplatnosti plánu trati.</summary>
public enum PlanIssueCode : byte
{
    TooShort, OutOfMap, GradientExceeded, RadiusTooSmall, BridgeNeeded,
    BridgeTooLong, TunnelNotAllowed, TunnelTooLong, ForbiddenArea, CrossesOwnTrack,
    UnknownTrackClass, ClassNotAvailable, ElectrificationNotAvailable, EndpointHeight,
    SteepForTraction,
}

public enum FailureKind : byte { None, Minor, Major, Catastrophic }

public enum ProjectKind : byte { NewTrack, Renewal, Upgrade }

public enum TrainState : byte { InDepot, Waiting, Moving, Loading, Stalled, Broken, NoRoute }

public interface ITrackObstacles
{
    /// <summary>
    /// Results go into the caller's list instead of a return value, which lets one list be reused
    /// across calls.
    /// </summary>
    void FindCrossings(Vec2 a, Vec2 b, CompanyId company, List<TrackCrossing> results);
    /// <summary>
    /// Every implementation must assign foreign before returning, as C# requires for out
    /// parameters.
    /// </summary>
    bool IsStationArea(Vec2 p, CompanyId company, out bool foreign);
}
