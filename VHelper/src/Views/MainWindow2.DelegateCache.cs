/*
 * The main window's lambda cache: one shared instance whose methods are the window's stateless
 * lambdas (filters, keys and conversions of recent files, ids, routes and reports), and the static
 * fields in which the callers keep a delegate once it is made. Each member is named as its callers
 * name it; overloads share a name where the callers do and differ by their argument types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using VHelper;

namespace Views
{
    public sealed partial class MainWindow2
    {
        private sealed partial class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();

            // Cached delegates, each set by its caller on first use.
            public static Func<TravelTimeMeasurement, double> StartLinkPosSelector;
            public static Func<LinkModel, IEnumerable<Point>> GetPoints;
            public static Func<LinkModel, long> GetLongId;

            /// <summary>
            /// The open command's file choice: a network (.inpx) file, as the network loader reads
            /// it, or null when the dialog is cancelled.
            /// </summary>
            internal string PickNetworkFile()
            {
                return FileDialogs.PickFile("打开仿真网", "VISSIM 仿真网 (*.inpx)|*.inpx");
            }

            /// <summary>
            /// A token of the selected path sequence as a number; a token that is not one gives
            /// null, which the next filter drops.
            /// </summary>
            internal long? ReturnArgument(string token)
            {
                return IdParser.TryParseId(token, out long id) ? id : null;
            }

            internal bool ReturnArgument(long? value)
            {
                return value.HasValue;
            }

            internal long ToId(long? value)
            {
                return value.Value;
            }

            /// <summary>
            /// The measurement's number (INumberedItem), the value the travel-time ids are copied as.
            /// </summary>
            internal long GetNumber(TravelTimeMeasurement measurement)
            {
                return ((INumberedItem)measurement).Number;
            }

            /// <summary>
            /// Measurements sharing a start link are ordered by where they start on it.
            /// </summary>
            internal double GetStartLinkPos(TravelTimeMeasurement measurement)
            {
                return measurement.StartLinkPos;
            }

            /// <summary>
            /// The pinned group of the recent files: IsLocked is true for the entries of the
            /// pinned list (RecentFilesStore.GetRecentEntries).
            /// </summary>
            internal bool ReturnArgument(SourceFile entry)
            {
                return entry.IsLocked();
            }

            /// <summary>
            /// The recent, not pinned, group of the recent files.
            /// </summary>
            internal bool IsAnySelected(SourceFile entry)
            {
                return !entry.IsLocked();
            }

            /// <summary>
            /// Whether an entry is one the clear command removes: clearing empties the not pinned
            /// list only (RecentFilesStore.ClearCaches).
            /// </summary>
            internal bool IsClearable(SourceFile entry)
            {
                return !entry.IsLocked();
            }

            /// <summary>
            /// Counts the entries the clear command removes, for its confirmation.
            /// </summary>
            internal bool ToIdentifier(SourceFile entry)
            {
                return !entry.IsLocked();
            }

            /// <summary>
            /// The jump list's first group: the pinned entries.
            /// </summary>
            internal bool IsBmzLoaded(SourceFile entry)
            {
                return entry.IsLocked();
            }

            /// <summary>
            /// The jump list's second group: the recent entries that are not pinned.
            /// </summary>
            internal bool IsBmzReady(SourceFile entry)
            {
                return !entry.IsLocked();
            }

            internal bool HasIdentifier(VehicleInput2 input)
            {
                return input.ID != 0L;
            }

            internal long ToIdentifier(VehicleInput2 input)
            {
                return input.ID;
            }

            /// <summary>
            /// The routing decision a candidate route belongs to: its routing type and decision
            /// number, so that counting the distinct keys counts the decisions.
            /// </summary>
            internal ValuePair<ZoneType, long> ReturnArgument(RouteChoice2 candidate)
            {
                return new ValuePair<ZoneType, long>(candidate.Route.RoutingType, candidate.Route.RouteDecisionID);
            }

            /// <summary>
            /// The network object a drawn visual stands for: the renderers keep it in the visual's
            /// Tag (NetworkVisual, NetworkDrawer).
            /// </summary>
            internal object ReturnArgument(DrawingVisual visual)
            {
                return visual.GetValue(FrameworkElement.TagProperty);
            }

            internal IEnumerable<Point> ReturnArgument(LinkModel link)
            {
                return link.GetPolyline();
            }

            internal long GetLinkId(LinkModel link)
            {
                return link.ID;
            }

            internal long SelectId(SimulationRecord record)
            {
                return record.ID;
            }

            internal long ParseId(string text)
            {
                return IdParser.ParseId(text);
            }

            /// <summary>
            /// A failed job: its report holds the exception that stopped it.
            /// </summary>
            internal bool ReturnArgument(ErrorReport report)
            {
                return report.GetError() != null;
            }

            /// <summary>
            /// One line of the failure list: the file name and the error's message.
            /// </summary>
            internal string DescribeFailure(ErrorReport report)
            {
                return Path.GetFileName(report.GetPath()) + "：" + report.GetError().Message;
            }

            /// <summary>
            /// The report's own summary of warnings or a fatal end; null when it has none, and for
            /// failed reports, which the failure list already names.
            /// </summary>
            internal string IsAnySelected(ErrorReport report)
            {
                return report.BuildSummary();
            }

            internal bool IsAnySelected(string summary)
            {
                return !string.IsNullOrEmpty(summary);
            }

            /// <summary>
            /// The layers that carry a map target (only the catalog's link-kind layers set one); each
            /// gets an id setter for that target in the action table.
            /// </summary>
            internal bool ReturnArgument(ImportRequest layer)
            {
                return layer.Target != SignalTargetKind.None;
            }

            /// <summary>
            /// A layer's object kind, for the kinds the main window hands the browser.
            /// </summary>
            internal NetworkObjectKind GetKind(ImportRequest layer)
            {
                return layer.Origin;
            }

            /// <summary>
            /// One row of the start screen's recent files: name, folder, full path (the link's
            /// target), last change as text (empty when unknown) and the entry's flag.
            /// </summary>
            internal FileInfoRecord<string, string, string, string, bool> ToRecentFileRow(SourceFile entry)
            {
                DateTime? modified = entry.GetModified();
                return new FileInfoRecord<string, string, string, string, bool>(entry.FileName, entry.Folder, entry.Path, modified.HasValue ? modified.Value.ToString("g") : string.Empty, entry.IsLocked());
            }

            /// <summary>
            /// A command-line argument names a file to open when that file exists.
            /// </summary>
            internal bool IsStringKnown(string argument)
            {
                return !string.IsNullOrWhiteSpace(argument) && File.Exists(argument);
            }

            /// <summary>
            /// A dropped file's kind key: its extension in lower case, so that files of one kind
            /// give one key.
            /// </summary>
            internal string GetExtensionKey(string path)
            {
                return (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();
            }

            /// <summary>
            /// Whether a drop key is one of the two kinds the drop accepts (network and
            /// evaluation files), as ClassifyDrop compares them.
            /// </summary>
            internal bool IsAcceptedDropKey(string key)
            {
                return Equals(key, LocalizedStrings.GetString(1924543710)) || Equals(key, LocalizedStrings.GetString(1924403501));
            }
        }
    }
}
