using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

/// A station along the curve: arc-length position, world point, unit tangent, and the local curvature
/// radius (+inf on straights).
public readonly record struct GeometrySample(double S, Vec2 Point, Vec2 Direction, double RadiusM);

/// A GeoPath's geometry: a sequence of TrackPieces plus the derived length and minimum radius.
public sealed class TrackGeometry
{
    public IReadOnlyList<TrackPiece> Pieces { get; }

    /// True arc length along the whole geometry.
    public double Length { get; }

    /// The tightest curve radius, for the compatibility check against the train's maximum.
    public double MinRadius { get; }

    private TrackGeometry(List<TrackPiece> pieces, double minRadius)
    {
        Pieces = pieces;
        Length = pieces.Sum(p => p.Length);
        MinRadius = minRadius;
    }

    /// Builds the filleted geometry from the path's straight-line points and requested radius. The
    /// radius is clamped wherever the two adjoining segments are too short to hold the full tangent
    /// setback, so a designer can ask for a generous curve between closely spaced points without the
    /// geometry overlapping itself.
    public static TrackGeometry FromPolyline(IReadOnlyList<Vec2> points, double radius)
    {
        // Drop duplicate points, so a fillet can never be asked for on a zero-length segment.
        var ps = new List<Vec2>();
        foreach (var p in points)
            if (ps.Count == 0 || Vec2.Distance(ps[^1], p) > 1e-6) ps.Add(p);

        var all = new List<TrackPiece>();
        // Fewer than two distinct points yield no pieces, so Length is 0 and MinRadius stays +inf.
        if (ps.Count < 2)
            return new TrackGeometry(all, double.PositiveInfinity);

        int n = ps.Count;
        var seg = new double[n - 1];
        for (int i = 0; i < n - 1; i++) seg[i] = Vec2.Distance(ps[i], ps[i + 1]);

        // Turning angle at each apex, from the incoming to the outgoing direction (0 = straight).
        // A curve's tangent setback along each leg is radius * tan(θ/2).
        var theta = new double[n];
        var desired = new double[n];
        var rad = new double[n];
        for (int i = 1; i < n - 1; i++)
        {
            var a = (ps[i] - ps[i - 1]).Normalized();
            var b = (ps[i + 1] - ps[i]).Normalized();
            double cos = Math.Clamp(Vec2.Dot(a, b), -1, 1);
            double sin = Vec2.Cross(a, b);
            theta[i] = Math.Abs(DMath.Atan2(sin, cos));
            rad[i] = radius;
            // A straight-through apex gets no setback, so no arc is built there.
            desired[i] = theta[i] < 1e-9 ? 0 : radius * DMath.Tan(theta[i] / 2);
        }

        // Limit each fillet to its share of the adjoining segments, split by how much of it each curve
        // asks for: a short step beside a very long one still gets the turn it needs, instead of being
        // taken by the neighbour that arrived first.
        var want = (double[])desired.Clone();
        for (int i = 1; i < n - 1; i++)
        {
            if (desired[i] <= 0) continue;
            // End segments have no fillet at their far end, so this curve may use all of them.
            // Inner segments are split by demand: wants of 30 and 10 m on a 20 m segment get 15
            // and 5 m.
            double cap = Math.Min(i - 1 == 0 ? seg[i - 1] : seg[i - 1] * Share(want[i], want[i - 1]),
                                  i + 1 == n - 1 ? seg[i] : seg[i] * Share(want[i], want[i + 1]));
            if (desired[i] <= cap) continue;
            desired[i] = cap;
            // The radius is recomputed to fit the capped setback. At a full reversal tan(θ/2) is
            // unbounded, so the radius becomes 0 and no arc is emitted.
            rad[i] = theta[i] >= 3.141592652589793 ? 0 : cap / DMath.Tan(theta[i] / 2);
        }

        double minRadius = double.PositiveInfinity;
        var cur = ps[0];
        for (int i = 1; i < n; i++)
        {
            var heading = (ps[i] - ps[i - 1]).Normalized();
            // The final point is an endpoint, so the straight runs all the way to it.
            double setback = i < n - 1 ? desired[i] : 0;
            var entry = ps[i] - heading * setback;

            double len = Vec2.Distance(cur, entry);
            if (len > 1e-9) all.Add(new TrackPiece(cur, entry, len, false, default, 0, 0, 0));
            cur = entry;

            if (i >= n - 1 || setback <= 0 || rad[i] <= 0) continue;

            var nextHeading = (ps[i + 1] - ps[i]).Normalized();
            // A positive cross product means a left turn. The centre lies one radius to the inside
            // of the turn from the entry point.
            double turnSign = Math.Sign(Vec2.Cross(heading, nextHeading));
            var left = new Vec2(-heading.Y, heading.X) * turnSign;
            var center = entry + left * rad[i];
            double start = DMath.Atan2(entry.Y - center.Y, entry.X - center.X);
            double sweep = theta[i] * turnSign;
            var exit = ps[i] + nextHeading * setback;
            // Arc length is r·θ, e.g. 500 m at 0.2 rad gives 100 m.
            double arc = rad[i] * theta[i];
            all.Add(new TrackPiece(entry, exit, arc, true, center, rad[i], start, sweep));
            minRadius = Math.Min(minRadius, rad[i]);
            cur = exit;
        }
        return new TrackGeometry(all, minRadius);
    }

    private static double Share(double mine, double other) => other <= 0 ? 1 : mine / (mine + other);

    /// Samples at roughly `spacing` metres, always including both endpoints.
    public List<GeometrySample> Sample(double spacing)
    {
        var list = new List<GeometrySample>();
        if (Pieces.Count == 0) return list;

        double s = 0;
        int piece = 0;
        double pieceStart = 0;
        while (true)
        {
            // The tolerance keeps a sample lying on a boundary in the earlier piece. The last
            // piece is never passed, so rounding overshoot clamps to its end.
            while (piece < Pieces.Count - 1 && s > pieceStart + Pieces[piece].Length + 1e-9)
            {
                pieceStart += Pieces[piece].Length;
                piece++;
            }
            var p = Pieces[piece];
            var (pt, dir) = p.At(Math.Clamp(s - pieceStart, 0, p.Length));
            list.Add(new GeometrySample(s, pt, dir, p.IsArc ? p.Radius : double.PositiveInfinity));
            if (s >= Length - 1e-9) break;
            s = Math.Min(Length, s + spacing);
            // Never leave a final sliver shorter than the tolerance before the end — that sample would
            // sit a tolerance-distance short of the true endpoint.
            if (Length - s < 1e-6) s = Length;
        }
        return list;
    }

    /// The track centre and unit tangent at a given arc-length, clamped to the ends of the geometry.
    public (Vec2 Point, Vec2 Tangent) At(double s)
    {
        double start = 0;
        for (int i = 0; i < Pieces.Count; i++)
        {
            var p = Pieces[i];
            // The last piece also takes any s past the end, and a negative s clamps to the start.
            if (s <= start + p.Length || i == Pieces.Count - 1)
                return p.At(Math.Clamp(s - start, 0, p.Length));
            start += p.Length;
        }
        return (Vec2.Zero, new Vec2(1, 0));
    }

    /// The speed limit in km/h a curve of the given radius allows; unlimited on straights.
    public static double CurveSpeedKmh(double radius, double factor)
        => double.IsPositiveInfinity(radius) ? double.PositiveInfinity : 3.6 * Math.Sqrt(factor * radius);

    /// Snaps the jump between two points to a design angle while keeping its length, for placing the
    /// next point along a 45° grid in a designer.
    public static Vec2 SnapDirection(Vec2 from, Vec2 to, double snapDeg = 45)
    {
        var delta = to - from;
        double len = delta.Length;
        // Coincident points have no direction to snap.
        if (len < 1e-9) return to;
        double step = snapDeg * Math.PI / 180;
        // Math.Round sends exact halves to the even multiple, so 22.5° with a 45° step snaps to
        // 0°.
        double a = Math.Round(DMath.Atan2(delta.Y, delta.X) / step) * step;
        return from + new Vec2(DMath.Cos(a), DMath.Sin(a)) * len;
    }
}
