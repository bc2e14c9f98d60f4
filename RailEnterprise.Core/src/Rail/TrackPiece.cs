/*
 * Gives the position and unit direction of travel at arc length s along a straight or circular
 * piece of a proposed track.
 */
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Rail;

/// <summary>Pezzo planimetrico componibile di una proposta di tracciato.</summary>
public readonly record struct TrackPiece(
    Vec2 Start, Vec2 End, double Length, bool IsArc,
    Vec2 Center, double Radius, double StartAngle, double Sweep)
{
    public (Vec2 Position, Vec2 Tangent) At(double s)
    {
        if (!IsArc)
        {
            var tangent = Length > 0 ? (End - Start) / Length : new Vec2(1, 0);
            return (Start + tangent * s, tangent);
        }
        double a = StartAngle + Sweep * (s / Length);
        var pos = Center + new Vec2(DMath.Cos(a), DMath.Sin(a)) * Radius;
        // The sign of Sweep flips the tangent, so it follows the direction of travel on clockwise
        // arcs.
        var tan = new Vec2(-DMath.Sin(a), DMath.Cos(a)) * Math.Sign(Sweep);
        return (pos, tan);
    }
}
