/*
 * Moved aside unchanged from TravelTimeBuilder.cs: the route-record builder. It reads its records through
 * ParseHelpers.ReadRecords and turns model points into screen points through
 * MercatorViewport.ConvertModelPointToScreenUnit(IgnoreBound); none of these stands in the project
 * under a certain other name. Out of the build; TravelTimeBuilder.StandIns.cs holds its stand-in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

internal static partial class TravelTimeBuilder
{
    /// <summary>
    /// Sorts each imported record by its MatchKind. Only the default case tries to build a
    /// measurement, and it does so only when both endpoints fall on a link or connector.
    /// </summary>
    internal static List<TravelTimeMeasurement> CollectRouteMeasurements(VISSIMNetwork network, string nameFilter, string recordsText, long nextId, ValidationReport2 report)
    {
        var listTravelTimeMeasurement = new List<TravelTimeMeasurement>();
        foreach (var path in ParseHelpers.ReadRecords(recordsText))
        {
            switch (path.source)
            {
                // A record whose endpoints lie on two different links or lanes is counted as a
                // duplicate and logged as an issue. No measurement is built for it.
                case MatchKind.CrossLink:
                    report.SetDuplicateCount(report.GetDuplicateCount() + 1);
                    report.GetNotes().Add("起讫点分别在路段1、路段2上 编号:" + path.Code);
                    AppUtilities.AddIssueRecord(network, "TravelTime", path.Code, "cross_link2", default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
                    break;
                case MatchKind.CrossLane:
                    report.SetDuplicateCount(report.GetDuplicateCount() + 1);
                    report.GetNotes().Add("起讫点分别在车道1、车道2上：" + path.Code);
                    AppUtilities.AddIssueRecord(network, "TravelTime", path.Code, "cross_lane2", default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
                    break;
                // An endpoint on a connector is counted as both an error and an invalid record. It
                // is only noted.
                case MatchKind.OnConnector:
                    report.SetErrorCount(report.GetErrorCount() + 1);
                    report.SetInvalidCount(report.GetInvalidCount() + 1);
                    report.GetNotes().Add(string.Format("起点或讫点在车道连接器上: 起点:{0}, 讫点:{1}", path.Identifier, path.Code));
                    break;
                default:
                    report.SetErrorCount(report.GetErrorCount() + 1);
                    //获得起讫点、起讫LinkConnector。
                    var ptStart = network.Frame.ConvertModelPointToScreenUnit(path.Left, path.Top);
                    var ptEnd = network.Frame.ConvertModelPointToScreenUnit(path.Right, path.Bottom);
                    var connectorStart = network.GetLinkConnectorContainPoint(ptStart, nameFilter);
                    var connectorEnd = network.GetLinkConnectorContainPoint(ptEnd, nameFilter);
                    if (connectorStart != null && connectorEnd != null)
                    {
                        nextId = AddMeasurement(network, nextId, path.Description, connectorStart, ptStart, connectorEnd, ptEnd, listTravelTimeMeasurement);
                    }
                    else
                    {
                        // A record that is missing either endpoint is counted as skipped. A note
                        // names which end failed, then each end gets a line showing its raw,
                        // unbounded and bounded coordinates.
                        report.SetSkippedCount(report.GetSkippedCount() + 1);
                        var listErrors = new List<string>();
                        if (connectorStart == null)
                        {
                            listErrors.Add("起点");
                        }
                        if (connectorEnd == null)
                        {
                            listErrors.Add("终点");
                        }
                        report.GetNotes().Add(string.Format("路径{0}-{1}的{2}不在规定路网坐标中。", path.Identifier, path.Label, string.Join(",", listErrors)));

                        // The bound-ignoring conversion is used only for the diagnostic note, so
                        // it can be set beside the bounded point that failed the lookup.
                        var ptOldStart = network.Frame.ConvertModelPointToScreenUnitIgnoreBound(path.Left, path.Top);
                        var ptOldEnd = network.Frame.ConvertModelPointToScreenUnitIgnoreBound(path.Right, path.Bottom);
                        report.GetNotes().Add(FormatPointProblem("起点", path.Left, path.Top, ptOldStart, ptStart, connectorStart));
                        report.GetNotes().Add(FormatPointProblem("终点", path.Right, path.Bottom, ptOldEnd, ptEnd, connectorEnd));
                    }
                    break;
            }
        }

        // One cross-link or cross-lane record is enough to throw away the whole batch; otherwise
        // the results are put in order by name.
        return report.GetDuplicateCount() > 0 || listTravelTimeMeasurement.Count == 0 ? new List<TravelTimeMeasurement>() : OrderByNames(listTravelTimeMeasurement, nameFilter);
    }
}
