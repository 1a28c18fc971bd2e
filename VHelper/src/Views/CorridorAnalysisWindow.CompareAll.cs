/*
 * Reports progress while work runs, starts the compare-all-corridors analysis, and holds small
 * helper objects that carry state into delegates. The helpers build and match demand-pair
 * summaries, test links and turn movements, scale progress percentages into sub-ranges, format
 * times, and clear a path's parent connectors after a cell edit. Most helpers hold a reference to
 * the owning window and read or write its members directly. CorridorComparer sorts non-arterial
 * corridors before arterial ones and keeps list order among equals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using VHelper;

#nullable disable
namespace Views;

public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Saves the active count and progress, then raises a property change only when the count
    /// crosses zero (0→3 raises, 3→5 does not). A null status keeps the current text. While the
    /// count is positive, the method yields at background priority so the dispatcher can render the
    /// update before the caller continues. At zero it finishes without yielding.
    /// </summary>
    private async Task ProcessAllAsync(int progressValue, int activeCount, string status)
    {
        // This has to be read before columnCount is overwritten, or the crossing of zero is never
        // detected.
        bool wasActive = this.columnCount > 0;
        this.columnCount = activeCount;
        this.processAllProgress = progressValue;
        if (wasActive != activeCount > 0)
            this.NotifyPropertyChanged(RuntimeGuard.Lookup(1924442455));
        this.UpdateProcessAllProgress(progressValue);
        if (status != null)
            this.WindowStatus = status;
        if (activeCount > 0)
            await Dispatcher.Yield(DispatcherPriority.Background);
    }

    private async void OnCompareAllCorridorsClick(object sender, RoutedEventArgs e)
    {
        // The flag is set before the run so that the analysis sees it. Rows are refreshed only
        // when the run returns true.
        this.CompareAllCorridors = true;
        if (await this.RunAnalysisAsync())
            this.RefreshNetworkRows();
    }

    private sealed class RuleRowBuilder
    {
        public Dictionary<string, NetworkElement> ZoneLookup;
        public CorridorAnalysisWindow Owner;

        /// <summary>
        /// Builds the text from the origin, a separator, the destination, a separator, the mode
        /// text and an optional flag. Null zone keys are looked up as empty strings because
        /// Dictionary throws on a null key, and an unknown zone gets fixed fallback text. The
        /// default mode shows one label, while other modes show a label plus FixedValue in the
        /// current culture. The flag is added only when both zones are found and at least one of
        /// them is disabled.
        /// </summary>
        internal ODPairSummary BuildPairSummary(CorridorODPairRule rule)
        {
            NetworkElement origin, destination;
            ODPairSummary summary = new ODPairSummary();
            summary.SetRule(rule);
            summary.Summary = (this.ZoneLookup.TryGetValue(rule.OriginZoneKey ?? string.Empty, out origin) ? origin.ZoneId.ToString() : RuntimeGuard.Lookup(1924442594))
                + RuntimeGuard.Lookup(1924552924)
                + (this.ZoneLookup.TryGetValue(rule.DestinationZoneKey ?? string.Empty, out destination) ? destination.ZoneId.ToString() : RuntimeGuard.Lookup(1924442585))
                + RuntimeGuard.Lookup(1924540292)
                + (rule.Mode == default(CorridorODPairRuleMode) ? RuntimeGuard.Lookup(1924442406) : RuntimeGuard.Lookup(1924442419) + rule.FixedValue.ToString(RuntimeGuard.Lookup(1924557093), CultureInfo.CurrentCulture))
                + (origin != null && destination != null && (!origin.IsEnabled || !destination.IsEnabled) ? RuntimeGuard.Lookup(1924442384) : string.Empty);
            return summary;
        }

        internal bool MatchesPair(ODPairSummary summary)
        {
            // Both comparisons are ordinal string equality, so null matches only null.
            return summary.GetRule().OriginZoneKey == this.Owner.fileNameFilter && summary.GetRule().DestinationZoneKey == this.Owner.destinationZoneKey;
        }
    }

    private sealed class CorridorClosure
    {
        public CorridorAnalysisWindow Owner;
        public FreewayCorridorDefinition Corridor;
        public int StartIndex;
        public int EndIndex;
    }

    private sealed class LinkAccumulator
    {
        public CorridorOdGroup Group;

        internal bool MatchesLink(LinkRecord3 link)
        {
            // A link matches when its LinkId equals the group's CorridorId.
            return link.LinkId == this.Group.CorridorId;
        }
    }

    private sealed class ConnectionLinkContext
    {
        public VISSIMNetwork network;

        internal bool HasLink(long linkId)
        {
            return this.network.LinkConnectorsDict.ContainsKey(linkId);
        }
    }

    private sealed class DemandInputContext
    {
        public CorridorAnalysisWindow Owner;
        public CommandEntry Source;

        internal void SetStatus(string status)
        {
            this.Owner.ODMEResultMatrixStatus = status;
        }

        internal bool EnsureMatrixLoaded()
        {
            // Short-circuits so the error is shown only when no matrix is loaded. In that case the
            // result of ShowOdError decides whether the caller goes on.
            return this.Owner.odMatrix != null || this.Owner.ShowOdError(this.Source, RuntimeGuard.Lookup(1924442356), true);
        }

        internal Tuple<IList<string>, double[,]> GetMatrixData()
        {
            // Needs odMatrix to be set, so call EnsureMatrixLoaded first. The names and values
            // both come from the same matrix at the time of the call.
            return Tuple.Create<IList<string>, double[,]>(this.Owner.odMatrix.GetZoneNames(), this.Owner.odMatrix.GetValues());
        }
    }

    private sealed class ProgressReportClosure
    {
        public int Start;
        public int End;
        public ParallelCalcState Operation;

        internal void ReportScaled(int percent)
        {
            // Maps 0–100 into [Start, End], multiplying before dividing to keep integer precision.
            // With Start 20, End 60 and 50%, the value is 20 + 40*50/100 = 40.
            int value = this.Start + (this.End - this.Start) * percent / 100;
            this.Operation.progress.Report(value);
        }
    }

    private sealed partial class CellEditContext
    {
        public CorridorAnalysisWindow Owner;
        public FreewayPathDefinition Path;

        /// <summary>
        /// On a non-arterial corridor, clears the parent connectors and revalidates. A
        /// general-purpose path revalidates every corridor path that passes FilterPath, while any
        /// other type revalidates only this path. An arterial corridor skips both steps but still
        /// updates the selection and the views.
        /// </summary>
        internal void RemoveCorridorPaths()
        { RemoveCorridorPathsAside(); }

        internal void RemovePath()
        {
            if (this.Path != null)
            {
                this.Path.ParentEntryConnectorID = null;
                this.Path.ParentExitConnectorID = null;
            }
            this.Owner.ValidatePath(this.Path);
            this.Owner.ValidatePathForCorridor(this.Path);
            this.Owner.RefreshViews(true, false, true);
        }

        /// <summary>
        /// Same as RemovePath, but it rebuilds the parent-path options after the parents are
        /// cleared and revalidated.
        /// </summary>
        internal void RemovePathAndReset()
        {
            if (this.Path != null)
            {
                this.Path.ParentEntryConnectorID = null;
                this.Path.ParentExitConnectorID = null;
            }
            this.Owner.ValidatePath(this.Path);
            this.Owner.ValidatePathForCorridor(this.Path);
            this.Owner.RebuildParentPathOptions();
            this.Owner.RefreshViews(true, false, true);
        }
    }

    private sealed class ProgressScaleClosure
    {
        public IProgress<int> Progress;
        public int Split;

        /// <summary>
        /// Maps 0–100 into [0, Split]; for example, with Split 40, 50% gives 20.
        /// </summary>
        internal void ReportBelowSplit(int percent)
        {
            this.Progress.Report(percent * this.Split / 100);
        }

        internal void ReportAboveSplit(int percent)
        {
            // Maps 0–100 into [Split, 100]; for example, with Split 40, 50% gives 40 + 50*60/100 =
            // 70.
            this.Progress.Report(this.Split + percent * (100 - this.Split) / 100);
        }
    }

    private sealed partial class TurnMovementContext
    {
        public ArterialTurnMovementRow Row;

        internal bool MatchesMovement(ArterialTurnMovementCode code)
        { bool __result = default; MatchesMovementAside(code, ref __result); return __result; }
    }

    private sealed class TimeFormatClosure
    {
        public int? StartMinutes;

        internal string FormatTime(int seconds)
        {
            // StartMinutes must have a value. Integer division drops partial minutes, so a start
            // of 480 with 125 seconds gives 482.
            return ClockTimeHelper.FormatMinutesAsClock(this.StartMinutes.Value + seconds / 60);
        }
    }

    private sealed class StartTimeClosure
    {
        public int StartTime;

        internal bool MatchesStartTime(CorridorTypedZoneTarget target)
        {
            // A null target never matches.
            return target != null && target.StartTime == this.StartTime;
        }
    }

    private sealed class CorridorComparer : IComparer
    {
        private readonly IList<FreewayCorridorDefinition> corridors;

        internal CorridorComparer(IList<FreewayCorridorDefinition> corridors)
        {
            this.corridors = corridors;
        }

        /// <summary>
        /// Arterials rank 1 and others rank 0, and ties fall back to position in the list. Objects
        /// that are not corridors become null, rank 0, and get IndexOf -1, so they sort first.
        /// </summary>
        public int Compare(object x, object y)
        {
            FreewayCorridorDefinition first = x as FreewayCorridorDefinition;
            FreewayCorridorDefinition second = y as FreewayCorridorDefinition;
            int result = GetArterialRank(first).CompareTo(GetArterialRank(second));
            return result != 0 ? result : this.corridors.IndexOf(first).CompareTo(this.corridors.IndexOf(second));
        }

        private static int GetArterialRank(FreewayCorridorDefinition corridor)
        {
            return corridor?.CorridorType == CorridorType.Arterial ? 1 : 0;
        }
    }

    private delegate ImportStatus ActionDelegate(out string message);
}
