/// <summary>
/// Carries one QueueCounterRecord to event handlers. It is set once in the constructor and cannot
/// be changed afterwards, because the setter is private.
/// </summary>
public sealed class ResultEventArgs : System.EventArgs
{
    private QueueCounterRecord result;

    public ResultEventArgs(QueueCounterRecord result)
    {
        SetResult(result);
    }

    public QueueCounterRecord GetResult()
    {
        return result;
    }

    private void SetResult(QueueCounterRecord value)
    {
        result = value;
    }
}
