/*
 * Holds three run settings (an iteration count, a percentage and an interval) that are fixed at
 * construction and read back through getters. A value outside its range throws before any field is
 * assigned, so an instance never holds an out-of-range setting.
 */
using System;
using System.Diagnostics;
using ClosedXML.Excel;
using VISSIMLIB;
using Xceed.Wpf.Toolkit;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Data.SQLite;
using VHelper;


internal sealed partial class RunOptions
{
    #region Properties
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int iterations;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int percent;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int interval;
    #endregion


    #region Constructor

    /// <summary>
    /// Defaults are 1, 3 and 60. Accepted ranges are 1 to 100 iterations, 0 to 100 percent and 30
    /// to 200 for the interval, all bounds inclusive, so new RunOptions(5, 3, 20) throws on the
    /// interval.
    /// </summary>
    internal RunOptions(int iterations = 1, int percent = 3, int interval = 60)
    {
        bool isIterationsOutOfRange = iterations < 1 || iterations > 100;
        if (isIterationsOutOfRange)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(114313140));
        }

        bool isPercentOutOfRange = percent < 0 || percent > 100;
        if (isPercentOutOfRange)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(114313145));
        }
      
        bool isIntervalOutOfRange = interval < 30 || interval > 200;
        if (isIntervalOutOfRange)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(114313102));
        }
       

        this.iterations = iterations;
        this.percent = percent;
        this.interval = interval;
    }

    #endregion


    #region Methods
    internal int GetIterations()
    {
        return iterations;
    }
    internal int GetPercent()
    {
        return percent;
    }
    internal int GetInterval()
    {
        return interval;
    }

    #endregion
}
