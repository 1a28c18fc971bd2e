/*
 * The default colours of the object kinds the network browser lists, under the names its section
 * table uses: each is the line colour that VisualStyles gives the style of the same kind
 * (matched through the style's ConflictMarkerRules kind, which is the section's source).
 */
using System.Windows.Media;

namespace Views;

public static partial class NetworkPalette
{
    /// <summary>The style of ConflictMarkerRules.VehicleTypes (the desired speed decisions' source).</summary>
    public static Color DesiredSpeedDecision => MidnightBlue;

    /// <summary>The style of ConflictMarkerRules.Zones (the reduced speed areas' source).</summary>
    public static Color ReducedSpeedArea => RoyalBlue;

    public static Color StopSign => Crimson;

    public static Color SignalHead => Maroon;

    public static Color Detector => SecondaryNavy;

    public static Color VehicleAttributeDecision => DarkOrange;

    public static Color ParkingLot => Navy;

    /// <summary>The style of ConflictMarkerRules.Routes (the public transport stops' source).</summary>
    public static Color BusStop => SecondaryMaroon;

    /// <summary>The style of ConflictMarkerRules.Sections (the data collection points' source).</summary>
    public static Color DataCollectionPoint => Brown;

    /// <summary>The style of ConflictMarkerRules.Links (the queue counters' source).</summary>
    public static Color QueueCounter => Purple;

    /// <summary>The style of ConflictMarkerRules.Nodes (the pavement markings' source).</summary>
    public static Color PavementMarking => Teal;
}
