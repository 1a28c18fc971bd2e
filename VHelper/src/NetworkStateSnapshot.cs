/*
 * Captures chosen parts of the network state so they can be put back later: per-link capacity and
 * type-id maps, per-node detector maps, the file's street-light data and per-link value maps.
 * Capture copies each chosen part into dictionaries keyed by link or node ID and clones the
 * capacity and detector objects. Restore clears the same parts on the given network and refills
 * them from those copies, cloning again. Only parts flagged at capture time are touched on
 * restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

/// <summary>保存并恢复路网连接器、节点及路灯数据的状态。</summary>
internal sealed class NetworkStateSnapshot
{
    private readonly Dictionary<long, Dictionary<int, CapacityByVehicleType>> _capacities;
    private readonly Dictionary<long, Dictionary<int, Segment2>> _detectors;
    private readonly Dictionary<long, Dictionary<int, double>> _values;
    private readonly Snapshot _streetLightData;
    /// <summary>
    /// Capture-time flags; Restore acts only on the parts that were saved.
    /// </summary>
    private readonly bool _includeCapacities;
    private readonly bool _includeDetectors;
    private readonly bool _includeStreetLights;
    private readonly bool _includeValues;
    /// <summary>
    /// Type ids are stored only for links that had any, so a link missing here is restored with an
    /// empty map.
    /// </summary>
    private readonly Dictionary<long, Dictionary<int, int>> _typeIds = new Dictionary<long, Dictionary<int, int>>();

    private NetworkStateSnapshot(VISSIMNetwork network, VHelperFile file, bool includeCapacities,
        bool includeDetectors, bool includeStreetLights, bool includeValues)
    {
        _includeCapacities = includeCapacities;
        _includeDetectors = includeDetectors;
        _includeStreetLights = includeStreetLights;
        _includeValues = includeValues;
        _capacities = new Dictionary<long, Dictionary<int, CapacityByVehicleType>>();
        _detectors = new Dictionary<long, Dictionary<int, Segment2>>();
        _values = new Dictionary<long, Dictionary<int, double>>();
        // A null network or file skips the parts that need it, and their dictionaries stay empty.
        if (includeCapacities && network != null)
        {
            foreach (LinkModel link in network.LinkConnectorsDict.Values)
            {
                _capacities[link.ID] = link.GetMapItems().ToDictionary(pair => pair.Key, pair => Clone(pair.Value));
                if (link.GetTypeIdsByKey().Count > 0)
                {
                    _typeIds[link.ID] = new Dictionary<int, int>(link.GetTypeIdsByKey());
                }
            }
        }
        if (includeDetectors && network != null)
        {
            foreach (Intersection node in network.Nodes.Values)
            {
                _detectors[node.ID] = node.GetDetectors().ToDictionary(pair => pair.Key, pair => Clone(pair.Value));
            }
        }
        if (includeStreetLights && file != null)
        {
            // Stored exactly as the file holds it; Clone is not applied to this data.
            _streetLightData = file.StreetLightODData;
        }
        if (includeValues && network != null)
        {
            foreach (LinkModel link in network.LinkConnectorsDict.Values)
            {
                // Values are copied into a new dictionary, so later edits to the link's map do not
                // reach the snapshot.
                _values[link.ID] = new Dictionary<int, double>(link.GetValuesByKey());
            }
        }
    }

    /// <summary>
    /// Entry point to the private constructor; the flags choose which parts are saved.
    /// </summary>
    public static NetworkStateSnapshot Capture(VISSIMNetwork network, VHelperFile file, bool includeCapacities,
        bool includeDetectors, bool includeStreetLights, bool includeValues)
    {
        return new NetworkStateSnapshot(network, file, includeCapacities, includeDetectors, includeStreetLights,
            includeValues);
    }

    /// <summary>
    /// Links or nodes created after capture end up empty in the restored parts, and snapshot
    /// entries whose ID no longer exists are ignored.
    /// </summary>
    public void Restore(VISSIMNetwork network, VHelperFile file)
    {
        if (_includeCapacities && network != null)
        {
            foreach (LinkModel link in network.LinkConnectorsDict.Values)
            {
                // Clearing first means keys added since capture are removed rather than merged.
                link.GetMapItems().Clear();
                link.GetTypeIdsByKey().Clear();
                if (_typeIds.TryGetValue(link.ID, out var typeIds))
                {
                    foreach (KeyValuePair<int, int> pair in typeIds)
                    {
                        link.GetTypeIdsByKey()[pair.Key] = pair.Value;
                    }
                }
                if (_capacities.TryGetValue(link.ID, out var capacities))
                {
                    foreach (KeyValuePair<int, CapacityByVehicleType> pair in capacities)
                    {
                        // Cloning again keeps the snapshot's copy apart from the live object, so a
                        // second Restore starts from the same values.
                        link.GetMapItems()[pair.Key] = Clone(pair.Value);
                    }
                }
            }
        }
        if (_includeDetectors && network != null)
        {
            foreach (Intersection node in network.Nodes.Values)
            {
                node.GetDetectors().Clear();
                if (_detectors.TryGetValue(node.ID, out var detectors))
                {
                    foreach (KeyValuePair<int, Segment2> pair in detectors)
                    {
                        node.GetDetectors()[pair.Key] = Clone(pair.Value);
                    }
                }
            }
        }
        if (_includeStreetLights && file != null)
        {
            file.StreetLightODData = _streetLightData;
        }
        if (_includeValues && network != null)
        {
            foreach (LinkModel link in network.LinkConnectorsDict.Values)
            {
                link.GetValuesByKey().Clear();
                if (_values.TryGetValue(link.ID, out var values))
                {
                    foreach (KeyValuePair<int, double> pair in values)
                    {
                        link.GetValuesByKey()[pair.Key] = pair.Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the four capacity values one by one; null stays null.
    /// </summary>
    private static CapacityByVehicleType Clone(CapacityByVehicleType source)
    {
        if (source == null)
        {
            return null;
        }
        var copy = new CapacityByVehicleType();
        copy.SetDefaultCapacity(source.GetDefaultCapacity());
        copy.SetTruckCapacity(source.GetTruckCapacity());
        copy.SetGeneralPurposeCapacity(source.GetGeneralPurposeCapacity());
        copy.SetExpressCapacity(source.GetExpressCapacity());
        return copy;
    }

    private static Segment2 Clone(Segment2 source)
    {
        if (source == null)
        {
            return null;
        }
        var copy = new Segment2();
        copy.Label(source.Label());
        copy.StartTime = source.StartTime;
        copy.EndTime = source.EndTime;
        // Both lookups are rebuilt with a case-insensitive comparer whatever comparer the source
        // used, and a null lookup becomes an empty one.
        copy.SetLookup(source.GetLookup() == null
            ? new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, int>(source.GetLookup(), StringComparer.OrdinalIgnoreCase));
        copy.SetIgnoreCaseLookup(source.GetIgnoreCaseLookup() == null
            ? new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, int>(source.GetIgnoreCaseLookup(), StringComparer.OrdinalIgnoreCase));
        return copy;
    }
}
