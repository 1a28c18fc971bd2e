/*
 * Pairs displayed detectors with their from and to corridor links, and builds evenly spaced sample
 * positions along a profile.
 */
using System.Collections.Generic;
using MapUiTools.WPF.Overlays;
using RBush;

public sealed partial class CorridorDiagram
{
    private sealed partial class ProfileBuilder
    {
        /// <summary>
        /// Each segment adds nine points from start to end inclusive, in eighths; for example, 0 to
        /// 16 gives 0, 2, 4 and so on up to 16.
        /// </summary>
        internal IEnumerable<double> ProfileSampleEnumerator { get { yield return this.StartPosition(); foreach (var segment in this.segments) for (int step = 0; step <= 8; ++step) yield return segment.start + (segment.end - segment.start) * step / 8d; yield return this.EndPosition(); } }
    }
}
