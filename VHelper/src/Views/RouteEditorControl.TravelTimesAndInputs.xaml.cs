/*
 * Places, edits and deletes travel-time measurements and vehicle inputs on the links of a network
 * shown on a map, and manages the map layer, overlay flags and view syncing between two map views.
 * Mouse and key handlers come in pairs per mode: the travel-time handlers act only while
 * travel-time mode is on, and the input handlers act only while AnalysisMode is the active mode
 * handler. Each handler returns false when its mode is off, so another handler can take the event.
 * Both modes record the press point, flag a drag once the pointer moves 5 units, capture the mouse
 * while dragging, and decide on release between a click and a drop. The status strings, the
 * selected ids and editState are shared with RefreshView, which redraws the preview and panels
 * from them after nearly every change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using MapControl;
using MapControl.UiTools;

namespace Views
{
    public sealed partial class RouteEditorControl : UserControl, IComponentConnector, IStyleConnector
    {
        internal void RequestRoute(PolylinePosition start, PolylinePosition end)
        {
            // The loader carries the owner, the network and the request, so LoadPriorityRule can
            // later run on the dispatcher with everything it needs.
            var loader = new PriorityRuleLoader();
            loader.Owner = this;
            loader.Converter = GetNetwork();
            // With no network or an unset start or end position, the method does nothing and
            // raises no message.
            if (loader.Converter == null || start.IsNull() || end.IsNull())
            {
            }
            else if (GetNetwork2().SavesAsInp)
            {
                // Networks for which SavesAsInp is true only get a message, and no measurement is
                // created.
                this.RaiseMessage(LocalizedStrings.GetString(1924275340));
            }
            else
            {
                // Travel-time mode is switched on first, so the new measurement is shown in the
                // mode that edits it.
                ShowTravelTimeMode();
                loader.Request = loader.Converter.CreateTravelTimeData(start.GetPolyline().ID, start.Distance, end.GetPolyline().ID, end.Distance);
                // Validation runs before anything is added, and a non-null return is the error
                // text; the second argument is passed as 0.
                var text = loader.Converter.ValidateTravelTime(loader.Request, 0L);
                if (text != null)
                {
                    this.RaiseMessage(text);
                }
                else if (GetTimeCombiner() == null)
                {
                    // Without a time combiner the measurement is added at once and the result is
                    // reported by ShowRouteResult.
                    this.ShowRouteResult(loader.Converter.AddTravelTime(loader.Request));
                }
                else
                {
                    // Storing the request as pending lets UpdateRouteSelection draw its route
                    // during the refresh, before LoadPriorityRule runs.
                    travelTimeData = loader.Request;
                    RefreshView();
                    // BeginInvoke queues LoadPriorityRule behind the current input handling and
                    // the refresh, instead of running it inside this call.
                    this.Dispatcher.BeginInvoke(new System.Action(loader.LoadPriorityRule), Array.Empty<object>());
                }
            }
        }

        /// <summary>
        /// Selects the new measurement only when the result is valid and its payload is a
        /// TravelTimeMeasurement; otherwise only the message is shown.
        /// </summary>
        private void ShowRouteResult(ValidationResult result)
        {
            if (result.IsValid() && result.GetPayload() is VHelper.TravelTimeMeasurement travelTimeMeasurement)
            {
                this.SetTravelTimeId(travelTimeMeasurement.ID);
                // On success the localized suffix is appended to the result message; the same
                // pattern is used after every move and delete below.
                this.RaiseMessage(result.GetMessage() + LocalizedStrings.GetString(1924430770));
            }
            else
            {
                this.RaiseMessage(result.GetMessage());
            }
        }

        /// <summary>
        /// Clears both ends of an unfinished placement and its status line; with no active
        /// selection nothing changes and no refresh happens.
        /// </summary>
        private void CancelEditing()
        {
            if (!HasActiveSelection())
            {
            }
            else
            {
                selectedPosition = default(PolylinePosition);
                anchorPosition = default(PolylinePosition);
                statusText2 = null;
                RefreshView();
            }
        }

        /// <summary>
        /// The press point is kept in map coordinates for the drag threshold, while hit-testing
        /// uses hitTester coordinates.
        /// </summary>
        private bool HandleEditorMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!IsTravelTimeMode() || GetNetwork() == null)
            {
                return false;
            }

            Focus();
            // While a new measurement is being placed, the press is consumed but starts no drag or
            // selection.
            if (HasActiveSelection())
            {
                return true;
            }

            // Recording the press point starts click-versus-drag detection; the moved flag is
            // reset so a stale drag from an earlier press cannot count.
            measureDragPoint = e.GetPosition(map);
            isMeasuring = false;
            var id = this.FindNearestTravelTime(e.GetPosition(hitTester), out var isStart);
            // A press away from every endpoint still returns true but leaves the event unhandled,
            // so the map can pan; the release then clears the selection.
            if (id == 0L)
            {
                return true;
            }

            this.SetTravelTimeId(id);
            e.Handled = true;
            // A double click on an endpoint opens the travel-time check instead of starting a
            // drag, and clearing the press point keeps the release from counting as a click.
            if (e.ClickCount >= 2)
            {
                measureDragPoint = null;
                this.ShowTravelTime(id);
                return true;
            }

            // The drag remembers which end was hit, and the drop target starts empty, so a release
            // before any real movement moves nothing.
            isMeasureHover = true;
            isMeasureLocked = isStart;
            measureHoverPosition = default(PolylinePosition);
            // Capturing the mouse keeps move and up events coming to the map even if the pointer
            // leaves it during the drag.
            map.CaptureMouse();
            UpdateSelectionHint();
            return true;
        }

        private bool HandleEditorMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (!IsTravelTimeMode() || GetNetwork() == null)
            {
                return false;
            }

            var point = e.GetPosition(hitTester);
            lastMousePosition = point;
            if (HasActiveSelection())
            {
                // During placement the moving end follows the nearest link position; off every
                // link the last valid anchor is kept, because only non-null positions are applied.
                var position = this.FindNearestLinkPosition(point, false);
                if (!position.IsNull())
                {
                    anchorPosition = position;
                    RefreshView();
                }

                return true;
            }

            // A drag starts once the pointer is 5 units from the press point; for example, a press
            // at (100,100) and a move to (103,104) gives a length of exactly 5, which counts.
            if (measureDragPoint.HasValue && (e.GetPosition(map) - measureDragPoint.Value).Length >= 5.0)
            {
                isMeasuring = true;
            }

            if (isMeasureHover)
            {
                // Until the threshold is passed, the endpoint does not follow the pointer, so
                // small jitter during a click changes nothing.
                if (isMeasuring)
                {
                    measureHoverPosition = this.FindNearestLinkPosition(point, false);
                    map.Cursor = measureHoverPosition.IsNull() ? this.GetDefaultCursor() : Cursors.SizeAll;
                    // Off any link the status shows a no-target message; on a link it names the
                    // dragged end (start or end) and the target link's label.
                    statusText2 = (measureHoverPosition.IsNull() ? LocalizedStrings.GetString(1924190182) : LocalizedStrings.GetString(1924189332) + (isMeasureLocked ? LocalizedStrings.GetString(1924421901) : LocalizedStrings.GetString(1924475463)) + LocalizedStrings.GetString(1924554000) + GetLinkLabel(measureHoverPosition.GetPolyline(), 0L) + LocalizedStrings.GetString(1924545334));
                    RefreshView();
                }

                return true;
            }

            // A held button without an endpoint drag is treated as map panning, so the hover
            // cursor and status are left as they are.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                return true;
            }

            var id = this.FindNearestTravelTime(point, out var isStart);
            // Hand over a measurement endpoint, cross over a link where a measurement could be
            // placed, arrow elsewhere.
            map.Cursor = (id != 0L) ? Cursors.Hand : (this.FindNearestLinkPosition(point, false).IsNull() ? Cursors.Arrow : Cursors.Cross);
            statusText2 = ((id != 0L) ? string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924193693), isStart ? LocalizedStrings.GetString(1924421901) : LocalizedStrings.GetString(1924475463), id) : null);
            RefreshTooltip();
            return true;
        }

        private bool HandleEditorMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!IsTravelTimeMode() || GetNetwork() == null)
            {
                return false;
            }

            if (HasActiveSelection())
            {
                return true;
            }

            // Computed before the press point is cleared, because the click test needs both the
            // press point and the moved flag.
            var isClick = measureDragPoint.HasValue && !isMeasuring;
            measureDragPoint = null;
            if (isMeasureHover)
            {
                // Target and end are copied first, because EndEditorDrag resets the drag target
                // and the dragging flag.
                var target = measureHoverPosition;
                var dragStart = isMeasureLocked;
                EndEditorDrag();
                e.Handled = true;
                // A release without movement, or over no link, ends the drag without changing the
                // measurement, so a simple click on an endpoint keeps it selected.
                if (!isClick && !target.IsNull())
                {
                    // The boolean argument picks the endpoint that is moved: true for the start,
                    // false for the end.
                    var result = dragStart ? GetNetwork()
                        .MoveTravelTimeEndpoint(signalId, true, target.GetPolyline().ID, target.Distance) :
                        GetNetwork().MoveTravelTimeEndpoint(signalId, false, target.GetPolyline().ID, target.Distance);
                    this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924430770) : result.GetMessage());
                }

                return true;
            }

            // A click that hit no endpoint started no drag and reaches here, so it clears the
            // selection.
            if (isClick)
            {
                this.SetTravelTimeId(0L);
            }

            return true;
        }

        /// <summary>
        /// Safe to call when no drag is active; it then returns at once, so Escape and mouse-up can
        /// both call it.
        /// </summary>
        private void EndEditorDrag()
        {
            if (!isMeasureHover)
            {
                return;
            }

            isMeasureHover = false;
            measureHoverPosition = default(PolylinePosition);
            // Capture is released only if held, because the mouse may have been released elsewhere
            // already.
            if (this.map.IsMouseCaptured)
            {
                this.map.ReleaseMouseCapture();
            }

            this.map.Cursor = Cursors.Arrow;
            statusText2 = null;
            this.RefreshView();
            this.UpdateSelectionHint();
        }

        private bool HandleEditorKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Keys are ignored while typing in the search box or with any modifier held, so
            // shortcuts never eat text input or key combinations.
            if (!IsTravelTimeMode() || GetNetwork() == null || searchBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None)
            {
                return false;
            }

            var key = e.Key;
            switch (key)
            {
                case Key.Delete:
                    // Delete with no selected measurement returns false, so the key goes on to
                    // other handlers.
                    if (signalId == 0L)
                    {
                        return false;
                    }

                    this.DeleteSelectedRoute();
                    break;
                // Escape steps back one level at a time: cancel placement, then abort a drag, then
                // clear the selection, and only then leave travel-time mode.
                case Key.Escape:
                    if (HasActiveSelection())
                    {
                        this.CancelEditing();
                    }
                    else if (isMeasureHover)
                    {
                        this.EndEditorDrag();
                    }
                    else if (signalId != 0L)
                    {
                        this.SetTravelTimeId(0L);
                    }
                    else
                    {
                        this.HideTravelTimeMode();
                    }

                    break;
                default:
                    return false;
            }

            // Only handled keys reach here; the default case returned false without marking the
            // event handled.
            e.Handled = true;
            return true;
        }

        internal void DeleteSelectedRoute()
        {
            // Nothing happens without a selected measurement or a network, and no message is
            // raised.
            if (signalId == 0L || GetNetwork() == null)
            {
                return;
            }

            var result = GetNetwork().DeleteTravelTimeMeasurements(new long[] { signalId });
            if (result.IsValid())
            {
                // The selection is cleared only on success, so a failed delete keeps the
                // measurement selected next to its error message.
                this.SetTravelTimeId(0L);
            }

            this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924430770) : result.GetMessage());
        }

        internal void ShowTravelTime(long id)
        {
            // The runner holds the owner, id, network, measurement and data so that
            // CheckTravelTime can run later on the dispatcher.
            var runner = new TravelTimeCheckRunner();
            runner.Owner = this;
            runner.Id = id;
            runner.Editor = GetNetwork();
            // TryGetValue writes straight into runner.Measurement; if the id is unknown, or the
            // network, combiner or second network is missing, no check is queued.
            if (runner.Editor == null || GetTimeCombiner() == null || GetNetwork2() == null || !GetNetwork2().TravelTimeMeasurements.TryGetValue(runner.Id, out runner.Measurement))
            {
                return;
            }

            // The measurement is turned into travel-time data before queuing, so the queued check
            // does not look it up again.
            runner.Request = runner.Editor.ToTravelTimeData(runner.Measurement);
            this.Dispatcher.BeginInvoke(new System.Action(runner.CheckTravelTime), Array.Empty<object>());
        }

        /// <summary>
        /// Picks the route to preview in a fixed order: the placement in progress, then a pending
        /// request, then the selected measurement with any dragged end swapped in.
        /// </summary>
        private void UpdateRouteSelection()
        {
            NetworkEditor.TravelTimeData data = null;
            NetworkEditor editor = GetNetwork();
            if (HasActiveSelection())
            {
                data = new NetworkEditor.TravelTimeData
                {
                    startLinkId = selectedPosition.GetPolyline().ID,
                    startPosition = selectedPosition.Distance,
                    endLinkId = anchorPosition.GetPolyline().ID,
                    endPosition = anchorPosition.Distance
                };
            }
            else if (travelTimeData != null)
            {
                data = travelTimeData;
            }
            else if (GetSelectedMeasurement() != null && editor != null)
            {
                data = editor.ToTravelTimeData(GetSelectedMeasurement());
                // While an endpoint is dragged over a link, the preview uses the drag target for
                // that end, so the route is redrawn live before the drop.
                if (isMeasureHover && !measureHoverPosition.IsNull())
                {
                    if (isMeasureLocked)
                    {
                        data.startLinkId = measureHoverPosition.GetPolyline().ID;
                        data.startPosition = measureHoverPosition.Distance;
                    }
                    else
                    {
                        data.endLinkId = measureHoverPosition.GetPolyline().ID;
                        data.endPosition = measureHoverPosition.Distance;
                    }
                }
            }

            // The preview is cleared before the early returns, so a stale route never stays on
            // screen once nothing is selected.
            editState.previousElement = default(PolylinePosition);
            editState.nextElement = default(PolylinePosition);
            editState.previousIds = null;
            if (data == null || editor == null)
            {
                return;
            }

            var road = GetNetwork2().GetRoad(data.startLinkId);
            var road2 = GetNetwork2().GetRoad(data.endLinkId);
            // If either link id does not resolve to a road, the preview stays empty.
            if (road == null || road2 == null)
            {
                return;
            }

            this.editState.previousElement = new PolylinePosition(road, data.startPosition, 0.0);
            this.editState.nextElement = new PolylinePosition(road2, data.endPosition, 0.0);
            // FindRoute returns null when no route connects the two ends, and autoRoute then
            // becomes false.
            var route = editor.FindRoute(data, out var length, out _);
            editState.previousIds = route;
            editState.autoRoute = (route != null);
            // Only during placement does the status line report the route: a not-found message, or
            // the route length formatted by FormatDistance.
            if (HasActiveSelection())
            {
                this.statusText2 = route == null
                    ? LocalizedStrings.GetString(1924193617)
                    : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924193569),
                        this.FormatDistance(length));
            }
        }

        private string FormatDistance(double distance)
        {
            // Unit 1 is used only when the network's ShortDistanceUnit is 1; any other value, or
            // no network, gives unit 0.
            var unit = GetNetwork2()?.ShortDistanceUnit == 1 ? 1 : 0;
            // The meter value goes through FromMetersIfImperial with the chosen unit, is formatted
            // with a localized format string in the current culture, and gets a separator and the
            // short-distance unit label.
            return UnitConverter.FromMetersIfImperial(distance, unit).ToString(LocalizedStrings.GetString(1924584663), CultureInfo.CurrentCulture) +
                      LocalizedStrings.GetString(1924540373) + UnitConverter.ShortDistanceLabel(unit);
        }

        /// <summary>
        /// Returns false outside travel-time mode so the caller can fill the panel another way; it
        /// returns true once the panel has been filled.
        /// </summary>
        private bool RefreshInfoPanel2()
        {
            if (!IsTravelTimeMode())
            {
                return false;
            }

            this.statusBorder.Visibility = Visibility.Visible;
            var travelTimeMeasurement = GetSelectedMeasurement();
            // The title shows the placement title while placing, a no-selection title when nothing
            // is selected, and otherwise a prefix followed by the measurement id.
            this.tooltipTitle.Text = HasActiveSelection() ? LocalizedStrings.GetString(1924194017) : travelTimeMeasurement == null
                ? LocalizedStrings.GetString(1924530067)
                : LocalizedStrings.GetString(1924193920) + travelTimeMeasurement.ID.ToString(CultureInfo.CurrentCulture);
            // A pending status text wins over the default subtitle, which depends on whether a
            // measurement is selected.
            this.NodeSubtitleText.Text = statusText2 ?? (travelTimeMeasurement == null ? LocalizedStrings.GetString(1924193898) : LocalizedStrings.GetString(1924193987));
            return true;
        }

        internal bool IsAnalysisMode()
        {
            return this.activeModeHandler is AnalysisMode;
        }

        internal long GetSelectedMeasurementId()
        {
            return measurementId;
        }

        /// <summary>
        /// Adds a handler without a lock: it combines against a snapshot and retries when
        /// CompareExchange finds that another thread changed the field in between.
        /// </summary>
        internal void AddSelectionChanged3(System.EventHandler handler)
        {
            var fieldReference = measurementSelectionChanged;
            EventHandler value;
            EventHandler comparand;
            do
            {
                comparand = fieldReference;
                value = (EventHandler)Delegate.Combine(comparand, handler);
                fieldReference = Interlocked.CompareExchange(ref this.measurementSelectionChanged, value, comparand);
            } while (fieldReference != comparand);
        }

        /// <summary>
        /// Same compare-and-retry loop as the add method, with Delegate.Remove; removing a handler
        /// that was never added leaves the list unchanged.
        /// </summary>
        internal void RemoveSelectionChanged3(System.EventHandler handler)
        {
            var fieldReference = measurementSelectionChanged;
            EventHandler value;
            EventHandler comparand;
            do
            {
                comparand = fieldReference;
                value = (EventHandler)Delegate.Remove(comparand, handler);
                fieldReference = Interlocked.CompareExchange(ref this.measurementSelectionChanged, value, comparand);
            } while (fieldReference != comparand);
        }

        internal void PrepareAnalysis()
        {
            inputMode.Activate();
        }

        internal void ResetInteraction()
        {
            inputMode.Reset();
        }

        /// <summary>
        /// Setting the current id again is a no-op, so the refresh runs and subscribers are told
        /// only on real changes.
        /// </summary>
        internal void SetSelectedMeasurement(long id)
        {
            if (id == measurementId)
            {
                return;
            }

            measurementId = id;
            this.RefreshView();
            // The event fires after the refresh, so subscribers see the updated view.
            measurementSelectionChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// For id 0 or no network, both the returned road and the input are null; otherwise the
        /// first input with that id is used.
        /// </summary>
        private LinkModel GetRoadForVehicleInput(long id, out VehicleInput input)
        {
            input = id == 0L || GetNetwork2() == null
                ? null
                : GetNetwork2().VehicleInputs.Values.FirstOrDefault((VehicleInput x) => x.ID == id);

            return input == null ? null : GetNetwork2().GetRoad(input.LinkID);
        }

        /// <summary>
        /// Returns the id of the input marker nearest to the point within 8 units, or 0 when none
        /// is that close.
        /// </summary>
        private long FindNearestInputId(System.Windows.Point point)
        {
            if (GetNetwork2() == null)
            {
                return 0L;
            }

            var result = 0L;
            double bestDistance = 8.0;
            // Inputs are grouped by id, so an id listed more than once is tested once, using the
            // link of its first entry.
            foreach (var item in GetNetwork2().VehicleInputs.Values.GroupBy((VehicleInput m) => m.ID))
            {
                var road = this.GetNetwork2().GetRoad(item.First().LinkID);
                // Links without at least two distance points have no direction and are skipped.
                if (road == null || road.GetDistancePoints() == null || road.GetDistancePoints().Count < 2)
                {
                    continue;
                }

                // The marker is a segment across the road at distance 0, the start of the link.
                var origin = PolylinePosition.PointAtDistance(road, 0.0, out var direction);
                // (-Y, X) is the direction turned 90 degrees, scaled to half the road width; for
                // example, direction (1,0) and width 4 give the offset (0,2).
                var halfWidth = new System.Windows.Vector(-direction.Y, direction.X) * (road.GetTotalLaneWidth() / 2f);
                // If either marker end cannot be mapped into view coordinates, that input cannot
                // be hit and is skipped.
                if (!hitTester.TryMapToContentRaw(origin - halfWidth, out var left) ||
                    !hitTester.TryMapToContentRaw(origin + halfWidth, out var right))
                {
                    continue;
                }

                var distance = RoadGeometry.GetDistanceToSegment(point, left, right, out _);
                // Because the comparison is <=, a later input at exactly the same distance
                // replaces an earlier one.
                if (distance <= bestDistance)
                {
                    bestDistance = distance;
                    result = item.Key;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the smallest input id on the given link, or 0 when the link has no input or
        /// there is no network.
        /// </summary>
        private long FindMatchingInputId(long linkId)
        {
            var network = this.GetNetwork2();
            return network == null
                ? 0L
                : network.VehicleInputs.Values.Where((VehicleInput x) => x.LinkID == linkId)
                    .Select((VehicleInput x) => x.ID).OrderBy((long x) => x).FirstOrDefault();
        }

        private bool HandleInputMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.IsAnalysisMode() || this.GetNetwork() == null)
            {
                return false;
            }

            // Focus is taken so the key handler gets Delete and Escape afterwards.
            Focus();
            measurementPoint = e.GetPosition(this.map);
            isMeasurementDrag = false;
            var id = this.FindNearestInputId(e.GetPosition(this.hitTester));
            // Only a press on an input marker selects it and starts a drag; any other press is
            // still claimed but left unhandled for map panning and click handling.
            if (id != 0L)
            {
                this.SetSelectedMeasurement(id);
                this.isMeasurementHover = true;
                this.map.CaptureMouse();
                e.Handled = true;
                this.UpdateSelectionHint();
            }

            return true;
        }

        private bool HandleInputMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (!this.IsAnalysisMode() || this.GetNetwork() == null)
            {
                return false;
            }

            var point = e.GetPosition(hitTester);
            lastMousePosition = point;
            if (measurementPoint.HasValue && (e.GetPosition(map) - measurementPoint.Value).Length >= 5.0)
            {
                isMeasurementDrag = true;
            }

            // While dragging, hover feedback starts only after the 5-unit threshold, so a plain
            // click on a marker shows no move preview.
            if (isMeasurementHover)
            {
                if (isMeasurementDrag)
                {
                    this.UpdateInputHover(point);
                }

                return true;
            }

            // A held button with no input drag counts as panning, and once it has moved, any hover
            // preview is cleared so it does not stay under a moved map.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                if (isMeasurementDrag)
                {
                    this.ClearHoverSelection();
                }

                return true;
            }

            this.UpdateHoverInfo(point);
            return true;
        }

        private bool HandleInputMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.IsAnalysisMode() || this.GetNetwork() == null)
            {
                return false;
            }

            // Computed before clearing the press point, since both the press point and the moved
            // flag decide whether this was a click.
            var isClick = measurementPoint.HasValue && !isMeasurementDrag;
            measurementPoint = null;
            var point = e.GetPosition(this.hitTester);
            if (this.isMeasurementHover)
            {
                // The drag ends before the move is applied, so capture is released and the hover
                // preview is cleared even if the move reports an error.
                this.EndInputDrag();
                e.Handled = true;
                if (!isClick)
                {
                    this.CompleteInputMove(point);
                }

                return true;
            }

            // A release after panning does nothing more.
            if (!isClick)
            {
                return true;
            }

            var position = this.FindNearestLinkPosition(point, false);
            // A click on empty map clears the selection.
            if (position.IsNull())
            {
                this.SetSelectedMeasurement(0L);
                return true;
            }

            // Only LinkGeometry polylines can carry inputs; other polylines give 0, which falls
            // through to the no-input message.
            var id = (position.GetPolyline() is LinkGeometry) ? FindMatchingInputId(position.GetPolyline().ID) : 0L;
            if (id != 0)
            {
                this.SetSelectedMeasurement(id);
            }
            else
            {
                this.SetSelectedMeasurement(0L);
                this.RaiseMessage(LocalizedStrings.GetString(1924194270));
            }

            // Hover info is refreshed at the click point, so the cursor and status match the new
            // selection at once.
            this.UpdateHoverInfo(point);
            return true;
        }

        /// <summary>
        /// Applies a drag drop: off every link the input is deleted, on a polyline that is not a
        /// LinkGeometry only a message is shown, and on another link the input is moved.
        /// </summary>
        private void CompleteInputMove(System.Windows.Point point)
        {
            long id = measurementId;
            var position = this.FindNearestLinkPosition(point, false);
            if (position.IsNull())
            {
                // Dropping an input off every link deletes it, and the selection is cleared only
                // if that succeeds.
                var result = GetNetwork().DeleteVehicleInputs(new long[] { id });
                if (result.IsValid())
                {
                    this.SetSelectedMeasurement(0L);
                }

                this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924430770) : result.GetMessage());
            }
            else if (!(position.GetPolyline() is LinkGeometry))
            {
                this.RaiseMessage(LocalizedStrings.GetString(1924292722));
            }
            else
            {
                // Null when the selected input or its road cannot be found; in that case the move
                // is still attempted.
                var currentLinkId = this.GetRoadForVehicleInput(id, out _)?.ID;
                long linkId = position.GetPolyline().ID;
                // Dropping back on the input's own link sends no move request and shows no
                // message.
                if (!(currentLinkId == linkId && currentLinkId.HasValue))
                {
                    this.RaiseMessage(GetNetwork().MoveVehicleInput(id, position.GetPolyline().ID).GetMessage());
                }
            }
        }

        /// <summary>
        /// Safe when no drag is active; otherwise it releases capture if held, resets the hover
        /// state and redraws.
        /// </summary>
        private void EndInputDrag()
        {
            if (!isMeasurementHover)
            {
                return;
            }

            isMeasurementHover = false;
            if (this.map.IsMouseCaptured)
            {
                this.map.ReleaseMouseCapture();
            }

            this.ClearHoverSelection();
            RefreshView();
        }

        private bool HandleInputKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Keys are skipped in the search box or with modifiers held, as in the travel-time key
            // handler.
            if (!this.IsAnalysisMode() || this.GetNetwork() == null || this.searchBox.IsKeyboardFocusWithin ||
                Keyboard.Modifiers != ModifierKeys.None)
            {
                return false;
            }

            switch (e.Key)
            {
                case Key.Delete:
                    if (measurementId == 0L)
                    {
                        return false;
                    }

                    this.DeleteSelectedInput();
                    break;
                // Escape first aborts a drag, then clears the selection, and with neither active
                // resets the interaction mode.
                case Key.Escape:
                    if (this.isMeasurementHover)
                    {
                        this.EndInputDrag();
                    }
                    else if (measurementId != 0L)
                    {
                        this.SetSelectedMeasurement(0L);
                    }
                    else
                    {
                        ResetInteraction();
                    }

                    break;
                default:
                    return false;
            }

            e.Handled = true;
            return true;
        }

        internal void DeleteSelectedInput()
        {
            // The network is read once here and used for the whole call.
            var network = this.GetNetwork();
            if (measurementId == 0L || network == null)
            {
                return;
            }

            var result = network.DeleteVehicleInputs(new long[] { measurementId });
            // The selection is kept on failure, so the error message refers to an input still
            // shown as selected.
            if (result.IsValid())
            {
                this.SetSelectedMeasurement(0L);
            }

            this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924430770) : result.GetMessage());
        }

        /// <summary>
        /// Returns 0 outside analysis mode, so callers cannot pick inputs while another mode is
        /// active.
        /// </summary>
        internal long GetInputIdAt(System.Windows.Point point)
        {
            return !this.IsAnalysisMode() ? 0L : this.FindNearestInputId(point);
        }

        internal void SelectAt(System.Windows.Point point)
        {
            // This is the only caller here that passes true to FindNearestLinkPosition; all the
            // mouse handlers pass false.
            var position = this.FindNearestLinkPosition(point, true);
            var network = this.GetNetwork();
            if (network == null || position.IsNull())
            {
                this.RaiseMessage(LocalizedStrings.GetString(1924194071));
                return;
            }

            // Analysis mode is activated before selecting or adding, so the following selection is
            // shown by the input panels.
            this.PrepareAnalysis();

            // A link that already has an input gets that input selected rather than a second one
            // added.
            var id = FindMatchingInputId(position.GetPolyline().ID);
            if (id != 0)
            {
                this.SetSelectedMeasurement(id);
                this.RaiseMessage(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924194153), position.GetPolyline().ID, id));
            }
            else
            {
                this.AddVehicleInputAt(network, position);
            }
        }

        private void UpdateHoverInfo(System.Windows.Point point)
        {
            var id = this.FindNearestInputId(point);
            // The preview target is cleared and labels turned on first, so only the empty-link
            // case below sets a target.
            this.editState.targetElement = default(PolylinePosition);
            this.editState.showLabels = true;
            // A marker under the pointer wins over the link test, so an input can be grabbed even
            // where its marker overlaps another link.
            if (id != 0)
            {
                this.map.Cursor = Cursors.Hand;
                this.measurementHint = LocalizedStrings.GetString(1924210852) + id + LocalizedStrings.GetString(1924210819);
            }
            else
            {
                var position = this.FindNearestLinkPosition(point, false);
                if (position.IsNull())
                {
                    this.map.Cursor = Cursors.Arrow;
                    this.measurementHint = null;
                }
                else if (!(position.GetPolyline() is LinkGeometry))
                {
                    this.map.Cursor = this.GetDefaultCursor();
                    this.measurementHint = LocalizedStrings.GetString(1924292722);
                }
                else
                {
                    var existingId = this.FindMatchingInputId(position.GetPolyline().ID);
                    if (existingId != 0)
                    {
                        this.map.Cursor = Cursors.Hand;
                        this.measurementHint = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924210903), position.GetPolyline().ID, existingId);
                    }
                    else
                    {
                        this.map.Cursor = Cursors.Cross;
                        // A preview target at distance 0 shows where a new input would be placed,
                        // and only on links that have none yet.
                        this.editState.targetElement = new PolylinePosition(position.GetPolyline(), 0.0, 0.0);
                        this.measurementHint = GetLinkLabel(position.GetPolyline(), 0L) + LocalizedStrings.GetString(1924210729);
                    }
                }
            }

            this.RefreshView();
        }

        private void UpdateInputHover(System.Windows.Point point)
        {
            var position = this.FindNearestLinkPosition(point, false);
            // Off every link the drag is flagged as locked; a drop there deletes the input.
            this.editState.isLocked = position.IsNull();
            // Labels are shown only over a LinkGeometry, and the following branch reuses this flag
            // to tell non-link polylines apart.
            this.editState.showLabels = (!position.IsNull() && position.GetPolyline() is LinkGeometry);
            this.editState.targetElement = ((!position.IsNull()) ? new PolylinePosition(position.GetPolyline(), 0.0, 0.0) : default(PolylinePosition));
            if (position.IsNull())
            {
                this.map.Cursor = Cursors.Arrow;
                // The status text names the dragged input id and warns about the drop result off
                // any link.
                this.measurementHint = LocalizedStrings.GetString(1924210784) + this.measurementId + LocalizedStrings.GetString(1924545334);
            }
            else if (!this.editState.showLabels)
            {
                this.map.Cursor = this.GetDefaultCursor();
                this.measurementHint = LocalizedStrings.GetString(1924292722);
            }
            else
            {
                this.map.Cursor = Cursors.SizeAll;
                this.measurementHint = LocalizedStrings.GetString(1924210761) + this.measurementId + LocalizedStrings.GetString(1924211092) + GetLinkLabel(position.GetPolyline(), 0L) +
                             LocalizedStrings.GetString(1924545334);
            }

            this.RefreshView();
        }

        /// <summary>
        /// Restores the hover state to its resting values: no target, labels on, not locked, no
        /// status text.
        /// </summary>
        private void ClearHoverSelection()
        {
            this.editState.targetElement = default(PolylinePosition);
            this.editState.showLabels = true;
            this.editState.isLocked = false;
            this.measurementHint = null;
        }

        private void UpdateSelectedRoad()
        {
            // The road comes from GetRoadForVehicleInput, so an id of 0 or an unknown id gives
            // null.
            this.editState.targetLink = this.IsAnalysisMode() || measurementId != 0L ? this.GetRoadForVehicleInput(measurementId, out _) : null;
        }

        /// <summary>
        /// Returns false outside analysis mode; with no preview target it hides the details panel
        /// but still returns true, since the mode owns the panel.
        /// </summary>
        private bool ShowRoadDetails()
        {
            if (!this.IsAnalysisMode())
            {
                return false;
            }

            var position = editState.targetElement;
            if (position.IsNull() || this.GetNetwork() == null)
            {
                this.InfoBorder.Visibility = Visibility.Collapsed;
                return true;
            }

            // The title tells dragging over a link (with the dragged input id) from dragging over
            // something else, and uses a third title when not dragging.
            this.LinkTitleText.Text = this.isMeasurementHover
                ? this.editState.showLabels ? LocalizedStrings.GetString(1924293332) + this.measurementId : LocalizedStrings.GetString(1924211172)
                : LocalizedStrings.GetString(1924211084);
            this.LinkTypeText.Text = ((position.GetPolyline() is SegmentProfile) ? LocalizedStrings.GetString(1924186411) : LocalizedStrings.GetString(1924186426));
            // The label is the link id alone when its name is empty or whitespace, otherwise the
            // id, a separator and the name.
            this.CountText.Text = string.IsNullOrWhiteSpace(position.GetPolyline().Name)
                ? position.GetPolyline().ID.ToString(CultureInfo.CurrentCulture)
                : position.GetPolyline().ID.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924562068) + position.GetPolyline().Name;
            this.LinkLabelText.Text = LocalizedStrings.GetString(1924403429);
            this.LinkLengthText.Text = LocalizedStrings.GetString(1924421901);
            this.DetailTitleText.Visibility = Visibility.Visible;
            this.DetailValueText.Visibility = Visibility.Visible;
            this.DetailTitleText.Text = LocalizedStrings.GetString(1924202336);
            this.DetailValueText.Text = position.GetPolyline().NumofLanes.ToString(CultureInfo.CurrentCulture);
            this.InfoBorder.Visibility = Visibility.Visible;
            // The panel is positioned only after its texts are set, so its placement can use the
            // filled-in size.
            this.PositionInfoPanel();
            return true;
        }

        private bool ShowInputDetails()
        {
            if (!this.IsAnalysisMode())
            {
                return false;
            }

            this.statusBorder.Visibility = Visibility.Visible;
            var road = this.GetRoadForVehicleInput(measurementId, out var vehicleInput);
            // If the input's road cannot be found, the title falls back to the input's own LinkID.
            this.tooltipTitle.Text = vehicleInput == null
                ? LocalizedStrings.GetString(1924610707)
                : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924211136), measurementId, road?.ID ?? vehicleInput.LinkID);
            // Pending status text from hover or drag wins over the default subtitle.
            this.NodeSubtitleText.Text = measurementHint ?? (vehicleInput == null ? LocalizedStrings.GetString(1924211233) : LocalizedStrings.GetString(1924210988));
            return true;
        }

        /// <summary>
        /// A missing, empty or whitespace-only maps key counts as no key.
        /// </summary>
        internal static bool HasGeoapifyKey()
        {
            return !string.IsNullOrWhiteSpace(VHelper.Properties.Settings.Default.GeoapifyMapsKey);
        }

        internal bool IsOverlayVisible()
        {
            return this.overlayVisible;
        }

        private void SetOverlayVisible(bool visible)
        {
            this.overlayVisible = visible;
        }

        internal bool IsMapLayerVisible()
        {
            return this.mapLayerVisible;
        }

        private void SetMapLayerVisible(bool visible)
        {
            this.mapLayerVisible = visible;
        }

        internal void AddMapLayerChanged(System.EventHandler handler)
        {
            var fieldReference = mapLayerChanged;
            EventHandler value;
            EventHandler comparand;
            do
            {
                comparand = fieldReference;
                value = (EventHandler)Delegate.Combine(comparand, handler);
                fieldReference = Interlocked.CompareExchange(ref this.mapLayerChanged, value, comparand);
            } while (fieldReference != comparand);
        }

        internal void RemoveMapLayerChanged(System.EventHandler handler)
        {
            var fieldReference = mapLayerChanged;
            EventHandler value;
            EventHandler comparand;
            do
            {
                comparand = fieldReference;
                value = (EventHandler)Delegate.Remove(comparand, handler);
                fieldReference = Interlocked.CompareExchange(ref this.mapLayerChanged, value, comparand);
            } while (fieldReference != comparand);
        }

        /// <summary>
        /// Returns the view to its resting state: overlay off, map layer on, all side panels
        /// collapsed and no map layer chosen.
        /// </summary>
        internal void ResetToDefaultView()
        {
            SetOverlayVisible(false);
            SetMapLayerVisible(true);
            this.DisableRoutingOverlay();
            detailsPanel.Visibility = Visibility.Collapsed;
            this.CollapseLayerMenuPanel();
            legendPanel.Visibility = Visibility.Collapsed;
            this.CollapseSearchPanel();
            SetMapLayer(null);
        }

        internal void SetMapLayer(string layerName)
        {
            // The named layer that depends on the maps key falls back to no layer when no key is
            // set.
            if (layerName == LocalizedStrings.GetString(1924211616) && !HasGeoapifyKey())
            {
                layerName = null;
            }

            // First throws InvalidOperationException when no menu item has this text, so the name
            // must match a layer in the menu.
            this.map.MapLayer = string.IsNullOrEmpty(layerName)
                ? null
                : mapLayersMenu.MapLayers.First((MapLayerItem item) => item.Text == layerName)
                    .Layer;
            if (this.map.MapLayer != null)
            {
                this.map.MapLayer.Visibility = Visibility.Visible;
            }

            // The background is set again whether or not a layer was chosen, so it shows when the
            // layer is null.
            this.map.Background = backgroundBrush;
        }

        /// <summary>
        /// Copies center, zoom and heading from the other view, writing each only if it differs, so
        /// values that already match are not set again.
        /// </summary>
        internal void SyncViewWith(RouteEditorControl other)
        {
            // The flag is raised for the whole copy and lowered in finally, so it never stays set
            // even if a setter throws.
            isSyncingView = true;
            try
            {
                var location = this.map.Center;
                if (location.Latitude != other.map.Center.Latitude ||
                    location.Longitude != other.map.Center.Longitude)
                {
                    // A new Location is built from the other view's coordinates, so the two maps
                    // do not share one center object.
                    this.map.Center = new Location(other.map.Center.Latitude, other.map.Center.Longitude);
                }

                var zoomLevel = this.map.ZoomLevel;
                var zoomLevel2 = other.map.ZoomLevel;
                if (zoomLevel != zoomLevel2)
                {
                    this.map.ZoomLevel = other.map.ZoomLevel;
                }

                var heading = this.map.Heading;
                var heading2 = other.map.Heading;
                if (heading != heading2)
                {
                    this.map.Heading = other.map.Heading;
                }
            }
            finally
            {
                isSyncingView = false;
            }
        }

        public bool IsPlaying()
        {
            return this.rectangleSelector.IsSelecting();
        }

        /// <summary>
        /// Uses the same lock-free compare-and-retry loop as the other event add methods.
        /// </summary>
        public void AddStateChanged(System.EventHandler handler)
        {
            var eventHandler = this.stateChanged;
            EventHandler value;
            EventHandler comparand;
            do
            {
                comparand = eventHandler;
                value = (EventHandler)Delegate.Combine(comparand, handler);
                eventHandler = Interlocked.CompareExchange(ref this.stateChanged, value, comparand);
            } while (eventHandler != comparand);
        }

        /// <summary>
        /// Retries until the removal is applied to the handler list read most recently.
        /// </summary>
        public void RemoveStateChanged(System.EventHandler handler)
        {
            var eventHandler = stateChanged;
            EventHandler value;
            EventHandler comparand;
            do
            {
                comparand = eventHandler;
                value = (EventHandler)Delegate.Remove(comparand, handler);
                eventHandler = Interlocked.CompareExchange(ref this.stateChanged, value, comparand);
            } while (eventHandler != comparand);
        }
    }
}
