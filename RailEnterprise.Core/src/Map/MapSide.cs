using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Map;

/// <summary>Strana buňky, kterou svírá hrana.</summary>
public enum MapSide : byte { North, East, South, West }
