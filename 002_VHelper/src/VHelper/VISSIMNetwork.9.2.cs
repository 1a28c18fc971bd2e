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
        #endregion
    }
}
