using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>
/// The outcome of one command. Created holds the ids of the new objects, in the order each
/// handler fixes; it is empty on failure.
/// </summary>
public sealed record CommandResult(CompanyId Issuer, uint Seq, CommandType Type, CommandError Error, string Message, long Tick)
{
    public bool Ok => Error == CommandError.None;
    public int[] Created { get; init; } = [];
}
