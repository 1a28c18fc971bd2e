/*
 * Holds the speed-distribution assignment of one lane of a link, with its position, time window
 * and display texts. The explicit interface members let generic numbered-item, lane and
 * link-position code read and set the same properties without widening the public surface.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

// Speed distributions of one lane of a link, per vehicle class.
public sealed class LaneSpeedRecord : INumberedItem, ILaneReference, ILinkPosition
{
    long INumberedItem.Number => ID;
    string INumberedItem.Name => Name;
    long ILinkPosition.LinkID { get => LinkID; set => LinkID = value; }
    /// <summary>
    /// The setter narrows the double to float, so a distance read back through Position may
    /// differ slightly from the value set.
    /// </summary>
    double ILinkPosition.Position { get => Distance; set => Distance = (float)value; }
    int ILaneReference.LaneID { get => LaneID; set => LaneID = value; }

    public float Distance { get; set; }
    public double EndTime { get; set; }
    public long ID { get; set; }
    public string Name { get; set; }
    public int LaneID { get; set; }
    public long LinkID { get; set; }
    public Dictionary<int, int> SpeedDistributionDict { get; set; } = new Dictionary<int, int>();
    public double StartTime { get; set; }

    public string LaneDisplay => LinkID.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924558216) + LaneID.ToString(CultureInfo.CurrentCulture);
    /// <summary>
    /// Keys are sorted ascending, so the text does not depend on insertion order; an empty
    /// dictionary yields an empty string.
    /// </summary>
    public string VehicleClassesDisplay => string.Join(RuntimeGuard.Lookup(1924542309), SpeedDistributionDict.Keys.OrderBy(k => k));
    /// <summary>
    /// When LaneSegment.IsInfiniteTime reports the end time as infinite, a fixed text replaces the
    /// formatted number.
    /// </summary>
    public string EndTimeDisplay => !LaneSegment.IsInfiniteTime(EndTime) ? EndTime.ToString(RuntimeGuard.Lookup(1924548024), CultureInfo.CurrentCulture) : RuntimeGuard.Lookup(1924138536);
}
