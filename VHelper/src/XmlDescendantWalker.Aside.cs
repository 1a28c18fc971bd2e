using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

public sealed partial class XmlDescendantWalker
{
    // Moved aside unchanged: these members call private helpers whose meaning rests on hidden names and cannot be written without guessing.
    /// <summary>
    /// Takes the last point's cumulative Distance as the total, so the points are expected in
    /// travel order; an empty list gives 0.
    /// </summary>
    private static double GetTotalDistance(XmlNode node)
    {
        List<TrackPoint> points = GetTrackPoints(node);
        return points.Count == 0 ? 0d : points[points.Count - 1].Distance;
    }

    private static bool HasAnyToken(string value)
    {
        return SplitTokens(value).Any(IsActiveToken);
    }

    private static string JoinIndexedValues(IEnumerable<KeyValuePair<int, double>> values)
    {
        return string.Join(RuntimeGuard.Lookup(1924542309), values.Select(FormatIndexedValue));
    }

    /// <summary>
    /// Existing clip entries are kept only if their number attribute parses as a long that is one
    /// of the current clip item ids. One new entry is then appended per group of grouped clip
    /// items.
    /// </summary>
    private static void WriteClipElements(XmlDocument document, RouteSet routeSet, ParseReport report)
    {
        XmlNode container = document.SelectSingleNode(RuntimeGuard.Lookup(1924171801));
        if (container == null)
        {
            container = document.CreateElement(RuntimeGuard.Lookup(1924467913));
            document.DocumentElement.AppendChild(container);
        }

        HashSet<long> clipIds = new HashSet<long>(routeSet.Detectors.Where(IsClipItem).Select(GetClipItemId));
        // The highest existing number is read before any removal, so new numbers continue past
        // removed entries. With existing 3 and 7, and 7 removed, the new groups get 8 and 9; an
        // empty container starts at 1.
        int maxNumber = container.SelectNodes(RuntimeGuard.Lookup(1924479976)).Cast<XmlNode>().Select(GetNodeNumber).DefaultIfEmpty(0).Max();

        // ToList snapshots the matches so nodes can be removed while iterating.
        foreach (XmlNode node in container.SelectNodes(RuntimeGuard.Lookup(1924479976)).Cast<XmlNode>().ToList())
        {
            long id;
            if (!XmlValueParser.TryParseValue<long>(node.Attributes?[RuntimeGuard.Lookup(1924553212)]?.Value, out id) || !clipIds.Contains(id))
            {
                container.RemoveChild(node);
                report.IncrementKeyCount(RuntimeGuard.Lookup(1924467913));
            }
        }

        // Groups are written in ascending key order, so the numbering above follows the group
        // keys.
        foreach (IGrouping<long, ReplayRecord> group in routeSet.Detectors.Where(IsGroupedClipItem).GroupBy(GetClipItemGroupKey).OrderBy(g => g.Key))
        {
            // One overlapping record rejects the whole conversion, so no partial group is ever
            // written.
            if (group.Any(HasOverlap))
            {
                throw new InvalidOperationException(RuntimeGuard.Lookup(1924171900) + group.Key.ToString() + RuntimeGuard.Lookup(1924545334));
            }

            XmlElement element = document.CreateElement(RuntimeGuard.Lookup(1924479976));
            SetAttributeValue(element, RuntimeGuard.Lookup(1924467811), RuntimeGuard.Lookup(1924480774));
            SetAttributeValue(element, "VisLink", group.Key.ToString(CultureInfo.InvariantCulture));
            SetAttributeValue(element, RuntimeGuard.Lookup(1924553860), RuntimeGuard.Lookup(1924172205) + group.Key.ToString());
            maxNumber = maxNumber + 1;
            SetAttributeValue(element, RuntimeGuard.Lookup(1924553212), maxNumber.ToString(CultureInfo.InvariantCulture));

            XmlElement items = document.CreateElement(RuntimeGuard.Lookup(1924467793));
            // Items are written in ascending start time.
            foreach (ReplayRecord record in group.OrderBy(item => item.StartTime))
            {
                XmlElement item = document.CreateElement(RuntimeGuard.Lookup(1924467788));
                SetAttributeValue(item, RuntimeGuard.Lookup(1924468128), record.GetFlag() ? RuntimeGuard.Lookup(1924481005) : RuntimeGuard.Lookup(1924480774));
                // Start time is scaled by 1000 and rounded to a long with invariant digits, so 1.5
                // becomes 1500.
                SetAttributeValue(item, RuntimeGuard.Lookup(1924468117), RuntimeGuard.Lookup(1924450700) + Convert.ToInt64(record.StartTime * 1000f).ToString(CultureInfo.InvariantCulture));
                SetAttributeValue(item, RuntimeGuard.Lookup(1924468123), record.Composition.ToString(CultureInfo.InvariantCulture));
                SetAttributeValue(item, RuntimeGuard.Lookup(1924468105), string.IsNullOrWhiteSpace(record.GetLabel()) ? RuntimeGuard.Lookup(1924660309) : record.GetLabel());
                // Volume is written with 15 digits through the shared formatter, so the value
                // keeps its precision in the output.
                SetAttributeValue(item, RuntimeGuard.Lookup(1924533173), XmlValueParser.FormatDoubleWithDigits(record.Volume, 15, true));
                items.AppendChild(item);
            }

            element.AppendChild(items);
            container.AppendChild(element);
            // The line count rises once per written group, not once per item.
            report.SetLineCount(report.GetLineCount() + 1);
        }

        // Every clip volume, taken as a double, becomes a distance marker candidate.
        WriteDistanceMarkers(document, routeSet.Detectors.Where(HasClipVolume).Select(record => (double)record.Volume));
    }

    /// <summary>
    /// Values are de-duplicated and sorted ascending; with none, no sections or containers are
    /// created.
    /// </summary>
    private static void WriteDistanceMarkers(XmlDocument document, IEnumerable<double> values)
    {
        List<double> distances = values.Distinct().OrderBy(value => value).ToList();
        if (distances.Count == 0)
        {
            return;
        }

        XmlElement root = document.DocumentElement;
        XmlElement section = root[RuntimeGuard.Lookup(1924467142)];
        if (section == null)
        {
            section = document.CreateElement(RuntimeGuard.Lookup(1924467142));
            root.AppendChild(section);
        }

        // An existing marker container is reused when present, so repeated conversions do not
        // stack duplicate containers.
        XmlElement owner = section.ChildNodes.OfType<XmlElement>().FirstOrDefault(IsMarkerContainer);
        if (owner == null)
        {
            owner = document.CreateElement(RuntimeGuard.Lookup(1924480712));
            SetAttributeValue(owner, RuntimeGuard.Lookup(1924553212), RuntimeGuard.Lookup(1924560513));
            section.AppendChild(owner);
        }

        XmlElement markers = owner[RuntimeGuard.Lookup(1924470117)];
        if (markers == null)
        {
            markers = document.CreateElement(RuntimeGuard.Lookup(1924470117));
            owner.AppendChild(markers);
        }

        foreach (double distance in distances)
        {
            // The existing markers are re-read on each pass, so markers inserted earlier in this
            // loop also count for duplicate checks and placement.
            List<XmlElement> existing = markers.ChildNodes.OfType<XmlElement>().Where(IsMarkerElement).ToList();
            Func<XmlElement, double> distanceSelector = GetElementDistance;
            if (existing.Any(element => IsSameDistance(distanceSelector(element), distance)))
            {
                continue;
            }

            XmlElement marker = document.CreateElement(RuntimeGuard.Lookup(1924470122));
            SetAttributeValue(marker, RuntimeGuard.Lookup(1924421901), XmlValueParser.FormatDoubleWithDigits(distance, 6, true));
            // Inserting before the first larger marker keeps ascending order. With existing 10 and
            // 30, a new 20 goes before 30, and 40 is appended.
            XmlElement next = existing.FirstOrDefault(element => distanceSelector(element) > distance);
            if (next != null)
            {
                markers.InsertBefore(marker, next);
            }
            else
            {
                markers.AppendChild(marker);
            }
        }
    }

    /// <summary>
    /// Two nested prunes run first, each checking list items against values collected elsewhere
    /// under the parent. A flat pass then removes elements whose key attribute is non-empty and
    /// absent from another value set; an empty key is always kept.
    /// </summary>
    private static void PruneElements(XmlNode parent, ParseReport report)
    {
        PruneNestedElements(parent, RuntimeGuard.Lookup(1924469172), RuntimeGuard.Lookup(1924468819), RuntimeGuard.Lookup(1924468819), RuntimeGuard.Lookup(1924466709), report);
        PruneNestedElements(parent, RuntimeGuard.Lookup(1924172270), RuntimeGuard.Lookup(1924172230), RuntimeGuard.Lookup(1924330414), RuntimeGuard.Lookup(1924466703), report);

        HashSet<string> knownValues = GetAttributeValues(parent, RuntimeGuard.Lookup(1924330216), RuntimeGuard.Lookup(1924466792));
        XmlNode container = parent.SelectSingleNode(RuntimeGuard.Lookup(1924172082));
        // A null set means the values section is absent, so pruning is skipped. An empty set from
        // a present section removes every keyed element.
        if (knownValues == null || container == null)
        {
            return;
        }

        foreach (XmlElement element in container.SelectNodes(RuntimeGuard.Lookup(1924172057)).OfType<XmlElement>().ToList())
        {
            string key = element.GetAttribute(RuntimeGuard.Lookup(1924467311));
            if (string.IsNullOrEmpty(key) || knownValues.Contains(key))
            {
                continue;
            }

            element.ParentNode.RemoveChild(element);
            report.SetRowCount(report.GetRowCount() + 1);
            report.IncrementKeyCount(RuntimeGuard.Lookup(1924172102));
        }
    }

    /// <summary>
    /// Removes list items whose value is not in the known set. If that empties a list, its owning
    /// element is removed and counted; an element whose list had no items to begin with is left
    /// alone.
    /// </summary>
    private static void PruneNestedElements(XmlNode parent, string containerPath, string listPath, string valuesPath, string valuesSelector, ParseReport report)
    {
        HashSet<string> knownValues = GetAttributeValues(parent, valuesPath, valuesSelector);
        XmlNode container = parent.SelectSingleNode(containerPath);
        if (knownValues == null || container == null)
        {
            return;
        }

        foreach (XmlElement element in container.ChildNodes.OfType<XmlElement>().ToList())
        {
            XmlNode list = element.SelectSingleNode(listPath);
            if (list == null)
            {
                continue;
            }

            List<XmlElement> items = list.SelectNodes(RuntimeGuard.Lookup(1924552146)).OfType<XmlElement>().ToList();
            if (items.Count == 0)
            {
                continue;
            }

            foreach (XmlElement item in items.Where(item => !knownValues.Contains(item.GetAttribute(RuntimeGuard.Lookup(1924551991)))))
            {
                list.RemoveChild(item);
            }

            if (list.SelectNodes(RuntimeGuard.Lookup(1924552146)).Count > 0)
            {
                continue;
            }

            container.RemoveChild(element);
            report.SetRowCount(report.GetRowCount() + 1);
            report.IncrementKeyCount(containerPath);
        }
    }

    /// <summary>
    /// Returns null rather than an empty set when the path is missing, so callers can tell "no
    /// section" from "section with no values"; values compare case-sensitively.
    /// </summary>
    private static HashSet<string> GetAttributeValues(XmlNode parent, string path, string selector)
    {
        XmlNode node = parent.SelectSingleNode(path);
        if (node == null)
        {
            return null;
        }

        return new HashSet<string>(node.SelectNodes(selector).OfType<XmlElement>().Select(GetElementValue), StringComparer.Ordinal);
    }

    /// <summary>
    /// For each listed section that exists, group entries are kept only if they pass both
    /// IsEntryValid and IsReferenceValid. In one section the entry must also carry an id pair whose
    /// ids are both valid.
    /// </summary>
    private static void RemoveInvalidEntries(XmlNode parent, RouteSet routeSet, ISet<long> validIds, ParseReport report)
    {
        string[] sectionPaths = new string[]
        {
            RuntimeGuard.Lookup(1924329810), RuntimeGuard.Lookup(1924329866), RuntimeGuard.Lookup(1924329557), RuntimeGuard.Lookup(1924544534),
            RuntimeGuard.Lookup(1924330414), RuntimeGuard.Lookup(1924330216), RuntimeGuard.Lookup(1924329910), RuntimeGuard.Lookup(1924172163),
            RuntimeGuard.Lookup(1924330378),
        };

        foreach (string sectionPath in sectionPaths)
        {
            XmlNode section = parent.SelectSingleNode(sectionPath);
            if (section == null)
            {
                continue;
            }

            foreach (XmlNode entry in section.ChildNodes.Cast<XmlNode>().Where(IsGroupEntry).ToList())
            {
                bool idsValid = !string.Equals(sectionPath, RuntimeGuard.Lookup(1924330378), StringComparison.OrdinalIgnoreCase) || HasValidIdPair(entry, validIds);
                bool keep = idsValid && IsEntryValid(entry, routeSet, sectionPath) && IsReferenceValid(entry, routeSet, validIds);
                if (keep)
                {
                    continue;
                }

                section.RemoveChild(entry);
                report.SetRowCount(report.GetRowCount() + 1);
                report.IncrementKeyCount(sectionPath);
            }
        }
    }
}
