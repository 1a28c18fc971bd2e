/*
 * Reads a semicolon-separated WALK ANM text file line by line into a PathTable, switching between
 * an alias section and a path section whenever a header line appears. The alias section fills the
 * table's alias map with edge-list text. The path section adds Route entries keyed by their
 * numeric id. Only after the whole file is read does RepopulateAnm expand each route's alias
 * sequence into its link list, so an alias may appear after the paths that use it.
 */
using System;
using System.Globalization;
using System.IO;
// ReSharper disable All

public static class NetworkFileParser {
    /// <summary>
    /// Parses an ANM file from the WALK module.
    /// <para>
    /// Records of the first section map a path alias to its edge list; records of the second section
    /// describe a path with its end points and the sequence of aliases it passes through.
    /// Consecutive repeated links are collapsed when the link sequence of each path is built.
    /// </para>
    /// </summary>
    /// <param name="filePath">The path to the ANM file.</param>
    /// <returns>An ANM data container with chains of paths that have been connected.</returns>
    public static PathTable ParseRouteFile(string filePath) {
        if (string.IsNullOrWhiteSpace(filePath))
            throw new ArgumentException("file path is null, empty or whitespace.", nameof(filePath));

        if (!File.Exists(filePath))
            throw new FileNotFoundException("Unable to find specified file.", filePath);

        PathTable anm = new PathTable();
        bool hasConnections = false;
        bool hasPaths = false;
        bool inConnectionSection = false;
        bool inPathSection = false;

        int lineNumber = 0;
        // Lines before the first section header are ignored. lineNumber counts every physical
        // line, blank ones included, so error messages point at the real file line.
        foreach (string rawLine in File.ReadLines(filePath)) {
            lineNumber++;

            string line = rawLine == null ? string.Empty : rawLine.Trim();
            if (line.Length == 0)
                continue;

            // Headers match by prefix and ignore case, so any text after the marker on the same
            // line is accepted.
            if (line.StartsWith("$WALK_ANM:CONNECTION", StringComparison.OrdinalIgnoreCase)) {
                inConnectionSection = true;
                inPathSection = false;
                hasConnections = true;
                continue;
            }

            if (line.StartsWith("$WALK_ANM:PATH", StringComparison.OrdinalIgnoreCase)) {
                inConnectionSection = false;
                inPathSection = true;
                hasPaths = true;
                continue;
            }

            if (!inConnectionSection && !inPathSection)
                continue;

            var parts = line.Split(new[] { ';' }, StringSplitOptions.None);
            // Rows whose first field is not an integer, such as column headers, are skipped
            // silently rather than treated as errors.
            if (parts.Length == 0 || !long.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long id))
                continue;

            // Both sections read the fourth field, so a numbered row with fewer than four fields
            // stops the parse.
            if (parts.Length < 4)
                throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "Unable to extract ANM data for record starting at line {0}.", lineNumber));

            if (inConnectionSection) {
                // The alias key is the trimmed text of the first field, not the parsed number.
                // Later lookups therefore match by text: a path listing 007 will not find alias 7.
                string linkId = parts[0].Trim();
                if (anm.GetPathAliases().ContainsKey(linkId))
                    throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "Duplication of path link with id {0} at line {1}", linkId, lineNumber));

                anm.GetPathAliases().Add(linkId, parts[3].Trim());
            } else if (inPathSection) {
                if (!long.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long pnr1) ||
                    !long.TryParse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long pnr2))
                    throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "Unable to extract ANM connection data for record starting at line {0}.", lineNumber));

                if (anm.Paths.ContainsKey(id))
                    throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "Duplication of connection with id {0} at line {1}", id, lineNumber));

                anm.Paths.Add(id, new Route {
                    ID = id,
                    FromPNR = pnr1,
                    ToPNR = pnr2,
                    EdgeSequence = parts[3].Trim()
                });
            }
        }

        // If either section header is missing, the whole file is rejected, even when the section
        // that is present parsed without error.
        if (!hasConnections || !hasPaths)
            throw new InvalidDataException("Missing ANM section.");

        RepopulateAnm(anm);
        return anm;
    }

    private static void RepopulateAnm(PathTable anm) {
        // Example: aliases 7 = "101,102" and 8 = "102,103" with a path sequence "7,8" give the
        // links 101, 102, 103. The 102 that starts alias 8 repeats the last link added, so it is
        // dropped.
        foreach (Route path in anm.Paths.Values) {
            string[] edgeSequenceBuffer = (path.EdgeSequence ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string connectionPathSubsequence in edgeSequenceBuffer) {
                string connectionKey = connectionPathSubsequence.Trim();

                string linkEdgeSequence;
                // Aliases absent from the alias section are skipped without error, so a route can
                // end with fewer links or none.
                if (!anm.GetPathAliases().TryGetValue(connectionKey, out linkEdgeSequence))
                    continue;

                string[] linkEdgesBuffer = linkEdgeSequence.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string linkEdgeString in linkEdgesBuffer) {
                    string edgeId = linkEdgeString.Trim();

                    if(edgeId.Length == 0)
                        continue;

                    // Only the immediately preceding link is compared, so a sequence that leaves
                    // and returns, like 101,102,101, keeps all three.
                    bool currLinkIsRepeat = path.LinkSequenceID.Count > 0 && path.LinkSequenceID[path.LinkSequenceID.Count - 1] == edgeId;
                    if (currLinkIsRepeat)
                        continue;

                    path.LinkSequenceID.Add(edgeId);
                }
            }
        }
    }
}
