/*
 * The log capture of RbcControllerMapper: the loader writes its progress messages to this thread's
 * sink, and BeginLogCapture routes them to a caller's log for the length of a scope.
 */
using System;

public static partial class RbcControllerMapper
{
    /// <summary>
    /// One sink per thread, so a capture started by BeginLogCapture only redirects the progress
    /// messages written on that same thread. It is null until a capture begins, and the loader then
    /// skips its progress message.
    /// </summary>
    [ThreadStatic]
    private static Action<string> logSink;

    /// <summary>
    /// Routes this thread's loader progress messages through a new scope that holds stateSink and
    /// the sink it replaces. Disposing the returned object runs the scope's Restore. Captures
    /// should be disposed in reverse order of creation, because each scope remembers only the sink
    /// that was active when it began.
    /// </summary>
    internal static IDisposable BeginLogCapture(Action<string> stateSink)
    {
        LogRedirectScope scope = new LogRedirectScope();
        scope.LogAction = stateSink;
        scope.PreviousLogSink = logSink;
        scope.Depth = 0;
        logSink = new Action<string>(scope.Forward);
        return new ActionDisposable(new Action(scope.Restore));
    }

    private sealed partial class LogRedirectScope
    {
        /// <summary>
        /// The sink that was passed to BeginLogCapture.
        /// </summary>
        public Action<string> LogAction;

        /// <summary>
        /// Starts at 0 when a capture begins.
        /// </summary>
        public int Depth;

        /// <summary>
        /// The sink that was active before this capture, kept so it can be put back.
        /// </summary>
        public Action<string> PreviousLogSink;

        /// <summary>
        /// Hands one loader message to the capturing log. A message the log writes back through
        /// the sink while it handles one is not forwarded again.
        /// </summary>
        public void Forward(string message)
        {
            if (Depth > 0)
            {
                return;
            }
            Depth++;
            try
            {
                LogAction?.Invoke(message);
            }
            finally
            {
                Depth--;
            }
        }

        /// <summary>
        /// Puts back the sink that was active when this capture began.
        /// </summary>
        public void Restore()
        {
            logSink = PreviousLogSink;
        }
    }

    /// <summary>
    /// Runs the given action once for each Dispose call, with no guard against running it twice.
    /// </summary>
    private sealed class ActionDisposable : IDisposable
    {
        private readonly Action disposeAction;

        internal ActionDisposable(Action action)
        {
            disposeAction = action;
        }

        public void Dispose()
        {
            disposeAction();
        }
    }
}
