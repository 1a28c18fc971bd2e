/*
 * Drives the bottleneck review window: the user picks a path, and the grid lists bottleneck rows
 * built from saved corridor bottlenecks and INRIX route links. Selecting a row runs
 * FreewayAnalysis on it and keeps the result in _analysis. That result feeds the summary text, the
 * start-time check boxes, the hour grid, the demand/capacity profile chart, the count-station grid
 * and the discharge chart. An edit either changes the saved CorridorBottleneck in _corridor, calls
 * _changed and reloads the list through ReloadBottlenecks, or changes the row's EnteredRate and
 * reruns the analysis. _updating stops control events from acting while the detail panes are
 * rebuilt.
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

    public sealed partial class BottleneckEditorWindow : Window
    {
        /// <summary>
        /// Passed into every analysis; HasCountAtLink also reads its LinkConnectorsDict.
        /// </summary>
        private readonly VISSIMNetwork _network;

        /// <summary>
        /// Supplies the count stations and the queue model; every use is null-conditional, so the
        /// window works without it.
        /// </summary>
        private readonly VHelperFile _file;

        /// <summary>
        /// Owns the bottleneck list that the add, delete and save actions change in place.
        /// </summary>
        private readonly FreewayCorridorDefinition _corridor;

        /// <summary>
        /// Raised after every change to the corridor's bottleneck data; it may be null.
        /// </summary>
        private readonly Action _changed;

        /// <summary>
        /// Analysis period ids; when empty, HasCountAtLink always returns false.
        /// </summary>
        private readonly List<int> _periods;

        /// <summary>
        /// Clock start in minutes. When null, FormatTime shows offsets as ranges and the
        /// INRIX-related columns are hidden.
        /// </summary>
        private readonly int? _clockStart;

        private readonly Dictionary<int, double> _weights;

        /// <summary>
        /// Row last shown by ShowSelectedRow; the edit handlers act on it rather than reading the
        /// grid again.
        /// </summary>
        private BottleneckRow _selectedRow;

        /// <summary>
        /// Analysis result for _selectedRow; null when no row is selected, and every reader checks
        /// for that.
        /// </summary>
        private BottleneckRecord _analysis;

        /// <summary>
        /// Set while ShowSelectedRow rebuilds the controls, so that check-box and text-box events
        /// raised by those rebuilds are ignored.
        /// </summary>
        private bool _updating;

        private readonly string _inrixPath;

        /// <summary>
        /// Route links keyed by entry-path Id; AnalyzePath_Click does nothing for a path with no
        /// entry or an empty list.
        /// </summary>
        private readonly Dictionary<int, List<RouteLink>> _routeLinksByPath;

        /// <summary>
        /// Keyed by entry-path Id; DescribeStationMatches reads it to list the count stations at
        /// matched points.
        /// </summary>
        private readonly Dictionary<int, LinkSelection> _selectionsByPath;

        /// <summary>
        /// Station colours picked by station index modulo 7, in both the station grid and the
        /// discharge chart, so a row and its line share a colour; the eighth station (index 7)
        /// reuses SteelBlue.
        /// </summary>
        private static readonly Brush[] StationBrushes = new Brush[7]
      {
      Brushes.SteelBlue,
      Brushes.DarkOrange,
      Brushes.SeaGreen,
      Brushes.MediumPurple,
      Brushes.Crimson,
      Brushes.Teal,
      Brushes.Sienna
      };

        /// <summary>
        /// Builds a new queue model on every call, so each analysis reads the current file
        /// settings.
        /// </summary>
        private QueueModel CreateQueueModel()
        {
            return QueueModel.FromFileOrDefault(_file);
        }

        /// <summary>
        /// Null when nothing is selected or the selected item is not a PathItem.
        /// </summary>
        private FreewayPathRecord GetSelectedPath()
        {
            return (PathSelector.SelectedItem as PathItem)?.GetPath();
        }

        private void PathSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes nulls because the rows of a different path cannot keep the old selection.
            ReloadBottlenecks(null, null);
        }

        /// <summary>
        /// Rebuilds the segment list and the bottleneck rows of the selected path: one row per
        /// INRIX route link (joined with the saved bottleneck on the same link), then one per saved
        /// bottleneck that no route link reached. The row holding selectSaved or selectInrix is
        /// selected again, and the detail panes are rebuilt.
        /// </summary>
        private void ReloadBottlenecks(CorridorBottleneck selectSaved, RouteLink selectInrix)
        {
            FreewayPathRecord path = GetSelectedPath();
            List<BottleneckRow> rows = new List<BottleneckRow>();
            if (path == null)
            {
                BottleneckSelector.ItemsSource = null;
            }
            else
            {
                List<FreewaySegment> segments = path.GetSegments();
                BottleneckSelector.ItemsSource = segments.Select((FreewaySegment s, int i) => new SegmentItem(s, i)).ToList();
                int pathId = path.GetEntryPath().Id;
                List<CorridorBottleneck> saved = _corridor.Bottleneck.Bottlenecks.Where((CorridorBottleneck c) => c != null && c.PathId == pathId).ToList();
                if (_routeLinksByPath.TryGetValue(pathId, out var links))
                {
                    foreach (RouteLink r in links)
                    {
                        int index = FindSegmentIndex(path, r);
                        if (index < 0)
                        {
                            continue;
                        }
                        CorridorBottleneck match = saved.FirstOrDefault((CorridorBottleneck c) => c.LinkId == segments[index].LinkID);
                        if (match != null)
                        {
                            saved.Remove(match);
                        }
                        rows.Add(CreateRow(path, index, r, match));
                    }
                }
                foreach (CorridorBottleneck c in saved)
                {
                    int index = segments.FindIndex((FreewaySegment s) => s.LinkID == c.LinkId);
                    if (index >= 0)
                    {
                        rows.Add(CreateRow(path, index, null, c));
                    }
                }
            }
            BottleneckGrid.ItemsSource = rows;
            BottleneckGrid.SelectedItem = rows.FirstOrDefault((BottleneckRow row) => (selectSaved != null && row.Saved == selectSaved) || (selectInrix != null && row.Inrix == selectInrix));
            ShowSelectedRow();
        }

        private static int FindSegmentIndex(FreewayPathRecord path, RouteLink r)
        {
            return FreewayAnalysis.FindSegmentIndex(path.GetSegments(), r);
        }

        /// <summary>
        /// Builds one grid row from a segment plus an optional INRIX link (r) and an optional saved
        /// bottleneck; either may be null, but segmentIndex must be a valid index into the path's
        /// segments.
        /// </summary>
        private BottleneckRow CreateRow(FreewayPathRecord path, int segmentIndex, RouteLink r, CorridorBottleneck saved)
        {
            FreewaySegment segment = path.GetSegments()[segmentIndex];
            // A missing saved bottleneck counts as zero active start times, which selects the
            // first "When" wording below.
            List<int> activeStartTimes = saved?.ActiveStartTimes ?? new List<int>();
            return new BottleneckRow
            {
                Path = path,
                SegmentIndex = segmentIndex,
                Inrix = r,
                Saved = saved,
                EnteredRate = ((saved != null && saved.DischargeSource == BottleneckDischargeSource.Entered) ? saved.DischargeRatePerLane : null),
                Where = FreewayAnalysis.DescribeSegment(segment) + "\u2009(seg " + segment.NumLanes.ToString(CultureInfo.CurrentCulture) + (segment.NumLanes == 1 ? "\u2009lane" : "\u2009lanes"),
                Source = ((r != null && saved != null) ? "Saved + INRIX" : ((r != null) ? "INRIX observed" : "Not collected")),
                When = ((r != null) ? (ClockTimeHelper.FormatMinutesAsClock(r.MinNumber()) + RuntimeGuard.Lookup(1924588635) + ClockTimeHelper.FormatMinutesAsClock(r.MaxNumber())) : ((activeStartTimes.Count == 0) ? RuntimeGuard.Lookup(1924590227) : ((activeStartTimes.Count == 1) ? RuntimeGuard.Lookup(1924590252) : (activeStartTimes.Count.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924568004))))),
                ReachMiles = ((r != null) ? (r.MaxStartPosition() * 0.0006213712121212121).ToString(RuntimeGuard.Lookup(1924573067), CultureInfo.CurrentCulture) : string.Empty)
            };
        }

        private void BottleneckGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSelectedRow();
        }

        /// <summary>
        /// Rebuilds every detail pane for the grid's selected row. Delete needs a saved definition,
        /// while Save and the rate box need only a row. The work sits in try/finally so _updating
        /// is cleared even if the analysis throws.
        /// </summary>
        private void ShowSelectedRow()
        {
            BottleneckRow bottleneckRow = BottleneckGrid.SelectedItem as BottleneckRow;
            _selectedRow = bottleneckRow;
            DeleteButton.IsEnabled = ((bottleneckRow?.Saved) != null);
            SaveButton.IsEnabled = (bottleneckRow != null);
            DischargeRateBox.IsEnabled = (bottleneckRow != null);
            _updating = true;
            try
            {
                // Cleared before the branch so that no check boxes from the previous row remain.
                StartTimePanel.Children.Clear();
                // With no row, all panes are emptied and both charts are redrawn against a null
                // _analysis, which leaves them blank.
                if (bottleneckRow == null)
                {
                    _analysis = null;
                    SegmentSummary.Text = "The standard freeway checks did not find unmet demand in this path.";
                    SourcesNote.Visibility = Visibility.Collapsed;
                    HourGrid.ItemsSource = null;
                    NotesText.Text = string.Empty;
                    DischargeRateBox.Text = string.Empty;
                    DetailSummary.Text = string.Empty;
                    DrawProfileChart();
                    ShowStationCounts();
                    return;
                }

                ShowAnalysisAside(bottleneckRow);
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// Capitalises the first character in the current culture; null or empty input is returned
        /// unchanged, and "queue spills" becomes "Queue spills".
        /// </summary>
        private static string ToUpperFirst(string a)
        {
            if (!string.IsNullOrEmpty(a))
            {
                return char.ToUpper(a[0], CultureInfo.CurrentCulture) + a.Substring(1);
            }

            return a;
        }

        /// <summary>
        /// Writes the checked offsets back to the saved bottleneck in panel order. Rows without a
        /// saved definition are ignored, and so are changes made during a rebuild. The reload then
        /// reselects the same saved bottleneck.
        /// </summary>
        private void StartTime_Toggled(object sender, RoutedEventArgs e)
        {
            if (_updating || _selectedRow?.Saved == null)
            {
                return;
            }
            _selectedRow.Saved.ActiveStartTimes = (from box in StartTimePanel.Children.OfType<CheckBox>()
                                                   where box.IsChecked == true
                                                   select (int)box.Tag).ToList();
            _changed?.Invoke();
            ReloadBottlenecks(_selectedRow.Saved, null);
        }

        private void DischargeRateBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CommitEnteredRate();
                // Marks the key as handled so that Return triggers no other action.
                e.Handled = true;
            }
        }

        private void DischargeRateBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitEnteredRate();
        }

        /// <summary>
        /// Turns the rate box text into the row's EnteredRate override. Empty text clears the
        /// override. Text that does not parse, or that is zero or negative, restores the computed
        /// rate and shows a message. Only a real change reruns ShowSelectedRow.
        /// </summary>
        private void CommitEnteredRate()
        {
            // This method is also called from LostFocus and from the save and analyze actions, so
            // it must do nothing during a rebuild or when no analysis exists.
            if (_updating || _selectedRow == null || _analysis == null)
            {
                return;
            }
            string text = DischargeRateBox.Text.Trim();
            double? entered;
            if (text.Length == 0)
            {
                entered = null;
            }
            else
            {
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var result) || result <= 0.0)
                {
                    DischargeRateBox.Text = _analysis.GetDischarged().ToString("0.#", CultureInfo.CurrentCulture);
                    MessageLabel.Text = "Enter a positive number of vehicles per lane per hour.";
                    return;
                }
                // The box shows the computed rate, so committing that text unchanged must not
                // create an override. With a computed 1843.27 and text "1843.3", |1843.3 − 1843| =
                // 0.3 < 0.5, so nothing happens. Once an override exists, the check is skipped.
                if (Math.Abs(result - Math.Round(_analysis.GetDischarged())) < 0.5 && !_selectedRow.EnteredRate.HasValue)
                {
                    return;
                }
                entered = result;
            }
            double? enteredRate = _selectedRow.EnteredRate;
            // Nullable.Equals treats null and null as equal, so clearing an already empty override
            // does not rerun the analysis.
            if (Nullable.Equals(entered, enteredRate))
            {
                return;
            }
            _selectedRow.EnteredRate = entered;
            ShowSelectedRow();
        }

        /// <summary>
        /// Needs both a path and a segment selection. The bottleneck for the same entry path and
        /// link ID is reused rather than added twice, so a second click only reselects it.
        /// </summary>
        private void AddBottleneck_Click(object sender, RoutedEventArgs e)
        {
            FreewayPathRecord path = GetSelectedPath();
            SegmentItem segmentItem;
            if (path == null || (segmentItem = BottleneckSelector.SelectedItem as SegmentItem) == null)
            {
                return;
            }
            int pathId = path.GetEntryPath().Id;
            // Matching is done by LinkId rather than by segment index, so segments on the same
            // link share one definition.
            CorridorBottleneck bottleneck = _corridor.Bottleneck.Bottlenecks.FirstOrDefault((CorridorBottleneck c) => c != null && c.PathId == pathId && c.LinkId == segmentItem.GetSegment().LinkID);
            if (bottleneck == null)
            {
                bottleneck = CreateBottleneck(path, segmentItem.GetIndex());
                _corridor.Bottleneck.Bottlenecks.Add(bottleneck);
                _changed?.Invoke();
                MessageLabel.Text = "Inserted a new bottleneck at " + FreewayAnalysis.DescribeSegment(segmentItem.GetSegment()) + ".";
            }
            ReloadBottlenecks(bottleneck, null);
        }

        /// <summary>
        /// Removes the saved definition by reference; any INRIX rows for the segment are not
        /// touched.
        /// </summary>
        private void DeleteBottleneck_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedRow?.Saved == null)
            {
                return;
            }
            _corridor.Bottleneck.Bottlenecks.Remove(_selectedRow.Saved);
            _changed?.Invoke();
            MessageLabel.Text = "Deleted the bottleneck definition for " + FreewayAnalysis.DescribeSegment(_selectedRow.Path.GetSegments()[_selectedRow.SegmentIndex]) + " (INRIX data, if any, is unchanged).";
            // Cleared before the reload so that no handler acts on the deleted row.
            _selectedRow = null;
            ReloadBottlenecks(null, null);
        }

        /// <summary>
        /// A typed rate that has not been committed is committed first. That may rerun the
        /// analysis, so _selectedRow and _analysis are read only afterwards.
        /// </summary>
        private void SaveBottleneck_Click(object sender, RoutedEventArgs e)
        {
            CommitEnteredRate();
            BottleneckRow bottleneckRow = _selectedRow;
            if (bottleneckRow == null || _analysis == null)
            {
                return;
            }

            SaveSelectedRowAside(bottleneckRow);
        }

        /// <summary>
        /// Runs the whole-path analysis for a path that has INRIX route links, then reloads with no
        /// selection and shows the summary of the results.
        /// </summary>
        private void AnalyzePath_Click(object sender, RoutedEventArgs e)
        {
            FreewayPathRecord path;
            if ((path = GetSelectedPath()) == null || !_routeLinksByPath.TryGetValue(path.GetEntryPath().Id, out var value) || value.Count == 0)
            {
                return;
            }
            CommitEnteredRate();
            BottleneckRow current = _selectedRow;
            // When the selected row on this same path (compared by reference) has an entered rate
            // and INRIX data, it is saved first, so the override is stored before the path-wide
            // analysis runs.
            if (current != null && current.EnteredRate.HasValue && _selectedRow.Inrix != null && (object)_selectedRow.Path == path)
            {
                SaveBottleneck_Click(sender, e);
            }
            AnalyzeWholePathAside(path, value);
        }

        /// <summary>
        /// The new Id is one more than the largest Id among the non-null bottlenecks, or 1 when
        /// there are none; Ids 3 and 7 give 8.
        /// </summary>
        private CorridorBottleneck CreateBottleneck(FreewayPathRecord path, int segmentIndex)
        {
            return new CorridorBottleneck
            {
                Id = (from c in _corridor.Bottleneck.Bottlenecks
                      where c != null
                      select c.Id).DefaultIfEmpty(0).Max() + 1,
                Name = FreewayAnalysis.DescribeSegment(path.GetSegments()[segmentIndex]),
                PathId = path.GetEntryPath().Id,
                LinkId = path.GetSegments()[segmentIndex].LinkID
            };
        }

        private void ProfileCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawProfileChart();
        }

        /// <summary>
        /// Draws the demand/capacity profile of the current analysis. It needs at least 120×90
        /// pixels and two samples; otherwise it leaves the canvas empty, apart from a hint when an
        /// analysis exists. Margins are 64 left, 18 right and 46 bottom, and the y axis runs from
        /// zero to a rounded maximum.
        /// </summary>
        private void DrawProfileChart()
        {
            ChartScale scale = new ChartScale();
            ProfileCanvas.Children.Clear();
            double actualWidth = ProfileCanvas.ActualWidth;
            double actualHeight = ProfileCanvas.ActualHeight;
            if (actualWidth < 120.0 || actualHeight < 90.0)
            {
                return;
            }

            List<MeasurementSample> v = _analysis?.GetSegments();
            if (((v != null) ? v.Count : 0) < 2)
            {
                if (_analysis != null)
                {
                    DrawLabel("Run the standard freeway analysis to visualize the demand and capacity profiles.", 12.0, 12.0, Brushes.DimGray, double.NaN, TextAlignment.Left);
                }

                return;
            }

            List<MeasurementSample> list = _analysis.GetLinks();
            // The extra top space fits the second legend row, which is drawn only for an INRIX
            // profile.
            scale.PlotTop = ((list.Count > 1) ? 50 : 34);
            // A 600-pixel-wide canvas gives a 518-pixel plot.
            scale.PlotWidth = actualWidth - 64.0 - 18.0;
            scale.PlotHeight = actualHeight - scale.PlotTop - 46.0;
            scale.StartTime = v[0].GetSize();
            scale.EndTime = v[v.Count - 1].GetSize();
            // The top of the scale covers both the largest sample weight and the largest INRIX
            // ratio, rounded up by NiceCeiling; a peak of 1830 gives 2000.
            scale.MaxRate = NiceCeiling(Math.Max(v.Max((MeasurementSample r) => r.GetWeight()), (list.Count > 0) ? list.Max((MeasurementSample r) => r.GetRatio()) : 0.0));
            Func<int, double> x = scale.TimeToX;
            Func<double, double> y = scale.RateToY;
            if (list.Count > 1)
            {
                // The translucent band between the INRIX weight and ratio lines; it is drawn first
                // so that the main band and lines sit on top.
                Polygon polygon = new Polygon
                {
                    Fill = new SolidColorBrush(Color.FromArgb(45, 220, 20, 60))
                };
                foreach (MeasurementSample item in list)
                {
                    polygon.Points.Add(new Point(x(item.GetSize()), y(item.GetWeight())));
                }

                // The points run forward along one series and back along the other, so the polygon
                // closes into a band between them.
                foreach (MeasurementSample item2 in list.AsEnumerable().Reverse())
                {
                    polygon.Points.Add(new Point(x(item2.GetSize()), y(item2.GetRatio())));
                }

                ProfileCanvas.Children.Add(polygon);
            }

            Polygon polygon2 = new Polygon
            {
                Fill = new SolidColorBrush(Color.FromArgb(70, 255, 140, 0))
            };
            foreach (MeasurementSample item3 in v)
            {
                polygon2.Points.Add(new Point(x(item3.GetSize()), y(item3.GetWeight())));
            }

            foreach (MeasurementSample item4 in v.AsEnumerable().Reverse())
            {
                polygon2.Points.Add(new Point(x(item4.GetSize()), y(item4.GetRatio())));
            }

            ProfileCanvas.Children.Add(polygon2);
            // Grid lines and labels at zero, half and full scale.
            foreach (double rate in new double[3] { 0.0, scale.MaxRate / 2.0, scale.MaxRate })
            {
                ProfileCanvas.Children.Add(new Line
                {
                    X1 = 64.0,
                    X2 = 64.0 + scale.PlotWidth,
                    Y1 = y(rate),
                    Y2 = y(rate),
                    Stroke = Brushes.Gainsboro
                });
                DrawLabel(rate.ToString("0.#", CultureInfo.CurrentCulture), 4.0, y(rate) - 8.0, Brushes.DimGray, 54.0, TextAlignment.Right);
            }

            ProfileCanvas.Children.Add(new Line
            {
                X1 = 64.0,
                X2 = 64.0,
                Y1 = scale.PlotTop,
                Y2 = scale.PlotTop + scale.PlotHeight,
                Stroke = Brushes.Gray
            });
            ProfileCanvas.Children.Add(new Line
            {
                X1 = 64.0,
                X2 = 64.0 + scale.PlotWidth,
                Y1 = scale.PlotTop + scale.PlotHeight,
                Y2 = scale.PlotTop + scale.PlotHeight,
                Stroke = Brushes.Gray
            });
            // Labels only the samples that fall a whole multiple of 3600 after the first one.
            foreach (MeasurementSample item5 in v.Where((MeasurementSample r) => (r.GetSize() - scale.StartTime) % 3600 == 0))
            {
                bool flag = item5.GetSize() == scale.EndTime;
                // The last label is right-aligned so that its right edge sits 16 pixels past the
                // point, inside the 18-pixel right margin, instead of being centred and clipped.
                DrawLabel(FormatTime(item5.GetSize()), flag ? (x(item5.GetSize()) - 80.0 + 18.0 - 2.0) : (x(item5.GetSize()) - 40.0), scale.PlotTop + scale.PlotHeight + 4.0, Brushes.DimGray, 80.0, flag ? TextAlignment.Right : TextAlignment.Center);
            }
            ProfileCanvas.Children.Add(CreatePolyline(v, (MeasurementSample r) => r.GetWeight(), x, y, Brushes.SteelBlue));
            ProfileCanvas.Children.Add(CreatePolyline(v, (MeasurementSample r) => r.GetRatio(), x, y, Brushes.DarkOrange));
            if (list.Count > 1)
            {
                ProfileCanvas.Children.Add(CreatePolyline(list, (MeasurementSample r) => r.GetRatio(), x, y, Brushes.Crimson));
            }

            DrawLegend(72.0, 8.0, Brushes.SteelBlue, "AM 15-min period " + _analysis.GetStartTime() + RuntimeGuard.Lookup(1924566854));
            DrawLegend(72.0 + Math.Max(260.0, scale.PlotWidth / 2.0), 8.0, Brushes.DarkOrange, "PM 15-min period " + _analysis.GetEndTime());
            if (list.Count > 1)
            {
                DrawLegend(72.0, 26.0, Brushes.Crimson, "INRIX q' (veh/h)");
            }

            // The footnote depends on whether the analysis merged windows and, if it has valid
            // samples, on whether an INRIX profile exists.
            string text = (_analysis.GetIsMerged() ? "Colored cells mark the 3-hour windows with positive combined V/C in this analysis" : "No combined V/C\u202f>\u202f1.0 window was detected in this analysis");
            AppendSamplesNoteAside(list, ref text);

            DrawLabel(text, 64.0, actualHeight - 20.0, Brushes.DimGray, scale.PlotWidth, TextAlignment.Left);
        }

        /// <summary>
        /// Points follow the row order, and rate picks which value of each row is plotted.
        /// </summary>
        private static Polyline CreatePolyline(List<MeasurementSample> rows, Func<MeasurementSample, double> rate, Func<int, double> xAt, Func<double, double> yAt, Brush stroke)
        {
            Polyline polyline = new Polyline
            {
                Stroke = stroke,
                StrokeThickness = 2.0
            };
            foreach (MeasurementSample row in rows)
            {
                polyline.Points.Add(new Point(xAt(row.GetSize()), yAt(rate(row))));
            }

            return polyline;
        }

        /// <summary>
        /// Draws a 22-pixel line at the label's mid-height (y + 8) with the label 28 pixels to its
        /// right; with no canvas given, it draws on ProfileCanvas.
        /// </summary>
        private void DrawLegend(double x, double y, Brush stroke, string text, Canvas canvas = null)
        {
            Canvas obj = canvas ?? ProfileCanvas;
            obj.Children.Add(new Line
            {
                X1 = x,
                X2 = x + 22.0,
                Y1 = y + 8.0,
                Y2 = y + 8.0,
                Stroke = stroke,
                StrokeThickness = 3.0
            });
            DrawLabel(text, x + 28.0, y, Brushes.Black, double.NaN, TextAlignment.Left, canvas);
        }

        /// <summary>
        /// NaN width leaves the block sized to its text; otherwise the width lets the alignment
        /// take effect.
        /// </summary>
        private void DrawLabel(string text, double x, double y, Brush brush, double width, TextAlignment alignment, Canvas canvas = null)
        {
            TextBlock textBlock = new TextBlock
            {
                Text = text,
                Foreground = brush,
                FontSize = 11.0,
                TextAlignment = alignment
            };
            if (!double.IsNaN(width))
            {
                textBlock.Width = width;
            }

            Canvas.SetLeft(textBlock, x);
            Canvas.SetTop(textBlock, y);
            Canvas obj = canvas ?? ProfileCanvas;
            obj.Children.Add(textBlock);
        }

        /// <summary>
        /// Fills the station grid and its summary from the analysis's count-station series. The
        /// grid's selected index is saved first and restored afterwards, because replacing
        /// ItemsSource clears the selection. The apply button stays disabled unless a row is
        /// selected again.
        /// </summary>
        private void ShowStationCounts()
        {
            CountStationSeries data = _analysis?.GetSource();
            int num = StationGrid.SelectedIndex;
            ApplyStationButton.IsEnabled = false;
            if (data == null)
            {
                StationGrid.ItemsSource = null;
                // With an analysis but no series, the status text explains why no station was
                // matched.
                StationSummary.Text = ((_analysis == null) ? string.Empty : DescribeStationStatus());
                DrawDischargeChart();
                return;
            }
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            // Keeps the count entries whose parallel valid flag is true (the Where overload passes
            // the index). These values are minute offsets shown as clock times.
            List<int> activeIndices = data.GetCounts().Where((int _, int k) => data.GetValidFlags()[k]).ToList();
            // 15 and 60 get fixed wording; any other step, such as 5, is written as "5-min"
            // followed by a thin space.
            string text = ((data.GetSampleOffset() == 15) ? "15-min" : ((data.GetSampleOffset() != 60) ? (data.GetSampleOffset().ToString(currentCulture) + "-min\u2009") : "60-min"));
            // The shown range ends one sample step after the last valid entry; a last entry of 465
            // with a 15-minute step ends at 480.
            StationSummary.Text = "Track 5 counts by count station, all on-ramps..., " + data.GetCountStation().Name + (string.IsNullOrEmpty(data.GetCountStation().Direction) ? string.Empty : (" \u00b7 " + data.GetCountStation().Direction + RuntimeGuard.Lookup(1924536465))) + "\u2009• select a station to load its " + text + " counts into the analysis\u2009• " + data.GetSamples().Count.ToString(currentCulture) + ((data.GetSamples().Count == 1) ? "station" : "stations") + " were read 2\u2009" + ClockTimeHelper.FormatMinutesAsClock(activeIndices[0]) + "\u2013" + ClockTimeHelper.FormatMinutesAsClock(activeIndices[activeIndices.Count - 1] + data.GetSampleOffset()) + ((_selectedRow?.Inrix != null) ? " and reconciled against the selected INRIX score" : string.Empty) + '\u2009' + '\u2022' + '\u2009' + activeIndices.Count.ToString(currentCulture) + '\u2009' + text + ((activeIndices.Count == 1) ? string.Empty : "windows") + " in the '" + data.GetSampleCount().ToString(currentCulture) + ((data.GetSampleCount() == 1) ? "period" : "periods") + ((_analysis.GetLevel() > 0) ? RuntimeGuard.Lookup(1924591949) : string.Empty);
            // Each station row gets the brush for its index, matching the chart line drawn for the
            // same index.
            List<StationDischargeRow> list = (from rows in data.GetSamples().Select((AnimationState that, int index) => new StationDischargeRow(that, index, activeIndices.Count, StationBrushes[index % StationBrushes.Length]))
                                              select rows).ToList();
            // A combined row is added only when there are at least two stations.
            if (list.Count > 1)
            {
                list.Add(new StationDischargeRow(data));
            }

            StationGrid.ItemsSource = list;
            // A saved index of 3 with only two rows leaves the selection cleared.
            StationGrid.SelectedIndex = ((num >= 0 && num < list.Count) ? num : (-1));
            ApplyStationButton.IsEnabled = StationGrid.SelectedItem != null;
            DrawDischargeChart();
        }

        /// <summary>
        /// Checks the possible reasons in order and returns the first that applies: no stations, no
        /// direction data, no INRIX link ID, no clock start, no ramp match, and otherwise a match.
        /// </summary>
        private string DescribeStationStatus()
        {
            List<CountStation> countStations = _file?.CountStations ?? new List<CountStation>();
            if (countStations.Count == 0)
            {
                return "Not analyzed — the input file defines no count stations, so no segment can be matched to a station's 5-minute counts.";
            }
            // Applies only when every station's Direction is missing, empty or blank.
            if (countStations.All((CountStation s) => string.IsNullOrWhiteSpace(s.Direction)))
            {
                return "Ramp/direction unknown — no count station includes direction information, so all stations are treated as on-ramps.";
            }
            long? num = _analysis.GetDelay();
            if (!num.HasValue)
            {
                return "Ramp/direction status unavailable — selected INRIX window information is missing.";
            }
            if (!_clockStart.HasValue)
            {
                return RuntimeGuard.Lookup(1924592675);
            }
            // No station is found for the link ID, and no station's counts match the link's
            // expected values in every period.
            if (CountStationHelper.FindStation(countStations, num.Value, null, null) == null && !countStations.Any(HasCountAtLink))
            {
                return "No count-station ramp located — no count station has a connector-flow entry for the INRIX link ID " + num.Value.ToString(CultureInfo.InvariantCulture) + ", so all stations are treated as on-ramps.";
            }
            else
            {
                return "Count-station ramp match: " + ((_selectedRow?.Inrix == null) ? "not evaluated until INRIX data is collected" : "see the current status area below");
            }
        }

        private void StationGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyStationButton.IsEnabled = (StationGrid.SelectedItem != null);
            DrawDischargeChart();
        }

        private void DischargeCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawDischargeChart();
        }

        /// <summary>
        /// Rounds the station's per-lane rate to a whole number and uses it as the override. The
        /// analysis is rerun at once; nothing is saved until Save is used.
        /// </summary>
        private void ApplyStation_Click(object sender, RoutedEventArgs e)
        {
            StationDischargeRow item;
            if (_selectedRow == null || (item = StationGrid.SelectedItem as StationDischargeRow) == null)
            {
                return;
            }

            _selectedRow.EnteredRate = Math.Round(item.RatePerLane);
            ShowSelectedRow();
            // The combined row has a negative Index, which selects the 60-minute wording.
            MessageLabel.Text = "Used the " + item.RatePerLane.ToString("0.#", CultureInfo.CurrentCulture) + " veh/ln/hr count as the active per-lane discharge rate for " + ((item.Index < 0) ? "the 60-minute station count" : (item.Day + " count station column")) + ", reconciled against the selected INRIX score.";
        }

        /// <summary>
        /// Plots each station's count series against one slot per count entry, with the valid slots
        /// shaded. It needs a canvas of at least 160×70 and some non-null values. Margins are 56
        /// left, 14 right, 10 top and 22 bottom.
        /// </summary>
        private void DrawDischargeChart()
        {
            RateChartScale scale = new RateChartScale();
            DischargeCanvas.Children.Clear();
            CountStationSeries value = _analysis?.GetSource();
            double actualWidth = DischargeCanvas.ActualWidth;
            double actualHeight = DischargeCanvas.ActualHeight;
            if (actualWidth < 160.0 || actualHeight < 70.0 || value == null || value.GetCounts().Count == 0)
            {
                return;
            }

            scale.PlotWidth = actualWidth - 56.0 - 14.0;
            scale.PlotHeight = actualHeight - 10.0 - 22.0;
            scale.SegmentCount = value.GetCounts().Count;
            List<double> list = (from c in value.GetSamples()
                                 from v in c.GetTargets()
                                 where v.HasValue
                                 select v.Value).ToList();
            if (list.Count == 0)
            {
                return;
            }

            // The gridline step is 1000 when the values spread more than 2500, and 500 otherwise.
            double num = ((list.Max() - list.Min() > 2500.0) ? 1000 : 500);
            scale.MinRate = Math.Floor(list.Min() / num) * num;
            // Values from 1420 to 2260 use a step of 500 and give a range of 1000 to 2500. Flat
            // values of 2000 give 2000 to 2500, because of the Max, so the range is never zero
            // when RateToPlotY divides by it.
            scale.MaxRate = Math.Max(scale.MinRate + num, Math.Ceiling(list.Max() / num) * num);
            Func<int, double> arg = scale.SegmentToX;
            Func<int, double> x = scale.SegmentCenterToX;
            Func<double, double> y = scale.RateToPlotY;
            for (int i = 0; i < scale.SegmentCount; i++)
            {
                if (!value.GetValidFlags()[i])
                {
                    continue;
                }

                Rectangle rectangle = new Rectangle
                {
                    Width = arg(i + 1) - arg(i) + 0.5,
                    Height = scale.PlotHeight,
                    Fill = new SolidColorBrush(Color.FromArgb(40, byte.MaxValue, 140, 0))
                };
                Canvas.SetLeft(rectangle, arg(i));
                Canvas.SetTop(rectangle, 10.0);
                DischargeCanvas.Children.Add(rectangle);
            }

            foreach (double rate in new double[3] { scale.MinRate, (scale.MinRate + scale.MaxRate) / 2.0, scale.MaxRate })
            {
                DischargeCanvas.Children.Add(new Line
                {
                    X1 = 56.0,
                    X2 = 56.0 + scale.PlotWidth,
                    Y1 = y(rate),
                    Y2 = y(rate),
                    Stroke = Brushes.Gainsboro
                });
                DrawLabel(rate.ToString("0.#", CultureInfo.CurrentCulture), 2.0, y(rate) - 8.0, Brushes.DimGray, 48.0, TextAlignment.Right, DischargeCanvas);
            }

            DischargeCanvas.Children.Add(new Line
            {
                X1 = 56.0,
                X2 = 56.0,
                Y1 = 10.0,
                Y2 = scale.PlotHeight + 10.0,
                Stroke = Brushes.Gray
            });
            DischargeCanvas.Children.Add(new Line
            {
                X1 = 56.0,
                X2 = 56.0 + scale.PlotWidth,
                Y1 = scale.PlotHeight + 10.0,
                Y2 = scale.PlotHeight + 10.0,
                Stroke = Brushes.Gray
            });
            for (int i = 0; i < scale.SegmentCount; i++)
            {
                // Ticks and labels appear only at entries whose minute offset is a whole hour.
                if (value.GetCounts()[i] % 60 != 0)
                {
                    continue;
                }

                DischargeCanvas.Children.Add(new Line
                {
                    X1 = arg(i),
                    X2 = arg(i),
                    Y1 = scale.PlotHeight + 10.0,
                    Y2 = scale.PlotHeight + 10.0 + 4.0,
                    Stroke = Brushes.Gray
                });
                DrawLabel(ClockTimeHelper.FormatMinutesAsClock(value.GetCounts()[i]), arg(i) - 40.0, scale.PlotHeight + 10.0 + 5.0, Brushes.DimGray, 80.0, TextAlignment.Center, DischargeCanvas);
            }

            // The combined row's negative Index matches no station, so no line is drawn thicker
            // for it.
            int? num2 = (StationGrid.SelectedItem as StationDischargeRow)?.Index;
            // The first and last valid slots bound each station's dashed reference line.
            int num3 = value.GetValidFlags().IndexOf(true);
            int num4 = value.GetValidFlags().LastIndexOf(true);
            for (int j = 0; j < value.GetSamples().Count; j++)
            {
                AnimationState station = value.GetSamples()[j];
                Brush stroke = StationBrushes[j % StationBrushes.Length];
                Polyline polyline = null;
                for (int i = 0; i < scale.SegmentCount; i++)
                {
                    // A missing value ends the current line, so gaps are left open rather than
                    // bridged.
                    if (!station.GetTargets()[i].HasValue)
                    {
                        polyline = null;
                        continue;
                    }
                    if (polyline == null)
                    {
                        polyline = new Polyline
                        {
                            Stroke = stroke,
                            StrokeThickness = ((j == num2) ? 3.0 : 1.6),
                            StrokeLineJoin = PenLineJoin.Round
                        };
                        DischargeCanvas.Children.Add(polyline);
                    }
                    polyline.Points.Add(new Point(x(i), y(station.GetTargets()[i].Value)));
                }
                // Dashed line at the station's GetOffsetX value across the valid slots, in the
                // station's own colour.
                DischargeCanvas.Children.Add(new Line
                {
                    X1 = arg(num3),
                    X2 = arg(num4 + 1),
                    Y1 = y(station.GetOffsetX()),
                    Y2 = y(station.GetOffsetX()),
                    Stroke = stroke,
                    StrokeThickness = 1.0,
                    StrokeDashArray = new DoubleCollection
                {
                    4.0,
                    3.0
                }
                });
            }
        }

        /// <summary>
        /// Returns the smallest of 1, 2, 5 or 10 times a power of ten that is at least the value,
        /// and 1 for zero or negative input. For 1830 the power is 1000, 1000 &lt; 1830 ≤ 2000, so
        /// it returns 2000; 340 gives 500.
        /// </summary>
        private static double NiceCeiling(double value)
        {
            if (value <= 0.0)
            {
                return 1.0;
            }

            double num = Math.Pow(10.0, Math.Floor(Math.Log10(value)));
            double[] array = new double[4] { 1.0, 2.0, 5.0, 10.0 };
            for (int i = 0; i < array.Length; i++)
            {
                double num2 = array[i];
                if (num2 * num >= value)
                {
                    return num2 * num;
                }
            }

            return 10.0 * num;
        }

        /// <summary>
        /// The saved argument is the analysis result. Its start and end keys, with duplicates
        /// removed by Distinct and nulls skipped, each pick the first matching link of the path's
        /// selection. The stations listed there are joined into one sentence, or an empty string
        /// when none are found.
        /// </summary>
        private string DescribeStationMatches(FreewayPathRecord path, BottleneckRecord saved)
        {
            if (path?.GetEntryPath() == null || !_selectionsByPath.TryGetValue(path.GetEntryPath().Id, out var value))
            {
                return string.Empty;
            }
            List<string> list = new List<string>();
            foreach (long? item in new long?[2]
            {
            saved.GetStartTime(),
            saved.GetEndTime()
            }.Distinct())
            {
                if (!item.HasValue)
                {
                    continue;
                }

                SimulationState state = value.GetLinks().FirstOrDefault((SimulationState p) => p.GetKey() == item.Value);
                if (state != null && state.GetItems().Count != 0)
                {
                    list.Add("AM period " + item.Value.ToString(CultureInfo.InvariantCulture) + ": " + string.Join(", ", from r in state.GetItems()
                                                                                                                               select DescribeSignal(r)));
                }
            }

            return (list.Count == 0) ? string.Empty : ("Count stations at matched freeway points: " + string.Join("; ", list) + ".");
        }

        /// <summary>
        /// Offsets are divided by 60 with integer division and added to the clock start; a start of
        /// 420 and an offset of 5400 pass 510 to the clock formatter.
        /// </summary>
        private string FormatTime(int offset)
        {
            if (!_clockStart.HasValue)
            {
                return CorridorSection.FormatTimeRange(offset);
            }
            return ClockTimeHelper.FormatMinutesAsClock(_clockStart.Value + offset / 60);
        }

        private BottleneckHourRow CreateHourRow(FilterOptions row)
        {
            return new BottleneckHourRow(row, FormatTime(row.GetOrder()));
        }

        /// <summary>
        /// True only when, for every period, the network link keyed by the analysis's GetDelay
        /// value has an expected value and the station's count equals it. A null count never
        /// matches. It is called only after DescribeStationStatus has confirmed that GetDelay has a
        /// value.
        /// </summary>
        private bool HasCountAtLink(CountStation station)
        {
            if (station == null || _periods.Count == 0)
            {
                return false;
            }

            return _periods.All(delegate (int period)
            {
                if (!_network.LinkConnectorsDict.TryGetValue(_analysis.GetDelay().Value, out var link) || !link.GetTypeIdsByKey().TryGetValue(period, out var expected))
                {
                    return false;
                }
                int? count = station.CountAt(period);
                return count == expected;
            });
        }

        /// <summary>
        /// Joins the time, the mode label and, when MinGreen is set, its clock time.
        /// </summary>
        private string DescribeSignal(SignalState r)
        {
            return FormatTime(r.Count) + "\u2009:\u2009" + r.ModeLabel + (r.MinGreen.HasValue ? (", " + ClockTimeHelper.FormatMinutesAsClock(r.MinGreen.Value) + ".") : string.Empty);
        }

        /// <summary>
        /// Pairs a segment with its position in the path so AddBottleneck_Click can build a
        /// bottleneck from the selected item; ToString supplies the display text, which shows the
        /// position counted from 1.
        /// </summary>
        private sealed class SegmentItem
        {
            private readonly FreewaySegment _segment;

            private readonly int _index;

            internal SegmentItem(FreewaySegment segment, int index)
            {
                _segment = segment;
                _index = index;
            }

            internal FreewaySegment GetSegment()
            {
                return _segment;
            }

            internal int GetIndex()
            {
                return _index;
            }

            public override string ToString()
            {
                return FreewayAnalysis.DescribeSegment(GetSegment()) + RuntimeGuard.Lookup(1924589704) + (GetIndex() + 1).ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924540292) + GetSegment().NumLanes.ToString(CultureInfo.CurrentCulture) + (GetSegment().NumLanes == 1 ? RuntimeGuard.Lookup(1924588338) : RuntimeGuard.Lookup(1924588495));
            }
        }

        /// <summary>
        /// Wraps a path for PathSelector; the display falls back to the entry-path Id when its name
        /// is blank.
        /// </summary>
        private sealed class PathItem
        {
            private readonly FreewayPathRecord _path;

            internal PathItem(FreewayPathRecord path)
            {
                _path = path;
            }

            internal FreewayPathRecord GetPath()
            {
                return _path;
            }

            public override string ToString()
            {
                return (string.IsNullOrWhiteSpace(GetPath().GetEntryPath().Name) ? RuntimeGuard.Lookup(1924589818) + GetPath().GetEntryPath().Id.ToString() : GetPath().GetEntryPath().Name) + RuntimeGuard.Lookup(1924536494) + GetPath().GetEntryPath().PathType.ToString() + RuntimeGuard.Lookup(1924536465);
            }
        }

        /// <summary>
        /// Mutable scale for the profile chart; DrawProfileChart sets every field before the two
        /// mapping methods are used.
        /// </summary>
        private sealed class ChartScale
        {
            public int StartTime;

            public int EndTime;

            public double PlotWidth;

            public double PlotTop;

            public double PlotHeight;

            public double MaxRate;

            internal double TimeToX(int time)
            {
                // Max(1, …) prevents division by zero when the start and end are equal. With start
                // 0, end 3600 and a width of 500, time 1800 maps to 64 + 250 = 314.
                return 64.0 + (double)(time - StartTime) / (double)Math.Max(1, EndTime - StartTime) * PlotWidth;
            }

            internal double RateToY(double rate)
            {
                // The y axis is inverted, so zero sits at the plot bottom and MaxRate at PlotTop.
                // MaxRate comes from NiceCeiling, which is always positive.
                return PlotTop + PlotHeight - rate / MaxRate * PlotHeight;
            }
        }

        /// <summary>
        /// Scale for the discharge chart, with a 56-pixel left margin and a 10-pixel top margin.
        /// </summary>
        private sealed class RateChartScale
        {
            public int SegmentCount;

            public double PlotWidth;

            public double PlotHeight;

            public double MinRate;

            public double MaxRate;

            internal double SegmentToX(int index)
            {
                // Left edge of a slot: with 12 slots and a width of 480, index 3 maps to 56 + 120
                // = 176.
                return 56.0 + (double)index / (double)SegmentCount * PlotWidth;
            }

            internal double SegmentCenterToX(int index)
            {
                // Centre of a slot: index 3 of 12 over 480 gives 56 + 140 = 196.
                return 56.0 + (index + 0.5) / SegmentCount * PlotWidth;
            }

            internal double RateToPlotY(double rate)
            {
                // Maps MinRate to the plot bottom and MaxRate to the top; the caller always keeps
                // MaxRate above MinRate.
                return 10.0 + PlotHeight - (rate - MinRate) / (MaxRate - MinRate) * PlotHeight;
            }
        }
    }
}
