/*
 * Plain holder for a worksheet name, a range address, a progress callback and a network, with no
 * checks on any value; all four start null and are set and read through the properties and Get/Set
 * pairs.
 */
using System;
using System.Diagnostics;
using VHelper;

public sealed class WorksheetRange
{
    /// <summary>
    /// Backing fields are hidden from the debugger's variable view, so only the accessors appear
    /// there.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string worksheetName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string rangeAddress;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Action<string> progressCallback;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VISSIMNetwork network;

    public WorksheetRange()
    {
    }

    public string RangeAddress
    {
        get
        {
            return this.rangeAddress;
        }
        set
        {
            this.rangeAddress = value;
        }
    }

    public string WorksheetName
    {
        get
        {
            return this.worksheetName;
        }
        set
        {
            this.worksheetName = value;
        }
    }

    public VISSIMNetwork GetNetwork()
    {
        return this.network;
    }

    public void SetNetwork(VISSIMNetwork a)
    {
        this.network = a;
    }

    public Action<string> GetProgressCallback()
    {
        return this.progressCallback;
    }

    public void SetProgressCallback(Action<string> a)
    {
        this.progressCallback = a;
    }
}
