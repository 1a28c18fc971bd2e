/*
 * Lets the user create, select, drag and delete two kinds of map overlay items in WPF: travel time
 * measurements and bus lines. Each is a route between a start and an end link position. Each kind
 * has its own mode, with enter and leave methods that first shut down the other editing modes.
 * Mouse-down, move, up and key handlers then drive a small state machine: place a first anchor,
 * preview the second, press near an existing endpoint to select or drag it, or double-click it to
 * request a route. Changes go through GetRouteNetwork(); results are reported with PublishMessage,
 * and RefreshOverlay redraws the selection, anchors and route preview.
 */
namespace Views
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using VHelper;

    public sealed partial class NetworkMapView
    {
        #region 属性 - Properties

        /// <summary>
        /// 设置选中的行程时间测量ID
        /// </summary>
        internal void SetSelectedTravelTime(long a)
        {
            // An unchanged id returns early, so the overlay is not redrawn and listeners are not
            // notified again.
            if (a == currentSelectionId) return;

            currentSelectionId = a;
            // The id is stored before redrawing and raising the event, so both the overlay and the
            // handlers read the new selection.
            RefreshOverlay();
            linkSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 获取当前选中的测速路径对象
        /// </summary>
        private PresetItem GetSelectedTravelTimeMeasurement()
        {
            // Returns null when the id is 0, when no network is loaded, or when the id is no
            // longer in TravelTimeMeasurements, for example after a deletion.
            return currentSelectionId != 0 && CurrentNetwork() != null && CurrentNetwork().TravelTimeMeasurements.TryGetValue(currentSelectionId, out PresetItem a) ? a : null;
        }

        /// <summary>
        /// 从屏幕坐标找到最近的测量端点（用于悬浮高亮 + 拖拽命中检测）
        /// b=true 表示命中起点侧，false 表示终点侧
        /// 返回最近的测量ID（0 表示无命中）
        /// </summary>
        private long FindNearestTravelTimeLink(Point a, out bool b)
        {
            b = false;
            long c = 0;
            // d is the hit radius and also the best distance found so far, starting at 8 in the
            // space that a and the transformed points share.
            double d = 8;

            foreach (PresetItem ark in CurrentNetwork()?.TravelTimeMeasurements.Values ?? Enumerable.Empty<PresetItem>())
            {
                // Both ends of every measurement are tested, and the out flag records which end
                // won.
                foreach (bool isStart in new bool[] { true, false })
                {
                    VISSIMLinkConnector ice = CurrentNetwork().GetRoad(isStart ? ark.StartLinkID : ark.EndLinkID);
                    // A link needs at least two distance points, because a direction is needed to
                    // build the crosswise segment below.
                    if (ice?.GetDistancePoints() == null || ice.GetDistancePoints().Count < 2) continue;

                    Vector to;
                    Point ff = LanePosition.GetPoint(ice, isStart ? ark.StartLinkPos : ark.EndLinkPos, out to);
                    // vo is the direction rotated by 90 degrees and scaled by half the total lane
                    // width, so ff - vo to ff + vo is a tick across the whole road at the
                    // endpoint.
                    Vector vo = new Vector(-to.Y, to.X) * (ice.GetTotalLaneWidth() / 2f);
                    // If either tick end cannot be transformed, this endpoint cannot be hit and is
                    // skipped.
                    if (!OverlayLayer.TryTransformToAncestor(ff - vo, out Point f) || !OverlayLayer.TryTransformToAncestor(ff + vo, out Point t)) continue;

                    double g = GeometryHelper.GetDistanceToSegment(a, f, t, out _);
                    // Because the test is <=, a later endpoint wins a tie, and d shrinks as it
                    // goes: with distances 6 then 3, the 3 is kept, and a later 3 would replace
                    // it.
                    if (g <= d)
                    {
                        d = g;
                        c = ark.ID;
                        b = isStart;
                    }
                }
            }

            // 0 means no endpoint lay within 8 of the pointer.
            return c;
        }

        #endregion

        #region 事件 - Events

        internal void UnsubscribeLinkSelection(EventHandler a)
        {
            // The loop reads the delegate, builds a new list without a, and stores it only if the
            // field still holds what was read; otherwise it retries with the newer value, so
            // concurrent changes are not lost.
            EventHandler b, c = linkSelectionChanged;
            do
            {
                b = c;
                EventHandler ev = (EventHandler)Delegate.Remove(b, a);
                c = Interlocked.CompareExchange(ref linkSelectionChanged, ev, b);
            } while (c != b);
        }

        internal void SubscribeLinkModeChanged(EventHandler a)
        {
            EventHandler b, c = linkModeChanged;
            do
            {
                b = c;
                // The same compare-and-swap retry loop, combining instead of removing.
                EventHandler ev = (EventHandler)Delegate.Combine(b, a);
                c = Interlocked.CompareExchange(ref linkModeChanged, ev, b);
            } while (c != b);
        }

        internal void UnsubscribeLinkModeChanged(EventHandler a)
        {
            EventHandler b, c = linkModeChanged;
            do
            {
                b = c;
                EventHandler ev = (EventHandler)Delegate.Remove(b, a);
                c = Interlocked.CompareExchange(ref linkModeChanged, ev, b);
            } while (c != b);
        }

        #endregion

        #region 委托 - Delegates

        /// <summary>
        /// When this resolver is null, SetRouteEndpoints applies a new measurement at once; when it
        /// is set, the request is queued on the dispatcher instead, and RequestTravelTimeRoute does
        /// nothing without it.
        /// </summary>
        internal Func<NetworkEditor.TravelTimeData, PresetItem, NetworkEditor.TravelTimeData> GetRouteResolver()
        {
            return routeResolver;
        }

        internal void ApplyResultAction(Func<NetworkEditor.TravelTimeData, PresetItem, NetworkEditor.TravelTimeData> a)
        {
            routeResolver = a;
        }

        #endregion

        #region 初始化 - Initialization

        /// <summary>
        /// 进入行程时间编辑模式
        /// </summary>
        internal void ActivateLinkMode()
        {
            // HasPendingChanges() serves as the flag for this mode being active, so a second call
            // returns early.
            if (HasPendingChanges() || GetRouteNetwork() == null) return;

            // Every other editing tool, bus mode included, is stopped before this mode is switched
            // on, so only one editor handles map input.
            EndEditMode();
            StopEditing();
            StopViewMode();
            CancelEditKind();
            ExitEditMode();
            StopPriorityEditing();
            StopEditing2();
            DeactivateBusMode();
            HideSelectionOverlay();
            DistanceMeasurementToolDeactivate();
            GetListGuard().CancelDrawing();
            // The mode flag is set before the overlay refresh so that the redraw and the tool
            // check states see the new mode.
            SetPendingChanges(true);
            OverlayLayer.SetMouseSuppressed(true);
            ClearHighlights(null);
            RefreshOverlay();
            RefreshToolChecks();
            // Listeners are notified only after the state and the visuals have been updated.
            linkModeChanged?.Invoke(this, EventArgs.Empty);
            Focus();
        }

        /// <summary>
        /// 退出行程时间编辑模式
        /// </summary>
        internal void DeactivateLinkMode()
        {
            // Leaving is a no-op when the mode is not active, so callers such as ActivateBusMode
            // can call it without checking.
            if (!HasPendingChanges()) return;

            // A half-placed route and any endpoint drag are torn down before the flag is cleared.
            ClearRouteAnchors();
            EndLinkDrag();
            SetPendingChanges(false);
            OverlayLayer.SetMouseSuppressed(false);
            // A null cursor gives up the cursor that this mode set on the map.
            MapView.Cursor = null;
            linkStatusText = null;
            RefreshOverlay();
            RefreshToolChecks();
        }
        #endregion

        #region 绘制控制 - Drawing Control

        /// <summary>
        /// 点击路段设置起点，再次点击设置终点
        /// </summary>
        private void OnLinkMouseDown(MouseButtonEventArgs a)
        {
            // The click is mapped to a position on a link; an empty result means no link was under
            // the pointer.
            LanePosition b = FindLinkConnector(a.GetPosition(OverlayLayer), false);

            if (b.IsEmpty())
            {
                // The message differs depending on whether a first anchor is already placed.
                PublishMessage(HasLoadedMap() ? ResourceStrings.Get(752040133) : ResourceStrings.Get(752040064));
            }
            else if (!HasLoadedMap())
            {
                // First click: any selection is cleared, and the point becomes both the start
                // anchor and the moving end, so the preview starts at zero length.
                SetSelectedTravelTime(0L);
                dataStore = b;
                linkAnchorEnd = b;
                linkStatusText = ResourceStrings.Get(752039936) + DescribeConnectorId(b.GetConnector(), 0L) + ResourceStrings.Get(752040056);
                RefreshOverlay();
                Focus();
            }
            else
            {
                // Second click: the start is copied before ClearRouteAnchors resets dataStore to
                // default.
                LanePosition d = dataStore;
                ClearRouteAnchors();
                SetRouteEndpoints(d, b);
            }
        }

        /// <summary>
        /// 以起终点创建行程时间测量
        /// </summary>
        internal void SetRouteEndpoints(LanePosition a, LanePosition b)
        {
            // The context carries the owner, the formatter and the request, so d.Apply can run
            // later on the dispatcher.
            LinkRouteContext d = new LinkRouteContext();
            d.Owner = this;
            d.Formatter = GetRouteNetwork();

            if (d.Formatter == null || a.IsEmpty() || b.IsEmpty()) return;

            // Only networks in the new XML format are supported; others get a message and no
            // measurement.
            if (!CurrentNetwork().IsNewXMLFormat)
            {
                PublishMessage(ResourceStrings.Get(752140238));
                return;
            }

            // Entering the mode here lets external callers use this method; it returns early if
            // the mode is already active.
            ActivateLinkMode();
            d.Request = d.Formatter.CreateTravelTimeData(a.GetConnector().ID, a.Distance, b.GetConnector().ID, b.Distance);
            // A non-null string is a validation error, and nothing is created; 0L is passed as the
            // measurement id.
            string error = d.Formatter.ValidateTravelTime(d.Request, 0L);

            if (error != null)
            {
                PublishMessage(error);
            }
            else if (GetRouteResolver() == null)
            {
                // Without a resolver the request is applied at once and the result shown.
                ShowRouteResult(d.Formatter.Apply(d.Request));
            }
            else
            {
                // With a resolver, pendingRoute is kept so the overlay can preview the route while
                // d.Apply waits its turn on the dispatcher queue.
                pendingRoute = d.Request;
                RefreshOverlay();
                Dispatcher.BeginInvoke(new Action(d.Apply));
            }
        }

        /// <summary>
        /// 显示执行结果，成功时选中新测量
        /// </summary>
        private void ShowRouteResult(ActionResult a)
        {
            // Only a successful result that carries a PresetItem selects the new measurement;
            // every other result only shows its message.
            if (a.Succeeded() && a.GetResult() is PresetItem b)
            {
                SetSelectedTravelTime(b.ID);
                PublishMessage(a.GetMessage() + ResourceStrings.Get(752337108));
            }
            else
            {
                PublishMessage(a.GetMessage());
            }
        }

        /// <summary>
        /// 取消绘制
        /// </summary>
        private void ClearRouteAnchors()
        {
            // Nothing happens when no anchor is placed, so callers can call this on every exit
            // path.
            if (!HasLoadedMap()) return;

            dataStore = default;
            linkAnchorEnd = default;
            linkStatusText = null;

            RefreshOverlay();
        }

        /// <summary>
        /// 双击时请求路径
        /// </summary>
        internal void RequestTravelTimeRoute(long a)
        {
            // The request object holds everything the deferred UpdateSelectionFromRoute call
            // needs; TryGetValue below fills its Measurement field directly.
            LinkTravelRequest b = new LinkTravelRequest();
            b.Owner = this;
            b.Id = a;
            b.Provider = GetRouteNetwork();

            // Nothing happens without a provider, a resolver, a network, or a measurement with
            // this id.
            if (b.Provider == null || GetRouteResolver() == null || CurrentNetwork() == null || !CurrentNetwork().TravelTimeMeasurements.TryGetValue(b.Id, out b.Measurement)) return;

            b.Route = b.Provider.ToTravelTimeData(b.Measurement);
            // The route is converted now, but it is handed on later through the dispatcher.
            Dispatcher.BeginInvoke(new Action(b.UpdateSelectionFromRoute));
        }

        #endregion

        #region 鼠标键盘 - Mouse Keyboard

        /// <summary>
        /// 左键按下开始创建/编辑
        /// </summary>
        private bool BeginLinkPress(MouseButtonEventArgs a)
        {
            // False means link mode is inactive and the event is not this mode's; true means it
            // was consumed here, even when nothing was hit.
            if (!HasPendingChanges() || GetRouteNetwork() == null) return false;
            Focus();

            // While an anchor is placed, the press is not hit-tested for endpoints.
            if (HasLoadedMap()) return true;
            // The press point in MapView coordinates is kept for the 5-unit drag threshold in
            // UpdateLinkMouseMove.
            linkMouseDownPosition = a.GetPosition(MapView);
            linkDragExceeded = false;

            long l = FindNearestTravelTimeLink(a.GetPosition(OverlayLayer), out bool c);
            // A miss keeps the recorded press position, so that EndLinkPress can treat a plain
            // click as a deselect.
            if (l == 0) return true;
            SetSelectedTravelTime(l);
            a.Handled = true;

            // A double-click clears the press position, so the release does not deselect, and it
            // requests the route instead of starting a drag.
            if (a.ClickCount >= 2)
            {
                linkMouseDownPosition = null;
                RequestTravelTimeRoute(l);
                return true;
            }

            // The drag starts with an empty target; it is filled only once the pointer passes the
            // threshold, and capturing the mouse keeps move and up events coming off the map.
            isDraggingLinkAnchor = true;
            dragAtStartAnchor = c;
            dragLinkAnchor = default;
            MapView.CaptureMouse();
            UpdateHitTestMode();
            return true;
        }

        /// <summary>
        /// 鼠标移动更新端点或预览
        /// </summary>
        private bool UpdateLinkMouseMove(MouseEventArgs a)
        {
            if (!HasPendingChanges() || GetRouteNetwork() == null) return false;
            Point d = a.GetPosition(OverlayLayer);
            // lastPointer is updated on every move, in overlay coordinates.
            lastPointer = d;

            // While placing, the end anchor follows the pointer only over links; off a link, the
            // last valid end is kept.
            if (HasLoadedMap())
            {
                LanePosition e = FindLinkConnector(d, false);
                if (!e.IsEmpty())
                {
                    linkAnchorEnd = e;
                    RefreshOverlay();
                }
                return true;
            }
            else if (linkMouseDownPosition.HasValue && (a.GetPosition(MapView) - linkMouseDownPosition.Value).Length >= 5)
            {
                linkDragExceeded = true;
            }

            if (isDraggingLinkAnchor)
            {
                // Below the threshold the drag target stays empty, so small jitter during a click
                // cannot move an endpoint.
                if (linkDragExceeded)
                {
                    dragLinkAnchor = FindLinkConnector(d, false);
                    // SizeAll shows over a valid link and the default cursor elsewhere, and the
                    // status text names the end being moved and the target link.
                    MapView.Cursor = dragLinkAnchor.IsEmpty() ? GetDefaultCursor() : Cursors.SizeAll;
                    linkStatusText = dragLinkAnchor.IsEmpty() ? ResourceStrings.Get(752040347) : ResourceStrings.Get(752040352) + (dragAtStartAnchor ? ResourceStrings.Get(752271766) : ResourceStrings.Get(752291932)) + ResourceStrings.Get(752257559) + DescribeConnectorId(dragLinkAnchor.GetConnector(), 0L) + ResourceStrings.Get(752237291);
                    RefreshOverlay();
                }

                return true;
            }
            else if (a.LeftButton == MouseButtonState.Pressed || a.RightButton == MouseButtonState.Pressed)
            {
                return true;
            }

            long l = FindNearestTravelTimeLink(d, out bool c);
            // Hand over an endpoint, Cross over any link, Arrow elsewhere.
            MapView.Cursor = l != 0 ? Cursors.Hand : FindLinkConnector(d, false).IsEmpty() ? Cursors.Arrow : Cursors.Cross;
            linkStatusText = l != 0 ? string.Format(CultureInfo.CurrentCulture, ResourceStrings.Get(752040417), c ? ResourceStrings.Get(752271766) : ResourceStrings.Get(752291932), l) : null;
            RefreshInfoPanel();
            return true;
        }

        /// <summary>
        /// 鼠标左键释放
        /// </summary>
        private bool EndLinkPress(MouseButtonEventArgs a)
        {
            ActionResult c;

            if (!HasPendingChanges() || GetRouteNetwork() == null) return false;

            if (HasLoadedMap()) return true;
            // hasDragged is true only when a press was recorded and the pointer stayed within the
            // threshold.
            var hasDragged = linkMouseDownPosition.HasValue && !linkDragExceeded;
            linkMouseDownPosition = null;

            if (isDraggingLinkAnchor)
            {
                // The target and side are copied because EndLinkDrag resets the drag state.
                LanePosition bjg = dragLinkAnchor;
                bool isStart = dragAtStartAnchor;
                EndLinkDrag();
                a.Handled = true;

                // The endpoint moves only when the threshold was crossed and the release landed on
                // a link; a short click leaves bjg empty and changes nothing.
                if (!hasDragged && !bjg.IsEmpty())
                {
                    // currentSelectionId is the measurement that BeginLinkPress selected when the
                    // drag began.
                    c = GetRouteNetwork().MoveTravelTimeEndpoint(currentSelectionId, isStart, bjg.GetConnector().ID, bjg.Distance);
                    PublishMessage(c.Succeeded() ? c.GetMessage() + ResourceStrings.Get(752337108) : c.GetMessage());
                }

                return true;
            }

            // A press-and-release within the threshold that started no drag clears the selection,
            // for example a click on empty map.
            if (hasDragged) SetSelectedTravelTime(0L);

            return true;
        }

        /// <summary>
        /// 结束拖拽状态
        /// </summary>
        private void EndLinkDrag()
        {
            // Safe to call at any time; it does nothing unless a drag is running.
            if (!isDraggingLinkAnchor) return;

            isDraggingLinkAnchor = false;
            dragLinkAnchor = default;

            // Capture is released only if it is held, since another path may already have lost it.
            if (MapView.IsMouseCaptured) MapView.ReleaseMouseCapture();
            MapView.Cursor = Cursors.Arrow;
            linkStatusText = null;
            RefreshOverlay();
            // The hit-test mode is updated after isDraggingLinkAnchor is cleared, so it sees the
            // drag as ended.
            UpdateHitTestMode();
        }

        /// <summary>
        /// 键盘快捷键
        /// </summary>
        private bool HandleLinkKeyDown(KeyEventArgs a)
        {
            // Keys are ignored while InputBox has focus or while any modifier key is held.
            if (!HasPendingChanges() || GetRouteNetwork() == null || InputBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None) return false;

            switch (a.Key)
            {
                case Key.Escape:
                    // Escape undoes one level per press: the placed anchor, then the drag, then
                    // the selection, then the mode itself.
                    if (HasLoadedMap()) ClearRouteAnchors();
                    else if (isDraggingLinkAnchor) EndLinkDrag();
                    else if (currentSelectionId != 0) SetSelectedTravelTime(0);
                    else DeactivateLinkMode(); // 退出绘制模式

                    break;

                case Key.Delete:
                    // With nothing selected, Delete returns false so the key can be handled
                    // elsewhere.
                    if (currentSelectionId == 0) return false;

                    DeleteLinkRoute();
                    break;

                default:
                    return false;
            }

            // Only keys that were acted on are marked as handled.
            a.Handled = true;
            return true;
        }

        /// <summary>
        /// 删除选中的测量
        /// </summary>
        internal void DeleteLinkRoute()
        {
            EditedItemsProvider xds = GetRouteNetwork();
            if (currentSelectionId == 0 || xds == null) return;

            // The API deletes a batch, so the single id is wrapped in an array.
            ActionResult a = xds.DeleteTravelTimeMeasurements(new long[] { currentSelectionId });
            // The selection is cleared only on success; the message is shown either way, with a
            // suffix on success.
            if (a.Succeeded()) SetSelectedTravelTime(0);
            PublishMessage(a.Succeeded() ? a.GetMessage() + ResourceStrings.Get(752337108) : a.GetMessage());
        }

        #endregion

        #region 图层 - Layers

        /// <summary>
        /// 刷新路径计算结果
        /// </summary>
        private void RefreshRouteResult()
        {
            // The route source is chosen by priority: placed anchors, then a pending deferred
            // request, then the selected measurement.
            NetworkEditor.TravelTimeData a;
            EditedItemsProvider xds = GetRouteNetwork();

            a = default;

            if (HasLoadedMap())
            {
                a = new NetworkEditor.TravelTimeData()
                {
                    startLinkId = dataStore.GetConnector().ID,
                    startPosition = dataStore.Distance,
                    endLinkId = linkAnchorEnd.GetConnector().ID,
                    endPosition = linkAnchorEnd.Distance
                };
            }
            else if (pendingRoute != null)
            {
                a = pendingRoute;
            }
            else if (GetSelectedTravelTimeMeasurement() is PresetItem ark3 && xds != null)
            {
                a = xds.ToTravelTimeData(ark3);

                // During a drag past the threshold, the dragged end is replaced by the live
                // target, so the preview follows the pointer.
                if (isDraggingLinkAnchor && !dragLinkAnchor.IsEmpty())
                {
                    if (dragAtStartAnchor)
                    {
                        a.startLinkId = dragLinkAnchor.GetConnector().ID;
                        a.startPosition = dragLinkAnchor.Distance;
                    }
                    else
                    {
                        a.endLinkId = dragLinkAnchor.GetConnector().ID;
                        a.endPosition = dragLinkAnchor.Distance;
                    }
                }
            }

            // The route state is reset first, so that any early return leaves no stale route on
            // screen.
            routeState.StartPosition = default;
            routeState.EndPosition = default;
            routeState.PathLinks = null;

            if (a == null || xds == null) return;

            VISSIMLinkConnector startPos = CurrentNetwork().GetRoad(a.startLinkId), endPos = CurrentNetwork().GetRoad(a.endLinkId);

            // If either link id does not resolve to a road, the route is left empty.
            if (startPos == null || endPos == null) return;

            routeState.StartPosition = new LanePosition(startPos, a.startPosition, 0d);
            routeState.EndPosition = new LanePosition(endPos, a.endPosition, 0d);

            // FindRoute returns the link ids along the path, or null when there is none; its
            // length comes back in metres and the message is discarded.
            List<long> d = xds.FindRoute(a, out double length, out string _);
            routeState.PathLinks = d;
            routeState.HasPath = d != null;

            bool m = HasLoadedMap();
            // The status text is set only while anchors are placed, to show the preview length or
            // a no-route message.
            if (m)
            {
                linkStatusText = d == null ? ResourceStrings.Get(752041637) : string.Format(CultureInfo.CurrentCulture, ResourceStrings.Get(752040309), FormatDistance2(length));
            }
        }

        /// <summary>
        /// 将 VISSIM 长度值转换为带单位的显示字符串
        /// </summary>
        string FormatDistance2(double metre)
        {
            // um is 1 only when the network's ShortDistanceUnit is 1, and 0 otherwise, including
            // when no network is loaded.
            int um = CurrentNetwork()?.ShortDistanceUnit == 1 ? 1 : 0;
            // The converter turns the metres into the unit chosen by um before formatting.
            double v = UnitConverter.FromMetersIfImperial(metre, um);
            return v.ToString(ResourceStrings.Get(752257827), CultureInfo.CurrentCulture) + ResourceStrings.Get(752231562) + UnitConverter.ShortDistanceLabel(um);
        }

        #endregion

        #region 状态栏 - Status Bar

        /// <summary>
        /// 刷新状态栏显示
        /// </summary>
        private bool UpdateInfoPanel2()
        {
            // False lets another mode fill the status bar when link mode is not active.
            if (!HasPendingChanges()) return false;

            infoBorder.Visibility = Visibility.Visible;
            var a = GetSelectedTravelTimeMeasurement();
            // The title reflects the state: placing, nothing selected, or the selected
            // measurement's id.
            StatusTitle.Text = HasLoadedMap() ? ResourceStrings.Get(752041512) : a == null ? ResourceStrings.Get(752041525) : ResourceStrings.Get(752041686) + a.ID.ToString(CultureInfo.CurrentCulture);
            // Live status text from hover, drag or placing takes precedence over the default
            // hints.
            DetailText.Text = linkStatusText ?? (a == null ? ResourceStrings.Get(752041875) : ResourceStrings.Get(752041482));
            return true;
        }

        #endregion
    }

    public sealed partial class NetworkMapView
    {
        #region 属性 - Properties

        /// <summary>
        /// 获取编辑器是否处于活动状态
        /// </summary>
        internal bool IsBusModeEnabled() => isBusModeEnabled;

        /// <summary>
        /// 设置编辑器活动状态
        /// </summary>
        private void SetBusModeEnabled(bool a) => isBusModeEnabled = a;

        /// <summary>
        /// 获取选中的公交线路ID
        /// </summary>
        internal long GetSelectedBusLineId()
        {
            // endDistance holds the selected bus line id; 0 means none.
            return endDistance;
        }

        /// <summary>
        /// 是否正在绘制
        /// </summary>
        internal bool IsBusAnchorSet()
        {
            // A non-empty start anchor means the user has clicked a first point and is placing a
            // line.
            return !busAnchorStart.IsEmpty();
        }

        /// <summary>
        /// 获取当前选中的公交线路对象
        /// </summary>
        private ApplyItem GetSelectedBusLine()
        {
            // Returns null when nothing is selected, when no network is loaded, or when the id is
            // missing from BusLineDictionary.
            return endDistance != 0 && CurrentNetwork() != null && CurrentNetwork().BusLineDictionary.TryGetValue(endDistance, out ApplyItem a) ? a : null;
        }

        /// <summary>
        /// 从屏幕坐标找到最近的公交线路端点（用于悬浮高亮 + 拖拽命中检测）
        /// b=true 表示命中起点侧，false 表示终点侧
        /// 返回最近的线路ID（0 表示无命中）
        /// </summary>
        private long FindNearestBusLine(Point a, out bool b)
        {
            b = false;
            long c = 0;
            // The same 8-unit hit radius is used as for travel time endpoints.
            double d = 8, y;

            foreach (ApplyItem bs in CurrentNetwork()?.BusLineDictionary.Values ?? Enumerable.Empty<ApplyItem>())
            {
                foreach (bool isStart in new bool[] { true, false })
                {
                    VISSIMLinkConnector ice = CurrentNetwork().GetRoad(isStart ? bs.StartLinkID : bs.EndLinkID);
                    if (ice?.GetDistancePoints() == null || ice.GetDistancePoints().Count < 2) continue;

                    Vector to;
                    // The start side is always measured at distance 0 of the start link; only the
                    // end uses a stored distance.
                    Point ff = LanePosition.GetPoint(ice, isStart ? 0d : bs.EndDistance, out to);
                    Vector vo = new Vector(-to.Y, to.X) * (ice.GetTotalLaneWidth() / 2f);
                    if (!OverlayLayer.TryTransformToAncestor(ff - vo, out Point f1) || !OverlayLayer.TryTransformToAncestor(ff + vo, out Point t)) continue;

                    y = GeometryHelper.GetDistanceToSegment(a, f1, t, out _);
                    // Within 8 units the selected line also wins over a closer one. Example:
                    // another line at 2, then the selected line at 6, gives the selected line, and
                    // d becomes 6.
                    if (y <= d || (y <= 8 && bs.ID == endDistance))
                    {
                        d = y;
                        c = bs.ID;
                        b = isStart;
                    }
                }
            }

            return c;
        }

        #endregion

        #region 事件 - Events

        internal void SubscribeBusSelectionChanged(EventHandler a)
        {
            // The same compare-and-swap retry loop as the link-mode events, here for bus
            // selection.
            EventHandler b, c = busSelectionChanged;
            do
            {
                b = c;
                EventHandler ev = (EventHandler)Delegate.Combine(b, a);
                c = Interlocked.CompareExchange(ref busSelectionChanged, ev, b);
            } while (c != b);
        }

        internal void UnsubscribeBusSelectionChanged(EventHandler a)
        {
            EventHandler b, c = busSelectionChanged;
            do
            {
                b = c;
                EventHandler ev = (EventHandler)Delegate.Remove(b, a);
                c = Interlocked.CompareExchange(ref busSelectionChanged, ev, b);
            } while (c != b);
        }

        internal void SubscribeBusModeChanged(EventHandler a)
        {
            EventHandler b, c = busModeChanged;
            do
            {
                b = c;
                EventHandler ev = (EventHandler)Delegate.Combine(b, a);
                c = Interlocked.CompareExchange(ref busModeChanged, ev, b);
            } while (c != b);
        }

        internal void UnsubscribeBusModeChanged(EventHandler a)
        {
            EventHandler b, c = busModeChanged;
            do
            {
                b = c;
                EventHandler ev = (EventHandler)Delegate.Remove(b, a);
                c = Interlocked.CompareExchange(ref busModeChanged, ev, b);
            } while (c != b);
        }

        #endregion

        #region 委托 - Delegates

        internal Func<NetworkEditor.TravelRouteData, ApplyItem, NetworkEditor.TravelRouteData> GetBusRouteResolver()
        {
            return busRouteResolver;
        }

        /// <summary>
        /// This overload takes the bus route signature; when the resolver is null, bus lines are
        /// applied at once instead of through the dispatcher.
        /// </summary>
        internal void ApplyResultAction(Func<NetworkEditor.TravelRouteData, ApplyItem, NetworkEditor.TravelRouteData> a)
        {
            busRouteResolver = a;
        }

        #endregion

        #region 初始化 - Initialization

        /// <summary>
        /// 进入公交线路编辑模式
        /// </summary>
        internal void ActivateBusMode()
        {
            // Returns early when already active; unlike link mode, this has its own flag.
            if (IsBusModeEnabled() || GetRouteNetwork() == null) return;

            EndEditMode();
            StopEditing();
            StopViewMode();
            CancelEditKind();
            ExitEditMode();
            // Link mode is also left, so only one of the two modes is active at a time.
            DeactivateLinkMode();
            StopPriorityEditing();
            StopEditing2();
            HideSelectionOverlay();
            DistanceMeasurementToolDeactivate();
            GetListGuard().CancelDrawing();
            SetBusModeEnabled(true);
            OverlayLayer.SetMouseSuppressed(true);
            ClearHighlights(null);
            RefreshOverlay();
            RefreshToolChecks();
            busModeChanged?.Invoke(this, EventArgs.Empty);
            Focus();
        }

        /// <summary>
        /// 退出公交线路编辑模式
        /// </summary>
        internal void DeactivateBusMode()
        {
            // A no-op when inactive, which makes the call from ActivateLinkMode harmless.
            if (!IsBusModeEnabled()) return;

            // The half-placed line and any drag are torn down before the flag is cleared.
            ClearBusRouteAnchors();
            EndBusDrag();
            SetBusModeEnabled(false);
            OverlayLayer.SetMouseSuppressed(false);
            MapView.Cursor = null;
            busStatusText = null;
            RefreshOverlay();
            RefreshToolChecks();
        }

        #endregion

        #region 绘制控制 - Drawing Control

        /// <summary>
        /// 设置选中的公交线路ID
        /// </summary>
        internal void SetSelectedBusLine(long a)
        {
            // No redraw or event when the id is unchanged.
            if (a == endDistance) return;

            endDistance = a;
            RefreshOverlay();
            busSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 点击路段设置起点，再次点击设置终点
        /// </summary>
        private void OnBusMouseDown(MouseButtonEventArgs a)
        {
            LanePosition b = FindLinkConnector(a.GetPosition(OverlayLayer), false);

            if (b.IsEmpty())
            {
                // The message depends on whether a start anchor is already set.
                PublishMessage(IsBusAnchorSet() ? ResourceStrings.Get(752041819) : ResourceStrings.Get(752041735));
            }
            else if (!IsBusAnchorSet())
            {
                SetSelectedBusLine(0L);
                // The start anchor is snapped to distance 0 of the clicked link, while the end
                // preview begins at the clicked position.
                busAnchorStart = new LanePosition(b.GetConnector(), 0d, 0d);
                busAnchorEnd = b;
                busStatusText = ResourceStrings.Get(752041118) + DescribeConnectorId(b.GetConnector(), 0L) + ResourceStrings.Get(752041189);
                RefreshOverlay();
                Focus();
            }
            else
            {
                // The start is copied before ClearBusRouteAnchors resets it, and only its link id
                // is passed on.
                LanePosition d = busAnchorStart;
                ClearBusRouteAnchors();
                SetBusRouteEndpoints(d.GetConnector().ID, b);
            }
        }

        /// <summary>
        /// 以起点路段和终点位置创建公交线路
        /// </summary>
        internal void SetBusRouteEndpoints(long a, LanePosition b)
        {
            ApplyContext d = new ApplyContext();
            d.Owner = this;
            d.Formatter = GetRouteNetwork();

            // Unlike travel time, the start is a bare link id, so only the end position is checked
            // for emptiness.
            if (d.Formatter == null || b.IsEmpty()) return;

            // Only new-format XML networks can take bus lines.
            if (!CurrentNetwork().IsNewXMLFormat)
            {
                PublishMessage(ResourceStrings.Get(752132293));
                return;
            }

            ActivateBusMode();
            d.Request = d.Formatter.CreateRouteRequest(a, b.GetConnector().ID, b.Distance);

            // The path search serves as validation: a null result means no path, and its error
            // text is shown.
            if (d.Formatter.FindLinkPath(a, b.GetConnector().ID, b.Distance, out string error) == null)
            {
                PublishMessage(error);
            }
            else if (GetBusRouteResolver() == null)
            {
                // Without a resolver the line is applied synchronously.
                ShowBusRouteResult(d.Formatter.Apply(d.Request));
            }
            else
            {
                // With a resolver, the pending request is stored for preview and d.Run is queued
                // on the dispatcher.
                pendingBusRoute = d.Request;
                RefreshOverlay();
                Dispatcher.BeginInvoke(new Action(d.Run));
            }
        }

        /// <summary>
        /// 显示执行结果，成功时选中新线路
        /// </summary>
        private void ShowBusRouteResult(ActionResult a)
        {
            // Only a successful result that carries an ApplyItem selects the new line.
            if (a.Succeeded() && a.GetResult() is ApplyItem b)
            {
                SetSelectedBusLine(b.ID);
                PublishMessage(a.GetMessage() + ResourceStrings.Get(752337108));
            }
            else
            {
                PublishMessage(a.GetMessage());
            }
        }

        /// <summary>
        /// 取消绘制
        /// </summary>
        private void ClearBusRouteAnchors()
        {
            // Does nothing unless a start anchor is set.
            if (!IsBusAnchorSet()) return;

            busAnchorStart = default;
            busAnchorEnd = default;
            busStatusText = null;

            RefreshOverlay();
        }

        /// <summary>
        /// 双击时请求线路路径
        /// </summary>
        internal void RequestBusRoute(long a)
        {
            BusLineRequest b = new BusLineRequest();
            b.Owner = this;
            b.Key = a;
            b.Formatter = GetRouteNetwork();

            // A resolver, a network and an existing line with this id are all required; otherwise
            // nothing is queued.
            if (b.Formatter == null || GetBusRouteResolver() == null || CurrentNetwork() == null || !CurrentNetwork().BusLineDictionary.TryGetValue(b.Key, out b.Item)) return;

            // The stored line is turned into a request now, and it is processed later through the
            // dispatcher.
            b.Rule = b.Formatter.CreateRequestFromLine(b.Item);
            Dispatcher.BeginInvoke(new Action(b.Run));
        }

        #endregion

        #region 鼠标键盘 - Mouse Keyboard

        /// <summary>
        /// 左键按下开始创建/编辑
        /// </summary>
        private bool BeginBusPress(MouseButtonEventArgs a)
        {
            if (!IsBusModeEnabled() || GetRouteNetwork() == null) return false;
            Focus();

            // While placing a line, presses are not hit-tested for endpoints.
            if (IsBusAnchorSet()) return true;
            busMouseDownPosition = a.GetPosition(MapView);
            busDragExceeded = false;

            // A miss keeps the press position, so that the release can clear the selection.
            long l = FindNearestBusLine(a.GetPosition(OverlayLayer), out bool c);
            if (l == 0) return true;
            SetSelectedBusLine(l);
            a.Handled = true;

            // A double-click requests the line's route instead of starting a drag, and clears the
            // press position.
            if (a.ClickCount >= 2)
            {
                busMouseDownPosition = null;
                RequestBusRoute(l);
                return true;
            }

            // The drag target stays empty until the pointer moves 5 units; mouse capture keeps the
            // events on the map.
            isDraggingBusAnchor = true;
            dragAtStartBusAnchor = c;
            dragBusAnchor = default;
            MapView.CaptureMouse();
            UpdateHitTestMode();
            return true;
        }

        /// <summary>
        /// 鼠标移动更新端点或预览
        /// </summary>
        private bool UpdateBusMouseMove(MouseEventArgs a)
        {
            if (!IsBusModeEnabled() || GetRouteNetwork() == null) return false;
            Point d = a.GetPosition(OverlayLayer);
            lastPointer = d;

            // The preview end follows the pointer over links, and the info panel is refreshed with
            // it.
            if (IsBusAnchorSet())
            {
                LanePosition e = FindLinkConnector(d, false);
                if (!e.IsEmpty())
                {
                    busAnchorEnd = e;
                    RefreshOverlay();
                    RefreshInfoPanel();
                }
                return true;
            }
            else if (busMouseDownPosition.HasValue && (a.GetPosition(MapView) - busMouseDownPosition.Value).Length >= 5)
            {
                busDragExceeded = true;
            }

            if (isDraggingBusAnchor)
            {
                // The target is tracked only past the threshold, so a click cannot move an end.
                if (busDragExceeded)
                {
                    dragBusAnchor = FindLinkConnector(d, false);
                    MapView.Cursor = dragBusAnchor.IsEmpty() ? GetDefaultCursor() : Cursors.SizeAll;
                    // Separate messages name the start or the end target link; an empty target
                    // shows the off-link hint.
                    busStatusText = dragBusAnchor.IsEmpty() ? ResourceStrings.Get(752040347) : dragAtStartBusAnchor ? ResourceStrings.Get(752040983) + DescribeConnectorId(dragBusAnchor.GetConnector(), 0L) + ResourceStrings.Get(752237291) : ResourceStrings.Get(752041013) + DescribeConnectorId(dragBusAnchor.GetConnector(), 0L) + ResourceStrings.Get(752237291);
                    RefreshOverlay();
                }

                return true;
            }
            else if (a.LeftButton == MouseButtonState.Pressed || a.RightButton == MouseButtonState.Pressed)
            {
                return true;
            }

            // Hover feedback works as in link mode, with its own status format and side labels.
            long l = FindNearestBusLine(d, out bool c);
            MapView.Cursor = l != 0 ? Cursors.Hand : FindLinkConnector(d, false).IsEmpty() ? Cursors.Arrow : Cursors.Cross;
            busStatusText = l != 0 ? string.Format(CultureInfo.CurrentCulture, ResourceStrings.Get(752041069), c ? ResourceStrings.Get(752129969) : ResourceStrings.Get(752291932), l) : null;
            RefreshInfoPanel();
            return true;
        }

        /// <summary>
        /// 鼠标左键释放
        /// </summary>
        private bool EndBusPress(MouseButtonEventArgs a)
        {
            ActionResult c;

            if (!IsBusModeEnabled() || GetRouteNetwork() == null) return false;

            if (IsBusAnchorSet()) return true;
            // True when a press was recorded and the pointer never passed the 5-unit threshold.
            var hasDragged = busMouseDownPosition.HasValue && !busDragExceeded;
            busMouseDownPosition = null;

            if (isDraggingBusAnchor)
            {
                // Copied before EndBusDrag clears the drag fields.
                LanePosition bjg = dragBusAnchor;
                bool isStart = dragAtStartBusAnchor;
                EndBusDrag();
                a.Handled = true;

                if (!hasDragged && !bjg.IsEmpty())
                {
                    // The line moved is the one selected when the drag began.
                    c = GetRouteNetwork().MoveBusLineEnd(endDistance, isStart, bjg.GetConnector().ID, bjg.Distance);
                    PublishMessage(c.Succeeded() ? c.GetMessage() + ResourceStrings.Get(752337108) : c.GetMessage());
                }

                return true;
            }

            // A click without dragging that hit no endpoint clears the selection.
            if (hasDragged) SetSelectedBusLine(0L);

            return true;
        }

        /// <summary>
        /// 结束拖拽状态
        /// </summary>
        private void EndBusDrag()
        {
            // Does nothing unless a drag is running.
            if (!isDraggingBusAnchor) return;

            isDraggingBusAnchor = false;
            dragBusAnchor = default;

            if (MapView.IsMouseCaptured) MapView.ReleaseMouseCapture();
            MapView.Cursor = Cursors.Arrow;
            busStatusText = null;
            RefreshOverlay();
            // Updated after the drag flag is cleared.
            UpdateHitTestMode();
        }

        /// <summary>
        /// 键盘快捷键
        /// </summary>
        private bool HandleBusKeyDown(KeyEventArgs a)
        {
            // Keys are ignored while InputBox has focus or while any modifier key is held.
            if (!IsBusModeEnabled() || GetRouteNetwork() == null || InputBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None) return false;

            switch (a.Key)
            {
                case Key.Escape:
                    // Escape steps back through the anchor, the drag, the selection and then the
                    // mode, one per press.
                    if (IsBusAnchorSet()) ClearBusRouteAnchors();
                    else if (isDraggingBusAnchor) EndBusDrag();
                    else if (endDistance != 0) SetSelectedBusLine(0);
                    else DeactivateBusMode(); // 退出绘制模式

                    break;

                case Key.Delete:
                    // Delete passes through when no line is selected.
                    if (endDistance == 0) return false;

                    DeleteBusRoute();
                    break;

                default:
                    return false;
            }

            a.Handled = true;
            return true;
        }

        /// <summary>
        /// 删除选中的公交线路
        /// </summary>
        internal void DeleteBusRoute()
        {
            EditedItemsProvider xds = GetRouteNetwork();
            if (endDistance == 0 || xds == null) return;

            // The single id is wrapped in an array for the batch delete.
            ActionResult a = xds.DeleteBusLines(new long[] { endDistance });
            // The selection is cleared only when the delete succeeded.
            if (a.Succeeded()) SetSelectedBusLine(0);
            PublishMessage(a.Succeeded() ? a.GetMessage() + ResourceStrings.Get(752337108) : a.GetMessage());
        }

        #endregion
    }
}
