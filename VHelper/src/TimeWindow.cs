/// <summary>
/// Holds an immutable start and end time with a display label formatted from both at construction;
/// the constructor doesn't check that the start precedes the end.
/// </summary>
public sealed class TimeWindow
{
    public TimeWindow(int startTime, int endTime)
    {
        StartTime = startTime;
        EndTime = endTime;
        Label = string.Format(RuntimeGuard.Lookup(1924515619), startTime, endTime);
    }

    public int StartTime
    {
        get;

        private set;
    }

    public int EndTime
    {
        get;

        private set;
    }

    public string Label
    {
        get;

        private set;
    }
}
