/*
 * The demand matrices of one corridor, built from its OD zones before balancing: one row and one
 * column per zone, named by zone id. A pair is usable when the origin zone accepts origins, the
 * destination zone accepts destinations, they differ and the corridor router finds a route between
 * them for the demand class. Seed values come from the calibration matrix (matched by zone id) for
 * usable pairs; row and column targets are the zones' volumes, with internal transfers reassigned
 * by CorridorResultAssigner when that is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal sealed class CorridorMatrices
{
    private List<string> zoneNames;

    private double[,] values;

    private bool[,] connectedFlags;

    private CalibrationResult odMatrices;

    /// <summary>
    /// True when the assigner changed the targets of internal transfers.
    /// </summary>
    private bool isAdjusted;

    private CorridorMatrices()
    {
    }

    internal IList<string> GetZoneNames() => zoneNames;

    internal double[,] GetValues() => values;

    internal bool[,] GetConnectedFlags() => connectedFlags;

    internal CalibrationResult GetOdMatrices() => odMatrices;

    internal bool GetIsAdjusted() => isAdjusted;

    /// <summary>
    /// 1 for a usable pair and 0 otherwise, as the feasibility grid shows it.
    /// </summary>
    internal double[,] GetDistanceMatrix()
    {
        int count = zoneNames.Count;
        double[,] matrix = new double[count, count];
        for (int row = 0; row < count; row++)
        {
            for (int column = 0; column < count; column++)
            {
                matrix[row, column] = connectedFlags[row, column] ? 1d : 0d;
            }
        }
        return matrix;
    }

    /// <summary>
    /// False without a router; otherwise the pair must be an origin and a distinct destination
    /// with a route for the demand class.
    /// </summary>
    internal static bool EvaluateCorridorPair(CorridorRouter router, NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
    {
        return router != null && origin != null && destination != null
            && origin.AcceptsOrigin() && destination.AcceptsDestination()
            && origin.ZoneId != destination.ZoneId
            && router.HasRoute(origin, destination, demandClass);
    }

    internal static bool TryBuildMatrices(IList<NetworkElement> records, CorridorRouter router, FreewayCorridorDefinition corridor, CorridorDemandClass demandClass, bool isEnabled, RoutingEnums.VehicleClass mode, CalibrationResult state, CorridorResultAssigner assigner, out CorridorMatrices matrices, out string message)
    {
        matrices = null;
        message = null;
        List<NetworkElement> zones = records.Where(record => record != null).ToList();
        if (zones.Count == 0)
        {
            message = "No corridor OD zones are loaded.";
            return false;
        }

        if (router == null || corridor == null)
        {
            message = "The corridor has no route network.";
            return false;
        }

        int count = zones.Count;
        // Calibration rows and columns are found by zone id, ignoring case.
        Dictionary<string, int> stateIndexByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; state != null && i < state.NameCount(); i++)
        {
            stateIndexByName[state.GetNames()[i]] = i;
        }

        int?[] zoneIndices = new int?[count];
        List<string> names = new List<string>(count);
        for (int i = 0; i < count; i++)
        {
            names.Add(zones[i].ZoneId.ToString(CultureInfo.InvariantCulture));
            if (stateIndexByName.TryGetValue(names[i], out int stateIndex))
            {
                zoneIndices[i] = stateIndex;
            }
        }

        double[,] seed = new double[count, count];
        bool[,] connected = new bool[count, count];
        for (int row = 0; row < count; row++)
        {
            for (int column = 0; column < count; column++)
            {
                connected[row, column] = EvaluateCorridorPair(router, zones[row], zones[column], demandClass);
                if (connected[row, column] && zoneIndices[row].HasValue && zoneIndices[column].HasValue)
                {
                    seed[row, column] = Math.Max(0d, state.GetDistance(zoneIndices[row].Value, zoneIndices[column].Value));
                }
            }
        }

        double[] originDemands = zones.Select(zone => zone.AcceptsOrigin() ? zone.GetVolume().GetValueOrDefault() : 0d).ToArray();
        double[] destinationDemands = zones.Select(zone => zone.AcceptsDestination() ? zone.GetVolume().GetValueOrDefault() : 0d).ToArray();
        bool adjusted = false;
        if (isEnabled && assigner != null)
        {
            assigner.BuildSummaryText(zones, state, zoneIndices, originDemands, destinationDemands, mode, out adjusted);
        }

        matrices = new CorridorMatrices();
        matrices.zoneNames = names;
        matrices.values = seed;
        matrices.connectedFlags = connected;
        matrices.isAdjusted = adjusted;
        matrices.odMatrices = new CalibrationResult(names, seed, connected, originDemands.Select(value => (double?)value).ToArray(), destinationDemands.Select(value => (double?)value).ToArray());
        return true;
    }
}
