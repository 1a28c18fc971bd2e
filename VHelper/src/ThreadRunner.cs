/*
 * Runs a function synchronously on a background STA thread with a large stack. The calling thread
 * blocks until the function finishes, and its cultures are copied to the worker. An exception from
 * the function is rethrown on the caller with its original stack trace.
 */
using System;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading;

/// <summary>
/// <para type="Wichtig">Hilfsmethode zur Ausführung von Funktionen im Kontext eines STA-Threads mit großem Stack.</para>
/// </summary>
internal static class ThreadRunner
{
    /// <summary>
    /// Per-thread marker: it is set only on worker threads, so a nested call runs inline instead of
    /// starting yet another thread.
    /// </summary>
    [ThreadStatic]
    private static bool isRunnerThread;

    internal static T RunOnSta<T>(Func<T> function)
    {
        if (isRunnerThread)
        {
            return function();
        }

        T result = default;
        ExceptionDispatchInfo exInfo = null;

        CultureInfo cvPar = Thread.CurrentThread.CurrentCulture, cvUIPar = Thread.CurrentThread.CurrentUICulture;

        Thread thread = null;

        // Tries a 64 MB stack first (64 * 1024 * 1024 = 67,108,864 bytes). If starting that thread
        // throws OutOfMemoryException, it retries with 16 MB.
        foreach (int options in new[] { 64, 16 })
        {
            Thread thd2 = new Thread(delegate ()
            {
                isRunnerThread = true;

                Thread.CurrentThread.CurrentCulture = cvPar;
                Thread.CurrentThread.CurrentUICulture = cvUIPar;

                try
                {
                    result = function();
                }
                catch (Exception ex)
                {
                    exInfo = ExceptionDispatchInfo.Capture(ex);
                }
            }, options * 1024 * 1024)
            {
                IsBackground = true,
                Name = RuntimeGuard.Lookup(1924493124)
            };

            thd2.SetApartmentState(ApartmentState.STA);

            try
            {
                thd2.Start();

                thread = thd2;

                break;
            }
            catch (OutOfMemoryException)
            {
                continue;
            }
        }

        // If neither thread could start, the function runs on the calling thread with its normal
        // stack and apartment.
        if (thread == null)
        {
            return function();
        }

        thread.Join();

        // Rethrows only after Join, so the result and the exception are both read after the worker
        // has finished writing them.
        exInfo?.Throw();

        return result;
    }
}
