/*
 * Keeps the map's drawing resources in step with the user's display settings, and opens or reuses
 * the window's secondary tool windows. RunEvaluation is the main path. It shows the modal
 * SettingsWindow and, if the user accepts, pushes the new values into the network, the static pens
 * and brushes held by BrushFactory, the per-type display styles and finally the result views. The
 * three Apply methods share one pattern: compare each cached pen or brush with the current value
 * in VHelper.Properties.Settings.Default and rebuild only the ones that differ. Code that draws
 * later reads these shared BrushFactory members, so they must be updated before the views are
 * refreshed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Docking;
using MapControl;
using Microsoft.Win32;

namespace CorridorEditor
{
    public sealed partial class MainWindow2 : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Local Methods
        /// <summary>
        /// Brings up the single DetectorGeneratorWindow instance, creating it on first use. Returns
        /// false without doing anything while the window is busy or when AppInfo.IsBlocked(0.1)
        /// reports true, and returns true once the window has been shown and activated.
        /// </summary>
        private bool ShowLegend()
        {
            if (IsBusy) return false;
            if (AppInfo.IsBlocked(0.1)) return false;

            // The window is created only once and kept in dialogWindow, so the Closed handler is
            // attached just once and is not stacked on repeat calls.
            if (dialogWindow == null)
            {
                dialogWindow = new DetectorGeneratorWindow(this);
                dialogWindow.Closed += OnDialogWindowClosed;
            }
            // An existing window that is hidden is shown again, and a minimized one is restored,
            // so Activate always brings a visible, normal-sized window to the front.
            if (!dialogWindow.IsVisible) dialogWindow.Show();
            if (dialogWindow.WindowState == WindowState.Minimized) dialogWindow.WindowState = WindowState.Normal;
            dialogWindow.Activate();
            return true;
        }
        /// <summary>
        /// Command handler that shows the single RecordImportWindow instance, with the same busy
        /// and blocked guards and the same reuse pattern as ShowLegend, but returning nothing.
        /// </summary>
        private void OpenHelp(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsBusy) return;
            if (AppInfo.IsBlocked(0.1)) return;

            if (auxWindow == null)
            {
                // Owner is set here through the initializer, while DetectorGeneratorWindow
                // receives this window through its constructor instead.
                auxWindow = new RecordImportWindow { Owner = this };
                auxWindow.Closed += OnAuxWindowClosed;
            }

            if (!auxWindow.IsVisible) auxWindow.Show();
            if (auxWindow.WindowState == WindowState.Minimized) auxWindow.WindowState = WindowState.Normal;
            auxWindow.Activate();
        }
        private void OnEvaluateClick(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing false leaves the settings dialog on whatever tab it opens with by default.
            RunEvaluation(false);
        }

        /// <summary>
        /// Runs the whole settings cycle: show the dialog, and on OK reapply the network settings,
        /// pens, brushes and result views. When selectGeneralTab is true, the dialog opens on its
        /// General tab.
        /// </summary>
        private void RunEvaluation(bool selectGeneralTab)
        {
            if (IsBusy) return;

            // The list-view flag and the evaluation start time are both captured before the dialog
            // runs, so they can be compared afterwards to see what the user changed.
            bool wasListView = ConvertIsListViewSettingToBool();
            int previousStartTime = VHelperFile.LinkEvalStartTime;

            var settingsWindow = new SettingsWindow(VHelperFile) {
                Owner = this
            };
            if (selectGeneralTab)
            {
                // The tab must be chosen before ShowDialog, because ShowDialog blocks until the
                // dialog closes.
                settingsWindow.SelectGeneralTab();
            }
            // A cancelled dialog returns false and leaves the method at once, so nothing below
            // runs and every cached pen, brush and view stays as it was.
            if (!settingsWindow.ShowDialog().Value) return;

            // The null-conditional call passes null to ApplyToNetwork when no network provider or
            // no current network exists.
            DrivingBehaviorPresets.ApplyToNetwork(networkProvider?.CurrentNetwork());
            Results.RefreshIfState12Active();

            //set to common value
            if (previousStartTime != VHelperFile.LinkEvalStartTime && networkProvider?.CurrentNetwork() != null)
            {
                // Runs only when the start time really changed and a network is loaded. Every link
                // connector then gets the same new start time, replacing any value it held on its
                // own.
                foreach (var connector in networkProvider.CurrentNetwork().LinkConnectorsDict.Values)
                {
                    connector.SetEvaluationStartTime(VHelperFile.LinkEvalStartTime);
                }
            }

            RefreshStyles();
            RefreshLayout();

            // The key is trimmed before being stored in the static ApiKey, so leading or trailing
            // whitespace in the setting is never handed to the tile layer.
            MapControl.BingMapsTileLayer.ApiKey = VHelper.Properties.Settings.Default.BingMapsKey.Trim();

            //Network Settings
            networkProvider.ApplySettings();

            // Screen Display Settings
            Paths.UpdateThemeFile();

            // ApplyMapPens must run before ApplyDisplayLineWidths. It calls
            // BrushFactory.UpdateLinkColors first, so any brushes that the display styles later
            // take through GetFillBrush already reflect the new colors.
            ApplyMapPens();
            ApplyLevelOfServiceBrushes();
            ApplyDisplayLineWidths();

            //refresh result
            bool isListView = ConvertIsListViewSettingToBool();
            // The result refresh depends on the list-view setting before and after the dialog. If
            // list view is off, the link-result map group is refreshed. If it was just switched on
            // and a network exists, the network results are refreshed. If it was on and stays on,
            // neither refresh runs.
            if (!isListView)
            {
                eventLogger.RefreshGroup(MapDisplayGroupKind.LinkResults);
            }
            else if (!wasListView && networkProvider?.CurrentNetwork() != null) // network result
            {
                eventLogger.RefreshNetwork(networkProvider.CurrentNetwork());
            }

            // The secondary windows and the result selection are refreshed last, after every pen
            // and brush has been replaced, so they pick up the final drawing resources.
            RefreshDialogWindowSource();
            RefreshAuxWindowSource();
            RefreshResultSelection();
        }


        // Reset Pen Settings
        private void ApplyDisplayLineWidths()
        {
            // With no network loaded there are no display types to update, and the method does
            // nothing.
            if (networkProvider.CurrentNetwork() != null)
            {
                foreach (var displayStyle in networkProvider.CurrentNetwork().DisplayTypes.Values)
                {
                    // Each outline pen is compared only by thickness. For example, with
                    // BaseDrawingLineWidth 2, a pen of thickness 1 is replaced, while a pen
                    // already at 2 is kept even if its color no longer matches the fill brush.
                    var pen = displayStyle.GetOutlinePen();
                    if (pen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
                    {
                        // The replacement pen is built from the style's current fill brush, so
                        // after the change the outline color always equals the fill color.
                        displayStyle.SetOutlinePen(new Pen(displayStyle.GetFillBrush(), VHelper.Properties.Settings.Default.BaseDrawingLineWidth));
                    }
                }
            }
        }

        // This function encapsulates all changes to colors and line widths.
        // The various objects that get created do not notice any changes
        // in placeholder colors and line widths unless we reset them.
        private void ApplyMapPens()
        {
            // Allows changing from Laneline color before re-creating objects
            BrushFactory.UpdateLinkColors();

            // Lane Marking Pen
            var dashes = BrushFactory.LaneMarkingPen.DashStyle.Dashes;
            // WPF measures dash and gap lengths in multiples of the pen thickness, so the stored
            // dashes are compared with each length divided by the width. For example, a line
            // length of 3 and a width of 0.5 give an expected first dash of 6. The dash array must
            // have at least two entries, and the pen's brush must be a SolidColorBrush, or the
            // index or the cast throws.
            if (!(((SolidColorBrush)BrushFactory.LaneMarkingPen.Brush).Color == VHelper.Properties.Settings.Default.LaneMarkingColor &&
                dashes[0] == VHelper.Properties.Settings.Default.LaneMarkingLineLength / VHelper.Properties.Settings.Default.LaneMarkingWidth &&
                dashes[1] == VHelper.Properties.Settings.Default.LaneMarkingGapLength / VHelper.Properties.Settings.Default.LaneMarkingWidth &&
                BrushFactory.LaneMarkingPen.Thickness == VHelper.Properties.Settings.Default.LaneMarkingWidth))
            {
                // The new pen is assigned before BrushFactory.UpdateLaneMarkingPens is called, so
                // that method works from the new lane-marking pen rather than the old one.
                BrushFactory.LaneMarkingPen = new Pen(new SolidColorBrush(VHelper.Properties.Settings.Default.LaneMarkingColor), VHelper.Properties.Settings.Default.LaneMarkingWidth);
                BrushFactory.UpdateLaneMarkingPens();
            }

            // Lane Marking Area Safety
            if (!(((SolidColorBrush)BrushFactory.LaneMarkingAreaPen.Brush).Color == VHelper.Properties.Settings.Default.LaneMarkingColor &&
                BrushFactory.LaneMarkingAreaPen.Thickness == VHelper.Properties.Settings.Default.LaneMarkingWidth))
            {
                // The area pen uses the same color and width settings as the lane-marking pen but
                // is compared without dashes, since only its color and thickness are checked.
                BrushFactory.LaneMarkingAreaPen = new Pen(new SolidColorBrush(VHelper.Properties.Settings.Default.LaneMarkingColor), VHelper.Properties.Settings.Default.LaneMarkingWidth);
                // Freezing makes the pen immutable, which lets WPF share it across drawings and
                // threads without tracking changes to it.
                BrushFactory.LaneMarkingAreaPen.Freeze();
            }

            // Signal, various
            if (BrushFactory.SignalPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                // Only thickness is compared for this pen, and its color is always red, so no
                // color setting reaches it. BrushFactory.UpdateSignalPens runs after the
                // assignment so it sees the new pen.
                BrushFactory.SignalPen = new Pen(new SolidColorBrush(Colors.Red), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
                BrushFactory.UpdateSignalPens();
            }
            if (BrushFactory.BlackOutlinePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                // As with the signal pen, the outline pen is rebuilt only when its width is off,
                // and BrushFactory.UpdateOutlinePens is called only in that case.
                BrushFactory.BlackOutlinePen = new Pen(new SolidColorBrush(Colors.Black), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
                BrushFactory.UpdateOutlinePens();
            }
            if (BrushFactory.BlackPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                // From here on, the fixed-color pens are compared on thickness alone and rebuilt
                // through BrushFactory.CreatePen at the base width. A pen whose width already
                // matches is left untouched.
                BrushFactory.BlackPen = BrushFactory.CreatePen(Colors.Black, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.BluePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.BluePen = BrushFactory.CreatePen(Colors.Blue, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.DarkBluePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.DarkBluePen = BrushFactory.CreatePen(Colors.DarkBlue, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.DarkOrangePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.DarkOrangePen = BrushFactory.CreatePen(Colors.DarkOrange, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.DimGrayPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.DimGrayPen = BrushFactory.CreatePen(Colors.DimGray, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.GreenPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.GreenPen = BrushFactory.CreatePen(Color.FromRgb(108, 159, 67), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.BrightOrangePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.BrightOrangePen = BrushFactory.CreatePen(Color.FromRgb(255, 102, 0), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.LimeGreenPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.LimeGreenPen = BrushFactory.CreatePen(Color.FromRgb(50, 205, 50), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.RoyalBluePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.RoyalBluePen = BrushFactory.CreatePen(Color.FromRgb(64, 104, 225), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.GoldPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.GoldPen = BrushFactory.CreatePen(Color.FromRgb(255, 215, 0), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.GhostWhitePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.GhostWhitePen = BrushFactory.CreatePen(Colors.GhostWhite, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.GrayPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.GrayPen = BrushFactory.CreatePen(Colors.Gray, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.SlateBluePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                // ColorConverter.ConvertFromString returns an object, so the result has to be cast
                // to Color. A string that does not parse would throw at this point.
                BrushFactory.SlateBluePen = BrushFactory.CreatePen((Color)ColorConverter.ConvertFromString("#FF658A9A"), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.OrangeRedPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.OrangeRedPen = BrushFactory.CreatePen(Colors.OrangeRed, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.OrangePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.OrangePen = BrushFactory.CreatePen(Colors.Orange, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.TanPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.TanPen = BrushFactory.CreatePen((Color)ColorConverter.ConvertFromString("#FFB18D74"), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.LightGreenPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.LightGreenPen = BrushFactory.CreatePen(Colors.LightGreen, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.RedPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.RedPen = BrushFactory.CreatePen(Colors.Red, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.YellowPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.YellowPen = BrushFactory.CreatePen(Colors.Yellow, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            // The static-route pen is checked only by color and always rebuilt at width 2, so the
            // base line-width setting has no effect on it.
            if (((SolidColorBrush)BrushFactory.StaticRoutePathPen.Brush).Color != VHelper.Properties.Settings.Default.StaticRoutePathColor)
            {
                BrushFactory.StaticRoutePathPen = BrushFactory.CreatePen(VHelper.Properties.Settings.Default.StaticRoutePathColor, 2);
            }

            if (((SolidColorBrush)BrushFactory.ShortestPathPen.Brush).Color != VHelper.Properties.Settings.Default.ShortestPathColor)
            {
                // Like the static-route pen, the shortest-path pen is compared only on color and
                // always recreated at a fixed width, here 3.
                BrushFactory.ShortestPathPen = BrushFactory.CreatePen(VHelper.Properties.Settings.Default.ShortestPathColor, 3);
            }

            // Path Drawing
            double pathWidth = Math.Max(VHelper.Properties.Settings.Default.BaseDrawingLineWidth, 3);
            // Path pens are never thinner than 3, and their outline is 2 wider. For example, a
            // base width of 1 gives a path width of 3 and an outline of 5, and a base width of 4
            // gives 4 and 6.
            double outlineWidth = pathWidth + 2;
            // The outline pen is compared only by width, because its color comes from
            // BrushFactory.PathOutlineColor rather than from a user setting.
            if (BrushFactory.PathOutlinePen.Thickness != outlineWidth)
            {
                BrushFactory.PathOutlinePen = BrushFactory.CreatePen(BrushFactory.PathOutlineColor, outlineWidth);
            }

            // The path pens are rebuilt when either their width or their color differs from the
            // settings, unlike the fixed-color pens above, which check width alone.
            if (BrushFactory.TravelTimePathPen.Thickness != pathWidth || ((SolidColorBrush)BrushFactory.TravelTimePathPen.Brush).Color != VHelper.Properties.Settings.Default.TravelTimePathColor)
            {
                BrushFactory.TravelTimePathPen = BrushFactory.CreatePen(VHelper.Properties.Settings.Default.TravelTimePathColor, pathWidth);
            }

            if (BrushFactory.TransitLinePathPen.Thickness != pathWidth || ((SolidColorBrush)BrushFactory.TransitLinePathPen.Brush).Color != VHelper.Properties.Settings.Default.TransitLinePathColor)
            {
                BrushFactory.TransitLinePathPen = BrushFactory.CreatePen(VHelper.Properties.Settings.Default.TransitLinePathColor, pathWidth);
            }

            // The DTA path pen follows the same width-or-color rule as the travel-time and
            // transit-line pens, using its own color setting.
            if (BrushFactory.DtaPathPen.Thickness != pathWidth || ((SolidColorBrush)BrushFactory.DtaPathPen.Brush).Color != VHelper.Properties.Settings.Default.DtaPathColor)
            {
                BrushFactory.DtaPathPen = BrushFactory.CreatePen(VHelper.Properties.Settings.Default.DtaPathColor, pathWidth);
            }

            if (BrushFactory.SilverPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.SilverPen = BrushFactory.CreatePen(Colors.Silver, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.WhitePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.WhitePen = BrushFactory.CreatePen(Colors.White, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.FourthHighlightPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                // The highlight pens take their colors from BrushFactory's highlight color
                // members, so only their thickness is checked against the base width.
                BrushFactory.FourthHighlightPen = BrushFactory.CreatePen(BrushFactory.FourthHighlightColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.FifthHighlightPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.FifthHighlightPen = BrushFactory.CreatePen(BrushFactory.FifthHighlightColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.TangerinePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.TangerinePen = BrushFactory.CreatePen((Color)ColorConverter.ConvertFromString("#FFE67221"), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.ThirdHighlightPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.ThirdHighlightPen = BrushFactory.CreatePen(BrushFactory.ThirdHighlightColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.PaleGreenPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.PaleGreenPen = BrushFactory.CreatePen((Color)ColorConverter.ConvertFromString("#FFB7D3BC"), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.RosyBrownPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.RosyBrownPen = BrushFactory.CreatePen((Color)ColorConverter.ConvertFromString("#FFB18D89"), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.FirstHighlightPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.FirstHighlightPen = BrushFactory.CreatePen(BrushFactory.FirstHighlightColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.SecondHighlightPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.SecondHighlightPen = BrushFactory.CreatePen(BrushFactory.SecondHighlightColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
            if (BrushFactory.DarkRedPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                // The last three pens use fixed colors given as RGB components and, like the
                // others, are rebuilt only when their width differs from the base line width.
                BrushFactory.DarkRedPen = BrushFactory.CreatePen(Color.FromRgb(191, 0, 0), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.DarkGreenPen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.DarkGreenPen = BrushFactory.CreatePen(Color.FromRgb(0, 191, 0), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }

            if (BrushFactory.OlivePen.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
            {
                BrushFactory.OlivePen = BrushFactory.CreatePen(Color.FromRgb(191, 191, 0), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            }
        }

        /// <summary>
        /// Brings the six level-of-service fill brushes and the per-object label text brushes in
        /// line with the color settings. Each brush is replaced only when its color differs, and
        /// every new brush is frozen right after it is created.
        /// </summary>
        private void ApplyLevelOfServiceBrushes()
        {
            // These members are typed as SolidColorBrush, so their Color can be compared directly
            // without the casts ApplyMapPens needs on pen brushes.
            if (BrushFactory.LosABrush.Color != VHelper.Properties.Settings.Default.LevelOfServiceAColor)
            {
                BrushFactory.LosABrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceAColor);
                // The brush is frozen right after creation and before anything else can use the
                // new instance, so every user of the shared member sees an immutable brush.
                BrushFactory.LosABrush.Freeze();
            }
            if (BrushFactory.LosBBrush.Color != VHelper.Properties.Settings.Default.LevelOfServiceBColor)
            {
                BrushFactory.LosBBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceBColor);
                BrushFactory.LosBBrush.Freeze();
            }
            if (BrushFactory.LosCBrush.Color != VHelper.Properties.Settings.Default.LevelOfServiceCColor)
            {
                BrushFactory.LosCBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceCColor);
                BrushFactory.LosCBrush.Freeze();
            }
            if (BrushFactory.LosDBrush.Color != VHelper.Properties.Settings.Default.LevelOfServiceDColor)
            {
                BrushFactory.LosDBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceDColor);
                BrushFactory.LosDBrush.Freeze();
            }
            if (BrushFactory.LosEBrush.Color != VHelper.Properties.Settings.Default.LevelOfServiceEColor)
            {
                BrushFactory.LosEBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceEColor);
                BrushFactory.LosEBrush.Freeze();
            }
            if (BrushFactory.LosFBrush.Color != VHelper.Properties.Settings.Default.LevelOfServiceFColor)
            {
                BrushFactory.LosFBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceFColor);
                BrushFactory.LosFBrush.Freeze();
            }
            // Global string Text Colors
            if (BrushFactory.LinkLabelBrush.Color != VHelper.Properties.Settings.Default.LinkLabelColor)
            {
                // The label brushes follow the same compare, replace and freeze rule as the
                // level-of-service brushes, one setting per label kind.
                BrushFactory.LinkLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LinkLabelColor);
                BrushFactory.LinkLabelBrush.Freeze();
            }
            if (BrushFactory.ConnectorLabelBrush.Color != VHelper.Properties.Settings.Default.ConnectorLabelColor)
            {
                BrushFactory.ConnectorLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.ConnectorLabelColor);
                BrushFactory.ConnectorLabelBrush.Freeze();
            }
            if (BrushFactory.BusStopLabelBrush.Color != VHelper.Properties.Settings.Default.BusStopLabelColor)
            {
                BrushFactory.BusStopLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.BusStopLabelColor);
                BrushFactory.BusStopLabelBrush.Freeze();
            }
            if (BrushFactory.DcpLabelBrush.Color != VHelper.Properties.Settings.Default.DCPLabelColor)
            {
                BrushFactory.DcpLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.DCPLabelColor);
                BrushFactory.DcpLabelBrush.Freeze();
            }
            if (BrushFactory.DetectorLabelBrush.Color != VHelper.Properties.Settings.Default.DetectorLabelColor)
            {
                BrushFactory.DetectorLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.DetectorLabelColor);
                BrushFactory.DetectorLabelBrush.Freeze();
            }
            if (BrushFactory.ParkingLotLabelBrush.Color != VHelper.Properties.Settings.Default.ParkingLotLabelColor)
            {
                BrushFactory.ParkingLotLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.ParkingLotLabelColor);
                BrushFactory.ParkingLotLabelBrush.Freeze();
            }
            if (BrushFactory.DsdLabelBrush.Color != VHelper.Properties.Settings.Default.DSDLabelColor)
            {
                BrushFactory.DsdLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.DSDLabelColor);
                BrushFactory.DsdLabelBrush.Freeze();
            }
            if (BrushFactory.InputLabelBrush.Color != VHelper.Properties.Settings.Default.InputLabelColor)
            {
                BrushFactory.InputLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.InputLabelColor);
                BrushFactory.InputLabelBrush.Freeze();
            }
            if (BrushFactory.NodeLabelBrush.Color != VHelper.Properties.Settings.Default.NodeLabelColor)
            {
                BrushFactory.NodeLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.NodeLabelColor);
                BrushFactory.NodeLabelBrush.Freeze();
            }
            if (BrushFactory.QueueCounterLabelBrush.Color != VHelper.Properties.Settings.Default.QueueCounterLabelColor)
            {
                BrushFactory.QueueCounterLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.QueueCounterLabelColor);
                BrushFactory.QueueCounterLabelBrush.Freeze();
            }
            if (BrushFactory.RoutingLabelBrush.Color != VHelper.Properties.Settings.Default.RoutingLabelColor)
            {
                BrushFactory.RoutingLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.RoutingLabelColor);
                BrushFactory.RoutingLabelBrush.Freeze();
            }
            if (BrushFactory.RsaLabelBrush.Color != VHelper.Properties.Settings.Default.RSALabelColor)
            {
                BrushFactory.RsaLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.RSALabelColor);
                BrushFactory.RsaLabelBrush.Freeze();
            }
            if (BrushFactory.SignalHeadLabelBrush.Color != VHelper.Properties.Settings.Default.SignalHeadLabelColor)
            {
                BrushFactory.SignalHeadLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.SignalHeadLabelColor);
                BrushFactory.SignalHeadLabelBrush.Freeze();
            }
            if (BrushFactory.TravelTimeLabelBrush.Color != VHelper.Properties.Settings.Default.TTLabelColor)
            {
                // The travel-time label brush is the last one checked. Any brush whose color
                // already matches keeps its existing frozen instance.
                BrushFactory.TravelTimeLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.TTLabelColor);
                BrushFactory.TravelTimeLabelBrush.Freeze();
            }
        }
        #endregion
    }
}
