/*
 * Supplies loggers that drop everything below Warning and write each remaining entry to standard
 * error as one WriteLine call, prefixed with its level and category. Each CreateLogger call
 * returns a new logger that holds only the category, and the provider itself holds nothing to
 * release.
 */
using System;
using Microsoft.Extensions.Logging;

namespace VHelperMcp
{
    /// <summary>
    /// Writes log lines to standard error. A standard output stream here would interleave
    /// with the protocol messages; multi-line messages (stack traces) are written whole.
    /// </summary>
    internal sealed class StandardErrorLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName)
        {
            return new StandardErrorLogger(categoryName);
        }

        public void Dispose()
        {
        }

        private sealed class StandardErrorLogger : ILogger
        {
            private readonly string _category;

            public StandardErrorLogger(string category)
            {
                _category = category;
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                // Scopes are not recorded. Returning null works because a using statement skips
                // disposal of a null resource.
                return null;
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                // LogLevel.None has the highest value, so the >= test alone would let it through;
                // that is why it is excluded explicitly.
                return logLevel >= LogLevel.Warning && logLevel != LogLevel.None;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
                Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                    return;
                // Example: a warning from category Server with an exception prints "Warning:
                // Server: " followed by the message, then the exception's full text on the next
                // line. Everything goes in one write, so lines from other threads do not split the
                // entry.
                Console.Error.WriteLine(logLevel + ": " + _category + ": " + formatter(state, exception)
                    + (exception == null ? string.Empty : Environment.NewLine + exception));
            }
        }
    }
}
