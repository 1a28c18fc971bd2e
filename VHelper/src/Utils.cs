/*
 * Helpers the demand export reads through "using static Utils": the row builder that turns one
 * link or connector into demand rows, the vehicle-type column label and the CSV cell escape.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static class Utils
{
    /// <summary>
    /// Without segments a link gives one row holding its total volumes. With segments it gives one
    /// row per segment key, bounded by the link's section keys (a plain link is one section from 0
    /// to its length), as the assignment stores them. Connector rows also name the from and to
    /// connectors that are not attached at the row's end.
    /// </summary>
    internal static IEnumerable<DemandBuilder2.DemandEntry> CreateDemandRows(VISSIMNetwork network, LinkModel item, bool calculateBySegment,
        IEnumerable<SegmentProfile> fromConnectors, IEnumerable<SegmentProfile> toConnectors, bool includeConnectors)
    {
        if (!calculateBySegment) {
            string connectors = includeConnectors ? DemandBuilder2.DescribeConnectorMismatch(fromConnectors, toConnectors, item.Length) : "";
            yield return new DemandBuilder2.DemandEntry(item, item.DemandVolumeByVehicleType, null, null, null, connectors,
                FormatFlowDistribution(SumBySource(item.GetDemandVolumesBySource())));
            yield break;
        }

        double[] bounds = item is LinkGeometry geometry ? geometry.GetSections().Keys.ToArray() : new[] { 0, item.Length };
        IReadOnlyDictionary<int, Dictionary<string, double>> routeDemands = item.GetRouteDemands();
        foreach (KeyValuePair<int, VehicleVolumes> segment in item.GetVolumeByKey().OrderBy(aSegment => aSegment.Key)) {
            double? start = segment.Key < bounds.Length ? bounds[segment.Key] : null;
            double? end = segment.Key + 1 < bounds.Length ? bounds[segment.Key + 1] : null;
            string connectors = includeConnectors ? DemandBuilder2.DescribeConnectorMismatch(fromConnectors, toConnectors, end ?? item.Length) : "";
            yield return new DemandBuilder2.DemandEntry(item, segment.Value, segment.Key, start, end, connectors,
                FormatFlowDistribution(routeDemands.TryGetValue(segment.Key, out Dictionary<string, double> flows) ? flows : null));
        }
    }

    private static IEnumerable<KeyValuePair<string, double>> SumBySource(IReadOnlyDictionary<string, IReadOnlyDictionary<int, double>> volumesBySource)
    {
        return volumesBySource?.Select(aSource => new KeyValuePair<string, double>(aSource.Key, aSource.Value.Values.Sum()));
    }

    /// <summary>
    /// Lists each route's flow as "name=volume", ordered by name and separated by semicolons; no
    /// flows give an empty text.
    /// </summary>
    private static string FormatFlowDistribution(IEnumerable<KeyValuePair<string, double>> flows)
    {
        return flows == null ? "" : string.Join(";", flows.OrderBy(aFlow => aFlow.Key, System.StringComparer.Ordinal)
            .Select(aFlow => aFlow.Key + "=" + aFlow.Value.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// A type with a blank name gets a prefix plus its ID, otherwise the ID, a separator and the
    /// name (the same header the demand volume window builds).
    /// </summary>
    internal static string VehicleTypeLabel(VISSIMVehicleType vehicleType)
    {
        return string.IsNullOrWhiteSpace(vehicleType.Name)
            ? LocalizedStrings.GetString(1924481280) + vehicleType.ID : vehicleType.ID + LocalizedStrings.GetString(1924558216) + vehicleType.Name;
    }

    internal static string CsvEscape(object value)
    {
        return FormatHelpers.EscapeCsvField(System.Convert.ToString(value, CultureInfo.InvariantCulture));
    }
}
