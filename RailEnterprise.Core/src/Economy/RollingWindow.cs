using System;
using RailEnterprise.Core.Persistence;

namespace RailEnterprise.Core.Economy;

/// <summary>Fixed-size ring buffer with O(1) add and sum.</summary>
/// <remarks>
/// The running sum drifts by rounding after enough adds. Every full trip around the ring it is rebuilt
/// exactly, and the rebuild is a pure function of the ring, so a save loaded anywhere on the wheel
/// carries on bit-for-bit like one that was never saved.
/// </remarks>
public sealed class RollingWindow
{
    private readonly double[] _values;
    private int _next;
    private int _count;
    private double _sum;

    public RollingWindow(int length)
    {
        if (length <= 0) throw new ArgumentOutOfRangeException(nameof(length));
        _values = new double[length];
    }

    public int Length => _values.Length;
    public int Count => _count;
    public double Sum => _sum;
    public double Average => _count == 0 ? 0.0 : _sum / _count;

    public void Add(double value)
    {
        // Subtracts the value being overwritten. Before the first wrap the slot still holds 0, so
        // nothing is removed.
        _sum -= _values[_next];
        _values[_next] = value;
        _sum += value;
        _next++;
        if (_next == _values.Length)
        {
            _next = 0;
            // The sum is rebuilt in slot order, so the same ring always gives the same sum.
            double exact = 0;
            foreach (var v in _values) exact += v;
            _sum = exact;
        }
        // Count saturates at Length. Until then Average covers only the pushed values: adding 4
        // and 6 to a window of 5 averages 5.
        if (_count < _values.Length) _count++;
    }

    /// <summary>Value recorded k updates ago; 0 if fewer than k+1 updates have been pushed.</summary>
    public double Ago(int k)
    {
        if (k < 0 || k >= _count) return 0.0;
        // C# % keeps the sign of the dividend. For example, length 4, _next 0 and k 1 give -2,
        // which is corrected to slot 2.
        var index = (_next - 1 - k) % _values.Length;
        if (index < 0) index += _values.Length;
        return _values[index];
    }

    internal void Save(SaveWriter w)
    {
        // The field order must match Load exactly.
        w.Write(_values.Length);
        foreach (var v in _values) w.Write(v);
        w.Write(_next);
        w.Write(_count);
        w.Write(_sum);
    }

    internal static RollingWindow Load(SaveReader r)
    {
        var length = r.ReadInt32();
        // A saved length of zero or less throws from the constructor.
        var window = new RollingWindow(length);
        for (var i = 0; i < length; i++) window._values[i] = r.ReadDouble();
        window._next = r.ReadInt32();
        window._count = r.ReadInt32();
        // The sum is loaded rather than recomputed, so the same rounding drift carries on after
        // loading.
        window._sum = r.ReadDouble();
        return window;
    }
}

/// <summary>Exponential moving average step; pure function of current, sample, and window length.</summary>
public static class Ema
{
    /// <summary>
    /// For example, 9 days gives an alpha of 0.2.
    /// </summary>
    public static double Alpha(int windowDays) => 2.0 / (windowDays + 1.0);
    public static double Step(double current, double sample, int windowDays) =>
        current + Alpha(windowDays) * (sample - current);
}
