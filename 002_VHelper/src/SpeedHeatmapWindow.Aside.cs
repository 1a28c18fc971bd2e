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

    // From UpdateFilterReadiness (whole): moved aside unchanged because
    //   CS1061: 'ModelSettings' does not contain a definition for 'InvalidReason', 'SegmentPairs',
    //   'MatchedLength', 'Rows', 'AverageConfidence', 'FilteredRecords', 'HasConfidenceScore' or
    //   'HasCValue': the loaded statistics count rows in two longs (GetPeriodStart, GetPeriodEnd)
    //   and record no confidence or c-value columns, so none has one fitting member. (Its
    //   'MatchedSegments', 'Dates', 'HasReferenceSpeed' and 'HasHistoricalAverageSpeed' would be
    //   GetMeasurements, GetQuarterHourProfiles, HasTravelTimes and HasDataCollections.)
    //   CS1061: 'RowHandler' does not contain a definition for 'OnRowChanged' (lost; its only
    //   caller is here)
    partial void UpdateFilterReadinessAside()
    {
        UpdateFilterReadiness();
        void UpdateFilterReadiness()
        {
            var settings = loadedSettings;
            UpdateGroupStates();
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

            string dateRange;
            // The range takes the first and last entries of Dates as its ends, so their order decides
            // what is shown. A single date shows only one end.
            if (settings.Dates.Count != 0)
            {
                var dateFormat = RuntimeGuard.Lookup(1924470898);
                dateRange = settings.Dates.Count.ToString()
                    + (settings.Dates.Count == 1 ? RuntimeGuard.Lookup(1924492247) : RuntimeGuard.Lookup(1924492256))
                    + " ("
                    + settings.Dates[0].Timestamp.ToString(dateFormat, CultureInfo.CurrentCulture)
                    + (settings.Dates.Count <= 1 ? string.Empty : RuntimeGuard.Lookup(1924588635) + settings.Dates[settings.Dates.Count - 1].Timestamp.ToString(dateFormat, CultureInfo.CurrentCulture))
                    + ")";
            }
            else
                dateRange = RuntimeGuard.Lookup(1924492251);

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

            var weekdays = GetSelectedWeekdays();
            foreach (var profile in settings.Dates)
            {
                var row = new InrixDateRow
                {
                    Date = profile.Timestamp,
                    Records = profile.StartTicks,
                    CorridorSpeed = FormatSpeed(profile.Level),
                    Use = !initiallyDeselectedDates.Contains(profile.Timestamp)
                };
                row.WeekdayChosen = weekdays.Contains(profile.Timestamp.DayOfWeek);
                dateRows.Add(row);
            }
            // Handlers are attached only after all rows are built, so setting row properties above
            // raises nothing to them. Each RowHandler pairs one row with this window.
            foreach (var row in dateRows)
            {
                var handler = new RowHandler { Host = this, Row = row };
                row.PropertyChanged += handler.OnRowChanged;
            }

            // First throws if the item is missing, so these tags must stay in the speed field list.
            // Fields absent from the CSV are disabled.
            var unavailable = SpeedFieldComboBox.Items.OfType<ComboBoxItem>().First(item =>
                Equals(item.Tag, InrixSpeedField.ReferenceSpeed));
            unavailable.IsEnabled = settings.HasReferenceSpeed;
            var historicalSpeedItem = SpeedFieldComboBox.Items.OfType<ComboBoxItem>().First(item =>Equals(item.Tag, InrixSpeedField.HistoricalAverageSpeed));
            historicalSpeedItem.IsEnabled = settings.HasHistoricalAverageSpeed;
            var selectedField = SpeedFieldComboBox.SelectedItem as ComboBoxItem;
            // If the current field was just disabled, Speed is selected instead and a note is appended
            // to the status.
            if (selectedField is { IsEnabled: false })
            {
                var fieldName = Equals(selectedField.Tag, InrixSpeedField.HistoricalAverageSpeed) ? "Historical average" : "Reference speed";
                SelectComboBoxItem(SpeedFieldComboBox, InrixSpeedField.Speed);
                CsvStatusTextBlock.Text += " " + fieldName + " is not available; Speed will be used.";
            }
            // Quality controls are enabled only when the CSV has the matching columns.
            MinimumConfidenceComboBox.IsEnabled = settings.HasConfidenceScore;
            MinimumCValueTextBox.IsEnabled = settings.HasCValue;
            OkButton.IsEnabled = true;
            UpdateOutputPreview();
            RenderHeatmap();
        }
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
