/*
 * Models one vehicle input: its identity and flags, its start position on a link, a dictionary of
 * route choices keyed by long, the vehicle class names, and several integer id lists and maps.
 * Demand figures are not stored here. GetDemandSummary and GetDemandTotals ask the Demand object
 * of the network set through SetNetwork, and fall back to an empty VehicleVolumes. The route
 * helpers test for any nonzero route value, list link ids whose summed route values are not
 * positive, total per-vehicle fractions and pick the lowest unused route key. CloneDeep copies the
 * input with new collections, while the network reference stays shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

public sealed class VehicleInput2 : IComparable
{
    private VHelper.VISSIMNetwork network;

    private bool isSelected = true;

    private bool isLocked = false;

    /// <summary>
    /// Starts from a RuntimeGuard.Lookup string rather than null; alias below does the same.
    /// </summary>
    private string notes = RuntimeGuard.Lookup(1924470033);

    private long id;

    private string name;

    private bool isActive;

    private bool isFixed;

    private double startSpeed;

    private double volumeScale;

    /// <summary>
    /// Keys are ordered by DescendingComparer, not the default long order, and CloneDeep rebuilds
    /// the dictionary with the same comparer so the clone enumerates routes in the same order.
    /// </summary>
    private System.Collections.Generic.SortedDictionary<long, RouteChoice> routes = new System.Collections.Generic.SortedDictionary<long, RouteChoice>(new DescendingComparer<long>());

    private Views.ZoneType routingType = Views.ZoneType.Static;

    private string label;

    private double startDistance;

    private long startLinkId;

    private System.Windows.Point startPoint;

    private System.Collections.Generic.List<int> routeIds = new System.Collections.Generic.List<int>();

    private bool isMarked;

    private System.Collections.Generic.SortedDictionary<int, int> routeMap = new System.Collections.Generic.SortedDictionary<int, int>();

    private System.Collections.Generic.List<int> turnIds = new System.Collections.Generic.List<int>();

    private System.Collections.Generic.List<int> laneIds = new System.Collections.Generic.List<int>();

    private System.Collections.Generic.SortedDictionary<int, double> weights = new System.Collections.Generic.SortedDictionary<int, double>();

    private System.Collections.Generic.SortedDictionary<int, int> counts = new System.Collections.Generic.SortedDictionary<int, int>();

    private string alias = RuntimeGuard.Lookup(1924178374);

    private System.Collections.Generic.List<string> vehicleClass = new System.Collections.Generic.List<string>();

    public VehicleInput2()
    {
    }

    public VehicleVolumes GetDemandSummary()
    {
        VHelper.VISSIMNetwork network = this.GetNetwork();
        // Each null-conditional step falls through to an empty VehicleVolumes, so a missing
        // network, a null Demand or a null result from GetEndpointVolume never yields null.
        return ((null != network) ? network.Demand : null)?.GetEndpointVolume(this) ?? new VehicleVolumes();
    }

    internal VHelper.VISSIMNetwork GetNetwork()
    {
        return this.network;
    }

    internal void SetNetwork(VHelper.VISSIMNetwork value)
    {
        this.network = value;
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

    public bool GetIsActive()
    {
        return this.isActive;
    }

    public void SetIsActive(bool value)
    {
        this.isActive = value;
    }

    public bool GetIsFixed()
    {
        return this.isFixed;
    }

    public void SetIsFixed(bool value)
    {
        this.isFixed = value;
    }

    public bool IsSelected
    {
        get
        {
            return this.isSelected;
        }
        set
        {
            this.isSelected = value;
        }
    }

    public bool GetIsLocked()
    {
        return this.isLocked;
    }

    public void SetIsLocked(bool value)
    {
        this.isLocked = value;
    }

    public double GetStartSpeed()
    {
        return this.startSpeed;
    }

    public void SetStartSpeed(double value)
    {
        this.startSpeed = value;
    }

    public double GetVolumeScale()
    {
        return this.volumeScale;
    }

    public void SetVolumeScale(double value)
    {
        this.volumeScale = value;
    }

    public string Notes
    {
        get
        {
            return this.notes;
        }
        set
        {
            this.notes = value;
        }
    }

    public string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }

    public System.Collections.Generic.SortedDictionary<long, RouteChoice> Routes
    {
        get
        {
            return this.routes;
        }
        // A dictionary assigned here keeps its own comparer, so its enumeration order can differ
        // from the one the field initializer sets up.
        set
        {
            this.routes = value;
        }
    }

    public Views.ZoneType RoutingType
    {
        get
        {
            return this.routingType;
        }
        set
        {
            this.routingType = value;
        }
    }

    public double StartDistance
    {
        get
        {
            return this.startDistance;
        }
        set
        {
            this.startDistance = value;
        }
    }

    public long StartLinkID
    {
        get
        {
            return this.startLinkId;
        }
        set
        {
            this.startLinkId = value;
        }
    }

    public System.Windows.Point GetStartPoint()
    {
        return this.startPoint;
    }

    public void SetStartPoint(System.Windows.Point value)
    {
        this.startPoint = value;
    }

    public System.Collections.Generic.List<int> GetRouteIds()
    {
        return this.routeIds;
    }

    public void SetRouteIds(System.Collections.Generic.List<int> value)
    {
        this.routeIds = value;
    }

    public System.Collections.Generic.SortedDictionary<int, int> GetRouteMap()
    {
        return this.routeMap;
    }

    public void SetRouteMap(System.Collections.Generic.SortedDictionary<int, int> value)
    {
        this.routeMap = value;
    }

    internal bool GetIsMarked()
    {
        return this.isMarked;
    }

    internal void SetIsMarked(bool value)
    {
        this.isMarked = value;
    }

    public System.Collections.Generic.List<int> GetTurnIds()
    {
        return this.turnIds;
    }

    public void SetTurnIds(System.Collections.Generic.List<int> value)
    {
        this.turnIds = value;
    }

    public System.Collections.Generic.List<int> GetLaneIds()
    {
        return this.laneIds;
    }

    public void SetLaneIds(System.Collections.Generic.List<int> value)
    {
        this.laneIds = value;
    }

    public System.Collections.Generic.SortedDictionary<int, double> GetWeights()
    {
        return this.weights;
    }

    /// <summary>
    /// This overload is chosen for a double-valued dictionary and replaces weights, leaving
    /// routeMap untouched.
    /// </summary>
    public void SetRouteMap(System.Collections.Generic.SortedDictionary<int, double> value)
    {
        this.weights = value;
    }

    public System.Collections.Generic.SortedDictionary<int, int> GetCounts()
    {
        return this.counts;
    }

    public void SetCounts(System.Collections.Generic.SortedDictionary<int, int> value)
    {
        this.counts = value;
    }

    public string GetAlias()
    {
        return this.alias;
    }

    public void SetAlias(string value)
    {
        this.alias = value;
    }

    public VehicleVolumes GetDemandTotals()
    {
        VHelper.VISSIMNetwork network = this.GetNetwork();
        // Uses the same fallback chain as GetDemandSummary, but goes through GetSecondaryEndpointVolume.
        return ((null != network) ? network.Demand : null)?.GetSecondaryEndpointVolume(this) ?? new VehicleVolumes();
    }

    public System.Collections.Generic.List<string> VehicleClass
    {
        get
        {
            return this.vehicleClass;
        }
        set
        {
            this.vehicleClass = value;
        }
    }

    public bool AllVehTypes
    {
        get
        {
            // True only when the class list holds that particular RuntimeGuard.Lookup entry; the
            // other entries make no difference.
            return this.VehicleClass.Contains(RuntimeGuard.Lookup(1924407306));
        }
    }

    public string VehicleClassString
    {
        get
        {
            string text = string.Empty;
            // Appends every class followed by the lookup separator, so an empty list gives an
            // empty string.
            foreach (string text2 in this.VehicleClass)
            {
                text = text + text2 + RuntimeGuard.Lookup(1924540373);
            }
            // Trim strips only whitespace at the two ends, so a separator that is not whitespace
            // stays after the last class.
            return text.Trim();
        }
    }

    public int CompareTo(object other)
    {
        // A different runtime type is rejected with ArgumentException rather than coerced.
        bool flag = this.GetType() != other.GetType();
        if (flag)
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924181282));
        }
        VehicleInput2 input = (VehicleInput2)other;
        // Orders only by StartDistance, using exact equality: 12.5 against 40.0 gives -1, 40.0
        // against 12.5 gives 1, and equal distances give 0 whatever the other fields hold.
        bool flag2 = this.StartDistance == input.StartDistance;
        int result;
        if (flag2)
        {
            result = 0;
        }
        else
        {
            bool flag3 = this.StartDistance > input.StartDistance;
            if (flag3)
            {
                result = 1;
            }
            else
            {
                result = -1;
            }
        }
        return result;
    }

    public bool AnyRouteMatches()
    {
        // True when at least one route's Fractions values holds a value whose CompareTo against 0.0 is not
        // zero. Negative zero counts as zero, NaN counts as nonzero, and no routes gives false.
        return this.Routes.Values.Any((RouteChoice route) => route.Fractions.Values.Any((double value) => value.CompareTo(0.0) != 0));
    }

    public System.Collections.Generic.List<int> GetZeroFlowLinkIds()
    {
        // Collects every id that any route's Fractions keys yields, once each, in ascending order.
        System.Linq.IOrderedEnumerable<int> orderedEnumerable = this.Routes.Values.SelectMany((RouteChoice route) => route.Fractions.Keys).Distinct().OrderBy((int linkId) => linkId);
        System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
        foreach (int i in orderedEnumerable)
        {
            // Adds each route's fraction under the id. For example, route A with fractions {3: 0.4, 5: 0}
            // and route B with fractions {5: 0, 7: 0} give id 3 a total of 0.4 and ids 5 and 7 a total of
            // 0, so 5 and 7 are returned.
            double num = this.Routes.Values.Sum((RouteChoice route) => route.GetPeriodVolume(i));
            // Using <= keeps ids whose total is negative as well as zero.
            bool flag = num <= 0.0;
            if (flag)
            {
                list.Add(i);
            }
        }
        return list;
    }

    public double SumRouteValues(SignalTimings timings)
    {
        double num = 0.0;
        foreach (System.Collections.Generic.KeyValuePair<long, RouteChoice> keyValuePair in this.Routes)
        {
            // Adds each route's fraction for the given timings in dictionary order; no routes
            // gives 0.
            num += keyValuePair.Value.GetFractionForVehicle(timings);
        }
        return num;
    }

    internal VehicleInput2 CloneDeep()
    {
        // MemberwiseClone copies every field shallowly, so the clone shares the network reference
        // and, until each is replaced below, every collection instance.
        VehicleInput2 clone = (VehicleInput2)base.MemberwiseClone();
        // A fresh dictionary is needed before the loop: the shallow copy still points at
        // this.Routes, and adding to it while enumerating would throw. Using the same comparer
        // keeps the order.
        clone.Routes = new System.Collections.Generic.SortedDictionary<long, RouteChoice>(new DescendingComparer<long>());
        foreach (System.Collections.Generic.KeyValuePair<long, RouteChoice> keyValuePair in this.Routes)
        {
            clone.Routes.Add(keyValuePair.Key, keyValuePair.Value.Clone());
        }
        // The remaining collections hold only strings and ints, so copying them into new
        // containers fully detaches the clone's lists and maps.
        clone.VehicleClass = new System.Collections.Generic.List<string>(this.VehicleClass);
        clone.SetRouteIds(new System.Collections.Generic.List<int>(this.GetRouteIds()));
        clone.SetRouteMap(new System.Collections.Generic.SortedDictionary<int, int>(this.GetRouteMap()));
        clone.SetTurnIds(new System.Collections.Generic.List<int>(this.GetTurnIds()));
        clone.SetLaneIds(new System.Collections.Generic.List<int>(this.GetLaneIds()));
        // The double-valued dictionary resolves to the overload that sets weights.
        clone.SetRouteMap(new System.Collections.Generic.SortedDictionary<int, double>(this.GetWeights()));
        clone.SetCounts(new System.Collections.Generic.SortedDictionary<int, int>(this.GetCounts()));
        return clone;
    }

    public long GetNextFreeId()
    {
        // Returns the smallest key from 1 upward that Routes lacks: keys {1,2,4} give 3, and no
        // routes gives 1.
        long num = 1L;
        while (this.Routes.ContainsKey(num))
        {
            num += 1L;
        }
        return num;
    }
}
