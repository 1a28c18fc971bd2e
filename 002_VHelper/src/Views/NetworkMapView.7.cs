using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views {
    public sealed partial class NetworkMapView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        private void RelayoutPanels() {
            if (xot == null || xoy || !this.IsLoaded) {
                return;
            }

            xoy = true;
            try {
                double leftWidth = xsq.ActualWidth + xsq.Margin.Left + xsq.Margin.Right;
                double rightMargin = xsi.Margin.Right;
                FitLayersToWidth(this.ActualWidth - leftWidth - rightMargin);
                xpz.Margin = new Thickness(leftWidth, 8, rightMargin, 0);
                double topMargin = xqa.Visibility == System.Windows.Visibility.Visible ? 8 + MeasureToolbarHeight() + 6 : 8;
                xsi.Margin = new Thickness(xsi.Margin.Left, topMargin, rightMargin, 0);
                LayoutDropdown();
                if (xox != null && xox.Panel.Visibility != System.Windows.Visibility.Visible) {
                    xsb.IsOpen = false;
                }
            } finally {
                xoy = false;
            }
        }
        private void LayoutDropdown() {
            double centerWidth = System.Math.Max(0, ActualWidth - xpz.Margin.Left - xpz.Margin.Right);
            double availableRightSideWidth = xsi.IsVisible && xsi.ActualWidth > 0 ? 2 * (ActualWidth - xpz.Margin.Right - xsi.ActualWidth - (xpz.Margin.Left + centerWidth / 2)) - 16 : centerWidth;
            bool canFitBelowTime = availableRightSideWidth >= 320;
            xse.MaxWidth = System.Math.Min(720, canFitBelowTime ? availableRightSideWidth : centerWidth);
            xse.Margin = new Thickness(0, canFitBelowTime ? 6 : 6 + xsi.ActualHeight + 6, 0, 0);
        }
        private double MeasureToolbarHeight() {
            xqa.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            return xqa.DesiredSize.Height;
        }
        private bool FitLayersToWidth(double maximumOutlookBarWidth) {
            foreach (LayerEntry item in xot) {
                SetLayerVisibility(item, false);
            }

            if (xqc.Visibility != System.Windows.Visibility.Visible) {
                return true;
            }

            foreach (LayerEntry item in System.Linq.Enumerable.Reverse(xot)) {
                if (MeasureToolbarWidth() <= maximumOutlookBarWidth) {
                    return true;
                }

                SetLayerVisibility(item, true);
            }

            return MeasureToolbarWidth() <= maximumOutlookBarWidth;
        }
        private double MeasureToolbarWidth() {
            xqa.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            return xqa.DesiredSize.Width;
        }
        private void SetLayerVisibility(LayerEntry item, bool value) {
            item.Overlay.Visibility = value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            item.Panel.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            for (System.Windows.DependencyObject property = item.Overlay; property != null; property = System.Windows.Media.VisualTreeHelper.GetParent(property)) {
                (property as System.Windows.UIElement)?.InvalidateMeasure();
                if (property == xqa) {
                    break;
                }
            }
        }
        private void OnLayerItemClicked(object sender, System.Windows.RoutedEventArgs e) {
            LayerEntry item = System.Linq.Enumerable.FirstOrDefault(xot, entry => ReferenceEquals(entry.FirstRadio, sender));
            if (item != null) {
                OnToolSelected(item.FirstRadio, e);
            }
        }
        private void OnLayerRadioChecked(object sender, System.Windows.RoutedEventArgs e) {
            LayerEntry item = System.Linq.Enumerable.FirstOrDefault(xot, entry => ReferenceEquals(entry.Panel, sender));
            if (item == null) {
                return;
            }

            if (ReferenceEquals(xox, item) && (System.DateTime.UtcNow - xow).TotalMilliseconds < 250) {
                item.SecondToggle.IsChecked = false;
                return;
            }

            ClearExpandedOptions();
            xox = item;
            xsc.Text = item.Filter;
            xsd.ItemsSource = item.Items;
            xsb.PlacementTarget = item.Panel;
            xsb.IsOpen = true;
            item.SecondToggle.IsChecked = true;
        }
        private void OnOptionButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            if (!((sender as FrameworkElement)?.DataContext is OptionItem tool)) {
                return;
            }

            RadioButton choice = System.Linq.Enumerable.FirstOrDefault(xou, item => ReferenceEquals(item.Value, tool)).Key;
            if (choice == null) {
                return;
            }

            xsv.IsOpen = false;
            xsb.IsOpen = false;
            OnToolSelected(choice, e);
        }
        internal void ClearExpandedOptions() {
            foreach (OptionItem item in (xsw.ItemsSource as IEnumerable<OptionItem>) ?? Enumerable.Empty<OptionItem>()) {
                item.Option.hdc();
            }
        }
        internal void ShowToolsMenu() {
            if (xsu.Visibility != System.Windows.Visibility.Visible) {
                return;
            }

            xsv.IsOpen = true;
            xsu.IsChecked = true;
        }
        private void OnToolsToggleClick(object sender, System.Windows.RoutedEventArgs e) {
            if ((System.DateTime.UtcNow - xoq).TotalMilliseconds < 250) {
                xsu.IsChecked = false;
                return;
            }

            xsv.IsOpen = !xsv.IsOpen;
            xsu.IsChecked = xsv.IsOpen;
        }
        private void OnGroupExpanderClick(object sender, System.Windows.RoutedEventArgs e) {
            if ((sender as FrameworkElement)?.DataContext is OptionItem group) {
                group.IsExpanded = !group.IsExpanded;
            }
        }
        private void OnFilterPopupClosed(object sender, System.Windows.RoutedEventArgs e) {
            xsv.IsOpen = false;
            xos?.Invoke(this, System.EventArgs.Empty);
        }
        private void OnMapPopupClosed(object sender, System.Windows.RoutedEventArgs e) {
            xsv.IsOpen = false;
            xor?.Invoke(this, System.EventArgs.Empty);
        }
        private void OnToolSelected(object sender, System.Windows.RoutedEventArgs e) {
            if (ReferenceEquals(sender, xqu)) {
                if (IsRouteModeActive() && GetCurrentMode() == EditMode2.Element) {
                    EndEditMode();
                } else {
                    BeginEditMode(EditMode2.Element);
                }
            } else if (ReferenceEquals(sender, xqd)) {
                if (IsEditing()) {
                    StopEditing();
                } else {
                    StartEditing();
                }
            } else if (ReferenceEquals(sender, xqt)) {
                if (IsViewMode()) {
                    StopViewMode();
                } else {
                    StartViewMode();
                }
            } else if (GetModeForButton(sender) is EditKind mode && mode != EditKind.None) {
                if (GetEditKind() == mode) {
                    CancelEditKind();
                } else {
                    BeginEditKind(mode);
                }
            } else if (ReferenceEquals(sender, xqy)) {
                if (IsBusModeEnabled()) {
                    DeactivateBusMode();
                } else {
                    ActivateBusMode();
                }
            } else if (ReferenceEquals(sender, xqi)) {
                if (IsEditing3()) {
                    StopEditing2();
                } else {
                    StartEditing2();
                }
            } else if (ReferenceEquals(sender, xqj)) {
                if (IsPriorityEditing()) {
                    StopPriorityEditing();
                } else {
                    StartPriorityEditing();
                }
            } else if (ReferenceEquals(sender, xrh)) {
                if (HasPendingChanges()) {
                    DeactivateLinkMode();
                } else {
                    ActivateLinkMode();
                }
            } else if (ReferenceEquals(sender, xrf)) {
                if (IsNodeMode()) {
                    ExitEditMode();
                } else {
                    BeginNodeEdit();
                }
            } else if (ReferenceEquals(sender, xrr)) {
                if (IsObstacleMode()) {
                    ExitEditMode();
                } else {
                    BeginObstacleEdit();
                }
            } else if (ReferenceEquals(sender, xrj)) {
                if (IsSectionMode()) {
                    ExitEditMode();
                } else {
                    BeginSectionEdit();
                }
            } else {
                ResetToolChecks();
                HideSelectionOverlay();
                xtz();
            }
            RefreshToolChecks();
            Focus();
        }
        private void ResetToolChecks() {
            EndEditMode();
            StopEditing();
            StopViewMode();
            CancelEditKind();
            ExitEditMode();
            DeactivateLinkMode();
            StopPriorityEditing();
            StopEditing2();
            DeactivateBusMode();
        }
        internal void ResetAllState() {
            ClearResult();
            ResetRouteDraft();
            ResetSelection2();
            CancelDrag();
            HideSelectionOverlay();
            xtz();
            afzf().gip();
            ResetToolChecks();
        }
        internal void SetEnabledState(bool value) {
            if (value) {
                ClearResult();
                ResetToolChecks();
                xsb.IsOpen = false;
            }

            xqc.IsEnabled = !value;
            RefreshToolChecks();
        }
        private void RefreshToolChecks() {
            if (xqb == null) {
                return;
            }

            xqb.IsChecked = !(IsRouteModeActive() || IsEditing() || IsViewMode() || HasEditKind() || IsEditing2() || HasPendingChanges() || IsPriorityEditing() || IsEditing3() || IsBusModeEnabled() || IsBusy() || xtx());
            xqu.IsChecked = IsRouteModeActive() && GetCurrentMode() == EditMode2.Element;
            xqt.IsChecked = IsViewMode();
            xql.IsChecked = GetEditKind() == EditKind.a;
            xqk.IsChecked = GetEditKind() == EditKind.b;
            xqg.IsChecked = GetEditKind() == EditKind.d;
            xqh.IsChecked = GetEditKind() == EditKind.c;
            xqm.IsChecked = GetEditKind() == EditKind.e;
            xri.IsChecked = GetEditKind() == EditKind.f;
            xrg.IsChecked = GetEditKind() == EditKind.g;
            xqw.IsChecked = GetEditKind() == EditKind.h;
            xqx.IsChecked = GetEditKind() == EditKind.i;
            xqv.IsChecked = GetEditKind() == EditKind.k;
            xrq.IsChecked = GetEditKind() == EditKind.j;
            xrf.IsChecked = IsNodeMode();
            xrj.IsChecked = IsSectionMode();
            xrr.IsChecked = IsObstacleMode();
            xrh.IsChecked = HasPendingChanges();
            xqj.IsChecked = IsPriorityEditing();
            xqi.IsChecked = IsEditing3();
            xqy.IsChecked = IsBusModeEnabled();
            xqd.IsChecked = IsEditing();
            RefreshLayerItems();
            RefreshInfoPanel2();
        }
        private void RefreshInfoPanel2() {
            if (xse == null) {
                return;
            }

            string text = null;
            string valueHDL = null;
            System.Windows.Media.ImageSource image = null;
            RadioButton choice = System.Linq.Enumerable.FirstOrDefault(xom.Keys.OfType<RadioButton>(), button => button.IsChecked == true);
            if (choice != null) {
                text = xom[choice].Key;
                valueHDL = xom[choice].Value;
                image = (choice.Content as Image)?.Source;
            } else if (IsBusy()) {
                text = ResourceStrings.hpl(752051516);
                valueHDL = ResourceStrings.hpl(752051503);
                image = TryFindResource(ResourceStrings.hpl(752051561)) as System.Windows.Media.ImageSource;
            }

            xse.Visibility = text == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            if (text == null) {
                return;
            }

            LayoutDropdown();
            xsf.Source = image;
            xsg.Inlines.Clear();
            xsg.Inlines.Add(new System.Windows.Documents.Run(text) { FontWeight = System.Windows.FontWeights.SemiBold });
            xsg.Inlines.Add(new System.Windows.Documents.Run(ResourceStrings.hpl(752349556) + valueHDL.Replace(ResourceStrings.hpl(752247415), ResourceStrings.hpl(752051524))) { Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 107, 125)) });
        }
        private void RefreshLayerItems() {
            if (xot == null) {
                return;
            }

            foreach (LayerEntry item in xot) {
                RadioButton choice = System.Linq.Enumerable.FirstOrDefault(item.RadioButtons, radio => radio.IsChecked == true);
                if (choice != null) {
                    item.FirstRadio = choice;
                }

                item.Toggle.IsChecked = choice != null;
                item.Icon.Source = (item.FirstRadio.Content as Image)?.Source;
                if (!ReferenceEquals(item.SecondRadio, item.FirstRadio) && GetToolTip(item.FirstRadio) is ToolTip toolTip) {
                    item.Toggle.ToolTip = toolTip;
                    ToolTipService.SetShowDuration(item.Toggle, 30000);
                    item.SecondRadio = item.FirstRadio;
                }
            }

            foreach (OptionItem item in xov) {
                item.IsToolActive = System.Linq.Enumerable.Any(xou, option => ReferenceEquals(option.Value, item));
            }
        }
        private EditKind GetModeForButton(object sender) {
            if (ReferenceEquals(sender, xql)) {
                return EditKind.a;
            }

            if (ReferenceEquals(sender, xqk)) {
                return EditKind.b;
            }

            if (ReferenceEquals(sender, xqg)) {
                return EditKind.d;
            }

            if (ReferenceEquals(sender, xqh)) {
                return EditKind.c;
            }

            if (ReferenceEquals(sender, xqm)) {
                return EditKind.e;
            }

            if (ReferenceEquals(sender, xri)) {
                return EditKind.f;
            }

            if (ReferenceEquals(sender, xrg)) {
                return EditKind.g;
            }

            if (ReferenceEquals(sender, xqw)) {
                return EditKind.h;
            }

            if (ReferenceEquals(sender, xqx)) {
                return EditKind.i;
            }

            if (ReferenceEquals(sender, xqv)) {
                return EditKind.k;
            }

            return ReferenceEquals(sender, xrq) ? EditKind.j : EditKind.None;
        }
        internal static bool HasGeoapifyKey() {
            return !string.IsNullOrWhiteSpace(VHelper.Properties.Settings.Default.GeoapifyMapsKey);
        }
        internal bool IsLegendVisible() {
            return xpi;
        }
        private void SetLegendVisible(bool value) {
            xpi = value;
        }
        internal bool IsInfoVisible() {
            return xpj;
        }
        private void SetInfoVisible(bool value) {
            xpj = value;
        }
        internal void AddRefreshRequested(System.EventHandler handler) {
            System.EventHandler handler2 = xpk;
            System.EventHandler handler3;
            do {
                handler3 = handler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(handler3, handler);
                handler2 = System.Threading.Interlocked.CompareExchange(ref xpk, value, handler3);
            } while (handler2 != handler3);
        }
        internal void RemoveRefreshRequested(System.EventHandler handler) {
            System.EventHandler handler2 = xpk;
            System.EventHandler handler3;
            do {
                handler3 = handler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(handler3, handler);
                handler2 = System.Threading.Interlocked.CompareExchange(ref xpk, value, handler3);
            }
            while (handler2 != handler3);
        }
        internal void ResetViews() {
            SetLegendVisible(false);
            SetInfoVisible(true);
            xsi.Visibility = System.Windows.Visibility.Hidden;
            xsq.Visibility = System.Windows.Visibility.Hidden;
            xqa.Visibility = System.Windows.Visibility.Hidden;
            xtv.Visibility = System.Windows.Visibility.Hidden;
            ApplyMapLayer(null);
        }
        internal void ApplyMapLayer(string mapLayer) {
            if (mapLayer == ResourceStrings.hpl(752051529) && !HasGeoapifyKey()) {
                mapLayer = null;
            }
            MapView.MapLayer = string.IsNullOrEmpty(mapLayer) ? null : System.Linq.Enumerable.First(LayersMenu.MapLayers, layer => mapLayer == layer.Text).Layer;
            if (MapView.MapLayer != null) {
                MapView.MapLayer.Visibility = System.Windows.Visibility.Visible;
            }
            MapView.Background = mapBackground;
        }
        internal void SyncMapViewFrom(NetworkMapView source) {
            xpe = true;
            try {
                if (MapView.Center.Latitude != source.MapView.Center.Latitude || MapView.Center.Longitude != source.MapView.Center.Longitude) {
                    MapView.Center = new MapControl.Location(source.MapView.Center.Latitude, source.MapView.Center.Longitude);
                }

                if (MapView.ZoomLevel != source.MapView.ZoomLevel) {
                    MapView.ZoomLevel = source.MapView.ZoomLevel;
                }

                if (MapView.Heading != source.MapView.Heading) {
                    MapView.Heading = source.MapView.Heading;
                }
            } finally {
                xpe = false;
            }
        }
        public bool IsBusy() {
            return xpl;
        }
        private void SetBusyFlag(bool value) {
            xpl = value;
        }
        public void AddStateChanged2(System.EventHandler handler) {
            System.EventHandler handler2 = visibilityChanged;
            System.EventHandler handler3;
            do {
                handler3 = handler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(handler3, handler);
                handler2 = System.Threading.Interlocked.CompareExchange(ref visibilityChanged, value, handler3);
            }
            while (handler2 != handler3);
        }
        public void RemoveStateChanged(System.EventHandler handler) {
            System.EventHandler handler2 = visibilityChanged;
            System.EventHandler handler3;
            do {
                handler3 = handler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(handler3, handler);
                handler2 = System.Threading.Interlocked.CompareExchange(ref visibilityChanged, value, handler3);
            }
            while (handler2 != handler3);
        }
        public VHelper.VISSIMNetwork CurrentNetwork() {
            return Builder()?.Network;
        }
        public VHelper.VISSIMVisualBuilder Builder() {
            return xpn;
        }
        public void SetVisualBuilder(VHelper.VISSIMVisualBuilder value) {
            xpn = value;
        }
        public void ClearSearchText() {
            xtu.Text = string.Empty;
        }
        private object GetBehaviorValue(object attribute) {
            return BehaviorHelper.hau(CurrentNetwork(), attribute, loadedFile);
        }
        private System.Windows.Media.DrawingVisual BuildBehaviorVisual(double renderResolution) {
            var network = CurrentNetwork();
            if (network == null) {
                return null;
            }

            if (!VHelper.Properties.Settings.Default.ShowBehaviorChanges || loadedFile == null) {
                network.acdg(null);
                xpo = null;
                return null;
            }

            var currentLinkDelta = OverlayLayer.xcs();
            if (!ReferenceEquals(currentLinkDelta, xpo) || network.acdg() == null) {
                var computedDelta = BehaviorBuilder.hbo(network, loadedFile.BehaviorChangeBaseline);
                network.acdg(computedDelta);
                xpp = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(network.LinkConnectorsDict.Values, computedDelta.adjv));
                xpo = currentLinkDelta;
            }

            var applyToBase = network.acdg();
            bool isCongestionMode = VHelper.Properties.Settings.Default.LinkColorMode == ResourceStrings.hpl(752227811) ||
                                    VHelper.Properties.Settings.Default.LinkColorMode == ResourceStrings.hpl(752227798);
            return VHelper.VISSIMVisualBuilder.acsh(xpp, renderResolution, isCongestionMode ? new Func<VISSIMLinkConnector, LinkColor>(applyToBase.fsg) : null);
        }


        public void UpdateBackground() {
            if (mapBackground.Color != VHelper.Properties.Settings.Default.NetworkBackgroundColor) {
                mapBackground = new System.Windows.Media.SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);
                MapView.Background = mapBackground;
            }
        }
        public System.Windows.Media.DrawingVisual BuildMainVisual(VHelper.VISSIMNetwork network, ViewOptions options, VHelper.VHelperFile file, bool suppressSelectionPathHighlights) {
            if (file == null) {
                throw new System.InvalidOperationException(ResourceStrings.hpl(752052897));
            }

            if (Builder() == null) {
                SetVisualBuilder(new VHelper.VISSIMVisualBuilder());
            }

            Builder().SuppressSelectionPathHighlights = suppressSelectionPathHighlights;
            Builder().CreateMainVisual(network, options, file, null, null, null, null);
            this.RebuildLegend(network);
            return Builder().MainVisual;
        }

        internal void RebuildLegend(VHelper.VISSIMNetwork network) {
            List<VHelper.VISSIMVisualBuilder.LinkLegendItem> distinctClasses = AppState.fae && network != null
                ? network.RunErrorMessages
                    .Where(message => message != null)
                    .Select(message => new VHelper.VISSIMVisualBuilder.LinkLegendItem(
                        VHelper.VISSIMVisualBuilder.abyw.TryGetValue(message.ProblemClass, out var colorKey) ? colorKey : VHelper.Properties.Resources.Quill_Other,
                        ResourceExtensions.ToResourceString(Enum.Parse(typeof(tx), message.ProblemClass, true))))
                    .Where(item => item != null)
                    .GroupBy(item => item.acui)
                    .Select(group => group.First())
                    .OrderBy(classes => classes.acui)
                    .ToList()
                : new List<VHelper.VISSIMVisualBuilder.LinkLegendItem>();
            xtq.Children.Clear();
            foreach (VHelper.VISSIMVisualBuilder.LinkLegendItem classes in distinctClasses) {
                DrawingGroup glyph = new DrawingGroup();
                using (var context = glyph.Open())
                {
                    Pen pen = new Pen(new System.Windows.Media.SolidColorBrush(classes.acum), .8);
                    VHelper.VISSIMVisualBuilder.acsh(context, classes.acuk, new System.Windows.Point(8, 8), 5.5, new System.Windows.Media.SolidColorBrush(classes.acul), pen, true);
                }
                StackPanel row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
                row.Children.Add(new Image { Source = new DrawingImage(glyph), Width = 14, Height = 14, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center });
                row.Children.Add(new TextBlock { Text = classes.acun, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(31, 31, 31)), VerticalAlignment = System.Windows.VerticalAlignment.Center });
                xtq.Children.Add(row);
            }
            xtp.Visibility = distinctClasses.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}
