/*
 * Mirrors an edited network model into its XML document, touching only the nodes and attributes
 * whose content differs, and each method reports through a boolean whether it changed anything.
 * SyncRoutingDecisions and the two settings methods each return early unless the network's edit
 * tracker flags their feature. The routing path first syncs the start-time group, then reconciles
 * the RoutingDecisionStatic children by id and calls SyncDecisionElement for each decision. That
 * method reconciles the Route children and calls SyncRouteElement, which syncs the fraction
 * attribute and the connector list. Every reconciliation follows the same pattern: drop XML
 * children with unparsable, unknown or duplicate ids, then create the missing ones in ascending id
 * order and update each.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

internal static partial class NetworkXmlWriter
{
    /// <summary>
    /// Makes the child element called name agree with the availability flag for startTime and with
    /// the sorted closure list from decisionPoint, and returns true when it removed or rebuilt that
    /// element. The element is needed when the flag is true or any closures exist. An existing
    /// element is kept only when its available attribute and the sorted id attributes of the
    /// entries in its VehicleClasses list already match. Otherwise it is deleted and, if still needed, rebuilt with
    /// a VehicleClasses list. For example, a false flag with closures {3,1} gives available false
    /// and entries 1 then 3.
    /// </summary>
    static bool SyncDecisionFlags(XmlElement parent, string name, Dictionary<int, bool> availabilities, LaneClosureSet decisionPoint, int startTime)
    {
        bool dirty;

        bool hasNode = availabilities.TryGetValue(startTime, out bool desiredAvailability);
        // A null closure list becomes an empty one, so the Count check and SequenceEqual below
        // never see null.
        List<int> desiredDecisions = decisionPoint.GetClosures(startTime)?.OrderBy(v => v).ToList() ?? new List<int>();
        // && binds tighter than ||, so this reads as (the key exists and its flag is true) or at
        // least one closure exists.
        bool isNeeded = hasNode && desiredAvailability || desiredDecisions.Count > 0;

        XmlElement node = parent[name];
        if (node == null && !isNeeded)
            dirty = false;
        else if (node != null && isNeeded
            && string.Equals(node.GetAttribute("available"), RuntimeGuard.Lookup(1924481005), StringComparison.OrdinalIgnoreCase) == (desiredAvailability & hasNode)
            && node.SelectNodes("VehicleClasses/RouteTmrElement").OfType<XmlElement>().Select(v => int.Parse(v.GetAttribute(RuntimeGuard.Lookup(1924551991)), CultureInfo.InvariantCulture)).OrderBy(v => v).ToList().SequenceEqual(desiredDecisions))
            dirty = false;
        else
        {
            // The stale element always goes first, so a rebuild replaces it instead of adding a
            // second copy beside it.
            if (node != null)
                RemoveNodeWithWhitespace(node);
            if (!isNeeded)
                dirty = true;
            else
            {
                var document = parent.OwnerDocument;
                string indent = GetIndentOrDefault(parent, RuntimeGuard.Lookup(1924469806));
                var startNode = document.CreateElement(name);
                startNode.SetAttribute("available", XmlValueParser.FormatBool(desiredAvailability & hasNode));
                SetChildList(startNode, "VehicleClasses", CreateElements(document, desiredDecisions.Select(i => i.ToString(CultureInfo.InvariantCulture)), "RouteTmrElement"), indent + "  ");
                // Any name other than ArrivalStartTime is placed before StaticRoutingStartTimes.
                // ArrivalStartTime is placed before an ArrivalStartTime still present, falling
                // back to StaticRoutingStartTimes.
                InsertChildBefore(parent, startNode,
                    name != "ArrivalStartTime" ? parent["StaticRoutingStartTimes"] :
                    parent["ArrivalStartTime"] ?? parent["StaticRoutingStartTimes"],
                    indent);
                dirty = true;
            }
        }

        return dirty;
    }

    /// <summary>
    /// Keeps a single child whose RoutingDecision entry carries the text "value;priority", or
    /// removes it when priority is zero or negative. The comparison is on the stored id string, so
    /// value 7 with priority 2 matches only "7;2", and any difference deletes and recreates the
    /// element. ArrivalRoutingDecision is inserted at element index 1; other names pass
    /// int.MaxValue, which InsertElementAt turns into a null reference node.
    /// </summary>
    static bool SyncKeyedChild(XmlElement parent, string name, long value, int priority)
    {
        var node = parent[name];

        string desiredValue = priority > 0 ? value + ";" + priority : null;
        bool dirty;
        string actualValue = node?["RoutingDecision"]?.GetAttribute("id");
        if (actualValue == desiredValue)
            dirty = false;
        else
        {
            if (node != null)
                RemoveNodeWithWhitespace(node);
            if (desiredValue != null)
                InsertElementAt(parent, name, new[] { desiredValue }, "RoutingDecision", name == "ArrivalRoutingDecision" ? 1 : int.MaxValue);
            dirty = true;
        }

        return dirty;
    }

    /// <summary>
    /// Builds an element holding one nodeName child per id, indented two spaces deeper than the
    /// parent. It inserts that element before the element child at index, counting only elements
    /// and not whitespace text; an index at or beyond that count passes null as the reference.
    /// </summary>
    static void InsertElementAt(XmlElement parent, string name, IEnumerable<string> ids, string nodeName, int index)
    {
        string indent = GetIndentOrDefault(parent, RuntimeGuard.Lookup(1924469806));

        var node = parent.OwnerDocument.CreateElement(name);
        ReplaceChildren(node, CreateElements(parent.OwnerDocument, ids, nodeName), indent + "  ");

        var elements = parent.ChildNodes.OfType<XmlElement>().ToList();
        InsertChildBefore(parent, node, index < elements.Count ? elements[index] : null, indent);
    }

    /// <summary>
    /// Checks every StaticRoutingDecision whose StaticRouting attribute is non-empty and which has
    /// no Priority attribute. The attribute must split on spaces into exactly two numbers, an id
    /// and a start value, or the element is skipped. When the id is in dictionary and start exceeds
    /// its stored priority, an InvalidOperationException names all four values. For example, "12 5"
    /// with dictionary[12] = 3 throws, while "12 2" passes.
    /// </summary>
    static void ValidateUniqueIds(XmlDocument document, Dictionary<long, int> dictionary)
    {
        foreach (var element in document.GetElementsByTagName("StaticRoutingDecision").OfType<XmlElement>())
        {
            string attribute = element.GetAttribute("StaticRouting");
            if (string.IsNullOrEmpty(attribute) || element.HasAttribute("Priority"))
                continue;

            var values = attribute.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length == 2 && XmlValueParser.TryParseValue(values[0], out long id) && dictionary.TryGetValue(id, out int priority) && XmlValueParser.TryParseValue(values[1], out int start) && start > priority)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "反映替代线路指定的静态路径决策 {0} 的优先级 {1}，小于其起点 {2} 的优先级 {3}。请编辑路径决策以补充优先级。", id, priority, element.Name, start));
        }
    }

    /// <summary>
    /// Returns false without touching the document unless the tracker reports a StaticRouting
    /// change. Start times are synced before decisions. A StaticRoutingDecisions root is created on
    /// demand and removed again when syncing empties a root that started with elements.
    /// </summary>
    static bool SyncRoutingDecisions(VHelper.VISSIMNetwork network, XmlDocument document) // 保存路径
    {
        bool dirty = false;
        if (!network.GetEditTracker().ContainsItem(NetworkFeature.StaticRouting))
            return false;

        dirty = SyncStartTimeGroup(document, "StaticRoutingStartTimes", network.StaticRoutingStartTimes);

        var root = document.DocumentElement["StaticRoutingDecisions"];
        if (root == null && network.StaticRoutingDecisions.Count == 0)
            return dirty;

        if (root == null)
        {
            root = AddChildElement(document, "StaticRoutingDecisions");
            dirty = true;
        }

        // This is recorded before reconciliation, so a root that was created empty, or started
        // empty, is not deleted at the end.
        bool hasContent = root.ChildNodes.OfType<XmlElement>().Any();
        var dictionary = new Dictionary<long, XmlElement>();
        // ToList snapshots the children, because the loop removes nodes while it walks them.
        foreach (var node in root.ChildNodes.OfType<XmlElement>().Where(n => n.Name == "RoutingDecisionStatic").ToList())
        {
            // The first node for each known id is kept; later duplicates and nodes with unknown or
            // unparsable ids are removed.
            if (!XmlValueParser.TryParseValue(node.GetAttribute("id"), out long routingDecisionID) || !network.StaticRoutingDecisions.ContainsKey(routingDecisionID) || dictionary.ContainsKey(routingDecisionID))
            {
                RemoveNodeWithWhitespace(node);
                dirty = true;
            }
            else
                dictionary[routingDecisionID] = node;
        }

        foreach (var value in network.StaticRoutingDecisions.Values.OrderBy(v => v.ID))
        {
            // An unmarked decision has its existing element dropped and rebuilt from scratch
            // rather than patched.
            if (dictionary.TryGetValue(value.ID, out var node) && !value.GetIsMarked())
            {
                RemoveNodeWithWhitespace(node);
                node = null;
                dirty = true;
            }

            if (node == null)
            {
                node = document.CreateElement("RoutingDecisionStatic");
                InsertElementById(root, node, value.ID);
                dirty = true;
            }

            dirty |= SyncDecisionElement(network, node, value);
        }

        if (hasContent && !root.ChildNodes.OfType<XmlElement>().Any())
        {
            RemoveNodeWithWhitespace(root);
            dirty = true;
        }

        return dirty;
    }

    /// <summary>
    /// Writes one decision's attributes and children onto node, using the document's version number
    /// to decide which attributes are written and how new children are ordered. The attribute
    /// helpers leave dirty false for values that already match. The VehicleInput child is patched
    /// if present and created only for a locked decision. The Routes child is reconciled by route
    /// id, the same way decisions are at the top level.
    /// </summary>
    static bool SyncDecisionElement(VHelper.VISSIMNetwork network, XmlElement node, VehicleInput2 routingDecision)
    {
        bool dirty = false;

        int version = ReadVersionNumber(node.OwnerDocument);

        // Captured before any edit, so ClearChildNodes can tell whether the element started with
        // child elements.
        bool hasContent = node.ChildNodes.OfType<XmlElement>().Any();
        dirty = SetStringAttribute(node, "available", XmlValueParser.FormatBool(routingDecision.VehicleClass.Contains(RuntimeGuard.Lookup(1924407306))));
        dirty |= SetAttributeIfMissing(node, "DecisionType", XmlValueParser.FormatBool(routingDecision.GetIsActive()), "Static Routing");
        // Documents below version 101 get no UseUDA attribute, and those below 600 get no RelFlows
        // or Colors.
        if (version >= 101)
            dirty |= SetAttributeIfMissing(node, "UseUDA", XmlValueParser.FormatBool(routingDecision.GetIsFixed()), "Static Routing");
        dirty |= SetStringAttribute(node, "Lane", routingDecision.StartLinkID.ToString(CultureInfo.InvariantCulture));
        dirty |= SetStringAttribute(node, "Name", routingDecision.Name ?? string.Empty);
        dirty |= SetStringAttribute(node, "id", routingDecision.ID.ToString(CultureInfo.InvariantCulture));
        dirty |= SetDoubleAttribute(node, "Pos", routingDecision.StartDistance);
        if (version >= 600)
        {
            // A null Notes falls back to "N,A", which is also the helper's last argument.
            dirty |= SetAttributeIfMissing(node, "RelFlows", routingDecision.Notes ?? "N,A", "N,A");
            if (!string.IsNullOrEmpty(routingDecision.GetLabel()))
                dirty |= SetStringAttribute(node, "Colors", routingDecision.GetLabel());
        }
        // From version 201 on, no sibling name list is passed to the insert helpers; older
        // documents order new children by Routes, VehicleClasses and VehicleInput.
        var vehicleClasses = version >= 201 ? null : new[] { "Routes", "VehicleClasses", "VehicleInput" };
        // Blank and whitespace-only class names are dropped before the comparison, so they never
        // become child entries.
        var vehicleClassNames = routingDecision.VehicleClass.Where(v => v.Trim().Length > 0).ToList();
        dirty |= SyncStringListChild(node, "VehicleClasses", vehicleClassNames, vehicleClasses);
        var vehicleInputNode = node["VehicleInput"];
        if (vehicleInputNode != null)
        {
            // An existing VehicleInput is patched in place even when the decision is no longer
            // locked.
            dirty |= SetBoolAttribute(vehicleInputNode, "No", routingDecision.GetIsLocked());
            var staticRouteCalculationNode = vehicleInputNode["StaticRouteCalculation"];
            if (staticRouteCalculationNode != null)
            {
                dirty |= SetDoubleAttribute(staticRouteCalculationNode, "CalculationPeriod", routingDecision.GetStartSpeed());
                dirty |= SetDoubleAttribute(staticRouteCalculationNode, "CalculationType", routingDecision.GetVolumeScale());
            }
        }
        else if (routingDecision.GetIsLocked())
        {
            // This is created only for a locked decision: No is set to the looked-up constant, and
            // the child StaticRouteCalculation stores start speed as CalculationPeriod and volume
            // scale as CalculationType.
            vehicleInputNode = node.OwnerDocument.CreateElement("VehicleInput");
            vehicleInputNode.SetAttribute("No", RuntimeGuard.Lookup(1924481005));
            InsertElementByNames(node, vehicleInputNode, vehicleClasses);
            var staticRouteCalculationNode = node.OwnerDocument.CreateElement("StaticRouteCalculation");
            staticRouteCalculationNode.SetAttribute("CalculationPeriod", XmlValueParser.FormatDouble(routingDecision.GetStartSpeed()));
            staticRouteCalculationNode.SetAttribute("CalculationType", XmlValueParser.FormatDouble(routingDecision.GetVolumeScale()));
            InsertElementByNames(vehicleInputNode, staticRouteCalculationNode, null);
            dirty = true;
        }

        var routes = node["Routes"];
        // With no routes, the Routes element is deleted rather than left empty.
        if (routingDecision.Routes.Count == 0)
        {
            if (routes != null)
            {
                RemoveNodeWithWhitespace(routes);
                dirty = true;
            }

            dirty |= ClearChildNodes(node, hasContent);
        }
        else
        {
            if (routes == null)
            {
                routes = node.OwnerDocument.CreateElement("Routes");
                InsertElementByNames(node, routes, vehicleClasses);
                dirty = true;
            }

            var dictionary = new Dictionary<long, XmlElement>();
            foreach (var node2 in routes.ChildNodes.OfType<XmlElement>().Where(n => n.Name == "Route").ToList())
            {
                if (!XmlValueParser.TryParseValue(node2.GetAttribute("id"), out long routeId) || !routingDecision.Routes.ContainsKey(routeId) || dictionary.ContainsKey(routeId))
                {
                    RemoveNodeWithWhitespace(node2);
                    dirty = true;
                }
                else
                {
                    dictionary[routeId] = node2;
                }
            }

            // Existing Route elements are updated in place, and only the missing ids are created.
            foreach (var route2 in routingDecision.Routes.Values.OrderBy(v => v.ID))
            {
                if (!dictionary.TryGetValue(route2.ID, out var newChild))
                {
                    newChild = node.OwnerDocument.CreateElement("Route");
                    InsertElementById(routes, newChild, route2.ID);
                    dirty = true;
                }

                dirty |= SyncRouteElement(network, newChild, route2);
            }

            dirty |= ClearChildNodes(node, hasContent);
        }

        return dirty;
    }

    /// <summary>
    /// Updates one Route element from route; the parameter named document is that element, not the
    /// XmlDocument. The end distance goes to DestPos when that attribute already exists or the
    /// version is below 101, and to DestCoordinate otherwise, so a file keeps the name it already
    /// uses. Fractions go through SyncFractionsAttribute, and the connector list is rewritten only
    /// when its ordered id sequence differs.
    /// </summary>
    static bool SyncRouteElement(VHelper.VISSIMNetwork network, XmlElement document, RouteChoice route) // 保存路径线路
    {
        int version = ReadVersionNumber(document.OwnerDocument);
        bool hasChild = document.ChildNodes.OfType<XmlElement>().Any();

        bool dirty = SetStringAttribute(document, "DestLane", route.EndLinkID.ToString(CultureInfo.InvariantCulture));
        string name = (document.HasAttribute("DestPos") || version < 101) ? "DestPos" : "DestCoordinate";
        dirty |= SetDoubleAttribute(document, name, route.EndDistance);
        if (version >= 600)
            dirty |= SetAttributeIfMissing(document, "DestPosTimeSeriesNo", route.Formula ?? string.Empty, string.Empty);
        dirty |= SetStringAttribute(document, "Name", route.Name ?? string.Empty);
        dirty |= SetStringAttribute(document, "id", route.ID.ToString(CultureInfo.InvariantCulture));
        dirty |= SyncFractionsAttribute(network, document, route);

        var newSequence = route.ComponentLinkConnector ?? new List<long>();
        var oldConnectorsNode = document["RouteTmrConnectors"];
        // long.Parse throws on a connector whose id is not a number, and this aborts the whole
        // save.
        var oldSequence = oldConnectorsNode == null ? new List<long>() : oldConnectorsNode.ChildNodes.OfType<XmlElement>().Select(n => long.Parse(n.GetAttribute("id"))).ToList();

        // Order matters: [1,2] against [2,1] counts as a change and rewrites the whole list.
        if (!oldSequence.SequenceEqual(newSequence))
        {
            SyncConnectorIds(document, oldConnectorsNode, newSequence);
            dirty = true;
        }

        dirty |= ClearChildNodes(document, hasChild);
        return dirty;
    }

    /// <summary>
    /// Makes the child called name hold one RouteTmrElement per string in originBlockIDs, in order,
    /// and returns false when the existing id sequence already matches. An empty target list
    /// deletes the child. A missing child is created and placed by InsertElementByNames, using
    /// eventDestBlockIDs as the sibling name list.
    /// </summary>
    static bool SyncStringListChild(XmlElement node, string name, IList<string> originBlockIDs, IList<string> eventDestBlockIDs)
    {
        var lastOriginBlockNode = node[name];
        var list = lastOriginBlockNode == null ? new List<string>() : lastOriginBlockNode.ChildNodes.OfType<XmlElement>().Select(n => n.GetAttribute("id")).ToList();
        if (list.SequenceEqual(originBlockIDs))
        {
            return false;
        }

        if (originBlockIDs.Count == 0)
        {
            // Reaching this point with an empty target means the existing list was non-empty, so
            // lastOriginBlockNode is not null here.
            RemoveNodeWithWhitespace(lastOriginBlockNode);
        }
        else
        {
            XmlDocument document = node.OwnerDocument;
            if (lastOriginBlockNode == null)
            {
                lastOriginBlockNode = document.CreateElement(name);
                InsertElementByNames(node, lastOriginBlockNode, eventDestBlockIDs);
            }

            ReplaceChildren(lastOriginBlockNode, CreateElements(document, originBlockIDs, "RouteTmrElement"), GetIndentOrDefault(lastOriginBlockNode, RuntimeGuard.Lookup(1924552366)));
        }

        return true;
    }

    /// <summary>
    /// Parses the existing fraction attribute into a map from whole seconds to fraction. Writing is
    /// skipped when every time from that map, from the route's Fractions and from the network's
    /// start times passes context.IsUnchanged. Each entry is "key:fraction", and the key's last
    /// space-separated token is a time divided by 1000 and truncated. For example, a key ending in
    /// " 3600500" with fraction 0.25 stores 3600 → 0.25. Any malformed entry stops parsing and
    /// forces a rewrite from route.Fractions through context.FormatEntry.
    /// </summary>
    static bool SyncFractionsAttribute(VHelper.VISSIMNetwork network, XmlElement node, RouteChoice route)
    {
        var context = new FractionContext();
        context.source = route;
        string text = node.GetAttribute(RuntimeGuard.Lookup(1924480876)).Trim();
        context.sortedValues = new SortedDictionary<int, double>();
        context.name = RuntimeGuard.Lookup(1924601459);
        bool parsed = true;
        if (text.Length > 0)
        {
            foreach (string entry in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                string key = parts.Length == 2 ? parts[0].Trim() : null;
                if (key == null || !XmlValueParser.TryParseValue(key.Substring(key.LastIndexOf(' ') + 1), out double time) || !XmlValueParser.TryParseValue(parts[1], out double fraction))
                {
                    parsed = false;
                    break;
                }

                // Only the first stored entry can replace the default name, and only when its key
                // contains a semicolon; the name is the text before the first space.
                if (key.Contains(";") && context.sortedValues.Count == 0)
                    context.name = key.Substring(0, key.IndexOf(' '));
                context.sortedValues[(int)(time / 1000d)] = fraction;
            }
        }

        context.interpolator = DelegateCache.DoubleLookup ?? (DelegateCache.DoubleLookup = DelegateCache.Shared.ValueAt);

        // A missing attribute always forces a write, even when nothing else differs.
        if (parsed && node.HasAttribute(RuntimeGuard.Lookup(1924480876))
            && context.sortedValues.Keys.Concat(context.source.Fractions.Keys).Concat(network.StaticRoutingStartTimes).All(context.IsUnchanged))
            return false;

        node.SetAttribute(RuntimeGuard.Lookup(1924480876), string.Join(RuntimeGuard.Lookup(1924542309), context.source.Fractions.Select(context.FormatEntry)));
        return true;
    }

    /// <summary>
    /// Replaces the connector list under node with ids. The RouteTmrConnectors element is deleted
    /// when ids is empty and created with a null reference node when it is absent; its entries sit
    /// two spaces deeper than the Route.
    /// </summary>
    static void SyncConnectorIds(XmlElement node, XmlElement connectorsNode, IList<long> ids)
    {
        var document = node.OwnerDocument;
        if (ids.Count == 0)
        {
            if (connectorsNode != null)
                RemoveNodeWithWhitespace(connectorsNode);
        }
        else
        {
            string indent = GetIndentOrDefault(node, RuntimeGuard.Lookup(1924552366));
            if (connectorsNode == null)
            {
                connectorsNode = document.CreateElement("RouteTmrConnectors");
                InsertChildBefore(node, connectorsNode, null, indent);
            }
            ReplaceChildren(connectorsNode, CreateElements(document, ids.Select(id => id.ToString(CultureInfo.InvariantCulture)), "RouteTmrElement"), indent + "  ");
        }
    }

    /// <summary>
    /// Keeps a StartTimes element whose id is name inside StaticRoutingStartTimes, found through
    /// IdElementMatcher, holding one StartTime per distinct value in ascending order; {600, 0, 600}
    /// becomes 0 then 600. Nothing is created when the element is absent and there are no values.
    /// An existing element is kept even for empty values, and SyncStringMatrix then syncs its
    /// entries.
    /// </summary>
    static bool SyncStartTimeGroup(XmlDocument document, string name, IEnumerable<int> values)
    {
        var matcher = new IdElementMatcher();
        matcher.ExpectedId = name;
        List<int> sequence = values.Distinct().OrderBy(v => v).ToList();
        var parent = document.DocumentElement["StaticRoutingStartTimes"];
        var node = parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(matcher.MatchesIdElement);

        if (node == null && sequence.Count == 0)
            return false;

        bool dirty = false;
        if (node == null)
        {
            if (parent == null)
                parent = AddChildElement(document, "StaticRoutingStartTimes");
            node = document.CreateElement("StartTimes");
            node.SetAttribute("id", matcher.ExpectedId);
            InsertChildBefore(parent, node, null, null);
            dirty = true;
        }
        // SyncStringMatrix is placed on the left of ||, so it always runs, even when dirty is
        // already true from creating the element.
        return SyncStringListChild(node, "StartTime", "StartTime", sequence.Select(i => (new[] { new string[] { "time", XmlValueParser.FormatDouble(i) } })).ToList()) || dirty;
    }

    /// <summary>
    /// Copies the simulation settings onto the first SimulationSettings element anywhere in the
    /// document. This happens only when the tracker flags SimulationParameters and both the
    /// settings and the element exist. A break time of zero or less removes SimulationBreakAt
    /// instead of writing it.
    /// </summary>
    static bool SyncSimulationSettings(VHelper.VISSIMNetwork network, XmlDocument document)
    {
        VHelper.VISSIMSimulationSetting simuSetting = network.VISSIMSimuSetting;
        var node = document.SelectSingleNode("//SimulationSettings") as XmlElement;
        if (!network.GetEditTracker().ContainsItem(NetworkFeature.SimulationParameters) || simuSetting == null || node == null)
            return false;

        int oldAttributeCount = node.Attributes.Count;
        bool dirty = SetFlagAttribute(node, "Comment", simuSetting.Comment ?? string.Empty, false);
        dirty |= SetDoubleAttribute(node, "NumberOfRandomNumberRuns", simuSetting.NumCores);
        dirty |= SetDoubleAttribute(node, "NumberOfRuns", simuSetting.NumRuns);
        dirty |= SetDoubleAttribute(node, "RandomSeed", simuSetting.RandSeed);
        dirty |= SetDoubleAttribute(node, "RandomSeedIncrement", simuSetting.RandSeedIncr);
        dirty |= SetBoolAttribute(node, "RetroSync", simuSetting.RetroSync);
        if (simuSetting.SimBreakAt > 0)
            dirty |= SetDoubleAttribute(node, "SimulationBreakAt", simuSetting.SimBreakAt);
        else if (node.HasAttribute("SimulationBreakAt"))
        {
            node.RemoveAttribute("SimulationBreakAt");
            dirty = true;
        }
        dirty |= SetDoubleAttribute(node, "SimulationPeriod", simuSetting.SimPeriod);
        dirty |= SetDoubleAttribute(node, "SimulationResolution", simuSetting.SimRes);
        dirty |= SetDoubleAttribute(node, "SimulationSpeedFactor", (double)(decimal)simuSetting.SimSpeed);
        dirty |= SetDoubleAttribute(node, "StartTime", simuSetting.StartTm);
        dirty |= SetBoolAttribute(node, "UseAllCores", simuSetting.UseAllCores);
        dirty |= SetBoolAttribute(node, "UseMaxSimSpeed", simuSetting.UseMaxSimSpeed);
        dirty |= SetDoubleAttribute(node, "VolumeIncrementDynamicAssignment", simuSetting.VolumeIncrDynAssign);

        // Attributes are re-sorted only when one was added; changed values keep their existing
        // attribute order.
        if (node.Attributes.Count > oldAttributeCount)
            SortAttributes(node);

        return dirty;
    }

    /// <summary>
    /// Uses the same gate as the simulation settings, applied to EvaluationConfiguration. Only the
    /// two distances that have values are written, so a null leaves the existing attribute
    /// untouched, and attributes are re-sorted only when one was added.
    /// </summary>
    static bool SyncEvalSettings(VHelper.VISSIMNetwork network, XmlDocument document)
    {
        VHelper.VISSIMEval obj = network.VISSIMEval;
        var node = document.SelectSingleNode("//EvaluationConfiguration") as XmlElement;
        if (!network.GetEditTracker().ContainsItem(NetworkFeature.EvaluationConfiguration) || obj == null || node == null)
        {
            return false;
        }

        var num = node.Attributes.Count;
        var flag = false;
        if (obj.QueueMaxLengthMeters.HasValue)
        {
            flag |= SetDoubleAttribute(node, "QueueCountMaxDist", obj.QueueMaxLengthMeters.Value);
        }

        if (obj.NodeDelaySegmentStartMeters.HasValue)
        {
            flag |= SetDoubleAttribute(node, "CollectionDelayDist", obj.NodeDelaySegmentStartMeters.Value);
        }

        if (node.Attributes.Count > num)
        {
            SortAttributes(node);
        }

        return flag;
    }
}
