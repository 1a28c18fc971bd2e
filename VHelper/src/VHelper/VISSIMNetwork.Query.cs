/*
 * Checks each stop sign's signal controller and group against the network and against nearby
 * signal heads, and reports mismatches. It also turns vehicle-record and signal-change-record text
 * files into per-vehicle distance-by-time tables and per-group state timelines for up to two
 * paths. A path is a string of link and connector IDs split on a looked-up separator. PathProfile
 * gives the start offsets and lengths that AddVehicleRecord and AccumulateSignalGroupDistances use
 * to turn a position on a link into a distance along the path. ReadSignalChangeRecordFile keeps
 * only groups whose key is already in the result set's weight tables, so those tables must be
 * filled before it runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// Each stop sign, in ID order, leads to one of three outcomes. It gets an issue if its
        /// positive controller or its group is unknown. It gets a suggestion if its controller is 0
        /// and heads are nearby. It gets an issue if the heads' controllers do not include its
        /// controller ID. Stop signs with no nearby heads produce no record.
        /// </summary>
        public void CheckCoding_StopSigns(VISSIMDiagnosticIssues issues = null)
        {
            // Heads with a controller ID of 0 or less are left out, so they can never be matched
            // to a stop sign; grouping by LinkID gives one lookup per link instead of a scan per
            // stop sign.
            var sigHeadsAtLoc = AllSignalHeads.Where(h => h.ControllerID > 0).GroupBy(h => h.LinkConnectorID).ToDictionary(c => c.Key, c => c.ToList());
            foreach (var stopSign in StopSigns.Values.OrderBy(c => c.ID))
            {
                var issueID = string.Format(ResourceStrings.Lookup(1924386659), stopSign.ID);
                // When the road is not found, road stays null and the issue is still reported, at
                // the default point.
                TryGetRoad(stopSign.LinkID, out var road);
                var sLoc = road?.GetPointAtDistance(stopSign.Distance) ?? default;
                // Any ID found in Connectors is labelled as a connector; every other ID, even an
                // unknown one, is labelled as a link.
                var sLocFormatted = (Connectors.ContainsKey(stopSign.LinkID) ? "Connector " : "Link ") + stopSign.LinkID.ToString(CultureInfo.CurrentCulture);
                // check Signal Controller ID and signal group
                if (stopSign.SignalControllerID > 0 && (!SignalControllers.TryGetValue(stopSign.SignalControllerID, out var ctl) || !ctl.SignalGroups.ContainsKey(stopSign.SignalGroupID)))
                {
                    // Only a positive controller ID reaches this branch; a stop sign with
                    // controller 0 skips it and goes to the head search.
                    AppUtilities.AddIssueRecord(this, issueID, $"{sLocFormatted}, Signal Controller={stopSign.SignalControllerID}, Signal Group={stopSign.SignalGroupID}", ResourceStrings.Lookup(1924164632), sLoc, errordiagnoses: issues);
                }
                else
                {
                    // find a signal head
                    var sigHeads = GetSignalHeadsForStopSign(stopSign, sigHeadsAtLoc, out var linkID);
                    // Distinct, sorted head numbers; heads numbered 12, 5, 12 give [5, 12] and the
                    // text "Signal Heads 5, 12".
                    var sigHeadLocIDs = sigHeads.Select(h => h.ID).Distinct().OrderBy(id => id).ToList();
                    if (sigHeadLocIDs.Count == 0)
                    {
                        // With no nearby head there is nothing to compare against, so a stop sign
                        // with controller 0 goes unreported here as well.
                        continue;
                    }
                    var sigHeadLocs = sigHeadLocIDs.Count == 1 ? $"Signal Head {sigHeadLocIDs[0]}" : "Signal Heads " + string.Join(", ", sigHeadLocIDs);
                    if (stopSign.SignalControllerID == 0)
                    {
                        // The suggestion lists the distinct, non-empty SignalGroup values of the
                        // nearby heads.
                        var sigGroups = sigHeads.Select(h => h.SignalGroup).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                        // linkID may be the connector's StartTick link rather than the stop sign's
                        // own link, depending on where the heads were found.
                        AppUtilities.AddIssueRecord(this, issueID, $"{sLocFormatted}, ? {sigHeadLocs} along {(Connectors.ContainsKey(linkID) ? "Connector" : "Link")} {linkID}", "Assume this check is correct:\nPotential Signal Controller ID bsed on signal heads = " + string.Join(",", sigGroups) + ResourceStrings.Lookup(1924165295), sLoc, errordiagnoses: issues);
                    }
                    else if (!sigHeads.Any(h => h.ControllerID == stopSign.SignalControllerID))
                    {
                        // Reached only when the controller and group exist but no nearby head
                        // belongs to that controller.
                        var sigHeadsFound = sigHeadLocIDs.Count == 1 ? string.Format(ResourceStrings.Lookup(1924395520), sigHeadLocIDs[0]) : ResourceStrings.Lookup(1924165144) + string.Join(", ", sigHeadLocIDs);
                        AppUtilities.AddIssueRecord(this, issueID, $"{sLocFormatted}, Signal Controller={stopSign.SignalControllerID}, Signal Group={stopSign.SignalGroupID} ? {sigHeadsFound}", ResourceStrings.Lookup(1924165245), sLoc, errordiagnoses: issues);
                    }
                }
            }
        }
        /// <summary>
        /// Collects heads on the stop sign's own link that lie within 50 distance units of it. If
        /// the stop sign sits on a connector, heads on the link given by conn.StartTick are added
        /// too, tested with the same window around the stop sign's distance. The out linkID names
        /// where the heads came from, for the report text.
        /// </summary>
        private List<VISSIMSignalHead> GetSignalHeadsForStopSign(VISSIMStopSign ss, Dictionary<long, List<VISSIMSignalHead>> sigHeadsAtLoc, out long linkID)
        {
            List<VISSIMSignalHead> res = new List<VISSIMSignalHead>();
            linkID = ss.LinkID;
            res.AddRange(GetHeadsForLink(ss.LinkID).Where(IsNearStopSign));
            if (Connectors.TryGetValue(ss.LinkID, out var conn))
            {
                var sigHeadsNearConn = GetHeadsForLink(conn.StartTick()).Where(IsNearStopSign).ToList();
                // linkID switches to StartTick only when the connector itself had no nearby heads,
                // so a mixed result is reported against the stop sign's own connector.
                if (sigHeadsNearConn.Count > 0 && res.Count == 0)
                {
                    linkID = conn.StartTick();
                }
                res.AddRange(sigHeadsNearConn);
            }
            return res;
            IEnumerable<VISSIMSignalHead> GetHeadsForLink(long id)
            {
                // A link with no grouped heads yields an empty sequence instead of throwing.
                return sigHeadsAtLoc.TryGetValue(id, out var heads) ? heads : Enumerable.Empty<VISSIMSignalHead>();
            }
            bool IsNearStopSign(VISSIMSignalHead h)
            {
                // The bounds are strict: with ss.Distance 120, only heads with Distance above 70
                // and below 170 count, so a head exactly 50 away is excluded.
                return ss.Distance - 50 < h.Distance && h.Distance < ss.Distance + 50;
            }
        }
        /// <summary>
        /// For each head GetSignalHeads returns on linkID between fromDistance and endDistance,
        /// ComputeDelta turns the head's link distance into a distance along the path. Only the
        /// smallest distance per SignalGroup is kept. The dictionary is shared across calls for
        /// every element of a path, so the minimum holds over the whole path.
        /// </summary>
        private void AccumulateSignalGroupDistances(Dictionary<string, double> signalGroupsLocation, long linkID, double fromDistance, double endDistance, Dictionary<long, double> startOffsets, Dictionary<long, double> linkLengths)
        {
            var sigHeadsAtLoc = GetSignalHeads(linkID, fromDistance, endDistance);
            foreach (var s in sigHeadsAtLoc)
            {
                var cumLen = AppUtilities.ComputeDelta(startOffsets, linkLengths, s.Distance, linkID);
                if (!signalGroupsLocation.ContainsKey(s.SignalGroup))
                {
                    signalGroupsLocation.Add(s.SignalGroup, cumLen);
                }
                else if (cumLen < signalGroupsLocation[s.SignalGroup]) // use the smallest cumLen
                {
                    // If group "3" is seen at 250 and later at 180, it ends at 180, so the group's
                    // first head along the path wins.
                    signalGroupsLocation[s.SignalGroup] = cumLen;
                }
            }
        }
        /// <summary>
        /// Parses a delimited vehicle record file once. Each in-window record on path 1 goes to the
        /// value table and each on path 2 to the alt value table. Afterwards, vehicles seen on both
        /// the first and last link of a path are flagged. Lines before the first header line are
        /// ignored, because the column indices are not known yet.
        /// </summary>
        public void ReadVehicleRecordFile(string sVehRecordFileName, string path1, string path2, int startTime, int endTime, Action<string> report = null, CancellationToken cancellation = default, ResultSet into = null)
        {
            var into2 = into ?? Results.GetSettings();
            long i = 0;
            into2.SetFlagTable(new Dictionary<long, Dictionary<float, double>>());
            into2.SetAltFlagTable(new Dictionary<long, Dictionary<float, double>>());
            into2.SetFlagTable(new Dictionary<long, bool>());
            into2.SetAltFlagTable(new Dictionary<long, bool>());
            // The PC maps mark vehicles seen on path 1's first (A) and last (B) ID; the Truck maps
            // do the same for path 2.
            var PCPresenceA = new Dictionary<long, bool>();
            var PCPresenceB = new Dictionary<long, bool>();
            var TruckPresenceA = new Dictionary<long, bool>();
            var TruckPresenceB = new Dictionary<long, bool>();
            DiagnosticLog.Info("Opening vehicle record file " + sVehRecordFileName);
            Dictionary<long, double> cumLenA1 = null;
            Dictionary<long, double> cumConnLenA1 = null;
            Dictionary<long, double> cumLenA2 = null;
            Dictionary<long, double> cumConnLenA2 = null;
            // These hold the first and last ID of each path; they stay 0 when a path is empty, so
            // only records on link 0 would match them.
            long vehRecTimeA0 = 0, vehRecTimeAEnd = 0, vehRecTimeB0 = 0, vehRecTimeBEnd = 0;
            if (!string.IsNullOrEmpty(path1))
            {
                // Empty entries are dropped, so doubled separators do not yield blank IDs that
                // Convert.ToInt64 would reject.
                var pp1 = path1.Split(new[] { ResourceStrings.Lookup(1924540373) }, StringSplitOptions.RemoveEmptyEntries);
                var profile1 = PathProfile.Create(this, pp1.AsEnumerable());
                cumLenA1 = profile1.StartOffsetsById();
                cumConnLenA1 = profile1.LinkLengthsById();
                // The total length of path 1 becomes the base value and that of path 2 the scale
                // value.
                into2.SetBaseValue(profile1.TotalLength());
                if (pp1.Length > 0)
                {
                    // Convert.ToInt64 throws FormatException if an end of the path is not numeric.
                    vehRecTimeA0 = Convert.ToInt64(pp1[0]);
                    vehRecTimeAEnd = Convert.ToInt64(pp1[pp1.Length - 1]);
                }
            }
            if (!string.IsNullOrEmpty(path2))
            {
                var pp2 = path2.Split(new[] { ResourceStrings.Lookup(1924540373) }, StringSplitOptions.RemoveEmptyEntries);
                var profile2 = PathProfile.Create(this, pp2.AsEnumerable());
                cumLenA2 = profile2.StartOffsetsById();
                cumConnLenA2 = profile2.LinkLengthsById();
                into2.SetScaleValue(profile2.TotalLength());
                if (pp2.Length > 0)
                {
                    vehRecTimeB0 = Convert.ToInt64(pp2[0]);
                    vehRecTimeBEnd = Convert.ToInt64(pp2[pp2.Length - 1]);
                }
            }
            using (StreamReader re = File.OpenText(sVehRecordFileName))
            {
                string line = re.ReadLine();
                var items = new string[0];
                // The indices default to column 0, so a header missing one of the fields makes
                // that field read from the first column.
                int i_From_Time = 0, i_Veh_No = 0, i_Link = 0, i_Position = 0;
                bool bReadFieldNames = false;
                while (line != null)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        // A header is any trimmed line starting with the looked-up marker; a later
                        // header line re-reads the indices.
                        if (line.Trim().StartsWith(ResourceStrings.Lookup(1924367085))) // read header to identify indices of target fields
                        {
                            items = line.Trim().Split(new[] { ResourceStrings.Lookup(1924536341) }, StringSplitOptions.None);
                            for (int i3 = 0; i3 < items.Length; i3++)
                            {
                                // The link column is accepted under either of two header names.
                                if (items[i3] == ResourceStrings.Lookup(1924165618))
                                    i_From_Time = i3;
                                else if (items[i3] == ResourceStrings.Lookup(1924367048) || items[i3] == ResourceStrings.Lookup(1924366885))
                                    i_Link = i3;
                                else if (items[i3] == ResourceStrings.Lookup(1924367041))
                                    i_Veh_No = i3;
                                else if (items[i3] == ResourceStrings.Lookup(1924165608))
                                    i_Position = i3;
                            }
                            bReadFieldNames = true;
                        }
                        else if (bReadFieldNames)
                        {
                            // StringSplitOptions.None keeps empty fields, so the data columns stay
                            // aligned with the header indices.
                            var itemValues = line.Trim().Split(new[] { ResourceStrings.Lookup(1924536341) }, StringSplitOptions.None);
                            var VehNo = Convert.ToInt64(itemValues[i_Veh_No].Trim());
                            var Link = Convert.ToInt64(itemValues[i_Link].Trim());
                            double Position = Convert.ToDouble(itemValues[i_Position].Trim());
                            // With ShortDistanceUnit 1, positions are converted from feet to
                            // meters before they are added to the path offsets.
                            if (ShortDistanceUnit == 1)
                            {
                                Position = UnitConverter.FeetToMeters(Position);
                            }
                            float SimTime = Convert.ToSingle(itemValues[i_From_Time].Trim());
                            // Presence is marked for every record on the end links, whatever its
                            // time, unlike the distance tables, which keep only records from
                            // startTime to endTime.
                            if (vehRecTimeA0 == Link)
                            {
                                PCPresenceA[VehNo] = true;
                            }
                            if (vehRecTimeAEnd == Link)
                            {
                                PCPresenceB[VehNo] = true;
                            }
                            if (vehRecTimeB0 == Link)
                            {
                                TruckPresenceA[VehNo] = true;
                            }
                            if (vehRecTimeBEnd == Link)
                            {
                                TruckPresenceB[VehNo] = true;
                            }
                            // A path that was not given leaves its maps null, and AddVehicleRecord
                            // then skips the record.
                            AddVehicleRecord(into2.GetValueTable(), cumLenA1, cumConnLenA1, Link, SimTime, VehNo, Position, startTime, endTime); // only add within the given sim period for path 1
                            AddVehicleRecord(into2.GetAltValueTable(), cumLenA2, cumConnLenA2, Link, SimTime, VehNo, Position, startTime, endTime);
                        }
                    }
                    i++;
                    // Every 20000 lines, blank ones included, cancellation is checked and progress
                    // is reported from the base stream's position. StreamReader reads ahead into a
                    // buffer, so the percentage can lead the line actually parsed, and a
                    // zero-length stream reports an empty figure.
                    if (i % 20000 == 0)
                    {
                        cancellation.ThrowIfCancellationRequested();
                        var total = re.BaseStream.Length;
                        report?.Invoke("Processed " + (total > 0 ? (100 * re.BaseStream.Position / total).ToString() + "%" : string.Empty));
                    }
                    line = re.ReadLine();
                }
            }
            // Only vehicles with at least one in-window record on the path can be flagged, and a
            // vehicle must have touched both end links at some time.
            foreach (var kv in into2.GetValueTable())
            {
                if (PCPresenceA.ContainsKey(kv.Key) && PCPresenceB.ContainsKey(kv.Key))
                {
                    into2.GetFlagTable()[kv.Key] = true;
                }
            }
            foreach (var kv in into2.GetAltValueTable())
            {
                if (TruckPresenceA.ContainsKey(kv.Key) && TruckPresenceB.ContainsKey(kv.Key))
                {
                    into2.GetAltFlagTable()[kv.Key] = true;
                }
            }
        }
        /// <summary>
        /// Replaces the location and record maps of both paths with new empty dictionaries, rather
        /// than clearing the old instances.
        /// </summary>
        public void ClearSignalChangeRecords()
        {
            SignalGroupsLocationPath1 = new Dictionary<string, double>();
            SignalGroupsLocationPath2 = new Dictionary<string, double>();
            SignalGroupsRecordPath1 = new Dictionary<string, SortedList<float, string>>();
            SignalGroupsRecordPath2 = new Dictionary<string, SortedList<float, string>>();
        }
        /// <summary>
        /// Skips the first nine lines and any line starting with the looked-up prefix. On each
        /// remaining line, field 0 is the time, fields 2 and 3 joined by the separator form the
        /// key, and field 4 is the new state. States within the window are stored per key, and the
        /// latest state before startTime is then seeded at startTime. Each stored timeline
        /// therefore opens with the state in force when the window begins.
        /// </summary>
        public void ReadSignalChangeRecordFile(string sSignalChangeRecordFileName, int startTime, int endTime, CancellationToken cancellation = default, ResultSet into = null)
        {
            var into2 = into ?? Results.GetSettings();
            into2.SetFlagTable(new Dictionary<string, SortedList<float, string>>());
            into2.SetAltFlagTable(new Dictionary<string, SortedList<float, string>>());
            float simulationSec;
            string linkIdAndLane;
            string newSigState;
            var PreSigState = new Dictionary<string, KeyValuePair<float, string>>();
            DiagnosticLog.Info("Opening Signal Change record file " + sSignalChangeRecordFileName);
            using (StreamReader re = File.OpenText(sSignalChangeRecordFileName))
            {
                string line = re.ReadLine();
                int cnt = 0;
                while (line != null)
                {
                    if (!string.IsNullOrEmpty(line) && cnt > 8 && !line.StartsWith(ResourceStrings.Lookup(1924299198)))
                    {
                        // RemoveEmptyEntries collapses repeated separators, so the field positions
                        // count only non-empty fields; a line with fewer than five fields throws
                        // IndexOutOfRangeException.
                        var items = line.Trim().Split(new[] { ResourceStrings.Lookup(1924536341) }, StringSplitOptions.RemoveEmptyEntries);
                        simulationSec = Convert.ToSingle(items[0].Trim());
                        linkIdAndLane = items[2].Trim() + ResourceStrings.Lookup(1924540373) + items[3].Trim();
                        newSigState = items[4].Trim();
                        // Both ends of the window are inclusive.
                        var recordPeriod = simulationSec >= startTime && simulationSec <= endTime;
                        // Keeps the latest state before startTime for keys on either path. With
                        // startTime 100 and states red at 40 and green at 90, the cache ends as
                        // (90, green), because a time at or after the cached one overwrites it.
                        if ((into2.GetWeights().ContainsKey(linkIdAndLane) || into2.GetAltWeights().ContainsKey(linkIdAndLane)) && (simulationSec < startTime && (!PreSigState.TryGetValue(linkIdAndLane, out var cacheSigState) || simulationSec >= cacheSigState.Key))) // retrieval previous signal state of all sig groups
                        {
                            PreSigState[linkIdAndLane] = new KeyValuePair<float, string>(simulationSec, newSigState);
                        }
                        if (into2.GetWeights().ContainsKey(linkIdAndLane) && recordPeriod)
                        {
                            if (!into2.GetLabels().ContainsKey(linkIdAndLane))
                            {
                                into2.GetLabels().Add(linkIdAndLane, new SortedList<float, string>());
                            }
                            // Two changes at the same second leave only the later line's state.
                            into2.GetLabels()[linkIdAndLane][simulationSec] = newSigState;
                        }
                        if (into2.GetAltWeights().ContainsKey(linkIdAndLane) && recordPeriod)
                        {
                            if (!into2.GetAltLabels().ContainsKey(linkIdAndLane))
                            {
                                into2.GetAltLabels().Add(linkIdAndLane, new SortedList<float, string>());
                            }
                            into2.GetAltLabels()[linkIdAndLane][simulationSec] = newSigState;
                        }
                    }
                    cancellation.ThrowIfCancellationRequested();
                    line = re.ReadLine();
                    cnt++;
                }
            }
            // This runs after the whole file is read, and AddSignalChangeRecord never overwrites,
            // so a change logged at exactly startTime beats the cached earlier state.
            foreach (var simSignal in PreSigState)
            {
                AddSignalChangeRecord(into2.GetLabels(), into2.GetWeights(), simSignal.Key, startTime, simSignal.Value.Value);
                AddSignalChangeRecord(into2.GetAltLabels(), into2.GetAltWeights(), simSignal.Key, startTime, simSignal.Value.Value);
            }
        }
        /// <summary>
        /// Does nothing for keys missing from the given location map. Otherwise it creates the
        /// key's timeline if needed and inserts Status at time only when that time has no entry
        /// yet.
        /// </summary>
        private static void AddSignalChangeRecord(Dictionary<string, SortedList<float, string>> sigGroups, Dictionary<string, double> sigGroupLocations, string linkIdAndLane, int time, string Status)
        {
            if (!sigGroupLocations.ContainsKey(linkIdAndLane))   // this link sig has no location along current sim path
            {
                return;
            }
            if (!sigGroups.TryGetValue(linkIdAndLane, out var rec))
            {
                sigGroups.Add(linkIdAndLane, rec = new SortedList<float, string>());
            }
            if (!rec.ContainsKey(time)) // set the current state to start time
            {
                rec.Add(time, Status);
            }
        }
        /// <summary>
        /// Stores one path distance per time for a vehicle, computed as cumLen[Link] + Position -
        /// connCumLen[Link]. For example, 300 + 45 - 10 gives 335. The record is skipped unless
        /// both maps are present, both contain Link, and SimTime lies from startTime to endTime
        /// inclusive. A repeated time overwrites the earlier value.
        /// </summary>
        private void AddVehicleRecord(Dictionary<long, Dictionary<float, double>> vehDic, Dictionary<long, double> cumLen, Dictionary<long, double> connCumLen, long Link, float SimTime, long VehNo, double Position, int startTime, int endTime)
        {
            if (cumLen != null && connCumLen != null && cumLen.ContainsKey(Link) && connCumLen.ContainsKey(Link) && SimTime >= startTime && SimTime <= endTime)
            {
                if (!vehDic.TryGetValue(VehNo, out var rec))
                {
                    vehDic.Add(VehNo, rec = new Dictionary<float, double>());
                }
                rec[SimTime] = cumLen[Link] + Position - connCumLen[Link];
            }
        }
        /// <summary>
        /// Walks the path's IDs and gives each one a range, then gathers signal group distances
        /// along it. A connector uses its whole length. A link runs from the previous element's
        /// EndDistance to the next element's StartDistance. For example, in 10, 10001, 20, link 10
        /// covers 0 up to 10001's StartDistance and link 20 covers 10001's EndDistance up to its
        /// length. A null or empty path returns an empty map.
        /// </summary>
        public Dictionary<string, double> GetSignalGroupsLocAlongPath(string path)
        {
            var res = new Dictionary<string, double>();
            if (!string.IsNullOrEmpty(path))
            {
                RoadElement rd = null;
                var linkIdArray = path.Split(new[] { ResourceStrings.Lookup(1924540373) }, StringSplitOptions.RemoveEmptyEntries);
                var profile = PathProfile.Create(this, linkIdArray.AsEnumerable());
                var cumLen = profile.StartOffsetsById();
                var connCumLen = profile.LinkLengthsById();
                for (int i = 0; i < linkIdArray.Length; i++)
                {
                    var linkConnID = Convert.ToInt64(linkIdArray[i]);
                    // IDs missing from LinkConnectorsDict are skipped silently and add no signal
                    // groups.
                    if (LinkConnectorsDict.ContainsKey(linkConnID))
                    {
                        rd = GetRoad(linkConnID);
                        double fromDistance = 0;
                        double endDistance = rd.Length;
                        if (IsLink(linkConnID))
                        { // get from distance and end distance along link
                            if (i > 0)
                            {
                                // The neighbours of a link are looked up with the Connectors
                                // indexer, which throws KeyNotFoundException unless the path
                                // alternates links and connectors.
                                var connTo = Connectors[Convert.ToInt64(linkIdArray[i - 1])];
                                fromDistance = connTo.EndDistance();
                            }
                            if (i < linkIdArray.Length - 1)
                            {
                                var connFrom = Connectors[Convert.ToInt64(linkIdArray[i + 1])];
                                endDistance = connFrom.StartDistance();
                            }
                        }
                        AccumulateSignalGroupDistances(res, linkConnID, fromDistance, endDistance, cumLen, connCumLen);
                    }
                }
            }
            return res;
        }
        private string FormatDistanceOrEmpty(double? val)
        {
            // A missing value prints as dashes instead of a distance.
            return val.HasValue ? UnitConverter.FormatDistanceFor(val.Value, ShortDistanceUnit) : "------";
        }
        internal static string FormatPluralCount(int distance, string unit)
        {
            // Groups thousands with the current culture and adds "s" for any count but 1, so 1200
            // gives "1,200" with the plural unit and 0 is plural as well.
            return distance.ToString("#,0", CultureInfo.CurrentCulture) + ResourceStrings.Lookup(1924540373) + unit + (distance == 1 ? string.Empty : "s");
        }

        private FitMetrics GetAllConnectorPoints()
        {
            // Bounds cover every point of every link and connector in LinkConnectorsDict.
            return RoadGeometry.ComputeBounds(LinkConnectorsDict.Values.SelectMany(r => r.GetPolyline()));
        }

        private bool IsVehicleCompositionKnown(VehicleInput composition)
        {
            // A composition counts as known only if it is non-null, its key is not open-ended, and
            // its Composition ID exists in VehicleCompositions.
            return composition != null && !composition.Key.IsOpenEnded() && VehicleCompositions.ContainsKey(composition.Composition);
        }

        private bool LinkOrConnectorExists(long id)
        {
            return Links.ContainsKey(id) || Connectors.ContainsKey(id);
        }

        /// <summary>
        /// Plain mutable pair of a distance and a LocationDistance with no logic of its own.
        /// </summary>
        private sealed class ConnectorCrossing
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double distanceValue;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private LocationDistance linkNode;

            public double Distance
            {
                get { return distanceValue; }
                set { distanceValue = value; }
            }

            public LocationDistance GetLinkNode()
            {
                return linkNode;
            }

            public void SetLinkNode(LocationDistance value)
            {
                linkNode = value;
            }
        }

        /// <summary>
        /// Holds two index lists, a vehicle class, a link ID and an optional link set that defaults
        /// to null. The lists and set are stored and returned as the caller's own instances, so
        /// later changes to them show through.
        /// </summary>
        private sealed class PathCostMode
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly List<int> firstIndices;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly List<int> secondIndices;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string vehicleClass;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly long linkId;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly ISet<long> linkSet;

            public PathCostMode(List<int> firstIndices, List<int> secondIndices, string vehicleClass, long linkId, ISet<long> linkSet = null)
            {
                this.firstIndices = firstIndices;
                this.secondIndices = secondIndices;
                this.vehicleClass = vehicleClass;
                this.linkId = linkId;
                this.linkSet = linkSet;
            }

            public List<int> GetFirstIndices()
            {
                return firstIndices;
            }

            public List<int> GetSecondIndices()
            {
                return secondIndices;
            }

            public string VehicleClass
            {
                get { return vehicleClass; }
            }

            public long GetLinkId()
            {
                return linkId;
            }

            public ISet<long> GetLinkSet()
            {
                return linkSet;
            }
        }
    }
}
