/*
 * Keeps, for each lane number, a list of integer vehicle classes in a dictionary sorted by lane.
 * Every Add, Remove or Clear call that changes the map raises one property-changed notification
 * through the ObservableObject base. Calls that change nothing raise none. A class can only be
 * added to a lane that was first added with the list overload. LanePropertyString flattens the map
 * into text, lane by lane in ascending order.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace VHelper
{
    public class VISSIMLinkConnectorLaneProperty : ObservableObject
    {
        /// <summary>
        /// The sorted key order makes LaneClosures and LanePropertyString list lanes from lowest to
        /// highest number.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SortedDictionary<int, List<int>> laneClosures = new SortedDictionary<int, List<int>>();
        public VISSIMLinkConnectorLaneProperty() { }
        /// <summary>
        /// Counts lanes, not vehicle classes.
        /// </summary>
        public int Count => LaneClosures.Count;
        public SortedDictionary<int, List<int>> LaneClosures
        {
            get { return laneClosures; }
            // Replacing the whole map raises no change notification.
            set { laneClosures = value; }
        }
        public string LanePropertyString
        {
            get
            {
                string result = string.Empty;
                foreach (var item in LaneClosures)
                {
                    // Each lane starts with a resource-string prefix, the lane number and a second
                    // resource string.
                    result += ResourceStrings.GetString(752222873) + item.Key.ToString() + ResourceStrings.GetString(752239428);
                    foreach (var item1 in item.Value)
                    {
                        result += item1.ToString() + ResourceStrings.GetString(752231661);
                    }
                    // Cuts one character from the end. After a nonempty class list it falls on the
                    // separator appended last. With an empty list it falls on the text appended
                    // for the lane instead.
                    result = result.Substring(0, result.Length - 1);
                }
                // Drops the first character of the whole result when there is any text. An empty
                // map returns an empty string.
                return string.IsNullOrEmpty(result) ? result : result.Substring(1);
            }
        }
        public void Add(int lane, List<int> closures)
        {
            if (!ContainLane(lane))
            {
                // The caller's list is stored by reference, so later changes made through it alter
                // the map without a notification. An existing lane keeps its old list and raises
                // nothing.
                LaneClosures.Add(lane, closures);
                NotifyPropertyChanged(ResourceStrings.GetString(751986197));
            }
        }
        public void Add(int lane, int vClass)
        {
            // A missing lane or a class already on the lane is ignored, so a lane never holds the
            // same class twice through this path.
            if (ContainLane(lane) && !LaneClosures[lane].Contains(vClass))
            {
                LaneClosures[lane].Add(vClass);
                NotifyPropertyChanged(ResourceStrings.GetString(751986197));
            }
        }
        public void Clear()
        {
            LaneClosures.Clear();
            NotifyPropertyChanged(ResourceStrings.GetString(751986197));
        }
        public bool ContainLane(int lane)
        {
            return LaneClosures.ContainsKey(lane);
        }
        public void Remove(int lane, int vClass)
        {
            if (ContainLane(lane) && LaneClosures[lane].Contains(vClass))
            {
                LaneClosures[lane].Remove(vClass);
                NotifyPropertyChanged(ResourceStrings.GetString(751986197));
            }
        }
        public void Remove(int lane)
        {
            if (ContainLane(lane))
            {
                // Removes the lane and all of its classes at once.
                LaneClosures.Remove(lane);
                NotifyPropertyChanged(ResourceStrings.GetString(751986197));
            }
        }
        public List<int> VehicleClassesonLane(int lane)
        {
            // Returns the live stored list, so edits to it bypass notifications. An unknown lane
            // gives null, not an empty list.
            return ContainLane(lane) ? LaneClosures[lane] : null;
        }
    }
}
