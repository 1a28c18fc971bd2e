/*
 * Patches a saved network XML file in place from the tool's edited model and writes it back out.
 * PatchNetworkFile loads the source with whitespace kept and builds one NetworkElementIndex that
 * every rule in AttributeRules shares; it saves only if some rule reports a change. The link rules
 * rewrite point coordinates, cloning or reordering point elements when the tracked point keys
 * differ, and store per-link ConflictResult entries that RemoveOrphanElements uses afterwards.
 * Handlers strip or renumber references to removed ids, and SaveXmlPreservingHeader restores the
 * source's first line, declaration and line endings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;

internal static partial class NetworkXmlWriter
{
    /// <summary>
    /// Orders an element's child elements by key with ordinal comparison and reattaches them using
    /// the indentation from GetIndentOrDefault. The return value is a change flag: false means the
    /// tree was not touched.
    /// </summary>
    private static bool SortChildElements(XmlElement element)
    {
        List<XmlElement> children = element.ChildNodes.OfType<XmlElement>().ToList();
        List<XmlElement> sorted = Enumerable.OrderBy<XmlElement, string>(children, DelegateCache.Shared.GetKey, StringComparer.Ordinal).ToList();
        // SequenceEqual compares references, so an already sorted list, including an empty one,
        // leaves the document as it is.
        if (children.SequenceEqual(sorted))
            return false;
        ReplaceChildren(element, sorted, GetIndentOrDefault(element, RuntimeGuard.Lookup(1924480778)));
        return true;
    }

    /// <summary>
    /// Collapses an element only when collapse is set and it has no child elements left, so stray
    /// whitespace or text nodes are removed too. Returns true only when it collapsed.
    /// </summary>
    private static bool ClearChildNodes(XmlElement element, bool collapse)
    {
        if (!collapse || element.ChildNodes.OfType<XmlElement>().Any())
            return false;
        while (element.HasChildNodes)
            element.RemoveChild(element.FirstChild);
        // IsEmpty makes the serializer write the self-closing form instead of an empty start and
        // end tag pair.
        element.IsEmpty = true;
        return true;
    }

    /// <summary>
    /// Removes a node together with the whitespace node just before it, so no blank indented line
    /// is left behind. A node without a parent is ignored.
    /// </summary>
    private static void RemoveNodeWithWhitespace(XmlNode node)
    {
        XmlNode parent = node.ParentNode;
        if (parent == null)
            return;
        XmlNode previous = node.PreviousSibling;
        if (previous != null && (previous.NodeType == XmlNodeType.Whitespace || previous.NodeType == XmlNodeType.SignificantWhitespace))
            parent.RemoveChild(previous);
        parent.RemoveChild(node);
    }

    /// <summary>
    /// Returns false without writing targetPath when there is no network, no pending edits or no
    /// rule changed anything. Every rule runs even after one reports a change, because |= does not
    /// short-circuit. Rules run in AttributeRules order and share state through the index, so later
    /// rules see what earlier ones stored.
    /// </summary>
    public static bool PatchNetworkFile(VHelper.VISSIMNetwork network, string sourcePath, string targetPath)
    {
        if (network == null || !network.HasEditsToPatch)
            return false;
        // Preserved whitespace nodes are what the removal and cloning helpers read and delete to
        // keep the file's indentation.
        XmlDocument document = new XmlDocument { PreserveWhitespace = true };
        document.Load(sourcePath);
        NetworkElementIndex index = new NetworkElementIndex(network, document);
        bool changed = false;
        foreach (ValueTuple<string, Func<NetworkElementIndex, bool>> rule in AttributeRules)
            changed |= rule.Item2(index);
        if (!changed)
            return false;
        SaveXmlPreservingHeader(document, sourcePath, targetPath);
        return true;
    }

    /// <summary>
    /// Reads an integer attribute of the root element and returns 0 whenever TryParseValue fails.
    /// </summary>
    private static int ReadVersionNumber(XmlDocument document)
    {
        int version;
        return XmlValueParser.TryParseValue<int>(document.DocumentElement?.GetAttribute(RuntimeGuard.Lookup(1924421230)), out version) ? version : 0;
    }

    /// <summary>
    /// Rewrites the points of each link the edit tracker reports as changed. A link is skipped when
    /// the model no longer has it, the file has no element with its id, or its element is in the
    /// index's element set. Tracked original point keys let UpdateLinkPoints reorder or clone point
    /// elements before the coordinates are written.
    /// </summary>
    private static bool UpdateRoadLinks(NetworkElementIndex index)
    {
        VHelper.VISSIMNetwork network = index.GetNetwork();
        bool changed = false;
        foreach (long roadId in network.GetEditTracker().GetInvalidatedIds())
        {
            LinkModel road;
            XmlElement element;
            if (!network.TryGetRoad(roadId, out road) || !index.GetElementsById().TryGetValue(roadId, out element) || index.GetElementSet().Contains(element))
                continue;
            List<object> originalKeys;
            network.GetEditTracker().GetExtraRowSlots().TryGetValue(roadId, out originalKeys);
            ConflictResult result = UpdateLinkPoints(element, index.GetElementPrefix(), roadId, originalKeys, road.GetPoints3D(), GetRoadPoints(network, road), network.GetExtraState(), ref changed);
            // Only links whose points moved are stored, so an empty objects map later makes
            // RemoveOrphanElements do nothing.
            if (!result.IsUnchanged())
                index.GetObjectsById()[roadId] = result;
        }
        return changed;
    }

    /// <summary>
    /// Covers file links that are not among the tracked changed ids, but only when the tracker
    /// reports link changes. No original keys are passed, so the file's point count must already
    /// equal the model's or UpdateLinkPoints throws, and the ConflictResult is discarded.
    /// </summary>
    private static bool ApplyUnmatchedRoads(NetworkElementIndex index)
    {
        VHelper.VISSIMNetwork network = index.GetNetwork();
        bool changed = false;
        if (network.GetEditTracker().ContainsItem(NetworkFeature.Links))
        {
            foreach (KeyValuePair<long, XmlElement> entry in index.GetElementsById())
            {
                LinkModel road;
                if (!index.GetElementSet().Contains(entry.Value) && !network.GetEditTracker().GetInvalidatedIds().Contains(entry.Key) && network.TryGetRoad(entry.Key, out road))
                    UpdateLinkPoints(entry.Value, index.GetElementPrefix(), entry.Key, null, road.GetPoints3D(), GetRoadPoints(network, road), null, ref changed);
            }
        }
        return changed;
    }

    /// <summary>
    /// Every element with the looked-up tag name that is not a child of an element in the element
    /// set gets its position references updated from the stored ConflictResults. ToList snapshots
    /// the matches so the updates can change the document while looping.
    /// </summary>
    private static bool RemoveOrphanElements(NetworkElementIndex index)
    {
        bool changed = false;
        if (index.GetObjectsById().Count > 0)
        {
            HashSet<XmlElement> linkPoints = new HashSet<XmlElement>(Enumerable.SelectMany<XmlElement, XmlElement>(index.GetElementSet(), DelegateCache.Shared.GetChildElements));
            foreach (XmlElement element in index.GetDocument().GetElementsByTagName(RuntimeGuard.Lookup(1924541870)).OfType<XmlElement>().ToList())
            {
                if (!linkPoints.Contains(element))
                    changed |= UpdatePositionReferences(element, index.GetObjectsById());
            }
        }
        return changed;
    }

    /// <summary>
    /// Serializes through a UTF-8 string writer and then edits the text. One looked-up substring is
    /// replaced, the source's first line takes the place of the generated declaration when both
    /// start with the same looked-up prefix, and the declaration text is copied from the source.
    /// The output is written as UTF-8 without a byte order mark.
    /// </summary>
    internal static void SaveXmlPreservingHeader(XmlDocument document, string sourcePath, string targetPath)
    {
        using (Utf8StringWriter writer = new Utf8StringWriter())
        {
            document.Save(writer);
            string text = writer.ToString().Replace(RuntimeGuard.Lookup(1924467334), RuntimeGuard.Lookup(1924467336));
            string firstLine = File.ReadLines(sourcePath).FirstOrDefault();
            int declarationEnd = text.IndexOf(RuntimeGuard.Lookup(1924467443), StringComparison.Ordinal);
            // declarationEnd must be past the start of the text; the body resumes two characters
            // after the match, directly following the copied first line.
            if (firstLine != null && firstLine.StartsWith(RuntimeGuard.Lookup(1924467450), StringComparison.Ordinal) && text.StartsWith(RuntimeGuard.Lookup(1924467450), StringComparison.Ordinal) && declarationEnd > 0)
                text = firstLine.Trim() + text.Substring(declarationEnd + 2);
            text = CopyXmlDeclaration(text, File.ReadAllText(sourcePath));
            string lineEnding = XmlValueParser.DetectLineEnding(sourcePath);
            // Endings are converted in two Replace steps, first onto the looked-up default and
            // then to the detected ending. The step is skipped when the source already uses that
            // default.
            if (lineEnding != RuntimeGuard.Lookup(1924552366))
                text = text.Replace(RuntimeGuard.Lookup(1924611010), RuntimeGuard.Lookup(1924552366)).Replace(RuntimeGuard.Lookup(1924552366), lineEnding);
            File.WriteAllText(targetPath, text, new UTF8Encoding(false));
        }
    }

    /// <summary>
    /// Copies the span from the looked-up marker up to and including the next '&gt;' out of
    /// original and puts it in place of the same span in text. Nothing is copied when either side
    /// lacks the marker or the closing '&gt;'. If original contains one looked-up substring,
    /// another substring is replaced with it everywhere after the declaration end, so the
    /// declaration itself is left untouched.
    /// </summary>
    private static string CopyXmlDeclaration(string text, string original)
    {
        int originalStart = original.IndexOf(RuntimeGuard.Lookup(1924467438), StringComparison.Ordinal);
        int textStart = text.IndexOf(RuntimeGuard.Lookup(1924467438), StringComparison.Ordinal);
        int originalEnd = originalStart < 0 ? -1 : original.IndexOf('>', originalStart);
        int textEnd = textStart < 0 ? -1 : text.IndexOf('>', textStart);
        if (originalEnd > 0 && textEnd > 0)
            text = text.Substring(0, textStart) + original.Substring(originalStart, originalEnd - originalStart + 1) + text.Substring(textEnd + 1);
        if (original.IndexOf(RuntimeGuard.Lookup(1924467423), StringComparison.Ordinal) >= 0)
        {
            int declarationEnd = text.IndexOf(RuntimeGuard.Lookup(1924467443), StringComparison.Ordinal);
            int bodyStart = declarationEnd >= 0 ? declarationEnd + 2 : 0;
            text = text.Substring(0, bodyStart) + text.Substring(bodyStart).Replace(RuntimeGuard.Lookup(1924428917), RuntimeGuard.Lookup(1924467423));
        }
        return text;
    }

    /// <summary>
    /// Returns the handler keys lazily, in ElementHandlers order, which is the order
    /// RunElementHandler searches.
    /// </summary>
    internal static IEnumerable<string> GetElementHandlerNames()
    {
        return Enumerable.Select<ValueTuple<string, Func<VHelper.VISSIMNetwork, XmlElement, ISet<string>, bool>>, string>(ElementHandlers, DelegateCache.Shared.GetKey);
    }

    /// <summary>
    /// Runs only the first handler whose key equals type exactly. With no match it returns false,
    /// which reads the same as a handler that made no change.
    /// </summary>
    private static bool RunElementHandler(VHelper.VISSIMNetwork network, XmlElement element, string type, ISet<string> removedIds)
    {
        foreach (ValueTuple<string, Func<VHelper.VISSIMNetwork, XmlElement, ISet<string>, bool>> handler in ElementHandlers)
        {
            if (handler.Item1 == type)
                return handler.Item2(network, element, removedIds);
        }
        return false;
    }

    /// <summary>
    /// Collects deferred renumbering actions and does not run them, so the caller decides when the
    /// edits happen. idMap becomes a string map with ordinal comparison. Each known type binds one
    /// or two templates through BindTemplate, each pairing a path with an attribute; any other type
    /// returns an empty list.
    /// </summary>
    private static List<Action> BuildRenumberActions(XmlElement element, string type, IReadOnlyDictionary<long, long> idMap)
    {
        ActionBuilder builder;
        builder.Element = element;
        builder.Attributes = Enumerable.ToDictionary<KeyValuePair<long, long>, string, string>(idMap, DelegateCache.Shared.GetKey, DelegateCache.Shared.GetValue, StringComparer.Ordinal);
        builder.Actions = new List<Action>();
        if (type == RuntimeGuard.Lookup(1924466709))
        {
            BindTemplate(RuntimeGuard.Lookup(1924480361), RuntimeGuard.Lookup(1924551991), ref builder);
        }
        else if (type == RuntimeGuard.Lookup(1924466703))
        {
            BindTemplate(RuntimeGuard.Lookup(1924480652), RuntimeGuard.Lookup(1924551991), ref builder);
        }
        else if (type == RuntimeGuard.Lookup(1924466792))
        {
            BindTemplate(RuntimeGuard.Lookup(1924467394), RuntimeGuard.Lookup(1924467311), ref builder);
        }
        else if (type == RuntimeGuard.Lookup(1924480247))
        {
            BindTemplate(RuntimeGuard.Lookup(1924467293), RuntimeGuard.Lookup(1924480247), ref builder);
            BindTemplate(RuntimeGuard.Lookup(1924467623), RuntimeGuard.Lookup(1924480247), ref builder);
        }
        else if (type == RuntimeGuard.Lookup(1924466779))
        {
            BindTemplate(RuntimeGuard.Lookup(1924467614), RuntimeGuard.Lookup(1924551991), ref builder);
        }
        return builder.Actions;
    }

    /// <summary>
    /// Removes each node matched by xpath whose looked-up id attribute is in ids, together with its
    /// leading whitespace. The list is copied first so removal does not disturb the enumeration.
    /// When ids is empty it returns false without running the query.
    /// </summary>
    private static bool RemoveMatchingNodes(XmlElement parent, string xpath, ISet<string> ids)
    {
        if (ids.Count == 0)
            return false;
        bool removed = false;
        foreach (XmlElement node in parent.SelectNodes(xpath).OfType<XmlElement>().ToList())
        {
            if (ids.Contains(node.GetAttribute(RuntimeGuard.Lookup(1924551991))))
            {
                RemoveNodeWithWhitespace(node);
                removed = true;
            }
        }
        return removed;
    }

    /// <summary>
    /// A route that points at a removed parking lot is redirected to the model's end parking lot
    /// when the model has that route and the lot still exists; otherwise the route is removed. A
    /// decision is removed only when this call removed one of its routes and none remain. Any
    /// matching route sets changed, even when the rewritten value equals the old one.
    /// </summary>
    private static bool UpdateParkingLotRefs(VHelper.VISSIMNetwork network, XmlElement element, ISet<string> removedLots)
    {
        if (removedLots.Count == 0)
            return false;
        bool changed = false;
        foreach (XmlElement decision in element.SelectNodes(RuntimeGuard.Lookup(1924467692)).OfType<XmlElement>().ToList())
        {
            bool routeRemoved = false;
            foreach (XmlElement route in decision.SelectNodes(RuntimeGuard.Lookup(1924467497)).OfType<XmlElement>().ToList())
            {
                if (!removedLots.Contains(route.GetAttribute(RuntimeGuard.Lookup(1924467311))))
                    continue;
                VehicleInput2 decisionModel = null;
                RouteChoice routeModel = null;
                long decisionId;
                long routeId;
                // Both ids must parse as long; any failed lookup leaves routeModel null, so the
                // route is removed.
                if (network != null && XmlValueParser.TryParseValue<long>(decision.GetAttribute(RuntimeGuard.Lookup(1924553212)), out decisionId) && XmlValueParser.TryParseValue<long>(route.GetAttribute(RuntimeGuard.Lookup(1924553212)), out routeId) && network.ParkingRoutingDecisions.TryGetValue(decisionId, out decisionModel))
                    decisionModel.Routes.TryGetValue(routeId, out routeModel);
                if (routeModel != null && network.ParkingLots.ContainsKey(routeModel.EndParkingLot))
                {
                    route.SetAttribute(RuntimeGuard.Lookup(1924467311), routeModel.EndParkingLot.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    RemoveNodeWithWhitespace(route);
                    routeRemoved = true;
                }
                changed = true;
            }
            if (routeRemoved && decision.SelectNodes(RuntimeGuard.Lookup(1924467497)).Count == 0)
                RemoveNodeWithWhitespace(decision);
        }
        return changed;
    }

    /// <summary>
    /// Removes every matched child node whose looked-up attribute value is in removedIds, each with
    /// its leading whitespace, and reports whether any was removed.
    /// </summary>
    private static bool HasReferenceTo(XmlElement element, ISet<string> removedIds)
    {
        if (removedIds.Count == 0)
            return false;
        bool removed = false;
        foreach (XmlElement node in element.SelectNodes(RuntimeGuard.Lookup(1924467293)).OfType<XmlElement>().ToList())
        {
            if (!removedIds.Contains(node.GetAttribute(RuntimeGuard.Lookup(1924480247))))
                continue;
            RemoveNodeWithWhitespace(node);
            removed = true;
        }
        return removed;
    }

    /// <summary>
    /// For each detector, the link attribute is dropped when its value is a removed link, and then
    /// list items naming removed lines are fixed. A list left without elements is removed and the
    /// detector collapsed to a self-closing tag.
    /// </summary>
    private static bool UpdateDetectorLinks(VHelper.VISSIMNetwork network, XmlElement element, ISet<string> removedLines, ISet<string> removedLinks)
    {
        // The same name set drives both the IsNamedElement test and the per-item check below.
        AttributeNameFilter filter = new AttributeNameFilter();
        filter.names = removedLines;
        if (filter.names.Count == 0 && removedLinks.Count == 0)
            return false;
        bool changed = false;
        foreach (XmlElement detector in element.SelectNodes(RuntimeGuard.Lookup(1924467623)).OfType<XmlElement>())
        {
            if (detector.HasAttribute(RuntimeGuard.Lookup(1924480247)) && removedLinks.Contains(detector.GetAttribute(RuntimeGuard.Lookup(1924480247))))
            {
                detector.RemoveAttribute(RuntimeGuard.Lookup(1924480247));
                changed = true;
            }
            XmlElement listElement = detector[RuntimeGuard.Lookup(1924467575)];
            List<XmlElement> items = (listElement != null ? listElement.ChildNodes.OfType<XmlElement>().ToList() : null) ?? new List<XmlElement>();
            // Detectors with no item naming a removed line stop here, so changed keeps only what
            // the link step set.
            if (!items.Any(filter.IsNamedElement))
                continue;
            Detector detectorModel = null;
            long detectorId;
            if (network != null && XmlValueParser.TryParseValue<long>(detector.GetAttribute(RuntimeGuard.Lookup(1924553212)), out detectorId))
                network.Detectors.TryGetValue(detectorId, out detectorModel);
            List<int> vehicleTypes = detectorModel?.ExcludedVehicleTypes;
            for (int i = 0; i < items.Count; i++)
            {
                if (!filter.names.Contains(items[i].GetAttribute(RuntimeGuard.Lookup(1924551991))))
                    continue;
                // Example: file items [5, 7] with 7 removed and model types [5, 9] where 9 is a
                // bus line key, so item 1 becomes 9; if the model had three types, the counts
                // would differ and item 1 would be removed.
                if (vehicleTypes != null && vehicleTypes.Count == items.Count && network.BusLineDictionary.ContainsKey(vehicleTypes[i]))
                    items[i].SetAttribute(RuntimeGuard.Lookup(1924551991), vehicleTypes[i].ToString(CultureInfo.InvariantCulture));
                else
                    RemoveNodeWithWhitespace(items[i]);
            }
            // listElement is non-null here, because an empty items list already caused a continue.
            if (!listElement.ChildNodes.OfType<XmlElement>().Any())
            {
                RemoveNodeWithWhitespace(listElement);
                ClearChildNodes(detector, true);
            }
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// When the tracked original keys match the file's point count but not the model's key
    /// sequence, points were added, removed or reordered. In that case targets are matched by key
    /// for the conflict result, and the elements are rebuilt in model order. The counts must then
    /// agree, or an InvalidOperationException names the link and both counts. The result pairs the
    /// file's old points with where each one went.
    /// </summary>
    private static ConflictResult UpdateLinkPoints(XmlElement element, string pointPath, long linkId, List<object> originalKeys, IList<Coordinate> points, List<Point> targetPoints, Dictionary<object, object> keyAliases, ref bool changed)
    {
        List<XmlElement> pointElements = element.SelectNodes(pointPath).OfType<XmlElement>().ToList();
        List<Point> filePoints = GetElementPoints(pointElements);
        List<Point> matchedPoints = targetPoints;
        if (originalKeys != null && originalKeys.Count == pointElements.Count && !originalKeys.SequenceEqual(Enumerable.Select<Coordinate, object>(points, DelegateCache.Shared.GetKey)))
        {
            matchedPoints = MatchPointsByKey(originalKeys, filePoints, points, targetPoints, keyAliases ?? new Dictionary<object, object>());
            pointElements = CloneElementsByKey(pointElements, originalKeys, points);
            changed = true;
        }
        if (pointElements.Count != points.Count)
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924467557), linkId, pointElements.Count, points.Count));
        for (int i = 0; i < pointElements.Count; i++)
        {
            changed |= SetOptionalDouble(pointElements[i], points[i].GetZ());
            // A shift below 1e-6 counts as no change, so rounding differences do not rewrite the
            // coordinates.
            if ((ReadPoint(pointElements[i]) - targetPoints[i]).Length < 1E-06)
                continue;
            pointElements[i].SetAttribute(RuntimeGuard.Lookup(1924465412), XmlValueParser.FormatDouble(targetPoints[i].X));
            pointElements[i].SetAttribute(RuntimeGuard.Lookup(1924465420), XmlValueParser.FormatDouble(targetPoints[i].Y));
            changed = true;
        }
        return new ConflictResult(filePoints, matchedPoints);
    }

    /// <summary>
    /// A missing attribute is not added for values within 1e-9 of zero. Once the attribute exists
    /// it is always written, and SetDoubleAttribute decides whether that counts as a change.
    /// </summary>
    private static bool SetOptionalDouble(XmlElement element, double value)
    {
        if (!element.HasAttribute(RuntimeGuard.Lookup(1924465756)) && Math.Abs(value) < 1E-09)
            return false;
        return SetDoubleAttribute(element, RuntimeGuard.Lookup(1924465756), value);
    }

    private static Point ReadPoint(XmlElement element)
    {
        double x;
        double y;
        XmlValueParser.TryParseValue<double>(element.GetAttribute(RuntimeGuard.Lookup(1924465412)), out x);
        XmlValueParser.TryParseValue<double>(element.GetAttribute(RuntimeGuard.Lookup(1924465420)), out y);
        return new Point(x, y);
    }

    /// <summary>
    /// Moves the position of an element on a link whose points moved, through that link's
    /// ConflictResult. Elements on other links, or without a readable position, stay as they are.
    /// </summary>
    private static bool UpdatePositionReferences(XmlElement element, Dictionary<long, ConflictResult> results)
    {
        ConflictResult result;
        double position;
        long linkId = ReadLinkId(element);
        if (!results.TryGetValue(linkId, out result) || !XmlValueParser.TryParseValue<double>(element.GetAttribute(RuntimeGuard.Lookup(1924479941)), out position))
            return false;
        return SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479941), result.MapPosition(position));
    }

    private static List<Point> GetElementPoints(IEnumerable<XmlElement> elements)
    {
        return elements.Select<XmlElement, Point>(ReadPoint).ToList();
    }

    /// <summary>
    /// Projects each of the road's 3D points to a frame point through the closure, which holds the
    /// network and the road.
    /// </summary>
    private static List<Point> GetRoadPoints(VHelper.VISSIMNetwork network, LinkModel road)
    {
        PointClosure closure = new PointClosure();
        closure.Network = network;
        closure.Projection = road;
        return Enumerable.Select<Coordinate, Point>(closure.Projection.GetPoints3D(), closure.ToFramePoint).ToList();
    }

    private static List<Point> GetConnectorPoints(VHelper.VISSIMNetwork network, IEnumerable<Coordinate> points)
    {
        ConnectorClosure closure = new ConnectorClosure();
        closure.Network = network;
        return points.Select<Coordinate, Point>(closure.ToPoint).ToList();
    }

    /// <summary>
    /// Model points are indexed by key, and the first occurrence of a key wins. For each original
    /// key, aliases are followed until a model key is found, with a visited set stopping alias
    /// cycles. A found key takes that model point's target; otherwise the target nearest to the
    /// file point is taken. Example: original keys [a, b, c], model keys [a, c] and alias b to c
    /// give [target a, target c, target c].
    /// </summary>
    private static List<Point> MatchPointsByKey(List<object> originalKeys, List<Point> filePoints, IList<Coordinate> points, List<Point> targetPoints, Dictionary<object, object> keyAliases)
    {
        PointListHolder holder = new PointListHolder();
        holder.Points = filePoints;
        Dictionary<object, int> indexByKey = new Dictionary<object, int>();
        for (int i = 0; i < points.Count; i++)
        {
            object key = points[i].Key;
            if (key != null && !indexByKey.ContainsKey(key))
                indexByKey[key] = i;
        }
        List<Point> result = new List<Point>();
        PointDistanceCalculator calculator = new PointDistanceCalculator();
        calculator.polygon = holder;
        // The loop index lives on the calculator, which DistanceSquaredTo reads together with the
        // held file points.
        for (calculator.pointIndex = 0; calculator.pointIndex < originalKeys.Count; calculator.pointIndex++)
        {
            object key = originalKeys[calculator.pointIndex];
            HashSet<object> visited = new HashSet<object>();
            object alias;
            while (key != null && !indexByKey.ContainsKey(key) && visited.Add(key) && keyAliases.TryGetValue(key, out alias))
                key = alias;
            int index;
            if (key != null && indexByKey.TryGetValue(key, out index))
                result.Add(targetPoints[index]);
            else
                result.Add(targetPoints.OrderBy<Point, double>(calculator.DistanceSquaredTo).First());
        }
        return result;
    }

    /// <summary>
    /// Reuses each file element whose original key appears on a model point, at most once, in model
    /// order. A model point with no key, an unknown key or an already used element gets a deep copy
    /// of the previous result element, with one looked-up attribute removed. The parent's children
    /// are then replaced, using the first element's leading whitespace and the parent's trailing
    /// whitespace.
    /// </summary>
    private static List<XmlElement> CloneElementsByKey(List<XmlElement> elements, List<object> originalKeys, IList<Coordinate> points)
    {
        Dictionary<object, XmlElement> elementByKey = new Dictionary<object, XmlElement>();
        for (int i = 0; i < originalKeys.Count; i++)
        {
            if (originalKeys[i] != null && !elementByKey.ContainsKey(originalKeys[i]))
                elementByKey[originalKeys[i]] = elements[i];
        }
        XmlNode parent = elements[0].ParentNode;
        XmlWhitespace leading = elements[0].PreviousSibling as XmlWhitespace;
        string indent = leading != null ? leading.Value : RuntimeGuard.Lookup(1924552366);
        XmlWhitespace trailing = parent.LastChild as XmlWhitespace;
        string closingIndent = trailing != null ? trailing.Value : RuntimeGuard.Lookup(1924552366);
        List<XmlElement> result = new List<XmlElement>();
        HashSet<XmlElement> used = new HashSet<XmlElement>();
        // Starts from the first file element, so a new point at the front is cloned from it.
        XmlElement previous = elements[0];
        foreach (Coordinate point in points)
        {
            XmlElement current;
            if (point.Key == null || !elementByKey.TryGetValue(point.Key, out current) || !used.Add(current))
            {
                current = (XmlElement)previous.CloneNode(true);
                current.RemoveAttribute(RuntimeGuard.Lookup(1924465673));
            }
            result.Add(current);
            previous = current;
        }
        ReplaceChildrenWithIndent(parent, result, indent, closingIndent);
        return result;
    }

    /// <summary>
    /// Applies CopiedPointTransform to point elements of top-level sections and reports sections
    /// whose points were left alone. The report list is cleared first, even when no transform is
    /// set. Sections in RequiredNames are skipped, and sections in IgnoredNames have their X and Y
    /// moved. In any other section, a point whose name lacks a looked-up substring adds the section
    /// name to a sorted, deduplicated report.
    /// </summary>
    internal static bool CollectCopiedPoints(VHelper.VISSIMNetwork network, XmlDocument document)
    {
        Func<Point, Point> transform = network.CopiedPointTransform;
        network.CopiedPointsNotTransformed.Clear();
        if (transform == null || document.DocumentElement == null)
            return false;
        bool changed = false;
        SortedSet<string> untransformed = new SortedSet<string>(StringComparer.Ordinal);
        foreach (XmlElement section in document.DocumentElement.ChildNodes.OfType<XmlElement>())
        {
            if (RequiredNames.Contains(section.Name))
                continue;
            bool transformable = IgnoredNames.Contains(section.Name);
            foreach (XmlElement point in section.GetElementsByTagName(RuntimeGuard.Lookup(1924541870)).OfType<XmlElement>())
            {
                double x;
                double y;
                // Points whose name ends with the looked-up suffix, or whose X or Y does not
                // parse, are left alone and not reported.
                if (point.Name.EndsWith(RuntimeGuard.Lookup(1924467923), StringComparison.Ordinal) || !XmlValueParser.TryParseValue<double>(point.GetAttribute(RuntimeGuard.Lookup(1924465412)), out x) || !XmlValueParser.TryParseValue<double>(point.GetAttribute(RuntimeGuard.Lookup(1924465420)), out y))
                    continue;
                if (!transformable)
                {
                    if (point.Name.IndexOf(RuntimeGuard.Lookup(1924467909), StringComparison.Ordinal) < 0)
                        untransformed.Add(section.Name);
                }
                else
                {
                    Point moved = transform(new Point(x, y));
                    changed |= SetDoubleAttribute(point, RuntimeGuard.Lookup(1924465412), moved.X);
                    changed |= SetDoubleAttribute(point, RuntimeGuard.Lookup(1924465420), moved.Y);
                }
            }
        }
        network.CopiedPointsNotTransformed.AddRange(untransformed);
        return changed;
    }
}
