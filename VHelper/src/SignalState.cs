/*
 * Holds a signal's demand state with per-category vehicle counts, a waiting count and optional
 * minimum and maximum green, and turns them into text. ModeLabel gives a short label chosen by
 * State. Describe builds a longer line from a state label, a group of the positive counts, the
 * green limits formatted by a caller-supplied function, and the waiting count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

internal sealed partial class SignalState
{
    internal int Count { get; set; }

    internal DemandKind State { get; set; }

    internal int Demand { get; set; }

    internal int InQueueCount { get; set; }

    internal int MeteredCount { get; set; }

    internal int MixedCount { get; set; }

    internal int Waiting { get; set; }

    internal int? MinGreen { get; set; }

    internal int? MaxGreen { get; set; }

    internal string ModeLabel
    {
        get
        {
            // For Demand the label depends on whether any vehicles wait. Every State other than
            // the four named values falls through to the last label.
            return State == DemandKind.Demand
                ? (Waiting > 0 ? RuntimeGuard.Lookup(1924409538) : RuntimeGuard.Lookup(1924572720))
                : State == DemandKind.InQueue ? RuntimeGuard.Lookup(1924554069)
                : State == DemandKind.Metered ? RuntimeGuard.Lookup(1924588501)
                : State == DemandKind.Mixed ? RuntimeGuard.Lookup(1924575771)
                : RuntimeGuard.Lookup(1924555694);
        }
    }

    internal string Describe(Func<int, string> formatter)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // A null formatter is replaced by FormatDefault, so callers may pass null. The formatter
        // is used only for the green values; the counts use the current culture.
        if (formatter == null)
        {
            formatter = FormatDefault;
        }

        string label;
        switch (State)
        {
            case DemandKind.Demand:
                label = RuntimeGuard.Lookup(1924409407);
                break;
            case DemandKind.InQueue:
                label = RuntimeGuard.Lookup(1924409425);
                break;
            case DemandKind.Metered:
                label = RuntimeGuard.Lookup(1924409828);
                break;
            case DemandKind.Mixed:
                label = RuntimeGuard.Lookup(1924409715);
                break;
            default:
                label = RuntimeGuard.Lookup(1924409668);
                break;
        }

        var parts = new List<string>();
        // Only counts above zero are listed, so zero or negative counts leave no text.
        if (Demand > 0)
        {
            parts.Add(Demand.ToString(culture) + RuntimeGuard.Lookup(1924410082));
        }

        if (InQueueCount > 0)
        {
            parts.Add(InQueueCount.ToString(culture) + RuntimeGuard.Lookup(1924410076));
        }

        if (MeteredCount > 0)
        {
            parts.Add(MeteredCount.ToString(culture) + RuntimeGuard.Lookup(1924410056));
        }

        if (MixedCount > 0)
        {
            parts.Add(MixedCount.ToString(culture) + RuntimeGuard.Lookup(1924409893));
        }

        // The parts are joined with a separator and wrapped in opening and closing strings. With
        // no parts the label stands alone. For example, Demand 3 and Mixed 2 give the label, the
        // opener, "3" with its suffix, the separator, "2" with its suffix, and the closer.
        string text = label + (parts.Count > 0
            ? RuntimeGuard.Lookup(1924540373) + string.Join(RuntimeGuard.Lookup(1924542309), parts) + RuntimeGuard.Lookup(1924545334)
            : string.Empty);

        if (MinGreen.HasValue)
        {
            // Green limits come after the counts, minimum before maximum, each ending with the
            // same closing string. An unset limit is omitted, but a value of 0 is printed.
            text = text + RuntimeGuard.Lookup(1924409884) + formatter(MinGreen.Value) + RuntimeGuard.Lookup(1924545334);
        }

        if (MaxGreen.HasValue)
        {
            text = text + RuntimeGuard.Lookup(1924409979) + formatter(MaxGreen.Value) + RuntimeGuard.Lookup(1924545334);
        }

        // The waiting count is appended last, and only when it is positive.
        if (Waiting > 0)
        {
            text = text + RuntimeGuard.Lookup(1924409947) + Waiting.ToString(culture) + RuntimeGuard.Lookup(1924410287);
        }

        return text;
    }

    private static string FormatDefault(int value)
    {
        return value.ToString(CultureInfo.CurrentCulture);
    }
}
