/*
 * Stand-ins for the pieces of the speed heatmap window moved aside into SpeedHeatmapWindow.Aside.cs
 * (out of the build). Each is a partial method with no body here, so a call to it does nothing
 * while the piece stays aside; a piece that yields a value passes it back through its ref
 * parameter, which keeps its default.
 */
using System.Windows;

internal sealed partial class SpeedHeatmapWindow
{
    // Whether the loaded file is usable (its InvalidReason is lost): while aside, the setting
    // groups stay disabled.
    partial void IsReadyAside(ref bool __result);

    // The unusable-file report: while aside, every loaded file counts as usable.
    partial void ReportInvalidFileAside(ModelSettings settings, ref bool __result);

    // The loaded file's summary line (rows, matched segments, dates, length, confidence): while
    // aside, the status keeps its loading text.
    partial void ReportFileSummaryAside(ModelSettings settings, string dateRange);

    // The date rows' change handlers: while aside, toggling a row's Use changes nothing else.
    partial void HookRowHandlersAside();

    // The confidence and c-value filters' availability: while aside, both keep their state.
    partial void EnableQualityControlsAside(ModelSettings settings);

    // OK's heatmap build (LoadAsync is lost): while aside, OK builds no heatmap and leaves the
    // window open.
    partial void OkButtonClickAside(object sender, RoutedEventArgs e);
}
