/*
 * The imported count data the network database keeps for a network, beside its project records:
 * turning counts per node and start time, link counts by vehicle class, link pattern ids, 15-minute
 * profile values and the StreetLight OD snapshot. Each kind is kept as rows of one table of its own
 * in the database file, written and read through parameters. Saving a kind replaces all of its
 * rows, so the database holds what the last import of that kind produced.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using VHelper;

internal static partial class NetworkDatabase
{
    private const string NetworkDataTable = "network_data";
    private const string TurningCountsKind = "turning_counts";
    private const string LinkCountsKind = "link_counts";
    private const string LinkPatternsKind = "link_patterns";
    private const string ProfilesKind = "fifteen_minute_profiles";
    private const string StreetLightKind = "streetlight_od";

    /// <summary>
    /// Loads the stored count data into the network and the project data. A network without a
    /// database, or with a database that holds no count data yet, loads nothing and succeeds. Rows
    /// of links or nodes the network no longer has are skipped. A database that can't be read
    /// raises a HelperException, which the caller reports before it clears the network state.
    /// </summary>
    internal static bool LoadNetworkData(string path, VISSIMNetwork network, VHelperFile data)
    {
        string resolvedPath = ResolveDatabasePath(path);
        if (!File.Exists(resolvedPath))
        {
            return true;
        }

        try
        {
            using (SQLiteConnection connection = OpenDataSetFile(resolvedPath, true))
            {
                ValidateMetadata(connection);
                if (!HasNetworkDataTable(connection))
                {
                    return true;
                }

                using (SQLiteCommand command = CreateCommand(connection, null, "SELECT kind, owner, item, slot, number, content FROM " + NetworkDataTable + " ORDER BY kind, owner, item, slot"))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ApplyNetworkDataRow(network, data, reader.GetString(0), reader.GetInt64(1), reader.GetInt32(2), reader.GetInt32(3), reader.IsDBNull(4) ? 0d : reader.GetDouble(4), reader.IsDBNull(5) ? null : reader.GetString(5));
                    }
                }
            }
        }
        catch (Exception ex) when (ex is SQLiteException || ex is InvalidDataException || ex is IOException || ex is JsonException || ex is FormatException)
        {
            throw new HelperException("The count data stored beside the network could not be read: " + ex.Message, ex);
        }

        return true;
    }

    /// <summary>
    /// Stores the data of each imported kind whose flag is set, replacing the rows stored for that
    /// kind before: the StreetLight OD snapshot, the link counts with the link pattern ids, the
    /// 15-minute profiles and the turning counts, all taken from the network as the import left it.
    /// Kinds whose flag is clear keep their stored rows. All kinds are written in one transaction.
    /// </summary>
    internal static void SaveImportedCounts(string path, VISSIMNetwork network, Snapshot streetLightOD, bool saveStreetLightOD, bool saveLinkCounts, bool saveProfiles, bool saveTurningCounts)
    {
        string resolvedPath = ResolveDatabasePath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(resolvedPath));

        using (SQLiteConnection connection = OpenDataSetFile(resolvedPath, false))
        using (SQLiteTransaction transaction = connection.BeginTransaction())
        {
            SetMetadata(connection, transaction);
            ExecuteNonQuery(connection, transaction, "CREATE TABLE IF NOT EXISTS " + NetworkDataTable + " (kind TEXT NOT NULL, owner INTEGER NOT NULL, item INTEGER NOT NULL, slot INTEGER NOT NULL, number REAL, content TEXT)");

            if (saveStreetLightOD)
            {
                DeleteNetworkData(connection, transaction, StreetLightKind);
                if (streetLightOD != null)
                {
                    InsertNetworkData(connection, transaction, StreetLightKind, 0L, 0, 0, streetLightOD.GetCreatedAt().Ticks, JsonConvert.SerializeObject(ToStoredEntries(streetLightOD), StoredJsonSettings));
                }
            }

            if (saveLinkCounts)
            {
                DeleteNetworkData(connection, transaction, LinkCountsKind);
                DeleteNetworkData(connection, transaction, LinkPatternsKind);
                foreach (LinkModel link in network.LinkConnectorsDict.Values)
                {
                    foreach (KeyValuePair<int, CapacityByVehicleType> entry in link.GetMapItems())
                    {
                        foreach (RoutingEnums.VehicleClass vehicleClass in Enum.GetValues(typeof(RoutingEnums.VehicleClass)))
                        {
                            int capacity;
                            if (entry.Value != null && entry.Value.TryGetCapacity(vehicleClass, out capacity))
                            {
                                InsertNetworkData(connection, transaction, LinkCountsKind, link.ID, entry.Key, (int)vehicleClass, capacity, null);
                            }
                        }
                    }

                    foreach (KeyValuePair<int, int> entry in link.GetTypeIdsByKey())
                    {
                        InsertNetworkData(connection, transaction, LinkPatternsKind, link.ID, entry.Key, 0, entry.Value, null);
                    }
                }
            }

            if (saveProfiles)
            {
                DeleteNetworkData(connection, transaction, ProfilesKind);
                foreach (LinkModel link in network.LinkConnectorsDict.Values)
                {
                    foreach (KeyValuePair<int, double> entry in link.GetValuesByKey())
                    {
                        InsertNetworkData(connection, transaction, ProfilesKind, link.ID, entry.Key, 0, entry.Value, null);
                    }
                }
            }

            if (saveTurningCounts)
            {
                DeleteNetworkData(connection, transaction, TurningCountsKind);
                foreach (KeyValuePair<long, Intersection> node in network.Nodes)
                {
                    foreach (KeyValuePair<int, Segment2> segment in node.Value.GetDetectors())
                    {
                        StoredTurningCount stored = new StoredTurningCount
                        {
                            Label = segment.Value.Label(),
                            Codes = segment.Value.GetLookup(),
                            IgnoreCaseCodes = segment.Value.GetIgnoreCaseLookup()
                        };
                        InsertNetworkData(connection, transaction, TurningCountsKind, node.Key, segment.Key, segment.Value.EndTime, segment.Value.StartTime, JsonConvert.SerializeObject(stored, StoredJsonSettings));
                    }
                }
            }

            transaction.Commit();
        }
    }

    private static readonly JsonSerializerSettings StoredJsonSettings = new JsonSerializerSettings
    {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    private static bool HasNetworkDataTable(SQLiteConnection connection)
    {
        using (SQLiteCommand command = CreateCommand(connection, null, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name"))
        {
            command.Parameters.AddWithValue("@name", NetworkDataTable);
            return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
        }
    }

    private static void DeleteNetworkData(SQLiteConnection connection, SQLiteTransaction transaction, string kind)
    {
        using (SQLiteCommand command = CreateCommand(connection, transaction, "DELETE FROM " + NetworkDataTable + " WHERE kind = @kind"))
        {
            command.Parameters.AddWithValue("@kind", kind);
            command.ExecuteNonQuery();
        }
    }

    private static void InsertNetworkData(SQLiteConnection connection, SQLiteTransaction transaction, string kind, long owner, int item, int slot, double number, string content)
    {
        using (SQLiteCommand command = CreateCommand(connection, transaction, "INSERT INTO " + NetworkDataTable + " (kind, owner, item, slot, number, content) VALUES (@kind, @owner, @item, @slot, @number, @content)"))
        {
            command.Parameters.AddWithValue("@kind", kind);
            command.Parameters.AddWithValue("@owner", owner);
            command.Parameters.AddWithValue("@item", item);
            command.Parameters.AddWithValue("@slot", slot);
            command.Parameters.AddWithValue("@number", number);
            command.Parameters.AddWithValue("@content", (object)content ?? DBNull.Value);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Puts one stored row back where the import puts it. Link and node rows are keyed by the
    /// owner's id and the item's key; the turning count row's slot is its end time and its number
    /// its start time.
    /// </summary>
    private static void ApplyNetworkDataRow(VISSIMNetwork network, VHelperFile data, string kind, long owner, int item, int slot, double number, string content)
    {
        LinkModel link;
        switch (kind)
        {
            case LinkCountsKind:
                if (network.TryGetRoad(owner, out link))
                {
                    CapacityByVehicleType capacity;
                    if (!link.GetMapItems().TryGetValue(item, out capacity))
                    {
                        capacity = new CapacityByVehicleType();
                        link.GetMapItems()[item] = capacity;
                    }
                    capacity.SetCapacity((RoutingEnums.VehicleClass)slot, (int)number);
                }
                break;
            case LinkPatternsKind:
                if (network.TryGetRoad(owner, out link))
                {
                    link.GetTypeIdsByKey()[item] = (int)number;
                }
                break;
            case ProfilesKind:
                if (network.TryGetRoad(owner, out link))
                {
                    link.GetValuesByKey()[item] = number;
                }
                break;
            case TurningCountsKind:
                Intersection node;
                if (network.Nodes != null && network.Nodes.TryGetValue(owner, out node))
                {
                    StoredTurningCount stored = JsonConvert.DeserializeObject<StoredTurningCount>(content, StoredJsonSettings);
                    Segment2 segment = new Segment2();
                    segment.Label(stored.Label);
                    segment.StartTime = (int)number;
                    segment.EndTime = slot;
                    segment.SetLookup(new Dictionary<string, int>(stored.Codes ?? new Dictionary<string, int>(), StringComparer.OrdinalIgnoreCase));
                    segment.SetIgnoreCaseLookup(new Dictionary<string, int>(stored.IgnoreCaseCodes ?? new Dictionary<string, int>(), StringComparer.OrdinalIgnoreCase));
                    node.GetDetectors()[item] = segment;
                }
                break;
            case StreetLightKind:
                if (data != null)
                {
                    data.StreetLightODData = FromStoredEntries(JsonConvert.DeserializeObject<List<StoredSource>>(content, StoredJsonSettings), new DateTime((long)number));
                }
                break;
        }
    }

    private static List<StoredSource> ToStoredEntries(Snapshot snapshot)
    {
        List<StoredSource> entries = new List<StoredSource>();
        foreach (DataSourceHolder holder in snapshot.GetEntries())
        {
            StoredSource entry = new StoredSource
            {
                Source = holder.Source,
                Filter = holder.GetFilter(),
                SelectedDayTypes = holder.GetFilter() == null ? null : new List<string>(holder.GetFilter().SelectedDayTypes),
                SelectedDayParts = holder.GetFilter() == null ? null : new List<string>(holder.GetFilter().SelectedDayParts),
                Names = new Dictionary<long, string>(holder.GetNameLookup()),
                Rows = new List<StoredRow>()
            };
            foreach (ReportRow row in holder.GetItems())
            {
                entry.Rows.Add(new StoredRow
                {
                    Code = row.Code(),
                    Category = row.Category(),
                    Unit = row.Unit(),
                    Description = row.Description(),
                    Name = row.GetName(),
                    Notes = row.GetNotes(),
                    Amount = row.Amount()
                });
            }
            entries.Add(entry);
        }
        return entries;
    }

    private static Snapshot FromStoredEntries(List<StoredSource> entries, DateTime createdAt)
    {
        List<DataSourceHolder> holders = new List<DataSourceHolder>();
        foreach (StoredSource entry in entries ?? new List<StoredSource>())
        {
            DataSourceHolder holder = new DataSourceHolder();
            holder.Source = entry.Source;
            holder.SetFilter(entry.Filter);
            // The filter's day selections are read-only properties, so they are kept beside it and
            // set back through its setters.
            if (entry.Filter != null)
            {
                entry.Filter.SetSelectedDayTypes(entry.SelectedDayTypes ?? new List<string>());
                entry.Filter.SetSelectedDayParts(entry.SelectedDayParts ?? new List<string>());
            }
            foreach (KeyValuePair<long, string> name in entry.Names ?? new Dictionary<long, string>())
            {
                holder.GetNameLookup()[name.Key] = name.Value;
            }
            foreach (StoredRow stored in entry.Rows ?? new List<StoredRow>())
            {
                ReportRow row = new ReportRow();
                row.Code(stored.Code);
                row.Category(stored.Category);
                row.Unit(stored.Unit);
                row.Description(stored.Description);
                row.SetName(stored.Name);
                row.SetNotes(stored.Notes);
                row.Amount(stored.Amount);
                holder.GetItems().Add(row);
            }
            holders.Add(holder);
        }
        return Snapshot.CreateAt(holders, createdAt);
    }

    private sealed class StoredTurningCount
    {
        public string Label;
        public Dictionary<string, int> Codes;
        public Dictionary<string, int> IgnoreCaseCodes;
    }

    private sealed class StoredSource
    {
        public ImportSettingsModel Source;
        public MappingSettings Filter;
        public List<string> SelectedDayTypes;
        public List<string> SelectedDayParts;
        public Dictionary<long, string> Names;
        public List<StoredRow> Rows;
    }

    private sealed class StoredRow
    {
        public string Code;
        public string Category;
        public string Unit;
        public string Description;
        public string Name;
        public string Notes;
        public double Amount;
    }
}
