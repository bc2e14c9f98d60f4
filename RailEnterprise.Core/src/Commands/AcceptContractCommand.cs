using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

/// <summary>Accepts a customer contract, committing the company to its freight / passenger.</summary>
public sealed record AcceptContractCommand(ContractId Contract) : GameCommand
{
    /// <summary>
    /// Constant kind the processor routes on, whatever the contract id.
    /// </summary>
    public override CommandType Type => CommandType.AcceptContract;
}
