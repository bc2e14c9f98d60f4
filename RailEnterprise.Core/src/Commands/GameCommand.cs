using System.Text.Json.Serialization;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Commands;

// Each discrete action a player can take.
//
// Being a record means two commands with the same values compare equal.
//
[JsonPolymorphic]
[JsonDerivedType(typeof(SetMaintenancePolicyCommand))]
[JsonDerivedType(typeof(ScheduleServiceCommand))]
[JsonDerivedType(typeof(OrderPartsCommand))]
[JsonDerivedType(typeof(AcceptAgreementCommand))]
[JsonDerivedType(typeof(RejectAgreementCommand))]
[JsonDerivedType(typeof(BuyGoodsCommand))]
[JsonDerivedType(typeof(SellGoodsCommand))]
[JsonDerivedType(typeof(BuyIndustryCommand))]
[JsonDerivedType(typeof(OverhaulIndustryCommand))]
public abstract record GameCommand
{
    /// <summary>
    /// Each derived record returns one fixed value. Describe lowercases its name, so
    /// CommandType.BuyGoods gives "buygoods"; override it for anything richer.
    /// </summary>
    public abstract CommandType Type { get; }

    /// <summary>The company that sends the command; the server sets it from the session.</summary>
    public CompanyId Issuer { get; init; }

    /// <summary>The client's sequence number, handed back in the CommandResult.</summary>
    public uint Seq { get; init; }

    // Plain-language note for the command. Not parsed, so there is no second
    // copy of the rules to keep in step.
    public virtual string Describe() => Type.ToString().ToLowerInvariant();
}
