/*
 * Moved unchanged out of DemandReportBuilder.cs, which builds without them: the demand-row sequence they rest on
 * (CreateRowSequence, ReportRow.GetIDs/GetUnit/GetLength/GetGaugingSpeed/GetSeparatorType/GetNames/
 * GetVolumebyVehicleType/FromLaneID/ToLaneID/Total/Order, LinkConnector.GetVolumePerLane) exists nowhere,
 * and the TSV/summary columns do not tell one reading of those names. Out of the build.
 */
using OsmSharp;
using QuickGraph;
using RBush;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using VISSIMLIB;
using System.Text;
using System.Windows;
using System.Windows.Media;
using VHelper;

internal static partial class DemandReportBuilder
{
    internal static double? SegmentDemandTotal(VHelper.VISSIMNetwork vissimNetwork, LinkConnector link, bool includeDemands,
        bool standardDirection)
    {
        if (link == null || DemandReportBuilder.DemandVolumeIssue(vissimNetwork, includeDemands, standardDirection) != null)
        {
            return null;
        }
        else if (!includeDemands)
        {
            return link.DemandVolumeByVehicleType.TotalVolume;
        }
        else if (link.GetVolumePerLane().Count == 0)
        {
            return null;
        }
        else
        {
            return link.GetVolumePerLane().Values.Max(value => value.Volume);
        }
    }

    internal static IReadOnlyList<DemandReportBuilder.ReportRow> ConnectorRows(VHelper.VISSIMNetwork vissimNetwork, bool standardDirection,
        bool calculateDemandBySegment)
    {
        return DemandReportBuilder.BuildRows(vissimNetwork, standardDirection, calculateDemandBySegment,
            vissimNetwork?.LinkConnectorsDict.Values, true);
    }

    internal static IReadOnlyList<DemandReportBuilder.ReportRow> LinkRows(VHelper.VISSIMNetwork vissimNetwork, bool standardDirection,
        bool calculateDemandBySegment)
    {
        return DemandReportBuilder.BuildRows(vissimNetwork, standardDirection, calculateDemandBySegment,
            vissimNetwork?.Links.Values, false);
    }

    private static IReadOnlyList<DemandReportBuilder.ReportRow> BuildRows(VHelper.VISSIMNetwork vissimNetwork, bool standardDirection,
        bool calculateDemandBySegment, IEnumerable<LinkConnector> links, bool isConnector)
    {
        string validationReport = DemandReportBuilder.DemandVolumeIssue(vissimNetwork, standardDirection, calculateDemandBySegment);
        if (validationReport != null)
        {
            throw new InvalidOperationException(validationReport);
        }

        List<DemandReportBuilder.ReportRow> rows = new List<DemandReportBuilder.ReportRow>();
        var fromConnectors = vissimNetwork.Connectors.Values.ToLookup(connector => connector.TargetLinkID);
        var toConnectors = vissimNetwork.Connectors.Values.ToLookup(connector => connector.SourceLinkID);
        foreach (LinkConnector link in links.OrderBy(link => link.ID))
        {
            rows.AddRange(DemandReportBuilder.CreateRowSequence(vissimNetwork, link, standardDirection, fromConnectors[link.ID],
                toConnectors[link.ID], isConnector));
        }

        return rows.AsReadOnly();
    }

    internal static string BuildReportText(VHelper.VISSIMNetwork vissimNetwork, bool calculateDemandBySegment,
        bool standardDirection)
    {
        IReadOnlyList<DemandReportBuilder.ReportRow> csv = DemandReportBuilder.ConnectorRows(vissimNetwork, calculateDemandBySegment,
            standardDirection);
        var vehicleTypes = vissimNetwork.VehicleTypes.OrderBy(vissimVehicleType => vissimVehicleType.ID).ToArray();
        string unit = UnitConverter.GetAbbreviation(vissimNetwork.ShortDistanceUnit);
        StringBuilder tsv = new StringBuilder();
        DemandReportBuilder.AppendJoined(tsv, (new object[]
        {
            "Volume Calculator Equation A: Segment Demand = True",
            "Diagram Demand Volume Period (Start, Seconds)",
            "Diagram Demand Volume Period (End, Seconds)",
            "Dynamic Assignment Segment Type",
            "Separator Type",
            "Dynamic Assignment Initial Densities",
            "Observed Initial Densities",
            StringTable.Lookup(114302550),
            StringTable.Lookup(114299367) + unit + StringTable.Lookup(114318631),
            StringTable.Lookup(114299369) + unit + StringTable.Lookup(114318631),
            StringTable.Lookup(114302898),
            StringTable.Lookup(114302859),
            StringTable.Lookup(114299389),
        }).Concat(vehicleTypes.Select(vehicleType =>
            ("Vehicle Type - " + vehicleType.Name + " (No. " + vehicleType.ID.ToString(DateTimeFormatInfo.InvariantInfo)
                + ") Volume (veh/hr)"))));
        foreach (DemandReportBuilder.ReportRow row in csv)
        {
            DemandReportBuilder.AppendRow(tsv, vissimNetwork, calculateDemandBySegment, row,
                calculateDemandBySegment ? StringTable.Lookup(114302550) : StringTable.Lookup(114302840), vehicleTypes);
        }

        if (calculateDemandBySegment)
        {
            foreach (IGrouping<long, DemandReportBuilder.ReportRow> group in csv.GroupBy(row => row.ID))
            {
                DemandReportBuilder.AppendRow(tsv, vissimNetwork, true, group.OrderByDescending(row => row.Total)
                    .ThenBy(row => row.Order).First(), StringTable.Lookup(114299338), vehicleTypes);
            }
        }
        return tsv.ToString();
    }

    private static void AppendRow(StringBuilder tsv, VHelper.VISSIMNetwork vissimNetwork, bool calculateDemandBySegment,
        DemandReportBuilder.ReportRow row, string initialDensitiesType, VHelper.VISSIMVehicleType[] vehicleTypes)
    {
        DemandReportBuilder.AppendJoined(tsv, (new object[]
        {
            DemandReportBuilder.BoolText(calculateDemandBySegment),
            vissimNetwork.DemandVolumeStartTime,
            vissimNetwork.DemandVolumeEndTime,
            initialDensitiesType,
            row.GetIDs(),
            row.ID,
            row.Name,
            row.GetUnit(),
            row.Start,
            row.End,
            row.GetLength(),
            row.GetGaugingSpeed(),
            row.GetSeparatorType(),
        }).Concat(vehicleTypes.Select(vehicleType => row.GetVolumebyVehicleType(vehicleType))));
    }

    internal static Dictionary<string, object> BuildSummary(VHelper.VISSIMNetwork vissimNetwork,
        bool calculateDemandBySegment, string innerException, IReadOnlyList<DemandReportBuilder.ReportRow> rows)
    {
        string message = innerException
                ?? (vissimNetwork.DemandVolumeWarning == null
                ? "Data successfully exported"
                : rows.Any(row => row.FromLaneID == row.ToLaneID)
                ? "Export contains connectors on centroids. Update the demand volumes in the sketchpad and export again"
                : "Export completed, however, there are connectors with a total demand of zero. " +
                "Update the demand volumes in the sketchpad and export again.");
        Dictionary<string, object> result = new Dictionary<string, object>
        {
            ["Message"] = message,
            ["Volume Calculator Equation A: Segment Demand = True"] =
                DemandReportBuilder.BoolText(calculateDemandBySegment),
        };

        if (innerException == null)
        {
            result["Diagram Demand Volume Period (Start, Seconds)"] = vissimNetwork.DemandVolumeStartTime.Value;
            result["Diagram Demand Volume Period (End, Seconds)"] = vissimNetwork.DemandVolumeEndTime.Value;
            result["Dynamic Assignment Segment Type"] = "N/A";
            if (!calculateDemandBySegment)
            {
                DemandReportBuilder.ReportRow singleRow = rows.Single();
                result[StringTable.Lookup(114302950)] = singleRow.GetSeparatorType();
                result[StringTable.Lookup(114302963)] = singleRow.GetNames();
            }
            else
            {
                result["Length Unit"] = UnitConverter.GetAbbreviation(vissimNetwork.ShortDistanceUnit);
                result["Volume Data"] = rows.Select(row => new Dictionary<string, object>
                {
                    ["Separator Type"] = row.GetSeparatorType(),
                    ["Dynamic Assignment Initial Densities"] = row.GetIDs(),
                    ["Dynamic Assignment Observed Initial Densities"] = row.GetNames(),
                    ["Dynamic Assignment Initial Densities Data Source"] = row.GetUnit(),
                    ["Link Number"] = row.ID,
                    ["Link Name"] = row.Name,
                    ["Link Length"] = row.GetLength(),
                    ["Link Start"] = row.Start,
                    ["Link End"] = row.End,
                    ["Speed Record"] = row.GetGaugingSpeed(),
                }).ToArray();
                DemandReportBuilder.ReportRow firstRow = rows.OrderByDescending(row => row.Total)
                    .ThenBy(row => row.Order).FirstOrDefault();
                result["Separator Type"] = firstRow?.GetSeparatorType();
                result[StringTable.Lookup(114299338)] = firstRow?.GetUnit();
            }
        }
        return result;
    }
}
