/*
 * Moved aside from SpeedHeatmapWindow.cs (out of the build). Each piece stands here unchanged,
 * inside the partial method that the window calls in its place (stand-ins declared in
 * SpeedHeatmapWindow.StandIns.cs). The comment above each piece names the compiler's reasons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using VHelper;
using Rectangle = System.Windows.Shapes.Rectangle;

internal sealed partial class SpeedHeatmapWindow
{
    // From UpdateGroupStates: moved aside unchanged because
    //   CS1061: 'ModelSettings' does not contain a definition for 'InvalidReason'
    // The loaded speed statistics (ModelSettings, filled by SpeedDataReader.ReadStatisticsFile)
    // hold no reason why a file is unusable, and no member fits one.
    partial void IsReadyAside(ref bool __result)
    {
        var isReady = loadedSettings?.InvalidReason is null;
        __result = isReady;
    }

    // From UpdateFilterReadiness, the unusable-file branch: moved aside unchanged because
    //   CS1061: 'ModelSettings' does not contain a definition for 'InvalidReason', 'SegmentPairs',
    //   'MatchedSegments' (GetMeasurements) or 'MatchedLength'
    // The loaded statistics record no reason why a file is unusable, no segment pairs and no
    // matched length, and no member fits any of them.
    partial void ReportInvalidFileAside(ModelSettings settings, ref bool __result)
    {
        var returned = true;
        ReportInvalidFile();
        __result = returned;
        void ReportInvalidFile()
        {
        if (settings.InvalidReason is not null)
        {
            var pairs = string.Join("... +", settings.SegmentPairs.Select(pair => pair.ToString()));
            CsvStatusTextBlock.Text = string.Concat(
                RuntimeGuard.Lookup(1924489551),
                settings.InvalidReason,
                RuntimeGuard.Lookup(1924491814),
                settings.MatchedSegments.Count.ToString(),
                settings.MatchedSegments.Count == 1 ? RuntimeGuard.Lookup(1924491777) : RuntimeGuard.Lookup(1924491799),
                settings.MatchedLength.ToString(RuntimeGuard.Lookup(1924608954), CultureInfo.CurrentCulture),
                RuntimeGuard.Lookup(1924491888),
                pairs.Length > 0 ? RuntimeGuard.Lookup(1924471234) + pairs : string.Empty,
                RuntimeGuard.Lookup(1924491887));
            OkButton.IsEnabled = true;
            UpdateOutputPreview();
            RenderHeatmap();
            return;
        }
        returned = false;
        }
    }

    // From UpdateFilterReadiness, the loaded-file summary: moved aside unchanged because
    //   CS1061: 'ModelSettings' does not contain a definition for 'Rows', 'MatchedSegments'
    //   (GetMeasurements), 'MatchedLength', 'AverageConfidence' or 'FilteredRecords'
    // The statistics count rows in two longs (GetPeriodStart, GetPeriodEnd) with nothing telling
    // which is the row count or the filtered count, and hold no matched length or confidence.
    partial void ReportFileSummaryAside(ModelSettings settings, string dateRange)
    {
        // Rows and matched counts always appear. Length is added only when positive, confidence
        // only when it is not NaN, and filtered records only when there are any. Parts are joined
        // with "; ".
        var parts = new List<string>
        {
            settings.Rows.ToString("N0", CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924492232),
            settings.MatchedSegments.Count.ToString() + RuntimeGuard.Lookup(1924492089),
            dateRange
        };
        if (settings.MatchedLength > 0d)
            parts.Add(settings.MatchedLength.ToString(RuntimeGuard.Lookup(1924608954), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924492073));
        if (!double.IsNaN(settings.AverageConfidence))
            parts.Add(settings.AverageConfidence.ToString(RuntimeGuard.Lookup(1924492058), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924492045));
        if (settings.FilteredRecords > 0L)
            parts.Add(settings.FilteredRecords.ToString("N0", CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924492156));
        CsvStatusTextBlock.Text = string.Join("; ", parts) + ".";
    }

    // From UpdateFilterReadiness: moved aside unchanged because
    //   CS1061: 'SpeedHeatmapWindow.RowHandler' does not contain a definition for 'OnRowChanged'
    // What a date row's change updates is lost: the strip reads no row's Use.
    partial void HookRowHandlersAside()
    {
        // Handlers are attached only after all rows are built, so setting row properties above
        // raises nothing to them. Each RowHandler pairs one row with this window.
        foreach (var row in dateRows)
        {
            var handler = new RowHandler { Host = this, Row = row };
            row.PropertyChanged += handler.OnRowChanged;
        }
    }

    // From UpdateFilterReadiness: moved aside unchanged because
    //   CS1061: 'ModelSettings' does not contain a definition for 'HasConfidenceScore' or 'HasCValue'
    // The statistics record no confidence-score or c-value column.
    partial void EnableQualityControlsAside(ModelSettings settings)
    {
        // Quality controls are enabled only when the CSV has the matching columns.
        MinimumConfidenceComboBox.IsEnabled = settings.HasConfidenceScore;
        MinimumCValueTextBox.IsEnabled = settings.HasCValue;
    }

    // From OkButton_Click: moved aside unchanged because
    //   CS0103: The name 'LoadAsync' does not exist in the current context
    // The heatmap build it runs (settings from the controls, InrixSpeedHeatmapData from the file)
    // stands nowhere: the reader returns an InrixHeatmapState and nothing tells how Heatmap is made.
    partial void OkButtonClickAside(object sender, RoutedEventArgs e)
    {
        OkButton_Click(sender, e);
        async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadAsync();
        }
    }
}
