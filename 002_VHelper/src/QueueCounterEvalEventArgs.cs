using System;
using VHelper;

/// <summary>
/// EventArgs for queue counter evaluation events
/// </summary>
public sealed class QueueCounterEvalEventArgs : EventArgs
{
    public QueueCounterEvalEventArgs(QueueCounterEvalResult a)
    {
        SetEvalResult(a);
    }

    private QueueCounterEvalResult m_EvalPoint;
    public QueueCounterEvalResult GetEvalResult()
    {
        return m_EvalPoint;
    }

    private void SetEvalResult(QueueCounterEvalResult a)
    {
        this.m_EvalPoint = a;
    }
}
