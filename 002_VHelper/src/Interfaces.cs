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

internal interface IMainView
{
    bool Open(VHelper.VISSIMNetwork network, string path);
    void RefreshView();
    Task<bool> Open(VHelper.VISSIMNetwork network, string path, string name);
    void Open(VHelper.VISSIMNetwork network);
    void ClearView();
    Task Open(bool force);
    void Open(ReviewIssue issue);
}

internal interface IFreewayCommands
{
    void Execute();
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

internal interface AnalysisContext
{
    void Apply(EventHandler handler);
    void Remove(EventHandler handler);
    void Begin();
    void Apply(FitMetrics metrics);
    void Apply(string name, int value);
    /// <summary>
    /// Several single-parameter overloads take reference types alongside this nullable one, so a
    /// bare Apply(null) is ambiguous and will not compile. Cast the null to the intended parameter
    /// type.
    /// </summary>
    void Apply(int? value);
    void Apply(IEnumerable<long> numbers);
    void Apply(NetworkSource source);
    void Apply(NetworkSelection selection);
    void Refresh();
    void Clear();
    void Cancel();
    void Commit();
    void Reset();
    void Apply(IEnumerable<long> first, IEnumerable<long> second);
    void Invalidate();
    ValidationResult Apply(Window owner, Func<NetworkEditor, ValidationResult> action);
    void Apply(Views.NetworkObjectKind kind);
    void Close();
    void Save();
    void Apply(VHelper.VISSIMNetwork network, ImportMode mode);
    void Apply(TrafficAssignment assignment);
    void Apply(string value);
    void Reload();
}

public interface IAnalysisCommand
{
    void LogWarning(string message);
    void LogError(string message, Exception exception);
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
