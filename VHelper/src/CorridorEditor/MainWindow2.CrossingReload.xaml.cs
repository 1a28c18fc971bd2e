/*
 * Refreshes the crossing map data of a network and reloads it. The work runs in order: collect
 * conflict tiles, export up to 20 of them as an archive, save that to the project record, reload
 * the network, then recheck conflicts, with a pending status text set along the way. After each
 * await the code confirms the network is still current and stops if it is not. The nested classes
 * hold state for delegates: status display, attribute name matching, volume calculation, XML
 * serialization of the project file, copy pairs, conflict area matching, and speed diagnostics
 * with link recoloring.
 */
namespace CorridorEditor {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using System.Xml.Serialization;
    using VHelper;
    using Path = System.IO.Path;
    using Point = System.Windows.Point;

    public partial class MainWindow2 : Window, INotifyPropertyChanged {
        #region crossing map data
        private async Task ReloadNetworkAsync(VISSIMNetwork network, string osmPath, bool forceRefresh) {
            // Nothing is downloaded unless the caller forces a refresh or the automatic download
            // setting is on.
            bool skipDownload = (!forceRefresh && !VHelperFile.AutomaticallyDownloadCrossingOsm);
            if (skipDownload)
                return;
            // if the offline crossing file has not been set yet
            bool noOsmFile = (string.IsNullOrWhiteSpace(osmPath) || network.RefPointMap == default(Point));
            if (noOsmFile) {
                // set offline file first
                SetPendingOsmPath(StringTable.Lookup(114367169));
                return;
            }
            // forceRefresh is passed on, so the tile collection also knows a refresh was
            // requested.
            var crossingFiles = TileHelper.CollectConflictTiles(network, network.sectionList, forceRefresh);
            bool noCrossings = (crossingFiles.Count == 0);
            if (noCrossings) {
                SetPendingOsmPath(null);
                return;
            }
            SetPendingOsmPath(StringTable.Lookup(114367077));
            // request loading osm for the first 20 markers only
            ShowResultsWindow(true, false);
            // Only the first 20 tiles are exported. With 35 tiles, 15 are left out, and the final
            // message takes its first branch.
            var data = await TileHelper.ExportTileArchiveAsync(crossingFiles.Take(20), null);
            // The flag on the exported data records whether this was a forced refresh.
            data.isFlagged = forceRefresh;
            // if a network other than the given one is loaded, the task is stopped
            bool otherNetwork = !IsCurrentNetwork(network, osmPath);
            if (otherNetwork)
                return;
            // The save runs on a thread-pool thread so the UI thread stays responsive. The network
            // is checked again once it completes.
            await Task.Run(() => NetworkDatabase.SaveProjectRecord(osmPath, data));
            bool otherNetworkAfterSave = !IsCurrentNetwork(network, osmPath);
            if (otherNetworkAfterSave)
                return;
            this.VHelperFile.ConflictCrossingOsmFile = string.Empty;
            network.ConnectorGraph = null;
            await LoadNetworkAsync(network, osmPath);
            bool otherNetworkAfterLoad = !IsCurrentNetwork(network, osmPath);
            if (otherNetworkAfterLoad)
                return;
            ClearAndRecheckConflicts();
            // show result message
            SetPendingOsmPath(crossingFiles.Count > 20 ? StringTable.Lookup(114367263) : StringTable.Lookup(114367474));
        }
        #endregion

        private sealed class OwnerCapture {
            public object Value;
            public MainWindow2 Owner;
        }

        private sealed class StatusCapture {
            public MainWindow2 Owner;
            public string Status;

            internal void ApplyStatus() {
                Owner.ShowStatus(Status);
            }
        }

        private sealed class AttributeNameMatcher {
            public string AttributeName;

            internal bool MatchesShortName(VISSIMUserDefinedAttribute attribute) {
                // Both names are lowered before comparing, so "Speed" matches "SPEED".
                return attribute.ShortName.ToLower() == AttributeName.ToLower();
            }
        }

        private sealed class VolumeCalculation {
            public TimePeriod VolumeData;
            public ProgressReporter Job;

            internal void CalculateVolumes() {
                // A cancelled job throws OperationCanceledException here, before any volume work
                // starts.
                Job.cancellation.ThrowIfCancellationRequested();
                // The user setting chooses between per-segment and whole-network calculation. Both
                // run on the network that is current when the method is called.
                bool bySegment = VHelper.Properties.Settings.Default.CalcVolumeBySegment;
                if (bySegment) {
                    Job.window.networkProvider.CurrentNetwork().CalculateVolumeEachSegment(VolumeData, Job.progress, Job.cancellation);
                } else {
                    Job.window.networkProvider.CurrentNetwork().CalculateVolume(VolumeData, Job.progress, Job.cancellation);
                }
            }
        }

        private sealed class PathHolder {
            public string Text;
        }

        private sealed class FileSerializer {
            public XmlSerializer Serializer;
            public MainWindow2 Owner;

            internal void WriteTo(Stream stream) {
                // The owner's whole project file object is written into the given stream. The
                // caller keeps ownership of the stream.
                Serializer.Serialize(stream, Owner.VHelperFile);
            }
        }

        private sealed class CopyRequest {
            public HashSet<string> ExistingNames;
            public string TargetFolder;

            internal bool IsNewName(string name) {
                return !ExistingNames.Contains(name);
            }

            internal FilePair<string, string> MakePair(string file) {
                // The file keeps its name but moves to the target folder, e.g. C:\a\x.inpx with
                // target D:\out gives D:\out\x.inpx.
                return new FilePair<string, string>(file, Path.Combine(TargetFolder, Path.GetFileName(file)));
            }
        }

        private sealed class AreaMatcher {
            public ConflictArea Area;

            internal bool MatchesArea(ConflictCrossingOverride crossingOverride) {
                return crossingOverride.ConflictAreaID == Area.ID;
            }
        }

        private sealed class DiagnosticRun {
            public VISSIMNetwork Network;
            public int StartTime;
            public MainWindow2 Owner;

            internal VISSIMDiagnosticIssues Diagnose(Action<string> log) {
                // The window spans 3600 units from StartTime, e.g. 7200 covers 7200 to 10800. The
                // display update and the diagnostics use the same range.
                Network.UpdateSpeedDisplay(StartTime, StartTime + 3600, true);
                return Network.BuildSpeedDiagnostics(StartTime, StartTime + 3600);
            }

            internal async Task Diagnose(VISSIMDiagnosticIssues issues, Action<string> log) {
                Network.ReplaceDiagnosticIssues(issues);
                log(StringTable.Lookup(114368826));
                // Yielding at Background priority lets queued UI work, such as showing the logged
                // line, run first. Only then does the color mode change and the links repaint.
                await Dispatcher.Yield(DispatcherPriority.Background);
                // The setting is changed before RefreshLinkColors so the refresh uses the new
                // color mode.
                VHelper.Properties.Settings.Default.LinkColorMode = StringTable.Lookup(114318960);
                Owner.RefreshLinkColors();
            }
        }
    }
}
