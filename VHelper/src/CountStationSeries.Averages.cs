/*
 * The series' mean over its days: the Total row of the station table shows it beside the days'
 * own values (StationDischargeRow), as the Flow column shows the mean of the days' flows.
 */
using System.Linq;

internal sealed partial class CountStationSeries
{
    /// <summary>
    /// The mean of the days' per-bucket means (OffsetY); null with no days.
    /// </summary>
    internal double? GetAverageSpeed()
    {
        return samples.Count == 0 ? null : samples.Average(s => s.GetOffsetY());
    }
}
