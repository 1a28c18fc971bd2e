using System.Collections.Generic;
using MapUiTools.WPF.Overlays;
using RBush;

// Moved aside unchanged: the detector pairing calls aqxk, mqa and LinkMatch's mxm-mxq, which stand
// only obfuscated, and Detector members (IsDisplayed, FromPathId, ToPathId, LinkConnectorSequence)
// that stand nowhere.
public sealed partial class CorridorDiagram
{
    /// <summary>
    /// Skips hidden detectors, those missing a path id or a sequence, ids absent from the map aqxk
    /// builds, and sequences where mqa cannot place either link.
    /// </summary>
    private IEnumerable<LinkMatch> DisplayedLinkEnumerator(IEnumerable<LinkSource> sources, IEnumerable<Detector> detectors) { var links = aqxk(sources); foreach (var detector in detectors) { if (detector == null || !detector.IsDisplayed || !detector.FromPathId.HasValue || !detector.ToPathId.HasValue || string.IsNullOrWhiteSpace(detector.LinkConnectorSequence)) continue; if (!links.TryGetValue(detector.FromPathId.Value, out var fromLink) || !links.TryGetValue(detector.ToPathId.Value, out var toLink)) continue; var sequence = this.mqa(detector.LinkConnectorSequence); if (!mqa(fromLink, sequence, true, out var fromMatch) || !mqa(toLink, sequence, false, out var toMatch)) continue; yield return new LinkMatch { mxm = fromLink, mxn = toLink, mxo = fromMatch, mxp = toMatch, mxq = sequence }; } }
}
