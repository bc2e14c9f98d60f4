namespace RailEnterprise.Core.Common;

public static partial class DMath
{
    /// <summary>x · 2^n, exact (IEEE scaleB).</summary>
    public static double ScaleB(double x, int n) => System.Math.ScaleB(x, n);
}
