/*
 * The OD model a corridor demand fit runs on: the zone keys, the candidate paths between zones (each
 * a TimingStats whose Value the fit sets) and the count targets the paths must meet.
 */
using System.Collections.Generic;

internal sealed class CorridorNetwork
{
    private readonly List<string> zones;
    private readonly List<TimingStats> links = new List<TimingStats>();
    private readonly List<TargetDescriptor> targets = new List<TargetDescriptor>();

    public CorridorNetwork(List<string> zoneKeys)
    {
        zones = zoneKeys ?? new List<string>();
    }

    /// <summary>How many OD pairs had an observed value when the demands were built.</summary>
    public int ObservedPairCount { get; set; }

    public List<string> GetZones() => zones;

    public List<string> GetZoneNames() => zones;

    public int GetZoneCount() => zones.Count;

    public List<TimingStats> GetLinks() => links;

    /// <summary>The paths whose values make up the OD matrix: the same list as GetLinks.</summary>
    public IEnumerable<TimingStats> GetCells() => links;

    public List<TargetDescriptor> GetTargets() => targets;

    public List<TargetDescriptor> GetCounts() => targets;
}
