/*
 * Caches vehicle volume objects for one network, keyed by vehicle input id (with optional time
 * index), parking lot, zone input, connector input, route end marker and route key. The vehicle
 * type list is copied once at construction, and each lookup creates an empty volume sized to those
 * types on first request, so later calls for the same key return the same shared object. The
 * nested rate caches have no get-or-create helper and are filled by callers through their getters.
 * CreateVariant hands this cache to a new VehicleInputData together with its arguments.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed class ResultCache
{
    /// <summary>
    /// Copied with ToList at construction, so every empty volume is built from the types present
    /// then, not from later changes to the network.
    /// </summary>
    private readonly List<VISSIMVehicleType> vTypes;
    /// <summary>
    /// Null until SetGlobalSettings is called; nothing here sets it.
    /// </summary>
    private GlobalSettings2 globalSettings;

    private Dictionary<long, VehicleVolumes> vehicleInputFlowRelated;
    private Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>> vehicleInputFlowRelatedMultiTypeRates;
    private Dictionary<long, Dictionary<int, VehicleVolumes>> vehicleInputFlowRelatedTypeTimeSeries;
    private Dictionary<long, Dictionary<int, Dictionary<string, double>>> vehicleInputFlowRelatedMultiTypeTimeSeriesRates;

    /// <summary>
    /// Object-keyed caches look entries up with each key type's own equality.
    /// </summary>
    private Dictionary<VISSIMParkingLot, VehicleVolumes> parkingLotSpaceRelated;
    private Dictionary<VehicleInput, VehicleVolumes> zoneRelated;
    private Dictionary<VehicleInput2, VehicleVolumes> connectorRelated;
    private Dictionary<VehicleInput2, VehicleVolumes> connectorSecondaryRelated;
    private Dictionary<VISSIMRouteEndMarker, VehicleVolumes> routeEndMarkerRelated;
    private Dictionary<RouteKey, VehicleVolumes> staticRouteRelated;

    internal ResultCache(VISSIMNetwork net)
    {
        this.vTypes = net.VehicleTypes.ToList();

        this.vehicleInputFlowRelated = new Dictionary<long, VehicleVolumes>();
        this.vehicleInputFlowRelatedMultiTypeRates = new Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>>();
        this.vehicleInputFlowRelatedTypeTimeSeries = new Dictionary<long, Dictionary<int, VehicleVolumes>>();
        this.vehicleInputFlowRelatedMultiTypeTimeSeriesRates = new Dictionary<long, Dictionary<int, Dictionary<string, double>>>();
        this.parkingLotSpaceRelated = new Dictionary<VISSIMParkingLot, VehicleVolumes>();
        this.zoneRelated = new Dictionary<VehicleInput, VehicleVolumes>();
        this.connectorRelated = new Dictionary<VehicleInput2, VehicleVolumes>();
        this.connectorSecondaryRelated = new Dictionary<VehicleInput2, VehicleVolumes>();
        this.routeEndMarkerRelated = new Dictionary<VISSIMRouteEndMarker, VehicleVolumes>();
        this.staticRouteRelated = new Dictionary<RouteKey, VehicleVolumes>();
    }

    internal List<VISSIMVehicleType> GetVehicleTypes() => vTypes;

    internal Dictionary<long, VehicleVolumes> GetByIdCache() => vehicleInputFlowRelated;

    internal Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>> GetNestedRateCache() => vehicleInputFlowRelatedMultiTypeRates;

    internal Dictionary<long, Dictionary<int, VehicleVolumes>> GetByIdAndIndexCache() => vehicleInputFlowRelatedTypeTimeSeries;

    internal Dictionary<long, Dictionary<int, Dictionary<string, double>>> GetByIdIndexNameCache() => vehicleInputFlowRelatedMultiTypeTimeSeriesRates;

    internal Dictionary<VISSIMParkingLot, VehicleVolumes> GetParkingLotCache() => parkingLotSpaceRelated;

    internal Dictionary<VehicleInput, VehicleVolumes> GetZoneCache() => zoneRelated;

    internal Dictionary<VehicleInput2, VehicleVolumes> GetConnectorCache() => connectorRelated;

    internal Dictionary<VehicleInput2, VehicleVolumes> GetConnectorSecondaryCache() => connectorSecondaryRelated;

    internal Dictionary<VISSIMRouteEndMarker, VehicleVolumes> GetRouteEndMarkerCache() => routeEndMarkerRelated;

    internal Dictionary<RouteKey, VehicleVolumes> GetRouteKeyCache() => staticRouteRelated;

    /// <summary>
    /// Stores the given dictionary itself, so entries of the previous cache are no longer reachable
    /// here and later edits to the passed dictionary show up in this cache.
    /// </summary>
    internal void SetRouteKeyCache(Dictionary<RouteKey, VehicleVolumes> cache) => staticRouteRelated = cache;

    internal GlobalSettings2 GetGlobalSettings() => globalSettings;

    internal void SetGlobalSettings(GlobalSettings2 settings) => globalSettings = settings;

    /// <summary>
    /// Returns the same volume object for a given id on every call, creating it on the first.
    /// </summary>
    internal VehicleVolumes GetCacheById(long id) => GetOrCreate(GetByIdCache(), id);

    internal VehicleVolumes GetCacheByIdAndIndex(long id, int index) => GetOrCreate(GetOrCreateIndexCache(id), index);

    /// <summary>
    /// Adds the inner dictionary on first use; on an empty cache, GetCacheByIdAndIndex(5, 2) leaves
    /// id 5 mapped to an inner dictionary with index 2 mapped to a new empty volume.
    /// </summary>
    internal Dictionary<int, VehicleVolumes> GetOrCreateIndexCache(long id)
    {
        if (!GetByIdAndIndexCache().TryGetValue(id, out Dictionary<int, VehicleVolumes> cache))
            GetByIdAndIndexCache().Add(id, cache = new Dictionary<int, VehicleVolumes>());

        return cache;
    }

    internal VehicleVolumes GetParkingLotValue(VISSIMParkingLot parkingLot) => GetOrCreate(GetParkingLotCache(), parkingLot);

    internal VehicleVolumes GetZoneValue(VehicleInput input) => GetOrCreate(GetZoneCache(), input);

    internal VehicleVolumes GetConnectorValue(VehicleInput2 input) => GetOrCreate(GetConnectorCache(), input);

    internal VehicleVolumes GetConnectorSecondaryValue(VehicleInput2 input) => GetOrCreate(GetConnectorSecondaryCache(), input);

    internal VehicleVolumes GetRouteEndMarkerValue(VISSIMRouteEndMarker marker) => GetOrCreate(GetRouteEndMarkerCache(), marker);

    internal VehicleInputData CreateVariant(SignalTimings timings, bool primary, bool secondary, string vehicleTypeCode, IReadOnlyCollection<long> routeNumbers)
    {
        return new VehicleInputData(this, timings, primary, secondary, vehicleTypeCode, routeNumbers);
    }

    /// <summary>
    /// Shared lazy creation for every single-level cache; a null key makes the Dictionary lookup
    /// throw ArgumentNullException.
    /// </summary>
    private VehicleVolumes GetOrCreate<TKey>(Dictionary<TKey, VehicleVolumes> cache, TKey key)
    {
        if (!cache.TryGetValue(key, out VehicleVolumes volumes))
            cache.Add(key, volumes = VehicleInputData.CreateEmptyVolume(GetVehicleTypes()));

        return volumes;
    }
}
