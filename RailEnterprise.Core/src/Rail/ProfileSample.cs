using RailEnterprise.Core.Common;
using RailEnterprise.Core.Map;

namespace RailEnterprise.Core.Rail;

/// The line at one station along the path: terrain and track heights, the work covering it,
/// the map cell there, and the speed limit.
public readonly record struct ProfileSample(
    double S, Vec2 Point, double TerrainM, double TrackM, WorkKind Kind, CellType Cell,
    double SpeedLimitKmh);
