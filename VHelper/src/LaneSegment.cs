/*
 * Describes one lane segment: link and lane IDs, position, length, time window, and two per-class
 * maps (integer counts and double values). It exposes display strings for list or grid binding and
 * a deep copy that makes the maps independent. Times at or above 99999 mean an open end.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public sealed class LaneSegment : INumberedItem, ILaneReference, ILinkPosition, AlternateScalarSource
{
    private Dictionary<int, int> vehicleClassCounts = new Dictionary<int, int>();
    private Dictionary<int, double> classValues = new Dictionary<int, double>();

    /// <summary>
    /// Explicit interface member, so the item's number is always its ID.
    /// </summary>
    long INumberedItem.Number
    {
        get { return ID; }
    }

    public long ID { get; set; }
    public string Name { get; set; }
    public long LinkID { get; set; }
    public int LaneID { get; set; }
    public double Length { get; set; }
    public double StartTime { get; set; }
    public double EndTime { get; set; }
    public double Position { get; set; }

    public Dictionary<int, int> GetVehicleClassCounts()
    {
        return vehicleClassCounts;
    }

    /// <summary>
    /// This overload takes the int map and replaces vehicleClassCounts, while the double overload
    /// replaces classValues; the argument type picks which one runs.
    /// </summary>
    public void SetClassValues(Dictionary<int, int> value)
    {
        vehicleClassCounts = value;
    }

    public Dictionary<int, double> GetClassValues()
    {
        return classValues;
    }

    public void SetClassValues(Dictionary<int, double> value)
    {
        classValues = value;
    }

    public string LaneDisplay
    {
        get
        {
            return LinkID.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924558216)
                + LaneID.ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Example: 99999 and 100000 give true, 3600 gives false.
    /// </summary>
    public static bool IsInfiniteTime(double time)
    {
        return time >= 99999d;
    }

    public LaneSegment CopyDeep()
    {
        // MemberwiseClone shares the dictionaries, so both are replaced with fresh copies; the int
        // and double overloads of SetClassValues route each copy to its own field.
        LaneSegment copy = (LaneSegment)MemberwiseClone();
        copy.SetClassValues(new Dictionary<int, int>(GetVehicleClassCounts()));
        copy.SetClassValues(new Dictionary<int, double>(GetClassValues()));
        return copy;
    }

    public string VehicleClassesDisplay
    {
        get
        {
            // Lists only the class IDs (keys) in ascending order; the counts are not shown.
            return string.Join(RuntimeGuard.Lookup(1924542309),
                GetVehicleClassCounts().Keys.OrderBy(classId => classId));
        }
    }

    public string EndTimeDisplay
    {
        get
        {
            // An open end shows a fixed text from RuntimeGuard.Lookup; any other value uses a
            // Lookup format string in the current culture.
            return IsInfiniteTime(EndTime)
                ? RuntimeGuard.Lookup(1924138536)
                : EndTime.ToString(RuntimeGuard.Lookup(1924548024), CultureInfo.CurrentCulture);
        }
    }
}
