/*
 * What LinkDemandResolver records for one detector: the links each lane closure covers (by zone
 * ID), the zone IDs the detector resolved, and a status text.
 */
using System.Collections.Generic;

internal sealed class ExcludedLink
{
    public Dictionary<int, List<long>> CoveredLinks { get; } = new Dictionary<int, List<long>>();

    public List<int> ResolvedZoneIds { get; } = new List<int>();

    public string Status { get; set; }
}
