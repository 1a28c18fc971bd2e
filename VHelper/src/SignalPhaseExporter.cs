/*
 * Matches each signalised movement of a node to the connectors leaving the links that carry a
 * controller's signal heads, and reports the results through a callback. ExportMovementPhases
 * first groups head distances by link and picks, for each link, the approach name whose compass
 * angle is closest to the link heading. It then calls CollectConnectors for that link and for
 * other links whose ends pass a position and heading test. CollectConnectors adds records to a
 * shared ExportState, and GetHeadLabel labels each record from heads or stop signs. Finally each
 * movement filters the records, and messages go out only through ReportCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;

internal static partial class SignalPhaseExporter
{
    /// <summary>
    /// The method runs three passes in order: it groups head distances by link, collects connector
    /// records per link, and then walks the movements and reports. The record list must be complete
    /// before the third pass, because each movement only filters it.
    /// </summary>
    internal static void ExportMovementPhases(VISSIMNetwork network, VISSIMSignalController controller, SynchroNode node, SignalPhaseExporter.ReportCallback callback)
    {
        // This is a struct that CollectConnectors takes by ref, so every pass shares one network,
        // head list, record list and processed-connector set.
        SignalPhaseExporter.ExportState state = default(SignalPhaseExporter.ExportState);
        state.network = network;
        state.signalController = controller;
        // Flattens the heads of every signal group into one list. Each DelegateCache field is
        // created on first use and reused on later calls.
        state.signalHeads = state.signalController.SignalGroups.Values.SelectMany(DelegateCache.GroupHeadsSelector ?? (DelegateCache.GroupHeadsSelector = new Func<VISSIMSignalGroup, IEnumerable<VISSIMSignalHead>>(DelegateCache.Instance.GetGroupHeads))).ToList<VISSIMSignalHead>();
        // With no heads or no movements there is nothing to match, so the method returns without
        // calling the callback.
        bool flag = state.signalHeads.Count == 0 || node.MovementPhases.Count == 0;
        if (!flag)
        {
            // Holds the value HeadLinkIdSelector takes from each head. CollectConnectors tests
            // connector IDs and EndTick values against this set.
            state.activeHeadIds = new HashSet<long>(state.signalHeads.Select(DelegateCache.HeadLinkIdSelector ?? (DelegateCache.HeadLinkIdSelector = new Func<VISSIMSignalHead, long>(DelegateCache.Instance.GetHeadLinkId))));
            // Maps a link key to the distances of the heads on it. A head whose LinkConnectorID is
            // a link uses that ID and its Distance. A head on a connector is keyed by the
            // connector's StartTick and uses its StartDistance. A head on neither is skipped. For
            // example, heads at 80 and 95 on key 12 give the entry 12 -> [80, 95].
            Dictionary<long, List<double>> dictionary = new Dictionary<long, List<double>>();
            foreach (VISSIMSignalHead vissimsignalHead in state.signalHeads)
            {
                long key;
                double num;
                if (state.network.Links.ContainsKey(vissimsignalHead.LinkConnectorID))
                {
                    key = vissimsignalHead.LinkConnectorID;
                    num = vissimsignalHead.Distance;
                }
                else
                {
                    SegmentProfile connector;
                    if (!state.network.Connectors.TryGetValue(vissimsignalHead.LinkConnectorID, out connector))
                    {
                        continue;
                    }
                    key = connector.StartTick();
                    num = connector.StartDistance();
                }
                List<double> list;
                // The first head on a key creates that key's list, and later heads append to it.
                if (!dictionary.TryGetValue(key, out list))
                {
                    List<double> list2 = new List<double>();
                    List<double> list3 = list2;
                    list = list2;
                    dictionary[key] = list3;
                }
                list.Add(num);
            }
            // The distinct approach names taken from the movement keys, which FindClosestApproach
            // chooses among.
            List<string> day = node.MovementPhases.Keys.Select(DelegateCache.PhaseNameSelector ?? (DelegateCache.PhaseNameSelector = new Func<string, string>(DelegateCache.Instance.GetApproachCode))).Distinct<string>().ToList<string>();
            state.records = new List<SignalPhaseExporter.MovementRecord>();
            state.processedConnectors = new HashSet<long>();
            // Keys that are not links in the network, or whose links have fewer than two polyline
            // points, are skipped.
            foreach (KeyValuePair<long, List<double>> keyValuePair in dictionary)
            {
                SignalPhaseExporter.LinkRef linkRef = new SignalPhaseExporter.LinkRef();
                bool flag1 = !state.network.Links.TryGetValue(keyValuePair.Key, out linkRef.Link) || !SignalPhaseExporter.HasGeometry(linkRef.Link);
                if (!flag1)
                {
                    // The heading is measured at the furthest head, clamped to the link length, so
                    // a head placed past the end still gives a point on the link.
                    double num2 = SignalPhaseExporter.ClampDistance(linkRef.Link, keyValuePair.Value.Max<double>());
                    string text = SignalPhaseExporter.FindClosestApproach(SignalPhaseExporter.GetHeadingAt(linkRef.Link, num2), day);
                    // When no approach lies within 50 degrees of the heading, the link is skipped
                    // and none of its connectors are recorded.
                    bool flag2 = text == null;
                    if (!flag2)
                    {
                        // The window runs from 50 before the first head to 60 past the last. With
                        // heads at 80 and 95 that is 30 to 155, and a through connector must start
                        // at 75 (80 minus 5) or later to count.
                        SignalPhaseExporter.CollectConnectors(linkRef.Link, keyValuePair.Value.Min<double>() - 50.0, keyValuePair.Value.Max<double>() + 60.0, keyValuePair.Value.Min<double>(), text, ref state);
                        // One point per head distance, each made by linkRef.GetPointAtDistance.
                        List<Point> let = keyValuePair.Value.Select(new Func<double, Point>(linkRef.GetPointAtDistance)).ToList<Point>();
                        double num3 = SignalPhaseExporter.GetHeadingAt(linkRef.Link, num2);
                        // A second pass over every link that carries no heads looks for more
                        // connectors under the same approach name.
                        foreach (LinkGeometry link2 in state.network.Links.Values)
                        {
                            SignalPhaseExporter.PointHolder pointHolder = new SignalPhaseExporter.PointHolder();
                            // Links with heads were already handled by the outer loop, and links
                            // without geometry give no heading.
                            bool flag3 = dictionary.ContainsKey(link2.ID) || !SignalPhaseExporter.HasGeometry(link2);
                            if (!flag3)
                            {
                                pointHolder.Position = link2.GetPointAtDistance(link2.Length);
                                // A link is kept only when the smallest DistanceToPosition value over the head
                                // points is 15 or less and its heading at its end is within 30
                                // degrees of num3.
                                bool flag4 = let.Min(new Func<Point, double>(pointHolder.DistanceToPosition)) > 15.0 || SignalPhaseExporter.AngleDifference(SignalPhaseExporter.GetHeadingAt(link2, link2.Length), num3) > 30.0;
                                if (!flag4)
                                {
                                    // Only connectors starting in the last 50 units of this link,
                                    // or up to 1 past its end, are taken. The link length is the
                                    // stop distance, so a through connector starting more than 5
                                    // before the end is dropped.
                                    SignalPhaseExporter.CollectConnectors(link2, link2.Length - 50.0, link2.Length + 1.0, link2.Length, text, ref state);
                                }
                            }
                        }
                    }
                }
            }
            List<string> list4 = new List<string>();
            SegmentProfile firstUnmatched = null;
            // Movements are sorted by MovementKeySelector with StringComparer.Ordinal, so the
            // report order depends neither on culture nor on dictionary order.
            foreach (MovementGroup movementGroup in node.MovementPhases.Values.OrderBy(DelegateCache.MovementKeySelector ?? (DelegateCache.MovementKeySelector = new Func<MovementGroup, string>(DelegateCache.Instance.GetMovementKey)), StringComparer.Ordinal))
            {
                SignalPhaseExporter.MovementDescriptor descriptor = new SignalPhaseExporter.MovementDescriptor();
                // The protected and permitted phases are merged without repeats. A movement with
                // no phases, or with a name shorter than three characters, is skipped.
                List<int> list5 = movementGroup.Protected.Concat(movementGroup.Permitted).Distinct<int>().ToList<int>();
                bool flag5 = list5.Count == 0 || movementGroup.Movement.Length < 3;
                if (!flag5)
                {
                    // Only the first three characters of the name are used: two for the approach
                    // code and the third for the turn.
                    descriptor.approachCode = movementGroup.Movement.Substring(0, 2);
                    // Any third character other than R or T is treated as L.
                    descriptor.turnType = SignalPhaseExporter.ParseTurnChar(movementGroup.Movement[2]);
                    // descriptor.Matches picks this movement's records from all the collected ones.
                    List<SignalPhaseExporter.MovementRecord> list6 = state.records.Where(new Func<SignalPhaseExporter.MovementRecord, bool>(descriptor.Matches)).ToList<SignalPhaseExporter.MovementRecord>();
                    List<SignalPhaseExporter.MovementRecord> list7 = list6.Where(DelegateCache.NonEmptyFilter ?? (DelegateCache.NonEmptyFilter = new Func<SignalPhaseExporter.MovementRecord, bool>(DelegateCache.Instance.yfv))).ToList<SignalPhaseExporter.MovementRecord>();
                    // When any record passes NonEmptyFilter, one message lists the movement, its
                    // phases and the IDs of those connectors, and it points at the start of the
                    // first such connector.
                    bool flag14 = list7.Count > 0;
                    if (flag14)
                    {
                        SegmentProfile connector2 = list7[0].connector;
                        callback.Invoke(string.Format(RuntimeGuard.Lookup(1924373473), new object[]
                        {
                            movementGroup.Movement,
                            string.Join<int>(RuntimeGuard.Lookup(1924542309), list5),
                            string.Join<long>(RuntimeGuard.Lookup(1924542309), list7.Select(DelegateCache.ConnectorIdSelector ?? (DelegateCache.ConnectorIdSelector = new Func<SignalPhaseExporter.MovementRecord, long>(DelegateCache.Instance.GetConnectorId)))),
                            connector2.StartTick()
                        }), RuntimeGuard.Lookup(1924373314) + movementGroup.Movement + RuntimeGuard.Lookup(1924373665), connector2.GetPointAtDistance(0.0), connector2.ID);
                    }
                    // Each record that passes ReversedRecordFilter adds an entry naming the
                    // movement and the record's head label. firstUnmatched keeps the connector of
                    // the first such record across all movements.
                    foreach (SignalPhaseExporter.MovementRecord record in list6.Where(DelegateCache.ReversedRecordFilter ?? (DelegateCache.ReversedRecordFilter = new Func<SignalPhaseExporter.MovementRecord, bool>(DelegateCache.Instance.yfw))))
                    {
                        list4.Add(movementGroup.Movement + RuntimeGuard.Lookup(1924536494) + record.headLabel + RuntimeGuard.Lookup(1924536465));
                        firstUnmatched = firstUnmatched ?? record.connector;
                    }
                }
            }
            // All entries go out in one callback with repeats removed. firstUnmatched is set
            // whenever list4 has an entry, so it has a value here.
            bool flag15 = list4.Count > 0;
            if (flag15)
            {
                callback.Invoke(RuntimeGuard.Lookup(1924373567) + string.Join(RuntimeGuard.Lookup(1924542309), list4.Distinct<string>()) + RuntimeGuard.Lookup(1924545334), RuntimeGuard.Lookup(1924373619), firstUnmatched.GetPointAtDistance(0.0), firstUnmatched.ID);
            }
        }
    }

    /// <summary>
    /// Returns the same label when any head passes ygd, and otherwise when any head passes yge; yge
    /// is only tried when no head passes ygd. Failing both, it formats the lowest-ID stop sign that
    /// passes ygd, and it returns null when there is none.
    /// </summary>
    private static string GetHeadLabel(VISSIMNetwork network, VISSIMSignalController controller, List<VISSIMSignalHead> heads, LinkGeometry link, SegmentProfile connector)
    {
        SignalPhaseExporter.DetectorContext context = new SignalPhaseExporter.DetectorContext();
        context.connector = connector;
        context.link = link;
        context.signalController = controller;
        bool flag = heads.Any(new Func<VISSIMSignalHead, bool>(context.ygd));
        string text;
        if (flag)
        {
            text = RuntimeGuard.Lookup(1924373500);
        }
        else
        {
            bool flag2 = heads.Any(new Func<VISSIMSignalHead, bool>(context.yge));
            if (flag2)
            {
                text = RuntimeGuard.Lookup(1924373500);
            }
            else
            {
                // Ordering by StopSignIdSelector before FirstOrDefault keeps the choice the same
                // from run to run when several stop signs qualify.
                VISSIMStopSign stopSign = network.StopSigns.Values
                    .Where(new Func<VISSIMStopSign, bool>(context.ygd))
                    .OrderBy(DelegateCache.StopSignIdSelector ?? (DelegateCache.StopSignIdSelector = new Func<VISSIMStopSign, long>(DelegateCache.Instance.GetStopSignId)))
                    .FirstOrDefault<VISSIMStopSign>();
                text = ((stopSign != null) ? string.Format(RuntimeGuard.Lookup(1924373970), stopSign.ID, stopSign.SignalControllerID, stopSign.SignalGroupID) : null);
            }
        }
        return text;
    }

    /// <summary>
    /// A connector without geometry counts as T. Otherwise the end angle decides: 45 or more gives
    /// R, -45 or less gives L, and anything between gives T. For example, 60 gives R, -10 gives T
    /// and -45 gives L.
    /// </summary>
    internal static char ClassifyTurn(SegmentProfile connector)
    {
        bool flag = !SignalPhaseExporter.HasGeometry(connector);
        char result;
        if (flag)
        {
            result = 'T';
        }
        else
        {
            double num = connector.GetEndAngle();
            result = ((num >= 45.0) ? 'R' : ((num <= -45.0) ? 'L' : 'T'));
        }
        return result;
    }

    /// <summary>
    /// Only R and T map to themselves; every other character, lower case included, becomes L.
    /// </summary>
    private static char ParseTurnChar(char turnCode)
    {
        char result;
        switch (turnCode)
        {
            case 'R':
                result = 'R';
                break;
            case 'T':
                result = 'T';
                break;
            default:
                result = 'L';
                break;
        }
        return result;
    }

    /// <summary>
    /// Two points are the fewest that give a direction; a null polyline counts as having none.
    /// </summary>
    private static bool HasGeometry(LinkModel link)
    {
        return link.GetPolyline() != null && link.GetPolyline().Count >= 2;
    }

    /// <summary>
    /// Keeps the distance within 0 to the link length. For a link 100 long, -5 gives 0 and 120
    /// gives 100.
    /// </summary>
    private static double ClampDistance(LinkModel link, double distance)
    {
        return Math.Min(Math.Max(distance, 0.0), link.Length);
    }

    /// <summary>
    /// The distance is clamped first, so any value gives a point on the link. The Y axis is flipped
    /// before the angle is taken.
    /// </summary>
    private static double GetHeadingAt(LinkModel link, double distance)
    {
        Vector vector = link.GetVectorAtDistance(SignalPhaseExporter.ClampDistance(link, distance));
        vector.Normalize();
        return RoadGeometry.GetVectorAngle(RoadGeometry.FlipY(vector));
    }

    /// <summary>
    /// Returns the smallest angle between two headings, from 0 to 180. For 350 and 10: 340 % 360 =
    /// 340, plus 540 is 880, 880 % 360 = 160, minus 180 is -20, and the absolute value is 20.
    /// Adding 540 keeps the C# remainder non-negative when the difference is negative, as with
    /// -340.
    /// </summary>
    private static double AngleDifference(double first, double second)
    {
        return Math.Abs(((first - second) % 360.0 + 540.0) % 360.0 - 180.0);
    }

    /// <summary>
    /// The limit starts at 50 degrees. An approach becomes the best when its difference is no
    /// larger than the current best, so on a tie the later approach in the list wins. Unknown names
    /// are skipped, and the result is null when nothing is within 50.
    /// </summary>
    private static string FindClosestApproach(double heading, List<string> approaches)
    {
        double num = 50.0;
        string result = null;
        foreach (string text in approaches)
        {
            double? num2 = SignalPhaseExporter.GetApproachAngle(text);
            bool flag = num2 == null;
            if (!flag)
            {
                double num3 = (double)num2;
                double num4 = SignalPhaseExporter.AngleDifference(heading, num3);
                bool flag2 = num4 > num;
                if (!flag2)
                {
                    result = text;
                    num = num4;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Eight names map to multiples of 45 from 0 to 315. Any other name gives null.
    /// </summary>
    private static double? GetApproachAngle(string approach)
    {
        if (approach == RuntimeGuard.Lookup(1924536664))
        {
            return new double?(0.0);
        }
        if (approach == RuntimeGuard.Lookup(1924373811))
        {
            return new double?((double)45);
        }
        if (approach == RuntimeGuard.Lookup(1924536657))
        {
            return new double?((double)90);
        }
        if (approach == RuntimeGuard.Lookup(1924373818))
        {
            return new double?((double)135);
        }
        if (approach == RuntimeGuard.Lookup(1924536650))
        {
            return new double?((double)180);
        }
        if (approach == RuntimeGuard.Lookup(1924373805))
        {
            return new double?((double)225);
        }
        if (approach == RuntimeGuard.Lookup(1924536643))
        {
            return new double?((double)270);
        }
        if (approach == RuntimeGuard.Lookup(1924373780))
        {
            return new double?((double)315);
        }
        return null;
    }

    /// <summary>
    /// Records each connector that starts on this link inside the distance window, has not been
    /// recorded before and passes the head-ID test, except a through connector starting more than 5
    /// before stopDistance.
    /// </summary>
    private static void CollectConnectors(LinkGeometry link, double minDistance, double maxDistance, double stopDistance, string approach, ref SignalPhaseExporter.ExportState state)
    {
        foreach (long num in link.GetStartConnectorIds())
        {
            SegmentProfile item;
            // processedConnectors makes sure a connector is recorded at most once, even when
            // several links or passes reach it.
            bool flag = !state.network.Connectors.TryGetValue(num, out item) || item.StartDistance() < minDistance || item.StartDistance() > maxDistance || state.processedConnectors.Contains(num);
            if (!flag)
            {
                // A connector is skipped when its EndTick is in activeHeadIds but its own ID is
                // not.
                bool flag2 = state.activeHeadIds.Contains(item.EndTick()) && !state.activeHeadIds.Contains(item.ID);
                if (!flag2)
                {
                    char c = SignalPhaseExporter.ClassifyTurn(item);
                    // Turns are kept anywhere in the window, but a through connector must start no
                    // more than 5 before the stop distance.
                    bool flag3 = c == 'T' && item.StartDistance() < stopDistance - 5.0;
                    if (!flag3)
                    {
                        // A connector is marked only when a record is added, so one rejected by
                        // this link's window can still be recorded from another link.
                        state.processedConnectors.Add(num);
                        SignalPhaseExporter.MovementRecord record = new SignalPhaseExporter.MovementRecord
                        {
                            phaseName = approach,
                            connector = item,
                            turn = c,
                            headLabel = SignalPhaseExporter.GetHeadLabel(state.network, state.signalController, state.signalHeads, link, item)
                        };
                        state.records.Add(record);
                    }
                }
            }
        }
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// The single instance whose methods the static delegate fields below wrap. Each field is
        /// filled the first time it is needed.
        /// </summary>
        public static readonly SignalPhaseExporter.DelegateCache Instance = new SignalPhaseExporter.DelegateCache();

        public static Func<VISSIMSignalGroup, IEnumerable<VISSIMSignalHead>> GroupHeadsSelector;

        public static Func<VISSIMSignalHead, long> HeadLinkIdSelector;

        public static Func<string, string> PhaseNameSelector;

        public static Func<MovementGroup, string> MovementKeySelector;

        public static Func<SignalPhaseExporter.MovementRecord, bool> NonEmptyFilter;

        public static Func<SignalPhaseExporter.MovementRecord, long> ConnectorIdSelector;

        public static Func<SignalPhaseExporter.MovementRecord, bool> ReversedRecordFilter;

        public static Func<VISSIMStopSign, long> StopSignIdSelector;

        /// <summary>
        /// The heads of one signal group, flattened into the controller's head list.
        /// </summary>
        internal IEnumerable<VISSIMSignalHead> GetGroupHeads(VISSIMSignalGroup group)
        {
            return group.SignalHeads;
        }

        /// <summary>
        /// The link or connector a head sits on; CollectConnectors tests connector IDs and their
        /// EndTick links against these.
        /// </summary>
        internal long GetHeadLinkId(VISSIMSignalHead head)
        {
            return head.LinkConnectorID;
        }

        /// <summary>
        /// The approach code of a movement key: its first two characters, as the movement loop
        /// takes them for MovementDescriptor.approachCode.
        /// </summary>
        internal string GetApproachCode(string movementKey)
        {
            return movementKey.Substring(0, 2);
        }

        internal string GetMovementKey(MovementGroup movementGroup)
        {
            return movementGroup.Movement;
        }

        internal long GetConnectorId(SignalPhaseExporter.MovementRecord record)
        {
            return record.connector.ID;
        }

        internal long GetStopSignId(VISSIMStopSign stopSign)
        {
            return stopSign.ID;
        }
    }

    /// <summary>
    /// Receives the text, the title, a point in the network and an element ID for each report.
    /// </summary>
    internal delegate void ReportCallback(string message, string title, Point location, long id);

    private struct ExportState
    {
        public VISSIMNetwork network;

        /// <summary>
        /// Connector IDs that already have a record.
        /// </summary>
        public HashSet<long> processedConnectors;

        /// <summary>
        /// Values taken from the heads by HeadLinkIdSelector.
        /// </summary>
        public HashSet<long> activeHeadIds;

        public VISSIMSignalController signalController;

        public List<VISSIMSignalHead> signalHeads;

        /// <summary>
        /// Filled by CollectConnectors and filtered per movement in ExportMovementPhases.
        /// </summary>
        public List<SignalPhaseExporter.MovementRecord> records;
    }

    private sealed partial class LinkRef
    {
        /// <summary>
        /// Filled through TryGetValue's out parameter in ExportMovementPhases before GetPointAtDistance is used.
        /// </summary>
        public LinkGeometry Link;

        /// <summary>
        /// The point of the link at a head's distance.
        /// </summary>
        internal Point GetPointAtDistance(double distance)
        {
            return Link.GetPointAtDistance(distance);
        }
    }

    private sealed partial class PointHolder
    {
        /// <summary>
        /// Set to the end point of the candidate link before DistanceToPosition is applied in the 15 test.
        /// </summary>
        public Point Position;

        /// <summary>
        /// The distance from a head point to the candidate link's end point.
        /// </summary>
        internal double DistanceToPosition(Point point)
        {
            return (point - Position).Length;
        }
    }

    private sealed class MovementRecord
    {
        /// <summary>
        /// The approach name chosen by FindClosestApproach for the link.
        /// </summary>
        public string phaseName;

        public SegmentProfile connector;

        /// <summary>
        /// R, L or T, as given by ClassifyTurn.
        /// </summary>
        public char turn;

        /// <summary>
        /// The result of GetHeadLabel; null when no head or stop sign qualified.
        /// </summary>
        public string headLabel;
    }

    private sealed partial class MovementDescriptor
    {
        /// <summary>
        /// The first two characters of the movement name.
        /// </summary>
        public string approachCode;

        /// <summary>
        /// The turn from ParseTurnChar: R, T or L.
        /// </summary>
        public char turnType;

        /// <summary>
        /// A record belongs to this movement when it was collected under the movement's approach
        /// and its connector turns the movement's way.
        /// </summary>
        internal bool Matches(SignalPhaseExporter.MovementRecord record)
        {
            return record.phaseName == approachCode && record.turn == turnType;
        }
    }

    private sealed partial class DetectorContext
    {
        public SegmentProfile connector;

        public LinkGeometry link;

        public VISSIMSignalController signalController;
    }
}
