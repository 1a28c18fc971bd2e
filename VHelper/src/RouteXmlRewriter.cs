/*
 * Rewrites a network XML file so that it matches a set of converged, time-sliced route volumes,
 * and returns a report of what changed. Rewrite loads the source and builds the set of allowed
 * route ids. It then runs the steps in a fixed order: static decisions, routing decisions, timed
 * entries, the named network containers, the remaining network containers and a final reference
 * check. Only after all of these succeed is the edited document written to a temporary file,
 * re-parsed and copied to the destination. Every remapped position goes through TryMapDistance,
 * which shifts a distance so that it is measured from the start of the covering volume segment.
 * The ConversionReport is passed through all steps and collects the counters and the names of
 * containers that lost elements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

public sealed partial class RouteXmlRewriter
{
    /// <summary>
    /// Runs the whole conversion; any exception raised before Save leaves the destination
    /// untouched, because nothing is written until every rewrite step and VerifyReferences have
    /// passed.
    /// </summary>
    public ConversionReport Rewrite(string sourcePath, string destinationPath, NetworkData2 timeSlicedVolumes)
    {
        // Validation must come first: the steps below dereference timeSlicedVolumes and assume
        // converged volumes and two distinct XML paths.
        ValidateArguments(sourcePath, destinationPath, timeSlicedVolumes);

        // Preserving whitespace, together with the unindented writer settings in Save, keeps the
        // output byte-for-byte close to the source apart from the edited nodes.
        var document = new XmlDocument { PreserveWhitespace = true };
        document.Load(sourcePath);

        var networkNode = document.SelectSingleNode("/vissim/network");
        var vehicleRoutingNode = document.SelectSingleNode("/vissim/vehicleRouting");
        if (networkNode == null || vehicleRoutingNode == null)
        {
            throw new InvalidDataException("Netfiles must contain /vissim/network and /vehicleRouting.");
        }

        // Ids from both primary demands and primary connectors make up the one set of route ids
        // that may remain referenced; every later step removes, rejects or rewrites references
        // outside this set.
        var validRouteIds = new HashSet<long>(timeSlicedVolumes.GetPrimaryDemands().Select(item => item.ii1i1i1IIlll));
        validRouteIds.UnionWith(timeSlicedVolumes.GetPrimaryConnectors().Select(item => item.ii1i1i1IIlll));

        var result = new ConversionReport();
        // The report is seeded with the destination and the volume-set warnings before any step
        // adds its own counts.
        result.gff(destinationPath);
        result.Warnings.AddRange(timeSlicedVolumes.Warnings);
        // Step order matters: decisions under vehicleRouting are handled before the network
        // containers, and VerifyReferences runs last so that it checks the already remapped
        // document.
        RewriteStaticDecisions(vehicleRoutingNode, timeSlicedVolumes, validRouteIds, result);
        RewriteRoutingDecisions(document, timeSlicedVolumes, validRouteIds, result);
        RewriteTimedEntries(document, timeSlicedVolumes, result);
        RewriteKnownContainers(networkNode, timeSlicedVolumes, validRouteIds, result);
        RemoveInvalidElements(networkNode, timeSlicedVolumes, validRouteIds, result);
        VerifyReferences(networkNode, timeSlicedVolumes, validRouteIds);
        Save(document, destinationPath);
        return result;
    }

    /// <summary>
    /// Attribute names whose entire value is parsed as a single link id. The set is
    /// case-insensitive, so "FromLinkNo" matches as well; TryGetLinkReference consults it before
    /// any other rule.
    /// </summary>
    private static readonly HashSet<string> LinkAttributeNames = new HashSet<string>(
        new[]
        {
            StringTable.Lookup(114327379),
            "fromLinkNoTo",
            "fromLinkNo",
            StringTable.Lookup(114511206),
            StringTable.Lookup(114513558),
            StringTable.Lookup(114513646),
            StringTable.Lookup(114552870),
            StringTable.Lookup(114552885)
        },
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Rejects the inputs in this order: null volumes, volumes with errors, volumes that are not
    /// yet route volumes, a missing source, a blank destination, non-XML extensions, and identical
    /// paths.
    /// </summary>
    private static void ValidateArguments(string sourcePath, string destinationPath, NetworkData2 timeSlicedVolumes)
    {
        if (timeSlicedVolumes == null)
        {
            throw new ArgumentNullException(nameof(timeSlicedVolumes));
        }

        if (timeSlicedVolumes.HasErrors())
        {
            throw new InvalidOperationException("Cannot apply route volumes while still using estimated weighted flow.");
        }

        if (!timeSlicedVolumes.RouteValuesAreVolumes)
        {
            throw new InvalidOperationException("Run route weight optimization to generate converged volumes before applying volumes to Netfiles.");
        }

        // A blank path is caught before File.Exists is reached, and both cases raise the same
        // FileNotFoundException.
        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
        {
            throw new FileNotFoundException("Select a Netfiles source.", sourcePath);
        }

        if (string.IsNullOrWhiteSpace(destinationPath))
        {
            throw new ArgumentException("Select a Netfiles destination.", nameof(destinationPath));
        }

        // The extension check ignores case, so "NET.XML" is accepted, while "net.xml.bak" is
        // rejected because its extension is ".bak".
        if (!string.Equals(Path.GetExtension(sourcePath), ".xml", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(Path.GetExtension(destinationPath), ".xml", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Netfiles source and destination must be XML files.");
        }

        // Both paths are resolved to full paths first, so "out\..\net.xml" and "net.xml" in the
        // same working directory count as the same file and are refused.
        string resolvedSource = Path.GetFullPath(sourcePath);
        string resolvedDestination = Path.GetFullPath(destinationPath);
        if (string.Equals(resolvedSource, resolvedDestination, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Choose an output file different from the source Netfiles.");
        }
    }

    /// <summary>
    /// Prunes and adjusts each decision under vehicleRouting. Decisions with an unknown route
    /// number are removed. Decisions that carry relative-flow children have their distances
    /// remapped. All other decisions have their path trimmed when their single volume segment does
    /// not span the full path.
    /// </summary>
    private static void RewriteStaticDecisions(XmlNode vehicleRoutingNode, NetworkData2 timeSlicedVolumes, ISet<long> validRouteIds, ConversionReport result)
    {
        // The node list is copied with ToList so that RemoveChild inside the loop does not disturb
        // the live XPath result.
        foreach (XmlNode decisionNode in vehicleRoutingNode.SelectNodes(StringTable.Lookup(114327379)).Cast<XmlNode>().ToList())
        {
            long sourceRouteNumber = GetLongAttribute(decisionNode, StringTable.Lookup(114446825));
            if (!validRouteIds.Contains(sourceRouteNumber))
            {
                vehicleRoutingNode.RemoveChild(decisionNode);
                result.gfg(result.gfg() + 1);
                continue;
            }

            // A kept decision must map to exactly one segment; zero segments or two or more
            // segments abort the whole conversion.
            if (!timeSlicedVolumes.GetLinkLookup().TryGetValue(sourceRouteNumber, out var segments) || segments.Count != 1)
            {
                throw new InvalidOperationException("Route " + sourceRouteNumber.ToString() + " does not have one time-sliced volume segment.");
            }

            var segment = segments[0];
            var measurementNode = decisionNode.SelectSingleNode("relativeFlows");
            var distanceNode = decisionNode.SelectSingleNode("distanceRelativeFlows");
            // When either relative-flow child exists, only its distance attribute is remapped and
            // the geometric trimming below is skipped for this decision.
            if (measurementNode != null || distanceNode != null)
            {
                RemapRelativeFlow(measurementNode, timeSlicedVolumes, validRouteIds);
                RemapRelativeFlow(distanceNode, timeSlicedVolumes, validRouteIds);
                continue;
            }

            double dynamicRouteDistance = GetPathLength(decisionNode);
            // The segment counts as covering the whole path when it starts within 0.01 of zero and
            // bxm() reaches within 0.01 of the path end. For example, a path of length 120 with
            // StartDistance 0 and bxm() 119.995 is left untouched, while StartDistance 15 triggers
            // a trim to the window 15..bxm().
            bool timeSlicedStartMatches = segment.StartDistance <= 0.01
                && segment.bxm() >= dynamicRouteDistance - 0.01;
            if (!timeSlicedStartMatches)
            {
                TrimPath(decisionNode, segment.StartDistance, segment.bxm());
                result.gff(result.ume() + 1);
            }
        }
    }

    /// <summary>
    /// Shifts the distance attribute of one relative-flow node into its segment's local
    /// coordinates. A null node, for example an absent child, is ignored, and a node without the
    /// distance attribute is left unchanged. An unknown route, or a distance that no segment
    /// covers, throws.
    /// </summary>
    private static void RemapRelativeFlow(XmlNode vehicleRoutingNode, NetworkData2 timeSlicedVolumes, ISet<long> validRouteIds)
    {
        if (vehicleRoutingNode == null)
        {
            return;
        }

        long sourceRouteNumber = GetDecisionLinkNumber(vehicleRoutingNode);
        if (!validRouteIds.Contains(sourceRouteNumber))
        {
            throw new InvalidOperationException("Measurement relative flow route " + sourceRouteNumber.ToString() + StringTable.Lookup(114315568));
        }

        var routeAttribute = vehicleRoutingNode.Attributes?[StringTable.Lookup(114512404)];
        if (routeAttribute == null)
        {
            return;
        }

        double time = ParseDouble(routeAttribute.Value);
        if (!TryMapDistance(timeSlicedVolumes, sourceRouteNumber, time, out double startDistance))
        {
            throw new InvalidOperationException("Measurement relative flow route " + sourceRouteNumber.ToString() + " has no covering time-sliced volume segment.");
        }

        routeAttribute.Value = FormatDouble(startDistance);
    }

    /// <summary>
    /// Reads the route number from the primary attribute if it is present. Otherwise it falls back
    /// to a space-separated attribute whose first token is the number, so "42 3" yields 42.
    /// </summary>
    private static long GetDecisionLinkNumber(XmlNode decisionNode)
    {
        var source = decisionNode.Attributes?[StringTable.Lookup(114327379)];
        if (source != null)
        {
            return ParseLong(source.Value);
        }

        var legacyDecision = decisionNode.Attributes?[StringTable.Lookup(114512410)];
        if (legacyDecision == null)
        {
            throw new InvalidDataException("Routing decision has no route number.");
        }

        string[] parts = legacyDecision.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        return ParseLong(parts[0]);
    }

    /// <summary>
    /// Returns the cumulative planar length of the decision's path, or 0 when the path has no
    /// points.
    /// </summary>
    private static double GetPathLength(XmlNode decisionNode)
    {
        var route = ReadPath(decisionNode);
        return route.Count == 0 ? 0 : route[route.Count - 1].Distance;
    }

    /// <summary>
    /// Replaces the path points with a resampled window [startDistance, endDistance] that is
    /// clamped to the path length. The window consists of an interpolated start point, the original
    /// points strictly inside the window, and an interpolated end point.
    /// </summary>
    private static void TrimPath(XmlNode decisionNode, double startDistance, double endDistance)
    {
        var relativeFlows = decisionNode.SelectSingleNode("relativeFlows") ?? decisionNode.SelectSingleNode("measurements");
        if (relativeFlows == null)
        {
            throw new InvalidDataException("Route " + GetLongAttribute(decisionNode, StringTable.Lookup(114446825)).ToString() + " is missing relativeFlows.");
        }

        var route = ReadPath(decisionNode);
        // Interpolation needs at least one segment between two points, so shorter paths are
        // rejected.
        if (route.Count < 2)
        {
            throw new InvalidDataException("Route has fewer than two path elements.");
        }

        double dynamicRouteDistance = route[route.Count - 1].Distance;
        double flowWindowStart = startDistance;
        double flowWindowEnd = endDistance;
        // Clamping keeps 0 <= start <= end <= path length. For example, on a 100-long path a
        // request of -5..130 becomes 0..100, and a request of 80..60 becomes 80..80.
        flowWindowStart = Math.Max(0, Math.Min(flowWindowStart, dynamicRouteDistance));
        flowWindowEnd = Math.Max(flowWindowStart, Math.Min(flowWindowEnd, dynamicRouteDistance));

        // For points at distances 0, 30, 70 and 100 and a window 20..80, the result is points at
        // 20 (interpolated), 30, 70 and 80 (interpolated). Both endpoints are always present, so
        // the result has at least two points.
        var resampled = new List<RoutePoint> { Interpolate(route, flowWindowStart) };
        resampled.AddRange(route.Where(item => item.Distance > flowWindowStart && item.Distance < flowWindowEnd));
        resampled.Add(Interpolate(route, flowWindowEnd));

        // The container is emptied completely before the resampled points are appended, so no
        // original child survives except through the clones below.
        while (relativeFlows.HasChildNodes)
        {
            relativeFlows.RemoveChild(relativeFlows.FirstChild);
        }

        foreach (var point in resampled)
        {
            // A shallow clone keeps the template node's name and attributes but drops its
            // children; only the coordinate attributes are then overwritten with the resampled
            // values.
            var flow = point.GetNode().CloneNode(false);
            SetAttribute(flow, "fromNodeNumber", FormatDouble(point.X));
            SetAttribute(flow, "toNodeNumber", FormatDouble(point.GetY()));
            SetAttribute(flow, "microScale", FormatDouble(point.GetElevation()));
            relativeFlows.AppendChild(flow);
        }
    }

    /// <summary>
    /// Builds the path from the decision's relativeFlow and measurement children in document order.
    /// Each point carries the cumulative planar distance from the first point; elevation is not
    /// part of that distance. Points (0,0), (3,4) and (3,10) get distances 0, 5 and 11.
    /// </summary>
    private static List<RoutePoint> ReadPath(XmlNode decisionNode)
    {
        var route = new List<RoutePoint>();
        double distance = 0;
        foreach (XmlNode relativeFlow in decisionNode.SelectNodes("relativeFlow | measurement"))
        {
            double x = ParseDouble(relativeFlow.Attributes["fromNodeNumber"].Value);
            double y = ParseDouble(relativeFlow.Attributes["toNodeNumber"].Value);
            // A missing microScale attribute gives an elevation of 0 rather than failing.
            double microScale = relativeFlow.Attributes["microScale"] == null
                ? 0
                : ParseDouble(relativeFlow.Attributes["microScale"].Value);
            if (route.Count > 0)
            {
                var previous = route[route.Count - 1];
                double dx = x - previous.X;
                double dy = y - previous.GetY();
                distance += Math.Sqrt(dx * dx + dy * dy);
            }

            var point = new RoutePoint();
            point.SetNode(relativeFlow);
            point.X = x;
            point.SetY(y);
            point.SetElevation(microScale);
            point.Distance = distance;
            route.Add(point);
        }

        return route;
    }

    /// <summary>
    /// Returns the point at a given distance along the path. Distances at or before the start copy
    /// the first point, and distances at or past the end copy the last point. Any distance in
    /// between is linearly interpolated inside the first segment whose end is not before it.
    /// </summary>
    private static RoutePoint Interpolate(IList<RoutePoint> route, double distance)
    {
        if (distance <= 0)
        {
            return CopyAt(route[0], distance);
        }

        if (distance >= route[route.Count - 1].Distance)
        {
            return CopyAt(route[route.Count - 1], distance);
        }

        for (int i = 0; i < route.Count - 1; i++)
        {
            RoutePoint previous = route[i];
            RoutePoint current = route[i + 1];
            if (distance > current.Distance)
            {
                continue;
            }

            double span = current.Distance - previous.Distance;
            // Segments no longer than 0.01 use factor 0, which avoids dividing by a near-zero
            // span. For a segment from 30 (x=10) to 70 (x=50), distance 40 gives factor 0.25 and
            // x=20.
            double factor = span <= 0.01 ? 0 : (distance - previous.Distance) / span;
            var interpolated = new RoutePoint();
            // The XML template comes from whichever end of the segment is nearer: factor 0.25
            // takes the previous node's attributes, and factor 0.6 takes the current node's.
            interpolated.SetNode(factor < 0.5 ? previous.GetNode() : current.GetNode());
            interpolated.X = previous.X + (current.X - previous.X) * factor;
            interpolated.SetY(previous.GetY() + (current.GetY() - previous.GetY()) * factor);
            interpolated.SetElevation(previous.GetElevation() + (current.GetElevation() - previous.GetElevation()) * factor);
            interpolated.Distance = distance;
            return interpolated;
        }

        return CopyAt(route[route.Count - 1], distance);
    }

    /// <summary>
    /// Copies a point's node, coordinates and elevation but stamps the requested distance, so a
    /// clamped endpoint reports the window edge rather than the source point's own distance.
    /// </summary>
    private static RoutePoint CopyAt(RoutePoint point, double distance)
    {
        var copy = new RoutePoint();
        copy.SetNode(point.GetNode());
        copy.X = point.X;
        copy.SetY(point.GetY());
        copy.SetElevation(point.GetElevation());
        copy.Distance = distance;
        return copy;
    }

    /// <summary>
    /// One point of a decision path: the XML node used as the cloning template, planar X and Y,
    /// elevation, and the cumulative distance from the first point.
    /// </summary>
    private sealed class RoutePoint
    {
        private XmlNode node;

        private double y;

        private double elevation;

        public XmlNode GetNode()
        {
            return node;
        }

        public void SetNode(XmlNode value)
        {
            node = value;
        }

        public double X { get; set; }

        public double GetY()
        {
            return y;
        }

        public void SetY(double value)
        {
            y = value;
        }

        public double GetElevation()
        {
            return elevation;
        }

        public void SetElevation(double value)
        {
            elevation = value;
        }

        public double Distance { get; set; }
    }

    /// <summary>
    /// Rebuilds the routing decisions from the controllers. Existing decisions keep only the routes
    /// whose decision/route key is known, and those kept routes have their distances remapped.
    /// Decisions left without routes are deleted. Each controller group is then appended either to
    /// a matching existing decision or to a newly created one.
    /// </summary>
    private static void RewriteRoutingDecisions(XmlDocument document, NetworkData2 timeSlicedVolumes, ISet<long> validRouteIds, ConversionReport result)
    {
        var decisionsNode = document.SelectSingleNode(StringTable.Lookup(114553861));
        // If the container is absent, a new one is created under the root so that new decisions
        // always have a parent.
        if (decisionsNode == null)
        {
            decisionsNode = document.CreateElement("vehicleRouting");
            document.DocumentElement.AppendChild(decisionsNode);
        }

        var knownRouteKeys = new HashSet<string>(
            timeSlicedVolumes.Detectors.Where(PhFilter).Select(PhNameSelector),
            StringComparer.Ordinal);
        // New decisions are numbered after the highest existing number. If existing decisions go
        // up to 7, the next ones get 8, 9 and so on; if there are none, numbering starts at 1.
        long decisionSerial = decisionsNode.SelectNodes(StringTable.Lookup(114553940)).Cast<XmlNode>()
            .Select(NodeIdSelector).DefaultIfEmpty(0L).Max();
        var decisionsByNumber = new Dictionary<long, XmlNode>();

        foreach (XmlNode existingDecision in decisionsNode.SelectNodes(StringTable.Lookup(114553940)).Cast<XmlNode>().ToList())
        {
            long decisionNumber = GetLongAttribute(existingDecision, StringTable.Lookup(114446825));
            var existingRoutes = existingDecision.SelectSingleNode(StringTable.Lookup(114554289));
            if (existingRoutes != null)
            {
                foreach (XmlNode existingRoute in existingRoutes.SelectNodes(StringTable.Lookup(114554240)).Cast<XmlNode>().ToList())
                {
                    long routeNumber = GetLongAttribute(existingRoute, StringTable.Lookup(114446825));
                    // FormatKey joins the decision and route numbers with two spaces, so decision
                    // 3 route 12 becomes "3  12". A route whose key is not produced by the
                    // filtered detectors is dropped.
                    if (!knownRouteKeys.Contains(FormatKey(decisionNumber, routeNumber)))
                    {
                        existingRoutes.RemoveChild(existingRoute);
                    }
                    else
                    {
                        // Surviving routes must reference a valid route id, otherwise
                        // RemapDistanceAttribute throws. Their distance attribute is converted to
                        // segment-local form.
                        RemapDistanceAttribute(existingRoute, "fromLinkNoTo", StringTable.Lookup(114506853), timeSlicedVolumes, validRouteIds);
                        result.gfi(result.gfi() + 1);
                    }
                }
            }

            // A decision with no routes container, or with every route removed, is deleted. Only
            // decisions that still have at least one route are indexed for reuse, so the routes
            // lookup further down is never null.
            if (existingRoutes == null || existingRoutes.SelectSingleNode(StringTable.Lookup(114554240)) == null)
            {
                decisionsNode.RemoveChild(existingDecision);
            }
            else
            {
                RemapDistanceAttribute(existingDecision, StringTable.Lookup(114327379), StringTable.Lookup(114512404), timeSlicedVolumes, validRouteIds);
                decisionsByNumber[decisionNumber] = existingDecision;
            }
        }

        foreach (var group in timeSlicedVolumes.Controllers.GroupBy(controller => GetGroupKey(timeSlicedVolumes, controller)))
        {
            var controllers = group.ToList();
            var first = controllers[0];
            XmlNode decision = null;
            // An existing decision is reused only when the first controller's uwv() has no value
            // and uws() is not empty. Otherwise a new decision is always created, even if a
            // decision with the same number exists.
            if (!first.uwv().HasValue && first.uws().Count > 0)
            {
                decisionsByNumber.TryGetValue(first.uws()[0].l1lilliIililI, out decision);
            }

            XmlNode routes;
            long routeSerial;
            if (decision != null)
            {
                routes = decision.SelectSingleNode(StringTable.Lookup(114554289));
                // Routes appended to a reused decision continue after its highest route number, so
                // existing routes 1..4 are followed by 5, 6 and so on.
                routeSerial = routes.SelectNodes(StringTable.Lookup(114554240)).Cast<XmlNode>()
                    .Select(NodeChildIdSelector).DefaultIfEmpty(0L).Max();
            }
            else
            {
                decision = document.CreateElement(StringTable.Lookup(114553940));
                SetAttribute(decision, StringTable.Lookup(114506288), HasNumericToken(first.VehicleClasses) ? StringTable.Lookup(114445597) : "MIT");
                SetAttribute(decision, "class", "MIT");
                SetAttribute(decision, StringTable.Lookup(114503077), StringTable.Lookup(114445597));
                SetAttribute(decision, StringTable.Lookup(114327379), first.uwt().ToString(CultureInfo.InvariantCulture));
                SetAttribute(decision, "comment", StringTable.Lookup(114554343));
                SetAttribute(decision, StringTable.Lookup(114446825), (++decisionSerial).ToString(CultureInfo.InvariantCulture));
                // The new decision's position is MapDistance of the first controller's uwt() and
                // uwu(); it throws when no segment covers that distance.
                SetAttribute(decision, StringTable.Lookup(114512404), FormatDouble(MapDistance(timeSlicedVolumes, first.uwt(), first.uwu())));
                SetAttribute(decision, StringTable.Lookup(114503101), StringTable.Lookup(114479489));
                AppendVehicleClasses(document, decision, first.VehicleClasses);
                routes = document.CreateElement(StringTable.Lookup(114554289));
                decision.AppendChild(routes);
                decisionsNode.AppendChild(decision);
                // A new decision has no routes yet, so its route numbering starts at 1.
                routeSerial = 0L;
            }

            foreach (var controller in controllers)
            {
                // Each controller's path is validated before any of it is written, so a bad path
                // throws instead of producing a partial route.
                ValidateControllerPath(controller, validRouteIds);
                var routeElement = document.CreateElement(StringTable.Lookup(114554240));
                SetAttribute(routeElement, "fromLinkNoTo", controller.uwy().ToString(CultureInfo.InvariantCulture));
                SetAttribute(routeElement, StringTable.Lookup(114506853), FormatDouble(MapDistance(timeSlicedVolumes, controller.uwy(), controller.uwz())));
                SetAttribute(routeElement, StringTable.Lookup(114507085), string.Empty);
                SetAttribute(routeElement, "comment", StringTable.Lookup(114554319) + controller.ii1i1i1IIlll);
                SetAttribute(routeElement, StringTable.Lookup(114446825), (++routeSerial).ToString(CultureInfo.InvariantCulture));
                SetAttribute(routeElement, StringTable.Lookup(114510686), FormatPairs(controller.uwx()));

                // After validation the path starts with uwt() and ends with uwy(). Both ends are
                // stripped, so [5,12,17,9] becomes 12,17 in relativeFlows. A two-element path
                // [5,9] leaves nothing, and no relativeFlows element is added.
                var path = controller.uww().ToList();
                if (path.Count > 0 && path[0] == controller.uwt())
                {
                    path.RemoveAt(0);
                }

                if (path.Count > 0 && path[path.Count - 1] == controller.uwy())
                {
                    path.RemoveAt(path.Count - 1);
                }

                if (path.Count > 0)
                {
                    var linksElement = document.CreateElement("relativeFlows");
                    foreach (long linkNumber in path)
                    {
                        var linkElement = document.CreateElement("relativeFlow");
                        SetAttribute(linkElement, "fromLinkNo", linkNumber.ToString(CultureInfo.InvariantCulture));
                        linksElement.AppendChild(linkElement);
                    }

                    routeElement.AppendChild(linksElement);
                }

                routes.AppendChild(routeElement);
                result.gfj(result.gfj() + 1);
            }
        }
    }

    /// <summary>
    /// Writes one relativeFlow child per vehicle-class token under a container element. When the
    /// string has no tokens that pass the filter, no container is added at all.
    /// </summary>
    private static void AppendVehicleClasses(XmlDocument document, XmlNode decision, string vehicleClasses)
    {
        string[] classes = Tokenize(vehicleClasses).Where(NonEmptyTokenFilter).ToArray();
        if (classes.Length == 0)
        {
            return;
        }

        var classesElement = document.CreateElement(StringTable.Lookup(114554175));
        foreach (string vehicleClass in classes)
        {
            var classElement = document.CreateElement("relativeFlow");
            SetAttribute(classElement, "fromLinkNo", vehicleClass);
            classesElement.AppendChild(classElement);
        }

        decision.AppendChild(classesElement);
    }

    /// <summary>
    /// Returns true when at least one token passes HasNumericTokenFilter; the result chooses the
    /// value written to the new decision's first attribute.
    /// </summary>
    private static bool HasNumericToken(string value)
    {
        return Tokenize(value).Any(HasNumericTokenFilter);
    }

    /// <summary>
    /// Splits on spaces, commas and semicolons and drops empty pieces, so "10, 20;;30" gives 10, 20
    /// and 30. A null input yields an empty sequence.
    /// </summary>
    private static IEnumerable<string> Tokenize(string value)
    {
        return (value ?? string.Empty).Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Joins the formatted pairs with the separator from the string table; an empty sequence gives
    /// an empty string.
    /// </summary>
    private static string FormatPairs(IEnumerable<KeyValuePair<int, double>> pairs)
    {
        return string.Join(StringTable.Lookup(114315561), pairs.Select(PairFormatter));
    }

    /// <summary>
    /// Requires a non-empty path that starts at uwt() and ends at uwy(), with every link id in the
    /// known set. Each failure throws with the controller's ii1i1i1IIlll in the message.
    /// </summary>
    private static void ValidateControllerPath(ControllerItem controller, ISet<long> knownIds)
    {
        if (controller.uww().Count == 0
            || controller.uww()[0] != controller.uwt()
            || controller.uww()[controller.uww().Count - 1] != controller.uwy())
        {
            throw new InvalidOperationException(StringTable.Lookup(114554126) + controller.ii1i1i1IIlll + StringTable.Lookup(114315568));
        }

        if (controller.uww().Any(id => !knownIds.Contains(id)))
        {
            throw new InvalidOperationException(StringTable.Lookup(114554177) + controller.ii1i1i1IIlll + StringTable.Lookup(114315568));
        }
    }

    /// <summary>
    /// Replaces the analysisRouteDynamic entries under a timed-entries container. Existing entries
    /// whose id is not produced by the filtered zones are removed. Then one new entry is created
    /// per zone group, in ascending key order, listing the group's segments by time.
    /// </summary>
    private static void RewriteTimedEntries(XmlDocument document, NetworkData2 timeSlicedVolumes, ConversionReport result)
    {
        var vehicleRoutingElement = document.SelectSingleNode(StringTable.Lookup(114554507));
        if (vehicleRoutingElement == null)
        {
            vehicleRoutingElement = document.CreateElement(StringTable.Lookup(114554606));
            document.DocumentElement.AppendChild(vehicleRoutingElement);
        }

        var routeIds = new HashSet<string>(
            timeSlicedVolumes.Zones.Where(TimedEntryFilter)
                .Select(TimedEntryNameSelector),
            StringComparer.Ordinal);
        // New entries continue after the highest existing number, which is taken before the
        // removals below, so numbers of removed entries are not reused.
        int analysisSerial = vehicleRoutingElement.SelectNodes("analysisRouteDynamic").Cast<XmlNode>()
            .Select(NodeIntSelector).DefaultIfEmpty(0).Max();

        foreach (XmlNode existingRoute in vehicleRoutingElement.SelectNodes("analysisRouteDynamic").Cast<XmlNode>().ToList())
        {
            string routeId = existingRoute.Attributes?[StringTable.Lookup(114446825)]?.Value ?? string.Empty;
            if (!routeIds.Contains(routeId))
            {
                vehicleRoutingElement.RemoveChild(existingRoute);
                result.gfg(StringTable.Lookup(114554606));
            }
        }

        // Groups are ordered by key so that the numbering follows the key order: keys 7, 3 and 5
        // receive consecutive numbers in the order 3, 5, 7.
        foreach (var group in timeSlicedVolumes.Zones.Where(TimedEntryNumericFilter)
                     .GroupBy(TimedEntryKeySelector)
                     .OrderBy(item => item.Key))
        {
            // A single flagged zone in a group aborts the whole conversion before anything is
            // written for that group.
            if (group.Any(TimedEntryFlagFilter))
            {
                throw new InvalidOperationException("Route measurement " + group.Key.ToString() + StringTable.Lookup(114315568));
            }

            var routeNode = document.CreateElement("analysisRouteDynamic");
            SetAttribute(routeNode, "class", "MIT");
            SetAttribute(routeNode, StringTable.Lookup(114327379), group.Key.ToString(CultureInfo.InvariantCulture));
            SetAttribute(routeNode, "comment", "Route measurement " + group.Key.ToString());
            SetAttribute(routeNode, StringTable.Lookup(114446825), (++analysisSerial).ToString(CultureInfo.InvariantCulture));
            var routeListNode = document.CreateElement("fromLinkNoList");
            foreach (var segment in group.OrderBy(TimedEntryTimeSelector))
            {
                var routeElement = document.CreateElement("fromLinkNo");
                SetAttribute(routeElement, StringTable.Lookup(114510549), segment.vie() ? StringTable.Lookup(114445597) : "MIT");
                // StartTime is scaled by 1000 and rounded by Convert.ToInt64, so 12.5 becomes
                // 12500 and is prefixed with the string-table value.
                SetAttribute(routeElement, StringTable.Lookup(114510575), StringTable.Lookup(114497329) + Convert.ToInt64(segment.StartTime * 1000f).ToString(CultureInfo.InvariantCulture));
                SetAttribute(routeElement, StringTable.Lookup(114510531), segment.kvv().ToString(CultureInfo.InvariantCulture));
                // A blank vif() is written as "NONE" so that the attribute is never empty.
                SetAttribute(routeElement, "fromNode", string.IsNullOrWhiteSpace(segment.vif()) ? "NONE" : segment.vif());
                SetAttribute(routeElement, StringTable.Lookup(114510380), FormatDouble(segment.Volume));
                routeListNode.AppendChild(routeElement);
            }
            routeNode.AppendChild(routeListNode);
            vehicleRoutingElement.AppendChild(routeNode);
            result.gfk(result.gfk() + 1);
        }
    }

    /// <summary>
    /// Handles every network container that RewriteKnownContainers does not process. Each child
    /// element is kept only if RemapElement validates and remaps all of its link references;
    /// failing elements are removed and counted.
    /// </summary>
    private static void RemoveInvalidElements(XmlNode networkElement, NetworkData2 timeSlicedVolumes, ISet<long> validRouteIds, ConversionReport result)
    {
        // This set holds every container name from RewriteKnownContainers plus a few others, so no
        // container is processed by both methods.
        var ignoredNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "nodes",
            StringTable.Lookup(114554606),
            "vehicleRouting",
            StringTable.Lookup(114554462),
            StringTable.Lookup(114554806),
            StringTable.Lookup(114554766),
            StringTable.Lookup(114554780),
            StringTable.Lookup(114554860),
            StringTable.Lookup(114554824),
            StringTable.Lookup(114554662),
            StringTable.Lookup(114554678),
            StringTable.Lookup(114554641)
        };

        foreach (XmlNode container in networkElement.ChildNodes.Cast<XmlNode>()
                     .Where(node => !IsNamedElement(node, ignoredNames)))
        {
            // The children are copied with ToList because failing elements are removed while the
            // loop runs; RemapElement may already have changed attributes of an element before it
            // is rejected.
            foreach (XmlNode linkElement in container.ChildNodes.Cast<XmlNode>().Where(ElementFilter).ToList())
            {
                if (RemapElement(linkElement, timeSlicedVolumes, validRouteIds))
                {
                    continue;
                }

                container.RemoveChild(linkElement);
                result.gfh(result.gfh() + 1);
                result.gfg(container.Name);
            }
        }
    }

    /// <summary>
    /// Filters the children of each listed container that is present. An element survives only if
    /// all the checks that apply to its container pass. The checks short-circuit in order: the
    /// override check for one container, lane coverage for three containers, and then RemapElement
    /// for all of them.
    /// </summary>
    private static void RewriteKnownContainers(XmlNode networkElement, NetworkData2 timeSlicedVolumes, ISet<long> validRouteIds, ConversionReport result)
    {
        var containerNames = new[]
        {
            StringTable.Lookup(114554462),
            StringTable.Lookup(114554806),
            StringTable.Lookup(114554766),
            StringTable.Lookup(114554780),
            StringTable.Lookup(114554860),
            StringTable.Lookup(114554824),
            StringTable.Lookup(114554662),
            StringTable.Lookup(114554678),
            StringTable.Lookup(114554641)
        };

        foreach (var containerName in containerNames)
        {
            var container = networkElement.SelectSingleNode(containerName);
            if (container == null)
            {
                continue;
            }

            foreach (XmlNode linkElement in container.ChildNodes.Cast<XmlNode>().Where(NamedElementFilter).ToList())
            {
                // Only the container matched here goes through RewriteOverride, which can rewrite
                // attributes even if a later check then removes the element.
                bool referencesValidNetwork = !string.Equals(containerName, StringTable.Lookup(114554641), StringComparison.OrdinalIgnoreCase) || RewriteOverride(linkElement, validRouteIds, result);
                // Because && short-circuits, RemapElement does not run once an earlier check has
                // failed; the element is removed without its distances being remapped.
                bool keep = referencesValidNetwork && IsLaneRangeCovered(linkElement, timeSlicedVolumes, containerName) && RemapElement(linkElement, timeSlicedVolumes, validRouteIds);
                if (keep)
                {
                    continue;
                }

                container.RemoveChild(linkElement);
                result.gfh(result.gfh() + 1);
                result.gfg(containerName);
            }
        }
    }

    /// <summary>
    /// For three of the containers, the element needs a link id, a start position and a length.
    /// Both the start and start+length must fall inside some volume segment of that link. For start
    /// 40 and length 25, the distances 40 and 65 are checked, and they may be covered by different
    /// segments.
    /// </summary>
    private static bool IsLaneRangeCovered(XmlNode linkElement, NetworkData2 timeSlicedVolumes, string containerName)
    {
        if (!string.Equals(containerName, StringTable.Lookup(114554462), StringComparison.OrdinalIgnoreCase)
            && !string.Equals(containerName, StringTable.Lookup(114554780), StringComparison.OrdinalIgnoreCase)
            && !string.Equals(containerName, StringTable.Lookup(114554824), StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var linkNumber = linkElement.Attributes?[StringTable.Lookup(114512410)];
        var laneNumber = linkElement.Attributes?[StringTable.Lookup(114511206)];
        var positionAttribute = linkElement.Attributes?[StringTable.Lookup(114512404)];
        var lengthAttribute = linkElement.Attributes?["startdistanceTo"];
        // Missing the link id, the position or the length counts as not covered, so the element is
        // removed.
        if ((linkNumber == null && laneNumber == null) || positionAttribute == null || lengthAttribute == null)
        {
            return false;
        }

        string[] parts = linkNumber == null ? null : linkNumber.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // The space-separated form needs at least two tokens with a numeric first token. The plain
        // form is used only when that form is absent.
        if (parts != null && (parts.Length < 2 || !long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out long laneLinkId)))
        {
            return false;
        }

        if (parts == null && !long.TryParse(laneNumber.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long explicitLinkId))
        {
            return false;
        }

        double start = ParseDouble(positionAttribute.Value);
        // A negative length is clamped to 0, so only the start position is then checked twice.
        double length = Math.Max(0, ParseDouble(lengthAttribute.Value));
        return TryMapDistance(timeSlicedVolumes, parts == null ? long.Parse(laneNumber.Value, NumberStyles.Integer, CultureInfo.InvariantCulture) : long.Parse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture), start, out _)
               && TryMapDistance(timeSlicedVolumes, parts == null ? long.Parse(laneNumber.Value, NumberStyles.Integer, CultureInfo.InvariantCulture) : long.Parse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture), start + length, out _);
    }

    /// <summary>
    /// Accepts the element only if both of its main id attributes parse and are valid route ids. In
    /// that case its two secondary attributes are redirected to those ids wherever they point to an
    /// unknown link.
    /// </summary>
    private static bool RewriteOverride(XmlNode decisionNode, ISet<long> validRouteIds, ConversionReport result)
    {
        if (!TryGetLongAttribute(decisionNode, StringTable.Lookup(114513558), out long linkId)
            || !TryGetLongAttribute(decisionNode, StringTable.Lookup(114513646), out long laneLinkId)
            || !validRouteIds.Contains(linkId) || !validRouteIds.Contains(laneLinkId))
        {
            return false;
        }

        ReplaceUnknownLink(decisionNode, StringTable.Lookup(114552870), linkId, validRouteIds, result);
        ReplaceUnknownLink(decisionNode, StringTable.Lookup(114552885), laneLinkId, validRouteIds, result);
        return true;
    }

    /// <summary>
    /// Overwrites the attribute with linkId only when it holds a positive id that is not in the
    /// valid set. A missing, unparsable, zero or negative, or already valid value is left as it is.
    /// Each replacement is counted in gfl.
    /// </summary>
    private static void ReplaceUnknownLink(XmlNode node, string attributeName, long linkId, ISet<long> validRouteIds, ConversionReport result)
    {
        var attribute = node.Attributes?[attributeName];
        if (attribute == null
            || !long.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long referencedLinkId)
            || referencedLinkId <= 0
            || validRouteIds.Contains(referencedLinkId))
        {
            return;
        }

        attribute.Value = linkId.ToString(CultureInfo.InvariantCulture);
        result.gfl(result.gfl() + 1);
    }

    /// <summary>
    /// Walks the element and all of its descendants, checking every attribute that
    /// TryGetLinkReference recognises. Any positive id outside the valid set rejects the element.
    /// On a node that carries the distance attribute, the distance is remapped into segment-local
    /// form, and a distance that no segment covers also rejects the element.
    /// </summary>
    private static bool RemapElement(XmlNode linkElement, NetworkData2 timeSlicedVolumes, ISet<long> validRouteIds)
    {
        foreach (XmlNode descendant in Descendants(linkElement))
        {
            foreach (XmlAttribute attribute in descendant.Attributes?.Cast<XmlAttribute>() ?? Enumerable.Empty<XmlAttribute>())
            {
                if (!TryGetLinkReference(descendant, attribute, out long attributeLinkId))
                {
                    continue;
                }

                // Ids of zero or below are skipped rather than rejected.
                if (attributeLinkId <= 0)
                {
                    continue;
                }

                if (!validRouteIds.Contains(attributeLinkId))
                {
                    return false;
                }

                var startDistance = descendant.Attributes?[StringTable.Lookup(114512404)];
                if (startDistance == null)
                {
                    continue;
                }

                if (!TryMapDistance(timeSlicedVolumes, attributeLinkId, ParseDouble(startDistance.Value), out double mappedDistance))
                {
                    return false;
                }

                startDistance.Value = FormatDouble(mappedDistance);
            }
        }

        return true;
    }

    /// <summary>
    /// Decides whether an attribute holds a link id and parses it. Names in LinkAttributeNames must
    /// hold a plain integer. The space-separated attribute needs at least two tokens and uses the
    /// first one. Any other attribute is considered only under the parent-element conditions below.
    /// </summary>
    private static bool TryGetLinkReference(XmlNode node, XmlAttribute attribute, out long linkId)
    {
        linkId = 0;

        if (LinkAttributeNames.Contains(attribute.Name))
        {
            return long.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out linkId);
        }

        if (string.Equals(attribute.Name, StringTable.Lookup(114512410), StringComparison.OrdinalIgnoreCase))
        {
            string[] decisionParts = attribute.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return decisionParts.Length > 1 && long.TryParse(decisionParts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out linkId);
        }

        bool isRelativeFlowNumber = string.Equals(node.Name, "relativeFlow", StringComparison.OrdinalIgnoreCase)
                                    && string.Equals(node.ParentNode?.Name, "relativeFlows", StringComparison.OrdinalIgnoreCase);
        bool isMeasurementNumber = string.Equals(node.Name, "measurement", StringComparison.OrdinalIgnoreCase)
                                   && (string.Equals(node.ParentNode?.Name, "decisionData", StringComparison.OrdinalIgnoreCase)
                                       || string.Equals(node.ParentNode?.Name, "measurements", StringComparison.OrdinalIgnoreCase));
        if (!string.Equals(attribute.Name, "fromLinkNo", StringComparison.OrdinalIgnoreCase)
            || !isRelativeFlowNumber && !isMeasurementNumber)
        {
            return false;
        }

        var parts = attribute.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        return long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out linkId);
    }

    /// <summary>
    /// Yields the node itself and then every descendant, depth first, using an explicit stack
    /// instead of recursion. Children are pushed in document order and therefore popped in reverse
    /// order. Because the enumeration is lazy, callers may change attribute values but not the tree
    /// shape while iterating.
    /// </summary>
    private static IEnumerable<XmlNode> Descendants(XmlNode node)
    {
        var visit = new Stack<XmlNode>();
        visit.Push(node);

        while (visit.Count > 0)
        {
            var current = visit.Pop();
            yield return current;

            foreach (XmlNode child in current.ChildNodes)
            {
                visit.Push(child);
            }
        }
    }

    /// <summary>
    /// Final check over the whole network subtree: every recognised positive link id must be valid,
    /// and any distance attribute on the same node must not be below -0.01 after remapping. Either
    /// failure throws before Save runs.
    /// </summary>
    private static void VerifyReferences(XmlNode networkElement, NetworkData2 timeSlicedVolumes, ISet<long> validRouteIds)
    {
        foreach (XmlNode node in Descendants(networkElement))
        {
            foreach (XmlAttribute attribute in node.Attributes?.Cast<XmlAttribute>() ?? Enumerable.Empty<XmlAttribute>())
            {
                if (!TryGetLinkReference(node, attribute, out long attributeLinkId) || attributeLinkId <= 0)
                {
                    continue;
                }

                if (!validRouteIds.Contains(attributeLinkId))
                {
                    throw new InvalidDataException("Netfiles reference route " + attributeLinkId.ToString() + " as " + node.Name + StringTable.Lookup(114315568));
                }

                var startDistance = node.Attributes?[StringTable.Lookup(114512404)];
                if (startDistance != null && ParseDouble(startDistance.Value) < -0.01)
                {
                    throw new InvalidDataException("Route " + attributeLinkId.ToString() + StringTable.Lookup(114315568));
                }
            }
        }
    }

    /// <summary>
    /// Requires the id attribute to exist and be a valid route; otherwise GetLongAttribute or the
    /// check below throws. The distance attribute is optional, but when present it must be covered
    /// by a segment and is rewritten in segment-local form.
    /// </summary>
    private static void RemapDistanceAttribute(XmlNode node, string attributeName, string attributeValue, NetworkData2 timeSlicedVolumes, ISet<long> validRouteIds)
    {
        long linkId = GetLongAttribute(node, attributeName);
        if (!validRouteIds.Contains(linkId))
        {
            throw new InvalidOperationException(node.Name + " references route " + linkId.ToString() + StringTable.Lookup(114315568));
        }

        var distanceAttribute = node.Attributes?[attributeValue];
        if (distanceAttribute == null)
        {
            return;
        }

        if (!TryMapDistance(timeSlicedVolumes, linkId, ParseDouble(distanceAttribute.Value), out double mappedDistance))
        {
            throw new InvalidOperationException(node.Name + " has no covering route volume for route " + linkId.ToString() + StringTable.Lookup(114315568));
        }

        distanceAttribute.Value = FormatDouble(mappedDistance);
    }

    /// <summary>
    /// A throwing wrapper around TryMapDistance, used where a new attribute must receive a mapped
    /// value.
    /// </summary>
    private static double MapDistance(NetworkData2 sourceVolumes, long linkId, double inputDistance)
    {
        if (!TryMapDistance(sourceVolumes, linkId, inputDistance, out double mappedDistance))
        {
            throw new InvalidOperationException("Route " + FormatDouble(inputDistance) + " start distance could not be mapped to route " + linkId.ToString() + ".");
        }

        return mappedDistance;
    }

    /// <summary>
    /// Finds the first segment of the link whose [StartDistance - 0.01, EndDistance + 0.01] range
    /// contains the distance and returns the distance measured from that segment's start. A segment
    /// from 100 to 250 maps 180 to 80, and 99.995 to 0 through the floor at zero. When the link or
    /// a covering segment is missing, it returns false and passes the input through unchanged.
    /// </summary>
    private static bool TryMapDistance(NetworkData2 sourceVolumes, long linkId, double inputDistance, out double mappedDistance)
    {
        if (!sourceVolumes.GetLinkLookup().TryGetValue(linkId, out var segments))
        {
            mappedDistance = inputDistance;
            return false;
        }

        var matchingSegment = segments.FirstOrDefault(item => inputDistance >= item.StartDistance - 0.01 && inputDistance <= item.EndDistance + 0.01);
        if (matchingSegment == null)
        {
            mappedDistance = inputDistance;
            return false;
        }

        mappedDistance = Math.Max(0, inputDistance - matchingSegment.StartDistance);
        return true;
    }

    private static string FormatKey(long fromLinkNo, long fromLane)
    {
        return fromLinkNo.ToString(CultureInfo.InvariantCulture) + "  " + fromLane.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A missing attribute throws InvalidDataException naming the element and the attribute; a
    /// non-integer value throws from long.Parse.
    /// </summary>
    private static long GetLongAttribute(XmlNode node, string attributeName)
    {
        var attribute = node.Attributes?[attributeName];
        if (attribute == null)
        {
            throw new InvalidDataException(node.Name + " is missing " + attributeName + ".");
        }

        return ParseLong(attribute.Value);
    }

    /// <summary>
    /// Returns false, with value 0, when the attribute is missing or is not an invariant-culture
    /// integer.
    /// </summary>
    private static bool TryGetLongAttribute(XmlNode node, string attributeName, out long value)
    {
        value = 0;
        var attribute = node.Attributes?[attributeName];
        return attribute != null && long.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    private static long ParseLong(string value)
    {
        return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Uses the invariant culture, so "12.5" parses the same in every locale. NumberStyles.Float
    /// also accepts exponents such as "1e3".
    /// </summary>
    private static double ParseDouble(string value)
    {
        return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes invariant-culture numbers without trailing zeros or group separators, so 80.0 becomes
    /// "80" and 12.50 becomes "12.5".
    /// </summary>
    private static string FormatDouble(double value)
    {
        return value.ToString("0.############################", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Creates the attribute when it is missing. A null value is stored as an empty string, so the
    /// attribute is always present afterwards.
    /// </summary>
    private static void SetAttribute(XmlNode node, string attributeName, string value)
    {
        var attribute = node.Attributes?[attributeName];
        if (attribute == null)
        {
            attribute = node.OwnerDocument.CreateAttribute(attributeName);
            node.Attributes.Append(attribute);
        }

        attribute.Value = value ?? string.Empty;
    }

    /// <summary>
    /// Writes the document to a uniquely named temporary file next to the destination and re-parses
    /// it. Only then does it overwrite the destination. The temporary file is deleted whether or
    /// not this succeeds.
    /// </summary>
    private static void Save(XmlDocument document, string destinationPath)
    {
        string destinationFullPath = Path.GetFullPath(destinationPath);
        string destinationDirectory = Path.GetDirectoryName(destinationFullPath);
        // Missing destination folders are created first, so a new output directory does not make
        // the write fail.
        Directory.CreateDirectory(destinationDirectory);
        string temporaryPath = Path.Combine(destinationDirectory, Path.GetFileName(destinationFullPath) + StringTable.Lookup(114315568) + Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            var settings = new XmlWriterSettings
            {
                Encoding = new System.Text.UTF8Encoding(false),
                Indent = false,
                NewLineHandling = NewLineHandling.None
            };
            using (var writer = XmlWriter.Create(temporaryPath, settings))
            {
                document.Save(writer);
            }

            var validation = new XmlDocument();
            // If the written file does not parse, Load throws before the copy, so the destination
            // keeps its previous contents.
            validation.Load(temporaryPath);
            File.Copy(temporaryPath, destinationPath, true);
        }
        finally
        {
            if (File.Exists(temporaryPath))
            {
                File.Delete(temporaryPath);
            }
        }
    }
}
