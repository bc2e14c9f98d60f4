using System;
using System.Collections.Generic;
using System.Linq;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

/// <summary>Fastest-route search over the directed graph (edge,direction), with states
/// 2*edge+dir. Only active edges owned by the company (and electrified, if required) are
/// used. Turns sharper than <c>maxTurnDeg</c> between consecutive edges are excluded; the
/// check is skipped at turning points, because a train can reverse there. The heuristic is
/// the straight-line distance to the goal at the maximum speed.
/// The search buffers are kept and reused across queries.</summary>
public sealed class Pathfinder
{
	double[] _cost = [];
	int[] _came = [];
	int[] _stamp = [];
	int _run;
	readonly PriorityQueue<int, double> _open = new();
	readonly List<int> _reverse = [];

	public bool FindPath(RailNetwork net, CompanyId company, NodeId from, EdgeId arrivedVia, NodeId to,
		double maxSpeedKmh, bool needsElectrification, double maxTurnDeg, List<RouteStep> result)
	{
		result.Clear();
		// Already at the goal: the empty route counts as found.
		if (from == to) return true;
		// Two states per edge. State 2*edge+0 runs A to B and ends at B; 2*edge+1 runs B to A and
		// ends at A.
		int states = net.Edges.Count * 2;
		if (_cost.Length < states) // grows with the world, never shrinks
		{
			_cost = new double[states];
			_came = new int[states];
			_stamp = new int[states];
		}
		// Bumping the run stamp makes every cost from earlier queries stale without clearing the
		// arrays.
		_run++;
		_open.Clear();
		// A continuation is rejected when the dot product falls below this. Example: 60° gives
		// 0.5.
		double minDot = DMath.Cos(maxTurnDeg * Math.PI / 180);
		Vec2 goal = net.Nodes[to.Value].Position;
		// Converts km/h to m/s, with a floor of 1 to keep the heuristic division finite. Example:
		// 90 km/h gives 25 m/s.
		double vmax = Math.Max(1, maxSpeedKmh / 3.6);
		TrackNode src = net.Nodes[from.Value];
		// With no arrival edge, or when starting at a turning point, any outgoing direction is
		// allowed.
		bool fromTurning = arrivedVia == EdgeId.None || IsTurningPoint(net, src);
		// Heading on arrival, pointing into the node.
		Vec2 prev = fromTurning ? default : -net.Edges[arrivedVia.Value].DirectionFrom(from);

		foreach (EdgeId id in src.Edges)
		{
			TrackEdge e = net.Edges[id.Value];
			if (!Usable(e, company, needsElectrification)) continue;
			if (!fromTurning && Vec2.Dot(prev, e.DirectionFrom(from)) < minDot) continue;
			int state = id.Value * 2 + (e.A == from ? 0 : 1);
			// First edges get predecessor -1, which ends the backtrack walk.
			Relax(net, state, -1, EdgeTime(e, vmax), goal, vmax);
		}
		while (_open.TryDequeue(out int state, out double key))
		{
			TrackEdge e = net.Edges[state >> 1];
			// The node this state ends at.
			NodeId u = (state & 1) == 0 ? e.B : e.A;
			if (u == to)
			{
				_reverse.Clear();
				// Follows predecessors back to the -1 start, so the route comes out reversed.
				for (int j = state; j >= 0; j = _came[j]) _reverse.Add(j);
				for (int k = _reverse.Count - 1; k >= 0; k--)
					result.Add(new RouteStep(new EdgeId(_reverse[k] >> 1), (_reverse[k] & 1) == 0));
				return true;
			}
			TrackNode node = net.Nodes[u.Value];
			bool turning = IsTurningPoint(net, node);
			Vec2 pd = -e.DirectionFrom(u);
			foreach (EdgeId id in node.Edges)
			{
				// The train may go back along the same edge only at a turning point.
				if (id == e.Id && !turning) continue; // no U-turning mid-line
				TrackEdge ne = net.Edges[id.Value];
				if (!Usable(ne, company, needsElectrification)) continue;
				if (!turning && Vec2.Dot(pd, ne.DirectionFrom(u)) < minDot) continue;
				int next = id.Value * 2 + (ne.A == u ? 0 : 1);
				Relax(net, next, state, _cost[state] + EdgeTime(ne, vmax), goal, vmax);
			}
		}
		// No route: the result stays empty.
		return false;
	}

	void Relax(RailNetwork net, int state, int from, double cost, Vec2 target, double vmax)
	{
		// Skipped if this state was already reached this run at equal or lower cost. Stale queue
		// entries are not removed.
		if (_stamp[state] == _run && _cost[state] <= cost) return;
		_stamp[state] = _run;
		_cost[state] = cost;
		_came[state] = from;
		TrackEdge e = net.Edges[state >> 1];
		Vec2 end = (state & 1) == 0 ? net.Nodes[e.B.Value].Position : net.Nodes[e.A.Value].Position;
		// The priority adds the straight-line time from the edge's end to the target at vmax.
		_open.Enqueue(state, cost + Vec2.Distance(end, target) / vmax);
	}

	static bool Usable(TrackEdge e, CompanyId company, bool needsElectrification) =>
		e.State == EdgeState.Active && e.Owner == company && (!needsElectrification || e.Electrified);

	/// <summary>Station, depot or dead end (at most one edge that is not demolished).</summary>
	public static bool IsTurningPoint(RailNetwork net, TrackNode node) =>
		node.Station.IsValid || node.Depot.IsValid || ActiveEdgeCount(net, node) <= 1;

	static int ActiveEdgeCount(RailNetwork net, TrackNode node)
	{
		int n = 0;
		// Only demolished edges are ignored, so inactive edges still keep a node from being a dead
		// end.
		foreach (EdgeId e in node.Edges) if (net.Edges[e.Value].State != EdgeState.Demolished) n++;
		return n;
	}

	/// <summary>Approximate travel time: per segment at min(vmax, edge limit).</summary>
	public static double EdgeTime(TrackEdge e, double vmaxMs)
	{
		double t = 0;
		for (int i = 0; i < e.S.Length - 1; i++)
		{
			// A 0 km/h limit is floored at 1 m/s to avoid dividing by zero.
			double v = Math.Min(vmaxMs, Math.Max(1, e.SpeedLimitKmh[i] / 3.6));
			t += (e.S[i + 1] - e.S[i]) / v;
		}
		return t;
	}
}

/// <summary>Where a new line connects: an existing node, a point on the body of an existing
/// edge that gets split there, or a free position.</summary>
public readonly record struct AttachPoint(NodeId Node, EdgeId SplitEdge, int SplitIndex, Vec2 Position, double HeightM)
{
	/// <summary>
	/// Free when neither an existing node nor an edge split is given.
	/// </summary>
	public bool IsFree => !Node.IsValid && !SplitEdge.IsValid;
}
