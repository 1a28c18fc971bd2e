/*
 * Declares interfaces and delegates whose implementations are not in this file, and every
 * implementer must supply each listed member. Several members share a name and differ only by
 * parameter types, so overload resolution at each call site chooses between them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

internal interface FlowSolverBase
{
    void Solve(IProgress<int> progress, CancellationToken cancellationToken, bool initialize, List<VHelper.GapTime> gapTimes);
    void SetIterations(int iterations);
    void SetConverged(bool converged);
}

/// <summary>
/// It is not IEnumerator and has no GetEnumerator, so foreach cannot iterate it directly.
/// </summary>
internal interface IStateMachine
{
    bool MoveNext();
    object GetCurrent();
    void Reset();
}

/// <summary>
/// Any method that takes one object and returns an object converts to this delegate.
/// </summary>
public delegate object TooltipProvider(object item);

// The main window's host interface (IAppHost in the window's other parts is this one, see
// TypeAliases.MainWindow2.cs). Its members carry the names MainWindow2 implements; the earlier
// Open overloads were these under one name: Open(network, path) = IsCurrentNetwork, Open(network) =
// ResetNetwork, Open(force) = ToggleAnalysisAsync, Open(issue) = HighlightIssue, the Task<bool>
// Open(network, path, name) = ImportAndReplaceAsync; RefreshView/ClearView were two of the three
// no-argument members below.
internal interface IMainView
{
    string GetCurrentFilePath();
    bool IsBusy();
    void BeginBusy();
    void EndBusy();
    VHelper.VISSIMNetwork GetNetwork();
    bool IsCurrentNetwork(VHelper.VISSIMNetwork network, string filePath);
    void ResetNetwork(VHelper.VISSIMNetwork network);
    void ValidateConflictAreas();
    Task ToggleAnalysisAsync(bool force);
    void HighlightIssue(ReviewIssue issue);
    Task<bool> ImportAndReplaceAsync(VHelper.VISSIMNetwork network, string filePath, string currentFilePath);
}

internal interface ILinkPosition
{
    long LinkID { get; set; }
    double Position { get; set; }
}

internal interface AlternateScalarSource
{
    double Length { get; set; }
}

/// <summary>
/// It inherits LinkID and Position, so an implementer supplies three properties.
/// </summary>
internal interface ILaneReference : ILinkPosition
{
    int LaneID { get; set; }
}

public interface NetworkTable
{
    int Count { get; }
    System.Collections.IList GetRows();
    void ResetRows();
}

internal interface IAsyncState
{
    IStateMachine GetStateMachine();
}

internal interface INumberedItem
{
    long Number { get; }
    string Name { get; }
}

// The main window as host of its tool windows and panels (IViewHost in the window's other parts
// and in the tool windows is this one, see TypeAliases.MainWindow2.cs). Its members carry the
// names MainWindow2 implements (MainWindow.SaveRoutesSignals.xaml.cs); the earlier Apply overloads were these
// under one name, in the same order. The last members are the ones IViewHost's callers use that
// have no counterpart here.
internal partial interface AnalysisContext
{
    void ShowNetwork();
    void ShowResults();
    bool IsNetworkVisible();
    bool IsResultsVisible();
    void AddStateChangedHandler(EventHandler handler);
    void RemoveStateChangedHandler(EventHandler handler);
    void RefreshView();
    void ShowArea(FitMetrics metrics);
    void ShowStatus(string message, int seconds);
    /// <summary>
    /// A null value switches the progress bar to indeterminate.
    /// </summary>
    void SetProgress(int? value);
    void HighlightLinks(IEnumerable<long> linkIds);
    void ShowSelection(NetworkSelection selection);
    void ShowSource(NetworkSource source);
    void SaveProject();
    void ClearIssues();
    void RefreshIssues();
    void SaveNetwork();
    void ShowTrafficCompositions();
    NetworkEditor GetEditor();
    void HighlightLinkPairs(IEnumerable<long> first, IEnumerable<long> second);
    void ReplaceRoutes();
    ValidationResult RunOperation(Window owner, Func<NetworkEditor, ValidationResult> operation);
    void ShowCategory(Views.NetworkObjectKind kind);
    void RefreshProject();
    void ResetBrowser();
    void ShowImportedNetwork(VHelper.VISSIMNetwork network, ImportMode mode);
    void ShowAssignment(TrafficAssignment assignment);
    void OpenNetwork(string path);
    void ShowVehicleInputs();
    void BeginUpdate();
    void EndUpdate();
    void BeginEvaluationImport();
    void EvalButton1Status();
    void EvalButton2Status();
    Views.NetworkViewControl GetResultsView();
}

public interface IAnalysisCommand
{
    void LogWarning(string message);
    void LogError(string message, Exception exception = null);
}

internal interface RouteState
{
    void Begin();
    /// <summary>
    /// MouseButtonEventArgs derives from MouseEventArgs, so a call with a button event binds to
    /// this overload rather than the next one.
    /// </summary>
    bool Handle(MouseButtonEventArgs e);
    bool Handle(MouseEventArgs e);
    bool OnMouseUpButton(MouseButtonEventArgs e);
    bool Begin(MouseButtonEventArgs e);
    bool OnRightButton(MouseButtonEventArgs e);
    bool Handle(KeyEventArgs e);
}

public interface DiagramRendererBase
{
    void RenderAll();
}

internal interface ChangeTracker
{
    string Description { get; }
    NetworkActionQueue GetLinkSet();
}

internal delegate void ChartStyle(VHelper.VISSIMVisualBuilder builder, LegendItem item, DrawingVisual visual, object data, TrafficSample sample);

public interface ReaderBase
{
    IReadOnlyList<LinkVehicleClassMap> ReadRows(string path, ExcelRange range);
}

public interface ProfileReaderBase
{
    IReadOnlyList<LinkFlow> Read(string path, ExcelRange range);
}

public interface NameCodeReaderBase
{
    IReadOnlyList<NameCodeMap> Read(string path, WorksheetRange range);
}

/// <summary>
/// ID is read-only through the interface, while UsedBy and Usage can be set by anything holding it.
/// </summary>
public interface UsageRowBase
{
    int ID { get; }
    int UsedBy { get; set; }
    string Usage { get; set; }
}
