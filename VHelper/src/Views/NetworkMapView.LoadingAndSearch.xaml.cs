/*
 * Puts a loaded network onto the map overlay, moves and zooms the map, and runs the address
 * search. Zooming comes from buttons, a drag rectangle on a selection canvas, search results and
 * point lookups, and each ends by setting MapView's center or zoom or by calling ZoomToBox. The
 * drag rectangle lives in selectionStart and the middle-button pan in panAnchor; each is cleared
 * when its gesture ends, and the mouse handlers check them first. Address search sends a query,
 * fetches the response on a worker thread, parses its features into SearchResult items and lists
 * them as buttons. The Geoapify layer's tile source is rebuilt whenever the key in settings
 * changes.
 */
using MapControl;
using MapControl.Caching;
using MapControl.UiTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VHelper;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Point = System.Windows.Point;

namespace Views
{
    public sealed partial class NetworkMapView : UserControl
    {
        /// <summary>
        /// Draws the network onto OverlayLayer and can zoom to it. A null network returns before
        /// anything changes, including loadedFile. Any exception, including the
        /// ArgumentNullException for a null vHelperFile, is rethrown when CenterOnLoad is false and
        /// otherwise shown in an error dialog, so callers passing true never see the failure.
        /// </summary>
        public void LoadNetwork(VISSIMNetwork vissimNetwork, ViewOptions vp, VHelperFile vHelperFile, bool ResetMapPosition, bool CenterOnLoad)
        {
            try
            {
                if (vissimNetwork == null)
                {
                    return;
                }

                loadedFile = vHelperFile ?? throw new ArgumentNullException(nameof(vHelperFile));

                // A new-format network with no link connectors that still needs reference points
                // is placed provisionally at the current map center. ResetMapPosition is then
                // forced off so the view does not jump away from where the network was just put.
                if (vissimNetwork.LinkConnectorsDict.Count == 0 && vissimNetwork.NeedsRefPoints && vissimNetwork.IsNewXMLFormat)
                {
                    var center = MapView.Center;
                    vissimNetwork.PlaceProvisionally(center.Latitude, center.Longitude);
                    ResetMapPosition = false;
                }

                OverlayLayer.SetContentBounds(vissimNetwork.Bounds);

                OverlayLayer.SetContentVisual(BuildMainVisual(vissimNetwork, vp, loadedFile, false));

                // A null geographic box leaves the overlay without a MapPanel bounding box and
                // skips the zoom, although content bounds and visual have already been set.
                var boundingBox = vissimNetwork.GetBoundingBox(null);
                if (boundingBox != null)
                {
                    MapPanel.SetBoundingBox(OverlayLayer, boundingBox);
                    if (ResetMapPosition)
                    {
                        ZoomToBox(boundingBox);
                    }
                }
            }
            catch (Exception error)
            {
                if (!CenterOnLoad)
                    throw;
                ErrorDialog.ShowError(Window.GetWindow(this),
                    "Das Netzwerk konnte nicht geladen werden. Auf europäischen Breiten-/Längengrad zurücksetzen...",
                    error);
            }
        }

        public void ZoomToCurrentNetwork()
        {
            // A network flagged as provisionally placed is skipped, so the view stays where it is.
            if (CurrentNetwork()?.IsRefPointProvisional == true)
            {
                return;
            }

            var boundingBox = CurrentNetwork()?.GetBoundingBox(null);
            if (boundingBox != null)
            {
                ZoomToBox(boundingBox);
            }
        }

        public void ZoomToBox(BoundingBox boundingBox)
        {
            MapView.ZoomToBounds(boundingBox);
        }

        /// <summary>
        /// Enters rectangle-zoom mode by turning off every other tool and edit mode, setting the
        /// busy flag and showing the focused selection canvas that receives the drag. It returns
        /// early when IsBusy already reports busy, so another mode in progress is not interrupted.
        /// RefreshToolChecks updates the tool buttons before visibilityChanged listeners hear of
        /// the change.
        /// </summary>
        public void ShowSelectionOverlay()
        {
            if (IsBusy())
            {
                return;
            }

            DistanceMeasurementToolDeactivate();
            EndEditMode();
            StopEditing();
            StopViewMode();
            CancelEditKind();
            ExitEditMode();
            DeactivateLinkMode();
            StopPriorityEditing();
            StopEditing2();
            DeactivateBusMode();
            SetBusyFlag(true);

            SelectionCanvas.Visibility = Visibility.Visible;
            SelectionCanvas.Focus();
            RefreshToolChecks();
            visibilityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Undoes ShowSelectionOverlay by clearing any half-drawn rectangle, releasing mouse
        /// capture if the canvas holds it and clearing the busy flag. It does nothing when IsBusy
        /// reports false, so a second call returns at once.
        /// </summary>
        public void HideSelectionOverlay()
        {
            if (!IsBusy())
            {
                return;
            }

            selectionStart = null;
            SelectionRectangle.Visibility = Visibility.Collapsed;

            if (SelectionCanvas.IsMouseCaptured)
            {
                SelectionCanvas.ReleaseMouseCapture();
            }

            SelectionCanvas.Visibility = Visibility.Collapsed;

            SetBusyFlag(false);
            RefreshToolChecks();

            visibilityChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Methods

        void ZoomIn(object sender, RoutedEventArgs e)
        {
            ChangeZoomLevel(+1);
        }

        void ZoomOut(object sender, RoutedEventArgs e)
        {
            ChangeZoomLevel(-1);
        }

        /// <summary>
        /// Rounds the target before stepping, so a fractional level snaps to whole steps, and then
        /// clamps it. Example: a target of 12.4 zoomed in gives round(12.4)+1 = 13, and at
        /// MaxZoomLevel a further zoom-in stays at MaxZoomLevel.
        /// </summary>
        void ChangeZoomLevel(int zoomDelta)
        {
            MapView.TargetZoomLevel = Math.Max(MapView.MinZoomLevel, Math.Min(MapView.MaxZoomLevel, Math.Round(MapView.TargetZoomLevel) + zoomDelta));
        }

        /// <summary>
        /// Starts a rectangle drag at the clamped press point. If the canvas cannot capture the
        /// mouse, the drag is abandoned, because without capture the release could happen outside
        /// the canvas and leave selectionStart set.
        /// </summary>
        void OnSelectionMouseDown(object sender, MouseButtonEventArgs e)
        {
            selectionStart = ClampToCanvas(e.GetPosition(SelectionCanvas));

            if (!SelectionCanvas.CaptureMouse())
            {
                selectionStart = null;
                return;
            }

            UpdateSelectionRectangle(selectionStart.Value);
            SelectionRectangle.Visibility = Visibility.Visible;

            e.Handled = true;
        }

        /// <summary>
        /// Moves are ignored when no drag is in progress; otherwise the rectangle follows the
        /// clamped pointer.
        /// </summary>
        void OnSelectionMouseMove(object sender, MouseEventArgs e)
        {
            if (!selectionStart.HasValue)
            {
                return;
            }

            UpdateSelectionRectangle(ClampToCanvas(e.GetPosition(SelectionCanvas)));
            e.Handled = true;
        }

        /// <summary>
        /// Drag state is cleared and capture released before the size check, so a tiny drag just
        /// ends the gesture while the overlay stays open for another try.
        /// </summary>
        void OnSelectionMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!selectionStart.HasValue)
            {
                return;
            }

            var start = selectionStart.Value;
            var end = ClampToCanvas(e.GetPosition(SelectionCanvas));
            selectionStart = null;
            SelectionRectangle.Visibility = Visibility.Collapsed;

            if (SelectionCanvas.IsMouseCaptured)
            {
                SelectionCanvas.ReleaseMouseCapture();
            }

            e.Handled = true;

            // Orders the two corners so the rect is valid whichever way the user dragged. Example:
            // start (200,50) and end (80,140) give a rect at (80,50) that is 120 wide and 90 high.
            var rect = new Rect(new Point(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y)), new Point(Math.Max(start.X, end.X), Math.Max(start.Y, end.Y)));

            // Sanity check. A rectangle of less than 6 pixels means the mouse didn't move since the initial down press.

            if (rect.Width < 6d || rect.Height < 6d)
            {
                return;
            }

            // The view rectangle is converted first. The overlay is then closed and focus moved
            // back to the view before the map zooms, and a null box just closes the overlay.
            var boundingBox = MapView.ViewRectToBoundingBox(rect);

            HideSelectionOverlay();
            Focus();

            if (boundingBox != null)
            {
                ZoomToBox(boundingBox);
            }
        }

        /// <summary>
        /// A cancel press closes the overlay without zooming.
        /// </summary>
        void CancelSelection(object sender, MouseButtonEventArgs e)
        {
            HideSelectionOverlay();
            Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Leaving the overlay in the middle of a drag drops the whole selection mode, not just the
        /// rectangle. Leaving with no drag in progress keeps the overlay open.
        /// </summary>
        void OnOverlayMouseLeave(object sender, MouseEventArgs e)
        {
            if (selectionStart.HasValue)
            {
                HideSelectionOverlay();
            }
        }

        /// <summary>
        /// Keeps points inside the canvas so the rectangle never extends past it. Example: on an
        /// 800 by 600 canvas, a pointer at (-20, 650) becomes (0, 600).
        /// </summary>
        Point ClampToCanvas(Point point)
        {
            return new Point(Math.Max(0d, Math.Min(point.X, SelectionCanvas.ActualWidth)), Math.Max(0d, Math.Min(point.Y, SelectionCanvas.ActualHeight)));
        }

        /// <summary>
        /// Positions the rectangle from its top-left corner and absolute size, so it draws
        /// correctly for drags in any direction. It requires selectionStart to be set.
        /// </summary>
        void UpdateSelectionRectangle(Point endPoint)
        {
            var startPoint = selectionStart.Value;

            Canvas.SetLeft(SelectionRectangle, Math.Min(startPoint.X, endPoint.X));
            Canvas.SetTop(SelectionRectangle, Math.Min(startPoint.Y, endPoint.Y));
            SelectionRectangle.Width = Math.Abs(endPoint.X - startPoint.X);
            SelectionRectangle.Height = Math.Abs(endPoint.Y - startPoint.Y);
        }

        /// <summary>
        /// Centers on a network point and zooms to at least two levels below the maximum, keeping
        /// any deeper current zoom. PointToLongLat's result carries longitude in X and latitude in
        /// Y, hence the swap when building the Location. Example: with MaxZoomLevel 20 and current
        /// zoom 12, zoom becomes 18; a current zoom of 19 stays 19.
        /// </summary>
        public void ZoomToPoint(Point point)
        {
            if (CurrentNetwork() != null)
            {
                Point netCoordinates = CurrentNetwork().PointToLongLat(point);
                MapView.ZoomLevel = Math.Max(MapView.ZoomLevel, MapView.MaxZoomLevel - 2d);
                MapView.TargetCenter = new Location(netCoordinates.Y, netCoordinates.X);
            }
        }

        /// <summary>
        /// Both the view's Loaded event and pressing Enter run the address search through
        /// RunInitializationAsync; an empty input box makes it a no-op.
        /// </summary>
        private async void OnViewLoadedAsync(object sender, RoutedEventArgs e) => await RunInitializationAsync();
        

        private async void OnKeyDownAsync(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) await RunInitializationAsync();
        }

        /// <summary>
        /// Any edit hides the previous results and message, so old output is not shown for a new
        /// query. The null check covers calls made before those elements exist.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            if (ResultsScroller == null || MessageText == null) return;
            ResultsScroller.Visibility = Visibility.Collapsed;
            MessageText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs one address search for the trimmed input box text and shows either a list of
        /// results or a message. The HTTP query runs on a worker thread via Task.Run, and the code
        /// after the await updates controls, so it relies on resuming on the UI thread. Malformed
        /// JSON, a response without features and request errors all land in the catch and are shown
        /// with the exception message.
        /// </summary>
        private async Task RunInitializationAsync()
        {
            if (InputBox == null) return;

            string queryText = InputBox.Text.Trim();
            if (string.IsNullOrEmpty(queryText)) return;

            try
            {
                string encoded = Uri.EscapeDataString(queryText);

                // Asks for the first page of up to 30 address matches, in JSON, with errors also
                // reported as JSON. The user text is escaped so spaces and non-ASCII characters
                // survive in the query string, and the service key comes from settings.
                string url =
                    $"https://api.vworld.kr/req/search" +
                    $"?service=search" +
                    $"&request=search" +
                    $"&version=2.0" +
                    $"&page=1" +
                    $"&size=30" +
                    $"&query={encoded}" +
                    $"&type=address" +
                    $"&format=json" +
                    $"&errorformat=json" +
                    $"&key={VHelper.Properties.Settings.Default.VWorldApiKey}"; 

                string json = await Task.Run(() => QueryPlaceSearch(url));

                List<SearchResult> searchText = ParseLocationList(json);
                // An empty list, which happens when every feature was skipped during parsing,
                // shows the not-found message instead of an empty result panel.
                if (searchText != null && searchText.Count > 0)
                {
                    ApplyLinkSelection(searchText);
                }
                else
                {
                    ShowSearchMessage("주소를 찾을 수 없습니다.");
                }
            }
            catch (Exception ex)
            {
                ShowSearchMessage("주소 검색 실패: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds one result from the first child of the token stored under a resource-named key,
        /// using y as latitude, x as longitude and a fixed zoom of 12. It returns null when that
        /// child is missing, is not an object, or has a coordinate outside its valid range.
        /// </summary>
        private static SearchResult ParseSingleLocation(string json, string fallbackLabel)
        {
            var first = JObject.Parse(json)[ResourceStrings.Get(752052950)]?.First;
            if (first == null || first.Type != JTokenType.Object)
            {
                return null;
            }

            if (!TryParseCoordinate(first["y"], -90d, 90d, out var latitude) ||
                !TryParseCoordinate(first["x"], -180d, 180d, out var longitude))
            {
                return null;
            }

            var result = new SearchResult
            {
                Label = fallbackLabel,
            };
            result.Start(latitude);
            result.Span(longitude);
            result.End(12d);
            return result;
        }

        /// <summary>
        /// Turns a search response into one result per usable feature. A missing features array
        /// throws, but single features are skipped when they are not objects, lack properties,
        /// carry fewer than two coordinates, have an out-of-range coordinate or produce an empty
        /// label. Coordinates are read longitude first, in GeoJSON order.
        /// </summary>
        private static List<SearchResult> ParseLocationList(string json)
        {
            var results = new List<SearchResult>();
            var root = JObject.Parse(json);
            var features = root["features"] as JArray;
            if (features == null)
            {
                throw new JsonException("검색 응답에 features가 없습니다.");
            }

            foreach (var feature in features)
            {
                if (feature.Type != JTokenType.Object)
                    continue;

                var properties = feature["properties"] as JObject;
                var coordinate = feature["geometry"]?["coordinates"] as JArray;
                if (properties == null ||
                    coordinate == null ||
                    coordinate.Count < 2 ||
                    !TryParseCoordinate(coordinate[0], -180d, 180d, out var longitude) ||
                    !TryParseCoordinate(coordinate[1], -90d, 90d, out var latitude))
                {
                    continue;
                }

                var label = BuildSearchLabel(properties);
                if (string.IsNullOrEmpty(label))
                    continue;

                // poi_class wins over poi_type when both exist. The zoom depends on the class:
                // road 6, the three administrative-area checks 9, 11 or 16, stop 14, and 12 for
                // anything else, including a null class.
                var poiClass = (string)properties["poi_class"] ?? (string)properties["poi_type"];
                var zoom =
                    poiClass == "도로" ? 6d :
                    poiClass == "행정동" ? 9d :
                    poiClass == "행정읍면" || poiClass == "행정리" ? 11d :
                    poiClass == "행정구" ? 16d :
                    poiClass == "정류장" ? 14d :
                    12d;

                var result = new SearchResult
                {
                    Label = label,
                };
                // Start, Span and End store latitude, longitude and zoom; GoToSearchResult reads
                // them back through the parameterless overloads.
                result.Start(latitude);
                result.Span(longitude);
                result.End(zoom);
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// Accepts a token only if it formats to a number in invariant culture and lies in the
        /// inclusive range. A null token, or one that is not IFormattable such as an array or
        /// object, gives a null string and fails the parse, and NaN is rejected. Example: the
        /// string 127.5 with range -180 to 180 yields 127.5, while 200 fails the range check.
        /// </summary>
        private static bool TryParseCoordinate(JToken token, double minimum, double maximum, out double value)
        {
            return double.TryParse(
                       (token as IFormattable)?.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
                       System.Globalization.NumberStyles.Float,
                       System.Globalization.CultureInfo.InvariantCulture,
                       out value) &&
                   !double.IsNaN(value) &&
                   value >= minimum &&
                   value <= maximum;
        }

        /// <summary>
        /// Builds a multi-line label from road address, building number and name, road class,
        /// poi_class and poi_type, in that order, each kept once ignoring case and blanks.
        /// Road-class results get a road suffix unless the address already ends with it, and
        /// stop-class results get a stop suffix. Example: address A with poi_class and poi_type
        /// both B yields the two lines A and B.
        /// </summary>
        private static string BuildSearchLabel(JObject properties)
        {
            var label = new List<string>();
            var roadAddress = (string)properties["rn_full_address"];
            var poiClass = (string)properties["poi_class"];
            if (poiClass == "도로" && !string.IsNullOrWhiteSpace(roadAddress) &&
                !roadAddress.EndsWith(" 도로", StringComparison.OrdinalIgnoreCase))
            {
                roadAddress += " 도로";
            }
            else if (poiClass == "정류장" && !string.IsNullOrWhiteSpace(roadAddress))
            {
                roadAddress += " 정류장";
            }

            var buildingName = (string)properties["rn_bd_full_nm"];
            var buildingNumber = (string)properties["rn_building_number"];
            AddDistinct(label, roadAddress);
            if (!string.IsNullOrWhiteSpace(buildingName))
            {
                // The number is added only together with a building name; Trim drops the leading
                // space when the number is null or empty.
                AddDistinct(label, $"{buildingNumber} {buildingName}".Trim());
            }
            AddDistinct(label, (string)properties["knd_road_class"]);
            AddDistinct(label, (string)properties["poi_class"]);
            AddDistinct(label, (string)properties["poi_type"]);

            return string.Join(Environment.NewLine, label);
        }

        /// <summary>
        /// A blank value, or a case-insensitive duplicate of an existing entry, is dropped, so the
        /// first spelling seen is kept.
        /// </summary>
        private static void AddDistinct(List<string> values, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;

            foreach (var existing in values)
            {
                if (string.Equals(existing, value, StringComparison.OrdinalIgnoreCase))
                    return;
            }

            values.Add(value);
        }

        /// <summary>
        /// Replaces the results panel with a header line followed by one button per result. Each
        /// button keeps its SearchResult in Tag, so the shared click handler can get it back.
        /// </summary>
        private void ApplyLinkSelection(IEnumerable<SearchResult> results)
        {
            ResultsPanel.Children.Clear();
            ResultsPanel.Children.Add(new TextBlock
            {
                Text = "address",
                Margin = new Thickness(0, 0, 0, 2)
            }); 
            foreach (var it in results)
            {
                var btn = new Button
                {
                    Content = new TextBlock { Text = it.Label, TextWrapping = TextWrapping.Wrap, MaxWidth = 244 },
                    Tag = it,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(4, 3, 4, 3),
                    Margin = new Thickness(0, 1, 0, 0)
                };
                btn.Click += OnSearchResultClick;
                ResultsPanel.Children.Add(btn);
            }
            ResultsScroller.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Senders that are not buttons carrying a SearchResult are ignored.
        /// </summary>
        private void OnSearchResultClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is SearchResult item)
            {
                GoToSearchResult(item);
            }
        }

        /// <summary>
        /// Moves the map to the stored location and zoom and hides the search output; the panel's
        /// buttons stay until the next search.
        /// </summary>
        private void GoToSearchResult(SearchResult item)
        {
            MapView.TargetCenter = new Location(item.Start(), item.Span());
            MapView.TargetZoomLevel = item.End();
            ResultsScroller.Visibility = Visibility.Collapsed;
            MessageText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Message and result list are mutually exclusive, so showing a message hides the list.
        /// </summary>
        private void ShowSearchMessage(string message)
        {
            ResultsScroller.Visibility = Visibility.Collapsed;
            MessageText.Text = message;
            MessageText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Passes a left click through the tools in a fixed order, and the first handler that
        /// returns true consumes it. A route-point add comes before everything, even ClearResult,
        /// and while the list guard is active clicks go to the canvas handler. If no tool claims
        /// the click, hit testing, highlights, every selection and the overlay's selection are
        /// reset.
        /// </summary>
        void OnMapClick(object sender, MouseButtonEventArgs e)
        {
            if (HandleRoutePointAdd(e))
            {
                return;
            }

            ClearResult();
            if (GetListGuard().IsActive())
            {
                OnCanvasMouseDown(e);
            }
            else if (!HandleMouseDown2(e) && !HandleViewMouseDown(e) && !HandleEditMouseDown(e) && !HandleMouseLeftButtonDown(e)
                    && !BeginLinkPress(e) && !BeginNodePress(e) && !HandleConflictMouseDown(e) && !BeginBusPress(e) && !TryBeginDrag(e))
            {
                OverlayLayer.ResetHitTester();
                ClearHighlights(null);
                ResetAllTools();
                OverlayLayer.ClearSelection();
            }
        }

        /// <summary>
        /// Passes zero to each selection setter and -1 to SelectRoute; the link selection goes
        /// through SetSelection with the current activeLinkId.
        /// </summary>
        private void ResetAllTools()
        {
            SetSelectedNodeId(0L);
            SetSelectedSectionId(0L);
            SetSelectedObstacleId(0L);
            SetSelection(activeLinkId, 0L);
            SetSelectedTravelTime(0L);
            SelectRoute(0L, -1);
            SetSelectedDetectorId(0L);
            SetSelectedBusLine(0L);
            SetSelectedInputId(0L);
        }

        /// <summary>
        /// Removes highlight effects from the given visual, which may be null, from the overlay's
        /// current visual and from all selected visuals, then empties the selected list. AppState's
        /// tick and count are reset only when an overlay visual was present.
        /// </summary>
        public void ClearHighlights(DrawingVisual visual)
        {
            OverlayLayer.ClearLinks();
            if (visual != null)
            {
                visual.Effect = null;
            }

            if (OverlayLayer.GetOverlayVisual() != null)
            {
                OverlayLayer.GetOverlayVisual().Effect = null;
                OverlayLayer.SetOverlayVisual(null);
                AppState.SetTick(0L);
                AppState.SetCount(0);
            }

            foreach (var selected in OverlayLayer.GetSelectedVisuals())
            {
                selected.Effect = null;
            }
            OverlayLayer.GetSelectedVisuals().Clear();
        }

        /// <summary>
        /// Fills the layers menu, starting with the Geoapify layer and then three tile layers that
        /// share one subdomain list and description. Three resource-defined layers are added only
        /// when BingMapsTileLayer has a non-empty ApiKey. When the tile loader's cache is an
        /// ImageFileCache, the holder's OnCleanClick is hooked to Loaded.
        /// </summary>
        private void InitializeLayers()
        {
            var cacheHolder = new StateMachineHolder();

            geoapifyLayer = new MapTileLayer
            {
                SourceName = ResourceStrings.Get(752051529),
                TileImageLoader = new TileImageLoaderImpl(),
                MaxZoomLevel = 20
            };
            // The layer is created without a tile source; UpdateGeoapifyLayer supplies one from
            // the configured key or leaves it null.
            UpdateGeoapifyLayer();
            LayersMenu.MapLayers.Add(new MapLayerItem { Text = ResourceStrings.Get(752051529), Layer = geoapifyLayer });

            var firstLayer = new MapTileLayer
            {
                TileSource = new TileSource
                {
                    UriTemplate = ResourceStrings.Get(752053043),
                    Subdomains = new[] { ResourceStrings.Get(752053003), ResourceStrings.Get(752053117), ResourceStrings.Get(752053095), ResourceStrings.Get(752053097) }
                },
                MaxZoomLevel = 20,
                SourceName = ResourceStrings.Get(752053075),
                Description = ResourceStrings.Get(752053069)
            };

            var secondLayer = new MapTileLayer
            {
                TileSource = new TileSource
                {
                    UriTemplate = ResourceStrings.Get(752052371),
                    Subdomains = new[] { ResourceStrings.Get(752053003), ResourceStrings.Get(752053117), ResourceStrings.Get(752053095), ResourceStrings.Get(752053097) }
                },
                MaxZoomLevel = 20,
                SourceName = ResourceStrings.Get(752052459),
                Description = ResourceStrings.Get(752053069)
            };

            var thirdLayer = new MapTileLayer
            {
                TileSource = new TileSource
                {
                    UriTemplate = ResourceStrings.Get(752052416),
                    Subdomains = new[] { ResourceStrings.Get(752053003), ResourceStrings.Get(752053117), ResourceStrings.Get(752053095), ResourceStrings.Get(752053097) }
                },
                MaxZoomLevel = 20,
                SourceName = ResourceStrings.Get(752052248),
                Description = ResourceStrings.Get(752053069)
            };

            LayersMenu.MapLayers.Add(new MapLayerItem { Text = ResourceStrings.Get(752053075), Layer = firstLayer });
            LayersMenu.MapLayers.Add(new MapLayerItem { Text = ResourceStrings.Get(752052459), Layer = secondLayer });
            LayersMenu.MapLayers.Add(new MapLayerItem { Text = ResourceStrings.Get(752052248), Layer = thirdLayer });

            if (!string.IsNullOrEmpty(BingMapsTileLayer.ApiKey))
            {
                LayersMenu.MapLayers.Add(new MapLayerItem { Text = ResourceStrings.Get(752052343), Layer = (UIElement)Resources[ResourceStrings.Get(752052332)] });
                LayersMenu.MapLayers.Add(new MapLayerItem { Text = ResourceStrings.Get(752052319), Layer = (UIElement)Resources[ResourceStrings.Get(752052662)] });
                LayersMenu.MapLayers.Add(new MapLayerItem { Text = ResourceStrings.Get(752052643), Layer = (UIElement)Resources[ResourceStrings.Get(752052622)] });
            }

            cacheHolder.Cache = TileImageLoader.Cache as ImageFileCache;
            if (cacheHolder.Cache != null)
            {
                Loaded += cacheHolder.OnCleanClick;
            }
        }

        /// <summary>
        /// Sets the target heading back to zero.
        /// </summary>
        void ResetHeading(object sender, RoutedEventArgs e)
        {
            MapView.TargetHeading = 0d;
        }

        /// <summary>
        /// Refreshes the Geoapify source on a property change. If the layer was chosen while no key
        /// was set and HasGeoapifyKey now reports true, the toggle is switched on and the pending
        /// flag cleared, but only with the info view hidden and that layer still current.
        /// </summary>
        void OnLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateGeoapifyLayer();
            if (HasGeoapifyKey() && wasGeoapifyActive && !IsInfoVisible() && MapView.MapLayer == geoapifyLayer)
            {
                GeoapifyToggle.IsChecked = true;
                wasGeoapifyActive = false;
            }
        }

        /// <summary>
        /// Rebuilds the Geoapify layer only when the trimmed key differs from the last one applied,
        /// so repeated changes with the same key do nothing. A null setting counts as an empty key.
        /// When HasGeoapifyKey reports false, the tile source is null and the description carries
        /// the prerequisite note; otherwise the key is URL-escaped into the tile template. Both
        /// descriptions end with the credits tag.
        /// </summary>
        void UpdateGeoapifyLayer()
        {
            string geoapifyMapKey = (VHelper.Properties.Settings.Default.GeoapifyMapsKey ?? string.Empty).Trim();
            if (lastApiKey == geoapifyMapKey)
            {
                return;
            }

            lastApiKey = geoapifyMapKey;
            geoapifyLayer.Description = (HasGeoapifyKey() ? string.Empty : "Geoapify API key in settings is a prerequisite.") + "<Credits />";
            geoapifyLayer.TileSource = !HasGeoapifyKey()
                ? null
                : new TileSource { UriTemplate = "https://maps.geoapify.com/v1/tile/osm-bright/{z}/{x}/{y}.png?apiKey=" + Uri.EscapeDataString(geoapifyMapKey) };
        }

        void OnMapDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Block map zoom when a tool is active
            if (GetListGuard().IsActive() || IsRouteModeActive()) return;
            // A double click recenters on the clicked location without changing the zoom.
            if (e.ClickCount == 2)
            {
                MapView.TargetCenter = MapView.ViewToLocation(e.GetPosition(MapView));
            }
        }

        /// <summary>
        /// Starts a middle-button pan unless the map already holds mouse capture. Capture keeps
        /// move and release events coming while the pointer is outside the control.
        /// </summary>
        void OnPanMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Middle || MapView.IsMouseCaptured)
            {
                return;
            }

            panAnchor = e.GetPosition(MapView);

            MapView.CaptureMouse();
            MapView.Cursor = Cursors.ScrollAll;

            e.Handled = true;
        }

        void OnPanMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores other buttons, and releases with no pan in progress.
            if (e.ChangedButton != MouseButton.Middle || !panAnchor.HasValue)
            {
                return;
            }

            EndPan();
            e.Handled = true;
        }

        // Stop map translation when the middle button is released while the mouse is outside the map control.

        void EndPan()
        {
            panAnchor = null;

            if (MapView.IsMouseCaptured)
            {
                MapView.ReleaseMouseCapture();
            }

            MapView.Cursor = null;
        }

        /// <summary>
        /// Moves the map by the pointer's change since the last event and then advances the anchor,
        /// so each event applies only its own delta. Example: anchor (100,100) and pointer (110,95)
        /// move the map by (10,-5), and the anchor becomes (110,95). A move without the middle
        /// button ends the pan and returns false, so the move is handled as usual.
        /// </summary>
        bool TryPan(MouseEventArgs e)
        {
            if (!panAnchor.HasValue)
            {
                return false;
            }

            if (e.MiddleButton != MouseButtonState.Pressed)
            {
                EndPan();
                return false;
            }

            var position = e.GetPosition(MapView);
            var translation = position - panAnchor.Value;
            panAnchor = position;

            if (translation.LengthSquared > 0d)
            {
                MapView.TranslateMap(new Point(translation.X, translation.Y));
            }

            e.Handled = true;
            return true;
        }

        /// <summary>
        /// A pan consumes the move and skips the tools and the coordinate readout. Otherwise the
        /// tools are tried in order, the canvas handler gets the move when none claims it, and the
        /// readout is updated afterwards in both cases.
        /// </summary>
        void OnMapMouseMove(object sender, MouseEventArgs e)
        {
            if (TryPan(e))
            {
                return;
            }

            UpdateCursorPoint(e.GetPosition(MapView));
            if (!HandleRouteDrag(e) && !HandleMouseMove(e) && !HandleViewMouseMove(e) && !HandleEditMouseMove(e)
                && !HandleMouseMove3(e) && !UpdateLinkMouseMove(e) && !UpdateHoverOrDrag(e) && !HandleConflictMouseMove(e) && !UpdateBusMouseMove(e))
            {
                OnCanvasMouseMove(e);
            }

            Location locationMouse = MapView.ViewToLocation(e.GetPosition(MapView));

            if (locationMouse != null)
            {
                // Coordinates are scaled to thousandths of an arc minute and rounded before
                // splitting, so degrees and minutes cannot round apart. Example: latitude 37.5
                // gives 2,250,000, which splits into 2,250,000 / 60000 = 37 degrees and 2,250,000
                // % 60000 / 1000 = 30.000 minutes. Negative values are made positive, and the
                // hemisphere letter carries the sign.
                int latSeconds = (int)Math.Round(locationMouse.Latitude * 60000d);
                int lonSeconds = (int)Math.Round(Location.NormalizeLongitude(locationMouse.Longitude) * 60000d);

                char latDir = 'N';
                char lonDir = 'E';

                if (latSeconds < 0)
                {
                    latSeconds = -latSeconds;
                    latDir = 'S';
                }
                if (lonSeconds < 0)
                {
                    lonSeconds = -lonSeconds;
                    lonDir = 'W';
                }

                string degMinSec = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        ResourceStrings.Get(752053774),
                        latDir,
                        latSeconds / 60000, latSeconds % 60000 / 1000d,
                        lonDir,
                        lonSeconds / 60000, lonSeconds % 60000 / 1000d
                    );

                if (CurrentNetwork() != null)
                {
                    // With a network loaded, the same normalized position is also converted into
                    // network coordinates and appended to the readout.
                    var netCoords = CurrentNetwork().LatLongToVissimXY(locationMouse.Latitude, Location.NormalizeLongitude(locationMouse.Longitude));
                    degMinSec += string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        ResourceStrings.Get(752053851),
                        netCoords.X,
                        netCoords.Y);
                }
                CoordinatesReadout.Text = degMinSec;
            }
            else
            {
                CoordinatesReadout.Text = string.Empty;
            }
        }

        void OnMapMouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the stored cursor point before redrawing the overlay and empties the readout,
            // so nothing from the last position stays shown.
            cursorPoint = null;
            RedrawOverlay();
            ResetIfIdle();
            CoordinatesReadout.Text = string.Empty;
        }

        void OnManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // WPF measures this deceleration in device-independent units per square millisecond.
            e.TranslationBehavior.DesiredDeceleration = 0.001;
        }

        void ApplyLayerVisibility(object sender, EventArgs e)
        {
            // Records whether the Geoapify layer is current while HasGeoapifyKey reports false, so
            // OnLayerPropertyChanged can switch it on once a key arrives. The map layer's
            // visibility then follows GeoapifyToggle, using Hidden rather than Collapsed, and the
            // background is reset to mapBackground; nothing changes while there is no map layer.
            wasGeoapifyActive = geoapifyLayer != null && MapView.MapLayer == geoapifyLayer && !HasGeoapifyKey();
            if (GeoapifyToggle != null)
            {
                if (MapView.MapLayer == null)
                {
                    return;
                }

                bool isChecked = GeoapifyToggle.IsChecked.Value;

                if (isChecked)
                {
                    MapView.MapLayer.Visibility = Visibility.Visible;
                } else
                {
                    MapView.MapLayer.Visibility = Visibility.Hidden;
                }

                MapView.Background = mapBackground;
            }

        }

        void HideMapLayer(object sender, RoutedEventArgs e)
        {
            // Hide and show act on whichever layer is current, and do nothing when there is none.
            if (MapView.MapLayer != null)
            {
                MapView.MapLayer.Visibility = Visibility.Hidden;
            }
        }
        void ShowMapLayer(object sender, RoutedEventArgs e)
        {
            if (MapView.MapLayer != null)
            {
                MapView.MapLayer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Flips the toggle unless the info view is visible; ApplyLayerVisibility reads that toggle
        /// state to decide the layer's visibility.
        /// </summary>
        public void ToggleGeoapifyLayer()
        {
            if (IsInfoVisible())
            {
                return;
            }

            GeoapifyToggle.IsChecked = !GeoapifyToggle.IsChecked;
        }
        #endregion Methods
    }
}
