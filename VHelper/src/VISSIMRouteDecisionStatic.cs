/*
 * Holds analysis results and models one route of a route decision: its start and end links, the
 * connector links between them, per-class fractions and distances. Link queries work on two views.
 * One is FullComponentList, a cached list of link ids as strings running start, connectors, end;
 * the other is the raw ComponentLinkConnector list. TryLocateSequence drives TryFindLinkSequence
 * and TryReplaceLinks, and TryReplaceLinks builds a new link list without changing the route.
 * Clone makes copies whose collections can be edited apart from the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

/// <summary>
/// IsValid depends only on the error list, not on the hasErrors flag, which callers set separately.
/// </summary>
internal sealed class AnalysisResult
{
    private bool hasErrors;
    private bool isComplete;
    private int count;
    private double minimum;
    private double maximum;
    private bool[,] validMask;
    private double[] weights;
    private double[] offsets;
    private List<string> errors;
    private List<TargetTracker> entries;

    /// <summary>
    /// The error and entry lists are created here and their setters are private, so the instances
    /// are never replaced, though callers may add to them.
    /// </summary>
    public AnalysisResult()
    {
        SetErrors(new List<string>());
        SetEntries(new List<TargetTracker>());
    }

    public bool IsValid
    {
        get
        {
            return GetErrors().Count == 0;
        }
    }

    public bool GetHasErrors()
    {
        return hasErrors;
    }

    public void SetHasErrors(bool value)
    {
        hasErrors = value;
    }

    public bool GetIsComplete()
    {
        return isComplete;
    }

    public void SetIsComplete(bool value)
    {
        isComplete = value;
    }

    public int GetCount()
    {
        return count;
    }

    public void SetCount(int value)
    {
        count = value;
    }

    public double GetMinimum()
    {
        return minimum;
    }

    public void SetMinimum(double value)
    {
        minimum = value;
    }

    public double GetMaximum()
    {
        return maximum;
    }

    public void SetMaximum(double value)
    {
        maximum = value;
    }

    public double[,] Values { get; set; }

    public bool[,] GetValidMask()
    {
        return validMask;
    }

    public void SetValidMask(bool[,] value)
    {
        validMask = value;
    }

    public double[] GetWeights()
    {
        return weights;
    }

    public void SetWeights(double[] value)
    {
        weights = value;
    }

    public double[] GetOffsets()
    {
        return offsets;
    }

    public void SetOffsets(double[] value)
    {
        offsets = value;
    }

    public List<string> GetErrors()
    {
        return errors;
    }

    private void SetErrors(List<string> value)
    {
        errors = value;
    }

    public List<TargetTracker> GetEntries()
    {
        return entries;
    }

    private void SetEntries(List<TargetTracker> value)
    {
        entries = value;
    }
}

internal sealed class RouteOption
{
    public string Name;
    public bool IsSet;
    public int Index;
}

public sealed partial class RouteChoice
{
    /// <summary>
    /// Starts as a plain list, so the first FullComponentList read fails the cast below and builds
    /// the cache.
    /// </summary>
    private List<string> fullComponentList = new List<string>();

    public List<long> ComponentLinkConnector { get; set; } = new List<long>();

    public List<string> FullComponentList
    {
        get
        {
            // The cache is rebuilt when its IsUpToDate check against this route fails; callers
            // receive the cached instance itself.
            ComponentNameList list = fullComponentList as ComponentNameList;
            if (list == null || !list.IsUpToDate(this))
            {
                fullComponentList = list = new ComponentNameList(this);
            }
            return list;
        }
    }

    public List<long> BuildStaticRoute()
    {
        return VISSIMNetwork.GetStaticRouteSequence(StartLinkID, ComponentLinkConnector, EndLinkID);
    }

    public long EndLinkID { get; set; }

    public long ID { get; set; }

    public string Name { get; set; } = string.Empty;

    public long RouteDecisionID { get; set; }

    public long StartLinkID { get; set; }

    public string VehicleClass { get; set; }

    public RoutingEnums.ZoneType RoutingType { get; set; } = RoutingEnums.ZoneType.Static;

    public long EndParkingLot { get; set; } = 0L;

    public double RelativeFlowSameParkingLot { get; set; } = 1d;

    public string ParkingDirection { get; set; }

    public double StartDistance { get; set; }

    public double EndDistance { get; set; }

    public string Formula { get; set; }

    public SortedDictionary<int, double> Fractions { get; set; } = new SortedDictionary<int, double>();

    public List<long> PartialDecisionIDs { get; set; } = new List<long>();

    /// <summary>
    /// Extension, yield time and red clearance serve as the static, partial and parking keys.
    /// </summary>
    public double GetFractionForVehicle(SignalTimings timings)
    {
        return GetFractionByType(timings.GetExtension(), timings.GetYieldTime(), timings.GetRedClearance());
    }

    /// <summary>
    /// Only one key is used, chosen by RoutingType; any other zone type gives 0.
    /// </summary>
    public double GetFractionByType(int staticKey, int partialKey, int parkingKey)
    {
        switch (RoutingType)
        {
            case RoutingEnums.ZoneType.Static:
                return GetFraction(staticKey);
            case RoutingEnums.ZoneType.Partial:
                return GetFraction(partialKey);
            case RoutingEnums.ZoneType.Parking:
                return GetFraction(parkingKey);
            default:
                return 0d;
        }
    }

    /// <summary>
    /// Without fractions the whole flow (1) applies. Otherwise the fraction of the given start
    /// time, or else of the latest start time before it (the first one when none is earlier).
    /// </summary>
    public double GetFraction(int startTime)
    {
        if (Fractions.Count == 0)
        {
            return 1d;
        }
        if (Fractions.TryGetValue(startTime, out double fraction))
        {
            return fraction;
        }
        int key = (from x in Fractions.Keys where x <= startTime select x).DefaultIfEmpty(Fractions.Keys.Min()).Max();
        return Fractions[key];
    }

    public double TotalFractions
    {
        get
        {
            return Fractions.Values.Sum();
        }
    }

    /// <summary>
    /// Drops at most one leading connector equal to the start link and one trailing connector equal
    /// to the end link, then collapses adjacent duplicates. Example: start 5, end 9 and connectors
    /// 5, 7, 7, 9 become 7. Returns whether anything was removed.
    /// </summary>
    public bool TrimRouteLinks()
    {
        bool changed = false;
        if (ComponentLinkConnector.Count > 0 && StartLinkID == ComponentLinkConnector[0])
        {
            ComponentLinkConnector.RemoveAt(0);
            changed = true;
        }
        if (ComponentLinkConnector.Count > 0 && EndLinkID == ComponentLinkConnector[ComponentLinkConnector.Count - 1])
        {
            ComponentLinkConnector.RemoveAt(ComponentLinkConnector.Count - 1);
            changed = true;
        }
        // Walking backwards means RemoveAt only shifts entries already visited.
        for (int i = ComponentLinkConnector.Count - 1; i > 0; i--)
        {
            if (ComponentLinkConnector[i] == ComponentLinkConnector[i - 1])
            {
                ComponentLinkConnector.RemoveAt(i);
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// Keys ascend because Fractions is sorted. Values use default ToString, so the decimal
    /// separator follows the current culture: {1: 0.5, 2: 0.25} gives "1:0.5;2:0.25" under a
    /// culture using a point, with the trailing semicolon removed.
    /// </summary>
    public string FractionsString
    {
        get
        {
            string text = string.Empty;
            foreach (KeyValuePair<int, double> fraction in Fractions)
            {
                text = text + fraction.Key.ToString() + ":" + fraction.Value.ToString() + ";";
            }
            return text.Length > 0 ? text.Substring(0, text.Length - 1) : string.Empty;
        }
    }

    /// <summary>
    /// Tests the other route's full list, start through end, against this route's list. When both
    /// share a start link, an other that starts at a smaller distance does not cover this route.
    /// Likewise, an other that ends farther along a shared end link does not cover it. A null other
    /// throws.
    /// </summary>
    public bool IsCoveredBy(RouteChoice other)
    {
        bool covered = ContainsLinkSequence(other.FullComponentList.ToArray());
        if (covered)
        {
            if (other.StartLinkID == StartLinkID && other.StartDistance < StartDistance)
            {
                covered = false;
            }
            if (other.EndLinkID == EndLinkID && other.EndDistance > EndDistance)
            {
                covered = false;
            }
        }
        return covered;
    }

    /// <summary>
    /// Weaker than IsCoveredBy: only the other route's start and end ids must occur in this route's
    /// list, with the start not after the end, plus the same distance checks. Links in between are
    /// ignored.
    /// </summary>
    public bool IsCoveredByLinkRange(RouteChoice other)
    {
        bool covered = IsOrdered(other.StartLinkID.ToString(), other.EndLinkID.ToString());
        if (covered)
        {
            if (other.StartLinkID == StartLinkID && other.StartDistance < StartDistance)
            {
                covered = false;
            }
            if (other.EndLinkID == EndLinkID && other.EndDistance > EndDistance)
            {
                covered = false;
            }
        }
        return covered;
    }

    internal bool ContainsLinkSequence(string[] links)
    {
        return TokenMatcher.ContainsSequence(FullComponentList, links);
    }

    public bool ContainsLinkSequence(string links)
    {
        // Tokens are space-separated and runs of spaces are skipped; a null string throws.
        string[] parts = links.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        return ContainsLinkSequence(parts);
    }

    /// <summary>
    /// Searches the connector links plus the static-end case, never the start link; null or blank
    /// input gives false.
    /// </summary>
    public bool TryFindLinkSequence(string links)
    {
        if (string.IsNullOrWhiteSpace(links))
        {
            return false;
        }
        int index;
        bool atEnd;
        return TryLocateSequence(links.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), out index, out atEnd);
    }

    /// <summary>
    /// On failure links is null and endLinkId keeps the current end. The route itself is never
    /// modified; callers get the rewritten list. Example: connectors 1, 2, 3 with end 4, search "2"
    /// and replacement "8 9" give 1, 8, 9, 3 and end 4.
    /// </summary>
    public bool TryReplaceLinks(string[] search, string[] replacement, out List<long> links, out long endLinkId)
    {
        links = null;
        endLinkId = EndLinkID;
        int index;
        bool atEnd;
        // An empty replacement, or any non-numeric token below, fails the whole call before a list
        // is built.
        if (!TryLocateSequence(search, out index, out atEnd) || replacement == null || replacement.Length == 0)
        {
            return false;
        }
        var replacementIds = new List<long>();
        foreach (string text in replacement)
        {
            long id;
            if (!long.TryParse(text, out id))
            {
                return false;
            }
            replacementIds.Add(id);
        }
        links = ComponentLinkConnector.Take(index).ToList();
        // When the match ran onto the end link, the replacement's last id becomes the new end:
        // search "3 4" with replacement "5 6" gives 1, 2, 5 and end 6.
        if (atEnd)
        {
            links.AddRange(replacementIds.Take(replacementIds.Count - 1));
            endLinkId = replacementIds[replacementIds.Count - 1];
        }
        else
        {
            links.AddRange(replacementIds);
            links.AddRange(ComponentLinkConnector.Skip(index + search.Length));
        }
        return true;
    }

    /// <summary>
    /// Tokens are compared with the ids' string forms, so "07" never matches 7. The first
    /// contiguous match among the connectors wins, with atEnd false.
    /// </summary>
    private bool TryLocateSequence(string[] links, out int index, out bool atEnd)
    {
        index = -1;
        atEnd = false;
        if (links == null || links.Length == 0)
        {
            return false;
        }
        for (int i = 0; i <= ComponentLinkConnector.Count - links.Length; i++)
        {
            bool match = true;
            for (int j = 0; j < links.Length; j++)
            {
                if (links[j] != ComponentLinkConnector[i + j].ToString())
                {
                    match = false;
                    break;
                }
            }
            if (match)
            {
                index = i;
                return true;
            }
        }
        // Fallback for static routes only: a search whose last token is the end link and whose
        // other tokens match the tail of the connectors. With connectors 1, 2, 3 and end 4, "3 4"
        // gives index 2, and "4" alone gives index 3.
        if (RoutingType != RoutingEnums.ZoneType.Static || links.Length > ComponentLinkConnector.Count + 1 || links[links.Length - 1] != EndLinkID.ToString())
        {
            return false;
        }
        int start = ComponentLinkConnector.Count + 1 - links.Length;
        for (int n = 0; n < links.Length - 1; n++)
        {
            if (links[n] != ComponentLinkConnector[start + n].ToString())
            {
                return false;
            }
        }
        index = start;
        atEnd = true;
        return true;
    }

    /// <summary>
    /// Passes a copy of the cached list to the matcher.
    /// </summary>
    public bool ContainsComponent(string text)
    {
        return TokenMatcher.ContainsAllPhrases(new List<string>(FullComponentList), text);
    }

    /// <summary>
    /// Uses first occurrences, so equal tokens count as ordered and missing ones do not.
    /// </summary>
    public bool IsOrdered(string first, string second)
    {
        int firstIndex = FullComponentList.IndexOf(first);
        int secondIndex = FullComponentList.IndexOf(second);
        if (firstIndex < 0 || secondIndex < 0)
        {
            return false;
        }
        if (firstIndex > secondIndex)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// MemberwiseClone copies fields shallowly, so the three collections are copied to keep edits
    /// apart; the cached fullComponentList reference is still shared.
    /// </summary>
    internal RouteChoice Clone()
    {
        RouteChoice copy = (RouteChoice)MemberwiseClone();
        copy.ComponentLinkConnector = new List<long>(ComponentLinkConnector);
        copy.Fractions = new SortedDictionary<int, double>(Fractions);
        copy.PartialDecisionIDs = new List<long>(PartialDecisionIDs);
        return copy;
    }

    public override string ToString()
    {
        // With no fractions FirstOrDefault yields a default pair, so 0 is printed; otherwise this
        // is the value of the smallest key.
        return RouteDecisionID.ToString() + "|" + ID.ToString() + "|" + Fractions.FirstOrDefault().Value.ToString() + "|" + VehicleClass + "|" + StartLinkID.ToString() + "|" + EndLinkID.ToString();
    }

    private sealed partial class ComponentNameList : List<string>
    {
        /// <summary>
        /// These fields snapshot the route at build time: connectors keeps the same list reference,
        /// while connectorCount records its length at that moment.
        /// </summary>
        private readonly long startLinkId;
        private readonly long endLinkId;
        private readonly List<long> connectors;
        private readonly int connectorCount;

        /// <summary>
        /// Capacity is the connector count plus two for the start and end; a null connector list
        /// yields just the start and end ids.
        /// </summary>
        internal ComponentNameList(RouteChoice route) : base((route.ComponentLinkConnector?.Count ?? 0) + 2)
        {
            startLinkId = route.StartLinkID;
            endLinkId = route.EndLinkID;
            connectors = route.ComponentLinkConnector;
            connectorCount = connectors?.Count ?? 0;
            Add(startLinkId.ToString());
            if (connectors != null)
            {
                foreach (long connector in connectors)
                {
                    Add(connector.ToString());
                }
            }
            Add(endLinkId.ToString());
        }

        /// <summary>
        /// True while the route keeps the same start and end, the same connector list instance and
        /// that list's length.
        /// </summary>
        internal bool IsUpToDate(RouteChoice route)
        {
            return route.StartLinkID == startLinkId && route.EndLinkID == endLinkId
                && ReferenceEquals(route.ComponentLinkConnector, connectors) && (connectors?.Count ?? 0) == connectorCount;
        }
    }
}
