/*
 * Carries one RunSummary to event handlers: the constructor stores it through a private setter,
 * and GetEvalResult returns it.
 */
using System;
using VHelper;

/// <summary>
/// EventArgs for queue counter evaluation events
/// </summary>
public sealed class QueueCounterEvalEventArgs : EventArgs
{
    public QueueCounterEvalEventArgs(RunSummary a)
    {
        SetEvalResult(a);
    }

    private RunSummary m_EvalPoint;
    public RunSummary GetEvalResult()
    {
        return m_EvalPoint;
    }

    /// <summary>
    /// Private, so the stored summary cannot change after construction.
    /// </summary>
    private void SetEvalResult(RunSummary a)
    {
        this.m_EvalPoint = a;
    }
}
