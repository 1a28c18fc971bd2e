/*
 * Describes one route between a start link and an end link, with the connector links in between, a
 * routing type and per-time-step flow fractions. FullComponentList joins start, connectors and end
 * into one list of string tokens, built on first read and then cached. The containment, ordering
 * and dominance checks compare segments through that list. GetFractionFor and GetFractionByType
 * pick a time step by RoutingType and look it up in Fractions. TrimRedundantLinks and
 * TrySpliceComponents edit or rebuild the connector list, but they do not refresh the cached token
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class RouteSegment
{
    private long _EndLinkID = 0;
    private long _ID = 0;
    private string _Name = string.Empty;
    private long _RouteDecisionID = 0;
    private long _StartLinkID = 0;
    private string _VehicleClass;

    // Neue Felder für die Varianten auf der Startstrecke
    private ConnectorEnums.ParkingKind _RoutingType = ConnectorEnums.ParkingKind.Static;

    /// <summary>
    /// Für ParkingLotRouting: Endparkplatz.
    /// </summary>
    private long _EndParkingLot = 0;

    /// <summary>
    /// Relative flow on all other routes to the same parking lot.
    /// </summary>
    private double _RelativeFlowSameParkingLot = 1.0;

    /// <summary>
    /// Für ParkingLotRouting: Richtung (Parken / Verlassen).
    /// </summary>
    private string _ParkingDirection;

    /// <summary>
    /// start / end Position der Routing Decision auf der Startstrecke.
    /// </summary>
    private double _StartDistance = 0.0;

    /// <summary>
    /// Paired with StartDistance. IsDominatedBy and IsDominatedByEnds reject a segment that shares
    /// this end link and ends further along it.
    /// </summary>
    private double _EndDistance = 0.0;

    private string _Formula;

    /// <summary>
    /// Fractions: Zeitschritt --> Anteil.
    /// </summary>
    private SortedDictionary<int, double> _Fractions = new SortedDictionary<int, double>();

    // Liste der PartialRoutingDecision-IDs
    private List<long> _PartialDecisionIDs = new List<long>();

    public RouteSegment()
    {
    }

    #region Properties
    /// <summary>
    /// Links between start and End link - will be removed in TrimRedundantLinks,
    /// if First/Last element equals start/endLinkID
    /// </summary>
    public List<long> ComponentLinkConnector { get; set; } = new List<long>();

    /// <summary>
    /// Built only while the backing list is empty. For example, start 10, connectors [11,12] and
    /// end 13 give ["10","11","12","13"]. After that the same list is returned, so later changes to
    /// StartLinkID, EndLinkID or ComponentLinkConnector do not show here. Set the links first, or
    /// assign an empty list to force a rebuild.
    /// </summary>
    public List<string> FullComponentList
    {
        get
        {
            if (this._FullComponentList.Count == 0)
            {
                this._FullComponentList.Add(StartLinkID.ToString());
                foreach (long l in ComponentLinkConnector)
                    this._FullComponentList.Add(l.ToString());
                this._FullComponentList.Add(EndLinkID.ToString());
            }
            return this._FullComponentList;
        }

        set
        {
            // An empty list assigned here is rebuilt on the next read. A null list makes the
            // getter throw on Count.
            this._FullComponentList = value;
        }
    }

    public long EndLinkID
    {
        get
        {
            return this._EndLinkID;
        }

        set
        {
            this._EndLinkID = value;
        }
    }

    public long ID
    {
        get
        {
            return this._ID;
        }

        set
        {
            this._ID = value;
        }
    }

    public string Name
    {
        get
        {
            return this._Name;
        }

        set
        {
            this._Name = value;
        }
    }

    public long RouteDecisionID
    {
        get
        {
            return this._RouteDecisionID;
        }

        set
        {
            this._RouteDecisionID = value;
        }
    }

    public long StartLinkID
    {
        get
        {
            return this._StartLinkID;
        }

        set
        {
            this._StartLinkID = value;
        }
    }

    public string VehicleClass
    {
        get
        {
            return this._VehicleClass;
        }

        set
        {
            this._VehicleClass = value;
        }
    }

    /// <summary>
    /// Chooses which of the three time steps GetFractionByType passes to GetFraction.
    /// </summary>
    public ConnectorEnums.ParkingKind RoutingType
    {
        get
        {
            return this._RoutingType;
        }

        set
        {
            this._RoutingType = value;
        }
    }

    public long EndParkingLot
    {
        get
        {
            return this._EndParkingLot;
        }

        set
        {
            this._EndParkingLot = value;
        }
    }

    public double RelativeFlowSameParkingLot
    {
        get
        {
            return this._RelativeFlowSameParkingLot;
        }

        set
        {
            this._RelativeFlowSameParkingLot = value;
        }
    }

    public string ParkingDirection
    {
        get
        {
            return this._ParkingDirection;
        }

        set
        {
            this._ParkingDirection = value;
        }
    }

    public double StartDistance
    {
        get
        {
            return this._StartDistance;
        }

        set
        {
            this._StartDistance = value;
        }
    }

    public double EndDistance
    {
        get
        {
            return this._EndDistance;
        }

        set
        {
            this._EndDistance = value;
        }
    }

    public string Formula
    {
        get
        {
            return this._Formula;
        }

        set
        {
            this._Formula = value;
        }
    }

    /// <summary>
    /// Keyed by time step. Being sorted keeps FractionsString and ToString in ascending key order.
    /// </summary>
    public SortedDictionary<int, double> Fractions
    {
        get
        {
            return this._Fractions;
        }

        set
        {
            this._Fractions = value;
        }
    }

    public List<long> PartialDecisionIDs
    {
        get
        {
            return this._PartialDecisionIDs;
        }

        set
        {
            this._PartialDecisionIDs = value;
        }
    }
    #endregion Properties

    #region methods
    /// <summary>
    /// Hands the reader's static, partial and parking routing starts to GetFractionByType, which
    /// uses only the one that matches RoutingType.
    /// </summary>
    internal double GetFractionFor(TimePeriod reader)
    {
        return GetFractionByType(reader.GetRoutingStart(), reader.GetPartialRoutingStart(), reader.GetParkingRoutingStart());
    }

    /// <summary>
    /// Liefert den aktuellen Anteil je nach RoutingType.
    /// </summary>
    public double GetFractionByType(int TSysSetITSstaticVol, int TSysSetITSpartialVol, int TSysSetITSparkingVol)
    {
        // Any RoutingType other than Static, Partial or Parking yields 0, so such a segment
        // carries no flow.
        switch (this.RoutingType)
        {
            case ConnectorEnums.ParkingKind.Static:
                {
                    return this.GetFraction(TSysSetITSstaticVol);
                }
            case ConnectorEnums.ParkingKind.Partial:
                {
                    return this.GetFraction(TSysSetITSpartialVol);
                }
            case ConnectorEnums.ParkingKind.Parking:
                {
                    return this.GetFraction(TSysSetITSparkingVol);
                }
            default:
                {
                    return 0D;
                }
        }
    }

    /// <summary>
    /// An empty table means an unrestricted share of 1.0. Otherwise an exact key wins; failing
    /// that, the value of the largest key not above tsystem is used. For example, with {0:0.3,
    /// 900:0.7}, both 900 and 1200 give 0.7.
    /// </summary>
    public double GetFraction(int tsystem)
    {
        if (this.Fractions.Count == 0)
        {
            return 1.0;
        }
        else
        {
            if (this.Fractions.TryGetValue(tsystem, out double fraction))
            {
                return fraction;
            }
            else
            {
                // If every key is above tsystem, the smallest key is the fallback. With the table
                // above, tsystem -5 gives key 0 and so 0.3.
                int tS = (from x in this.Fractions.Keys where x <= tsystem select x).DefaultIfEmpty(this.Fractions.Keys.Min()).Max();
                return this.Fractions[tS];
            }
        }
    }

    /// <summary>
    /// Summe aller Fractions.
    /// </summary>
    public double TotalFractions
    {
        // Adds the values for all time steps, so with two steps of 0.3 and 0.7 it is 1.0 rather
        // than a per-step share.
        get { return this.Fractions.Values.Sum(); }
    }

    #endregion methods
    /// <summary>
    /// Drops a leading connector equal to StartLinkID and a trailing one equal to EndLinkID, then
    /// collapses runs of equal neighbours. Returns true if anything was removed. For example, start
    /// 5, end 9 and [5,6,6,7,9] become [6,7]. The cached FullComponentList is not touched.
    /// </summary>
    public bool TrimRedundantLinks()
    {
        bool success = false;
        if (ComponentLinkConnector.Count > 0 && StartLinkID == ComponentLinkConnector[0])
        {
            ComponentLinkConnector.RemoveAt(0);
            success = true;
        }
        if (ComponentLinkConnector.Count > 0 && EndLinkID == ComponentLinkConnector[ComponentLinkConnector.Count - 1])
        {
            ComponentLinkConnector.RemoveAt(ComponentLinkConnector.Count - 1);
            success = true;
        }
        // Walks backwards so that RemoveAt(i) only shifts items already visited. Comparing with
        // i-1 removes the later copy of each run.
        for (int i = ComponentLinkConnector.Count - 1; i > 0; i--)
        {
            if (ComponentLinkConnector[i] == ComponentLinkConnector[i - 1])
            {
                ComponentLinkConnector.RemoveAt(i);
                success = true;
            }
        }
        return success;
    }

    /// <summary>
    /// Formats each pair as "key; value" and joins the pairs with ", ", cutting the final
    /// separator. For example, {0:0.3, 900:0.7} gives "0; 0.3, 900; 0.7" (the decimal mark follows
    /// the current culture). An empty table gives an empty string.
    /// </summary>
    public string FractionsString
    {
        get
        {
            string fractionsString = string.Empty;
            foreach (KeyValuePair<int, double> pair in this.Fractions)
            {
                fractionsString += pair.Key.ToString() + "; " + pair.Value.ToString() + ", ";
            }
            return fractionsString.Length > 0 ? fractionsString.Substring(0, fractionsString.Length - 2) : string.Empty;
        }
    }

    /// <summary>
    /// First requires the other segment's whole token list to appear in this one, as decided by
    /// TokenMatcher.ContainsSequence. On a shared start link the other segment must not start
    /// earlier, and on a shared end link it must not end later.
    /// </summary>
    public bool IsDominatedBy(RouteSegment dec)
    {
        bool response = this.ContainsComponentSequence(dec.FullComponentList.ToArray());
        if (response)
        {
            if (dec.StartLinkID == this.StartLinkID && dec.StartDistance < this.StartDistance)
            {
                response = false;
            }
            if (dec.EndLinkID == this.EndLinkID && dec.EndDistance > this.EndDistance)
            {
                response = false;
            }
        }
        return response;
    }

    /// <summary>
    /// Weaker form of IsDominatedBy. Only the other segment's start and end links must appear here
    /// in order, and the links between them are ignored. The distance checks are the same.
    /// </summary>
    public bool IsDominatedByEnds(RouteSegment dec)
    {
        bool response = this.IsOrderedBefore(dec.StartLinkID.ToString(), dec.EndLinkID.ToString());
        if (response)
        {
            if (dec.StartLinkID == this.StartLinkID && dec.StartDistance < this.StartDistance)
            {
                response = false;
            }
            if (dec.EndLinkID == this.EndLinkID && dec.EndDistance > this.EndDistance)
            {
                response = false;
            }
        }
        return response;
    }

    internal bool ContainsComponentSequence(string[] decComponentLinks)
    {
        return TokenMatcher.ContainsSequence(this.FullComponentList, decComponentLinks);
    }

    /// <summary>
    /// True only for the same tokens in the same order and of the same length, start and end links
    /// included.
    /// </summary>
    internal bool MatchesComponentSequence(string[] decComponentLinks)
    {
        return this.FullComponentList.SequenceEqual(decComponentLinks);
    }

    /// <summary>
    /// Tokens are not trimmed, so "10, 11" yields " 11", which matches no link ID.
    /// </summary>
    public bool ContainsComponentString(string decSep)
    {
        string[] components = decSep.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        return this.ContainsComponentSequence(components);
    }

    /// <summary>
    /// Matches only against ComponentLinkConnector, plus the Static end-link case in
    /// ParseComponentLinkIDs. The match position is discarded.
    /// </summary>
    public bool ContainsSpacedComponents(string decSep)
    {
        if (string.IsNullOrWhiteSpace(decSep))
        {
            return false;
        }
        bool contains = this.ParseComponentLinkIDs(decSep.Split(new char[] { ' ', }, StringSplitOptions.RemoveEmptyEntries), out int overlap, out bool RouteDec);
        return contains;
    }

    /// <summary>
    /// Builds a new connector list without changing this object. It keeps the connectors before the
    /// matched run, then inserts the parsed replacement and the connectors after the run. For
    /// example, [1,2,3,4] with old ["2","3"] and new ["7","8","9"] gives [1,7,8,9,4]. In the
    /// end-link case, the last replacement value becomes the new end link instead.
    /// </summary>
    public bool TrySpliceComponents(string[] newComponentLinkConnector2, string[] newComponenter1, out List<long> newComponentLinkConnector, out long overwriteEndLink)
    {
        long L;
        newComponentLinkConnector = null;
        // Set before any early return, so on failure it still holds the current end link and the
        // connector output stays null.
        overwriteEndLink = this.EndLinkID;
        if (!this.ParseComponentLinkIDs(newComponentLinkConnector2, out int overlap, out bool RouteDec) || newComponenter1 == null || newComponenter1.Length == 0)
        {
            return false;
        }
        List<long> newConnector = new List<long>();
        foreach (string l in newComponenter1)
        {
            // One non-numeric replacement token fails the whole splice.
            if (!long.TryParse(l, out L)) return false;
            newConnector.Add(L);
        }
        newComponentLinkConnector = ComponentLinkConnector.Take(overlap).ToList();
        if (RouteDec)
        {
            newComponentLinkConnector.AddRange(newConnector.Take(newConnector.Count - 1));
            overwriteEndLink = newConnector[newConnector.Count - 1];
        }
        else
        {
            newComponentLinkConnector.AddRange(newConnector);
            newComponentLinkConnector.AddRange(ComponentLinkConnector.Skip(overlap + newComponentLinkConnector2.Length));
        }
        return true;
    }

    /// <summary>
    /// Finds the leftmost contiguous run of the tokens in ComponentLinkConnector by string
    /// comparison and reports its start index as overlap. Null or empty input, or no match, returns
    /// false with overlap -1.
    /// </summary>
    private bool ParseComponentLinkIDs(string[] decComponentLinks, out int overlap, out bool InRouteDecisionComponent)
    {
        overlap = -1;
        InRouteDecisionComponent = false;
        if (decComponentLinks == null || decComponentLinks.Length == 0) return false;
        // If there are more tokens than connectors, the loop never runs and only the fallback
        // below can match.
        for (int i = 0; i <= this.ComponentLinkConnector.Count - decComponentLinks.Length; i++)
        {
            bool fits = true;
            for (int ii = 0; ii < decComponentLinks.Length; ii++)
            {
                if (decComponentLinks[ii] != this.ComponentLinkConnector[i + ii].ToString())
                {
                    fits = false;
                    break;
                }
            }
            if (fits)
            {
                overlap = i;
                return true;
            }
        }
        // Only for Static segments, where the tokens end with EndLinkID and the tokens before it
        // must be the last connectors. For example, connectors [1,2,3], end 4 and tokens ["3","4"]
        // give shift 3+1-2=2 and set the end-link flag.
        if (this.RoutingType == ConnectorEnums.ParkingKind.Static && decComponentLinks.Length <= this.ComponentLinkConnector.Count + 1 && decComponentLinks[decComponentLinks.Length - 1] == this.EndLinkID.ToString())
        {
            // partial component (last link is routedecision)
            int shift = this.ComponentLinkConnector.Count + 1 - decComponentLinks.Length;
            for (int ii = 0; ii < decComponentLinks.Length - 1; ii++)
            {
                if (decComponentLinks[ii] != this.ComponentLinkConnector[shift + ii].ToString())
                {
                    return false;
                }
            }
            overlap = shift;
            InRouteDecisionComponent = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passes a copy so that TokenMatcher cannot alter the cached list.
    /// </summary>
    public bool ContainsComponent(string ID)
    {
        return TokenMatcher.ContainsAllPhrases(new List<string>(this.FullComponentList), ID);
    }

    /// <summary>
    /// Uses the first occurrence of each ID. Passing the same ID twice gives equal indices and so
    /// true, and an absent ID gives false.
    /// </summary>
    public bool IsOrderedBefore(string link0ID, string link1ID)
    {
        int indexLink0 = FullComponentList.IndexOf(link0ID);
        int indexLink1 = FullComponentList.IndexOf(link1ID);
        if (indexLink0 < 0 || indexLink1 < 0)
        {
            return false;
        }
        else if (indexLink0 > indexLink1)
        {
            return false;
        }
        else { return true; }
    }

    /// <summary>
    /// With an empty Fractions table, FirstOrDefault returns a default pair, so the fraction part
    /// prints as 0. A null VehicleClass prints as nothing.
    /// </summary>
    public override string ToString()
    {
        return this.RouteDecisionID.ToString() + "--"
            + this.ID.ToString() + "--"
            + Fractions.FirstOrDefault().Value.ToString() + "--"
            + this.VehicleClass + "--"
            + this.StartLinkID.ToString()
            + "--" + this.EndLinkID.ToString();
    }

    public string GetTypeLabel()
    {
        return "Cline.Name";
    }

    #region fields
    /// <summary>
    /// Component
    /// </summary>
    private List<string> _FullComponentList = new List<string>();
    #endregion fields
}
