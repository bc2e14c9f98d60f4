/*
 * Ten strongly typed integer ids, each wrapping one int, so that ids for different things cannot
 * be swapped by mistake. Being record structs, two ids of the same type are equal exactly when
 * their Value is equal. Each type has a None value of -1 and treats any negative Value as invalid.
 * CompareTo orders ids by their integer Value, which lets them be sorted or used as keys in sorted
 * collections.
 */
namespace RailEnterprise.Core.Common;

/// <summary>
/// Any negative Value counts as invalid, not only -1: new StationId(-5) is not equal to None, yet
/// IsValid is false and it prints as "Station#none".
/// </summary>
public readonly record struct StationId(int Value) : IComparable<StationId> { public static readonly StationId None = new(-1); public int CompareTo(StationId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Station#{Value}" : "Station#none"; }
/// <summary>
/// default(TownId) has Value 0, so an id that was never assigned is valid and refers to index 0
/// rather than being None.
/// </summary>
public readonly record struct TownId(int Value) : IComparable<TownId> { public static readonly TownId None = new(-1); public int CompareTo(TownId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Town#{Value}" : "Town#none"; }
public readonly record struct IndustryId(int Value) : IComparable<IndustryId> { public static readonly IndustryId None = new(-1); public int CompareTo(IndustryId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Industry#{Value}" : "Industry#none"; }
public readonly record struct HubId(int Value) : IComparable<HubId> { public static readonly HubId None = new(-1); public int CompareTo(HubId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Hub#{Value}" : "Hub#none"; }
/// <summary>
/// NodeId and EdgeId both wrap int but are separate types, so one cannot be passed where the other
/// is expected.
/// </summary>
public readonly record struct NodeId(int Value) : IComparable<NodeId> { public static readonly NodeId None = new(-1); public int CompareTo(NodeId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Node#{Value}" : "Node#none"; }
public readonly record struct EdgeId(int Value) : IComparable<EdgeId> { public static readonly EdgeId None = new(-1); public int CompareTo(EdgeId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Edge#{Value}" : "Edge#none"; }
public readonly record struct SignalId(int Value) : IComparable<SignalId> { public static readonly SignalId None = new(-1); public int CompareTo(SignalId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Signal#{Value}" : "Signal#none"; }
/// <summary>
/// Ordering follows the integer, not the string: Train#3 sorts before Train#10 because 3 &lt; 10.
/// </summary>
public readonly record struct TrainId(int Value) : IComparable<TrainId> { public static readonly TrainId None = new(-1); public int CompareTo(TrainId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Train#{Value}" : "Train#none"; }
public readonly record struct VehicleId(int Value) : IComparable<VehicleId> { public static readonly VehicleId None = new(-1); public int CompareTo(VehicleId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Vehicle#{Value}" : "Vehicle#none"; }
public readonly record struct LineId(int Value) : IComparable<LineId> { public static readonly LineId None = new(-1); public int CompareTo(LineId other) => Value.CompareTo(other.Value); public bool IsValid => Value >= 0; public override string ToString() => IsValid ? $"Line#{Value}" : "Line#none"; }
