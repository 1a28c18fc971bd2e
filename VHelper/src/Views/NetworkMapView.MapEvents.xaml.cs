/*
 * Routes keyboard, mouse, size and viewport events of the network map to the view's panning,
 * zooming, selection and relayout calls. Key presses arrive in HandleKeyNavigation. It gives
 * Escape to the measuring tool or the busy overlay first, then offers the key to a fixed chain of
 * handlers, and finally treats Tab and Enter as selection keys whose result goes out through
 * itemSelected. HandleMapKeyDown pans and zooms from the map's current center and viewport.
 * Viewport changes redraw overlays, copy the visible bounds into user settings and raise
 * viewportChanged. Loaded and Unloaded pair the subscription to AppState changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using MapControl;
using Microsoft.Win32;
using Newtonsoft.Json;
using VHelper;
using Shapes = System.Windows.Shapes;

#nullable enable

namespace Views
{
    // The map's option list items are the option view model (the global OptionItem is another class).
    using OptionItem = global::OptionViewModel;
    public sealed partial class NetworkMapView : UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Handles keys in a set order: Escape while measuring beats Escape while busy, and both
        /// come before the handler chain, so one Escape press does only one thing.
        /// </summary>
        private void HandleKeyNavigation(object? sender, System.Windows.Input.KeyEventArgs e)
        {
            if (IsMeasuring && e.Key == System.Windows.Input.Key.Escape)
            {
                DistanceMeasurementToolDeactivate();
                this.Focus();
                e.Handled = true;
                return;
            }

            if (IsBusy() && e.Key == System.Windows.Input.Key.Escape)
            {
                HideSelectionOverlay();
                this.Focus();
                e.Handled = true;
                return;
            }

            // The || chain stops at the first handler that returns true, so earlier handlers win a
            // key that several could use, and reordering them changes which one acts. Returning
            // here also skips the Tab and Enter checks below.
            if (HandleResultKey(e) ||
                HandleRouteKeyDown(e) ||
                HandleEditKey(e) ||
                HandleEditKeyDown(e) ||
                HandleViewKeyDown(e) ||
                HandleKeyDown(e) ||
                HandleKeyDown2(e) ||
                HandleLinkKeyDown(e) ||
                HandleEditKeyDown2(e) ||
                HandleConflictKeyDown(e) ||
                HandleBusKeyDown(e) ||
                HandleSelectionKey(e) ||
                HandleDeleteKey(e))
            {
                return;
            }

            // Tab is taken only when this control itself, not a child, holds focus and no modifier
            // other than Shift is down. Whether Shift is held is passed to SelectFromHitTest. The
            // key is marked handled only when that call returns true; otherwise normal focus
            // navigation goes on.
            if (e.Key == System.Windows.Input.Key.Tab &&
                this.IsKeyboardFocused &&
                (System.Windows.Input.Keyboard.Modifiers & ~System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.None &&
                OverlayLayer.SelectFromHitTest((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != 0))
            {
                e.Handled = true;
            }

            // Enter is ignored while the input box has focus, so pressing it there is left to the
            // box.
            if (e.Key == System.Windows.Input.Key.Return &&
                System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None &&
                !InputBox.IsKeyboardFocusWithin)
            {
                // ReadLocalValue returns DependencyProperty.UnsetValue, not null, when Tag was
                // never set locally. Both are tested before falling back to the road that the
                // current network returns for AppState.GetTick().
                object? target = OverlayLayer.GetOverlayVisual()?.ReadLocalValue(System.Windows.FrameworkElement.TagProperty);
                if (target == null || target == System.Windows.DependencyProperty.UnsetValue)
                {
                    target = CurrentNetwork()?.GetRoad(AppState.GetTick());
                }

                // When neither the overlay Tag nor the fallback road gives a target, nothing is
                // raised and the key stays unhandled.
                if (target != null && target != System.Windows.DependencyProperty.UnsetValue)
                {
                    itemSelected?.Invoke(this, target);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Adds a handler without a lock. It combines the handler into a snapshot and swaps the
        /// result in only if itemSelected still equals that snapshot. If another thread changed it
        /// meanwhile, CompareExchange returns the newer list and the loop retries on it, so a
        /// concurrent add or remove is not overwritten.
        /// </summary>
        internal void AddConnectorSelected(EventHandler<object> handler)
        {
            EventHandler<object> current = itemSelected;
            EventHandler<object> previous;
            do
            {
                previous = current;
                EventHandler<object> combined = (EventHandler<object>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref itemSelected, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Uses the same compare-and-swap loop as AddConnectorSelected. Delegate.Remove takes off
        /// the last matching registration, returns the list unchanged when the handler is absent,
        /// and yields null once the last handler is gone.
        /// </summary>
        internal void RemoveConnectorSelected(EventHandler<object> handler)
        {
            EventHandler<object> current = itemSelected;
            EventHandler<object> previous;
            do
            {
                previous = current;
                EventHandler<object> remaining = (EventHandler<object>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref itemSelected, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Chooses between DistanceMeasurementToolDeactivate and DistanceMeasurementToolActivate
        /// from the current IsMeasuring value.
        /// </summary>
        internal void ToggleOverlay()
        {
            if (IsMeasuring)
            {
                DistanceMeasurementToolDeactivate();
            }
            else
            {
                DistanceMeasurementToolActivate();
            }
        }

        private void HandleMapKeyDown(object? sender, System.Windows.Input.KeyEventArgs e)
        {
            // Gate: don't act while an overlay is open, the view is busy or the input box has focus.
            if (IsMeasuring || IsBusy() || InputBox.IsKeyboardFocusWithin) { return; }

            // Center and viewport are read once before the switch, so every step is measured from
            // MapView.Center at the time of the key press.
            MapControl.Location center = new(MapView.Center.Latitude, MapView.Center.Longitude);
            MapControl.BoundingBox viewport = MapView.ViewRectToBoundingBox(new System.Windows.Rect(0, 0, MapView.ActualWidth, MapView.ActualHeight));
            double panStepLat = (viewport.South - viewport.North) / 2.0;   // half-viewport per arrow press
            double panStepLon = (viewport.East - viewport.West) / 2.0;
            if (e.Key == System.Windows.Input.Key.Left ||
                e.Key == System.Windows.Input.Key.Right ||
                e.Key == System.Windows.Input.Key.Up ||
                e.Key == System.Windows.Input.Key.Down ||
                e.Key == System.Windows.Input.Key.OemPlus ||
                e.Key == System.Windows.Input.Key.Add ||
                e.Key == System.Windows.Input.Key.OemMinus ||
                e.Key == System.Windows.Input.Key.Subtract ||
                e.Key == System.Windows.Input.Key.Home ||
                e.Key == System.Windows.Input.Key.Prior ||
                e.Key == System.Windows.Input.Key.Next)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Left:
                        MapView.TargetCenter = new MapControl.Location(center.Latitude, center.Longitude - panStepLon);
                        break;
                    case System.Windows.Input.Key.Right:
                        MapView.TargetCenter = new MapControl.Location(center.Latitude, center.Longitude + panStepLon);
                        break;
                    // South minus North is negative here. For example, North 48.2 and South 48.0
                    // give a step of -0.1, so Up, which subtracts the step, raises latitude by 0.1
                    // and Down lowers it.
                    case System.Windows.Input.Key.Up:
                        MapView.TargetCenter = new MapControl.Location(center.Latitude - panStepLat, center.Longitude);
                        break;
                    case System.Windows.Input.Key.Down:
                        MapView.TargetCenter = new MapControl.Location(center.Latitude + panStepLat, center.Longitude);
                        break;
                    case System.Windows.Input.Key.Prior:
                    case System.Windows.Input.Key.Add:
                    case System.Windows.Input.Key.OemPlus:
                        // Zooms in to a whole level at least half a level above the current one:
                        // 10.3 gives Floor(11.8) = 11, and 10.7 gives Floor(12.2) = 12.
                        MapView.TargetZoomLevel = Math.Floor(MapView.ZoomLevel + 1.5);
                        break;
                    case System.Windows.Input.Key.Next:
                    case System.Windows.Input.Key.Subtract:
                    case System.Windows.Input.Key.OemMinus:
                        // Mirrors the zoom-in rule: 10.3 gives Ceiling(8.8) = 9, and 10.0 gives
                        // Ceiling(8.5) = 9.
                        MapView.TargetZoomLevel = Math.Ceiling(MapView.ZoomLevel - 1.5);
                        break;
                    case System.Windows.Input.Key.Home:
                        ZoomToCurrentNetwork();
                        break;
                }

                // Only the listed keys are marked handled, so all other keys keep routing.
                e.Handled = true;
            }
        }

        private void FocusOnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Gate: don't steal focus from an active text edit on this page.
            if (InputBox.IsKeyboardFocusWithin) { return; }
            this.Focus();
        }

        internal MapControl.BoundingBox? GetCurrentBoundingBox()
        {
            // Before layout, or while the map has no size, null is returned instead of a box for
            // an empty rect.
            if (MapView.ActualWidth <= 0 || MapView.ActualHeight <= 0)
            {
                return null;
            }

            return MapView.ViewRectToBoundingBox(new System.Windows.Rect(0, 0, MapView.ActualWidth, MapView.ActualHeight));
        }

        private void OnViewportChanged(object? sender, MapControl.ViewportChangedEventArgs e)
        {
            RedrawOverlay();
            RefreshViewportOverlays();
            // Persist the current viewport in the user settings.
            var vp = GetCurrentBoundingBox();
            // This runs on every viewport change, so the four settings are rewritten on each pan
            // or zoom while IsLegendVisible() is true and a box exists.
            if (IsLegendVisible() && vp is not null)
            {
                VHelper.Properties.Settings.Default.ViewPortWest = vp.West;
                VHelper.Properties.Settings.Default.ViewPortEast = vp.East;
                VHelper.Properties.Settings.Default.ViewPortSouth = vp.South;
                VHelper.Properties.Settings.Default.ViewPortNorth = vp.North;
            }
            // suppressViewportChanged lets viewportChanged be skipped, while the redraw and the
            // settings update above still run.
            if (!suppressViewportChanged)
            {
                viewportChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnMapSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshViewportOverlays();
        }

        private void OnLoadedReset(object sender, RoutedEventArgs e)
        {
            // Any measuring state is cleared each time this handler runs on load.
            DistanceMeasurementToolDeactivate();
        }

        private void ResetViews2()
        {
            ToggleEditMode();
            RedrawOverlay();
        }

        private void OnPanelSizeChanged(object sender, SizeChangedEventArgs e) => RedrawOverlay();

        private void OnFlushRequested(object sender, RoutedEventArgs e)
        {
            GetListGuard().CancelDrawing();
        }

        private void OnLoadedSubscribe(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once in WPF, so the handler is removed before it is added
            // to avoid a double registration. OnUnloadedUnsubscribe removes it again.
            AppState.RemoveChangedHandler(this.OnHostReset);
            AppState.AddChangedHandler(this.OnHostReset);

            // When the view is already editing at load, OnHostReset runs at once rather than
            // waiting for the next AppState change.
            if (IsEditing())
            {
                this.OnHostReset(this, EventArgs.Empty);
            }
        }

        private void OnUnloadedUnsubscribe(object sender, RoutedEventArgs e) => AppState.RemoveChangedHandler(this.OnHostReset);

        private System.Windows.Point? TryGetMapPoint(System.Windows.Point point)
        {
            // Returns null when TryTransformToAncestor fails; otherwise it returns a new point
            // built from the transformed coordinates.
            return this.OverlayLayer.TryTransformToAncestor(point, out var routePoint) ? new System.Windows.Point(routePoint.X, routePoint.Y) : null;
        }

        private Tuple<VISSIMLinkConnector, double, double, int> CreateLinkTuple(BusStop stop)
        {
            // Packs the road for the stop's LinkID together with the stop's Position, Length and
            // LaneID, in that order.
            return Tuple.Create<VISSIMLinkConnector, double, double, int>(this.CurrentNetwork().GetRoad(stop.LinkID), stop.Position, stop.Length, stop.LaneID);
        }

        private bool HasLinkConnector(long linkId)
        {
            return this.CurrentNetwork().GetRoad(linkId) != null;
        }

        /// <summary>
        /// Gives 0 for the focused conflict area and 1 for any other area.
        /// </summary>
        private int GetLinkIndex(ConflictArea area) => area.ID != this.focusedConflictAreaId ? 1 : 0;

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            RefreshToolChecks();
        }
        private void ResetToggleState(object sender, EventArgs e)
        {
            // Records the UTC time of the reset in lastToolsToggleReset before unchecking
            // ToolsToggle.
            this.lastToolsToggleReset = DateTime.UtcNow;
            this.ToolsToggle.IsChecked = false;
        }
        private void ResetOtherToggle(object sender, EventArgs e)
        {
            this.lastLayerToggleReset = DateTime.UtcNow;

            // When no layer entry is active, there is no second toggle to uncheck, so only the
            // timestamp is updated.
            if (this.activeLayerEntry != null)
            {
                this.activeLayerEntry.SecondToggle.IsChecked = false;
            }
        }

        /// <summary>
        /// This and the following size, property and routed handlers all funnel into
        /// RelayoutPanels.
        /// </summary>
        private void OnSizeChangedUpdate(object sender, SizeChangedEventArgs e)
        {
            RelayoutPanels();
        }
        private void OnPanelResized(object sender, System.Windows.SizeChangedEventArgs e)
        {
            RelayoutPanels();
        }
        private void OnMapResized(object sender, System.Windows.SizeChangedEventArgs e)
        {
            RelayoutPanels();
        }

        private void OnPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RelayoutPanels();
        }

        private void OnLayerPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RelayoutPanels();
        }

        private void OnRoutedRefresh(object sender, RoutedEventArgs e)
        {
            RelayoutPanels();
        }

        /// <summary>
        /// Index 0 always passes false to CreateItem. Later indexes pass true only when the
        /// descriptor's Type is in defaultKinds.
        /// </summary>
        private OptionItem ResolveItemInfo(ItemDescriptor descriptor, int index) => this.CreateItem(descriptor, index > 0 && defaultKinds.Contains(descriptor.Type));

        private ButtonInfo GetRadioSetting(RadioButton button) => this.radioSettings[button];

        /// <summary>
        /// Behaves like ResolveItemInfo at index 0: CreateItem always receives false.
        /// </summary>
        private OptionItem ResolveItem(ItemDescriptor descriptor) => this.CreateItem(descriptor, false);

        private void OnResetRequested(object sender, RoutedEventArgs e)
        {
            // Calls the same HideSelectionOverlay that Escape triggers while the view is busy.
            HideSelectionOverlay();
        }
    }
}
