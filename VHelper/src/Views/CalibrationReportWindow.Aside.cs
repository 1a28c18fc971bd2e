/*
 * Moved aside unchanged from CalibrationReportWindow (out of the build): the pieces written against
 * another version of the calibration model (the Valid flags of saved overrides, link classes, field
 * travel times and report travel-time rows; the saved Hours list; the travel-time input Name), the
 * node period label and the lost RunReportAsync behind the Run button.
 * CalibrationReportWindow.StandIns.cs declares each as a partial method; each piece says what the
 * window does while it is out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper.Calibration;

namespace Views
{
    public sealed partial class CalibrationReportWindow
    {
        // Moved aside: CalibrationCodeOverride has no Valid (another version of the calibration
        // model); which saved overrides count as valid can't be told.
        partial void LoadSavedOverrides(VHelper.Calibration.CalibrationReportSettings settings)
        {
            // Only entries whose `Valid` is true are kept. Duplicates keep their saved order.
            _overrides.AddRange(System.Linq.Enumerable.Where(settings.CodeOverrides ?? new System.Collections.Generic.List<VHelper.Calibration.CalibrationCodeOverride>(), r => r.Valid));
        }

        // Moved aside: CalibrationLinkClass has no Valid (another version of the calibration model).
        partial void LoadSavedLinkClasses(VHelper.Calibration.CalibrationReportSettings settings)
        {
            _linkClasses.AddRange(System.Linq.Enumerable.Where(settings.LinkClasses ?? new System.Collections.Generic.List<VHelper.Calibration.CalibrationLinkClass>(), r => r.Valid));
        }

        // Moved aside: CalibrationReportSettings keeps StartTime/EndTime, not a Hours list (another
        // version of the calibration model), and whether EndTime is the last hour's start or its
        // end can't be told. Until built, the whole hour list stays selected.
        partial void SelectSavedHours(VHelper.Calibration.CalibrationReportSettings settings, List<HourItem> hours)
        {
            // The start is the first listed hour found in the saved hours, and the end is the last
            // one. Without saved hours the whole list is selected. For example, with starts 0,
            // 3600, 7200 and 10800 and saved hours 3600 and 7200, the range is 3600 to 7200.
            fieldStartHourBox.SelectedItem = hours.FirstOrDefault(hour => settings.Hours != null && settings.Hours.Contains(hour.hourIndex)) ?? hours.First();
            fieldEndHourBox.SelectedItem = hours.LastOrDefault(hour => settings.Hours != null && settings.Hours.Contains(hour.hourIndex)) ?? hours.Last();
        }

        // Moved aside: Intersection has no PeriodLabel(int) and nothing on it names a time period;
        // until built, hours are labelled by their seconds range only.
        static partial void FindHourName(VHelper.VISSIMNetwork network, int start, ref string hourName)
        {
            // The name comes from the first node whose `PeriodLabel` for this start is not blank.
            // When a name exists, the range follows it between two separator texts.
            string name = network != null
                ? network.Nodes.Values.Select(node => node.PeriodLabel(start)).FirstOrDefault(text => !string.IsNullOrWhiteSpace(text))
                : null;
            hourName = name;
        }

        // Moved aside: CalibrationTravelTimeInput has no Valid (another version of the calibration
        // model); until built, no saved field travel times are loaded (network rows still are).
        partial void ReadSavedFieldTimes(VHelper.Calibration.CalibrationReportSettings settings, ref System.Collections.Generic.Dictionary<long, VHelper.Calibration.CalibrationTravelTimeInput> savedField)
        {
            // Only valid saved inputs are used. They are grouped by measurement, and the last
            // input for each measurement wins.
            var field = System.Linq.Enumerable.ToDictionary(System.Linq.Enumerable.GroupBy(System.Linq.Enumerable.Where(settings.TravelTimes ?? new System.Collections.Generic.List<VHelper.Calibration.CalibrationTravelTimeInput>(), input => input.Valid), input => input.Measurement), group => group.Key, group => group.Last());
            savedField = field;
        }

        // Moved aside whole: its only caller is the lost RunReportAsync, and it sets
        // CalibrationTravelTimeInput.Name, which the model lacks (another version of the model).
        private System.Collections.Generic.List<VHelper.Calibration.CalibrationTravelTimeInput> CollectTravelTimeInputs()
        {
            fieldTimesGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // Only rows with a free-flow speed above zero become inputs, so times typed for a row
            // without a speed are not collected. Observed times are ordered by start time.
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(_lines, row => row.FreeFlowSpeed > 0), row => new VHelper.Calibration.CalibrationTravelTimeInput
            {
                Measurement = row.Measurement,
                Name = row.Name,
                Facility = row.Facility,
                Route = row.Route,
                FreeFlowSpeed = row.FreeFlowSpeed ?? 0,
                Observed = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.OrderBy(row.Times, value => value.Key), value => new VHelper.Calibration.CalibrationObservedTime
                {
                    StartTime = value.Key,
                    Seconds = value.Value
                }))
            }));
        }

        // Moved aside: RunReportAsync stands nowhere (where the run results, traffic data and
        // variation folder of CalibrationReportBuilder.BuildCalibrationReport come from can't be
        // told). Until built, Run does nothing and no report is shown, saved or exported.
        async partial void OnRunClickAside(object _, RoutedEventArgs __)
        {
            // An `async void` handler is required by the `Click` signature, and the button's work
            // runs in `RunReportAsync`.
            await RunReportAsync();
        }

        // Moved aside: CalibrationTravelTimeRow has no Valid (another version of the calibration
        // model). Until built, the status line keeps its text after a report is shown.
        partial void ShowRunStatus(VHelper.Calibration.CalibrationReport report, string runText)
        {
            // The travel-time figure counts only valid travel times with at least one hour. A
            // fallback text stands in when `ResultsSource` is empty.
            statusText.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924636822), report.Movements.Count, report.Links.Count, System.Linq.Enumerable.Count(report.TravelTimes, time => time.Valid && time.Hours.Count > 0),
                report.Hours.Count, runText, report.ResultsSource.Length > 0 ? report.ResultsSource : RuntimeGuard.Lookup(1924544722));
        }
    }
}
