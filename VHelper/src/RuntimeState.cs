/*
 * Holds process-wide static state: a current time value with a change event, a level, a render
 * setting, two public switches and one shared collection. Handlers subscribe through
 * AddChangedHandler and RemoveChangedHandler, and SetCurrentTime raises the event after storing a
 * changed value.
 */
using System;
using System.Threading;

// ReSharper disable once CheckNamespace
public static class RuntimeState
{
    private static long CurrentTimeValue;

    private static EventHandler? CurrentTimeChanged;

    private static RenderMode SettingsValue;

    private static int LevelValue = 0;

    public static bool IsActive = false;
    public static bool IsEnabled = false;

    /// <summary>
    /// Created once and handed out by GetSharedInstance, so every caller shares the same
    /// collection.
    /// </summary>
    private static readonly TableItemCollection SharedInstance = new();

    internal static void AddChangedHandler(EventHandler handler) {
        EventHandler? current = CurrentTimeChanged;
        EventHandler? observed;
        // Compare-and-swap loop: if another thread replaced the delegate between the read and the
        // exchange, it retries with the newer value so that neither subscription is lost.
        do {
            observed = current;
            var combined = (EventHandler?)Delegate.Combine(observed, handler);
            current = Interlocked.CompareExchange(ref CurrentTimeChanged, combined, observed);
        } while (current != observed);
    }

    internal static void RemoveChangedHandler(EventHandler handler) {
        EventHandler? current = CurrentTimeChanged;
        EventHandler? observed;
        // Same retry loop as for adding; removing a handler that is not subscribed leaves the
        // delegate unchanged.
        do {
            observed = current;
            var reduced = (EventHandler?)Delegate.Remove(observed, handler);
            current = Interlocked.CompareExchange(ref CurrentTimeChanged, reduced, observed);
        } while (current != observed);
    }

    public static long GetCurrentTime() {
        return CurrentTimeValue;
    }

    public static void SetCurrentTime(long newValue) {
        // Setting the same value again raises nothing.
        if (CurrentTimeValue == newValue) {
            return;
        }

        CurrentTimeValue = newValue;
        // Handlers receive a null sender and read the new value through GetCurrentTime.
        CurrentTimeChanged?.Invoke(null, EventArgs.Empty);
    }

    public static int GetLevel() {
        return LevelValue;
    }

    public static void SetLevel(int level) {
        LevelValue = level;
    }

    public static RenderMode GetSettings() {
        return SettingsValue;
    }

    public static void SetSettings(RenderMode settings) {
        SettingsValue = settings;
    }

    public static TableItemCollection GetSharedInstance() {
        return SharedInstance;
    }
}
