// ============================================================
// FILE: SegmentReport.cs
// ============================================================
using System;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// Holds one segment, its volume settings, a one-way flag and an optional lane count, all fixed at
/// construction, and Describe turns them into multi-line text.
/// </summary>
public sealed class SegmentReport
{
    private readonly VHelper.FreewaySegment segment;
    private readonly TimeWindowSettings volume;
    private readonly bool oneWay;
    private readonly int? laneCount;

    /// <summary>
    /// Internal, so only code in the same assembly builds reports; no argument is checked, and
    /// Describe reads the segment without a null test.
    /// </summary>
    internal SegmentReport(
        VHelper.FreewaySegment segment,
        TimeWindowSettings volume,
        bool oneWay,
        int? laneCount)
    {
        this.segment = segment;
        this.volume = volume;
        this.oneWay = oneWay;
        this.laneCount = laneCount;
    }

    public VHelper.FreewaySegment GetSegment()
    {
        return segment;
    }

    public TimeWindowSettings Volume
    {
        get
        {
            return volume;
        }
    }

    public bool IsOneWay()
    {
        return oneWay;
    }

    public int? GetLaneCount()
    {
        return laneCount;
    }

    /// <summary>
    /// Builds the text in a fixed order: segment type and link; then, only when Volume is set, the
    /// flow line, demand, optional id, one-way line, count and lane line, and minimum line; then
    /// one line per ramp. Every number uses the current culture, so separators follow the machine
    /// locale.
    /// </summary>
    public string Describe()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        StringBuilder text = new StringBuilder(RuntimeGuard.Lookup(1924392627));
        text.Append(GetSegment().SegmentType).AppendLine();
        text.Append(RuntimeGuard.Lookup(1924392580)).Append(GetSegment().LinkID);

        // With no volume settings the report ends after type and link, with no trailing newline.
        if (Volume == null)
        {
            return text.ToString();
        }

        bool enabled = Volume.GetEnabled();
        TimeWindowSettings demand = Volume.Demand;
        text.AppendLine();

        // Picks the lead label. Enabled and active gets a label with no slot value. Enabled but
        // inactive gets a label followed by the slot. Disabled gets the slot after one of two
        // labels, chosen by whether demand exists.
        if (enabled && Volume.GetActive())
        {
            text.Append(RuntimeGuard.Lookup(1924392690));
        }
        else
        {
            text.Append(enabled ? RuntimeGuard.Lookup(1924392504) : demand != null ? RuntimeGuard.Lookup(1924392647) : RuntimeGuard.Lookup(1924392662)).Append(
                Volume.GetSlot().ToString(RuntimeGuard.Lookup(1924548024), culture));
        }

        if (demand != null)
        {
            text.Append(RuntimeGuard.Lookup(1924634290)).Append(
                demand.GetSlot().ToString(RuntimeGuard.Lookup(1924548024), culture));
        }

        if (Volume.GetOptionalId().HasValue)
        {
            text.Append(RuntimeGuard.Lookup(1924392494)).Append(Volume.GetOptionalId().Value).Append(RuntimeGuard.Lookup(1924392449));
        }

        if (IsOneWay())
        {
            text.AppendLine().Append(RuntimeGuard.Lookup(1924392572));
        }

        // The count line needs the enabled flag as well as a count, and the lane part sits inside
        // it, so a lane count alone prints nothing.
        if (enabled && Volume.GetOptionalCount().HasValue)
        {
            text.AppendLine().Append(RuntimeGuard.Lookup(1924392872)).Append(
                Volume.GetOptionalCount().Value.ToString(RuntimeGuard.Lookup(1924548024), culture));

            if (GetLaneCount().HasValue)
            {
                // A positive lane count gets an extra prefix string; zero or a negative count gets
                // none.
                text.Append(RuntimeGuard.Lookup(1924562068)).Append(GetLaneCount().Value > 0 ? RuntimeGuard.Lookup(1924561271) : string.Empty);
                text.Append(GetLaneCount().Value.ToString(RuntimeGuard.Lookup(1924548024), culture)).Append(RuntimeGuard.Lookup(1924392841));
            }
        }

        if (Volume.GetOptionalMin().HasValue)
        {
            // When no maximum is set the slot value is used instead, e.g. slot 1200 and minimum
            // 800 give ComputeRatio(1200, 800).
            double maximum = Volume.GetOptionalMax() ?? Volume.GetSlot();
            int minimum = Volume.GetOptionalMin().Value;
            text.AppendLine().Append(RuntimeGuard.Lookup(1924392504)).Append(
                minimum.ToString(RuntimeGuard.Lookup(1924548024), culture)).Append(RuntimeGuard.Lookup(1924634350)).Append(
                FreewayRouting.ComputeRatio(maximum, minimum).ToString(RuntimeGuard.Lookup(1924566194), culture));

            if (demand != null)
            {
                double demandMaximum = demand.GetOptionalMax() ?? demand.GetSlot();
                // Demand's maximum, or its slot, is scaled against the volume's minimum, since
                // demand's own minimum is not read.
                AppendScaledFlow(text, demandMaximum, Volume.GetOptionalMin().Value);
            }
        }

        // Each ramp starts a new line with a label chosen by SignalStateChecks.IsOn on its type,
        // then its ID.
        foreach (TrackEntry ramp in this.GetSegment().Ramps)
        {
            text.AppendLine().Append(SignalStateChecks.IsOn(ramp.Type) ? RuntimeGuard.Lookup(1924473794) : RuntimeGuard.Lookup(1924473810)).Append(ramp.ID).Append(RuntimeGuard.Lookup(1924562068));
            int rampOffset;
            // A ramp with an offset prints the offset, any demand offset, and, when a link volume
            // exists, that volume with the ratio of offset to volume; continue skips the
            // seen/unseen fallback below.
            if (Volume.GetOffsets().TryGetValue(ramp.ID, out rampOffset))
            {
                text.Append(rampOffset.ToString(RuntimeGuard.Lookup(1924548024), culture));

                int demandValue;
                int? demandOffset;
                // demandOffset stays null when there is no demand or demand has no entry for this
                // ramp, which drops both the demand value and its scaled flow.
                if (demand == null || !demand.GetOffsets().TryGetValue(ramp.ID, out demandValue))
                {
                    demandOffset = default(int?);
                }
                else
                {
                    demandOffset = demandValue;
                }

                if (demandOffset.HasValue)
                {
                    text.Append(RuntimeGuard.Lookup(1924634290)).Append(demandOffset.Value.ToString(RuntimeGuard.Lookup(1924548024), culture));
                }

                int linkVolume;
                if (Volume.GetLinkVolumes().TryGetValue(ramp.ID, out linkVolume))
                {
                    text.Append(RuntimeGuard.Lookup(1924634366)).Append(linkVolume.ToString(RuntimeGuard.Lookup(1924548024), culture)).Append(RuntimeGuard.Lookup(1924634350)).Append(
                        FreewayRouting.ComputeRatio(rampOffset, linkVolume).ToString(RuntimeGuard.Lookup(1924566194), culture));
                    if (demandOffset.HasValue)
                    {
                        AppendScaledFlow(text, demandOffset.Value, linkVolume);
                    }
                }
                continue;
            }

            // Ramps without an offset get one of two labels, depending on whether their ID is
            // among the seen links.
            text.Append(Volume.GetSeenLinks().Contains(ramp.ID) ? RuntimeGuard.Lookup(1924392904) : RuntimeGuard.Lookup(1924392920));
        }

        return text.ToString();
    }

    /// <summary>
    /// Appends a prefix, then ComputeRatio(numerator, denominator) in the same ratio format used
    /// above, then a closing ')'.
    /// </summary>
    private static void AppendScaledFlow(StringBuilder text, double numerator, int denominator)
    {
        text.Append(RuntimeGuard.Lookup(1924634332)).Append(
            FreewayRouting.ComputeRatio(numerator, denominator).ToString(RuntimeGuard.Lookup(1924566194),
            CultureInfo.CurrentCulture)).Append(')');
    }
}

/// <summary>
/// Zone id and label are set once at construction; area, anchor and selection change only through
/// private setters called from the constructor and Activate.
/// </summary>
public sealed class ZoneMarker
{
    private NetworkElement area;
    private System.Windows.Point anchor;
    private bool selected;

    /// <summary>
    /// The anchor starts as the default point (0,0) and the marker starts unselected until Activate
    /// is called.
    /// </summary>
    public ZoneMarker(string zoneId, string label, NetworkElement coordinate)
    {
        ZoneId = zoneId;
        Label = label;
        SetArea(coordinate);
    }

    public string ZoneId { get; private set; }
    public string Label { get; private set; }

    public NetworkElement GetArea()
    {
        return area;
    }

    private void SetArea(NetworkElement value)
    {
        area = value;
    }

    public System.Windows.Point GetAnchor()
    {
        return anchor;
    }

    private void SetAnchor(System.Windows.Point value)
    {
        anchor = value;
    }

    public bool IsSelected()
    {
        return selected;
    }

    private void SetSelected(bool value)
    {
        selected = value;
    }

    /// <summary>
    /// Sets anchor and selection together; nothing in the class clears the selection, so a marker
    /// stays selected once activated.
    /// </summary>
    public void Activate(System.Windows.Point point)
    {
        SetAnchor(point);
        SetSelected(true);
    }
}
