/*
 * Gates writes to the shared application log behind one switch, so every call here logs only while
 * the switch is on and otherwise does nothing.
 */
using System;

internal static class DiagnosticLog
{
    /// <summary>
    /// Volatile so that a change made on one thread is seen by logging calls on other threads
    /// without a lock.
    /// </summary>
    private static volatile bool enabled;

    internal static bool GetEnabled()
    {
        return enabled;
    }

    internal static void SetEnabled(bool value)
    {
        enabled = value;
    }

    internal static void Info(string message)
    {
        if (enabled)
        {
            AppUtilities.Log.Info(message);
        }
    }

    internal static void Warn(Exception exception, string message)
    {
        if (enabled)
        {
            AppUtilities.Log.Warn(exception, message);
        }
    }

    internal static void Error(Exception exception, string message)
    {
        if (enabled)
        {
            AppUtilities.Log.Error(exception, message);
        }
    }

    internal static void Error(string message)
    {
        if (enabled)
        {
            AppUtilities.Log.Error(message);
        }
    }
}
