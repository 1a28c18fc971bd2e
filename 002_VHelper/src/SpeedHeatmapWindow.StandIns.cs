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

    // The status text, date rows and field states after a load: while aside, a finished load shows
    // no rows and leaves OK disabled.
    partial void UpdateFilterReadinessAside();

    // OK's heatmap build (LoadAsync is lost): while aside, OK builds no heatmap and leaves the
    // window open.
    partial void OkButtonClickAside(object sender, RoutedEventArgs e);
}
