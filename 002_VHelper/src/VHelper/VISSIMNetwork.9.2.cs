using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using VHelper.Properties;


namespace VHelper
{
    public partial class VISSIMNetwork
    {
        #region verified_coding_checks
        public void CheckCoding_SignalHeads(VISSIMDiagnosticIssues issues = null) {
            Dictionary<long, bool> linkHasSignalProblem = new Dictionary<long, bool>();
            foreach (VISSIMSignalController signalController in SignalControllers.Values) {
                foreach (VISSIMSignalGroup sg in signalController.SignalGroups.Values) {
                    foreach (VISSIMSignalHead sh in sg.SignalHeads) {
                        if (IsLink(sh.LinkConnectorID)) {
                            Link3 link = Links[sh.LinkConnectorID];
                            var connectors = Get_OutConnectors_onLink_BetweenDistance(link, sh.Distance - 6, sh.Distance);
                            foreach (RoadSegment connector in connectors) {
                                if (connector != null && connector.FromLanes().Contains(sh.LaneID)) {
                                    double degrees = connector.GetTurnAngle();
                                    if (degrees >= 45 && connector.FromLanes().Contains(1)) {
                                        continue;
                                    }
                                    double distance = sh.Distance - connector.GetPosition();
                                    DiagnosticReporter.AddVISSIMDiagnosticIssue(this, string.Format("Signal head {0}", sh.ID), string.Format("Lane {0}-{1} is indirectly related to a lane end {2:0.00} m upstream of connector {3}", link.ID, sh.LaneID, distance, connector.ID) + System.Environment.NewLine + String.Format("The signal head at {0:0.00} m lies behind the connector start at {1:0.00} m.", sh.Distance, connector.GetPosition()), "A signal head will apply at the end of the first lane, if it starts BEFORE the end of that lane.", link.GetPointAt(sh.Distance), null, null, null, null, null, false, issues, IssueSeverity.Base);
                                }
                            }
                            if (!linkHasSignalProblem.ContainsKey(link.ID)) {
                                Dictionary<int, bool> activatedLanes = new Dictionary<int, bool>();
                                List<VISSIMSignalHead> headsBefore = GetSignalHeads(link.ID, sh.Distance - 10, sh.Distance + 10);
                                foreach (VISSIMSignalHead shBefore in headsBefore) {
                                    activatedLanes[shBefore.LaneID] = true;
                                }
                                List<RoadSegment> connectorsBefore = Get_OutConnectors_onLink_BetweenDistance(link, sh.Distance - 10, sh.Distance + 10);
                                bool hasItsControlOnConnectors = false;
                                foreach (RoadSegment connector in connectorsBefore) {
                                    if (GetSignalHeads(connector.ID, 0, connector.Length + 100).Count > 0) {
                                        hasItsControlOnConnectors = true;
                                        break;
                                    }
                                }
                                for (int i = 1; i <= link.NumofLanes; i++) {
                                    List<int> lanesWithSHOnConnectors = connectorsBefore.SelectMany(connector => connector.FromLanes()).ToList();
                                    if (!activatedLanes.ContainsKey(i) && (lanesWithSHOnConnectors.Count == 0 || lanesWithSHOnConnectors.Contains(i)) && !hasItsControlOnConnectors) {
                                        bool canShareRight = false;
                                        if (i == 1) {
                                            List<RoadSegment> rightConnectors = Get_OutConnectors_onLinkLane_BetweenDistance(link, sh.Distance - 6, sh.Distance + 6, 1);
                                            if (rightConnectors.Count > 0) {
                                                canShareRight = true;
                                            }
                                        }
                                        if (!canShareRight) {
                                            DiagnosticReporter.AddVISSIMDiagnosticIssue(
                                                this,
                                                "Missing signal head",
                                                $"Lane {link.ID}-{i} does not have any signal head.",
                                                " ",
                                                link.GetPointAt(sh.Distance),
                                                issues: issues);
                                            linkHasSignalProblem[link.ID] = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        public void CheckCoding_ConflictAreas() {

            var mainWindow = System.Windows.Application.Current?.MainWindow as CorridorEditor.MainWindow2;
            string projectDirectory = string.IsNullOrEmpty(mainWindow?.CurrentFilePath) ? null : System.IO.Path.GetDirectoryName(mainWindow.CurrentFilePath);
            new ConnectorConflictChecker(
                this,
                projectDirectory,
                null,
                mainWindow?.VHelperFile?.IsUKLeftHand == true, // Assume false if not set.
                mainWindow?.VHelperFile,
                null,
                null,
                true,
                null
                ).CheckConflictAreaStatus();
        }
        internal CorridorResult BuildDiagnostics(string projectDirectory, VHelperFile vHelperFile, Action<string> progress)
        {
            using (PhaseBuilder.Begin(progress))
            {
                var result = new CorridorResult();
                progress?.Invoke(StringTable.Lookup(114518524));
                CheckCoding_QueueDefinitions(result.Issues);
                progress?.Invoke(StringTable.Lookup(114518325));
                CheckCoding_SignalHeads(result.Issues);
                progress?.Invoke(StringTable.Lookup(114518370));
                CheckCoding_ConnectorLCDistance(result.Issues);
                progress?.Invoke(StringTable.Lookup(114518355));
                CheckCoding_Routings(result.Issues);
                progress?.Invoke(StringTable.Lookup(114518716));
                CheckCoding_Detectors(projectDirectory, result.Issues);
                progress?.Invoke(StringTable.Lookup(114518741));
                CheckCoding_MissingConnectors(result.Issues);
                progress?.Invoke(StringTable.Lookup(114368966));
                int atMs = vHelperFile?.WorkingPeriodStartTime ?? 0, untilMs = atMs + 3600; // check the first hour only
                foreach (ConflictIssue issue in BuildSpeedDiagnostics(atMs, untilMs))
                {
                    result.Issues.Add(issue);
                }
                progress?.Invoke(StringTable.Lookup(114518550));
                var inspector = new ConnectorConflictChecker(this, projectDirectory, null, vHelperFile?.IsUKLeftHand ?? false, vHelperFile, result.Conflicts, result.DesiredConflicts, false, result.Issues);
                inspector.CheckConflictAreaStatus();
                result.MaxPCEProbabilityFound = inspector.CreateDefaultPlan();
                return result;
            }
        }
        internal void ApplyDiagnostics(CorridorResult scanResult)
        {
            ErrorMessages.RemoveAll(message => message.GetGroup() == DiagnosticIssueGroup.QualityOfServices);
            foreach (ConflictIssue message in scanResult.Issues)
            {
                if (ErrorMessages.Any(existingMessage =>
                    existingMessage.GetGroup() == message.GetGroup() &&
                    existingMessage.GetTitle() == message.GetTitle() &&
                    existingMessage.GetMessage() == message.GetMessage() &&
                    existingMessage.GetHint() == message.GetHint() &&
                    Math.Abs(existingMessage.GetX() - message.GetX()) < 0.001 &&
                    Math.Abs(existingMessage.GetY() - message.GetY()) < 0.001))
                {
                    continue;
                }
                if (message.GetFixDetail() == IssueSeverity.Base)
                {
                    message.SetFixDetail(IssueSeverity.Warning);
                }
                ErrorMessages.Add(message);
            }
            ConflictAreas2.Clear();
            ConflictAreas2.AddRange(scanResult.Conflicts);
            tag.Clear();
            foreach (KeyValuePair<long, List<Point>> desiredConflict in scanResult.DesiredConflicts)
            {
                tag.Add(desiredConflict.Key, desiredConflict.Value);
            }
            if (scanResult.MaxPCEProbabilityFound != null)
            {
                ConnectorGraph = scanResult.MaxPCEProbabilityFound;
            }
        }
        public void CheckCoding_DetectorPorts(string projectDirectory = null, VISSIMDiagnosticIssues issues = null) {
            if (projectDirectory == null && System.Windows.Application.Current?.Dispatcher.CheckAccess() == true) {
                var mainWindow = System.Windows.Application.Current?.MainWindow as CorridorEditor.MainWindow2;
                if (!string.IsNullOrEmpty(mainWindow?.CurrentFilePath)) {
                    projectDirectory = System.IO.Path.GetDirectoryName(mainWindow.CurrentFilePath);
                }
            }
            new SignalPortValidator(this, projectDirectory, issues).Validate();
        }
        public void CheckCoding_QueueDefinitions(VISSIMDiagnosticIssues issues = null) {
            if (VISSIMEval == null) {
                return;
            }
            if (VISSIMEval.QueueMaxLengthMeters.HasValue && NumericExtensions.IsWithinTolerance(VISSIMEval.QueueMaxLengthMeters.Value, 500, 0.001, false)) {
                DiagnosticReporter.AddVISSIMDiagnosticIssue(this, "Just a warning", "Queue counters and QLearn", "the max. queue length is set to 500 m. Please make sure that this is reasonable", default(Point), issues: issues);
            }
            if (VISSIMEval.NodeDelaySegmentStartMeters.HasValue && NumericExtensions.IsWithinTolerance(VISSIMEval.NodeDelaySegmentStartMeters.Value, 100, 0.001, false)) {
                DiagnosticReporter.AddVISSIMDiagnosticIssue(this, "Just a warning", "Queue counters and QLearn need QGT2", "the node delay segment is set to 100 m. Please make sure that this is reasonable", default(Point), issues: issues);
            }
        }
        /// <param name="issues">Collection that receives the found issues.</param>
        private void CheckConnectorAngles(VISSIMDiagnosticIssues issues) {
            HashSet<long> connectorsInRoutingDecisions = new System.Collections.Generic.HashSet<long>(RSAs.Values.Select(rsa => rsa.LinkConnectorID));
            foreach (LinkConnector linkOrConnector in LinkConnectorsDict.Values) {
                bool linkIsConnector = linkOrConnector is RoadSegment;
                int numPoints = linkOrConnector.GetPoints().Count;
                int frontIndex = linkIsConnector && !IsNewXMLFormat ? 1 : 0;
                int endIndex = linkIsConnector && !IsNewXMLFormat ? numPoints - 2 : numPoints - 1;
                if (numPoints < 2 || frontIndex + 1 >= numPoints || endIndex < 1 || connectorsInRoutingDecisions.Contains(linkOrConnector.ID)) {
                    continue;
                }
                bool isRsa = !linkIsConnector && (linkOrConnector.Length > Settings.Default.CheckRSALinkLength || IsPedLink(linkOrConnector.ID));
                if (isRsa) {
                    continue;
                }
                Vector frontVector = linkOrConnector.GetPoint(frontIndex + 1) - linkOrConnector.GetPoint(frontIndex);
                Vector endVector = linkOrConnector.GetPoint(endIndex) - linkOrConnector.GetPoint(endIndex - 1);
                bool significantAngleDifference = Math.Abs(Vector.AngleBetween(frontVector, endVector)) >= Settings.Default.CheckRSAAngle;
                if (significantAngleDifference) {
                    DiagnosticReporter.AddVISSIMDiagnosticIssue(this, "Difference in angle between beginning and end points", string.Format("{0} {1}", linkIsConnector ? "Connector" : "Link", linkOrConnector.ID), string.Empty, linkOrConnector.GetCenter(), issues: issues, group: IssueSeverity.RoutingAndRSA);
                }
            }
        }
        public string Statistics {
            get {
                double totalLinkLength = Links.Values.Sum(link => link.Length);
                double totalConnectorLength = Connectors.Values.Sum(connector => connector.ActualLength);
                long numStaticRoutingDecisions = StaticRoutingDecisions.Values.Sum(decision => decision.WeightSum);
                long numPartialRoutingDecisions = PartialRoutingDecisions.Values.Sum(decision => decision.WeightSum);
                long numParkingRoutingDecisions = ParkingRoutingDecisions.Values.Sum(decision => decision.WeightSum);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("File version {0}, NVER {1}", VissimVersion, NetworkVersion));
                sb.AppendLine();
                sb.AppendLine("Simulation:");
                sb.AppendLine(string.Format("Time for one run: {0} s", VISSIMSimuSetting.SimPeriod));
                sb.AppendLine(string.Format("Number of runs: {0}", VISSIMSimuSetting.NumRuns));
                sb.AppendLine(string.Format("Random seed: {0}", VISSIMSimuSetting.RandSeed));
                sb.AppendLine(string.Format("Random seed increment: {0}", VISSIMSimuSetting.RandSeedIncr));
                sb.AppendLine(string.Format("Simulation periods per second: {0}", VISSIMSimuSetting.SimRes));
                sb.AppendLine();
                // more table of content statistics
                sb.AppendLine("Road network object in VHelper:");
                sb.AppendLine(string.Format("{0:N0} Link(s) ,Length of {1:N2}", Links.Count, UnitConverter.FormatLongDistance(totalLinkLength, LongDistanceUnit)));
                sb.AppendLine(string.Format("{0:N0} Connector(s) ,Length of {1:N2}", Connectors.Count, UnitConverter.FormatLongDistance(totalConnectorLength, LongDistanceUnit)));
                sb.AppendLine(string.Format("{0:N0} Vehicle input", GetVehicleInputCount()));
                sb.AppendLine(string.Format("{0:N0} Composition(s)", VehicleCompositions.Count));
                sb.AppendLine(string.Format("{0:N0} Dynamic Reduced Speed Area(s)", DesiredSpeedDecisions.Count));
                sb.AppendLine(string.Format("{0:N0} RSA(s)", RSAs.Count));
                sb.AppendLine();
                sb.AppendLine("Routing Decision:");
                sb.AppendLine(string.Format("{0:N0} Static, {1:N0} destination", StaticRoutingDecisions.Count, numStaticRoutingDecisions));
                sb.AppendLine(string.Format("{0:N0} Partial, {1:N0} guiding connector(s)", PartialRoutingDecisions.Count, numPartialRoutingDecisions));
                sb.AppendLine(string.Format("{0:N0} Parking, {1:N0} relation(s)", ParkingRoutingDecisions.Count, numParkingRoutingDecisions));
                sb.AppendLine();
                // effective static routing statistics
                sb.AppendLine("Effective static routings:");
                sb.AppendLine("Vehicle inputs: " + string.Join(",", VehicleInputTimeIntervals));
                sb.AppendLine("Static routings: " + string.Join(",", StaticRoutingStartTimes));
                sb.AppendLine("Partial routings: " + string.Join(",", PartialRoutingStartTimes));
                sb.AppendLine("Parking routings: " + string.Join(",", ParkingRoutingStartTimes));
                sb.AppendLine();
                // VISSIMEval statistics
                sb.Append(Eval_Statistics);
                return sb.ToString();
            }
        }
        /// <summary>
        /// All evaluation statistics
        /// </summary>
        public string Eval_Statistics {
            get {
                StringBuilder sb = new StringBuilder("Evaluation");

                sb.AppendLine();
                sb.AppendLine(string.Format("{0} Vehicle Record(s) ,{1} Travel Time Section(s)", DCPsDictionary.Count, DCMsDictionary.Count));
                sb.AppendLine(string.Format("{0} Evaluation Node(s)", Nodes.Count));
                sb.AppendLine(string.Format("{0} Travel Time Evaluation(s)", TravelTimeMeasurements.Count));
                sb.AppendLine(string.Format("{0} Queue Counter(s)", QueueCounters.Count));
                sb.AppendLine();
                sb.AppendLine("Output Res:");
                AppendEvalSection(sb, "Link", VISSIMEval.LinkEvalEnabled, VISSIMEval.LinkEvalStartTime, VISSIMEval.LinkEvalEndTime, VISSIMEval.LinkEvalInterval, VISSIMEval.LinkEvalResultsIsPerLane ? "with per lane results" : null);
                AppendEvalSection(sb, "Data Collection", VISSIMEval.DataCollectionEnabled, VISSIMEval.DataCollectionStartTime, VISSIMEval.DataCollectionEndTime, VISSIMEval.DataCollectionInterval, null);
                AppendEvalSection(sb, "Node Evaluation", VISSIMEval.NodeEvalEnabled, VISSIMEval.NodeEvalStartTime, VISSIMEval.NodeEvalEndTime, VISSIMEval.NodeEvalInterval, null);
                AppendEvalSection(sb, "Travel Time", VISSIMEval.TravelTimeEnabled, VISSIMEval.TravelTimeStartTime, VISSIMEval.TravelTimeEndTime, VISSIMEval.TravelTimeInterval, null);
                AppendEvalSection(sb, "Queue", VISSIMEval.QueueEnabled, VISSIMEval.QueueStartTime, VISSIMEval.QueueEndTime, VISSIMEval.QueueInterval, null);
                sb.AppendLine();
                sb.AppendLine("Queue counter configuration");
                sb.AppendLine("Begin speed: " + FormatSpeed(VISSIMEval.QueueBeginSpeedKmh));
                sb.AppendLine("End speed: " + FormatSpeed(VISSIMEval.QueueEndSpeedKmh));
                sb.AppendLine("Cleared distance: " + (VISSIMEval.QueueMaxClearanceMeters.HasValue ? UnitConverter.FormatShortDistance(VISSIMEval.QueueMaxClearanceMeters.Value, ShortDistanceUnit) : "--"));
                sb.AppendLine("Max. length: " + (VISSIMEval.QueueMaxLengthMeters.HasValue ? UnitConverter.FormatShortDistance(VISSIMEval.QueueMaxLengthMeters.Value, ShortDistanceUnit) : "--"));
                sb.AppendLine("Consider adjacent lanes: " + (VISSIMEval.QueueConsiderAdjacentLanes.HasValue ? (VISSIMEval.QueueConsiderAdjacentLanes.Value ? "True" : "False") : "--"));
                sb.AppendLine("Node delay segment start: " + (VISSIMEval.NodeDelaySegmentStartMeters.HasValue ? UnitConverter.FormatShortDistance(VISSIMEval.NodeDelaySegmentStartMeters.Value, ShortDistanceUnit) : "--"));
                return sb.ToString().TrimEnd('\r', '\n');
            }
        }
        private string FormatSpeed(double? speedMs) {
            return speedMs.HasValue ? UnitConverter.ConvertSpeed(speedMs.Value, SpeedUnit).ToString("0.0") + " " + UnitConverter.GetSpeedUnitName(SpeedUnit) : "--";
        }
        private static void AppendEvalSection(StringBuilder sb, string heading, bool enabled, int startTime, int endTime, int interval, string extraInfo) {
            sb.Append("  - " + heading + ": " + (enabled ? "Enabled" : "Disabled"));
            if (enabled) {
                sb.Append($" ({startTime}--{endTime}, {interval}s)");
                if (!string.IsNullOrEmpty(extraInfo)) {
                    sb.Append(", " + extraInfo);
                }
            }
            sb.AppendLine();
        }
        public string VehicleTypesNames {
            get {
                var names = string.Empty;
                foreach (var type in VehicleTypes) {
                    names = names + type.Name + ",";
                }
                return names.Substring(0, names.Length - 1);
            }
        }
        public void ClearUserDefinedVolume() {
            foreach (LinkConnector linkOrConnector in LinkConnectorsDict.Values) {
                linkOrConnector.GetUserVolumes().Clear(VehicleTypes);
            }
        }

        public double GetMaxLinkEvalThroughputVolume()
        {
            double max = 0.0;
            foreach (var kv in Links)
            {
                if (max < kv.Value.LinkEvalVolume0)
                    max = kv.Value.LinkEvalVolume0;
            }
            return max;
        }

        public bool IsOldFormat(int numPoints) {
            return !IsNewXMLFormat && numPoints > 2;
        }

        public void AddVISSIMRunError(string strErrorType, string strFile, string strLocation, double number)
        {
            Point coord = new Point();
            if (strErrorType.StartsWith("Toll calculation"))
            {
                string strLinkID = strLocation.Replace("Toll - Link ", "").Trim();
                coord = LinkConnectorsDict[Convert.ToInt64(strLinkID)].GetPointAt(0.0);
            }
            else if (strErrorType.StartsWith("Distance based routing"))
            {
                string tempLocation = strLocation.Replace("DBR Link ", "");
                string[] data = tempLocation.Split(new string[] { " Pos " }, StringSplitOptions.RemoveEmptyEntries);
                string strLinkID = data[0].Trim();
                string pos = data[1].Trim();
                coord = LinkConnectorsDict[Convert.ToInt64(strLinkID)].GetPointAt(Convert.ToDouble(pos));
            }
            else if (strErrorType.StartsWith("VehicleInput"))
            {
                string vehInputID = strLocation.Replace("Vehicle input ", "").Trim();
                VehicleInput vi = VehicleInputs[vehInputID + "_11"];
                LinkConnector linkOrConnector = LinkConnectorsDict[vi.LinkID];
                coord = linkOrConnector.GetPointAt(0.0);
            }
            else if (strErrorType.StartsWith("Vehicle should not exist"))
            {
                string tempLocation = strLocation.Replace("DBR Link ", "");
                string[] data = tempLocation.Split(new string[] { " Pos " }, StringSplitOptions.RemoveEmptyEntries);
                string strLinkID = data[0].Trim();
                string pos = data[1].Trim();
                coord = LinkConnectorsDict[Convert.ToInt64(strLinkID)].GetPointAt(Convert.ToDouble(pos));
            }

            RunErrorMessage item = new RunErrorMessage(strErrorType, strFile, strLocation, number, coord);
            var found = RunErrorMessages.Find(msg => msg.Matches(item));
            if (found != null)
            {
                found.Number += number;
            }
            else
            {
                RunErrorMessages.Add(item);
            }
        }
        #endregion

        #region VISSIM Connector

        /// <param name="fromLink"></param>
        /// <param name="toLink"></param>
        /// <param name="fromOrder"> the no. of lane of the fromLink </param>
        public void CreateVISSIMConnector(Link3 fromLink, Link3 toLink, int fromOrder) {
            var connectorLanes = Math.Min(fromLink.NumofLanes, toLink.NumofLanes);
            BuildConnector(fromLink, toLink, Math.Max(1, Math.Min(1 + fromOrder, fromLink.NumofLanes - connectorLanes + 1)), 1, connectorLanes);
        }
        internal void BuildConnector(Link3 fromLink, Link3 toLink, int fromOrder, int toOrder, int numOfConLanes)
        {
            if (numOfConLanes < 1 || fromOrder < 1 || toOrder < 1 || fromOrder + numOfConLanes - 1 > fromLink.NumofLanes || toOrder + numOfConLanes - 1 > toLink.NumofLanes)
            {
                throw new ArgumentOutOfRangeException("fromOrder/toOrder/numOfConLanes", "only when numOfConLanes > 0 and the range specified by fromOrder / toOrder / numOfConLanes is a valid subset of the ranges of the two Links.");
            }
            if (fromLink.Length <= 0.0 || toLink.Length <= 0.0)
            {
                return;
            }
            RoadSegment connector = new RoadSegment
            {
                ID = GetNextLinkConnectorID(10000L),
                LinkBehaviorTypeID = toLink.LinkBehaviorTypeID,
                DisplayTypeID = toLink.DisplayTypeID,
                Name = string.Empty,
                NumofLanes = numOfConLanes
            };
            connector.SetLinkId(fromLink.ID);
            connector.SetSourceId(toLink.ID);
            connector.SetLevel(fromLink.GetLevel());
            connector.SetLeftHandTraffic(fromLink.IsLeftHandTraffic());
            connector.SetNetwork(this);
            for (int i = 0; i < numOfConLanes; i++)
            {
                connector.FromLanes().Add(fromOrder + i);
                connector.ToLanes().Add(toOrder + i);
                connector.LaneWidths().Add(fromLink.LaneWidths()[fromOrder + i - 1]);
                connector.ToLaneWidths().Add(toLink.LaneWidths()[toOrder + i - 1]);
                connector.LaneFlags().Add(1);
            }
            var from = GetLanePoint(fromLink, fromLink.Length, fromOrder, numOfConLanes);
            var to = GetLanePoint(toLink, 0.0, toOrder, numOfConLanes);
            var largestDistance = 20.0;
            var minDistance = 0.5;
            var connectorLength = Math.Min(largestDistance, Math.Max(minDistance, (to - from).Length * 2));
            connector.SetPosition(fromLink.Length - Math.Min(connectorLength, fromLink.Length * 0.25));
            connector.SetSpeed(Math.Min(connectorLength, toLink.Length * 0.25));
            var fromPoint = GetLanePoint(fromLink, connector.GetPosition(), fromOrder, numOfConLanes);
            var toPoint = GetLanePoint(toLink, connector.GetSpeed(), toOrder, numOfConLanes);
            var fromVector = fromLink.GetDirectionAt(connector.GetPosition());
            var toVector = toLink.GetDirectionAt(connector.GetSpeed());
            fromVector.Normalize();
            toVector.Normalize();
            var distance = (toPoint - fromPoint).Length / 3;
            Point fromCtrl = fromPoint + fromVector * distance, toCtrl = toPoint - toVector * distance;
            {
                var list = new List<Point>();
                for (int i = 0; i <= 8; i++)
                {
                    var x = i / 8.0;
                    var y = 1 - x;
                    list.Add(new Point(y * y * y * fromPoint.X + 3 * y * y * x * fromCtrl.X + 3 * y * x * x * toCtrl.X + x * x * x * toPoint.X,
                    y * y * y * fromPoint.Y + 3 * y * y * x * fromCtrl.Y + 3 * y * x * x * toCtrl.Y + x * x * x * toPoint.Y));
                }
                InsertLinkConnectorCoordinates(connector, list);
            }
            Connectors.Add(connector.ID, connector);
        }
        private static Point GetLanePoint(Link3 link, double vehiclePosition, int laneFrom, int lanes) {
            var segmentWidth = link.LaneWidths().Skip(laneFrom - 1).Take(lanes).Sum();
            var leftOffset = link.GetTotalWidth() / 2 - link.LaneWidths().Take(laneFrom - 1).Sum() - segmentWidth / 2;
            var normal = link.GetDirectionAt(vehiclePosition);
            normal.Normalize();
            var driveLeft = link.IsLeftHandTraffic() ? new Vector(normal.Y, -normal.X) : new Vector(-normal.Y, normal.X);
            var point = link.GetPointAt(vehiclePosition) + driveLeft * leftOffset;
            return point;
        }
        #endregion
        #region CreateRefPoints

        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public void CreateRefPoints(double latitude, double longitude) {
            RefPointMap = LatLongToMercator(latitude, longitude);
            RefPointNet = new Point(0, 0);
            OriginalVISSIMRefPointNet = new Point(0, 0);
            RefPointsChanged = true;
        }
        #endregion
    }
}
