using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using VHelper.Properties;


namespace VHelper
{
    // Moved aside unchanged from VISSIMNetwork.LinkEvalThroughput.cs: the corridor editor's diagnostics (CorridorEditor.MainWindow2, ConnectorConflictChecker,
    // PhaseBuilder, BuildSpeedDiagnostics and CorridorResult's lists stand nowhere in the build) and the connector builder (lane members the
    // built link and connector types lack).
    public partial class VISSIMNetwork
    {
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
            return link.GetPointAt(vehiclePosition) + driveLeft * leftOffset;
        }
    }
}
