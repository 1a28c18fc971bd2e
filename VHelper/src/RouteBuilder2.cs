/*
 * Finds, for a chosen set of links in a simulation network, the outside links that need an
 * external unlinking point, and builds a labelled description for each. The public overloads wrap
 * a single list into layers or pass null for added arguments, then forward to a fuller overload.
 * collectUnlinking walks upstream from connectors feeding the included links and keeps the stretch
 * lying downstream of valid priority points. It checks each branch leaving that stretch with
 * proposalValidation, then builds an element through candidateNode and collectDescription, which
 * reads a heading off the road where it meets an intersection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class RouteBuilder2
{
	/// <summary>
	/// Compute external unlinking points for a set of subnetworks, may differ from extraction, only for description
	/// </summary>
	/// <param name="candidate">Network which is being extracted from</param>
	/// <param name="subnetworkLinks">List of links which will be present in any generated output network</param>
	/// <param name="clampMask">Links in fence outside of box that should be treated as non valid for entrances (likely all vertical links as rotated ramps preferable then)</param>
	/// <param name="problem">Any problem reported as part of the extraction process</param>
	/// <returns>Values to include into connectivity file</returns>
	internal static List<NetworkElement> BuildRoutes(VHelper.VISSIMNetwork candidate, IList<long> subnetworkLinks, ISet<long> clampMask, out string problem)
	{
		// Wraps the list as a one-element sequence of layers; problem comes straight from the
		// forwarded call.
		return BuildRoutes(candidate, new[] { subnetworkLinks }, clampMask, out problem);
	}

	/// <summary>
	/// Compute external unlinking points for a set of subnetworks, may differ from extraction, only for description
	/// </summary>
	/// <param name="candidate">Network which is being extracted from</param>
	/// <param name="layeredLinks">List of sets of links which will be present independently in any generated output networks</param>
	/// <param name="clampMask">Links in fence outside of box that should be treated as non valid for entrances (likely all vertical links as rotated ramps preferable then)</param>
	/// <param name="problem">Any problem reported as part of the extraction process</param>
	/// <returns>Values to include into connectivity file</returns>
	internal static List<NetworkElement> BuildRoutes(VHelper.VISSIMNetwork candidate, IEnumerable<IList<long>> layeredLinks, ISet<long> clampMask, out string problem)
	{
		// Forwards with alternativeMask null.
		return BuildRoutes(candidate, layeredLinks, clampMask, null, out problem);
	}

	/// <summary>
	/// Compute external unlinking points for a set of subnetworks, may differ from extraction, only for description
	/// </summary>
	/// <param name="candidate">Network which is being extracted from</param>
	/// <param name="layeredLinks">List of sets of links which will be present independently in any generated output networks</param>
	/// <param name="clampMask">Links in fence outside of box that should be treated as non valid for entrances (likely all vertical links as rotated ramps preferable then)</param>
	/// <param name="problem">Any problem reported as part of the extraction process</param>
	/// <returns>Values to include into connectivity file</returns>
	internal static List<NetworkElement> BuildRoutes(VHelper.VISSIMNetwork candidate, IEnumerable<IList<long>> layeredLinks, ISet<long> clampMask, ISet<long> alternativeMask, out string problem)
	{
		// Forwards with null as the added argument.
		return BuildRoutes(candidate, layeredLinks, clampMask, alternativeMask, null, out problem);
	}

	/// <summary>
	/// Compute external unlinking points for a set of subnetworks, may differ from extraction, only for description
	/// </summary>
	/// <param name="candidate">Network which is being extracted from</param>
	/// <param name="layeredLinks">List of sets of links which will be present independently in any generated output networks</param>
	/// <param name="clampMask">Links in fence outside of box that should be treated as non valid for entrances (likely all vertical links as rotated ramps preferable then)</param>
	/// <param name="alternativeMask">Nodes the layers pass through; the ingress and egress points take their description from them</param>
	/// <param name="requestedRequirement">Links which are in any of the listed subnetworks being explored</param>
	/// <param name="problem">Any problem reported as part of the extraction process</param>
	/// <returns>Values to include into connectivity file</returns>
	internal static List<NetworkElement> BuildRoutes(VHelper.VISSIMNetwork candidate, IEnumerable<IList<long>> layeredLinks, ISet<long> clampMask, ISet<long> alternativeMask, ISet<long> requestedRequirement, out string problem)
	{
		var problems = new List<string>();
		var mask = clampMask ?? new HashSet<long>();
		var layers = (layeredLinks ?? Enumerable.Empty<IList<long>>()).Where(layer => layer != null && layer.Count > 0).ToList();
		var nodes = (alternativeMask ?? new HashSet<long>()).OrderBy(id => id)
			.Select(id => candidate.Nodes != null && candidate.Nodes.TryGetValue(id, out var node) ? node : null)
			.Where(node => node != null && node.Points != null && node.Points.Count >= 3).ToList();

		// each layer enters on the link its first item starts from and leaves on the link its last item ends on
		var ends = new List<NetworkElement>();
		foreach (var layer in layers)
		{
			var ingressLink = terminalLink(candidate, layer.First(), true);
			var egressLink = terminalLink(candidate, layer.Last(), false);
			if (!candidate.Links.ContainsKey(ingressLink) || !candidate.Links.ContainsKey(egressLink))
			{
				problems.Add("Link sequence " + string.Join(" ", layer) + " does not start and end on links of the network.");
				continue;
			}
			if (mask.Contains(ingressLink))
			{
				problems.Add("Entry link " + ingressLink + " lies in the excluded links.");
			}
			if (!ends.Any(found => found.LinkId == ingressLink && found.AcceptsOrigin()))
			{
				ends.Add(candidateNode(candidate, ingressLink, true, layerNode(candidate, nodes, layer, ingressLink, true), layer, null));
			}
			if (!ends.Any(found => found.LinkId == egressLink && found.AcceptsDestination()))
			{
				ends.Add(candidateNode(candidate, egressLink, false, layerNode(candidate, nodes, layer, egressLink, false), layer, null));
			}
		}

		// each layer is present on its own: the others' ends are its priority points
		var result = new List<NetworkElement>(ends);
		foreach (var layer in layers)
		{
			var includedLinks = new HashSet<long>(layer.Select(id => terminalLink(candidate, id, true)).Concat(layer.Select(id => terminalLink(candidate, id, false))).Concat(layer));
			foreach (var proposal in collectUnlinking(candidate, includedLinks, mask, ends, requestedRequirement))
			{
				if (!result.Any(found => found.LinkId == proposal.LinkId))
				{
					result.Add(proposal);
				}
			}
		}

		problem = problems.Count == 0 ? null : string.Join(Environment.NewLine, problems);
		return result;
	}

	/// <summary>
	/// Node a layer enters (ingress: the node at the end of its entry link) or leaves (egress: the
	/// node at the start of its exit link); failing that, the first node holding a link of the
	/// sequence, scanning forward for ingress and backward for egress.
	/// </summary>
	private static Intersection layerNode(VHelper.VISSIMNetwork network, IList<Intersection> nodes, IList<long> sequence, long onlink, bool ingress)
	{
		var road = network.Links[onlink];
		var polyline = road.GetPolyline();
		if (polyline != null && polyline.Count > 0)
		{
			var point = ingress ? polyline[polyline.Count - 1] : polyline[0];
			var inside = nodes.FirstOrDefault(node => isWithin(point, node.Points));
			if (inside != null)
			{
				return inside;
			}
		}
		var itt = ingress ? sequence.AsEnumerable() : sequence.Reverse();
		return itt.Select(link => nodes.FirstOrDefault(node => node.LinkDelays != null && node.LinkDelays.ContainsKey(link))).FirstOrDefault(node => node != null);
	}

	/// <summary>
	/// Compute external unlinking points for a set of subnetworks, may differ from extraction, only for description
	/// </summary>
	/// <param name="network">Network which is being extracted from</param>
	/// <param name="includedLinks">List of links which will be present in any generated output network</param>
	/// <param name="clampMask">Links in fence outside of box that should be treated as non valid for entrances (likely all vertical links as rotated ramps preferable then)</param>
	/// <param name="priorityUnlinking">Descriptions which would automatically denote a real external unlinking point, used as a way to grant one-off entries where needed for some ramps</param>
	/// <param name="requestedRequirement">Links which are in any of the listed subnetworks being explored, useful for auto-exploration of exits which have otherwise no way to know</param>
	/// <returns>Values to include into connectivity file</returns>
	private static List<NetworkElement> collectUnlinking(VHelper.VISSIMNetwork network, ISet<long> includedLinks, ISet<long> clampMask, IList<NetworkElement> priorityUnlinking, ISet<long> requestedRequirement)
	{
		// requested in either mode as far as we're concerned
		var requested = new Func<long, bool>(link => requestedRequirement != null && requestedRequirement.Contains(link) && !clampMask.Contains(link));
		// priority unlinking points might just be bogus because they move towards a requested network or clamp mask, which is harmless, though we'll compute these as part of the unlinking step now
		var validPriorities = new Func<NetworkElement, bool>(proposed => proposed.AcceptsDestination() && !requested.Invoke(proposed.LinkId));
		// thought ahead to lookup tables for performance
		var activeConnectors = network.Connectors.Values.Where(con => con != null).ToLookup(con => con.StartTick());
		// Null connector entries are dropped. activeConnectors groups connectors by the link they
		// leave and this one by the link they enter; a missing key gives an empty sequence, so the
		// walks below need no key checks.
		var reverseConnectors = network.Connectors.Values.Where(con => con != null).ToLookup(con => con.EndTick());

		// get priority points as a set and the list of requested links that have been satisfied and will require stepback
		var requestedPriorities = new HashSet<long>(priorityUnlinking.Select(point => point.LinkId));
		// Every priority link later blocks proposals, but only points that accept a destination
		// and lie off requested links count as satisfied.
		var satisfied = new HashSet<long>(priorityUnlinking.Where(validPriorities).Select(point => point.LinkId));
		// stops if a network link is encountered, is valid otherwise, so resume searching upstream / downstream
		var requestedLinks = new Func<long, bool>(link => network.Links.ContainsKey(link) && !includedLinks.Contains(link) && !clampMask.Contains(link) && !requested.Invoke(link));

		// find links which were unlinked while continuing to follow the path built from priority links which seem to be valid
		var rewind = new HashSet<long>();
		var q = new Queue<long>();
		// Seeds the upstream walk with the start link of each connector that is not itself
		// included, ends on an included link and starts on an explorable link; rewind doubles as
		// the visited set, so each link is queued once.
		foreach (var reverse in network.Connectors.Values.Where(con => con != null && !includedLinks.Contains(con.ID) && includedLinks.Contains(con.EndTick()) && requestedLinks.Invoke(con.StartTick())))
		{
			if (rewind.Add(reverse.StartTick()))
			{
				q.Enqueue(reverse.StartTick());
			}
		}
		// Breadth-first upstream: start links feeding a queued link join rewind when they are
		// explorable or satisfied, and the walk goes no further past a satisfied link.
		while (q.Count > 0)
		{
			var link = q.Dequeue();
			// for prioritized explorations, validate consistency with clamp mask
			if (satisfied.Contains(link)) { continue; }
			foreach (var n in reverseConnectors[link])
			{
				if ((requestedLinks.Invoke(n.StartTick()) || satisfied.Contains(n.StartTick())) && rewind.Add(n.StartTick()))
				{
					q.Enqueue(n.StartTick());
				}
			}
		}

		// some links are stand-alone from the requested set; assure that the priority set is valid
		var requestedCompliance = new HashSet<long>(satisfied.Where(rewind.Contains));
		// Grows the reached satisfied links downstream inside rewind, leaving the path between
		// them and the included links. For example, with included link 10, connector 900 from 5 to
		// 10 and connector 899 from priority link 3 to 5, rewind becomes {5, 3} and this set
		// becomes {3, 5}. If no priority point is reached, the set stays empty and nothing is
		// proposed.
		q = new Queue<long>(requestedCompliance);
		while (q.Count > 0)
		{
			foreach (var n in activeConnectors[q.Dequeue()])
			{
				if (rewind.Contains(n.EndTick()) && requestedCompliance.Add(n.EndTick()))
				{
					q.Enqueue(n.EndTick());
				}
			}
		}

		// a link is settled once it leaves the explorable network, is a priority link, or is already on the path
		var isSettled = new Func<long, bool>(link => !requestedLinks.Invoke(link) || requestedPriorities.Contains(link) || rewind.Contains(link));

		// discovery of proposed connector node points, in order
		var result = new List<NetworkElement>();
		// Sorted loops keep output order stable. Continuing the example, a connector 901 from link
		// 5 to an outside link 7 with no further connectors yields one egress proposal on 7
		// labelled with 901. Connector 900 is skipped because included link 10 is settled.
		foreach (var link in requestedCompliance.OrderBy(a => a))
		{
			foreach (var n in activeConnectors[link].OrderBy(a => a.EndTick()))
			{
				var target = n.EndTick();

				// if the path reaches it, it's a priority link, it already exists, or it leads to a dead end, skip it
				var skip = rewind.Contains(target) || requestedPriorities.Contains(target) || result.Any(found => found.LinkId == target) || !proposalValidation(target, activeConnectors, isSettled);
				// A branch is dropped if it returns to the path, hits a priority link, repeats a
				// proposal, or can reach any settled link. The target itself counts, so the branch
				// fails when the target is included, clamped, requested or absent from
				// network.Links.
				if (skip)
				{
					continue;
				}

				// output proposal; the individual who is creating the subnetwork can use this to guide them on knowing what condition the unlinked proposal is
				var proposal = candidateNode(network, target, false, null, null, n.ID);
				// Replaces the null label that candidateNode gives when no intersection is passed
				// with a fixed prefix and the connector id, which also became the link number.
				proposal.SetLabel(RuntimeGuard.Lookup(1924558528) + n.ID);
				result.Add(proposal);
			}
		}

		return result;
	}

	/// <summary>
	/// Determine if candidate is failure, such that storage would not remain functional
	/// </summary>
	/// <param name="start">Link to start the search from</param>
	/// <param name="discovery">Connector lookup by upstream link</param>
	/// <param name="requestedLinks">Condition which ends the search as a failure</param>
	/// <returns>True if no link reached from the start matches the condition</returns>
	private static bool proposalValidation(long start, ILookup<long, SegmentProfile> discovery, Func<long, bool> requestedLinks)
	{
		// stores all links to consider for removal
		var q = new Queue<long>(new[] { start });
		var used = new HashSet<long>(new[] { start });
		while (q.Count > 0)
		{
			var node = q.Dequeue();
			// The start is tested first, and the first reached link the predicate accepts fails
			// the candidate, whatever its distance; used stops cycles.
			if (requestedLinks.Invoke(node)) { return false; }
			foreach (var n in discovery[node])
			{
				if (used.Add(n.EndTick()))
				{
					q.Enqueue(n.EndTick());
				}
			}
		}
		// Reached only when the whole downstream closure, possibly just the start, had no match.
		return true;
	}

	// convert from connector to link which it's terminal to
	private static long terminalLink(VHelper.VISSIMNetwork candidate, long start, bool ingress)
	{
		SegmentProfile connect;
		// A connector id resolves to its start link when ingress is true and to its end link
		// otherwise; ids not among connectors return unchanged.
		return candidate.Connectors.TryGetValue(start, out connect) ? ingress ? connect.StartTick() : connect.EndTick() : start;
	}

	/// <summary>
	/// Generate an external unlinking point, with context associated with contained to user
	/// </summary>
	/// <param name="network">Network of extraction</param>
	/// <param name="onlink">Link to end on</param>
	/// <param name="ingress">True if directed downstream (node at end of link), or false if upstream (node at start of link)</param>
	/// <param name="connectorSupport">To gather connector, from node, the connector itself means that the continuing link is canonical, but may be the actual turning movement node</param>
	/// <returns>Description containing unlinking node</returns>
	private static NetworkElement candidateNode(VHelper.VISSIMNetwork network, long onlink, bool ingress, Intersection subnetworkConnector, IList<long> subnetworkSequence, long? connectorSupport)
	{
		var result = new NetworkElement() { LinkId = onlink };
		// The element sits on onlink, but its link number prefers connectorSupport, so it can name
		// the connector leading onto the link.
		result.SetLinkNumber(connectorSupport ?? onlink);

		// NodeId and label stay null without an intersection.
		result.NodeId = subnetworkConnector?.ID;
		result.SetLabel(subnetworkConnector == null ? null : RuntimeGuard.Lookup(1924536543) + subnetworkConnector.ID);

		// Every element built here is External with the general purpose path type; only the end
		// type follows ingress.
		result.Type = ingress ? RoutingEnums.ConnectionEnd.Origin : RoutingEnums.ConnectionEnd.Destination;
		result.Kind = RoutingEnums.TransferScope.External;
		// not __really__ important at this level; though at this level, links should be homogeneous in path directions; disjoint links should not be casted as the same link
		result.PathType = VHelper.FreewayPathType.GeneralPurpose;

		result.Description = collectDescription(network, onlink, ingress, subnetworkConnector, subnetworkSequence);
		result.SetComment(RuntimeGuard.Lookup(1924558365));
		return result;
	}

	/// <summary>
	/// Generate a placeholder description for an unlinked input or output
	/// </summary>
	/// <param name="network">Network of extraction</param>
	/// <param name="onlink">Link to end on</param>
	/// <param name="ingress">True if directed downstream (node at end of link), or false if upstream (node at start of link)</param>
	/// <param name="subnetworkConnector">Associated node if not generally created, that drives bridging sequence of link, to connectors in order</param>
	/// <param name="subnetworkSequence">Link decoration to associate name (principal connection)</param>
	private static string collectDescription(VHelper.VISSIMNetwork network, long onlink, bool ingress, Intersection subnetworkConnector, IList<long> subnetworkSequence)
	{
		// connectors either originate or terminate
		// access part of a link that lies outside of study network
		// snip at nearest connector
		// if connector to a connector, only use one path for the description (random or first encountered)
		// add a unique unlinking point for each link that needs one

		// yeah its tough coming up with a description like this without being too literal or robot-speak.
		var linked = network.Links[onlink];

		// if there's a given name, use it
		if (!string.IsNullOrWhiteSpace(linked.Name))
		{
			// A non-blank link name wins outright, with no heading text.
			return linked.Name.Trim();
		}
		if (subnetworkConnector == null)
		{
			// Without an intersection the text is a fixed prefix, the link id and an ingress or
			// egress suffix.
			return RuntimeGuard.Lookup(1924558442) + onlink + (ingress ? RuntimeGuard.Lookup(1924558773) : RuntimeGuard.Lookup(1924558430));
		}

		var part = string.IsNullOrWhiteSpace(subnetworkConnector.Name) ? RuntimeGuard.Lookup(1924536473) + subnetworkConnector.ID : subnetworkConnector.Name.Trim();

		// always can be the current connector, if no other options presented
		LinkModel path = linked;
		// When LinkDelays lacks this link, the first sequence link it does contain stands in,
		// scanning forward for ingress and backward for egress. No match leaves path null and
		// gives the fallback text below.
		if (!subnetworkConnector.LinkDelays.ContainsKey(onlink) && subnetworkSequence != null)
		{
			var itt = ingress ? subnetworkSequence.AsEnumerable() : subnetworkSequence.Reverse();
			path = itt.Where(subnetworkConnector.LinkDelays.ContainsKey).Select(network.GetRoad).FirstOrDefault();
		}

		// if no path can be resolved, return template answer
		if (path?.GetPolyline() == null || path.GetPolyline().Count < 2)
		{
			return part + (ingress ? RuntimeGuard.Lookup(1924558743) : RuntimeGuard.Lookup(1924558757));
		}

		System.Windows.Vector direction;
		// if path is connector, handle as node
		if (path is SegmentProfile)
		{
			// For a connector, the vector is taken at its first point for ingress and at its last
			// point otherwise.
			direction = path.GetVectorAtIndex(ingress ? 0 : path.GetPolyline().Count - 1);
		}
		else
		{
			// accesses first or last interval
			var lane = subnetworkConnector.ClipPoints(path).Select(path.GetDistanceToPoint).OrderBy(a => a).ToList();
			// out of curve
			var clamp = lane.Count == 0 ? (ingress ? path.Length : 0) : (ingress ? lane.First() : lane.Last());
			// Clip distances along the road are sorted; ingress takes the nearest and egress the
			// farthest, so clips at 30 and 80 give 30 and 80. With no clips, ingress uses the full
			// length and egress uses zero.
			direction = path.GetVectorAtDistance(clamp);
		}

		// A near-zero vector gives no heading, so the fallback text is used.
		if (direction.LengthSquared < 1e-12) // failed
		{
			return part + (ingress ? RuntimeGuard.Lookup(1924558743) : RuntimeGuard.Lookup(1924558757));
		}

		// Ingress reverses the vector first, so the same vector gives opposite headings for
		// ingress and egress.
		var spin = RoadGeometry.FlipY(ingress ? -direction : direction);
		var point = RoadGeometry.GetDirectionCode(spin, false);
		string heading;
		// Each of seven recognised codes maps to its own heading text; any other code takes the
		// last one.
		if (point == RuntimeGuard.Lookup(1924536657))
		{
			heading = RuntimeGuard.Lookup(1924558822);
		}
		else if (point == RuntimeGuard.Lookup(1924536643))
		{
			heading = RuntimeGuard.Lookup(1924558826);
		}
		else if (point == RuntimeGuard.Lookup(1924536664))
		{
			heading = RuntimeGuard.Lookup(1924558814);
		}
		else if (point == RuntimeGuard.Lookup(1924536650))
		{
			heading = RuntimeGuard.Lookup(1924558787);
		}
		else if (point == RuntimeGuard.Lookup(1924558720))
		{
			heading = RuntimeGuard.Lookup(1924558644);
		}
		else if (point == RuntimeGuard.Lookup(1924558730))
		{
			heading = RuntimeGuard.Lookup(1924558628);
		}
		else if (point == RuntimeGuard.Lookup(1924558844))
		{
			heading = RuntimeGuard.Lookup(1924558612);
		}
		else
		{
			heading = RuntimeGuard.Lookup(1924558596);
		}
		return part + RuntimeGuard.Lookup(1924558216) + heading + RuntimeGuard.Lookup(1924558708);
	}

	/// <summary>
	/// Determine if location is within confines of a list, treating it as a polygon.
	/// </summary>
	/// <param name="pnt">Point under test</param>
	/// <param name="area">Ordered set of window corners</param>
	/// <returns>True if point is inside the area or on one of its edges</returns>
	private static bool isWithin(System.Windows.Point pnt, List<System.Windows.Point> area)
	{
		// Anything the polygon test accepts returns at once; the edge scan also accepts points on
		// the boundary.
		if (RoadGeometry.IsPointInPolygon(pnt, area))
		{
			return true;
		}

		for (var k = 0; k < area.Count; k++)
		{
			var a = area[k];
			var b = area[(k + 1) % area.Count];
			var e = b - a;
			if (e.LengthSquared < 1e-12)
			{
				continue;
			}

			// bp is the dot product of offset and edge over the squared edge length, which gives
			// the projection's position along the edge; near-zero edges were skipped to avoid
			// dividing by it. With a at (0,0), b at (10,0) and the point (4,0), bp is 0.4 at
			// distance 0, so it counts; (12,0) gives 1.2 and fails that edge.
			var bp = System.Windows.Vector.Multiply(pnt - a, e) / e.LengthSquared;
			if (bp >= 0 && bp <= 1 && (pnt - (a + bp * e)).Length < 1e-6)
			{
				return true;
			}
		}
		return false;
	}
}
