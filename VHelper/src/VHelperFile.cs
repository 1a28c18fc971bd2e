/*
 * The project file kept beside a network (network.inpx.vhelper): the user's settings and results
 * for that network. It is the newest form of VISSIMFile, whose settings it inherits; several of
 * them are named otherwise here (the working period is StartTime/EndTime, the heatmap sizes are the
 * SC* and Layout* values) and are forwarded. What it adds: the analysis periods and the start-time
 * lists read from the evaluation files, corridors and their ODME results, generated zone
 * assignments, crossing overrides, count stations, the queue model and the check settings. Paths
 * are kept relative to the project file; ResolveProjectPath and ToProjectRelativePath convert them.
 * A file written by a newer format version loads read-only and is not saved over.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using VHelper.Calibration;

namespace VHelper
{
    public sealed class VHelperFile : VISSIMFile, INotifyPropertyChanged
    {
        /// <summary>The format this program writes; a file of a higher version loads read-only.</summary>
        internal const int CurrentFileFormatVersion = 1;

        private bool automaticallyDownloadCrossingOsm = true;
        private bool calcVolumeBySegment;
        private string conflictCrossingOsmFile = string.Empty;
        private int freewayAnalysisStartTime;
        private int freewayAnalysisEndTime = 3600;
        private int freewayAnalysisInterval = 900;
        private int selectedFreewayCorridorId;
        private bool isUKLeftHand;
        private string nodeDiagramLayoutGrid = string.Empty;
        private bool useCustomNodeDiagramLayout;
        private int odArcMinimumFlow;
        private int odmeCountDifferenceThresholdPercent;
        private global::Snapshot streetLightODData;

        public event PropertyChangedEventHandler PropertyChanged;

        public int VHelperFileFormatVersion { get; set; } = CurrentFileFormatVersion;

        [XmlIgnore]
        public bool HasUnsavedVISSIMChanges { get; set; }

        /// <summary>Set when the project file beside the network exists but could not be read.</summary>
        [XmlIgnore]
        public string UnreadableVHelperFilePath { get; set; }

        [XmlIgnore]
        public bool IsReadOnlyBecauseVHelperFileFormatIsNewer => VHelperFileFormatVersion > CurrentFileFormatVersion;

        [XmlIgnore]
        public bool CanSaveWithThisVHelperVersion => !IsReadOnlyBecauseVHelperFileFormatIsNewer;

        // The working period: start of the input and of the vehicle record, and end of the input.
        [XmlIgnore]
        public int WorkingPeriodStartTime { get => StartTime; set => SetForwarded(StartTime, value, v => StartTime = v); }

        [XmlIgnore]
        public int InputEndTime { get => EndTime; set => SetForwarded(EndTime, value, v => EndTime = v); }

        // The start times found in the evaluation files.
        public List<int> LinkEvalStartTimes { get; set; } = new List<int>();
        public List<int> DataCollectionStartTimes { get; set; } = new List<int>();
        public List<int> NodeEvalStartTimes { get; set; } = new List<int>();
        public List<int> QueueCounterStartTimes { get; set; } = new List<int>();
        public List<int> TravelTimeStartTimes { get; set; } = new List<int>();
        public List<int> RoutingStartTimes { get; set; } = new List<int>();
        public List<int> PartialRoutingStartTimes { get; set; } = new List<int>();
        public List<int> ParkingRoutingStartTimes { get; set; } = new List<int>();

        public bool CalcVolumeBySegment { get => calcVolumeBySegment; set => SetField(ref calcVolumeBySegment, value); }
        public bool ConsiderPartialRoute { get; set; }
        public bool CalculateParkingDemand { get; set; }
        public bool DiscardUndecidedVolumes { get; set; }
        public bool IsUKLeftHand { get => isUKLeftHand; set => SetField(ref isUKLeftHand, value); }
        public string SynchroFile { get; set; } = string.Empty;
        public int BehaviorChangeBaseline { get; set; }
        public RoutingGenerationSettings RoutingGenerationSettings { get; set; } = new RoutingGenerationSettings();
        public List<OsmDownloadPolygon> OsmDownloadPolygons { get; set; } = new List<OsmDownloadPolygon>();
        public List<AutoGenerateExcelImportSettings> AutoGenerateExcelSources { get; set; } = new List<AutoGenerateExcelImportSettings>();
        public List<CountImportSettings> CountImportSources { get; set; } = new List<CountImportSettings>();

        // The result files last imported on the evaluation page, one per section, kept relative to the project file.
        public string LinkEvaluationFile { get; set; } = string.Empty;
        public string LaneSampleFile { get; set; } = string.Empty;
        public string VolumeFile { get; set; } = string.Empty;
        public string RunSummaryFile { get; set; } = string.Empty;
        public string QueueDetailFile { get; set; } = string.Empty;

        // Crossing overrides and the OSM data they were checked against.
        public string ConflictCrossingOsmFile { get => conflictCrossingOsmFile; set => SetField(ref conflictCrossingOsmFile, value); }
        public bool AutomaticallyDownloadCrossingOsm { get => automaticallyDownloadCrossingOsm; set => SetField(ref automaticallyDownloadCrossingOsm, value); }
        public List<ConflictCrossingOverride> GradeSeparatedCrossings { get; set; } = new List<ConflictCrossingOverride>();

        // Counts and calibration.
        public List<CountStation> CountStations { get; set; } = new List<CountStation>();
        public CountStationImportSettings CountStationImport { get; set; }
        public global::Snapshot StreetLightODData { get => streetLightODData; set => SetField(ref streetLightODData, value); }
        public CalibrationReportSettings CalibrationReport { get; set; }

        // Freeway corridors, their analysis period and their ODME results.
        public List<FreewayCorridorDefinition> FreewayCorridors { get; set; } = new List<FreewayCorridorDefinition>();
        public int SelectedFreewayCorridorId { get => selectedFreewayCorridorId; set => SetField(ref selectedFreewayCorridorId, value); }
        public int FreewayAnalysisStartTime { get => freewayAnalysisStartTime; set => SetField(ref freewayAnalysisStartTime, value); }
        public int FreewayAnalysisEndTime { get => freewayAnalysisEndTime; set => SetField(ref freewayAnalysisEndTime, value); }
        public int FreewayAnalysisInterval { get => freewayAnalysisInterval; set => SetField(ref freewayAnalysisInterval, value); }
        public int FreewayPathStartRampExclusionDistance { get; set; } = 4;
        public int FreewayPathEndRampExclusionDistance { get; set; } = 4;
        public int ODArcMinimumFlow { get => odArcMinimumFlow; set => SetField(ref odArcMinimumFlow, value); }
        public int ODMECountDifferenceThresholdPercent { get => odmeCountDifferenceThresholdPercent; set => SetField(ref odmeCountDifferenceThresholdPercent, value); }
        public List<CorridorODMEResultRecord> CorridorODMEResults { get; set; } = new List<CorridorODMEResultRecord>();
        public List<GeneratedZoneAssignment> GeneratedZoneAssignments { get; set; } = new List<GeneratedZoneAssignment>();

        // Diagram layout.
        [XmlIgnore]
        public int FreewayDiagramLengthPixels { get => LayoutWidth; set => SetForwarded(LayoutWidth, value, v => LayoutWidth = v); }
        public int StickDiagramRampNodeRadius { get; set; } = 6;
        public int StickDiagramRampLengthPercent { get; set; } = 30;
        public int StickDiagramPathSpacing { get; set; } = 40;
        public int SchematicSegmentTargetLength { get; set; } = 200;
        public int FlowDiagramInterchangeDistance { get; set; } = 100;
        public bool FlowDiagramEvenStationSpacing { get; set; }
        public string NodeDiagramLayoutGrid { get => nodeDiagramLayoutGrid; set => SetField(ref nodeDiagramLayoutGrid, value); }
        public bool UseCustomNodeDiagramLayout { get => useCustomNodeDiagramLayout; set => SetField(ref useCustomNodeDiagramLayout, value); }
        [XmlIgnore]
        public string SelectedNodeIdsToDraw { get => SelectedNodestoDraw; set => SetForwarded(SelectedNodestoDraw, value, v => SelectedNodestoDraw = v); }
        [XmlIgnore]
        public bool HideZeroValueNodeTurns { get => NodeIgnore0; set => SetForwarded(NodeIgnore0, value, v => NodeIgnore0 = v); }
        [XmlIgnore]
        public bool HidePedestrianLinkTurns { get => NodeIgnorePedLink; set => SetForwarded(NodeIgnorePedLink, value, v => NodeIgnorePedLink = v); }
        [XmlIgnore]
        public string VolumeVehicleTypes { get => VolumeVehicleType; set => SetForwarded(VolumeVehicleType, value, v => VolumeVehicleType = v); }

        // Speed heatmap.
        [XmlIgnore]
        public int SpeedHeatmapCellWidth { get => LayoutCellWidth; set => SetForwarded(LayoutCellWidth, value, v => LayoutCellWidth = v); }
        [XmlIgnore]
        public int SpeedHeatmapExitSignFontSize { get => SCExitSignFontSize; set => SetForwarded(SCExitSignFontSize, value, v => SCExitSignFontSize = v); }
        [XmlIgnore]
        public int SpeedHeatmapValueFontSize { get => SCSpeedFontSize; set => SetForwarded(SCSpeedFontSize, value, v => SCSpeedFontSize = v); }
        [XmlIgnore]
        public int SpeedHeatmapTimeLabelFontSize { get => SCLabelTimeFontSize; set => SetForwarded(SCLabelTimeFontSize, value, v => SCLabelTimeFontSize = v); }
        [XmlIgnore]
        public int SpeedHeatmapRampLabelFontSize { get => SCLabelRampFontSize; set => SetForwarded(SCLabelRampFontSize, value, v => SCLabelRampFontSize = v); }
        [XmlIgnore]
        public int SpeedHeatmapLegendSwatchWidth { get => SCColorRectWidth; set => SetForwarded(SCColorRectWidth, value, v => SCColorRectWidth = v); }
        [XmlIgnore]
        public int SpeedHeatmapLegendSwatchHeight { get => SCColorRectHeight; set => SetForwarded(SCColorRectHeight, value, v => SCColorRectHeight = v); }
        [XmlIgnore]
        public int SpeedHeatmapLegendFontSize { get => SCColorLegendFontSize; set => SetForwarded(SCColorLegendFontSize, value, v => SCColorLegendFontSize = v); }
        /// <summary>Comma-separated start times of the periods the heatmap leaves out.</summary>
        public string SpeedHeatmapExcludedTimePeriods { get; set; } = string.Empty;

        // Ids and spacing for generated travel-time and data-collection measurements.
        public long BuildTTStartID { get; set; } = 1;
        public long BuildDCPStartID { get; set; } = 1;
        public double BuildDCPDistInterval { get; set; } = 500;
        public double BuildDCPStartDistance { get; set; } = 1;

        // Network coding checks.
        public int CheckRSALinkLength { get; set; } = 50;
        public int CheckRSAAngle { get; set; } = 45;
        public int SpeedConCriticalDistance { get; set; } = 100;

        // Queue model calibration (QueueModel.FromHelperFile), defaults as in QueueModel.
        public double QueueJamDensity { get; set; } = 200.0;
        public double QueueTimeGapSeconds { get; set; } = 1.5;
        public double QueueFreeFlowDensity { get; set; } = 30.0;
        public double QueueSlowSpeedMph { get; set; } = 45.0;
        public int QueueMinimumMinutes { get; set; } = 15;
        public double QueueDeepSpeedMph { get; set; } = 20.0;
        public double BottleneckDefaultDischargePerLane { get; set; } = 1900.0;
        public double CongestionDefaultCapacityPerLane { get; set; } = 2100.0;
        public double CongestionQueueSpeedMph { get; set; } = 15.0;
        public double QueueJamDensityRange { get; set; } = 20.0;
        public double QueueTimeGapRange { get; set; } = 0.3;
        public double QueueFreeFlowRange { get; set; } = 5.0;
        public double CountDayDisturbedPercent { get; set; } = 12.0;
        public double CountDaysApartPercent { get; set; } = 5.0;
        public bool QueueTailCorrection { get; set; }
        public bool BottleneckRatesAsCheck { get; set; }

        /// <summary>
        /// Called after a file is read and before one is written: lists that a file left out are
        /// created empty, and a file of an unknown newer format is marked read-only.
        /// </summary>
        public void ValidateAndInitializeAfterLoad()
        {
            LinkEvalStartTimes ??= new List<int>();
            DataCollectionStartTimes ??= new List<int>();
            NodeEvalStartTimes ??= new List<int>();
            QueueCounterStartTimes ??= new List<int>();
            TravelTimeStartTimes ??= new List<int>();
            RoutingStartTimes ??= new List<int>();
            PartialRoutingStartTimes ??= new List<int>();
            ParkingRoutingStartTimes ??= new List<int>();
            RoutingGenerationSettings ??= new RoutingGenerationSettings();
            OsmDownloadPolygons ??= new List<OsmDownloadPolygon>();
            AutoGenerateExcelSources ??= new List<AutoGenerateExcelImportSettings>();
            GradeSeparatedCrossings ??= new List<ConflictCrossingOverride>();
            CountStations ??= new List<CountStation>();
            FreewayCorridors ??= new List<FreewayCorridorDefinition>();
            CorridorODMEResults ??= new List<CorridorODMEResultRecord>();
            GeneratedZoneAssignments ??= new List<GeneratedZoneAssignment>();
            ProjectColors ??= new SerializableDictionary<long, System.Windows.Media.Color>();
            ProjectLinksHiddenLabel ??= new List<long>();
            ProjectLinksShownLabel ??= new List<long>();
            BehaviorCap ??= new SerializableDictionary<int, int>();
        }

        public FreewayCorridorDefinition GetSelectedFreewayCorridor()
        {
            return FreewayCorridors?.FirstOrDefault(c => c != null && c.Id == SelectedFreewayCorridorId);
        }

        public string GetSelectedCorridorOrientation()
        {
            return GetSelectedFreewayCorridor()?.DisplayOrientation ?? string.Empty;
        }

        /// <summary>The link sequence of the selected corridor's general-purpose path, or empty.</summary>
        public string GetSelectedGeneralPurposePathSequence()
        {
            return GetSelectedFreewayCorridor()?.Paths?.FirstOrDefault(p => p.PathType == FreewayPathType.GeneralPurpose)?.LinkConnectorSequence ?? string.Empty;
        }

        /// <summary>
        /// The stored result for a corridor, demand class and period; with a zone-set fingerprint
        /// only a result computed for that zone set counts.
        /// </summary>
        public CorridorODMEResultRecord GetCorridorODMEResult(int corridorId, CorridorDemandClass demandClass, int startTime, int endTime, string zoneSetFingerprint = null)
        {
            return CorridorODMEResults?.LastOrDefault(r => r != null && r.CorridorId == corridorId && r.DemandClass == demandClass && r.StartTime == startTime && r.EndTime == endTime
                && (zoneSetFingerprint == null || string.Equals(r.ZoneSetFingerprint ?? string.Empty, zoneSetFingerprint, StringComparison.Ordinal)));
        }

        /// <summary>Replaces the result for the same corridor, demand class and period, or adds it.</summary>
        public void UpsertCorridorODMEResult(CorridorODMEResultRecord record)
        {
            CorridorODMEResults ??= new List<CorridorODMEResultRecord>();
            CorridorODMEResults.RemoveAll(r => r != null && r.CorridorId == record.CorridorId && r.DemandClass == record.DemandClass && r.StartTime == record.StartTime && r.EndTime == record.EndTime);
            CorridorODMEResults.Add(record);
            OnPropertyChanged(nameof(CorridorODMEResults));
        }

        /// <summary>Removes every result of a corridor and returns how many there were.</summary>
        public int RemoveCorridorODMEResults(int corridorId)
        {
            int removed = CorridorODMEResults?.RemoveAll(r => r != null && r.CorridorId == corridorId) ?? 0;
            if (removed > 0)
            {
                OnPropertyChanged(nameof(CorridorODMEResults));
            }
            return removed;
        }

        public void ResetAllGeneratedZonesAndODMEData()
        {
            GeneratedZoneAssignments = new List<GeneratedZoneAssignment>();
            CorridorODMEResults = new List<CorridorODMEResultRecord>();
            OnPropertyChanged(nameof(GeneratedZoneAssignments));
            OnPropertyChanged(nameof(CorridorODMEResults));
        }

        /// <summary>
        /// A copy of this file whose zone assignments are copies too, so they can be resolved
        /// without changing this file.
        /// </summary>
        public VHelperFile CopyOfGeneratedZoneAssignments()
        {
            VHelperFile copy = CopyForEditing();
            copy.GeneratedZoneAssignments = (GeneratedZoneAssignments ?? new List<GeneratedZoneAssignment>()).Select(a => new GeneratedZoneAssignment
            {
                StableKey = a.StableKey,
                ZoneId = a.ZoneId,
                StreetLightZoneId = a.StreetLightZoneId,
                LastKnownDescription = a.LastKnownDescription,
                IsRetired = a.IsRetired,
            }).ToList();
            return copy;
        }

        /// <summary>
        /// Retires every assignment before a corridor's zones are resolved again; the ones resolved
        /// come back into use.
        /// </summary>
        public void MarkGeneratedZoneAssignmentsInactive(int corridorId)
        {
            foreach (GeneratedZoneAssignment assignment in GeneratedZoneAssignments ?? new List<GeneratedZoneAssignment>())
            {
                assignment.IsRetired = true;
            }
        }

        /// <summary>
        /// The assignment kept for a generated zone (by its name); a zone seen for the first time
        /// gets the next free zone id. A StreetLight zone id already stored wins over the given one.
        /// </summary>
        public GeneratedZoneAssignment ResolveGeneratedZoneAssignment(string stableKey, string streetLightZoneId, string description)
        {
            GeneratedZoneAssignments ??= new List<GeneratedZoneAssignment>();
            GeneratedZoneAssignment assignment = GeneratedZoneAssignments.FirstOrDefault(a => string.Equals(a.StableKey, stableKey, StringComparison.Ordinal));
            if (assignment == null)
            {
                assignment = new GeneratedZoneAssignment
                {
                    StableKey = stableKey,
                    ZoneId = GeneratedZoneAssignments.Select(a => a.ZoneId).DefaultIfEmpty(0).Max() + 1,
                    StreetLightZoneId = streetLightZoneId,
                };
                GeneratedZoneAssignments.Add(assignment);
            }
            else if (string.IsNullOrWhiteSpace(assignment.StreetLightZoneId))
            {
                assignment.StreetLightZoneId = streetLightZoneId;
            }
            assignment.LastKnownDescription = description;
            assignment.IsRetired = false;
            return assignment;
        }

        /// <summary>A copy for an editing dialog; its lists are shared until ApplyEditedValues.</summary>
        public VHelperFile CopyForEditing()
        {
            VHelperFile copy = (VHelperFile)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        /// <summary>Takes over each setting that the dialog changed, comparing edited with original.</summary>
        public void ApplyEditedValues(VHelperFile original, VHelperFile edited)
        {
            foreach (PropertyInfo property in typeof(VHelperFile).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object editedValue = property.GetValue(edited);
                if (!Equals(property.GetValue(original), editedValue))
                {
                    property.SetValue(this, editedValue);
                }
            }
        }

        /// <summary>
        /// Makes the project's relative paths point at the same files after the project moved from
        /// oldProjectPath to newProjectPath.
        /// </summary>
        public void RebaseProjectPaths(string oldProjectPath, string newProjectPath)
        {
            VehicleRecordFile = Rebase(VehicleRecordFile);
            SignalChangeFile = Rebase(SignalChangeFile);
            SynchroFile = Rebase(SynchroFile);
            LinkEvaluationFile = Rebase(LinkEvaluationFile);
            LaneSampleFile = Rebase(LaneSampleFile);
            VolumeFile = Rebase(VolumeFile);
            RunSummaryFile = Rebase(RunSummaryFile);
            QueueDetailFile = Rebase(QueueDetailFile);

            string Rebase(string path) => string.IsNullOrWhiteSpace(path) ? path : ToProjectRelativePath(newProjectPath, ResolveProjectPath(oldProjectPath, path));
        }

        /// <summary>
        /// A path stored in the project, made absolute against the project's folder (projectPath
        /// is the project file or its folder). Rooted paths come back unchanged.
        /// </summary>
        public static string ResolveProjectPath(string projectPath, string path)
        {
            if (string.IsNullOrWhiteSpace(path) || Path.IsPathRooted(path) || string.IsNullOrWhiteSpace(projectPath))
            {
                return path;
            }
            return Path.GetFullPath(Path.Combine(ProjectFolder(projectPath), path));
        }

        /// <summary>
        /// A path as the project stores it: relative to the project's folder when the file lies on
        /// the same drive, otherwise unchanged.
        /// </summary>
        public static string ToProjectRelativePath(string projectPath, string path)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(projectPath) || !Path.IsPathRooted(path))
            {
                return path;
            }
            string folder = Path.GetFullPath(ProjectFolder(projectPath));
            if (!string.Equals(Path.GetPathRoot(folder), Path.GetPathRoot(Path.GetFullPath(path)), StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }
            return Path.GetRelativePath(folder, path);
        }

        private static string ProjectFolder(string projectPath)
        {
            return Directory.Exists(projectPath) ? projectPath : Path.GetDirectoryName(Path.GetFullPath(projectPath));
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void SetForwarded<T>(T current, T value, Action<T> store, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(current, value))
            {
                return;
            }
            store(value);
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
