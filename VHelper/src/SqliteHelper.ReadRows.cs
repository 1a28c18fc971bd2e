/*
 * Opens SQLite files read-only and loads table rows into new objects by matching result column
 * names to writable public properties, ignoring case. ReadRows builds query text from quoted
 * identifiers and an optional column filter, then maps columns to properties once per query
 * through a per-type cache. It converts each non-null cell with ConvertValue.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

internal static class SqliteHelper
{
    internal static string BuildOutputPath(string sourcePath, string outputFolder)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
            return string.Empty;

        string sourceDirectory = Path.GetDirectoryName(Path.GetFullPath(sourcePath));
        // A blank output folder means the source file's own directory; otherwise a string-table
        // token inside the folder text is replaced with that directory.
        string folder = string.IsNullOrWhiteSpace(outputFolder)
            ? sourceDirectory
            : outputFolder.Replace(StringTable.Lookup(114296834), sourceDirectory);

        // Relative folders resolve against the source directory, not the working directory: source
        // C:\data\a.db with folder out gives C:\data\out.
        if (!Path.IsPathRooted(folder))
            folder = Path.Combine(sourceDirectory, folder);

        return Path.Combine(Path.GetFullPath(folder), Path.GetFileNameWithoutExtension(sourcePath) + StringTable.Lookup(114550523));
    }

    public static SQLiteConnection OpenReadOnly(string path)
    {
        string fullPath = Path.GetFullPath(path);
        // FailIfMissing makes Open fail on a missing file instead of creating an empty database.
        var builder = new SQLiteConnectionStringBuilder
        {
            DataSource = fullPath,
            FailIfMissing = true,
            ReadOnly = true
        };

        var connection = new SQLiteConnection(builder.ConnectionString, true);
        try
        {
            connection.Open();
            return connection;
        }
        catch (SQLiteException ex)
        {
            // A failed open disposes the connection before rethrowing; on success the caller owns
            // the connection and must dispose it.
            connection.Dispose();
            throw new InvalidOperationException(StringTable.Lookup(114550476) + fullPath + StringTable.Lookup(114465084) + ex.Message, ex);
        }
    }

    public static bool TableExists(this SQLiteConnection connection, string tableName)
    {
        using (SQLiteCommand command = connection.CreateCommand())
        {
            command.CommandText = StringTable.Lookup(114550333);
            command.Parameters.AddWithValue(StringTable.Lookup(114550349), tableName);
            // A first row counts as existing even when its first value is database null, because
            // ExecuteScalar returns null only when no row comes back.
            return command.ExecuteScalar() != null;
        }
    }

    private static List<T> ReadRows<T>(SQLiteConnection connection, string table, string filterColumn, object filterValue) where T : new()
    {
        using (SQLiteCommand command = connection.CreateCommand())
        {
            command.CommandText = StringTable.Lookup(114550668) + QuoteIdentifier(table);
            if (filterColumn != null)
            {
                command.CommandText = command.CommandText + StringTable.Lookup(114550759) + QuoteIdentifier(filterColumn);
                // Null and DBNull filters append a fragment with no bound parameter; any other
                // value is bound as a parameter, never spliced into the text.
                if (filterValue == null || filterValue == (object)DBNull.Value)
                {
                    command.CommandText += StringTable.Lookup(114550761);
                }
                else
                {
                    command.CommandText += StringTable.Lookup(114550778);
                    command.Parameters.AddWithValue(StringTable.Lookup(114550740), filterValue);
                }
            }

            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                var columns = new List<KeyValuePair<int, PropertyInfo>>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    PropertyInfo property;
                    // Unmatched columns are skipped, and unmatched properties, along with
                    // properties whose cell is database null, keep what new T() set.
                    if (WritablePropertyCache<T>.WritableProperties.TryGetValue(reader.GetName(i), out property))
                        columns.Add(new KeyValuePair<int, PropertyInfo>(i, property));
                }

                var rows = new List<T>();
                while (reader.Read())
                {
                    T row = new T();
                    foreach (KeyValuePair<int, PropertyInfo> column in columns)
                    {
                        if (!reader.IsDBNull(column.Key))
                        {
                            object value = ConvertValue(reader.GetValue(column.Key), column.Value.PropertyType);
                            column.Value.SetValue(row, value);
                        }
                    }
                    rows.Add(row);
                }
                return rows;
            }
        }
    }

    private static object ConvertValue(object value, Type targetType)
    {
        // Nullable targets convert to their underlying type, so a long 5 read for an int? property
        // goes through ChangeType and becomes int 5; a value out of int range throws
        // OverflowException.
        Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;

        if (type.IsInstanceOfType(value))
            return value;

        if (type.IsEnum)
            return Enum.ToObject(type, value);

        // Guids are parsed from the value's invariant text form, so a value whose text isn't a
        // GUID throws FormatException.
        if (type == typeof(Guid))
            return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));

        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    private static string QuoteIdentifier(string identifier)
    {
        if (string.IsNullOrWhiteSpace(identifier))
            throw new ArgumentException(StringTable.Lookup(114550561), StringTable.Lookup(114550538));

        return StringTable.Lookup(114320374) + identifier.Replace(StringTable.Lookup(114320374), StringTable.Lookup(114302543)) + StringTable.Lookup(114320374);
    }

    private static class WritablePropertyCache<T>
    {
        /// <summary>
        /// This is built once per T on first use; two properties whose names differ only in case
        /// make ToDictionary throw, which surfaces as a TypeInitializationException.
        /// </summary>
        public static readonly Dictionary<string, PropertyInfo> WritableProperties =
            typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanWrite)
                .ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
    }
}
