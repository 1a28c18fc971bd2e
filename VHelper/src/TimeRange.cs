/// <summary>
/// Holds a start time, an end time and a label, all set once in the constructor and read-only
/// afterwards because every setter is private.
/// </summary>
public sealed class TimeRange
{
    private int _StartTime;

    private int _EndTime;

    private string _Label;

    public TimeRange(int startTime, int endTime)
    {
        StartTime = startTime;
        EndTime = endTime;
        // Built once from a format string looked up by id, with startTime as argument 0 and
        // endTime as argument 1; it is not rebuilt later.
        Label = string.Format(StringTable.Lookup(114415110), startTime, endTime);
    }

    public int StartTime
    {
        get
        {
            return this._StartTime;
        }

        private set
        {
            this._StartTime= value;
        }
    }

    public int EndTime
    {
        get
        {
            return this._EndTime;
        }

        private set
        {
            this._EndTime= value;
        }
    }

    public string Label
    {
        get
        {
            return this._Label;
        }

        private set
        {
            this._Label= value;
        }
    }
}
