/*
 * Keeps a sorted map from link id to the relative lanes closed on that link. AddLaneClosures
 * creates a link's entry, AddClosure and RemoveClosure then edit its lanes, and RemoveLane or
 * ClearAll drop entries. Every change raises the same property notification, and the guarded calls
 * that change nothing raise none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

public sealed class LaneClosureSet : ObservableObject {
    /// <summary>
    /// Keys are link ids held in ascending order, so the property string lists links from lowest to
    /// highest id.
    /// </summary>
    private SortedDictionary<int, List<int>> laneClosures = new SortedDictionary<int, List<int>>();

    public int Count => this.LaneClosures.Count;

    public SortedDictionary<int, List<int>> LaneClosures {
        get => laneClosures;
        set => laneClosures = value;
    }

    /// <summary>
    /// Concatenates one WHERE/RELATIVE_LANES block per link with no separator between blocks,
    /// trimming the trailing comma of each block once its lanes are appended; for link 5 with lanes
    /// 1 and 2 the block is built as WHERE=5 RELATIVE_LANES=1,2.
    /// </summary>
    public string LanePropertyString {
        get {
            var str = string.Empty;
            foreach (var item in this.LaneClosures) {
                str += "WHERE=" + item.Key + " RELATIVE_LANES=";
                foreach (var lane in item.Value) {
                    str += lane + ",";
                }
                str = str.Substring(0, str.Length - 1);
            }
            string outputstr;
            if (!string.IsNullOrEmpty(str)) {
                outputstr = str;
            }
            else {
                outputstr = str;
            }
            return outputstr;
        }
    }

    /// <summary>
    /// Only creates a new link entry: if the link already has one, the call is ignored and the
    /// given list is not merged. The list itself is stored, so later changes by the caller show up
    /// here.
    /// </summary>
    public void AddLaneClosures(int linkid, List<int> lanes) {
        if(!HasLane(linkid)) {
            this.LaneClosures.Add(linkid, lanes);
            RaisePropertyChanged("VISSIMStaticRouting");
        }
    }

    /// <summary>
    /// Adds one lane to an existing link only; for an unknown link or a lane already listed,
    /// nothing changes and no notification is raised.
    /// </summary>
    public void AddClosure(int linkid, int lane) {

        if (HasLane(linkid)) {
            if (!this.LaneClosures[linkid].Contains(lane)) {
                this.LaneClosures[linkid].Add(lane);
                RaisePropertyChanged("VISSIMStaticRouting");
            }
        }
    }

    public void ClearAll() {
        this.LaneClosures.Clear();
        RaisePropertyChanged("VISSIMStaticRouting");
    }

    public bool HasLane(int linkid) {
        return this.LaneClosures.ContainsKey(linkid);
    }

    public void RemoveClosure(int linkid, int lane) {
        if (HasLane(linkid)) {
            if (this.LaneClosures[linkid].Contains(lane)) {
                this.LaneClosures[linkid].Remove(lane);
                RaisePropertyChanged("VISSIMStaticRouting");
            }
        }
    }

    public void RemoveLane(int linkid) {
        if (HasLane(linkid)) {
            this.LaneClosures.Remove(linkid);
            RaisePropertyChanged("VISSIMStaticRouting");
        }
    }

    /// <summary>
    /// Returns the stored list itself, so edits made through it raise no notification; null means
    /// the link has no entry.
    /// </summary>
    public List<int> GetClosures(int linkid) {
        if (HasLane(linkid)) {
            return this.LaneClosures[linkid];
        }
        else {
            return null;
        }
    }
}
