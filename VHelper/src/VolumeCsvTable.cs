/*
 * Parses a CSV table of per-road, per-vehicle-type volumes and writes it into a VISSIMNetwork's
 * hourly volumes. Load reads the header first and maps every column that is not a fixed column to
 * a vehicle type of the network. It then checks each row's mode flag, road ID and values, and
 * keeps only roads the network has. ApplyVolumes runs afterwards on the returned instance and
 * copies the kept values onto the roads. All rows must share one mode, and the instance records
 * that mode as its completeness flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using VHelper;

internal sealed class VolumeCsvTable
{
    /// <summary>
    /// Set once, at the end of Load. It is true only when the file has a Placeholder column and its
    /// rows use the alternate mode value.
    /// </summary>
    private bool isComplete;

    private readonly Dictionary<long, VehicleVolumes> entriesByRoadId = new Dictionary<long, VehicleVolumes>();

    /// <summary>
    /// Returns the live dictionary, not a copy. Load fills it through this method, and changes a
    /// caller makes here are what ApplyVolumes later writes.
    /// </summary>
    internal Dictionary<long, VehicleVolumes> GetRecords()
    {
        return entriesByRoadId;
    }

    internal bool IsComplete()
    {
        return isComplete;
    }

    private void SetIsComplete(bool value)
    {
        isComplete = value;
    }

    internal static VolumeCsvTable Load(TextReader reader, VISSIMNetwork network)
    {
        var profile = new VolumeCsvTable();
        // The leaveOpen argument is true, so disposing the CsvReader leaves the caller's
        // TextReader open, and the caller must close it.
        using var csv = new CsvReader(reader, CultureInfo.InvariantCulture, true);

        // The first Read loads the header row. Empty input throws here, before any header lookup.
        if (!csv.Read())
        {
            throw new FormatException(RuntimeGuard.Lookup(1924401404));
        }

        csv.ReadHeader();
        // Headers are trimmed and compared case-insensitively, so " RoadID " still matches the
        // roadid column.
        var headerFields = csv.HeaderRecord.Select(header => header.Trim()).ToArray();
        var roadIdIndex = Array.FindIndex(headerFields, header => header.Equals("roadid", StringComparison.OrdinalIgnoreCase));
        var placeholderIndex = Array.FindIndex(headerFields, header => header.Equals("Placeholder", StringComparison.OrdinalIgnoreCase));
        var earlyHourTonsIndex = Array.FindIndex(headerFields, header => header.Equals("earlyhourtons", StringComparison.OrdinalIgnoreCase));

        if (roadIdIndex < 0)
        {
            throw new FormatException(RuntimeGuard.Lookup(1924401372));
        }

        // Columns named in this set are never read as vehicle types. When a Placeholder column
        // exists, more names are added, and those columns are skipped too.
        var fixedColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            RuntimeGuard.Lookup(1924535370), RuntimeGuard.Lookup(1924400644), RuntimeGuard.Lookup(1924401190)
        };

        if (placeholderIndex >= 0)
        {
            fixedColumns.UnionWith(new[]
            {
                RuntimeGuard.Lookup(1924400869), RuntimeGuard.Lookup(1924400878), RuntimeGuard.Lookup(1924400836),
                RuntimeGuard.Lookup(1924400688), RuntimeGuard.Lookup(1924547556), RuntimeGuard.Lookup(1924535721),
                RuntimeGuard.Lookup(1924584641), RuntimeGuard.Lookup(1924401183), RuntimeGuard.Lookup(1924401167),
                RuntimeGuard.Lookup(1924401277), RuntimeGuard.Lookup(1924401260), RuntimeGuard.Lookup(1924400176),
                RuntimeGuard.Lookup(1924400169)
            });
        }

        // Maps column position to vehicle type ID. The name lookup comes first; if it fails, the
        // text before the separator is parsed as a number. For example, a leading "630" maps to
        // type 630 only if the network has a vehicle type numbered 630.
        Dictionary<int, int> vehicleColumns = new Dictionary<int, int>();
        for (var i = 0; i < headerFields.Length; i++)
        {
            var columnName = headerFields[i];
            if (fixedColumns.Contains(columnName))
            {
                continue;
            }

            var vehicleTypeId = network.GetVehicleTypeIDfromName(columnName);
            if (vehicleTypeId < 0 && int.TryParse(columnName.Split(new[] { RuntimeGuard.Lookup(1924558216) }, StringSplitOptions.None)[0], out var parsedVehicleTypeId) &&
                network.VehicleTypes.Any(vehicleType => vehicleType.ID == parsedVehicleTypeId))
            {
                vehicleTypeId = parsedVehicleTypeId;
            }

            if (vehicleTypeId < 0)
            {
                throw new FormatException(RuntimeGuard.Lookup(1924401245) + columnName);
            }

            // Rejects two columns that resolve to the same type, for example one matched by name
            // and one by number. Otherwise the later column would overwrite the earlier one in
            // each entry.
            if (vehicleColumns.ContainsValue(vehicleTypeId))
            {
                throw new FormatException(RuntimeGuard.Lookup(1924401593) + columnName);
            }

            vehicleColumns.Add(i, vehicleTypeId);
        }

        if (vehicleColumns.Count == 0)
        {
            throw new FormatException(RuntimeGuard.Lookup(1924401543));
        }

        // Holds the mode of the first counted row, and every later counted row must match it. Rows
        // skipped by their mode value are not counted; rows for roads the network lacks are
        // counted.
        bool? previousMode = null;
        while (csv.Read())
        {
            var isAlternateMode = false;
            // Without a Placeholder column every row is in normal mode. With one, a single value
            // skips the row, two values select normal or alternate mode, and any other value
            // throws. The earlyhourtons column must then exist and equal DemandBuilder2.FormatFlag
            // for the chosen mode.
            if (placeholderIndex >= 0)
            {
                var rawMode = csv.GetField(placeholderIndex)?.Trim();
                if (rawMode == RuntimeGuard.Lookup(1924584641))
                {
                    continue;
                }

                if (rawMode != RuntimeGuard.Lookup(1924400515) && rawMode != RuntimeGuard.Lookup(1924400753))
                {
                    throw new FormatException(RuntimeGuard.Lookup(1924401627) + rawMode);
                }

                isAlternateMode = rawMode == RuntimeGuard.Lookup(1924400753);
                if (earlyHourTonsIndex < 0 || csv.GetField(earlyHourTonsIndex)?.Trim() != DemandBuilder2.FormatFlag(isAlternateMode))
                {
                    throw new FormatException(RuntimeGuard.Lookup(1924401444));
                }
            }

            if (previousMode.HasValue && previousMode.Value != isAlternateMode)
            {
                throw new FormatException(RuntimeGuard.Lookup(1924401524));
            }

            previousMode = isAlternateMode;

            if (!long.TryParse(csv.GetField(roadIdIndex), NumberStyles.Integer, CultureInfo.InvariantCulture, out var roadId))
            {
                throw new FormatException(RuntimeGuard.Lookup(1924401846));
            }

            var entry = new VehicleVolumes();
            foreach (var vehicleColumn in vehicleColumns)
            {
                var rawVolume = csv.GetField(vehicleColumn.Key);
                // Invariant culture is tried first and current culture second. So "1.5" always
                // parses, and "1,5" parses only where the current culture uses a comma decimal
                // separator. NaN and infinities are rejected even when parsing succeeds.
                if (!double.TryParse(rawVolume, NumberStyles.Float, CultureInfo.InvariantCulture, out var volume) &&
                    !double.TryParse(rawVolume, NumberStyles.Float, CultureInfo.CurrentCulture, out volume) ||
                    double.IsNaN(volume) || double.IsInfinity(volume))
                {
                    throw new FormatException(string.Concat(
                        RuntimeGuard.Lookup(1924401809),
                        roadId.ToString(),
                        RuntimeGuard.Lookup(1924401910),
                        vehicleColumn.Value.ToString(),
                        RuntimeGuard.Lookup(1924545334)));
                }

                entry[vehicleColumn.Value] = volume;
            }

            // The road check comes after value parsing, so a bad value on a road the network lacks
            // still fails the whole load. Once parsed, such rows are dropped without an error.
            if (!network.LinkConnectorsDict.ContainsKey(roadId))
            {
                continue;
            }

            // Among kept roads, a repeated road ID throws instead of replacing the first row.
            if (profile.GetRecords().ContainsKey(roadId))
            {
                throw new FormatException(RuntimeGuard.Lookup(1924401900) + roadId.ToString() + RuntimeGuard.Lookup(1924545334));
            }

            profile.GetRecords().Add(roadId, entry);
        }

        // Throws when no row names a road the network has.
        if (profile.GetRecords().Count == 0)
        {
            throw new FormatException(RuntimeGuard.Lookup(1924401726));
        }

        // At least one row was kept, so previousMode has a value here, and it is the single mode
        // shared by all counted rows.
        profile.SetIsComplete(previousMode.GetValueOrDefault());

        return profile;
    }

    /// <summary>
    /// Clears the network's user-defined volumes, then sets one hourly value per vehicle type
    /// column for each kept road. Vehicle types with no column in the file are not written here.
    /// </summary>
    internal void ApplyVolumes(VISSIMNetwork network)
    {
        network.ClearUserDefinedVolume();

        foreach (var entry in GetRecords())
        {
            foreach (var volume in entry.Value.VolumebyVehicleType)
            {
                network.GetRoad(entry.Key).GetOwnVolume()[volume.Key] = volume.Value;
            }
        }
    }
}
