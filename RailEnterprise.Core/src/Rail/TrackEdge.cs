/*
 * A track edge between nodes A and B, stored as parallel per-sample arrays (distance S, position,
 * height, ground, work kind, speed limit) with ownership, condition, signal and block state. S
 * must ascend, and its last entry is the length. SampleIndex binary-searches S, and PointAt,
 * HeightAt and GradeAt work on the segment it finds.
 */
using System.Collections.Generic;
using System.Linq;
using RailEnterprise.Core.Common;
using RailEnterprise.Core.Data;

namespace RailEnterprise.Core.Rail;

public sealed class TrackEdge
{
    public required EdgeId Id { get; init; }
    public required NodeId A { get; set; }
    public required NodeId B { get; set; }
    public required CompanyId Owner { get; set; }
    public required int TrackClass { get; set; }
    public required bool DoubleTrack { get; set; }
    public required bool Electrified { get; set; }
    public EdgeState State { get; set; }
    public double Condition { get; set; } = 100;
    public double StructureCondition { get; set; } = 100;
    public int Project { get; set; } = -1;
    public required double[] S { get; set; }
    public required double[] X { get; set; }
    public required double[] Y { get; set; }
    public required double[] H { get; set; }
    public required double[] Ground { get; set; }
    public required WorkKind[] Kinds { get; set; }
    public required double[] SpeedLimitKmh { get; set; }
    public double Length => S[^1];
    public long BuiltDay { get; set; }
    public long LastRenewalDay { get; set; }
    public long LastInspectionDay { get; set; }
    public long BuildCostCents { get; set; }
    /// <summary>Signal positions.</summary>
    public List<double> Signals { get; } = new();
    public int LockCount { get; set; }
    public int LockDir { get; set; } = -1;
    public double WearToday { get; set; }
    public double TonnesThisYear { get; set; }
    public int[] BlocksForward { get; set; } = new[] { -1 };
    public int[] BlocksBackward { get; set; } = new[] { -1 };
    /// <summary>
    /// Usable only when State is Active and DamagedUntilDay is negative, which is its default.
    /// </summary>
    public bool IsUsable => State == EdgeState.Active && DamagedUntilDay < 0;
    public long DamagedUntilDay { get; set; } = -1;

    public NodeId Other(NodeId n) => n == A ? B : A;

    /// <summary>Index of the last sample at or before s (clamped).</summary>
    public int SampleIndex(double s)
    {
        int lo = 0, hi = S.Length - 1;
        if (s <= 0) return 0;
        // At or past the end this returns the second-to-last sample, so callers always have a next
        // sample to work toward. With S = [0, 10, 25], both s = 30 and s = 12 give 1.
        if (s >= S[hi]) return System.Math.Max(hi - 1, 0);
        while (hi - lo > 1)
        {
            int mid = (lo + hi) / 2;
            if (S[mid] <= s) lo = mid; else hi = mid;
        }
        return lo;
    }

    public Vec2 PointAt(double s)
    {
        int i = SampleIndex(s);
        int j = System.Math.Min(i + 1, S.Length - 1);
        // t is clamped to 0..1, so an s past the last sample gives the end point rather than
        // extrapolating. A single-sample edge uses t = 0.
        double t = j == i ? 0 : System.Math.Clamp((s - S[i]) / (S[j] - S[i]), 0, 1);
        return new Vec2(X[i] + (X[j] - X[i]) * t, Y[i] + (Y[j] - Y[i]) * t);
    }

    public double HeightAt(double s)
    {
        int i = SampleIndex(s);
        int j = System.Math.Min(i + 1, S.Length - 1);
        double t = j == i ? 0 : System.Math.Clamp((s - S[i]) / (S[j] - S[i]), 0, 1);
        return H[i] + (H[j] - H[i]) * t;
    }

    public double GradeAt(double s)
    {
        int i = SampleIndex(s);
        int j = System.Math.Min(i + 1, S.Length - 1);
        // The grade of the whole segment containing s.
        return j == i ? 0 : (H[j] - H[i]) / (S[j] - S[i]);
    }

    public double AverageAbsGrade()
    {
        double sum = 0;
        for (int i = 0; i < S.Length - 1; i++)
            sum += System.Math.Abs(H[i + 1] - H[i]);
        // Total absolute height change over length; a zero-length edge gives 0 rather than
        // dividing by zero.
        return Length > 0 ? sum / Length : 0;
    }

    /// <summary>Travel direction (unit vector) when leaving <paramref name="node"/>.</summary>
    public Vec2 DirectionFrom(NodeId node)
    {
        if (node == A)
            return new Vec2(X[1] - X[0], Y[1] - Y[0]).Normalized();
        // Leaving from B, the vector runs from the last sample back to the one before it. Both
        // cases need at least two samples.
        int n = S.Length;
        return new Vec2(X[n - 2] - X[n - 1], Y[n - 2] - Y[n - 1]).Normalized();
    }

    public double LengthOf(WorkKind kind)
    {
        double length = 0;
        for (int i = 0; i < S.Length; i++)
        {
            if (Kinds[i] != kind) continue;
            // Each matching sample is credited half the gap to each neighbour. With S = [0, 10,
            // 30] and only sample 1 matching, that is 5 + 10 = 15.
            double before = i == 0 ? 0 : (S[i] - S[i - 1]) / 2;
            double after = i == S.Length - 1 ? 0 : (S[i + 1] - S[i]) / 2;
            length += before + after;
        }
        return length;
    }

    public void ResetBlocks()
    {
        // Signals split the edge into Signals.Count + 1 blocks per direction, each reset to -1.
        BlocksForward = Enumerable.Repeat(-1, Signals.Count + 1).ToArray();
        BlocksBackward = Enumerable.Repeat(-1, Signals.Count + 1).ToArray();
    }
}
