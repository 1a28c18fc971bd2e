/*
 * Moved aside from the corridor analysis window's parts (out of the build). Each piece below stands
 * here unchanged, as a local function inside the partial method that the window calls in its place
 * (the stand-ins are declared in CorridorAnalysisWindow.StandIns.cs). The comment above each piece
 * names the part it came from and the compiler's reasons: a type whose file is out of the build
 * (CorridorBuilder3, BottleneckEditorWindow(2), SpeedHeatmapWindow, CorridorReport,
 * CorridorOdmeEstimator), a member that stands nowhere, or an obfuscated member with no single
 * candidate.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;
using System;
using VHelper;

namespace Views
{
partial class CorridorAnalysisWindow
{
        // Moved aside from CorridorAnalysisWindow.cs: the corridor model (CorridorBuilder3, whose file is out of the build)
        private global::CorridorBuilder3 corridorBuilder;

        // Moved aside from CorridorAnalysisWindow.OdmeSetup.cs: CreateReportWindow builds a BottleneckEditorWindow2 (out of the build)
		/// <summary>
		/// The report context holds this window and the arterial-demand flag, and its methods are
		/// passed to the report window as callbacks. FitCountHoursToEstimate defaults to true when
		/// there is no corridor or bottleneck.
		/// </summary>
		internal BottleneckEditorWindow2 CreateReportWindow(RoutingContext context, CorridorSection section, bool includeArterialDemand)
		{
			ReportWindowContext reportContext = new ReportWindowContext();
			reportContext.window = this;
			reportContext.useAlternate = includeArterialDemand;
			return new BottleneckEditorWindow2(SelectedCorridor, context, section, FreewayAnalysis.ffh(GetNetwork(), VHelperFile), reportContext.GetNameFromRow, reportContext.GetLabelFromRow, reportContext.IsInRange, reportContext.LoadSelectedRow, SelectedCorridor?.Bottleneck?.FitCountHoursToEstimate ?? true, ApplyFitCountHours, reportContext.BuildSegmentSelection, ApplyFitRawCounts, reportContext.ApplyRecord);
		}

        // Moved aside from CorridorAnalysisWindow.CorridorList.cs: GetCorridorModel builds and caches the CorridorBuilder3 model (out of the build; its xoc stands nowhere)
        /// <summary>
        /// Builds the model lazily and caches it until corridorBuilder is cleared. If building throws, the
        /// error is logged and an empty CorridorBuilder3 is cached instead.
        /// </summary>
        private CorridorBuilder3 GetCorridorModel() { if (corridorBuilder == null) { try { corridorBuilder = CorridorBuilder3.xoc(GetNetwork(), VHelperFile, Corridors.ToList()); } catch (System.Exception g) { DiagnosticLog.Warn(g, "Unable to aggregate the current VISSIM network data"); corridorBuilder = new CorridorBuilder3(); } } return corridorBuilder; }

        // Moved aside from CorridorAnalysisWindow.CorridorList.cs: SelectedCorridorDescription reads the corridor model (CorridorBuilder3, out of the build)
        partial void DescribeSelectedCorridorAside(ref string __result) { __result = SelectedCorridor == null ? "No selected corridor" : GetCorridorModel().DescribeLinks(SelectedCorridor, Corridors.ToList()); }

        // Moved aside from CorridorAnalysisWindow.CorridorList.cs: SelectedCorridorHandoffs reads the corridor model (CorridorBuilder3, out of the build)
        partial void BuildSelectedCorridorHandoffsAside(ref System.Collections.Generic.List<VHelper.CorridorHandoffRow> __result) { __result = GetCorridorModel().BuildHandoffRows(SelectedCorridor, Corridors.ToList()); }

}

// ==== CorridorAnalysisWindow.FileLoading.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.FileLoading.cs, a statement of OnSettingsPropertyChanged: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for '__n5340b81367db3dd06047ed82'
        partial void OnSettingsPropertyChangedAside1()
        {
            GetAnalysisContext().__n5340b81367db3dd06047ed82();
        }

        // From CorridorAnalysisWindow.FileLoading.cs, a statement of LoadCorridors: moved aside unchanged because
        //   CS0103: The name 'FreewayCorridorValidator' does not exist in the current context
        partial void NormalizeCorridorAside(VHelper.FreewayCorridorDefinition corridor, ref bool changed)
        {
            if (FreewayCorridorValidator.NormalizeCorridor(corridor))
                    {
                        changed = true;
                    }
        }

        // From CorridorAnalysisWindow.FileLoading.cs, a statement of LoadCorridors: moved aside unchanged because
        //   CS0103: The name 'FreewayConnectorSequences' does not exist in the current context
        partial void ApplyCorridorSequencesAside(VHelper.FreewayCorridorDefinition corridor, ref bool changed)
        {
            if (FreewayConnectorSequences.ApplyCorridorSequences(corridor))
                    {
                        changed = true;
                    }
        }

        // From CorridorAnalysisWindow.FileLoading.cs, a statement of LoadVehicleClasses: moved aside unchanged because
        //   CS1061: 'SignalSettings' does not contain a definition for 'CalculateTransitShare'
        partial void AddVehicleClassesAside(VHelper.VISSIMNetwork vissimNetwork)
        {
            foreach (SignalSettings item in from vehicleClass in vissimNetwork.VehicleClasses.Values
                                                where vehicleClass.CalculateTransitShare
                                                orderby vehicleClass.freewayRoadwayBackgroundColor
                                                select vehicleClass)
                {
                    VehicleClasses.Add(item);
                }
        }


}
// ==== CorridorAnalysisWindow.ClearingAndPredicates.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.ClearingAndPredicates.cs, a statement of RefreshAfterApply: moved aside unchanged because
        //   CS1061: 'NetworkSession' does not contain a definition for 'GetController'
        partial void RefreshAfterApplyAside1()
        {
            GetNetworkSession().GetController().Refresh();
        }

}
// ==== CorridorAnalysisWindow.OdmeRun.cs
partial class CorridorAnalysisWindow {
partial class CalibrationRequest {
        // From CorridorAnalysisWindow.OdmeRun.cs, a statement of RefreshRouting: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for '__n1315a5926771000d2b7bd9f1'
        partial void RefreshRoutingAside1()
        {
            Owner.GetAnalysisContext().__n1315a5926771000d2b7bd9f1();
        }

        // From CorridorAnalysisWindow.OdmeRun.cs, a statement of RefreshRouting: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for '__n5340b81367db3dd06047ed82'
        partial void RefreshRoutingAside2()
        {
            Owner.GetAnalysisContext().__n5340b81367db3dd06047ed82();
        }

}
}
// ==== CorridorAnalysisWindow.OdmeRun.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.OdmeRun.cs, OnAnalyzeClick: moved aside unchanged because
        //   CS0246: The type or namespace name 'CorridorAssignmentContext' could not be found
        //   CS1061: 'CorridorAnalysisWindow.DelegateCache' does not contain a definition for 'amfx'
        //   CS0117: 'CorridorAnalysisWindow.DelegateCache' does not contain a definition for 'amah'
        partial void OnAnalyzeClickAside(object sender, RoutedEventArgs e)
        {
            OnAnalyzeClick(sender, e);
            async void OnAnalyzeClick(object sender, RoutedEventArgs e)          {
            // The context is created up front but is filled and used only on the freeway path.
            var context = new CorridorAssignmentContext();
            context.Owner = this;

            if (CompareAllCorridors)
            {
                await RunAnalysisAsync();
                return;
            }

            if (IsArterialCorridor)
            {
                if (!ShowRunningMessageIfBusy(RuntimeGuard.Lookup(1924441982)))
                {
                    RunOdme();
                }
                return;
            }

            // When AppInfo2.zzi(0.1) returns true the handler stops without showing a message.
            if (AppInfo2.zzi(0.1))
            {
                return;
            }

            if (ShowRunningMessageIfBusy(RuntimeGuard.Lookup(1924441982)))
            {
                return;
            }

            // The network is checked before the corridor and file selection, so a missing network
            // is reported even when nothing is selected.
            context.Network = GetNetwork();
            if (context.Network == null)
            {
                MessageBox.Show(this, RuntimeGuard.Lookup(1924404506), RuntimeGuard.Lookup(1924441982), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (SelectedCorridor == null || VHelperFile == null)
            {
                ShowAnalysisWarning();
                return;
            }

            // When building the paths fails, the handler returns without showing a message of its
            // own.
            if (!TryBuildCorridorPaths(context.Network, out CorridorPathSet pathSet, true))
            {
                return;
            }

            IEnumerable<FreewayPathRecord> paths = pathSet.Paths;
            // A null path list is treated as empty. The filter delegate is created on first use,
            // stored in DelegateCache.amah and reused on later clicks.
            context.Paths = (paths ?? Enumerable.Empty<FreewayPathRecord>())
                .Where(DelegateCache.amah ?? (DelegateCache.amah = new Func<FreewayPathRecord, bool>(DelegateCache.PredicateHost.amfx)))
                .ToList();
            if (context.Paths.Count == 0)
            {
                MessageBox.Show(this, RuntimeGuard.Lookup(1924443123), RuntimeGuard.Lookup(1924441982), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Results are reset only after every check has passed, so a rejected click keeps the
            // earlier results on screen.
            ResetResults();
            context.Corridor = SelectedCorridor;
            // Index and Total hold the working-period start and end, and the span between them is
            // passed as the third argument. For example, a start of 900 and an end of 4500 give a
            // span of 3600.
            context.Index = VHelperFile.WorkingPeriodStartTime;
            context.Total = GetEndTime();
            context.Zones = FreewayVolumeCalculator.SplitTimeIntervals(context.Index, context.Total, context.Total - context.Index);
            // The work delegate receives a progress reporter and a cancellation token. The close
            // button, the start and failure callbacks, and the result callback that receives the
            // finished list are all handed over with it.
            await RunInBackground<List<RoutePlanBundle>>(
                CloseButton,
                new Func<IProgress<int>, CancellationToken, List<RoutePlanBundle>>(context.BuildResults),
                new Action<List<RoutePlanBundle>>(context.ApplyResults),
                false,
                new Action(context.ShowStarted),
                new Action<Exception>(context.ShowFailure));
        }
        }

}
// ==== CorridorAnalysisWindow.AsyncWorkflows.cs
partial class CorridorAnalysisWindow {
partial class AsyncLoadState {
        // From CorridorAnalysisWindow.AsyncWorkflows.cs, ExecuteRun: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'RunOptimizationAsync'
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'CheckFeasibilityAsync'
        partial void ExecuteRunAside(int currentState, ref bool result, ref bool __result)
        {
            __result = ExecuteRun(currentState, out result);
            bool ExecuteRun(int currentState, out bool result)      {
      result = false;
      try
      {
        TaskAwaiter<bool> awaiter;
        AsyncLoadState machine;
        // State 0 resumes the arterial optimization; the stored awaiter is cleared and the state
        // is set to running before its result is read.
        if (currentState == 0)
        {
          awaiter = boolAwaiter;
          boolAwaiter = default(TaskAwaiter<bool>);
          state = -1;
          aluy = awaiter.GetResult();
          result = aluy;
          return true;
        }
        if (currentState == 1)
        {
          awaiter = boolAwaiter;
          boolAwaiter = default(TaskAwaiter<bool>);
          state = -1;
          aluz = awaiter.GetResult();
          result = aluz;
          return true;
        }
        // State 2 resumes the Fratar job; its result is handled the same way as when the job
        // finishes synchronously.
        if (currentState == 2)
        {
          TaskAwaiter<FratarResult> pending = itemAwaiter;
          itemAwaiter = default(TaskAwaiter<FratarResult>);
          state = -1;
          result = CompleteFratar(pending);
          return true;
        }
        // Only the export branch fills the runner's settings and progress; the other two branches
        // never use it.
        executionData = new CorridorAnalysisWindow.ProgressRunner();
        // Arterial corridors always take the optimization path, even when HOT demand could be
        // used.
        if (window.IsArterialCorridor)
        {
          awaiter = window.RunOptimizationAsync(demandContext.simulationId, demandContext.runNumber).GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            // The state and awaiter are stored before the continuation is registered so the
            // resumed MoveNext can find them. An already completed task is read at once instead.
            state = 0;
            boolAwaiter = awaiter;
            machine = this;
            builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
            return false;
          }
          aluy = awaiter.GetResult();
          result = aluy;
          return true;
        }
        if (window.CanUseHotDemand())
        {
          awaiter = window.CheckFeasibilityAsync(demandContext.simulationId, demandContext.runNumber, showMessage).GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            state = 1;
            boolAwaiter = awaiter;
            machine = this;
            builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
            return false;
          }
          aluz = awaiter.GetResult();
          result = aluz;
          return true;
        }
        // On success, alur and executionData.settings hold the export and its settings, and both
        // are needed later by EvaluateResult; on failure alus holds the message shown.
        if (!window.TryExportDemand(out alur, out executionData.settings, out alus))
        {
          result = window.FailWithMessage(alus, showMessage, RuntimeGuard.Lookup(1924445010), MessageBoxImage.Exclamation, null);
          return true;
        }
        // Progress<T> captures the current synchronization context here, so progress reported by
        // the background job reaches demandContext.ReportProgress through that context.
        executionData.progress = new Progress<Dimensions>(new Action<Dimensions>(demandContext.ReportProgress));
        // RunJob runs on a thread-pool thread via Task.Run.
        TaskAwaiter<FratarResult> fratarAwaiter = Task.Run<FratarResult>(new Func<FratarResult>(executionData.RunJob)).GetAwaiter();
        if (!fratarAwaiter.IsCompleted)
        {
          state = 2;
          itemAwaiter = fratarAwaiter;
          machine = this;
          builder.AwaitUnsafeOnCompleted(ref fratarAwaiter, ref machine);
          return false;
        }
        result = CompleteFratar(fratarAwaiter);
        return true;
      }
      catch (Exception ex)
      {
        // Every failure is logged as a warning with the classLabel prefix, then shown; the task result
        // is whatever FailWithMessage returns.
        caughtException = ex;
        AppUtilities.Log.Warn(caughtException, classLabel + RuntimeGuard.Lookup(1924445802));
        // showAsWarning is true only for arterial corridors whose exception message contains a fixed marker
        // text (ordinal, case-sensitive match). It switches both the caption and the icon from
        // error to exclamation.
        showAsWarning = window.IsArterialCorridor && caughtException.Message.IndexOf(RuntimeGuard.Lookup(1924445767), StringComparison.Ordinal) >= 0;
        result = window.FailWithMessage(RuntimeGuard.Lookup(1924445494) + caughtException.Message, showMessage, showAsWarning ? RuntimeGuard.Lookup(1924446120) : RuntimeGuard.Lookup(1924445010), showAsWarning ? MessageBoxImage.Exclamation : MessageBoxImage.Hand, caughtException.Message);
        return true;
      }
    }
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, CompleteFratar: moved aside unchanged because
        //   CS1061: 'CorridorMatrices' does not contain a definition for 'GetCalibrationResult'
        // (only ExecuteRun, aside above, calls it)
    /// <summary>
    /// Reads the job output and evaluates it against the export and settings, then branches on the
    /// mode kind. Failed and Invalid show a message, Aborted hands over to FailOdmeRun and returns
    /// false, and any other kind loads, stores and reports the result matrix.
    /// </summary>
    private bool CompleteFratar(TaskAwaiter<FratarResult> awaiter)
    {
      alva = awaiter.GetResult();
      alut = alva;
      alva = null;
      processResult = FratarRunner.EvaluateResult(alur, executionData.settings, alut);
      item = processResult.GetModeKind();
      switch (item)
      {
        // Failed passes the output name as the message detail and builds its caption around classLabel.
        case ModeKind.Failed:
          return window.FailWithMessage(processResult.GetSettingsName(), showMessage, string.Concat(RuntimeGuard.Lookup(1924607911), classLabel, RuntimeGuard.Lookup(1924445705)), MessageBoxImage.Exclamation, processResult.GetOutputName());
        // Aborted shows no message box here and makes the task result false.
        case ModeKind.Aborted:
          window.FailOdmeRun(processResult.GetSettingsName());
          return false;
        case ModeKind.Invalid:
          return window.FailWithMessage(processResult.GetSettingsName(), showMessage, RuntimeGuard.Lookup(1924445010), MessageBoxImage.Exclamation, null);
        default:
          aluv = processResult.GetImportOptions();
          // Zone names come from the calibration result of the export settings, while values and
          // targets come from the evaluated import options.
          resultBuilder = executionData.settings.GetCalibrationResult();
          window.LoadResultMatrix(resultBuilder.GetNames(), aluv.Values, aluv.RowTargets(), aluv.ColumnTargets());
          // The tab switch is skipped when there is no VolumeTabs control.
          if (window.VolumeTabs != null)
            window.VolumeTabs.SelectedItem = window.ResultMatrixTab;
          resultStatus = processResult.GetSettingsName();
          // The stored record keeps the convergence flag, the iteration count and the largest row,
          // column and relative differences; the settings name serves as both the stored note and
          // the status text.
          window.StoreOdmeResult(resultBuilder.GetNames(), aluv.Values, aluv.RowTargets(), aluv.ColumnTargets(), aluv.Converged(), aluv.Iterations(), aluv.MaxRowDifference(), aluv.MaxColumnDifference(), aluv.MaxRelativeDifference(), resultStatus);
          window.ODMEResultMatrixStatus = resultStatus;
          window.ReportStepProgress(demandContext.simulationId, demandContext.runNumber, 100, classLabel + RuntimeGuard.Lookup(1924445821));
          return true;
      }
    }


}
}
// ==== CorridorAnalysisWindow.AsyncWorkflows.cs
partial class CorridorAnalysisWindow {
partial class PathApplyContext {
        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of ApplyNetworkResults: moved aside unchanged because
        //   CS1061: 'NetworkViewControl' does not contain a definition for 'Refresh'
        partial void ApplyNetworkResultsAside1()
        {
            this.owner.GetNetworkView().Refresh();
        }

}
}
// ==== CorridorAnalysisWindow.AsyncWorkflows.cs
partial class CorridorAnalysisWindow {
partial class ApplyStateMachine {
        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of RunAnalysis: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'BuildCongestionSection'
        partial void RunAnalysisAside1()
        {
            this.owner.GetNetworkSession().GetCache().SetSettings(this.owner.BuildCongestionSection(this.network, this.splitInput.Segments, (IList<CorridorSegmentInfo>) this.segmentList, this.splitResult.Item2, (IReadOnlyDictionary<int, FactorSet>) this.splitInput.Factors));
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of RunAnalysis: moved aside unchanged because
        //   CS1061: 'LookupState' does not contain a definition for 'WithSettings'
        partial void RunAnalysisAside2()
        {
            this.owner.GetNetworkView().TryCreateMainVisual(this.network, ImportMode.CongestionDiagram, this.owner.VHelperFile, (IList<VHelper.FreewaySegment>) null, this.owner.GetNetworkSession().GetCache().GetReadOnlyItems(), (IReadOnlyList<CorridorSegmentInfo>) this.segmentList, (ItemCollection2) null, true, this.owner.CreateSelectionState().WithSettings(this.owner.GetNetworkSession().GetCache().GetSettings()));
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of RunAnalysis: moved aside unchanged because
        //   CS1061: 'NetworkViewControl' does not contain a definition for 'Refresh'
        partial void RunAnalysisAside3()
        {
            this.owner.GetNetworkView().Refresh();
        }

}
}
// ==== CorridorAnalysisWindow.AsyncWorkflows.cs
partial class CorridorAnalysisWindow {
partial class AssignSegmentsStateMachine {
        // From CorridorAnalysisWindow.AsyncWorkflows.cs, Begin: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'odmeSettings'
        //   CS0117: 'CorridorAnalyzer' does not contain a definition for 'PrepareZones'
        //   CS0117: 'CorridorAnalyzer' does not contain a definition for 'AdjustVolumes'
        partial void BeginAside(ref bool __result)
        {
            Begin();
            __result = true;
            void Begin()
            {
              this.flag = new CorridorAnalysisWindow.DemandClassFlag();
              this.flag.isHot = this.owner.SelectedCorridorDemandClass == VHelper.CorridorDemandClass.HOT;
              if (!this.owner.LoadCorridorZones(false) || this.owner.odmeSettings == null)
                throw new InvalidOperationException(RuntimeGuard.Lookup(1924444607));
              this.zones = this.owner.GetDisplayZones(true);
              CorridorAnalyzer.PrepareZones((IList<NetworkElement>) this.zones);
              this.zoneVolumes = this.owner.ComputeZoneVolumes();
              CorridorAnalyzer.AdjustVolumes(this.flag.isHot, (IDictionary<int, double>) this.zoneVolumes);
              this.importContext = this.flag.isHot ? (ImportContext) null : new ImportContext();
              this.owner.ReportStepProgress(this.simulationId, this.runNumber, 10, RuntimeGuard.Lookup(1924444646) + (this.flag.isHot ? RuntimeGuard.Lookup(1924554388) : RuntimeGuard.Lookup(1924554413)) + RuntimeGuard.Lookup(1924444638));
              // hasReported is never reset during a run, so the retry attempt below happens at most once
              // per run.
              this.hasReported = false;
            }
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of Advance: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'odmeSettings'
        //   CS1061: 'CorridorAnalyzer' does not contain a definition for 'BuildScenario'
        partial void AdvanceAside1()
        {
            this.scenario = this.owner.CreateOdmeRunner().BuildScenario(this.zones, this.providerContext.ViewMode.isHot, this.owner.HasEligibleDemandPaths(), (IDictionary<int, double>) this.zoneVolumes, this.matchers, this.owner.odmeSettings, new Func<MatrixResult>(this.owner.BuildHotDemandSnapshot), this.importContext);
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of Advance: moved aside unchanged because
        //   CS0117: 'CorridorAnalyzer' does not contain a definition for 'FindMissingNames'
        partial void AdvanceAside2()
        {
            this.missingNames = this.importContext == null ? new List<string>() : CorridorAnalyzer.FindMissingNames(this.scenario, this.importContext.Lanes, (IList<NetworkElement>) this.zones);
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of Advance: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'odmeSettings'
        //   CS1061: 'CorridorAnalyzer' does not contain a definition for 'BuildScenario'
        partial void AdvanceAside3()
        {
            this.runContext.path = this.owner.CreateOdmeRunner().BuildScenario(this.zones, this.runContext.runner.ViewMode.isHot, this.owner.HasEligibleDemandPaths(), (IDictionary<int, double>) this.zoneVolumes, this.owner.GetOdmeResultsForDisplay(), this.owner.odmeSettings, new Func<MatrixResult>(this.owner.BuildHotDemandSnapshot), this.retryContext);
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of Advance: moved aside unchanged because
        //   CS0117: 'CorridorAnalyzer' does not contain a definition for 'SelectExclusion'
        partial void AdvanceAside4()
        {
            this.importContext.SeenNames.Add(CorridorAnalyzer.SelectExclusion(this.scenario, this.importContext.Lanes).Name);
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of Finish: moved aside unchanged because
        //   CS0117: 'CorridorAnalyzer' does not contain a definition for 'ApplyResult'
        partial void FinishAside1()
        {
            CorridorAnalyzer.ApplyResult(this.scenario, this.result, this.flag.isHot, (IList<NetworkElement>) this.zones, (IEnumerable<SequenceMatcher>) this.matchers);
        }

        // From CorridorAnalysisWindow.AsyncWorkflows.cs, a statement of Finish: moved aside unchanged because
        //   CS1503: Argument 1: cannot convert from 'System.Collections.Generic.List<string>' to 'System.Collections.Generic.IList<NetworkElement>'
        partial void FinishAside2()
        {
            this.owner.ShowOdResults(this.scenario.GetNames(), CorridorAnalyzer.TrimResult(this.result, this.zones.Count));
        }

}
}
// ==== CorridorAnalysisWindow.BackgroundRuns.cs
partial class CorridorAnalysisWindow {
partial class OdmeRunContext {
        // From CorridorAnalysisWindow.BackgroundRuns.cs, ApplyAnalysis: moved aside unchanged because
        //   CS0117: 'CorridorBuilder' does not contain a definition for 'BuildSegments'
        partial void ApplyAnalysisAside(Tuple<List<List<SegmentLaneSet>>, FlowAssignment> analysis)
        {
            ApplyAnalysis(analysis);
            void ApplyAnalysis(Tuple<List<List<SegmentLaneSet>>, FlowAssignment> analysis)              {
                List<List<SegmentLaneSet>> segments = analysis.Item1;
                assignment = analysis.Item2;
                int segmentIndex = 0;
                int corridorIndex = 0;
                // pathGroups must line up index for index with resultCorridors, and their combined
                // size must match the number of segment lists. For example, groups of 2 and 1
                // paths give corridor 0 segments[0] and [1], and corridor 1 segments[2].
                while (corridorIndex < resultCorridors.Count)
                {
                    List<RoutePlanBundle> list = new List<RoutePlanBundle>();
                    foreach (FreewayPathRecord path in pathGroups[corridorIndex])
                    {
                        list.Add(new RoutePlanBundle(path, segments[segmentIndex++]));
                    }
                    // Each corridor's route bundles are built into segments at the run interval,
                    // then passed with results and the corridor to AssignCorridorName.
                    CorridorAnalysisWindow.AssignCorridorName(results, resultCorridors[corridorIndex], CorridorBuilder.BuildSegments(network, resultCorridors[corridorIndex], list, interval, null));
                    corridorIndex++;
                }
                completed = true;
            }
        }

}
}
// ==== CorridorAnalysisWindow.BackgroundRuns.cs
partial class CorridorAnalysisWindow {
partial class ReportWindowContext {
        // From CorridorAnalysisWindow.BackgroundRuns.cs, LoadSelectedRow: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'TryBuildRoutingContext'
        partial void LoadSelectedRowAside(ref Tuple<RoutingContext, CorridorSection> __result)
        {
            __result = LoadSelectedRow();
            Tuple<RoutingContext, CorridorSection> LoadSelectedRow()              {
                using (window.StartBackgroundTask(LocalizedStrings.GetString(1924442377)))
                {
                    CorridorSection section;
                    string message;
                    RoutingContext context = window.TryBuildRoutingContext(out section, out message, useAlternate);
                    return (context != null) ? Tuple.Create(context, section) : null;
                }
            }
        }

}
}
// ==== CorridorAnalysisWindow.BackgroundRuns.cs
partial class CorridorAnalysisWindow {
partial class MatrixInputContext {
        // From CorridorAnalysisWindow.BackgroundRuns.cs, Validate: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'streetLightOdMatrix'
        partial void ValidateAside(ref bool __result)
        {
            __result = Validate();
            bool Validate()              {
                // Null selections become empty strings, so a null value and a whitespace value
                // both fail the check below.
                string dayType = window.SelectedStreetLightODDayType ?? string.Empty;
                string dayPart = window.SelectedStreetLightODDayPart ?? string.Empty;
                if (string.IsNullOrWhiteSpace(dayType) || string.IsNullOrWhiteSpace(dayPart))
                {
                    return window.ShowOdError(request, LocalizedStrings.GetString(1924442298), true);
                }
                // A matrix that exists but is invalid is rebuilt as well, not only a missing one.
                if (window.streetLightOdMatrix == null || !window.streetLightOdMatrix.IsValid())
                {
                    window.RebuildStreetLightOdMatrix();
                }
                // If the matrix is still null after the rebuild, the current ODMatrixStatus text
                // is reported, with false as the last argument instead of true.
                return window.streetLightOdMatrix != null || window.ShowOdError(request, window.ODMatrixStatus, false);
            }
        }

        // From CorridorAnalysisWindow.BackgroundRuns.cs, BuildMatrixData: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'streetLightOdMatrix'
        partial void BuildMatrixDataAside(ref Tuple<IList<string>, double[,]> __result)
        {
            __result = BuildMatrixData();
            Tuple<IList<string>, double[,]> BuildMatrixData()              {
                return new Tuple<IList<string>, double[,]>(window.streetLightOdMatrix.GetZoneNames(), window.streetLightOdMatrix.GetValues());
            }
        }

}
}
// ==== CorridorAnalysisWindow.CompareAll.cs
partial class CorridorAnalysisWindow {
partial class CellEditContext {
        // From CorridorAnalysisWindow.CompareAll.cs, RemoveCorridorPaths: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow.DelegateCache' does not contain a definition for 'FilterPath'
        partial void RemoveCorridorPathsAside()
        {
            RemoveCorridorPaths();
            void RemoveCorridorPaths()          {
            FreewayCorridorDefinition corridor = this.Owner.FindCorridorForPath(this.Path);
            bool isArterial = corridor?.CorridorType == CorridorType.Arterial;
            if (this.Path != null && !isArterial)
            {
                this.Path.ParentEntryConnectorID = null;
                this.Path.ParentExitConnectorID = null;
            }
            if (!isArterial)
            {
                if (this.Path?.PathType == FreewayPathType.GeneralPurpose)
                {
                    foreach (FreewayPathDefinition path in corridor.Paths.Where(DelegateCache.PredicateHost.FilterPath))
                        this.Owner.ValidatePathForCorridor(path);
                }
                else
                {
                    this.Owner.ValidatePathForCorridor(this.Path);
                }
            }
            // The links are reselected only when the edited path is the one currently selected.
            if (this.Path == this.Owner.SelectedPath)
                this.Owner.SelectPathLinks();
            this.Owner.RefreshViews(true, false, true);
        }
        }

}
}
// ==== CorridorAnalysisWindow.CompareAll.cs
partial class CorridorAnalysisWindow {
partial class TurnMovementContext {
        // From CorridorAnalysisWindow.CompareAll.cs, MatchesMovement: moved aside unchanged because
        //   CS1061: 'RoadLink' does not contain a definition for 'GetFromElementId'
        //   CS1061: 'RoadLink' does not contain a definition for 'GetToElementId'
        partial void MatchesMovementAside(ArterialTurnMovementCode code, ref bool __result)
        {
            __result = MatchesMovement(code);
            bool MatchesMovement(ArterialTurnMovementCode code)          {
            // A null code matches every row. Otherwise the node and both element ids must all
            // match, because && binds tighter than ||.
            return code == null || code.NodeId == this.Row.NodeId && code.FromElementId == this.Row.Movement.GetFromElementId() && code.ToElementId == this.Row.Movement.GetToElementId();
        }
        }

}
}
// ==== CorridorAnalysisWindow.OdmeSetup.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.OdmeSetup.cs, a statement of RefreshZoneResults: moved aside unchanged because
        //   CS1501: No overload for method 'rpa' takes 4 arguments
        partial void RefreshZoneResultsAside1()
        {
            CreateOdmeRunner().rpa(CorridorODZones, HasEligibleDemandPaths(), zoneNamesById, ComputeZoneVolumes);
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, a statement of ReapplyOdmeResults: moved aside unchanged because
        //   CS7036: There is no argument given that corresponds to the required parameter 'file' of 'CorridorAnalyzer.rpa(VISSIMNetwork, IEnumerable<FreewayCorridorDefinition>, VHelperFile)'
        partial void ReapplyOdmeResultsAside1()
        {
            CreateOdmeRunner().rpa(CorridorODZones, odPairFilter);
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, a statement of OnTurnMovementRowClick: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for 'ꓸ'
        partial void OnTurnMovementRowClickAside1()
        {
            GetAnalysisContext().ꓸ();
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, PrepareNetworkData: moved aside unchanged because
        //   CS1061: 'ImportBuffer' does not contain a definition for 'snv'
        //   CS1061: 'ImportBuffer' does not contain a definition for 'snw'
        //   CS7036: There is no argument given that corresponds to the required parameter 'corridors' of 'CorridorAnalyzer.rpa(VISSIMNetwork, IEnumerable<FreewayCorridorDefinition>, VHelperFile)'
        partial void PrepareNetworkDataAside(ref List<NetworkElement> __result)
        {
            __result = PrepareNetworkData();
            List<NetworkElement> PrepareNetworkData()  		{
			// These empties are overwritten below; they matter only if building the plan throws,
			// in which case the fields end up empty rather than holding earlier values.
			exportEntries = new List<ExportEntry>();
			searchCriteria = new List<SearchCriteria>();
			connectorRecords = new List<ResultBuffer>();
			planNodeIds = new HashSet<long>();
			VISSIMNetwork network = GetNetwork();
			ImportBuffer o = CorridorBuilder2.BuildCorridorPlan(network, VHelperFile, SelectedCorridor, Corridors, null);
			exportEntries = o.GetExportEntries();
			searchCriteria = o.GetSearchCriteria();
			connectorRecords = o.GetResultBuffers();
			planNodeIds = o.snv();
			planLinkIds = o.snw();
			arterialMappingStatus = CorridorAnalyzer.rpa(o);
			return o.GetElements();
		}
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, ComputeZoneVolumes: moved aside unchanged because
        //   CS1503: Argument 1: cannot convert from 'System.Collections.ObjectModel.ObservableCollection<NetworkElement>' to 'VHelper.VISSIMNetwork'
        //   CS1503: Argument 2: cannot convert from 'System.Collections.Generic.Dictionary<int, string>' to 'System.Collections.Generic.IEnumerable<VHelper.FreewayCorridorDefinition>'
        //   CS1615: Argument 3 may not be passed with the 'out' keyword
        //   CS0029: Cannot implicitly convert type 'VHelper.VHelperFile' to 'string'
        partial void ComputeZoneVolumesAside(ref Dictionary<int, double> __result)
        {
            __result = ComputeZoneVolumes();
            Dictionary<int, double> ComputeZoneVolumes()  		{
			zoneNamesById.Clear();
			Dictionary<int, double> result = CreateOdmeRunner().rpa(CorridorODZones, zoneNamesById, out var signature);
			arterialSourceSignature = signature;
			return result;
		}
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, GetOdmeResultsForDisplay: moved aside unchanged because
        //   CS1061: 'CorridorAnalyzer' does not contain a definition for 'ObservedFlowRows'
        partial void GetOdmeResultsForDisplayAside(ref List<SequenceMatcher> __result)
        {
            __result = GetOdmeResultsForDisplay();
            List<SequenceMatcher> GetOdmeResultsForDisplay()  		{
			try
			{
				return CreateOdmeRunner().ObservedFlowRows();
			}
			catch (ArterialFlowException ex)
			{
				SelectObservedFlow(ex.GetDefinition());
				throw;
			}
		}
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, RefreshTurnMovementRows: moved aside unchanged because
        //   CS1061: 'CorridorAnalyzer' does not contain a definition for 'ArterialTurnRows'
        //   CS1061: 'ArterialTurnMovementRow' does not contain a definition for 'HasObservedCount'
        //   CS1061: 'ArterialTurnMovementRow' does not contain a definition for 'HasEffectiveCount'
        //   CS1061: 'ArterialTurnMovementRow' does not contain a definition for 'HasMissingHistoricalData'
        partial void RefreshTurnMovementRowsAside()
        {
            RefreshTurnMovementRows();
            void RefreshTurnMovementRows()  		{
			foreach (VHelper.ArterialTurnMovementRow item in turnMovementRows)
			{
				item.PropertyChanged -= OnTurnMovementPropertyChanged;
			}
			List<VHelper.ArterialTurnMovementRow> list = new List<VHelper.ArterialTurnMovementRow>();
			if (IsArterialCorridor && SelectedCorridor != null && odPairFilter != null && GetNetwork() != null)
			{
				try
				{
					list = CreateOdmeRunner().ArterialTurnRows(GetZonesForDemandClass(CorridorDemandClass.GeneralPurpose, true), odPairFilter);
				}
				catch (InvalidOperationException ex)
				{
					DiagnosticLog.Warn(ex, RuntimeGuard.Lookup(1924447773));
				}
			}
			turnMovementRows = list;
			foreach (VHelper.ArterialTurnMovementRow item2 in list)
			{
				item2.PropertyChanged += OnTurnMovementPropertyChanged;
			}
			NotifyPropertyChanged(RuntimeGuard.Lookup(1924447843));
			// Counts rows with observed counts, rows with effective counts, and rows missing
			// historical data; these feed the title and the hint.
			int num = list.Count((VHelper.ArterialTurnMovementRow row) => row.HasObservedCount);
			int num2 = list.Count((VHelper.ArterialTurnMovementRow row) => row.HasEffectiveCount);
			int num3 = list.Count((VHelper.ArterialTurnMovementRow row) => row.HasMissingHistoricalData);
			if (detailTitleText != null)
			{
				// An empty list gives a blank title. Otherwise the observed count is followed by a
				// singular or plural suffix; for example, 1 observed and 0 effective gives just
				// "1" plus the singular text, with no effective segment.
				detailTitleText.Text = ((list.Count == 0) ? string.Empty : (num.ToString() + ((num == 1) ? RuntimeGuard.Lookup(1924448179) : RuntimeGuard.Lookup(1924447808)) + ((num2 > 0) ? (RuntimeGuard.Lookup(1924542309) + num2.ToString() + RuntimeGuard.Lookup(1924448163)) : string.Empty)));
			}
			if (detailHintText != null)
			{
				// Distinct node ids are sorted ascending for the hint. Each plural suffix is
				// dropped when its count is exactly 1.
				List<long> list2 = list.Select((VHelper.ArterialTurnMovementRow row) => row.NodeId).Distinct().OrderBy((long nodeId) => nodeId).ToList();
				detailHintText.Text = ((list.Count == 0) ? RuntimeGuard.Lookup(1924448052) : string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924448147), new object[7]
				{
					num,
					(num == 1) ? string.Empty : RuntimeGuard.Lookup(1924535211),
					(list2.Count == 1) ? string.Empty : RuntimeGuard.Lookup(1924535211),
					string.Join(RuntimeGuard.Lookup(1924542309), list2),
					num2,
					num3,
					(num3 == 1) ? string.Empty : RuntimeGuard.Lookup(1924535211)
				}));
			}
		}
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, OnTurnMovementPropertyChanged: moved aside unchanged because
        //   CS1061: 'RoadLink' does not contain a definition for 'kwx'
        //   CS1061: 'RoadLink' does not contain a definition for 'kxh'
        //   CS1061: 'RoadLink' does not contain a definition for 'kxi'
        partial void OnTurnMovementPropertyChangedAside(object sender, PropertyChangedEventArgs e)
        {
            OnTurnMovementPropertyChanged(sender, e);
            void OnTurnMovementPropertyChanged(object sender, PropertyChangedEventArgs e)  		{
			if (!(e.PropertyName != RuntimeGuard.Lookup(1924560008)) && sender is VHelper.ArterialTurnMovementRow arterialTurnMovementRow && arterialTurnMovementRow.Movement != null && SelectedCorridor != null)
			{
				TurnMovementContext context = new TurnMovementContext();
				context.Row = arterialTurnMovementRow;
				string text = ((!(arterialTurnMovementRow.Code == RuntimeGuard.Lookup(1924556743))) ? (arterialTurnMovementRow.Code ?? string.Empty) : string.Empty);
				// The code list is created on first use.
				if (SelectedCorridor.TurnMovementCodes == null)
				{
					SelectedCorridor.TurnMovementCodes = new List<VHelper.ArterialTurnMovementCode>();
				}
				SelectedCorridor.TurnMovementCodes.RemoveAll(context.MatchesMovement);
				if (!string.Equals(text, arterialTurnMovementRow.Movement.kwx, StringComparison.Ordinal))
				{
					SelectedCorridor.TurnMovementCodes.Add(new VHelper.ArterialTurnMovementCode
					{
						NodeId = arterialTurnMovementRow.NodeId,
						FromElementId = arterialTurnMovementRow.Movement.kxh(),
						ToElementId = arterialTurnMovementRow.Movement.kxi(),
						Code = text
					});
				}
				WindowStatus = RuntimeGuard.Lookup(1924536473) + arterialTurnMovementRow.NodeId + RuntimeGuard.Lookup(1924448097) + arterialTurnMovementRow.FromRoad + RuntimeGuard.Lookup(1924554000) + arterialTurnMovementRow.ToRoad + RuntimeGuard.Lookup(1924553741) + ((text.Length == 0) ? RuntimeGuard.Lookup(1924448090) : (text + RuntimeGuard.Lookup(1924545334)));
				RefreshAfterEdit();
			}
		}
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, UpdateObservedFlowSummary: moved aside unchanged because
        //   CS1061: 'ArterialObservedFlowDefinition' does not contain a definition for 'HasEnteredTarget'
        //   CS1061: 'ArterialObservedFlowDefinition' does not contain a definition for 'IsTargetEstimated'
        //   CS1061: 'ArterialObservedFlowDefinition' does not contain a definition for 'IsTargetMissing'
        partial void UpdateObservedFlowSummaryAside()
        {
            UpdateObservedFlowSummary();
            void UpdateObservedFlowSummary()  		{
			if (aljg == null && observedFlowCountText == null)
			{
				return;
			}
			List<VHelper.ArterialObservedFlowDefinition> list = ((SelectedCorridor?.ArterialObservedFlows) ?? new ObservableCollection<VHelper.ArterialObservedFlowDefinition>()).Where((VHelper.ArterialObservedFlowDefinition flow) => flow.HasEnteredTarget).ToList();
			int num = list.Count((VHelper.ArterialObservedFlowDefinition flow) => flow.IsTargetEstimated);
			int num2 = list.Count((VHelper.ArterialObservedFlowDefinition flow) => flow.IsTargetMissing);
			if (aljg != null)
			{
				aljg.Text = list.Count + RuntimeGuard.Lookup(1924431888) + num2 + RuntimeGuard.Lookup(1924530603) + num + RuntimeGuard.Lookup(1924431884);
			}
			if (observedFlowCountText != null)
			{
				observedFlowCountText.Text = list.Count + RuntimeGuard.Lookup(1924431995);
			}
		}
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, BuildOdmeResults: moved aside unchanged because
        //   CS1061: 'CorridorAnalyzer' does not contain a definition for 'BuildArterialSeed'
        //   CS1501: No overload for method 'rpa' takes 4 arguments
        //   CS1501: No overload for method 'rpa' takes 5 arguments
        partial void BuildOdmeResultsAside(FlowAssignment assignment, ref List<CountComparison2> __result)
        {
            __result = BuildOdmeResults(assignment);
            List<CountComparison2> BuildOdmeResults(FlowAssignment assignment)  		{
			if (!LoadCorridorZones(showMessageWhenFail: false))
			{
				throw new InvalidOperationException(RuntimeGuard.Lookup(1924432309));
			}
			List<SequenceMatcher> list = GetOdmeResultsForDisplay();
			list.AddRange(CreateOdmeRunner().BuildArterialSeed(GetZonesForDemandClass(CorridorDemandClass.GeneralPurpose, true), odPairFilter).goa);
			Dictionary<CorridorDemandClass, double[]> dictionary = new Dictionary<CorridorDemandClass, double[]>();
			Dictionary<CorridorDemandClass, MatrixResult> dictionary2 = new Dictionary<CorridorDemandClass, MatrixResult>();
			CorridorDemandClass[] array = new CorridorDemandClass[2]
			{
				CorridorDemandClass.GeneralPurpose,
				CorridorDemandClass.HOT
			};
			foreach (CorridorDemandClass corridorDemandClass in array)
			{
				if (corridorDemandClass == CorridorDemandClass.HOT && !HasEligibleDemandPaths())
				{
					// Sized to list.Count so it lines up row by row with the general-purpose
					// values.
					dictionary[corridorDemandClass] = new double[list.Count];
					continue;
				}
				CorridorODMEResultRecord corridorODMEResultRecord = FindMatchingResult(corridorDemandClass, true, true);
				if (corridorODMEResultRecord == null || !corridorODMEResultRecord.Converged || !IsResultValidFor(corridorODMEResultRecord, true) || !CorridorOdmeApplier.TryReadDemandMatrix(corridorODMEResultRecord, out var values, out _))
				{
					throw new InvalidOperationException(RuntimeGuard.Lookup(1924432285));
				}
				List<NetworkElement> list2 = GetDemandZoneRecords(corridorODMEResultRecord);
				dictionary2[corridorDemandClass] = new MatrixResult(values, list2);
				dictionary[corridorDemandClass] = CorridorAnalyzer.rpa(list, list2, values, odPairFilter);
			}
			return CorridorAnalyzer.rpa(CorridorODZones, dictionary2, list, dictionary, assignment);
		}
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, BuildReportText: moved aside unchanged because
        //   CS0103: The name 'CorridorReport' does not exist in the current context
        partial void BuildReportTextAside(ref string __result)
        {
            __result = BuildReportText();
            string BuildReportText()  		{
			List<NetworkElement> odZones = GetDisplayZones(false);
			ReapplyOdmeResults();
			return CorridorReport.BuildFullReport(odZones, odPairFilter, HasEligibleDemandPaths, zoneNamesById, planNodeIds, GetNetwork(), Corridors, exportEntries, searchCriteria, connectorRecords, SelectedCorridor?.ArterialObservedFlows, ArterialTurnMovementRows);
		}
        }

        // From CorridorAnalysisWindow.OdmeSetup.cs, OnOpenReportClick: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow' does not contain a definition for 'alli'
        //   CS0103: The name 'CreateReportWindow' does not exist in the current context
        //   CS0246: The type or namespace name 'BottleneckEditorWindow2' could not be found
        partial void OnOpenReportClickAside(object sender, RoutedEventArgs e)
        {
            OnOpenReportClick(sender, e);
            void OnOpenReportClick(object sender, RoutedEventArgs e)  		{
			if (AppInfo2.zzi(0.1) || WarnIfNetworkLocked(RuntimeGuard.Lookup(1924432222)))
			{
				return;
			}
			RoutingContext context;
			CorridorSection section;
			using (StartBackgroundTask(RuntimeGuard.Lookup(1924442377)))
			{
				context = this.alli(out section, out _, true);
			}
			if (context != null)
			{
				BottleneckEditorWindow2 reportWindow = CreateReportWindow(context, section, true);
				reportWindow.Owner = this;
				reportWindow.ShowDialog();
			}
		}
        }

}
// ==== CorridorAnalysisWindow.CorridorEditing.xaml.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.CorridorEditing.xaml.cs, a statement of OnCorridorChanged: moved aside unchanged because
        //   CS0103: The name 'FreewayCorridorValidator' does not exist in the current context
        partial void OnCorridorChangedAside1()
        {
            FreewayCorridorValidator.NormalizeCorridor(SelectedCorridor);
        }

        // From CorridorAnalysisWindow.CorridorEditing.xaml.cs, a statement of OnCorridorChanged: moved aside unchanged because
        //   CS0103: The name 'FreewayConnectorSequences' does not exist in the current context
        partial void OnCorridorChangedAside2()
        {
            FreewayConnectorSequences.ApplyCorridorSequences(SelectedCorridor);
        }

        // From CorridorAnalysisWindow.CorridorEditing.xaml.cs, ValidatePath: moved aside unchanged because
        //   CS0103: The name 'FreewayCorridorValidator' does not exist in the current context
        partial void ValidatePathAside(VHelper.FreewayPathDefinition path, ref bool __result)
        {
            __result = ValidatePath(path);
            bool ValidatePath(VHelper.FreewayPathDefinition path)          {
            System.Collections.Generic.List<System.String> messages = new System.Collections.Generic.List<System.String>();
            System.Boolean isValid = FreewayCorridorValidator.ReparentPathToGeneralPurpose(FindCorridorForPath(path), path, messages);
            this.JoinZoneNames(messages);
            return isValid;
        }
        }

        // From CorridorAnalysisWindow.CorridorEditing.xaml.cs, OnPathChanged: moved aside unchanged because
        //   CS0103: The name 'FreewayConnectorSequences' does not exist in the current context
        partial void OnPathChangedAside(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPathChanged(sender, e);
            void OnPathChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)          {
            var path = sender as VHelper.FreewayPathDefinition;
            VHelper.FreewayCorridorDefinition corridor;
            bool affectsResults;
            // Only two path properties trigger re-sequencing of the owning corridor, and this is
            // skipped while isApplyingSequences is already set. That prevents this handler from re-entering
            // itself through the changes ApplyCorridorSequences makes.
            if(!isRebuildingCorridors && !isApplyingSequences && path != null && (e.PropertyName == LocalizedStrings.GetString(1924436575) || e.PropertyName == LocalizedStrings.GetString(1924436900)))
            {
                corridor = FindCorridorForPath(path);
                if(corridor != null)
                {
                    try
                    {
                        isApplyingSequences = true;
                        FreewayConnectorSequences.ApplyCorridorSequences(corridor);
                    }
                    finally
                    {
                        isApplyingSequences = false;
                    }
                }
            }
            // RefreshViews runs before the cache clearing below. It is told this is a path change,
            // so the analysis context is not invalidated.
            this.RefreshViews(e.PropertyName != LocalizedStrings.GetString(1924535721) && e.PropertyName != LocalizedStrings.GetString(1924436885), true, true);
            // Changes to these keys make the cached cachedScenarioData and cachedAnalysisResult values and the zone cache stale,
            // so all three are cleared.
            affectsResults = e.PropertyName == LocalizedStrings.GetString(1924558696) || e.PropertyName == LocalizedStrings.GetString(1924436900) || e.PropertyName == LocalizedStrings.GetString(1924436876) || e.PropertyName == LocalizedStrings.GetString(1924436985) || e.PropertyName == LocalizedStrings.GetString(1924436575);
            if(!isRebuildingCorridors && affectsResults)
            {
                cachedScenarioData = null;
                cachedAnalysisResult = null;
                ClearZoneCache();
            }
            // arterialIntersectionsStale is set only for paths that belong to the selected arterial corridor. The path
            // is matched by reference, so an equal but distinct instance does not count.
            if(!isRebuildingCorridors && SelectedCorridor?.CorridorType == VHelper.CorridorType.Arterial && SelectedCorridor.Paths.Any(candidate => candidate == sender) && (e.PropertyName == LocalizedStrings.GetString(1924558696) || e.PropertyName == LocalizedStrings.GetString(1924436985)))
            {
                arterialIntersectionsStale = true;
            }
            if(!isRebuildingCorridors && e.PropertyName == LocalizedStrings.GetString(1924436900))
            {
                RefreshAllCorridors();
            }
            if(!isRebuildingCorridors && IsArterialCorridor && e.PropertyName == LocalizedStrings.GetString(1924436885))
            {
                RefreshTurnMovementRows();
            }
            // Name changes and changes to one other key both rebuild the two option lists, so
            // displayed names stay in sync.
            if(!isRebuildingCorridors && (e.PropertyName == LocalizedStrings.GetString(1924535721) || e.PropertyName == LocalizedStrings.GetString(1924558696)))
            {
                RebuildParentPathOptions();
                RebuildPathConnectionOptions();
            }
        }
        }

        // From CorridorAnalysisWindow.CorridorEditing.xaml.cs, ValidatePathConnection: moved aside unchanged because
        //   CS0103: The name 'FreewayCorridorValidator' does not exist in the current context
        partial void ValidatePathConnectionAside(VHelper.FreewayPathConnectionDefinition connection, ref bool __result)
        {
            __result = ValidatePathConnection(connection);
            bool ValidatePathConnection(VHelper.FreewayPathConnectionDefinition connection)          {
            System.Collections.Generic.List<System.String> messages = new System.Collections.Generic.List<System.String>();
            System.Boolean isValid = FreewayCorridorValidator.RepairConnection(SelectedCorridor, connection, messages);
            this.JoinZoneNames(messages);
            return isValid;
        }
        }

        // From CorridorAnalysisWindow.CorridorEditing.xaml.cs, ValidatePathForCorridor: moved aside unchanged because
        //   CS0103: The name 'FreewayCorridorValidator' does not exist in the current context
        partial void ValidatePathForCorridorAside(VHelper.FreewayPathDefinition path, ref bool __result)
        {
            __result = ValidatePathForCorridor(path);
            bool ValidatePathForCorridor(VHelper.FreewayPathDefinition path)          {
            System.Collections.Generic.List<System.String> messages = new System.Collections.Generic.List<System.String>();
            System.Boolean isValid = FreewayCorridorValidator.RepairPathLinkSequence(GetNetwork(), FindCorridorForPath(path), path, messages);
            this.JoinZoneNames(messages);
            return isValid;
        }
        }

}
// ==== CorridorAnalysisWindow.CorridorList.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.CorridorList.cs, a statement of ResetAndRestartTimer: moved aside unchanged because
        //   CS0103: The name 'corridorBuilder' does not exist in the current context
        partial void ResetAndRestartTimerAside1()
        {
            corridorBuilder = null;
        }

        // From CorridorAnalysisWindow.CorridorList.cs, a statement of OnRefreshTimerTick: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for '__nb36fc6911590081097fda7fe'
        partial void OnRefreshTimerTickAside1()
        {
            GetAnalysisContext()?.__nb36fc6911590081097fda7fe();
        }

        // From CorridorAnalysisWindow.CorridorList.cs, a statement of RebuildCorridorSummaries: moved aside unchanged because
        //   CS1061: 'CountComparison2' does not contain a definition for 'avoz'
        partial void RebuildCorridorSummariesAside1()
        {
            foreach (var a in Corridors) { var b = ResultRecords.Where(c => c.avoz == null || c.avoz == a).ToList(); if (b.Count > 0) corridorNames[a] = JoinZoneNames(b); }
        }

        // From CorridorAnalysisWindow.CorridorList.cs, a statement of RebuildCorridorSummaries: moved aside unchanged because
        //   CS1503: Argument 1: cannot convert from 'System.Collections.Generic.List<CountComparison2>' to 'System.Collections.Generic.IEnumerable<string>'
        partial void RebuildCorridorSummariesAside2()
        {
            corridorNames[SelectedCorridor] = JoinZoneNames(ResultRecords);
        }

        // From CorridorAnalysisWindow.CorridorList.cs, a statement of OnResetClicked: moved aside unchanged because
        //   CS0103: The name 'corridorBuilder' does not exist in the current context
        partial void OnResetClickedAside1()
        {
            corridorBuilder = null;
        }

        // From CorridorAnalysisWindow.CorridorList.cs, ApplyOdmeResults: moved aside unchanged because
        //   CS0117: 'NetworkStore' does not contain a definition for 'SaveNetwork'
        //   CS1061: 'SignalParameters' does not contain a definition for 'DisplayName'
        //   CS0103: The name 'CorridorOdmeEstimator' does not exist in the current context
        partial void ApplyOdmeResultsAside(RoutingContext a, bool b, ref string __result)
        {
            __result = ApplyOdmeResults(a, b);
            string ApplyOdmeResults(RoutingContext a, bool b)  {
            if (a?.Routes() == null || a.Name() != null || VHelperFile == null || SelectedCorridor == null)
                return "Open a corridor network database first.";
            // On failure, f holds the message that is returned to the caller.
            if (!TryResolveVehicleClasses(out var d, out var e, out var f))
                return f;
            // The corridor key is computed once and stamped on every slice result. h counts the
            // zones processed, whether or not their export succeeded.
            var g = BuildCorridorKey(); int h = 0;
            string i = null;
            foreach (var j in a.AllZones()) {
                foreach (var n in CorridorOdmeEstimator.CreateSliceResults(a, j, SelectedCorridor, d, e)) {
                    n.NetworkDefinitionSignature = g;
                    n.ODPairRuleSignature = DescribeTypedTargets(n.DemandClass, n.StartTime);
                    n.ZoneSetFingerprint = ComputeZoneFingerprint(n.ZoneKeys);
                    // The result is upserted before the export is attempted, so it stays in the
                    // project file even if the export below throws.
                    VHelperFile.UpsertCorridorODMEResult(n);
                    try {
                        // Only HelperException is caught. i keeps the message of the latest failed
                        // export, and any other exception ends the loop.
                        NetworkStore.SaveNetwork(GetNetworkSession().GetFilePath(), n);
                    } catch (HelperException k) { Logger2.Log.Error(k, "Corridor assignment export failed"); i = k.Message; }
                }
                h++;
            }
            RestoreResultsForCorridor();
            // For example, two zones in a partial context give "2 windows completed for Step 3
            // ODME: …", plus the export warning when i is set.
            var t = h + (h == 1 ? " window" : " windows") + " completed for " +
                (a.IsPartial() ? "Step 3 ODME" : "Step 4 Combined ODME") + ": " +
                string.Join(", ", a.AllZones().Select(u => u.DisplayName)) +
                ". VISSIM results updated without saving the .inpx." +
                (i != null ? " Result-table export warning: " + i : string.Empty);
            WindowStatus = t;
            // The warning dialog appears only when b requests interactive feedback and an export
            // failed.
            if (b && i != null)
                MessageBox.Show(this, i, "Assignment Status", MessageBoxButton.OK, MessageBoxImage.Warning);
            return t;
        }
        }

        // From CorridorAnalysisWindow.CorridorList.cs, OnCorridorItemsChanged: moved aside unchanged because
        //   CS0103: The name 'GetCorridorModel' does not exist in the current context
        //   CS1061: 'NetworkElement' does not contain a definition for 'aaln'
        //   CS1061: 'NetworkElement' does not contain a definition for 'aalm'
        partial void OnCorridorItemsChangedAside(object a, System.Collections.Specialized.NotifyCollectionChangedEventArgs b)
        {
            OnCorridorItemsChanged(a, b);
            void OnCorridorItemsChanged(object a, System.Collections.Specialized.NotifyCollectionChangedEventArgs b)  {
            // Only added items are handled; removals and resets change nothing.
            if (b.NewItems == null || SelectedCorridor == null)
                return;
            var d = GetCorridorModel();
            bool e = SelectedCorridor.CorridorType == VHelper.CorridorType.Arterial;
            foreach (var x in b.NewItems.OfType<NetworkElement>()) {
                if (e) {
                    // For an arterial, the first corridor that matches the zone's coordinates or
                    // name supplies the label; with no match, Code falls back to the zone name.
                    var y = d.GetCorridors().FirstOrDefault(h => h.atlf((decimal?)x.aalm, (decimal?)x.aaln) || h.atll(x.GetName()));
                    x.Code = y != null ? (y.IsActive() ? "Potential generation adjacent to " : "Check existing data near ") + y.Downstream().Name + " (" + y.Timestamp().ToString(System.Globalization.CultureInfo.InvariantCulture) : x.GetZoneName(); }
                else {
                    // For a freeway, every matching corridor is collected. Code becomes their
                    // names joined by "; ", or null when none match.
                    var h = d.GetCorridors().Where(o => o.atls(x.GetName()) || o.atlf((decimal?)x.aalm, (decimal?)x.aaln)).ToList();
                    x.Code = h.Count == 0 ? null : string.Join("; ", h.Select(i => i.aals().Name)); } }
        }
        }

        // From CorridorAnalysisWindow.CorridorList.cs, a statement of RefreshNetworkRows: moved aside unchanged because
        //   CS0103: The name 'GetCorridorModel' does not exist in the current context
        //   (the corridor model, CorridorBuilder3, is out of the build)
        partial void RefreshNetworkRowsAside(System.Collections.Generic.List<VHelper.FreewayCorridorDefinition> d)
        {
            networkRows = GetCorridorModel().BuildNetworkRows(d, g => corridorNames.TryGetValue(g, out string h) ? h : string.Empty, e => corridorNameFilter).ToList();
        }

        // From CorridorAnalysisWindow.CorridorList.cs, BuildDemandLabel: moved aside unchanged because
        //   CS1061: 'VHelperFile' does not contain a definition for 'GetOptionalODMERun'
        partial void BuildDemandLabelAside(VHelper.FreewayCorridorDefinition a, int b, int c, ref string __result)
        {
            __result = BuildDemandLabel(a, b, c);
            string BuildDemandLabel(VHelper.FreewayCorridorDefinition a, int b, int c)  { if (VHelperFile == null) return string.Empty; Func<VHelper.CorridorDemandClass, string, string> d = (e, n) => (VHelperFile.GetOptionalODMERun(a.Id, string.Empty, b, c, e)?.Enabled ?? true) ? n : null; var f = d(VHelper.CorridorDemandClass.GeneralPurpose, "GP"); var g = d(VHelper.CorridorDemandClass.HOT, "HOT"); bool h = a.CorridorType != VHelper.CorridorType.Arterial && a.Paths.Any(p => p.PathType == VHelper.FreewayPathType.ExpressLanes); var i = new System.Collections.Generic.List<string> { f ?? "GP skipped" }; if (g != null) i.Add(g); else if (h) i.Add("HOT disabled"); return string.Join(" + ", i); }
        }

        // From CorridorAnalysisWindow.CorridorList.cs, ApplyFitRawCounts: moved aside unchanged because
        //   CS0103: The name 'albr' does not exist in the current context
        //   CS0117: 'FreewayAnalysis' does not contain a definition for 'ffh'
        partial void ApplyFitRawCountsAside(bool a, ref bool __result)
        {
            __result = ApplyFitRawCounts(a);
            bool ApplyFitRawCounts(bool a)  {
            if (SelectedCorridor == null)
                return false;
            if (SelectedCorridor.Bottleneck == null)
                SelectedCorridor.Bottleneck = new VHelper.CorridorBottleneckSettings();
            // Returns false when the flag already has the requested value, so an unchanged setting
            // triggers no rebuild and no refresh.
            if (SelectedCorridor.Bottleneck.FitRawCounts == a)
                return false;
            SelectedCorridor.Bottleneck.FitRawCounts = a;
            var f = GetNetwork();
            // The chain yields null when there is no network, no built corridor or no
            // general-purpose path; it takes the first general-purpose path only.
            var g = f == null ? null : new CorridorPathBuilder(f).BuildCorridor(SelectedCorridor)?.Paths?.FirstOrDefault(h => h.IsGeneralPurpose());
            if (g != null) {
                var i = LinkConnectorQueries.GetDistinctConnectorIds(f);
                // Falls back to the full link connector id list when no distinct connector ids are
                // found.
                if (i.Count == 0)
                    i = LinkConnectorQueries.GetLinkConnectorIds(f);
                // albr is recomputed only when a general-purpose path was found; otherwise it
                // keeps its earlier value while the views still refresh below.
                albr = FreewayAnalysis.ffh(f, SelectedCorridor, g, i, CapacityCalculator.GetLinkCapacities(f), QueueModel.FromFileOrDefault(VHelperFile),
                    VHelperFile?.CountStations, FreewayAnalysis.ffh(f, VHelperFile));
            }
            RefreshViews(false, false, false);
            return true;
        }
        }

}
// ==== CorridorAnalysisWindow.Diagram.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.Diagram.cs, a statement of RefreshDiagram: moved aside unchanged because
        //   CS1061: 'NetworkSession' does not contain a definition for 'GetSelection'
        partial void RefreshDiagramAside1()
        {
            GetNetworkSession().GetSelection().Clear();
        }

        // From CorridorAnalysisWindow.Diagram.cs, a statement of EnsureDiagramRendered: moved aside unchanged because
        //   CS1061: 'NetworkSession' does not contain a definition for 'GetSelection'
        partial void EnsureDiagramRenderedAside1()
        {
            GetNetworkSession().GetSelection().Clear();
        }

        // From CorridorAnalysisWindow.Diagram.cs, GetZoneLookup: moved aside unchanged because
        //   CS0246: The type or namespace name 'CorridorPredicate' could not be found
        //   CS1061: 'CorridorAnalysisWindow.DelegateCache' does not contain a definition for 'GetSortOrder'
        partial void GetZoneLookupAside(bool a, ref Dictionary<string, NetworkElement> __result)
        {
            __result = GetZoneLookup(a);
            Dictionary<string, NetworkElement> GetZoneLookup(bool a)  	{
		CorridorPredicate predicate = new CorridorPredicate();
		predicate.originEndpoints = a;
		// Keys are matched without regard to case. The flag chooses origin or destination
		// endpoints through CorridorPredicate.
		Dictionary<string, NetworkElement> dictionary = new Dictionary<string, NetworkElement>(StringComparer.OrdinalIgnoreCase);
		foreach (NetworkElement item in CorridorODZones.Where(predicate.Matches).OrderBy<NetworkElement, int>(DelegateCache.PredicateHost.GetSortOrder))
		{
			string text = item.ZoneId.ToString();
			// Zones are visited in sort order, so the first zone per ZoneId wins and later
			// duplicates are ignored.
			if (!dictionary.ContainsKey(text))
			{
				dictionary[text] = item;
			}
		}
		return dictionary;
	}
        }

}
// ==== CorridorAnalysisWindow.OdMatrices.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.OdMatrices.cs, TryBuildCorridorRows: moved aside unchanged because
        //   CS0103: The name 'avbb' does not exist in the current context
        //   CS0103: The name 'CData' does not exist in the current context
        partial void TryBuildCorridorRowsAside(VHelper.VISSIMNetwork network, CorridorODMEResultRecord a, ISet<int> b, ISet<string> c, ref List<CorridorOdGroup> d, ref string e, ref bool __result)
        {
            __result = TryBuildCorridorRows(network, a, b, c, out d, out e);
            bool TryBuildCorridorRows(
            VHelper.VISSIMNetwork network,
            CorridorODMEResultRecord a,
            ISet<int> b,
            ISet<string> c,
            out List<CorridorOdGroup> d,
            out string e)          {
            d = new List<CorridorOdGroup>();
            e = string.Empty;
            var corridorODZones = this.FilterArterialOdZones(b);
            if (network == null ||
                a == null ||
                corridorODZones.Count == 0)
            {
                return true;
            }

            // A failure here passes the applier's own message out through e and stops before any
            // group is built.
            if (!CorridorOdmeApplier.TryBuildRowTotals(a, CorridorODZones, out var representativeZoneCoefficients, out e, false))
            {
                return false;
            }

            // The HOT coefficients stay null unless eligible demand paths exist, a HOT snapshot
            // can be built and a HOT result is found. A HOT result whose row totals fail resets
            // them to null instead of failing the whole build.
            Dictionary<int, double> hotZoneCoefficients = null;
            if (HasEligibleDemandPaths() &&
                BuildHotDemandSnapshot() != null)
            {
                var hot = VHelperFile.GetCorridorODMEResult(a.CorridorId, CorridorDemandClass.HOT, a.StartTime, a.EndTime);
                if (hot != null && !CorridorOdmeApplier.TryBuildRowTotals(hot, CorridorODZones, out hotZoneCoefficients, out _, false))
                {
                    hotZoneCoefficients = null;
                }
            }

            // General-purpose results are looked up for the working period, from its start to
            // GetEndTime(), not for the start and end times stored on a.
            var startTime = VHelperFile.WorkingPeriodStartTime;
            var endTime = GetEndTime();
            var seedLinks = this.BuildCorridorGroups(network, b);
            foreach (var flow in GroupOdZonesByCorridor(corridorODZones, x => avbb(new Random(), CData[x.GetParentId().Value])))
            {
                foreach (var corridor in seedLinks)
                {
                    var projected = LinkConnectionResolver.FilterLinksByConnector(network, flow.CorridorId, corridor.Value);
                    // A null c applies no zone-key filter. Otherwise, only links whose zone key is
                    // in c are kept. A corridor left with no links is skipped before its result is
                    // looked up, so a missing result for it is not an error.
                    var corridorZones = projected.Where(x => c == null || c.Contains(GetZoneKey(x))).ToList();
                    if (corridorZones.Count == 0)
                    {
                        continue;
                    }

                    var generalPurposeResult = VHelperFile.GetCorridorODMEResult(
                        corridor.Key.Id,
                        CorridorDemandClass.GeneralPurpose,
                        startTime,
                        endTime);
                    // The message combines the corridor name, the flow's corridor id and the
                    // applier's error. TrimEnd drops the trailing whitespace left when that inner
                    // error is empty.
                    if (generalPurposeResult == null ||
                        !CorridorOdmeApplier.TryBuildRowTotals(
                            generalPurposeResult,
                            corridor.Value,
                            out var gpZoneCoefficients,
                            out e, false))
                    {
                        e = string.Format(
                            CultureInfo.InvariantCulture,
                            LocalizeString.Create("corridorodme.generalpurposeresultmissing"),
                            corridor.Key.Name,
                            flow.CorridorId,
                            e).TrimEnd();
                        return false;
                    }

                    // Demand adds up per link across all corridors. A missing coefficient or a
                    // missing link entry reads as 0 through the TryGetValue default. For example,
                    // link 12 holding 3.5 with a coefficient of 1.5 becomes 5.0. A zone with no
                    // coefficient still creates the link's entry, at its old value or 0.
                    foreach (var projectedZone in corridorZones)
                    {
                        gpZoneCoefficients.TryGetValue(projectedZone.ZoneId, out var gpCoefficient);
                        flow.DestinationDemand.TryGetValue(projectedZone.LinkId, out var gpProjected);
                        flow.DestinationDemand[projectedZone.LinkId] = gpProjected + gpCoefficient;
                    }
                }

                // Each flow group is added once, after every corridor has been visited, even if no
                // corridor added any demand to it.
                d.Add(flow);
            }

            return true;
        }
        }

        // From CorridorAnalysisWindow.OdMatrices.cs, AccumulateLinkDemand: moved aside unchanged because
        //   CS1061: 'CorridorAnalysisWindow.CorridorOdGroup' does not contain a definition for 'avfo'
        static partial void AccumulateLinkDemandAside(List<LinkRecord3> a, IEnumerable<CorridorOdGroup> b)
        {
            AccumulateLinkDemand(a, b);
            void AccumulateLinkDemand(List<LinkRecord3> a, IEnumerable<CorridorOdGroup> b)          {
            foreach (var y in b.Where(x => x.avfo()))
            {
                var z = a.FirstOrDefault(x => x.LinkId == y.CorridorId);
                if (z == null)
                {
                    z = new LinkRecord3() { LinkId = y.CorridorId };
                    a.Add(z);
                }

                z.SetForwardVolume(z.GetForwardVolume() + y.SumDemand());
                z.GetNodeIds().AddRange(y.alqu.Select(x => x.ZoneId));
            }

            a.Sort((x, y) => x.LinkId.CompareTo(y.LinkId));
        }
        }

}
// ==== CorridorAnalysisWindow.MatrixGrids.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.MatrixGrids.cs, a statement of SetODMECountDifferenceThresholdPercent: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for '__na306bf8805f1d273fddc2330'
        partial void SetODMECountDifferenceThresholdPercentAside1()
        {
            GetAnalysisContext()?.__na306bf8805f1d273fddc2330();
        }

        // From CorridorAnalysisWindow.MatrixGrids.cs, a statement of RefreshAllCorridors: moved aside unchanged because
        //   CS0103: The name 'alll' does not exist in the current context
        partial void RefreshAllCorridorsAside1()
        {
            alll(false);
        }

        // From CorridorAnalysisWindow.MatrixGrids.cs, CreateTemplateColumn: moved aside unchanged because
        //   CS0117: 'GridColumnFactory' does not contain a definition for 'ror'
        partial void CreateTemplateColumnAside(string header, int index, ref System.Windows.Controls.DataGridTemplateColumn __result)
        {
            __result = CreateTemplateColumn(header, index);
            System.Windows.Controls.DataGridTemplateColumn CreateTemplateColumn(string header, int index)          {
            System.Windows.DataTemplate displayTemplate = GridColumnFactory.ror(index, LocalizedStrings.GetString(1924566194), odMatrixData != null && odMatrixData.IsFrozen() ? LocalizedStrings.GetString(1924460310) : LocalizedStrings.GetString(1924460505), (System.Windows.Data.BindingBase)null);
            System.Windows.FrameworkElementFactory panel = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
            panel.SetValue(System.Windows.Controls.StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
            panel.SetValue(System.Windows.FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            System.Windows.FrameworkElementFactory textBox = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBox));
            textBox.SetValue(System.Windows.FrameworkElement.WidthProperty, 62d);
            textBox.SetValue(System.Windows.Controls.TextBox.TextAlignmentProperty, System.Windows.TextAlignment.Right);
            // A TwoWay binding with LostFocus writes the typed value into the cell view model only
            // when the box loses focus, not on every keystroke.
            textBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, new System.Windows.Data.Binding(string.Format(LocalizedStrings.GetString(1924460412), index))
            {
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus
            });
            System.Windows.FrameworkElementFactory lockBox = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            lockBox.SetValue(System.Windows.Controls.ContentControl.ContentProperty, LocalizedStrings.GetString(1924560101));
            lockBox.SetValue(System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(4d, 0d, 0d, 0d));
            lockBox.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            lockBox.SetValue(System.Windows.FrameworkElement.ToolTipProperty, LocalizedStrings.GetString(1924460373));
            // The lock box uses a PropertyChanged trigger, so each click is pushed to the view
            // model at once.
            lockBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding(string.Format(LocalizedStrings.GetString(1924460675), index))
            {
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            });
            panel.AppendChild(textBox);
            panel.AppendChild(lockBox);
            System.Windows.DataTemplate editingTemplate = new System.Windows.DataTemplate
            {
                VisualTree = panel
            };
            return new System.Windows.Controls.DataGridTemplateColumn
            {
                Header = header,
                Width = new System.Windows.Controls.DataGridLength(90d),
                MinWidth = 80d,
                CellTemplate = displayTemplate,
                CellEditingTemplate = editingTemplate,
                ClipboardContentBinding = GridColumnFactory.ror(index)
            };
        }
        }

        // From CorridorAnalysisWindow.MatrixGrids.cs, CreateTextColumn: moved aside unchanged because
        //   CS0117: 'GridColumnFactory' does not contain a definition for 'ror'
        partial void CreateTextColumnAside(string header, int index, string valuePath, string format, ref System.Windows.Controls.DataGridTemplateColumn __result)
        {
            __result = CreateTextColumn(header, index, valuePath, format);
            System.Windows.Controls.DataGridTemplateColumn CreateTextColumn(string header, int index, string valuePath, string format)          {
            return GridColumnFactory.ror(header, index, valuePath, format);
        }
        }

        // From CorridorAnalysisWindow.MatrixGrids.cs, FindCorridorZone: moved aside unchanged because
        //   CS0426: The type name 'ZoneFilter' does not exist in the type 'CorridorAnalysisWindow'
        partial void FindCorridorZoneAside(string label, bool exactMatch, bool excludeClosed, ref NetworkElement zone, ref bool __result)
        {
            __result = FindCorridorZone(label, exactMatch, excludeClosed, out zone);
            bool FindCorridorZone(string label, bool exactMatch, bool excludeClosed, out NetworkElement zone)          {
            CorridorAnalysisWindow.ZoneFilter filter = new CorridorAnalysisWindow.ZoneFilter();
            filter.amiy = exactMatch;
            filter.ExcludeClosed = excludeClosed;
            zone = null;
            filter.amiz = NormalizeLabel(label);
            if (string.IsNullOrWhiteSpace(filter.amiz))
            {
                return false;
            }
            // OrderBy on a bool key puts zones for which PassesStatusFilter returns false ahead of
            // those returning true; ties are broken by qbd(), and the first zone wins.
            System.Collections.Generic.IEnumerable<NetworkElement> candidates = CorridorODZones.Where(filter.IsMatchingZone).OrderBy(filter.PassesStatusFilter).ThenBy(cb => cb.qbd());
            zone = candidates.FirstOrDefault();
            return zone != null;
        }
        }

        // From CorridorAnalysisWindow.MatrixGrids.cs, ApplyCountDifferences: moved aside unchanged because
        //   (itemListWindow: the result list window field, now in CorridorAnalysisWindow.cs)
        //   CS1061: 'CountComparison2' does not contain a definition for 'lnd'
        partial void ApplyCountDifferencesAside()
        {
            ApplyCountDifferences();
            void ApplyCountDifferences()          {
            if (ResultRecords == null)
            {
                if (!autoRefresh)
                {
                    GetAnalysisContext()?.ShowSource((NetworkSource)null);
                }
                return;
            }
            foreach (CountComparison2 comparison in ResultRecords)
            {
                comparison.RefreshThreshold(ODMECountDifferenceThresholdPercent);
            }
            RebuildCorridorSummaries();
            itemListWindow?.SetHeaderText(BuildStatusText());
            // Only comparisons for which lnd() is true go onto the map. This requires the display
            // flag, a selected corridor, a loaded file and a network; otherwise the overlay is
            // cleared by passing null, except when the network is missing, which simply returns.
            if (autoRefresh && SelectedCorridor != null && VHelperFile != null)
            {
                VHelper.VISSIMNetwork network = GetNetwork();
                if (network == null)
                {
                    return;
                }
                NetworkSource source = new NetworkSource();
                source.SetNetwork(network);
                source.SetItems(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(ResultRecords, cb => cb.lnd())));
                GetAnalysisContext().ShowSource(source);
            }
            else
            {
                GetAnalysisContext()?.ShowSource((NetworkSource)null);
            }
        }
        }

        // From CorridorAnalysisWindow.MatrixGrids.cs, BuildStatusText: moved aside unchanged because
        //   CS1061: 'CountComparison2' does not contain a definition for 'lnd'
        partial void BuildStatusTextAside(ref string __result)
        {
            __result = BuildStatusText();
            string BuildStatusText()          {
            int total = ResultRecords != null ? ResultRecords.Count : 0;
            int flagged = ResultRecords != null ? System.Linq.Enumerable.Count(ResultRecords, cb => cb.lnd()) : 0;
            string corridorText;
            if (!resultsCoverAllCorridors)
            {
                corridorText = SelectedCorridor?.Name ?? string.Empty;
            }
            else
            {
                // When more than one corridor is involved, the count sits between two strings; a
                // count of exactly 1 uses a single fixed string.
                corridorText = corridorCount == 1 ? LocalizedStrings.GetString(1924461828) : LocalizedStrings.GetString(1924416722) + System.Convert.ToString(corridorCount) + LocalizedStrings.GetString(1924461845);
            }
            // Without a file, both times fall back to 0 and GetEndTime is not called.
            int startTime = VHelperFile?.WorkingPeriodStartTime ?? 0;
            int endTime = VHelperFile != null ? GetEndTime() : 0;
            string text = string.Format(System.Globalization.CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924461943), corridorText, startTime, endTime, total, flagged, ODMECountDifferenceThresholdPercent);
            if (resultsCoverAllCorridors)
            {
                string selection = BuildSelectedCorridorsText();
                if (selection.Length > 0)
                {
                    text = text + System.Environment.NewLine + selection;
                }
            }
            if (resultsCoverAllCorridors && corridorFailures.Count > 0)
            {
                text = text + System.Environment.NewLine + LocalizedStrings.GetString(1924461891) + string.Join(LocalizedStrings.GetString(1924560001), corridorFailures);
            }
            if (!resultsCoverAllCorridors && !string.IsNullOrEmpty(customStatus))
            {
                text = text + System.Environment.NewLine + customStatus;
            }
            return text;
        }
        }

        // From CorridorAnalysisWindow.MatrixGrids.cs, BuildSummaryText: moved aside unchanged because
        //   CS1061: 'CountComparison2' does not contain a definition for 'lne'
        partial void BuildSummaryTextAside(ref string __result)
        {
            __result = BuildSummaryText();
            string BuildSummaryText()          {
            if (!resultsCoverAllCorridors || ResultRecords == null)
            {
                return string.Empty;
            }
            int visible = System.Linq.Enumerable.Count(ResultRecords, cb => cb.lne());
            string corridorText = corridorCount == 1 ? LocalizedStrings.GetString(1924461828) : System.Convert.ToString(corridorCount) + LocalizedStrings.GetString(1924461845);
            string text = string.Format(System.Globalization.CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924462270), ResultRecords.Count, corridorText, VHelperFile?.WorkingPeriodStartTime ?? 0, GetEndTime(), visible, ODMECountDifferenceThresholdPercent);
            string selection = BuildSelectedCorridorsText();
            if (selection.Length > 0)
            {
                text = text + LocalizedStrings.GetString(1924540373) + selection;
            }
            if (corridorFailures.Count > 0)
            {
                // Trailing periods are trimmed from the joined corridorFailures entries before the closing
                // string is added.
                text = text + LocalizedStrings.GetString(1924462304) + string.Join(LocalizedStrings.GetString(1924560001), corridorFailures).TrimEnd('.') + LocalizedStrings.GetString(1924545334);
            }
            return text;
        }
        }

        // From CorridorAnalysisWindow.MatrixGrids.cs, BuildSelectedCorridorsText: moved aside unchanged because
        //   CS1061: 'CountComparison2' does not contain a definition for 'lng'
        //   CS1061: 'CountComparison2' does not contain a definition for 'qhn'
        partial void BuildSelectedCorridorsTextAside(ref string __result)
        {
            __result = BuildSelectedCorridorsText();
            string BuildSelectedCorridorsText()          {
            System.Collections.Generic.List<CountComparison2> hidden = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(ResultRecords ?? new System.Collections.Generic.List<CountComparison2>(), cb => !cb.lng()));
            string text = string.Empty;
            if (hidden.Count > 0)
            {
                text = string.Format(System.Globalization.CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924462302), hidden.Count, hidden.Count == 1 ? LocalizedStrings.GetString(1924572632) : LocalizedStrings.GetString(1924633740), string.Join(LocalizedStrings.GetString(1924560001), System.Linq.Enumerable.Select(System.Linq.Enumerable.Take(hidden, 3), cb => cb.qhn())), hidden.Count > 3 ? LocalizedStrings.GetString(1924577681) : string.Empty);
            }
            // When alcl is set, another string is appended and the result is trimmed, so the text
            // can be non-empty even with zero entries.
            if (alcl)
            {
                text = (text + LocalizedStrings.GetString(1924462197)).Trim();
            }
            return text;
        }
        }

}
// ==== CorridorAnalysisWindow.DemandRolesAndResults.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.DemandRolesAndResults.cs, StoreOdmeResult: moved aside unchanged because
        //   CS0117: 'NetworkStore' does not contain a definition for 'SaveCorridorOdmeResult'
        //   CS1061: 'NetworkSession' does not contain a definition for 'GetDatabasePath'
        partial void StoreOdmeResultAside(IList<string> zoneIds, double[,] values, double[] rowTargets, double[] columnTargets, bool converged, int iterations, double maximumRowError, double maximumColumnError, double maximumRelativeError, string status)
        {
            StoreOdmeResult(zoneIds, values, rowTargets, columnTargets, converged, iterations, maximumRowError, maximumColumnError, maximumRelativeError, status);
            void StoreOdmeResult(IList<string> zoneIds, double[,] values, double[] rowTargets, double[] columnTargets,
            bool converged, int iterations, double maximumRowError, double maximumColumnError, double maximumRelativeError, string status)          {
            // Missing inputs make this a silent no-op, but a corridor mismatch, a size mismatch or
            // an unknown zone throws before anything is stored.
            if (VHelperFile == null || SelectedCorridor == null || zoneIds == null || values == null ||
                rowTargets == null || columnTargets == null) return;
            // Refuses to store while a different arterial corridor is active, so a run cannot be
            // filed under the wrong corridor.
            if (activeArterialCorridor != null && !ReferenceEquals(activeArterialCorridor, SelectedCorridor))
                throw new InvalidOperationException(LocalizedStrings.GetString(1924463739) + (activeArterialCorridor.Name ?? LocalizedStrings.GetString(1924464051)) + LocalizedStrings.GetString(1924464040));
            var size = zoneIds.Count;
            if (values.GetLength(0) != size || values.GetLength(1) != size || rowTargets.Length != size || columnTargets.Length != size)
                throw new InvalidOperationException(LocalizedStrings.GetString(1924464103));
            var record = new CorridorODMEResultRecord
            {
                CorridorId = SelectedCorridor.Id, CorridorName = SelectedCorridor.Name ?? string.Empty,
                DemandClass = SelectedCorridorDemandClass, StartTime = VHelperFile.WorkingPeriodStartTime, EndTime = GetEndTime(),
                VehicleClassId = SelectedVehicleClass?.ID ?? 0, VehicleClassName = SelectedVehicleClass?.Name ?? string.Empty,
                EstimatedAtUtc = DateTime.UtcNow, NetworkDefinitionSignature = BuildCorridorKey(), ArterialSourceSignature = IsArterialCorridor ? arterialSourceSignature : null,
                ODPairRuleSignature = DescribeTypedTargets(SelectedCorridorDemandClass, VHelperFile.WorkingPeriodStartTime),
                Converged = converged, Iterations = iterations,
                MaximumRowError = maximumRowError, MaximumColumnError = maximumColumnError, MaximumRelativeError = maximumRelativeError,
                Status = status ?? string.Empty, ZoneIds = zoneIds.ToList(), RowTargets = rowTargets.ToList(), ColumnTargets = columnTargets.ToList(),
            };
            // Maps zone keys to zones case-insensitively; when keys collide, the first zone wins.
            var byKey = GetZonesForDemandClass(SelectedCorridorDemandClass, false)
                .GroupBy(z => CorridorRuleLookup.ZoneKeyOf(z), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            foreach (var id in zoneIds)
            {
                // Every zone ID must resolve to a named zone. One missing name aborts the save
                // even though the record is already built.
                if (!byKey.TryGetValue(id, out var zone) || string.IsNullOrWhiteSpace(zone.GetName())) throw new InvalidOperationException(LocalizedStrings.GetString(1924463916));
                record.ZoneKeys.Add(zone.GetName()); record.StreetLightZoneIdsAtRun.Add(zone.StreetLightZoneId ?? string.Empty);
            }
            // The fingerprint is built from the zone names, sorted, so it does not depend on the
            // order of zoneIds.
            record.ZoneSetFingerprint = CorridorZoneUtils.JoinSortedKeys(record.ZoneKeys);
            // The matrix is flattened row by row: for size 3, the cell [1,2] lands at index 1*3+2
            // = 5.
            for (var row = 0; row < size; row++) for (var column = 0; column < size; column++) record.Values.Add(values[row, column]);
            // The in-memory upsert happens first. A database failure is logged and shown as a
            // warning, but the in-memory record is kept.
            VHelperFile.UpsertCorridorODMEResult(record);
            try { NetworkStore.SaveCorridorOdmeResult(GetNetworkSession().GetDatabasePath(), record); }
            catch (HelperException ex) { AppUtilities.Log.Error(ex, LocalizedStrings.GetString(1924463983)); System.Windows.MessageBox.Show(this, ex.Message, LocalizedStrings.GetString(1924432644), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); }
        }
        }

        // From CorridorAnalysisWindow.DemandRolesAndResults.cs, TryPersistStartTime: moved aside unchanged because
        //   CS0117: 'NetworkStore' does not contain a definition for 'SaveStartTime'
        //   CS1061: 'NetworkSession' does not contain a definition for 'GetDatabasePath'
        partial void TryPersistStartTimeAside(int? startTime, string title, ref bool __result)
        {
            __result = TryPersistStartTime(startTime, title);
            bool TryPersistStartTime(int? startTime, string title)          {
            try { NetworkStore.SaveStartTime(GetNetworkSession().GetDatabasePath(), startTime); return true; }
            catch (HelperException ex) { AppUtilities.Log.Error(ex, LocalizedStrings.GetString(1924463946)); System.Windows.MessageBox.Show(this, ex.Message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); return false; }
        }
        }

}
// ==== CorridorAnalysisWindow.OdZones.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.OdZones.cs, a statement of HighlightZone: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for '__nc72510b94307cb70d1f8a8ac'
        partial void HighlightZoneAside1()
        {
            this.GetAnalysisContext().__nc72510b94307cb70d1f8a8ac();
        }

        // From CorridorAnalysisWindow.OdZones.cs, a statement of HighlightZone: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for '__nc72510b94307cb70d1f8a8ac'
        partial void HighlightZoneAside2()
        {
            this.GetAnalysisContext().__nc72510b94307cb70d1f8a8ac();
        }

        // From CorridorAnalysisWindow.OdZones.cs, UpdateZoneValueCache: moved aside unchanged because
        //   CS1061: 'NetworkElement' does not contain a definition for 'atbj'
        partial void UpdateZoneValueCacheAside(IEnumerable<NetworkElement> zones)
        {
            UpdateZoneValueCache(zones);
            void UpdateZoneValueCache(IEnumerable<NetworkElement> zones)  		{
			// Missing corridor, file or zones drops the cache rather than leaving old values
			// tagged as current.
			bool flag = this.SelectedCorridor == null || this.VHelperFile == null || zones == null;
			if (flag)
			{
				this.ClearZoneCache();
			}
			else
			{
				// Keys are built from zones where atbj() is true, grouped by GetZoneKey with
				// ordinal comparison, so duplicate keys collapse into one entry. Each key's value
				// is the GetStartIndex of the first internal-transfer zone in its group, with null
				// read as 0. A group with no internal-transfer zone gets 0, because FirstOrDefault
				// of double yields 0.
				this.zoneValueCache = Enumerable.ToDictionary<IGrouping<string, NetworkElement>, string, double>(Enumerable.GroupBy<NetworkElement, string>(Enumerable.Where<NetworkElement>(zones, (NetworkElement zone) => zone.atbj()), new Func<NetworkElement, string>(CorridorAnalysisWindow.GetZoneKey), StringComparer.Ordinal), (IGrouping<string, NetworkElement> group) => group.Key, delegate(IGrouping<string, NetworkElement> group)
				{
					IEnumerable<NetworkElement> source = from zone in @group
					where zone.IsInternalTransfer()
					select zone;
					return Enumerable.FirstOrDefault<double>(from zone in source
					select zone.GetStartIndex() ?? 0.0);
				});
				// The corridor Id and period are recorded after the dictionary is built.
				// IsZoneCacheValid checks these two values against the current state.
				this.zoneValueCorridorId = new int?(this.SelectedCorridor.Id);
				this.zoneValueStartTime = new int?(this.VHelperFile.WorkingPeriodStartTime);
			}
		}
        }

        // From CorridorAnalysisWindow.OdZones.cs, LoadCorridorZones: moved aside unchanged because
        //   CS1061: 'CorridorAnalyzer' does not contain a definition for 'ArterialNodeIds'
        //   CS1503: Argument 1: cannot convert from 'System.Collections.Generic.List<NetworkElement>' to 'VHelper.VISSIMNetwork'
        //   CS1503: Argument 2: cannot convert from 'System.Collections.Generic.HashSet<long>' to 'System.Collections.Generic.IEnumerable<VHelper.FreewayCorridorDefinition>'
        //   CS1503: Argument 3: cannot convert from 'System.Collections.Generic.HashSet<long>' to 'VHelper.VHelperFile'
        //   CS0117: 'FratarRunner' does not contain a definition for 'gtp'
        partial void LoadCorridorZonesAside(bool showMessageWhenFail, ref bool __result)
        {
            __result = LoadCorridorZones(showMessageWhenFail);
            bool LoadCorridorZones(bool showMessageWhenFail)  		{
			VISSIMNetwork vissimnetwork = this.GetNetwork();
			bool flag = vissimnetwork == null;
			bool flag2;
			if (flag)
			{
				this.ResetCorridorZones();
				if (showMessageWhenFail)
				{
					this.GetOrCreateCommand().LogWarning(RuntimeGuard.Lookup(1924404506));
				}
				flag2 = false;
			}
			else
			{
				// The explicitly selected corridor takes precedence, and the file's selected
				// freeway corridor is the fallback.
				FreewayCorridorDefinition selectedCorridor = this.SelectedCorridor;
				if (selectedCorridor == null)
				{
					VHelperFile vhelperFile = this.VHelperFile;
					selectedCorridor = ((vhelperFile != null) ? vhelperFile.GetSelectedFreewayCorridor() : null);
				}
				FreewayCorridorDefinition freewayCorridorDefinition = selectedCorridor;
				bool flag3 = freewayCorridorDefinition == null;
				if (flag3)
				{
					this.ResetCorridorZones();
					if (showMessageWhenFail)
					{
						this.ShowAnalysisWarning();
					}
					flag2 = false;
				}
				else
				{
					bool flag4 = freewayCorridorDefinition.CorridorType == CorridorType.Arterial;
					if (flag4)
					{
						bool result;
						try
						{
							List<NetworkElement> list = this.PrepareNetworkData();
							this.CorridorODZones.Clear();
							foreach (NetworkElement item in list)
							{
								this.CorridorODZones.Add(item);
							}
							CorridorAnalyzer networkManager = this.CreateOdmeRunner();
							HashSet<long> hashSet = networkManager.ArterialNodeIds();
							// The string returned by rpa serves as a key for the cached subgraph
							// in arterialSubgraph. That subgraph is rebuilt only when there is none yet, when
							// the key differs from arterialSubgraphKey, or when the network object has changed.
							string text = networkManager.rpa(list, this.planLinkIds, hashSet);
							bool flag5 = this.arterialSubgraph == null || this.arterialSubgraphKey != text || this.vissimNetwork != vissimnetwork;
							if (flag5)
							{
								this.arterialSubgraph = new NetworkGraphBuilder(vissimnetwork).BuildSubgraph(list, this.GetCorridorRoadIds(), this.planLinkIds, hashSet);
								this.arterialSubgraphKey = text;
								this.vissimNetwork = vissimnetwork;
							}
							// Arterial corridors use the cached subgraph as the pair filter that
							// IsOdPairAllowed passes on.
							this.odPairFilter = this.arterialSubgraph;
							this.RefreshZoneResults();
							this.ReapplyOdmeResults();
							// Saved results are not restored while an ODME run is active, so a
							// running estimation is not overwritten.
							bool flag6 = !this.IsODMERunning;
							if (flag6)
							{
								this.RestoreResultsForCorridor();
							}
							this.UpdateRunButtonState();
							result = list.Count > 0;
						}
						catch (Exception ex)
						{
							AppUtilities.Log.Warn(ex, RuntimeGuard.Lookup(1924451917));
							this.ResetCorridorZones();
							this.odPairFilter = null;
							this.WindowStatus = ex.Message;
							bool flag7 = showMessageWhenFail;
							if (flag7)
							{
								MessageBox.Show(this, ex.Message, RuntimeGuard.Lookup(1924452242));
							}
							result = false;
						}
						return result;
					}
					// Freeway corridors need a general-purpose path, and without one no zones are
					// loaded.
					bool flag8 = freewayCorridorDefinition.GetGeneralPurposePath() == null;
					if (flag8)
					{
						this.ResetCorridorZones();
						bool flag9 = showMessageWhenFail;
						if (flag9)
						{
							MessageBox.Show(this, RuntimeGuard.Lookup(1924452234), RuntimeGuard.Lookup(1924452288), MessageBoxButton.OK, MessageBoxImage.Asterisk);
						}
						flag2 = false;
					}
					else
					{
						ContextSnapshot freewayODZoneRulebook = FratarRunner.gtp(vissimnetwork, this.VHelperFile, freewayCorridorDefinition);
						bool flag10 = freewayODZoneRulebook.GetError() != null;
						if (flag10)
						{
							Exception exception = freewayODZoneRulebook.GetError();
							AppUtilities.Log.Warn(exception, RuntimeGuard.Lookup(1924452153));
							this.ResetCorridorZones();
							bool flag11 = showMessageWhenFail;
							if (flag11)
							{
								MessageBox.Show(this, exception.Message, RuntimeGuard.Lookup(1924452217), MessageBoxButton.OK, MessageBoxImage.Exclamation);
							}
							flag2 = false;
						}
						else
						{
							bool flag12 = freewayODZoneRulebook.GetInvalidError() != null;
							if (flag12)
							{
								InvalidOperationException ex2 = freewayODZoneRulebook.GetInvalidError();
								AppUtilities.Log.Warn(ex2, RuntimeGuard.Lookup(1924452184));
								this.ResetCorridorZones();
								this.odPairFilter = null;
								// The invalid-error dialog appears when showMessageWhenFail is set or
								// when the message differs from the last one. Silent reloads
								// therefore do not repeat the same dialog.
								bool flag13 = showMessageWhenFail || !string.Equals(this.lastErrorMessage, ex2.Message, StringComparison.Ordinal);
								if (flag13)
								{
									MessageBox.Show(this, ex2.Message, RuntimeGuard.Lookup(1924452536), MessageBoxButton.OK, MessageBoxImage.Exclamation);
								}
								this.lastErrorMessage = ex2.Message;
								flag2 = false;
							}
							else
							{
								// A successful load forgets the last invalid-error message, so the
								// same error shows again if it recurs later.
								this.lastErrorMessage = null;
								List<NetworkElement> list2 = freewayODZoneRulebook.GetItems();
								this.CorridorODZones.Clear();
								foreach (NetworkElement item2 in list2)
								{
									this.CorridorODZones.Add(item2);
								}
								this.odPairFilter = freewayODZoneRulebook.GetFilter();
								// A pending error only warns. The zones and filter just loaded are
								// kept and processing continues.
								bool flag14 = freewayODZoneRulebook.GetPendingError() != null;
								if (flag14)
								{
									Exception exception2 = freewayODZoneRulebook.GetPendingError();
									AppUtilities.Log.Warn(exception2, RuntimeGuard.Lookup(1924452504));
									bool flag15 = showMessageWhenFail;
									if (flag15)
									{
										MessageBox.Show(this, exception2.Message, RuntimeGuard.Lookup(1924452561), MessageBoxButton.OK, MessageBoxImage.Exclamation);
									}
								}
								this.RefreshGeneralPurposeZones();
								this.UpdateZoneStatus();
								bool flag16 = !this.IsODMERunning;
								if (flag16)
								{
									this.RestoreResultsForCorridor();
								}
								this.UpdateRunButtonState();
								flag2 = (list2.Count > 0);
							}
						}
					}
				}
			}
			return flag2;
		}
        }

        // From CorridorAnalysisWindow.OdZones.cs, UpdateZoneStatus: moved aside unchanged because
        //   CS1061: 'NetworkElement' does not contain a definition for 'atbj'
        partial void UpdateZoneStatusAside()
        {
            UpdateZoneStatus();
            void UpdateZoneStatus()  		{
			// With no file loaded, period 0 is passed for the signal warning.
			this.CorridorODZoneHourWarning = DemandFlowHelper.BuildSignalWarning(this.GetDisplayZones(true), (this.VHelperFile != null) ? this.VHelperFile.WorkingPeriodStartTime : 0);
			bool flag = this.IsArterialCorridor && this.CorridorODZones.Count > 0;
			if (flag)
			{
				// Arterial corridors with zones show arterialMappingStatus when it is set, and a default message
				// otherwise.
				this.CorridorODZoneMappingStatus = this.arterialMappingStatus ?? RuntimeGuard.Lookup(1924452415);
			}
			else
			{
				bool flag2 = this.CorridorODZones.Count == 0;
				if (flag2)
				{
					this.CorridorODZoneMappingStatus = RuntimeGuard.Lookup(1924452449);
				}
				else
				{
					int num = Enumerable.Count<NetworkElement>(this.CorridorODZones, (NetworkElement zone) => zone.IsInternalTransfer());
					int num2 = Enumerable.Count<NetworkElement>(this.CorridorODZones, (NetworkElement zone) => zone.atbj());
					List<NetworkElement> list = this.GetSortedDisplayZones();
					string text = this.BuildZoneCountSummary();
					// Three message shapes are possible. There is one when no zone is an internal
					// transfer, and one when every zone is an internal transfer, because the
					// sorted non-internal list is empty. Otherwise all counts are shown, for
					// example 10 non-internal, 4 internal and 9 with atbj().
					bool flag3 = num == 0;
					if (flag3)
					{
						this.CorridorODZoneMappingStatus = string.Format(RuntimeGuard.Lookup(1924452797), num2, text);
					}
					else
					{
						bool flag4 = list.Count == 0;
						if (flag4)
						{
							this.CorridorODZoneMappingStatus = string.Format(RuntimeGuard.Lookup(1924452806), num, num2, text);
						}
						else
						{
							this.CorridorODZoneMappingStatus = string.Format(RuntimeGuard.Lookup(1924452676), new object[]
							{
								list.Count,
								num,
								num2,
								text
							});
						}
					}
				}
			}
		}
        }

        // From CorridorAnalysisWindow.OdZones.cs, UpdateSummaryText: moved aside unchanged because
        //   CS0103: The name 'CorridorReport' does not exist in the current context
        //   CS1061: 'NetworkElement' does not contain a definition for 'atbj'
        partial void UpdateSummaryTextAside()
        {
            UpdateSummaryText();
            void UpdateSummaryText()  		{
			bool flag = this.CorridorODZones == null;
			if (!flag)
			{
				bool flag2 = this.alir != null;
				if (flag2)
				{
					// The visible count comes from the filtered view and the total from the full
					// list. For example, searching might show "3 of 40", while no search shows the
					// total with a singular or plural word.
					int num = Enumerable.Count<object>(Enumerable.Cast<object>(this.CorridorODZonesView));
					int num2 = this.CorridorODZones.Count;
					this.alir.Text = (string.IsNullOrEmpty(this.zoneSearchText) ? string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924547729), num2, (num2 == 1) ? RuntimeGuard.Lookup(1924653802) : RuntimeGuard.Lookup(1924453592)) : string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924453605), num, num2));
				}
				bool flag3 = this.alit == null;
				if (!flag3)
				{
					List<NetworkElement> source = Enumerable.ToList<NetworkElement>(Enumerable.Where<NetworkElement>(this.CorridorODZones, (NetworkElement zone) => !zone.IsInternalTransfer()));
					// Sums GetStartIndex over non-internal zones, split by whether atbj() is true.
					// The two sums are shown side by side together with their difference.
					double num3 = CorridorReport.SumWhere(source, (NetworkElement zone) => zone.atbj(), (NetworkElement zone) => zone.GetStartIndex());
					double num4 = CorridorReport.SumWhere(source, (NetworkElement zone) => !zone.atbj(), (NetworkElement zone) => zone.GetStartIndex());
					List<string> list = new List<string>
					{
						CorridorAnalysisWindow.FormatSummaryLine(RuntimeGuard.Lookup(1924572630), num3, num4)
					};
					// The general-purpose and HOT lines are added only for arterial corridors that
					// have express-lane links.
					bool flag4 = this.SelectedCorridor != null && this.SelectedCorridor.CorridorType == CorridorType.Arterial && this.GetCorridorNodeIds().Count > 0;
					if (flag4)
					{
						List<NetworkElement> source2 = this.GetZonesForDemandClass(CorridorDemandClass.GeneralPurpose, true);
						double num5 = CorridorReport.SumWhere(source2, (NetworkElement zone) => zone.atbj(), (NetworkElement zone) => zone.atbh());
						double num6 = CorridorReport.SumWhere(source2, (NetworkElement zone) => !zone.atbj(), (NetworkElement zone) => zone.atbh());
						List<NetworkElement> list2 = Enumerable.ToList<NetworkElement>(Enumerable.Where<NetworkElement>(this.GetZonesForDemandClass(CorridorDemandClass.HOT, true), (NetworkElement zone) => zone.atbj()));
						double num7 = CorridorReport.SumWhere(list2, (NetworkElement zone) => zone.atbj(), (NetworkElement zone) => zone.atbh());
						double num8 = CorridorReport.SumWhere(list2, (NetworkElement zone) => !zone.atbj(), (NetworkElement zone) => zone.atbh());
						list.Add(CorridorAnalysisWindow.FormatSummaryLine(RuntimeGuard.Lookup(1924554413), num5, num6));
						list.Add(CorridorAnalysisWindow.FormatSummaryLine(RuntimeGuard.Lookup(1924554388), num7, num8));
					}
					this.alit.Text = string.Join(Environment.NewLine, list);
				}
			}
		}
        }

        // From CorridorAnalysisWindow.OdZones.cs, OnZoneActionClicked: moved aside unchanged because
        //   CS1061: 'AnalysisContext' does not contain a definition for '__nc72510b94307cb70d1f8a8ac'
        partial void OnZoneActionClickedAside(object sender, RoutedEventArgs e)
        {
            OnZoneActionClicked(sender, e);
            void OnZoneActionClicked(object sender, RoutedEventArgs e)  		{
			FrameworkElement frameworkElement = sender as FrameworkElement;
			NetworkElement zone = frameworkElement?.DataContext as NetworkElement;
			bool flag = zone == null;
			if (!flag)
			{
				// A null analysis context counts as false, so the click falls through to
				// AddZoneToCorridor.
				bool flag2 = this.GetAnalysisContext()?.__nc72510b94307cb70d1f8a8ac() == true;
				if (flag2)
				{
					this.HighlightZone(zone);
				}
				else
				{
					this.AddZoneToCorridor(zone);
				}
			}
		}
        }

}
// ==== CorridorAnalysisWindow.BoundProperties.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.BoundProperties.cs, a statement of SetSelectedCorridorDemandClass: moved aside unchanged because
        //   CS0103: The name 'RefreshDemandClassOutputs' does not exist in the current context
        partial void SetSelectedCorridorDemandClassAside1()
        {
            RefreshDemandClassOutputs(false);
        }



        // From CorridorAnalysisWindow.BoundProperties.cs, get_SelectedCountTargetType: moved aside unchanged because
        //   CS0117: 'VehicleClass' does not contain a definition for 'ToLane'
        //   CS0117: 'VehicleClass' does not contain a definition for 'General'
        partial void GetSelectedCountTargetTypeAside(ref VehicleClass __result)
        {
            __result = get_SelectedCountTargetType();
            VehicleClass get_SelectedCountTargetType()              {
                return SelectedCorridorDemandClass == VHelper.CorridorDemandClass.HOT
                    ? VehicleClass.Express
                    : (HasEligibleDemandPaths() ? VehicleClass.ToLane : VehicleClass.General);
            }
        }

}
// ==== CorridorAnalysisWindow.xaml.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.xaml.cs, DeleteSelectedPath: moved aside unchanged because
        //   CS0117: 'FreewayPathType' does not contain a definition for 'Auxiliary'
        partial void DeleteSelectedPathAside(object sender, RoutedEventArgs e)
        {
            DeleteSelectedPath(sender, e);
            void DeleteSelectedPath(object sender, RoutedEventArgs e)          {
            if (SelectedCorridor == null || SelectedPath == null)
            {
                return;
            }
            bool isArterial = SelectedCorridor.CorridorType == CorridorType.Arterial;
            if (isArterial && SelectedCorridor.Paths.Count <= 1)
            {
                MessageBox.Show(this, "An arterial corridor must contain at least one driving lane.", "Freeway Manager", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            bool isGeneralPurposePath = !isArterial && SelectedPath.PathType == FreewayPathType.GeneralPurpose;
            if (isGeneralPurposePath)
            {
                MessageBox.Show(this, "The general purpose through path cannot be deleted in freeway corridor mode.", "Freeway Manager", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The check looks at the whole corridor, not the selected path, so in freeway mode
            // while any auxiliary path exists no path can be deleted, the auxiliary path included.
            bool hasAuxiliaryPaths = !isArterial && SelectedCorridor.Paths.Any((FreewayPathDefinition path) => path.PathType == FreewayPathType.Auxiliary);
            if (hasAuxiliaryPaths)
            {
                MessageBox.Show(this, "Delete auxiliary lanes after deleting General Purpose lanes so the reduced lanes can be used as the generated merge retainers.", "Freeway Manager", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Connector ends are matched by path Id. Arterial corridors skip this check because
            // connectors are only added in freeway mode.
            bool isReferencedByConnector = !isArterial && SelectedCorridor.PathConnections != null && SelectedCorridor.PathConnections.Any((FreewayPathConnectionDefinition connection) => connection.FromPathId == SelectedPath.Id || connection.ToPathId == SelectedPath.Id);
            if (isReferencedByConnector)
            {
                MessageBox.Show(this, "Remove any connectors that reference this path before deleting it.", "Freeway Manager", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The index is taken before removal so the selection can fall to the item that takes
            // its place. Deleting index 2 of four paths selects the former index 3; deleting index
            // 2 of three selects Min(2, 1) = 1.
            int index = SelectedCorridor.Paths.IndexOf(SelectedPath);
            // Unsubscribing before removal means later changes to the detached path no longer
            // reach OnPathChanged.
            SelectedPath.PropertyChanged -= OnPathChanged;
            SelectedCorridor.Paths.Remove(SelectedPath);
            SelectedPath = ((SelectedCorridor.Paths.Count != 0) ? SelectedCorridor.Paths[Math.Min(index, SelectedCorridor.Paths.Count - 1)] : null);
            RefreshViews(true, false, true);
            RebuildParentPathOptions();
            RebuildPathConnectionOptions();
            // cachedScenarioData and cachedAnalysisResult are reset together with the zone cache, as in every handler here that
            // changes the path or connector set.
            cachedScenarioData = null;
            cachedAnalysisResult = null;
            ClearZoneCache();
            RefreshAllCorridors();
            RebuildArterialIntersections();
        }
        }

        // From CorridorAnalysisWindow.xaml.cs, RebuildArterialIntersections: moved aside unchanged because
        //   CS1061: 'NetworkElement' does not contain a definition for 'TargetLinkID'
        //   CS1061: 'NetworkElement' does not contain a definition for 'SourceNodeAccessPointKey'
        partial void RebuildArterialIntersectionsAside()
        {
            RebuildArterialIntersections();
            void RebuildArterialIntersections()          {
            if (ArterialIntersectionRows == null)
            {
                return;
            }
            // isRebuildingIntersections stays true while rows are cleared and created, so OnIntersectionPropertyChanged
            // does not write overrides during the rebuild. The finally block resets it after early
            // returns and exceptions too.
            isRebuildingIntersections = true;
            try
            {
                // Old rows are unsubscribed before Clear so they stop reaching the handler.
                foreach (JunctionDetails item in ArterialIntersectionRows)
                {
                    if (item != null)
                    {
                        item.PropertyChanged -= OnIntersectionPropertyChanged;
                    }
                }
                ArterialIntersectionRows.Clear();
                FreewayCorridorDefinition selectedCorridor = SelectedCorridor;
                VISSIMNetwork vissimNetwork = GetNetwork();
                FreewayPathDefinition displayPath = selectedCorridor?.GetDisplayPath();
                if (selectedCorridor?.CorridorType != CorridorType.Arterial || vissimNetwork == null || displayPath == null || string.IsNullOrWhiteSpace(displayPath.LinkConnectorSequence))
                {
                    return;
                }
                List<long> nodeIDsForDriveDirection = CorridorPathResolver.CollectPathNodes(vissimNetwork, selectedCorridor);
                List<IList<long>> linkSequences = new List<IList<long>>();
                foreach (FreewayPathDefinition path in selectedCorridor.Paths)
                {
                    // Only paths whose sequence parses to at least one id add a link sequence to
                    // the route build.
                    if (path != null && IdParser.TryParseIdList(path.LinkConnectorSequence, out var linkIds) && linkIds.Count > 0)
                    {
                        linkSequences.Add(linkIds);
                    }
                }
                bool hasValidZones = true;
                List<NetworkElement> zones;
                try
                {
                    // If no path parsed, no routes are built. If BuildRoutes throws
                    // InvalidOperationException, the zone list is empty and hasValidZones is
                    // false, so rows are still listed but with blank zone summaries.
                    zones = ((linkSequences.Count == 0) ? new List<NetworkElement>() : RouteBuilder2.BuildRoutes(vissimNetwork, linkSequences, GetCorridorRoadIds(), null, CorridorBuilder2.CollectArterialLinkIds(VHelperFile?.FreewayCorridors, selectedCorridor), out var _));
                }
                catch (InvalidOperationException exception)
                {
                    AppUtilities.Log.Warn(exception, "Checked driving-lane alignments did not produce a continuable arterial traffic split/turn model.");
                    zones = new List<NetworkElement>();
                    hasValidZones = false;
                }
                try
                {
                    // Zone assignment runs even with an empty list. A failed count check here only
                    // blanks the summaries through hasValidZones.
                    CorridorZoneBuilder.AssignGeneratedZones(VHelperFile, selectedCorridor, zones);
                }
                catch (InvalidRouteException exception2)
                {
                    AppUtilities.Log.Warn(exception2, "Arterial turning-movement count validation failed while refreshing the corridor DTA tile.");
                    hasValidZones = false;
                }
                // Only zones with a TargetLinkID are grouped, by SourceNodeAccessPointKey with
                // ordinal matching. This guarantees that JoinZoneNames can read .Value on every
                // zone it is given.
                Dictionary<string, List<NetworkElement>> zonesByAccessPoint = zones.Where((NetworkElement zone) => zone.TargetLinkID.HasValue)
                    .GroupBy((NetworkElement zone) => zone.SourceNodeAccessPointKey, StringComparer.Ordinal)
                    .ToDictionary((IGrouping<string, NetworkElement> group) => group.Key, (IGrouping<string, NetworkElement> group) => group.ToList(), StringComparer.Ordinal);
                // Holds the keys of all saved overrides. A hidden intersection keeps its row even
                // after its zones and counts are gone, so the user can show it again.
                HashSet<string> overriddenKeys = new HashSet<string>((selectedCorridor.ArterialIntersectionDisplayOverrides ?? new ObservableCollection<ArterialIntersectionDisplayOverride>()).Where((ArterialIntersectionDisplayOverride displayOverride) => displayOverride.AccessPointKey != null).Select((ArterialIntersectionDisplayOverride displayOverride) => displayOverride.AccessPointKey), StringComparer.Ordinal);
                // Distinct gives one row per node even when several paths pass through it. Nodes
                // missing from the network are skipped.
                foreach (long nodeId in nodeIDsForDriveDirection.Distinct())
                {
                    if (!vissimNetwork.Nodes.TryGetValue(nodeId, out var node))
                    {
                        continue;
                    }
                    string accessPointKey = "SIGNALIZED_NODE_" + node.ID;
                    bool hasCounts = CorridorPathResolver.HasDisplayOverrides(node);
                    zonesByAccessPoint.TryGetValue(accessPointKey, out var nodeZones);
                    // A signalized node is listed if it has imported counts, generated zones or a
                    // saved override. A node with none of the three gets no row.
                    bool skip = !hasCounts && (nodeZones == null || nodeZones.Count == 0) && !overriddenKeys.Contains(accessPointKey);
                    if (!skip)
                    {
                        JunctionDetails row = new JunctionDetails
                        {
                            AccessPointKey = accessPointKey,
                            JunctionType = "Signalized",
                            Reference = node.ID.ToString(CultureInfo.InvariantCulture),
                            NodeName = (string.IsNullOrWhiteSpace(node.Name) ? "Unnamed node" : node.Name.Trim()),
                            ZoneSummary = (hasValidZones ? JoinZoneNames(nodeZones) : string.Empty),
                            HasImportedTurningMovementCounts = hasCounts,
                            IsIncluded = CorridorPathResolver.IsDisplayedFor(selectedCorridor, node)
                        };
                        row.PropertyChanged += OnIntersectionPropertyChanged;
                        ArterialIntersectionRows.Add(row);
                    }
                }
                // Unsignalized rows come only from zone keys with the "OTHER_NODE_" prefix, after
                // all signalized rows. They are sorted by ordinal string order, so "OTHER_NODE_10"
                // comes before "OTHER_NODE_9".
                foreach (KeyValuePair<string, List<NetworkElement>> entry in zonesByAccessPoint
                    .Where((KeyValuePair<string, List<NetworkElement>> pair) => pair.Key.StartsWith("OTHER_NODE_", StringComparison.Ordinal))
                    .OrderBy((KeyValuePair<string, List<NetworkElement>> pair) => pair.Key, StringComparer.Ordinal))
                {
                    string reference = entry.Key.Substring(10);
                    JunctionDetails row2 = new JunctionDetails
                    {
                        AccessPointKey = entry.Key,
                        JunctionType = "Unsignalized",
                        Reference = reference,
                        NodeName = "Unsignalized node " + reference,
                        ZoneSummary = (hasValidZones ? JoinZoneNames(entry.Value) : string.Empty),
                        HasImportedTurningMovementCounts = false,
                        IsIncluded = CorridorPathResolver.IsDisplayedFor(selectedCorridor, entry.Key)
                    };
                    row2.PropertyChanged += OnIntersectionPropertyChanged;
                    ArterialIntersectionRows.Add(row2);
                }
            }
            finally
            {
                isRebuildingIntersections = false;
            }
        }
        }

        // From CorridorAnalysisWindow.xaml.cs, JoinZoneNames: moved aside unchanged because
        //   CS1061: 'NetworkElement' does not contain a definition for 'Sequence'
        static partial void JoinZoneNamesAside(IEnumerable<NetworkElement> zones, ref string __result)
        {
            __result = JoinZoneNames(zones);
            string JoinZoneNames(IEnumerable<NetworkElement> zones)          {
            return ((zones == null) ? string.Empty : string.Join(", ", from zone in zones.OrderBy((NetworkElement item) => item.Sequence)
                                                                              select zone.TargetLinkID.Value));
        }
        }

}
// ==== CorridorAnalysisWindow.PairRulesAndSummary.xaml.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.PairRulesAndSummary.xaml.cs, BuildCorridorReport: moved aside unchanged because
        //   CS0103: The name 'CorridorReport' does not exist in the current context
        //   CS1061: 'CorridorResultAssigner' does not contain a definition for 'Calculate'
        //   CS0117: 'CountFitBridge' does not contain a definition for 'BuildReport'
        partial void BuildCorridorReportAside(ref string __result)
        {
            __result = BuildCorridorReport();
            string BuildCorridorReport()          {
            VISSIMNetwork network = GetNetwork();
            if (network == null)
            {
                return RuntimeGuard.Lookup(1924404506);
            }

            if (!HasEligibleDemandPaths())
            {
                return RuntimeGuard.Lookup(1924449391);
            }

            if (CanUseHotDemand())
            {
                // The cached scenario and analysis are copied into locals; a freshly prepared
                // scenario replaces only the local and is not written back to the field here.
                ScenarioData scenario = _scenarioData;
                AnalysisResult analysis = _analysisResult;
                // Stays null unless TryPrepareFeasibility supplies zones, in which case the report
                // uses those zones instead of the display order.
                List<NetworkElement> zones = null;

                if (scenario == null)
                {
                    string error;
                    if (!TryPrepareFeasibility(out scenario, out zones, out error))
                    {
                        // When preparation fails but still yields a scenario, the error is
                        // followed by a report built with no analysis; with no scenario only the
                        // error is returned.
                        return scenario != null
                            ? error + Environment.NewLine + Environment.NewLine + CountFitBridge.BuildReport(scenario, (AnalysisResult)null)
                            : error;
                    }
                }

                if (zones == null)
                {
                    zones = GetDisplayZones(false);
                }

                return CorridorReport.BuildReport(scenario, analysis, zones);
            }

            // General-purpose branch: the zones are refreshed before the display order is read, so
            // the report covers the current zone set.
            RefreshGeneralPurposeZones();
            List<NetworkElement> corridorZonesOrder = GetDisplayZones(false);
            if (corridorZonesOrder.Count == 0)
            {
                return RuntimeGuard.Lookup(1924636503);
            }

            int startTime = VHelperFile != null ? VHelperFile.WorkingPeriodStartTime : 0;
            // One nullable index per display zone, looked up in the calibration result, so
            // zoneIndices lines up position by position with corridorZonesOrder.
            int?[] zoneIndices = CorridorDemandBuilder.MapZoneIndices(corridorZonesOrder, _calibrationResult);
            // The two zero-filled arrays have one slot per zone, so they match the length of
            // corridorZonesOrder and zoneIndices.
            DemandSummary demandSummary = CreateOdCalculator().Calculate(
                corridorZonesOrder,
                _calibrationResult,
                zoneIndices,
                new double[corridorZonesOrder.Count],
                new double[corridorZonesOrder.Count],
                VehicleClass.Express,
                true);

            return CorridorReport.BuildCorridorReport(
                SelectedCorridor,
                SelectedVehicleClass,
                SelectedCorridorDemandClass,
                startTime,
                _calibrationResult,
                corridorZonesOrder,
                network,
                zoneIndices,
                demandSummary.GetPrimaryDemands(),
                demandSummary.GetSecondaryDemands());
        }
        }

        // From CorridorAnalysisWindow.PairRulesAndSummary.xaml.cs, IsZonePairReachable: moved aside unchanged because
        //   CS0103: The name 'ArterialRules' does not exist in the current context
        partial void IsZonePairReachableAside(NetworkElement origin, NetworkElement destination, ref bool __result)
        {
            __result = IsZonePairReachable(origin, destination);
            bool IsZonePairReachable(NetworkElement origin, NetworkElement destination)          {
            if (origin == null || destination == null || !origin.AcceptsOrigin() || !destination.AcceptsDestination() || origin.ZoneId == destination.ZoneId || _corridorRouter == null || (IsArterialCorridor && ArterialRules.IsRestrictedPair(origin, destination)))
            {
                return false;
            }

            // Non-arterial corridors decide through IsOdPairAllowed and never call the router.
            if (!IsArterialCorridor)
            {
                return IsOdPairAllowed(origin, destination);
            }

            // An arterial pair counts as reachable when general-purpose routing returns at least
            // one path in Item1. A routing exception is logged and treated as unreachable.
            try
            {
                var paths = _corridorRouter.RouteBetweenZones(origin, destination, CorridorDemandClass.GeneralPurpose);
                return paths.Item1.Count > 0;
            }
            catch (Exception ex)
            {
                DiagnosticLog.Warn(ex, RuntimeGuard.Lookup(1924450787) + origin.ZoneId.ToString() + RuntimeGuard.Lookup(1924544803) + destination.ZoneId.ToString());
                return false;
            }
        }
        }

        // From CorridorAnalysisWindow.PairRulesAndSummary.xaml.cs, DescribeTypedTargets: moved aside unchanged because
        //   CS1061: 'CorridorTypedZoneTarget' does not contain a definition for 'OriginZoneKey'
        partial void DescribeTypedTargetsAside(CorridorDemandClass demandClass, int startTime, ref string __result)
        {
            __result = DescribeTypedTargets(demandClass, startTime);
            string DescribeTypedTargets(CorridorDemandClass demandClass, int startTime)          {
            string summary = JoinRuleKeys(demandClass);
            var typedTargets = IsArterialCorridor || SelectedCorridor?.TypedZoneTargets == null
                ? new List<string>()
                : SelectedCorridor.TypedZoneTargets
                    .Where(target => target.StartTime == startTime)
                    .OrderBy(target => target.OriginZoneKey, StringComparer.Ordinal)
                    .Select(target => target.OriginZoneKey + RuntimeGuard.Lookup(1924552924) + target.DestinationZoneKey)
                    .ToList();

            return typedTargets.Count == 0
                ? summary
                : summary + RuntimeGuard.Lookup(1924552366) + string.Join(RuntimeGuard.Lookup(1924552366), typedTargets);
        }
        }

        // From CorridorAnalysisWindow.PairRulesAndSummary.xaml.cs, UpdateZoneLabels: moved aside unchanged because
        //   CS0103: The name 'ArterialRules' does not exist in the current context
        partial void UpdateZoneLabelsAside()
        {
            UpdateZoneLabels();
            void UpdateZoneLabels()          {
            if (ODPairRule_Pair == null)
            {
                return;
            }
            List<NetworkElement> corridorZonesOrder = CorridorODZones.Where(z => z != null).ToList();
            NetworkElement originZone = corridorZonesOrder.FirstOrDefault(IsMatchingOdRule);
            NetworkElement destinationZone = corridorZonesOrder.FirstOrDefault(IsMatchingOdRuleOrigin);
            if (originZone == null || destinationZone == null)
            {
                ODPairRule_Pair.Text = RuntimeGuard.Lookup(1924451576);
                timeHintText.Text = RuntimeGuard.Lookup(1924451549);
                return;
            }

            ODPairRule_Pair.Text = RuntimeGuard.Lookup(1924558212) + originZone.ZoneId.ToString() + RuntimeGuard.Lookup(1924552924) + destinationZone.ZoneId.ToString();
            bool arterialInvalid = IsArterialCorridor && ArterialRules.IsRestrictedPair(originZone, destinationZone);
            // Reachability is checked only when both zones are enabled; because of
            // short-circuiting, a disabled zone never triggers routing.
            bool path = originZone.IsEnabled && destinationZone.IsEnabled && IsZonePairReachable(originZone, destinationZone);
            CorridorODPairRule corridorODPairRule = FindRule(originZone, destinationZone, SelectedCorridorDemandClass);
            string value = RuntimeGuard.Lookup(1924610637);
            if (_calibrationResult != null)
            {
                ReadOnlyCollection<string> zoneNumbers = _calibrationResult.GetNames();
                // Zones are matched by their id as an invariant-culture string, so zone 12 matches
                // the entry "12". If either id is missing, the default text stays in value.
                int origSearchedZoneIndex = zoneNumbers.IndexOf(originZone.ZoneId.ToString(CultureInfo.InvariantCulture));
                int destSearchedZoneIndex = _calibrationResult.GetNames().IndexOf(destinationZone.ZoneId.ToString(CultureInfo.InvariantCulture));
                if (origSearchedZoneIndex >= 0 && destSearchedZoneIndex >= 0)
                {
                    double num = _calibrationResult.GetDistance(origSearchedZoneIndex, destSearchedZoneIndex);
                    value = num.ToString(RuntimeGuard.Lookup(1924557093), CultureInfo.CurrentCulture);
                }
            }

            string ruleText = corridorODPairRule == null
                ? RuntimeGuard.Lookup(1924451616)
                : (corridorODPairRule.Mode != CorridorODPairRuleMode.Excluded
                    ? RuntimeGuard.Lookup(1924451632) + corridorODPairRule.FixedValue.ToString(RuntimeGuard.Lookup(1924557093), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924588557)
                    : RuntimeGuard.Lookup(1924442406));

            // An arterial restriction is reported ahead of reachability, so a restricted pair
            // shows that text even when a path would exist.
            timeHintText.Text = RuntimeGuard.Lookup(1924451437) + value + RuntimeGuard.Lookup(1924451417) + (arterialInvalid ? RuntimeGuard.Lookup(1924451716) : (path ? RuntimeGuard.Lookup(1924451753) : RuntimeGuard.Lookup(1924451760))) + RuntimeGuard.Lookup(1924451783) + ruleText + (IsArterialCorridor ? RuntimeGuard.Lookup(1924451606) : string.Empty);
            // A fixed-value rule fills the box with its value in the current culture and without a
            // format string. Otherwise the box gets the formatted demand, or another text when no
            // demand was found.
            targetValueBox.Text = (corridorODPairRule?.Mode == CorridorODPairRuleMode.FixedValue) ? corridorODPairRule.FixedValue.ToString(CultureInfo.CurrentCulture) : ((value == RuntimeGuard.Lookup(1924610637)) ? RuntimeGuard.Lookup(1924554142) : value);
        }
        }

}
// ==== CorridorAnalysisWindow.Toolbar.xaml.cs
partial class CorridorAnalysisWindow {
        // From CorridorAnalysisWindow.Toolbar.xaml.cs, a statement of OnAdjustBottleneckClick: moved aside unchanged because
        //   CS1061: 'FilterState' does not contain a definition for 'ClearBottleneckStartTime'
        partial void OnAdjustBottleneckClickAside1()
        {
            GetNetworkSession().GetCache().ClearBottleneckStartTime();
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, BuildCorridorResult: moved aside unchanged because
        //   CS1061: 'FreewayPathDefinition' does not contain a definition for 'IsArterialGeneralPurposeFlow'
        static partial void BuildCorridorResultAside(VISSIMNetwork visNet, FreewayCorridorDefinition corridor, ref CorridorPathSet __result)
        {
            __result = BuildCorridorResult(visNet, corridor);
            CorridorPathSet BuildCorridorResult(VISSIMNetwork visNet, FreewayCorridorDefinition corridor)  {
            var experiment = new CorridorPathSet {
                Corridor = corridor
            };
            var builder = new FreewayPathBuilder(visNet, visNet.ProjectSettings, null);
            foreach (var path in corridor.Paths.Where(path => !path.IsArterialGeneralPurposeFlow)) {
                FreewayPathRecord analysis = builder.BuildPlan(path);
                experiment.ValidatePath(analysis);
                experiment.Paths.Add(analysis);
            }
            return experiment;
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, CalculatePathSegments: moved aside unchanged because
        //   CS1061: 'FreewayPathRecord' does not contain a definition for 'IsArterialGeneralPurposeFlow'
        partial void CalculatePathSegmentsAside(VISSIMNetwork visNet, CorridorPathSet experiment, ref int expectedPathCount, ref bool returnedAllPaths, ref List<SegmentLaneSet> __result)
        {
            __result = CalculatePathSegments(visNet, experiment, out expectedPathCount, out returnedAllPaths);
            List<SegmentLaneSet> CalculatePathSegments(
            VISSIMNetwork visNet,
            CorridorPathSet experiment,
            out int expectedPathCount,
            out bool returnedAllPaths)  {
            var expectedPaths = experiment.Paths.Where(path => !path.IsArterialGeneralPurposeFlow).ToList();
            expectedPathCount = expectedPaths.Count;
            return FreewayRouting.BuildODVolumesFromCalculatedVolumes(
                visNet,
                expectedPaths,
                CorridorBuilder.CollectLinkIds(experiment.Corridor),
                VHelperFile.WorkingPeriodStartTime,
                out returnedAllPaths,
                CorridorLinkCollector.CollectAllLinks(experiment.Corridor));
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, OnRunClick: moved aside unchanged because
        //   CS0117: 'ImportMode' does not contain a definition for 'CorridorFlow'
        //   CS1061: 'NetworkViewControl' does not contain a definition for 'FinishTask'
        partial void OnRunClickAside(object sender, RoutedEventArgs e)
        {
            OnRunClick(sender, e);
            void OnRunClick(object sender, RoutedEventArgs e)  {
            VISSIMNetwork visNet = GetNetwork();
            if (visNet == null) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924404506));
                return;
            }
            if (!TryBuildCorridorPaths(visNet, out CorridorPathSet experiment, logMessages: true)) {
                return;
            }

            List<SegmentLaneSet> observedODVolumes = CalculatePathSegments(visNet, experiment,
                out int expectedPathCount, out bool returnedAllPaths);
            // The zero-paths warning is shown even when suppressMessages is set, unlike the
            // incomplete-routing message just below.
            if (expectedPathCount == 0) {
                MessageBox.Show(LocalizedStrings.GetString(1924446173), LocalizedStrings.GetString(1924442645),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (returnedAllPaths == false) {
                if (suppressMessages == false) {
                    MessageBox.Show(this, LocalizedStrings.GetString(1924456806),
                        LocalizedStrings.GetString(1924457128), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                return;
            }

            // The OD zone fields are set before ShowDiagram. Because of the &&, LoadCorridorZones
            // is only called when the option is on, and internal zones count only when corridor
            // zones are shown.
            GetAnalysisContext().ClearOutput();
            bool showCorridorOdZones = this.ShowCorridorODZonesOnStickDiagram && LoadCorridorZones(false);
            odZonesVisible = showCorridorOdZones;
            internalOdZonesVisible = showCorridorOdZones && this.ShowInternalCorridorODZonesOnStickDiagram;
            odZoneList = showCorridorOdZones ? CorridorODZones.ToList() : null;

            bool success = GetNetworkView().TryCreateMainVisual(
                visNet,
                ImportMode.CorridorFlow,
                VHelperFile,
                null,
                observedODVolumes,
                null,
                null,
                !suppressMessages,
                CreateSelectionState());
            // On failure the view mode and status are left as they were.
            if (success == false) {
                return;
            }

            ApplyViewModeWithOptions(CorridorStage.CorridorFlow, experiment.Corridor?.Id, showCorridorOdZones, showCorridorOdZones && this.ShowInternalCorridorODZonesOnStickDiagram);
            GetNetworkView().FinishTask();
            // The status line reports the number of expected paths, for example 3 with the
            // localized text on either side.
            WindowStatus = string.Concat(LocalizedStrings.GetString(1924457095), expectedPathCount.ToString(),
                LocalizedStrings.GetString(1924457186));
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, UpdateStatusText: moved aside unchanged because
        //   CS1061: 'NetworkSession' does not contain a definition for 'GetRunState'
        //   CS0103: The name 'OnRefreshClick' does not exist in the current context
        partial void UpdateStatusTextAside(object sender, RoutedEventArgs e)
        {
            UpdateStatusText(sender, e);
            void UpdateStatusText(object sender, RoutedEventArgs e)  {
            if (!IsLoaded) return;
            if (currentStage == CorridorStage.DemandFlow &&
                !GetNetworkSession().GetRunState().IsRunning()) {
                OnRefreshClick(sender, e);
            } else {
                // With flow bands off, one text is shown; with bands on, the text depends on
                // whether the diagram style setting equals a given localized string.
                WindowStatus = !VHelper.Properties.Settings.Default.CorridorDemandFlowBands ?
                    LocalizedStrings.GetString(1924457395) :
                    VHelper.Properties.Settings.Default.CorridorFlowDiagramStyle == LocalizedStrings.GetString(1924445978) ?
                        LocalizedStrings.GetString(1924456960) :
                        LocalizedStrings.GetString(1924457159);
            }
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, OnEditCorridorClick: moved aside unchanged because
        //   CS0246: The type or namespace name 'BottleneckEditorWindow' could not be found
        //   CS1061: 'NetworkSession' does not contain a definition for 'GetDocument'
        partial void OnEditCorridorClickAside(object sender, RoutedEventArgs e)
        {
            OnEditCorridorClick(sender, e);
            void OnEditCorridorClick(object sender, RoutedEventArgs e)  {
            if (ShutdownHelper.IsBlocked(0.1)) {
                return;
            }

            VISSIMNetwork visNet = GetNetwork();
            if (visNet == null) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924404506));
                return;
            }

            if (SelectedCorridor == null || IsArterialCorridor) {
                MessageBox.Show(this,
                    LocalizedStrings.GetString(1924457726),
                    LocalizedStrings.GetString(1924457515),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var editor = new BottleneckEditorWindow(visNet, VHelperFile, GetNetworkSession().GetDocument(),
                SelectedCorridor, SelectedPath?.Id, () => RefreshAfterApply()) {
                Owner = this
            };
            editor.ShowDialog();
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, OnSchematicClick: moved aside unchanged because
        //   CS1061: 'FilterState' does not contain a definition for 'GetSectionSource'
        //   CS0117: 'ImportMode' does not contain a definition for 'CorridorFlow'
        //   CS1061: 'NetworkViewControl' does not contain a definition for 'FinishTask'
        partial void OnSchematicClickAside(object sender, RoutedEventArgs e)
        {
            OnSchematicClick(sender, e);
            void OnSchematicClick(object sender, RoutedEventArgs e)  {
            if (ShutdownHelper.IsBlocked(0.1)) {
                return;
            }

            VISSIMNetwork visNet = GetNetwork();
            if (visNet == null) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924404506));
                return;
            }

            CorridorSection section = GetNetworkSession().GetCache().GetSettings();
            // When both are missing, the message chosen is the one for the missing source, because
            // that condition is tested first.
            if (section == null || GetNetworkSession().GetCache().GetSectionSource() == null) {
                MessageBox.Show(this,
                    GetNetworkSession().GetCache().GetSectionSource() == null ?
                        LocalizedStrings.GetString(1924457857) :
                        LocalizedStrings.GetString(1924457477),
                    LocalizedStrings.GetString(1924457766),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // Uses the merged vehicle list when MergeVehicleLists returns one, otherwise the
            // section's own vehicles.
            List<SegmentLaneSet> vehicles = section.MergeVehicleLists() ?? section.GetVehicles();
            List<SegmentLaneSet> layout = NetworkHelpers.LayoutFreewaySegments(vehicles, VHelperFile.SchematicSegmentTargetLength, 250d, 150d);
            GetAnalysisContext().ClearOutput();
            bool success = GetNetworkView().TryCreateMainVisual(
                visNet,
                ImportMode.CorridorFlow,
                VHelperFile,
                null,
                layout,
                null,
                null,
                true,
                CreateSelectionState());
            if (success == false) {
                return;
            }

            // The corridor id comes from the selected file's adjustment corridor id, not from
            // SelectedCorridor.
            ApplyViewModeWithOptions(CorridorStage.Schematic, GetNetworkSession().GetCache().GetPageIndex(), false, false);
            GetNetworkView().FinishTask();
            WindowStatus = string.Concat(LocalizedStrings.GetString(1924457752), section.GetLabel(),
                LocalizedStrings.GetString(1924584562), section.BuildSummary());
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, OnApplyDiagramClick: moved aside unchanged because
        //   CS0023: Operator '!' cannot be applied to operand of type 'void'
        partial void OnApplyDiagramClickAside(object sender, RoutedEventArgs e)
        {
            OnApplyDiagramClick(sender, e);
            void OnApplyDiagramClick(object sender, RoutedEventArgs e)  {
            if (ShutdownHelper.IsBlocked(0.1)) {
                return;
            }

            VISSIMNetwork visNet = GetNetwork();
            if (visNet == null) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924404506));
                return;
            }

            if (!TryGetPathSequence(visNet, out string sequence)) {
                return;
            }

            double routeLength = NetworkHelpers.GetRouteLength(visNet, sequence);
            // The pixel length grows with route length in steps of 100. For example, 10000 gives
            // 10000/8000*1200/100 = 15, so 1500, and 5000 gives 7.5, which Math.Round takes to 8
            // (round half to even), so 800.
            int diagramLength = (int)(Math.Round(routeLength / 8000d * 1200d / 100d) * 100d);
            // The stored length only ever grows here; a shorter route keeps the larger earlier
            // value.
            if (VHelperFile.FreewayDiagramLengthPixels < diagramLength) {
                VHelperFile.FreewayDiagramLengthPixels = diagramLength;
            }
            VHelper.Properties.Settings.Default.Save();

            if (demandRadioButton.IsChecked.GetValueOrDefault()) {
                AppState.SetProvider(DiagramDataSource.Demand);
            } else if (dcmRadioButton.IsChecked.GetValueOrDefault()) {
                AppState.SetProvider(DiagramDataSource.Dcm);
                // With no DCM entries, or only null ones, drawing goes on only when LogError
                // returns true.
                if (!visNet.DCMsDictionary.Any() || !visNet.DCMsDictionary.Any(pair => pair.Value != null)) {
                    if (!GetOrCreateCommand().LogError(string.Concat(LocalizedStrings.GetString(1924458309),
                        Environment.NewLine, LocalizedStrings.GetString(1924458629)))) {
                        return;
                    }
                }
            } else if (ModeTwoRadio.IsChecked.GetValueOrDefault()) {
                AppState.SetProvider(DiagramDataSource.TravelTime);
                // Travel times must be built along the sequence before the diagram can show them;
                // a failed build stops here.
                if (!visNet.BuildTravelTimes_AlongPath(sequence, GetNetworkSession().GetHelperFile())) {
                    return;
                }
            }

            var builder = new FreewayPathBuilder(visNet, GetNetworkSession().GetHelperFile(), null);
            if (builder.LoadFreewaySegments(sequence)) {
                // For the DCM source, the DCMs are built from the sequence only after the segments
                // have loaded.
                if (dcmRadioButton.IsChecked.GetValueOrDefault() && !builder.TryBuildDcms(sequence)) {
                    return;
                }
                GetAnalysisContext().ClearOutput();
                GetNetworkView().TryCreateMainVisual(
                    visNet,
                    ImportMode.FreewayDiagram,
                    GetNetworkSession().GetHelperFile(),
                    null,
                    null,
                    null,
                    null,
                    true,
                    CreateSelectionState());
                ApplyViewModeWithOptions(CorridorStage.FreewayDiagram, SelectedCorridor?.Id, false, false);
            }
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, OnPostProcessClick: moved aside unchanged because
        //   CS0246: The type or namespace name 'SpeedHeatmapWindow' could not be found
        //   CS1061: 'NetworkSession' does not contain a definition for 'GetDocument'
        partial void OnPostProcessClickAside(object sender, RoutedEventArgs e)
        {
            OnPostProcessClick(sender, e);
            void OnPostProcessClick(object sender, RoutedEventArgs e)  {
            if (ShutdownHelper.IsBlocked(0.1)) {
                return;
            }

            VISSIMNetwork visNet = GetNetwork();
            if (visNet == null) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924404506));
                return;
            }

            if (SelectedCorridor == null) {
                GetOrCreateCommand().LogWarning(LocalizedStrings.GetString(1924457855));
                return;
            }

            var heatmapWindow = new SpeedHeatmapWindow(visNet, SelectedCorridor,
                GetNetworkSession().GetHelperFile(), GetNetworkSession().GetDocument());
            if (!heatmapWindow.ShowAsDialog(this)) {
                return;
            }

            // A refresh failure is logged as a warning and shown as a status message, and does not
            // stop the heatmap from being drawn.
            try {
                GetAnalysisContext().Refresh();
            }
            catch (Exception ex) {
                AppUtilities.Log.Warn(ex, LocalizedStrings.GetString(1924458548));
                GetAnalysisContext().ShowStatus(string.Concat(LocalizedStrings.GetString(1924431419), ex.Message), 8);
            }

            // The dialog's sequence goes through the same validation as the general-purpose path
            // before it is drawn.
            if (TryValidateSequence(visNet, heatmapWindow.LinkSequence())) {
                ApplySpeedHeatmap(visNet, heatmapWindow.LinkSequence(), heatmapWindow.Heatmap());
            }
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, GroupOdZonesByCorridor: moved aside unchanged because
        //   CS1061: 'NetworkElement' does not contain a definition for 'CorridorId'
        static partial void GroupOdZonesByCorridorAside(IEnumerable<NetworkElement> zones, Func<NetworkElement, double> demandSelector, ref List<CorridorOdGroup> __result)
        {
            __result = GroupOdZonesByCorridor(zones, demandSelector);
            List<CorridorOdGroup> GroupOdZonesByCorridor(IEnumerable<NetworkElement> zones, Func<NetworkElement, double> demandSelector)  {
            var groups = new List<CorridorOdGroup>();
            foreach (IGrouping<long, NetworkElement> corridorZones in zones
                .Where(zone => zone.CorridorId.HasValue)
                .GroupBy(zone => zone.CorridorId.Value)) {
                var group = new CorridorOdGroup { CorridorId = corridorZones.Key };
                foreach (NetworkElement zone in corridorZones) {
                    group.Zones.Add(zone);
                    // On a missing key TryGetValue sets demand to 0, so the first zone on a link
                    // just stores its own demand.
                    group.OriginDemand.TryGetValue(zone.LinkId, out double demand);
                    group.OriginDemand[zone.LinkId] = demand + demandSelector(zone);
                }
                groups.Add(group);
            }
            return groups;
        }
        }

        // From CorridorAnalysisWindow.Toolbar.xaml.cs, FilterArterialOdZones: moved aside unchanged because
        //   CS1061: 'NetworkElement' does not contain a definition for 'Id'
        partial void FilterArterialOdZonesAside(ISet<int> allowedIds, ref List<NetworkElement> __result)
        {
            __result = FilterArterialOdZones(allowedIds);
            List<NetworkElement> FilterArterialOdZones(ISet<int> allowedIds)  {
            if (allowedIds == null || !IsArterialCorridor) {
                return new List<NetworkElement>();
            }
            return CorridorODZones.Where(zone => allowedIds.Contains(zone.Id)).ToList();
        }
        }

}
}
