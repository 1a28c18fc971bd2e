/*
 * Gathers everything for one route set: its network and zone, input, stop, link, signal, turn and
 * detector records, connectors grouped by a numeric key, and warning and message text. The getters
 * return the live lists rather than copies, so callers fill and edit them in place. The counts
 * therefore always reflect the current contents. Summary reads those counts and formats them into
 * one line of text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

public sealed partial class RouteSet
{
    private VISSIMNetwork network;
    private MapElement zone;
    private bool routeValuesAreVolumes;
    /// <summary>
    /// Each long key holds a list of connector offsets. Only this assembly can reach the
    /// dictionary, and callers add to the returned instance directly.
    /// </summary>
    private readonly Dictionary<long, List<LinkOffset>> connectorsByKey = new Dictionary<long, List<LinkOffset>>();
    private readonly List<LinkGeometry> vehicleInputs = new List<LinkGeometry>();
    private readonly List<LinkGeometry> volumeInputs = new List<LinkGeometry>();
    private readonly List<SegmentProfile> stops = new List<SegmentProfile>();
    private readonly List<SegmentProfile> stopPoints = new List<SegmentProfile>();
    private readonly List<LinkEndpoint> links = new List<LinkEndpoint>();
    private readonly List<RouteDecision> signals = new List<RouteDecision>();
    private readonly List<PathRecord> turns = new List<PathRecord>();
    private readonly List<ReplayRecord> detectors = new List<ReplayRecord>();
    private readonly List<string> warnings = new List<string>();
    private readonly List<string> messages = new List<string>();

    internal Dictionary<long, List<LinkOffset>> GetConnectorsByKey()
    {
        return connectorsByKey;
    }

    public VISSIMNetwork GetNetwork()
    {
        return network;
    }

    public void SetNetwork(VISSIMNetwork value)
    {
        network = value;
    }

    public MapElement GetZone()
    {
        return zone;
    }

    public void SetZone(MapElement value)
    {
        zone = value;
    }

    public bool RouteValuesAreVolumes
    {
        get { return routeValuesAreVolumes; }
        set { routeValuesAreVolumes = value; }
    }

    public List<LinkGeometry> GetVehicleInputs()
    {
        return vehicleInputs;
    }

    public List<LinkGeometry> GetVolumeInputs()
    {
        return volumeInputs;
    }

    public List<SegmentProfile> GetStops()
    {
        return stops;
    }

    public List<SegmentProfile> GetStopPoints()
    {
        return stopPoints;
    }

    public List<LinkEndpoint> Links
    {
        get { return links; }
    }

    public List<RouteDecision> Signals
    {
        get { return signals; }
    }

    public List<PathRecord> Turns
    {
        get { return turns; }
    }

    public List<ReplayRecord> Detectors
    {
        get { return detectors; }
    }

    public List<string> Warnings
    {
        get { return warnings; }
    }

    public List<string> Messages
    {
        get { return messages; }
    }

    public bool HasMessages()
    {
        return Messages.Count > 0;
    }

    public int CountDistinctLinkIds()
    {
        // Several links may share one id, so this can be smaller than Links.Count.
        return Links.Select(GetLinkId).Distinct().Count();
    }

    public int CountActiveLinks()
    {
        return Links.Count(IsActiveLink);
    }

    public int CountSelectedLinks()
    {
        return Links.Count(IsSelectedLink);
    }

    public int CountDistinctSignalNames()
    {
        // The link keys go into a hash set first, so each signal is checked with a set lookup
        // instead of a scan of the list.
        var linkIds = new HashSet<long>(Links.Select(GetLinkKey));
        // Only signals on this set's links are counted. Names compare ordinally, so names that
        // differ only in case count separately.
        return Signals
            .Where(signal => IsSignalOnLinks(signal, linkIds))
            .Select(GetSignalName)
            .Distinct(System.StringComparer.Ordinal)
            .Count();
    }

    public int CountActiveSignals()
    {
        return Signals.Count(IsActiveSignal);
    }

    public int CountSelectedSignals()
    {
        return Signals.Count(IsSelectedSignal);
    }

    public int CountSignalsOfKind()
    {
        return Signals.Count(IsSignalOfKind);
    }

    public int CountSignalsWithStatus()
    {
        return Signals.Count(HasSignalStatus);
    }

    public string Summary
    {
        get
        {
            // The arguments are positional: zone id (0 when no zone is set), vehicle inputs,
            // volume inputs, distinct link ids, active links, selected links and distinct signal
            // names. The looked-up format string must use them in that order, and CurrentCulture
            // decides how the numbers are written.
            return string.Format(
                CultureInfo.CurrentCulture,
                RuntimeGuard.Lookup(1924184518),
                GetZone() == null ? 0L : GetZone().ID,
                GetVehicleInputs().Count,
                GetVolumeInputs().Count,
                CountDistinctLinkIds(),
                CountActiveLinks(),
                CountSelectedLinks(),
                CountDistinctSignalNames());
        }
    }
}
