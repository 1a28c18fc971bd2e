/*
 * Handles pointer and keyboard editing on the network map. It selects an object named by a
 * validation result, drags a point object along its link to a new distance, moves a whole link by
 * an offset, and drags one link vertex to a new spot or onto another vertex. Drag state lives in
 * fields and in the shared editState, which RefreshView draws from. Each begin method captures the
 * mouse, each update acts only after the pointer has moved 5 pixels, and each end method copies
 * the state, clears it, then commits through GetNetwork(). Status and info text is rebuilt from
 * the same editState.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VHelper;

namespace Views {
public sealed partial class RouteEditorControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
{
            /// <summary>
            /// Tests the payload against each known object type in turn, and the first type that
            /// matches supplies the ID. A payload of none of these types leaves the ID at 0. The
            /// object becomes active only when the result is valid and the ID is non-zero, so a
            /// valid result with an unrecognised payload only reports its message.
            /// </summary>
            private void SelectFeature(SignalTargetKind kind, ValidationResult result)
            {
                long payloadId;
                switch (result.GetPayload())
                {
                    case global::VHelper.VISSIMStopSign stopSign:
                        payloadId = stopSign.ID;
                        break;
                    default:
                        switch (result.GetPayload())
                        {
                            case global::VHelper.VISSIMSignalHead signalHead:
                                payloadId = signalHead.ID;
                                break;
                            default:
                                switch (result.GetPayload())
                                {
                                    case LaneSegment segment:
                                        payloadId = segment.ID;
                                        break;
                                    default:
                                        switch (result.GetPayload())
                                        {
                                            case LaneSpeedRecord speedRecord:
                                                payloadId = speedRecord.ID;
                                                break;
                                            default:
                                                switch (result.GetPayload())
                                                {
                                                    case Detector detector:
                                                        payloadId = detector.ID;
                                                        break;
                                                    default:
                                                        switch (result.GetPayload())
                                                        {
                                                            case LinkConnector connector:
                                                                payloadId = connector.ID;
                                                                break;
                                                            default:
                                                                switch (result.GetPayload())
                                                                {
                                                                    case LanePosition lanePosition:
                                                                        payloadId = lanePosition.ID;
                                                                        break;
                                                                    default:
                                                                        switch (result.GetPayload())
                                                                        {
                                                                            case VISSIMParkingLot parkingLot:
                                                                                payloadId = parkingLot.ID;
                                                                                break;
                                                                            default:
                                                                                switch (result.GetPayload())
                                                                                {
                                                                                    case LaneRecord laneRecord:
                                                                                        payloadId = laneRecord.ID;
                                                                                        break;
                                                                                    default:
                                                                                        // The LaneInfo ID goes into a nullable so that a
                                                                                        // payload that is not a LaneInfo can fall through to
                                                                                        // the decision check below.
                                                                                        int? laneInfoId;
                                                                                        switch (result.GetPayload())
                                                                                        {
                                                                                            case LaneInfo laneInfo:
                                                                                                laneInfoId = laneInfo.ID;
                                                                                                break;
                                                                                            default:
                                                                                                laneInfoId = null;
                                                                                                break;
                                                                                        }
                                                                                        if (laneInfoId == null)
                                                                                        {
                                                                                            switch (result.GetPayload())
                                                                                            {
                                                                                                case VISSIMVehicleAttributeDecision decision:
                                                                                                    payloadId = decision.ID;
                                                                                                    break;
                                                                                                default:
                                                                                                    payloadId = 0L;
                                                                                                    break;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            payloadId = laneInfoId.GetValueOrDefault();
                                                                                        }
                                                                                        break;
                                                                                }
                                                                                break;
                                                                        }
                                                                        break;
                                                                }
                                                                break;
                                                        }
                                                        break;
                                                }
                                                break;
                                        }
                                        break;
                                }
                                break;
                        }
                        break;
                }
                long id = payloadId;
                // An ID of 0 means no match, so it is treated like a failed result even when
                // IsValid is true.
                if (result.IsValid() && id != 0L)
                {
                    SetActiveObject(kind, id);
                    // A successful selection appends an extra localized suffix to the result
                    // message; a failure shows the message alone.
                    RaiseMessage(string.Concat(result.GetMessage(), LocalizedStrings.GetString(1924430770)));
                }
                else
                {
                    RaiseMessage(result.GetMessage());
                }
            }

            /// <summary>
            /// Builds a SelectionRequest and queues its LoadVehicleTime on the dispatcher, so it
            /// runs after the current input handler returns. Nothing is queued when either network
            /// accessor returns null, when GetLayer has no layer for the kind, or when that layer's
            /// factory yields null for the id.
            /// </summary>
            internal void RequestSelection(SignalTargetKind kind, long id)
            {
                SelectionRequest request = new SelectionRequest();
                request.Owner = this;
                request.Kind = kind;
                if (GetNetwork() == null || GetNetwork2() == null)
                {
                    return;
                }

                // With no layer, the null-conditional leaves Source null, and the next check turns
                // that into an early return.
                request.Source = GetLayer(request.Kind)?.awhTupleFactory.Invoke(id);
                if (request.Source == null)
                {
                    return;
                }
                Dispatcher.BeginInvoke(new Action(request.LoadVehicleTime), Array.Empty<object>());
            }

            /// <summary>
            /// Starts a distance drag at the link position nearest the click. With no nearby link
            /// it reports a message built around the selected kind's name and returns false, so the
            /// caller can handle the press some other way. EndCapture runs before the new start
            /// state is stored. agly starts false so small jitter is not taken as a drag.
            /// ShowDragDistance with the start's own distance draws a zero-length span at once.
            /// </summary>
            private bool TryBeginDistanceDrag(System.Windows.Input.MouseButtonEventArgs e)
            {
                int lane;
                PolylinePosition position = GetNearestPosition(e.GetPosition(hitTester), out lane);
                if (position.IsNull())
                {
                    RaiseMessage(LocalizedStrings.GetString(1924186354) + GetKindName(GetSelectedKind()) + LocalizedStrings.GetString(1924186278));
                    return false;
                }

                EndCapture();
                lastKind = GetSelectedKind();
                dragStartHit = position;
                dragStartLane = lane;
                // The origin is taken in map coordinates, while the hit uses hitTester
                // coordinates. The 5-pixel threshold in UpdateDistanceDrag is measured against
                // this map point.
                dragOrigin = e.GetPosition(map);
                isDragActive = false;
                map.CaptureMouse();
                Focus();
                ShowDragDistance(position.Distance);
                return true;
            }

            /// <summary>
            /// Reads dragOrigin.Value, so it must only run while a distance drag is active. Once
            /// the pointer has moved 5 pixels from the origin, agly stays true until ClearDrag.
            /// Before that, moves change nothing.
            /// </summary>
            private void UpdateDistanceDrag(System.Windows.Input.MouseEventArgs e, System.Windows.Point position)
            {
                if (!isDragActive && (e.GetPosition(map) - dragOrigin.Value).Length >= 5.0)
                {
                    isDragActive = true;
                }

                if (!isDragActive || !hitTester.TryMapToContent(position, out Point contentPoint))
                {
                    return;
                }

                // The pointer is projected onto the start link's polyline, not onto whatever link
                // lies under it, so the object stays on its link and in lane aglw for the whole
                // drag.
                PolylinePosition projected = PolylinePosition.Project(dragStartHit.GetPolyline(), contentPoint);
                if (!projected.IsNull())
                {
                    ShowDragDistance(projected.Distance);
                }
            }

            /// <summary>
            /// The span always runs from the smaller of the two distances. For example, a start of
            /// 40 and a current distance of 25 put the marker at 25 with a threshold of 15. agmm
            /// keeps the latest distance for TryEndDistanceDrag to commit.
            /// </summary>
            private void ShowDragDistance(double distance)
            {
                double start = Math.Min(dragStartHit.Distance, distance);
                editState.markerElement = new PolylinePosition(dragStartHit.GetPolyline(), start, 0.0);
                editState.repeatCount = dragStartLane;
                editState.threshold = Math.Abs(distance - dragStartHit.Distance);
                cachedScale = distance;
                // The status text names the kind, the start link and the lane captured at drag
                // start.
                statusLabel = LocalizedStrings.GetString(1924186165) + GetKindName(lastKind) + LocalizedStrings.GetString(1924588622) + GetLinkLabel(dragStartHit.GetPolyline(), 0L) + LocalizedStrings.GetString(1924268632) + dragStartLane.ToString(global::System.Globalization.CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924545334);
                RefreshView();
            }

            /// <summary>
            /// Returns false when no distance drag is active. Start, lane and distance are copied
            /// before ClearDrag resets them. If the pointer never passed the 5-pixel threshold, the
            /// start's own distance is used, so a plain click places the object at the clicked
            /// spot.
            /// </summary>
            private bool TryEndDistanceDrag(System.Windows.Input.MouseButtonEventArgs e)
            {
                if (!(dragOrigin != null))
                {
                    return false;
                }

                PolylinePosition start = dragStartHit;
                int lane = dragStartLane;
                double distance = (isDragActive ? cachedScale : start.Distance);
                ClearDrag();
                e.Handled = true;
                // aglk is set before the placement is applied.
                isHintVisible = true;
                ApplyPlacementWithOffset(lastKind, start, lane, distance);
                return true;
            }

            /// <summary>
            /// Does nothing when no distance drag is active. Otherwise it clears the origin and
            /// start hit, releases the capture only if map still holds it, and clears the preview
            /// fields and aglt through ResetEditState.
            /// </summary>
            private void ClearDrag()
            {
                if (!(dragOrigin != null))
                {
                    return;
                }

                dragOrigin = null;
                dragStartHit = default(PolylinePosition);
                if (map.IsMouseCaptured)
                {
                    map.ReleaseMouseCapture();
                }

                ResetEditState();
                RefreshView();
            }

            /// <summary>
            /// Handles three cases. Over an existing item it shows a hand cursor and a status with
            /// the item's id. Near a link it shows a cross cursor and a zero-length marker at the
            /// nearest position and lane. Elsewhere it shows an arrow and clears the status.
            /// </summary>
            private void UpdateHoverStatus(System.Windows.Point point)
            {
                long id = HitTestItem(point);
                // The marker is cleared first, so the item case leaves no stale marker from an
                // earlier move.
                editState.markerElement = default(PolylinePosition);
                string text = GetKindName(GetSelectedKind());
                if (id != 0L)
                {
                    map.Cursor = global::System.Windows.Input.Cursors.Hand;
                    statusLabel = LocalizedStrings.GetString(1924186157) + text + LocalizedStrings.GetString(1924540373) + id.ToString(global::System.Globalization.CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924186138) + (IsLinkBased() ? LocalizedStrings.GetString(1924186239) : LocalizedStrings.GetString(1924545334));
                    RefreshView();
                    return;
                }

                PolylinePosition position = GetNearestPosition(point, out int lane);
                if (position.IsNull())
                {
                    map.Cursor = global::System.Windows.Input.Cursors.Arrow;
                    statusLabel = null;
                }
                else
                {
                    map.Cursor = global::System.Windows.Input.Cursors.Cross;
                    editState.markerElement = position;
                    editState.repeatCount = lane;
                    editState.threshold = 0.0;
                    // The status is the link label and lane number, followed by a text that
                    // depends on whether the selected kind's layer is enabled.
                    statusLabel = GetLinkLabel(position.GetPolyline(), 0L) + FormatLaneNumber(lane) + ((!IsLayerEnabled(GetSelectedKind())) ? LocalizedStrings.GetString(1924186206) + text + LocalizedStrings.GetString(1924186556) : LocalizedStrings.GetString(1924186531) + text + LocalizedStrings.GetString(1924545334));
                }

                RefreshView();
            }

            /// <summary>
            /// Previews where the selected item aglp would land. isVisible is set when there is no
            /// nearby position.
            /// </summary>
            private void UpdateMoveStatus(System.Windows.Point point)
            {
                PolylinePosition position = GetNearestPosition(point, out int lane);
                editState.isVisible = position.IsNull();
                RenderedItem? item = FindItemById(GetSelectedKind(), currentItemId);
                // The value read from speed is used as the item's extent along the link. A missing
                // item counts as 0.
                double itemLength = item == null ? 0.0 : item.GetValueOrDefault().speed;
                // The start is the pointer distance minus aglu, clamped so the item stays within
                // the link. For example, with a link of 100, an extent of 20, a pointer at 95 and
                // aglu 5: Min(90, 80) = 80, then Max(0, 80) = 80, giving a span of 80 to 100. With
                // no position or a zero extent, the raw position is used.
                editState.markerElement = ((position.IsNull() || itemLength <= 0.0) ? position : new PolylinePosition(position.GetPolyline(), Math.Max(0.0, Math.Min(position.Distance - dragDistance, position.GetPolyline().Length - itemLength)), 0.0));
                editState.repeatCount = lane;
                // The span length is capped at the link length, so an item longer than the link
                // fills it exactly.
                editState.threshold = (position.IsNull() ? 0.0 : Math.Min(itemLength, position.GetPolyline().Length));
                string text = GetKindName(GetSelectedKind()) + LocalizedStrings.GetString(1924540373) + currentItemId.ToString(global::System.Globalization.CultureInfo.CurrentCulture);
                if (position.IsNull())
                {
                    map.Cursor = global::System.Windows.Input.Cursors.Arrow;
                    statusLabel = LocalizedStrings.GetString(1924186598) + text + LocalizedStrings.GetString(1924545334);
                }
                else
                {
                    map.Cursor = global::System.Windows.Input.Cursors.SizeAll;
                    statusLabel = LocalizedStrings.GetString(1924186585) + text + LocalizedStrings.GetString(1924554000) + GetLinkLabel(position.GetPolyline(), 0L) + FormatLaneNumber(lane) + LocalizedStrings.GetString(1924545334);
                }

                RefreshView();
            }

            /// <summary>
            /// A lane below 1 gives an empty string, so callers can concatenate the result without
            /// a check. Lane 2 gives the localized prefix followed by "2".
            /// </summary>
            private static string FormatLaneNumber(int lane)
            {
                if (lane >= 1)
                {
                    return LocalizedStrings.GetString(1924268632) + lane.ToString(global::System.Globalization.CultureInfo.CurrentCulture);
                }

                return string.Empty;
            }

            /// <summary>
            /// Clears only the preview fields and aglt. sourceElement, laneIndex, length and the
            /// vertex indices are left as they are.
            /// </summary>
            private void ResetEditState()
            {
                editState.markerElement = default(PolylinePosition);
                editState.repeatCount = 0;
                editState.threshold = 0.0;
                editState.isVisible = false;
                statusLabel = null;
            }

            /// <summary>
            /// If the active id no longer matches an item of kind aglo, for example after that item
            /// is removed, the active object is reset to 0.
            /// </summary>
            private void RestoreSelection()
            {
                if (currentItemId != 0L && FindItemById(currentKind, currentItemId) == null)
                {
                    SetActiveObject(currentKind, 0L);
                }
            }

            /// <summary>
            /// Copies the active item's link position, lane and extent into editState so the
            /// selection is drawn. An id of 0, a missing item or a road that cannot be found leaves
            /// a default position, lane 0 and length 0.
            /// </summary>
            private void ApplySelectionState()
            {
                global::System.Nullable<RenderedItem> item = ((!(currentItemId == 0L)) ? FindItemById(currentKind, currentItemId) : default(RenderedItem?));
                LinkModel link = ((!item.HasValue) ? null : GetNetwork2().GetRoad(item.GetValueOrDefault().vehicleId));
                editState.sourceElement = ((link == null) ? default(PolylinePosition) : new PolylinePosition(link, item.GetValueOrDefault().position, 0.0));
                editState.laneIndex = (item.HasValue ? item.GetValueOrDefault().laneIndex : 0);
                editState.length = (item.HasValue ? item.GetValueOrDefault().speed : 0.0);
                // The highlight brush follows the selected kind when an object is selected, and
                // kind aglo otherwise.
                editState.highlightBrush = GetLayerBrush(HasSelectedObject() ? GetSelectedKind() : currentKind);
            }

            /// <summary>
            /// Returns false when nothing is selected, so the caller can fall back to another
            /// panel. It returns true otherwise, even when it only hides the panel because there is
            /// no marker or no network.
            /// </summary>
            private bool RefreshLinkInfo()
            {
                if (!HasSelectedObject())
                {
                    return false;
                }

                PolylinePosition marker = editState.markerElement;
                if (marker.IsNull() || GetNetwork() == null)
                {
                    InfoBorder.Visibility = System.Windows.Visibility.Collapsed;
                    return true;
                }

                string text = GetKindName(GetSelectedKind());
                // The title depends on agls: with it set, the title includes the kind and aglp;
                // without it, only the kind.
                LinkTitleText.Text = (isDragging ? (LocalizedStrings.GetString(1924280327) + text + LocalizedStrings.GetString(1924540373) + currentItemId.ToString(global::System.Globalization.CultureInfo.CurrentCulture)) : (LocalizedStrings.GetString(1924509239) + text));
                // A span longer than zero adds its length and unit label to the title.
                if (editState.threshold > 0.0)
                {
                    global::System.Windows.Controls.TextBlock titleBlock = LinkTitleText;
                    string[] parts = new string[6];
                    parts[0] = LinkTitleText.Text;
                    parts[1] = LocalizedStrings.GetString(1924542309);
                    int valueIndex = 2;
                    double threshold = editState.threshold;
                    int unit;
                    // A null network counts as not 1 through the null-conditional, so metric units
                    // are used.
                    if (GetNetwork2()?.ShortDistanceUnit != 1)
                    {
                        unit = 0;
                    }
                    else
                    {
                        unit = 1;
                    }

                    // The length is converted only when the unit flag is 1. The number format
                    // comes from a localized string.
                    parts[valueIndex] = UnitConverter.FromMetersIfImperial(threshold, unit).ToString(LocalizedStrings.GetString(1924584663), global::System.Globalization.CultureInfo.CurrentCulture);
                    parts[3] = LocalizedStrings.GetString(1924540373);
                    int labelIndex = 4;
                    if (GetNetwork2()?.ShortDistanceUnit != 1)
                    {
                        unit = 0;
                    }
                    else
                    {
                        unit = 1;
                    }

                    parts[labelIndex] = UnitConverter.ShortDistanceLabel(unit);
                    parts[5] = LocalizedStrings.GetString(1924186422);
                    titleBlock.Text = string.Concat(parts);
                }

                // SegmentProfile links get a different type label from ordinary links.
                LinkTypeText.Text = ((marker.GetPolyline() is SegmentProfile) ? LocalizedStrings.GetString(1924186411) : LocalizedStrings.GetString(1924186426));
                // A blank or whitespace name shows the ID alone. Otherwise the ID, a separator and
                // the name are shown.
                CountText.Text = (string.IsNullOrWhiteSpace(marker.GetPolyline().Name) ? marker.GetPolyline().ID.ToString(global::System.Globalization.CultureInfo.CurrentCulture) : (marker.GetPolyline().ID.ToString(global::System.Globalization.CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924562068) + marker.GetPolyline().Name));
                LinkLabelText.Text = LocalizedStrings.GetString(1924403429);
                int distanceUnit;
                if (GetNetwork2()?.ShortDistanceUnit != 1)
                {
                    distanceUnit = 0;
                }
                else
                {
                    distanceUnit = 1;
                }

                // The marker's start distance is shown in the same unit rule as the span above.
                LinkLengthText.Text = UnitConverter.FromMetersIfImperial(marker.Distance, distanceUnit).ToString(LocalizedStrings.GetString(1924584663), global::System.Globalization.CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924540373) + UnitConverter.ShortDistanceLabel(distanceUnit);
                DetailTitleText.Visibility = System.Windows.Visibility.Visible;
                DetailValueText.Visibility = System.Windows.Visibility.Visible;
                DetailTitleText.Text = LocalizedStrings.GetString(1924186375);
                // A lane of 1 or more shows that lane number, a separator and the link's lane
                // count. Lane 0 shows only a prefix and the lane count.
                if (editState.repeatCount >= 1)
                {
                    DetailValueText.Text = editState.repeatCount.ToString(global::System.Globalization.CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924530603) + marker.GetPolyline().NumofLanes.ToString(global::System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    DetailValueText.Text = LocalizedStrings.GetString(1924597041) + marker.GetPolyline().NumofLanes.ToString(global::System.Globalization.CultureInfo.CurrentCulture);
                }

                InfoBorder.Visibility = System.Windows.Visibility.Visible;
                PositionInfoPanel();
                return true;
            }

            /// <summary>
            /// Returns false when nothing is selected. The item is looked up only when the active
            /// kind equals the selected kind and aglp is non-zero.
            /// </summary>
            private bool RefreshNodeInfo()
            {
                if (!HasSelectedObject())
                {
                    return false;
                }

                statusBorder.Visibility = System.Windows.Visibility.Visible;
                string text = GetKindName(GetSelectedKind());
                global::System.Nullable<RenderedItem> item = ((currentKind != GetSelectedKind() || currentItemId == 0L) ? default(RenderedItem?) : FindItemById(GetSelectedKind(), currentItemId));
                // Without an item, the header is the kind label with its first letter upper-cased,
                // which needs a non-empty label. With an item, the format gets the kind name split
                // into an upper-cased first letter and the rest, the item's timestamp, its
                // vehicleId, and a lane suffix only when laneIndex is 1 or more.
                tooltipTitle.Text = ((!item.HasValue) ? (char.ToUpperInvariant(GetKindLabel(GetSelectedKind())[0]) + GetKindLabel(GetSelectedKind()).Substring(1)) : string.Format(global::System.Globalization.CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924186379), char.ToUpperInvariant(text[0]), text.Substring(1), item.Value.timestamp, item.Value.vehicleId, (item.Value.laneIndex >= 1) ? (LocalizedStrings.GetString(1924558216) + item.Value.laneIndex.ToString(global::System.Globalization.CultureInfo.CurrentCulture)) : string.Empty));
                // A status set by hover or drag in aglt takes precedence. Otherwise the hint
                // depends on whether an item exists, whether the mode is link-based, and whether
                // the layer is enabled.
                NodeSubtitleText.Text = statusLabel ?? (item.HasValue ? (LocalizedStrings.GetString(1924186476) + (IsLinkBased() ? LocalizedStrings.GetString(1924186789) : LocalizedStrings.GetString(1924186433)) + LocalizedStrings.GetString(1924186779)) : ((!IsLayerEnabled(GetSelectedKind())) ? (LocalizedStrings.GetString(1924202309) + text + LocalizedStrings.GetString(1924186851)) : (LocalizedStrings.GetString(1924186354) + text + LocalizedStrings.GetString(1924186851))) + LocalizedStrings.GetString(1924186828));
                return true;
            }

            /// <summary>
            /// Registers the layout-change handler with AppState and the control's Loaded and
            /// Unloaded handlers.
            /// </summary>
            private void SubscribeEvents()
            {
                AppState.AddChangedHandler(OnLayoutChanged);
                Loaded += OnLoaded2;
                Unloaded += OnUnloaded;
            }

            /// <summary>
            /// Any layout change ends link and vertex drags and sets targetIndex to -1, so no
            /// vertex stays highlighted.
            /// </summary>
            private void OnLayoutChanged(object sender, EventArgs e)
            {
                ClearAllDrags();
                editState.targetIndex = -1;
                RefreshView();
            }

            /// <summary>
            /// Link edit mode is recognised by the type of the active mode handler. Link moves,
            /// vertex edits and the Delete and Escape keys depend on it.
            /// </summary>
            internal bool IsConnectorActive()
            {
                return activeModeHandler is LinkEditMode;
            }

            /// <summary>
            /// Activates rootConnector's mode.
            /// </summary>
            internal void RunPrimaryCommand()
            {
                rootConnector.Activate();
            }

            /// <summary>
            /// Deactivates rootConnector's mode. Escape reaches this when no drag is active.
            /// </summary>
            internal void RunSecondaryCommand()
            {
                rootConnector.Deactivate();
            }

            /// <summary>
            /// The selected link id is stored in hitTester's ticks by SelectFeatureById. It returns
            /// null when the id is 0, the map layer is visible, or link edit mode is not active.
            /// </summary>
            private LinkModel GetSelectedLink()
            {
                long id = hitTester.GetTicks();
                return (id == 0L || IsMapLayerVisible() || !IsConnectorActive()) ? null : GetNetwork2()?.GetRoad(id);
            }

            private bool IsVertexSelected()
            {
                return editState.selectedIndex >= 0;
            }

            /// <summary>
            /// Checks every vertex that NetworkEditor accepts and that maps to a point, and keeps
            /// the closest within 7 pixels. The &lt;= test lets a later vertex at the same distance
            /// win. For example, vertices at 3 and 6 pixels return the first. It returns -1 when
            /// there is no link or no vertex in range.
            /// </summary>
            private int FindNearestVertex(System.Windows.Point point)
            {
                Point screenPoint = default(Point);
                LinkModel link = GetSelectedLink();
                if (link?.GetPolyline() == null)
                {
                    return -1;
                }

                int nearest = -1;
                double bestDistance = 7.0;
                int index = 0;
                while (index < link.GetPolyline().Count)
                {
                    if (NetworkEditor.IsVertexVisible(link, index) && hitTester.TryMapToContentRaw(link.GetPolyline()[index], out screenPoint))
                    {
                        double distance = (screenPoint - point).Length;
                        if (distance <= bestDistance)
                        {
                            bestDistance = distance;
                            nearest = index;
                        }
                    }
                    index++;
                }

                return nearest;
            }

            /// <summary>
            /// A press near a vertex starts a vertex drag. Otherwise the same press falls through
            /// to TryBeginLinkMove, so one press either grabs a vertex or the whole link. The
            /// anchor starts at the vertex itself, so the status shows a zero move.
            /// </summary>
            private bool TryBeginVertexDrag(System.Windows.Input.MouseButtonEventArgs e)
            {
                int index = FindNearestVertex(e.GetPosition(hitTester));
                if (index < 0)
                {
                    return TryBeginLinkMove(e);
                }

                Focus();
                editState.selectedIndex = index;
                editState.anchorPoint = GetSelectedLink().GetPolyline()[index];
                lastPanPoint = e.GetPosition(map);
                isMovingLink = false;
                map.CaptureMouse();
                e.Handled = true;
                BuildVertexStatus();
                RefreshView();
                return true;
            }

            /// <summary>
            /// Sends moves to the active gesture. A link move goes to UpdateLinkMove, and a vertex
            /// drag snaps or follows the pointer. With neither active, it runs hover highlighting.
            /// Returning true means the move was consumed.
            /// </summary>
            private bool UpdateVertexDrag(System.Windows.Input.MouseEventArgs e)
            {
                Point position = e.GetPosition(hitTester);
                if (movingLink != null)
                {
                    UpdateLinkMove(e, position);
                    return true;
                }

                if (IsVertexSelected())
                {
                    if (lastPanPoint != null && (e.GetPosition(map) - lastPanPoint.Value).Length >= 5.0)
                    {
                        isMovingLink = true;
                    }

                    if (isMovingLink && hitTester.TryMapToContent(position, out Point point))
                    {
                        // After the threshold, the dragged vertex snaps to another vertex within 7
                        // pixels; hoverIndex is -1 when none is in range.
                        editState.hoverIndex = RouteRenderer.FindClosestVertexIndex(GetSelectedLink(), editState.selectedIndex, position, 7.0, TryGetMapPoint);
                        // When snapped, the anchor is that vertex's point. Otherwise it follows
                        // the pointer's content point.
                        editState.anchorPoint = ((editState.hoverIndex >= 0) ? GetSelectedLink().GetPolyline()[editState.hoverIndex] : point);
                        BuildVertexStatus();
                        RefreshView();
                    }
                    return true;
                }

                // Hover highlighting is skipped while the left button is down without a drag, or
                // when no link is selected.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed || GetSelectedLink() == null)
                {
                    return false;
                }

                int index = FindNearestVertex(position);
                // The view is redrawn only when the highlighted vertex changes, not on every move.
                if (index != editState.targetIndex)
                {
                    editState.targetIndex = index;
                    RefreshView();
                }

                if (index < 0)
                {
                    return false;
                }

                map.Cursor = global::System.Windows.Input.Cursors.SizeAll;
                return true;
            }

            /// <summary>
            /// A link move takes priority. Indexes and the anchor are copied before ClearAllDrags
            /// resets them. A drag that passed the threshold merges the vertex onto hoverIndex when
            /// snapped, and otherwise moves it to the anchor.
            /// </summary>
            private bool TryEndVertexDrag(System.Windows.Input.MouseButtonEventArgs e)
            {
                if (movingLink != null)
                {
                    EndLinkMove(e);
                    return true;
                }

                if (!IsVertexSelected())
                {
                    return false;
                }

                bool moved = isMovingLink;
                LinkModel link = GetSelectedLink();
                int selectedIndex = editState.selectedIndex;
                int hoverIndex = editState.hoverIndex;
                System.Windows.Point anchor = editState.anchorPoint;
                ClearAllDrags();
                e.Handled = true;
                this.CommitVertexMove(moved, link, selectedIndex, hoverIndex, anchor);
                return true;
            }

            /// <summary>
            /// Refuses when not in link edit mode, when either network accessor is null, when the
            /// network saves as INP, or on a second click of a multi-click. SegmentProfile links
            /// and points that cannot be mapped are also refused.
            /// </summary>
            private bool TryBeginLinkMove(System.Windows.Input.MouseButtonEventArgs e)
            {
                if (!IsConnectorActive() || GetNetwork() == null || GetNetwork2() == null || GetNetwork2().SavesAsInp || e.ClickCount > 1)
                {
                    return false;
                }

                Point position = e.GetPosition(hitTester);
                PolylinePosition hit = FindNearestLinkPosition(position, false);
                if (hit.IsNull() || hit.GetPolyline() is SegmentProfile || !hitTester.TryMapToContent(position, out Point point))
                {
                    return false;
                }

                Focus();
                // Selects the grabbed link first if it is not already selected, so status and
                // preview refer to it.
                if (hitTester.GetTicks() != hit.GetPolyline().ID)
                {
                    SelectFeatureById(hit.GetPolyline().ID);
                }

                movingLink = hit.GetPolyline();
                // The content point where the link was grabbed; every later offset is measured
                // from it.
                movingLinkOffset = point;
                lastPanPoint = e.GetPosition(map);
                isMovingLink = false;
                map.CaptureMouse();
                e.Handled = true;
                return true;
            }

            /// <summary>
            /// The offset is the current content point minus the grab point. For example, grabbing
            /// at (100,50) and moving to (130,90) gives (30,40), whose length 50 goes into the
            /// status. The offset is stored in editState for the preview.
            /// </summary>
            private void UpdateLinkMove(System.Windows.Input.MouseEventArgs e, System.Windows.Point position)
            {
                if (lastPanPoint != null && (e.GetPosition(map) - lastPanPoint.Value).Length >= 5.0)
                {
                    isMovingLink = true;
                }

                if (!isMovingLink || !hitTester.TryMapToContent(position, out Point contentPoint))
                {
                    return;
                }

                Vector offset = contentPoint - movingLinkOffset;
                editState.dragOffset = offset;
                map.Cursor = global::System.Windows.Input.Cursors.SizeAll;
                linkEditStatus = string.Format(global::System.Globalization.CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924186629), movingLink.ID, FormatDistance2(offset.Length));
                RefreshView();
                RefreshTooltip();
            }

            /// <summary>
            /// The offset must be read before ClearLinkMove nulls it. A missing offset becomes a
            /// zero vector. Only a move past the threshold is committed, and a valid result appends
            /// the same success suffix as SelectFeature.
            /// </summary>
            private void EndLinkMove(System.Windows.Input.MouseButtonEventArgs e)
            {
                bool moved = isMovingLink;
                LinkModel link = movingLink;
                Vector offset = (editState.dragOffset).GetValueOrDefault();
                ClearLinkMove();
                e.Handled = true;
                this.CommitLinkMove(moved, link, offset);
            }

            /// <summary>
            /// Returns at once when no link move is active, leaving vertex-drag fields for
            /// ClearAllDrags. Setting the cursor to null lets map use its inherited cursor again.
            /// </summary>
            private void ClearLinkMove()
            {
                if (movingLink == null)
                {
                    return;
                }

                movingLink = null;
                editState.dragOffset = null;
                lastPanPoint = null;
                isMovingLink = false;
                if (map.IsMouseCaptured)
                {
                    map.ReleaseMouseCapture();
                }

                map.Cursor = null;
                linkEditStatus = null;
                RefreshView();
            }

            /// <summary>
            /// Ends a link move and then a vertex drag. With neither active it changes nothing, so
            /// layout changes and Escape can call it freely.
            /// </summary>
            private void ClearAllDrags()
            {
                ClearLinkMove();
                if (!IsVertexSelected())
                {
                    return;
                }

                editState.selectedIndex = -1;
                editState.hoverIndex = -1;
                lastPanPoint = null;
                isMovingLink = false;
                if (map.IsMouseCaptured)
                {
                    map.ReleaseMouseCapture();
                }

                linkEditStatus = null;
                RefreshView();
            }

            /// <summary>
            /// Delete with no modifiers, in link edit mode, with focus outside searchBox and no drag
            /// active, deletes the selected link. Escape in link edit mode first cancels an active
            /// drag, and runs the cancel command only when none is active. Returns true when the
            /// key was handled.
            /// </summary>
            private bool HandleKeyDown2(System.Windows.Input.KeyEventArgs e)
            {
                if (e.Key == System.Windows.Input.Key.Delete && IsConnectorActive() && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && !searchBox.IsKeyboardFocusWithin && !IsVertexSelected() && movingLink == null)
                {
                    DeleteSelected2();
                    e.Handled = true;
                    return true;
                }

                if (e.Key != System.Windows.Input.Key.Escape || !IsConnectorActive() || searchBox.IsKeyboardFocusWithin)
                {
                    return false;
                }

                if (IsVertexSelected() || movingLink != null)
                {
                    ClearAllDrags();
                }
                else
                {
                    RunSecondaryCommand();
                }

                e.Handled = true;
                return true;
            }

            /// <summary>
            /// Deletes the selected link by passing its id alone to SetItems. It reports a message
            /// when no link is selected or there is no network.
            /// </summary>
            internal void DeleteSelected2()
            {
                long id = hitTester.GetTicks();
                if (id == 0L || GetNetwork() == null)
                {
                    RaiseMessage(LocalizedStrings.GetString(1924187030));
                }
                else
                {
                    SetItems(new long[1] { id });
                }
            }

            /// <summary>
            /// Projects the click onto the link to get a distance. If the point cannot be mapped,
            /// it uses the midpoint, for example 60 on a 120 link. The network returns lane
            /// geometry or a message explaining why not. A cancelled dialog changes nothing.
            /// </summary>
            internal void OpenLinkEditor(LinkGeometry link, System.Windows.Point position)
            {
                this.OpenLinkEditorAside(link, position);
            }

            /// <summary>
            /// Converts the screen point to content coordinates. Nothing happens if the point
            /// cannot be mapped.
            /// </summary>
            internal void SelectRoadAt(LinkModel link, System.Windows.Point position)
            {
                if (hitTester.TryMapToContent(position, out Point contentPoint))
                {
                    SelectRoadAndApply(link, contentPoint);
                }
            }

            /// <summary>
            /// Selects the link, then applies the network change at the given content point and
            /// reports the result message. A null link or network does nothing.
            /// </summary>
            internal void SelectRoadAndApply(LinkModel link, System.Windows.Point point)
            {
                if (link != null && GetNetwork() != null)
                {
                    SelectFeatureById(link.ID);
                    this.ApplyAtLinkPoint(link, point);
                }
            }

            /// <summary>
            /// The link id goes into hitTester at once, so GetSelectedLink sees it on the very next
            /// call. ClearSelection is queued at ContextIdle priority and runs after pending work
            /// of higher priority.
            /// </summary>
            internal void SelectFeatureById(long id)
            {
                DeferredSelection selection = new DeferredSelection();
                selection.view = this;
                selection.linkId = id;
                hitTester.SetTicks(selection.linkId);
                hitTester.SetCount(0);
                Dispatcher.BeginInvoke(new Action(selection.ClearSelection), DispatcherPriority.ContextIdle, Array.Empty<object>());
            }

            /// <summary>
            /// Sums segment lengths over the preview route from RouteRenderer. For example, points
            /// (0,0), (3,4), (3,10) give 5 + 6 = 11.
            /// </summary>
            private void BuildVertexStatus()
            {
                LinkModel link = GetSelectedLink();
                if (link == null || !IsVertexSelected())
                {
                    return;
                }

                int selectedIndex = editState.selectedIndex;
                List<Point> list = RouteRenderer.GetRoutePoints(editState);
                double totalLength = 0.0;
                for (int i = 1; i < list.Count; i++)
                {
                    totalLength += (list[i] - list[i - 1]).Length;
                }

                string text = ((link is SegmentProfile) ? LocalizedStrings.GetString(1924603628) : LocalizedStrings.GetString(1924540278));
                int hoverIndex = editState.hoverIndex;
                if (hoverIndex < 0)
                {
                    // When not snapped, the status shows the 1-based vertex index, the preview's
                    // point count, how far the anchor is from the vertex's original point, the
                    // preview length and the current link length.
                    string moveDistance = FormatDistance2((editState.anchorPoint - link.GetPolyline()[selectedIndex]).Length);
                    linkEditStatus = string.Format(global::System.Globalization.CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924186963), text, link.ID, selectedIndex + 1, list.Count, moveDistance, FormatDistance2(totalLength), FormatDistance2(link.Length));
                }
                else
                {
                    // When snapped, the difference between the original and preview point counts
                    // is shown only when it is above 1. For example, 8 vertices previewed as 5
                    // shows 3.
                    int removed = link.GetPolyline().Count - list.Count;
                    linkEditStatus = string.Format(global::System.Globalization.CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924187089), text, link.ID, selectedIndex + 1, hoverIndex + 1, (removed > 1) ? string.Format(global::System.Globalization.CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924517800), removed) : string.Empty, FormatDistance2(totalLength), FormatDistance2(link.Length));
                }
            }

            /// <summary>
            /// Fills the header for link edit mode and always returns true. A set defaultHint takes
            /// precedence over the built-in hint.
            /// </summary>
            private bool ShowDefaultInfo()
            {
                LinkModel link = GetSelectedLink();
                statusBorder.Visibility = System.Windows.Visibility.Visible;
                tooltipTitle.Text = ((link == null) ? LocalizedStrings.GetString(1924543315) : (((link is SegmentProfile) ? LocalizedStrings.GetString(1924420325) : LocalizedStrings.GetString(1924558442)) + link.ID.ToString(global::System.Globalization.CultureInfo.CurrentCulture)));
                NodeSubtitleText.Text = defaultHint ?? ((link == null) ? LocalizedStrings.GetString(1924187242) : LocalizedStrings.GetString(1924187368));
                return true;
            }

            /// <summary>
            /// Uses the network's distance formatting when a network exists. Otherwise it formats
            /// with a localized number pattern and suffix.
            /// </summary>
            private string FormatDistance2(double distance)
            {
                return GetNetwork()?.FormatDistance(distance) ?? (distance.ToString(LocalizedStrings.GetString(1924566194), global::System.Globalization.CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924553819));
            }

            /// <summary>
            /// Adds the handler to Confirmed with a compare-exchange loop. It reads the current
            /// list, builds a combined one, and swaps it in only if nobody changed the field
            /// meanwhile, retrying otherwise, so concurrent adds and removes lose no handlers.
            /// </summary>
            internal void AddModelChanged(EventHandler handler)
            {
                EventHandler eventHandler = Confirmed;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value = (EventHandler)global::System.Delegate.Combine(eventHandler2, handler);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange(ref Confirmed, value, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }

            /// <summary>
            /// Same loop as AddModelChanged, using Delegate.Remove. Removing a handler that is not
            /// present leaves the list unchanged.
            /// </summary>
            internal void RemoveModelChanged(EventHandler handler)
            {
                EventHandler eventHandler = Confirmed;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value = (EventHandler)global::System.Delegate.Remove(eventHandler2, handler);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange(ref Confirmed, value, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }

            /// <summary>
            /// Adds the handler to Cancelled with the same compare-exchange retry loop used for
            /// Confirmed.
            /// </summary>
            internal void AddViewChanged(EventHandler handler)
            {
                EventHandler eventHandler = Cancelled;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value = (EventHandler)global::System.Delegate.Combine(eventHandler2, handler);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange(ref Cancelled, value, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }

            /// <summary>
            /// Removes the handler from Cancelled with the same retry loop. An absent handler
            /// leaves the list as it was.
            /// </summary>
            internal void RemoveViewChanged(EventHandler handler)
            {
                EventHandler eventHandler = Cancelled;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value = (EventHandler)global::System.Delegate.Remove(eventHandler2, handler);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange(ref Cancelled, value, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
}
}
