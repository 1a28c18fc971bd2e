/*
 * Shows a zoomable, pannable network drawing inside a scroll viewer, with content from a VISSIM
 * visual builder, a Synchro session or a network data model. The VISSIM and Synchro loaders
 * replace the content visual, fit it to the control and centre the scroll offsets. The data-model
 * loader only centres. Each loader returns false on any exception. Three mouse interactions share
 * the scroll offsets: drag panning with mouse capture, a modal rubber-band selection that zooms to
 * the dragged rectangle, and wheel zoom about the viewport centre. Every zoom clamps the scale to
 * 0.02..10, and listeners learn of view changes through the view-changed handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;

namespace Views
{
    public sealed partial class NetworkView : UserControl
    {
        /// <summary>
        /// Set by LoadVisualNetwork. GetHoverText needs this file together with the VISSIM network,
        /// and returns null for non-marker objects until both exist.
        /// </summary>
        private VHelperFile currentFile;

        /// <summary>
        /// Created on the first LoadVisualNetwork and reused afterwards, so later VISSIM loads
        /// rebuild the main visual on the same builder.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VISSIMVisualBuilder visualBuilder;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SynchroSession synchroSession;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NetworkDataModel networkModel;

        /// <summary>
        /// RefreshBackground compares this brush's color with the saved setting and replaces the
        /// brush only when they differ.
        /// </summary>
        private SolidColorBrush backgroundBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);

        /// <summary>
        /// Backing delegate for view-changed handlers. Handlers are added and removed through
        /// compare-exchange loops rather than an event declaration.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler viewChanged;

        /// <summary>
        /// A press sets isPanPending, and only a move of more than one unit turns it into isPanning
        /// with mouse capture. panStartPoint and panStartOffset record the press position and the
        /// scroll offsets at that moment.
        /// </summary>
        private bool isPanPending;

        private bool isPanning;

        private Point panStartPoint;

        private Point panStartOffset;

        /// <summary>
        /// Anchor of the rubber-band drag in SelectionLayer coordinates. It is null when no drag is
        /// under way, and the move and up handlers use that to ignore stray events.
        /// </summary>
        private Point? selectionStart;

        /// <summary>
        /// True between BeginSelection and CancelSelection. While it is set, left presses are left
        /// to the selection layer instead of starting a pan.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool selectionMode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler selectionChanged;

        /// <summary>
        /// The preview handlers see input before child elements do. Network.Theme is set to
        /// GetHoverText, the callback that turns an object from Network into text.
        /// </summary>
        public NetworkView()
        {
            InitializeComponent();
            Scroller.Background = backgroundBrush;
            PreviewMouseDown += HandlePreviewMouseDown;
            MouseUp += HandleMouseUp;
            MouseMove += HandleMouseMove;
            PreviewKeyDown += HandlePreviewKeyDown;
            Network.Theme = GetHoverText;
        }

        public VISSIMNetwork GetNetwork()
        {
            return GetVisualBuilder()?.Network;
        }

        public VISSIMVisualBuilder GetVisualBuilder()
        {
            return visualBuilder;
        }

        public void SetVisualBuilder(VISSIMVisualBuilder a)
        {
            visualBuilder = a;
        }

        /// <summary>
        /// Returns null when no Synchro session has been loaded.
        /// </summary>
        internal SynchroNetwork GetSynchroNetwork()
        {
            return GetSynchroSession()?.adhe();
        }

        internal SynchroSession GetSynchroSession()
        {
            return synchroSession;
        }

        internal void SetSynchroSession(SynchroSession a)
        {
            synchroSession = a;
        }

        internal NetworkDataModel GetNetworkModel()
        {
            return networkModel;
        }

        internal void SetNetworkModel(NetworkDataModel a)
        {
            networkModel = a;
        }

        /// <summary>
        /// Escape is consumed only while selection mode is active. Tab is consumed only when focus
        /// is inside Network, no modifier besides Shift is held, and Network.ResetSelection (given
        /// the Shift state) returns true. In every other case Tab keeps normal focus navigation.
        /// </summary>
        private void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsSelectionMode() && e.Key == Key.Escape)
            {
                CancelSelection();
                e.Handled = true;
            }
            else if (e.Key == Key.Tab && Network.IsKeyboardFocusWithin && (Keyboard.Modifiers & ~ModifierKeys.Shift) == 0 && Network.ResetSelection((Keyboard.Modifiers & ModifierKeys.Shift) != 0))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reads the delegate, combines it with the new handler and compare-exchanges the result
        /// back. If another thread changed the field in between, the returned value differs from
        /// the snapshot and the loop retries on the newer list, so no concurrent add or remove is
        /// lost.
        /// </summary>
        public void AddViewChangedHandler(EventHandler a)
        {
            EventHandler eventHandler = viewChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange(ref viewChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Same retry loop as AddViewChangedHandler but with Delegate.Remove. Removing a handler
        /// that was never added leaves the list unchanged.
        /// </summary>
        public void RemoveViewChangedHandler(EventHandler a)
        {
            EventHandler eventHandler = viewChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange(ref viewChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Passes null as the event args, whereas the selection event passes EventArgs.Empty.
        /// </summary>
        public void RaiseViewChanged()
        {
            viewChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Call after the background setting changes; nothing is reassigned when the color already
        /// matches.
        /// </summary>
        public void RefreshBackground()
        {
            if (backgroundBrush.Color != VHelper.Properties.Settings.Default.NetworkBackgroundColor)
            {
                backgroundBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);
                Scroller.Background = backgroundBrush;
            }
        }

        /// <summary>
        /// Left presses in selection mode are ignored so the rubber band owns them. A pan becomes
        /// pending only for presses inside the viewport, not on the scrollbars. For example, with a
        /// 500-wide viewport a press at X 510 starts nothing.
        /// </summary>
        private void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsSelectionMode() && e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            if ((e.LeftButton == MouseButtonState.Pressed || e.MiddleButton == MouseButtonState.Pressed) && e.GetPosition(Scroller) is Point point && point.X < Scroller.ViewportWidth && point.Y < Scroller.ViewportHeight)
            {
                isPanPending = true;
                panStartPoint = point;
                panStartOffset = new Point(Scroller.HorizontalOffset, Scroller.VerticalOffset);
            }
        }

        /// <summary>
        /// The one-unit threshold keeps a plain click from becoming a pan, and if CaptureMouse
        /// fails the drag is ignored. The new offset is the start offset minus the mouse
        /// displacement. Dragging 40 right from offset 200 scrolls to 160, so the content follows
        /// the pointer.
        /// </summary>
        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (isPanPending && (e.GetPosition(this) - panStartPoint).Length > 1.0)
            {
                isPanPending = false;
                isPanning = CaptureMouse();
            }

            if (!isPanning)
            {
                return;
            }

            e.Handled = true;
            Vector vector = e.GetPosition(this) - panStartPoint;
            Point point = panStartOffset - vector;
            Scroller.ScrollToHorizontalOffset(point.X);
            Scroller.ScrollToVerticalOffset(point.Y);
            RaiseViewChanged();
        }

        /// <summary>
        /// Drops a pending pan on release. Only an active pan is ended and marked handled, so plain
        /// clicks still reach the content.
        /// </summary>
        private void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released || e.MiddleButton == MouseButtonState.Released)
            {
                isPanPending = false;
                if (isPanning)
                {
                    e.Handled = true;
                    isPanning = false;
                    ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// Capture can be taken away without a mouse-up, so pan state is also reset here.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs a)
        {
            isPanning = false;
            base.OnLostMouseCapture(a);
        }

        public bool IsSelectionMode()
        {
            return selectionMode;
        }

        private void SetSelectionMode(bool a)
        {
            selectionMode = a;
        }

        public void AddSelectionChangedHandler(EventHandler a)
        {
            EventHandler eventHandler = selectionChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange(ref selectionChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void RemoveSelectionChangedHandler(EventHandler a)
        {
            EventHandler eventHandler = selectionChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange(ref selectionChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Does nothing if selection mode is already on or the network has no content. Making the
        /// overlay layer visible lets it take the presses that start the rubber band, and listeners
        /// are then told the mode changed.
        /// </summary>
        public void BeginSelection()
        {
            if (IsSelectionMode() || Network.HasEmptyContent())
            {
                return;
            }

            SetSelectionMode(true);
            SelectionLayer.Visibility = Visibility.Visible;
            SelectionLayer.Focus();
            selectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns at once when not in selection mode, so repeated calls notify only once. Any
        /// half-drawn rectangle and its capture are cleared before the layer is hidden.
        /// </summary>
        public void CancelSelection()
        {
            if (!IsSelectionMode())
            {
                return;
            }

            selectionStart = null;
            SelectionRectangle.Visibility = Visibility.Collapsed;
            if (SelectionLayer.IsMouseCaptured)
            {
                SelectionLayer.ReleaseMouseCapture();
            }

            SelectionLayer.Visibility = Visibility.Collapsed;
            SetSelectionMode(false);
            selectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The anchor is clamped to the viewport. If capture fails the drag is abandoned, because
        /// without capture a release outside the layer would never arrive.
        /// </summary>
        private void SelectionLayer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            selectionStart = ClampToViewport(e.GetPosition(SelectionLayer));
            if (!SelectionLayer.CaptureMouse())
            {
                selectionStart = null;
                return;
            }

            UpdateSelectionRectangle(selectionStart.Value);
            SelectionRectangle.Visibility = Visibility.Visible;
            e.Handled = true;
        }

        private void SelectionLayer_MouseMove(object sender, MouseEventArgs e)
        {
            if (!selectionStart.HasValue)
            {
                return;
            }

            UpdateSelectionRectangle(ClampToViewport(e.GetPosition(SelectionLayer)));
            e.Handled = true;
        }

        /// <summary>
        /// A rectangle narrower or shorter than 6 units counts as a click. The drag ends but
        /// selection mode stays on for another try. A larger one ends selection mode, returns focus
        /// to Network and zooms so the rectangle fills the viewport.
        /// </summary>
        private void SelectionLayer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!selectionStart.HasValue)
            {
                return;
            }

            Point startPoint = selectionStart.Value;
            Point point = ClampToViewport(e.GetPosition(SelectionLayer));
            selectionStart = null;
            SelectionRectangle.Visibility = Visibility.Collapsed;
            if (SelectionLayer.IsMouseCaptured)
            {
                SelectionLayer.ReleaseMouseCapture();
            }

            e.Handled = true;
            Rect rect = new Rect(startPoint, point);
            if (!(rect.Width < 6.0) && !(rect.Height < 6.0))
            {
                CancelSelection();
                Network.Focus();
                ZoomToViewportRect(rect);
            }
        }

        /// <summary>
        /// Right-click leaves selection mode without zooming, matching Escape.
        /// </summary>
        private void SelectionLayer_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CancelSelection();
            Network.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Losing capture in mid-drag cancels selection mode. The selectionStart check skips
        /// releases made by this class itself, because the mouse-up handler and CancelSelection
        /// clear selectionStart before releasing capture.
        /// </summary>
        private void SelectionLayer_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (selectionStart.HasValue)
            {
                CancelSelection();
            }
        }

        /// <summary>
        /// Keeps drag points inside the visible area. With an 800 by 600 viewport, a point at (-20,
        /// 650) becomes (0, 600).
        /// </summary>
        private Point ClampToViewport(Point a)
        {
            return new Point(Math.Max(0.0, Math.Min(a.X, Scroller.ViewportWidth)), Math.Max(0.0, Math.Min(a.Y, Scroller.ViewportHeight)));
        }

        /// <summary>
        /// Requires selectionStart to have a value. Min and Abs allow dragging in any direction: a
        /// drag from (100, 80) to (40, 120) gives a rectangle at (40, 80) sized 60 by 40.
        /// </summary>
        private void UpdateSelectionRectangle(Point a)
        {
            Point point = selectionStart.Value;
            Canvas.SetLeft(SelectionRectangle, Math.Min(point.X, a.X));
            Canvas.SetTop(SelectionRectangle, Math.Min(point.Y, a.Y));
            SelectionRectangle.Width = Math.Abs(a.X - point.X);
            SelectionRectangle.Height = Math.Abs(a.Y - point.Y);
        }

        /// <summary>
        /// Corners are mapped into Network coordinates before the scale changes. The factor is the
        /// smaller of the width and height ratios, so the whole rectangle fits. An 800 by 600
        /// viewport and a 200 by 100 rectangle give factor 4, so scale 0.5 becomes 2, clamped to
        /// 0.02..10. The old centre is scaled by new over old scale and offset by half the
        /// viewport. UpdateLayout runs first so the scroll extent already reflects the new scale.
        /// </summary>
        private void ZoomToViewportRect(Rect a)
        {
            Point upstreamPoint = RootGrid.TranslatePoint(a.TopLeft, Network);
            Point downstreamPoint = RootGrid.TranslatePoint(a.BottomRight, Network);
            double num = Math.Max(0.02, Network.GetScale());
            double num2 = Math.Min(Scroller.ViewportWidth / a.Width, Scroller.ViewportHeight / a.Height);
            double num3 = Math.Max(0.02, Math.Min(10.0, num * num2));
            double relative = num3 / Math.Max(0.02, num);
            Network.SetScale(num3);
            UpdateLayout();
            Scroller.ScrollToHorizontalOffset((upstreamPoint.X + downstreamPoint.X) / 2.0 * relative - Scroller.ViewportWidth / 2.0);
            Scroller.ScrollToVerticalOffset((upstreamPoint.Y + downstreamPoint.Y) / 2.0 * relative - Scroller.ViewportHeight / 2.0);
            UpdateMessageMargin();
            RaiseViewChanged();
        }

        /// <summary>
        /// a is in content coordinates, b is a margin in viewport units kept on every side, and d
        /// caps the scale. Returns false and changes nothing when the rect is empty, the network
        /// has no content, or any size is not positive.
        /// </summary>
        public bool TryZoomToRect(Rect a, double b, double d)
        {
            if (a.IsEmpty || Network == null || Network.HasEmptyContent() || Scroller == null)
            {
                return false;
            }

            UpdateLayout();
            Rect gridBounds = Network.ComputeContentBounds();
            Size size = Network.GetDesiredSize();
            // Before the first layout the viewport size can be 0, so the scroller's actual size is
            // used instead.
            double viewportWidth = Scroller.ViewportWidth > 0.0 ? Scroller.ViewportWidth : Scroller.ActualWidth;
            double viewportHeight = Scroller.ViewportHeight > 0.0 ? Scroller.ViewportHeight : Scroller.ActualHeight;
            if (gridBounds.IsEmpty || size.Width <= 0.0 || size.Height <= 0.0 || viewportWidth <= 0.0 || viewportHeight <= 0.0 || Network.ActualWidth <= 0.0 || Network.ActualHeight <= 0.0)
            {
                return false;
            }

            b = Math.Max(0.0, b);
            d = Math.Max(0.02, Math.Min(10.0, d));
            double num = Math.Max(1.0, viewportWidth - 2.0 * b);
            double num2 = Math.Max(1.0, viewportHeight - 2.0 * b);
            double num3 = Math.Max(0.02, Network.GetScale());
            // Network's size at scale 1 divided by its desired size gives screen units per content
            // unit. The available area divided by the rect in those units gives the scale that
            // fits, and the smaller axis wins.
            double num4 = Network.ActualWidth / num3;
            double num5 = Network.ActualHeight / num3;
            double num6 = num4 / size.Width;
            double num7 = num5 / size.Height;
            // Tiny or zero-size rects are widened to 0.1% of the content size so the division
            // stays finite.
            double num8 = Math.Max(a.Width, size.Width * 0.001);
            double num9 = Math.Max(a.Height, size.Height * 0.001);
            double num10 = num / (num8 * num6);
            double num11 = num2 / (num9 * num7);
            double num12 = Math.Max(0.02, Math.Min(d, Math.Min(num10, num11)));
            // The rect centre as a fraction of the content bounds, taken before rescaling. A
            // centre halfway across gives 0.5, which is then multiplied by Network's new actual
            // width.
            double num13 = (a.Left + a.Width / 2.0 - gridBounds.Left) / size.Width;
            double num14 = (a.Top + a.Height / 2.0 - gridBounds.Top) / size.Height;
            Network.SetScale(num12);
            UpdateLayout();
            double num15 = num13 * Network.ActualWidth - viewportWidth / 2.0;
            double num16 = num14 * Network.ActualHeight - viewportHeight / 2.0;
            // Offsets are clamped to the scrollable range, so zooming near an edge stops at the
            // edge.
            Scroller.ScrollToHorizontalOffset(Math.Max(0.0, Math.Min(Scroller.ScrollableWidth, num15)));
            Scroller.ScrollToVerticalOffset(Math.Max(0.0, Math.Min(Scroller.ScrollableHeight, num16)));
            UpdateMessageMargin();
            RaiseViewChanged();
            return true;
        }

        /// <summary>
        /// Zooms about the viewport centre: the content point under the centre is found in scale-1
        /// units, and after rescaling it is put back under the centre. One wheel notch of 120
        /// changes the scale by 10%, so 1.0 becomes 1.1 or 0.9. The event is marked handled so the
        /// scroller does not scroll as well.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs a)
        {
            double num = Network.GetScale();
            double num2 = Scroller.ViewportWidth / 2.0;
            double num3 = Scroller.ViewportHeight / 2.0;
            double num4 = (Scroller.HorizontalOffset + num2) / Network.GetScale();
            double num5 = (Scroller.VerticalOffset + num3) / Network.GetScale();
            num *= 1.0 + (double)a.Delta / 1200.0;
            if (num < 0.02)
            {
                num = 0.02;
            }
            else if (num > 10.0)
            {
                num = 10.0;
            }

            Network.SetScale(num);
            UpdateLayout();
            Scroller.ScrollToHorizontalOffset(num4 * num - num2);
            Scroller.ScrollToVerticalOffset(num5 * num - num3);
            UpdateMessageMargin();
            a.Handled = true;
        }

        /// <summary>
        /// A null d throws inside the try and ends as a false return. Content is fitted to
        /// RenderSize, or to the visual's own bounds when RenderSize is Size.Empty, then centred
        /// after layout. y only decides whether the exception is shown; false is returned either
        /// way.
        /// </summary>
        public bool LoadVisualNetwork(VISSIMNetwork a, ViewOptions b, VHelperFile d, IList<FreewaySegment> i, IReadOnlyList<ConnectorItem> j, IReadOnlyList<DetectorItem> n, VisualSettings x, bool y)
        {
            try
            {
                currentFile = d ?? throw new ArgumentNullException(ResourceStrings.GetString(752010001));
                if (GetVisualBuilder() == null)
                {
                    SetVisualBuilder(new VISSIMVisualBuilder());
                }

                GetVisualBuilder().CreateMainVisual(a, b, currentFile, i, j, n, x);
                Network.ReplaceContentVisual(GetVisualBuilder().MainVisual);
                if (VHelper.Properties.Settings.Default.Logging)
                {
                    AppLogging.laj.Info(Name + ResourceStrings.GetString(752009988) + RenderSize);
                }

                Network.FitToSize(RenderSize.IsEmpty ? Network.GetCurrentContentVisual().DescendantBounds.Size : RenderSize);
                UpdateLayout();
                Scroller.ScrollToHorizontalOffset((Network.RenderSize.Width - Scroller.ViewportWidth) / 2.0);
                Scroller.ScrollToVerticalOffset((Network.RenderSize.Height - Scroller.ViewportHeight) / 2.0);
                UpdateMessageMargin();
                FitCanvasToView();
                return true;
            }
            catch (Exception exception)
            {
                if (y)
                {
                    ErrorReporter.ebm(Window.GetWindow(this), ResourceStrings.GetString(752010098), exception);
                }

                return false;
            }
        }

        public void ClearMessage()
        {
            MessageText.Text = string.Empty;
        }

        /// <summary>
        /// Always replaces any previous Synchro session, then fits and centres as LoadVisualNetwork
        /// does. Errors are always reported.
        /// </summary>
        internal bool LoadSynchroNetwork(SynchroNetwork a, bool b)
        {
            try
            {
                SetSynchroSession(new SynchroSession(a, b));
                Network.ReplaceContentVisual(GetSynchroSession().ezm());
                if (VHelper.Properties.Settings.Default.Logging)
                {
                    AppLogging.laj.Info(Name + ResourceStrings.GetString(752009988) + RenderSize);
                }

                Network.FitToSize(RenderSize.IsEmpty ? Network.GetCurrentContentVisual().DescendantBounds.Size : RenderSize);
                UpdateLayout();
                Scroller.ScrollToHorizontalOffset((Network.RenderSize.Width - Scroller.ViewportWidth) / 2.0);
                Scroller.ScrollToVerticalOffset((Network.RenderSize.Height - Scroller.ViewportHeight) / 2.0);
                UpdateMessageMargin();
                FitCanvasToView();
                return true;
            }
            catch (Exception exception)
            {
                ErrorReporter.ebm(Window.GetWindow(this), ResourceStrings.GetString(752010055), exception);
                return false;
            }
        }

        /// <summary>
        /// Removes overlay effects and entries and clears the content-visual reference before
        /// showing a. When b is true the view is refitted and centred, with offsets floored at 0
        /// for content smaller than the viewport. Otherwise the offsets saved beforehand are
        /// restored, so the view keeps its place.
        /// </summary>
        internal void DisplayVisual(DrawingVisual a, bool b)
        {
            double horizontalOffset = Scroller.HorizontalOffset;
            double verticalOffset = Scroller.VerticalOffset;
            foreach (DrawingVisual item in Network.GetOverlayVisuals())
            {
                item.Effect = null;
            }

            Network.GetOverlayVisuals().Clear();
            Network.SetContentVisual(null);
            Network.ReplaceContentVisual(a);
            Network.InvalidateMeasure();
            UpdateLayout();
            if (b)
            {
                FitCanvasToView();
                UpdateLayout();
                Scroller.ScrollToHorizontalOffset(Math.Max(0.0, (Network.RenderSize.Width - Scroller.ViewportWidth) / 2.0));
                Scroller.ScrollToVerticalOffset(Math.Max(0.0, (Network.RenderSize.Height - Scroller.ViewportHeight) / 2.0));
            }
            else
            {
                Scroller.ScrollToHorizontalOffset(horizontalOffset);
                Scroller.ScrollToVerticalOffset(verticalOffset);
            }

            UpdateMessageMargin();
        }

        /// <summary>
        /// Unlike the other loaders, this one does not fit the content to the control and only
        /// centres the scroll offsets.
        /// </summary>
        internal bool LoadNetworkModel(NetworkFileSource a, string b)
        {
            try
            {
                SetNetworkModel(new NetworkDataModel(a, b));
                Network.ReplaceContentVisual(networkModel.fcj());
                if (VHelper.Properties.Settings.Default.Logging)
                {
                    AppLogging.laj.Info(Name + ResourceStrings.GetString(752009988) + base.RenderSize.ToString());
                }

                UpdateLayout();
                Scroller.ScrollToHorizontalOffset((Network.RenderSize.Width - Scroller.ViewportWidth) / 2.0);
                Scroller.ScrollToVerticalOffset((Network.RenderSize.Height - Scroller.ViewportHeight) / 2.0);
                UpdateMessageMargin();
                return true;
            }
            catch (Exception exception)
            {
                ErrorReporter.ebm(Window.GetWindow(this), ResourceStrings.GetString(752009385), exception);
                return false;
            }
        }

        /// <summary>
        /// Does nothing when there is no content. Any exception while fitting is swallowed, so it
        /// never fails a caller.
        /// </summary>
        public void FitCanvasToView()
        {
            try
            {
                if (!Network.HasEmptyContent())
                {
                    Network.FitToSize(RenderSize);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The margin is recomputed at ContextIdle priority, after layout has settled, so the
        /// viewport size reflects the new render size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo a)
        {
            base.OnRenderSizeChanged(a);
            Dispatcher.BeginInvoke((Action)delegate
            {
                UpdateMessageMargin();
            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Actual size minus viewport size is the scrollbar thickness. Adding it keeps the message
        /// 6 units clear of visible scrollbars, so a 17-wide bar gives a right margin of 23.
        /// </summary>
        private void UpdateMessageMargin()
        {
            double num = Scroller.ActualWidth - Scroller.ViewportWidth;
            double num2 = Scroller.ActualHeight - Scroller.ViewportHeight;
            MessageText.Margin = new Thickness(0.0, 0.0, 6.0 + num, 6.0 + num2);
        }

        /// <summary>
        /// Null or unset gives null, a MarkerTag gives its text and a string is returned as is. Any
        /// other object is described by BehaviorHelper.hau, and only when a VISSIM network and a
        /// file are loaded.
        /// </summary>
        private object GetHoverText(object a)
        {
            if (a == null || a == DependencyProperty.UnsetValue)
            {
                return null;
            }

            if (a is MarkerTag marker)
            {
                return marker.Text;
            }

            if (a is string result)
            {
                return result;
            }

            if (GetNetwork() == null || currentFile == null)
            {
                return null;
            }

            return BehaviorHelper.hau(GetNetwork(), a, currentFile);
        }

        /// <summary>
        /// Skipped during panning because HandleMouseMove already raises the event for each pan
        /// step, which avoids duplicate notifications.
        /// </summary>
        private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!isPanning)
            {
                RaiseViewChanged();
            }
        }

        private void Scroller_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Network.ResetHitTester();
            ClearVisual(null);
        }

        /// <summary>
        /// a is optional and only has its effect removed. If a content visual is set, its effect
        /// and reference are cleared and AppState.fai is called with zero as a long and as an int.
        /// Overlay effects are then removed and the overlay list emptied.
        /// </summary>
        public void ClearVisual(DrawingVisual a)
        {
            if (a != null)
            {
                a.Effect = null;
            }

            if (Network.GetContentVisual() != null)
            {
                Network.GetContentVisual().Effect = null;
                Network.SetContentVisual(null);
                AppState.fai(0L);
                AppState.fai(0);
            }

            foreach (DrawingVisual item in Network.GetOverlayVisuals())
            {
                item.Effect = null;
            }

            Network.GetOverlayVisuals().Clear();
        }
    }
}
