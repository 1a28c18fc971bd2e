/*
 * The six result stages' handlers, in the order of the stages table: links, nodes, queue counters,
 * travel times, data collections and network performance. Each file handler reads its records
 * from the results databases in the results folder into the matching table of the NetworkData,
 * and each row handler turns that table into ResultRows with the object number as the object id.
 * A results database table belongs to a stage when its columns carry the key properties of the
 * stage's record type; its columns are matched to the record's properties by name, ignoring case,
 * through SqliteHelper's property map and value conversion. ReadRuns reads the run log the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using VHelper;
using VHelper.Api;

internal static partial class ResultProcessor
{
    /// <summary>
    /// The columns a table must have to hold link segment results (one row per run, link, lane,
    /// segment and interval).
    /// </summary>
    private static readonly string[] LaneSampleColumns = ["SimRun", "LinkID", "LaneID", "SegStartDistance", "StartTime"];

    private static readonly string[] NodeColumns = ["SimRun", "NodeID", "FromLink", "ToLink", "StartTime"];

    private static readonly string[] QueueCounterColumns = ["SimRun", "QCID", "StartTime"];

    private static readonly string[] TravelTimeColumns = ["SimRun", "ID", "StartTime", "TravelTime"];

    private static readonly string[] DataCollectionColumns = ["SimRun", "ID", "StartTime", "SpeedArithmetic"];

    private static readonly string[] NetworkPerformanceColumns = ["SimRun", "StartTime", "TotalTravelTime"];

    /// <summary>
    /// The columns of the run log, one row per simulation run.
    /// </summary>
    private static readonly string[] SimulationRunColumns = ["NO", "TIMESTAMP", "RANDSEED"];

    /// <summary>
    /// Reads the records of one stage from every results database in the folder, in file name
    /// order, and hands them to load. A failure to open or read a database is returned as an
    /// error naming the folder, and load is not called.
    /// </summary>
    private static ErrorResult LoadStage<T>(ResultCode code, string typeName, string folder, string[] keyColumns, Action<List<T>> load) where T : new()
    {
        List<T> records;
        try
        {
            records = ReadResultTables<T>(folder, keyColumns);
        }
        catch (Exception ex)
        {
            return ErrorResult.CreateFromError(folder, ex, "The " + typeName + " results could not be read.");
        }

        load(records);
        return new ErrorResult(code, null, null, null);
    }

    /// <summary>
    /// The simulation runs of the run log in the folder's results databases, as the simulator
    /// recorded them; a failure to read them is added to messages and gives no runs.
    /// </summary>
    internal static List<SimulationRun> ReadRuns(string folder, List<string> messages)
    {
        var runs = new List<SimulationRun>();
        CollectResultMessage(LoadStage<SIMULATIONRUN>(ResultCode.None, "simulation run", folder, SimulationRunColumns, rows => runs.AddRange(rows.Select(row => new SimulationRun { Run = FormatNumber(row.NO), RandomSeed = row.RANDSEED, Timestamp = row.TIMESTAMP, VissimVersion = row.VISSIMVER, Comment = row.COMMENT }))), messages);
        return runs;
    }

    private static List<T> ReadResultTables<T>(string folder, string[] keyColumns) where T : new()
    {
        var records = new List<T>();
        foreach (var path in Directory.GetFiles(folder, RuntimeGuard.Lookup(1924534946)).OrderBy(file => file, StringComparer.OrdinalIgnoreCase))
        {
            using (var connection = SqliteHelper.OpenReadOnly(path))
            {
                foreach (var table in ListTables(connection))
                {
                    records.AddRange(ReadTable<T>(connection, table, keyColumns));
                }
            }
        }

        return records;
    }

    private static List<string> ListTables(SQLiteConnection connection)
    {
        var tables = new List<string>();
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name";
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    tables.Add(reader.GetString(0));
                }
            }
        }

        return tables;
    }

    /// <summary>
    /// A table lacking any of the key columns gives no records. Columns without a writable
    /// property of the same name are skipped, and a NULL cell leaves the property at its default.
    /// </summary>
    private static List<T> ReadTable<T>(SQLiteConnection connection, string table, string[] keyColumns) where T : new()
    {
        var records = new List<T>();
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT * FROM \"" + table.Replace("\"", "\"\"") + "\"";
            using (var reader = command.ExecuteReader())
            {
                var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                if (!keyColumns.All(key => names.Contains(key, StringComparer.OrdinalIgnoreCase)))
                {
                    return records;
                }

                var map = new List<KeyValuePair<int, PropertyInfo>>();
                for (int i = 0; i < names.Count; i++)
                {
                    if (SqliteHelper.PropertyCache<T>.WritableProperties.TryGetValue(names[i], out var property))
                    {
                        map.Add(new KeyValuePair<int, PropertyInfo>(i, property));
                    }
                }

                while (reader.Read())
                {
                    T record = new T();
                    foreach (var pair in map)
                    {
                        if (reader.IsDBNull(pair.Key))
                        {
                            continue;
                        }

                        pair.Value.SetValue(record, SqliteHelper.ConvertValue(reader.GetValue(pair.Key), pair.Value.PropertyType));
                    }

                    records.Add(record);
                }
            }
        }

        return records;
    }

    /// <summary>
    /// A node row for the whole node has neither a from nor a to link.
    /// </summary>
    private static string FormatMovement(QueueCounterRecord record)
    {
        return record.FromLink == 0 && record.ToLink == 0 ? "total" : FormatNumber(record.FromLink) + "-" + FormatNumber(record.ToLink);
    }

    private static string FormatValue(ResultRow row, string column)
    {
        return row.Values.TryGetValue(column, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
    }

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Link segment results; the project's link evaluation start time is the version the lane
        /// table computes the links with.
        /// </summary>
        internal ErrorResult Stage1File(NetworkData data, string folder, VHelperFile file)
        {
            return LoadStage<LaneSampleRecord>(ResultCode.Link, "link", folder, LaneSampleColumns, rows => data.Links.LoadConnectors(rows, file?.LinkEvalStartTime ?? 0, null));
        }

        internal IEnumerable<ResultRow> Stage1Rows(NetworkData data)
        {
            return data.Links.Rows.Select(row => CreateRow(FormatNumber(row.LinkID), row.SimRun, row.StartTime, row.EndTime, ("lane", row.LaneID), ("segment_start", row.SegStartDistance), ("segment_length", RoundValue(row.SegLength)), ("volume", RoundValue(row.Volume)), ("speed", RoundValue(row.Speed)), ("density", RoundValue(row.Density))));
        }

        /// <summary>
        /// A link has one row per lane and segment in each interval, so both belong to the key.
        /// </summary>
        internal string Stage1Key(ResultRow row)
        {
            return ProcessingStage.StageDelegates.Instance.KeySelector(row) + "|" + FormatValue(row, "lane") + "|" + FormatValue(row, "segment_start");
        }

        internal ErrorResult Stage2File(NetworkData data, string folder, VHelperFile file)
        {
            return LoadStage<QueueCounterRecord>(ResultCode.Node, "node", folder, NodeColumns, rows => data.GetNodes().LoadRows(rows));
        }

        /// <summary>
        /// The row a reader gives for the whole simulation (start -1) is no interval and is left
        /// out.
        /// </summary>
        internal IEnumerable<ResultRow> Stage2Rows(NetworkData data)
        {
            return data.GetNodes().Rows.Where(row => row.HasData()).Select(row => CreateRow(FormatNumber(row.NodeID), row.SimRun, row.StartTime, row.EndTime, ("movement", FormatMovement(row)), ("from_link", row.FromLink), ("to_link", row.ToLink), ("from_direction", row.FromDirectionLabel), ("to_direction", row.ToDirectionLabel), ("volume", row.Volume), ("delay", RoundValue(row.Delay)), ("queue_length", RoundValue(row.QueueLength)), ("queue_length_max", RoundValue(row.QueueLengthMax))));
        }

        /// <summary>
        /// A node has one row per movement in each interval, so the movement belongs to the key.
        /// </summary>
        internal string Stage2Key(ResultRow row)
        {
            return ProcessingStage.StageDelegates.Instance.KeySelector(row) + "|" + FormatValue(row, "movement");
        }

        internal ErrorResult Stage3File(NetworkData data, string folder, VHelperFile file)
        {
            return LoadStage<RunSummary>(ResultCode.QueueCounter, "queue counter", folder, QueueCounterColumns, rows => data.GetConnectors().LoadRows(rows));
        }

        internal IEnumerable<ResultRow> Stage3Rows(NetworkData data)
        {
            return data.GetConnectors().Rows.Where(row => row.HasData()).Select(row => CreateRow(FormatNumber(row.QCID), row.SimRun, row.StartTime, row.EndTime, ("queue_length", RoundValue(row.AverageLength)), ("queue_length_max", RoundValue(row.MaxLength)), ("stops", row.Stops)));
        }

        internal ErrorResult Stage4File(NetworkData data, string folder, VHelperFile file)
        {
            return LoadStage<SimulationRecord>(ResultCode.TravelTime, "travel time", folder, TravelTimeColumns, rows => data.GetRunRows().LoadRows(rows));
        }

        internal IEnumerable<ResultRow> Stage4Rows(NetworkData data)
        {
            return data.GetRunRows().Rows.Select(row => CreateRow(FormatNumber(row.ID), row.SimRun, row.StartTime, row.EndTime, ("vehicles", row.Vehicles), ("travel_time", RoundValue(row.TravelTime)), ("distance", RoundValue(row.Distance))));
        }

        internal ErrorResult Stage5File(NetworkData data, string folder, VHelperFile file)
        {
            return LoadStage<DetectorSummary>(ResultCode.DataCollection, "data collection", folder, DataCollectionColumns, rows => data.GetZones().LoadRows(rows));
        }

        internal IEnumerable<ResultRow> Stage5Rows(NetworkData data)
        {
            return data.GetZones().Rows.Select(row => CreateRow(FormatNumber(row.ID), row.SimRun, row.StartTime, row.EndTime, ("vehicles", row.Vehicles), ("speed_arithmetic", RoundValue(row.SpeedArithmetic)), ("speed_harmonic", RoundValue(row.SpeedHarmonic)), ("occupancy_rate", RoundValue(row.OccupanyRate)), ("queue_delay", RoundValue(row.QueueDelay))));
        }

        internal ErrorResult Stage6File(NetworkData data, string folder, VHelperFile file)
        {
            return LoadStage<SimulationSummary>(ResultCode.None, "network performance", folder, NetworkPerformanceColumns, rows => data.GetResultRows().LoadRows(rows));
        }

        /// <summary>
        /// Network-wide results belong to no object, so their object id is empty.
        /// </summary>
        internal IEnumerable<ResultRow> Stage6Rows(NetworkData data)
        {
            return data.GetResultRows().Rows.Select(row => CreateRow(string.Empty, row.SimRun, row.StartTime, row.EndTime, ("delay_average", RoundValue(row.AverageDelay)), ("stops_average", RoundValue(row.AverageStops)), ("speed_average", RoundValue(row.AverageSpeed)), ("delay_stopped_average", RoundValue(row.AverageDelayStop)), ("distance_total", RoundValue(row.TotalDistance)), ("travel_time_total", RoundValue(row.TotalTravelTime)), ("delay_total", RoundValue(row.TotalDelay)), ("stops_total", RoundValue(row.TotalStops)), ("delay_stopped_total", RoundValue(row.TotalDelayStop)), ("vehicles_active", row.VehicleActive), ("vehicles_arrived", row.VehicleArrived), ("delay_latent", RoundValue(row.LatentDelay)), ("demand_latent", RoundValue(row.LatentDemand))));
        }
    }
}
