/*
 * Hosts the network map view: it loads a network into the hit tester as a drawing visual, fits the
 * viewport to the network's bounding box and rebuilds the debug legend of run errors on every
 * load. Mouse input flows through a fixed chain in which link drawing, the UI scheduler, the active
 * mode handler and selection drags each get first claim before the selection state is cleared.
 * Base map layers are built once, and the default layer's tile source is rebuilt only when the
 * stored tile key changes. The pointer's position is shown as degrees and minutes, plus model
 * coordinates when a network is present. On first load, a tile cache cleanup is scheduled at most
 * once through a shared interlocked flag.
 */
using MapControl;
using MapControl.Caching;
using MapControl.UiTools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;
using Point = System.Windows.Point;

namespace Views
{
    //---------------------------------------------------------------------------
    /// <summary>
    /// Reusable map view component that renders a VISSIM network with interactive map controls
    /// and optional behavior-change highlighting.
    /// </summary>
    public sealed partial class RouteEditorControl : UserControl
    {
        //---------------------------------------------------------------------------
        internal NetworkSession GetNetworkProvider()
        {
            return networkSession;
        }
        //---------------------------------------------------------------------------
        internal void SetNetworkProvider(NetworkSession provider)
        {
            networkSession = provider;
        }
        //---------------------------------------------------------------------------
        public VISSIMNetwork GetNetwork2()
        {
            // A network from the provider wins; otherwise the visual builder's network is used,
            // and null comes back when neither exists.
            if (GetNetworkProvider() != null)
                return GetNetworkProvider().GetNetwork();
            return GetVisualBuilder() != null ? GetVisualBuilder().Network : null;
        }
        //---------------------------------------------------------------------------
        public VISSIMVisualBuilder GetVisualBuilder()
        {
            return visualBuilder;
        }
        //---------------------------------------------------------------------------
        public void SetVisualBuilder(VISSIMVisualBuilder builder)
        {
            visualBuilder = builder;
        }
        //---------------------------------------------------------------------------
        public void ClearStatusText()
        {
            statusText.Text = string.Empty;
        }
        //---------------------------------------------------------------------------
        private object ResolveWithNetwork(object context)
        {
            object result = null;
            this.ResolveWithNetworkAside(context, ref result);
            return result;
        }
        //---------------------------------------------------------------------------
        private DrawingVisual BuildLinkVisual(double thickness)
        {
            DrawingVisual result = null;
            this.BuildLinkVisualAside(thickness, ref result);
            return result;
        }
        //---------------------------------------------------------------------------
        public void UpdateBackground()
        {
            // A new brush is created and assigned only when the configured color differs, so
            // repeated calls with unchanged settings leave the map background alone.
            if (backgroundBrush.Color != VHelper.Properties.Settings.Default.NetworkBackgroundColor)
            {
                backgroundBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);
                map.Background = backgroundBrush;
            }
        }
        //---------------------------------------------------------------------------
        public DrawingVisual BuildMainVisual(VISSIMNetwork network, ImportMode mode, VHelperFile pHelperFile, bool interactivePerformance)
        {
            // The helper file is required because the builder and the behavior overlay both read
            // from it; a null value fails before any state changes.
            if (pHelperFile == null)
                throw new InvalidOperationException("Cannot create network visual without a helper file.");
            currentFile = pHelperFile;

            // The builder is created lazily and then reused, so later loads draw through the same
            // instance.
            if (GetVisualBuilder() == null)
                SetVisualBuilder(new VISSIMVisualBuilder());

            // With interactive performance on, selection path highlights are skipped while the
            // main visual is built.
            GetVisualBuilder().SuppressSelectionPathHighlights = interactivePerformance;
            GetVisualBuilder().CreateMainVisual(network, mode, pHelperFile, null, null, null, null, null);

            // The legend is rebuilt on every build, so it always matches the run errors of the
            // network just drawn.
            UpdateLegend(network);

            return GetVisualBuilder().MainVisual;
        }
        //---------------------------------------------------------------------------
        internal void UpdateLegend(VISSIMNetwork network)
        {
            this.UpdateLegendAside(network);
        }
        //---------------------------------------------------------------------------
        public void LoadNetwork(VISSIMNetwork network, ImportMode mode, VHelperFile pHelperFile, bool forceViewToExtent, bool showErrorDialog)
        {
            try
            {
                // A null network returns before the helper file is checked, so a null helper file
                // only throws when a network is supplied.
                if (network == null)
                    return;

                currentFile = pHelperFile ?? throw new ArgumentNullException(nameof(pHelperFile));

                // A new-format network with no links and no reference points has no extent of its
                // own, so it is placed provisionally at the viewport center, and zoom-to-extent is
                // switched off because there is nothing to fit.
                if (network.LinkConnectorsDict.Count == 0 && network.NeedsRefPoints && network.IsNewXMLFormat)
                {
                    // Empty network — place it at the current viewport center
                    Location center = map.Center;
                    network.PlaceProvisionally(center.Latitude, center.Longitude);
                    forceViewToExtent = false;
                }

                // The highlight region and content visual are set before the bounding box, so the
                // hit tester holds the new drawing when the map panel lays it out.
                hitTester.SetHighlightRegion(network.Bounds);
                hitTester.SetContentVisual(BuildMainVisual(network, mode, currentFile, false));

                BoundingBox boundingBox = network.GetBoundingBox(null);
                if (boundingBox != null)
                {
                    // The bounding box anchors the hit tester's drawing in geographic space; the
                    // viewport only moves when the caller asks for it.
                    MapPanel.SetBoundingBox(hitTester, boundingBox);
                    if (forceViewToExtent)
                        ZoomToBounds2(boundingBox);
                }
            }
            catch (Exception ex)
            {
                // Without the dialog flag, the exception goes to the caller unchanged; with it,
                // the failure is shown to the user and swallowed.
                if (!showErrorDialog)
                    throw;
                ErrorDialog.ShowError(Window.GetWindow(this), "Could not visualize network.", ex);
            }
        }
        //---------------------------------------------------------------------------
        public void ZoomToNetwork()
        {
            // A network with a provisional reference point is not zoomed to, since its extent is
            // only the placeholder set at load.
            if (GetNetwork2()?.IsRefPointProvisional ?? false)
                return;

            BoundingBox bb = GetNetwork2()?.GetBoundingBox(null);
            if (bb != null)
            {
                ZoomToBounds2(bb);
            }
        }
        //---------------------------------------------------------------------------
        public void ZoomToBounds2(BoundingBox bounds)
        {
            map.ZoomToBounds(bounds);
        }
        //---------------------------------------------------------------------------
        public void StartSimulation()
        {
            // The guard makes repeated starts no-ops, so PlaybackChanged fires only on a real
            // state change.
            if (IsPlaying())
                return;

            // Editing is cancelled and the current mode deactivated before the rectangle selector
            // is shown, so no edit stays half-done during playback.
            CancelEditing();
            DeactivateCurrent();
            rectangleSelector.Show();
            RefreshChecks();
            PlaybackChanged?.Invoke(this, EventArgs.Empty);
        }
        //---------------------------------------------------------------------------
        public void StopSimulation()
        {
            // Stopping mirrors starting: the selector is hidden, the check states refreshed and
            // the event raised, but only when playback was running.
            if (!IsPlaying())
                return;

            rectangleSelector.Hide();
            RefreshChecks();
            PlaybackChanged?.Invoke(this, EventArgs.Empty);
        }
        //---------------------------------------------------------------------------
        void OnZoomInClick(object sender, RoutedEventArgs e)
        {
            ChangeZoom(1);
        }
        //---------------------------------------------------------------------------
        void OnZoomOutClick(object sender, RoutedEventArgs e)
        {
            ChangeZoom(-1);
        }
        //---------------------------------------------------------------------------
        private void ChangeZoom(int delta)
        {
            // The target is rounded before stepping, so zoom buttons land on whole levels: a
            // target of 12.4 plus 1 gives 13, and the result is clamped to the map's min and max
            // zoom.
            map.TargetZoomLevel = Math.Max(map.MinZoomLevel,
                Math.Min(map.MaxZoomLevel, Math.Round(map.TargetZoomLevel) + delta));
        }
        //---------------------------------------------------------------------------
        private void ZoomToViewRect(Rect pRect)
        {
            // The view rectangle is converted first; a rectangle that maps to no bounding box
            // still stops playback and takes focus but leaves the view unchanged.
            var rectLL = map.ViewRectToBoundingBox(pRect);
            StopSimulation();
            this.Focus();
            if (rectLL != null)
                ZoomToBounds2(rectLL);
        }
        //---------------------------------------------------------------------------
        private void ResetAndFocus(bool focusMap)
        {
            StopSimulation();
            if (focusMap)
                this.Focus();
        }
        //---------------------------------------------------------------------------
        private Point ClampToCanvas(Point point)
        {
            // Each coordinate is clamped to the canvas: (-5, 300) on a 200 by 250 canvas becomes
            // (0, 250).
            return new Point(
                Math.Max(0, Math.Min(point.X, viewportCanvas.ActualWidth)),
                Math.Max(0, Math.Min(point.Y, viewportCanvas.ActualHeight)));
        }
        //---------------------------------------------------------------------------
        // the model point's world coordinates: VISSIMNetwork.PointToLongLat, as the other version of the control
        // (NetworkMapView.ZoomToPoint) converts its point before the same zoom and centring
        public void CenterAtPoint(Point mapPoint)
        {
            if (GetNetwork2() != null)
            {
                // The point is in model coordinates and is turned into world coordinates, whose Y
                // is used as latitude and X as longitude.
                Point networkPoint = GetNetwork2().PointToLongLat(mapPoint);
                // Zoom only increases here: with a maximum of 20, level 15 becomes 18, while level
                // 19 stays 19.
                map.ZoomLevel = Math.Max(map.ZoomLevel, map.MaxZoomLevel - 2);
                map.TargetCenter = new Location(networkPoint.Y, networkPoint.X);
            }
        }
        //---------------------------------------------------------------------------
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Guards against the handler running before the named result elements exist.
            if (resultsScroller == null || resultMessage == null)
                return;

            resultsScroller.Visibility = Visibility.Collapsed;
            resultMessage.Visibility = Visibility.Collapsed;
        }
        //---------------------------------------------------------------------------
        private void SetItems(IEnumerable<ChartLabel> results)
        {
            // A heading line comes first, then one button per result; each button's Tag carries
            // its result, which the click handler reads back.
            resultsPanel.Children.Add(new TextBlock
            {
                Text = LocalizedStrings.GetString(1924211663),
                Margin = new Thickness(0, 0, 0, 2)
            });
            foreach (ChartLabel result in results)
            {
                var button = new Button
                {
                    Content = new TextBlock
                    {
                        Text = result.Label,
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 244
                    },
                    Tag = result,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(4, 3, 4, 3),
                    Margin = new Thickness(0, 1, 0, 0)
                };
                button.Click += OnResultClicked;
                resultsPanel.Children.Add(button);
            }
            resultsScroller.Visibility = Visibility.Visible;
        }
        //---------------------------------------------------------------------------
        private void OnResultClicked(object sender, RoutedEventArgs e)
        {
            // A sender that is not a button, or a tag that is not a ChartLabel, is ignored.
            var result = (sender as Button)?.Tag as ChartLabel;
            if (result != null)
                NavigateToResult(result);
        }
        //---------------------------------------------------------------------------
        private void NavigateToResult(ChartLabel result)
        {
            // The label's left and top values are used as latitude and longitude, and its width as
            // the target zoom level; both results views are then hidden.
            map.TargetCenter = new Location(result.GetLeft(), result.GetTop());
            map.TargetZoomLevel = result.GetWidth();
            resultsScroller.Visibility = Visibility.Collapsed;
            resultMessage.Visibility = Visibility.Collapsed;
        }
        //---------------------------------------------------------------------------
        private void ShowSearchError(string message)
        {
            resultsScroller.Visibility = Visibility.Collapsed;
            resultMessage.Text = message;
            resultMessage.Visibility = Visibility.Visible;
        }
        //---------------------------------------------------------------------------
        private void OnMapMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handlers get first claim in a fixed order (link drawing, active UI scheduler, active mode
            // handler, selection drag), and the first that takes the click ends processing.
            if (AddLinkVertex(e))
                return;

            CloseDetails();
            if (GetUiScheduler().IsActive())
            {
                OnMapMouseDown2(e);
                return;
            }

            if (activeModeHandler?.OnMouseDown(e) ?? false)
                return;
            if (BeginSelectionDrag(e))
                return;

            // A click that nothing claimed clears the hit tester, the overlay and every selection,
            // so clicking empty map deselects everything.
            hitTester.ResetHitTester();
            SetOverlayVisual(null);
            ResetAllState();
            hitTester.Reset();
        }
        //---------------------------------------------------------------------------
        private void ResetAllState()
        {
            // Every selection setter gets 0, and SelectRule gets -1 as its second argument; this
            // is the reset used after an unclaimed click.
            SetNodeId(0L);
            SetSectionId(0L);
            SetObstacleId(0L);
            SetActiveObject(_selectedKind, 0L);
            SetTravelTimeId(0L);
            SelectRule(0L, -1);
            SetSelectedId(0L);
            SelectBusLine(0L);
            SetSelectedMeasurement(0L);
        }
        //---------------------------------------------------------------------------
        public void SetOverlayVisual(DrawingVisual visual)
        {
            hitTester.SetSelectionVisual(visual);
        }
        //---------------------------------------------------------------------------
        private void InitializeLayers()
        {
            string defaultLayerName = LocalizedStrings.GetString(1924211616);
            // The default layer loads through the adapter, and its tile source is set afterwards
            // by UpdateGeoapifyLayer, which depends on the configured key.
            this.tileLayer = new MapTileLayer
            {
                SourceName = defaultLayerName,
                TileImageLoader = new TileLoaderAdapter(),
                MaxZoomLevel = 20
            };
            UpdateGeoapifyLayer();
            mapLayersMenu.MapLayers.Add(new MapLayerItem { Text = defaultLayerName, Layer = this.tileLayer });

            var tileLayers = new[]
            {
                new LayerKey<string, string>(LocalizedStrings.GetString(1924211493), LocalizedStrings.GetString(1924532087)),
                new LayerKey<string, string>(LocalizedStrings.GetString(1924211479), LocalizedStrings.GetString(1924421958)),
                new LayerKey<string, string>(LocalizedStrings.GetString(1924211458), LocalizedStrings.GetString(1924535211))
            };
            foreach (var tileLayer in tileLayers)
            {
                var layer = new MapTileLayer
                {
                    TileSource = new TileSource
                    {
                        UriTemplate = LocalizedStrings.GetString(1924211579) + tileLayer.Layer + LocalizedStrings.GetString(1924211521),
                        Subdomains = new[]
                        {
                            LocalizedStrings.GetString(1924211896),
                            LocalizedStrings.GetString(1924211874),
                            LocalizedStrings.GetString(1924211860),
                            LocalizedStrings.GetString(1924211870)
                        }
                    },
                    MaxZoomLevel = 20,
                    SourceName = tileLayer.Name,
                    Description = LocalizedStrings.GetString(1924211840)
                };
                mapLayersMenu.MapLayers.Add(new MapLayerItem { Text = tileLayer.Name, Layer = layer });
            }

            // The three extra layers are taken from XAML resources and offered only when an API
            // key is set.
            if (!string.IsNullOrEmpty(BingMapsTileLayer.ApiKey))
            {
                mapLayersMenu.MapLayers.Add(new MapLayerItem
                {
                    Text = LocalizedStrings.GetString(1924211926),
                    Layer = (UIElement)Resources[LocalizedStrings.GetString(1924211917)]
                });
                mapLayersMenu.MapLayers.Add(new MapLayerItem
                {
                    Text = LocalizedStrings.GetString(1924211774),
                    Layer = (UIElement)Resources[LocalizedStrings.GetString(1924211735)]
                });
                mapLayersMenu.MapLayers.Add(new MapLayerItem
                {
                    Text = LocalizedStrings.GetString(1924211714),
                    Layer = (UIElement)Resources[LocalizedStrings.GetString(1924211823)]
                });
            }
            // Cache cleanup is deferred to the Loaded event, when the tile image loader's cache is
            // available to read.
            Loaded += OnLoaded;
        }
        //---------------------------------------------------------------------------
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var imageCacheCleaner = new ImageCacheCleaner();
            // The handler removes itself so each control runs this once, and the shared
            // interlocked flag further limits cleanup to the first instance that flips it from 0
            // to 1.
            Loaded -= OnLoaded;
            imageCacheCleaner.imageCache = TileImageLoader.Cache as ImageFileCache;
            // At most one of the two cache types matches; the SQLite branch runs only when the
            // cache is not an image file cache or the flag was already taken, and in that second
            // case the exchange returns 1 and nothing is scheduled.
            if (imageCacheCleaner.imageCache != null && Interlocked.Exchange(ref _sInitOnceCacheCleanupState, 1) == 0)
            {
                RunWithDelayAsync(imageCacheCleaner.CleanImageCacheAsync, TimeSpan.FromSeconds(2));
            }
            else
            {
                var cleanupRunner = new CacheCleanupRunner();
                cleanupRunner.sqliteCache = TileImageLoader.Cache as SQLiteCache;
                if (cleanupRunner.sqliteCache != null && Interlocked.Exchange(ref _sInitOnceCacheCleanupState, 1) == 0)
                    RunWithDelayAsync(cleanupRunner.RunCleanupAsync, TimeSpan.FromSeconds(2));
            }
        }
        //---------------------------------------------------------------------------
        private void ResetHeading(object sender, RoutedEventArgs e)
        {
            map.TargetHeading = 0;
        }
        //---------------------------------------------------------------------------
        private void OnMapLayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            UpdateGeoapifyLayer();
            // Once a key exists, a base layer that was hidden only because the default layer had
            // no key is switched back on, and the flag is cleared so this happens once.
            if (HasGeoapifyKey() && _deactivatedBecauseOfNoKeyInDefaultLayer && !IsMapLayerVisible() && map.MapLayer == this.tileLayer)
            {
                lockToggle.IsChecked = true;
                _deactivatedBecauseOfNoKeyInDefaultLayer = false;
            }
        }
        //---------------------------------------------------------------------------
        private void UpdateGeoapifyLayer()
        {
            // A null key counts as empty and whitespace is trimmed, so settings differing only in
            // spaces do not rebuild the layer.
            string key = (VHelper.Properties.Settings.Default.GeoapifyMapsKey ?? string.Empty).Trim();
            if (_geoapifyKeyLoaded == key)
                return;

            _geoapifyKeyLoaded = key;
            // Without a key, the description is prefixed with the authentication notice and the
            // tile source is set to null, so the default layer loads no tiles.
            this.SetTileLayerDescription();
            this.tileLayer.TileSource = !HasGeoapifyKey() ? null : new TileSource
            {
                UriTemplate = "https://maps.geoapify.com/v1/tile/positron/{z}/{x}/{y}.png?apiKey=" + Uri.EscapeDataString(key)
            };
        }
        //---------------------------------------------------------------------------
        //---------------------------------------------------------------------------
        private void OnMapDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click centering is suppressed while the scheduler is active or a route is
            // being edited, so it cannot interfere with those interactions.
            if (GetUiScheduler().IsActive() || IsRoutingEditing())
                return;

            if (e.ClickCount == 2)
            {
                // Center on the location that has been double-clicked.
                map.TargetCenter = map.ViewToLocation(e.GetPosition(map));
            }
        }
        //---------------------------------------------------------------------------
        /// <summary>
        /// Manages map dragging with the middle (scroll) button.
        /// </summary>
        private void OnMiddleButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag already holding the mouse capture is not restarted, and other buttons pass
            // through to the regular handlers.
            if (e.ChangedButton != MouseButton.Middle || map.IsMouseCaptured)
                return;

            middleDragStart = e.GetPosition(map);
            // Capturing the mouse keeps move events coming when the pointer leaves the map during
            // the drag.
            map.CaptureMouse();
            map.Cursor = Cursors.ScrollAll;
            e.Handled = true;
        }
        //---------------------------------------------------------------------------
        private void OnMiddleButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A middle release without a drag in progress is left for other handlers.
            if (e.ChangedButton != MouseButton.Middle || !middleDragStart.HasValue)
                return;

            EndMiddleDrag();
            e.Handled = true;
        }
        //---------------------------------------------------------------------------
        private void EndMiddleDrag()
        {
            middleDragStart = null;
            // Capture is released only if still held, because it may already have been lost.
            if (map.IsMouseCaptured)
                map.ReleaseMouseCapture();

            map.Cursor = null;
        }
        //---------------------------------------------------------------------------
        private void OnMouseMoved(object sender, MouseEventArgs e)
        {
            // The release is queued at input priority, so it runs after the current input event
            // has finished processing.
            this.Dispatcher.BeginInvoke(new Action(ReleasePendingDrag), DispatcherPriority.Input);
        }
        //---------------------------------------------------------------------------
        private void InitializeViewState()
        {
            // Ends every kind of capture and drag the editors can hold, leaving the view in a
            // neutral state.
            EndCapture();
            ClearDrag();
            ClearAllDrags();
            EndVertexEdit();
            CancelDrag2();
            CancelRouteDrag();
            ReleaseDragCapture();
            EndEditorDrag();
            EndInputDrag();
        }
        //---------------------------------------------------------------------------
        private bool TryTranslateDrag(MouseEventArgs args)
        {
            if (!middleDragStart.HasValue)
                return false;

            // A button released outside the captured events, such as after capture was lost, ends
            // the drag here instead of moving the map.
            if (args.MiddleButton != MouseButtonState.Pressed)
            {
                EndMiddleDrag();
                return false;
            }

            var position = args.GetPosition(map);
            // The delta is measured from the last position, which is then updated, so each move
            // translates the map by its increment only: moving from (100, 50) to (104, 47) shifts
            // it by (4, -3).
            var drag = position - middleDragStart.Value;
            middleDragStart = position;

            if (drag.LengthSquared > 0)
                map.TranslateMap(new Point(drag.X, drag.Y));

            args.Handled = true;
            return true;
        }
        //---------------------------------------------------------------------------
        private void UpdateCoordinateDisplay(object sender, MouseEventArgs args)
        {
            // During a middle drag the move is consumed entirely, and neither the hover state nor
            // the coordinate text is updated.
            if (TryTranslateDrag(args))
                return;

            UpdateHoverPoint(args.GetPosition(map));
            // The selection drag updates only when neither the link drawing nor the active mode handler
            // consumed the move.
            bool notHandled = !UpdateLinkDrawing(args) && !(activeModeHandler?.OnMouseMove(args) ?? false);
            if (notHandled)
                UpdateSelectionDrag(args);

            // Show location coordinates of mouse pointer position
            var geo = map.ViewToLocation(args.GetPosition(map));
            if (geo == null)
            {
                coordinateText.Text = string.Empty;
                return;
            }

            // Degrees are rounded to thousandths of a minute before splitting, so the minutes
            // never print as 60.000: 48.5 gives 2910000, which is 48 degrees and 30.000 minutes.
            int latitude = (int)Math.Round(geo.Latitude * 60000);
            int longitude = (int)Math.Round(Location.NormalizeLongitude(geo.Longitude) * 60000);
            char northSouth = 'N';
            char eastWest = 'E';
            // The sign becomes the hemisphere letter: -33.25 gives 1995000 with 'S', which is 33
            // degrees and 15.000 minutes.
            if (latitude < 0)
            {
                latitude = -latitude;
                northSouth = 'S';
            }
            if (longitude < 0)
            {
                longitude = -longitude;
                eastWest = 'W';
            }

            string posAsText = string.Format(CultureInfo.InvariantCulture, LocalizedStrings.GetString(1924212463),
                northSouth, latitude / 60000, latitude % 60000 / 1000d,
                eastWest, longitude / 60000, longitude % 60000 / 1000d);

            // the pointer's model coordinates: VISSIMNetwork.LatLongToVissimXY, as the other version of the control
            // (NetworkMapView.OnMapMouseMove) converts the same latitude and normalized longitude before appending them
            if (GetNetwork2() != null)
            {
                // The inverse projection maps the normalized pointer location to model
                // coordinates, which are appended with two decimals.
                Point screenPoint = GetNetwork2().LatLongToVissimXY(
                    geo.Latitude,
                    Location.NormalizeLongitude(geo.Longitude));
                posAsText += string.Format(CultureInfo.InvariantCulture, "  -  VISSIM: {0:0.00}, {1:0.00}", screenPoint.X, screenPoint.Y);
            }

            coordinateText.Text = posAsText;
        }
        //---------------------------------------------------------------------------
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing the stored position before redrawing removes the pointer's hover drawing
            // from the overlay.
            _mousePos = null;                            // mark mouse as away 
            RedrawOverlay();
            ResetWhenNoSelection();
            coordinateText.Text = string.Empty;
        }
        //---------------------------------------------------------------------------
        private void OnManipulationInertia(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // WPF measures this deceleration in device-independent units per millisecond squared,
            // so 0.001 lets a flicked pan glide a long way.
            e.TranslationBehavior.DesiredDeceleration = 0.001;
        }
        //---------------------------------------------------------------------------
        private void OnMapLayerChanged(object sender, EventArgs e)
        {
            // The flag records that the default layer was chosen without a key, so
            // OnMapLayerPropertyChanged can re-enable it once a key is added.
            _deactivatedBecauseOfNoKeyInDefaultLayer = this.tileLayer != null && map.MapLayer == this.tileLayer && !HasGeoapifyKey();
            if (lockToggle == null || map.MapLayer == null)
                return;

            // The new layer's visibility follows the toggle button, and the background brush is
            // reapplied after the switch.
            if (lockToggle.IsChecked.Value)
                map.MapLayer.Visibility = Visibility.Visible;
            else
                map.MapLayer.Visibility = Visibility.Hidden;
            map.Background = backgroundBrush;
        }
        //---------------------------------------------------------------------------
        private void OnLayerMenuOpened(object sender, RoutedEventArgs e)
        {
            // The current layer is hidden while the layer menu is open and shown again when the
            // menu closes.
            if (map.MapLayer != null)
                map.MapLayer.Visibility = Visibility.Hidden;
        }
        //---------------------------------------------------------------------------
        private void OnLayerMenuClosed(object sender, RoutedEventArgs e)
        {
            if (map.MapLayer != null)
                map.MapLayer.Visibility = Visibility.Visible;
        }
        //---------------------------------------------------------------------------
        public void ToggleBaseLayer()
        {
            if (IsMapLayerVisible())
                return;

            lockToggle.IsChecked = !lockToggle.IsChecked;
        }
    }
}
