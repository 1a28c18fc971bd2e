/*
 * Tracks which simulation links are in play: a list of links, a list of candidates, and a primary
 * and a secondary link that callers set. FindLink resolves a network element to one of these. It
 * searches the candidates first and falls back to the primary or secondary link. DescribeStatuses
 * turns a set of demand kinds into a one-line summary of counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

internal sealed partial class LinkSelection
{
	/// <summary>
	/// Returns the field itself rather than a copy, so changes a caller makes to the list are seen
	/// by FindLink and every later caller.
	/// </summary>
	internal List<SimulationState> GetLinks()
	{
		return links;
	}

	internal List<SimulationState> GetCandidates()
	{
		return candidates;
	}

	internal SimulationState GetPrimaryLink()
	{
		return primaryLink;
	}

	internal void SetPrimaryLink(SimulationState value)
	{
		primaryLink = value;
	}

	internal SimulationState GetSecondaryLink()
	{
		return secondaryLink;
	}

	internal void SetSecondaryLink(SimulationState value)
	{
		secondaryLink = value;
	}

	/// <summary>
	/// A null element gives null. Otherwise the first candidate whose LaneId equals element.ema
	/// wins, then the first whose UpName equals element.Name, both compared ignoring case. Only
	/// when neither matches does LinkId decide: an element for which AcceptsOrigin is true can
	/// match only the primary link's key, any other element only the secondary link's key, and an
	/// unset link never matches.
	/// </summary>
	internal SimulationState FindLink(NetworkElement element)
	{
		// The candidate match (by LaneId, then by UpName) waits in LinkSelection.Candidates.cs: the
		// members it reads exist nowhere. Until it builds, only the primary and secondary links match.
		SimulationState candidate = null;
		FindCandidate(element, ref candidate);
		return ((element != null) ? (candidate ?? ((!element.AcceptsOrigin() || GetPrimaryLink() == null || element.LinkId != GetPrimaryLink().GetKey()) ? ((element.AcceptsOrigin() || GetSecondaryLink() == null || element.LinkId != GetSecondaryLink().GetKey()) ? null : GetSecondaryLink()) : GetPrimaryLink())) : null);
	}

	partial void FindCandidate(NetworkElement element, ref SimulationState candidate);

	internal static string DescribeStatuses(IEnumerable<DemandKind> kinds)
	{
		List<DemandKind> list = (kinds ?? Enumerable.Empty<DemandKind>()).ToList<DemandKind>();
		CultureInfo currentCulture = CultureInfo.CurrentCulture;
		List<string> parts = new List<string>();
		// Parts always follow this table's order, not the input order, and zero counts are
		// dropped. For example, input Metered, Demand, Demand gives two parts: count 2 for Demand,
		// then count 1 for Metered. Kinds missing from the table are ignored, and a null or empty
		// input returns the fallback text.
		ValueTuple<DemandKind, string>[] array = new ValueTuple<DemandKind, string>[]
		{
			new ValueTuple<DemandKind, string>(DemandKind.Demand, RuntimeGuard.Lookup(1924572720)),
			new ValueTuple<DemandKind, string>(DemandKind.InQueue, RuntimeGuard.Lookup(1924554069)),
			new ValueTuple<DemandKind, string>(DemandKind.Metered, RuntimeGuard.Lookup(1924588501)),
			new ValueTuple<DemandKind, string>(DemandKind.Mixed, RuntimeGuard.Lookup(1924575771)),
			new ValueTuple<DemandKind, string>(DemandKind.Unknown, RuntimeGuard.Lookup(1924410118))
		};
		for (int i = 0; i < array.Length; i++)
		{
			ValueTuple<DemandKind, string> valueTuple = array[i];
			DemandKind kind = valueTuple.Item1;
			string item = valueTuple.Item2;
			int count = list.Count((DemandKind q) => q == kind);
			bool hasAny = count > 0;
			if (hasAny)
			{
				parts.Add(count.ToString(currentCulture) + RuntimeGuard.Lookup(1924540373) + item);
			}
		}
		return (parts.Count == 0) ? RuntimeGuard.Lookup(1924410228) : string.Join(RuntimeGuard.Lookup(1924542309), parts);
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private SimulationState primaryLink;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private SimulationState secondaryLink;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<SimulationState> links = new List<SimulationState>();

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<SimulationState> candidates = new List<SimulationState>();
}
