/*
 * Immutable rendering parameters for scale, padding and interval, validated once in the
 * constructor and read back through accessor methods.
 */
using System;
using System.Diagnostics;

internal sealed class RenderSettings
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int scale;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int padding;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int interval;

    /// <summary>
    /// All three arguments are range-checked before any field is set, each limit inclusive: scale 1
    /// to 100, padding 0 to 100, interval 30 to 200. The defaults 1, 3 and 60 all pass.
    /// </summary>
    internal RenderSettings(int scale = 1, int padding = 3, int interval = 60)
    {
        _ = scale < 1 || scale > 100 ? throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924641257)) : 0;
        _ = padding < 0 || padding > 100 ? throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924641234)) : 0;
        _ = interval < 30 || interval > 200 ? throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924641223)) : 0;
        this.scale = scale;
        this.padding = padding;
        this.interval = interval;
    }
    internal int Scale() => scale;

    internal int Padding() => padding;

    internal int Interval() => interval;
}
