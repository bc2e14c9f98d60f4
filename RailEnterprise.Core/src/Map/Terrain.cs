using System.Runtime.InteropServices;
using RailEnterprise.Core.Common;

namespace RailEnterprise.Core.Map;

/// <summary>
/// A heightmap plus a land-type layer and a river-width layer. Cells are
/// square, <see cref="CellSizeM"/> metres on a side; a chunk is a fixed
/// block of cells.
/// </summary>
public sealed class Terrain
{
    public int Width { get; }
    public int Height { get; }
    public double CellSizeM { get; }
    public int ChunkCells { get; }

    public double WidthM => Width * CellSizeM;
    public double HeightM => Height * CellSizeM;
    /// <summary>
    /// Ceiling division, so a partial chunk at the edge still counts. For example, Width 100 with
    /// ChunkCells 32 gives 4 chunks.
    /// </summary>
    public int ChunksX => (Width + ChunkCells - 1) / ChunkCells;
    public int ChunksY => (Height + ChunkCells - 1) / ChunkCells;

    /// <summary>Elevation in decimetres. Row-major, y* width + x.</summary>
    public ushort[] Heights { get; }

    /// <summary>One <see cref="CellType"/> per cell.</summary>
    public byte[] Types { get; }

    /// <summary>River width per cell; 0 = not a river.</summary>
    public byte[] RiverWidth { get; }

    public Terrain(int width, int height, double cellSizeM, int chunkCells)
    {
        Width = width;
        Height = height;
        CellSizeM = cellSizeM;
        ChunkCells = chunkCells;
        // All three layers share the row-major index from Index, so they must stay the same
        // length.
        Heights = new ushort[width * height];
        Types = new byte[width * height];
        RiverWidth = new byte[width * height];
    }

    /// <summary>
    /// Does no bounds check. x == Width lands on the first cell of the next row, so check InBounds
    /// first.
    /// </summary>
    public int Index(int x, int y) => y * Width + x;
    /// <summary>
    /// The unsigned cast turns a negative coordinate into a huge value, so one compare covers both
    /// ends.
    /// </summary>
    public bool InBounds(int x, int y) => (uint)x < (uint)Width && (uint)y < (uint)Height;

    public double CellHeightM(int x, int y) => Heights[Index(x, y)] / 10.0;

    public CellType TypeAt(int x, int y) => (CellType)Types[Index(x, y)];
    public void SetType(int x, int y, CellType type) => Types[Index(x, y)] = (byte)type;

    /// <summary>
    /// Heights are clamped to 0..6553.5 m. For example, 123.46 m rounds to 1235 dm, and negative
    /// heights become 0.
    /// </summary>
    public static ushort ToDecimeters(double meters)
        => (ushort)Math.Clamp(Math.Round(meters * 10.0), 0, ushort.MaxValue);

    /// <summary>True for shallow and deep water cells.</summary>
    public bool IsWater(int x, int y)
    {
        return TypeAt(x, y) is CellType.Water or CellType.Sea;
    }


    /// <summary>
    /// Positions off the map clamp to the nearest edge cell rather than throwing.
    /// </summary>
    public (int X, int Y) CellAt(Vec2 p) => (
        Math.Clamp((int)Math.Floor(p.X / CellSizeM), 0, Width - 1),
        Math.Clamp((int)Math.Floor(p.Y / CellSizeM), 0, Height - 1));

    public Vec2 CellCenter(int x, int y) => new((x + 0.5) * CellSizeM, (y + 0.5) * CellSizeM);

    /// <summary>Hash over heights, types and rivers, chained in that order.</summary>
    public ulong ComputeHash()
    {
        // Each call seeds the next with the previous result, so the order heights → types → rivers
        // is part of the hash. Heights are hashed as their raw bytes, two per cell.
        var h = XxHash64.Hash(MemoryMarshal.AsBytes(Heights.AsSpan()), 0);
        h = XxHash64.Hash(Types, h);
        h = XxHash64.Hash(RiverWidth, h);
        return h;
    }
}

/// <summary>Bilinear height, gradient and slope over a <see cref="Terrain"/>,
/// with heights taken at cell centres and edges clamped.</summary>
public sealed class TerrainSampler
{
    public TerrainSampler(Terrain terrain) => Terrain = terrain;
    public Terrain Terrain { get; }

    /// <summary>Bilinear over the four surrounding cell centres. Edges clamp.</summary>
    public double HeightAt(double x, double y)
    {
        var s = Terrain.CellSizeM;
        // Continuous cell-centre coordinates.
        var fx = x / s - 0.5;
        var fy = y / s - 0.5;
        var x0 = Math.Floor(fx);
        var y0 = Math.Floor(fy);
        var ix = (int)x0;
        var iy = (int)y0;
        var tx = fx - x0;
        var ty = fy - y0;

        // H clamps, so samples beyond the map repeat the edge heights and the surface is flat
        // outside.
        var h00 = H(ix, iy);
        var h10 = H(ix + 1, iy);
        var h01 = H(ix, iy + 1);
        var h11 = H(ix + 1, iy + 1);
        var a = h00 + (h10 - h00) * tx;
        var b = h01 + (h11 - h01) * tx;
        return a + (b - a) * ty;
    }

    public double HeightAt(Vec2 p) => HeightAt(p.X, p.Y);

    /// <summary>Central differences on <see cref="HeightAt"/> with a step of
    /// half a cell.</summary>
    public Vec2 Gradient(double x, double y)
    {
        var s = Terrain.CellSizeM;
        // A step of half a cell each way spans one full cell in total.
        var h = s * 0.5;
        var dhdx = (HeightAt(x + h, y) - HeightAt(x - h, y)) / (2 * h);
        var dhdy = (HeightAt(x, y + h) - HeightAt(x, y - h)) / (2 * h);
        return new Vec2(dhdx, dhdy);
    }

    /// <summary>Slope magnitude only.</summary>
    public double Slope(double x, double y) => Gradient(x, y).Length;

    /// <summary>Aspect in radians: the downhill direction, atan2 of the
    /// negated gradient.</summary>
    public double Aspect(double x, double y)
    {
        var g = Gradient(x, y);
        return DMath.Atan2(-g.Y, -g.X);
    }

    /// <summary>Per-cell slope by central differences over the neighbouring
    /// cells; edges clamp.</summary>
    public double CellSlope(int x, int y)
    {
        var s = Terrain.CellSizeM;
        // At a map edge the clamp makes one neighbour the cell itself, but the difference is still
        // divided by 2s.
        var dhdx = (H(x + 1, y) - H(x - 1, y)) / (2 * s);
        var dhdy = (H(x, y + 1) - H(x, y - 1)) / (2 * s);
        return Math.Sqrt(dhdx * dhdx + dhdy * dhdy);
    }

    /// <summary>Land type at a world position. Cells are the unit.</summary>
    public CellType TypeAt(Vec2 p)
    {
        var (x, y) = Terrain.CellAt(p);
        return Terrain.TypeAt(x, y);
    }

    private double H(int x, int y)
    {
        x = Math.Clamp(x, 0, Terrain.Width - 1);
        y = Math.Clamp(y, 0, Terrain.Height - 1);
        // Stored decimetres divided by 10 give metres.
        return Terrain.Heights[y * Terrain.Width + x] / 10.0;
    }
}
