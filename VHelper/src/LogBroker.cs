/*
 * Broadcasts messages to subscribed handlers, unless the calling thread has an active capture
 * list; then messages are appended to that list and no handler runs. Handlers are added and
 * removed without locks through compare-and-swap loops. BeginCapture returns a scope whose
 * disposal restores the previous list, so captures nest. PublishError writes to the NLog logger
 * first and then publishes the message with the exception text appended.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

internal static class LogBroker
{
    /// <summary>
    /// Each thread sees its own value, which is null until BeginCapture runs on that thread.
    /// </summary>
    [ThreadStatic]
    private static List<MessageEventArgs> captureList;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static EventHandler<MessageEventArgs> messageReceived;

    public static void AddHandler(EventHandler<MessageEventArgs> handler)
    {
        EventHandler<MessageEventArgs> eventHandler = LogBroker.messageReceived;
        EventHandler<MessageEventArgs> source;
        do
        {
            // If another thread changed the delegate between the read and the exchange,
            // CompareExchange returns that newer value and the loop retries from it, so no
            // concurrent change is lost.
            source = eventHandler;
            EventHandler<MessageEventArgs> eventHandler2 = (EventHandler<MessageEventArgs>)Delegate.Combine(source, handler);
            eventHandler = Interlocked.CompareExchange<EventHandler<MessageEventArgs>>(ref LogBroker.messageReceived, eventHandler2, source);
        }
        while (eventHandler != source);
    }

    public static void RemoveHandler(EventHandler<MessageEventArgs> handler)
    {
        EventHandler<MessageEventArgs> eventHandler = LogBroker.messageReceived;
        EventHandler<MessageEventArgs> source;
        do
        {
            source = eventHandler;
            EventHandler<MessageEventArgs> eventHandler2 = (EventHandler<MessageEventArgs>)Delegate.Remove(source, handler);
            eventHandler = Interlocked.CompareExchange<EventHandler<MessageEventArgs>>(ref LogBroker.messageReceived, eventHandler2, source);
        }
        while (eventHandler != source);
    }

    public static void Publish(object sender, string message, bool isError)
    {
        MessageEventArgs e = new MessageEventArgs(message, isError);
        // While a capture is active on this thread, handlers are not invoked at all.
        if (LogBroker.captureList != null)
            LogBroker.captureList.Add(e);
        else
            LogBroker.messageReceived?.Invoke(sender, e);
    }

    public static void PublishError(object sender, string message, Exception exception)
    {
        AppUtilities.Log.Error(exception, message);
        // Reads exception.Message directly, so a non-null exception is required.
        LogBroker.Publish(sender, message + " — " + exception.Message, true);
    }

    public static IDisposable BeginCapture(List<MessageEventArgs> messages)
    {
        // Saves the current list before replacing it, so disposing restores an outer capture. A
        // null argument throws before the field changes.
        LogBroker.ListScope scope = new LogBroker.ListScope(LogBroker.captureList);
        LogBroker.captureList = messages ?? throw new ArgumentNullException(nameof(messages));
        return scope;
    }

    private sealed class ListScope : IDisposable
    {
        private readonly List<MessageEventArgs> previous;
        private bool disposed;

        public ListScope(List<MessageEventArgs> previous) => this.previous = previous;

        /// <summary>
        /// A second Dispose does nothing. It must run on the thread that called BeginCapture, since
        /// the field is per thread.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
                return;
            LogBroker.captureList = this.previous;
            this.disposed = true;
        }
    }
}
