using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>Commits a stream of research funding toward a named technology project.</summary>
public sealed record FundResearchCommand(string Project, Money Amount) : GameCommand
{
    /// <summary>
    /// Fixed kind; this record does not validate Project or Amount.
    /// </summary>
    public override CommandType Type => CommandType.FundResearch;
}
