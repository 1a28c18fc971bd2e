/*
 * BuildRecords stands apart from BottleneckHelper.cs: it keeps only samples for which
 * SignalParameters.HasLinkData holds, a test that exists nowhere and cannot be read from its
 * callers.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class BottleneckHelper {
    /// <summary>
    /// Returns an empty list instead of throwing when any argument is null. Indexes run in lockstep
    /// over the segments and both bound arrays, so the shortest of them limits the count. An index
    /// with a null start or end gives no reading.
    /// </summary>
    internal static List<DetectorReading> BuildRecords(
        IList<FreewaySegment> segments,
        IEnumerable<SignalParameters> samples,
        LinkSelection selection) {

        List<DetectorReading> result = new List<DetectorReading>();
        if (segments == null || samples == null || selection == null) {
            return result;
        }

        // Positions are measured from the first segment's start, so segment 0 is always at mile 0.
        double zeroMile = segments.Count > 0 ? segments[0].StartPosition : 0;
        foreach (SignalParameters sample in samples.Where(item => item.HasLinkData())) {
            double?[] segmentStartsMeters = sample.GetUpperBounds();
            double?[] segmentEndsMeters = sample.GetEffectiveBounds();
            double[] segmentLengthsMeters = sample.GetResiduals();

            // Null bound arrays skip the whole sample. A null lengths array is tolerated and
            // leaves the summed length at 0.
            if (segmentStartsMeters == null || segmentEndsMeters == null) {
                continue;
            }

            for (int segmentIndex = 0; segmentIndex < segments.Count && segmentIndex < segmentStartsMeters.Length && segmentIndex < segmentEndsMeters.Length; segmentIndex++) {
                if (!segmentStartsMeters[segmentIndex].HasValue || !segmentEndsMeters[segmentIndex].HasValue) {
                    continue;
                }

                double segmentLengthFeet = 0d;
                // Sums the lengths of every later segment, so the last index gets 0: lengths {10,
                // 20, 30} give 50 at index 0, 30 at index 1 and 0 at index 2.
                for (int lengthIndex = segmentIndex + 1; segmentLengthsMeters != null && lengthIndex < segmentLengthsMeters.Length; lengthIndex++) {
                    segmentLengthFeet += segmentLengthsMeters[lengthIndex];
                }

                DetectorReading info = new DetectorReading();
                info.SetIndex(sample.GetPhaseCount());
                info.SetLane(segmentIndex);
                info.SetTimestamp(segments[segmentIndex].LinkID);
                // Converts meters to miles using 3.28084 feet per meter and 5280 feet per mile, so
                // an offset of 1609.344 gives 1.0.
                info.SetSpeed((segments[segmentIndex].StartPosition - zeroMile) * 3.28084 / 5280d);
                // Falls back to DemandKind.Unknown for an index beyond the selection's links or a
                // null from FindByIndex. WriteStatus gives such a reading a null validity.
                info.SetSource(segmentIndex < selection.GetLinks().Count
                    ? selection.GetLinks()[segmentIndex].FindByIndex(sample.GetPhaseCount())?.State ?? DemandKind.Unknown
                    : DemandKind.Unknown);
                info.SetDemand(segmentStartsMeters[segmentIndex].Value);
                info.SetCapacity(segmentEndsMeters[segmentIndex].Value);
                info.SetRatio(segmentLengthFeet);
                DetectorReading item = info;
                WriteStatus(item);
                result.Add(item);
            }
        }

        return result;
    }
}
