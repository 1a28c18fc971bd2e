/*
 * Pairs displayed detectors with their from and to corridor links, and builds evenly spaced sample
 * positions along a profile.
 */
using System.Collections.Generic;
using MapUiTools.WPF.Overlays;
using RBush;

public sealed partial class CorridorDiagram
{
    /// <summary>
    /// Skips hidden detectors, those missing a path id or a sequence, ids absent from the map aqxk
    /// builds, and sequences where mqa cannot place either link.
    /// </summary>
    private IEnumerable<LinkMatch> DisplayedLinkEnumerator(IEnumerable<LinkSource> sources, IEnumerable<Detector> detectors) { var links = aqxk(sources); foreach (var detector in detectors) { if (detector == null || !detector.IsDisplayed || !detector.FromPathId.HasValue || !detector.ToPathId.HasValue || string.IsNullOrWhiteSpace(detector.LinkConnectorSequence)) continue; if (!links.TryGetValue(detector.FromPathId.Value, out var fromLink) || !links.TryGetValue(detector.ToPathId.Value, out var toLink)) continue; var sequence = this.mqa(detector.LinkConnectorSequence); if (!mqa(fromLink, sequence, true, out var fromMatch) || !mqa(toLink, sequence, false, out var toMatch)) continue; yield return new LinkMatch { mxm = fromLink, mxn = toLink, mxo = fromMatch, mxp = toMatch, mxq = sequence }; } }

    private sealed partial class ProfileBuilder
    {
        /// <summary>
        /// Each segment adds nine points from nhx to nhy inclusive, in eighths; for example, 0 to
        /// 16 gives 0, 2, 4 and so on up to 16.
        /// </summary>
        internal IEnumerable<double> ProfileSampleEnumerator { get { yield return this.StartPosition(); foreach (var segment in this.nhh) for (int step = 0; step <= 8; ++step) yield return segment.nhx + (segment.nhy - segment.nhx) * step / 8d; yield return this.EndPosition(); } }
    }
}
