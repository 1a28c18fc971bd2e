/// <summary>
/// Stores nine header values through plain get/set properties with no checks, and ToString joins
/// them into one line in a fixed slot order. The constructor assigns nothing, so a value stays at
/// its default until set: strings null, numbers 0 and the flag false.
/// </summary>
public sealed class FileHeader
{
    public FileHeader()
    {
    }

    public string SimRun
    {
        get
        {
            return this.simRun;
        }
        set
        {
            this.simRun = value;
        }
    }

    public int RandomSeed
    {
        get
        {
            return this.randomSeed;
        }
        set
        {
            this.randomSeed = value;
        }
    }

    public string StartTime
    {
        get
        {
            return this.startTime;
        }
        set
        {
            this.startTime = value;
        }
    }

    /// <summary>
    /// EndTime is held as an int while StartTime is a string, so only EndTime is reformatted by
    /// ToString; the start value prints exactly as it was stored.
    /// </summary>
    public int EndTime
    {
        get
        {
            return this.endTime;
        }
        set
        {
            this.endTime = value;
        }
    }

    public string TIMESTAMP
    {
        get
        {
            return this.timestamp;
        }
        set
        {
            this.timestamp = value;
        }
    }

    public string VISSIMVER
    {
        get
        {
            return this.vissimVersion;
        }
        set
        {
            this.vissimVersion = value;
        }
    }

    public string FILENAME
    {
        get
        {
            return this.fileName;
        }
        set
        {
            this.fileName = value;
        }
    }

    /// <summary>
    /// ToString prints this flag through bool.ToString, giving True or False.
    /// </summary>
    public bool DYNASSIGNCONV
    {
        get
        {
            return this.dynamicAssignmentConverged;
        }
        set
        {
            this.dynamicAssignmentConverged = value;
        }
    }

    public string COMMENT
    {
        get
        {
            return this.comment;
        }
        set
        {
            this.comment = value;
        }
    }

    public override string ToString()
    {
        // Slots follow the order SimRun, TIMESTAMP, RandomSeed, StartTime, EndTime, VISSIMVER,
        // FILENAME, DYNASSIGNCONV, COMMENT, which differs from the declaration order, with the
        // same looked-up separator between each pair. A null string concatenates as empty, so the
        // line always has nine slots. For example, with only SimRun set, the seed and end slots
        // show 0, the flag shows False, and the other slots are empty.
        return this.SimRun + RuntimeGuard.Lookup(1924639647) + this.TIMESTAMP + RuntimeGuard.Lookup(1924639647) + this.RandomSeed.ToString() + RuntimeGuard.Lookup(1924639647) + this.StartTime + RuntimeGuard.Lookup(1924639647) + this.EndTime.ToString() + RuntimeGuard.Lookup(1924639647) + this.VISSIMVER + RuntimeGuard.Lookup(1924639647) + this.FILENAME + RuntimeGuard.Lookup(1924639647) + this.DYNASSIGNCONV.ToString() + RuntimeGuard.Lookup(1924639647) + this.COMMENT;
    }

    /// <summary>
    /// Every backing field is hidden from the debugger's variable view, so a debugger shows these
    /// values only through the properties.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string simRun;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int randomSeed;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string startTime;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int endTime;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string timestamp;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string vissimVersion;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string fileName;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool dynamicAssignmentConverged;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string comment;
}
