/*
 * Parts of the evaluation view moved aside unchanged, out of the build (EvaluationView.xaml.cs
 * calls them through partial-method stand-ins):
 * - the queue counter and signal timing sections: their tables and loaders are the network's
 *   simulation-run rows (DataRows) and network performance rows (ResultRows, result stage 6), but
 *   which section reads which is not settled, and the run rows have no loader;
 * - the file imports of five sections: the import readers (LinkEvalIterators.LoadEvaluation,
 *   SaveNetwork with a start time, ImportQueueDetails, and the lost bodies of the lambda-cache
 *   importers ImportVolumes and ImportRunSummaries) stand nowhere under any name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class EvaluationView
    {
        partial void AddQueueCounterSection(List<ViewSection> list)
        {
            // This section has no ActionDescriptor, so it can only be loaded from the output
            // directory. Its filter state has no columns, so only the primary option list and the
            // free-text search apply.
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.queue_counter,
                Title = LocalizedStrings.GetString(1924484647),
                IconKey = LocalizedStrings.GetString(1924484626),
                Grid = this.QueueCounterGrid,
                Elements = new FrameworkElement[] { this.QueueCounterGrid },
                GridState = CreateGridState(true, null, null, null, null, null, null),
                Status = new SectionStatus(),
                PendingMessage = LocalizedStrings.GetString(1924484723),
                TableSelector = DelegateCache.ResultSelectorFive ?? (DelegateCache.ResultSelectorFive = new Func<NetworkData, NetworkTable>(DelegateCache.Instance.SelectQueueCounters)),
                Evaluator = new Func<VISSIMNetwork, string, ErrorResult>(LinkEvalIterators.LoadQueueCounters)
            });
        }

        partial void AddSignalTimingSection(List<ViewSection> list)
        {
            // Loaded only from the output directory; this section has no import button.
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.signal_timing,
                Title = LocalizedStrings.GetString(1924485254),
                IconKey = LocalizedStrings.GetString(1924485352),
                Grid = this.SignalTimingGrid,
                Elements = new FrameworkElement[] { this.SignalTimingGrid },
                GridState = CreateGridState(true, LocalizedStrings.GetString(1924409000), LocalizedStrings.GetString(1924408984), null, null, null, null),
                Status = new SectionStatus(),
                PendingMessage = LocalizedStrings.GetString(1924485336),
                TableSelector = DelegateCache.ResultSelectorSeven ?? (DelegateCache.ResultSelectorSeven = new Func<NetworkData, NetworkTable>(DelegateCache.Instance.SelectSignalTiming)),
                Evaluator = new Func<VISSIMNetwork, string, ErrorResult>(LinkEvalIterators.LoadSignalTiming)
            });
        }

        partial void ImportLinkEvaluationFile(VISSIMNetwork targetNetwork, string path, string note, ref ErrorResult result)
        {
            result = LinkEvalIterators.LoadEvaluation(targetNetwork, path, this.projectFile);
        }

        partial void ImportLaneSampleFile(VISSIMNetwork targetNetwork, string path, string note, ref ErrorResult result)
        {
            result = LinkEvalIterators.SaveNetwork(targetNetwork, path, this.projectFile?.LinkEvalStartTime ?? 0, (IAnalysisCommand)null);
        }

        partial void ImportQueueDetailFile(VISSIMNetwork targetNetwork, string path, string note, ref ErrorResult result)
        {
            result = LinkEvalIterators.ImportQueueDetails(targetNetwork, path, note);
        }
    }
}
