using System.Collections.Generic;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

public sealed class TrackNode
{
    public required NodeId Id { get; init; }
    public required Vec2 Position { get; set; }
    public required double HeightM { get; set; }
    /// <summary>Land owner (None = nobody owns the land).</summary>
    public CompanyId Owner { get; set; } = CompanyId.None;
    /// <summary>Incident edges, sorted ascending by Value, so the order in which they are walked is stable.</summary>
    public List<EdgeId> Edges { get; } = new();
    /// <summary>Adds <paramref name="e"/> in sorted position, so the order of edges added over time
    /// does not leak.</summary>
    public void AddEdge(EdgeId e)
    {
        int i = 0;
        // Linear scan to the first edge that is not smaller, keeping the list sorted.
        while (i < Edges.Count && Edges[i].Value < e.Value)
            i++;
        // Adding an edge that is already present leaves the list unchanged.
        if (i < Edges.Count && Edges[i] == e)
            return;
        Edges.Insert(i, e);
    }
    public StationId Station { get; set; } = StationId.None;
    public DepotId Depot { get; set; } = DepotId.None;
    public bool Removed { get; set; }
}
