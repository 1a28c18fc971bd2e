/*
 * Stand-ins for the pieces of the corridor analysis window moved aside into
 * CorridorAnalysisWindow.Aside.cs (out of the build). Each is a partial method with no body here,
 * so a call to it does nothing while the piece stays aside; a piece that yields a value passes it
 * back through its last ref parameter, which keeps its default.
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
        partial void DescribeSelectedCorridorAside(ref string __result);
        partial void BuildSelectedCorridorHandoffsAside(ref System.Collections.Generic.List<VHelper.CorridorHandoffRow> __result);
}
// ==== CorridorAnalysisWindow.BackgroundRuns.cs
partial class CorridorAnalysisWindow {
private sealed partial class DelegateCache {
        // The corridor run's selection predicate and secondary sort key: their bodies are lost and
        // the corridor has several fitting flags (FitsTurningCounts, CanToggleVisibility,
        // IsVisible) and nothing tells which one or which second key, so they stay aside. While aside, no corridor counts as
        // selected and the run stops at its own "no corridor" message.
        internal bool IsCorridorSelected(FreewayCorridorDefinition corridor) { bool __result = false; IsCorridorSelectedAside(corridor, ref __result); return __result; }
        internal int GetCorridorSecondaryKey(FreewayCorridorDefinition corridor) { int __result = 0; GetCorridorSecondaryKeyAside(corridor, ref __result); return __result; }
        partial void IsCorridorSelectedAside(FreewayCorridorDefinition corridor, ref bool __result);
        partial void GetCorridorSecondaryKeyAside(FreewayCorridorDefinition corridor, ref int __result);
}
}
// ==== CorridorAnalysisWindow.FileLoading.cs
partial class CorridorAnalysisWindow {
        partial void AddVehicleClassesAside(VHelper.VISSIMNetwork vissimNetwork);
        partial void NormalizeCorridorAside(VHelper.FreewayCorridorDefinition corridor, ref bool changed);
        partial void ApplyCorridorSequencesAside(VHelper.FreewayCorridorDefinition corridor, ref bool changed);
        partial void OnSettingsPropertyChangedAside1();
}
// ==== CorridorAnalysisWindow.ClearingAndPredicates.cs
partial class CorridorAnalysisWindow {
        partial void RefreshAfterApplyAside1();
}
// ==== CorridorAnalysisWindow.OdmeRun.cs
partial class CorridorAnalysisWindow {
partial class CalibrationRequest {
        partial void RefreshRoutingAside1();
        partial void RefreshRoutingAside2();
}
}
// ==== CorridorAnalysisWindow.OdmeRun.cs
partial class CorridorAnalysisWindow {
        partial void OnAnalyzeClickAside(object sender, RoutedEventArgs e);
}
// ==== CorridorAnalysisWindow.AsyncWorkflows.cs
partial class CorridorAnalysisWindow {
partial class AsyncLoadState {
        partial void ExecuteRunAside(int currentState, ref bool result, ref bool __result);
}
}
// ==== CorridorAnalysisWindow.AsyncWorkflows.cs
partial class CorridorAnalysisWindow {
partial class PathApplyContext {
        partial void ApplyNetworkResultsAside1();
}
}
// ==== CorridorAnalysisWindow.AsyncWorkflows.cs
partial class CorridorAnalysisWindow {
partial class ApplyStateMachine {
        partial void RunAnalysisAside1();
        partial void RunAnalysisAside2();
        partial void RunAnalysisAside3();
}
}
// ==== CorridorAnalysisWindow.AsyncWorkflows.cs
partial class CorridorAnalysisWindow {
partial class AssignSegmentsStateMachine {
        partial void BeginAside(ref bool __result);
        partial void AdvanceAside1();
        partial void AdvanceAside2();
        partial void AdvanceAside3();
        partial void AdvanceAside4();
        partial void FinishAside1();
        partial void FinishAside2();
}
}
// ==== CorridorAnalysisWindow.BackgroundRuns.cs
partial class CorridorAnalysisWindow {
partial class OdmeRunContext {
        partial void ApplyAnalysisAside(Tuple<List<List<SegmentLaneSet>>, FlowAssignment> analysis);
}
}
// ==== CorridorAnalysisWindow.BackgroundRuns.cs
partial class CorridorAnalysisWindow {
partial class ReportWindowContext {
        partial void LoadSelectedRowAside(ref Tuple<RoutingContext, CorridorSection> __result);
}
}
// ==== CorridorAnalysisWindow.BackgroundRuns.cs
partial class CorridorAnalysisWindow {
partial class MatrixInputContext {
        partial void ValidateAside(ref bool __result);
        partial void BuildMatrixDataAside(ref Tuple<IList<string>, double[,]> __result);
}
}
// ==== CorridorAnalysisWindow.CompareAll.cs
partial class CorridorAnalysisWindow {
partial class CellEditContext {
        partial void RemoveCorridorPathsAside();
}
}
// ==== CorridorAnalysisWindow.CompareAll.cs
partial class CorridorAnalysisWindow {
partial class TurnMovementContext {
        partial void MatchesMovementAside(ArterialTurnMovementCode code, ref bool __result);
}
}
// ==== CorridorAnalysisWindow.OdmeSetup.cs
partial class CorridorAnalysisWindow {
        partial void RefreshZoneResultsAside1();
        partial void ReapplyOdmeResultsAside1();
        partial void OnTurnMovementRowClickAside1();
        partial void PrepareNetworkDataAside(ref List<NetworkElement> __result);
        partial void ComputeZoneVolumesAside(ref Dictionary<int, double> __result);
        partial void GetOdmeResultsForDisplayAside(ref List<SequenceMatcher> __result);
        partial void RefreshTurnMovementRowsAside();
        partial void OnTurnMovementPropertyChangedAside(object sender, PropertyChangedEventArgs e);
        partial void UpdateObservedFlowSummaryAside();
        partial void BuildOdmeResultsAside(FlowAssignment assignment, ref List<CountComparison2> __result);
        partial void BuildReportTextAside(ref string __result);
        partial void OnOpenReportClickAside(object sender, RoutedEventArgs e);
}
// ==== CorridorAnalysisWindow.CorridorEditing.xaml.cs
partial class CorridorAnalysisWindow {
        partial void OnCorridorChangedAside1();
        partial void OnCorridorChangedAside2();
        partial void ValidatePathAside(VHelper.FreewayPathDefinition path, ref bool __result);
        partial void OnPathChangedAside(object sender, System.ComponentModel.PropertyChangedEventArgs e);
        partial void ValidatePathConnectionAside(VHelper.FreewayPathConnectionDefinition connection, ref bool __result);
        partial void ValidatePathForCorridorAside(VHelper.FreewayPathDefinition path, ref bool __result);
}
// ==== CorridorAnalysisWindow.CorridorList.cs
partial class CorridorAnalysisWindow {
        partial void ResetAndRestartTimerAside1();
        partial void OnRefreshTimerTickAside1();
        partial void RebuildCorridorSummariesAside1();
        partial void RebuildCorridorSummariesAside2();
        partial void OnResetClickedAside1();
        partial void ApplyOdmeResultsAside(RoutingContext a, bool b, ref string __result);
        partial void OnCorridorItemsChangedAside(object a, System.Collections.Specialized.NotifyCollectionChangedEventArgs b);
        partial void RefreshNetworkRowsAside(System.Collections.Generic.List<VHelper.FreewayCorridorDefinition> d);
        partial void BuildDemandLabelAside(VHelper.FreewayCorridorDefinition a, int b, int c, ref string __result);
        partial void ApplyFitRawCountsAside(bool a, ref bool __result);
}
// ==== CorridorAnalysisWindow.Diagram.cs
partial class CorridorAnalysisWindow {
        partial void RefreshDiagramAside1();
        partial void EnsureDiagramRenderedAside1();
        partial void GetZoneLookupAside(bool a, ref Dictionary<string, NetworkElement> __result);
}
// ==== CorridorAnalysisWindow.OdMatrices.cs
partial class CorridorAnalysisWindow {
        partial void TryBuildCorridorRowsAside(VHelper.VISSIMNetwork network, CorridorODMEResultRecord a, ISet<int> b, ISet<string> c, ref List<CorridorOdGroup> d, ref string e, ref bool __result);
        static partial void AccumulateLinkDemandAside(List<LinkRecord3> a, IEnumerable<CorridorOdGroup> b);
}
// ==== CorridorAnalysisWindow.MatrixGrids.cs
partial class CorridorAnalysisWindow {
        partial void SetODMECountDifferenceThresholdPercentAside1();
        partial void RefreshAllCorridorsAside1();
        partial void CreateTemplateColumnAside(string header, int index, ref System.Windows.Controls.DataGridTemplateColumn __result);
        partial void CreateTextColumnAside(string header, int index, string valuePath, string format, ref System.Windows.Controls.DataGridTemplateColumn __result);
        partial void FindCorridorZoneAside(string label, bool exactMatch, bool excludeClosed, ref NetworkElement zone, ref bool __result);
        partial void ApplyCountDifferencesAside();
        partial void BuildStatusTextAside(ref string __result);
        partial void BuildSummaryTextAside(ref string __result);
        partial void BuildSelectedCorridorsTextAside(ref string __result);
}
// ==== CorridorAnalysisWindow.DemandRolesAndResults.cs
partial class CorridorAnalysisWindow {
        partial void StoreOdmeResultAside(IList<string> zoneIds, double[,] values, double[] rowTargets, double[] columnTargets, bool converged, int iterations, double maximumRowError, double maximumColumnError, double maximumRelativeError, string status);
        partial void TryPersistStartTimeAside(int? startTime, string title, ref bool __result);
}
// ==== CorridorAnalysisWindow.OdZones.cs
partial class CorridorAnalysisWindow {
        partial void HighlightZoneAside1();
        partial void HighlightZoneAside2();
        partial void UpdateZoneValueCacheAside(IEnumerable<NetworkElement> zones);
        partial void LoadCorridorZonesAside(bool showMessageWhenFail, ref bool __result);
        partial void UpdateZoneStatusAside();
        partial void UpdateSummaryTextAside();
        partial void OnZoneActionClickedAside(object sender, RoutedEventArgs e);
}
// ==== CorridorAnalysisWindow.BoundProperties.cs
partial class CorridorAnalysisWindow {
        partial void SetSelectedCorridorDemandClassAside1();
        partial void GetSelectedCountTargetTypeAside(ref VehicleClass __result);
}
// ==== CorridorAnalysisWindow.xaml.cs
partial class CorridorAnalysisWindow {
        partial void DeleteSelectedPathAside(object sender, RoutedEventArgs e);
        partial void RebuildArterialIntersectionsAside();
        static partial void JoinZoneNamesAside(IEnumerable<NetworkElement> zones, ref string __result);
}
// ==== CorridorAnalysisWindow.PairRulesAndSummary.xaml.cs
partial class CorridorAnalysisWindow {
        partial void BuildCorridorReportAside(ref string __result);
        partial void IsZonePairReachableAside(NetworkElement origin, NetworkElement destination, ref bool __result);
        partial void DescribeTypedTargetsAside(CorridorDemandClass demandClass, int startTime, ref string __result);
        partial void UpdateZoneLabelsAside();
}
// ==== CorridorAnalysisWindow.Toolbar.xaml.cs
partial class CorridorAnalysisWindow {
        partial void OnAdjustBottleneckClickAside1();
        static partial void BuildCorridorResultAside(VISSIMNetwork visNet, FreewayCorridorDefinition corridor, ref CorridorPathSet __result);
        partial void CalculatePathSegmentsAside(VISSIMNetwork visNet, CorridorPathSet experiment, ref int expectedPathCount, ref bool returnedAllPaths, ref List<SegmentLaneSet> __result);
        partial void OnRunClickAside(object sender, RoutedEventArgs e);
        partial void UpdateStatusTextAside(object sender, RoutedEventArgs e);
        partial void OnEditCorridorClickAside(object sender, RoutedEventArgs e);
        partial void OnSchematicClickAside(object sender, RoutedEventArgs e);
        partial void OnApplyDiagramClickAside(object sender, RoutedEventArgs e);
        partial void OnPostProcessClickAside(object sender, RoutedEventArgs e);
        static partial void GroupOdZonesByCorridorAside(IEnumerable<NetworkElement> zones, Func<NetworkElement, double> demandSelector, ref List<CorridorOdGroup> __result);
        partial void FilterArterialOdZonesAside(ISet<int> allowedIds, ref List<NetworkElement> __result);
}
}
