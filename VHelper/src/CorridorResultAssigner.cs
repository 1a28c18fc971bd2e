/*
 * Turns corridor traffic results into per-element values and splits transfer-zone demand across
 * the corridor's ordinary zones. ApplyLinkResults clears each element's MaxSpeed and refills it
 * from direct path results. Paired transfer elements share the minimum of their candidates, and
 * path demand is resynced after every change. BuildAssignment zeroes the caller's origin and
 * destination arrays and collects transfer candidates for each direction. It then spreads each
 * candidate's demand over eligible zones using calibrated, network or uniform weights, adding the
 * shares back into those arrays. Positions along the general-purpose path decide which zones lie
 * upstream or downstream of a candidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;
using Views;

internal sealed class CorridorResultAssigner
{
	private readonly VISSIMNetwork network;

	private readonly FreewayCorridorDefinition corridor;

	/// <summary>
	/// Cached result of CorridorBuilder.CollectLinkIds; it stays null until GetCorridorLinkIds
	/// first runs and is then reused, since corridor never changes after construction.
	/// </summary>
	private HashSet<long> corridorLinkIds;

	/// <summary>
	/// Interval passed to every network result lookup; fixed at construction.
	/// </summary>
	private readonly int interval;

	internal CorridorResultAssigner(VISSIMNetwork network, FreewayCorridorDefinition corridor, int interval)
	{
		this.network = network;
		this.corridor = corridor;
		this.interval = interval;
	}

	/// <summary>
	/// Fills the cache on first use, so CollectLinkIds runs once per instance unless it returns
	/// null.
	/// </summary>
	private HashSet<long> GetCorridorLinkIds()
	{
		return corridorLinkIds ?? (corridorLinkIds = CorridorBuilder.CollectLinkIds(corridor));
	}

	/// <summary>
	/// Returns false when there are no elements, no network or applyDemand is false, leaving every
	/// element's MaxSpeed cleared; otherwise it refills values and returns true.
	/// </summary>
	internal bool ApplyLinkResults(IList<NetworkElement> elements, bool applyDemand)
	{
		// Rebuilt on every call, unlike the cached corridor link set passed alongside it.
		HashSet<long> linkIds = CorridorLinkCollector.CollectAllLinks(corridor);
		int currentInterval = interval;
		// Snapshot of MaxSpeed per ZoneId taken before clearing, used later as a pair candidate;
		// ZoneIds must be unique because ToDictionary throws on a duplicate key.
		Dictionary<int, double?> previousValues = elements.ToDictionary((NetworkElement element) => element.ZoneId, (NetworkElement element) => element.MaxSpeed);
		foreach (NetworkElement item in elements)
		{
			if (item != null)
			{
				// Clearing first means an element with no positive result ends with null rather
				// than a stale value.
				item.MaxSpeed = null;
				// Syncing right after clearing keeps path demand consistent with the null value
				// even when the method returns early.
				DemandFlowHelper.SyncPathDemand(item, applyDemand, linkIds);
			}
		}
		if (elements.Count == 0 || network == null || !applyDemand)
		{
			return false;
		}
		Dictionary<int, NetworkElement> elementsByZone = elements.ToDictionary((NetworkElement element) => element.ZoneId);
		HashSet<int> visitedZoneIds = new HashSet<int>();
		// GetLanes().Value is looked up as the partner's ZoneId, and both elements must be
		// transfers; marking both zone ids visited means each pair is handled once, from whichever
		// element comes first.
		foreach (NetworkElement item2 in elements.Where((NetworkElement element) => element.IsInternalTransfer()))
		{
			if (visitedZoneIds.Contains(item2.ZoneId))
			{
				continue;
			}
			if (!elementsByZone.TryGetValue(item2.GetLanes().Value, out var partner) || partner == null || !partner.IsInternalTransfer())
			{
				continue;
			}
			// Both partners get the same smallest candidate; with no candidate both keep null.
			double? value = ResolvePairValue(item2, partner, previousValues, network, currentInterval, linkIds, GetCorridorLinkIds());
			if (value.HasValue)
			{
				item2.MaxSpeed = value;
				partner.MaxSpeed = value;
			}
			visitedZoneIds.Add(item2.ZoneId);
			visitedZoneIds.Add(partner.ZoneId);
		}
		// Unpaired elements, including transfers whose partner was missing, take their own direct
		// path value only when it is positive.
		for (int index = 0; index < elements.Count; index++)
		{
			NetworkElement element = elements[index];
			if (element == null || visitedZoneIds.Contains(element.ZoneId))
			{
				continue;
			}
			double directValue = GetDirectPathValue(element, network, currentInterval, linkIds, GetCorridorLinkIds());
			if (directValue > 0.0)
			{
				element.MaxSpeed = directValue;
			}
			DemandFlowHelper.SyncPathDemand(element, applyDemand, linkIds);
		}
		// Paired transfers are resynced last, after their shared value is set, because their
		// earlier sync ran while MaxSpeed was still null.
		foreach (NetworkElement item3 in elements.Where((NetworkElement element) => element != null && element.IsInternalTransfer() && visitedZoneIds.Contains(element.ZoneId)))
		{
			DemandFlowHelper.SyncPathDemand(item3, applyDemand, linkIds);
		}
		return true;
	}

	/// <summary>
	/// Sets each element's MaxSpeed from the demand at its own index: origin demand if it accepts
	/// origins plus destination demand if it accepts destinations, each clamped at zero. Example:
	/// origin 120 and destination -5 on an element accepting both gives 120; a total of 0 becomes
	/// null. Indices past an array's end add nothing, and a null list or array leaves every element
	/// untouched.
	/// </summary>
	internal static void AssignDemandShares(IList<NetworkElement> elements, double[] originDemands, double[] destinationDemands, bool applyDemand, HashSet<long> linkIds)
	{
		if (elements == null || originDemands == null || destinationDemands == null)
		{
			return;
		}
		for (int i = 0; i < elements.Count; i++)
		{
			NetworkElement element = elements[i];
			if (element != null)
			{
				double num = 0.0;
				if (element.AcceptsOrigin() && i < originDemands.Length)
				{
					num += Math.Max(0.0, originDemands[i]);
				}
				if (element.AcceptsDestination() && i < destinationDemands.Length)
				{
					num += Math.Max(0.0, destinationDemands[i]);
				}
				element.MaxSpeed = ((num > 0.0) ? new double?(num) : null);
				DemandFlowHelper.SyncPathDemand(element, applyDemand, linkIds);
			}
		}
	}

	/// <summary>
	/// Looks up the element's connector by the id from CorridorZoneBuilder.GetConnectorLinkId; null
	/// when the network, its connector map or the element is missing, or no entry matches.
	/// </summary>
	private static SegmentProfile FindConnector(VISSIMNetwork vissimNetwork, NetworkElement element)
	{
		if (vissimNetwork?.Connectors == null || element == null)
		{
			return null;
		}
		if (vissimNetwork.Connectors.TryGetValue(CorridorZoneBuilder.GetConnectorLinkId(element), out var value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Reads a flow between the calibration zones mapped to two element indices. Upstream reads
	/// from the fromIndex zone to the toIndex zone, downstream the reverse. Any out-of-range index
	/// or unmapped zone yields 0, which lets the caller fall back to other weights.
	/// </summary>
	private static double GetCalibratedValue(CalibrationResult calibration, int?[] zoneIndices, int fromIndex, int toIndex, bool upstream)
	{
		if (calibration == null || zoneIndices == null || fromIndex < 0 || toIndex < 0 || fromIndex >= zoneIndices.Length || toIndex >= zoneIndices.Length || !zoneIndices[fromIndex].HasValue || !zoneIndices[toIndex].HasValue)
		{
			return 0.0;
		}
		int num = zoneIndices[fromIndex].Value;
		int num2 = zoneIndices[toIndex].Value;
		if (!upstream)
		{
			return calibration.GetDistance(num2, num);
		}
		return calibration.GetDistance(num, num2);
	}

	/// <summary>
	/// Picks the smallest of up to six candidates: each element's GetSpeed, each snapshot value and
	/// each positive direct path value. Example: speeds 80 and 60, snapshots 70 and null, direct
	/// values 0 and 55 give 55. Returns null only when nothing qualifies.
	/// </summary>
	private static double? ResolvePairValue(NetworkElement first, NetworkElement second, IDictionary<int, double?> previousValues, VISSIMNetwork vissimNetwork, int currentInterval, HashSet<long> linkIds, HashSet<long> corridorLinks)
	{
		List<double> candidates = new List<double>();
		DemandFlowHelper.AddIfNonNegative(candidates, first.GetSpeed());
		DemandFlowHelper.AddIfNonNegative(candidates, second.GetSpeed());
		if (previousValues.TryGetValue(first.ZoneId, out double? value))
		{
			DemandFlowHelper.AddIfNonNegative(candidates, value);
		}
		if (previousValues.TryGetValue(second.ZoneId, out value))
		{
			DemandFlowHelper.AddIfNonNegative(candidates, value);
		}
		double num = GetDirectPathValue(first, vissimNetwork, currentInterval, linkIds, corridorLinks);
		double num2 = GetDirectPathValue(second, vissimNetwork, currentInterval, linkIds, corridorLinks);
		if (num > 0.0)
		{
			candidates.Add(num);
		}
		if (num2 > 0.0)
		{
			candidates.Add(num2);
		}
		if (candidates.Count <= 0)
		{
			return null;
		}
		return candidates.Min();
	}

	/// <summary>
	/// Runs BuildAssignment without unresolved candidates; hasSummary is false and the text empty
	/// when it returns null. The demand arrays are still changed in place.
	/// </summary>
	internal string BuildSummaryText(IList<NetworkElement> elements, CalibrationResult calibration, int?[] zoneIndices, double[] originDemands, double[] destinationDemands, VehicleClass vehicleClass, out bool hasSummary)
	{
		DemandSummary summary = BuildAssignment(elements, calibration, zoneIndices, originDemands, destinationDemands, vehicleClass, false);
		hasSummary = summary != null;
		return (summary != null) ? summary.BuildSummary() : string.Empty;
	}

	/// <summary>
	/// Returns null without touching the arrays if the network or any list is missing. Otherwise
	/// both arrays are overwritten: first zeroed, then refilled with the assigned shares.
	/// </summary>
	internal DemandSummary BuildAssignment(IList<NetworkElement> elements, CalibrationResult calibration, int?[] zoneIndices, double[] originDemands, double[] destinationDemands, VehicleClass vehicleClass, bool includeUnresolved)
	{
		if (network == null || elements == null || originDemands == null || destinationDemands == null)
		{
			return null;
		}
		HashSet<long> linkIds = CorridorLinkCollector.CollectAllLinks(corridor);
		Dictionary<long, int> positions = BuildGeneralPurposeIndex(corridor);
		int currentInterval = interval;
		for (int num = 0; num < elements.Count; num++)
		{
			NetworkElement element = elements[num];
			if (element != null)
			{
				// Every accepting element is zeroed except a non-transfer element with an express
				// restriction, which keeps its incoming value; such elements are never chosen as
				// targets, so that value stays final.
				bool flag = !element.IsInternalTransfer() && DemandFlowHelper.HasExpressRestriction(element, linkIds);
				if (element.AcceptsOrigin() && (!flag || element.IsInternalTransfer()))
				{
					originDemands[num] = 0.0;
				}
				if (element.AcceptsDestination() && (!flag || element.IsInternalTransfer()))
				{
					destinationDemands[num] = 0.0;
				}
			}
		}
		// Upstream candidates come from transfers accepting origins, downstream ones from
		// transfers accepting destinations.
		List<MovementCandidate> list = CollectCandidates(elements, network, currentInterval, positions, true, vehicleClass, includeUnresolved);
		List<MovementCandidate> list2 = CollectCandidates(elements, network, currentInterval, positions, false, vehicleClass, includeUnresolved);
		HashSet<long> expressLinks = CorridorLinkCollector.CollectExpressLaneLinks(corridor);
		DemandSummary summary = new DemandSummary();
		// Shared by all upstream candidates, so an index that got a positive share is skipped
		// later; in ascending position order the upstream-most candidate claims its zones first.
		HashSet<int> hashSet2 = new HashSet<int>();
		foreach (MovementCandidate item in list.OrderBy((MovementCandidate candidate) => candidate.GetPathIndex()))
		{
			summary.GetPrimaryDemands().Add(BuildCalculationState(item, true, elements, calibration, zoneIndices, originDemands, hashSet2, linkIds, expressLinks, positions));
		}
		// Downstream candidates run from the far end back, each taking unclaimed destination zones
		// at or beyond its own position.
		HashSet<int> hashSet3 = new HashSet<int>();
		foreach (MovementCandidate item2 in list2.OrderByDescending((MovementCandidate candidate) => candidate.GetPathIndex()))
		{
			summary.GetSecondaryDemands().Add(BuildCalculationState(item2, false, elements, calibration, zoneIndices, destinationDemands, hashSet3, linkIds, expressLinks, positions));
		}
		return summary;
	}

	/// <summary>
	/// Builds one candidate's record and adds its shares into demands. Weights come from
	/// calibration; if they sum to 0 it falls back to network path flows, then to 1.0 per target.
	/// Each target gets Target × weight / total: with Target 300 and weights {2: 100, 5: 200},
	/// index 2 gets 100 and index 5 gets 200. Only positive shares are stored through GetDelays and
	/// added to assignedIndices.
	/// </summary>
	private RouteCalculationState BuildCalculationState(MovementCandidate candidate, bool upstream, IList<NetworkElement> elements, CalibrationResult calibration, int?[] zoneIndices, double[] demands, HashSet<int> assignedIndices, HashSet<long> linkIds, HashSet<long> expressLinks, Dictionary<long, int> positions)
	{
		RouteCalculationState state = new RouteCalculationState(candidate, upstream);
		state.SetIndex(elements.IndexOf(candidate.GetElement()));
		state.SetControl(FindConnector(network, candidate.GetElement()));
		// SetTimeStamp receives the connector's target link from GetConnectorTargetLink; it plays
		// no part in the split below.
		state.SetTimeStamp(DemandFlowHelper.GetConnectorTargetLink(state.GetControl(), expressLinks, upstream, null));
		state.SetNodeIds(SelectTargetIndices(elements, network, linkIds, positions, candidate.GetPathIndex(), assignedIndices, upstream));
		state.SetCosts(BuildCalibratedWeights(state.GetNodeIds(), calibration, zoneIndices, state.GetIndex(), upstream));
		Dictionary<int, double> dictionary = state.GetCosts();
		DataSeries profile = DataSeries.Calibration;
		if (dictionary.Values.Sum() <= 0.0)
		{
			dictionary = BuildNetworkWeights(state.GetNodeIds(), elements, interval, linkIds);
			profile = DataSeries.Network;
		}
		if (dictionary.Values.Sum() <= 0.0)
		{
			// Uniform fallback; with no target indices the dictionary is empty, the total stays 0
			// and nothing is assigned.
			dictionary = state.GetNodeIds().ToDictionary((int index) => index, (int index) => 1.0);
			profile = DataSeries.Uniform;
		}
		state.SetAltCosts(dictionary);
		state.SetProfile(profile);
		state.SetSpeed(dictionary.Values.Sum());
		// Candidates with no demand, including unresolved ones kept with 0, still return a state
		// carrying their targets and weights.
		if (candidate.Target <= 0.0 || state.GetSpeed() <= 0.0 || demands == null)
		{
			return state;
		}
		foreach (int index in state.GetNodeIds())
		{
			if (!dictionary.TryGetValue(index, out var value) || value <= 0.0)
			{
				continue;
			}
			double num = candidate.Target * value / state.GetSpeed();
			demands[index] += num;
			state.SetDistance(state.GetDistance() + num);
			if (num > 0.0)
			{
				state.GetDelays()[index] = num;
				assignedIndices.Add(index);
			}
		}
		return state;
	}

	/// <summary>
	/// Direct path result for one element, clamped at zero; 0 when TryResolveDirectPath fails.
	/// </summary>
	private static double GetDirectPathValue(NetworkElement element, VISSIMNetwork vissimNetwork, int currentInterval, HashSet<long> linkIds, HashSet<long> corridorLinks)
	{
		return (DemandFlowHelper.TryResolveDirectPath(vissimNetwork, element, currentInterval, linkIds, true, out var value, corridorLinks) ? Math.Max(0, value) : 0);
	}

	/// <summary>
	/// Maps each id in the general-purpose path's LinkConnectorSequence to its first position, so
	/// [10, 20, 10] gives {10: 0, 20: 1}. The map is empty when the path is absent or its sequence
	/// fails to parse, which lets SelectTargetIndices ignore positions.
	/// </summary>
	private static Dictionary<long, int> BuildGeneralPurposeIndex(FreewayCorridorDefinition corridorDefinition)
	{
		List<long> value = default(List<long>);
		Dictionary<long, int> dictionary = new Dictionary<long, int>();
		FreewayPathDefinition generalPurposePath = corridorDefinition?.GetGeneralPurposePath();
		if (generalPurposePath == null || !IdParser.TryParseIdList(generalPurposePath.LinkConnectorSequence, out value))
		{
			return dictionary;
		}
		for (int i = 0; i < value.Count; i++)
		{
			if (!dictionary.ContainsKey(value[i]))
			{
				dictionary[value[i]] = i;
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Keeps only transfer elements that accept origins (upstream) or destinations, have a
	/// connector in the network, and whose connector side from GetConnectorSide is 1 for upstream
	/// or 2 for downstream.
	/// </summary>
	private List<MovementCandidate> CollectCandidates(IList<NetworkElement> elements, VISSIMNetwork vissimNetwork, int currentInterval, Dictionary<long, int> positions, bool upstream, VehicleClass vehicleClass, bool includeUnresolved)
	{
		List<MovementCandidate> list = new List<MovementCandidate>();
		if (elements == null || vissimNetwork?.Connectors == null)
		{
			return list;
		}
		HashSet<long> expressLinks = CorridorLinkCollector.CollectExpressLaneLinks(corridor);
		for (int i = 0; i < elements.Count; i++)
		{
			NetworkElement element = elements[i];
			if (element == null || !element.IsInternalTransfer() || (upstream ? !element.AcceptsOrigin() : !element.AcceptsDestination()))
			{
				continue;
			}
			if (!vissimNetwork.Connectors.TryGetValue(CorridorZoneBuilder.GetConnectorLinkId(element), out var connector) || connector == null)
			{
				continue;
			}
			if ((int)DemandFlowHelper.GetConnectorSide(connector, expressLinks) != (upstream ? 1 : 2))
			{
				continue;
			}
			// Unresolved or non-positive demand drops the element unless includeUnresolved is set;
			// in that case it is kept with demand 0 so it still appears in the summary.
			bool resolved = DemandFlowHelper.TryResolveConnectorPath(vissimNetwork, element, connector, currentInterval, vehicleClass, expressLinks, upstream, out var demand, GetCorridorLinkIds()) && demand > 0;
			if (!resolved && !includeUnresolved)
			{
				continue;
			}
			if (!resolved)
			{
				demand = 0;
			}
			// An unplaced connector gets int.MaxValue upstream or int.MinValue downstream, which
			// sorts it last in its direction's order.
			int position = GetConnectorPosition(connector, positions, upstream);
			list.Add(new MovementCandidate(element, demand, position));
		}
		return list;
	}

	/// <summary>
	/// Returns the element indices a candidate at position limit may feed. Eligible elements are
	/// non-transfers without an express restriction, not yet assigned in this direction, and
	/// accepting origins (upstream) or destinations. Upstream targets lie at or before limit,
	/// downstream ones at or after. Unplaced elements get the opposite extreme, so they pass only
	/// against an unplaced candidate.
	/// </summary>
	private List<int> SelectTargetIndices(IList<NetworkElement> elements, VISSIMNetwork vissimNetwork, HashSet<long> linkIds, Dictionary<long, int> positions, int limit, HashSet<int> assignedIndices, bool upstream)
	{
		List<int> list = new List<int>();
		for (int i = 0; i < elements.Count; i++)
		{
			NetworkElement element = elements[i];
			if (element == null || element.IsInternalTransfer() || assignedIndices.Contains(i) || DemandFlowHelper.HasExpressRestriction(element, linkIds))
			{
				continue;
			}
			if (upstream && !element.AcceptsOrigin())
			{
				continue;
			}
			if (!upstream && !element.AcceptsDestination())
			{
				continue;
			}
			int position = GetPathPosition(element, vissimNetwork, positions, upstream);
			if (!(upstream ? (position <= limit) : (position >= limit)))
			{
				continue;
			}
			list.Add(i);
		}
		// With no general-purpose positions at all, an empty result falls back to every eligible
		// element regardless of position; when positions exist, an empty list is returned as is.
		if (list.Count > 0 || positions.Count > 0)
		{
			return list;
		}
		for (int j = 0; j < elements.Count; j++)
		{
			NetworkElement element = elements[j];
			if (element == null || element.IsInternalTransfer() || assignedIndices.Contains(j) || DemandFlowHelper.HasExpressRestriction(element, linkIds))
			{
				continue;
			}
			if (upstream)
			{
				if (!element.AcceptsOrigin())
				{
					continue;
				}
			}
			else if (!element.AcceptsDestination())
			{
				continue;
			}
			list.Add(j);
		}
		return list;
	}

	/// <summary>
	/// Calibrated flow between each target and the source element, keyed by target index; the
	/// direction handling is in GetCalibratedValue.
	/// </summary>
	private static Dictionary<int, double> BuildCalibratedWeights(IList<int> indices, CalibrationResult calibration, int?[] zoneIndices, int sourceIndex, bool upstream)
	{
		Dictionary<int, double> dictionary = new Dictionary<int, double>();
		foreach (int item in indices)
		{
			dictionary[item] = GetCalibratedValue(calibration, zoneIndices, item, sourceIndex, upstream);
		}
		return dictionary;
	}

	/// <summary>
	/// Second fallback: each target's total-vehicle path flow from the network, or 0 when
	/// unresolved, non-positive or out of range.
	/// </summary>
	private Dictionary<int, double> BuildNetworkWeights(IList<int> indices, IList<NetworkElement> elements, int currentInterval, HashSet<long> linkIds)
	{
		Dictionary<int, double> dictionary = new Dictionary<int, double>();
		VISSIMNetwork vissimNetwork = network;
		foreach (int item in indices)
		{
			double value = 0.0;
			if (vissimNetwork != null && item >= 0 && item < elements.Count && DemandFlowHelper.TryResolvePathValue(vissimNetwork, elements[item], currentInterval, VehicleClass.Total, linkIds, out var flow, GetCorridorLinkIds()) && flow > 0)
			{
				value = flow;
			}
			dictionary[item] = value;
		}
		return dictionary;
	}

	/// <summary>
	/// Position of a target element on the general-purpose path. Upstream it tries the connector's
	/// EndTick id and then its StartTick id; downstream the order is reversed. It then tries the
	/// element's LinkId, GetLinkNumber and a search along the corridor paths. On failure it returns
	/// int.MaxValue upstream or int.MinValue downstream.
	/// </summary>
	private int GetPathPosition(NetworkElement element, VISSIMNetwork vissimNetwork, Dictionary<long, int> positions, bool upstream)
	{
		if (element == null || positions == null)
		{
			return upstream ? int.MaxValue : int.MinValue;
		}
		if (vissimNetwork?.Connectors != null && vissimNetwork.Connectors.TryGetValue(CorridorZoneBuilder.GetConnectorLinkId(element), out var value) && value != null)
		{
			if (TryGetPosition(upstream ? value.EndTick() : value.StartTick(), positions, out var position))
			{
				return position;
			}
			if (TryGetPosition(upstream ? value.StartTick() : value.EndTick(), positions, out position))
			{
				return position;
			}
		}
		if (!TryGetPosition(element.LinkId, positions, out var linkPosition) && !TryGetPosition(element.GetLinkNumber(), positions, out linkPosition) && !TryFindPositionOnPaths(element, vissimNetwork, positions, upstream, out linkPosition))
		{
			return upstream ? int.MaxValue : int.MinValue;
		}
		return linkPosition;
	}

	/// <summary>
	/// Searches each non-null path whose sequence contains one of the element's ids. From the first
	/// match it walks forward (upstream) or backward for a connector whose EndTick (upstream) or
	/// StartTick id has a position. It then tries the path's parent exit or entry connector, then
	/// any connector, in ascending ID, attached to the path's last link (upstream) or first link.
	/// The first path that yields a position wins.
	/// </summary>
	private bool TryFindPositionOnPaths(NetworkElement element, VISSIMNetwork vissimNetwork, Dictionary<long, int> positions, bool upstream, out int position)
	{
		position = 0;
		if (corridor?.Paths == null || vissimNetwork?.Connectors == null || positions.Count == 0)
		{
			return false;
		}
		HashSet<long> hashSet = new HashSet<long>
		{
			element.LinkId,
			element.GetLinkNumber()
		};
		if (vissimNetwork.Connectors.TryGetValue(CorridorZoneBuilder.GetConnectorLinkId(element), out var value) && value != null)
		{
			hashSet.Add(upstream ? value.EndTick() : value.StartTick());
		}
		// Zero ids are dropped so unset link numbers cannot match a sequence entry.
		hashSet.Remove(0L);
		foreach (FreewayPathDefinition item in corridor.Paths.Where((FreewayPathDefinition path) => path != null))
		{
			if (!IdParser.TryParseIdList(item.LinkConnectorSequence, out List<long> ids))
			{
				continue;
			}
			int num = ids.FindIndex(new Predicate<long>(hashSet.Contains));
			if (num < 0)
			{
				continue;
			}
			int num2 = (upstream ? 1 : (-1));
			for (int index = num; index >= 0 && index < ids.Count; index += num2)
			{
				if (TryGetConnectorPosition(vissimNetwork, ids[index], positions, upstream, out position))
				{
					return true;
				}
			}
			// GetValueOrDefault gives 0 for a missing parent connector, which
			// TryGetConnectorPosition rejects.
			long num3 = (upstream ? item.ParentExitConnectorID.GetValueOrDefault() : item.ParentEntryConnectorID.GetValueOrDefault());
			if (TryGetConnectorPosition(vissimNetwork, num3, positions, upstream, out position))
			{
				return true;
			}
			IEnumerable<long> enumerable = (upstream ? Enumerable.Reverse(ids) : ids);
			long firstLinkId = enumerable.FirstOrDefault(vissimNetwork.IsLink);
			foreach (SegmentProfile item2 in vissimNetwork.Connectors.Values.OrderBy((SegmentProfile connector) => connector?.ID ?? 0))
			{
				if (item2 != null && (upstream ? item2.StartTick() : item2.EndTick()) == firstLinkId && TryGetConnectorPosition(vissimNetwork, item2.ID, positions, upstream, out position))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Position of a connector's EndTick id upstream or StartTick id downstream; false for
	/// non-positive ids or unknown connectors. Connectors must be non-null here.
	/// </summary>
	private static bool TryGetConnectorPosition(VISSIMNetwork vissimNetwork, long connectorId, Dictionary<long, int> positions, bool upstream, out int position)
	{
		position = 0;
		if (connectorId > 0 && vissimNetwork.Connectors.TryGetValue(connectorId, out var value) && value != null)
		{
			return TryGetPosition(upstream ? value.EndTick() : value.StartTick(), positions, out position);
		}
		return false;
	}

	/// <summary>
	/// Candidate position from its connector: StartTick id first upstream and EndTick first
	/// downstream, then the other end, which is the reverse of GetPathPosition's preference.
	/// </summary>
	private int GetConnectorPosition(SegmentProfile connector, Dictionary<long, int> positions, bool upstream)
	{
		int num = default(int);
		if (connector == null || positions == null)
		{
			return upstream ? int.MaxValue : int.MinValue;
		}
		if (TryGetPosition(upstream ? connector.StartTick() : connector.EndTick(), positions, out num))
		{
			return num;
		}
		if (TryGetPosition(upstream ? connector.EndTick() : connector.StartTick(), positions, out num))
		{
			return num;
		}
		return upstream ? int.MaxValue : int.MinValue;
	}

	/// <summary>
	/// Only positive ids are looked up; 0 or a negative id always fails with position 0.
	/// </summary>
	private static bool TryGetPosition(long id, Dictionary<long, int> positions, out int position)
	{
		position = 0;
		if (id > 0 && positions != null)
		{
			return positions.TryGetValue(id, out position);
		}
		return false;
	}
}
