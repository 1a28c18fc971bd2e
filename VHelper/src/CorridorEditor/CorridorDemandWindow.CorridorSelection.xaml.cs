/*
 * Builds and displays corridor diagrams for the demand window and draws curved arrow connectors on
 * the diagram canvas. Button handlers resolve the current network and the selected corridor, build
 * a CorridorPathSet through TryBuildCorridorSelection, and then ask networkHost.Paths.LoadDiagram
 * to render it as a key map, a corridor view or a ramp network. Before each load, the OD zone
 * display flags are pushed into IViewController. After a successful load, selectedCorridorId,
 * hasCorridorSelection and isConnectorSelectionValid are updated and the stick diagram mode is
 * changed. Ramp volumes for the ramp network view come from per-period link and connector flows
 * for a one-hour window that starts at the file's working period start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;
using VHelper.Properties;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Depth-first, pre-order search for the first visual whose local Tag holds a SegmentIndex.
        /// The visual itself is checked before its children, and the first match ends the search.
        /// ReadLocalValue returns DependencyProperty.UnsetValue when no Tag is set, so the "as"
        /// cast gives null. Children that are not DrawingVisuals also become null and fail at the
        /// null check, which means whole non-DrawingVisual subtrees are skipped.
        /// </summary>
        private static bool FindTaggedVisual(DrawingVisual? visual, out SegmentIndex? layerState)
        {
            layerState = null;
            if (visual == null)
            {
                return false;
            }

            layerState = visual.ReadLocalValue(FrameworkElement.TagProperty) as SegmentIndex;
            if (layerState != null)
            {
                return true;
            }

            foreach (object child in visual.Children)
            {
                DrawingVisual? childVisual = child as DrawingVisual;
                if (FindTaggedVisual(childVisual, out layerState))
                {
                    return true;
                }
            }

            return false;
        }

        private DrawingVisual? GetCorridorVisual()
        {
            // Returns null as soon as any link in the host, paths and canvas chain is missing.
            return networkHost?.Paths?.zoomableCanvas?.GetVisual();
        }

        /// <summary>
        /// Returns the centre of the visual's bounds. For example, bounds at (10, 20) sized 100 by
        /// 40 give (60, 40). Empty bounds return false and leave the point at its default of (0,
        /// 0).
        /// </summary>
        private bool TryGetVisualCenter(DrawingVisual visual, out Point insertionPoint)
        {
            insertionPoint = default;

            Rect bounds = GetVisualBounds(visual);
            if (bounds.IsEmpty)
            {
                return false;
            }

            insertionPoint = new Point(bounds.Left + (bounds.Width / 2), bounds.Top + (bounds.Height / 2));
            return true;
        }

        /// <summary>
        /// Draws a curved connector from source to target with an arrowhead at the target. The
        /// curve bows along GetConnectorDirection by controlOffset, which is distance * 0.6 clamped
        /// to the range 75 to 520. A distance of 100 gives 75, 500 gives 300, and 1000 gives 520.
        /// Points one unit apart or closer are drawn as a loop that leaves along the connector axis
        /// and returns to the target. The accent is green when diagramEntersMap is true and red
        /// otherwise.
        /// </summary>
        private DrawingVisual CreateConnectorVisual(Point sourcePoint, Point targetPoint, bool diagramEntersMap)
        {
            double distance = (targetPoint - sourcePoint).Length;
            const double straightConnectorDistance = 1;
            Vector diagramAxis = GetConnectorDirection();
            double controlOffset = Math.Max(75, Math.Min(520, distance * 0.6));
            StreamGeometry arrowGeometry = new();
            Point arrowStartPoint;

            using (StreamGeometryContext context = arrowGeometry.Open())
            {
                context.BeginFigure(sourcePoint, isFilled: false, isClosed: false);

                // A quadratic curve between nearly identical points would collapse to almost
                // nothing. Two control points placed 90 units out and 55 units to either side keep
                // a visible loop instead.
                if (distance <= straightConnectorDistance)
                {
                    Vector lateralAxis = RotateVector(diagramAxis, 90);
                    Point controlPoint1 = sourcePoint + diagramAxis * 90 + lateralAxis * 55;
                    Point controlPoint2 = sourcePoint + diagramAxis * 90 - lateralAxis * 55;
                    context.BezierTo(controlPoint1, controlPoint2, targetPoint, isStroked: true, isSmoothJoin: false);
                    // A Bezier curve ends tangent to the line from its last control point to its
                    // end point, so using that control point as the arrow source lines the head up
                    // with the curve.
                    arrowStartPoint = controlPoint2;
                }
                else
                {
                    // The elbow sits at the midpoint of the two points, pushed controlOffset units
                    // along the connector axis.
                    Point elbowPoint = new Point(
                        (sourcePoint.X + targetPoint.X) / 2,
                        (sourcePoint.Y + targetPoint.Y) / 2) + diagramAxis * controlOffset;
                    context.QuadraticBezierTo(elbowPoint, targetPoint, isStroked: true, isSmoothJoin: false);
                    arrowStartPoint = elbowPoint;
                }
            }

            // Frozen geometry, brushes and pens cannot be modified, so WPF does not track changes
            // on them while rendering.
            arrowGeometry.Freeze();

            DrawingVisual visual = new();
            using (DrawingContext context = visual.RenderOpen())
            {
                SolidColorBrush accentBrush = new(diagramEntersMap ? Colors.DarkGreen : Colors.IndianRed);
                accentBrush.Freeze();

                SolidColorBrush casingBrush = new(Color.FromArgb(210, 255, 255, 255));
                casingBrush.Freeze();

                Pen casingPen = new(casingBrush, 20)
                {
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round,
                    LineJoin = PenLineJoin.Round
                };
                casingPen.Freeze();

                Pen pen = new(accentBrush, 12)
                {
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round,
                    LineJoin = PenLineJoin.Round
                };
                pen.Freeze();

                // The 20-wide semi-transparent white casing is drawn first and the 12-wide accent
                // stroke on top of it, which leaves a 4-unit light halo on each side of the line.
                context.DrawGeometry(null, casingPen, arrowGeometry);
                context.DrawGeometry(null, pen, arrowGeometry);

                DrawArrowHead(context, accentBrush, arrowStartPoint, targetPoint);
            }

            visual.Drawing.Freeze();
            return visual;
        }

        /// <summary>
        /// Fills a triangle whose tip is at targetPoint. Its two back corners lie 28 units behind
        /// the tip, rotated 32 degrees to either side of the reversed direction. A zero-length
        /// direction cannot be normalised, so nothing is drawn in that case.
        /// </summary>
        private void DrawArrowHead(DrawingContext context, Brush brush, Point sourcePoint, Point targetPoint)
        {
            Vector direction = targetPoint - sourcePoint;
            if (direction.Length <= 0)
            {
                return;
            }

            direction.Normalize();

            const double headLength = 28;
            const double headSpreadDeg = 32;

            Vector left = RotateVector(-direction, headSpreadDeg) * headLength;
            Vector right = RotateVector(-direction, -headSpreadDeg) * headLength;

            StreamGeometry headGeometry = new();
            using (StreamGeometryContext context2 = headGeometry.Open())
            {
                context2.BeginFigure(targetPoint, isFilled: true, isClosed: true);
                context2.LineTo(targetPoint + left, isStroked: true, isSmoothJoin: false);
                context2.LineTo(targetPoint + right, isStroked: true, isSmoothJoin: false);
            }

            headGeometry.Freeze();
            context.DrawGeometry(brush, null, headGeometry);
        }

        /// <summary>
        /// Picks a unit axis from the selected corridor orientation, flipped when IsUKLeftHand is
        /// set. The first two matches give horizontal axes and the third gives a vertical one. Any
        /// orientation that matches none of the three, including null, falls through to the last
        /// vertical axis.
        /// </summary>
        private Vector GetConnectorDirection()
        {
            double primaryDirection = VHelperFile.IsUKLeftHand ? -1 : 1;
            string orientation = VHelperFile.GetSelectedCorridorOrientation();

            if (orientation == StringTable.Lookup(114315410))
            {
                return new Vector(primaryDirection, 0);
            }

            if (orientation == StringTable.Lookup(114315403))
            {
                return new Vector(-primaryDirection, 0);
            }

            if (orientation == StringTable.Lookup(114319184))
            {
                return new Vector(0, primaryDirection);
            }

            return new Vector(0, -primaryDirection);
        }

        /// <summary>
        /// Standard 2D rotation matrix. For example, (1, 0) rotated by 90 degrees gives (0, 1).
        /// Because WPF's y axis points down, a positive angle turns clockwise on screen.
        /// </summary>
        private static Vector RotateVector(Vector source, double angleDegrees)
        {
            double angleRadians = angleDegrees * Math.PI / 180.0;
            double cos = Math.Cos(angleRadians);
            double sin = Math.Sin(angleRadians);

            return new(
                (source.X * cos) - (source.Y * sin),
                (source.X * sin) + (source.Y * cos));
        }

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors such as lists and combo boxes inside
        /// the tabs, so events that are not raised by MainTabControl itself are ignored.
        /// </summary>
        private void OnMainTabSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!ReferenceEquals(e.Source, MainTabControl))
            {
                return;
            }

            System.Windows.Controls.TabItem? selectedTab = MainTabControl.SelectedItem as System.Windows.Controls.TabItem;
            // The status shows the tab header plus a suffix, or a fixed text when the selected
            // item is not a TabItem.
            WindowStatus = selectedTab != null ? selectedTab.Header?.ToString() + StringTable.Lookup(114382036) : StringTable.Lookup(114353080);

            if (IsCorridorTabSelected())
            {
                ShowMinimumDiagramSegments(false);
                // Day options are refreshed when demandData has not been created yet or reports
                // that it is frozen. Otherwise the existing options are kept.
                if (demandData == null || demandData.IsFrozen())
                {
                    RefreshDayOptions();
                }

                RefreshCorridorOdZones();
            }
        }

        /// <summary>
        /// Does nothing when no corridor is selected or its Id is not positive. If the canvas
        /// already has content, only the overlay is refreshed. Otherwise both OD zone flags are
        /// switched on and ApplyOdZones loads the corridor view and fits it, without message boxes.
        /// </summary>
        private void RefreshCorridorOdZones()
        {
            int corridorId = SelectedCorridor?.Id ?? 0;
            if (corridorId <= 0)
            {
                return;
            }

            if (HasCorridorOdZones())
            {
                RefreshCorridorOverlay();
                WindowStatus = StringTable.Lookup(114381859);
                return;
            }

            ShowCorridorODZonesOnStickDiagram = true;
            ShowInternalCorridorODZonesOnStickDiagram = true;
            ApplyOdZones(showOdZones: true,
                fitDiagram: true,
                reportErrors: false);
        }

        private bool HasCorridorOdZones()
        {
            // True only when the whole chain exists and the canvas reports content. The check
            // looks at canvas content in general, not at OD zones specifically.
            return networkHost != null && networkHost.Paths != null && networkHost.Paths.zoomableCanvas != null && !networkHost.Paths.zoomableCanvas.IsContentEmpty();
        }

        private bool IsCorridorTabSelected()
        {
            System.Windows.Controls.TabItem? selectedTab = MainTabControl?.SelectedItem as System.Windows.Controls.TabItem;
            // Uses an ordinal comparison against the looked-up title. A header that is not a
            // string never matches.
            return selectedTab != null
                && string.Equals(selectedTab.Header as string, StringTable.Lookup(114381903), StringComparison.Ordinal);
        }

        /// <summary>
        /// Pushes the OD zone checkbox state to IViewController. Arterial corridors rebuild their
        /// intersection rows first. The internal flag is written after the outer check, so when the
        /// outer option is off, the forced false also reaches the controller and the zone filter is
        /// cleared.
        /// </summary>
        private void ApplyOdZoneDisplay(object sender, System.Windows.RoutedEventArgs e)
        {
            IViewController.ShowCorridorODZonesOnStickDiagram = ShowCorridorODZonesOnStickDiagram;
            if (IsArterialCorridorSelected())
            {
                RebuildArterialIntersectionRows();
            }

            if (!ShowCorridorODZonesOnStickDiagram)
            {
                ShowInternalCorridorODZonesOnStickDiagram = false;
                IViewController.SetFilteredCorridorODZones(null);
            }

            IViewController.ShowInternalCorridorODZonesOnStickDiagram = ShowInternalCorridorODZonesOnStickDiagram;
            WindowStatus = ShowCorridorODZonesOnStickDiagram ? StringTable.Lookup(114382227) : StringTable.Lookup(114382250);
        }

        private void OnShowInternalOdZonesChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Internal zones depend on the outer zone display, so checking the internal option
            // turns the outer option on as well.
            if (ShowInternalCorridorODZonesOnStickDiagram)
            {
                ShowCorridorODZonesOnStickDiagram = true;
            }

            IViewController.ShowCorridorODZonesOnStickDiagram = ShowCorridorODZonesOnStickDiagram;
            IViewController.ShowInternalCorridorODZonesOnStickDiagram = ShowInternalCorridorODZonesOnStickDiagram;
            WindowStatus = ShowInternalCorridorODZonesOnStickDiagram ? StringTable.Lookup(114382082) : StringTable.Lookup(114382299);
        }

        /// <summary>
        /// Calls the handler with this window as sender and empty event args. A null handler is
        /// skipped.
        /// </summary>
        private void RaiseHandler(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a listener that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler? handler = propertyChangedHandler;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Warns when no network is loaded and returns silently when path validation fails. On
        /// success, NameTextBox shows the path string as resolved against the network.
        /// </summary>
        private void OnShowSelectionReport(object sender, RoutedEventArgs e)
        {
            VISSIMNetwork? network = networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                MessageBox.Show(this, StringTable.Lookup(114353844), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string pathString;
            if (!ValidateCorridorPath(network, out pathString))
            {
                return;
            }

            NameTextBox.Text = PathUtilities.ResolvePathString(network, pathString);
        }

        private void OnApplyCorridorClick(object sender, RoutedEventArgs e)
        {
            // Returns without doing anything whenever the gate reports true.
            if (RandomGate.ShouldPreventReentrancy(1.0E-01))
            {
                return;
            }

            VISSIMNetwork? network = networkHost.networkProvider.CurrentNetwork();
            if (network == null)
            {
                MessageBox.Show(StringTable.Lookup(114353579), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            CorridorPathSet? selection;
            if (!TryBuildCorridorSelection(network, out selection, true))
            {
                return;
            }

            CorridorPath? displayPath = FindDisplayPath(selection);
            if (displayPath == null)
            {
                return;
            }

            string pathString = displayPath.Path;
            double loadedLength = PathUtilities.GetTotalLength(network, pathString);
            // Scales the path length to a diagram size rounded to the nearest 100. For example,
            // 12345 / 8000 * 1200 / 100 = 18.52, which rounds to 19 and gives 1900. The stored
            // length is only ever raised here, never reduced.
            int computedScale = (int)(Math.Round(loadedLength / 8000.0 * 1200.0 / 100.0) * 100.0);
            bool flag = VHelperFile.FreewayDiagramLengthPixels < computedScale;
            if (flag)
            {
                VHelperFile.FreewayDiagramLengthPixels = computedScale;
            }

            // Switches the host to its second tab before loading. Errors are reported by
            // LoadDiagram only while the matrix is not ready.
            networkHost.tabControlMain.SelectedIndex = 1;
            bool networkLoadSuccessful = networkHost.Paths.LoadDiagram(network, DiagramType.KeyMap, VHelperFile, null, null, null, null, !isMatrixReady);
            bool flag2 = !networkLoadSuccessful;
            if (!flag2)
            {
                // State is updated only after a successful load. The key map view clears both
                // selection flags.
                selectedCorridorId = selection.GetDefinition() == null ? (int?)null : new int?(selection.GetDefinition().Id);
                hasCorridorSelection = false;
                isConnectorSelectionValid = false;
                ChangeStickDiagramMode(AnalysisMode.KeyMap);
            }
        }

        /// <summary>
        /// Validates, builds and loads the corridor diagram, and returns false at the first stage
        /// that fails. With showOdZones false, the corridor still loads in StickDiagram mode and
        /// the zone filter is cleared. reportErrors controls whether failures show message boxes.
        /// It is also passed on to LoadDiagram.
        /// </summary>
        private bool ApplyOdZones(bool showOdZones, bool fitDiagram, bool reportErrors)
        {
            VISSIMNetwork? network = networkHost != null && networkHost.networkProvider != null ? networkHost.networkProvider.CurrentNetwork() : null;
            if (network == null)
            {
                if (reportErrors)
                {
                    MessageBox.Show(StringTable.Lookup(114353579), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return false;
            }

            bool flag = !ValidateCorridorPath(reportErrors);
            if (flag)
            {
                return false;
            }

            CorridorPathSet? selection;
            if (!TryBuildCorridorSelection(network, out selection, reportErrors))
            {
                return false;
            }

            // Showing zones forces the outer zone flag on and hides the minimum diagram segments.
            // Arterial corridors also rebuild their intersection rows.
            if (showOdZones)
            {
                ShowCorridorODZonesOnStickDiagram = true;
                ShowMinimumDiagramSegments(false);
                bool flag2 = IsArterialCorridorSelected();
                if (flag2)
                {
                    RebuildArterialIntersectionRows();
                }
            }

            // The controller flags and the filtered zone list are set before LoadDiagram, so they
            // are already in place when the diagram is built.
            IViewController.ShowCorridorODZonesOnStickDiagram = showOdZones;
            IViewController.ShowInternalCorridorODZonesOnStickDiagram = ShowInternalCorridorODZonesOnStickDiagram;
            IViewController.SetFilteredCorridorODZones(showOdZones ? CorridorODZones.ToList() : null);

            networkHost.tabControlMain.SelectedIndex = 1;
            bool networkLoadSuccessful = networkHost.Paths.LoadDiagram(network, DiagramType.Corridor, VHelperFile, null, null, null, null, reportErrors);
            bool flag3 = !networkLoadSuccessful;
            bool result;
            if (flag3)
            {
                result = false;
            }
            else
            {
                selectedCorridorId = selection.GetDefinition() == null ? (int?)null : new int?(selection.GetDefinition().Id);
                // isConnectorSelectionValid is true only when zones are shown and internal zones
                // are enabled.
                hasCorridorSelection = showOdZones;
                isConnectorSelectionValid = showOdZones && ShowInternalCorridorODZonesOnStickDiagram;
                ChangeStickDiagramMode(showOdZones ? AnalysisMode.CorridorOdZones : AnalysisMode.StickDiagram);
                bool flag5 = fitDiagram;
                if (flag5)
                {
                    // Fitting happens before UpdateLayout, so the layout pass uses the fitted
                    // view.
                    networkHost.Paths.FitToWindow();
                }

                networkHost.Paths.UpdateLayout();
                WindowStatus = showOdZones ? StringTable.Lookup(114382516) : StringTable.Lookup(114382152);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Uses SelectedCorridor first and falls back to the file's selected freeway corridor.
        /// Fails when there is no corridor, or when its display path is missing or has a blank
        /// link/connector sequence. The warning text differs for arterial corridors.
        /// </summary>
        private bool ValidateCorridorPath(bool reportErrors)
        {
            FreewayCorridorDefinition? definition = SelectedCorridor ?? VHelperFile?.GetSelectedFreewayCorridor();
            FreewayPathDefinition? displayPath;
            bool result;
            if (definition == null)
            {
                if (reportErrors)
                {
                    ShowInfoMessage();
                }

                result = false;
            }
            else
            {
                displayPath = definition.GetDisplayPath();
                bool flag = displayPath == null || string.IsNullOrWhiteSpace(displayPath.LinkConnectorSequence);
                if (flag)
                {
                    bool flag2 = reportErrors;
                    if (flag2)
                    {
                        MessageBox.Show(this, definition.CorridorType == CorridorType.Arterial ? StringTable.Lookup(114382396) : StringTable.Lookup(114382562),
                            StringTable.Lookup(114389875), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    result = false;
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        private void OnRefreshClick2(object sender, RoutedEventArgs e)
        {
            // Returns without doing anything whenever the gate reports true.
            if (RandomGate.ShouldPreventReentrancy(1.0E-01))
            {
                return;
            }

            // Reuse apply behavior to keep one implementation path.
            ApplyOdZones(ShowCorridorODZonesOnStickDiagram, true, true);
        }

        private bool TryBuildCorridorSelection(VISSIMNetwork? network, out CorridorPathSet? selection, bool reportValidationErrors)
        {
            // Once the matrix is ready, validation messages are suppressed even when the caller
            // asked for them.
            reportValidationErrors = reportValidationErrors && !isMatrixReady;
            selection = null;

            if (network == null)
            {
                return false;
            }

            // The corridor and display path checks repeat those in ValidateCorridorPath, so this
            // method can also be called without that step.
            FreewayCorridorDefinition? corridorDefinition = SelectedCorridor ?? VHelperFile?.GetSelectedFreewayCorridor();
            if (corridorDefinition == null)
            {
                if (reportValidationErrors)
                {
                    MessageBox.Show(
                        this,
                        StringTable.Lookup(114387722),
                        StringTable.Lookup(114389875),
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }

                return false;
            }

            FreewayPathDefinition? displayPath = corridorDefinition.GetDisplayPath();
            if (displayPath == null || string.IsNullOrWhiteSpace(displayPath.LinkConnectorSequence))
            {
                if (reportValidationErrors)
                {
                    MessageBox.Show(
                        this,
                        corridorDefinition.CorridorType == CorridorType.Arterial
                            ? StringTable.Lookup(114382396)
                            : StringTable.Lookup(114382562),
                        StringTable.Lookup(114389875),
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }

                return false;
            }

            // Arterial corridors are built path by path with PathTravelTimeBuilder. All other
            // corridor types go through CorridorPathBuilder.
            if (corridorDefinition.CorridorType == CorridorType.Arterial)
            {
                selection = BuildCorridorSelection(network, corridorDefinition);
            }
            else
            {
                var corridorPathBuilder = new CorridorPathBuilder(network);
                selection = corridorPathBuilder.BuildCorridor(corridorDefinition);
            }

            CorridorPath? selectedPath = FindDisplayPath(selection);
            // The display path must have been built and must have at least one segment. When a
            // built path is marked invalid, the message includes DescribePath output. A path that
            // is missing or simply empty gets a generic message.
            if (selectedPath?.GetSegments() == null || selectedPath.GetSegments().Count == 0)
            {
                if (reportValidationErrors)
                {
                    MessageBox.Show(
                        this,
                        selectedPath != null && !selectedPath.IsValid
                            ? StringTable.Lookup(114382822) + Environment.NewLine + Environment.NewLine +
                            DescribePath(selectedPath) + Environment.NewLine + Environment.NewLine +
                            StringTable.Lookup(114382633)
                            : StringTable.Lookup(114382755),
                        selectedPath != null && !selectedPath.IsValid ? StringTable.Lookup(114382659) : StringTable.Lookup(114382702),
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }

                return false;
            }

            // Warnings are shown but do not fail the build.
            bool flag4 = reportValidationErrors && selection.GetWarnings().Count > 0;
            if (flag4)
            {
                MessageBox.Show(
                    this,
                    StringTable.Lookup(114378919) + Environment.NewLine + Environment.NewLine +
                    string.Join(Environment.NewLine, selection.GetWarnings()) + Environment.NewLine + Environment.NewLine +
                    StringTable.Lookup(114379005),
                    StringTable.Lookup(114378815),
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }

            // Side effect: on success, the display path's segments are stored on the shared
            // network object, and the callers then load their diagrams from that network.
            network.FreewaySegments = selectedPath.GetSegments();
            return true;
        }

        /// <summary>
        /// Uses the path name when it is not blank, then a prefix plus the source path Id, then a
        /// fixed fallback. A separator and the link sequence are appended. A null path gives a
        /// fixed text only.
        /// </summary>
        private static string DescribePath(CorridorPath? path)
        {
            string result;
            if (path == null)
            {
                result = StringTable.Lookup(114378770);
            }
            else
            {
                string pathName = !string.IsNullOrWhiteSpace(path.Name)
                    ? path.Name
                    : path.GetSourcePath() != null
                        ? StringTable.Lookup(114335287) + path.GetSourcePath().Id.ToString()
                        : StringTable.Lookup(114337347);
                result = pathName + StringTable.Lookup(114323134) + path.GetLinkSequence();
            }

            return result;
        }

        /// <summary>
        /// Every path that is not excluded is built and added, even one that ReportInvalidPath
        /// records as invalid. Callers therefore filter on IsValid themselves.
        /// </summary>
        private static CorridorPathSet BuildCorridorSelection(VISSIMNetwork network, FreewayCorridorDefinition corridorDefinition)
        {
            var pathSet = new CorridorPathSet();
            pathSet.SetDefinition(corridorDefinition);
            CorridorPathSet output = pathSet;

            var pathNetworkBuilder = new PathTravelTimeBuilder(network, null);
            foreach (FreewayPathDefinition path in corridorDefinition.Paths.Where(path => !path.IsExcluded))
            {
                CorridorPath topology = pathNetworkBuilder.BuildPath(path);
                output.ReportInvalidPath(topology);
                output.Paths.Add(topology);
            }

            return output;
        }

        private static CorridorPath? FindDisplayPath(CorridorPathSet? selection)
        {
            var displayPath = selection?.GetDefinition()?.GetDisplayPath();
            CorridorPath? result;
            if (displayPath == null)
            {
                result = null;
            }
            else
            {
                // Matches on reference identity to the display path definition, not on value
                // equality. The first match wins, and null is returned when no built path came
                // from that definition.
                result = selection.Paths.FirstOrDefault(path => ReferenceEquals(path.GetSourcePath(), displayPath));
            }

            return result;
        }

        /// <summary>
        /// Builds ramp segments for every valid path of the selection. When no ramp or link volume
        /// is found, only an information message is shown, and only while the matrix is not ready.
        /// Nothing is loaded in that case.
        /// </summary>
        private void OnBuildMultiplePathsClick(object sender, RoutedEventArgs e)
        {
            VISSIMNetwork? network = networkHost.networkProvider.CurrentNetwork();
            if (network == null)
            {
                MessageBox.Show(StringTable.Lookup(114353579), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            CorridorPathSet? selection;
            if (!TryBuildCorridorSelection(network, out selection, true))
            {
                return;
            }

            List<CorridorPath> paths = selection.Paths.Where(path => path.IsValid).ToList();
            if (paths.Count == 0)
            {
                MessageBox.Show(StringTable.Lookup(114349092), StringTable.Lookup(114353412), MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            bool flag;
            List<LaneSegment2> rampSegments = BuildRampSegments(network, paths, VHelperFile.WorkingPeriodStartTime, out flag);
            bool flag2 = !flag;
            if (flag2)
            {
                bool flag3 = !isMatrixReady;
                if (flag3)
                {
                    MessageBox.Show(this, StringTable.Lookup(114378871), StringTable.Lookup(114379197),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                networkHost.tabControlMain.SelectedIndex = 1;
                // Short-circuit: ShowMinimumDiagramSegments is only called when zone display is
                // on, and the zones are used only if that call also returns true.
                bool flag4 = ShowCorridorODZonesOnStickDiagram && ShowMinimumDiagramSegments(false);
                IViewController.ShowCorridorODZonesOnStickDiagram = flag4;
                IViewController.ShowInternalCorridorODZonesOnStickDiagram = flag4 && ShowInternalCorridorODZonesOnStickDiagram;
                IViewController.SetFilteredCorridorODZones(flag4 ? CorridorODZones.ToList() : null);

                bool networkLoadSuccessful = networkHost.Paths.LoadDiagram(network, DiagramType.RampNetwork, VHelperFile, null, rampSegments, null, null, !isMatrixReady);
                bool flag5 = !networkLoadSuccessful;
                if (flag5)
                {
                    return;
                }

                selectedCorridorId = selection.GetDefinition() == null ? (int?)null : new int?(selection.GetDefinition().Id);
                hasCorridorSelection = flag4;
                isConnectorSelectionValid = flag4 && ShowInternalCorridorODZonesOnStickDiagram;
                ChangeStickDiagramMode(AnalysisMode.RampNetwork);
                networkHost.Paths.FitToWindow();
                // The status reports how many valid paths went into the ramp network.
                WindowStatus = StringTable.Lookup(114379144) + paths.Count.ToString() + StringTable.Lookup(114379251);
            }
        }

        /// <summary>
        /// Creates one LaneSegment2 per segment of each path, so a segment shared by two paths
        /// appears twice. Each segment gets a one-hour window: a start of 25200 gives an end of
        /// 28800. The mainline link's total volume fills the slot, and ramp volumes are added by
        /// FillRampTimes. hasAnyRampData becomes true if either a mainline volume or any ramp
        /// volume was found.
        /// </summary>
        private static List<LaneSegment2> BuildRampSegments(VISSIMNetwork network, IEnumerable<CorridorPath> paths, int startTimeInSeconds, out bool hasAnyRampData)
        {
            hasAnyRampData = false;
            List<LaneSegment2> output = new();
            int endTimeInSeconds = startTimeInSeconds + 3600;

            foreach (CorridorPath path in paths)
            {
                foreach (FreewaySegment freeway in path.GetSegments())
                {
                    LaneSegment2 rampSegment = new(freeway);
                    LaneItem rampFlowSeries = new() { StartTime = startTimeInSeconds, EndTime = endTimeInSeconds };
                    bool hasRampsForSegment;
                    rampFlowSeries.SetSlot(GetLinkVolume<Link3>(network.Links, freeway.LinkID, startTimeInSeconds, out hasRampsForSegment));
                    if (hasRampsForSegment)
                    {
                        hasAnyRampData = true;
                    }

                    FillRampTimes(network, freeway, startTimeInSeconds, rampFlowSeries, ref hasAnyRampData);
                    rampSegment.GetLanes().Add(rampFlowSeries);
                    output.Add(rampSegment);
                }
            }

            return output;
        }

        private static void FillRampTimes(
            VISSIMNetwork network,
            FreewaySegment freewaySegment,
            int startTimeInSeconds,
            LaneItem flowSeries,
            ref bool hasAnyRampData)
        {
            // For each ramp, the resolved link's volume is tried first, then the connector's own
            // volume under rampId. The value is stored keyed by the connector id, so duplicate ids
            // overwrite each other. Ramps whose link cannot be resolved, or that have no volume in
            // either place, are skipped.
            for (int rampIndex = 0; rampIndex < freewaySegment.RampIDs.Count; rampIndex++)
            {
                long rampId = freewaySegment.RampIDs[rampIndex];
                if (!TryGetRampId(network, freewaySegment, rampIndex, out long linkId))
                {
                    continue;
                }

                int rate = GetLinkVolume<Link3>(network.Links, linkId, startTimeInSeconds, out bool hasRampConnector);
                if (!hasRampConnector)
                {
                    rate = GetLinkVolume<RoadSegment>(network.Connectors, rampId, startTimeInSeconds, out hasRampConnector);
                }

                if (!hasRampConnector)
                {
                    continue;
                }

                hasAnyRampData = true;
                flowSeries.GetLinkVolumes()[rampId] = rate;
            }
        }

        /// <summary>
        /// Maps a ramp connector to the link that carries its volume. Upstream ramp types use the
        /// connector's source id, and downstream types use its link id. Any other type, an index
        /// outside either list, or an unknown connector returns false with linkId 0.
        /// </summary>
        private static bool TryGetRampId(VISSIMNetwork network, FreewaySegment freewaySegment, int rampIndex, out long linkId)
        {
            linkId = 0;
            if (network == null || freewaySegment?.RampIDs == null || freewaySegment.RampTypes == null || rampIndex >= freewaySegment.RampIDs.Count || rampIndex >= freewaySegment.RampTypes.Count)
            {
                return false;
            }

            long rampId = freewaySegment.RampIDs[rampIndex];
            if (!network.Connectors.TryGetValue(rampId, out RoadSegment? ramp) || ramp == null)
            {
                return false;
            }

            RampType rampType = freewaySegment.RampTypes[rampIndex];
            if (RampClassifier.IsUpstreamRampType(rampType))
            {
                linkId = ramp.GetSourceId();
                return true;
            }

            if (RampClassifier.IsDownstreamRampType(rampType))
            {
                linkId = ramp.GetLinkId();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always asks for the Total vehicle class with no express substitution, so the fallback
        /// branch in GetVolumeForPeriod never applies to these calls.
        /// </summary>
        private static int GetLinkVolume<TLink>(IDictionary<long, TLink> collection, long id, int startTimeInSeconds, out bool exists) where TLink : VISSIMLinkConnector
        {
            return GetVolumeForPeriod(collection, id, startTimeInSeconds, VehicleClass.Total, false, out exists);
        }

        /// <summary>
        /// Looks up the flow stored under the exact period start. A missing link, period or flow
        /// returns 0 with exists false, so callers use exists to tell no data apart from a real
        /// zero. If the requested class is absent, Total is used only for Express with the flag
        /// set, or for GeneralPurpose with it clear. For example, GeneralPurpose with only Total =
        /// 1200 stored returns 1200 with exists true.
        /// </summary>
        private static int GetVolumeForPeriod<TLink>(
            IDictionary<long, TLink> collection,
            long id,
            int startTimeInSeconds,
            VehicleClass vehicleClass,
            bool useExpressRateForGeneralPurpose,
            out bool exists)
            where TLink : VISSIMLinkConnector
        {
            ConnectorFlow? timing = null;
            exists = false;

            bool missing = true;
            if (collection != null && collection.TryGetValue(id, out TLink link)
                && link?.GetVolumesByPeriod() != null && link.GetVolumesByPeriod().TryGetValue(startTimeInSeconds, out timing))
            {
                missing = timing == null;
            }

            int result;
            if (missing)
            {
                result = 0;
            }
            else
            {
                bool vehicleClassFound = timing.TryGetVolume(vehicleClass, out int vehicleClassRate);
                if (vehicleClassFound)
                {
                    exists = true;
                    result = vehicleClassRate;
                }
                else
                {
                    bool shouldUseExpressForGeneralPurpose = vehicleClass == VehicleClass.Express && useExpressRateForGeneralPurpose;
                    bool shouldUseGeneralPurpose = vehicleClass == VehicleClass.GeneralPurpose && !useExpressRateForGeneralPurpose;
                    bool usePreferredVehicleClass = shouldUseExpressForGeneralPurpose || shouldUseGeneralPurpose;
                    bool preferredVehicleClassFound = usePreferredVehicleClass && timing.TryGetVolume(VehicleClass.Total, out vehicleClassRate);
                    if (preferredVehicleClassFound)
                    {
                        exists = true;
                        result = vehicleClassRate;
                    }
                    else
                    {
                        result = 0;
                    }
                }
            }

            return result;
        }

        private void OnEditPathsClick(object sender, RoutedEventArgs e)
        {
            // Without routes, the editor is not opened and an information message is shown
            // instead.
            if (networkHost.routes == null || networkHost.routes.Count == 0)
            {
                MessageBox.Show(StringTable.Lookup(114379208), StringTable.Lookup(114353873), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            SegmentDemandEditorWindow editor = new SegmentDemandEditorWindow(networkHost.routes, networkHost.detectorsById) { Owner = this };
            if (!editor.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            // The dictionary that was handed to the editor is cleared and refilled in place, so
            // its instance stays the same. This happens only when the dialog returns true, and
            // networkHost.scenarios is then reset to null.
            networkHost.detectorsById.Clear();
            foreach (KeyValuePair<int, FactorSet> entry in editor.GetDemandResults())
            {
                networkHost.detectorsById[entry.Key] = entry.Value;
            }

            networkHost.scenarios = null;
        }
    }
}
