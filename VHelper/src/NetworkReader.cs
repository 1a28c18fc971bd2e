/*
 * Reads a semicolon-separated text file with two header-marked sections into a PathTable. Rows in
 * one section map a key to a comma-separated node list, and rows in the other describe paths by
 * id, from id, to id and a comma-separated edge sequence. LoadNetwork parses line by line and
 * tracks which section is active. Once the whole file is read, BuildNodeLists expands each path's
 * edges through the key map into the path's node list.
 */
using System;
using System.Globalization;
using System.IO;

public static class NetworkReader
{
    public static PathTable LoadNetwork(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException(StringTable.Lookup(114301251), StringTable.Lookup(114301602));
        }

        if (!File.Exists(path))
        {
            throw new FileNotFoundException(StringTable.Lookup(114301623), path);
        }

        var table = new PathTable();
        bool inNames = false;
        bool inPaths = false;
        bool hasNames = false;
        bool hasPaths = false;
        int lineNumber = 0;
        foreach (var line in File.ReadLines(path))
        {
            lineNumber++;
            var trimmed = line == null ? string.Empty : line.Trim();
            if (trimmed.Length == 0)
            {
                continue;
            }

            // A header line switches the active section and is never parsed as data, and sections
            // may repeat or come in either order.
            if (trimmed.StartsWith(StringTable.Lookup(114301584), StringComparison.OrdinalIgnoreCase))
            {
                inNames = true;
                inPaths = false;
                hasNames = true;
                continue;
            }

            if (trimmed.StartsWith(StringTable.Lookup(114301668), StringComparison.OrdinalIgnoreCase))
            {
                inNames = false;
                inPaths = true;
                hasPaths = true;
                continue;
            }

            // Lines before the first header are ignored.
            if (!inNames && !inPaths)
            {
                continue;
            }

            var parts = trimmed.Split(new[] { ';' }, StringSplitOptions.None);
            // Rows whose first field is not an integer, such as a column title row, are skipped
            // rather than rejected, so the four-field rule applies only to rows that start with an
            // id.
            if (parts.Length == 0 || !long.TryParse(parts[0].Trim(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var id))
            {
                continue;
            }

            if (parts.Length < 4)

            {
                throw new InvalidDataException(
 string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114301672), lineNumber));
            }

            if (inNames)
            {
                // The key is the trimmed text of the first field, not its parsed number, so edge
                // references are matched against this text.
                var name = parts[0].Trim();
                if (table.GetNameLookup().ContainsKey(name))

                {
                    throw new InvalidDataException(
 string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114301455), name, lineNumber));
                }

                // The fourth field is kept as raw text and only split into nodes later by
                // BuildNodeLists.
                table.GetNameLookup().Add(name, parts[3].Trim());
                continue;
            }

            if (!inPaths)
            {
                continue;
            }

            // In path rows the second and third fields must be integers, or the whole load fails
            // and reports the line number.
            if (!long.TryParse(parts[1].Trim(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var fromId) || !long.TryParse(parts[2].Trim(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var toId))
            {
                throw new InvalidDataException(
 string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114301554), lineNumber));
            }

            if (table.Paths.ContainsKey(id))
            {
                throw new InvalidDataException(
 string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114301862), id, lineNumber));
            }

            table.Paths.Add(id,
                new PathRecord
                {
                    Id = id,
                    FromPNR = fromId,
                    ToPnr = toId,
                    EdgeSequence = parts[3].Trim()
                });
        }

        // This is checked only after the whole file is read, and a header followed by no rows
        // still counts as present.
        if (!hasNames || !hasPaths)
        {
            throw new InvalidDataException(StringTable.Lookup(114301833));
        }

        // Expansion waits until every line is read because the name section may come after the
        // paths that use it.
        BuildNodeLists(table);
        return table;
    }

    /// <summary>
    /// For each path, walks its edge keys in order and appends the nodes each key maps to onto the
    /// record's ibx() list. Edge keys missing from the name map add nothing.
    /// </summary>
    private static void BuildNodeLists(PathTable table)
    {
        foreach (PathRecord record in table.Paths.Values)
        {
            var edges = (record.EdgeSequence ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string edge in edges)
            {
                var key = edge.Trim();
                if (!table.GetNameLookup().TryGetValue(key, out var nodeList))
                {
                    continue;
                }

                var nodes = nodeList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string node in nodes)
                {
                    var nodeName = node.Trim();
                    if (nodeName.Length == 0)
                    {
                        continue;
                    }

                    // Skips a node equal to the last one appended, so an endpoint shared by
                    // consecutive edges appears once. For example, edges mapped to "1,2,3" and
                    // "3,4" give 1,2,3,4, while a repeat further back is kept.
                    if (record.ibx().Count > 0 && record.ibx()[record.ibx().Count - 1] == nodeName)
                    {
                        continue;
                    }

                    record.ibx().Add(nodeName);
                }
            }
        }
    }
}
