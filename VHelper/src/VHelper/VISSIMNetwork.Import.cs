/*
 * Imports a road network, merges the import's diagnostics into the network's issue list, runs
 * coding checks, manages the geographic reference frame and exposes the network's element
 * collections. ImportNetwork only builds and returns a AnalysisState. ApplyImportResult is a
 * separate call that copies that result's issues, findings, direct-link connectors and source
 * interface onto this instance. The coding checks and LoadSynchroNetwork write into issue lists
 * through AppUtilities.AddIssueRecord. Every reference-point property reads through Frame, which is cached in
 * LinkGeometry and replaced by CreateRefPoints, PlaceProvisionally or SetReferenceFrame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VHelper
{
  public partial class VISSIMNetwork
  {
    #region Load Network

    /// <summary>
    /// Runs the import steps strictly in the order written and collects their output in a fresh
    /// AnalysisState. It does not call ApplyImportResult, so nothing reaches ErrorMessages
    /// until the caller applies the returned result.
    /// </summary>
    internal AnalysisState ImportNetwork(string folder, VHelperFile file, Action<string> log, CheckSettingsSnapshot options, System.Threading.CancellationToken token)
    {
      var context = new ImportContext();
      context.Token = token;
      context.Log = log;
      context.Network = this;
      context.FilePath = folder;
      context.File = file;
      context.Loader = options;
      // When the caller passes no options, the options come from ProjectSettings.
      context.Loader = context.Loader ?? CheckSettingsSnapshot.FromHelperFile(ProjectSettings);
      // The log-capture scope is disposed on return or on an exception from any step, so capture
      // covers exactly the steps run here.
      using (RbcControllerMapper.BeginLogCapture(context.Log))
      {
        var steps = new ImportSteps();
        steps.Controller = context;
        steps.Context = new AnalysisState();
        steps.RunStep(ResourceStrings.Lookup(1924143090), ResourceStrings.Lookup(1924544711), steps.Step1);
        steps.RunStep(ResourceStrings.Lookup(1924143051), ResourceStrings.Lookup(1924544714), steps.Step2);
        steps.RunStep(ResourceStrings.Lookup(1924142852), ResourceStrings.Lookup(1924544714), steps.Step3);
        steps.RunStep(ResourceStrings.Lookup(1924143285), ResourceStrings.Lookup(1924544551), steps.Step4);
        steps.RunStep(ResourceStrings.Lookup(1924143258), ResourceStrings.Lookup(1924541509), steps.Step5);
        steps.RunStep(ResourceStrings.Lookup(1924143331), ResourceStrings.Lookup(1924544534), steps.Step6);
        steps.RunStep(ResourceStrings.Lookup(1924143128), ResourceStrings.Lookup(1924544518), steps.Step7);
        steps.RunStep(ResourceStrings.Lookup(1924486889), ResourceStrings.Lookup(1924544633), steps.Step8);
        steps.RunStep(ResourceStrings.Lookup(1924143193), ResourceStrings.Lookup(1924544621), steps.Step9);
        steps.RunStep(ResourceStrings.Lookup(1924143510), ResourceStrings.Lookup(1924544600), steps.Step10);
        steps.RunStep(ResourceStrings.Lookup(1924143599), ResourceStrings.Lookup(1924544951), steps.Step11);
        // The Synchro step runs only when a helper file is present and its SynchroFile is not null
        // or whitespace.
        if (!string.IsNullOrWhiteSpace(steps.Controller.File?.SynchroFile))
        {
          steps.RunStep(ResourceStrings.Lookup(1924143394), ResourceStrings.Lookup(1924544943), steps.SynchroStep);
        }
        return steps.Context;
      }
    }

    /// <summary>
    /// Resolves the signal-timing file path and loads it. Failures become a single Error issue in
    /// errMsgs rather than an exception, and synchronization is skipped. IsRunning is set true here
    /// and is not reset by this method.
    /// </summary>
    private void LoadSynchroNetwork(string folder, VHelperFile pf, AnalysisState errMsgs)
    {
      errMsgs.IsRunning = true;
      string synchroFileFullPath;
      string symfile = pf.SynchroFile;
      // A rooted path, or any path when no folder is given, is used as is. Otherwise the path is
      // combined with the folder and normalized by GetFullPath, which also resolves ".." segments.
      if (System.IO.Path.IsPathRooted(symfile) || string.IsNullOrEmpty(folder))
        synchroFileFullPath = symfile;
      else
      {
        synchroFileFullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, symfile));
      }
      string symfileShort = System.IO.Path.GetFileName(synchroFileFullPath);
      SynchroNetwork synoNet;
      try
      {
        // Checking for the file explicitly sends a missing file through the same catch, and the
        // same issue format, as a load failure.
        if (!System.IO.File.Exists(synchroFileFullPath))
        {
          throw new System.IO.FileNotFoundException(ResourceStrings.Lookup(1924143431), synchroFileFullPath);
        }
        synoNet = SynchroNetworkBuilder.LoadForProject(synchroFileFullPath);
      }
      catch (Exception ex)
      {
        AppUtilities.AddIssueRecord(this, ResourceStrings.Lookup(1924395356),
          ResourceStrings.Lookup(1924503564) + symfileShort + ResourceStrings.Lookup(1924143802) + ex.Message,
          ResourceStrings.Lookup(1924143865), default(Point), null, null, null, null, null, false,
          errMsgs.Issues, IssueSeverity.Error, null);
        return;
      }
      // Synchronization reports its own problems into errMsgs.Issues and tags them with the short
      // file name. It stands in VISSIMNetwork.SignalChecks.cs, built once SynchroSignalImporter is.
      SynchronizeSignals(synoNet, folder, pf.WorkingPeriodStartTime, errMsgs.Issues, symfileShort);
    }

    partial void SynchronizeSignals(SynchroNetwork synoNet, string folder, int workingPeriodStart, VISSIMDiagnosticIssues issues, string symfileShort);

    /// <summary>
    /// Replaces all earlier import-origin messages with this result's issues. Entries whose Item,
    /// Description and ActionOrOutcome triple matches a remaining message, or an issue already
    /// added from this result, are skipped. Findings and direct-link connectors are replaced
    /// wholesale. SourceInterface keeps its old value when the result has none.
    /// </summary>
    internal void ApplyImportResult(AnalysisState errMsgs)
    {
      ErrorMessages.RemoveAll(m => m.Origin == IssueOrigin.Import);
      var hashset = new HashSet<Tuple<string, string, string>>(ErrorMessages.Select(m => Tuple.Create(m.Item, m.Description, m.ActionOrOutcome)));
      foreach (var e in errMsgs.Issues)
      {
        if (!hashset.Add(Tuple.Create(e.Item, e.Description, e.ActionOrOutcome))) continue;
        // Imported Information issues are stored as Notice.
        if (e.GetCategory() == IssueSeverity.Information) e.SetCategory(IssueSeverity.Notice);
        e.Origin = IssueOrigin.Import;

        ErrorMessages.Add(e);
      }
      GradeSeparatedFindings.Clear();
      GradeSeparatedFindings.AddRange(errMsgs.Findings);
      PolylinesById.Clear();
      foreach (var dl in errMsgs.PointsByKey)
        PolylinesById.Add(dl.Key, dl.Value);
      if (errMsgs.Source != null)
        SourceInterface = errMsgs.Source;
    }
    #endregion

    #region For CheckCoding (showing warning)

    public void CheckCoding_DetectorPorts(string projectDirectory = null, VISSIMDiagnosticIssues issues = null)
    {
      // All validation happens in SignalControllerValidator (VISSIMNetwork.SignalChecks.cs, built once
      // that validator is); null arguments are passed on unchanged.
      ValidateDetectorPorts(projectDirectory, issues);
    }

    partial void ValidateDetectorPorts(string projectDirectory, VISSIMDiagnosticIssues issues);

    /// <summary>
    /// Does nothing without evaluation settings. Each of the two conditions independently adds one
    /// Information issue.
    /// </summary>
    public void CheckCoding_QueueDefinitions(VISSIMDiagnosticIssues issues = null)
    {
      if (this.VISSIMEval == null) return;
      if (HasQueueMaxLengthLimit())
        AppUtilities.AddIssueRecord(this, ResourceStrings.Lookup(1924143708), ResourceStrings.Lookup(1924140714), ResourceStrings.Lookup(1924144053),
          default(Point), null, null, null, null, null, false, issues, IssueSeverity.Information, null);
      if (this.HasNodeDelaySegmentStart())
        AppUtilities.AddIssueRecord(this, ResourceStrings.Lookup(1924144090), ResourceStrings.Lookup(1924140627), ResourceStrings.Lookup(1924143933),
          default(Point), null, null, null, null, null, false, issues, IssueSeverity.Information, null);
    }

    /// <summary>
    /// Warns when a link or connector turns by at least CheckRsaAngle degrees between its first and
    /// last segment. Roads that hold a reduced speed area are skipped. Links are skipped
    /// when longer than CheckRsaLinkLength or pedestrian; connectors are checked at any length.
    /// </summary>
    private void CheckSharpCurves(VISSIMDiagnosticIssues issues, CheckSettingsSnapshot options)
    {
      var decisions = new HashSet<long>(RSAs.Values.Select(r => r.LinkID));
      foreach (var road in LinkConnectorsDict.Values)
      {
        var isConnector = road is SegmentProfile;
        var pointCount = road.GetPolyline().Count;
        // In the older format a connector's first and last points are left out. For 5 points this
        // gives indices 1 and 3, so the vectors are p2-p1 and p3-p2. A new-format road uses 0 and
        // 4, giving p1-p0 and p4-p3.
        var firstIndex = !isConnector || IsNewXMLFormat ? 0 : 1;
        var lastIndex = isConnector && !IsNewXMLFormat ? pointCount - 2 : pointCount - 1;
        if (pointCount < 2 || firstIndex + 1 >= pointCount || lastIndex < 1 || decisions.Contains(road.ID))
          continue;

        if (!isConnector && (road.Length > options.CheckRsaLinkLength || IsPedLink(road.ID)))
        {
          continue;
        }
        var startVector = road.GetPointByIndex(firstIndex + 1) - road.GetPointByIndex(firstIndex);
        var endVector = road.GetPointByIndex(lastIndex) - road.GetPointByIndex(lastIndex - 1);
        // Vector.AngleBetween is signed in degrees, so the absolute value catches turns in either
        // direction.
        if (Math.Abs(Vector.AngleBetween(startVector, endVector)) >= options.CheckRsaAngle)
        {
          AppUtilities.AddIssueRecord(this, ResourceStrings.Lookup(1924143940),
            string.Format(ResourceStrings.Lookup(1924144313),
              isConnector ? ResourceStrings.Lookup(1924603628) : ResourceStrings.Lookup(1924540278),
              road.ID),
            string.Empty, road.GetMidpoint(), null, null, null, null, null, false, issues, IssueSeverity.Speed, null);
        }
      }
    }
    #endregion

    public MercatorViewport Frame
    {
      get
      {
        // Built on first read from GetAllConnectorPoints and cached in LinkGeometry until one of
        // the setters replaces it.
        return LinkGeometry ?? (LinkGeometry = MercatorViewport.CreateLazy(GetAllConnectorPoints));
      }
    }
    /// <summary>
    /// A null frame is rejected so the cached frame is never cleared back to the lazy default.
    /// </summary>
    internal void SetReferenceFrame(MercatorViewport Frame) => LinkGeometry = Frame ?? throw new ArgumentNullException(ResourceStrings.Lookup(1924144299));
    public Point RefPointMap => Frame.GetViewStart();
    public Point OriginalVISSIMRefPointNet => Frame.GetViewEnd();
    public bool IsRefPointProvisional => Frame.IsRelative();
    public FitMetrics Bounds => Frame.GetBox();
    /// <summary>
    /// Without explicit bounds, the network's own Bounds are converted.
    /// </summary>
    public MapControl.BoundingBox GetBoundingBox(FitMetrics bounds = null) => Frame.GetBoundingBox(bounds ?? Bounds);

    #region Methods for API & Plugins
    /// <summary>
    /// A Route gets bounds built from its path, any RoadElement its own extent, and any other
    /// object null.
    /// </summary>
    public FitMetrics GetBounds(object vissim_obj)
    {
      return vissim_obj switch
      {
        RouteChoice tPt => BuildRouteGeometry(tPt),
        RoadElement link => link.GetExtent(),
        _ => null,
      };
    }
    /// <summary>
    /// Collects points along the route and returns their bounds. On the start link these are the
    /// point at StartDistance, then the vertices after the segment containing it. Next come the
    /// full polylines of each component link or connector, in order. On the end link these are the
    /// vertices up to that segment, then the point at EndDistance. IDs missing from
    /// LinkConnectorsDict are skipped. For example, if the start segment index is 1, the start link
    /// adds its distance point and then vertices from index 2 onward.
    /// </summary>
    private FitMetrics BuildRouteGeometry(RouteChoice tPt)
    {
      try
      {
        var points = new List<Point>();
        if (LinkConnectorsDict.ContainsKey(tPt.StartLinkID))
        {
          var startRoad = GetRoad(tPt.StartLinkID);
          points.Add(startRoad.GetPointAtDistance(tPt.StartDistance));
          var startIndex1 = startRoad.GetSegmentIndexAt(tPt.StartDistance, false);
          for (var i = startIndex1 + 1; i < startRoad.GetPolyline().Count; i++)
          {
            points.Add(startRoad.GetPolyline()[i]);
          }
        }
        foreach (var c in tPt.ComponentLinkConnector)
        {
          if (LinkConnectorsDict.ContainsKey(c))
          {
            var connector = GetRoad(c);
            points.AddRange(connector.GetPolyline());
          }
        }
        if (LinkConnectorsDict.ContainsKey(tPt.EndLinkID))
        {
          var endRoad = GetRoad(tPt.EndLinkID);
          var endIndex2 = endRoad.GetSegmentIndexAt(tPt.EndDistance, false);
          for (var i = 0; i <= endIndex2; i++)
          {
            // The guard keeps a segment index at or past the polyline's end from indexing out of
            // range.
            if (i < endRoad.GetPolyline().Count)
              points.Add(endRoad.GetPolyline()[i]);
          }
          points.Add(endRoad.GetPointAtDistance(tPt.EndDistance));
        }
        return RoadGeometry.ComputeBounds(points);
      }
      catch (Exception ex)
      {
        // Any failure is logged as a warning with the route's IDs, and null is returned, so
        // callers get no bounds rather than an exception.
        AppUtilities.Log.Warn(ex, string.Format(ResourceStrings.Lookup(1924144284), tPt?.RouteDecisionID, tPt?.ID));
        return null;
      }
    }

    public void CreateRefPoints(double latitude, double longitude)
    {
      // Keeps the current network-side point and replaces only the map-side point with the
      // projected coordinates. The change is recorded so the reference point counts as edited.
      LinkGeometry = Frame.WithView(MercatorViewport.ProjectLatLon(latitude, longitude), Frame.GetViewEnd(), false);
      GetEditTracker().AddItem(NetworkFeature.StartPointSet);
    }
    public bool NeedsRefPoints
    {
      get
      {
        // A map point still at (0,0) is treated as unset, as is a provisional frame.
        return IsRefPointProvisional || RefPointMap == default(Point);
      }
    }

    /// <summary>
    /// Anchors network origin (0,0) at the projected latitude and longitude. The four setters
    /// receive -500, 500, -500 and 500. The frame's last constructor argument is true, where
    /// CreateRefPoints passes false. Unlike CreateRefPoints, no change is marked on the edit
    /// tracker.
    /// </summary>
    public void PlaceProvisionally(double latitude, double longitude)
    {
      var dist = 500.0;
      var bounds = new FitMetrics();
      bounds.SetBias(-dist);
      bounds.SetRootMeanSquaredError(dist);
      bounds.SetMeanAbsoluteError(-dist);
      bounds.SetCorrelation(dist);
      LinkGeometry = new MercatorViewport(MercatorViewport.ProjectLatLon(latitude, longitude), new Point(0, 0), bounds, true);
    }
    #endregion
    #region Properties

    /// <summary>
    /// Only SetProjectSettings can assign this.
    /// </summary>
    public VHelperFile ProjectSettings { get; private set; }

    private void SetProjectSettings(VHelperFile vHelperFile) => ProjectSettings = vHelperFile;
    public VehicleInputData Demand { get; private set; }
    public int? DemandVolumeStartTime => Demand?.StartTime;
    public int? DemandVolumeEndTime => Demand?.EndTime;
    public bool DemandVolumeCalculatedBySegment => Demand?.IsCumulative() ?? false;
    public bool DemandVolumeIncludesParking => Demand?.IsRelative() ?? false;
    public string DemandVolumeWarning => Demand?.Warning;
    /// <summary>
    /// Without demand data this is an empty array, never null.
    /// </summary>
    public IReadOnlyCollection<long> DemandVolumeUnderstatedLinkIDs => Demand?.GetLinkIds() ?? new long[0];

    public GlobalSettings2 ParkingDemand => Demand?.GetInputSettings();
    public bool HasValidDemandVolume => Demand != null;
    /// <summary>
    /// Scales the demand period to an hour, or gives NaN when there is no demand or the period is
    /// not positive. For example, 900 to 4500 seconds gives 3600/3600 = 1, and 0 to 900 gives 4.
    /// </summary>
    public double DemandHourlyFactor => !HasValidDemandVolume || this.DemandVolumeEndTime.Value <= this.DemandVolumeStartTime.Value ? double.NaN : (3600d / (this.DemandVolumeEndTime.Value - this.DemandVolumeStartTime.Value));
    public bool RoutingsChanged => GetEditTracker().ContainsItem(NetworkFeature.StaticRouting);
    public bool InputsChanged => GetEditTracker().ContainsItem(NetworkFeature.VehicleInputs);
    public bool CompositionsChanged => GetEditTracker().ContainsItem(NetworkFeature.VehicleCompositions);
    public double CopiedAlongLinkPositionScale { get; set; } = 1d;

    public Func<Point, Point>? CopiedPointTransform { get; set; }

    public List<string> CopiedPointsNotTransformed { get; } = [];

    public Dictionary<long, double>? CopiedAlongLinkSourceLengths { get; set; }

    public VISSIMEval? VISSIMEval { get; set; }
    public VISSIMSimulationSetting? VISSIMSimuSetting { get; set; }
    public Dictionary<int, BackgroundImage>? BackgroundImages { get; set; }


    public Dictionary<int, VehicleTypeMix>? LinkBehaviorTypes { get; set; }
    public Dictionary<int, VISSIMDrivingBehavior>? DrivingBehaviorTypes { get; set; }
    public Dictionary<long, Intersection>? Nodes { get; set; }
    public Dictionary<long, MapElement>? Sections { get; set; }
    public List<PathDCM>? DCMsAlongPath { get; set; }
    public Dictionary<long, LaneChangeDecision>? DCMsDictionary { get; set; }
    public Dictionary<long, DecisionPoint>? DCPsDictionary { get; set; }


    public Dictionary<long, LaneSpeedRecord>? DesiredSpeedDecisions { get; set; }
    public Dictionary<long, VISSIMStopSign>? StopSigns { get; set; }
    public Dictionary<long, VISSIMVehicleAttributeDecision>? VehicleAttributeDecisions { get; set; }
    public Dictionary<long, VISSIMPriorityRule>? PriorityRules { get; set; }
    public List<VISSIMSignalHead>? UngroupedSignalHeads { get; set; }
    /// <summary>
    /// Lazily chains the heads under every signal group of every controller, followed by the
    /// ungrouped heads. It is re-evaluated on each enumeration.
    /// </summary>
    public IEnumerable<VISSIMSignalHead> AllSignalHeads => SignalControllers.Values.SelectMany(c => c.SignalGroups.Values).SelectMany(g => g.SignalHeads).Concat(UngroupedSignalHeads);

    public Dictionary<long, global::LaneSegment>? RSAs { get; set; }
    public Dictionary<int, DisplayStyle>? DisplayTypes { get; set; }

    public VISSIMDiagnosticIssues? ErrorMessages { get; set; }
    /// <summary>
    /// Read from the current run results on every access; nothing is cached here.
    /// </summary>
    public BodCollection RunErrorMessages => Results.GetDiagnostics().GetEntries();
    public List<FreewaySegment>? FreewaySegments { get; set; } = null;
    public Dictionary<long, TravelTimeMeasurement>? TravelTimeMeasurements { get; set; }
    public HashSet<long> DelayMeasurementTravelTimeIDs { get; } = [];
    public HashSet<long> DetectorPtStopIDs { get; } = [];
    public Dictionary<int, SignalSettings>? VehicleClasses { get; set; }
    public Dictionary<int, ItemInfo>? VehicleCompositions { get; set; }
    public Dictionary<Position2, VehicleInput>? VehicleInputs { get; set; }
    public List<int>? VehicleInputTimeIntervals { get; set; }
    /// <returns>Count of actual vehicle inputs.</returns>
    public int GetVehicleInputCount()
    {
      // Delegates to the static overload; no inputs yields 0.
      return GetVehicleInputCount(VehicleInputs?.Values);
    }
    /// <returns>Count of actual vehicle inputs.</returns>
    public static int GetVehicleInputCount(IEnumerable<VehicleInput>? vehicleInputs)
    {
      if (vehicleInputs == null)
        return 0;

      var validVehicleInputs = vehicleInputs.Where(item => item is VehicleInput vi && vi.RelativeFlow != 0);
      var uniqueIneffectiveLinkAndTimeIntervalCombos = validVehicleInputs
          .Select(item => (item.LinkID * (0x100000000)) + item.TimeIntervalID)
          .Distinct();

      return uniqueIneffectiveLinkAndTimeIntervalCombos.Count();
    }
    public List<VISSIMVehicleType>? VehicleTypes { get; set; }
    public List<RouteKey> HighlightRoutes { get; set; } = [];
    public List<long> HighlightDTAPathIDs { get; set; } = [];
    public List<long> HighlightBusLineIDs { get; set; } = [];
    public List<string> HighlightTravelTimePathIDs { get; set; } = [];

    public Dictionary<long, VISSIMParkingLot>? ParkingLots { get; set; }
    public List<VISSIMZone>? Zones { get; set; }
    public Dictionary<long, Detector> Detectors { get; set; }

    public List<VISSIMMatrix>? Matrices { get; set; }
    public Dictionary<long, LaneRecord>? BusStopDictionary { get; set; }
    public Dictionary<long, VehicleRoute>? BusLineDictionary { get; set; }
    public Dictionary<string, NetworkLevel>? Levels { get; set; }
    /// <summary>
    /// Starts empty; it is not filled in this part of the class.
    /// </summary>
    public RBush.RBush<RoadElement> RTree { get; set; } = new RBush.RBush<RoadElement>();

    public bool IsNewXMLFormat { get; set; } = false;
    public bool IsLegacyInp { get; set; } = false;

    /// <summary>
    /// Performs the same import-message removal as ApplyImportResult, but holds a lock on the list
    /// instance while doing it.
    /// </summary>
    private void RemoveErrorMessagesLocked()
    {
      lock (ErrorMessages)
      {
        ErrorMessages.RemoveAll(m => m.Origin == IssueOrigin.Import);
      }
    }

    /// <summary>
    /// Must be saved as .inp if the source file is .inp.
    /// </summary>
    public bool SavesAsInp => IsLegacyInp || !IsNewXMLFormat;

    public BaseDataFileReferences FileBaseDataReferences { get;  set; }

    public int NetworkVersion { get; set; }

    public string VissimVersion { get; set; }

    public bool GradientFromZCoordinates { get; set; }
    public string SourceFolder { get; set; }

    /// <summary>
    /// Uses the demand data's route volumes when demand is present and returns some. Otherwise it
    /// falls back to RouteDefinitionsByKey.
    /// </summary>
    public IReadOnlyDictionary<RouteKey, VehicleVolumes> PassByComboVolumeDict => Demand?.GetRouteVolumes() ?? RouteDefinitionsByKey;

    public Dictionary<long, LinkConnector>? QueueCounters { get; set; } = null;
    public Dictionary<long, VehicleInput2>? StaticRoutingDecisions { get; set; } = null;
    public Dictionary<long, VehicleInput2>? PartialRoutingDecisions { get; set; } = null;
    #endregion
  }
}
