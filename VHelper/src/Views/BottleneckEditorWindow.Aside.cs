/*
 * Moved aside from BottleneckEditorWindow.cs (out of the build). Each piece stands here unchanged,
 * as the body of the partial method that the window calls in its place (stand-ins declared in
 * BottleneckEditorWindow.StandIns.cs). The comment above each piece names the compiler's reasons.
 */
#pragma warning disable
namespace Views
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using VHelper;

    public sealed partial class BottleneckEditorWindow
    {
        // From ShowSelectedRow, the analysis of the selected row and every pane that reads it:
        // moved aside unchanged because
        //   CS0117: 'FreewayAnalysis' does not contain a definition for 'Analyze'
        //   CS0103: The name 'DescribeAnalysis' does not exist in the current context
        //   CS8978: 'method group' cannot be made nullable (RouteLink.StartPosition is a method)
        partial void ShowAnalysisAside(BottleneckRow bottleneckRow)
        {
                // Collects window state and row data into one settings object; Analyze turns it
                // into the BottleneckRecord used by every pane below.
                ModelSettings2 settings = new ModelSettings2();
                settings.SetNetwork(_network);
                settings.SetCorridor(_corridor);
                settings.SetRunOptions(bottleneckRow.Path);
                settings.SetIndex(bottleneckRow.SegmentIndex);
                settings.SetCycleLimit(bottleneckRow.Inrix?.StartPosition);
                settings.SetSelectedIds(_periods);
                // Saved active start times mark which samples start checked; with no saved
                // definition, none do.
                settings.SetPendingIds(bottleneckRow.Saved?.ActiveStartTimes ?? new List<int>());
                settings.SetSignalPlan(bottleneckRow.Inrix);
                settings.SetCycleLimit(_clockStart);
                settings.SetWeights(_weights);
                // Passes the user's entered rate, so an override changes the computed results and
                // the rate shown.
                settings.SetTolerance(bottleneckRow.EnteredRate);
                settings.SetCountStations(_file?.CountStations);
                settings.SetReportOptions(CreateQueueModel());
                _analysis = FreewayAnalysis.Analyze(settings);
                FreewaySegment seg = bottleneckRow.Path.GetSegments()[bottleneckRow.SegmentIndex];

                // A missing start or end time shows a dash, and the INRIX part is added only when
                // GetDelay has a value.
                SegmentSummary.Text = "Showing " + FreewayAnalysis.DescribeSegment(seg) + " \u00b7 segment " + (bottleneckRow.SegmentIndex + 1).ToString(CultureInfo.CurrentCulture) + '\u2009' + '\u00b7' + '\u2009' + "periods " + ((_analysis.GetStartTime().HasValue) ? ("AM\u2009" + _analysis.GetStartTime().Value.ToString(CultureInfo.InvariantCulture)) : "—") + ((_analysis.GetDelay().HasValue) ? ("INRIX\u2009" + _analysis.GetDelay().Value.ToString(CultureInfo.InvariantCulture) + "\u2009:15") : string.Empty) + " / " + ((_analysis.GetEndTime().HasValue) ? ("PM\u2009" + _analysis.GetEndTime().Value.ToString(CultureInfo.InvariantCulture)) : "—") + '\u2009' + "\u00b7 " + DescribeStationMatches(bottleneckRow.Path, _analysis);

                // True when the row has no INRIX link or there is no clock start. It makes the
                // check boxes editable (only for saved rows) and hides the INRIX-related columns.
                bool flag = bottleneckRow.Inrix == null || !_clockStart.HasValue;
                SourcesNote.Visibility = ((_analysis.GetSamples().Count <= 0) ? Visibility.Collapsed : Visibility.Visible);
                SourcesNote.Text = (flag ? "Saved bottlenecks can be used without INRIX. Discharge-rate sources: INRIX take-off, INRIX terminal, previously entered user-provided count (not restored), and count-station estimate." : "For each saved period, select the discharge-rate sources to weight; unselected sources are ignored during the recalculation. Discharge-rate sources: INRIX take-off, INRIX terminal, previously entered user-provided count (not restored), and count-station estimate.");

                // One check box per sample; Tag holds the sample's order offset so
                // StartTime_Toggled can read the selection back.
                foreach (FilterOptions item in _analysis.GetSamples())
                {
                    CheckBox element = new CheckBox
                    {
                        Content = FormatTime(item.GetOrder()),
                        IsChecked = item.GetIsReversed(),
                        IsEnabled = (flag && bottleneckRow.Saved != null),
                        Margin = new Thickness(0.0, 0.0, 14.0, 0.0),
                        Tag = item.GetOrder()
                    };
                    // The handlers are attached after IsChecked is set in the initializer, so
                    // building the box raises no toggle.
                    element.Checked += StartTime_Toggled;
                    element.Unchecked += StartTime_Toggled;
                    StartTimePanel.Children.Add(element);
                }

                HourGrid.ItemsSource = (from h in _analysis.GetSamples()
                                        select CreateHourRow(h)).ToList();
                // These six columns always share InrixColumn's visibility.
                InrixColumn.Visibility = (flag ? Visibility.Collapsed : Visibility.Visible);
                TerminalColumn.Visibility = InrixColumn.Visibility;
                TakeOffColumn.Visibility = InrixColumn.Visibility;
                ModeColumn.Visibility = InrixColumn.Visibility;
                CountColumn.Visibility = InrixColumn.Visibility;
                NoteColumn.Visibility = InrixColumn.Visibility;
                DataGridTextColumn delayColumn = DelayColumn;
                long? num = _analysis.GetDelay();
                delayColumn.Visibility = (num.HasValue ? Visibility.Visible : Visibility.Collapsed);
                DataGridTextColumn timeoutColumn = TimeoutColumn;
                num = _analysis.GetTimeout();
                // The timeout column appears only when neither a start time nor a delay is known.
                timeoutColumn.Visibility = ((num.HasValue && !_analysis.GetStartTime().HasValue && !_analysis.GetDelay().HasValue) ? Visibility.Visible : Visibility.Collapsed);
                NotesText.Text = string.Join(Environment.NewLine, from w in _analysis.GetNotes()
                                                                  select ToUpperFirst(w));
                // The "0.#" format keeps one decimal at most; 1843.27 shows as "1843.3".
                DischargeRateBox.Text = _analysis.GetDischarged().ToString("0.#", CultureInfo.CurrentCulture);
                DetailSummary.Text = DescribeAnalysis(_analysis);
                DrawProfileChart();
                ShowStationCounts();
        }

        // From SaveBottleneck_Click: moved aside unchanged because
        //   CS0117: 'FreewayAnalysis' does not contain a definition for 'SaveBottleneck'
        partial void SaveSelectedRowAside(BottleneckRow bottleneckRow)
        {
            FreewayPathRecord path = bottleneckRow.Path;
            double? discharge;
            // Returns the stored bottleneck and, through discharge, the rate it set. The message
            // mentions the discharge only when that value is non-null.
            CorridorBottleneck corridorBottleneck = FreewayAnalysis.SaveBottleneck(_corridor, path, bottleneckRow.SegmentIndex, bottleneckRow.Inrix, _analysis, out discharge, _periods, _clockStart, null);
            _changed?.Invoke();
            MessageLabel.Text = FreewayAnalysis.DescribeSegment(path.GetSegments()[bottleneckRow.SegmentIndex]) + " saved with the recalculated durations for periods " + _analysis.GetDischargeRatio().ToString("0.##", CultureInfo.CurrentCulture) + "\u2009+\u2009" + _analysis.GetDischarged().ToString("0.#", CultureInfo.CurrentCulture) + "\u2009hr" + ((discharge.HasValue) ? ("; discharge set to " + discharge.Value.ToString("0.#", CultureInfo.CurrentCulture) + " vehicles/lane/hour") : string.Empty);
            ReloadBottlenecks(corridorBottleneck, null);
        }

        // From AnalyzePath_Click: moved aside unchanged because
        //   CS0117: 'FreewayAnalysis' does not contain a definition for 'AnalyzePath'
        //   CS0117: 'FreewayAnalysis' does not contain a definition for 'SummarizeResults'
        partial void AnalyzeWholePathAside(FreewayPathRecord path, List<RouteLink> value)
        {
            List<FlowInputRecord> list = FreewayAnalysis.AnalyzePath(_network, _corridor, path, value, _periods, _clockStart, _weights, CreateQueueModel(), _file?.CountStations);
            _changed?.Invoke();
            ReloadBottlenecks(null, null);
            MessageLabel.Text = FreewayAnalysis.SummarizeResults(list);
        }

        // From DrawProfileChart: moved aside unchanged because
        //   CS1061: 'BottleneckRecord' does not contain a definition for 'HasValidSamples'
        //   (it stands aside in BottleneckRecord.ValidSamples.cs: its sample test is lost)
        partial void AppendSamplesNoteAside(List<MeasurementSample> list, ref string text)
        {
            if (_analysis.HasValidSamples())
            {
                text += ((list.Count > 1) ? " and positive INRIX q'" : " (INRIX data was not available for a profile)");
            }
        }
    }
}
