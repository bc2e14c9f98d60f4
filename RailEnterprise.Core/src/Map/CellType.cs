/*
 * Defines the eleven terrain kinds of a map cell as byte values.
 */
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Map;

/// <summary>Druhy terénu (11 druhů).</summary>
public enum CellType : byte
{
    Plain, Hill, Mountain, Forest, Field, Water, Sea, Town, Industry, Rock,
    Marsh,
}
