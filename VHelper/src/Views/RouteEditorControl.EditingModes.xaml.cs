/*
 * Routes map mouse and keyboard input through several editing modes that share one control:
 * inspecting and deleting conflict areas, staging network edits behind a validation-report popup,
 * measuring great-circle distances, and drawing links by clicking or dragging. The input handlers
 * return a bool that tells their caller whether they consumed the event, and most of them also set
 * e.Handled. Edits either run at once through RunOperation or go through ShowDetails, which stores
 * a report and its apply delegate until ConfirmDetails or CloseDetails. Link drawing is in
 * progress while agle has a value; its vertices live in drawnLinkVertices and its preview in editState.
 * Measuring keeps its points in measuredPoints, the cursor point in aglb and the total in aglc.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MapControl;

#nullable enable
namespace Views
{
    public sealed partial class RouteEditorControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Returns false, so other handlers still see the move, when IsSimulationRunning is false
        /// or there is no network. Otherwise it records the position relative to hitTester in
        /// lastMousePosition and consumes the move. The hover is not recomputed while either mouse
        /// button is held down.
        /// </summary>
        private bool HandleConflictMouseMove(
          System.Windows.Input.MouseEventArgs e)
        {
            bool flag;
            if (!this.IsSimulationRunning() || GetNetwork() == null)
            {
                flag = false;
            }
            else
            {
                var mousePoint = e.GetPosition(hitTester);
                this.lastMousePosition = mousePoint;
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed || e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    flag = true;
                }
                else
                {
                    this.UpdateConflictHover(mousePoint);
                    flag = true;
                }
            }
            return flag;
        }
        /// <summary>
        /// A found id of 0 means no conflict area is under the point. TryGetValue also rejects ids
        /// that are no longer in ConflictAreas. The hover text is formatted with the current
        /// culture from four values: the id, the labels of Link1 and Link2, and the lowercased
        /// status name. RefreshTooltip runs in both branches, so clearing the text also reaches the
        /// screen.
        /// </summary>
        private void UpdateConflictHover(System.Windows.Point point)
        {
            long roadId = this.FindConflictAreaAt(point);
            LinkSettings? conflictArea = null;
            // The zero check short-circuits the dictionary lookup. conflictArea is non-null
            // whenever flag is true, which is why the null-forgiving operator on the next
            // statement holds.
            bool flag = roadId != 0L && this.GetNetwork2().ConflictAreas.TryGetValue(roadId, out conflictArea);
            if (flag)
            {
                map.Cursor = System.Windows.Input.Cursors.Hand;
                this.hoverText = string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924201668), new object[4]
                {
          roadId,
           GetLinkLabel(this.GetNetwork2().GetRoad(conflictArea!.Link1), 0L),
           GetLinkLabel(this.GetNetwork2().GetRoad(conflictArea.Link2), 0L),
          conflictArea.StatusDisplayName.ToLowerInvariant()
                });
            }
            else
            {
                map.Cursor = System.Windows.Input.Cursors.Arrow;
                this.hoverText = null;
            }
            this.RefreshTooltip();
        }
        /// <summary>
        /// A release counts as a click only when it lands less than 5 units from lastClickPoint,
        /// measured relative to map. For example, a press at (100,100) and a release at (103,103)
        /// are about 4.24 apart, so that is a click. A release at (103,104) is exactly 5.0 away, so
        /// it is not. A click on empty map, where no conflict area is found, clears the selection.
        /// </summary>
        private bool HandleConflictMouseUp(
          System.Windows.Input.MouseButtonEventArgs e)
        {
            bool flag;
            if (!this.IsSimulationRunning() || GetNetwork() == null)
            {
                flag = false;
            }
            else
            {
                bool flag2 = this.lastClickPoint.HasValue && (e.GetPosition(map) - this.lastClickPoint.Value).Length < 5.0;
                // lastClickPoint is cleared on every release, so each recorded press is compared
                // at most once.
                this.lastClickPoint = new System.Windows.Point?();
                if (flag2 && this.FindConflictAreaAt(e.GetPosition(hitTester)) == 0L)
                    this.SetSelectedId(0L);
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// Keys are ignored when any modifier is held or when keyboard focus is inside agus, so
        /// text typed there is not taken as a command. Escape first clears an existing selection;
        /// only when nothing is selected does it call StopSimulationHost. Delete with no selection,
        /// and any other key, return false without marking the event handled.
        /// </summary>
        private bool HandleConflictKeyDown(
          System.Windows.Input.KeyEventArgs e)
        {
            bool flag = !this.IsSimulationRunning() || GetNetwork() == null || this.searchBox.IsKeyboardFocusWithin || System.Windows.Input.Keyboard.Modifiers > System.Windows.Input.ModifierKeys.None;
            bool flag2;
            if (flag)
            {
                flag2 = false;
            }
            else
            {
                var key = e.Key;
                switch (key)
                {
                    case Key.Escape:
                        flag2 = conflictAreaId != 0L;
                        if (flag2)
                            this.SetSelectedId(0L);
                        else
                            this.StopSimulationHost();
                        break;
                    case Key.Delete:
                        flag2 = conflictAreaId == 0L;
                        if (flag2)
                            return false;
                        else
                        {
                            this.DeleteSelectedConflictArea();
                            break;
                        }
                    default:
                        return false;
                }
                e.Handled = true;
                flag2 = true;
            }
            return flag2;
        }
        /// <summary>
        /// editState.weightedElements is cleared first, so every early return leaves no highlight
        /// drawn. The highlight tuples come from the cached area state, mapping LeftOffsets and
        /// RightOffsets through the builder's curve functions. Each side is read only when its
        /// matching LeftRoad or RightRoad field is non-null. An empty result is stored as null, so readers
        /// need only a null check.
        /// </summary>
        private void UpdateConflictHighlight()
        {
            var highlighted = new CurveOffsetBuilder();
            this.editState.weightedElements = null;
            if (conflictAreaId == 0L || GetNetwork2() == null || !this.GetNetwork2().ConflictAreas.TryGetValue(this.conflictAreaId, out var conflictArea))
                return;
            highlighted.Cache = this.GetConflictAreaState(conflictArea);
            var tupleList = new System.Collections.Generic.List<System.Tuple<PolylinePosition, int, double>>();
            if (highlighted.Cache.LeftRoad != null)
            {
                tupleList.AddRange(highlighted.Cache.LeftOffsets.Select(new Func<System.Tuple<int, double, double>, System.Tuple<PolylinePosition, int, double>>(highlighted.BuildLeftCurve)));
            }
            if (highlighted.Cache.RightRoad != null)
            {
                tupleList.AddRange(highlighted.Cache.RightOffsets.Select(new Func<System.Tuple<int, double, double>, System.Tuple<PolylinePosition, int, double>>(highlighted.BuildRightCurve)));
            }
            this.editState.weightedElements = tupleList.Count == 0 ? null : tupleList;
        }
        /// <summary>
        /// This updates the status panel only while IsSimulationRunning is true. In that case
        /// statusBorder is forced visible. The title shows a fixed text when no valid conflict area
        /// is selected, and otherwise the area's ID and status name formatted with the current
        /// culture. The subtitle shows hoverText, or a fixed fallback text when the cursor is over
        /// no area. Returns false without touching the panel otherwise.
        /// </summary>
        private bool UpdateConflictStatus()
        {
            bool flag;
            if (!this.IsSimulationRunning())
            {
                flag = false;
            }
            else
            {
                statusBorder.Visibility = System.Windows.Visibility.Visible;
                LinkSettings? conflictArea = this.conflictAreaId != 0L && GetNetwork2() != null && this.GetNetwork2().ConflictAreas.TryGetValue(this.conflictAreaId, out var conflictArea3) && conflictArea3 != null ? conflictArea3 : null;
                tooltipTitle.Text = conflictArea == null ? RuntimeGuard.Lookup(1924466500) : string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924201950), (object?)conflictArea.ID, (object?)conflictArea.StatusDisplayName);
                NodeSubtitleText.Text = this.hoverText ?? RuntimeGuard.Lookup(1924201789);
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// This is true while a validation report is waiting in the popup. OnMapLeftButtonDown
        /// checks it so map clicks do nothing until the report is confirmed or cancelled.
        /// </summary>
        internal bool HasPendingDetails()
        {
            return this.currentDetails != null;
        }
        /// <summary>
        /// A null argument is treated as an empty list. The ids are copied with ToList, so the
        /// Build delegate keeps its own list even if the caller's sequence changes later.
        /// CloseDetails runs first, so an earlier pending report and its delegate are dropped. The
        /// edit is applied at once when the network SavesAsInp, when the preview from apzj has no
        /// active link ids, or when jwl() is true. Otherwise the report is shown and the edit waits
        /// for confirmation.
        /// </summary>
        internal void SetItems(System.Collections.Generic.IEnumerable<long>? linkIds)
        {
            this.SetItemsAside(linkIds);
        }
        /// <summary>
        /// The report and its apply delegate are always stored together. ConfirmDetails relies on
        /// detailsSource being set whenever currentDetails is. The confirm button gets one of two
        /// labels, depending on an ordinal prefix test of titleOverride. The issue list and its
        /// label collapse when the list is empty. The note and the warning each collapse when their
        /// text is null.
        /// </summary>
        private void ShowDetails(NetworkEditor.ValidationReport report, System.Func<ValidationResult> source)
        {
            this.currentDetails = report;
            this.detailsSource = source;
            this.detailsTitle.Text = report.Title;
            this.confirmButton.Content = report.titleOverride != null && report.titleOverride.StartsWith(RuntimeGuard.Lookup(1924428858), System.StringComparison.Ordinal) ? RuntimeGuard.Lookup(1924428858) : RuntimeGuard.Lookup(1924523786);
            var list = report.BuildIssueLines();
            this.detailsList.ItemsSource = list;
            this.conflictsLabel.Visibility = this.detailsList.Visibility = list.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.detailsNote.Text = report.BuildSummary() ?? string.Empty;
            this.detailsNote.Visibility = report.BuildSummary() == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            var warning = report.Warning;
            this.warningText.Text = warning ?? string.Empty;
            this.warningBorder.Visibility = warning == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // The popup is made visible before it is positioned, and focus moves to this control
            // so key presses reach its handlers such as HandleDetailsKeyDown.
            this.detailsPopup.Visibility = System.Windows.Visibility.Visible;
            this.PositionDetailsPopup(report);
            this.RefreshView();
            this.Focus();
        }
        /// <summary>
        /// detailsSource is read before CloseDetails, because CloseDetails sets it to null. Closing
        /// before running means HasPendingDetails is already false, and the popup is gone, when
        /// RunOperation reports its message.
        /// </summary>
        private void ConfirmDetails()
        {
            bool flag = this.currentDetails == null;
            if (flag)
                return;
            var func = this.detailsSource;
            this.CloseDetails();
            this.RunOperation(func!);
        }
        /// <summary>
        /// This does nothing when no report is pending, so SetItems and SubmitConflictLanes can
        /// call it every time.
        /// </summary>
        internal void CloseDetails()
        {
            if (currentDetails == null)
                return;
            this.currentDetails = null;
            this.detailsSource = (Func<ValidationResult>?)null;
            this.detailsPopup.Visibility = System.Windows.Visibility.Collapsed;
            this.RefreshView();
        }
        /// <summary>
        /// After a successful operation, the id from hitTester.GetTicks() is checked against the
        /// network. If it no longer resolves to a road, the overlay visual is cleared and that id
        /// is reset to 0, so nothing keeps pointing at a road that is gone. Success messages get a
        /// fixed suffix appended.
        /// </summary>
        private void RunOperation(System.Func<ValidationResult> operation)
        {
            ValidationResult mwResult = operation();
            bool flag = mwResult.IsValid() && this.hitTester.GetTicks() != 0L && this.GetNetwork2().GetRoad(this.hitTester.GetTicks()) == null;
            if (flag)
            {
                this.SetOverlayVisual(null);
                this.hitTester.SetTicks(0L);
            }
            this.RaiseMessage(mwResult.IsValid() ? mwResult.GetMessage() + RuntimeGuard.Lookup(1924430770) : mwResult.GetMessage());
        }
        private bool HandleDetailsKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Keys are left alone when no report is pending, or when focus is in agus or inside
            // the popup itself, so the popup's own controls receive Enter and Escape normally.
            bool flag = this.currentDetails == null || this.searchBox.IsKeyboardFocusWithin || this.detailsPopup.IsKeyboardFocusWithin;
            bool flag2;
            if (flag)
            {
                flag2 = false;
            }
            else
            {
                bool flag3 = e.Key == System.Windows.Input.Key.Return;
                if (flag3)
                    this.ConfirmDetails();
                else
                {
                    bool flag4 = e.Key == System.Windows.Input.Key.Escape;
                    if (flag4)
                        this.CloseDetails();
                    else
                        return false;
                }
                e.Handled = true;
                flag2 = true;
            }
            return flag2;
        }
        private void OnDetailsConfirmClick(object? sender, System.Windows.RoutedEventArgs e)
        {
            this.ConfirmDetails();
        }
        private void OnDetailsCancelClick(object? sender, System.Windows.RoutedEventArgs e)
        {
            this.CloseDetails();
        }
        /// <summary>
        /// The popup is measured with unlimited space to get its natural size. By default it sits
        /// at (16,60). When the report's first link exists and its midpoint maps onto the canvas,
        /// the popup instead sits 24 units right of and below that point. It flips left or up when
        /// it would overflow. Example: on an 800x600 canvas with a 300x200 popup and the midpoint
        /// at (600,500), the trial left of 624 overflows (924 &gt; 800), so left becomes 600-24-300
        /// = 276. Top flips the same way to 276.
        /// </summary>
        private void PositionDetailsPopup(NetworkEditor.ValidationReport report)
        {
            this.detailsPopup.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            var size = this.detailsPopup.DesiredSize;
            var actualWidth = this.overlayCanvas.ActualWidth;
            var actualHeight = this.overlayCanvas.ActualHeight;
            var num15 = 16.0;
            var num16 = 60.0;
            var road = this.GetNetwork2().GetRoad(report.FirstLinkId());
            System.Windows.Point result;
            if (road != null && this.hitTester.TryMapToContentRaw(road.GetPointAtDistance(road.Length / 2.0), out result))
            {
                var po = this.hitTester.TranslatePoint(result, overlayCanvas);
                // Only anchor points that fall inside the canvas move the popup away from the
                // default corner.
                if (po.X >= 0.0 && po.Y >= 0.0 && po.X <= actualWidth && po.Y <= actualHeight)
                {
                    num15 = po.X + 24.0;
                    num16 = po.Y + 24.0;
                    if (num15 + size.Width > actualWidth)
                        num15 = po.X - 24.0 - size.Width;
                    if (num16 + size.Height > actualHeight)
                        num16 = po.Y - 24.0 - size.Height;
                }
            }
            // The final clamp keeps an 8-unit margin. Math.Max is applied last, so a popup larger
            // than the canvas still starts at 8 rather than at a negative offset. For example,
            // with canvas height 150 and popup height 200, Min gives -58 and Max raises it to 8.
            System.Windows.Controls.Canvas.SetLeft(detailsPopup, Math.Max(8.0, Math.Min(num15, actualWidth - size.Width - 8.0)));
            System.Windows.Controls.Canvas.SetTop(detailsPopup, Math.Max(8.0, Math.Min(num16, actualHeight - size.Height - 8.0)));
        }
        private bool IsMeasuring()
        {
            // The measuring flag is stored in agld.
            return this.hasPendingEdit;
        }
        private void SetMeasuring(bool value)
        {
            this.hasPendingEdit = value;
        }
        /// <summary>
        /// Each call adds another subscription to both events, so this must run only once per
        /// control.
        /// </summary>
        private void HookMeasureEvents()
        {
            map.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnMapSizeChanged);
            this.Unloaded += new System.Windows.RoutedEventHandler(this.OnCloseClicked);
        }
        private void OnMeasureToggleClick(
          object? sender,
          System.Windows.RoutedEventArgs e)
        {
            // An IsChecked value of null counts as unchecked.
            if (this.optionsToggle.IsChecked.GetValueOrDefault())
                this.StartMeasuring();
            else
                this.StopMeasuring();
        }
        /// <summary>
        /// Simulation and the current mode are stopped before measuring starts, so their handlers
        /// do not also react to clicks on the map. The point list and the running total are reset.
        /// The toggle is set checked here too, which keeps it in step when measuring is started
        /// from code. agse gets focus so it receives the measuring input.
        /// </summary>
        private void StartMeasuring()
        {
            this.StopSimulation();
            this.GetUiScheduler().CancelDrawing();
            this.DeactivateCurrent();
            this.measuredPoints.Clear();
            this.pendingValue = 0.0;
            this.SetMeasuring(true);
            this.drawingCanvas.Visibility = System.Windows.Visibility.Visible;
            this.optionsToggle.IsChecked = new bool?(true);
            this.detailsSubtitle.Visibility = System.Windows.Visibility.Visible;
            this.UpdateMeasureText();
            this.drawingCanvas.Focus();
            this.RefreshChecks();
        }
        /// <summary>
        /// This does nothing when not measuring. Otherwise it resets the points, the cursor point
        /// and the total, hides the overlay and the readout, and removes every drawn shape from
        /// agsd.
        /// </summary>
        private void StopMeasuring()
        {
            bool flag = !this.IsMeasuring();
            if (flag)
                return;
            this.SetMeasuring(false);
            this.measuredPoints.Clear();
            this.pendingEndPoint = new System.Windows.Point?();
            this.pendingValue = 0.0;
            this.drawingCanvas.Visibility = System.Windows.Visibility.Collapsed;
            this.optionsToggle.IsChecked = new bool?(false);
            this.detailsSubtitle.Visibility = System.Windows.Visibility.Collapsed;
            this.networkCanvas.Children.Clear();
            this.RefreshChecks();
        }
        /// <summary>
        /// Points are stored as geographic values, with X as the normalized longitude and Y as the
        /// latitude. The segment from the previous point is added to aglc before the new point is
        /// appended, so aglc is always the length of the whole polyline in meters. aglb is cleared
        /// so the dashed segment to the cursor disappears until the next mouse move.
        /// </summary>
        private void OnMeasureMouseDown(
          object? sender,
          System.Windows.Input.MouseButtonEventArgs e)
        {
            Location location = map.ViewToLocation(e.GetPosition(drawingCanvas));
            if (location == null)
                return;
            var point = new System.Windows.Point(Location.NormalizeLongitude(location.Longitude), location.Latitude);
            if (this.measuredPoints.Count > 0)
                this.pendingValue += RouteEditorControl.GetGreatCircleDistance(this.measuredPoints[this.measuredPoints.Count - 1], point);
            this.measuredPoints.Add(point);
            this.pendingEndPoint = new System.Windows.Point?();
            this.UpdateMeasureText();
            this.DrawMeasurePath();
            this.drawingCanvas.Focus();
            e.Handled = true;
        }
        /// <summary>
        /// Tracks the cursor as a geographic point for the dashed segment. aglb becomes null when
        /// the cursor does not map to a location.
        /// </summary>
        private void OnMeasureMouseMove(object? sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.IsMeasuring())
                return;
            Location location = map.ViewToLocation(e.GetPosition(drawingCanvas));
            this.pendingEndPoint = location == null ? new System.Windows.Point?() : new System.Windows.Point?(new System.Windows.Point(Location.NormalizeLongitude(location.Longitude), location.Latitude));
            this.DrawMeasurePath();
        }
        private void OnMeasureMouseLeave(object? sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.IsMeasuring())
                return;
            this.pendingEndPoint = new System.Windows.Point?();
            this.DrawMeasurePath();
        }
        /// <summary>
        /// A right click ends measuring and returns focus to the control.
        /// </summary>
        private void OnMeasureRightButtonDown(object? sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.IsMeasuring())
                return;
            this.StopMeasuring();
            this.Focus();
            e.Handled = true;
        }
        /// <summary>
        /// The RegionInfo constructor throws ArgumentException for names it does not accept, such
        /// as neutral culture names. In that case metric units are assumed.
        /// </summary>
        private static bool IsMetricRegion()
        {
            try
            {
                return new System.Globalization.RegionInfo(System.Globalization.CultureInfo.InstalledUICulture.Name).IsMetric;
            }
            catch (System.ArgumentException)
            {
                return true;
            }
        }
        private void UpdateMeasureText()
        {
            // Imperial units are used when the network's ShortDistanceUnit is 1. Only when there
            // is no network does the system region decide.
            var flag = this.GetNetwork2() != null ? this.GetNetwork2().ShortDistanceUnit == 1 : !RouteEditorControl.IsMetricRegion();
            // Thresholds are one mile (1609.344 m) and 1000 m. For example, 1500 m in imperial
            // mode shows in feet with 0 decimals, and 2500 m in metric mode shows in kilometers
            // with 2 decimals.
            var num = flag ? (this.pendingValue < 1609.344 ? DistanceUnit.Feet : DistanceUnit.Miles) : (this.pendingValue < 1000.0 ? DistanceUnit.Meters : DistanceUnit.Kilometers);
            var text = UnitConverter.FormatDistance(this.pendingValue, num, (num == DistanceUnit.Feet || num == DistanceUnit.Meters) ? 0 : 2);
            this.detailsSubtitle.Inlines.Clear();
            // The readout has two runs: a semibold run with a fixed label and the value, then a
            // dim gray run with fixed text.
            this.detailsSubtitle.Inlines.Add(new System.Windows.Documents.Run(RuntimeGuard.Lookup(1924387640) + text)
            {
                FontWeight = System.Windows.FontWeights.SemiBold
            });
            this.detailsSubtitle.Inlines.Add(new System.Windows.Documents.Run(RuntimeGuard.Lookup(1924202147))
            {
                Foreground = Brushes.DimGray
            });
        }
        /// <summary>
        /// Every call clears and rebuilds all shapes. The points are stored geographically and
        /// converted with ToViewPoint each time, so the drawing follows pans and zooms.
        /// </summary>
        private void DrawMeasurePath()
        {
            if (this.networkCanvas == null)
                return;
            this.networkCanvas.Children.Clear();
            if (!this.IsMeasuring() || this.measuredPoints.Count == 0)
                return;
            var pointCollection = new System.Windows.Media.PointCollection(measuredPoints.Select<System.Windows.Point, System.Windows.Point>(new Func<System.Windows.Point, System.Windows.Point>(this.ToViewPoint)));
            // If any converted point satisfies the cached predicate, nothing is drawn at all,
            // because the canvas has already been cleared. The delegate is created once and then
            // reused from DelegateCache.
            if (Enumerable.Any<System.Windows.Point>(pointCollection, DelegateCache.IsPointInside ?? (DelegateCache.IsPointInside = new Func<System.Windows.Point, bool>(DelegateCache.Instance.IsNotFinite))))
                return;
            // A solid line needs at least two points; a single point shows only its marker.
            if (pointCollection.Count > 1)
                this.networkCanvas.Children.Add(new System.Windows.Shapes.Polyline()
                {
                    Points = pointCollection,
                    Stroke = Brushes.DodgerBlue,
                    StrokeThickness = 3.0
                });
            if (this.pendingEndPoint.HasValue)
            {
                var viewMousePoint = this.ToViewPoint(this.pendingEndPoint.Value);
                // The dashed segment runs from the last placed point to the cursor, and is drawn
                // only when the cursor converts to a finite view point.
                if (IsFinitePoint(viewMousePoint))
                    this.networkCanvas.Children.Add(new System.Windows.Shapes.Polyline()
                    {
                        Points = new System.Windows.Media.PointCollection()
                        {
                            pointCollection[pointCollection.Count - 1],
                            viewMousePoint
                        },
                        Stroke = Brushes.DodgerBlue,
                        StrokeThickness = 2.0,
                        StrokeDashArray = new System.Windows.Media.DoubleCollection() { 4.0, 3.0 }
                    });
            }
            // Each 9x9 marker is offset by half its size, 4.5, so it is centered on its point.
            foreach (System.Windows.Point point in pointCollection)
            {
                var ellipse = new System.Windows.Shapes.Ellipse()
                {
                    Width = 9.0,
                    Height = 9.0,
                    Fill = Brushes.White,
                    Stroke = Brushes.DodgerBlue,
                    StrokeThickness = 2.0
                };
                System.Windows.Controls.Canvas.SetLeft(ellipse, point.X - 4.5);
                System.Windows.Controls.Canvas.SetTop(ellipse, point.Y - 4.5);
                this.networkCanvas.Children.Add(ellipse);
            }
        }
        /// <summary>
        /// This is the haversine distance in meters on a sphere with the mean Earth radius. X is
        /// longitude and Y is latitude, both in degrees. The longitude difference is normalized, so
        /// 179 to -179 counts as 2 degrees, not 358. The argument to the square root and the
        /// inverse sine is clamped to [0,1] against rounding. Example: (0,0) to (0,1), one degree
        /// of latitude, gives sin(0.0087266)^2 ≈ 7.6152e-5, and 2 × 6371008.8 × asin(0.0087265) ≈
        /// 111195 m.
        /// </summary>
        private static double GetGreatCircleDistance(System.Windows.Point from, System.Windows.Point to)
        {
            var num1 = from.Y * (Math.PI / 180.0);
            var num2 = to.Y * (Math.PI / 180.0);
            var num3 = (to.Y - from.Y) * (Math.PI / 180.0);
            var num4 = Location.NormalizeLongitude(to.X - from.X) * (Math.PI / 180.0);
            var num5 = Math.Sin(num3 / 2.0);
            var num6 = Math.Sin(num4 / 2.0);
            var num7 = num5 * num5 + Math.Cos(num1) * Math.Cos(num2) * num6 * num6;
            return 2.0 * 6371008.8 * Math.Asin(Math.Min(1.0, Math.Sqrt(Math.Max(0.0, num7))));
        }
        internal bool IsDrawingLink()
        {
            // agle holds the press position for as long as a link is being drawn.
            return this.pendingStartPoint.HasValue;
        }
        /// <summary>
        /// This is a lock-free subscribe. The combined delegate is written only if agll still holds
        /// the value that was read, and otherwise the loop retries with the newer value, so
        /// concurrent adds are not lost.
        /// </summary>
        internal void AddSelectionChangedHandler(System.EventHandler<long>? handler)
        {
            var eventHandler1 = this.idChanged;
            System.EventHandler<long>? eventHandler3;
            System.EventHandler<long>? eventHandler2;
            do
            {
                eventHandler2 = eventHandler1;
                var value = (System.EventHandler<long>)System.Delegate.Combine((System.Delegate?)eventHandler2, handler)!;
                eventHandler1 = System.Threading.Interlocked.CompareExchange<System.EventHandler<long>?>(ref this.idChanged, value, eventHandler2);
                eventHandler3 = eventHandler1;
            }
            while (eventHandler3 != eventHandler2);
        }
        /// <summary>
        /// The lock-free counterpart of AddSelectionChangedHandler. A handler that was never added
        /// leaves agll unchanged.
        /// </summary>
        internal void RemoveSelectionChangedHandler(System.EventHandler<long>? handler)
        {
            var eventHandler1 = this.idChanged;
            System.EventHandler<long>? eventHandler3;
            System.EventHandler<long>? eventHandler2;
            do
            {
                eventHandler2 = eventHandler1;
                var source = (System.EventHandler<long>?)System.Delegate.Remove(eventHandler2, handler);
                eventHandler1 = System.Threading.Interlocked.CompareExchange<System.EventHandler<long>?>(ref this.idChanged, source, eventHandler2);
                eventHandler3 = eventHandler1;
            }
            while (eventHandler3 != eventHandler2);
        }
        /// <summary>
        /// Reads and resets the flag, so it reports true only once after OnMapLeftButtonDown,
        /// TryEndLinkDrawing or CancelLinkDrawingOnEscape marked a click as handled.
        /// </summary>
        internal bool ConsumeClickHandled()
        {
            var flag = this.isHintVisible;
            this.isHintVisible = false;
            return flag;
        }
        /// <summary>
        /// After the reference points are created, hitTester's geographic bounding box is refreshed
        /// from the network. UpdateLayout forces a layout pass at once, so later view-to-location
        /// conversions use the new bounds.
        /// </summary>
        internal void CreateReferencePointsAt(System.Windows.Point viewPoint)
        {
            var location = map.ViewToLocation(viewPoint);
            if (location == null || GetNetwork2() == null)
                return;
            GetNetwork2().CreateRefPoints(location.Latitude, location.Longitude);
            var boundingBox = GetNetwork2().GetBoundingBox(null);
            if (boundingBox != null)
                MapPanel.SetBoundingBox(hitTester, boundingBox);
            map.UpdateLayout();
        }
        /// <summary>
        /// The point remembered in aglm is consumed even when it does not map to a location, so a
        /// press can place at most one reference point. After placing it, the StartPointSet feature
        /// is passed to zpp and the map bounds are refreshed.
        /// </summary>
        private void PlacePendingReferencePoint()
        {
            if (!this.linkDragPoint.HasValue || GetNetwork2() == null)
                return;
            var location = map.ViewToLocation(this.linkDragPoint.Value);
            this.linkDragPoint = new System.Windows.Point?();
            if (location == null)
                return;
            GetNetwork2().PlaceProvisionally(location.Latitude, location.Longitude);
            this.MarkStartPointSet();
            this.UpdateMapBounds();
            map.UpdateLayout();
        }
        internal void UpdateMapBounds()
        {
            if (GetNetwork2() == null)
                return;
            // The highlight region is updated even when the network has no bounding box; only the
            // panel bounds depend on that box.
            this.hitTester.SetHighlightRegion(GetNetwork2().Bounds);
            var boundingBox = GetNetwork2().GetBoundingBox(null);
            if (boundingBox == null)
                return;
            MapPanel.SetBoundingBox(hitTester, boundingBox);
        }
        /// <summary>
        /// aglk is reset on every press, so ConsumeClickHandled reflects only this press.
        /// Ctrl-clicks return at once and are left to other handlers. aglm is cleared before it may
        /// be set again, so an old pending point never survives a new press.
        /// </summary>
        private void OnMapLeftButtonDown(object? sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.isHintVisible = false;
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) != 0)
                return;
            this.linkDragPoint = new System.Windows.Point?();
            // num is 1 only when all four conditions hold. A null mode handler or network counts
            // as false, and a pending report blocks it.
            var num = !(this.activeModeHandler?.IsExclusive() ?? false) || !(this.GetNetwork2()?.IsRefPointProvisional ?? false) || this.GetNetwork() == null || this.HasPendingDetails() ? 0 : 1;
            if (num != 0)
            {
                // Reference points are created at the press position right away, and the same
                // position is remembered in aglm so a later release or Escape can place it through
                // PlacePendingReferencePoint.
                this.CreateReferencePointsAt(e.GetPosition(map));
                this.linkDragPoint = new System.Windows.Point?(e.GetPosition(map));
            }
            // The press goes to the mode handler only when there is a network and no pending
            // report. A true answer from the handler marks the click as handled.
            if (this.activeModeHandler == null || this.GetNetwork() == null || this.HasPendingDetails() || !this.activeModeHandler.OnClick(e))
                return;
            this.isHintVisible = true;
            e.Handled = true;
        }
        /// <summary>
        /// Drawing is refused when there is no network, when the network SavesAsInp, or when the
        /// press does not map into hitTester's content. The method returns false in every path. A
        /// started drawing shows up through e.Handled and IsDrawingLink instead.
        /// </summary>
        private bool TryBeginLinkDrawing(System.Windows.Input.MouseButtonEventArgs e)
        {
            bool flag;
            if (GetNetwork2() == null || GetNetwork2().SavesAsInp)
            {
                flag = false;
            }
            else
            {
                var position = e.GetPosition(hitTester);
                double num = this.hitTester.TryMapToContent(position, out var viewPoint) ? 1 : 0;
                if (num == 0)
                {
                    flag = false;
                }
                else
                {
                    this.ClearAllDrags();
                    // The press position relative to map is kept for the 6-unit drag threshold in
                    // UpdateLinkDrawing. agli holds the link position, if any, that the start
                    // point lies on.
                    this.pendingStartPoint = new System.Windows.Point?(e.GetPosition(map));
                    this.isPending = false;
                    this.drawnLinkVertices.Clear();
                    this.drawnLinkVertices.Add(viewPoint);
                    this.lastDragPoint = viewPoint;
                    this.hoverPosition = this.FindNearestLinkPosition(position, true);
                    map.CaptureMouse();
                    this.Focus();
                    e.Handled = true;
                    flag = false;
                }
            }
            return flag;
        }
        private void OnMapRightButtonDown(object? sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The right button is only forwarded, to the active mode handler if there is one.
            this.activeModeHandler?.OnRightButton(e);
        }
        private bool TryEndLinkDrawing(System.Windows.Input.MouseButtonEventArgs e)
        {
            bool flag;
            if (!this.IsDrawingLink())
            {
                flag = false;
            }
            else
            {
                // A press counts as a drawn link once the drag threshold was crossed or a second
                // vertex was clicked. Otherwise it is a plain click.
                bool disionResults = this.isPending || this.drawnLinkVertices.Count > 1;
                var position = e.GetPosition(hitTester);
                // The vertices and the start hit are copied before CancelLinkDrawing clears them.
                var points = new System.Collections.Generic.List<System.Windows.Point>(drawnLinkVertices);
                var hitSource = this.hoverPosition;
                double num = this.hitTester.TryMapToContent(position, out var viewPoint) ? 1 : 0;
                this.CancelLinkDrawing();
                e.Handled = true;
                this.isHintVisible = true;
                if (!disionResults || num == 0)
                {
                    // A plain click, or a release outside the content, selects the road nearest
                    // the release point. When there is none, the pending reference point is placed
                    // instead and a message is shown. A release that does not map never selects a
                    // road.
                    PolylinePosition hitTarget = num == 0 ? new PolylinePosition() : this.FindNearestLinkPosition(position, false);
                    if (!hitTarget.IsNull())
                        this.SelectRoadAndApply(hitTarget.GetPolyline(), viewPoint);
                    else
                    {
                        this.PlacePendingReferencePoint();
                        this.RaiseMessage(RuntimeGuard.Lookup(1924202137));
                    }
                    flag = true;
                }
                else
                {
                    // The end point is looked up with the same flag as the start point, and both
                    // are passed along with the copied vertices.
                    this.CreateLinkFromPoints(points, hitSource, this.FindNearestLinkPosition(position, true), viewPoint);
                    flag = true;
                }
            }
            return flag;
        }
        internal System.Func<NetworkEditor.RoadSegmentData, System.Action<System.Collections.Generic.IList<float>>, NetworkEditor.RoadSegmentData>? GetLinkBuilder()
        {
            // When this builder is set, CreateLinkFromPoints shows a preview and defers the build
            // instead of creating the link at once.
            return this.segmentDataCombiner;
        }
        internal void SetBusLineResolver(
          System.Func<NetworkEditor.RoadSegmentData, System.Action<System.Collections.Generic.IList<float>>, NetworkEditor.RoadSegmentData>? builder)
        {
            this.segmentDataCombiner = builder;
        }
        /// <summary>
        /// Success needs both a valid result and a LinkModel payload. Only then do subscribers to
        /// agll receive the new link's ID. With no subscriber, the method still reports the message
        /// first.
        /// </summary>
        private void ReportLinkResult(ValidationResult result)
        {
            LinkModel? mwResult = null;
            bool flag = result.IsValid() && (mwResult = result.GetPayload() as LinkModel) != null;
            if (flag)
            {
                this.RaiseMessage(result.GetMessage() + RuntimeGuard.Lookup(1924430770));
                System.EventHandler<long>? eventHandler = this.idChanged;
                if (eventHandler == null)
                    return;
                eventHandler(this, mwResult!.ID);
            }
            else
                this.RaiseMessage(result.GetMessage());
        }
        /// <summary>
        /// A click adds a vertex only when it maps into the content and lies at least 1 unit from
        /// the last vertex, so double clicks do not stack duplicate points. The event is consumed
        /// either way, and aglf is set so the release builds a link rather than selecting one.
        /// </summary>
        private bool AddLinkVertex(System.Windows.Input.MouseButtonEventArgs e)
        {
            bool flag;
            if (!this.IsDrawingLink())
            {
                flag = false;
            }
            else
            {
                double num = this.hitTester.TryMapToContent(e.GetPosition(hitTester), out var viewPoint) && (viewPoint - this.drawnLinkVertices[this.drawnLinkVertices.Count - 1]).Length >= 1.0 ? 1 : 0;
                if (num != 0)
                {
                    this.drawnLinkVertices.Add(viewPoint);
                    this.isPending = true;
                    this.UpdateLinkPreview();
                }
                e.Handled = true;
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// While drawing, other button events are swallowed so they do not reach other handlers.
        /// </summary>
        private bool SuppressLinkDrawingButton(System.Windows.Input.MouseButtonEventArgs e)
        {
            bool flag;
            if (!this.IsDrawingLink())
            {
                flag = false;
            }
            else
            {
                e.Handled = true;
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// The drag threshold is 6 units from the press position. For example, a press at (200,200)
        /// and a move to (204,204) is about 5.66 away, which is below it, while (205,204) is about
        /// 6.40 away and crosses it. Once set, aglf stays true until the next TryBeginLinkDrawing
        /// resets it.
        /// </summary>
        private bool UpdateLinkDrawing(System.Windows.Input.MouseEventArgs e)
        {
            bool flag;
            if (!this.IsDrawingLink())
            {
                flag = false;
            }
            else
            {
                var mousePoint = e.GetPosition(hitTester);
                this.lastMousePosition = mousePoint;
                if ((e.GetPosition(map) - this.pendingStartPoint!.Value).Length >= 6.0)
                    this.isPending = true;
                // lastDragPoint changes only when the cursor maps into the content, so the preview
                // keeps the last valid end point.
                if (this.hitTester.TryMapToContent(this.lastMousePosition, out var viewPoint))
                    this.lastDragPoint = viewPoint;
                if (this.isPending)
                    this.UpdateLinkPreview();
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// Escape abandons the drawing, marks the click handled, places any pending reference point
        /// and shows a message.
        /// </summary>
        private bool CancelLinkDrawingOnEscape(System.Windows.Input.KeyEventArgs e)
        {
            bool flag = !this.IsDrawingLink() || e.Key != System.Windows.Input.Key.Escape;
            bool flag2;
            if (flag)
            {
                flag2 = false;
            }
            else
            {
                this.CancelLinkDrawing();
                this.isHintVisible = true;
                this.PlacePendingReferencePoint();
                this.RaiseMessage(RuntimeGuard.Lookup(1924202000));
                e.Handled = true;
                flag2 = true;
            }
            return flag2;
        }
        /// <summary>
        /// This clears all drawing and preview state but leaves aglf, which TryBeginLinkDrawing
        /// resets. Capture is released only if the map holds it. Setting Cursor to null restores
        /// the inherited cursor.
        /// </summary>
        private void CancelLinkDrawing()
        {
            if (!this.IsDrawingLink())
                return;
            this.pendingStartPoint = new System.Windows.Point?();
            this.drawnLinkVertices.Clear();
            this.hoverPosition = new PolylinePosition();
            this.defaultHint = null;
            this.editState.vertices = null;
            this.editState.firstElement = new PolylinePosition();
            this.editState.secondElement = new PolylinePosition();
            if (map.IsMouseCaptured)
                map.ReleaseMouseCapture();
            map.Cursor = null;
            this.RefreshView();
        }
        /// <summary>
        /// When both ends lie on links, the lane count is the smaller of the two links' NumofLanes,
        /// at least 1, and every lane gets the average of the start link's lane widths (GetLanewidths()), or 3.5
        /// when those are empty. Example: start widths [3.5, 3.5, 3.0] average to 3.333, and an end
        /// link with 2 lanes gives [3.333, 3.333]. Otherwise the widths come from GetLinkLaneWidths, falling
        /// back to [3.5].
        /// </summary>
        private void UpdateLinkPreview()
        {
            var num1 = this.FindNearestLinkPosition(this.lastMousePosition, true);
            var num2 = !this.hoverPosition.IsNull() && !num1.IsNull();
            List<float> collection;
            if (num2)
            {
                var num3 = Math.Min(this.hoverPosition.GetPolyline().NumofLanes, num1.GetPolyline().NumofLanes);
                var num4 = this.hoverPosition.GetPolyline().GetLanewidths().DefaultIfEmpty<float>(3.5f).Average();
                collection = Enumerable.ToList<float>(Enumerable.Repeat<float>(num4, Math.Max(1, num3)));
            }
            else
                collection = this.GetNetwork()?.GetLinkLaneWidths(this.GetNetwork2().IsLink(this.hitTester.GetTicks()) ? this.hitTester.GetTicks() : 0L) ?? new System.Collections.Generic.List<float>() { 3.5f };
            // The preview path is the placed vertices plus the current drag point, which is never
            // stored in drawnLinkVertices itself.
            var source = new System.Collections.Generic.List<System.Windows.Point>(drawnLinkVertices)
            {
                this.lastDragPoint
            };
            this.editState.vertices = source;
            this.editState.weights = collection;
            this.editState.firstElement = num2 ? this.hoverPosition : new PolylinePosition();
            this.editState.secondElement = num2 ? num1 : new PolylinePosition();
            map.Cursor = System.Windows.Input.Cursors.Pen;
            // The hint combines fixed texts and picks its middle part from three cases: both ends
            // on links, no start link, or only a start link.
            this.defaultHint = RuntimeGuard.Lookup(1924201995) + (num2 ? RuntimeGuard.Lookup(1924202459) : (this.hoverPosition.IsNull() ? RuntimeGuard.Lookup(1924202372) : RuntimeGuard.Lookup(1924202431))) + RuntimeGuard.Lookup(1924202294);
            this.RefreshView();
        }
    }
}
