using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Simulation.Ai;

/// <summary>Fáze záměru konkurenta.</summary>
public enum AiProjectStage : byte { Construction, Equip, Running, Abandoned }

/// <summary>Typ záměru.</summary>
public enum AiProjectKind : byte { Freight, Commuter }
