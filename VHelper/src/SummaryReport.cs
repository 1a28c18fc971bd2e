/*
 * Collects solver status items and turns them into a text report with active and idle counts and
 * two summed values. BuildTotalSummary and BuildCountSummary build the detail text and hand it to
 * BuildReport, which picks the report form. The long form is used only when the list is non-empty
 * and every item passes one predicate. In that form, messages from the items that pass a filter
 * are appended under a heading. All counts and sums are recomputed from the live list on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal sealed partial class SummaryReport
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<SolverStatus> items = new List<SolverStatus>();

    public SummaryReport() { }

    /// <summary>
    /// Returns the list itself, so callers fill the report by adding to it.
    /// </summary>
    public List<SolverStatus> GetItems()
    {
        return items;
    }

    /// <summary>
    /// Counts items that pass the first cached predicate. An empty list gives 0.
    /// </summary>
    public int CountActiveItems()
    {
        return Enumerable.Count<SolverStatus>(GetItems(), SummaryDelegateCache.FirstCountPredicate ?? (SummaryDelegateCache.FirstCountPredicate = new Func<SolverStatus, bool>(SummaryDelegateCache.Instance.IsActive)));
    }

    public int CountIdleItems()
    {
        return Enumerable.Count<SolverStatus>(GetItems(), SummaryDelegateCache.SecondCountPredicate ?? (SummaryDelegateCache.SecondCountPredicate = new Func<SolverStatus, bool>(SummaryDelegateCache.Instance.IsIdle)));
    }

    /// <summary>
    /// Enumerable.Sum over int uses checked arithmetic, so a total beyond int.MaxValue throws
    /// OverflowException instead of wrapping.
    /// </summary>
    public int SumFirstValues()
    {
        return Enumerable.Sum<SolverStatus>(GetItems(), SummaryDelegateCache.FirstSumSelector ?? (SummaryDelegateCache.FirstSumSelector = new Func<SolverStatus, int>(SummaryDelegateCache.Instance.GetAttempt)));
    }

    public int SumSecondValues()
    {
        return Enumerable.Sum<SolverStatus>(GetItems(), SummaryDelegateCache.SecondSumSelector ?? (SummaryDelegateCache.SecondSumSelector = new Func<SolverStatus, int>(SummaryDelegateCache.Instance.GetMaxAttempts)));
    }

    internal string BuildReport(string details)
    {
        StringBuilder builder;
        List<string> lines;
        string report;
        // An empty list makes this false, so an empty report always takes the short form.
        bool allMatch = GetItems().Count > 0 && Enumerable.All<SolverStatus>(GetItems(), SummaryDelegateCache.AllPredicate ?? (SummaryDelegateCache.AllPredicate = new Func<SolverStatus, bool>(SummaryDelegateCache.Instance.HasNoError)));
        bool useShortForm = !allMatch;
        if (useShortForm)
        {
            // The short form joins the two counts with fixed text pieces, then adds a newline and
            // the details.
            report = CountActiveItems().ToString() + RuntimeGuard.Lookup(1924384727) + CountIdleItems().ToString() + RuntimeGuard.Lookup(1924384718) + Environment.NewLine + details;
        }
        else
        {
            builder = new StringBuilder();
            builder.AppendFormat(RuntimeGuard.Lookup(1924384570), CountActiveItems(), CountIdleItems());
            builder.AppendLine();
            builder.Append(details);
            // Only items passing the filter add a message, and the list is built once so its count
            // can decide whether the section appears.
            lines = Enumerable.ToList<string>(Enumerable.Select<SolverStatus, string>(Enumerable.Where<SolverStatus>(GetItems(), SummaryDelegateCache.FilterPredicate ?? (SummaryDelegateCache.FilterPredicate = new Func<SolverStatus, bool>(SummaryDelegateCache.Instance.IsFailedWithMessage))), SummaryDelegateCache.MessageSelector ?? (SummaryDelegateCache.MessageSelector = new Func<SolverStatus, string>(SummaryDelegateCache.Instance.GetMessage))));
            bool hasLines = lines.Count > 0;
            if (hasLines)
            {
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine(RuntimeGuard.Lookup(1924384626));
                // The lines are joined with Environment.NewLine, so no newline follows the last
                // one.
                builder.Append(string.Join(Environment.NewLine, Enumerable.Select<string, string>(lines, SummaryDelegateCache.LineSelector ?? (SummaryDelegateCache.LineSelector = new Func<string, string>(SummaryDelegateCache.Instance.IndentLine)))));
            }

            report = builder.ToString();
        }

        return report;
    }

    public string BuildTotalSummary()
    {
        // The text piece after the number depends on whether the first sum is exactly 1. A sum of
        // 1 picks one piece, while 0 or 2 picks the other. The sum is computed twice, once for the
        // number and once for the choice.
        return BuildReport(string.Format(RuntimeGuard.Lookup(1924384596), SumFirstValues()) + (SumFirstValues() == 1 ? RuntimeGuard.Lookup(1924543059) : RuntimeGuard.Lookup(1924543084)) + RuntimeGuard.Lookup(1924508280));
    }

    public string BuildCountSummary()
    {
        // When the second sum is 0, a one-argument format is used that shows only the first sum.
        return BuildReport(SumSecondValues() > 0 ? string.Format(RuntimeGuard.Lookup(1924384942), SumFirstValues(), SumSecondValues()) : string.Format(RuntimeGuard.Lookup(1924384577), SumFirstValues()));
    }

    [Serializable]
    private sealed partial class SummaryDelegateCache
    {
        /// <summary>
        /// Each delegate is created on first use and then reused by every report.
        /// </summary>
        public static Func<SolverStatus, bool> FirstCountPredicate;
        public static Func<SolverStatus, bool> SecondCountPredicate;
        public static Func<SolverStatus, int> FirstSumSelector;
        public static Func<SolverStatus, int> SecondSumSelector;
        public static Func<SolverStatus, bool> AllPredicate;
        public static Func<SolverStatus, bool> FilterPredicate;
        public static Func<SolverStatus, string> MessageSelector;
        public static Func<string, string> LineSelector;
        public static readonly SummaryDelegateCache Instance = new SummaryDelegateCache();

        public SummaryDelegateCache() { }
    }
}
