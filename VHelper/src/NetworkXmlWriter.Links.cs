/*
 * Writes edits from the in-memory road network back into the loaded XML document and reports for
 * each pass whether anything changed. Link creation and deletion come first: deleted links are cut
 * out together with every record that points at them, and new link elements are built and slotted
 * in by id. New elements go into geometryUpdatedInputLinks, and the lane passes skip anything in
 * that set, so sharing one set lets freshly built links escape lane reordering and reference
 * renumbering. Removals go through RemoveNodeWithWhitespace and inserts add indentation whitespace
 * so the file layout survives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;
using VHelper;

internal static partial class NetworkXmlWriter
{
    /// <summary>
    /// Returns false when the stored points already equal the transformed representation points,
    /// true after any rewrite.
    /// </summary>
    private static bool SyncPolyline(
            VISSIMNetwork senderNetwork,
            XmlDocument senderDoc,
            XmlElement senderInputLink,
            IList<Point> repPoints,
            bool flipY)
    {
        // PointXmlWriter carries the network, the Y-flip choice and the document, so that
        // transforming, comparing and creating points all use the same settings.
        var pointWriter = new PointXmlWriter();
        pointWriter.network = senderNetwork;
        pointWriter.flipY = flipY;
        pointWriter.document = senderDoc;
        pointWriter.points = repPoints.Select(pointWriter.TransformPoint).ToList();

        var senderPoints = senderInputLink.SelectNodes(RuntimeGuard.Lookup(1924469560))
            .OfType<XmlElement>()
            .ToList();

        // The existing points must match both in count and one by one at each index before the
        // link is left untouched.
        if (senderPoints.Count == pointWriter.points.Count &&
            senderPoints.Select((element, index) => pointWriter.PointMatches(element, index)).All(matches => matches))
        {
            return false;
        }

        // With the same number of points only the two coordinate attributes are overwritten, so
        // the existing elements and whatever else they hold are kept.
        if (senderPoints.Count == pointWriter.points.Count)
        {
            for (var i = 0; i < pointWriter.points.Count; i++)
            {
                SetDoubleAttribute(senderPoints[i], RuntimeGuard.Lookup(1924465412), pointWriter.points[i].X);
                SetDoubleAttribute(senderPoints[i], RuntimeGuard.Lookup(1924465420), pointWriter.points[i].Y);
            }

            return true;
        }

        // With a different point count the whole point-definition child is dropped and rebuilt,
        // because elements can't be paired by index any more.
        var pointDef = senderInputLink[RuntimeGuard.Lookup(1924552102)];
        if (pointDef != null)
        {
            RemoveNodeWithWhitespace(pointDef);
        }

        // The new elements are indented one level and two levels deeper than the link's existing
        // indent, so the rebuilt block lines up with its siblings.
        var shapeIndentationInner = GetIndentOrDefault(senderInputLink, RuntimeGuard.Lookup(1924480778));
        var geometryPoints = senderDoc.CreateElement(RuntimeGuard.Lookup(1924469532));
        ReplaceChildren(
            geometryPoints,
            pointWriter.points.Select(pointWriter.CreatePointElement),
            shapeIndentationInner + RuntimeGuard.Lookup(1924469507));

        pointDef = senderDoc.CreateElement(RuntimeGuard.Lookup(1924552102));
        ReplaceChildren(
            pointDef,
            new[] { geometryPoints },
            shapeIndentationInner + RuntimeGuard.Lookup(1924639647));

        // A null reference node is passed, so no particular sibling is chosen as the insertion
        // point.
        InsertChildBefore(senderInputLink, pointDef, null, shapeIndentationInner);
        return true;
    }

    /// <summary>
    /// Tries three attributes in turn: the first holds an id-and-lane pair and is read with
    /// TryParseLinkId, the other two are plain numbers. A failed parse yields 0, so a caller can't
    /// tell a bad value from id 0. An attribute that is present but empty falls through to the next
    /// one.
    /// </summary>
    /// <summary>
    /// Reads the link id in front of the separator of a link-lane pair, or the whole text when it
    /// has no separator.
    /// </summary>
    private static bool TryParseLinkId(string value, out long id)
    {
        int separator = value.IndexOf(RuntimeGuard.Lookup(1924540373), StringComparison.Ordinal);
        return XmlValueParser.TryParseValue<long>(separator < 0 ? value : value.Substring(0, separator), out id);
    }

    private static long ReadLinkId(XmlElement element)
    {
        long id;
        var linkValue = element.GetAttribute(RuntimeGuard.Lookup(1924531688));
        if (!string.IsNullOrEmpty(linkValue))
        {
            return TryParseLinkId(linkValue, out id) ? id : 0L;
        }

        if (!string.IsNullOrEmpty(element.GetAttribute(RuntimeGuard.Lookup(1924545839))))
        {
            return XmlValueParser.TryParseValue<long>(element.GetAttribute(RuntimeGuard.Lookup(1924545839)), out id) ? id : 0L;
        }

        return XmlValueParser.TryParseValue<long>(element.GetAttribute(RuntimeGuard.Lookup(1924480511)), out id) ? id : 0L;
    }

    /// <summary>
    /// True when any attribute of the element names one of the target ids. The pair attribute is
    /// parsed with TryParseLinkId; a fixed set of attribute names, plus any name ending in the
    /// looked-up suffix, is read as a plain number.
    /// </summary>
    private static bool HasReferenceTo(XmlElement element, ISet<long> targetIds)
    {
        foreach (XmlAttribute attribute in element.Attributes)
        {
            var name = attribute.Name;
            long id;
            if (name == RuntimeGuard.Lookup(1924531688))
            {
                if (TryParseLinkId(attribute.Value, out id) && targetIds.Contains(id))
                {
                    return true;
                }
            }
            else if ((name == RuntimeGuard.Lookup(1924545839) ||
                      name == RuntimeGuard.Lookup(1924532231) ||
                      name == RuntimeGuard.Lookup(1924532235) ||
                      name == RuntimeGuard.Lookup(1924465596) ||
                      name == RuntimeGuard.Lookup(1924465568) ||
                      name.EndsWith(RuntimeGuard.Lookup(1924540278), StringComparison.Ordinal)) &&
                     XmlValueParser.TryParseValue<long>(attribute.Value, out id) && targetIds.Contains(id))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the entry itself and the descendants returned for the looked-up tag name. It also
    /// catches one keyed child shape, where the id sits in the key attribute of a named element
    /// under a named parent rather than in a reference attribute.
    /// </summary>
    private static bool ReferencesAnyOf(XmlElement entry, ISet<long> targetIds)
    {
        var candidates = new[] { entry }
            .Concat(entry.GetElementsByTagName(RuntimeGuard.Lookup(1924541870)).OfType<XmlElement>());
        foreach (var candidate in candidates)
        {
            if (HasReferenceTo(candidate, targetIds))
            {
                return true;
            }

            long id;
            if (candidate.Name == RuntimeGuard.Lookup(1924552146) &&
                candidate.ParentNode != null &&
                candidate.ParentNode.Name == RuntimeGuard.Lookup(1924552087) &&
                XmlValueParser.TryParseValue<long>(candidate.GetAttribute(RuntimeGuard.Lookup(1924551991)), out id) &&
                targetIds.Contains(id))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false when no link has to be added or removed.
    /// </summary>
    private static bool SyncLinks(
            VISSIMNetwork senderNetwork,
            XmlDocument senderDoc,
            Dictionary<long, XmlElement> senderRoadLinesElements,
            ISet<XmlElement> geometryUpdatedInputLinks)
    {
        var context = new LinkSyncContext();
        context.Network = senderNetwork;
        context.ElementsById = senderRoadLinesElements;

        // The candidates start as the individually changed links. When the whole link feature is
        // marked changed, every id in the model and every id in the XML is added, so links that
        // exist on only one side are caught as well.
        var candidateIds = new HashSet<long>(context.Network.GetEditTracker().GetRoadCache().GetSortedKeys());
        if (context.Network.GetEditTracker().ContainsItem(NetworkFeature.Links))
        {
            candidateIds.UnionWith(context.Network.LinkConnectorsDict.Keys);
            candidateIds.UnionWith(context.ElementsById.Keys);
        }

        // ShouldRemove and ShouldCreate decide each id. New ids are sorted ascending so that each
        // insert sees the ones before it already placed.
        context.ProcessedIds = new HashSet<long>(candidateIds.Where(context.ShouldRemove));
        var newIds = candidateIds.Where(context.ShouldCreate).OrderBy(id => id).ToList();
        if (context.ProcessedIds.Count == 0 && newIds.Count == 0)
        {
            return false;
        }

        // Only links whose model is unchanged are collected here. BuildNodeElement receives them,
        // and each new element is added as it is built.
        var existingElements = new Dictionary<LinkModel, XmlElement>();
        foreach (var pair in context.ElementsById)
        {
            LinkModel road;
            if (!context.Network.GetEditTracker().GetRoadCache().Contains(pair.Key) &&
                context.Network.TryGetRoad(pair.Key, out road))
            {
                existingElements[road] = pair.Value;
            }
        }

        foreach (var linkId in context.ProcessedIds)
        {
            // The element's attributes are cached before it leaves the document, and only after
            // that is it removed from both the document and the id map.
            CacheLinkAttributes(context.Network, linkId, context.ElementsById[linkId]);
            RemoveNodeWithWhitespace(context.ElementsById[linkId]);
            context.ElementsById.Remove(linkId);
        }

        if (context.ProcessedIds.Count > 0)
        {
            // Records elsewhere that still name a deleted link are cleared only after every
            // deleted link element is gone.
            RemoveStaleElements(senderDoc, context.ProcessedIds);
        }

        var container = senderDoc.SelectSingleNode(RuntimeGuard.Lookup(1924469514)) as XmlElement;
        // The links container is created only when something has to be inserted into it.
        if (newIds.Count > 0 && container == null)
        {
            container = AddChildElement(senderDoc, RuntimeGuard.Lookup(1924532520));
        }

        // The index is built after the removals, so it no longer holds the deleted elements when
        // insert positions are looked up.
        var index = new ElementIndex(container, context.ElementsById);
        foreach (var linkId in newIds)
        {
            var road = context.Network.GetRoad(linkId);
            var element = BuildNodeElement(senderDoc, road, ReadVersionNumber(senderDoc), existingElements);
            InsertOrdered(container, element, linkId, index);
            context.ElementsById[linkId] = element;
            existingElements[road] = element;
            // New elements are added to the shared set, which makes the lane passes skip them.
            geometryUpdatedInputLinks.Add(element);
        }

        return true;
    }

    /// <summary>
    /// Cleans every section except those in KnownNames. In sections whose name has the looked-up
    /// prefix, it first removes individual reference children or nested keyed elements that point
    /// at a removed id. Whole entries that still reference one are recorded and handed to
    /// ApplyHandlers only after the scan, so the live child lists aren't changed while being
    /// walked.
    /// </summary>
    private static void RemoveStaleElements(XmlDocument doc, ISet<long> targetIds)
    {
        var rootElement = doc.DocumentElement;
        var recorder = new AttributeRecorder();

        foreach (var section in rootElement.ChildNodes.OfType<XmlElement>().ToList())
        {
            if (KnownNames.Contains(section.Name))
            {
                continue;
            }

            var isEntrySectionName = section.Name.StartsWith(RuntimeGuard.Lookup(1924469601), StringComparison.Ordinal);
            foreach (var entry in section.ChildNodes.OfType<XmlElement>().ToList())
            {
                if (isEntrySectionName)
                {
                    var children = entry.GetElementsByTagName(RuntimeGuard.Lookup(1924541870))
                        .OfType<XmlElement>()
                        .Where(DelegateCache.Shared.FilterReference)
                        .ToList();
                    foreach (var child in children)
                    {
                        if (HasReferenceTo(child, targetIds))
                        {
                            RemoveNodeWithWhitespace(child);
                        }
                        else
                        {
                            // When the reference child itself doesn't match, only its nested
                            // elements whose key attribute names a removed id are removed.
                            foreach (var expanded in child.SelectNodes(RuntimeGuard.Lookup(1924469575)).OfType<XmlElement>().ToList())
                            {
                                long parsed;
                                if (XmlValueParser.TryParseValue<long>(expanded.GetAttribute(RuntimeGuard.Lookup(1924551991)), out parsed) &&
                                    targetIds.Contains(parsed))
                                {
                                    RemoveNodeWithWhitespace(expanded);
                                }
                            }
                        }
                    }
                }

                // This runs for every entry, including those already trimmed above, so an entry is
                // recorded when any reference remains after trimming.
                if (ReferencesAnyOf(entry, targetIds))
                {
                    recorder.RecordElement(entry);
                }
            }
        }

        recorder.ApplyHandlers(null, rootElement);

        // Connector elements whose connected-link attribute names a removed link are deleted. If
        // that leaves the parent with no element children, the parent goes too and the
        // grandparent's child nodes are cleared.
        foreach (var connector in rootElement.SelectNodes(RuntimeGuard.Lookup(1924469944)).OfType<XmlElement>().ToList())
        {
            long connectedLinkId;
            if (!XmlValueParser.TryParseValue<long>(connector.GetAttribute(RuntimeGuard.Lookup(1924545839)), out connectedLinkId) ||
                !targetIds.Contains(connectedLinkId))
            {
                continue;
            }

            var parent = (XmlElement)connector.ParentNode;
            RemoveNodeWithWhitespace(connector);
            if (!parent.ChildNodes.OfType<XmlElement>().Any())
            {
                var pParent = (XmlElement)parent.ParentNode;
                RemoveNodeWithWhitespace(parent);
                ClearChildNodes(pParent, true);
            }
        }
    }

    /// <summary>
    /// FindElement gives the element the new one must precede, or null when it belongs at the end.
    /// The new id is registered at once, so later inserts from the same ascending batch position
    /// themselves against it.
    /// </summary>
    private static void InsertOrdered(XmlElement container, XmlElement element, long id, ElementIndex index)
    {
        var next = index.FindElement(id);
        index.AddElement(id, element);
        var doc = container.OwnerDocument;

        if (next != null)
        {
            // The element is placed straight before its successor and then an indent is added in
            // front of that successor. The whitespace that already preceded the successor
            // therefore now precedes the new element.
            container.InsertBefore(element, next);
            container.InsertBefore(doc.CreateWhitespace(RuntimeGuard.Lookup(1924480778)), next);
            return;
        }

        var last = container.LastChild;
        // A trailing whitespace node is the indentation of the closing tag, so the new indent and
        // element go in front of it and the closing tag stays indented.
        if (last != null && last.NodeType == XmlNodeType.Whitespace)
        {
            container.InsertBefore(doc.CreateWhitespace(RuntimeGuard.Lookup(1924480778)), last);
            container.InsertBefore(element, last);
        }
        else
        {
            // Without trailing whitespace the element is wrapped in an indent before it and a
            // closing whitespace after it.
            container.AppendChild(doc.CreateWhitespace(RuntimeGuard.Lookup(1924480778)));
            container.AppendChild(element);
            container.AppendChild(doc.CreateWhitespace(RuntimeGuard.Lookup(1924467359)));
        }
    }

    /// <summary>
    /// Has two phases. First, lanes whose order or set changed are reordered in the XML and lane
    /// references across the document are renumbered. Then name, type, level, lane-change,
    /// user-attribute and lane-closure values are written for every modified or reordered link.
    /// Elements in geometryUpdatedInputLinks are not reordered.
    /// </summary>
    private static bool SyncLaneAttributes(
            VISSIMNetwork senderNetwork,
            XmlDocument doc,
            Dictionary<long, XmlElement> senderRoadLinesElements,
            ISet<XmlElement> geometryUpdatedInputLinks)
    {
        var updated = false;
        var remapPerLink = new Dictionary<long, int[]>();

        foreach (var senderRoadAndPatterns in senderNetwork.GetEditTracker().GetRowSlots())
        {
            var state = new LaneSyncState();
            LinkModel senderRoad;
            XmlElement inputLinkElement;
            if (!senderNetwork.TryGetRoad(senderRoadAndPatterns.Key, out senderRoad) ||
                !senderRoadLinesElements.TryGetValue(senderRoadAndPatterns.Key, out inputLinkElement) ||
                geometryUpdatedInputLinks.Contains(inputLinkElement))
            {
                continue;
            }

            state.items = senderRoad.GetLaneObjects();
            // The recorded lane objects from before the edit are compared with the road's current
            // lanes, and an unchanged sequence needs no reordering.
            if (senderRoadAndPatterns.Value.SequenceEqual(state.items))
            {
                continue;
            }

            var senderLanes = inputLinkElement[RuntimeGuard.Lookup(1924532508)];
            var senderLaneEs = senderLanes == null
                ? new List<XmlElement>()
                : senderLanes.ChildNodes.OfType<XmlElement>().Where(DelegateCache.Shared.IsLaneElement).ToList();
            // The XML must hold exactly one lane element per recorded lane. Otherwise the
            // old-to-new positions can't be applied, and the method throws instead of writing a
            // wrong order.
            if (senderLaneEs.Count != senderRoadAndPatterns.Value.Count)
            {
                throw new InvalidOperationException(string.Format(
                    CultureInfo.InvariantCulture,
                    RuntimeGuard.Lookup(1924469894),
                    senderRoadAndPatterns.Key,
                    senderLaneEs.Count,
                    senderRoadAndPatterns.Value.Count));
            }

            // The array holds one entry per old lane, in old lane order, giving the lane's new
            // position from state.GetLaneIndex. RenumberLaneReferences treats an entry of zero or
            // less as a lane that no longer exists.
            remapPerLink[senderRoadAndPatterns.Key] = senderRoadAndPatterns.Value.Select(state.GetLaneIndex).ToArray();
            ReorderLaneElements(senderLanes, senderLaneEs, senderRoadAndPatterns.Value, state.items);
            updated = true;
        }

        if (remapPerLink.Count > 0)
        {
            RenumberLaneReferences(doc, remapPerLink, geometryUpdatedInputLinks);
        }

        var laneCounts = new Dictionary<long, int>();
        // Reordered links are added to the modified ones so that their attributes and closures are
        // written too.
        var allLinkIds = senderNetwork.GetEditTracker().GetPendingIds().Concat(remapPerLink.Keys).Distinct();

        foreach (var linkId in allLinkIds)
        {
            LinkModel senderRoad;
            XmlElement senderInputLink;
            if (!senderNetwork.TryGetRoad(linkId, out senderRoad) ||
                !senderRoadLinesElements.TryGetValue(linkId, out senderInputLink))
            {
                continue;
            }

            updated |= SetFlagAttribute(senderInputLink, RuntimeGuard.Lookup(1924553860), senderRoad.Name ?? string.Empty, false);
            updated |= SetFlagAttribute(senderInputLink, RuntimeGuard.Lookup(1924549365), senderRoad.LinkBehaviorTypeID.ToString(CultureInfo.InvariantCulture), false);
            updated |= SetFlagAttribute(senderInputLink, RuntimeGuard.Lookup(1924548511), senderRoad.DisplayTypeID.ToString(CultureInfo.InvariantCulture), false);
            updated |= SetFlagAttribute(senderInputLink, RuntimeGuard.Lookup(1924547831), senderRoad.Level ?? string.Empty, true);
            updated |= SetDoubleAttribute(senderInputLink, RuntimeGuard.Lookup(1924465896), senderRoad.LaneChangeDistance);
            updated |= SetFlagAttribute(senderInputLink, RuntimeGuard.Lookup(1924465880), XmlValueParser.FormatBool(senderRoad.IsLaneChangeDistancePerLane), false);
            // A lane-change distribution id of zero or less is written as an empty value.
            updated |= SetFlagAttribute(senderInputLink, RuntimeGuard.Lookup(1924548867), senderRoad.LaneChangeDistanceDistributionID <= 0 ? string.Empty : senderRoad.LaneChangeDistanceDistributionID.ToString(CultureInfo.InvariantCulture), true);

            updated |= SyncUserAttributes(senderInputLink, senderRoad);
            updated |= SyncLaneClosures(senderNetwork, senderInputLink, senderRoad);
            // The current lane count of every written link is passed to ValidateUniqueIds.
            laneCounts[linkId] = senderRoad.NumofLanes;
        }

        if (laneCounts.Count > 0)
        {
            ValidateUniqueIds(doc, laneCounts);
        }

        return updated;
    }

    /// <summary>
    /// Returns the number of rewritten references and the number of enclosing entries recorded for
    /// removal. Only two kinds of reference are handled: an element carrying the id-and-lane pair
    /// attribute, and a named element under one of the two start/end parents, whose key attribute
    /// holds the pair.
    /// </summary>
    /// <summary>
    /// Puts the lane elements in the road's new lane order. A lane kept from before brings its
    /// element along, a new lane gets an empty lane element and a removed lane's element is dropped.
    /// </summary>
    private static void ReorderLaneElements(XmlElement lanes, List<XmlElement> laneElements, List<object> oldLanes, List<object> newLanes)
    {
        var ordered = new List<XmlElement>();
        foreach (var lane in newLanes)
        {
            var oldIndex = oldLanes.IndexOf(lane);
            ordered.Add(oldIndex >= 0 ? laneElements[oldIndex] : lanes.OwnerDocument.CreateElement(RuntimeGuard.Lookup(1924531688)));
        }

        ReplaceChildren(lanes, ordered, GetIndentOrDefault(lanes, RuntimeGuard.Lookup(1924552366)));
    }

    internal static ValueTuple<int, int> RenumberLaneReferences(XmlDocument doc, Dictionary<long, int[]> linkToLaneMapping, ISet<XmlElement> geometryUpdatedInputLinks)
    {
        var updated = 0;
        var newTargets = new HashSet<XmlElement>();
        var docElement = doc.DocumentElement;

        foreach (var element in doc.GetElementsByTagName(RuntimeGuard.Lookup(1924541870)).OfType<XmlElement>().ToList())
        {
            var attr = element.HasAttribute(RuntimeGuard.Lookup(1924531688)) ? RuntimeGuard.Lookup(1924531688) :
                (element.Name == RuntimeGuard.Lookup(1924465952) && element.ParentNode != null &&
                 (element.ParentNode.Name == RuntimeGuard.Lookup(1924465968) || element.ParentNode.Name == RuntimeGuard.Lookup(1924466036))
                    ? RuntimeGuard.Lookup(1924551991)
                    : null);
            if (attr == null)
            {
                continue;
            }

            var value = element.GetAttribute(attr).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            long id;
            int[] lanes;
            int lane;
            // The value must split into exactly two tokens, an id found in the mapping and a lane
            // from 1 to the mapping length. Anything else is left alone.
            if (value.Length != 2 || !XmlValueParser.TryParseValue<long>(value[0], out id) || !linkToLaneMapping.TryGetValue(id, out lanes) ||
                !XmlValueParser.TryParseValue<int>(value[1], out lane) || lane < 1 || lane > lanes.Length)
            {
                continue;
            }

            var link = FindChildOfAncestor(docElement, element);
            // References inside link elements that were rebuilt from scratch are skipped.
            if (link != null && geometryUpdatedInputLinks.Contains(link))
            {
                continue;
            }

            // Example: mapping [0, 1, 2] for link 7 means old lane 1 is gone, old lane 2 becomes 1
            // and old lane 3 becomes 2. A reference with id 7 and lane 3 is rewritten to id 7 and
            // lane 2, and one to lane 1 goes to the removed-lane branch.
            var newLane = lanes[lane - 1];
            if (newLane > 0)
            {
                if (newLane != lane)
                {
                    element.SetAttribute(attr, value[0] + RuntimeGuard.Lookup(1924540373) + newLane.ToString(CultureInfo.InvariantCulture));
                    updated++;
                }
            }
            else
            {
                // When the element also carries the plain fallback attribute that ReadLinkId reads
                // last, only the pair attribute is dropped and the element is kept.
                if (attr == RuntimeGuard.Lookup(1924531688) && element.HasAttribute(RuntimeGuard.Lookup(1924480511)))
                {
                    element.RemoveAttribute(RuntimeGuard.Lookup(1924531688));
                    continue;
                }

                // Otherwise the enclosing entry is recorded, except when that entry sits in the
                // links container, so link elements themselves are never recorded here.
                if (link != null && link.ParentNode?.Name != RuntimeGuard.Lookup(1924532520))
                {
                    newTargets.Add(link);
                }
            }
        }

        var toRemove = new AttributeRecorder();
        foreach (var il in newTargets)
        {
            toRemove.RecordElement(il);
        }

        toRemove.ApplyHandlers(null, docElement);

        return (updated, newTargets.Count);
    }

    /// <summary>
    /// Walks up from element to the node whose grandparent is ancestor, i.e. the entry inside a
    /// section under the root. For root, section, entry, lane, reference it returns the entry, and
    /// it returns null when the element isn't that deep under ancestor.
    /// </summary>
    private static XmlElement FindChildOfAncestor(XmlElement ancestor, XmlElement element)
    {
        XmlNode node = element;
        while (node?.ParentNode?.ParentNode != null && node.ParentNode.ParentNode != ancestor)
        {
            node = node.ParentNode;
        }

        return node?.ParentNode?.ParentNode == ancestor ? node as XmlElement : null;
    }

    /// <summary>
    /// Returns false when the stored attribute elements already match the model. Otherwise all of
    /// them are removed and rewritten, sorted by key in ordinal order.
    /// </summary>
    private static bool SyncUserAttributes(XmlElement xmlEntry, LinkModel entry)
    {
        var holder = new AttributeHolder();

        var customAttrs = xmlEntry.ChildNodes.OfType<XmlElement>()
            .Where(DelegateCache.Shared.IsAttributeElement)
            .ToList();

        // ToDictionary throws if two stored attribute elements give the same key.
        holder.Attributes = customAttrs
            .ToDictionary(e => DelegateCache.Shared.GetAttributeKey(e), e => DelegateCache.Shared.GetAttributeValue(e));

        if (holder.Attributes.Count == entry.UserDefinedAttributes.Count &&
            entry.UserDefinedAttributes.All(holder.MatchesExisting))
        {
            return false;
        }

        foreach (var customAttr in customAttrs)
        {
            RemoveNodeWithWhitespace(customAttr);
        }

        // The first child is read after the removals, and its whitespace is reused as the indent.
        // Each new element is inserted before that same node, so the sorted order is kept.
        var begin = xmlEntry.FirstChild;
        var beginWhitespace = begin as XmlWhitespace;
        var indententation = beginWhitespace != null ? beginWhitespace.Value : RuntimeGuard.Lookup(1924469778);

        foreach (var attr in entry.UserDefinedAttributes.OrderBy(e => e.Key, StringComparer.Ordinal))
        {
            var newAttrE = xmlEntry.OwnerDocument.CreateElement(RuntimeGuard.Lookup(1924480462));
            newAttrE.SetAttribute(RuntimeGuard.Lookup(1924551991), attr.Key);
            newAttrE.SetAttribute(RuntimeGuard.Lookup(1924531897), attr.Value);
            xmlEntry.InsertBefore(xmlEntry.OwnerDocument.CreateWhitespace(indententation), begin);
            xmlEntry.InsertBefore(newAttrE, begin);
        }

        return true;
    }

    /// <summary>
    /// Writes each lane's width, closures, type maps and left/right lane-change flags, and for
    /// segment profiles also the start and end lane mapping. Only lanes present both in the XML and
    /// in the model, up to the smaller of the two counts, are visited. Lane numbers passed to the
    /// model are 1-based.
    /// </summary>
    private static bool SyncLaneClosures(
            VISSIMNetwork senderNetwork,
            XmlElement senderInputLink,
            LinkModel senderRoad)
    {
        var senderLanes = senderInputLink[RuntimeGuard.Lookup(1924532508)];
        if (senderLanes == null)
        {
            return false;
        }

        var updated = false;
        var senderLaneEntries = senderLanes.ChildNodes.OfType<XmlElement>()
            .Where(DelegateCache.Shared.IsLaneChild)
            .ToList();

        var profile = senderRoad as SegmentProfile;
        // Start and end lanes are written per lane for a segment profile when the file version is
        // at least 1300 or either the from or the to element already carries the connected-link
        // attribute. Otherwise they go onto the from and to elements at the end.
        var writesLaneTicks = profile != null &&
            (ReadVersionNumber(senderInputLink.OwnerDocument) >= 1300 ||
             (senderInputLink[RuntimeGuard.Lookup(1924465528)]?.HasAttribute(RuntimeGuard.Lookup(1924545839)) ?? false) ||
             (senderInputLink[RuntimeGuard.Lookup(1924465492)]?.HasAttribute(RuntimeGuard.Lookup(1924545839)) ?? false));

        for (var i = 0; i < senderLaneEntries.Count && i < senderRoad.NumofLanes; i++)
        {
            var xmlLane = senderLaneEntries[i];

            // Widths are written only for roads that aren't segment profiles. A difference under
            // 0.0001 counts as equal, and new values are rounded to six decimals.
            if (profile == null && i < senderRoad.GetLanewidths().Count)
            {
                double laneWidth;
                if (!XmlValueParser.TryParseValue<double>(xmlLane.GetAttribute(RuntimeGuard.Lookup(1924480204)), out laneWidth) ||
                    Math.Abs(laneWidth - senderRoad.GetLanewidths()[i]) >= 0.0001)
                {
                    xmlLane.SetAttribute(RuntimeGuard.Lookup(1924480204), XmlValueParser.FormatDouble(Math.Round((double)senderRoad.GetLanewidths()[i], 6)));
                    updated = true;
                }
            }

            var newLaneClosures = senderRoad.LaneClosuresClass.GetClosures(i + 1) ?? new List<int>();
            var curLCNode = xmlLane[RuntimeGuard.Lookup(1924549121)];
            var curLCValues = curLCNode == null
                ? new List<int>()
                : curLCNode.ChildNodes.OfType<XmlElement>().Select(e => DelegateCache.Shared.ParseClosureValue(e)).ToList();

            // Closures are compared as sorted lists, so stored 3, 1 and new 1, 3 are equal and
            // nothing is rewritten. On a difference the whole closure node is replaced, placed
            // first in the lane and holding values in ascending order, or dropped when the new
            // list is empty.
            if (!curLCValues.OrderBy(e => e).SequenceEqual(newLaneClosures.OrderBy(e => e)))
            {
                if (curLCNode != null)
                {
                    RemoveNodeWithWhitespace(curLCNode);
                }

                if (newLaneClosures.Count > 0)
                {
                    InsertElementAt(
                        xmlLane,
                        RuntimeGuard.Lookup(1924549121),
                        newLaneClosures.OrderBy(e => e).Select(e => e.ToString()),
                        RuntimeGuard.Lookup(1924552146),
                        0);
                }

                updated = true;
            }

            int laneType;
            updated |= SetFlagAttribute(xmlLane, RuntimeGuard.Lookup(1924549365), senderRoad.GetLaneTypeMap().TryGetValue(i + 1, out laneType) ? laneType.ToString(CultureInfo.InvariantCulture) : string.Empty, true);
            int typeId;
            updated |= SetFlagAttribute(xmlLane, RuntimeGuard.Lookup(1924548511), senderRoad.GetTypeIdMap().TryGetValue(i + 1, out typeId) ? typeId.ToString(CultureInfo.InvariantCulture) : string.Empty, true);
            updated |= SyncDecisionFlags(xmlLane, RuntimeGuard.Lookup(1924465936), senderRoad.NoLeftLaneChangeForALLVehTypes, senderRoad.NoLeftLaneChangeVehicleClassbyLane, i + 1);
            updated |= SyncDecisionFlags(xmlLane, RuntimeGuard.Lookup(1924465926), senderRoad.NoRightLaneChangeForALLVehTypes, senderRoad.NoRightLaneChangeVehicleClassbyLane, i + 1);

            if (writesLaneTicks)
            {
                // A lane beyond the profile's start or end lane list is written with 0.
                updated |= SyncKeyedChild(xmlLane, RuntimeGuard.Lookup(1924465968), profile.StartTick(), i < profile.GetFromLanes().Count ? profile.GetFromLanes()[i] : 0);
                updated |= SyncKeyedChild(xmlLane, RuntimeGuard.Lookup(1924466036), profile.EndTick(), i < profile.GetToLanes().Count ? profile.GetToLanes()[i] : 0);
            }
        }

        if (profile != null && !writesLaneTicks)
        {
            // Without per-lane ticks the from and to pair attributes are built from each tick and
            // the counts of the profile's first non-zero pair.
            var firstPair = profile.FirstNonZeroPair();
            var countMin = firstPair.Item1;
            var countMax = firstPair.Item2;
            var senderFrom = senderInputLink[RuntimeGuard.Lookup(1924465528)];
            var senderTo = senderInputLink[RuntimeGuard.Lookup(1924465492)];

            if (senderFrom != null)
            {
                updated |= SetFlagAttribute(senderFrom, RuntimeGuard.Lookup(1924531688), profile.StartTick().ToString() + RuntimeGuard.Lookup(1924540373) + countMin.ToString(), false);
            }

            if (senderTo != null)
            {
                updated |= SetFlagAttribute(senderTo, RuntimeGuard.Lookup(1924531688), profile.EndTick().ToString() + RuntimeGuard.Lookup(1924540373) + countMax.ToString(), false);
            }
        }

        return updated;
    }
}
