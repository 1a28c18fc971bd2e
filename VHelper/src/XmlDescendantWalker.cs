/*
 * Produces a cleaned copy of a results XML document whose entries refer only to link ids the
 * supplied RouteSet publishes. ConvertFile first validates the arguments and checks that both link
 * sections exist. It then builds one set of valid link ids, which every removal pass shares, and
 * runs the rewrite and prune passes in a fixed order on the same in-memory XmlDocument. Each
 * removal is counted in one ParseReport. The document is written to a temporary file, reloaded to
 * check that it parses, and only then copied over the destination.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

public sealed partial class XmlDescendantWalker
{
    /// <summary>
    /// Attribute names whose whole value is a single link id; matching ignores case, so "vislink"
    /// counts as well.
    /// </summary>
    private static readonly HashSet<string> IdAttributeNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "VisLink", "Vis_Link", "NextVissim", "Next_Vissim", "FromLinkNo", "From_Link_No", "ToLinkNo", "To_Link_No",
    };

    /// <summary>
    /// Returns a report that carries the destination path, the RouteSet warnings and the removal
    /// counts. Any failed check throws before the destination is touched.
    /// </summary>
    public ParseReport ConvertFile(string sourcePath, string destinationPath, RouteSet adjusted)
    {
        // All argument checks run before the source is loaded, so a bad RouteSet or path never
        // costs a parse.
        ValidateArguments(sourcePath, destinationPath, adjusted);

        // PreserveWhitespace keeps the source's whitespace nodes, so parts the passes leave alone
        // are written back with their original layout.
        XmlDocument document = new XmlDocument { PreserveWhitespace = true };
        document.Load(sourcePath);

        XmlNode linksNode = document.SelectSingleNode("/Results/Links");
        XmlNode links2Node = document.SelectSingleNode("/Results/Links2");
        // A missing section in either place rejects the whole file rather than converting part of
        // it.
        bool requiresChange = linksNode == null || links2Node == null;
        if (requiresChange)
        {
            throw new System.IO.InvalidDataException("The source .epc file must contain both /Results/Links and /Results/Links2.");
        }

        // The valid-id set is the union of link ids from vehicle inputs and stops; duplicates
        // collapse in the HashSet, and every later removal pass checks references against this one
        // set.
        HashSet<long> allPublishedLinkIds = new HashSet<long>(adjusted.GetVehicleInputs().Select(route => route.ID));
        allPublishedLinkIds.UnionWith(adjusted.GetStops().Select(link => link.ID));

        ParseReport result = new ParseReport();
        result.SetFilePath(destinationPath);
        result.Warnings.AddRange(adjusted.Warnings);
        ProjectPublishedControlNodes(links2Node, adjusted, allPublishedLinkIds, result);
        ProjectCachedLinks(document, adjusted, allPublishedLinkIds, result);
        // Clip records are rewritten before the pruning passes below, which run only under the
        // first links section.
        WriteClipElements(document, adjusted, result);
        RemoveInvalidEntries(linksNode, adjusted, allPublishedLinkIds, result);
        RemoveUnknownChildren(linksNode, adjusted, allPublishedLinkIds, result);
        // Runs after both removal passes, so the value sets it reads reflect only the entries that
        // survived them.
        PruneElements(linksNode, result);
        PruneLegacyDiversionAnchors(linksNode, adjusted, allPublishedLinkIds);

        // Nothing reaches the destination path unless every pass above completed without throwing.
        SaveXmlSafely(document, destinationPath);
        return result;
    }

    /// <summary>
    /// The checks run in a fixed order and the first failure throws. The order is a null RouteSet,
    /// then RouteSet messages, then non-volume route values, then a missing source, a blank
    /// destination, a wrong extension on either path, and finally identical paths.
    /// </summary>
    private static void ValidateArguments(string sourcePath, string destinationPath, RouteSet routeSet)
    {
        if (routeSet == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924170896));
        }

        if (routeSet.HasMessages())
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924170885));
        }

        if (!routeSet.RouteValuesAreVolumes)
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924170955));
        }

        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
        {
            throw new FileNotFoundException(RuntimeGuard.Lookup(1924170862), sourcePath);
        }

        if (string.IsNullOrWhiteSpace(destinationPath))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924171199), RuntimeGuard.Lookup(1924171140));
        }

        if (!string.Equals(Path.GetExtension(sourcePath), RuntimeGuard.Lookup(1924530813), StringComparison.OrdinalIgnoreCase)
            || !string.Equals(Path.GetExtension(destinationPath), RuntimeGuard.Lookup(1924530813), StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924171145));
        }

        // Both paths are made absolute before comparing, so "out\a" and a full path to the same
        // file count as equal; the comparison ignores case.
        string sourceFullPath = Path.GetFullPath(sourcePath);
        string destinationFullPath = Path.GetFullPath(destinationPath);
        if (string.Equals(sourceFullPath, destinationFullPath, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924171205));
        }
    }

    /// <summary>
    /// Needs a non-empty list ordered by ascending Distance. Distances at or below 0, or at or
    /// beyond the last point, are clamped to an end point, which keeps the requested distance.
    /// </summary>
    private static TrackPoint InterpolatePoint(IList<TrackPoint> points, double distance)
    {
        if (distance <= 0d)
        {
            return CreatePointAt(points[0], distance);
        }

        if (distance >= points[points.Count - 1].Distance)
        {
            return CreatePointAt(points[points.Count - 1], distance);
        }

        for (int i = 0; i < points.Count - 1; i++)
        {
            TrackPoint start = points[i];
            TrackPoint end = points[i + 1];
            // Skips segments that end before the target, so the first segment whose end reaches
            // the distance is the one interpolated.
            if (distance > end.Distance)
            {
                continue;
            }

            double length = end.Distance - start.Distance;
            // Segments shorter than 0.01 use ratio 0 to avoid dividing by a near-zero length. For
            // example, a start at 10 with X 0 and an end at 20 with X 100 give, for distance 14,
            // ratio 0.4 and X 40.
            double ratio = length <= 0.01 ? 0d : (distance - start.Distance) / length;
            TrackPoint point = new TrackPoint();
            // The node is taken from whichever end is nearer; ratio 0.4 keeps the start node, and
            // 0.5 or more takes the end node.
            point.SetNode(ratio < 0.5 ? start.GetNode() : end.GetNode());
            point.X = start.X + (end.X - start.X) * ratio;
            point.SetY(start.GetY() + (end.GetY() - start.GetY()) * ratio);
            point.SetZ(start.GetZ() + (end.GetZ() - start.GetZ()) * ratio);
            point.Distance = distance;
            return point;
        }

        // Reached only if no segment end reaches the distance, which the clamp above rules out for
        // ascending data.
        return CreatePointAt(points[points.Count - 1], distance);
    }

    /// <summary>
    /// Copies node and coordinates from the source point but stamps the requested distance, so
    /// clamped points still report where they were asked for.
    /// </summary>
    private static TrackPoint CreatePointAt(TrackPoint source, double distance)
    {
        TrackPoint point = new TrackPoint();
        point.SetNode(source.GetNode());
        point.X = source.X;
        point.SetY(source.GetY());
        point.SetZ(source.GetZ());
        point.Distance = distance;
        return point;
    }

    /// <summary>
    /// Tokens come from splitting on space, comma and semicolon. When none remain, no container
    /// element is added, so empty input leaves the parent unchanged.
    /// </summary>
    private static void AppendStringElements(XmlDocument document, XmlNode parent, string value)
    {
        string[] tokens = SplitTokens(value).Where(token => !string.IsNullOrWhiteSpace(token)).ToArray();
        if (tokens.Length == 0)
        {
            return;
        }

        XmlElement container = document.CreateElement(RuntimeGuard.Lookup(1924549157));
        foreach (string token in tokens)
        {
            XmlElement item = document.CreateElement(RuntimeGuard.Lookup(1924552146));
            SetAttributeValue(item, RuntimeGuard.Lookup(1924551991), token);
            container.AppendChild(item);
        }

        parent.AppendChild(container);
    }

    private static IEnumerable<string> SplitTokens(string value)
    {
        // Null is treated as empty text, and RemoveEmptyEntries drops the gaps left by repeated
        // separators, so "a,,b" yields a and b.
        return (value ?? string.Empty).Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// A record passes only when its retained path list is non-empty, its first entry equals the
    /// start time and its last entry equals the end time. Every entry must also be in validIds;
    /// otherwise the route label is named in the exception.
    /// </summary>
    private static void ValidateSequence(PathRecord record, ISet<long> validIds)
    {
        if (record.GetRetainedPaths().Count == 0
            || record.GetRetainedPaths()[0] != record.GetStartTime()
            || record.GetRetainedPaths()[record.GetRetainedPaths().Count - 1] != record.GetEndTime())
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924171932) + record.RouteLabel + RuntimeGuard.Lookup(1924545334));
        }

        if (record.GetRetainedPaths().Any(id => !validIds.Contains(id)))
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924171987) + record.RouteLabel + RuntimeGuard.Lookup(1924545334));
        }
    }

    /// <summary>
    /// Within each child section whose name is in the known set, every entry node that fails
    /// IsReferenceValid is removed. Each removal adds to the row total and to the count for that
    /// section name.
    /// </summary>
    private static void RemoveUnknownChildren(XmlNode parent, RouteSet routeSet, ISet<long> validIds, ParseReport report)
    {
        HashSet<string> knownNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            RuntimeGuard.Lookup(1924532520), RuntimeGuard.Lookup(1924467913), RuntimeGuard.Lookup(1924470247), RuntimeGuard.Lookup(1924329810),
            RuntimeGuard.Lookup(1924329866), RuntimeGuard.Lookup(1924329557), RuntimeGuard.Lookup(1924544534), RuntimeGuard.Lookup(1924330414),
            RuntimeGuard.Lookup(1924330216), RuntimeGuard.Lookup(1924329910), RuntimeGuard.Lookup(1924172163), RuntimeGuard.Lookup(1924330378),
        };

        foreach (XmlNode section in parent.ChildNodes.Cast<XmlNode>().Where(node => IsKnownSection(node, knownNames)))
        {
            // ToList snapshots the children, because removing from a live ChildNodes list while
            // enumerating it would break the loop.
            foreach (XmlNode child in section.ChildNodes.Cast<XmlNode>().Where(IsEntryNode).ToList())
            {
                if (!IsReferenceValid(child, routeSet, validIds))
                {
                    section.RemoveChild(child);
                    report.SetRowCount(report.GetRowCount() + 1);
                    report.IncrementKeyCount(section.Name);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when both parsed ids are in validIds; if either id fails to parse, the
    /// result is false.
    /// </summary>
    private static bool HasValidIdPair(XmlNode node, ISet<long> validIds)
    {
        long fromId;
        long toId;
        if ((XmlValueParser.TryParseValue<long>(node.Attributes?["FromLinkNo"]?.Value, out fromId) || XmlValueParser.TryParseValue<long>(node.Attributes?["From_Link_No"]?.Value, out fromId))
            && (XmlValueParser.TryParseValue<long>(node.Attributes?["ToLinkNo"]?.Value, out toId) || XmlValueParser.TryParseValue<long>(node.Attributes?["To_Link_No"]?.Value, out toId))
            && validIds.Contains(fromId))
        {
            return validIds.Contains(toId);
        }

        return false;
    }

    /// <summary>
    /// Returns false with id 0 when the attribute holds no link id. Whole-value names parse
    /// directly. One named attribute needs at least two space-separated parts and uses the first,
    /// so "12 3.5" gives 12. Value attributes on certain list or link items use their first token.
    /// </summary>
    private static bool TryParseIdAttribute(XmlNode node, XmlAttribute attribute, out long id)
    {
        id = 0L;
        if (IdAttributeNames.Contains(attribute.Name))
        {
            return XmlValueParser.TryParseValue<long>(attribute.Value, out id);
        }

        if (string.Equals(attribute.Name, RuntimeGuard.Lookup(1924531688), StringComparison.OrdinalIgnoreCase))
        {
            string[] parts = attribute.Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 && XmlValueParser.TryParseValue<long>(parts[0], out id);
        }

        bool isListItem = string.Equals(node.Name, RuntimeGuard.Lookup(1924552146), StringComparison.OrdinalIgnoreCase)
            && string.Equals(node.ParentNode?.Name, RuntimeGuard.Lookup(1924552087), StringComparison.OrdinalIgnoreCase);
        bool isLinkItem = string.Equals(node.Name, RuntimeGuard.Lookup(1924465952), StringComparison.OrdinalIgnoreCase)
            && (string.Equals(node.ParentNode?.Name, RuntimeGuard.Lookup(1924465968), StringComparison.OrdinalIgnoreCase)
                || string.Equals(node.ParentNode?.Name, RuntimeGuard.Lookup(1924466036), StringComparison.OrdinalIgnoreCase));
        if (!string.Equals(attribute.Name, RuntimeGuard.Lookup(1924551991), StringComparison.OrdinalIgnoreCase) || !isListItem && !isLinkItem)
        {
            return false;
        }

        string[] tokens = attribute.Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        return tokens.Length > 0 && XmlValueParser.TryParseValue<long>(tokens[0], out id);
    }

    /// <summary>
    /// Yields a lazy, depth-first, pre-order walk: each child comes before its own descendants.
    /// </summary>
    private static IEnumerable<XmlNode> EnumerateDescendants(XmlNode node)
    {
        foreach (XmlNode child in node.ChildNodes)
        {
            yield return child;
            foreach (XmlNode descendant in EnumerateDescendants(child))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// Converts a distance along a link into an offset within its matching connector range, and
    /// throws with the distance and link id when no range covers it.
    /// </summary>
    private static double GetDistanceAt(RouteSet routeSet, long linkId, double distance)
    {
        double offset;
        if (!TryGetDistance(routeSet, linkId, distance, out offset))
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924172731) + XmlValueParser.FormatDoubleWithDigits(distance, 15, true) + RuntimeGuard.Lookup(1924172715) + linkId.ToString() + RuntimeGuard.Lookup(1924172684));
        }

        return offset;
    }

    /// <summary>
    /// The offset starts as the input distance, so a false result still leaves it set.
    /// </summary>
    private static bool TryGetDistance(RouteSet routeSet, long linkId, double distance, out double offset)
    {
        offset = distance;
        List<LinkOffset> offsets;
        if (!routeSet.GetConnectorsByKey().TryGetValue(linkId, out offsets))
        {
            return false;
        }

        // The first range containing the distance wins, with a 0.01 tolerance at both ends.
        LinkOffset match = offsets.FirstOrDefault(candidate => distance >= candidate.StartDistance - 0.01 && distance <= candidate.GetOffset() + 0.01);
        if (match == null)
        {
            return false;
        }

        // Clamped at zero, so a distance inside the lower tolerance maps to 0. With a start of
        // 100, 99.995 gives 0 and 120 gives 20.
        offset = Math.Max(0d, distance - match.StartDistance);
        return true;
    }

    private static string FormatRange(long from, long to)
    {
        return from.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924552143) + to.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reuses an existing attribute or appends a new one, and writes null as an empty string.
    /// </summary>
    private static void SetAttributeValue(XmlNode node, string name, string value)
    {
        XmlAttribute attribute = node.Attributes?[name];
        if (attribute == null)
        {
            attribute = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(attribute);
        }

        attribute.Value = value ?? string.Empty;
    }

    /// <summary>
    /// Creates the destination directory if needed and writes to a uniquely named temporary file
    /// beside the destination.
    /// </summary>
    private static void SaveXmlSafely(XmlDocument document, string destinationPath)
    {
        string directory = Path.GetDirectoryName(Path.GetFullPath(destinationPath));
        Directory.CreateDirectory(directory);
        string tempPath = Path.Combine(directory, Path.GetFileName(destinationPath) + RuntimeGuard.Lookup(1924545334) + Guid.NewGuid().ToString(RuntimeGuard.Lookup(1924406796)) + RuntimeGuard.Lookup(1924423488));
        try
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = false,
                NewLineHandling = NewLineHandling.None,
            };
            using (XmlWriter writer = XmlWriter.Create(tempPath, settings))
            {
                document.Save(writer);
            }

            // Reloading the temporary file throws if the written XML does not parse, and that
            // happens before the copy, so the destination is left unchanged.
            XmlDocument check = new XmlDocument();
            check.Load(tempPath);
            // Overwrite is allowed, so an existing destination is replaced only after the reload
            // check passes.
            File.Copy(tempPath, destinationPath, true);
        }
        finally
        {
            // The finally block removes the temporary file on success and on failure alike.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    /// <summary>
    /// A point on a track that holds an XML node, X/Y/Z coordinates and a cumulative distance along
    /// the track. Interpolation creates new points rather than changing the points it reads.
    /// </summary>
    private sealed class TrackPoint
    {
        private XmlNode Node;
        private double xValue;
        private double yValue;
        private double zValue;
        private double distance;

        public XmlNode GetNode()
        {
            return Node;
        }

        public void SetNode(XmlNode node)
        {
            Node = node;
        }

        public double X
        {
            get { return xValue; }
            set { xValue = value; }
        }

        public double GetY()
        {
            return yValue;
        }

        public void SetY(double value)
        {
            yValue = value;
        }

        public double GetZ()
        {
            return zValue;
        }

        public void SetZ(double value)
        {
            zValue = value;
        }

        public double Distance
        {
            get { return distance; }
            set { distance = value; }
        }
    }
}
