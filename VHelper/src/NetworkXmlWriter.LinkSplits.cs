/*
 * Writes edits from the in-memory network back into an existing XML document while keeping the
 * document's layout. ProcessLinks walks each split that the edit tracker reports. For each one it
 * clones the source link element under the new id and inserts the clone in id order. It then
 * rewrites the geometry of both halves and moves start/end references and link sequences in
 * affected elements onto the right link. Small holder classes carry the state captured by lambdas
 * and delegates. AreaWriter and TravelTimeContext sync attributes and report whether anything
 * changed, and LaneXmlWriter rebuilds one link element, choosing element names, attribute sets and
 * number formats by the file version number.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Xml;

using System.Windows;


using System.Globalization;
using VHelper;

internal static partial class NetworkXmlWriter
{
	/// <summary>
	/// Returns true when at least one split was written; the same flag is passed by ref to
	/// UpdateLinkPoints so geometry edits also set it. The caches candidates, index and
	/// linkIdsByElement live across all splits, so a later split sees elements added or rewritten
	/// by an earlier one.
	/// </summary>
	private static bool ProcessLinks(VHelper.VISSIMNetwork network, System.Xml.XmlDocument document, System.Collections.Generic.Dictionary<long, System.Xml.XmlElement> linkElements, string linkPath)
	{
		var changed = false;
		System.Xml.XmlElement sourceLink;
		System.Xml.XmlElement copiedLink;
		System.Collections.Generic.List<System.Xml.XmlElement> candidates = null;
		System.Collections.Generic.List<long> linkIds;
		NetworkXmlWriter.ElementIndex index = null;
		// Holds the parsed child link id list per element. It is overwritten with the rebuilt path
		// when a sequence changes, so a second split that touches the same element starts from the
		// updated sequence, not the original one.
		var linkIdsByElement = new System.Collections.Generic.Dictionary<System.Xml.XmlElement, System.Collections.Generic.List<long>>();
		foreach (var split in network.GetEditTracker().GetAddedItems())
		{
			// visited and filter are the same ElementSet instance; filter.IsNotVisited is used
			// only after Visited is filled further down.
			var visited = new NetworkXmlWriter.ElementSet();
			NetworkXmlWriter.ElementSet filter = visited;
			// A split is skipped when its source link element is absent, when an element with the
			// new id already exists (so a repeated run does not clone twice), or when the road cache
			// reports the source link removed.
			if (!linkElements.TryGetValue(split.SourceLinkId, out sourceLink) || linkElements.ContainsKey(split.successCount) || network.GetEditTracker().GetRoadCache().IsRemoved(split.SourceLinkId))
			{
				continue;
			}
			// The first UpdateLinkPoints call edits the source link with SourcePointKeys, SourcePointsBefore and the extra
			// state, and its ConflictResult is checked before any cloning.
			var conflict = NetworkXmlWriter.UpdateLinkPoints(sourceLink, linkPath, split.SourceLinkId, split.SourcePointKeys, split.SourcePointsBefore, NetworkXmlWriter.GetConnectorPoints(network, split.SourcePointsBefore), network.GetExtraState(), ref changed);
			// When points moved, every element with the looked-up tag name goes to
			// UpdatePositionReferences together with a one-entry map from the source id to this
			// conflict.
			if (!conflict.IsUnchanged())
			{
				var conflicts = new System.Collections.Generic.Dictionary<long, ConflictResult>
				{
					{ split.SourceLinkId, conflict }
				};
				foreach (var element in document.GetElementsByTagName(RuntimeGuard.Lookup(1924541870)).OfType<System.Xml.XmlElement>().ToList())
				{
					NetworkXmlWriter.UpdatePositionReferences(element, conflicts);
				}
			}
			// The deep clone copies every child of the source link; only the id attribute is
			// replaced with successCount, written in invariant culture so no group separators
			// appear.
			copiedLink = (System.Xml.XmlElement)sourceLink.CloneNode(true);
			copiedLink.SetAttribute(RuntimeGuard.Lookup(1924553212), split.successCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// The index over the links' parent element is built once, on the first split, and
			// reused; it gets linkElements so InsertOrdered can place the copy by its id.
			if (index == null)
			{
				index = new NetworkXmlWriter.ElementIndex((System.Xml.XmlElement)sourceLink.ParentNode, linkElements);
			}
			NetworkXmlWriter.InsertOrdered((System.Xml.XmlElement)sourceLink.ParentNode, copiedLink, split.successCount, index);
			// SourcePointsBefore's points are boxed into one object list that is passed to both following calls;
			// the source link then gets groups and the copy gets history, each with its own
			// connector points.
			var points = split.SourcePointsBefore.Select((Coordinate point) => (object)point).ToList();
			NetworkXmlWriter.UpdateLinkPoints(sourceLink, linkPath, split.SourceLinkId, points, split.groups, NetworkXmlWriter.GetConnectorPoints(network, split.groups), null, ref changed);
			NetworkXmlWriter.UpdateLinkPoints(copiedLink, linkPath, split.successCount, points, split.history, NetworkXmlWriter.GetConnectorPoints(network, split.history), null, ref changed);
			// Every ancestor of either link element goes into Visited, so no candidate that is
			// such an ancestor lands in pending.
			visited.Visited = new System.Collections.Generic.HashSet<System.Xml.XmlElement>(new System.Xml.XmlElement[] { sourceLink, copiedLink }.SelectMany((System.Xml.XmlElement link) => GetAncestors(link)));
			var startLinks = new System.Collections.Generic.HashSet<long>();
			var endLinks = new System.Collections.Generic.HashSet<long>();
			// The first split collects all matching elements in the document. Later splits add
			// only the matching elements inside the new copy, because everything else was
			// collected already and the copy's elements did not exist then.
			if (candidates == null)
			{
				candidates = NetworkXmlWriter.FilterValidElements(document.GetElementsByTagName(RuntimeGuard.Lookup(1924541870)).OfType<System.Xml.XmlElement>()).ToList();
			}
			else
			{
				candidates.AddRange(NetworkXmlWriter.FilterValidElements(copiedLink.GetElementsByTagName(RuntimeGuard.Lookup(1924541870)).OfType<System.Xml.XmlElement>()));
			}
			var pending = candidates.Where(filter.IsNotVisited).ToList();
			foreach (var candidate in pending)
			{
				// MoveToSplitPart decides whether a candidate is affected; unaffected
				// candidates and ones detached from the tree are skipped.
				if (!NetworkXmlWriter.MoveToSplitPart(candidate, split) || candidate.ParentNode == null)
				{
					continue;
				}
				var owner = (System.Xml.XmlElement)candidate.ParentNode;
				// The owner needs a numeric id, otherwise nothing is recorded. The candidate's tag
				// name decides whether that id joins startLinks or endLinks, and
				// UpdateLinkReferences rewrites the owner's keys under the matching XPath.
				if (XmlValueParser.TryParseValue<long>(owner.GetAttribute(RuntimeGuard.Lookup(1924553212)), out var ownerId))
				{
					if (candidate.Name == RuntimeGuard.Lookup(1924465528))
					{
						startLinks.Add(ownerId);
						NetworkXmlWriter.UpdateLinkReferences(owner, RuntimeGuard.Lookup(1924470772), split);
					}
					else if (candidate.Name == RuntimeGuard.Lookup(1924465492))
					{
						endLinks.Add(ownerId);
						NetworkXmlWriter.UpdateLinkReferences(owner, RuntimeGuard.Lookup(1924470739), split);
					}
				}
			}
			// This second pass over the same pending list runs only after the first pass has
			// filled startLinks and endLinks, because BuildPath reads those sets through Contains.
			foreach (var candidate in pending)
			{
				if (!NetworkXmlWriter.TryReadRange(candidate, out var startId, out var endId))
				{
					continue;
				}
				if (!linkIdsByElement.TryGetValue(candidate, out linkIds))
				{
					linkIdsByElement[candidate] = linkIds = NetworkXmlWriter.GetChildLinkIds(candidate);
				}
				// Elements whose range ends and link sequence mention neither the source id nor
				// the new id are left untouched.
				if (startId != split.SourceLinkId && startId != split.successCount && endId != split.SourceLinkId && endId != split.successCount && !linkIds.Contains(split.SourceLinkId) && !linkIds.Contains(split.successCount))
				{
					continue;
				}
				// BuildPath gets the range ends, the old sequence, both link ids, failureCount and
				// the start/end membership tests; its out value is discarded.
				System.Collections.Generic.List<long> path = GeometryMath.BuildPath(startId, linkIds, endId, split.SourceLinkId, split.successCount, split.failureCount, startLinks.Contains, endLinks.Contains, out _);
				var differs = GeometryMath.SequenceDiffers(linkIds, path);
				// Only a changed sequence is written back, into the list GetChildLinkIds reads, and
				// the cache is replaced so later splits compare against this path.
				if (differs)
				{
					NetworkXmlWriter.WriteChildLinkIds(candidate, path);
					linkIdsByElement[candidate] = path;
				}
			}
			// changed is set even when no sequence differed, because a new link element was
			// inserted for this split.
			NetworkXmlWriter.SplitLinkRanges(document, split);
			changed = true;
		}
		return changed;
	}

	/// <summary>
	/// The shallow clone keeps the template's attributes but none of its children; two attributes
	/// get the formatted doubles and one gets the link id. Both inserts go right after the
	/// template, so the whitespace, inserted second, ends up between template and clone. The indent
	/// copies the whitespace before the template when present, otherwise a looked-up default.
	/// </summary>
	private static System.Collections.Generic.IEnumerable<System.Xml.XmlElement> GetAncestors(System.Xml.XmlElement element)
	{
		for (var parent = element.ParentNode as System.Xml.XmlElement; parent != null; parent = parent.ParentNode as System.Xml.XmlElement)
		{
			yield return parent;
		}
	}

	/// <summary>
	/// The length of the source link's first part, which is where the split falls.
	/// </summary>
	private static double GetSplitLength(Statistics split)
	{
		var lengths = ConflictResult.GetCumulativeLengths(split.groups.Select((Coordinate point) => new System.Windows.Point(point.X, point.GetY())).ToList());
		return lengths.Count > 0 ? lengths[lengths.Count - 1] : 0;
	}

	/// <summary>
	/// An element placed on the source link beyond the split point moves onto the new link, its
	/// position counted from the new link's start. Returns true when it moved.
	/// </summary>
	private static bool MoveToSplitPart(System.Xml.XmlElement element, Statistics split)
	{
		double position;
		if (NetworkXmlWriter.ReadLinkId(element) != split.SourceLinkId || !XmlValueParser.TryParseValue<double>(element.GetAttribute(RuntimeGuard.Lookup(1924479941)), out position))
		{
			return false;
		}
		var splitLength = GetSplitLength(split);
		if (position <= splitLength)
		{
			return false;
		}
		var newId = split.successCount.ToString(CultureInfo.InvariantCulture);
		var laneValue = element.GetAttribute(RuntimeGuard.Lookup(1924531688));
		if (!string.IsNullOrEmpty(laneValue))
		{
			var separator = laneValue.IndexOf(RuntimeGuard.Lookup(1924540373), System.StringComparison.Ordinal);
			element.SetAttribute(RuntimeGuard.Lookup(1924531688), separator < 0 ? newId : newId + laneValue.Substring(separator));
		}
		else
		{
			element.SetAttribute(RuntimeGuard.Lookup(1924545839), newId);
		}
		element.SetAttribute(RuntimeGuard.Lookup(1924479941), XmlValueParser.FormatDouble(position - splitLength));
		return true;
	}

	/// <summary>
	/// Ranges on the source link are cut at the split point: a range past it moves onto the new
	/// link, and a range across it keeps its first part and gets a clone on the new link for the
	/// rest.
	/// </summary>
	private static void SplitLinkRanges(System.Xml.XmlDocument document, Statistics split)
	{
		var splitLength = GetSplitLength(split);
		var linkText = split.SourceLinkId.ToString(CultureInfo.InvariantCulture);
		foreach (var element in document.GetElementsByTagName(RuntimeGuard.Lookup(1924541870)).OfType<System.Xml.XmlElement>().ToList())
		{
			double from;
			double to;
			if (element.GetAttribute(RuntimeGuard.Lookup(1924545839)) != linkText || !XmlValueParser.TryParseValue<double>(element.GetAttribute(RuntimeGuard.Lookup(1924467953)), out from) || !XmlValueParser.TryParseValue<double>(element.GetAttribute(RuntimeGuard.Lookup(1924467943)), out to) || to <= splitLength)
			{
				continue;
			}
			if (from >= splitLength)
			{
				element.SetAttribute(RuntimeGuard.Lookup(1924545839), split.successCount.ToString(CultureInfo.InvariantCulture));
				element.SetAttribute(RuntimeGuard.Lookup(1924467953), XmlValueParser.FormatDouble(from - splitLength));
				element.SetAttribute(RuntimeGuard.Lookup(1924467943), XmlValueParser.FormatDouble(to - splitLength));
			}
			else
			{
				element.SetAttribute(RuntimeGuard.Lookup(1924467943), XmlValueParser.FormatDouble(splitLength));
				CloneAtPosition(element, split.successCount, 0, to - splitLength);
			}
		}
	}

	private static System.Xml.XmlElement CloneAtPosition(System.Xml.XmlElement template, long linkId, double firstValue, double secondValue)
	{
		var clone = (System.Xml.XmlElement)template.CloneNode(false);
		clone.SetAttribute(RuntimeGuard.Lookup(1924467953), XmlValueParser.FormatDouble(firstValue));
		clone.SetAttribute(RuntimeGuard.Lookup(1924467943), XmlValueParser.FormatDouble(secondValue));
		clone.SetAttribute(RuntimeGuard.Lookup(1924545839), linkId.ToString(CultureInfo.InvariantCulture));
		var indent = template.PreviousSibling is System.Xml.XmlWhitespace whitespace ? whitespace.Value : RuntimeGuard.Lookup(1924469806);
		template.ParentNode.InsertAfter(clone, template);
		template.ParentNode.InsertAfter(template.OwnerDocument.CreateWhitespace(indent), template);
		return clone;
	}

	/// <summary>
	/// Keeps elements that lack the looked-up attribute and have no direct child of the looked-up
	/// name. The query is deferred until enumerated, which is why callers materialize it with
	/// ToList or AddRange.
	/// </summary>
	private static System.Collections.Generic.IEnumerable<System.Xml.XmlElement> FilterValidElements(System.Collections.Generic.IEnumerable<System.Xml.XmlElement> elements)
	{
		return elements.Where((System.Xml.XmlElement element) => !element.HasAttribute(RuntimeGuard.Lookup(1924554631)) && (element.ChildNodes.OfType<System.Xml.XmlElement>().Count((System.Xml.XmlElement child) => child.Name == RuntimeGuard.Lookup(1924465672)) == 0));
	}

	/// <summary>
	/// Returns whichever of two attribute names the element has, checked in fixed order, or null
	/// when it has neither.
	/// </summary>
	private static string GetTypeAttribute(System.Xml.XmlElement element)
	{
		return element.HasAttribute(RuntimeGuard.Lookup(1924465066)) ? RuntimeGuard.Lookup(1924465066) : element.HasAttribute(RuntimeGuard.Lookup(1924465072)) ? RuntimeGuard.Lookup(1924465072) : null;
	}

	/// <summary>
	/// Rewrites keys that begin with the source id plus the separator and keeps their remainder.
	/// Example: with SourceLinkId 12 and successCount 40, a key of 12, separator, 3 becomes 40, separator,
	/// 3. The separator is part of the prefix, so id 12 never matches a key starting with 120.
	/// </summary>
	private static void UpdateLinkReferences(System.Xml.XmlElement element, string xpath, Statistics split)
	{
		var prefix = split.SourceLinkId.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373);
		foreach (var node in element.SelectNodes(xpath).OfType<System.Xml.XmlElement>())
		{
			var key = node.GetAttribute(RuntimeGuard.Lookup(1924551991));
			if (key.StartsWith(prefix, System.StringComparison.Ordinal))
			{
				node.SetAttribute(RuntimeGuard.Lookup(1924551991), split.successCount.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373) + key.Substring(prefix.Length));
			}
		}
	}

	/// <summary>
	/// Reads ids from the first child named like the id tag. Entries that fail to parse become 0
	/// and are dropped, so 0 never appears in the result; with no such child the list is empty.
	/// </summary>
	private static System.Collections.Generic.List<long> GetChildLinkIds(System.Xml.XmlElement element)
	{
		var idsElement = element.ChildNodes.OfType<System.Xml.XmlElement>().FirstOrDefault((System.Xml.XmlElement child) => child.Name == RuntimeGuard.Lookup(1924553212));
		var ids = idsElement == null ? new System.Collections.Generic.List<long>() : idsElement.ChildNodes.OfType<System.Xml.XmlElement>().Select((System.Xml.XmlElement child) => XmlValueParser.TryParseValue<long>(child.GetAttribute(RuntimeGuard.Lookup(1924553212)), out var id) ? id : 0L).Where((long id) => id != 0L).ToList();
		return ids;
	}

	/// <summary>
	/// Rewrites the link id list that GetChildLinkIds reads, one item per id, in the element's
	/// indentation; items take the name of the list's first item.
	/// </summary>
	private static void WriteChildLinkIds(System.Xml.XmlElement element, System.Collections.Generic.List<long> ids)
	{
		var idsElement = element.ChildNodes.OfType<System.Xml.XmlElement>().FirstOrDefault((System.Xml.XmlElement child) => child.Name == RuntimeGuard.Lookup(1924553212));
		if (idsElement == null)
		{
			idsElement = element.OwnerDocument.CreateElement(RuntimeGuard.Lookup(1924553212));
			NetworkXmlWriter.InsertChildBefore(element, idsElement, null, null);
		}
		var itemName = idsElement.ChildNodes.OfType<System.Xml.XmlElement>().FirstOrDefault()?.Name ?? RuntimeGuard.Lookup(1924552146);
		var items = ids.Select((long id) =>
		{
			var item = element.OwnerDocument.CreateElement(itemName);
			item.SetAttribute(RuntimeGuard.Lookup(1924553212), id.ToString(CultureInfo.InvariantCulture));
			return item;
		}).ToList();
		NetworkXmlWriter.ReplaceChildren(idsElement, items, NetworkXmlWriter.GetIndentOrDefault(idsElement, RuntimeGuard.Lookup(1924552366)));
	}

	/// <summary>
	/// Handles two layouts: range ends as attributes on the element, or the element nested under a
	/// parent and grandparent whose names start with fixed prefixes, where the start comes from the
	/// grandparent. Returns true only when the start id parses; the end id may stay 0.
	/// </summary>
	private static bool TryReadRange(System.Xml.XmlElement element, out long startLinkId, out long endLinkId)
	{
		startLinkId = endLinkId = 0;
		bool found;
		System.Xml.XmlElement parent;
		System.Xml.XmlElement grandParent;
		if (element.HasAttribute(RuntimeGuard.Lookup(1924480372)))
		{
			// The end parse result is ignored, so a missing or bad end leaves endLinkId at 0 while
			// found depends on the start alone.
			XmlValueParser.TryParseValue<long>(element.GetAttribute(RuntimeGuard.Lookup(1924464707)), out endLinkId);
			found = XmlValueParser.TryParseValue<long>(element.GetAttribute(RuntimeGuard.Lookup(1924480372)), out startLinkId);
		}
		else
		{
			parent = element.ParentNode as System.Xml.XmlElement;
			grandParent = parent?.ParentNode as System.Xml.XmlElement;
			if (parent == null || grandParent == null || !parent.Name.StartsWith(RuntimeGuard.Lookup(1924480472), System.StringComparison.Ordinal) || !grandParent.Name.StartsWith(RuntimeGuard.Lookup(1924470567), System.StringComparison.Ordinal))
			{
				found = false;
			}
			else
			{
				// Without a usable end attribute, the end falls back to the link attribute of the
				// grandparent's first child named like the start attribute, and to 0 when that is
				// missing or does not parse.
				if (!XmlValueParser.TryParseValue<long>(element.GetAttribute(RuntimeGuard.Lookup(1924464707)), out endLinkId))
				{
					var startElement = grandParent.ChildNodes.OfType<System.Xml.XmlElement>().FirstOrDefault((System.Xml.XmlElement child) => child.Name == RuntimeGuard.Lookup(1924480372));
					if (startElement == null || !XmlValueParser.TryParseValue<long>(startElement.GetAttribute(RuntimeGuard.Lookup(1924545839)), out endLinkId))
					{
						endLinkId = 0;
					}
				}
				found = XmlValueParser.TryParseValue<long>(grandParent.GetAttribute(RuntimeGuard.Lookup(1924545839)), out startLinkId);
			}
		}
		return found;
	}

	/// <summary>
	/// For each node under builder.Element matched by xpath whose attributeName value is a key in
	/// builder.Attributes, queues an action carrying that node and the mapped value. Nothing is
	/// written until the caller runs builder.Actions; nodes lacking the attribute or holding an
	/// unknown value are skipped.
	/// </summary>
	private static void BindTemplate(string xpath, string attributeName, ref NetworkXmlWriter.ActionBuilder builder)
	{
		var nameHolder = new NetworkXmlWriter.ContextNameHolder();
		nameHolder.contextName = attributeName;
		foreach (var node in builder.Element.SelectNodes(xpath).OfType<System.Xml.XmlElement>())
		{
			var elementContext = new NetworkXmlWriter.ElementContext();
			elementContext.context = nameHolder;
			elementContext.element = node;
			var setter = new NetworkXmlWriter.AttributeValueSetter();
			setter.Context = elementContext;
			// TryGetValue writes straight into setter.Value, so each queued delegate owns its own
			// value and element rather than sharing loop variables.
			if (setter.Context.element.HasAttribute(setter.Context.context.contextName) && builder.Attributes.TryGetValue(setter.Context.element.GetAttribute(setter.Context.context.contextName), out setter.Value))
			{
				builder.Actions.Add(new System.Action(setter.ApplyValue));
			}
		}
	}

	private sealed class LinkSyncContext
	{
		public VHelper.VISSIMNetwork Network;
		public System.Collections.Generic.Dictionary<long, System.Xml.XmlElement> ElementsById;
		public System.Collections.Generic.HashSet<long> ProcessedIds;

		/// <summary>
		/// A file link goes when the model no longer has it, or when the tracker reports it added
		/// or changed, so that it is rebuilt from the model.
		/// </summary>
		internal bool ShouldRemove(long id)
		{
			LinkModel road;
			return ElementsById.ContainsKey(id) && (!Network.TryGetRoad(id, out road) || Network.GetEditTracker().GetRoadCache().IsAddedOrChanged(id));
		}

		/// <summary>
		/// A model link is built when the file lacks it or its element is being removed.
		/// </summary>
		internal bool ShouldCreate(long id)
		{
			LinkModel road;
			return Network.TryGetRoad(id, out road) && (!ElementsById.ContainsKey(id) || ProcessedIds.Contains(id));
		}
	}

	private sealed class AreaWriter
	{
		public VHelper.VISSIMNetwork Network;
		public System.Xml.XmlDocument Document;

		/// <summary>
		/// Each result is OR-ed in, so the method returns true if any attribute or the polyline
		/// changed; |= does not short-circuit, so every setter still runs after a change.
		/// </summary>
		internal bool WriteAreaAttributes(MapElement area, System.Xml.XmlElement element)
		{
			var changed = false;
			changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924548511), area.DisplayTypeID.ToString(CultureInfo.InvariantCulture), false);
			changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924547831), area.Level.ToString(CultureInfo.InvariantCulture), false);
			changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924553860), area.Name ?? string.Empty, false);
			changed |= NetworkXmlWriter.SyncPolyline(Network, Document, element, area.Points, area.IsVisible());
			return changed;
		}
	}

	private sealed class PointListHolder
	{
		public System.Collections.Generic.List<System.Windows.Point> Points;
	}

	private sealed class TravelTimeContext
	{
		public System.Xml.XmlDocument Document;

		/// <summary>
		/// Ensures both section children exist and writes link id and position into each. A missing
		/// section is created with placeholder attributes, appended using the element's indent, and
		/// then overwritten by the two setters that follow, so changed is already true for it.
		/// </summary>
		internal bool WriteTravelTimeAttributes(VHelper.TravelTimeMeasurement measurement, System.Xml.XmlElement element)
		{
			var changed = false;
			changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924553860), measurement.Name ?? string.Empty, false);
			System.Xml.XmlElement section;
			var indent = NetworkXmlWriter.GetIndentOrDefault(element, RuntimeGuard.Lookup(1924480778));
			foreach (var entry in new System.Tuple<string, long, double>[] { new System.Tuple<string, long, double>(RuntimeGuard.Lookup(1924422335), measurement.EndLinkID, measurement.EndLinkPos), new System.Tuple<string, long, double>(RuntimeGuard.Lookup(1924421901), measurement.StartLinkID, measurement.StartLinkPos) })
			{
				section = element[entry.Item1];
				if (section == null)
				{
					section = Document.CreateElement(entry.Item1);
					section.SetAttribute(RuntimeGuard.Lookup(1924545839), RuntimeGuard.Lookup(1924554142));
					section.SetAttribute(RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142));
					NetworkXmlWriter.InsertChildBefore(element, section, null, indent);
					changed = true;
				}
				changed |= NetworkXmlWriter.SetFlagAttribute(section, RuntimeGuard.Lookup(1924545839), entry.Item2.ToString(CultureInfo.InvariantCulture), false);
				changed |= NetworkXmlWriter.SetDoubleAttribute(section, RuntimeGuard.Lookup(1924479941), entry.Item3);
			}
			return changed;
		}
	}

	private sealed class IdMatcher
	{
		public long MinimumId;

		/// <summary>
		/// False when the id attribute is missing or unparsable; otherwise the comparison is
		/// strict, so an id equal to MinimumId does not match.
		/// </summary>
		internal bool IsIdAboveThreshold(System.Xml.XmlElement element)
		{
			return XmlValueParser.TryParseValue<long>(element.GetAttribute(RuntimeGuard.Lookup(1924553212)), out var id) && id > MinimumId;
		}
	}

	private sealed partial class LaneXmlWriter
	{
		private readonly System.Xml.XmlDocument Document;
		private readonly LinkModel Link;
		/// <summary>
		/// Null unless the link is a SegmentProfile; lane usage and lane ranges write nothing in
		/// that case.
		/// </summary>
		private readonly SegmentProfile LaneLink;
		private readonly VHelper.VISSIMNetwork Network;
		private readonly int Version;

		internal LaneXmlWriter(System.Xml.XmlDocument document, LinkModel link, int version)
		{
			Document = document;
			Link = link;
			LaneLink = link as SegmentProfile;
			Network = link.GetNetwork();
			Version = version;
		}

		/// <summary>
		/// Version 301 and above uses the default double format; older versions use
		/// FormatDoubleWithDigits with six digits. Example: version 300 takes the six-digit path,
		/// 301 the default one.
		/// </summary>
		internal static string FormatValue(int version, double value)
		{
			return version >= 301 ? XmlValueParser.FormatDouble(value) : XmlValueParser.FormatDoubleWithDigits(value, 6, false);
		}

		private string FormatDistance(double value)
		{
			return FormatValue(Version, value);
		}

		/// <summary>
		/// Attributes are set first, in a fixed order. The child writers are then chosen by
		/// version: 201 and above runs eight delegates, older files run six. The closing indent at
		/// depth 2 is added only if a writer appended children.
		/// </summary>
		internal void WriteLink(System.Xml.XmlElement element)
		{
			var context = new LaneWriteContext();
			context.writer = this;
			context.element = element;
			// Cost and surcharges also pass their float value, so an existing attribute that
			// parses to the same float is left alone and only formatting differences cause no
			// rewrite.
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465478), FormatDistance((double)Link.CostPerKm), new float?((float)Link.CostPerKm), false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924421651), Link.DesiredDirection, null, true);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924548511), Link.DisplayTypeID.ToString(CultureInfo.InvariantCulture), null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465846), FormatDistance(Link.EmergencyStopDistance), null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465826), Link.Gradient, null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465811), XmlValueParser.FormatBool(Link.IsPedArea), null, false);
			// An empty or null Level becomes null, which removes the attribute instead of writing
			// an empty one.
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924547831), string.IsNullOrEmpty(Link.Level) ? null : Link.Level, null, true);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924549365), Link.LinkBehaviorTypeID.ToString(CultureInfo.InvariantCulture), null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465795), XmlValueParser.FormatBool(Link.IsEvaluated), null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465917), FormatDistance(Link.EvalSegmentLength), null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465896), FormatDistance(Link.LaneChangeDistance), null, false);
			// Written only for version 700 and above with a positive distribution id; in every
			// other case null removes the attribute.
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924548867), Version >= 700 && Link.LaneChangeDistanceDistributionID > 0 ? Link.LaneChangeDistanceDistributionID.ToString(CultureInfo.InvariantCulture) : null, null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465880), XmlValueParser.FormatBool(Link.IsLaneChangeDistancePerLane), null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924553860), Link.Name ?? string.Empty, null, true);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924553212), Link.ID.ToString(CultureInfo.InvariantCulture), null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465713), XmlValueParser.FormatBool(Link.ShowVehicle), null, false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465703), FormatDistance((double)Link.Surcharge1), new float?(Link.Surcharge1), false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465706), FormatDistance((double)Link.Surcharge2), new float?(Link.Surcharge2), false);
			SetOptionalAttribute(context.element, RuntimeGuard.Lookup(1924465689), FormatDistance(Link.Thickness), null, false);
			foreach (var write in Version >= 201 ? new System.Action[] { context.WriteUserDefinedAttributes, context.WriteStartUsage, context.WritePoints, context.WriteLabel, context.WriteLanes, context.WriteVehicleTypes, context.WriteLaneRanges, context.WriteEndUsage } : new System.Action[] { context.WriteStartUsage, context.WritePoints, context.WriteLabel, context.WriteLanes, context.WriteVehicleTypes, context.WriteEndUsage })
			{
				write();
			}
			AppendIndent(context.element, 2);
		}

		/// <summary>
		/// A null value removes the attribute. An existing one is compared as exact text when
		/// exactMatch is set, as a parsed float when numericValue is given, and by ValuesEqual
		/// otherwise; an equal value is not rewritten. A new attribute goes before the first
		/// existing one chosen by IsAfterLabel, or is appended when none is.
		/// </summary>
		private static void SetOptionalAttribute(System.Xml.XmlElement element, string name, string value, float? numericValue, bool exactMatch)
		{
			var attributeName = new AttributeName();
			attributeName.label = name;
			if (value == null)
			{
				element.RemoveAttribute(attributeName.label);
				return;
			}
			var attribute = element.GetAttributeNode(attributeName.label);
			if (attribute != null)
			{
				if (exactMatch ? (attribute.Value == value) : (numericValue.HasValue ? XmlValueParser.TryParseValue<float>(attribute.Value, out var current) && (current == numericValue.Value) : NetworkXmlWriter.ValuesEqual(attribute.Value, value)))
				{
					return;
				}
				attribute.Value = value;
			}
			else
			{
				var created = element.OwnerDocument.CreateAttribute(attributeName.label);
				created.Value = value;
				var next = element.Attributes.OfType<System.Xml.XmlAttribute>().FirstOrDefault(attributeName.IsAfterLabel);
				if (next == null)
				{
					element.Attributes.Append(created);
				}
				else
				{
					element.Attributes.InsertBefore(created, next);
				}
			}
		}

		/// <summary>
		/// Each child is preceded by a whitespace node made of the looked-up string and depth tabs,
		/// so appended elements keep the file's indentation; attributes are set in the given order.
		/// </summary>
		private System.Xml.XmlElement AppendElement(System.Xml.XmlElement parent, string name, int depth, params (string, string)[] attributes)
		{
			parent.AppendChild(Document.CreateWhitespace(RuntimeGuard.Lookup(1924552366) + new string('\t', depth)));
			var child = Document.CreateElement(name);
			foreach (var attribute in attributes)
			{
				child.SetAttribute(attribute.Item1, attribute.Item2);
			}
			parent.AppendChild(child);
			return child;
		}

		/// <summary>
		/// Adds the closing whitespace only when the element has children, so an empty element
		/// stays empty.
		/// </summary>
		private void AppendIndent(System.Xml.XmlElement element, int depth)
		{
			if (element.HasChildNodes)
			{
				element.AppendChild(Document.CreateWhitespace(RuntimeGuard.Lookup(1924552366) + new string('\t', depth)));
			}
		}

		/// <summary>
		/// Writes the list at depth and one item per key at depth + 1; with no keys the list stays
		/// empty and gets no closing indent.
		/// </summary>
		private void AppendElementList(System.Xml.XmlElement parent, string listName, string itemName, int depth, System.Collections.Generic.IEnumerable<string> keys)
		{
			var list = AppendElement(parent, listName, depth);
			foreach (var key in keys)
			{
				AppendElement(list, itemName, depth + 1, (RuntimeGuard.Lookup(1924551991), key));
			}
			AppendIndent(list, depth);
		}

		private void WriteUserDefinedAttributes(System.Xml.XmlElement element)
		{
			foreach (var entry in Link.UserDefinedAttributes)
			{
				AppendElement(element, RuntimeGuard.Lookup(1924480462), 3, (RuntimeGuard.Lookup(1924551991), entry.Key), (RuntimeGuard.Lookup(1924531897), entry.Value));
			}
		}

		/// <summary>
		/// The count check keeps an empty vehicle type list from being written.
		/// </summary>
		private void WriteLaneNumbers(System.Xml.XmlElement element)
		{
			if (Link.GetVehicleTypeIds().Count > 0)
			{
				AppendElementList(element, RuntimeGuard.Lookup(1924549241), RuntimeGuard.Lookup(1924552146), 3, Link.GetVehicleTypeIds().Select((int typeId) => typeId.ToString(CultureInfo.InvariantCulture)));
			}
		}

		/// <summary>
		/// Version 1300 and above writes separate link and position attributes. Older versions join
		/// tick, the separator and one value of FirstNonZeroPair into one attribute. Example: tick
		/// 5 with FirstNonZeroPair (2, 7) gives 5, separator, 2 at the start and 5, separator, 7 at
		/// the end.
		/// </summary>
		private void WriteLaneUsage(System.Xml.XmlElement element, string name)
		{
			if (LaneLink == null)
			{
				return;
			}
			var isStart = name == RuntimeGuard.Lookup(1924465528);
			var tick = isStart ? LaneLink.StartTick() : LaneLink.EndTick();
			var distance = FormatDistance(isStart ? LaneLink.StartDistance() : LaneLink.EndDistance());
			if (Version >= 1300)
			{
				AppendElement(element, name, 3, (RuntimeGuard.Lookup(1924545839), tick.ToString(CultureInfo.InvariantCulture)), (RuntimeGuard.Lookup(1924479941), distance));
			}
			else
			{
				var (first, second) = LaneLink.FirstNonZeroPair();
				AppendElement(element, name, 3, (RuntimeGuard.Lookup(1924531688), tick.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373) + (isStart ? first : second).ToString(CultureInfo.InvariantCulture)), (RuntimeGuard.Lookup(1924479941), distance));
			}
		}

		/// <summary>
		/// Nests geometry at depth 3, the point list at 4 and points at 5, with element names that
		/// switch at version 600. X and Y pass through Network.Frame.ResolvePoint with IsFlagged before
		/// formatting, while Z is written as stored.
		/// </summary>
		private void WritePoints(System.Xml.XmlElement element)
		{
			var geometry = AppendElement(element, RuntimeGuard.Lookup(1924552102), 3);
			var pointList = AppendElement(geometry, Version >= 600 ? RuntimeGuard.Lookup(1924552184) : RuntimeGuard.Lookup(1924552069), 4);
			foreach (var point in Link.GetPoints3D())
			{
				var position = Network.Frame.ResolvePoint(point.X, point.GetY(), Link.IsFlagged());
				var attributes = new System.Collections.Generic.List<(string, string)>();
				// The heading is written only from version 1000 on and only when positive, so a
				// zero heading leaves the attribute out.
				if (Version >= 1000 && (point.GetHeading() > 0))
				{
					attributes.Add((RuntimeGuard.Lookup(1924465673), point.GetHeading().ToString(RuntimeGuard.Lookup(1924537021), CultureInfo.InvariantCulture)));
				}
				if (Version >= 1000)
				{
					attributes.Add((RuntimeGuard.Lookup(1924465779), point.GetYUnit()));
					attributes.Add((RuntimeGuard.Lookup(1924465772), point.GetZUnit()));
				}
				attributes.Add((RuntimeGuard.Lookup(1924465412), FormatDistance(position.X)));
				attributes.Add((RuntimeGuard.Lookup(1924465420), FormatDistance(position.Y)));
				attributes.Add((RuntimeGuard.Lookup(1924465756), FormatDistance(point.GetZ())));
				AppendElement(pointList, Version >= 600 ? RuntimeGuard.Lookup(1924466096) : RuntimeGuard.Lookup(1924465730), 5, attributes.ToArray());
			}
			AppendIndent(pointList, 4);
			AppendIndent(geometry, 3);
		}

		/// <summary>
		/// Skipped when the label is shown and both offsets are zero; a hidden label or any nonzero
		/// offset writes the element.
		/// </summary>
		private void WriteLabel(System.Xml.XmlElement element)
		{
			if (Link.IsShowLabel && (Link.GetLeftOffset() == 0) && (Link.GetRightOffset() == 0))
			{
				return;
			}
			var label = AppendElement(element, RuntimeGuard.Lookup(1924421679), 3, (RuntimeGuard.Lookup(1924466092), XmlValueParser.FormatBool(Link.IsShowLabel)));
			AppendElement(label, RuntimeGuard.Lookup(1924466076), 4, (RuntimeGuard.Lookup(1924465412), FormatDistance(Link.GetLeftOffset())), (RuntimeGuard.Lookup(1924465420), FormatDistance(Link.GetRightOffset())));
			AppendIndent(label, 3);
		}

		/// <summary>
		/// No ranges element is written when LaneLink is missing or Counts is empty; each entry
		/// writes its Value and Key as two attributes.
		/// </summary>
		private void WriteLaneRanges(System.Xml.XmlElement element)
		{
			if (LaneLink == null || LaneLink.Counts().Count == 0)
			{
				return;
			}
			var ranges = AppendElement(element, RuntimeGuard.Lookup(1924466060), 3);
			foreach (var entry in LaneLink.Counts())
			{
				AppendElement(ranges, RuntimeGuard.Lookup(1924466170), 4, (RuntimeGuard.Lookup(1924548884), entry.Value.ToString(CultureInfo.InvariantCulture)), (RuntimeGuard.Lookup(1924549307), entry.Key.ToString(CultureInfo.InvariantCulture)));
			}
			AppendIndent(ranges, 3);
		}
	}
}
