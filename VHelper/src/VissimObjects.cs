/*
 * Holds three detector-related models, with display text and separators taken from
 * RuntimeGuard.Lookup. The first is a result row for one interval that renders itself as one
 * separated line. The second is a detector definition that exposes its number, name, link
 * position, lane and length through several interfaces. The third is a queue segment that sums its
 * part lengths and builds a readable description.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VHelper;

public sealed class DetectorSummary
{
    public string SimRun { get; set; }
    public long ID { get; set; }
    public int StartTime { get; set; }
    public int EndTime { get; set; }
    public long Vehicles { get; set; }
    public double? SpeedArithmetic { get; set; }
    public double? SpeedHarmonic { get; set; }
    public double? OccupanyRate { get; set; }
    public double? QueueDelay { get; set; }
    public string DCPIDsOutputString { get; set; }

    /// <summary>
    /// Fields are joined in declared order with one separator. A null speed, occupancy or delay
    /// renders as an empty string, so every row keeps the same number of fields. Numbers use the
    /// current culture.
    /// </summary>
    public override string ToString()
    {
        string separator = RuntimeGuard.Lookup(1924639647);
        return SimRun + separator + ID.ToString() + separator + StartTime.ToString() + separator + EndTime.ToString() + separator
            + Vehicles.ToString() + separator + SpeedArithmetic.ToString() + separator + SpeedHarmonic.ToString() + separator
            + OccupanyRate.ToString() + separator + QueueDelay.ToString() + separator + DCPIDsOutputString;
    }
}

public sealed class Detector : INumberedItem, ILaneReference, ILinkPosition, AlternateScalarSource
{
    /// <summary>
    /// These explicit interface members forward to the public properties below, so both views read
    /// and write the same values.
    /// </summary>
    long INumberedItem.Number
    {
        get { return ID; }
    }

    string INumberedItem.Name
    {
        get { return Name; }
    }

    long ILinkPosition.LinkID
    {
        get { return LinkID; }
        set { LinkID = value; }
    }

    double ILinkPosition.Position
    {
        get { return Position; }
        set { Position = value; }
    }

    int ILaneReference.LaneID
    {
        get { return LaneID; }
        set { LaneID = value; }
    }

    double AlternateScalarSource.Length
    {
        get { return Length; }
        set { Length = value; }
    }

    public long ID { get; set; }
    public string Name { get; set; }
    public int PortNumber { get; set; }
    public double Position { get; set; }
    public long LinkID { get; set; }
    public int LaneID { get; set; }
    public int SCID { get; set; }
    public double Length { get; set; }
    public DetectorType DetectorType { get; set; } = DetectorType.STANDARD;
    public bool IsPresenceDetector { get; set; } = true;
    public bool IsOccupancyDetector { get; set; } = true;
    public bool AllVehTypes { get; set; } = true;
    public double SpeedFactor { get; set; } = 3.6;
    public double SmoothingFactorIncrease { get; set; } = 0.25;
    public double SmoothingFactorDecrease { get; set; } = 0.25;
    public string Comment { get; set; }
    public double Delay { get; set; } = 0d;
    public bool IsEnabled { get; set; } = false;
    public List<int> IncludedVehicleTypes { get; set; } = new List<int>();

    public string LaneDisplay
    {
        get
        {
            // Gives the link number, a looked-up separator, then the lane number, both formatted
            // with the current culture.
            return LinkID.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924558216) + LaneID.ToString(CultureInfo.CurrentCulture);
        }
    }

    public string TypeDisplay
    {
        get
        {
            // Checked in order: PULS, then the enum's zero value, then PTCALLINGPOINT; any other
            // type falls through to the last text.
            return DetectorType == DetectorType.PULS ? RuntimeGuard.Lookup(1924403070)
                : DetectorType == 0 ? RuntimeGuard.Lookup(1924403042)
                : DetectorType == DetectorType.PTCALLINGPOINT ? RuntimeGuard.Lookup(1924403027)
                : RuntimeGuard.Lookup(1924402953);
        }
    }

    public List<int> ExcludedVehicleTypes { get; set; } = new List<int>();
}

internal sealed class QueueSegment
{
    internal int index;
    internal int count;
    internal int laneCount;
    internal int otherLaneCount;
    internal double firstLength;
    internal double secondLength;
    internal double thirdLength;
    internal double otherFirstLength;
    internal double otherSecondLength;
    internal double limit;
    internal double offset;

    /// <summary>
    /// The primary length is the sum of three parts, the other side has two, and MaxLength picks
    /// the longer. Example: parts of 5, 20 and 15 give 40, other parts of 10 and 25 give 35, so
    /// MaxLength is 40.
    /// </summary>
    internal double SegmentLength
    {
        get { return firstLength + secondLength + thirdLength; }
    }

    internal double OtherLength
    {
        get { return otherFirstLength + otherSecondLength; }
    }

    internal double MaxLength
    {
        get { return Math.Max(SegmentLength, OtherLength); }
    }

    internal string Describe(bool other)
    {
        // Adding 1 to index numbers segments from one. The other side formats its lane count and
        // two lengths; the primary side formats its three lengths and their sum.
        string text = other
            ? string.Format(RuntimeGuard.Lookup(1924353052), index + 1, otherLaneCount, otherFirstLength, otherSecondLength)
            : string.Format(RuntimeGuard.Lookup(1924353279), index + 1, laneCount, firstLength, secondLength, thirdLength, SegmentLength);
        // The range end adds the chosen side's length to offset: an offset of 10 with a
        // SegmentLength of 40 gives 10 to 50.
        double end = offset + (other ? OtherLength : SegmentLength);
        text += string.Format(RuntimeGuard.Lookup(1924353092), offset, end);
        // The limit note is added only on the primary side, when limit is positive and below the
        // second plus third lengths. With lengths of 20 and 15, a limit of 30 is shown and 35 is
        // not.
        if (!other && limit > 0d && limit < secondLength + thirdLength)
        {
            text += string.Format(RuntimeGuard.Lookup(1924353455), limit);
        }
        return text;
    }
}
