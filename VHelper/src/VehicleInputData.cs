/*
 * Holds volume results for a time window, read from a result cache, and answers lookups by link,
 * lane, parking lot, zone, endpoint and route end. The constructor takes the window bounds from
 * the request and the cache dictionaries from storage once, and the lookups then only read them. A
 * missing key never throws. Link volumes fall back to a zero-filled volume, lane lookups to shared
 * empty maps and object-keyed lookups to a fresh empty volume. Compositions return null, so
 * callers must check that case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using VHelper;

public sealed class VehicleInputData
{
    /// <summary>
    /// Returned as read-only views for links without lane data, so every miss gets the same
    /// instance.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, VehicleVolumes> emptyLaneVolumes =
        new Dictionary<int, VehicleVolumes>();

    private static readonly IReadOnlyDictionary<int, Dictionary<string, double>> emptyLaneCompositions =
        new Dictionary<int, Dictionary<string, double>>();

    /// <summary>
    /// Keyed by link id; the lane maps below add an int lane key under each link.
    /// </summary>
    private readonly Dictionary<long, VehicleVolumes> linkVolumes;

    private readonly Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>> linkCompositions;

    private readonly Dictionary<long, Dictionary<int, VehicleVolumes>> laneVolumes;

    private readonly Dictionary<long, Dictionary<int, Dictionary<string, double>>> laneCompositions;

    /// <summary>
    /// Keyed by the model objects themselves, so lookups rely on those types' equality.
    /// </summary>
    private readonly Dictionary<VISSIMParkingLot, VehicleVolumes> parkingLotVolumes;

    private readonly Dictionary<VehicleInput, VehicleVolumes> zoneVolumes;

    private readonly Dictionary<VehicleInput2, VehicleVolumes> endpointVolumes;

    private readonly Dictionary<VehicleInput2, VehicleVolumes> secondaryEndpointVolumes;

    private readonly Dictionary<VISSIMRouteEndMarker, VehicleVolumes> routeEndVolumes;

    /// <summary>
    /// Used only to build zero-filled volumes for links that have no recorded data.
    /// </summary>
    private readonly List<VISSIMVehicleType> vehicleTypes;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly int startTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly int endTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly bool cumulative;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly bool relative;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly string warning;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly IReadOnlyCollection<long> linkIds;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly GlobalSettings2 inputSettings;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]

    private readonly IReadOnlyDictionary<RouteKey, VehicleVolumes> routeVolumes;

    internal VehicleInputData(ResultCache storage,
                              SignalTimings request,
                              bool isCumulative,
                              bool isRelative,
                              string warning,
                              IReadOnlyCollection<long> emptyPath)
    {
        // The request is checked first, so a null request throws before any field is assigned.
        var flag = request == null;

        if (flag)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Start and end come from the request's GetMinGreen and GetMaxGreen values.
        startTime = request.GetMinGreen();
        endTime = request.GetMaxGreen();
        cumulative = isCumulative;
        relative = isRelative;
        this.warning = warning;
        // A null link list becomes an empty array, so GetLinkIds never returns null.
        linkIds = emptyPath ?? new long[0];
        inputSettings = storage.GetGlobalSettings();
        vehicleTypes = storage.GetVehicleTypes();
        parkingLotVolumes = storage.GetParkingLotCache();
        zoneVolumes = storage.GetZoneCache();
        linkVolumes = storage.GetByIdCache();
        linkCompositions = storage.GetNestedRateCache();
        endpointVolumes = storage.GetConnectorCache();
        secondaryEndpointVolumes = storage.GetConnectorSecondaryCache();
        routeEndVolumes = storage.GetRouteEndMarkerCache();
        routeVolumes = storage.GetRouteKeyCache();
        laneVolumes = storage.GetByIdAndIndexCache();
        laneCompositions = storage.GetByIdIndexNameCache();
    }

    public int StartTime => startTime;

    public int EndTime => endTime;

    public bool IsCumulative() => cumulative;

    public bool IsRelative() => relative;

    public string Warning => warning;

    public IReadOnlyCollection<long> GetLinkIds() => linkIds;

    public GlobalSettings2 GetInputSettings() => inputSettings;

    public IReadOnlyDictionary<RouteKey, VehicleVolumes> GetRouteVolumes() => routeVolumes;

    /// <summary>
    /// Read the volumes for a specific link. Returns an empty volume set when
    /// the link has none recorded.
    /// </summary>
    public VehicleVolumes GetVolumeForLink(long linkId)
    {
        VehicleVolumes stat;
        // Each miss builds a new volume with a 0 entry for every vehicle type, so changes made to
        // it are not kept.
        return linkVolumes.TryGetValue(linkId, out stat) ? stat
            : CreateEmptyVolume(vehicleTypes);
    }

    internal IReadOnlyDictionary<string, IReadOnlyDictionary<int, double>> GetCompositions(long linkId)
    {
        Dictionary<string, IReadOnlyDictionary<int, double>> breakdown;
        // Unlike the lane lookups, a missing link gives null here.
        return linkCompositions.TryGetValue(linkId, out breakdown) ? breakdown : null;
    }

    public IReadOnlyDictionary<int, VehicleVolumes> GetLaneVolumes(long linkId)
    {
        Dictionary<int, VehicleVolumes> perLane;
        return laneVolumes.TryGetValue(linkId, out perLane) ? perLane : emptyLaneVolumes;
    }

    public IReadOnlyDictionary<int, Dictionary<string, double>> GetLaneCompositions(long linkId)
    {
        Dictionary<int, Dictionary<string, double>> perLane;
        return laneCompositions.TryGetValue(linkId, out perLane) ? perLane : emptyLaneCompositions;
    }

    public VehicleVolumes GetParkingLotVolume(VISSIMParkingLot parkingLot)
        => CreateOrGet(parkingLotVolumes, parkingLot);

    public VehicleVolumes GetZoneVolume(VehicleInput input)
        => CreateOrGet(zoneVolumes, input);

    public VehicleVolumes GetEndpointVolume(VehicleInput2 input)
        => CreateOrGet(endpointVolumes, input);

    public VehicleVolumes GetSecondaryEndpointVolume(VehicleInput2 input)
        => CreateOrGet(secondaryEndpointVolumes, input);

    public VehicleVolumes GetRouteEndVolume(VISSIMRouteEndMarker marker)
        => CreateOrGet(routeEndVolumes, marker);

    /// <summary>
    /// An empty type list gives a volume with no entries. A repeated type ID writes 0 again to the
    /// same entry.
    /// </summary>
    internal static VehicleVolumes CreateEmptyVolume(IEnumerable<VISSIMVehicleType> types)
    {
        var stat = new VehicleVolumes();

        foreach (var type in types)
        {
            stat.VolumebyVehicleType[type.ID] = 0;
        }

        return stat;
    }

    private static VehicleVolumes CreateOrGet<TKey>(Dictionary<TKey, VehicleVolumes> source,
                                                    TKey key)
    {
        VehicleVolumes stat;
        // A null key goes straight to a new empty volume, because Dictionary.TryGetValue throws on
        // a null key. A missing key also gets a new volume, built without the per-type zero
        // entries that CreateEmptyVolume adds.
        return !ReferenceEquals(key, null) && source.TryGetValue(key, out stat) ? stat : new VehicleVolumes();
    }
}
