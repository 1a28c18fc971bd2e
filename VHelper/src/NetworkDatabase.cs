/*
 * Keeps a SQLite database file beside each network path, found by appending a fixed suffix, and
 * opens one connection per call. Writers open it read-write inside a transaction and first run the
 * metadata statements, which store the schema version when it is absent and otherwise reject a
 * different one. Readers open it read-only and must pass ValidateMetadata before any query.
 * Project records are loaded and saved as rows, and the tables in a fixed map can be counted,
 * paged with a text filter, or exported as CSV. All SQL goes through the same command helpers,
 * which attach the transaction when one is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using VHelper;

/// <summary>
///     本機資料庫檔的持久化、資料表分頁查詢與 CSV 匯出。
/// </summary>
internal static partial class NetworkDatabase
{
    #region 欄位：常數與唯讀集合

    /// <summary>
    /// The only schema version accepted. SetMetadata writes it into a file that has none, and
    /// ValidateSchemaVersion rejects any other stored value. Raising it therefore makes files
    /// written at the old value fail both on read and on write.
    /// </summary>
    private const int SchemaVersion = 3;

    /// <summary>
    /// Maps each queryable table name to the name set on its summary. The keys are the allow-list
    /// that QueryCountTablePage and ExportCountTableToCsv check before the name is spliced into
    /// SQL. LoadCountTables reports only the keys whose tables exist in the file.
    /// </summary>
    private static readonly Dictionary<string, string> PipelineResultTables = new Dictionary<string, string>
    {
        { StringTable.Lookup(114443710), StringTable.Lookup(114443670) },
        { StringTable.Lookup(114443748), StringTable.Lookup(114443724) },
        { StringTable.Lookup(114443566), StringTable.Lookup(114443533) },
        { StringTable.Lookup(114443617), StringTable.Lookup(114443598) },
        { StringTable.Lookup(114443609), StringTable.Lookup(114443953) },
        { StringTable.Lookup(114443927), StringTable.Lookup(114444013) },
        { StringTable.Lookup(114443989), StringTable.Lookup(114328851) },
        { StringTable.Lookup(114443819), StringTable.Lookup(114443834) },
        { StringTable.Lookup(114443799), StringTable.Lookup(114443874) },
        { StringTable.Lookup(114443845), StringTable.Lookup(114443856) },
        { StringTable.Lookup(114444202), StringTable.Lookup(114444160) },
        { StringTable.Lookup(114444184), StringTable.Lookup(114444272) }
    };

    #endregion

    #region 路網接線

    public static string ResolveDatabasePath(string path)
    {
        // Null, empty and all-whitespace paths are rejected here, before any file access.
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException(StringTable.Lookup(114444233), StringTable.Lookup(114444080));
        }

        // The suffix is appended to the network path as given, then made absolute against the
        // current directory, so one network path always maps to one database path.
        return Path.GetFullPath(path + StringTable.Lookup(114444037));
    }

    /// <summary>
    /// Carries the database beside a network saved under a new path: with copyDatabase set, an
    /// existing database of the old network is copied over any at the new path.
    /// </summary>
    internal static void CopyDatabase(string oldpath, string newpath, bool copyDatabase)
    {
        string source = ResolveDatabasePath(oldpath);
        // When copyDatabase is false or the old database does not exist, nothing happens and any
        // file at the new path is left as it is.
        if (copyDatabase && File.Exists(source))
        {
            // Passing true overwrites an existing database at the new path.
            File.Copy(source, ResolveDatabasePath(newpath), true);
        }
    }

    /// <summary>
    /// Empties the in-memory result collections on every link connector and every node, and
    /// replaces the two result fields of the file data with new empty values. Either argument may
    /// be null and is then skipped. The database file is not touched.
    /// </summary>
    public static void ClearNetworkResults(
        VISSIMNetwork network,
        VHelperFile data)
    {
        if (network != null)
        {
            foreach (var link in network.LinkConnectorsDict.Values)
            {
                link.GetMapItems().Clear();
                link.GetTypeIdsByKey().Clear();
                link.GetValuesByKey().Clear();
            }

            foreach (var node in network.Nodes.Values)
            {
                node.GetDetectors().Clear();
            }
        }

        if (data != null)
        {
            data.StreetLightODData = new Snapshot();
            data.CorridorODMEResults = new List<CorridorODMEResultRecord>();
        }
    }

    /// <summary>
    /// Opens one unpooled connection. FailIfMissing follows the read-only flag, so a read-only open
    /// of a missing file throws, while a writable open creates the file. If any step fails, the
    /// connection is disposed before the exception is rethrown, so the caller only ever receives an
    /// open connection.
    /// </summary>
    private static SQLiteConnection OpenDataSetFile(string path, bool openAsReadOnly)
    {
        var builder = new SQLiteConnectionStringBuilder
        {
            DataSource = Path.GetFullPath(path),
            Version = 3,
            ReadOnly = openAsReadOnly,
            FailIfMissing = openAsReadOnly,
            Pooling = false
        };

        var connection = new SQLiteConnection(builder.ToString(), true);

        try
        {
            connection.Open();
            ExecuteNonQuery(connection, null, "PRAGMA foreign_keys = ON;");

            if (!openAsReadOnly)
            {
                // WAL journaling changes the file itself, so it is only set on writable
                // connections, together with full synchronous writes.
                ExecuteNonQuery(connection, null, "PRAGMA journal_mode = WAL;");
                ExecuteNonQuery(connection, null, "PRAGMA synchronous = FULL;");
            }

            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Runs inside the caller's transaction: the fixed statement list runs first, then the stored
    /// version is read. If no version is stored, the current SchemaVersion is inserted; if a
    /// different one is stored, this throws, and the caller's transaction is disposed without
    /// commit, so nothing is kept.
    /// </summary>
    private static void SetMetadata(SQLiteConnection connection, SQLiteTransaction transaction)
    {
        string[] statements =
        {
            StringTable.Lookup(114440781),
            StringTable.Lookup(114441167),
            StringTable.Lookup(114441081),
            StringTable.Lookup(114441316),
            StringTable.Lookup(114441512),
            StringTable.Lookup(114441959),
            StringTable.Lookup(114442148),
            StringTable.Lookup(114442072),
            StringTable.Lookup(114438267),
            StringTable.Lookup(114438412),
            StringTable.Lookup(114438682),
            StringTable.Lookup(114439231),
            StringTable.Lookup(114439469),
            StringTable.Lookup(114439501)
        };

        foreach (var statement in statements)
        {
            ExecuteNonQuery(connection, transaction, statement);
        }

        var versionValue = ExecuteScalar(
            connection,
            transaction,
            StringTable.Lookup(114439889));

        // A missing row (null) and a NULL column both count as no version.
        if (versionValue == null || versionValue == DBNull.Value)
        {
            ExecuteNonQuery(
                connection,
                transaction,
                StringTable.Lookup(114439688) + SchemaVersion.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114450296));
        }
        else
        {
            var version = Convert.ToInt32(versionValue, CultureInfo.InvariantCulture);
            ValidateSchemaVersion(version);
        }
    }

    /// <summary>
    /// Read-side check that uses no transaction and never writes. The count query must return
    /// exactly 1, and the stored version must exist and equal SchemaVersion. A file lacking a
    /// version is rejected here rather than repaired as SetMetadata would repair it.
    /// </summary>
    private static void ValidateMetadata(SQLiteConnection connection)
    {
        var metadataCount = Convert.ToInt32(
            ExecuteScalar(connection, null, StringTable.Lookup(114439755)),
            CultureInfo.InvariantCulture);

        if (metadataCount != 1)
        {
            throw new InvalidDataException("工具檔的 schema_version 與版本表不一致，無法安全讀取。");
        }

        var versionValue = ExecuteScalar(connection, null, StringTable.Lookup(114439889));

        if (versionValue == null || versionValue == DBNull.Value)
        {
            throw new InvalidDataException(StringTable.Lookup(114440153));
        }

        ValidateSchemaVersion(Convert.ToInt32(versionValue, CultureInfo.InvariantCulture));
    }

    private static void ValidateSchemaVersion(int version)
    {
        // Strict equality, so older and newer files are both refused: against 3, a stored 2 and a
        // stored 4 both throw.
        if (version != SchemaVersion)
        {
            throw new InvalidDataException(
                string.Format(System.Globalization.CultureInfo.CurrentCulture, "工具檔 schema 版本為 {0}，但程式支援版本為 {1}。", version, SchemaVersion));
        }
    }

    #endregion

    #region 核心寫入輔助

    /// <summary>
    /// The caller owns and disposes the returned command. The transaction may be null, as on every
    /// read path.
    /// </summary>
    private static SQLiteCommand CreateCommand(
        SQLiteConnection connection,
        SQLiteTransaction transaction,
        string sql)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Transaction = transaction;
        return command;
    }

    private static void ExecuteNonQuery(
        SQLiteConnection connection,
        SQLiteTransaction transaction,
        string sql)
    {
        using (var command = CreateCommand(connection, transaction, sql))
        {
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Returns null when the query yields no row; callers treat that the same as DBNull.
    /// </summary>
    private static object ExecuteScalar(
        SQLiteConnection connection,
        SQLiteTransaction transaction,
        string sql)
    {
        using (var command = CreateCommand(connection, transaction, sql))
        {
            return command.ExecuteScalar();
        }
    }

    #endregion

    #region 專案記錄

    /// <summary>
    /// Returns an empty list, without creating anything, when the database file is missing or when
    /// the count query returns 0. Otherwise each row becomes a record, and every record is
    /// validated before it is added, so one bad row throws and no list is returned.
    /// </summary>
    internal static List<CompressedPackage> LoadProjectRecords(string path)
    {
        var records = new List<CompressedPackage>();
        var resolvedPath = ResolveDatabasePath(path);

        if (!File.Exists(resolvedPath))
        {
            return records;
        }

        using (var connection = OpenDataSetFile(resolvedPath, true))
        {
            ValidateMetadata(connection);

            // A count of zero returns before the select is prepared.
            if (Convert.ToInt32(ExecuteScalar(connection, null, StringTable.Lookup(114434008))) == 0)
            {
                return records;
            }

            using (var command = CreateCommand(connection, null, StringTable.Lookup(114433916)))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // CreatedUtc is parsed with the invariant culture and RoundtripKind, keeping
                    // any kind marker in the stored text. Column 6 is cast directly to byte[], so
                    // it must hold a blob.
                    var record = new CompressedPackage
                    {
                        Name = reader.GetString(0),
                        Category = reader.GetString(1),
                        CreatedUtc = DateTime.Parse(reader.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                        ContentType = reader.GetString(3),
                        Offsets = reader.GetString(4),
                        Checksum = reader.GetString(5),
                        Payload = (byte[])reader.GetValue(6)
                    };
                    record.Validate();
                    records.Add(record);
                }
            }
        }

        return records;
    }

    internal static void SaveProjectRecord(string path, CompressedPackage record)
    {
        // The record is validated before the directory or file is created, so invalid input leaves
        // the disk untouched.
        record.Validate();

        var resolvedPath = ResolveDatabasePath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(resolvedPath));

        using (var connection = OpenDataSetFile(resolvedPath, false))
        using (var transaction = connection.BeginTransaction())
        {
            // Metadata runs first, so a version mismatch aborts before any record row changes.
            SetMetadata(connection, transaction);
            ExecuteNonQuery(connection, transaction, StringTable.Lookup(114430184));

            using (var command = CreateCommand(connection, transaction, StringTable.Lookup(114430054)))
            {
                command.Parameters.AddWithValue(StringTable.Lookup(114430346), StringTable.Lookup(114430364));
                command.ExecuteNonQuery();
            }

            // An enabled record runs one fixed statement. A disabled one scans the existing rows
            // instead and deletes, by their first column, those whose second column shares a name
            // with the record's offset entries.
            if (record.IsEnabled)
            {
                ExecuteNonQuery(connection, transaction, StringTable.Lookup(114430582));
            }
            else
            {
                var excludedNames = new HashSet<string>(record.GetOffsetEntries());
                var staleNames = new List<string>();

                using (var command = CreateCommand(connection, transaction, StringTable.Lookup(114430559)))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The stored list is split on ';'. For example, "a;b" with excluded {b}
                        // matches, while "ab" does not.
                        if (reader.GetString(1).Split(';').Any(name => excludedNames.Contains(name)))
                        {
                            staleNames.Add(reader.GetString(0));
                        }
                    }
                }

                // Names are collected first and deleted only after the reader is disposed, so the
                // scan never sees rows change under it.
                foreach (var staleName in staleNames)
                {
                    using (var command = CreateCommand(connection, transaction, StringTable.Lookup(114430870)))
                    {
                        command.Parameters.AddWithValue(StringTable.Lookup(114430923), staleName);
                        command.ExecuteNonQuery();
                    }
                }
            }

            // The record is written last. CreatedUtc is converted to UTC and formatted with the
            // invariant culture so LoadProjectRecords can parse it back, and Payload is bound as a
            // binary parameter.
            using (var command = CreateCommand(connection, transaction, StringTable.Lookup(114430928)))
            {
                command.Parameters.AddWithValue(StringTable.Lookup(114430923), record.Name);
                command.Parameters.AddWithValue(StringTable.Lookup(114431108), record.Category);
                command.Parameters.AddWithValue(
                    StringTable.Lookup(114431126),
                    record.CreatedUtc.ToUniversalTime().ToString(StringTable.Lookup(114303252), CultureInfo.InvariantCulture));
                command.Parameters.AddWithValue(StringTable.Lookup(114431129), record.ContentType);
                command.Parameters.AddWithValue(StringTable.Lookup(114431211), record.Offsets);
                command.Parameters.AddWithValue(StringTable.Lookup(114431227), record.Checksum);
                command.Parameters.Add(StringTable.Lookup(114431179), DbType.Binary).Value = record.Payload;
                command.ExecuteNonQuery();
            }

            // Nothing is kept until this commit; an exception above leaves the transaction
            // uncommitted when it is disposed.
            transaction.Commit();
        }
    }

    /// <summary>
    /// Never creates a database: when the file is missing it returns at once. For an existing file
    /// it runs the metadata statements and the statement used by the enabled branch of
    /// SaveProjectRecord, in one transaction. A version mismatch throws and leaves the file
    /// unchanged.
    /// </summary>
    internal static void EnsureDatabaseSchema(string path)
    {
        var resolvedPath = ResolveDatabasePath(path);

        if (!File.Exists(resolvedPath))
        {
            return;
        }

        using (var connection = OpenDataSetFile(resolvedPath, false))
        using (var transaction = connection.BeginTransaction())
        {
            SetMetadata(connection, transaction);
            ExecuteNonQuery(connection, transaction, StringTable.Lookup(114430582));
            transaction.Commit();
        }
    }

    #endregion

    #region 計數資料表查詢與匯出

    internal static List<TableSummary> LoadCountTables(string path)
    {
        // There is no existence check here, so a missing file throws from the read-only open.
        using (var connection = OpenDataSetFile(ResolveDatabasePath(path), true))
        {
            ValidateMetadata(connection);

            var tables = new List<TableSummary>();

            foreach (var item in PipelineResultTables)
            {
                using (var command = CreateCommand(connection, null, StringTable.Lookup(114431199)))
                {
                    command.Parameters.AddWithValue(StringTable.Lookup(114431075), item.Key);

                    // The table name is passed as a parameter to the existence query; tables
                    // absent from the file are skipped rather than failing.
                    if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                    {
                        continue;
                    }
                }

                var summary = new TableSummary();
                summary.Label(item.Key);
                summary.Name = item.Value;
                // The row count has to splice the name into SQL, so it is quoted; the name comes
                // from the fixed map.
                summary.Rows = Convert.ToInt64(ExecuteScalar(connection, null, StringTable.Lookup(114431094) + QuoteIdentifier(item.Key)));
                tables.Add(summary);
            }

            return tables;
        }
    }

    /// <summary>
    /// Wraps the name in double quotes and doubles any embedded quote, the SQL rule for delimited
    /// identifiers: a"b becomes "a""b".
    /// </summary>
    private static string QuoteIdentifier(string identifier)
    {
        return "\"" + identifier.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Builds the parts of a query from the table's column list. Each info row gives the name at
    /// column 1, the type at column 2 and the key position at column 5. Columns of one particular
    /// type are wrapped in an expression aliased to the name plus a suffix; the rest are selected
    /// as they are.
    /// </summary>
    private static CountTableDefinition GetCountTableDefinition(
        SQLiteConnection connection,
        string tableName,
        string filter)
    {
        var selectColumns = new List<string>();
        var keyColumns = new SortedDictionary<int, string>();

        using (var command = CreateCommand(connection, null, StringTable.Lookup(114431050) + QuoteIdentifier(tableName) + StringTable.Lookup(114318631)))
        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var columnName = reader.GetString(1);
                var columnType = reader.GetString(2);

                selectColumns.Add(
                    columnType.Equals(StringTable.Lookup(114431393), StringComparison.OrdinalIgnoreCase)
                        ? StringTable.Lookup(114431414) + QuoteIdentifier(columnName) + StringTable.Lookup(114431416) + QuoteIdentifier(columnName + StringTable.Lookup(114431372))
                        : QuoteIdentifier(columnName));

                var keyPosition = Convert.ToInt32(reader[5]);

                // Positions above 0 go into a sorted dictionary, so the order clause lists key
                // columns by position: positions 2 and 1 put the position-1 column first.
                if (keyPosition > 0)
                {
                    keyColumns[keyPosition] = QuoteIdentifier(columnName);
                }
            }
        }

        // A table whose info query returns no rows throws here instead of building an empty
        // select.
        if (selectColumns.Count == 0)
        {
            throw new InvalidDataException(StringTable.Lookup(114431376));
        }

        var query = StringTable.Lookup(114431432) + string.Join(StringTable.Lookup(114321879), selectColumns) + StringTable.Lookup(114431450) + QuoteIdentifier(tableName);
        var schema = new DataTable();

        // This run only reads the result column names and types. It yields an empty DataTable that
        // matches the page query's columns, aliased ones included.
        using (var command = CreateCommand(connection, null, query + StringTable.Lookup(114431277)))
        using (var reader = command.ExecuteReader())
        {
            for (var index = 0; index < reader.FieldCount; index++)
            {
                schema.Columns.Add(reader.GetName(index), reader.GetFieldType(index));
            }
        }

        // The filter clause is empty when filter is null or empty. Otherwise it holds one
        // BuildColumnFilter condition per schema column, and all of them use the same parameter
        // name, so callers bind the filter once.
        return new CountTableDefinition
        {
            Schema = schema,
            SourceQuery = StringTable.Lookup(114431294) + query + StringTable.Lookup(114318631),
            FilterClause = string.IsNullOrEmpty(filter)
                ? string.Empty
                : StringTable.Lookup(114431232) + string.Join(StringTable.Lookup(114431250), schema.Columns.Cast<DataColumn>().Select(BuildColumnFilter)),
            OrderClause = keyColumns.Count > 0
                ? StringTable.Lookup(114431335) + string.Join(StringTable.Lookup(114321879), keyColumns.Values)
                : string.Empty
        };
    }

    /// <summary>
    /// Returns one page of rows plus the total number of matching rows. The table must be a map
    /// key, and pageSize must be 1 to 1000 with a non-negative pageIndex.
    /// </summary>
    internal static TableInfo QueryCountTablePage(string path, string tableName, string filter, int pageIndex, int pageSize)
    {
        if (!PipelineResultTables.ContainsKey(tableName))
        {
            throw new ArgumentException(StringTable.Lookup(114431350));
        }

        if (pageIndex < 0 || pageSize < 1 || pageSize > 1000)
        {
            throw new ArgumentOutOfRangeException();
        }

        using (var connection = OpenDataSetFile(ResolveDatabasePath(path), true))
        {
            ValidateMetadata(connection);

            var definition = GetCountTableDefinition(connection, tableName, filter);
            var table = definition.Schema;
            long rowCount;

            // The count and the page query share SourceQuery and FilterClause, so the total agrees
            // with the rows the pages are drawn from.
            using (var command = CreateCommand(connection, null, StringTable.Lookup(114431311) + definition.SourceQuery + definition.FilterClause))
            {
                // The parameter is bound even when the clause is empty; a null filter becomes an
                // empty string.
                command.Parameters.AddWithValue(StringTable.Lookup(114431321), filter ?? string.Empty);
                rowCount = Convert.ToInt64(command.ExecuteScalar());
            }

            using (var command = CreateCommand(
                connection,
                null,
                StringTable.Lookup(114431659) + definition.SourceQuery + definition.FilterClause + definition.OrderClause + StringTable.Lookup(114431676)))
            {
                command.Parameters.AddWithValue(StringTable.Lookup(114431321), filter ?? string.Empty);
                command.Parameters.AddWithValue(StringTable.Lookup(114431641), pageSize);
                // The offset is computed in long, so index 2 with size 50 skips 100 rows and a
                // large index cannot overflow int.
                command.Parameters.AddWithValue(StringTable.Lookup(114431724), (long)pageIndex * pageSize);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];

                        for (var index = 0; index < values.Length; index++)
                        {
                            // NULL columns are stored as DBNull, the value a DataTable row accepts
                            // for a missing value.
                            values[index] = reader.IsDBNull(index) ? DBNull.Value : reader[index];
                        }

                        // Rows are added to the schema table built fresh by this call, so each
                        // result holds only its own page.
                        table.Rows.Add(values);
                    }
                }
            }

            var result = new TableInfo();
            result.SetTable(table);
            result.SetRowCount(rowCount);
            return result;
        }
    }

    /// <summary>
    /// Writes every matching row, without paging and in key order when the table has key columns,
    /// to outputPath as UTF-8 with a byte order mark, overwriting any existing file.
    /// </summary>
    internal static void ExportCountTableToCsv(string path, string tableName, string filter, string outputPath)
    {
        if (!PipelineResultTables.ContainsKey(tableName))
        {
            throw new ArgumentException(StringTable.Lookup(114431350));
        }

        var resolvedPath = ResolveDatabasePath(path);
        var protectedPaths = new[]
        {
            resolvedPath,
            resolvedPath + StringTable.Lookup(114433582),
            resolvedPath + StringTable.Lookup(114433587),
            resolvedPath + StringTable.Lookup(114433757),
            path,
            path + StringTable.Lookup(114308089)
        };

        // Before anything is opened, the output path is refused when it equals any protected path,
        // compared ignoring case after both are made absolute. The protected paths are the
        // database, three paths derived from it, the network path and one path derived from that.
        if (protectedPaths.Any(candidate => string.Equals(
                Path.GetFullPath(candidate),
                Path.GetFullPath(outputPath),
                StringComparison.OrdinalIgnoreCase)))
        {
            throw new ArgumentException(StringTable.Lookup(114431742));
        }

        using (var connection = OpenDataSetFile(resolvedPath, true))
        {
            ValidateMetadata(connection);

            var definition = GetCountTableDefinition(connection, tableName, filter);

            using (var command = CreateCommand(
                connection,
                null,
                StringTable.Lookup(114431659) + definition.SourceQuery + definition.FilterClause + definition.OrderClause))
            using (var writer = new StreamWriter(outputPath, false, new UTF8Encoding(true)))
            {
                command.Parameters.AddWithValue(StringTable.Lookup(114431321), filter ?? string.Empty);
                // The header row is written before the reader runs, so even an empty result
                // produces a file with column names.
                writer.WriteLine(string.Join(
                    StringTable.Lookup(114321879),
                    definition.Schema.Columns.Cast<DataColumn>().Select(FormatCsvHeader)));

                using (var reader = command.ExecuteReader())
                {
                    // One array is reused across rows because every slot is overwritten before the
                    // join.
                    var values = new string[reader.FieldCount];

                    while (reader.Read())
                    {
                        for (var index = 0; index < values.Length; index++)
                        {
                            // A NULL becomes an empty quoted cell; other values use
                            // Convert.ToString, which follows the current culture.
                            values[index] = QuoteCsv(reader.IsDBNull(index) ? string.Empty : Convert.ToString(reader[index]));
                        }

                        writer.WriteLine(string.Join(StringTable.Lookup(114321879), values));
                    }
                }
            }
        }
    }

    private static string QuoteCsv(string value)
    {
        // Every cell is quoted and inner quotes are doubled: he said "hi" becomes "he said
        // ""hi""", and null becomes "".
        return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// One column's condition in the filter clause: the column's value as text holds the filter
    /// text, ignoring case; a NULL value never matches. The filter text is the query's parameter.
    /// </summary>
    private static string BuildColumnFilter(DataColumn column)
    {
        // The cast to TEXT lets numeric columns be searched too, so a filter of 12 matches the
        // value 3120.
        return "instr(lower(CAST(" + QuoteIdentifier(column.ColumnName) + " AS TEXT)), lower(" + StringTable.Lookup(114431321) + ")) > 0";
    }

    /// <summary>
    /// A header cell of the CSV export: the column's name, quoted like the values below it.
    /// </summary>
    private static string FormatCsvHeader(DataColumn column)
    {
        return QuoteCsv(column.ColumnName);
    }

    #endregion

    #region 輔助型別

    /// <summary>
    /// Holds the parts that GetCountTableDefinition builds. Callers join SourceQuery, FilterClause
    /// and OrderClause after a fixed prefix, so each clause carries its own leading text and is
    /// empty when unused.
    /// </summary>
    private sealed class CountTableDefinition
    {
        internal DataTable Schema;
        internal string SourceQuery;
        internal string FilterClause;
        internal string OrderClause;
    }

    #endregion
}
