/*
 * Holds the nested helper types of the main window. Most are small closures: each captures an
 * owner window, network or record and exposes one method that serves as a delegate, such as a
 * filter, a label resolver, a dialog factory, a navigation action or a save action. Three classes
 * implement IAsyncStateMachine and carry the long-running workflows. ProcessFileStateMachine loads
 * the current network file, runs an analysis under a progress dialog and then reloads the network.
 * VolumeCalculationStateMachine builds routings and runs a demand volume calculation on a worker
 * thread with progress and cancellation. RefreshState fetches the latest version off the UI thread
 * and prompts the user; the owner's busy flags and progress calls keep these workflows from
 * overlapping.
 */
using ActiproSoftware.Windows.Controls.Navigation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Views{
public sealed partial class MainWindow2 : System.Windows.Window
{
   /// <summary>
   /// Ctrl+K: reloads the network and runs the coding checks (ProcessFileStateMachine).
   /// </summary>
   private void RefreshAllAsync()
   {
      MainWindow2.ProcessFileStateMachine stateMachine = new MainWindow2.ProcessFileStateMachine();
      stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
      stateMachine.Owner = this;
      stateMachine.State = -1;
      stateMachine.Builder.Start(ref stateMachine);
   }

   /// <summary>
   /// Ctrl+U: builds routings and calculates the demand volumes (VolumeCalculationStateMachine).
   /// </summary>
   private void OnRunDiagnosticsAsync(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
   {
      MainWindow2.VolumeCalculationStateMachine stateMachine = new MainWindow2.VolumeCalculationStateMachine();
      stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
      stateMachine.Sender = sender;
      stateMachine.Args = e;
      stateMachine.Owner = this;
      stateMachine.State = -1;
      stateMachine.Builder.Start(ref stateMachine);
   }

   /// <summary>
   /// Checks for a newer version off the UI thread and prompts the user (RefreshState).
   /// </summary>
   private void RefreshDrawingsAsync(bool silent)
   {
      MainWindow2.RefreshState stateMachine = new MainWindow2.RefreshState();
      stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
      stateMachine.Silent = silent;
      stateMachine.Owner = this;
      stateMachine.State = -1;
      stateMachine.Builder.Start(ref stateMachine);
   }

   private sealed partial class ContextHolder
   {
      /// <summary>
      /// Reads the nullable value for Owner through ValueGetter and writes it back through
      /// ValueSetter; a null reading is written as 0 by GetValueOrDefault.
      /// </summary>
      public void ApplyValue()
      {
         this.Accessors.ValueSetter(this.Owner, this.Accessors.ValueGetter(this.Owner).GetValueOrDefault());
      }
   }
   /// <summary>
   /// Binds a window and a path so that a handler with the routed-event signature can open that
   /// path as a recent file; the sender and the event arguments are ignored.
   /// </summary>
   private sealed class OpenPageClosure
   {
      public MainWindow2 Owner;
      public string PagePath;
      public void OpenPage(object sender, System.Windows.RoutedEventArgs e)
      {
         this.Owner.OpenRecentFile(this.PagePath);
      }
   }
   private sealed class CorridorFilterClosure
   {
      public VHelper.FreewayCorridorDefinition Corridor;
      public MainWindow2.CorridorContext Context;
      /// <summary>
      /// Rejects null records before reading any field, then keeps only records of the captured
      /// corridor whose StartTime equals Context.Index; with Index 3, a record of that corridor
      /// with StartTime 2 is dropped.
      /// </summary>
      public bool MatchesCorridor(VHelper.CorridorODMEResultRecord a)
      {
         return a != null && a.CorridorId == this.Corridor.Id && a.StartTime == this.Context.Index;
      }
   }
   private sealed partial class NetworkCheckClosure
   {
      public MainWindow2 Owner;
      public VHelper.VISSIMNetwork Network;
      public string FilePath;
      /// <summary>
      /// The network test is by reference, so a reloaded copy of the same file fails it. Both
      /// changeTracker.lvp() and LinkEvalIterators.apjf for this network and path must also be
      /// false.
      /// </summary>
      public bool IsNetworkReady()
      {
         bool free = true;
         this.IsSessionFreeAside(ref free);
         return this.Owner.NetworkHost.GetNetwork2() == this.Network && free;
      }
   }
   /// <summary>
   /// Resumes according to State: 0 means suspended on the network load, 1 means suspended on the
   /// reload, -1 means running and -2 means finished.
   /// </summary>
   private sealed class ProcessFileStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
   {
      public int State;
      public System.Runtime.CompilerServices.AsyncVoidMethodBuilder Builder;
      public MainWindow2 Owner;
      /// <summary>
      /// Snapshot of the network, path, folder and project file taken at start, so checks made
      /// after each await compare against the launch values rather than whatever the window holds
      /// by then.
      /// </summary>
      private MainWindow2.FileContext2 Context;
      /// <summary>
      /// Load failure held back so that the analysis and status steps still run; when it is set, it
      /// is reported in place of the reload.
      /// </summary>
      private System.Exception PendingError;
      private System.Exception CapturedError;
      private System.Exception DialogError;
      private System.Exception ReportError;
      /// <summary>
      /// One awaiter field serves both awaits, because only one of them is ever pending at a time.
      /// </summary>
      private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
      void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
      {
         int num = this.State;
         try
         {
            bool run = true;
            // Casting to uint makes every state other than 0 and 1 count as a fresh start,
            // including -1; resumptions skip the guards and the setup.
            if ((uint) num > 1u)
            {
               this.Context = new MainWindow2.FileContext2();
               this.Context.Owner = this.Owner;
               // When any guard trips, run stays false and the method ends without calling
               // BeginProgress, so no cleanup is owed.
               if (this.Owner._IsCalcVolumeBusy || this.Owner.IsImportBusy() || this.Owner.HasActiveProgress() || AppInfo2.zzi(0.1) || !MessageDialogs.EnsureNetworkLoaded(this.Owner, this.Owner.NetworkHost.GetNetwork2()))
               {
                  run = false;
               }
               else
               {
                  this.Context.Network = this.Owner.NetworkHost.GetNetwork2();
                  this.Context.FilePath = this.Owner.CurrentFilePath;
                  this.Context.Folder = string.IsNullOrWhiteSpace(this.Context.FilePath) ? null : Path.GetDirectoryName(this.Context.FilePath);
                  this.Context.ProjectFile = this.Owner.VHelperFile;
                  // BeginProgress and SetBusy(true) are paired with EndProgress and SetBusy(false) in
                  // the outer finally.
                  this.Owner.BeginProgress();
                  this.Owner.resultsPanel.SetBusy(true);
                  this.PendingError = null;
               }
            }
            if (run)
            {
               try
               {
                  try
                  {
                     System.Runtime.CompilerServices.TaskAwaiter reloadAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                     bool awaitReload = false;
                     // A state of 1 skips the load and analysis and goes straight to the reload
                     // result.
                     if (num != 1)
                     {
                        System.Runtime.CompilerServices.TaskAwaiter loadAwaiter;
                        try
                        {
                           if (num != 0)
                           {
                              loadAwaiter = this.Owner.LoadNetworkAsync(this.Context.Network, this.Context.FilePath).GetAwaiter();
                              if (!loadAwaiter.IsCompleted)
                              {
                                 // Records state 0 and the awaiter, then asks the builder to call
                                 // MoveNext again on completion. It returns while num is 0, so no
                                 // finally cleanup runs during the suspension.
                                 this.State = num = 0;
                                 this.Awaiter = loadAwaiter;
                                 MainWindow2.ProcessFileStateMachine self = this;
                                 this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, MainWindow2.ProcessFileStateMachine>(ref loadAwaiter, ref self);
                                 return;
                              }
                           }
                           else
                           {
                              loadAwaiter = this.Awaiter;
                              this.Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                              this.State = num = -1;
                           }
                           // GetResult rethrows a load exception. The catch below stores it
                           // instead of letting it end the method.
                           loadAwaiter.GetResult();
                        }
                        catch (Exception ex)
                        {
                           this.CapturedError = ex;
                           this.PendingError = this.CapturedError;
                        }
                        // Rechecked after the await: if the user switched network or file
                        // meanwhile, all later steps are skipped except the final cleanup.
                        bool proceed = this.Owner.IsCurrentNetwork(this.Context.Network, this.Context.FilePath);
                        if (proceed)
                        {
                           this.Owner.ClearIssuePanel();
                           try
                           {
                              try
                              {
                                 // ImportNetwork turns a string-reporting callback into an
                                 // AnalysisState; ApplyImportResult runs a Task on that state with the
                                 // same callback. The dialog drives both.
                                 ProgressDialog.ShowTaskProgress<AnalysisState>(this.Owner, RuntimeGuard.Lookup(1924487216), Path.GetFileName(this.Context.FilePath), RuntimeGuard.Lookup(1924487190), new Func<Action<string>, AnalysisState>(this.Context.ImportNetwork), new Func<AnalysisState, Action<string>, Task>(this.Context.ApplyImportResult));
                              }
                              catch (Exception ex)
                              {
                                 // The error is shown only while the same network and path are
                                 // still current. Clearing proceed skips the status message and
                                 // the reload.
                                 this.DialogError = ex;
                                 if (this.Owner.IsCurrentNetwork(this.Context.Network, this.Context.FilePath))
                                 {
                                    MessageDialogs.ShowError(this.Owner, RuntimeGuard.Lookup(1924487275) + this.DialogError.Message);
                                 }
                                 proceed = false;
                              }
                           }
                           finally
                           {
                              // This runs whether the dialog succeeded or threw. It is skipped
                              // only while the method is suspended.
                              if (num < 0)
                              {
                                 if (this.Owner.IsCurrentNetwork(this.Context.Network, this.Context.FilePath))
                                 {
                                    this.Owner.RefreshIssuePanel();
                                 }
                              }
                           }
                        }
                        if (proceed && this.Owner.IsCurrentNetwork(this.Context.Network, this.Context.FilePath))
                        {
                           // Networks with error messages go to ShowCheckResults(true, false); otherwise a
                           // status message naming the file is shown, with 4 passed to
                           // ShowStatusMessage.
                           if (this.Context.Network.ErrorMessages.Count > 0)
                           {
                              this.Owner.ShowCheckResults(true, false);
                           }
                           else
                           {
                              this.Owner.ShowStatusMessage(RuntimeGuard.Lookup(1924487607) + Path.GetFileName(this.Context.FilePath) + RuntimeGuard.Lookup(1924545334), 4);
                           }
                           // A stored load failure is reported here, and the reload is then not
                           // attempted.
                           if (this.PendingError != null)
                           {
                              this.Owner.ReportNetworkLoadFailure(this.Context.Network, this.PendingError);
                           }
                           else
                           {
                              reloadAwaiter = this.Owner.ReloadNetworkAsync(this.Context.Network, this.Context.FilePath, false).GetAwaiter();
                              if (!reloadAwaiter.IsCompleted)
                              {
                                 // Second suspension point: state 1 sends the next MoveNext
                                 // straight to the reload result.
                                 this.State = num = 1;
                                 this.Awaiter = reloadAwaiter;
                                 MainWindow2.ProcessFileStateMachine self = this;
                                 this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, MainWindow2.ProcessFileStateMachine>(ref reloadAwaiter, ref self);
                                 return;
                              }
                              // The reload finished synchronously, but GetResult must still run so
                              // that any exception surfaces.
                              awaitReload = true;
                           }
                        }
                     }
                     else
                     {
                        reloadAwaiter = this.Awaiter;
                        this.Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                        this.State = num = -1;
                        awaitReload = true;
                     }
                     if (awaitReload)
                     {
                        reloadAwaiter.GetResult();
                     }
                  }
                  catch (Exception ex)
                  {
                     // Catches reload failures and anything else thrown above. They are reported
                     // only if the network and path are still current.
                     this.ReportError = ex;
                     if (this.Owner.IsCurrentNetwork(this.Context.Network, this.Context.FilePath))
                     {
                        this.Owner.ReportNetworkLoadFailure(this.Context.Network, this.ReportError);
                     }
                  }
               }
               finally
               {
                  // Runs once the method is no longer suspended, after success or failure alike.
                  // It ends progress, clears the panel's busy state and updates the issue summary.
                  if (num < 0)
                  {
                     this.Owner.EndProgress();
                     this.Owner.resultsPanel.SetBusy(false);
                     this.Owner.UpdateIssueSummary();
                  }
               }
            }
         }
         catch (Exception exception)
         {
            // Exceptions that escape go to AsyncVoidMethodBuilder.SetException, which raises them
            // on the captured synchronization context.
            this.State = -2;
            this.Context = null;
            this.PendingError = null;
            this.Builder.SetException(exception);
            return;
         }
         // Drops the context and the stored error so the finished instance holds no network
         // references.
         this.State = -2;
         this.Context = null;
         this.PendingError = null;
         this.Builder.SetResult();
      }
      [DebuggerHidden]
      void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
      {
      }
   }
   private sealed class NullableCountHolder
   {
      public MainWindow2 Owner;
      public int? Count;
   }
   private sealed class IntervalSetterClosure
   {
      public SignalTargetKind Target;
      /// <summary>
      /// The window is passed in rather than captured, so one instance forwards the captured target
      /// with value b to whichever window's map it is given, as the map's active object (the kind
      /// and id GetActiveKind/GetActiveId give back to the window's own selection sync).
      /// </summary>
      public void SetInterval(MainWindow2 a, long b)
      {
         a.NetworkHost.SetActiveObject(this.Target, b);
      }
   }
   /// <summary>
   /// States: 0 means suspended on the worker task, -1 means running and -2 means finished; any
   /// other value starts a new run.
   /// </summary>
   private sealed partial class VolumeCalculationStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
   {
      public int State;
      public System.Runtime.CompilerServices.AsyncVoidMethodBuilder Builder;
      public object Sender;
      public System.Windows.Input.ExecutedRoutedEventArgs Args;
      public MainWindow2 Owner;
      private MainWindow2.CalcContext Context;
      /// <summary>
      /// ErrorMessages.Count taken before the calculation and passed to ShowRemainingErrors afterwards together
      /// with a label.
      /// </summary>
      private int ErrorCount;
      /// <summary>
      /// Set only when the worker returns without cancellation or error; it gates the view refresh
      /// and the warning.
      /// </summary>
      private bool Completed;
      private string Warning;
      private System.Exception Error;
      private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
      void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
      {
         int num = this.State;
         try
         {
            bool run = true;
            if (num != 0)
            {
               this.Context = new MainWindow2.CalcContext();
               this.Context.Owner = this.Owner;
               if (this.Owner._IsCalcVolumeBusy || this.Owner.IsImportBusy() || AppInfo2.zzi(0.1) || this.Owner.NetworkHost.GetNetwork2() == null)
               {
                  run = false;
               }
               else if (this.Owner.VHelperFile.InputEndTime <= this.Owner.VHelperFile.WorkingPeriodStartTime)
               {
                  MessageBox.Show(this.Owner, RuntimeGuard.Lookup(1924487027), RuntimeGuard.Lookup(1924487298), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                  run = false;
               }
               else
               {
                  this.Owner.changeTracker.RefreshRoutingStartTimes();
                  // Builds one routing for the working period up to the input end time, then
                  // derives the routing set from it and the file's options.
                  this.Context.Source = RoutingBuilder.BuildRouting(this.Owner.NetworkHost.GetNetwork2(), this.Owner.VHelperFile.WorkingPeriodStartTime, this.Owner.VHelperFile.InputEndTime);
                  this.Context.Sources = RoutingBuilder.BuildRoutings(this.Owner.NetworkHost.GetNetwork2(), this.Context.Source, FileOptions2.FromFile(this.Owner.VHelperFile));
                  this.ErrorCount = this.Owner.NetworkHost.GetNetwork2().ErrorMessages.Count;
                  this.Owner.BusyProgressBar.Value = 0.0;
                  // busyOperation comes from changeTracker.GetLookupTable().AddJob for the volume task, and its GetCancellationToken()
                  // supplies the cancellation token. The finally block disposes it and sets it to
                  // null.
                  this.Owner.busyOperation = this.Owner.changeTracker.GetLookupTable().AddJob(TaskKind.VolumeCalculation, RuntimeGuard.Lookup(1924487398), true);
                  this.Context.Token = this.Owner.busyOperation.GetCancellationToken();
                  this.Owner.ClearIssuePanel();
                  // The Progress<int> is created on the UI thread, so the worker's reports reach
                  // ReportValue through the captured synchronization context.
                  this.Context.Progress = new Progress<int>(new Action<int>(this.Context.ReportValue));
                  this.Completed = false;
                  // With CalcVolumeBySegment set, the navigation graph is built on the UI thread
                  // before the worker starts.
                  this.Context.Incremental = this.Owner.VHelperFile.CalcVolumeBySegment;
               }
            }
            if (run)
            {
               try
               {
                  try
                  {
                     System.Runtime.CompilerServices.TaskAwaiter awaiter;
                     if (num != 0)
                     {
                        if (this.Context.Incremental)
                        {
                           this.Owner.NetworkHost.GetNetwork2().EnsureNavigationGraphBuilt();
                        }
                        // If the token is already cancelled before the task starts, the task ends
                        // cancelled and GetResult throws OperationCanceledException.
                        awaiter = Task.Run(new Action(this.Context.RunCalculation), this.Context.Token).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                           // Suspends with state 0; num is 0 on return, so the cleanup in finally
                           // waits for the resumption.
                           this.State = num = 0;
                           this.Awaiter = awaiter;
                           MainWindow2.VolumeCalculationStateMachine self = this;
                           this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, MainWindow2.VolumeCalculationStateMachine>(ref awaiter, ref self);
                           return;
                        }
                     }
                     else
                     {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                        this.State = num = -1;
                     }
                     awaiter.GetResult();
                     this.Completed = true;
                  }
                  catch (OperationCanceledException)
                  {
                  }
                  catch (Exception ex)
                  {
                     this.Error = ex;
                     MessageDialogs.ShowError(this.Owner, this.Error.Message);
                  }
               }
               finally
               {
                  if (num < 0)
                  {
                     // Runs after the worker ends by any path. It releases the task handle,
                     // refreshes issues and passes the earlier error count to ShowRemainingErrors.
                     this.Owner.busyOperation.Dispose();
                     this.Owner.busyOperation = null;
                     this.Owner.RefreshIssuePanel();
                     this.Owner.ShowRemainingErrors(RuntimeGuard.Lookup(1924487385), this.ErrorCount);
                  }
               }
               if (this.Completed)
               {
                  this.Owner.RefreshNetworkView();
                  // The network may be gone by now; a null network or a null warning shows
                  // nothing.
                  this.Warning = this.Owner.NetworkHost.GetNetwork2()?.DemandVolumeWarning;
                  if (this.Warning != null)
                  {
                     MessageDialogs.ShowWarning(this.Owner, this.Warning);
                  }
               }
            }
         }
         catch (Exception exception)
         {
            this.State = -2;
            this.Context = null;
            this.Warning = null;
            this.Builder.SetException(exception);
            return;
         }
         this.State = -2;
         this.Context = null;
         this.Warning = null;
         this.Builder.SetResult();
      }
      [DebuggerHidden]
      void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
      {
      }
   }
   private sealed class NetworkLabelClosure
   {
      public NetworkEditor Editor;
      public MainWindow2.LabelContext Context;
      public string GetLabel(NetworkEditor.ParkingLotData a)
      {
         // Passes the lot together with Context.Lot's ID, or 0 when Lot is null, to the editor's
         // Resolve.
         return this.Editor.Resolve(a, this.Context.Lot?.ID ?? 0L);
      }
   }
   private sealed class TravelTimeViewClosure
   {
      public NetworkEditor.TravelTimeData Data;
      public VHelper.TravelTimeMeasurement Measurement;
      /// <summary>
      /// Creates a TravelTimeContext that links back to this closure and the editor, and hands its
      /// label and value functions to the dialog.
      /// </summary>
      public SegmentEditDialog CreateTravelTimeView(NetworkEditor a, VHelper.VISSIMNetwork b)
      {
         MainWindow2.TravelTimeContext context = new MainWindow2.TravelTimeContext();
         context.View = this;
         context.Editor = a;
         return new SegmentEditDialog(b, this.Data, new Func<NetworkEditor.TravelTimeData, string>(context.GetLabel), new Func<NetworkEditor.TravelTimeData, double>(context.GetValue));
      }
   }
   private sealed class ConflictAreaClosure
   {
      public LinkSettings Area;
      public bool MatchesArea(VHelper.ConflictCrossingOverride a)
      {
         return a.ConflictAreaID == this.Area.ID;
      }
   }
   private sealed class LinkLabelClosure
   {
      public NetworkEditor Editor;
      public MainWindow2.LinkContext Context;
      public string GetLinkLabel(NetworkEditor.VehicleAttributeData a)
      {
         return this.Editor.Resolve(a, this.Context.Decision?.ID ?? 0L);
      }
   }
   private sealed class NetworkContext
   {
      public VHelper.VISSIMNetwork Network;
      /// <summary>
      /// Keeps measurements whose start link matches a, ordered ascending by DelegateCache.GetStartLinkPos.
      /// The key delegate is stored in a static field on first use and reused afterwards. The query
      /// is lazy and reads TravelTimeMeasurements.Values when enumerated.
      /// </summary>
      public IEnumerable<VHelper.TravelTimeMeasurement> GetTravelTimes(long a)
      {
         MainWindow2.StartLinkFilter filter = new MainWindow2.StartLinkFilter();
         filter.LinkId = a;
         return Enumerable.OrderBy<VHelper.TravelTimeMeasurement, double>(Enumerable.Where<VHelper.TravelTimeMeasurement>(this.Network.TravelTimeMeasurements.Values, new Func<VHelper.TravelTimeMeasurement, bool>(filter.Matches)), MainWindow2.DelegateCache.StartLinkPosSelector ?? (MainWindow2.DelegateCache.StartLinkPosSelector = new Func<VHelper.TravelTimeMeasurement, double>(MainWindow2.DelegateCache.Instance.GetStartLinkPos)));
      }
   }
   private sealed class SavedDataKindsClosure
   {
      public VHelper.SavedDataKinds Kinds;
      public bool HasKinds(VHelper.SavedDataKinds a)
      {
         // Every bit of a must be set in Kinds, and a must not be zero. With Kinds 0b0110, a =
         // 0b0010 matches, a = 0b0011 does not, and a = 0 never matches.
         return a != 0 && (this.Kinds & a) == a;
      }
   }
   private sealed class SaveDataClosure
   {
      public string FilePath;
      public CompressedPackage Package;
      public void Save()
      {
         // Wraps the save in a parameterless method so it can be passed where an Action is
         // expected.
         NetworkDatabase.SaveProjectRecord(this.FilePath, this.Package);
      }
   }
   private sealed class ErrorContext
   {
      public string Message;
      public MainWindow2.DialogContext Dialog;
      public void ShowFileDialog()
      {
         // Shows the message through ErrorDialog, using Owner and Error from the shared dialog
         // context.
         ErrorDialog.ShowError(this.Dialog.Owner, this.Message, this.Dialog.Error);
      }
   }
   private sealed class ActionEntry
   {
      public Func<MainWindow2, long?> ValueGetter;
      public Action<MainWindow2, long> ValueSetter;
      public Action<MainWindow2> Reset;
      /// <summary>
      /// Defaults to ActionGate.Always, so an entry carries no restriction unless one is assigned.
      /// </summary>
      public MainWindow2.ActionGate Gate = MainWindow2.ActionGate.Always;
   }
   private sealed partial class FileContext2
   {
      public VHelper.VISSIMNetwork Network;
      public string Folder;
      public VHelper.VHelperFile ProjectFile;
      public MainWindow2 Owner;
      public string FilePath;
   }
   private sealed class NetworkObjectClosure
   {
      public MainWindow2 Owner;
      public VehicleInput2 Entity;
      /// <summary>
      /// Selects the network-objects tab and scope first. When the map has a route of the
      /// decision (a non-zero route ID beside the decision ID it was given, SetRouteRange), the
      /// browser selects that route of the entity, a static routing decision; otherwise it selects
      /// the entity alone.
      /// </summary>
      public void ApplyNetworkObjects()
      {
         this.Owner.SelectPanelTab(MainWindow2.DataLoadMode.NetworkObjects);
         this.Owner.NetworkBrowser.ActiveScope = ScopeKind.NetworkObjects;
         long linkId = this.Owner.NetworkHost.GetRouteEndId();
         if (linkId != 0L)
         {
            this.Owner.NetworkBrowser.SelectRoute(this.Entity.ID, linkId, ZoneType.Static, true);
            return;
         }
         this.Owner.NetworkBrowser.SelectItem(this.Entity);
      }
   }
   private sealed class NavigationPageClosure
   {
      public MainWindow2 Owner;
      public string PagePath;
      public string PaneName;
      public void NavigatePage()
      {
         this.Owner.OpenRecentFile(this.PagePath);
      }
      public bool MatchesPane(NavigationPane a)
      {
         // Uses string ==, so the pane name must match exactly and case-sensitively.
         return a.Name == this.PaneName;
      }
   }
   private sealed class RuleLabelClosure
   {
      public NetworkEditor.LinkData Rule;
      public LaneRecord Writer;
      public RoadEditor CreateLabelProvider(NetworkEditor a, VHelper.VISSIMNetwork b)
      {
         MainWindow2.ObjectNameContext nameContext = new MainWindow2.ObjectNameContext();
         nameContext.Labels = this;
         nameContext.Catalog = a;
         // Wraps this closure and the catalog in an ObjectNameContext whose ResolveName supplies
         // labels to the RoadEditor.
         return new RoadEditor(b, this.Rule, new Func<NetworkEditor.LinkData, string>(nameContext.ResolveName));
      }
   }
   private sealed class RuleViewClosure
   {
      public NetworkEditor.RouteOptions Rule;
      public Intersection Settings;
      public RouteOptionsDialog CreateRuleView(NetworkEditor a, VHelper.VISSIMNetwork b)
      {
         MainWindow2.RefNameContext nameContext = new MainWindow2.RefNameContext();
         nameContext.Selection = this;
         nameContext.Catalog = a;
         // Builds a RefNameContext over this selection and catalog; its ResolveName supplies names
         // to the dialog.
         return new RouteOptionsDialog(this.Rule, new Func<NetworkEditor.RouteOptions, string>(nameContext.ResolveName));
      }
   }
   private sealed class LogClosure
   {
      public string Path;
      public MainWindow2 Owner;
      public void Log()
      {
         // Only Path is captured. The current file path and network are read when Log runs, not
         // when the closure was created.
         this.Owner.LoadNetworkInVissim(this.Owner.CurrentFilePath, this.Owner.NetworkHost.GetNetwork2(), this.Path);
      }
   }
   private sealed class ZoneLabelClosure
   {
      public NetworkEditor Network;
      public MainWindow2.SignalHeadLabelFactory Context;
      public string GetZoneLabel(NetworkEditor.SignalHeadSettings a)
      {
         // Resolves the label using Context.SignalHead's ID, or 0 when SignalHead is null.
         return this.Network.Resolve(a, this.Context.SignalHead?.ID ?? 0L);
      }
   }
   private sealed class NodeLabelClosure2
   {
      public NetworkEditor Editor;
      public MainWindow2.NodeContext Context;
      public string GetNodeLabel(NetworkEditor.PriorityRuleData a)
      {
         // Resolves the label using Context.Rule's ID, or 0 when Rule is null.
         return this.Editor.Resolve(a, this.Context.Rule?.ID ?? 0L);
      }
   }
   private sealed class IdResetClosure
   {
      public MainWindow2 Owner;
      public long Id;
      public void ResetById()
      {
         // Selects the browser's vehicle input group whose number is the map's selected id.
         this.Owner.NetworkBrowser.SelectGroupByNumber(this.Id);
      }
   }
   private sealed class UpdateOptions
   {
      public bool Silent;
   }
   private sealed class ErrorClosure
   {
      public MainWindow2 Owner;
      public string Message;
      public void ShowError()
      {
         // Passes the captured message to OpenNetworkFile.
         this.Owner.OpenNetworkFile(this.Message);
      }
   }
   private sealed class BusyContext
   {
      public MainWindow2 Owner;
      public string Message;
      public Action<string> Callback;
      public void ShowAndNotify()
      {
         // Opens first, then reports the same string to Callback; a null Callback is skipped.
         this.Owner.OpenNetworkFile(this.Message);
         this.Callback?.Invoke(this.Message);
      }
   }
   private sealed class RefreshState : System.Runtime.CompilerServices.IAsyncStateMachine
   {
      public int State;
      public System.Runtime.CompilerServices.AsyncVoidMethodBuilder Builder;
      public bool Silent;
      public MainWindow2 Owner;
      private MainWindow2.UpdateOptions Options;
      /// <summary>
      /// Stays null when the fetch fails, which later leads to the message shown when no version
      /// could be found.
      /// </summary>
      private System.Version LatestVersion;
      private MainWindow2.FetchContext Fetcher;
      private System.Version FetchedVersion;
      private System.Exception FetchError;
      private MessageBoxResult FirstChoice;
      private MessageBoxResult SecondChoice;
      private System.Exception CheckError;
      private System.Runtime.CompilerServices.TaskAwaiter<System.Version> Awaiter;
      void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
      {
         int num = this.State;
         try
         {
            bool run = true;
            if (num != 0)
            {
               this.Options = new MainWindow2.UpdateOptions();
               this.Options.Silent = this.Silent;
               // isPendingUpdate marks a check in flight: a second call while one is running returns at once.
               // The finally clears it once the method is not suspended.
               if (this.Owner.isPendingUpdate)
               {
                  run = false;
               }
               else
               {
                  this.Owner.isPendingUpdate = true;
               }
            }
            if (run)
            {
               try
               {
                  try
                  {
                     System.Runtime.CompilerServices.TaskAwaiter<System.Version> awaiter;
                     if (num != 0)
                     {
                        this.Fetcher = new MainWindow2.FetchContext();
                        this.Fetcher.Options = this.Options;
                        // The settings value is copied onto the fetcher before the worker starts,
                        // so the worker never reads settings itself.
                        this.Fetcher.UseLegacyFormat = VHelper.Properties.Settings.Default.FireBaseServer;
                        // The version request runs on the thread pool. The await resumes on the
                        // captured context, so the dialogs below run on the UI thread.
                        awaiter = Task.Run<System.Version>(new Func<System.Version>(this.Fetcher.ResolveVersion)).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                           this.State = num = 0;
                           this.Awaiter = awaiter;
                           MainWindow2.RefreshState self = this;
                           this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<System.Version>, MainWindow2.RefreshState>(ref awaiter, ref self);
                           return;
                        }
                     }
                     else
                     {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<System.Version>);
                        this.State = num = -1;
                     }
                     this.FetchedVersion = awaiter.GetResult();
                     this.LatestVersion = this.FetchedVersion;
                     this.FetchedVersion = null;
                     this.Fetcher = null;
                  }
                  catch (Exception ex)
                  {
                     // A failed fetch is logged and treated as "no version known" rather than
                     // rethrown.
                     this.FetchError = ex;
                     AppUtilities.Log.Warn(this.FetchError, RuntimeGuard.Lookup(1924487668));
                     this.LatestVersion = null;
                  }
               }
               finally
               {
                  if (num < 0)
                  {
                     this.Owner.isPendingUpdate = false;
                  }
               }
               // If the window has been unloaded meanwhile, no prompt is shown.
               if (this.Owner.IsLoaded)
               {
                  try
                  {
                     // The failure message and the up-to-date message appear only when
                     // Options.Silent is true; a newer version is announced either way.
                     if (this.LatestVersion == null)
                     {
                        if (this.Options.Silent)
                        {
                           MessageDialogs.ShowInfo(this.Owner, RuntimeGuard.Lookup(1924487658));
                        }
                     }
                     else if (AppInfo2.assemblyVersion.CompareTo(this.LatestVersion) < 0)
                     {
                        this.FirstChoice = MessageDialogs.ShowMessage(this.Owner, RuntimeGuard.Lookup(1924487628) + this.LatestVersion.ToString(3) + RuntimeGuard.Lookup(1924487483) + Environment.NewLine + RuntimeGuard.Lookup(1924487431), MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk, MessageBoxResult.None);
                        // Yes starts the looked-up target through Process.Start, Cancel turns off
                        // the startup check and saves settings, and No does nothing.
                        if (this.FirstChoice == MessageBoxResult.Yes)
                        {
                           Process.Start(RuntimeGuard.Lookup(1924487519));
                        }
                        else if (this.FirstChoice == MessageBoxResult.Cancel)
                        {
                           VHelper.Properties.Settings.Default.CheckUpdateStartUp = false;
                           VHelper.Properties.Settings.Default.Save();
                        }
                     }
                     else if (this.Options.Silent)
                     {
                        this.SecondChoice = MessageDialogs.ShowMessage(this.Owner, RuntimeGuard.Lookup(1924487831) + Environment.NewLine + RuntimeGuard.Lookup(1924487926), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.None);
                        // Cancel here also turns off the startup check and persists the change.
                        if (this.SecondChoice == MessageBoxResult.Cancel)
                        {
                           VHelper.Properties.Settings.Default.CheckUpdateStartUp = false;
                           VHelper.Properties.Settings.Default.Save();
                        }
                     }
                  }
                  catch (Exception ex)
                  {
                     // Failures while comparing or prompting are logged. When Silent is set, the
                     // same message used for a failed fetch is shown.
                     this.CheckError = ex;
                     AppUtilities.Log.Warn(this.CheckError, RuntimeGuard.Lookup(1924487875));
                     if (this.Options.Silent)
                     {
                        MessageDialogs.ShowInfo(this.Owner, RuntimeGuard.Lookup(1924487658));
                     }
                  }
               }
            }
         }
         catch (Exception exception)
         {
            // Clears the options and the version before handing the exception to the builder.
            this.State = -2;
            this.Options = null;
            this.LatestVersion = null;
            this.Builder.SetException(exception);
            return;
         }
         this.State = -2;
         this.Options = null;
         this.LatestVersion = null;
         this.Builder.SetResult();
      }
      [DebuggerHidden]
      void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
      {
      }
   }
}
}
