/*
 * Shows one network drawing at a time in a zoomable canvas inside a ScrollViewer. The drawing can
 * come from a VISSIM visual builder, a Synchro NetworkDrawer or a traffic-assignment
 * NetworkVisual. The user can pan by dragging with the left or middle button, zoom with the wheel
 * around the viewport centre, or draw a box in the rectangle-selection mode (which IsFitToWindow
 * reports) to zoom to that area. Scale is always kept between 0.02 and 10. Subscribers to
 * networkChanged learn about every scroll or zoom, and viewChanged fires when box-zoom mode is
 * entered or left. Tooltips are produced by GetTooltip from the current network and file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VHelper;

namespace Views
{
    public sealed partial class NetworkViewControl : UserControl
    {
        /// <summary>
        /// This is set by TryCreateMainVisual, and GetTooltip needs it to build selection reports.
        /// </summary>
        private VHelperFile currentFile;
        private VISSIMVisualBuilder visualBuilder;
        private NetworkDrawer synchroSource;
        private NetworkVisual networkSource;
        private EventHandler networkChanged;
        /// <summary>
        /// A button press only arms a pan. The pan becomes real (isPanning) once the pointer moves
        /// more than one unit and mouse capture succeeds.
        /// </summary>
        private bool panPending;
        private bool isPanning;
        private Point panStart;
        /// <summary>
        /// The scroll offsets at the moment of the press. Each move during a pan is applied
        /// relative to these, not to the previous move.
        /// </summary>
        private Point panStartOffset;
        private RectangleSelector selector;
        private EventHandler viewChanged;
        private SolidColorBrush backgroundBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);
        public NetworkViewControl()
        {
            InitializeComponent();
            // ClampToViewport is passed in so the selection rectangle cannot leave the visible
            // area.
            selector = new RectangleSelector(networkCanvas, selectionRectangle, ClampToViewport);
            selector.AddActiveChanged(new Action<Rect>(OnSelectionCompleted));
            selector.AddActiveChanged(new Action<bool>(OnSelectionEnded));
            scrollViewer.Background = backgroundBrush;
            PreviewMouseDown += new MouseButtonEventHandler(HandlePreviewMouseDown);
            MouseUp += new MouseButtonEventHandler(HandleMouseUp);
            MouseMove += new MouseEventHandler(HandleMouseMove);
            PreviewKeyDown += new KeyEventHandler(HandlePreviewKeyDown);
            // The canvas asks this provider for tooltip content. GetTooltip answers for each hit
            // item.
            zoomableCanvas.Owner = new TooltipProvider(GetTooltip);
        }

        public VISSIMNetwork GetCurrentNetwork()
        {
            // Returns null until a builder has been created, either by TryCreateMainVisual or
            // through SetVisualBuilder.
            bool hasBuilder = GetVisualBuilder() != null;
            VISSIMNetwork result;
            if (hasBuilder)
            {
                result = GetVisualBuilder().Network;
            }
            else
            {
                result = null;
            }
            return result;
        }

        public VISSIMVisualBuilder GetVisualBuilder()
        {
            return visualBuilder;
        }

        public void SetVisualBuilder(VISSIMVisualBuilder builder)
        {
            visualBuilder = builder;
        }

        internal SynchroNetwork GetSynchroNetwork()
        {
            bool hasSource = GetSynchroSource() != null;
            SynchroNetwork result;
            if (hasSource)
            {
                result = GetSynchroSource().GetNetwork();
            }
            else
            {
                result = null;
            }
            return result;
        }

        internal NetworkDrawer GetSynchroSource()
        {
            return synchroSource;
        }

        internal void SetSynchroSource(NetworkDrawer source)
        {
            synchroSource = source;
        }

        internal NetworkVisual GetNetworkSource()
        {
            return networkSource;
        }

        internal void SetNetworkSource(NetworkVisual source)
        {
            networkSource = source;
        }

        private void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape only cancels the box-zoom selection. Outside that mode the key passes
            // through.
            bool cancelSelection = IsFitToWindow() && e.Key == Key.Escape;
            if (cancelSelection)
            {
                ExitFitMode();
                e.Handled = true;
            }
            else
            {
                // Tab, or Shift+Tab to go backwards, with no other modifier and focus inside the
                // canvas, steps through hit-testable visuals. The key is marked handled only when
                // a step happened, so otherwise focus leaves the canvas as usual.
                bool tabHandled = e.Key == Key.Tab && zoomableCanvas.IsKeyboardFocusWithin && (Keyboard.Modifiers & ~ModifierKeys.Shift) == 0 && zoomableCanvas.TryHitCachedVisual((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
                if (tabHandled)
                {
                    e.Handled = true;
                }
            }
        }

        public void AddNetworkChangedHandler(EventHandler handler)
        {
            // The handler list is replaced in a compare-and-swap loop: if another thread changed
            // the list between the read and the write, the loop retries with the newer list.
            EventHandler eventHandler = networkChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
                eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref networkChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void RemoveNetworkChangedHandler(EventHandler handler)
        {
            EventHandler eventHandler = networkChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
                eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref networkChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void RaiseNetworkChanged()
        {
            bool hasHandlers = networkChanged != null;
            if (hasHandlers)
            {
                // Handlers receive null event arguments, not EventArgs.Empty, and must cope with
                // that.
                networkChanged(this, null);
            }
        }

        public void RefreshBackground()
        {
            // A new brush is made only when the saved colour differs from the current one.
            bool changed = backgroundBrush.Color != VHelper.Properties.Settings.Default.NetworkBackgroundColor;
            if (changed)
            {
                backgroundBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);
                scrollViewer.Background = backgroundBrush;
            }
        }

        private void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // In selection mode the left button belongs to the rectangle selector, so it must not
            // also arm a pan.
            bool selecting = IsFitToWindow() && e.LeftButton == MouseButtonState.Pressed;
            if (!selecting)
            {
                bool panButton = e.LeftButton == MouseButtonState.Pressed || e.MiddleButton == MouseButtonState.Pressed;
                if (panButton)
                {
                    Point position = e.GetPosition(scrollViewer);
                    // ViewportWidth and ViewportHeight exclude the scroll bars, so presses on a
                    // scroll bar do not arm a pan.
                    bool insideViewport = position.X < scrollViewer.ViewportWidth && position.Y < scrollViewer.ViewportHeight;
                    if (insideViewport)
                    {
                        panPending = true;
                        panStart = position;
                        panStartOffset = new Point(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);
                    }
                }
            }
        }

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            // A press without movement, such as a plain click, never captures the mouse. The pan
            // starts only after more than one unit of movement.
            bool startPan = panPending && (e.GetPosition(this) - panStart).Length > 1.0;
            if (startPan)
            {
                panPending = false;
                // Panning is enabled only if capture succeeds, so moves outside the control still
                // reach this handler during the pan.
                isPanning = CaptureMouse();
            }
            {
                bool panning = isPanning;
                if (panning)
                {
                    e.Handled = true;
                    // Content follows the pointer. For example, a start offset of (100, 50) and a
                    // drag of (+30, -10) gives offsets of (70, 60).
                    Point point = panStartOffset - (e.GetPosition(this) - panStart);
                    scrollViewer.ScrollToHorizontalOffset(point.X);
                    scrollViewer.ScrollToVerticalOffset(point.Y);
                    // This is raised directly here because HandleScrollChanged skips its own raise
                    // while panning.
                    RaiseNetworkChanged();
                }
            }
        }

        private void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            bool released = e.LeftButton == MouseButtonState.Released || e.MiddleButton == MouseButtonState.Released;
            if (released)
            {
                panPending = false;
                bool panning = isPanning;
                if (panning)
                {
                    e.Handled = true;
                    isPanning = false;
                    // Releasing capture here also calls OnLostMouseCapture, which clears isPanning
                    // a second time with no further effect.
                    ReleaseMouseCapture();
                }
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // Capture can also be lost without a button release, for example when the window loses
            // focus. Clearing the flag stops later moves from scrolling.
            isPanning = false;
            base.OnLostMouseCapture(e);
        }

        public bool IsFitToWindow()
        {
            return selector.IsSelecting();
        }

        public void AddViewChangedHandler(EventHandler handler)
        {
            EventHandler eventHandler = viewChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
                eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref viewChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void RemoveViewChangedHandler(EventHandler handler)
        {
            EventHandler eventHandler = viewChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
                eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref viewChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void FitToWindow()
        {
            // Entering selection mode is refused while it is already active or when the canvas has
            // no content.
            bool unavailable = IsFitToWindow() || zoomableCanvas.IsContentEmpty();
            if (unavailable)
            {
                return;
            }
            selector.Show();
            viewChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ExitFitMode()
        {
            bool inactive = !IsFitToWindow();
            if (inactive)
            {
                return;
            }
            selector.Hide();
            viewChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnSelectionCompleted(Rect area)
        {
            // Selection mode is left before zooming so that viewChanged subscribers see the mode
            // end even if zooming then changes the view.
            ExitFitMode();
            zoomableCanvas.Focus();
            ZoomToRect(area);
        }

        private void OnSelectionEnded(bool focus)
        {
            ExitFitMode();
            bool shouldFocus = focus;
            if (shouldFocus)
            {
                zoomableCanvas.Focus();
            }
        }

        private Point ClampToViewport(Point point)
        {
            // Each coordinate is limited to the range 0 to the viewport size. For example, (-5,
            // 900) in an 800 by 600 viewport becomes (0, 600).
            return new Point(Math.Max(0.0, Math.Min(point.X, scrollViewer.ViewportWidth)), Math.Max(0.0, Math.Min(point.Y, scrollViewer.ViewportHeight)));
        }

        private void ZoomToRect(Rect area)
        {
            // The selected area is given in rootGrid coordinates. Translating its corners gives
            // canvas coordinates at the current scale.
            Point topLeft = rootGrid.TranslatePoint(area.TopLeft, zoomableCanvas);
            Point bottomRight = rootGrid.TranslatePoint(area.BottomRight, zoomableCanvas);
            double currentScale = Math.Max(0.02, zoomableCanvas.GetScale());
            // The ratio is how many times the area fits into the viewport on its tighter side. A
            // zero-width or zero-height area gives an infinite ratio, which the clamp below turns
            // into the maximum scale of 10.
            double ratio = Math.Min(scrollViewer.ViewportWidth / area.Width, scrollViewer.ViewportHeight / area.Height);
            double newScale = Math.Max(0.02, Math.Min(10.0, currentScale * ratio));
            // The actual change after clamping. It is used to move the area's centre from old to
            // new canvas coordinates.
            double factor = newScale / currentScale;
            zoomableCanvas.SetScale(newScale);
            // Layout must update before scrolling, so the ScrollViewer knows the new extent.
            UpdateLayout();
            // The area's centre is scaled and then half the viewport is subtracted. For example,
            // with an 800 by 600 viewport and a 200 by 100 area centred at (300, 200) at scale 1,
            // the new scale is 4 and the offsets are 800 and 500.
            scrollViewer.ScrollToHorizontalOffset((topLeft.X + bottomRight.X) / 2.0 * factor - scrollViewer.ViewportWidth / 2.0);
            scrollViewer.ScrollToVerticalOffset((topLeft.Y + bottomRight.Y) / 2.0 * factor - scrollViewer.ViewportHeight / 2.0);
            UpdateScaleLabelMargin();
            RaiseNetworkChanged();
        }

        public bool TryZoomToBounds(Rect bounds, double margin, double maxScale)
        {
            bool result;
            // Bounds are in content coordinates, the same space as GetContentBounds. The method
            // returns false, without changing the view, when there is nothing to show or layout
            // has not produced usable sizes.
            bool unavailable = bounds.IsEmpty || zoomableCanvas == null || zoomableCanvas.IsContentEmpty() || scrollViewer == null;
            if (unavailable)
            {
                result = false;
            }
            else
            {
                UpdateLayout();
                Rect contentBounds = zoomableCanvas.GetContentBounds();
                Size contentSize = zoomableCanvas.GetContentSize();
                // If the viewport is not measured yet, the ScrollViewer's own size is used
                // instead.
                double viewportWidth = (scrollViewer.ViewportWidth > 0.0) ? scrollViewer.ViewportWidth : scrollViewer.ActualWidth;
                double viewportHeight = (scrollViewer.ViewportHeight > 0.0) ? scrollViewer.ViewportHeight : scrollViewer.ActualHeight;
                bool invalid = contentBounds.IsEmpty || contentSize.Width <= 0.0 || contentSize.Height <= 0.0 || viewportWidth <= 0.0 || viewportHeight <= 0.0 || zoomableCanvas.ActualWidth <= 0.0 || zoomableCanvas.ActualHeight <= 0.0;
                if (invalid)
                {
                    result = false;
                }
                else
                {
                    margin = Math.Max(0.0, margin);
                    maxScale = Math.Max(0.02, Math.Min(10.0, maxScale));
                    double availableWidth = Math.Max(1.0, viewportWidth - 2.0 * margin);
                    double availableHeight = Math.Max(1.0, viewportHeight - 2.0 * margin);
                    double currentScale = Math.Max(0.02, zoomableCanvas.GetScale());
                    // Dividing by the current scale gives the canvas size at scale 1. unitsX and
                    // unitsY then convert content units into canvas units at that scale.
                    double unscaledWidth = zoomableCanvas.ActualWidth / currentScale;
                    double unscaledHeight = zoomableCanvas.ActualHeight / currentScale;
                    double unitsX = unscaledWidth / contentSize.Width;
                    double unitsY = unscaledHeight / contentSize.Height;
                    // The target is at least 0.1 percent of the content size, so a point or a
                    // zero-width line does not divide by zero.
                    double targetWidth = Math.Max(bounds.Width, contentSize.Width * 0.001);
                    double targetHeight = Math.Max(bounds.Height, contentSize.Height * 0.001);
                    // For example, an 800-unit viewport with a margin of 20 leaves 760. With 1
                    // canvas unit per content unit and a bounds width of 100, fitX is 7.6. The
                    // smaller of fitX and fitY wins, capped at maxScale.
                    double fitX = availableWidth / (targetWidth * unitsX);
                    double fitY = availableHeight / (targetHeight * unitsY);
                    double newScale = Math.Max(0.02, Math.Min(maxScale, Math.Min(fitX, fitY)));
                    // The bounds centre is stored as a fraction of the content size before
                    // scaling, so it can be placed on the rescaled canvas after layout.
                    double relativeX = (bounds.Left + bounds.Width / 2.0 - contentBounds.Left) / contentSize.Width;
                    double relativeY = (bounds.Top + bounds.Height / 2.0 - contentBounds.Top) / contentSize.Height;
                    zoomableCanvas.SetScale(newScale);
                    UpdateLayout();
                    double offsetX = relativeX * zoomableCanvas.ActualWidth - viewportWidth / 2.0;
                    double offsetY = relativeY * zoomableCanvas.ActualHeight - viewportHeight / 2.0;
                    // Offsets are clamped to the scrollable range, so bounds near an edge end up
                    // off-centre instead of leaving empty space.
                    scrollViewer.ScrollToHorizontalOffset(Math.Max(0.0, Math.Min(scrollViewer.ScrollableWidth, offsetX)));
                    scrollViewer.ScrollToVerticalOffset(Math.Max(0.0, Math.Min(scrollViewer.ScrollableHeight, offsetY)));
                    UpdateScaleLabelMargin();
                    RaiseNetworkChanged();
                    result = true;
                }
            }
            return result;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            double scale = zoomableCanvas.GetScale();
            double halfWidth = scrollViewer.ViewportWidth / 2.0;
            double halfHeight = scrollViewer.ViewportHeight / 2.0;
            // The content point at the viewport centre is computed at scale 1, so that the same
            // point can be put back in the centre after the zoom.
            double centerX = (scrollViewer.HorizontalOffset + halfWidth) / zoomableCanvas.GetScale();
            double centerY = (scrollViewer.VerticalOffset + halfHeight) / zoomableCanvas.GetScale();
            // One standard wheel notch has a delta of 120, so it multiplies the scale by 1.1. A
            // notch the other way multiplies it by 0.9.
            scale *= 1.0 + e.Delta / 1200.0;
            bool tooSmall = scale < 0.02;
            if (tooSmall)
            {
                scale = 0.02;
            }
            else
            {
                bool tooLarge = scale > 10.0;
                if (tooLarge)
                {
                    scale = 10.0;
                }
            }
            zoomableCanvas.SetScale(scale);
            UpdateLayout();
            scrollViewer.ScrollToHorizontalOffset(centerX * scale - halfWidth);
            scrollViewer.ScrollToVerticalOffset(centerY * scale - halfHeight);
            UpdateScaleLabelMargin();
            // The event is marked handled so the ScrollViewer does not also scroll on the wheel.
            e.Handled = true;
        }

        public bool TryCreateMainVisual(VISSIMNetwork network, ImportMode mode, VHelperFile file, System.Collections.Generic.IList<FreewaySegment> segments, System.Collections.Generic.IReadOnlyList<SegmentLaneSet> laneSets, System.Collections.Generic.IReadOnlyList<CorridorSegmentInfo> corridorSegments, ItemCollection2 items, bool showErrors, LookupState lookupState)
        {
            try
            {
                // A null file throws, and the catch below turns that into a false result.
                // currentFile keeps the new file even if building then fails.
                currentFile = (file ?? throw new ArgumentNullException("state"));
                bool noBuilder = GetVisualBuilder() == null;
                if (noBuilder)
                {
                    // The builder is created once and then reused for later networks.
                    SetVisualBuilder(new VISSIMVisualBuilder());
                }
                GetVisualBuilder().CreateMainVisual(network, mode, currentFile, segments, laneSets, corridorSegments, items, lookupState);
                DisplayVisual(GetVisualBuilder().MainVisual, true);
                return true;
            }
            catch (Exception ex)
            {
                bool reportError = showErrors;
                if (reportError)
                {
                    // Errors are shown only when asked for; false is returned either way.
                    ErrorDialog.ShowError(Window.GetWindow(this), "3DV visual creation failed.", ex);
                }
            }
            return false;
        }

        private void DisplayVisual(DrawingVisual visual, bool fit)
        {
            // Fitting, centring and the label margin below all depend on the new visual already
            // being in the canvas.
            zoomableCanvas.SetVisual(visual);
            DiagnosticLog.Info(Name + " RenderSize=" + RenderSize.ToString());
            {
                bool fitToSize = fit;
                if (fitToSize)
                {
                    // When RenderSize equals Size.Empty, the visual's own descendant bounds are
                    // used as the size to fit.
                    zoomableCanvas.FitToSize(RenderSize.IsEmpty ? zoomableCanvas.GetVisual().DescendantBounds.Size : RenderSize);
                }
                UpdateLayout();
                // Centres the content. When the content is smaller than the viewport, these values
                // are negative.
                scrollViewer.ScrollToHorizontalOffset((zoomableCanvas.RenderSize.Width - scrollViewer.ViewportWidth) / 2.0);
                scrollViewer.ScrollToVerticalOffset((zoomableCanvas.RenderSize.Height - scrollViewer.ViewportHeight) / 2.0);
                UpdateScaleLabelMargin();
                {
                    bool applySize = fit;
                    if (applySize)
                    {
                        ApplyRenderSize();
                    }
                }
            }
        }

        public void ClearScaleLabel()
        {
            scaleLabel.Text = string.Empty;
        }

        internal void SetSynchroNetwork(SynchroNetwork network)
        {
            // Only stores the drawer; nothing is displayed. A null network clears the source.
            SetSynchroSource((network == null) ? null : new NetworkDrawer(network, false, null));
        }

        internal bool TrySetSynchroNetwork(SynchroNetwork network, bool flowColoring)
        {
            try
            {
                SetSynchroSource(new NetworkDrawer(network, flowColoring, null));
                // Unlike TryCreateMainVisual, failures here always show an error dialog.
                DisplayVisual(GetSynchroSource().GetRootVisual(), true);
                return true;
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(Window.GetWindow(this), "2D visual creation failed.", ex);
            }
            return false;
        }

        internal void ReplaceVisual(DrawingVisual visual, bool recenter)
        {
            // The offsets are saved first, because clearing the canvas below can change them.
            double horizontalOffset = scrollViewer.HorizontalOffset;
            double verticalOffset = scrollViewer.VerticalOffset;
            foreach (DrawingVisual drawingVisual in zoomableCanvas.GetVisuals())
            {
                // Effects on the old visuals are removed before they are dropped from the canvas.
                drawingVisual.Effect = null;
            }
            zoomableCanvas.GetVisuals().Clear();
            zoomableCanvas.SetRootVisual(null);
            zoomableCanvas.SetVisual(visual);
            zoomableCanvas.InvalidateMeasure();
            // The canvas is remeasured and laid out, so the scroll extent reflects the new visual
            // before any offsets are applied.
            UpdateLayout();
            {
                bool center = recenter;
                {
                    if (center)
                    {
                        ApplyRenderSize();
                        UpdateLayout();
                        // Math.Max keeps the offsets at zero or more when the content is smaller
                        // than the viewport.
                        scrollViewer.ScrollToHorizontalOffset(Math.Max(0.0, (zoomableCanvas.RenderSize.Width - scrollViewer.ViewportWidth) / 2.0));
                        scrollViewer.ScrollToVerticalOffset(Math.Max(0.0, (zoomableCanvas.RenderSize.Height - scrollViewer.ViewportHeight) / 2.0));
                    }
                    else
                    {
                        // Without recentring, the view returns to where it was before the swap.
                        scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
                        scrollViewer.ScrollToVerticalOffset(verticalOffset);
                    }
                    UpdateScaleLabelMargin();
                }
            }
        }

        internal bool TrySetNetworkSource(TrafficAssignment assignment, string title)
        {
            try
            {
                SetNetworkSource(new NetworkVisual(assignment, title));
                // The visual is displayed without fitting, so the canvas keeps its current scale.
                DisplayVisual(GetNetworkSource().GetVisual(), false);
                return true;
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(Window.GetWindow(this), "Visualization creation failed.", ex);
            }
            return false;
        }

        public void ApplyRenderSize()
        {
            try
            {
                bool hasContent = !zoomableCanvas.IsContentEmpty();
                if (hasContent)
                {
                    // Failures are logged as warnings rather than thrown, so a failed redraw does
                    // not stop layout or the caller.
                    zoomableCanvas.FitToSize(RenderSize);
                }
            }
            catch (Exception ex)
            {
                AppUtilities.Log.Warn(ex, "Visualization perspective redraw failed.");
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The update is delayed until layout has settled, so scroll-bar visibility and
            // viewport size are final when the margin is measured.
            Dispatcher.BeginInvoke(new Action(OnRenderSizeSettled), System.Windows.Threading.DispatcherPriority.ContextIdle, Array.Empty<object>());
        }

        private void UpdateScaleLabelMargin()
        {
            // ActualWidth minus ViewportWidth is the width taken by a visible vertical scroll bar.
            // The label is kept 6 units clear of it, so a 17-unit scroll bar gives a right margin
            // of 23.
            double scrollBarWidth = scrollViewer.ActualWidth - scrollViewer.ViewportWidth;
            double scrollBarHeight = scrollViewer.ActualHeight - scrollViewer.ViewportHeight;
            scaleLabel.Margin = new Thickness(0.0, 0.0, 6.0 + scrollBarWidth, 6.0 + scrollBarHeight);
        }

        private object GetTooltip(object item)
        {
            // Cases are checked in order: nothing under the pointer, a node label, plain text, and
            // finally any other network element. That last case needs both a network and a file to
            // build a report.
            bool empty = item == null || item == DependencyProperty.UnsetValue;
            object result;
            if (empty)
            {
                result = null;
            }
            else
            {
                NodeLabel label = item as NodeLabel;
                bool isLabel = label != null;
                if (isLabel)
                {
                    result = label.Text;
                }
                else
                {
                    string text = item as string;
                    bool isText = text != null;
                    if (isText)
                    {
                        result = text;
                    }
                    else
                    {
                        bool noData = GetCurrentNetwork() == null || currentFile == null;
                        if (noData)
                        {
                            result = null;
                        }
                        else
                        {
                            result = NetworkReport.BuildElementReport(GetCurrentNetwork(), item, currentFile);
                        }
                    }
                }
            }
            return result;
        }

        private void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // During a pan HandleMouseMove already raises the event, so raising it here as well
            // would notify twice per move.
            bool notPanning = !isPanning;
            if (notPanning)
            {
                RaiseNetworkChanged();
            }
        }

        private void HandleScrollViewerPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every left press in the ScrollViewer resets hit testing and clears the highlight
            // before the canvas handles the click.
            zoomableCanvas.ResetHitTester();
            SetDisplayedVisual(null);
        }

        public void SetDisplayedVisual(DrawingVisual visual)
        {
            zoomableCanvas.SetHighlightedVisual(visual);
        }

        private void OnRenderSizeSettled()
        {
            UpdateScaleLabelMargin();
        }
    }
}
