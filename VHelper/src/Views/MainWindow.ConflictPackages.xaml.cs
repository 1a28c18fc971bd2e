/*
 * Loads a project's conflict-area packages in the background and attaches them to the network only
 * if the same network and file are still open when the work finishes. Refresh and import both
 * follow that pattern: capture the network and path, await a background step, re-check with
 * IsCurrentNetwork, and only then touch shared state. That shared state includes
 * VHelperFile.ConflictCrossingOsmFile, which is consumed and cleared once packages exist. The many
 * nested classes hold captured state for callbacks: selectors that turn a chosen object into an
 * ID, factories that build editor windows with label callbacks, and jobs that run diagnostics,
 * batch runs and capacity computation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using VHelper;
using VHelper.Properties;

namespace Views
{
    public sealed partial class MainWindow2 : Window, IMainView, AnalysisContext, IFreewayCommands, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        private async Task LoadNetworkAsync(VISSIMNetwork network, string filePath)
        {
            // Reset before anything else, so a blank path or a discarded stale load leaves an
            // empty package list and no interface rather than data from a previous project.
            network.StoredPackages = new List<CompressedPackage>();
            network.TargetInterface = null;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }
            // Read on the calling thread before Task.Run, so the background work uses the setting
            // as it was at call time.
            string conflictFile = VHelperFile.ConflictCrossingOsmFile;
            var tuple = await Task.Run(() =>
            {
                // The configured conflict file is used only when the project store holds no
                // packages yet; otherwise the stored packages win.
                List<CompressedPackage> list = NetworkDatabase.LoadProjectRecords(filePath);
                if (list.Count == 0 && !string.IsNullOrWhiteSpace(conflictFile))
                {
                    // A relative name is resolved against the project's folder, e.g. file
                    // "areas\c.x" with project path "D:\p\model" gives "D:\p\areas\c.x"; rooted
                    // paths are used as is.
                    string text = Path.IsPathRooted(conflictFile) ? conflictFile : Path.Combine(Path.GetDirectoryName(filePath), conflictFile);
                    // Only files with this one extension, compared case-insensitively, are passed
                    // through AppInfo.PrepareFile before being wrapped.
                    if (Path.GetExtension(text).Equals(RuntimeGuard.Lookup(1924487081), StringComparison.OrdinalIgnoreCase))
                    {
                        PrepareFileAside(text);
                    }
                    CompressedPackage package = CompressedPackage.FromFile(text, RuntimeGuard.Lookup(1924487058), Path.GetFileName(text), string.Empty);
                    // The new package is loaded on its own with the true flag, then saved to the
                    // store, so the next load finds it through LoadProjectRecords and skips this branch.
                    OsmFileSource.LoadFromSources(network, new CompressedPackage[1] { package }, true);
                    NetworkDatabase.SaveProjectRecord(filePath, package);
                    list.Add(package);
                }
                // All packages, including any just imported, are loaded together with the false
                // flag, and the result is paired with the list for the UI thread.
                OsmFileSource source = OsmFileSource.LoadFromSources(network, list, false);
                return Tuple.Create(list, source);
            });
            // The await may have let another project open, so results for a network or path that
            // is no longer current are dropped.
            if (IsCurrentNetwork(network, filePath))
            {
                network.StoredPackages = tuple.Item1;
                network.TargetInterface = tuple.Item2;
                // Any packages plus a configured file means the setting is consumed. Clearing it
                // stops a repeat import, resetting SourceInterface and marking the network changed
                // gets the new state saved. This also happens when the packages came from the
                // store.
                if (tuple.Item1.Count > 0 && !string.IsNullOrEmpty(conflictFile))
                {
                    VHelperFile.ConflictCrossingOsmFile = string.Empty;
                    network.SourceInterface = null;
                    MarkNetworkChanged();
                }
            }
        }

        private async Task<bool> ImportAndReplaceAsync(VISSIMNetwork network, string filePath, string currentFilePath)
        {
            // The context carries the network, paths and imported package into the background
            // lambdas.
            ImportContext context = new ImportContext();
            context.FilePath = filePath;
            context.Network = network;
            context.TargetPath = currentFilePath;
            // Returns false as soon as the project changes after any background step; true only
            // when import, write, reload and validation all ran for the same network and path.
            context.Package = await Task.Run(() => context.ImportFile());
            if (!IsCurrentNetwork(context.Network, context.TargetPath))
            {
                return false;
            }
            await Task.Run(() => context.WriteModel());
            if (!IsCurrentNetwork(context.Network, context.TargetPath))
            {
                return false;
            }
            // Clearing the configured conflict file before reloading keeps LoadNetworkAsync from
            // falling back to it, so the reload uses only the stored packages.
            VHelperFile.ConflictCrossingOsmFile = string.Empty;
            context.Network.SourceInterface = null;
            MarkNetworkChanged();
            // LoadNetworkAsync applies nothing when the project changed but returns no result,
            // hence the check repeated after it.
            await LoadNetworkAsync(context.Network, context.TargetPath);
            if (!IsCurrentNetwork(context.Network, context.TargetPath))
            {
                return false;
            }
            ValidateConflictAreas();
            return true;
        }

        private async Task RefreshProjectAsync(bool recalculate)
        {
            // Skipped while another progress operation runs or no project is open, so two
            // refreshes never overlap.
            if (HasActiveProgress() || !HasOpenProject)
            {
                return;
            }
            // Captured once; every later IsCurrentNetwork check compares against these two values.
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            string filePath = CurrentFilePath;
            BeginProgress();
            resultsPanel.SetBusy(true);
            try
            {
                await LoadNetworkAsync(network, filePath);
                if (!IsCurrentNetwork(network, filePath))
                {
                    return;
                }
                // Validation runs on the freshly attached packages before the network is reloaded.
                ValidateConflictAreas();
                await ReloadNetworkAsync(network, filePath, recalculate);
            }
            catch (Exception ex)
            {
                // Errors from a project that has since been replaced are swallowed without
                // validation or a report.
                if (IsCurrentNetwork(network, filePath))
                {
                    ValidateConflictAreas();
                    ReportNetworkLoadFailure(network, ex);
                }
            }
            finally
            {
                // Also runs on the early return after a project change, so progress and the busy
                // state are always cleared and the issue summary refreshed.
                EndProgress();
                resultsPanel.SetBusy(false);
                UpdateIssueSummary();
            }
        }

        private sealed class IndexedWindowContext
        {
            public MainWindow2 Window;
            public int Index;

            /// <summary>
            /// A baseline item's click: the item's number becomes the behaviour-change baseline.
            /// </summary>
            internal void HandleClick(object sender, RoutedEventArgs e)
            {
                Window.SetBehaviorBaseline(Index);
            }
        }

        /// <summary>
        /// ObjectSelector supplies the chosen object; each typed getter casts it and yields null
        /// when the object is null or of another type, e.g. a selected VehicleRoute gives its ID
        /// from GetRouteId but null from GetTravelTimeId.
        /// </summary>
        private sealed class ActionTableBuilder
        {
            public Func<MainWindow2, object> ObjectSelector;
            public Func<MainWindow2, long?> IdSelector;

            internal long? GetTravelTimeId(MainWindow2 window)
            {
                return (ObjectSelector(window) as TravelTimeMeasurement)?.ID;
            }

            internal long? GetRouteId(MainWindow2 window)
            {
                return (ObjectSelector(window) as VehicleRoute)?.ID;
            }

            internal long? GetPriorityRuleId(MainWindow2 window)
            {
                return (ObjectSelector(window) as VISSIMPriorityRule)?.ID;
            }

            internal long? GetZoneId(MainWindow2 window)
            {
                return (ObjectSelector(window) as ElevatedObstacle)?.ID;
            }

            internal long? GetDetectorId(MainWindow2 window)
            {
                return (ObjectSelector(window) as MapElement)?.ID;
            }

            internal long? GetNodeId(MainWindow2 window)
            {
                return (ObjectSelector(window) as Intersection)?.ID;
            }

            internal long? GetIdOrNull(MainWindow2 window)
            {
                // Item number 0 is treated as having no number, so 0 maps to null while e.g. 17
                // stays 17.
                long number = NetworkBrowserControl.GetItemNumber(ObjectSelector(window));
                if (number == 0L)
                {
                    return null;
                }
                return number;
            }
        }

        private sealed class DiagnosticsRunner
        {
            public VISSIMNetwork Network;
            public int StartTime;
            public MainWindow2 Owner;

            /// <summary>
            /// Both calls cover the same one-hour window, e.g. StartTime 3600 gives 3600 to 7200;
            /// the speed display is updated before issues are computed. The report callback is not
            /// used here.
            /// </summary>
            internal VISSIMDiagnosticIssues CollectIssues(Action<string> report)
            {
                Network.UpdateSpeedDisplay(StartTime, StartTime + 3600, true);
                return Network.ComputeSpeedIssues(StartTime, StartTime + 3600, null);
            }

            internal async Task ApplyIssuesAsync(VISSIMDiagnosticIssues issues, Action<string> report)
            {
                Network.ReplaceErrorMessages(issues);
                report(RuntimeGuard.Lookup(1924486714));
                // Yielding at background priority lets the UI process the status message before
                // the link colour mode changes and the view is redrawn.
                await Dispatcher.Yield(DispatcherPriority.Background);
                Settings.Default.LinkColorMode = RuntimeGuard.Lookup(1924535357);
                Owner.RefreshNetworkView();
            }
        }

        private sealed class StopSignLabelClosure
        {
            public NetworkEditor Source;
            public StopSignFactory Factory;

            internal string GetLabel(NetworkEditor.TimeIntervalData data)
            {
                // Without a stop sign the label is resolved with ID 0.
                return Source.Resolve(data, Factory.StopSign?.ID ?? 0L);
            }
        }

        private sealed class NodeLabelClosure
        {
            public NetworkEditor Source;
            public PolygonFactory Owner;

            internal string GetLabel(NetworkEditor.SignalData data)
            {
                // A missing layer resolves the label with ID 0.
                return Source.Resolve(data, Owner.Layer?.ID ?? 0L);
            }
        }

        private sealed class BatchRunJob
        {
            public MainWindow2 Owner;
            public RunSettings[] Files;

            internal bool MatchesCurrentFile(RunSettings settings)
            {
                // Compares the run's file with the open file through IsSamePath rather than plain
                // string equality.
                return NetworkSession.IsSamePath(settings.VISSIMFile, Owner.CurrentFilePath);
            }

            internal List<ErrorReport> CreateVissimConnections(Action<string> report)
            {
                // Every file in Files is run, each with a COM instance from VissimComFactory, and
                // their error reports are returned together.
                return SimulationRunner.RunAll(Files, new Func<string, VISSIMCOM.IVISSIMCOM>(VissimComFactory.CreateVissimCom), report);
            }
        }

        private sealed partial class ConnectorBuilderClosure
        {
            public NetworkEditor.ConnectorData Source;
            public LaneSpeedRecord Network;

        }

        private sealed class LinkContext
        {
            public NetworkEditor.VehicleAttributeData Source;
            public VISSIMVehicleAttributeDecision Decision;

            internal VehicleDecisionEditor Create(NetworkEditor editor, VISSIMNetwork network)
            {
                // The label closure links back to this context and the editor; the window gets the
                // attribute data and the link label callback.
                LinkLabelClosure labels = new LinkLabelClosure();
                labels.Context = this;
                labels.Editor = editor;
                return new VehicleDecisionEditor(network, Source, labels.GetLinkLabel);
            }
        }

        private sealed class StringProvider
        {
            public string Text;

            internal string GetText()
            {
                return Text;
            }
        }

        private sealed class DiagnosticsQuery
        {
            public int StartTime;
            public NetworkHolder Owner;

            internal VISSIMDiagnosticIssues CollectIssues()
            {
                // Same one-hour window as DiagnosticsRunner, but without updating the speed
                // display first.
                return Owner.Network.ComputeSpeedIssues(StartTime, StartTime + 3600, null);
            }
        }

        private sealed class ChartCallbacks
        {
            public NetworkEditor.RoadSegmentData Segment;
            public Action<IList<float>> Apply;
            public EventHandler<IList<float>> Handler;
        }

        private sealed class ApplyNetworkObjectsClosure
        {
            public MainWindow2 Owner;
            public ImportRequest Request;

            internal void Apply()
            {
                // Order matters: switch to the default tab, scope the browser to network objects
                // and collapse it before selecting the target derived from the request's origin.
                Owner.SelectPanelTab(default(DataLoadMode));
                Owner.NetworkBrowser.ActiveScope = ScopeKind.NetworkObjects;
                Owner.NetworkBrowser.SetExpanded(false);
                Owner.NetworkBrowser.SelectTargetByMode(Request.Origin);
            }
        }

        private sealed partial class PhaseLabelFactory
        {
            public NetworkEditor.DetectorData Source;
            public Detector Detector;
        }

        private sealed class TravelTimeContext
        {
            public NetworkEditor Editor;
            public TravelTimeViewClosure View;

            internal string GetLabel(NetworkEditor.TravelTimeData data)
            {
                return Editor.Resolve(data, View.Measurement?.ID ?? 0L);
            }

            internal double GetValue(NetworkEditor.TravelTimeData data)
            {
                double value;
                string text;
                // Returns NaN when FindRoute finds no path, otherwise the path's length (the out
                // value); the out message is discarded.
                return Editor.FindRoute(data, out value, out text) == null ? double.NaN : value;
            }
        }

        private sealed class ConversionJob
        {
            public string SourcePath;
            public string TargetPath;
            public int[] Ids;
            public RenderSettings Settings;
            public VISSIMNetwork Network;
            public MainWindow2 Owner;

            internal Dictionary<int, int> ComputeCapacities(Action<string> report)
            {
                // Runs the scenario in a temporary folder for the given IDs and returns capacities
                // keyed by driving behaviour number.
                return VissimNetworkTools.RunScenarioInTempFolder(SourcePath, TargetPath, Ids, Settings, new MessageService(null), report);
            }

            internal Task ApplyCapacities(Dictionary<int, int> capacities, Action<string> report)
            {
                report(RuntimeGuard.Lookup(1924487118));
                int count = 0;
                // Keys with no matching driving behaviour are skipped and not counted, e.g. {3:
                // 1800, 99: 1500} with only behaviour 3 present sets one capacity and shows a
                // count of 1.
                foreach (KeyValuePair<int, int> capacity in capacities)
                {
                    if (Network.DrivingBehaviorTypes.TryGetValue(capacity.Key, out VISSIMDrivingBehavior behavior))
                    {
                        behavior.Capacity = capacity.Value;
                        count++;
                    }
                }
                Owner.ShowStatusCount(count, false);
                // The network is marked changed even when the count is 0; the work is synchronous,
                // so a completed task is returned.
                Owner.MarkNetworkChanged();
                return Task.CompletedTask;
            }
        }

        private sealed class NodeContext
        {
            public NetworkEditor.PriorityRuleData Source;
            public VISSIMPriorityRule Rule;

            internal RoadSectionDialog Create(NetworkEditor editor, VISSIMNetwork network)
            {
                NodeLabelClosure2 labels = new NodeLabelClosure2();
                labels.Context = this;
                labels.Editor = editor;
                // A missing rule passes a conflict-marker count of 0.
                return new RoadSectionDialog(network, Source, labels.GetNodeLabel, Rule?.ConflictMarkers.Count ?? 0);
            }
        }

        private sealed partial class DetectorFactory
        {
            public NetworkEditor.SignalHeadData Source;
            public LaneInfo Detector;

        }

        private sealed class StartLinkFilter
        {
            public long LinkId;

            internal bool Matches(TravelTimeMeasurement measurement)
            {
                // Keeps only measurements whose start link equals LinkId.
                return measurement.StartLinkID == LinkId;
            }
        }

        private sealed class CorridorContext
        {
            public MainWindow2 Owner;
            public int Index;

            internal bool Matches(FreewayCorridorDefinition corridor)
            {
                CorridorFilterClosure filter = new CorridorFilterClosure();
                filter.Context = this;
                filter.Corridor = corridor;
                // False when no corridor ODME results exist; otherwise true if any result matches
                // this corridor through the filter closure.
                return Owner.VHelperFile.CorridorODMEResults != null && Owner.VHelperFile.CorridorODMEResults.Any(filter.MatchesCorridor);
            }
        }

        private sealed class IntegerTextMatcher
        {
            public int LinkTypeId;

            internal bool Matches(string text)
            {
                // Text that does not parse is never a match; int.TryParse with default styles
                // allows surrounding spaces and a sign, so " 12 " matches LinkTypeId 12.
                return int.TryParse(text, out int value) && value == LinkTypeId;
            }
        }

        private sealed class FileContext
        {
            public string Text;

            internal string GetText()
            {
                return Text;
            }
        }

        private sealed class MenuEntry
        {
            public DateTime Time;
            public string Name;
            public MessageSeverity Owner;
            /// <summary>
            /// Holds the time, name, severity and callback for one menu entry.
            /// </summary>
            public Action Callback;
        }

        private sealed class ObjectSetterClosure
        {
            public MainWindow2 Owner;
            public object Value;

            internal void Apply()
            {
                // Defers selecting the captured object in the network browser until the callback
                // runs.
                Owner.NetworkBrowser.SelectItem(Value);
            }
        }

        private sealed class ActionEventForwarder
        {
            public Action Callback;

            internal void OnClick(object sender, RoutedEventArgs e)
            {
                // Adapts a plain Action to a click handler; sender and event data are ignored.
                Callback();
            }
        }

        private sealed partial class LabelClosure
        {
            public NetworkEditor Editor;
            public DetectorFactory Factory;

            internal string GetLabel(NetworkEditor.SignalHeadData data)
            {
                // A missing lane resolves the label with ID 0.
                return Editor.Resolve(data, Factory.Detector?.ID ?? 0);
            }

        }

        private sealed class RxLabelClosure
        {
            public NetworkEditor Source;
            public PhaseLabelFactory Owner;

            internal string GetLabel(NetworkEditor.DetectorData data)
            {
                // Resolves with the detector's ID, or 0 when none, and the true flag.
                return Source.Resolve(data, Owner.Detector?.ID ?? 0L, true);
            }
        }

        private sealed class NodeExistenceFilter
        {
            public VISSIMNetwork Network;

            internal bool ContainsNode(Intersection node)
            {
                // Keeps only nodes whose ID is still a key in the network's node table.
                return Network.Nodes.ContainsKey(node.ID);
            }
        }

        private sealed partial class SignalHeadLabelFactory
        {
            public NetworkEditor.SignalHeadSettings Source;
            public VISSIMSignalHead SignalHead;

            internal DetectorInputPanel Create(NetworkEditor editor, VISSIMNetwork network)
            {
                ZoneLabelClosure labels = new ZoneLabelClosure();
                labels.Context = this;
                labels.Network = editor;
                // The panel receives the zone label callback and the editor's current head
                // settings.
                bool headSettings = false;
                GetHeadSettingsAside(labels.Network, ref headSettings);
                return new DetectorInputPanel(network, Source, labels.GetZoneLabel, headSettings);
            }
        }

        private sealed class StopSignFactory
        {
            public NetworkEditor.TimeIntervalData Source;
            public VISSIMStopSign StopSign;

            internal RecordFormReader Create(NetworkEditor editor, VISSIMNetwork network)
            {
                StopSignLabelClosure labels = new StopSignLabelClosure();
                labels.Factory = this;
                labels.Source = editor;
                // Without a stop sign, dwell-time distributions are reported as unused.
                return new RecordFormReader(network, Source, labels.GetLabel, StopSign?.UsesDwellTimeDistributions ?? false);
            }
        }

        private sealed partial class ContextHolder
        {
            public ActionEntry Accessors;
            public MainWindow2 Owner;
        }
    }
}
