/*
 * A station's record: its fixed identity and track node, its platforms with the train held on
 * each, the packets waiting, incoming amounts by good, and the industries, towns, hubs and depots
 * linked to it.
 */
using System;
using System.Collections.Generic;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Economy;

namespace RailEnterprise.Core.Rail;

public sealed class Station
{
    public required StationId Id { get; init; }
    public required CompanyId Owner { get; set; }
    public required string Name { get; set; }
    public required NodeId Node { get; init; }
    public required Vec2 Position { get; init; }
    public required int Platforms { get; set; }
    public int[] PlatformTrain { get; set; } = Array.Empty<int>();
    public List<Packet> Waiting { get; } = new();
    /// <summary>Incoming amounts by good index.</summary>
    public int[] Incoming { get; set; } = Array.Empty<int>();
    public List<IndustryId> Industries { get; } = new();
    public List<TownId> Towns { get; } = new();
    public List<HubId> Hubs { get; } = new();
    public List<DepotId> Depots { get; } = new();
    /// <summary>
    /// Counts the platforms whose PlatformTrain entry is negative, so with the default empty array
    /// there are no free platforms.
    /// </summary>
    public int FreePlatforms { get { int n = 0; foreach (int t in PlatformTrain) if (t < 0) n++; return n; } }
    public long BuiltDay { get; init; }
    public long BuildCostCents { get; set; }
}
