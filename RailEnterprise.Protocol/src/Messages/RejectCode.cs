/*
 * Reasons a session can be refused, each with a fixed ushort value.
 */
namespace RailEnterprise.Protocol.Messages;

public enum RejectCode : ushort
{
    ProtocolVersion = 1,
    BadToken = 2,
    DataMismatch = 3,
    ServerFull = 4,
    NoGame = 5,
}
