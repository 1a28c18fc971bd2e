/*
 * Bundles the state one routing evaluation works on: a link selection, routes, signal zones,
 * detector entries, composition factors, enabled flags, forward and reverse lookup tables, status
 * flags and warnings. Most members are plain get and set pairs, and the setters store the caller's
 * reference, so callers and this context share the same lists. EvaluateValues reads the link
 * selection, the routes and one zone's parameters to collect demand kinds, while WeightedSum and
 * IsEnabledAt apply the enabled flags to per-index values.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

internal sealed class RoutingContext
{
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private QueueModel mode = QueueModel.Default;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LinkSelection network;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string description;
    /// <summary>
    /// Starts as an empty list, but SetEntries can replace it with any list, including null.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<DetectorReading> entries = new();
    /// <summary>
    /// Zones, the two index tables and the warnings list are readonly and created once; callers
    /// change their contents through the returned reference, never the reference itself.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<SignalParameters> zones = new();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string outputPath;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool[] enabledFlags;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<int, FactorSet> compositionsById;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ContextSnapshot profile;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FreewayPathRecord schedule;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<NetworkElement> routes;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SignalParameters primaryZone;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<(int, int), int[]> forwardIndex = new();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isPartial;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<NetworkElement> fallbackRoutes;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<(int, int), int[]> reverseIndex = new();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isLocked;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isComplete;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<string> warnings = new();

    internal string Name() => name;

    internal void SetName(string value)
    {
        name = value;
    }

    internal QueueModel Mode() => mode;

    internal void SetMode(QueueModel value)
    {
        mode = value;
    }

    internal LinkSelection Network() => network;

    internal void SetNetwork(LinkSelection value)
    {
        network = value;
    }

    internal string Description() => description;

    internal void SetDescription(string value)
    {
        description = value;
    }

    internal List<DetectorReading> Entries() => entries;

    internal void SetEntries(List<DetectorReading> value)
    {
        entries = value;
    }

    internal string OutputPath() => outputPath;

    internal void SetOutputPath(string value)
    {
        outputPath = value;
    }

    /// <summary>
    /// Returns an empty list when there is no link selection or no parameters, or when the
    /// parameters are active. The first pass walks link positions that have a bound, up to the
    /// shorter of the bounds and the links. For each, it adds arkr() of the entry that FindByIndex
    /// returns for the phase count, or DemandKind.Unknown when there is none. The second pass does
    /// the same for routes with a target value, but skips the selection's primary and secondary
    /// links.
    /// </summary>
    internal List<DemandKind> EvaluateValues(SignalParameters parameters)
    {
        List<DemandKind> result = new();
        if (Network() == null || parameters == null || parameters.GetIsActive())
        {
            return result;
        }
        var bounds = parameters.GetEffectiveBounds();
        for (int index = 0; bounds != null && index < bounds.Length && index < Network().GetLinks().Count; index++)
        {
            if (!bounds[index].HasValue)
            {
                continue;
            }
            result.Add(Network().GetLinks()[index].FindByIndex(parameters.GetPhaseCount())?.State ?? DemandKind.Unknown);
        }
        for (int index = 0; Routes() != null && parameters.GetTargetValues() != null && index < Routes().Count && index < parameters.GetTargetValues().Length; index++)
        {
            if (!parameters.GetTargetValues()[index].HasValue)
            {
                continue;
            }
            SimulationState link = Network().FindLink(Routes()[index]);
            if (link == Network().GetPrimaryLink() || link == Network().GetSecondaryLink())
            {
                continue;
            }
            result.Add((link?.FindByIndex(parameters.GetPhaseCount())?.State).GetValueOrDefault());
        }
        return result;
    }
    internal bool[] EnabledFlags() => enabledFlags;

    internal void SetEnabledFlags(bool[] value)
    {
        enabledFlags = value;
    }

    internal Dictionary<int, FactorSet> CompositionsById() => compositionsById;

    internal void SetCompositionsById(Dictionary<int, FactorSet> value)
    {
        compositionsById = value;
    }

    /// <summary>
    /// Null values give 0. With no flags, every value counts; with flags, only indexes inside the
    /// flag array that are set true count, so values past its end drop out. For example, values 2,
    /// 3, 5 with flags true, false sum to 2.
    /// </summary>
    internal double WeightedSum(IList<double> values)
    {
        if (values == null)
        {
            return 0.0;
        }
        double sum = 0;
        for (int index = 0; index < values.Count; index++)
        {
            if (EnabledFlags() == null || (index < EnabledFlags().Length && EnabledFlags()[index]))
            {
                sum += values[index];
            }
        }
        return sum;
    }

    /// <summary>
    /// Same rule for a single index: with no flags every index is enabled, even a negative one, and
    /// with flags, indexes outside the array are disabled.
    /// </summary>
    internal bool IsEnabledAt(int index) => EnabledFlags() == null || (index >= 0 && index < EnabledFlags().Length && EnabledFlags()[index]);

    internal ContextSnapshot Profile() => profile;

    internal void SetProfile(ContextSnapshot value)
    {
        profile = value;
    }
    internal FreewayPathRecord Schedule() => schedule;

    internal void SetSchedule(FreewayPathRecord value)
    {
        schedule = value;
    }

    internal List<NetworkElement> Routes() => routes;

    internal void SetRoutes(List<NetworkElement> value)
    {
        routes = value;
    }

    internal List<SignalParameters> Zones() => zones;

    internal SignalParameters PrimaryZone() => primaryZone;

    /// <summary>
    /// The primary zone comes first, followed by the Zones list; with no primary zone, the list
    /// itself is returned rather than a copy.
    /// </summary>
    internal IEnumerable<SignalParameters> AllZones() => PrimaryZone() == null ? Zones() : new SignalParameters[] { PrimaryZone() }.Concat(Zones());

    internal void SetPrimaryZone(SignalParameters value)
    {
        primaryZone = value;
    }
    /// <summary>
    /// Keyed by a pair of ints and mapping to an int array; callers get the shared dictionary, not
    /// a copy.
    /// </summary>
    internal Dictionary<(int, int), int[]> ForwardIndex => forwardIndex;
    internal bool IsPartial() => isPartial;

    internal void SetIsPartial(bool value)
    {
        isPartial = value;
    }

    internal List<NetworkElement> FallbackRoutes() => fallbackRoutes;

    internal void SetFallbackRoutes(List<NetworkElement> value)
    {
        fallbackRoutes = value;
    }
    internal Dictionary<(int, int), int[]> ReverseIndex => reverseIndex;
    internal bool IsLocked() => isLocked;

    internal void SetIsLocked(bool value)
    {
        isLocked = value;
    }

    internal bool IsComplete() => isComplete;

    internal void SetIsComplete(bool value)
    {
        isComplete = value;
    }

    internal List<string> Warnings() => warnings;
}
