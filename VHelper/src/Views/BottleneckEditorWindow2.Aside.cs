/*
 * Moved aside from BottleneckEditorWindow2.xaml.cs (out of the build). Each piece stands here
 * unchanged, as the body of the partial method that the window calls in its place (stand-ins
 * declared in BottleneckEditorWindow2.StandIns.cs). The comment above each piece names the
 * compiler's reasons and why the missing member can't be written from the code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using VHelper;

namespace Views
{
    public sealed partial class BottleneckEditorWindow2
    {
        // From OnDataFilesUpdate: moved aside unchanged because
        //   CS1061: 'LoadState' does not contain a definition for 'CreateHourRow'
        // The row it builds, BottleneckDemandHourRow, stands aside itself
        // (src/VHelper/BottleneckDemandHourRow.Aside.cs), and LoadState holds no LinkState estimate.
        partial void ShowHourRowsAside(LoadState state)
        {
            HourGrid.ItemsSource = state.Entries.Select(entry => state.CreateHourRow(entry)).ToList();
        }

        // From OnDataFilesUpdate: moved aside unchanged because
        //   CS1061: 'LoadState' does not contain a definition for 'GetZoneValues'
        // A zone's per-hour counts (double?[]) could be read from several SignalParameters
        // arrays (effective bounds, upper bounds, sample values, target values); nothing tells which.
        partial void SetZoneValuesAside(LoadState state)
        {
            state.ZoneValues = state.GetZoneValues;
        }

        // From OnDataFilesUpdate: moved aside unchanged because
        //   CS0103: The name 'GetOriginalCounts' does not exist in the current context
        // Same choice among the SignalParameters arrays as GetZoneValues.
        partial void PickOriginalValuesAside(LoadState state, bool isMp, ref Func<SignalParameters, double?[]> originalExtractor)
        {
            if (isMp)
            {
                // Only locked bundles carry originals. Non-complete bundles use GetOriginalCounts,
                // and complete bundles take them from the raw values. Unlocked bundles leave the
                // extractor null.
                originalExtractor = !state.IsComplete ? new Func<SignalParameters, double?[]>(GetOriginalCounts) : BottleneckDemandZoneRow.TakenFromRaw;
            }
        }

        // From OnDataFilesUpdate: moved aside unchanged because
        //   CS1061: 'LoadState' does not contain a definition for 'CreateZoneRow' / 'CreateFallbackRow'
        // BottleneckDemandZoneRow needs a demand class text, throughput and demand matrices, typed
        // flags and a SimulationState that LoadState does not hold; nothing tells where each comes from.
        partial void BuildZoneRowsAside(LoadState state, RoutingContext bundle, ref List<BottleneckDemandZoneRow> zoneRows)
        {
            var zoneRows = Enumerable.Range(0, bundle.Routes().Count).Select(z => state.CreateZoneRow(z)).ToList();
            if (bundle.IsPartial())
            {
                zoneRows.AddRange(Enumerable.Range(0, bundle.FallbackRoutes().Count).Select(t => state.CreateFallbackRow(t)));
            }
        }

        // From OnDataFilesUpdate: moved aside unchanged because
        //   CS0103: The name 'IsDefaultHour' does not exist in the current context
        // The default hour's test on SignalParameters has several fitting flags; nothing tells which.
        partial void SelectDefaultHourAside(LoadState state, int selectedIndex)
        {
            HourSelector.SelectedIndex = selectedIndex >= 0 && selectedIndex < state.Entries.Count ? selectedIndex : state.Entries.FindIndex(IsDefaultHour);
        }

        // From ButtonSaveToExcel: moved aside unchanged because
        //   CS0103: The name 'ExportChart' does not exist in the current context
        // The workbook layout of the exported chart stands nowhere.
        partial void ExportChartAside(SaveFileDialog browseForFile)
        {
            if (browseForFile.ShowDialog(this) == true) { StatusText.Text = ExportChart(browseForFile.FileName); }
        }
    }
}
