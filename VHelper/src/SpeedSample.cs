/*
 * Carries one speed result with its sample count, sample limit and scale factor; every setter is
 * internal, so code outside the assembly can only read the values.
 */
using System.Diagnostics;

public sealed class SpeedSample
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int sampleCount;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int sampleLimit;
    /// <summary>
    /// Speed and scale factor start as NaN, so a value that was never set can be told apart from a
    /// real zero; NaN never equals itself, so check it with double.IsNaN.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double speed = double.NaN;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double scaleFactor = double.NaN;
    public double Speed
    {
        get => speed;

        internal set => speed = value;
    }
    public int SampleCount() => sampleCount;

    internal void SetSampleCount(int value)
    {
        sampleCount = value;
    }
    public int SampleLimit() => sampleLimit;

    internal void SetSampleLimit(int value)
    {
        sampleLimit = value;
    }
    public double ScaleFactor() => scaleFactor;

    internal void SetScaleFactor(double value)
    {
        scaleFactor = value;
    }
}
