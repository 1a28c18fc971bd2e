/*
 * Builds groups of elements in a network XML document from the in-memory network, with one private
 * method per record group, each returning whether the document changed. Each method builds a table
 * of attribute name/value rows and passes it to SyncItems, together with a rule selector and an
 * optional per-item callback. The attribute names are chosen by the number ReadVersionNumber
 * reads, or copied from an element already in the file. Per-call context objects carry the
 * document, the network and version flags into those callbacks. When a method creates an
 * ElementCursor first, it passes the cursor to SyncItems as the last argument and may query it
 * again afterwards. Two methods also rewrite the child lists of measurement elements through
 * SyncStringMatrix and ClearChildNodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using VHelper;

internal static partial class NetworkXmlWriter {
    /// <summary>
    /// Uses the Detectors rule with a fixed column table; only the row at the head of the table
    /// depends on the file version.
    /// </summary>
    private static bool WriteNetworkHeaderRecords(VISSIMNetwork network, XmlDocument document) {
        var attributes = new List<string[]>();
        // Versions below 201 count as legacy. For example, a file at version 200 gets 16 rows, and
        // one at version 201 gets 15.
        var isLegacyFormat = ReadVersionNumber(document) < 201;

        // The legacy row is added before the shared rows, so it stays first in the table passed to
        // SyncItems.
        if (isLegacyFormat) {
            attributes.Add(new[] { RuntimeGuard.Lookup(1924468530), RuntimeGuard.Lookup(1924481005) });
        }

        // Each row pairs an attribute name with a value, the same shape that other methods build
        // from an existing element's attributes. Rows with string.Empty carry an empty value.
        attributes.AddRange(new[] {
            new[] { RuntimeGuard.Lookup(1924468734), RuntimeGuard.Lookup(1924481005) },
            new[] { RuntimeGuard.Lookup(1924480030), RuntimeGuard.Lookup(1924481005) },
            new[] { RuntimeGuard.Lookup(1924467811), RuntimeGuard.Lookup(1924480774) },
            new[] { RuntimeGuard.Lookup(1924531688), string.Empty },
            new[] { RuntimeGuard.Lookup(1924531885), RuntimeGuard.Lookup(1924554142) },
            new[] { RuntimeGuard.Lookup(1924468525), RuntimeGuard.Lookup(1924468511) },
            new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
            new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
            new[] { RuntimeGuard.Lookup(1924479851), RuntimeGuard.Lookup(1924610369) },
            new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) },
            new[] { RuntimeGuard.Lookup(1924468481), RuntimeGuard.Lookup(1924468594) },
            new[] { RuntimeGuard.Lookup(1924468583), RuntimeGuard.Lookup(1924468594) },
            new[] { RuntimeGuard.Lookup(1924468560), string.Empty },
            new[] { RuntimeGuard.Lookup(1924468544), RuntimeGuard.Lookup(1924554142) },
            new[] { RuntimeGuard.Lookup(1924532354), RuntimeGuard.Lookup(1924468913) },
        });

        // The callback writes the detector's lane, name, position and length. The three nulls
        // leave the optional SyncItems arguments unused.
        return SyncItems<Detector>(network, document, ConflictMarkerRules.Detectors,
            attributes.ToArray(), DelegateCache.HsMatches ??= new Func<Detector, XmlElement, bool>(DelegateCache.Shared.WriteDetector), null, null, null);
    }

    /// <summary>
    /// LinkAttributeWriter holds the network and the document so that its WriteLink method can be
    /// passed as the per-item callback.
    /// </summary>
    private static bool WriteSignalRecords(VISSIMNetwork network, XmlDocument document) {
        var writer = new LinkAttributeWriter {
            Network = network, Document = document,
        };

        List<string[]> attributes;
        // These seven rows always lead the table. The version-dependent rows are inserted after
        // them, and three fixed rows follow at the end.
        attributes = new List<string[]> { new[] { RuntimeGuard.Lookup(1924468902), RuntimeGuard.Lookup(1924554142) },
                                    new[] { RuntimeGuard.Lookup(1924468882), RuntimeGuard.Lookup(1924554142) },
                                    new[] { RuntimeGuard.Lookup(1924468878), RuntimeGuard.Lookup(1924554142) },
                                    new[] { RuntimeGuard.Lookup(1924468990), RuntimeGuard.Lookup(1924480774) },
                                    new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                                    new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                                    new[] { RuntimeGuard.Lookup(1924481014), RuntimeGuard.Lookup(1924481005) } };

        // The version is read from writer.Document, which is the same document passed in. At
        // version 600 or above the table has 12 rows; at 599 it has 10.
        var isNewFormat = ReadVersionNumber(writer.Document) >= 600;

        if (isNewFormat) {
            attributes.Add(new[] { RuntimeGuard.Lookup(1924480982), RuntimeGuard.Lookup(1924481005) });
            attributes.Add(new[] { RuntimeGuard.Lookup(1924468951), RuntimeGuard.Lookup(1924468943) });
        }

        // These rows are appended after any version rows, so their position depends on the branch
        // above.
        attributes.AddRange(new[] { new[] { RuntimeGuard.Lookup(1924480974), RuntimeGuard.Lookup(1924481005) },
                                new[] { RuntimeGuard.Lookup(1924480804), RuntimeGuard.Lookup(1924481005) },
                                new[] { RuntimeGuard.Lookup(1924480791), RuntimeGuard.Lookup(1924480774) } });

        // The column table is converted to an array here, after every conditional row has been
        // added.
        return SyncItems<Intersection>(writer.Network, writer.Document,
            ConflictMarkerRules.Streets, attributes.ToArray(),
            writer.WriteLink, null, null, null);
    }

    /// <summary>
    /// The column table is fixed at four rows, and the callback always returns true, so the file
    /// version has no effect on this group.
    /// </summary>
    private static bool WriteConnectorRecords(VISSIMNetwork network, XmlDocument document) {
        return SyncItems<LinkConnector>(network, document,
            ConflictMarkerRules.Links,
            new[] {
                new[] { RuntimeGuard.Lookup(1924545839), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) }
            }, (connector, element) => true, null, null, null);
    }

    /// <summary>
    /// TravelTimeContext only needs the document; its WriteTravelTimeAttributes method is passed as
    /// the per-item callback for each measurement.
    /// </summary>
    private static bool WriteTravelTimeRecords(VISSIMNetwork network, XmlDocument document) {
        var context = new TravelTimeContext {
            Document = document,
        };

        return SyncItems<TravelTimeMeasurement>(network, context.Document,
            ConflictMarkerRules.TravelTimeMeasurements,
            new[] {
                new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty }
            }, context.WriteTravelTimeAttributes, null, null, null);
    }

    /// <summary>
    /// The cursor passed to SyncItems here is the same one whose selection is read afterwards to
    /// decide which measurement child lists to rewrite.
    /// </summary>
    private static bool WriteMeasurementLinks(VISSIMNetwork network, XmlDocument document) {
        var cursor = new ElementCursor(document, ConflictMarkerRules.Sections, network);

        var changed = SyncItems<LanePosition>(network, document,
            ConflictMarkerRules.Sections,
            new[] {
                new[] { RuntimeGuard.Lookup(1924531688), string.Empty },  new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty }, new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) }
            }, (position, element) => true, null, null, cursor);

        // The selection's keys are kept only if network.DCPsDictionary contains them, so ids
        // absent from that dictionary never trigger a rewrite.
        var selectedDcpIds = new HashSet<long>(cursor.GetSelection().GetSortedKeys().Where(network.DCPsDictionary.ContainsKey));
        var hasSelection = selectedDcpIds.Count > 0;
        // With an empty selection the loop is skipped, and the method returns whatever SyncItems
        // reported.
        if (hasSelection) {
            // Every element that the looked-up path selects under the document root is checked,
            // not just the ones SyncItems touched.
            foreach (var element in document.DocumentElement.SelectNodes(RuntimeGuard.Lookup(1924468790)).OfType<XmlElement>()) {
                var filter = new DcpIdFilter();
                // Because || short-circuits, the dictionary lookup runs only when the id attribute
                // parses. A successful lookup fills filter.dcpNetwork through the out argument.
                // Either failure skips the element.
                var skip = !XmlValueParser.TryParseValue<long>(element.GetAttribute(RuntimeGuard.Lookup(1924553212)), out var measurementId) || !network.DCMsDictionary.TryGetValue(measurementId, out filter.dcpNetwork);

                if (skip) {
                    continue;
                }

                // A child whose id attribute does not parse contributes 0, and the HashSet
                // collapses duplicates. For example, children with ids "5", "5" and "x" give the
                // set {5, 0}.
                filter.selectedIds = new HashSet<long>(element.SelectNodes(RuntimeGuard.Lookup(1924468747)).OfType<XmlElement>()
                    .Select(child => XmlValueParser.TryParseValue<long>(child.GetAttribute(RuntimeGuard.Lookup(1924553212)), out var dcpId) ? dcpId : 0L));

                // If every selected id passes MatchesDcpSelection, the element is left alone. Any
                // single mismatch sends it on to be rewritten.
                var allMatch = selectedDcpIds.All(filter.MatchesDcpSelection);
                if (allMatch) {
                    continue;
                }

                // The child check is taken before SyncStringMatrix changes the element, so
                // ClearChildNodes receives the state from before the rewrite.
                var hadChildren = element.ChildNodes.OfType<XmlElement>().Any();

                // Each DCP id becomes a one-cell row in invariant-culture digits. For example, ids
                // 3 and 12 become [["3"]] and [["12"]].
                SyncStringListChild(element, RuntimeGuard.Lookup(1924468819),
                    RuntimeGuard.Lookup(1924552146), filter.dcpNetwork.DCPIDsList.Select(dcpId => new[] { new[] { dcpId.ToString(CultureInfo.InvariantCulture) } }).ToList());

                // Here changed is set whenever an element reaches this point, independent of what
                // SyncStringMatrix returns. WriteDetectorRecords, by contrast, uses that return
                // value.
                ClearChildNodes(element, hadChildren);
                changed = true;
            }
        }

        return changed;
    }

    /// <summary>
    /// The cursor is built from two looked-up names rather than a rule selector, and the elements
    /// are handled directly in this method instead of through SyncItems.
    /// </summary>
    private static bool WriteDetectorRecords(VISSIMNetwork network, XmlDocument document) {
        XmlElement element;
        var cursor = new ElementCursor(document, RuntimeGuard.Lookup(1924469172),
                                            RuntimeGuard.Lookup(1924469143));

        var changed = false;

        // The ids come from three sources: an empty sequence, every id in the Sections change
        // cache, and every key in DCMsDictionary. The cursor combines them into one walk.
        foreach (var id in cursor.CollectIds(
                    Enumerable.Empty<long>(), network.GetEditTracker().GetNodeCache(ConflictMarkerRules.Sections).All, network.DCMsDictionary.Keys)) {
            var exists = network.DCMsDictionary.TryGetValue(id, out DataCollectionMeasurement measurement);
            // The exists flag tells the cursor whether the network still holds this measurement.
            // The two rows give the columns for a newly created element, and changed is updated by
            // reference.
            element = cursor.GetOrCreateElement(id, exists, new[] {
                new[] { RuntimeGuard.Lookup(1924553860), string.Empty }, new[] { RuntimeGuard.Lookup(1924553212), string.Empty }
            }, ref changed);

            // Only a non-null element is filled in below.
            if (element == null) {
                continue;
            }

            // A null measurement name is written as an empty string. The result is OR-ed in, so an
            // earlier true is never lost.
            changed |= SetFlagAttribute(element, RuntimeGuard.Lookup(1924553860), measurement.Name ?? string.Empty, false);
            // This child check happens before SyncStringMatrix, so ClearChildNodes sees how the
            // element looked before its list was rewritten.
            var hadChildren = element.ChildNodes.OfType<XmlElement>().Any();

            var listChanged = SyncStringListChild(element, RuntimeGuard.Lookup(1924468819),
            RuntimeGuard.Lookup(1924552146), measurement.DCPIDsList.Select(dcpId => new[] { new[] { dcpId.ToString(CultureInfo.InvariantCulture) } }).ToList());

            // Child nodes are cleared only when the id list actually changed, which leaves
            // unchanged elements untouched.
            if (listChanged) {
                ClearChildNodes(element, hadChildren);
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// The parking-lot group (NetworkXmlWriter.ParkingLots.cs) is out of the build: the version rules
    /// it asks of NetworkEditor exist nowhere. Until it builds, parking lots stay as the file has them.
    /// </summary>
    private static bool WriteParkingLotRecords(VISSIMNetwork network, XmlDocument document) {
        var changed = false;
        SyncParkingLots(network, document, ref changed);
        return changed;
    }

    static partial void SyncParkingLots(VISSIMNetwork network, XmlDocument document, ref bool changed);

    /// <summary>
    /// Uses the Routes rule with a fixed six-row table and a callback that always returns true.
    /// </summary>
    private static bool WriteSignalControllerRecords(VISSIMNetwork network, XmlDocument document) {
        return SyncItems<LaneRecord>(network, document,
            ConflictMarkerRules.Routes,
            new[] {
                new[] { RuntimeGuard.Lookup(1924469027), string.Empty },
                new[] { RuntimeGuard.Lookup(1924531688), string.Empty },
                new[] { RuntimeGuard.Lookup(1924531885), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) } }, (record, element) => true, null, null, null);
    }

    /// <summary>
    /// BusLineContext gathers template elements, version flags and allowed ids, which
    /// WriteConnection uses for every item.
    /// </summary>
    private static bool WriteBusLineRecords(VISSIMNetwork network, XmlDocument document) {
        var context = new BusLineContext {
            Document = document,
        };

        var cursor = new ElementCursor(context.Document, ConflictMarkerRules.DrivingBehaviors, network);
        // The first existing element becomes the filter element. When there are no elements it
        // stays null, and the id attribute is then chosen from the version.
        context.FilterElement = cursor.EnumerateElements().FirstOrDefault();
        // The source element is the first parent of an existing element that has child nodes.
        context.SourceElement = cursor.EnumerateElements().Select(element => element.ParentNode as XmlElement)
            .FirstOrDefault(element => element != null && element.HasChildNodes);
        // The template element is the first existing element whose first child is an element. A
        // text or whitespace first child is skipped.
        context.TemplateElement = cursor.EnumerateElements().Select(element => element.FirstChild as XmlElement)
            .FirstOrDefault(element => element != null);
        context.IncludeExtras = ReadVersionNumber(context.Document) >= 1000;
        // When an element exists, its own attribute decides the name: the first name if present,
        // otherwise the second. With no element, versions below 101 use the first name. For
        // example, version 100 picks the first name and 101 picks the second.
        context.IdAttribute = context.FilterElement != null
            ? context.FilterElement.HasAttribute(RuntimeGuard.Lookup(1924465072)) ? RuntimeGuard.Lookup(1924465072) : RuntimeGuard.Lookup(1924465066)
            : ReadVersionNumber(context.Document) < 101 ? RuntimeGuard.Lookup(1924465072) : RuntimeGuard.Lookup(1924465066);

        // The whole table is passed through IsAllowedAttribute, so rows can be dropped before
        // SyncItems sees them.
        var columns = new[] {
                new[] { RuntimeGuard.Lookup(1924469027), string.Empty },
                new[] { RuntimeGuard.Lookup(1924465124), RuntimeGuard.Lookup(1924465128) },
                new[] { RuntimeGuard.Lookup(1924548714), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924464707), string.Empty },
                new[] { context.IdAttribute, RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924465048), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924480372), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                new[] { RuntimeGuard.Lookup(1924469015), RuntimeGuard.Lookup(1924480774) },
                new[] { RuntimeGuard.Lookup(1924465034), RuntimeGuard.Lookup(1924610369) },
                new[] { RuntimeGuard.Lookup(1924468996), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924469109), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924469092), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924469077), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924469082), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924548987), RuntimeGuard.Lookup(1924554142) } }
            .Where(context.IsAllowedAttribute).ToArray();

        // The id set starts from the ids already in the file, and the SortedSet keeps them in
        // ascending order without duplicates.
        var ids = new SortedSet<long>(cursor.EnumerateIds());
        var routeCache = network.GetEditTracker().GetNodeCache(ConflictMarkerRules.Routes);
        // Only route keys marked as added or changed in the Routes change cache become allowed
        // ids.
        context.AllowedIds = new HashSet<long>(routeCache.GetSortedKeys().Where(routeCache.IsAddedOrChanged));
        var hasChangedRoutes = context.AllowedIds.Count > 0;
        // Bus lines are added only when some route changed, and then only lines that pass
        // HasAllowedLane. For example, a line with No 7 whose lanes include a changed route adds 7
        // to the set.
        if (hasChangedRoutes) {
            ids.UnionWith(network.BusLineDictionary.Values.Where(context.HasAllowedLane).Select(route => route.ID));
        }

        // The explicit id set goes in as the sixth argument, alongside the cursor.
        return SyncItems<VehicleRoute>(network, context.Document,
            ConflictMarkerRules.DrivingBehaviors, columns,
            context.WriteConnection, null, ids, cursor);
    }

    /// <summary>
    /// Columns are copied from the first existing element if there is one, or otherwise taken from
    /// the default table. context.FindMarking is passed as the fifth SyncItems argument.
    /// </summary>
    private static bool WriteDataCollectionRecords(VISSIMNetwork network, XmlDocument document) {
        var context = new DataCollectionContext {
            Network = network,
        };

        var cursor = new ElementCursor(document, ConflictMarkerRules.Nodes, context.Network);
        var template = cursor.EnumerateElements().FirstOrDefault();

        // The template branch copies every attribute, including ones with empty values, in
        // document order.
        var columns = template != null
            ? template.Attributes.OfType<XmlAttribute>().Select(attribute => new[] { attribute.Name, attribute.Value }).ToArray()
            : new[] {
                new[] { RuntimeGuard.Lookup(1924467811), RuntimeGuard.Lookup(1924480774) },
                new[] { RuntimeGuard.Lookup(1924480250), string.Empty },
                new[] { RuntimeGuard.Lookup(1924531688), string.Empty },
                new[] { RuntimeGuard.Lookup(1924531885), RuntimeGuard.Lookup(1924468031) },
                new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924480235), string.Empty },
                new[] { RuntimeGuard.Lookup(1924532354), RuntimeGuard.Lookup(1924469429) } };

        // The per-item callback always returns true, so FindMarking is the only extra behaviour
        // supplied for this group.
        return SyncItems<LaneInfo>(
            context.Network, document,
            ConflictMarkerRules.Nodes, columns, (lane, element) => true, context.FindMarking, null, cursor);
    }

    /// <summary>
    /// AreaWriter holds the network and the document, and its WriteAreaAttributes method writes
    /// each area beyond the four fixed columns.
    /// </summary>
    private static bool WriteConflictAreaRecords(VISSIMNetwork network, XmlDocument document) {
        var writer = new AreaWriter {
            Network = network, Document = document,
        };

        return SyncItems<MapElement>(writer.Network, writer.Document,
            ConflictMarkerRules.Lanes,
            new[] {
                new[] { RuntimeGuard.Lookup(1924548511), RuntimeGuard.Lookup(1924610369) },
                new[] { RuntimeGuard.Lookup(1924547831), RuntimeGuard.Lookup(1924610369) },
                new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty } }, writer.WriteAreaAttributes, null, null, null);
    }

    /// <summary>
    /// NodeContext carries the network and the document so that WriteDisplayTypeAttributes can
    /// reach both for each obstacle.
    /// </summary>
    private static bool WriteNodeRecords(VISSIMNetwork network, XmlDocument document) {
        var context = new NodeContext {
            network = network, document = document,
        };

        return SyncItems<ElevatedObstacle>(context.network, context.document,
            ConflictMarkerRules.VehicleCompositions,
            new[] {
                new[] { RuntimeGuard.Lookup(1924548511), RuntimeGuard.Lookup(1924469433) },
                new[] { RuntimeGuard.Lookup(1924465274), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924547831), RuntimeGuard.Lookup(1924610369) },
                new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                new[] { RuntimeGuard.Lookup(1924465257), RuntimeGuard.Lookup(1924554142) } }, context.WriteDisplayTypeAttributes, null, null, null);
    }

    /// <summary>
    /// AttributeFilter records the document, the first existing element and a naming flag. It drops
    /// unsupported rows and writes each item's attributes.
    /// </summary>
    private static bool WriteVehicleTypeRecords(VISSIMNetwork network, XmlDocument document) {
        var filter = new AttributeFilter {
            document = document,
        };

        var cursor = new ElementCursor(filter.document, ConflictMarkerRules.Connectors, network);
        filter.element = cursor.EnumerateElements().FirstOrDefault();
        // An existing element decides the flag by whether it has the first alternative name. With
        // no element, the flag is true from version 1200 up. For example, version 1100 uses the
        // second names.
        filter.useLegacyAttributes = filter.element != null
            ? filter.element.HasAttribute(RuntimeGuard.Lookup(1924465596))
            : ReadVersionNumber(filter.document) >= 1200;

        // Four rows switch their name on the flag, and the whole table is then filtered by
        // IsSupportedAttribute.
        var columns = new[] {
                new[] { RuntimeGuard.Lookup(1924469408), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924469394), RuntimeGuard.Lookup(1924554142) },
                new[] { RuntimeGuard.Lookup(1924469388), RuntimeGuard.Lookup(1924481005) },
                new[] { RuntimeGuard.Lookup(1924469498), RuntimeGuard.Lookup(1924610369) },
                new[] { RuntimeGuard.Lookup(1924469456), RuntimeGuard.Lookup(1924481005) },
                new[] { RuntimeGuard.Lookup(1924469449), RuntimeGuard.Lookup(1924632226) },
                new[] { RuntimeGuard.Lookup(1924469307), RuntimeGuard.Lookup(1924469269) },
                new[] { filter.useLegacyAttributes ? RuntimeGuard.Lookup(1924465596) : RuntimeGuard.Lookup(1924532231), string.Empty },
                new[] { filter.useLegacyAttributes ? RuntimeGuard.Lookup(1924465568) : RuntimeGuard.Lookup(1924532235), string.Empty },
                new[] { RuntimeGuard.Lookup(1924469279), RuntimeGuard.Lookup(1924469257) },
                new[] { RuntimeGuard.Lookup(1924469363), RuntimeGuard.Lookup(1924464972) },
                new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                new[] { RuntimeGuard.Lookup(1924469358), RuntimeGuard.Lookup(1924480774) },
                new[] { RuntimeGuard.Lookup(1924469342), RuntimeGuard.Lookup(1924469269) },
                new[] { RuntimeGuard.Lookup(1924469321), RuntimeGuard.Lookup(1924469668) },
                new[] { RuntimeGuard.Lookup(1924532351), RuntimeGuard.Lookup(1924632252) },
                new[] { filter.useLegacyAttributes ? RuntimeGuard.Lookup(1924469657) : RuntimeGuard.Lookup(1924469678), RuntimeGuard.Lookup(1924469640) },
                new[] { filter.useLegacyAttributes ? RuntimeGuard.Lookup(1924469741) : RuntimeGuard.Lookup(1924469746), RuntimeGuard.Lookup(1924469640) } }
            .Where(filter.IsSupportedAttribute).ToArray();

        // The cursor that found the first element is passed on, so SyncItems works with the same
        // element set.
        return SyncItems<LinkSettings>(network, filter.document, ConflictMarkerRules.Connectors,
            columns, filter.WriteLinkAttributes, null, null, cursor);
    }

    /// <summary>
    /// Decisions are synced with a fixed eleven-row table and a callback that always returns true.
    /// </summary>
    private static bool WriteVehicleAttributeRecords(VISSIMNetwork network, XmlDocument document) {
        return SyncItems<VISSIMVehicleAttributeDecision>(network, document,
            ConflictMarkerRules.VehicleAttributeDecisions,
            new[] { new[] { RuntimeGuard.Lookup(1924480030), RuntimeGuard.Lookup(1924481005) }, new[] { RuntimeGuard.Lookup(1924480075), string.Empty },
                    new[] { RuntimeGuard.Lookup(1924480008), string.Empty }, new[] { RuntimeGuard.Lookup(1924480048), RuntimeGuard.Lookup(1924554142) },
                    new[] { RuntimeGuard.Lookup(1924531688), string.Empty }, new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                    new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                    new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) },
                    new[] { RuntimeGuard.Lookup(1924480127), string.Empty },
                    new[] { RuntimeGuard.Lookup(1924480033), RuntimeGuard.Lookup(1924480020) },
                    new[] { RuntimeGuard.Lookup(1924480110), RuntimeGuard.Lookup(1924480069) }}, (decision, element) => true, null, null, null);
    }

    /// <summary>
    /// Two column tables are built: one for the rule elements and one for their marker elements,
    /// which is stored on the context for WritePriorityRule.
    /// </summary>
    private static bool WritePriorityRuleRecords(VISSIMNetwork network, XmlDocument document) {
        var context = new PriorityRuleContext2 {
            Document = document,
        };

        var cursor = new ElementCursor(context.Document, ConflictMarkerRules.PriorityRules, network);

        var ruleTemplate = cursor.EnumerateElements().FirstOrDefault();
        // The marker template is the first existing element whose next sibling is an element. A
        // whitespace or text sibling yields null and is passed over.
        var markerTemplate = cursor.EnumerateElements().Select(element => element.NextSibling as XmlElement)
            .FirstOrDefault(element => element != null);
        // At version 700 or above the marker table uses the first of its two alternative names.
        context.IncludeAll = ReadVersionNumber(context.Document) >= 700;
        // Template attributes with blank or whitespace-only values are dropped.
        // KeepPriorityDirection binds only to the default array, so it filters the defaults but
        // never the template-derived columns.
        var columns = ruleTemplate != null
            ? ruleTemplate.Attributes.OfType<XmlAttribute>().Where(attribute => !string.IsNullOrWhiteSpace(attribute.Value)).Select(attribute => new[] { attribute.Name, attribute.Value }).ToArray()
            : new[] {
                    new[] { RuntimeGuard.Lookup(1924465556), RuntimeGuard.Lookup(1924469724) },
                    new[] { RuntimeGuard.Lookup(1924468734), RuntimeGuard.Lookup(1924481005) },
                    new[] { RuntimeGuard.Lookup(1924480030), RuntimeGuard.Lookup(1924481005) },
                    new[] { RuntimeGuard.Lookup(1924467811), RuntimeGuard.Lookup(1924480774) },
                    new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                    new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                    new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) },
                    new[] { RuntimeGuard.Lookup(1924465660), RuntimeGuard.Lookup(1924469698) },
                    new[] { RuntimeGuard.Lookup(1924468712), RuntimeGuard.Lookup(1924464972) } }
                .Where(context.KeepPriorityDirection).ToArray();

        // The same rule applies to markers: the template branch drops blank values, and
        // KeepConflictDirection filters only the default rows.
        context.ConflictMarkerAttributes = markerTemplate != null
            ? markerTemplate.Attributes.OfType<XmlAttribute>().Where(attribute => !string.IsNullOrWhiteSpace(attribute.Value)).Select(attribute => new[] { attribute.Name, attribute.Value }).ToArray()
            : new[] {
                new[] { RuntimeGuard.Lookup(1924468734), RuntimeGuard.Lookup(1924481005) },
                new[] { RuntimeGuard.Lookup(1924480030), RuntimeGuard.Lookup(1924481005) },
                new[] { RuntimeGuard.Lookup(1924465536), RuntimeGuard.Lookup(1924469724) },
                new[] { RuntimeGuard.Lookup(1924465448), RuntimeGuard.Lookup(1924480774) },
                new[] { RuntimeGuard.Lookup(1924465467), RuntimeGuard.Lookup(1924469558) },
                new[] { context.IncludeAll ? RuntimeGuard.Lookup(1924465610) : RuntimeGuard.Lookup(1924546581)
                        , RuntimeGuard.Lookup(1924468031) },
                new[] { RuntimeGuard.Lookup(1924465627), RuntimeGuard.Lookup(1924464972) },
                new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) } }
                .Where(context.KeepConflictDirection).ToArray();

        // The marker columns reach WritePriorityRule through the context, not as an argument of
        // SyncItems.
        return SyncItems<VISSIMPriorityRule>(network, context.Document, ConflictMarkerRules.PriorityRules,
            columns, context.WritePriorityRule, null, null, cursor);
    }

    /// <summary>
    /// Sets a pair of mutually exclusive id attributes and one numeric attribute, and returns true
    /// if any of the three writes changed the element.
    /// </summary>
    private static bool WriteIdAttributes(XmlElement element, long id, bool isPrimary, int index, double value) {
        var changed = false;
        // Invariant culture keeps the id text independent of the machine's culture settings.
        var idText = id.ToString(CultureInfo.InvariantCulture);

        // A primary entry empties the first attribute and puts the bare id in the second. For
        // example, id 42 writes "42".
        if (isPrimary) {
            changed |= SetFlagAttribute(element, RuntimeGuard.Lookup(1924531688), string.Empty, true);
            changed |= SetFlagAttribute(element, RuntimeGuard.Lookup(1924480511), idText, false);
        } else {
            // A secondary entry empties the attribute that the primary branch fills, so only one
            // of the pair ever carries a value.
            changed |= SetFlagAttribute(element, RuntimeGuard.Lookup(1924480511), string.Empty, true);
            // The id and the index are joined with a looked-up separator. For example, id 42 with
            // index 3 becomes "42" + separator + "3".
            changed |= SetFlagAttribute(element, RuntimeGuard.Lookup(1924531688),
                idText + RuntimeGuard.Lookup(1924540373) + index.ToString(CultureInfo.InvariantCulture), false);
        }

        // The numeric value is written in both branches, after the id pair.
        changed |= SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479941), value);
        return changed;
    }
}
