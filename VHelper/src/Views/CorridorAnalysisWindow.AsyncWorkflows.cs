/*
 * Runs the corridor demand-estimation and network-drawing workflows of the analysis window as
 * resumable async routines, and holds the small context objects that their callbacks and filters
 * capture. AsyncLoadState first validates the inputs. It then takes one of three paths, an
 * arterial optimization, a HOT feasibility check, or an exported Fratar job on the thread pool,
 * and turns the outcome into a loaded result matrix or a message. AssignSegmentsStateMachine
 * builds a demand scenario, balances it, and then either retries or excludes counts one by one
 * until a result is accepted. ApplyStateMachine splits the cached path segments into congestion
 * sections off the UI thread and redraws the view. Each routine keeps its resume point in a state
 * field (0 to 2 while awaiting, -1 running, -2 done) and clears its held references before
 * completing its builder.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using VHelper;

namespace Views;

public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged, IComponentConnector
{
  private sealed partial class AsyncLoadState : IAsyncStateMachine
  {
    // The routine's state, builder and arguments, set by RunCalibrationAsync before Start.
    public int state;
    public AsyncTaskMethodBuilder<bool> builder;
    public CorridorAnalysisWindow window;
    public int simulationId;
    public int runNumber;
    public bool showMessage;

    // Values the routine keeps across its awaits.
    private CorridorAnalysisWindow.DemandContext demandContext;
    private string validationMessage;
    private string zoneCacheMessage;
    private string classLabel;
    private TaskAwaiter<bool> boolAwaiter;
    private bool aluy;
    private bool aluz;
    private TaskAwaiter<FratarResult> itemAwaiter;
    private CorridorAnalysisWindow.ProgressRunner executionData;
    private global::CorridorContext alur;
    private string alus;
    private Exception caughtException;
    private bool showAsWarning;
    private FratarResult alva;
    private FratarResult alut;
    private ContextHolder processResult;
    private ModeKind item;
    private FratarResult aluv;
    private CalibrationResult resultBuilder;
    private string resultStatus;

    /// <summary>
    /// Called once to start and again after each awaited task completes; state tells which of the
    /// two it is.
    /// </summary>
    void IAsyncStateMachine.MoveNext()
    {
      bool result;
      // Values 0 to 2 mean an await is resuming, so PrepareRun must be skipped; any other value is
      // a fresh start.
      int currentState = state;
      try
      {
        // If PrepareRun returns false, a validation step has already set result and control falls
        // through to SetResult without running anything.
        if ((currentState >= 0 && currentState <= 2) || PrepareRun(out result))
        {
          // ExecuteRun returns false only after it has registered a continuation, so the task must
          // stay incomplete and MoveNext just returns.
          if (!ExecuteRun(currentState, out result))
            return;
        }
      }
      catch (Exception ex)
      {
        // The failure path marks the routine finished and drops its references before faulting the
        // task, mirroring the success path below.
        state = -2;
        demandContext = null;
        validationMessage = null;
        classLabel = null;
        builder.SetException(ex);
        return;
      }
      // On the success path, result holds the bool from whichever step finished: a validation
      // failure, a branch result or CompleteFratar.
      state = -2;
      demandContext = null;
      validationMessage = null;
      classLabel = null;
      builder.SetResult(result);
    }

    /// <summary>
    /// Creates the progress context, clears earlier results and runs three guard checks in order.
    /// The first failing check makes FailWithMessage's return value the task result and returns
    /// false. Returning true means the run may start.
    /// </summary>
    private bool PrepareRun(out bool result)
    {
      result = false;
      // DemandContext carries the owner, simulation id and run number so that demandContext.ReportProgress
      // can be handed to Progress<T> without a reference to this routine.
      demandContext = new CorridorAnalysisWindow.DemandContext();
      demandContext.owner = window;
      demandContext.simulationId = simulationId;
      demandContext.runNumber = runNumber;
      // Results are reset before validation, so a rejected run still leaves no stale results
      // behind.
      window.ResetResults();
      if (!window.TryValidateVehicleClass(out validationMessage))
      {
        result = window.FailWithMessage(validationMessage, showMessage, RuntimeGuard.Lookup(1924445010), MessageBoxImage.Exclamation, null);
        return false;
      }
      if (!window.ValidateRules(out validationMessage))
      {
        result = window.FailWithMessage(validationMessage, showMessage, RuntimeGuard.Lookup(1924445010), MessageBoxImage.Exclamation, null);
        return false;
      }
      // This check applies only when the selected demand class is the enum's default value,
      // eligible demand paths exist and the zone cache is not valid. It uses the information icon
      // rather than the exclamation used for the other two checks.
      if (window.SelectedCorridorDemandClass == default(VHelper.CorridorDemandClass) && window.HasEligibleDemandPaths() && !window.IsZoneCacheValid())
      {
        zoneCacheMessage = RuntimeGuard.Lookup(1924445474);
        result = window.FailWithMessage(zoneCacheMessage, showMessage, RuntimeGuard.Lookup(1924445948), MessageBoxImage.Asterisk, null);
        return false;
      }
      // classLabel is one of two labels, picked by whether the class is HOT; it prefixes the progress
      // text, the status text and the warning log below.
      classLabel = window.SelectedCorridorDemandClass == VHelper.CorridorDemandClass.HOT ? RuntimeGuard.Lookup(1924554388) : RuntimeGuard.Lookup(1924554413);
      // Progress 0 marks the start of the run; CompleteFratar reports 100 on success.
      window.ReportStepProgress(demandContext.simulationId, demandContext.runNumber, 0, RuntimeGuard.Lookup(1924445934) + classLabel + RuntimeGuard.Lookup(1924445918));
      // The matrix is cleared and the status set before any branch runs, so a run that fails
      // part-way shows the new status rather than the old matrix.
      window.ClearResultMatrix();
      window.ODMEResultMatrixStatus = classLabel + RuntimeGuard.Lookup(1924445899);
      return true;
    }

    /// <summary>
    /// Returns false only when suspended on an await and true when result is final. A fresh run
    /// takes the first matching branch in this order: arterial optimization, HOT feasibility check,
    /// then export plus Fratar job. Exceptions from any branch, including those rethrown by
    /// GetResult after resuming, become a message.
    /// </summary>
    private bool ExecuteRun(int currentState, out bool result)
    { result = default; bool __result = true; ExecuteRunAside(currentState, ref result, ref __result); return __result; }

    /// <summary>
    /// Left empty because the builder already works with this instance, which is a reference type.
    /// </summary>
    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Predicate holder for volume filtering; the comparison is inclusive, so with minimumVolume 50
  /// an entry of 50 passes and one of 49 does not.
  /// </summary>
  private sealed class FlowFilterContext
  {
    public int minimumVolume;

    internal bool MatchesMinimumVolume(VolumeEntry entry) => entry.Volume >= this.minimumVolume;
  }

  /// <summary>
  /// Carries one freewaypath apply operation: ComputeSegments does the heavy part with progress and
  /// cancellation, and ApplyNetworkResults pushes its output into the cache and the view.
  /// </summary>
  private sealed partial class PathApplyContext
  {
    public CorridorAnalysisWindow owner;
    
    public VHelper.VISSIMNetwork network;
    
    public FreewayPathRecord pathRecord;
    
    public List<SignalTimings> connectors;
    
    public CorridorPathSet pathSet;

    internal bool IsMatchingPath(FreewayPathRecord record)
    {
      // A record matches only when it is non-null, its entry path exists with the same Id as the
      // window's SelectedPath, and it has at least one segment.
      return record != null && record.GetEntryPath() != null && record.GetEntryPath().Id == this.owner.SelectedPath.Id && record.GetSegments() != null && record.GetSegments().Count > 0;
    }

    internal List<SegmentLaneSet> ComputeSegments(IProgress<int> progress, CancellationToken cancellationToken)
    {
      // The segment results depend on the project's CalcVolumeBySegment setting; progress and the
      // token are passed straight through to the calculator.
      return FreewayVolumeCalculator.BuildSegmentResults(this.network, this.pathRecord.GetSegments(), connectors, this.network.ProjectSettings.CalcVolumeBySegment, progress, cancellationToken);
    }

    /// <summary>
    /// The steps run in a fixed order: store the raw results, record the corridor and entry path
    /// ids and the filter, clear the earlier congestion data, then lay out, render, switch the view
    /// mode and refresh.
    /// </summary>
    internal void ApplyNetworkResults(List<SegmentLaneSet> results)
    {
      this.owner.GetNetworkSession().GetCache().SetItems(results);
      FilterState cache = this.owner.GetNetworkSession().GetCache();
      VHelper.FreewayCorridorDefinition corridor = this.pathSet.Corridor;
      int? corridorId;
      // When the path set has no corridor, the selected corridor's id is used, and it may be null
      // when nothing is selected.
      if (corridor == null)
        corridorId = this.owner.SelectedCorridor?.Id;
      else
        corridorId = new int?(corridor.Id);
      cache.SetPageIndex(corridorId);
      this.owner.GetNetworkSession().GetCache().SetPageSize(new int?(this.pathRecord.GetEntryPath().Id));
      this.owner.GetNetworkSession().GetCache().SetFilter(this.pathRecord);
      // Columns and settings from an earlier congestion run are dropped, because they were built
      // for the previous set of segments.
      this.owner.GetNetworkSession().GetCache().ClearColumnsAndSettings();
      // The layout reads back the items just stored, using the file's schematic target length
      // together with two fixed sizes.
      List<SegmentLaneSet> segments = NetworkHelpers.LayoutFreewaySegments(this.owner.GetNetworkSession().GetCache().GetItems(), owner.VHelperFile.SchematicSegmentTargetLength, 250.0, 150.0);
      this.owner.GetNetworkSession().GetCache().SetReadOnlyItems(segments);
      this.owner.GetNetworkView().TryCreateMainVisual(this.network, ImportMode.FreewayDiagram, this.owner.VHelperFile, null, segments, null, null, true, this.owner.CreateSelectionState());
      this.owner.ApplyViewModeWithOptions(CorridorAnalysisWindow.CorridorStage.PathSegments, this.pathSet.Corridor?.Id, false, false);
      ApplyNetworkResultsAside1();
      // Connector labels are shown only when the user setting equals one fixed mode value.
      if (VHelper.Properties.Settings.Default.LinkConnectorLabelMode == RuntimeGuard.Lookup(1924535688))
        this.owner.GetAnalysisContext().ShowLinkConnectorLabels();
      // The status reports how many connectors were used.
      this.owner.ShowPathDemandStatus(this.connectors.Count);
    }
  }

  /// <summary>
  /// Click handler for the congestion analysis, built on AsyncVoidMethodBuilder, so nothing awaits
  /// it and its exceptions go through the builder.
  /// </summary>
  private sealed partial class ApplyStateMachine : IAsyncStateMachine
  {
    /// <summary>
    /// 0 means resuming after the split task; any other starting value means a fresh click.
    /// </summary>
    public int state;
    public AsyncVoidMethodBuilder builder;
    /// <summary>
    /// sender, eventArgs and owner must be set before the first MoveNext.
    /// </summary>
    public object sender;
    public RoutedEventArgs eventArgs;
    public CorridorAnalysisWindow owner;
    
    private VHelper.VISSIMNetwork network;
    
    private string previousStatus;
    
    private CancellableOperation busyScope;
    
    private string configPath;
    
    private Visual visual;
    
    private CorridorAnalysisWindow.CorridorSplitInput splitInput;
    
    private Dictionary<int, double> zoneVolumes;
    
    private Tuple<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>> splitResult;
    
    private List<CorridorSegmentInfo> segmentList;
    
    private Tuple<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>> loadedSegments;
    
    private Exception error;
    
    private TaskAwaiter<Tuple<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>>> awaiter;

    void IAsyncStateMachine.MoveNext()
    {
      int currentState = this.state;
      try
      {
        // If TryBegin refuses, the handler completes at once; RunAnalysis returns true only while
        // it is suspended.
        if ((currentState == 0 || this.TryBegin()) && this.RunAnalysis(currentState))
          return;
      }
      catch (Exception ex)
      {
        this.state = -2;
        this.network = null;
        this.previousStatus = null;
        this.busyScope = null;
        this.configPath = null;
        this.visual = null;
        this.builder.SetException(ex);
        return;
      }
      this.state = -2;
      this.network = null;
      this.previousStatus = null;
      this.busyScope = null;
      this.configPath = null;
      this.visual = null;
      this.builder.SetResult();
    }

    /// <summary>
    /// Returns false with no visible effect when busy, with a status message when there is no
    /// network, and with a message box when the cache holds no segments. Otherwise it saves the
    /// status, disables the button and opens a busy scope. It also records the state key and the
    /// current visual so a late result can be detected.
    /// </summary>
    private bool TryBegin()
    {
      if (AppInfo2.IsBusy(0.1))
        return false;
      this.network = this.owner.GetNetwork();
      if (this.network == null)
      {
        this.owner.GetOrCreateCommand().LogWarning(RuntimeGuard.Lookup(1924404506));
        return false;
      }
      if (this.owner.GetNetworkSession().GetCache().GetItems() == null || this.owner.GetNetworkSession().GetCache().GetItems().Count == 0)
      {
        MessageBox.Show(RuntimeGuard.Lookup(1924442941), RuntimeGuard.Lookup(1924443006), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return false;
      }
      // The previous status is restored in the finally block only if the status still shows the
      // busy text set here.
      this.previousStatus = this.owner.CongestionStatus;
      this.owner.CongestionStatus = RuntimeGuard.Lookup(1924442963);
      this.owner.matrixButtonEight.IsEnabled = false;
      this.busyScope = this.owner.StartBackgroundTask(RuntimeGuard.Lookup(1924443308));
      // Storing the scope on the owner lets the finally block clear it only if no newer run has
      // replaced it.
      this.owner.exportScope = this.busyScope;
      this.configPath = this.owner.CorridorStateKey();
      this.visual = this.owner.GetNetworkView().zoomableCanvas.GetVisual();
      // Progress is set to null while working and reset to 0 when the run ends.
      this.owner.GetAnalysisContext().SetProgress(new int?());
      return true;
    }

    /// <summary>
    /// Builds the split input on the calling thread and runs SplitCorridors on the thread pool. If
    /// the corridor state and visual have not changed meanwhile, it fills the cache and renders the
    /// congestion view. Returns true only when suspended; errors are reported and not rethrown.
    /// </summary>
    private bool RunAnalysis(int currentState)
    {
      try
      {
        try
        {
          TaskAwaiter<Tuple<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>>> pending;
          if (currentState != 0)
          {
            this.splitInput = new CorridorAnalysisWindow.CorridorSplitInput();
            // zoneVolumes here holds the network's link capacities, which are passed to the
            // analyzer.
            this.zoneVolumes = CapacityCalculator.GetLinkCapacities(this.network);
            this.splitInput.Segments = this.owner.GetNetworkSession().GetCache().GetItems();
            this.splitInput.Factors = this.owner.GetBottleneckAdjustments();
            this.splitInput.Queue = QueueModel.FromFileOrDefault(this.owner.VHelperFile);
            // The analyzer combines the queue model's congestion capacity per lane and discharge
            // headway with the link capacities and the bottleneck adjustments.
            this.splitInput.Analyzer = new FreewayAnalyzer(this.splitInput.Queue.CongestionCapacityPerLane(), this.splitInput.Queue.DischargeHeadway(), this.zoneVolumes, this.splitInput.Factors, null);
            pending = Task.Run<Tuple<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>>>(new Func<Tuple<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>>>(this.splitInput.SplitCorridors)).GetAwaiter();
            if (!pending.IsCompleted)
            {
              // Setting currentState to 0 as well as the field stops the finally block from
              // restoring the UI while the split is still running.
              this.state = currentState = 0;
              this.awaiter = pending;
              ApplyStateMachine machine = this;
              this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
              return true;
            }
          }
          else
          {
            pending = this.awaiter;
            this.awaiter = default(TaskAwaiter<Tuple<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>>>);
            // currentState becomes -1 so that the finally block does its cleanup after the resumed
            // work ends.
            this.state = currentState = -1;
          }
          this.loadedSegments = pending.GetResult();
          this.splitResult = this.loadedSegments;
          this.loadedSegments = null;
          this.segmentList = this.splitResult.Item1.ToList<CorridorSegmentInfo>();
          // A changed state key or visual means the view moved on during the split; the results
          // are dropped, but the finally block still restores the UI.
          if (!this.owner.CheckVisualStillValid(this.configPath, this.visual))
            return false;
          // Item1 becomes the cache columns; Item2 is used only to build the congestion section
          // settings.
          this.owner.GetNetworkSession().GetCache().SetColumns(segmentList);
          RunAnalysisAside1();
          RunAnalysisAside2();
          this.owner.ApplyViewModeWithOptions(CorridorAnalysisWindow.CorridorStage.Congestion, this.owner.SelectedCorridor?.Id, false, false);
          RunAnalysisAside3();
          this.owner.ShowCongestionStatus(this.segmentList.Count, this.owner.GetNetworkSession().GetCache().GetSettings());
          // Clears the large intermediate data once rendering is done.
          this.splitInput = null;
          this.zoneVolumes = null;
          this.splitResult = null;
          this.segmentList = null;
        }
        catch (Exception ex)
        {
          // Errors are logged, shown in the status and a message box, and then swallowed, so the
          // handler itself still completes normally.
          this.error = ex;
          AppUtilities.Log.Error(this.error, RuntimeGuard.Lookup(1924443264));
          this.owner.CongestionStatus = RuntimeGuard.Lookup(1924443373);
          MessageBox.Show(this.error.Message, RuntimeGuard.Lookup(1924443337), MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
      finally
      {
        // Runs on every exit except suspension: a refused start never reaches RunAnalysis, and an
        // await leaves currentState at 0.
        if (currentState < 0)
        {
          if (this.owner.CongestionStatus == RuntimeGuard.Lookup(1924442963))
            this.owner.CongestionStatus = this.previousStatus;
          this.owner.GetAnalysisContext().SetProgress(new int?(0));
          this.owner.matrixButtonEight.IsEnabled = true;
          // Clears the owner's export scope only if it is still this run's scope, then disposes
          // this run's scope.
          if (this.owner.exportScope == this.busyScope)
            this.owner.exportScope = null;
          this.busyScope?.Dispose();
        }
      }
      return false;
    }

    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Accepts an element only if it is non-null, accepts origins and has both a parent id and a lane
  /// count; the lane count value is what is looked up in allowedIds.
  /// </summary>
  private sealed class AllowedZoneFilter
  {
    public ISet<int> allowedIds;

    internal bool IsInAllowedSet(NetworkElement element)
    {
      return element != null && element.AcceptsOrigin() && element.GetParentId().HasValue && element.GetLaneCount().HasValue && this.allowedIds.Contains(element.GetLaneCount().Value);
    }
  }

  private sealed class PathChangeContext
  {
    public object sender;

    /// <summary>
    /// Compares by reference, so only the exact sender object matches, not an equal path.
    /// </summary>
    internal bool IsSelectedPath(VHelper.FreewayPathDefinition path) => this.sender == path;
  }

  private sealed class ResultComparisonState
  {
    public bool includeDirection;

    /// <summary>
    /// Formats the element's zone name, with direction included when includeDirection is set.
    /// </summary>
    internal string FormatZoneLabel(NetworkElement element) => CorridorZoneUtils.FormatZoneName(element, this.includeDirection);
  }

  /// <summary>
  /// A mutable holder for the HOT flag, shared with ProviderContext.ViewMode so both see the same
  /// value.
  /// </summary>
  private sealed class DemandClassFlag
  {
    public bool isHot;

    /// <summary>
    /// A HOT run estimates the HOT share on top of a general-purpose result that already stands,
    /// so its run is the preview kind: CorridorAnalyzer.Run then keeps the zones' general-purpose
    /// targets as they are.
    /// </summary>
    internal bool IsPreview => this.isHot;
  }

  private sealed class CorridorLabelContext
  {
    public CorridorAnalysisWindow owner;
    
    public int originId;
    
    public int destinationId;

    internal string BuildCorridorLabel(VHelper.FreewayCorridorDefinition corridor) => this.owner.BuildDemandLabel(corridor, this.originId, this.destinationId);

    /// <summary>
    /// Returns null when the owner has no name stored for the corridor.
    /// </summary>
    internal string LookupCorridorLabel(VHelper.FreewayCorridorDefinition corridor)
    {
      string label;
      return this.owner.corridorNames.TryGetValue(corridor, out label) ? label : null;
    }
  }

  private sealed class ZoneMatchFilter
  {
    public string firstZoneId;
    public string secondZoneId;

    /// <summary>
    /// Compares the zone id formatted with the invariant culture, as an exact string; for example
    /// zone 12 matches "12" but not "012".
    /// </summary>
    internal bool MatchesFirstZone(NetworkElement element)
    {
      return element.ZoneId.ToString(CultureInfo.InvariantCulture) == this.firstZoneId;
    }

    internal bool MatchesSecondZone(NetworkElement element)
    {
      return element.ZoneId.ToString(CultureInfo.InvariantCulture) == this.secondZoneId;
    }
  }

  /// <summary>
  /// Immutable menu-style entry; isEnabled defaults to true and isChecked to false. Its fields are
  /// hidden from debugger windows and read through the accessors.
  /// </summary>
  private sealed class CommandEntry
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string label;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Action<string> callback;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string hint;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool isEnabled;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool isChecked;

    internal CommandEntry(string label, Action<string> callback, string hint, bool isEnabled = true, bool isChecked = false)
    {
      this.label = label;
      this.callback = callback;
      this.hint = hint;
      this.isEnabled = isEnabled;
      this.isChecked = isChecked;
    }

    internal string Name => this.label;

    internal Action<string> GetCallback() => this.callback;

    internal string GetHint() => this.hint;

    internal bool GetIsEnabled() => this.isEnabled;

    internal bool GetIsChecked() => this.isChecked;
  }

  private sealed class ConnectionContext
  {
    public VHelper.FreewayPathDefinition path;
  }

  private sealed class CorridorMatchFilter
  {
    public CorridorSection section;

    /// <summary>
    /// Any null along bundle, plan or corridor gives false; otherwise the corridor Id must equal
    /// the section's source id.
    /// </summary>
    internal bool IsInCorridor(RoutePlanBundle bundle)
    {
      return bundle?.GetPlan()?.GetEntryPath() != null && bundle.GetPlan().GetEntryPath().Id == this.section.GetSourceId();
    }
  }

  /// <summary>
  /// Plain field bag of view-mode options handed between methods.
  /// </summary>
  private sealed class ExecutionOptions
  {
    public VHelper.VHelperFile file;
    public CorridorAnalysisWindow.CorridorStage mode;
    public string label;
    public bool showResult;
    public int? corridorId;
    public int? parentId;
    public bool isRefresh;
    public bool isInitial;
  }

  private sealed class FeasibilityContext
  {
    public CorridorAnalysisWindow owner;
    
    public CorridorAnalysisWindow.CommandEntry request;

    internal void SetFeasibilityStatus(string status) => this.owner.FeasibilityMatrixStatus = status;

    /// <summary>
    /// Since &amp;&amp; binds tighter than ||, this is true when both owner fields are set;
    /// otherwise it shows the OD error and returns ShowOdError's result.
    /// </summary>
    internal bool HasFeasibilityMatrix() => this.owner.feasibilityZoneNames != null && this.owner.feasibilityMatrix != null || this.owner.ShowOdError(this.request, RuntimeGuard.Lookup(1924441936), true);

    internal Tuple<IList<string>, double[,]> GetFeasibilityMatrix()
    {
      // Wraps the owner's current fields directly in the tuple.
      return Tuple.Create<IList<string>, double[,]>(owner.feasibilityZoneNames, this.owner.feasibilityMatrix);
    }
  }

  /// <summary>
  /// Binds a work delegate to its progress sink and token so that RunWork can be passed as a
  /// parameterless Func; ReportProgress forwards values to the analysis context.
  /// </summary>
  private sealed class BackgroundTask<T>
  {
    public CorridorAnalysisWindow owner;
    
    public Func<IProgress<int>, CancellationToken, T> work;
    
    public IProgress<int> progress;
    
    public CancellationToken cancellation;

    internal void ReportProgress(int value) => this.owner.GetAnalysisContext().SetProgress(new int?(value));

    internal T RunWork() => this.work(this.progress, this.cancellation);
  }

  /// <summary>
  /// Estimates corridor demand and loads the result; its task always ends with true, and failures
  /// surface only as exceptions.
  /// </summary>
  private sealed partial class AssignSegmentsStateMachine : IAsyncStateMachine
  {
    public int state;
    public AsyncTaskMethodBuilder<bool> builder;
    public int simulationId;
    public int runNumber;
    public CorridorAnalysisWindow owner;
    
    private CorridorAnalysisWindow.DemandClassFlag flag;
    
    private List<NetworkElement> zones;
    
    private Dictionary<int, double> zoneVolumes;
    
    private ImportContext importContext;
    
    private List<SequenceMatcher> matchers;
    
    private ScenarioData scenario;
    
    private AnalysisResult result;
    
    private bool hasReported;
    
    private string statusText;
    
    private CorridorAnalysisWindow.ProviderContext providerContext;
    
    private List<string> missingNames;
    
    private AnalysisResult firstResult;
    
    private CorridorAnalysisWindow.RunContext runContext;
    
    private ImportContext retryContext;
    
    private AnalysisResult retryResult;
    
    private AnalysisResult pendingRetryResult;
    
    private TaskAwaiter<AnalysisResult> awaiter;

    /// <summary>
    /// Begin runs only on a fresh start (states 0 and 1 are resumes); Advance returns false while
    /// suspended and true once a result is accepted, after which Finish applies it.
    /// </summary>
    void IAsyncStateMachine.MoveNext()
    {
      int currentState = this.state;
      try
      {
        if (currentState != 0 && currentState != 1)
          this.Begin();
        if (!this.Advance(currentState))
          return;
        this.Finish();
      }
      catch (Exception ex)
      {
        this.state = -2;
        this.flag = null;
        this.zones = null;
        this.zoneVolumes = null;
        this.importContext = null;
        this.matchers = null;
        this.scenario = null;
        this.result = null;
        this.statusText = null;
        this.builder.SetException(ex);
        return;
      }
      this.state = -2;
      this.flag = null;
      this.zones = null;
      this.zoneVolumes = null;
      this.importContext = null;
      this.matchers = null;
      this.scenario = null;
      this.result = null;
      this.statusText = null;
      this.builder.SetResult(true);
    }

    /// <summary>
    /// Throws when corridor zones cannot be loaded or odmeSettings is null. Non-HOT runs get an
    /// ImportContext that tracks seen names, lanes and warnings. HOT runs get null, which turns off
    /// missing-name handling, retry and exclusion. While Begin stands aside the run stops here with
    /// the guard's own exception, before Advance and Finish use what Begin sets.
    /// </summary>
    private void Begin()
    { bool __result = false; BeginAside(ref __result); if (!__result) throw new InvalidOperationException(RuntimeGuard.Lookup(1924444607)); }

    /// <summary>
    /// Loops: build a scenario, run it, then accept, retry once, or exclude one count and rebuild.
    /// Resume state 0 continues after the first job and state 1 after the retry job.
    /// </summary>
    private bool Advance(int currentState)
    {
      TaskAwaiter<AnalysisResult> pending;
      AssignSegmentsStateMachine machine;
      bool resumeFirst = currentState == 0;
      bool resumeRetry = currentState == 1;
      while (true)
      {
        if (resumeRetry)
        {
          resumeRetry = false;
          pending = this.awaiter;
          this.awaiter = default(TaskAwaiter<AnalysisResult>);
          this.state = -1;
          if (this.RetryFinished(pending))
            return true;
        }
        else
        {
          if (resumeFirst)
          {
            resumeFirst = false;
            pending = this.awaiter;
            this.awaiter = default(TaskAwaiter<AnalysisResult>);
            this.state = -1;
          }
          else
          {
            this.providerContext = new CorridorAnalysisWindow.ProviderContext();
            this.providerContext.ViewMode = this.flag;
            this.matchers = this.owner.GetOdmeResultsForDisplay();
            AdvanceAside1();
            // Missing names can only be found when an ImportContext exists; a HOT run always gets
            // an empty list.
            AdvanceAside2();
            if (this.missingNames.Count > 0)
            {
              // Missing names are added to SeenNames and the scenario is rebuilt without running
              // the job; this repeats until none are found.
              this.importContext.SeenNames.UnionWith(missingNames);
              continue;
            }
            this.providerContext.Source = this.scenario;
            // CreateSettings runs on the thread pool against the scenario just built.
            pending = Task.Run<AnalysisResult>(new Func<AnalysisResult>(this.providerContext.CreateSettings)).GetAwaiter();
            if (!pending.IsCompleted)
            {
              this.state = 0;
              this.awaiter = pending;
              machine = this;
              this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
              return false;
            }
          }
          this.firstResult = pending.GetResult();
          this.result = this.firstResult;
          this.firstResult = null;
          // Accepted as final when there is no import context, when the context has no lanes, or
          // when the result is both IsValid and GetHasErrors.
          if (this.importContext == null || this.importContext.Lanes.Count == 0 || this.result.IsValid && this.result.GetHasErrors())
            return true;
          if (!this.hasReported)
          {
            this.runContext = new CorridorAnalysisWindow.RunContext();
            this.runContext.runner = this.providerContext;
            this.hasReported = true;
            this.retryContext = new ImportContext();
            this.retryContext.SeenNames.UnionWith(importContext.SeenNames);
            // The retry context excludes every name already seen plus the key of every lane from
            // the first attempt.
            this.retryContext.SeenNames.UnionWith(this.importContext.Lanes.Select<SequenceMatcher, string>(new Func<SequenceMatcher, string>(CorridorAnalysisWindow.DelegateCache.PredicateHost.GetMatcherKey)));
            // The retry builds its own scenario, but this.scenario, this.matchers and this.result
            // stay those of the first attempt, and Finish uses them.
            AdvanceAside3();
            pending = Task.Run<AnalysisResult>(new Func<AnalysisResult>(this.runContext.CreateOptions)).GetAwaiter();
            if (!pending.IsCompleted)
            {
              this.state = 1;
              this.awaiter = pending;
              machine = this;
              this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
              return false;
            }
            if (this.RetryFinished(pending))
              return true;
          }
        }
        // Adds the single count chosen by SelectExclusion to SeenNames, then loops back to build a
        // new scenario.
        AdvanceAside4();
        this.providerContext = null;
        this.missingNames = null;
      }
    }

    /// <summary>
    /// Returns true, ending the loop with the first attempt's result, when the retry result is not
    /// IsValid or not GetHasErrors. Otherwise it clears the retry state and returns false so that
    /// one count is excluded and the loop goes on.
    /// </summary>
    private bool RetryFinished(TaskAwaiter<AnalysisResult> pending)
    {
      this.pendingRetryResult = pending.GetResult();
      this.retryResult = this.pendingRetryResult;
      this.pendingRetryResult = null;
      if (!this.retryResult.IsValid || !this.retryResult.GetHasErrors())
        return true;
      this.runContext = null;
      this.retryContext = null;
      this.retryResult = null;
      return false;
    }

    /// <summary>
    /// Applies the accepted result to the zones, shows it and stores it with converged set to true.
    /// For HOT runs it also shows per-zone results and updates the zone value cache.
    /// </summary>
    private void Finish()
    {
      FinishAside1();
      if (this.flag.isHot)
      {
        this.owner.ShowOdResults(zones, this.result);
        this.owner.UpdateZoneValueCache(zones);
      }
      this.owner.LoadResultMatrix(this.scenario.GetNames(), this.result.Values, this.result.GetWeights(), this.result.GetOffsets());
      // The displayed result is trimmed to the zone count, while the loaded and stored matrix uses
      // the full result.
      FinishAside2();
      this.statusText = RuntimeGuard.Lookup(1924444478) + (this.flag.isHot ? RuntimeGuard.Lookup(1924554388) : RuntimeGuard.Lookup(1924554413)) + RuntimeGuard.Lookup(1924444462) + CorridorAnalyzer.DescribeImport(this.importContext) + CorridorAnalyzer.DescribeResult(this.result);
      this.owner.StoreOdmeResult(this.scenario.GetNames(), this.result.Values, this.result.GetWeights(), this.result.GetOffsets(), true, this.result.GetCount(), this.result.GetMinimum(), this.result.GetMinimum(), this.result.GetMaximum(), this.statusText);
      this.owner.ODMEResultMatrixStatus = this.statusText;
      bool showWarnings;
      // Warnings are shown only when there is an import context with warnings and the session, if
      // present, has neither the Silent nor the Batch flag. With no session at all, the warnings
      // are shown.
      if (this.importContext != null && this.importContext.Warnings.Count > 0 && this.owner.GetNetworkSession()?.GetLookupTable().ContainsState(TaskKind.Silent) != true)
      {
        NetworkSession session = this.owner.GetNetworkSession();
        showWarnings = session == null || !session.GetLookupTable().ContainsState(TaskKind.Batch);
      }
      else
        showWarnings = false;
      if (showWarnings)
        this.owner.GetAnalysisContext()?.ShowWarnings();
      this.owner.VolumeTabs.SelectedItem = owner.ResultMatrixTab;
      // Progress 100 carries the same status text that was stored with the result.
      this.owner.ReportStepProgress(this.simulationId, this.runNumber, 100, this.statusText);
    }

    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Holds the data for working out the volume a zone has left after the corridor demand.
  /// </summary>
  private sealed class RecordBuildState
  {
    /// <summary>
    /// baseVolumes must be set; extraVolumes may be null, and a missing entry counts as 0.
    /// </summary>
    public Dictionary<int, double> baseVolumes;
    public Dictionary<int, double> extraVolumes;
    public CorridorAnalysisWindow owner;
    public VHelper.VISSIMNetwork network;
    public int originIndex;
    public int destinationIndex;
    public ISet<string> allowedKeys;
    public Func<NetworkElement, bool> zoneFilter;

    /// <summary>
    /// Returns base plus extra minus corridor demand, floored at zero; for example base 120, extra
    /// 30 and demand 100 give 50, while demand 200 gives 0.
    /// </summary>
    internal double ComputeRemainingVolume(NetworkElement element)
    {
      double baseVolume;
      double extraVolume = 0.0;
      this.baseVolumes.TryGetValue(element.ZoneId, out baseVolume);
      this.extraVolumes?.TryGetValue(element.ZoneId, out extraVolume);
      return Math.Max(0.0, baseVolume + extraVolume - this.owner.GetCorridorDemand(this.network, element, this.originIndex, this.destinationIndex));
    }

    /// <summary>
    /// A null allowedKeys set rejects every element.
    /// </summary>
    internal bool IsAllowedKey(NetworkElement element) => this.allowedKeys != null && this.allowedKeys.Contains(element.GetName());
  }

  private sealed class ArterialElementContext
  {
    public VHelper.ArterialObservedElementType elementType;
    public long elementId;

    /// <summary>
    /// A flow matches only when both its element type and its element id are equal to the stored
    /// ones.
    /// </summary>
    internal bool MatchesObservedFlow(VHelper.ArterialObservedFlowDefinition flow)
    {
      return flow != null && flow.ElementType == this.elementType && flow.ElementId == this.elementId;
    }
  }

  private sealed partial class DemandContext
  {
    /// <summary>
    /// Set by PrepareRun, together with simulationId and runNumber, before the Progress callback is
    /// created.
    /// </summary>
    public CorridorAnalysisWindow owner;
    
    public int simulationId;
    
    public int runNumber;
  }

  /// <summary>
  /// Pairs a scenario with the demand-class flag of the run that built it, so that CreateSettings
  /// can be handed to Task.Run as a parameterless function; RunContext does the same for the
  /// retry.
  /// </summary>
  private sealed class ProviderContext
  {
    public CorridorAnalysisWindow.DemandClassFlag ViewMode;

    public ScenarioData Source;

    internal AnalysisResult CreateSettings() => CorridorAnalyzer.Run(this.Source, !this.ViewMode.IsPreview);
  }

  /// <summary>
  /// Body of ProcessCorridorsAsync. Each given corridor is selected in turn with its results kept
  /// (suppressResultReset), its count comparisons are built and stamped with its name, and a
  /// corridor whose comparisons cannot be built adds its name and reason to corridorFailures while the run
  /// goes on. The first selection comes back afterwards, the combined list becomes the
  /// all-corridor ResultRecords and the result window shows it. The task's result tells whether
  /// any corridor gave comparisons. network and corridors are the arguments and owner the window.
  /// </summary>
  private sealed class CorridorLoadStateMachine : IAsyncStateMachine
  {
    public int state;

    public AsyncTaskMethodBuilder<bool> builder;

    public VISSIMNetwork network;

    public List<FreewayCorridorDefinition> corridors;

    public CorridorAnalysisWindow owner;

    void IAsyncStateMachine.MoveNext()
    {
      bool result;
      try
      {
        result = this.ProcessCorridors();
      }
      catch (Exception ex)
      {
        this.state = -2;
        this.network = null;
        this.corridors = null;
        this.builder.SetException(ex);
        return;
      }
      this.state = -2;
      this.network = null;
      this.corridors = null;
      this.builder.SetResult(result);
    }

    private bool ProcessCorridors()
    {
      CorridorAnalysisWindow window = this.owner;
      FreewayCorridorDefinition firstSelection = window.SelectedCorridor;
      List<CountComparison2> records = new List<CountComparison2>();
      int built = 0;
      window.suppressResultReset = true;
      try
      {
        foreach (FreewayCorridorDefinition corridor in this.corridors)
        {
          // The network the run was prepared for must still be the loaded one.
          if (window.GetNetwork() != this.network)
            break;
          window.SelectedCorridor = corridor;
          try
          {
            CorridorAnalysisWindow.AssignCorridorName(records, corridor, window.BuildOdmeResults(null));
            ++built;
          }
          catch (Exception ex)
          {
            AppUtilities.Log.Warn(ex, "Corridor comparison failed for " + corridor.Name);
            window.corridorFailures.Add((string.IsNullOrWhiteSpace(corridor.Name) ? corridor.Id.ToString(CultureInfo.InvariantCulture) : corridor.Name) + ": " + ex.Message);
          }
        }
      }
      finally
      {
        window.SelectedCorridor = firstSelection;
        window.suppressResultReset = false;
      }
      window.ResultRecords = records;
      window.resultsCoverAllCorridors = true;
      window.corridorCount = this.corridors.Count;
      window.customStatus = null;
      window.ShowResultWindow(true);
      window.ApplyCountDifferences();
      return built > 0;
    }

    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Carries the zone id and name filters into an optimisation run: BuildOdmeResult runs the
  /// filtered estimation and writes its vehicle inputs.
  /// </summary>
  private sealed class OdmeResultLookup
  {
    public CorridorAnalysisWindow Owner;

    public ISet<int> ZoneIds;

    public ISet<string> ZoneNames;

    /// <summary>
    /// Returns null with message set when the filtered estimation fails; otherwise the status of
    /// applying the record's vehicle inputs to the network it ran on.
    /// </summary>
    internal ImportStatus BuildOdmeResult(out string message)
    {
      VISSIMNetwork network;
      CorridorODMEResultRecord record;
      List<LinkRecord3> links;
      return !this.Owner.TryRunOdmeWithFilters(this.ZoneIds, this.ZoneNames, out network, out record, out links, out message) ? null : this.Owner.CreateRunContext(network).ApplyVehicleInputs(record, links);
    }
  }

  /// <summary>
  /// The corridor selector groups corridors by their type, the same key its sort order ranks
  /// first.
  /// </summary>
  private sealed partial class CorridorGroupDescription
  {
    public override object GroupNameFromItem(object item, int level, CultureInfo culture)
    {
      return (item as FreewayCorridorDefinition)?.CorridorType;
    }
  }

  private sealed partial class CalibrationRequest
  {
    public CorridorAnalysisWindow Owner;

    public ISet<int> IdFilter;

    public ISet<string> CodeFilter;
  }

  /// <summary>
  /// The corridor's layout values that CorridorStateKey serialises into one key.
  /// </summary>
  private sealed class CorridorSnapshot<TId, TType, TOrientation, TDisplayMode, TPaths, TConnections, TOverrides>
  {
    public CorridorSnapshot(TId id, TType corridorType, TOrientation displayOrientation, TDisplayMode arterialPathDisplayMode, TPaths paths, TConnections pathConnections, TOverrides arterialIntersectionDisplayOverrides)
    {
      this.Id = id;
      this.CorridorType = corridorType;
      this.DisplayOrientation = displayOrientation;
      this.ArterialPathDisplayMode = arterialPathDisplayMode;
      this.Paths = paths;
      this.PathConnections = pathConnections;
      this.ArterialIntersectionDisplayOverrides = arterialIntersectionDisplayOverrides;
    }

    public TId Id { get; }

    public TType CorridorType { get; }

    public TOrientation DisplayOrientation { get; }

    public TDisplayMode ArterialPathDisplayMode { get; }

    public TPaths Paths { get; }

    public TConnections PathConnections { get; }

    public TOverrides ArterialIntersectionDisplayOverrides { get; }
  }

  /// <summary>
  /// Starts one estimation pass: simulationId and runNumber tag its progress (step simulationId of
  /// runNumber) and showMessage lets its failures show a message box.
  /// </summary>
  [AsyncStateMachine(typeof(CorridorAnalysisWindow.AsyncLoadState))]
  [DebuggerStepThrough]
  private Task<bool> RunCalibrationAsync(int simulationId, int runNumber, bool showMessage)
  {
    CorridorAnalysisWindow.AsyncLoadState stateMachine = new CorridorAnalysisWindow.AsyncLoadState();
    stateMachine.builder = AsyncTaskMethodBuilder<bool>.Create();
    stateMachine.window = this;
    stateMachine.simulationId = simulationId;
    stateMachine.runNumber = runNumber;
    stateMachine.showMessage = showMessage;
    stateMachine.state = -1;
    stateMachine.builder.Start<CorridorAnalysisWindow.AsyncLoadState>(ref stateMachine);
    return stateMachine.builder.Task;
  }

  private sealed partial class DelegateCache
  {
    /// <summary>
    /// A count is known by its name: the retry leaves out every count of the first attempt.
    /// </summary>
    internal string GetMatcherKey(SequenceMatcher matcher) => matcher.Name;

    internal int GetCorridorId(FreewayCorridorDefinition corridor) => corridor.Id;
  }

  /// <summary>
  /// Starts the background runner: triggerButton is disabled while computation runs on the thread
  /// pool; onResult gets its result (a persisted run only while the view it started on is still
  /// shown), onCancel runs when it is cancelled and onError gets any other failure.
  /// </summary>
  [AsyncStateMachine(typeof(CorridorAnalysisWindow.BackgroundTaskState<>))]
  [DebuggerStepThrough]
  private Task RunInBackground<TResult>(System.Windows.Controls.Button triggerButton, Func<IProgress<int>, CancellationToken, TResult> computation, Action<TResult> onResult, bool persistResult, Action onCancel, Action<Exception> onError)
  {
    CorridorAnalysisWindow.BackgroundTaskState<TResult> stateMachine = new CorridorAnalysisWindow.BackgroundTaskState<TResult>();
    stateMachine.builder = AsyncTaskMethodBuilder.Create();
    stateMachine.window = this;
    stateMachine.triggerButton = triggerButton;
    stateMachine.computation = computation;
    stateMachine.onResult = onResult;
    stateMachine.persistResult = persistResult;
    stateMachine.onCancel = onCancel;
    stateMachine.onError = onError;
    stateMachine.state = -1;
    stateMachine.builder.Start<CorridorAnalysisWindow.BackgroundTaskState<TResult>>(ref stateMachine);
    return stateMachine.builder.Task;
  }

  /// <summary>
  /// Picks the vehicle class remembered by id when it is among the candidates; otherwise the
  /// candidate with the lowest rank, the first one in list order among equal ranks. No candidates
  /// give null.
  /// </summary>
  private static SignalSettings SelectPreferredVehicleClass(IEnumerable<SignalSettings> candidates, int? preferredId, Func<SignalSettings, int> rank)
  {
    List<SignalSettings> list = candidates.Where(candidate => candidate != null).ToList();
    if (preferredId.HasValue)
    {
      SignalSettings preferred = list.FirstOrDefault(candidate => candidate.ID == preferredId.Value);
      if (preferred != null)
        return preferred;
    }
    return list.Select((candidate, index) => new { candidate, index })
               .OrderBy(entry => rank(entry.candidate))
               .ThenBy(entry => entry.index)
               .Select(entry => entry.candidate)
               .FirstOrDefault();
  }

  /// <summary>
  /// The zone view's rows changed (the zone list or its search filter): the shown-of-total zone
  /// count follows.
  /// </summary>
  private void OnCorridorZoneViewChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
  {
    this.UpdateSummaryText();
  }
}
