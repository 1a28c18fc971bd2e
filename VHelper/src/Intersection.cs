/*
 * Represents one intersection area as a polygon outline, plus flags, a name, a position, stored
 * collections and twenty-three timing values. Most of these are reached through plain Get/Set
 * pairs that hand back the stored object itself, not a copy. Lane-based queries read queue-counter
 * records fetched by ID from the attached NetworkData, and fall back to a shared empty map when
 * nothing is attached. Geometry methods test a link's polyline against the outline through
 * RoadGeometry. UpdateLinkDelays must run before FindNearestLink, because FindNearestLink only
 * considers links whose IDs UpdateLinkDelays stored in LinkDelays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

public sealed class Intersection : INumberedItem
{
    public Dictionary<string, List<string>> GetLinkGroups()
    {
        return this.linkGroups;
    }

    /// <summary>
    /// Sets the string-keyed group map that GetLinkGroups returns; the other SetDetectors overloads
    /// write different fields, chosen by argument type.
    /// </summary>
    public void SetDetectors(Dictionary<string, List<string>> a)
    {
        this.linkGroups = a;
    }

    public bool IsSignalIntersection { get; set; }

    /// <summary>
    /// Filters the records by StartTime through GetLinksFrom and counts the distinct FromLink
    /// values among them, so two records sharing a FromLink count once; a lane with no records
    /// gives 0.
    /// </summary>
    public int CountDistinctLinkNames(int a)
    {
        return (from item in this.GetLinksFrom(a)
                   select item.FromLink).Distinct().Count();
    }

    public List<string> GetLinkNames()
    {
        return this.linkNames;
    }

    public void SetLinkNames(List<string> a)
    {
        this.linkNames = a;
    }

    /// <summary>
    /// Returns the Delay of the first record in this lane whose FromLink is 0, in the dictionary's
    /// enumeration order. A null Delay reads as 0.0, and 0.0 is also returned when no such record
    /// exists, so a missing record and a zero delay look the same.
    /// </summary>
    public double GetDelayForApproach(int a)
    {
        foreach (QueueCounterRecord record in (from item in this.GetLinks().Values
                                               where item.StartTime == a
                                               select item))
        {
            bool flag = record.FromLink == 0L;
            if (flag)
            {
                return record.Delay.GetValueOrDefault();
            }
        }
        return 0.0;
    }

    public long ID
    {
        get
        {
            return this.id;
        }
        set
        {
            this.id = value;
        }
    }

    /// <summary>
    /// Explicit interface member; always equals ID.
    /// </summary>
    long INumberedItem.Number
    {
        get
        {
            return this.ID;
        }
    }

    public bool IsEval
    {
        get
        {
            return this.isEval;
        }
        set
        {
            this.isEval = value;
        }
    }

    public string Name
    {
        get
        {
            return this.name;
        }
        set
        {
            this.name = value;
        }
    }

    /// <summary>
    /// Explicit interface member that returns Name, which is null until a name is set.
    /// </summary>
    string INumberedItem.Name => this.Name;

    public bool GetIsActive()
    {
        return this.isActive;
    }

    public void SetIsActive(bool a)
    {
        this.isActive = a;
    }

    public bool GetIsLocked()
    {
        return this.isLocked;
    }

    public void SetIsLocked(bool a)
    {
        this.isLocked = a;
    }

    public bool GetIsVisible()
    {
        return this.isVisible;
    }

    public void SetIsVisible(bool a)
    {
        this.isVisible = a;
    }

    public bool GetIsEnabled()
    {
        return this.isEnabled;
    }

    public void SetIsEnabled(bool a)
    {
        this.isEnabled = a;
    }

    public bool GetIsSelected()
    {
        return this.isSelected;
    }

    public void SetIsSelected(bool a)
    {
        this.isSelected = a;
    }

    /// <summary>
    /// Never returns null: a missing network or a null lookup result both yield the shared empty
    /// map, so callers can enumerate the result directly.
    /// </summary>
    public IReadOnlyDictionary<string, QueueCounterRecord> GetLinks()
    {
        IReadOnlyDictionary<string, QueueCounterRecord> result;
        IReadOnlyDictionary<string, QueueCounterRecord> nodeTurns;
        if ((nodeTurns = this.GetNetwork()?.GetNodes().GetTurnsForNode(this.ID)) != null)
            result = nodeTurns;
        else
            result = Intersection.EmptyLinks;
        return result;
    }

    internal NetworkData GetNetwork()
    {
        return this.network;
    }

    internal void SetNetwork(NetworkData a)
    {
        this.network = a;
    }

    public double GetX()
    {
        return this.x;
    }

    public void SetX(double a)
    {
        this.x = a;
    }

    public double GetY()
    {
        return this.y;
    }

    public void SetY(double a)
    {
        this.y = a;
    }

    public List<Point> Points
    {
        get
        {
            return this.points;
        }
        set
        {
            this.points = value;
        }
    }

    public FitMetrics ComputeBounds()
    {
        // Bounds come from the outline alone; X and Y take no part.
        return RoadGeometry.ComputeBounds(this.Points);
    }

    public List<Point> ClipPoints(LinkModel a)
    {
        // Passes the outline and the link's polyline to RoadGeometry with the flag set to true,
        // and returns that list to callers unchanged.
        return RoadGeometry.ComputeMiteredOffsetPoints(this.Points, a.GetPolyline(), true);
    }

    public Dictionary<long, List<Point>> GetPointGroups()
    {
        return this.pointGroups;
    }

    /// <summary>
    /// Overload taking point lists keyed by long; it fills the map that GetPointGroups returns.
    /// </summary>
    public void SetDetectors(Dictionary<long, List<Point>> a)
    {
        this.pointGroups = a;
    }

    /// <summary>
    /// Tests only the polyline's last vertex against the outline, so a link that leaves and
    /// re-enters still counts if its final point lies inside. An empty polyline throws
    /// ArgumentOutOfRangeException from the index of -1.
    /// </summary>
    public bool EndsInside(LinkModel a)
    {
        Point p = a.GetPolyline()[a.GetPolyline().Count - 1];
        bool result;
        if (RoadGeometry.IsPointInPolygon(p, this.Points))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Same test as EndsInside, applied to the first vertex; an empty polyline throws on the index
    /// of 0.
    /// </summary>
    public bool StartsInside(LinkModel a)
    {
        Point p = a.GetPolyline()[0];
        bool result;
        if (RoadGeometry.IsPointInPolygon(p, this.Points))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    public List<string> GetGroupNames()
    {
        return this.groupNames;
    }

    public void SetGroupNames(List<string> a)
    {
        this.groupNames = a;
    }

    public List<Vector> GetVectors()
    {
        return this.vectors;
    }

    /// <summary>
    /// This overload stores the vector list that GetVectors returns, not the name list.
    /// </summary>
    public void SetLinkNames(List<Vector> a)
    {
        this.vectors = a;
    }

    /// <summary>
    /// Lazily filters the current GetLinks values by StartTime; the query runs again on each
    /// enumeration, so it reflects whatever network is attached at that time.
    /// </summary>
    public IEnumerable<QueueCounterRecord> GetLinksFrom(int a)
    {
        return from item in this.GetLinks().Values
                                                 where item.StartTime == a
                                                 select item;
    }

    /// <summary>
    /// Filters on the same StartTime condition as GetLinksFrom, so both return the same records
    /// for the same argument.
    /// </summary>
    public IEnumerable<QueueCounterRecord> GetLinksTo(int a)
    {
        return from item in this.GetLinks().Values
                                                 where item.StartTime == a
                                                 select item;
    }

    public Dictionary<int, Segment2> GetDetectors()
    {
        return this.detectors;
    }

    /// <summary>
    /// Overload keyed by int that fills the Segment2 map returned by GetDetectors.
    /// </summary>
    public void SetDetectors(Dictionary<int, Segment2> a)
    {
        this.detectors = a;
    }

    /// <summary>
    /// The twenty-three timing slots are independent long values with no range checks; each getter
    /// returns its field and each setter overwrites it.
    /// </summary>
    public long GetTimingSlot01()
    {
        return this.timingSlot01;
    }

    public void SetTimingSlot01(long a)
    {
        this.timingSlot01 = a;
    }

    public long GetTimingSlot02()
    {
        return this.timingSlot02;
    }

    public void SetTimingSlot02(long a)
    {
        this.timingSlot02 = a;
    }

    public long GetTimingSlot03()
    {
        return this.timingSlot03;
    }

    public void SetTimingSlot03(long a)
    {
        this.timingSlot03 = a;
    }

    public long GetTimingSlot04()
    {
        return this.timingSlot04;
    }

    public void SetTimingSlot04(long a)
    {
        this.timingSlot04 = a;
    }

    public long GetTimingSlot05()
    {
        return this.timingSlot05;
    }

    public void SetTimingSlot05(long a)
    {
        this.timingSlot05 = a;
    }

    public long GetTimingSlot06()
    {
        return this.timingSlot06;
    }

    public void SetTimingSlot06(long a)
    {
        this.timingSlot06 = a;
    }

    public long GetTimingSlot07()
    {
        return this.timingSlot07;
    }

    public void SetTimingSlot07(long a)
    {
        this.timingSlot07 = a;
    }

    public long GetTimingSlot08()
    {
        return this.timingSlot08;
    }

    public void SetTimingSlot08(long a)
    {
        this.timingSlot08 = a;
    }

    public long GetTimingSlot09()
    {
        return this.timingSlot09;
    }

    public void SetTimingSlot09(long a)
    {
        this.timingSlot09 = a;
    }

    public long GetTimingSlot10()
    {
        return this.timingSlot10;
    }

    public void SetTimingSlot10(long a)
    {
        this.timingSlot10 = a;
    }

    public long GetTimingSlot11()
    {
        return this.timingSlot11;
    }

    public void SetTimingSlot11(long a)
    {
        this.timingSlot11 = a;
    }

    public long GetTimingSlot12()
    {
        return this.timingSlot12;
    }

    public void SetTimingSlot12(long a)
    {
        this.timingSlot12 = a;
    }

    public long GetTimingSlot13()
    {
        return this.timingSlot13;
    }

    public void SetTimingSlot13(long a)
    {
        this.timingSlot13 = a;
    }

    public long GetTimingSlot14()
    {
        return this.timingSlot14;
    }

    public void SetTimingSlot14(long a)
    {
        this.timingSlot14 = a;
    }

    public long GetTimingSlot15()
    {
        return this.timingSlot15;
    }

    public void SetTimingSlot15(long a)
    {
        this.timingSlot15 = a;
    }

    public long GetTimingSlot16()
    {
        return this.timingSlot16;
    }

    public void SetTimingSlot16(long a)
    {
        this.timingSlot16 = a;
    }

    public long GetTimingSlot17()
    {
        return this.timingSlot17;
    }

    public void SetTimingSlot17(long a)
    {
        this.timingSlot17 = a;
    }

    public long GetTimingSlot18()
    {
        return this.timingSlot18;
    }

    public void SetTimingSlot18(long a)
    {
        this.timingSlot18 = a;
    }

    public long GetTimingSlot19()
    {
        return this.timingSlot19;
    }

    public void SetTimingSlot19(long a)
    {
        this.timingSlot19 = a;
    }

    public long GetTimingSlot20()
    {
        return this.timingSlot20;
    }

    public void SetTimingSlot20(long a)
    {
        this.timingSlot20 = a;
    }

    public long GetTimingSlot21()
    {
        return this.timingSlot21;
    }

    public void SetTimingSlot21(long a)
    {
        this.timingSlot21 = a;
    }

    public long GetTimingSlot22()
    {
        return this.timingSlot22;
    }

    public void SetTimingSlot22(long a)
    {
        this.timingSlot22 = a;
    }

    public long GetTimingSlot23()
    {
        return this.timingSlot23;
    }

    public void SetTimingSlot23(long a)
    {
        this.timingSlot23 = a;
    }

    /// <summary>
    /// Collects candidate entry distances and returns the smallest paired with true, or (false,
    /// 0.0) when the link never touches the outline. Example: if vertex 2 is the first vertex
    /// inside and GetDistanceToSegment(2) gives 40, while outline edges cross the link at
    /// along-distances 30 and 70, the list is {40, 30, 70} and the result is (true, 30).
    /// </summary>
    public Tuple<bool, double> FindFirstHit(LinkModel a)
    {
        List<double> list = new List<double>();
        // Stops at the first vertex found inside the outline, so this pass adds at most one value.
        for (int i = 0; i < a.GetPolyline().Count; i++)
        {
            bool flag = RoadGeometry.IsPointInPolygon(a.GetPolyline()[i], this.Points);
            if (flag)
            {
                list.Add(a.GetDistanceToSegment(i));
                break;
            }
        }
        // Each outline edge runs from point i to point i+1, wrapping to point 0 through the modulo
        // so the closing edge is tested; with an empty outline this loop does not run.
        for (int i = 0; i < this.Points.Count; i++)
        {
            for (int j = 0; j < a.GetPolyline().Count - 1; j++)
            {
                Point? point = RoadGeometry.IntersectSegments(this.Points[i], this.Points[(i + 1) % this.Points.Count], a.GetPolyline()[j], a.GetPolyline()[j + 1]);
                bool hasValue = point.HasValue;
                if (hasValue)
                {
                    list.Add(a.GetDistanceAlong(j, point.Value));
                    // This break leaves only the inner loop, so each outline edge contributes at
                    // most the crossing on the lowest-indexed link segment, which is not
                    // necessarily the nearest one.
                    break;
                }
            }
        }
        bool flag2 = list.Count == 0;
        Tuple<bool, double> result;
        if (flag2)
        {
            result = Tuple.Create<bool, double>(false, 0.0);
        }
        else
        {
            result = Tuple.Create<bool, double>(true, list.Min());
        }
        return result;
    }

    /// <summary>
    /// Replaces LinkDelays with a fresh dictionary, so entries from earlier calls are dropped.
    /// Links with no hit are left out, and a duplicate ID in the input throws ArgumentException
    /// from Add.
    /// </summary>
    public void UpdateLinkDelays(IEnumerable<LinkModel> a)
    {
        this.LinkDelays = new Dictionary<long, double>();
        foreach (LinkModel link in a)
        {
            Tuple<bool, double> tuple = this.FindFirstHit(link);
            bool item = tuple.Item1;
            if (item)
            {
                this.LinkDelays.Add(link.ID, tuple.Item2);
            }
        }
    }

    /// <summary>
    /// Uses the outline's centroid as the reference point and considers only links already stored
    /// in LinkDelays, so call UpdateLinkDelays first; with none stored, the result is
    /// default(LinkRecord4).
    /// </summary>
    public LinkRecord4 FindNearestLink(IEnumerable<LinkModel> a)
    {
        List<LinkRecord4> list = new List<LinkRecord4>();
        Point p = RoadGeometry.GetCentroid(this.Points);
        foreach (LinkModel link in a)
        {
            bool flag = this.LinkDelays.ContainsKey(link.ID);
            if (flag)
            {
                // Item1, Item2 and Item3 of the closest-segment result go into the record's lane,
                // position and offset.
                Tuple<int, Point, double> tuple = link.FindClosestSegment(p);
                LinkRecord4 record = new LinkRecord4
                {
                    LinkID = link.ID
                };
                record.SetLane(tuple.Item1);
                record.SetPosition(tuple.Item2);
                record.SetOffset(tuple.Item3);
                list.Add(record);
            }
        }
        // OrderBy is stable, so records with equal Value keep the order of the input links.
        IOrderedEnumerable<LinkRecord4> source = list.OrderBy((LinkRecord4 entry) => entry.GetOffset());
        return source.FirstOrDefault<LinkRecord4>();
    }

    /// <summary>
    /// Returned and replaced by reference through GetLinkGroups and the matching SetDetectors
    /// overload.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<string, List<string>> linkGroups = new Dictionary<string, List<string>>();

    /// <summary>
    /// Public, and replaced wholesale by UpdateLinkDelays; maps link ID to the value FindFirstHit
    /// returned and is read by FindNearestLink.
    /// </summary>
    public Dictionary<long, double> LinkDelays = new Dictionary<long, double>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<string> linkNames = new List<string>();

    /// <summary>
    /// One empty map shared by every instance and returned by GetLinks when no links are found; its
    /// read-only type keeps callers from adding to it through this reference.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, QueueCounterRecord> EmptyLinks = new Dictionary<string, QueueCounterRecord>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isEval;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;

    /// <summary>
    /// Active, visible and enabled start true; locked and selected start false.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isActive = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isLocked;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isVisible = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isEnabled = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isSelected = false;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private NetworkData network;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double x;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double y;

    /// <summary>
    /// Outline used by every geometry test; it is empty until assigned.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<Point> points = new List<Point>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<long, List<Point>> pointGroups = new Dictionary<long, List<Point>>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<string> groupNames = new List<string>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<Vector> vectors = new List<Vector>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<int, Segment2> detectors = new Dictionary<int, Segment2>();

    /// <summary>
    /// Timing slot fields default to 0 and are written only through their setters.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot01;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot02;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot03;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot04;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot05;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot06;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot07;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot08;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot09;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot10;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot11;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot12;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot13;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot14;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot15;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot16;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot17;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot18;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot19;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot20;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot21;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot22;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timingSlot23;
}
