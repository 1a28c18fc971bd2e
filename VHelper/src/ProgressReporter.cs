/*
 * Passes the network loader's progress steps (the step text and its display name) to a callback.
 */
using System;

internal sealed class ProgressReporter
{
    private readonly Action<string, string> report;

    internal ProgressReporter(Action<string, string> report)
    {
        this.report = report;
    }

    internal void Report(string message, string displayName)
    {
        report?.Invoke(message, displayName);
    }
}
