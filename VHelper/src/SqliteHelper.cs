/*
 * Finds a network's results folder, opens its SQLite databases read-only and maps query rows
 * onto objects by column name. BuildOutputPath yields the folder whose files go to OpenReadOnly,
 * whose connection the caller then owns, disposes, and passes to TableExists or QueryMany.
 * QueryMany fills the writable public property named after each column, ignoring case, and
 * ConvertValue bridges SQLite storage types and property types.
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
    /// <summary>
    /// Returns an empty string for a blank network path. Without an override the results folder
    /// sits beside the network file and is named after it. A rooted override replaces the
    /// directory, and a relative one is combined with the network's directory.
    /// </summary>
    internal static string BuildOutputPath(string networkPath, string? overridePath)
    {
        if (string.IsNullOrWhiteSpace(networkPath))
            return string.Empty;

        string networkDir = Path.GetDirectoryName(Path.GetFullPath(networkPath))!;
        string cacheDir = networkDir;
        if (!string.IsNullOrWhiteSpace(overridePath))
        {
            string relative = overridePath!.StartsWith(@"%NETWORKDIR%", StringComparison.OrdinalIgnoreCase)
                ? overridePath.Substring("%NETWORKDIR%".Length).TrimStart('\\', '/')
                : overridePath;
            cacheDir = relative.Length == 0
                ? networkDir
                : Path.IsPathRooted(relative)
                    ? relative
                    : Path.Combine(networkDir, relative);
        }
        return Path.Combine(
            Path.GetFullPath(cacheDir),
            Path.GetFileNameWithoutExtension(networkPath) + StringTable.Lookup(114550523));
    }

    public static SQLiteConnection OpenReadOnly(string path)
    {
        var full = Path.GetFullPath(path);

        // FailIfMissing makes Open throw rather than create an empty database, and ReadOnly keeps
        // the cache from being written.
        var csb = new SQLiteConnectionStringBuilder
        {
            DataSource = full,
            FailIfMissing = true,
            ReadOnly = true
        };

        var cn = new SQLiteConnection(csb.ConnectionString, parseViaFramework: true);

        try
        {
            cn.Open();
            return cn;
        }
        catch (SQLiteException ex)
        {
            // The connection is disposed on failure so its handle is not leaked; on success the
            // caller owns it.
            cn.Dispose();
            throw new InvalidOperationException(
                $"Failed to open speed cache '{full}': {ex.Message}",
                ex);
        }
    }

    public static bool TableExists(this SQLiteConnection cn,string tableName)
    {
        using var cmd = cn.CreateCommand();
        cmd.CommandText =
            "SELECT name " +
            "FROM sqlite_master " +
            "WHERE type = 'table' " +
            "AND name = :name;";

        cmd.Parameters.AddWithValue(
            ":name",
            tableName);

        // Any sqlite_master row of type table with this name means the table exists; SQLite's
        // default binary comparison makes the name case-sensitive.
        return cmd.ExecuteScalar() is not null;
    }

    private static List<T> QueryMany<T>(
        SQLiteConnection cn,
        string table,
        string? where,
        object? arg)
        where T : new()
    {
        using var cmd = cn.CreateCommand();

        cmd.CommandText =
            "SELECT * FROM " +
            QuoteIdentifier(table);

        if (where is not null)
        {
            cmd.CommandText +=
                " WHERE " + QuoteIdentifier(where);

            // A null value becomes IS NULL because = NULL never matches a row in SQL.
            if (arg is null || arg == DBNull.Value)
                cmd.CommandText += " IS NULL";
            else
            {
                cmd.CommandText += " = :arg";
                cmd.Parameters.AddWithValue(":arg", arg);
            }
        }

        using var reader = cmd.ExecuteReader();

        var map =
            new List<KeyValuePair<int, PropertyInfo>>();

        // Columns are matched to properties once per query rather than per row, and columns with
        // no writable property of that name are skipped.
        for (int i = 0;
             i < reader.FieldCount;
             i++)
        {
            if (PropertyCache<T>.WritableProperties.TryGetValue(
                    reader.GetName(i),
                    out var property))
            {
                map.Add(
                    new KeyValuePair<int, PropertyInfo>(
                        i,
                        property));
            }
        }

        var list = new List<T>();

        while (reader.Read())
        {
            T item = new();

            foreach (var pair in map)
            {
                // A NULL cell leaves the property at the value the new object was constructed
                // with.
                if (reader.IsDBNull(pair.Key))
                    continue;

                object? converted =
                    ConvertValue(
                        reader.GetValue(pair.Key),
                        pair.Value.PropertyType);

                pair.Value.SetValue(
                    item,
                    converted);
            }

            list.Add(item);
        }

        return list;
    }

    /// <summary>
    /// SQLite returns Int64 for integers, so a stored 5 reaches an int property as 5L and
    /// Convert.ChangeType gives 5, while a value beyond int's range throws OverflowException.
    /// Nullable targets are converted to their underlying type.
    /// </summary>
    internal static object? ConvertValue(
        object value,
        Type targetType)
    {
        Type actualType =
            Nullable.GetUnderlyingType(targetType)
            ?? targetType;

        if (actualType.IsInstanceOfType(value))
            return value;

        if (actualType.IsEnum)
        {
            return Enum.ToObject(
                actualType,
                value);
        }

        if (actualType == typeof(Guid))
        {
            return Guid.Parse(
                Convert.ToString(
                    value,
                    CultureInfo.InvariantCulture)!);
        }

        return Convert.ChangeType(
            value,
            actualType,
            CultureInfo.InvariantCulture);
    }

    private static string QuoteIdentifier(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException(
                "The SQLite identifier must not be empty.",
                nameof(name));
        }

        return FormatHelpers.QuoteField(name);
    }

    /// <summary>
    /// One dictionary exists per T, built on first use and reused by later queries; property names
    /// differing only in case would make ToDictionary throw.
    /// </summary>
    internal static class PropertyCache<T>
    {
        public static readonly Dictionary<string, PropertyInfo>
            WritableProperties =
                typeof(T)
                    .GetProperties(BindingFlags.Public |
                                   BindingFlags.Instance)
                    .Where(property => property.CanWrite)
                    .ToDictionary(
                        property => property.Name,
                        StringComparer.OrdinalIgnoreCase);
    }
}
