/*
 * One OD trip row from an imported StreetLight worksheet. It records the source file, path and
 * worksheet, the origin and destination zones, the day type and day part, and the trip count.
 */
namespace VHelper
{
    public sealed class ImportedStreetLightODBrowserRow
    {
        public string SourceFile { get; set; }
        public string SourcePath { get; set; }
        public string Worksheet { get; set; }
        public string OriginZone { get; set; }
        public string DestinationZone { get; set; }
        public string DayType { get; set; }
        public string DayPart { get; set; }
        public double Trips { get; set; }
    }
}
