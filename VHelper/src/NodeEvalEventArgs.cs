/*
 * Event data wrapping one QueueCounterRecord, fixed at construction and read back through
 * Result().
 */
using System;

public sealed class NodeEvalEventArgs : EventArgs
{
    public NodeEvalEventArgs(QueueCounterRecord result)
    {
        SetResult(result);
    }

    public QueueCounterRecord Result()
    {
        return result;
    }

    private void SetResult(QueueCounterRecord value)
    {
        result = value;
    }

    private QueueCounterRecord result;
}
