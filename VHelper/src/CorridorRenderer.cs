/*
 * Renders the flow diagram in one pass. Render first builds a CorridorNode per corridor path, plus
 * connectors between paths. It then resolves each positive zone-to-zone volume to a pair of
 * endpoints and routes it over at most three connectors. Next it merges nearby endpoints, colors
 * flows by source and builds per-node stacks. If any leg survives, it can respace node positions,
 * then draws bands, ramp stubs, connector crossings, node bars and labels as DrawingVisuals on the
 * owner's visual host. Each step fills fields that the next step reads, so their order matters.
 * Counts, legend and peak volume go back to the owner's DisplayOptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using VHelper;

public sealed partial class CorridorDiagram
{
	private sealed class CorridorRenderer
	{
		private readonly CorridorDiagram owner;
		private readonly LayoutInput layoutInput;
		private readonly ItemCollection2 network;
		private readonly TravelDirection scale;
		/// <summary>
		/// length is the diagram's extent in network units and pixelLength its extent in pixels.
		/// ToPosition and GetUnitScale convert between the two.
		/// </summary>
		private readonly double length;
		private readonly double pixelLength;
		private readonly double laneSpacing;
		private int unassignedCount;
		private int crossCorridorCount;
		/// <summary>
		/// Pixels per vehicle, set by ComputeStackOffsets. It stays 0 when no node has volume,
		/// which draws every band with zero thickness.
		/// </summary>
		private double volumeScale;
		private double maxVolume;
		/// <summary>
		/// Stays null unless BuildScaleLines moves some position, in which case GetPoint maps
		/// positions through it before projecting them.
		/// </summary>
		private PiecewiseCurve positionMap;
		private double mappedLength;
		private double mappedPixelLength;
		/// <summary>
		/// Keyed by the entry path Id (or -1 when there is none) and the ramp ID.
		/// </summary>
		private readonly Dictionary<Tuple<int, long>, double> rampDistances;
		private List<CorridorNode> corridorNodes = new List<CorridorNode>();
		private List<LinkSegment> connectors = new List<LinkSegment>();
		private List<LinkRecord> links = new List<LinkRecord>();
		private Dictionary<string, Color> colorByCorridor = new Dictionary<string, Color>();
		private Dictionary<string, int> orderByCorridor = new Dictionary<string, int>();
		private List<KeyValuePair<string, Color>> legendEntries = new List<KeyValuePair<string, Color>>();
		/// <summary>
		/// The extreme cross-axis coordinates of all node bars. DrawNodeBar updates them and
		/// DrawLabels places labels beyond them, so bars must be drawn first.
		/// </summary>
		private double minCross = double.MaxValue;
		private double maxCross = double.MinValue;
		/// <summary>
		/// One entry per ramp stub group: endpoint, stub center, half-height and key. DrawStubGroup
		/// fills the list, DrawNodeBands draws its bars, and IsLabelOnPositiveSide counts its
		/// entries.
		/// </summary>
		private List<(LinkEndpoint, Point, double, KeyedSetting)> markers = new List<(LinkEndpoint, Point, double, KeyedSetting)>();

		/// <summary>
		/// A null distance map becomes an empty one, so ramp distance lookups simply miss.
		/// </summary>
		internal CorridorRenderer(CorridorDiagram a, LayoutInput b, ItemCollection2 d, Dictionary<Tuple<int, long>, double> e = null)
		{
			rampDistances = e ?? new Dictionary<Tuple<int, long>, double>();
			owner = a;
			layoutInput = b;
			network = d;
			scale = b.Scale;
			length = b.Length;
			pixelLength = a.GetFile().FreewayDiagramLengthPixels;
			laneSpacing = a.GetSettings().GetLaneSpacing();
			mappedLength = length;
			mappedPixelLength = pixelLength;
		}

		/// <summary>
		/// Equals pixelLength until BuildScaleLines respaces the positions.
		/// </summary>
		internal double GetLinkScale()
		{
			return mappedPixelLength;
		}

		internal void Render()
		{
			BuildNodes();
			BuildLinks();
			// With nothing routed, counts and the legend are still published, but SetMaxVolume is
			// not called, so the previous maximum stays.
			bool a = links.Count == 0;
			if (a)
			{
				owner.displayOptions.SetUnassignedCount(unassignedCount);
				owner.displayOptions.SetCrossCorridorCount(crossCorridorCount);
				owner.displayOptions.SetLegendPairs(legendEntries);
				return;
			}
			BuildScaleLines();
			ComputeStackOffsets();
			DrawLinks();
			DrawNodeBands();
			DrawLabels();
			owner.displayOptions.SetLegendPairs(legendEntries);
			owner.displayOptions.SetUnassignedCount(unassignedCount);
			owner.displayOptions.SetCrossCorridorCount(crossCorridorCount);
			owner.displayOptions.SetMaxVolume((int)Math.Round(maxVolume));
		}

		/// <summary>
		/// Creates one node per link in input order, so order is also the row index. Child paths
		/// that are not general purpose get entry and exit connectors to their parent. Corridor
		/// path connections add further connectors.
		/// </summary>
		private void BuildNodes()
		{
			Dictionary<LinkSource, CorridorNode> n = new Dictionary<LinkSource, CorridorNode>();
			foreach (LinkSource b in layoutInput.Links)
			{
				Color t = GetPathColor(b.GetSegmentInfo());
				CorridorNode x = new CorridorNode
				{
					source = b,
					order = corridorNodes.Count,
					name = (b.GetSegmentInfo().Name ?? b.GetSegmentInfo().GetEntryPath()?.Name) ?? (b.GetSegmentInfo().IsGeneralPurpose() ? "Ramp" : "Freeway"),
					color = (t == neutralColor) ? Color.FromRgb(0x1f, 0x2d, 0x4d) : Darken(t)
				};
				corridorNodes.Add(x);
				n[b] = x;
			}
			foreach (LinkSource a in layoutInput.Links)
			{
				// Only child paths whose parent is also in the diagram get connectors.
				bool z = a.GetSegmentInfo() == null || a.GetSegmentInfo().IsGeneralPurpose() || a.GetParent() == null || !n.ContainsKey(a.GetParent());
				if (!z)
				{
					// The entry connector runs from the parent's offset plus the value of
					// GetAverageSpeed to the child's start. It uses the value of GetMinLength as
					// its link id.
					bool @add = a.GetSegmentInfo().GetMinLength() != null && a.GetSegmentInfo().GetAverageSpeed() != null;
					if (@add)
					{
						connectors.Add(new LinkSegment
						{
							startPos = a.GetParent().GetOffset() + a.GetSegmentInfo().GetAverageSpeed().Value,
							endPos = a.GetStartPosition(),
							ids = new long[] { a.GetSegmentInfo().GetMinLength().Value },
							fromNode = a.GetParent(),
							toNode = a
						});
					}
					// The exit connector runs from the child's end back to the parent's offset
					// plus the value of GetSpeedLimit. It uses the value of GetMaxLength as its
					// link id.
					bool @for = a.GetSegmentInfo().GetMaxLength() != null && a.GetSegmentInfo().GetSpeedLimit() != null;
					if (@for)
					{
						connectors.Add(new LinkSegment
						{
							startPos = a.GetEndPosition(),
							endPos = a.GetParent().GetOffset() + a.GetSegmentInfo().GetSpeedLimit().Value,
							ids = new long[] { a.GetSegmentInfo().GetMaxLength().Value },
							fromNode = a,
							toNode = a.GetParent()
						});
					}
				}
			}
			bool @do = layoutInput.Corridor?.Corridor?.PathConnections != null;
			if (@do)
			{
				foreach (LinkMatch d in owner.FindPathConnections(layoutInput.Links, layoutInput.Corridor.Corridor.PathConnections))
				{
					connectors.Add(new LinkSegment
					{
						startPos = d.fromPosition,
						endPos = d.toPosition,
						ids = d.linkIds,
						fromNode = d.fromSource,
						toNode = d.toSource
					});
				}
			}
		}

		private CorridorNode FindCorridorNode(LinkSource a)
		{
			return corridorNodes.FirstOrDefault(b => b.source == a);
		}

		/// <summary>
		/// Each channel is scaled by 0.7 and truncated, so 200 becomes 140 and 255 becomes 178.
		/// </summary>
		private static Color Darken(Color a)
		{
			return Color.FromRgb((byte)(a.R * 0.7), (byte)(a.G * 0.7), (byte)(a.B * 0.7));
		}

		/// <summary>
		/// Resolves and routes every demand, drops legs that run backward or touch no node, then
		/// builds per-node link lists and overflow totals. Every dropped or unroutable demand adds
		/// to unassignedCount.
		/// </summary>
		private void BuildLinks()
		{
			List<LinkPair> list = new List<LinkPair>();
			foreach (VolumeEntry i in network.GetItems())
			{
				// Null entries, entries with zero or negative volume and entries missing either
				// zone are skipped without being counted.
				bool @in = i == null || i.Volume <= 0.0 || i.GetLower() == null || i.GetUpper() == null;
				if (!@in)
				{
					LinkEndpoint fromBranch = ResolveEndpoint(i.GetLower(), true);
					LinkEndpoint toBranch = ResolveEndpoint(i.GetUpper(), false);
					List<LinkPair> list2 = (fromBranch == null || toBranch == null) ? null : FindRoute(i, fromBranch, toBranch);
					bool @is = list2 == null;
					if (@is)
					{
						// An unroutable demand counts as cross-corridor only when both ends
						// resolved onto different corridors.
						unassignedCount++;
						bool lc = fromBranch != null && toBranch != null && !ReferenceEquals(fromBranch.node, toBranch.node);
						if (lc)
						{
							crossCorridorCount++;
						}
					}
					else
					{
						list.AddRange(list2);
					}
				}
			}
			// Positions are merged before the backward check, because merging can move an endpoint
			// across another one.
			MergeEndpointPositions(list.SelectMany(p => new LinkEndpoint[] { p.fromEndpoint, p.toEndpoint }).ToList());

			// One backward leg removes every leg sharing its pair key, and each removed pair is
			// counted once.
			HashSet<string> reversedPairs = new HashSet<string>(list.Where(p => p.toEndpoint.position < p.fromEndpoint.position - 0.5).Select(p => p.GetPairKey()));
			unassignedCount += reversedPairs.Count;
			list.RemoveAll(p => reversedPairs.Contains(p.GetPairKey()));
			// Only each route's first leg carries its source's volume, so a demand that crosses
			// connectors is not counted once per leg.
			AssignSourceColors(list.Where(p => ReferenceEquals(p.fromEndpoint, p.startEnd)).Select(p => (p.startEnd, p.corridorLink.Volume)).ToList());

			foreach (LinkPair a in list)
			{
				LinkRecord id = new LinkRecord
				{
					corridorSegment = a.corridorLink,
					startEndpoint = a.fromEndpoint,
					endEndpoint = a.toEndpoint,
					linkKey = a.startEnd.key,
					volume = a.corridorLink.Volume,
					linkColor = colorByCorridor[a.startEnd.key],
					description = a.GetPairKey(),
					tooltip = a.startEnd.label + RuntimeGuard.Lookup(1924552924) + a.endEnd.label + RuntimeGuard.Lookup(1924562068) + FormatVolume(a.corridorLink.Volume) + Environment.NewLine + a.startEnd.detail + RuntimeGuard.Lookup(1924552924) + a.endEnd.detail
				};
				links.Add(id);
				// A node is created at both ends of each leg. A connector exit also creates a node
				// where the connector lands and records the leg there as incoming.
				NodeRecord on = a.fromEndpoint.node.GetOrAddNode(a.fromEndpoint.position);
				NodeRecord @or = a.toEndpoint.node.GetOrAddNode(a.toEndpoint.position);
				on.AddEndpoint(a.fromEndpoint);
				@or.AddEndpoint(a.toEndpoint);
				bool pt = a.toEndpoint.kind == EndpointKind.ConnectorOrigin && a.toEndpoint.counterpart != null;
				if (pt)
				{
					a.toEndpoint.counterpart.GetOrAddNode(a.toEndpoint.counterpartPosition).incomingLinks.Add(id);
				}
			}
			// Corridors with any node also get stub nodes at their start and end; GetOrAddNode
			// reuses a node already within 0.01.
			foreach (CorridorNode corridor in corridorNodes)
			{
				bool @and = corridor.nodeLinks.Count == 0;
				if (!@and)
				{
					NodeRecord to = corridor.GetOrAddNode(corridor.source.GetStartPosition());
					to.hasLeftStub = true;
					NodeRecord @add = corridor.GetOrAddNode(corridor.source.GetEndPosition());
					@add.hasRightStub = true;
				}
			}
			// Every leg stays on one corridor, so its nodes are that corridor's nodes from its
			// start to its end, with 0.01 of tolerance.
			foreach (LinkRecord leg in links)
			{
				leg.nodes.AddRange(leg.startEndpoint.node.nodeLinks.Where(n => n.position >= leg.startEndpoint.position - 0.01 && n.position <= leg.endEndpoint.position + 0.01));
			}
			// Legs with no node are removed by pair key, which also removes them from the incoming
			// lists below.
			HashSet<string> emptyLinks = new HashSet<string>(links.Where(l => l.nodes.Count == 0).Select(l => l.description));
			unassignedCount += emptyLinks.Count;
			links.RemoveAll(l => emptyLinks.Contains(l.description));
			foreach (NodeRecord nodeRecord in corridorNodes.SelectMany(c => c.nodeLinks))
			{
				nodeRecord.incomingLinks.RemoveAll(l => emptyLinks.Contains(l.description));
			}
			foreach (LinkRecord item in links)
			{
				foreach (NodeRecord item2 in item.nodes)
				{
					item2.links.Add(item);
				}
				// Volume is added to leftOverflow at the leg's first node and to rightOverflow at
				// its last node.
				item.nodes[0].leftOverflow += item.volume;
				item.nodes[item.nodes.Count - 1].rightOverflow += item.volume;
				item.labels.UnionWith(item.nodes.Select(n => n.GetLabel()));
				bool fit = item.endEndpoint.kind == EndpointKind.ConnectorOrigin && item.endEndpoint.counterpart != null;
				if (fit)
				{
					item.labels.Add(item.endEndpoint.counterpart.GetOrAddNode(item.endEndpoint.counterpartPosition).GetLabel());
				}
			}
			// Legs from the same source share one label set, so a tooltip on any of them names the
			// nodes of all of them.
			IEnumerable<IGrouping<string, LinkRecord>> @if = from l in links
				group l by l.linkKey into g
				where g.Count() > 1
				select g;
			foreach (IGrouping<string, LinkRecord> group in @if)
			{
				HashSet<string> intersectWith = new HashSet<string>(group.SelectMany(l => l.labels));
				foreach (LinkRecord item3 in group)
				{
					item3.labels.UnionWith(intersectWith);
				}
			}
		}

		/// <summary>
		/// A demand whose ends sit on one corridor, with the destination not more than 0.5 behind
		/// the origin, becomes a single leg. Otherwise a breadth-first search over connectors runs,
		/// so the first route found has the fewest connectors. It returns null when no route
		/// exists.
		/// </summary>
		private List<LinkPair> FindRoute(VolumeEntry a, LinkEndpoint b, LinkEndpoint d)
		{
			if (ReferenceEquals(b.node, d.node) && d.position >= b.position - 0.5)
			{
				return new List<LinkPair>
				{
					new LinkPair
					{
						corridorLink = a,
						fromEndpoint = b,
						toEndpoint = d,
						startEnd = b,
						endEnd = d
					}
				};
			}
			Queue<(CorridorNode, double, List<int>)> queue = new Queue<(CorridorNode, double, List<int>)>();
			queue.Enqueue((b.node, b.position, new List<int>()));
			while (queue.Count > 0)
			{
				(CorridorNode, double, List<int>) tuple = queue.Dequeue();
				CorridorNode item = tuple.Item1;
				double item2 = tuple.Item2;
				List<int> item3 = tuple.Item3;
				// Arriving back on the destination corridor counts only after at least one
				// connector has been taken.
				bool @do = item3.Count > 0 && ReferenceEquals(item, d.node) && d.position >= item2 - 0.5;
				if (@do)
				{
					return BuildRouteLegs(a, b, d, item3);
				}
				// Routes stop growing at three connectors.
				bool id = item3.Count == 3;
				if (id)
				{
					continue;
				}
				// A connector can be taken only if it leaves the current corridor no more than 0.5
				// before the current position, and only if the route has not used it already.
				foreach (int num in Enumerable.OrderBy<int, double>(Enumerable.Range(0, connectors.Count), GetConnectorStart))
				{
					LinkSegment segment = connectors[num];
					CorridorNode target = FindCorridorNode(segment.toNode);
					bool @if = !ReferenceEquals(FindCorridorNode(segment.fromNode), item) || target == null || segment.startPos < item2 - 0.5 || item3.Contains(num);
					if (!@if)
					{
						queue.Enqueue((target, segment.endPos, new List<int>(item3) { num }));
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A route over n connectors becomes n + 1 legs. Each connector closes the current leg with
		/// an exit endpoint and opens the next leg with an entry endpoint on the target corridor.
		/// </summary>
		private List<LinkPair> BuildRouteLegs(VolumeEntry a, LinkEndpoint b, LinkEndpoint d, List<int> e)
		{
			List<LinkPair> list = new List<LinkPair>();
			LinkEndpoint current = b;
			foreach (int index in e)
			{
				LinkSegment segment = connectors[index];
				CorridorNode item = FindCorridorNode(segment.fromNode);
				CorridorNode item2 = FindCorridorNode(segment.toNode);
				string text = string.Join<long>("-", segment.ids ?? new long[0]);
				// Ids 501 and 502 on a connector from corridor 0 to corridor 2 give "Ramp 501-502
				// 0-2"; a suffix then tells the exit key from the entry key.
				string key = "Ramp " + text + " " + item.order.ToString() + "-" + item2.order.ToString();
				string detail = "Path " + text;
				LinkEndpoint exit = new LinkEndpoint
				{
					node = item,
					position = segment.startPos,
					kind = EndpointKind.ConnectorOrigin,
					counterpart = item2,
					counterpartPosition = segment.endPos,
					isOutbound = IsLeftOf(item2, item),
					label = "To " + item2.name,
					detail = detail,
					key = key + RuntimeGuard.Lookup(1924473742)
				};
				list.Add(new LinkPair
				{
					corridorLink = a,
					fromEndpoint = current,
					toEndpoint = exit,
					startEnd = b,
					endEnd = d
				});
				current = new LinkEndpoint
				{
					node = item2,
					position = segment.endPos,
					kind = EndpointKind.ConnectorDestination,
					counterpart = item,
					counterpartPosition = segment.startPos,
					isOutbound = IsLeftOf(item, item2),
					label = "From " + item.name,
					detail = detail,
					key = key + RuntimeGuard.Lookup(1924473843)
				};
			}
			list.Add(new LinkPair
			{
				corridorLink = a,
				fromEndpoint = current,
				toEndpoint = d,
				startEnd = b,
				endEnd = d
			});
			return list;
		}

		/// <summary>
		/// Snaps a corridor's nearby endpoints to a shared position. Distinct positions are taken
		/// in order and chained while their distance value stays within tolerance of the run's
		/// first position. Every endpoint in a run then moves to the mean of the run's distinct
		/// positions.
		/// </summary>
		private void MergeEndpointPositions(List<LinkEndpoint> a)
		{
			// A negative tolerance is clamped to 0, so only equal distances merge.
			double tolerance = Math.Max(0, owner.GetSettings().GetMergeTolerance());
			foreach (IGrouping<CorridorNode, LinkEndpoint> group in a.Where(p => p.node != null).GroupBy(p => p.node))
			{
				List<IGrouping<double, LinkEndpoint>> byPosition = group.GroupBy(p => p.position).OrderBy(g => g.Key).ToList();
				List<double> positions = byPosition.Select(g => g.Key).ToList();
				// Each position uses the first ramp distance found at it, or the position itself
				// when no endpoint there has one.
				List<double> distances = byPosition.Select(g => g.Select(p => p.distance).FirstOrDefault(v => v.HasValue) ?? g.Key).ToList();
				List<double> anchors = a.Where(p => ReferenceEquals(p.node, group.Key) && p.kind != EndpointKind.Ramp).Select(p => p.position).Distinct().ToList();
				int start = 0;
				for (int index = 1; index <= positions.Count; index++)
				{
					// Example with tolerance 50 and distances equal to positions: 100 and 130
					// merge to 115, while 170 starts a new run. A non-ramp endpoint positioned
					// after the run's start splits the run.
					bool extend = index < positions.Count
						&& Math.Abs(distances[index] - distances[start]) <= tolerance
						&& !anchors.Any(v => v > positions[start] + 0.01 && v <= positions[index] + 0.01);
					if (!extend)
					{
						double first = positions[start];
						double last = positions[index - 1];
						// The mean is taken over distinct positions, not weighted by how many
						// endpoints sit at each.
						double average = positions.Skip(start).Take(index - start).Average();
						foreach (LinkEndpoint endpoint in group)
						{
							if (endpoint.position >= first - 0.01 && endpoint.position <= last + 0.01)
							{
								endpoint.position = average;
							}
						}
						start = index;
					}
				}
			}
		}

		/// <summary>
		/// Ranks sources by total volume, breaking ties by label in the current culture. The rank
		/// sets both the color and the stacking order. Eleven sources give eight palette entries
		/// and one "From 3 more sources" legend entry.
		/// </summary>
		private void AssignSourceColors(List<(LinkEndpoint, double)> a)
		{
			List<(string, string, double)> s = a.GroupBy(p => p.Item1.key)
				.Select(g => (g.Key, g.First().Item1.label, g.Sum(p => p.Item2)))
				.OrderByDescending(t => t.Item3)
				.ThenBy(t => t.Item2, StringComparer.CurrentCulture)
				.ToList();
			int num = Math.Min(8, laneColors.Length);
			for (int j = 0; j < s.Count; j++)
			{
				Color color = (j < num) ? laneColors[j] : overflowColor;
				colorByCorridor[s[j].Item1] = color;
				orderByCorridor[s[j].Item1] = j;
				bool flag = j < num;
				if (flag)
				{
					legendEntries.Add(new KeyValuePair<string, Color>(s[j].Item2, color));
				}
			}
			int num2 = s.Count - num;
			bool hasRemaining = num2 > 0;
			if (hasRemaining)
			{
				legendEntries.Add(new KeyValuePair<string, Color>("From " + num2.ToString() + " more sources", overflowColor));
			}
		}

		/// <summary>
		/// b selects an origin. Matching is tried in order: connector link ids, then ramp IDs on
		/// every corridor, then the first or last segment of a corridor with the same path type.
		/// Returns null when nothing matches.
		/// </summary>
		private LinkEndpoint ResolveEndpoint(ZoneMarker a, bool b)
		{
			NetworkElement chd = a.GetArea();
			bool @is = chd == null;
			if (@is)
			{
				return null;
			}
			// The endpoint key prefers the element name, then the marker's zone id, then the
			// element's numeric ZoneId.
			string text = chd.GetName() ?? a.ZoneId ?? chd.ZoneId.ToString(CultureInfo.InvariantCulture);
			string zoneLabel = GetZoneLabel(chd, a.Label);
			bool lc = chd.GetLinkNumber() > 0L;
			if (lc)
			{
				foreach (LinkSegment segment in connectors)
				{
					bool on = !segment.ids.Contains(chd.GetLinkNumber());
					if (!on)
					{
						CorridorNode fromNode = FindCorridorNode(segment.fromNode);
						CorridorNode toNode = FindCorridorNode(segment.toNode);
						bool or = fromNode == null || toNode == null;
						if (!or)
						{
							// An origin on a connector enters where the connector lands, and a
							// destination leaves where the connector departs.
							if (b)
							{
								return new LinkEndpoint
								{
									node = toNode,
									position = segment.endPos,
									kind = EndpointKind.ConnectorDestination,
									counterpart = fromNode,
									counterpartPosition = segment.startPos,
									isOutbound = IsLeftOf(fromNode, toNode),
									label = "From " + fromNode.name,
									detail = zoneLabel,
									key = text
								};
							}
							return new LinkEndpoint
							{
								node = fromNode,
								position = segment.startPos,
								kind = EndpointKind.ConnectorOrigin,
								counterpart = toNode,
								counterpartPosition = segment.endPos,
								isOutbound = IsLeftOf(toNode, fromNode),
								label = "To " + toNode.name,
								detail = zoneLabel,
								key = text
							};
						}
					}
				}
				foreach (CorridorNode corridor in corridorNodes)
				{
					foreach (FreewaySegment freewaySegment in corridor.source.GetSegmentInfo().GetSegments())
					{
						for (int i = 0; i < freewaySegment.Ramps.Count; i++)
						{
							TrackEntry ramp = freewaySegment.Ramps[i];
							bool to = ramp.ID == chd.GetLinkNumber();
							if (to)
							{
								// The ramp's position is recovered from its drawn start point, so
								// it matches where the ramp appears on screen.
								PointPair layout = owner.GetRampLayout(freewaySegment, i, length, pixelLength, scale, corridor.source.GetOffset(), corridor.source.GetOrder(), layoutInput.Margin, laneSpacing);
								LinkEndpoint endpoint = new LinkEndpoint
								{
									node = corridor,
									position = ToPosition(layout.GetStart()),
									kind = EndpointKind.Ramp
								};
								double distance;
								endpoint.distance = rampDistances.TryGetValue(Tuple.Create<int, long>(corridor.source.GetSegmentInfo().GetEntryPath()?.Id ?? -1, ramp.ID), out distance) ? (double?)distance : null;
								endpoint.isOutbound = SignalStateChecks.IsLeft(ramp.Type);
								endpoint.isRight = SignalStateChecks.IsOn(ramp.Type);
								endpoint.label = GetRampLabel(ramp, chd, corridor);
								endpoint.detail = zoneLabel;
								endpoint.key = text;
								return endpoint;
							}
						}
					}
				}
			}
			foreach (CorridorNode corridor in corridorNodes)
			{
				FreewayPathRecord record = corridor.source.GetSegmentInfo();
				// Corridors whose entry path type differs from the element's, including corridors
				// with no entry path, are skipped.
				bool lc7 = record.GetEntryPath()?.PathType != chd.PathType;
				if (!lc7)
				{
					FreewaySegment firstSegment = record.GetSegments()[0];
					FreewaySegment lastSegment = record.GetSegments()[record.GetSegments().Count - 1];
					// An origin must be accepted by the element and must match the first segment's
					// link by either of its two link numbers. Destinations are checked against the
					// last segment in the same way.
					bool day = b && chd.AcceptsOrigin() && (firstSegment.LinkID == chd.GetLinkNumber()
						|| firstSegment.LinkID == chd.LinkId);
					if (day)
					{
						return new LinkEndpoint
						{
							node = corridor,
							position = corridor.source.GetStartPosition(),
							kind = EndpointKind.CdOrigin,
							label = corridor.name + " CD origin",
							detail = zoneLabel,
							key = text
						};
					}
					bool end = !b && chd.AcceptsDestination() && (lastSegment.LinkID == chd.GetLinkNumber()
						|| lastSegment.LinkID == chd.LinkId);
					if (end)
					{
						return new LinkEndpoint
						{
							node = corridor,
							position = corridor.source.GetEndPosition(),
							kind = EndpointKind.CdDestination,
							label = corridor.name + " CD destination",
							detail = zoneLabel,
							key = text
						};
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Prefers the text inside the last parentheses of the description, so "Exit (Elm Street)"
		/// gives "Elm Street", and falls back to the ramp name. If the result names the corridor,
		/// it becomes "Mainlane n" or "Link n" instead.
		/// </summary>
		private string GetRampLabel(TrackEntry a, NetworkElement b, CorridorNode d)
		{
			string text = b.Description ?? string.Empty;
			int lastIndex = text.LastIndexOf('(');
			int lastIndex2 = text.LastIndexOf(')');
			// The closing parenthesis must come more than one character after the opening one, so
			// "()" yields no text.
			string text2 = (lastIndex >= 0 && lastIndex2 > lastIndex + 1) ? text.Substring(lastIndex + 1, lastIndex2 - lastIndex - 1).Trim() : null;
			bool lc = string.IsNullOrEmpty(text2) && !string.IsNullOrWhiteSpace(a.Name);
			if (lc)
			{
				text2 = a.Name.Trim();
			}
			bool on = !string.IsNullOrEmpty(text2) && !IsCorridorName(text2, d);
			string label;
			if (on)
			{
				label = text2;
			}
			else
			{
				// n is the element's LinkId when positive, otherwise the ramp ID.
				long num = (b.LinkId > 0L) ? b.LinkId : a.ID;
				label = (SignalStateChecks.IsOn(a.Type) ? "Mainlane " : "Link ") + num.ToString(CultureInfo.InvariantCulture);
			}
			return label;
		}

		/// <summary>
		/// Matches either corridor name as the whole string, ignoring case and allowing a leading
		/// "(digits)". For corridor "I-5" the text "(3) i-5" matches.
		/// </summary>
		private bool IsCorridorName(string a, CorridorNode b)
		{
			foreach (string value in new string[] { layoutInput.Corridor?.Corridor?.Name, b.name })
			{
				bool @or = !string.IsNullOrWhiteSpace(value)
					&& Regex.IsMatch(a, "^\\s*(\\(\\s*\\d+\\s*\\)\\s*)?" + Regex.Escape(value.Trim()) + "\\s*$", RegexOptions.IgnoreCase);
				if (@or)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Zone 42 with description "Airport" gives "42 Airport". Zero or negative zone ids get no
		/// prefix, and an empty description falls back to b.
		/// </summary>
		private static string GetZoneLabel(NetworkElement a, string b)
		{
			string text = string.IsNullOrWhiteSpace(a.Description) ? b : a.Description;
			string result;
			if (a.ZoneId <= 0)
			{
				result = text;
			}
			else
			{
				int zoneId = a.ZoneId;
				result = zoneId.ToString(CultureInfo.InvariantCulture) + " " + text;
			}
			return result;
		}

		/// <summary>
		/// True when a's start point lies further in the Left direction along the main axis than
		/// b's start point.
		/// </summary>
		private bool IsLeftOf(CorridorNode a, CorridorNode b)
		{
			return scale.GetMainComponent(GetPoint(a, a.source.GetStartPosition()) - GetPoint(b, b.source.GetStartPosition())) * scale.GetMainComponent(scale.Left) > 0.0;
		}

		/// <summary>
		/// Spreads node positions so that close nodes stay readable. Positions within 0.5 collapse
		/// into one. Each gap is stretched to a minimum of 12 lane spacings plus 30 pixels,
		/// converted to units, or all gaps are set equal when uniform spacing is on.
		/// </summary>
		private void BuildScaleLines()
		{
			List<double> list = new List<double>
			{
				0.0,
				length
			};
			list.AddRange(corridorNodes.SelectMany(c => c.nodeLinks).Select(n => n.position));
			list.Sort();
			List<double> list2 = new List<double>();
			foreach (double item in list)
			{
				bool y = list2.Count == 0 || item - list2[list2.Count - 1] > 0.5;
				if (y)
				{
					list2.Add(item);
				}
			}
			bool flag = list2.Count < 2;
			if (!flag)
			{
				// Example: length 1000 over 500 pixels gives 2 units per pixel. With a lane
				// spacing of 5 the minimum gap is (60 + 30) × 2 = 180 units.
				double minDiagramPosition = (2.0 * laneSpacing * 6.0 + 30.0) * GetUnitScale();
				bool flag2 = owner.GetSettings().GetUniformSpacing();
				// In uniform mode every gap equals the larger of the minimum and the average gap.
				double num = Math.Max(minDiagramPosition, (list2[list2.Count - 1] - list2[0]) / (double)(list2.Count - 1));
				List<double> list3 = new List<double>
				{
					list2[0]
				};
				bool flag3 = false;
				for (int j = 1; j < list2.Count; j++)
				{
					double num2 = list2[j] - list2[j - 1];
					// Without uniform spacing, positions 0, 100 and 1000 map to 0, 180 and 1080.
					// The mapped pixel length then becomes 500 × 1080 / 1000 = 540.
					list3.Add(list3[j - 1] + (flag2 ? num : Math.Max(num2, minDiagramPosition)));
					flag3 |= (Math.Abs(list3[j] - list2[j]) > 0.01);
				}
				bool flag4 = !flag3;
				if (!flag4)
				{
					positionMap = new PiecewiseCurve(list2, list3);
					mappedLength = list3[list3.Count - 1];
					mappedPixelLength = pixelLength * mappedLength / Math.Max(1E-09, length);
				}
			}
		}

		/// <summary>
		/// Scales volume to pixels from the busiest node and stacks each node's links from its top
		/// edge downward. Incoming connector links get their own stack, and a node's edges are
		/// widened to cover both stacks.
		/// </summary>
		private void ComputeStackOffsets()
		{
			double num = 0.0;
			foreach (NodeRecord node in corridorNodes.SelectMany(c => c.nodeLinks))
			{
				node.totalWidth = node.links.Sum(l => l.volume);
				num = Math.Max(num, Math.Max(node.totalWidth, node.incomingLinks.Sum(l => l.volume)));
			}
			bool flag = num <= 0.0;
			if (!flag)
			{
				// The height budget is 8 lane spacings. With several corridors it is capped at 0.7
				// × laneSpacing × max(2, max lanes), which keeps neighboring rows apart.
				double diagramY = laneSpacing * 8.0;
				bool flag2 = corridorNodes.Count > 1;
				if (flag2)
				{
					diagramY = Math.Min(diagramY, laneSpacing * Math.Max(2, owner.GetSettings().GetMaxLanes()) * 0.7);
				}
				// Example: a lane spacing of 10 and a busiest node of 2000 give 80 pixels and a
				// scale of 0.04 pixels per vehicle.
				volumeScale = diagramY / num;
				maxVolume = num;
				List<NodeRecord> timeSlices = corridorNodes.SelectMany(c => c.nodeLinks).ToList();
				foreach (NodeRecord slice in timeSlices)
				{
					slice.links.Sort(CompareLinks);
					// For a node carrying 1000 the top edge is 20. A 600 link starts at 20 and a
					// 400 link starts at 20 - 24 = -4.
					double num2 = slice.totalWidth * volumeScale / 2.0;
					slice.topEdge = num2;
					double num3 = num2;
					foreach (LinkRecord link in slice.links)
					{
						slice.linkOffsets[link] = num3;
						num3 -= link.volume * volumeScale;
					}
					slice.bottomEdge = -num2;
				}
				foreach (NodeRecord slice in timeSlices.Where(n => n.incomingLinks.Count > 0))
				{
					double num4 = slice.totalWidth * volumeScale / 2.0;
					slice.incomingLinks.Sort((x, y) => x.startEndpoint.position.CompareTo(y.startEndpoint.position));
					double num5 = slice.incomingLinks.Sum(l => l.volume) * volumeScale;
					// The incoming stack starts at the top edge when the connector endpoint is not
					// outbound. Otherwise it is placed so that it ends at the bottom edge.
					bool lc = !slice.incomingLinks[0].endEndpoint.isOutbound;
					double num6 = lc ? num4 : (-num4 + num5);
					double num7 = num6;
					foreach (LinkRecord link in slice.incomingLinks)
					{
						slice.incomingOffsets[link] = num7;
						num7 -= link.volume * volumeScale;
					}
					slice.topEdge = Math.Max(slice.topEdge, num6);
					slice.bottomEdge = Math.Min(slice.bottomEdge, num6 - num5);
				}
			}
		}

		/// <summary>
		/// Orders links within a node stack by side rank: outbound exits first, through traffic
		/// next and inbound-side exits last. Within a rank it sorts by source rank (reversed for
		/// the last rank), then by end position (ascending for the first rank, descending for the
		/// last), then by start position and by key.
		/// </summary>
		private int CompareLinks(LinkRecord a, LinkRecord b)
		{
			int num = GetSideRank(a);
			int num2 = GetSideRank(b);
			if (num != num2)
			{
				return num.CompareTo(num2);
			}
			int num3 = (num == 2)
				? GetSourceOrder(b).CompareTo(GetSourceOrder(a))
				: GetSourceOrder(a).CompareTo(GetSourceOrder(b));
			if (num3 != 0)
			{
				return num3;
			}
			int num4 = (num == 0)
				? a.endEndpoint.position.CompareTo(b.endEndpoint.position)
				: ((num == 2) ? b.endEndpoint.position.CompareTo(a.endEndpoint.position) : 0);
			if (num4 != 0)
			{
				return num4;
			}
			int num5 = a.startEndpoint.position.CompareTo(b.startEndpoint.position);
			return (num5 != 0)
				? num5
				: string.CompareOrdinal(a.startEndpoint.key, b.startEndpoint.key);
		}

		/// <summary>
		/// Sources without a rank sort last.
		/// </summary>
		private int GetSourceOrder(LinkRecord a)
		{
			int result;
			return orderByCorridor.TryGetValue(a.linkKey ?? a.startEndpoint.key, out result) ? result : int.MaxValue;
		}

		/// <summary>
		/// Only legs ending at a ramp or connector exit get a side. All others, such as stub ends,
		/// rank 1.
		/// </summary>
		private static int GetSideRank(LinkRecord a)
		{
			EndpointKind kind = a.endEndpoint.kind;
			if (kind == EndpointKind.Ramp || kind == EndpointKind.ConnectorOrigin)
			{
				return a.endEndpoint.isOutbound ? 0 : 2;
			}
			return 1;
		}

		/// <summary>
		/// Positions pass through positionMap when there is one, then project onto the corridor's
		/// row using the mapped lengths.
		/// </summary>
		private Point GetPoint(CorridorNode a, double b)
		{
			double num = (positionMap != null) ? positionMap.Interpolate(b) : b;
			return owner.ToScreenPoint(num, a.source.GetOrder(), mappedLength, mappedPixelLength, scale);
		}

		private Point GetOffsetPoint(CorridorNode a, double b, double d)
		{
			return GetPoint(a, b) + scale.Left * d;
		}

		/// <summary>
		/// The inverse of the main-axis projection before any remapping. With 1000 units over 500
		/// pixels, coordinate 100 maps to 200 on a positive axis and to (500 - 100) × 2 = 800 on a
		/// reversed one.
		/// </summary>
		private double ToPosition(Point a)
		{
			double num = scale.GetMainCoordinate(a);
			return (scale.IsPositive() ? num : pixelLength - num) * length / pixelLength;
		}

		private double GetUnitScale()
		{
			return length / pixelLength;
		}

		/// <summary>
		/// Rounded to whole numbers in the current culture.
		/// </summary>
		private static string FormatVolume(double a)
		{
			return a.ToString("F0", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Fills a band of thickness d on the side opposite Left, between a and b. Both edges are
		/// cubic Béziers whose control points sit half the forward distance along the forward axis,
		/// so a change in cross position becomes an S-curve.
		/// </summary>
		private void DrawBand(Point a, Point b, double d, Color e, NamedItem i)
		{
			Vector vector = scale.GetForward();
			Vector vector2 = -scale.Left;
			Point point = a + vector2 * d;
			Point point2 = b + vector2 * d;
			double num = (b - a) * vector;
			Vector vector3 = vector * (num / 2.0);
			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				StreamGeometry streamGeometry = new StreamGeometry();
				using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
				{
					streamGeometryContext.BeginFigure(a, true, true);
					streamGeometryContext.BezierTo(a + vector3, b - vector3, b, true, true);
					streamGeometryContext.LineTo(point2, true, true);
					streamGeometryContext.BezierTo(point2 - vector3, point + vector3, point, true, true);
				}
				streamGeometry.Freeze();
				// An alpha of 210 lets overlapping bands show through.
				SolidColorBrush solidColorBrush = new SolidColorBrush(Color.FromArgb(210, e.R, e.G, e.B));
				solidColorBrush.Freeze();
				drawingContext.DrawGeometry(solidColorBrush, null, streamGeometry);
			}
			drawingVisual.Drawing.Freeze();
			bool flag = i != null;
			if (flag)
			{
				// The tooltip object is stored in the visual's Tag value.
				drawingVisual.SetValue(FrameworkElement.TagProperty, i);
			}
			owner.GetVisualHost().Children.Add(drawingVisual);
		}

		private void DrawLinks()
		{
			Vector vector = scale.GetForward();
			// Bands stop 5 pixels short of each node, where the node bars end, since DrawNodeBar
			// extends each bar 5 pixels along forward.
			double num = 5.0;
			List<(List<LinkRecord>, LinkEndpoint, NodeRecord, KeyedSetting)> list = new List<(List<LinkRecord>, LinkEndpoint, NodeRecord, KeyedSetting)>();
			// Stub groups are built before any band, because CreateStubGroup adds stub keys to
			// link labels and CreateTooltip copies those labels.
			foreach (IGrouping<(NodeRecord, bool), LinkRecord> group in
				links.Where(l => l.startEndpoint.kind == EndpointKind.Ramp)
				.GroupBy(l => (l.nodes[0], l.startEndpoint.isOutbound)))
			{
				list.Add(CreateStubGroup(group.ToList(), true));
			}
			foreach (IGrouping<(NodeRecord, bool), LinkRecord> group in
				links.Where(l => l.endEndpoint.kind == EndpointKind.Ramp)
				.GroupBy(l => (l.nodes[l.nodes.Count - 1], l.endEndpoint.isOutbound)))
			{
				list.Add(CreateStubGroup(group.ToList(), false));
			}
			foreach (CorridorNode corridor in corridorNodes)
			{
				int num2 = 0;
				while (num2 + 1 < corridor.nodeLinks.Count)
				{
					NodeRecord first = corridor.nodeLinks[num2];
					NodeRecord second = corridor.nodeLinks[num2 + 1];
					// Bands run only between consecutive nodes. Links that sit next to each other
					// in both stacks and share a color are drawn as one band.
					foreach (List<LinkRecord> list2 in GroupAdjacent(first.links, second.links))
					{
						LinkRecord link = list2[0];
						DrawBand(GetOffsetPoint(first.node, first.position, first.linkOffsets[link]) + vector * num, GetOffsetPoint(second.node, second.position, second.linkOffsets[link]) - vector * num, list2.Sum(l => l.volume) * volumeScale, link.linkColor, (NamedItem)CreateTooltip(list2));
					}
					num2++;
				}
			}
			foreach ((List<LinkRecord>, LinkEndpoint, NodeRecord, KeyedSetting) stub in list)
			{
				DrawStubGroup(stub.Item1, stub.Item2, stub.Item3, stub.Item4);
			}
			// A connector crossing whose target lies at least 15 pixels ahead is drawn as bands
			// from each link's source offset to its incoming offset. Otherwise each link becomes a
			// straight strip from the source's top or bottom edge to the target's opposite edge.
			foreach (IGrouping<(NodeRecord, NodeRecord), LinkRecord> group in
				links.Where(l => l.endEndpoint.kind == EndpointKind.ConnectorOrigin && l.endEndpoint.counterpart != null)
				.GroupBy(l => (l.nodes[l.nodes.Count - 1], l.endEndpoint.counterpart.GetOrAddNode(l.endEndpoint.counterpartPosition))))
			{
				NodeRecord source = group.Key.Item1;
				NodeRecord target = group.Key.Item2;
				Vector vector2 = GetPoint(target.node, target.position) - GetPoint(source.node, source.position);
				bool flag = vector2 * vector >= 15.0;
				if (flag)
				{
					foreach (LinkRecord link in group)
					{
						double num4;
						bool flag2 = !target.incomingOffsets.TryGetValue(link, out num4);
						if (!flag2)
						{
							DrawBand(GetOffsetPoint(source.node, source.position, source.linkOffsets[link]) + vector * num, GetOffsetPoint(target.node, target.position, num4) - vector * num, link.volume * volumeScale, link.linkColor, (NamedItem)CreateTooltip(new List<LinkRecord> { link }));
						}
					}
					continue;
				}
				bool flag3 = vector2 * scale.Left > 0.0;
				double item5 = flag3 ? source.topEdge : source.bottomEdge;
				double num5 = flag3 ? target.bottomEdge : target.topEdge;
				// Strips keep the source stack's order and are laid side by side along forward,
				// centered on the node.
				List<LinkRecord> list3 = group.OrderBy(l => source.links.IndexOf(l)).ToList();
				double num6 = -list3.Sum(l => l.volume) * volumeScale / 2.0;
				foreach (LinkRecord link in list3)
				{
					double num7 = link.volume * volumeScale;
					Point point = GetOffsetPoint(source.node, source.position, item5) + vector * num6;
					Point point2 = GetOffsetPoint(target.node, target.position, num5) + vector * num6;
					DrawPolygon(new Point[]
					{
						point,
						point2,
						point2 + vector * num7,
						point + vector * num7
					}, link.linkColor, (NamedItem)CreateTooltip(new List<LinkRecord> { link }));
					num6 += num7;
				}
			}
		}

		private void DrawPolygon(Point[] a, Color b, NamedItem d)
		{
			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				StreamGeometry streamGeometry = new StreamGeometry();
				using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
				{
					streamGeometryContext.BeginFigure(a[0], true, true);
					streamGeometryContext.PolyLineTo(Enumerable.ToList<Point>(Enumerable.Skip<Point>(a, 1)), true, true);
				}
				streamGeometry.Freeze();
				SolidColorBrush solidColorBrush = new SolidColorBrush(Color.FromArgb(210, b.R, b.G, b.B));
				solidColorBrush.Freeze();
				drawingContext.DrawGeometry(solidColorBrush, null, streamGeometry);
			}
			drawingVisual.Drawing.Freeze();
			bool x = d != null;
			if (x)
			{
				drawingVisual.SetValue(FrameworkElement.TagProperty, d);
			}
			owner.GetVisualHost().Children.Add(drawingVisual);
		}

		/// <summary>
		/// Splits a's links into runs that are consecutive in both a and b and share the run's
		/// first color; links missing from b are skipped. a = [L1, L2, L3] and b = [L1, L2, L4, L3]
		/// give [L1, L2] and [L3].
		/// </summary>
		private static List<List<LinkRecord>> GroupAdjacent(List<LinkRecord> a, List<LinkRecord> b)
		{
			List<List<LinkRecord>> result = new List<List<LinkRecord>>();
			List<LinkRecord> list = null;
			int num = -2;
			int num2 = -2;
			for (int i = 0; i < a.Count; i++)
			{
				LinkRecord link = a[i];
				int num3 = b.IndexOf(link);
				bool flag = num3 < 0;
				if (!flag)
				{
					bool flag2 = list != null && i == num + 1 && num3 == num2 + 1 && link.linkColor == list[0].linkColor;
					if (flag2)
					{
						list.Add(link);
					}
					else
					{
						List<LinkRecord> item = new List<LinkRecord>
						{
							link
						};
						list = item;
						result.Add(item);
					}
					num = i;
					num2 = num3;
				}
			}
			return result;
		}

		private static TrackedNameSets CreateTooltip(List<LinkRecord> a)
		{
			TrackedNameSets val = new TrackedNameSets();
			foreach (LinkRecord link in a)
			{
				val.GetPrimarySet().Add(link.description);
				val.GetSecondarySet().UnionWith(link.labels);
			}
			// A single link keeps its own tooltip. A group gets a summed header and up to 12 link
			// tooltips, so 15 links list 12 and end with "and 3 other links."
			bool flag = a.Count == 1;
			if (flag)
			{
				val.SetName(a[0].tooltip);
				return val;
			}
			List<string> list = new List<string>();
			string str = FormatVolume(a.Sum(l => l.volume));
			string str2 = "c vehicles in ";
			int num = a.Count;
			list.Add(str + str2 + num.ToString() + " links:");
			list.AddRange(a.Take(12).Select(l => l.tooltip));
			bool flag2 = a.Count > 12;
			if (flag2)
			{
				string str3 = "and ";
				num = a.Count - 12;
				list.Add(str3 + num.ToString() + " other links.");
			}
			val.SetName(string.Join(Environment.NewLine, list));
			return val;
		}

		/// <summary>
		/// Builds one ramp stub group, where b selects links that start at the ramp. Links are
		/// ordered top of stack first. The group gets a key from the node label plus direction and
		/// side letters, one volume line per source and a total when there is more than one source.
		/// </summary>
		private (List<LinkRecord>, LinkEndpoint, NodeRecord, KeyedSetting) CreateStubGroup(List<LinkRecord> a, bool b)
		{
			LinkEndpoint item = b ? a[0].startEndpoint : a[0].endEndpoint;
			NodeRecord node = b ? a[0].nodes[0] : a[0].nodes[a[0].nodes.Count - 1];
			a.Sort((x, y) => node.linkOffsets[y].CompareTo(node.linkOffsets[x]));
			KeyedSetting setting = new KeyedSetting
			{
				Key = "Connectors(" + node.GetLabel() + (item.isOutbound ? "D-In" : "D-Out") + (item.isRight ? "R" : "L")
			};
			List<string> list = new List<string>();
			foreach (IGrouping<string, LinkRecord> group in a.GroupBy(l => b ? l.startEndpoint.key : l.endEndpoint.key))
			{
				LinkEndpoint item2 = b ? group.First().startEndpoint : group.First().endEndpoint;
				list.Add((item.isRight ? "R:" : "L:") + FormatVolume(group.Sum(l => l.volume)) + " @ " + item2.detail);
			}
			bool flag = list.Count > 1;
			if (flag)
			{
				list.Add((item.isRight ? "Total inside:" : "Total outside:") + FormatVolume(a.Sum(l => l.volume)));
			}
			setting.SetName(string.Join(Environment.NewLine, list));
			// Each link records the stub key so that its tooltips name the stub.
			foreach (LinkRecord link in a)
			{
				link.labels.Add(setting.Key);
			}
			return (a, item, node, setting);
		}

		private void DrawStubGroup(List<LinkRecord> a, LinkEndpoint b, NodeRecord d, KeyedSetting e)
		{
			Vector v = scale.GetForward();
			double num = 5.0;
			double num2 = a.Sum(l => l.volume) * volumeScale;
			// The stub sits 6 lane spacings behind the node for right-side stubs and 6 ahead for
			// left-side ones.
			Vector v3 = v * ((b.isRight ? -1 : 1) * laneSpacing * 6.0);
			// Sideways, the stub center clears the busiest node's half-height by 3 lane spacings
			// plus half the stub width, on the Left side when outbound. Example: 40 + 30 + 10 puts
			// the center at ±80.
			double num3 = (double)(b.isOutbound ? 1 : -1) * (maxVolume * volumeScale / 2.0 + laneSpacing * 3.0 + num2 / 2.0);
			double num4 = num3 + num2 / 2.0;
			foreach (List<LinkRecord> list in GroupAdjacent(a, d.links))
			{
				double num5 = list.Sum(l => l.volume) * volumeScale;
				Point point = GetOffsetPoint(d.node, d.position, num4) + v3;
				Point point2 = GetOffsetPoint(d.node, d.position, d.linkOffsets[list[0]]);
				// Right-side stubs draw from the stub to the node and left-side stubs from the
				// node to the stub, so every band runs forward.
				bool flag = b.isRight;
				if (flag)
				{
					DrawBand(point + v * num, point2 - v * num, num5, list[0].linkColor, (NamedItem)CreateTooltip(list));
				}
				else
				{
					DrawBand(point2 + v * num, point - v * num, num5, list[0].linkColor, (NamedItem)CreateTooltip(list));
				}
				num4 -= num5;
			}
			// The marker is recorded at the stub's center with half its width, for DrawNodeBands
			// to draw later.
			markers.Add((b, GetOffsetPoint(d.node, d.position, num3) + v3, num2 / 2.0, e));
		}

		private void DrawNodeBands()
		{
			// Bars are drawn only for nodes with flow, spanning the stacked top and bottom edges.
			foreach (NodeRecord node in corridorNodes.SelectMany(c => c.nodeLinks).Where(n => n.links.Count > 0 || n.incomingLinks.Count > 0))
			{
				Point point = GetOffsetPoint(node.node, node.position, node.topEdge);
				Point point2 = GetOffsetPoint(node.node, node.position, node.bottomEdge);
				Color c = node.node.color;
				KeyedSetting setting = new KeyedSetting
				{
					Key = node.GetLabel()
				};
				setting.SetName(GetNodeTooltip(node));
				DrawNodeBar(point, point2, c, setting);
			}
			foreach ((LinkEndpoint, Point, double, KeyedSetting) items in markers)
			{
				LinkEndpoint item = items.Item1;
				Point point3 = items.Item2;
				double item2 = items.Item3;
				KeyedSetting item3 = items.Item4;
				DrawNodeBar(point3 + scale.Left * item2, point3 - scale.Left * item2, item.isRight ? positiveColor : negativeColor, item3);
			}
		}

		/// <summary>
		/// The bar is 10 pixels wide along forward, and its ends widen the cross-axis range that
		/// labels must clear.
		/// </summary>
		private void DrawNodeBar(Point a, Point b, Color d, KeyedSetting e)
		{
			Vector vector = scale.GetForward() * 5.0;
			SolidColorBrush solidColorBrush = new SolidColorBrush(d);
			solidColorBrush.Freeze();
			owner.AddPolygon(new Point[]
			{
				a - vector,
				a + vector,
				b + vector,
				b - vector
			}, solidColorBrush, e);
			foreach (Point point in new Point[]
			{
				a,
				b
			})
			{
				double value = scale.GetCrossCoordinate(point);
				minCross = Math.Min(minCross, value);
				maxCross = Math.Max(maxCross, value);
			}
		}

		/// <summary>
		/// For each endpoint, "R:" lines sum legs that start at this node with that key, and "L:"
		/// lines sum legs that end here. The last line is "In:" with the full total at an end stub,
		/// otherwise "Out:" with the total less the legs ending here.
		/// </summary>
		private string GetNodeTooltip(NodeRecord a)
		{
			List<string> list = new List<string>
			{
				a.Name
			};
			foreach (LinkEndpoint endpoint in a.endpoints)
			{
				double num = links.Where(l => l.startEndpoint.key == endpoint.key
					&& ReferenceEquals(l.nodes[0], a)).Sum(l => l.volume);
				double num2 = links.Where(l => l.endEndpoint.key == endpoint.key
					&& ReferenceEquals(l.nodes[l.nodes.Count - 1], a)).Sum(l => l.volume);
				bool flag = num > 0.0;
				if (flag)
				{
					list.Add("R:" + FormatVolume(num) + " @ " + endpoint.detail);
				}
				bool flag2 = num2 > 0.0;
				if (flag2)
				{
					list.Add("L:" + FormatVolume(num2) + " @ " + endpoint.detail);
				}
			}
			bool flag3 = a.incomingLinks.Count > 0;
			if (flag3)
			{
				list.Add(FormatVolume(a.incomingLinks.Sum(l => l.volume)) + " to " + a.incomingLinks[0].startEndpoint.node.name);
			}
			list.Add((a.hasRightStub ? "In: " : "Out: ") + FormatVolume(a.hasRightStub ? a.totalWidth : a.totalWidth - a.rightOverflow));
			return string.Join(Environment.NewLine, list);
		}

		private void DrawLabels()
		{
			// Font sizes below 9 are raised to 9.
			double v = Math.Max(9, owner.GetSettings().GetFontSize());
			List<LabelItem> list = new List<LabelItem>();
			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				foreach (CorridorNode corridor in corridorNodes)
				{
					bool x = IsLabelOnPositiveSide(corridor);
					for (int i = 0; i < corridor.nodeLinks.Count; i++)
					{
						NodeRecord node = corridor.nodeLinks[i];
						bool flag = node.links.Count == 0 && node.incomingLinks.Count == 0;
						if (!flag)
						{
							double num = node.totalWidth - node.rightOverflow;
							// The prefix reports legs starting here ("R:") and legs ending here
							// ("L:"), except at the stub that would already imply them.
							string text = ((node.leftOverflow > 0.0 && !node.hasLeftStub) ? ("R:" + FormatVolume(node.leftOverflow) + "/") : string.Empty) + ((node.rightOverflow > 0.0 && !node.hasRightStub) ? ("L:" + FormatVolume(node.rightOverflow) + "/") : string.Empty);
							string text2 = (node.links.Count == 0) ? FormatVolume(node.incomingLinks.Sum(l => l.volume)) : (text + FormatVolume(node.hasRightStub ? node.totalWidth : num));
							list.Add(new LabelItem
							{
								title = CreateText(node.Name, v, corridor.color, true),
								valueText = CreateText(text2, v - 1.0, Colors.Black, false),
								anchor = scale.GetMainCoordinate(GetPoint(corridor, node.position)),
								positiveSide = x
							});
							bool flag2 = i + 1 < corridor.nodeLinks.Count;
							if (flag2)
							{
								NodeRecord next = corridor.nodeLinks[i + 1];
								double num2 = node.links.Where(l => next.links.Contains(l)).Sum(l => l.volume);
								// A through volume is printed on the band only when the band is at
								// least 1.4 font sizes thick. At size 12 and 0.04 pixels per
								// vehicle that means 420 vehicles.
								bool flag3 = num2 * volumeScale >= v * 1.4;
								if (flag3)
								{
									FormattedText ft = CreateText(FormatVolume(num2), v + 1.0, Colors.White, true);
									Point point = GetOffsetPoint(corridor, (node.position + next.position) / 2.0, 0.0);
									drawingContext.DrawText(ft, new Point(point.X - ft.Width / 2.0, point.Y - ft.Height / 2.0));
								}
							}
						}
					}
				}
			}
			drawingVisual.Drawing.Freeze();
			owner.GetVisualHost().Children.Add(drawingVisual);
			foreach (LabelItem item in list)
			{
				item.width = Math.Max(item.title.Width, item.valueText.Width);
				item.height = item.title.Height + item.valueText.Height;
				// extent is the label's size along the main axis plus 4 pixels of spacing, which
				// ArrangeLabels uses.
				item.extent = (scale.IsHorizontal() ? item.width : item.height) + 4.0;
			}
			double num3 = scale.GetMainComponent(scale.Left);
			foreach (bool flag4 in new bool[]
			{
				true,
				false
			})
			{
				List<LabelItem> list2 = list.Where(l => l.positiveSide == flag4).ToList();
				bool flag5 = list2.Count == 0;
				if (!flag5)
				{
					ArrangeLabels(list2);
					// Each side places labels beyond the outermost bar edge on that side. Rows are
					// spaced by the side's largest label size plus 12.
					double num4 = flag4 ? num3 : (-num3);
					double num5 = (num4 > 0.0) ? maxCross : minCross;
					double num6 = (scale.IsHorizontal()
						? list2.Max(l => l.width)
						: list2.Max(l => l.height)) + 12.0;
					DrawingVisual drawingVisual2 = new DrawingVisual();
					using (DrawingContext drawingContext2 = drawingVisual2.RenderOpen())
					{
						SolidColorBrush solidColorBrush = new SolidColorBrush(gridColor);
						solidColorBrush.Freeze();
						Pen pen = new Pen(solidColorBrush, 0.8);
						pen.Freeze();
						foreach (LabelItem item in list2)
						{
							double num7 = item.start + item.extent / 2.0;
							double v2 = num5 + num4 * (12.0 + item.row * num6);
							// The leader line starts 2 pixels beyond the bar edge and ends 2
							// pixels before the label row.
							drawingContext2.DrawLine(pen, scale.ToPoint(item.anchor, num5 + num4 * 2.0), scale.ToPoint(num7, v2 - num4 * 2.0));
							bool flag6 = scale.IsHorizontal();
							if (flag6)
							{
								double y = (num4 > 0.0) ? v2 : (v2 - item.height);
								drawingContext2.DrawText(item.title, new Point(num7 - item.title.Width / 2.0, y));
								drawingContext2.DrawText(item.valueText, new Point(num7 - item.valueText.Width / 2.0, y + item.title.Height));
							}
							else
							{
								double y2 = num7 - item.height / 2.0;
								drawingContext2.DrawText(item.title, new Point((num4 > 0.0) ? v2 : (v2 - item.title.Width), y2));
								drawingContext2.DrawText(item.valueText, new Point((num4 > 0.0) ? v2 : (v2 - item.valueText.Width), y2 + item.title.Height));
							}
						}
					}
					drawingVisual2.Drawing.Freeze();
					owner.GetVisualHost().Children.Add(drawingVisual2);
				}
			}
		}

		/// <summary>
		/// A corridor's labels go to the side that more of its stubs face. On a tie a lone corridor
		/// uses the positive side, and otherwise the side matches where the corridor lies relative
		/// to the average corridor.
		/// </summary>
		private bool IsLabelOnPositiveSide(CorridorNode a)
		{
			int num = markers.Count(m => ReferenceEquals(m.Item1.node, a) && m.Item1.isOutbound);
			int num2 = markers.Count(m => ReferenceEquals(m.Item1.node, a) && !m.Item1.isOutbound);
			if (num != num2)
			{
				return num > num2;
			}
			if (corridorNodes.Count == 1)
			{
				return true;
			}
			double num3 = corridorNodes.Average(c => scale.GetCrossCoordinate(GetPoint(c, c.source.GetStartPosition())));
			double num4 = scale.GetCrossCoordinate(GetPoint(a, a.source.GetStartPosition()));
			return (num4 - num3) * scale.GetMainComponent(scale.Left) >= 0.0;
		}

		/// <summary>
		/// Greedy packing into three rows. Labels are taken in anchor order and centered on their
		/// anchor, each going into the first row whose last label ends at or before its start. If
		/// no row has room, the label goes into the row that ends soonest and is pushed right to
		/// that row's end.
		/// </summary>
		private static void ArrangeLabels(List<LabelItem> a)
		{
			a.Sort((x, y) => Math.Sign(x.anchor - y.anchor));
			// Example with extent 40: anchors 100, 110 and 120 fill rows 0, 1 and 2. Anchor 130
			// fits nowhere, so it goes into row 0 at 120.
			double[] array = Enumerable.ToArray<double>(Enumerable.Repeat<double>(double.NegativeInfinity, 3));
			foreach (LabelItem item in a)
			{
				double start = item.anchor - item.extent / 2.0;
				int num = Array.FindIndex<double>(array, value => start >= value);
				bool flag = num < 0;
				if (flag)
				{
					num = Array.IndexOf<double>(array, array.Min());
					start = array[num];
				}
				item.row = num;
				item.start = start;
				array[num] = start + item.extent;
			}
		}

		private FormattedText CreateText(string a, double b, Color d, bool e)
		{
			SolidColorBrush solidColorBrush = new SolidColorBrush(d);
			solidColorBrush.Freeze();
			// A null string is drawn as empty text.
			FormattedText formattedText = TextFormatting.CreateFormattedText(a ?? string.Empty, b, solidColorBrush, owner.GetTypeface(), TextAlignment.Left, null);
			bool flag = e;
			if (flag)
			{
				formattedText.SetFontWeight(FontWeights.Bold);
			}
			return formattedText;
		}

		private double GetConnectorStart(int a)
		{
			return connectors[a].startPos;
		}

		internal sealed class LabelItem
		{
			internal FormattedText title;
			internal FormattedText valueText;
			internal double anchor;
			internal double start;
			internal int row;
			internal double extent;
			internal double width;
			internal double height;
			internal bool positiveSide;
		}
	}
}
