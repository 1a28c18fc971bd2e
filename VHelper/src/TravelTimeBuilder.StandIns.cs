/*
 * Stand-in for the route-record builder that is moved aside in TravelTimeBuilder.Aside.cs (its record
 * reader and its model-to-screen conversions stand nowhere under a certain name). Until its body is
 * supplied, CollectRouteMeasurements gives an empty list and the report keeps only what the caller
 * adds. When TravelTimeBuilder.Aside.cs builds, this file goes.
 */
using System.Collections.Generic;
using VHelper;

internal static partial class TravelTimeBuilder
{
    internal static List<TravelTimeMeasurement> CollectRouteMeasurements(VISSIMNetwork network, string nameFilter, string recordsText, long nextId, ValidationReport2 report)
    {
        var listTravelTimeMeasurement = new List<TravelTimeMeasurement>();
        ReadRouteMeasurements(network, nameFilter, recordsText, nextId, report, ref listTravelTimeMeasurement);
        return listTravelTimeMeasurement;
    }

    static partial void ReadRouteMeasurements(VISSIMNetwork network, string nameFilter, string recordsText, long nextId, ValidationReport2 report, ref List<TravelTimeMeasurement> measurements);
}
