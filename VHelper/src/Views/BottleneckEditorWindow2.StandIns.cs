/*
 * Stand-ins for the pieces of the peak-demand window moved aside into
 * BottleneckEditorWindow2.Aside.cs (out of the build). Each is a partial method with no body here,
 * so a call to it does nothing while the piece stays aside; a piece that yields a value passes it
 * back through its ref parameter, which keeps its default.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using VHelper;

namespace Views
{
    public sealed partial class BottleneckEditorWindow2
    {
        // The hour grid's rows: while aside, the hour grid stays empty.
        partial void ShowHourRowsAside(LoadState state);

        // The zone count reader of the row factories: while aside, it stays null.
        partial void SetZoneValuesAside(LoadState state);

        // The original-values reader of locked bundles: while aside, it stays null.
        partial void PickOriginalValuesAside(LoadState state, bool isMp, ref Func<SignalParameters, double?[]> originalExtractor);

        // The zone (and fallback-route) rows: while aside, the zone grid has its columns and no rows.
        partial void BuildZoneRowsAside(LoadState state, RoutingContext bundle, ref List<BottleneckDemandZoneRow> zoneRows);

        // The hour selection after a rebuild: while aside, no hour is selected and the chart stays
        // empty until one is picked.
        partial void SelectDefaultHourAside(LoadState state, int selectedIndex);

        // The chart export: while aside, Export shows no save dialog and writes nothing.
        partial void ExportChartAside(SaveFileDialog browseForFile);
    }
}
