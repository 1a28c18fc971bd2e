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
    public sealed partial class NetworkMapView : UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        private void HandleKeyNavigation(object? sender, System.Windows.Input.KeyEventArgs e)
        {
            if (IsOverlayOpen() && e.Key == System.Windows.Input.Key.Escape)
            {
                CloseOverlay();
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

            if (e.Key == System.Windows.Input.Key.Tab &&
                this.IsKeyboardFocused &&
                (System.Windows.Input.Keyboard.Modifiers & ~System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.None &&
                OverlayLayer.SelectFromHitTest((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != 0))
            {
                e.Handled = true;
            }

            if (e.Key == System.Windows.Input.Key.Return &&
                System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None &&
                !InputBox.IsKeyboardFocusWithin)
            {
                object? target = OverlayLayer.GetOverlayVisual()?.ReadLocalValue(System.Windows.FrameworkElement.TagProperty);
                if (target == null || target == System.Windows.DependencyProperty.UnsetValue)
                {
                    target = CurrentNetwork()?.GetRoad(AppState.GetTick());
                }

                if (target != null && target != System.Windows.DependencyProperty.UnsetValue)
                {
                    connectorSelected?.Invoke(this, target);
                    e.Handled = true;
                }
            }
        }

        internal void AddConnectorSelected(EventHandler<object> handler)
        {
            EventHandler<object> current = connectorSelected;
            EventHandler<object> previous;
            do
            {
                previous = current;
                EventHandler<object> combined = (EventHandler<object>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref connectorSelected, combined, previous);
            }
            while (current != previous);
        }

        internal void RemoveConnectorSelected(EventHandler<object> handler)
        {
            EventHandler<object> current = connectorSelected;
            EventHandler<object> previous;
            do
            {
                previous = current;
                EventHandler<object> remaining = (EventHandler<object>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref connectorSelected, remaining, previous);
            }
            while (current != previous);
        }

        internal void ToggleOverlay()
        {
            if (IsOverlayOpen())
            {
                CloseOverlay();
            }
            else
            {
                OpenOverlay();
            }
        }

        private void HandleMapKeyDown(object? sender, System.Windows.Input.KeyEventArgs e)
        {
            // Gate: don't act while an overlay is open, the view is busy or the input box has focus.
            if (IsOverlayOpen() || IsBusy() || InputBox.IsKeyboardFocusWithin) { return; }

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
                    case System.Windows.Input.Key.Up:
                        MapView.TargetCenter = new MapControl.Location(center.Latitude - panStepLat, center.Longitude);
                        break;
                    case System.Windows.Input.Key.Down:
                        MapView.TargetCenter = new MapControl.Location(center.Latitude + panStepLat, center.Longitude);
                        break;
                    case System.Windows.Input.Key.Prior:
                    case System.Windows.Input.Key.Add:
                    case System.Windows.Input.Key.OemPlus:
                        MapView.TargetZoomLevel = Math.Floor(MapView.ZoomLevel + 1.5);
                        break;
                    case System.Windows.Input.Key.Next:
                    case System.Windows.Input.Key.Subtract:
                    case System.Windows.Input.Key.OemMinus:
                        MapView.TargetZoomLevel = Math.Floor(MapView.ZoomLevel - 1.5);
                        break;
                    case System.Windows.Input.Key.Home:
                        ZoomToCurrentNetwork();
                        break;
                }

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
            if (IsLegendVisible() && vp is not null)
            {
                VHelper.Properties.Settings.Default.ViewPortWest = vp.West;
                VHelper.Properties.Settings.Default.ViewPortEast = vp.East;
                VHelper.Properties.Settings.Default.ViewPortSouth = vp.South;
                VHelper.Properties.Settings.Default.ViewPortNorth = vp.North;
            }
            if (!suppressViewportChanged)
            {
                viewportChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/VHelper;component/map.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            System.Delegate retValue = System.Delegate.CreateDelegate(delegateType, this, handler);
            return retValue;
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((NetworkMapView)(target)).MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.FocusOnMouseUp);
                    ((NetworkMapView)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.HandleMapKeyDown);
                    ((NetworkMapView)target).PreviewKeyDown += this.HandleKeyNavigation;
                    return;
                case 6:
                    MapView = ((MapControl.Map)(target));
                    MapView.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMapClick);
                    MapView.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnMapMouseDown);
                    MapView.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnCanvasMouseDown);
                    MapView.PreviewMouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnCanvasMouseUp);
                    MapView.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMapDoubleClick);
                    MapView.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.OnMapMouseMove);
                    MapView.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMapMouseLeave);
                    MapView.ManipulationInertiaStarting += new System.EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs>(this.OnManipulationInertiaStarting);
                    MapView.ViewportChanged += new System.EventHandler<MapControl.ViewportChangedEventArgs>(this.OnViewportChanged);
                    return;
                case 7:
                    OverlayLayer = ((OverlayHost)(target));
                    return;
                case 8:
                    OverlayCanvas = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 9:
                    MarkerCanvas = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 10:
                    EditCanvas = ((System.Windows.Controls.Canvas)(target));
                    EditCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnEditCanvasMouseDown);
                    EditCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(this.OnEditCanvasMouseMove);
                    EditCanvas.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnEditCanvasMouseLeave);
                    EditCanvas.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnEditCanvasRightButtonDown);
                    return;
                case 11:
                    SelectionCanvas = ((System.Windows.Controls.Canvas)(target));
                    SelectionCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnSelectionMouseDown);
                    SelectionCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(this.OnSelectionMouseMove);
                    SelectionCanvas.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnSelectionMouseUp);
                    SelectionCanvas.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CancelSelection);
                    SelectionCanvas.LostMouseCapture += new System.Windows.Input.MouseEventHandler(this.OnOverlayMouseLeave);
                    return;
                case 12:
                    SelectionRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 13:
                    ToolbarPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 14:
                    ToolbarBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 15:
                    ToolbarRadio1 = ((System.Windows.Controls.RadioButton)(target));
                    ToolbarRadio1.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 16:
                    ToolbarInnerPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 17:
                    ToolbarRadio2 = ((System.Windows.Controls.RadioButton)(target));
                    ToolbarRadio2.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 18:
                    Group1Panel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 19:
                    Group1Items = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 20:
                    Group1Option1 = ((System.Windows.Controls.RadioButton)(target));
                    Group1Option1.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 21:
                    Group1Option2 = ((System.Windows.Controls.RadioButton)(target));
                    Group1Option2.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 22:
                    Group1Option3 = ((System.Windows.Controls.RadioButton)(target));
                    Group1Option3.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 23:
                    Group1Option4 = ((System.Windows.Controls.RadioButton)(target));
                    Group1Option4.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 24:
                    Group1Option5 = ((System.Windows.Controls.RadioButton)(target));
                    Group1Option5.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 25:
                    Group1Option6 = ((System.Windows.Controls.RadioButton)(target));
                    Group1Option6.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 26:
                    Group1Option7 = ((System.Windows.Controls.RadioButton)(target));
                    Group1Option7.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 27:
                    Group1Header = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 28:
                    Group1Expander = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    Group1Expander.Click += new System.Windows.RoutedEventHandler(this.OnLayerItemClicked);
                    return;
                case 29:
                    Group1Icon = ((System.Windows.Controls.Image)(target));
                    return;
                case 30:
                    Group1Pin = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    Group1Pin.Click += new System.Windows.RoutedEventHandler(this.OnLayerRadioChecked);
                    return;
                case 31:
                    Group2Panel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 32:
                    Group2Items = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 33:
                    Group2Option1 = ((System.Windows.Controls.RadioButton)(target));
                    Group2Option1.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 34:
                    Group2Option2 = ((System.Windows.Controls.RadioButton)(target));
                    Group2Option2.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 35:
                    Group2Option3 = ((System.Windows.Controls.RadioButton)(target));
                    Group2Option3.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 36:
                    Group2Option4 = ((System.Windows.Controls.RadioButton)(target));
                    Group2Option4.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 37:
                    Group2Option5 = ((System.Windows.Controls.RadioButton)(target));
                    Group2Option5.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 38:
                    Group2Option6 = ((System.Windows.Controls.RadioButton)(target));
                    Group2Option6.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 39:
                    Group2Header = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 40:
                    Group2Expander = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    Group2Expander.Click += new System.Windows.RoutedEventHandler(this.OnLayerItemClicked);
                    return;
                case 41:
                    Group2Icon = ((System.Windows.Controls.Image)(target));
                    return;
                case 42:
                    Group2Pin = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    Group2Pin.Click += new System.Windows.RoutedEventHandler(this.OnLayerRadioChecked);
                    return;
                case 43:
                    Group3Panel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 44:
                    Group3Items = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 45:
                    Group3Option1 = ((System.Windows.Controls.RadioButton)(target));
                    Group3Option1.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 46:
                    Group3Option2 = ((System.Windows.Controls.RadioButton)(target));
                    Group3Option2.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 47:
                    Group3Option3 = ((System.Windows.Controls.RadioButton)(target));
                    Group3Option3.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 48:
                    Group3Option4 = ((System.Windows.Controls.RadioButton)(target));
                    Group3Option4.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 49:
                    Group3Option5 = ((System.Windows.Controls.RadioButton)(target));
                    Group3Option5.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 50:
                    Group3Header = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 51:
                    Group3Expander = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    Group3Expander.Click += new System.Windows.RoutedEventHandler(this.OnLayerItemClicked);
                    return;
                case 52:
                    Group3Icon = ((System.Windows.Controls.Image)(target));
                    return;
                case 53:
                    Group3Pin = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    Group3Pin.Click += new System.Windows.RoutedEventHandler(this.OnLayerRadioChecked);
                    return;
                case 54:
                    Group4Panel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 55:
                    Group4Items = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 56:
                    Group4Option1 = ((System.Windows.Controls.RadioButton)(target));
                    Group4Option1.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 57:
                    Group4Option2 = ((System.Windows.Controls.RadioButton)(target));
                    Group4Option2.Click += new System.Windows.RoutedEventHandler(this.OnToolSelected);
                    return;
                case 58:
                    Group4Header = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 59:
                    Group4Expander = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    Group4Expander.Click += new System.Windows.RoutedEventHandler(this.OnLayerItemClicked);
                    return;
                case 60:
                    Group4Icon = ((System.Windows.Controls.Image)(target));
                    return;
                case 61:
                    Group4Pin = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    Group4Pin.Click += new System.Windows.RoutedEventHandler(this.OnLayerRadioChecked);
                    return;
                case 62:
                    toolPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 63:
                    selectModeButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    selectModeButton.Click += new System.Windows.RoutedEventHandler(this.OnToolChecked);
                    return;
                case 64:
                    polygonModeButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    polygonModeButton.Click += new System.Windows.RoutedEventHandler(this.OnToolChecked);
                    return;
                case 65:
                    lineModeButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    lineModeButton.Click += new System.Windows.RoutedEventHandler(this.OnToolChecked);
                    return;
                case 66:
                    modeOptionsButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    modeOptionsButton.Click += new System.Windows.RoutedEventHandler(this.OnModeOptionsClick);
                    return;
                case 67:
                    InfoPopup = ((System.Windows.Controls.Primitives.Popup)(target));
                    return;
                case 68:
                    InfoPopupTitle = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 69:
                    InfoPopupItems = ((System.Windows.Controls.ItemsControl)(target));
                    return;
                case 70:
                    InfoCard = ((System.Windows.Controls.Border)(target));
                    return;
                case 71:
                    InfoCardImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 72:
                    InfoCardTitle = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 73:
                    InfoCardText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 74:
                    SearchContainer = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 75:
                    SearchBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 76:
                    InputBox = ((System.Windows.Controls.TextBox)(target));
                    InputBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnSearchTextChanged);
                    InputBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.OnKeyDownAsync);
                    return;
                case 77:
                    SearchButton = ((System.Windows.Controls.Button)(target));
                    SearchButton.Click += new System.Windows.RoutedEventHandler(this.OnViewLoadedAsync);
                    return;
                case 78:
                    MessageText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 79:
                    ResultsScroller = ((System.Windows.Controls.ScrollViewer)(target));
                    return;
                case 80:
                    ResultsPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 81:
                    CoordinatesReadout = ((CoordinateLabel)(target));
                    return;
                case 82:
                    MapControlsPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 83:
                    GeoapifyToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    GeoapifyToggle.Checked += new System.Windows.RoutedEventHandler(this.ShowMapLayer);
                    GeoapifyToggle.Unchecked += new System.Windows.RoutedEventHandler(this.HideMapLayer);
                    return;
                case 84:
                    LayersMenu = ((MapControl.UiTools.MapLayersMenuButton)(target));
                    LayersMenu.MapLayerChanged += new System.EventHandler(this.ApplyLayerVisibility);
                    return;
                case 85:
                    MapScaleBar = ((MapControl.MapScale)(target));
                    return;
                case 86:
                    ToolsToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    ToolsToggle.Click += new System.Windows.RoutedEventHandler(this.OnToolsToggleClick);
                    return;
                case 87:
                    ToolsPopup = ((System.Windows.Controls.Primitives.Popup)(target));
                    return;
                case 88:
                    ToolsItems = ((System.Windows.Controls.ItemsControl)(target));
                    return;
                case 89:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ResetHeading);
                    return;
                case 90:
                    overlayCanvas = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 91:
                    DetailsPanel = ((System.Windows.Controls.Border)(target));
                    return;
                case 92:
                    DetailsConflictText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 93:
                    typeText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 94:
                    idText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 95:
                    DetailsLabelText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 96:
                    distanceText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 97:
                    DetailsNoteText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 98:
                    DetailsDistanceText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 99:
                    OverlayCanvas2 = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 100:
                    TooltipBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 101:
                    TooltipTitle = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 102:
                    TooltipListLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 103:
                    TooltipItems = ((System.Windows.Controls.ItemsControl)(target));
                    return;
                case 104:
                    TooltipDescription = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 105:
                    WarningBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 106:
                    WarningText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 107:
                    ActionButton = ((System.Windows.Controls.Button)(target));
                    ActionButton.Click += new System.Windows.RoutedEventHandler(this.OnConfirmClick);
                    return;
                case 108:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCancelClick);
                    return;
                case 109:
                    RouteInfoBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 110:
                    RouteInfoPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 111:
                    infoBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 112:
                    StatusTitle = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 113:
                    DetailText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 114:
                    SubDetailText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 115:
                    ZoomPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 116:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ZoomIn);
                    return;
                case 117:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ZoomOut);
                    return;
            }
            this._contentLoaded = true;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 2:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnGroupExpanderClick);
                    break;
                case 3:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOptionButtonClick);
                    break;
                case 4:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnFilterPopupClosed);
                    break;
                case 5:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnMapPopupClosed);
                    break;
            }
        }

        private void OnMapSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshViewportOverlays();
        }

        private void OnLoadedReset(object sender, RoutedEventArgs e)
        {
            CloseOverlay();
        }

        private void ResetViews2()
        {
            ToggleEditMode();
            RedrawOverlay();
        }

        private void OnPanelSizeChanged(object sender, SizeChangedEventArgs e) => RedrawOverlay();

        private void OnFlushRequested(object sender, RoutedEventArgs e)
        {
            GetCache().gip();
        }

        private void OnLoadedSubscribe(object sender, RoutedEventArgs e)
        {
            AppState.RemoveChangedHandler(this.OnHostReset);
            AppState.AddChangedHandler(this.OnHostReset);

            if (IsEditing())
            {
                this.OnHostReset(this, EventArgs.Empty);
            }
        }

        private void OnUnloadedUnsubscribe(object sender, RoutedEventArgs e) => AppState.RemoveChangedHandler(this.OnHostReset);

        private System.Windows.Point? TryGetMapPoint(System.Windows.Point point)
        {
            return this.OverlayLayer.TryTransformToAncestor(point, out var routePoint) ? new System.Windows.Point(routePoint.X, routePoint.Y) : null;
        }

        private Tuple<VISSIMLinkConnector, double, double, int> CreateLinkTuple(BusStop stop)
        {
            return Tuple.Create<VISSIMLinkConnector, double, double, int>(this.CurrentNetwork().GetRoad(stop.LinkID), stop.Position, stop.Length, stop.LaneID);
        }

        private bool HasLinkConnector(long linkId)
        {
            return this.CurrentNetwork().GetRoad(linkId) != null;
        }

        private int GetLinkIndex(ConflictArea area) => area.ID != this.focusedConflictAreaId ? 1 : 0;

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            RefreshToolChecks();
        }
        private void ResetToggleState(object sender, EventArgs e)
        {
            this.lastToolsToggleReset = DateTime.UtcNow;
            this.ToolsToggle.IsChecked = false;
        }
        private void ResetOtherToggle(object sender, EventArgs e)
        {
            this.lastLayerToggleReset = DateTime.UtcNow;

            if (this.activeLayerEntry != null)
            {
                this.activeLayerEntry.SecondToggle.IsChecked = false;
            }
        }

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

        private OptionItem ResolveItemInfo(ItemDescriptor descriptor, int index) => this.CreateItem(descriptor, index > 0 && this.groupedItemTypes.Contains(descriptor.Type));

        private ButtonInfo GetRadioSetting(RadioButton button) => this.radioButtonSettings[button];

        private OptionItem ResolveItem(ItemDescriptor descriptor) => this.CreateItem(descriptor, false);

        private void OnResetRequested(object sender, RoutedEventArgs e)
        {
            HideSelectionOverlay();
        }
    }
}
