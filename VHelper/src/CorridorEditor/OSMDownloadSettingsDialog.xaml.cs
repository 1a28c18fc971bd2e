/*
 * Drives a WPF dialog that picks an area, downloads OpenStreetMap data for it into a SQLite
 * package, and imports chosen road categories from a package into a VISSIM network. The area comes
 * from the radio buttons: the whole network, one section, drawn polygons or the current map view.
 * BuildNetworkFilter turns that choice into a selector, which OnExportClick hands to
 * OsmImporter.DownloadOsmAsync. The category grid is bound to the roadSettings list, and input
 * changes funnel into UpdateImportState, which gates the import button; OnImportClick re-checks
 * through ValidateInputs and then runs ImportIntoNetwork. A normal close only hides the window,
 * and only ForceClose really closes it and detaches the polygon-drawer handler.
 */
using MainWindow2 = Views.MainWindow2;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VHelper;

namespace CorridorEditor
{
    /// <summary>
    /// Prompts the user for the OpenStreetMap import source and imports the selected road
    /// categories into the VISSIM network.
    /// </summary>
    public sealed partial class NetworkImportWindow : Window
    {
        /// <summary>
        /// Source of the polygon drawer, map visibility, view bounds and initial network; the
        /// constructor rejects null.
        /// </summary>
        private readonly IImportContext context;
        /// <summary>
        /// Invoked right after showMapCheckBox is forced on, in OnAddPolygonClick and
        /// OnZoomToPolygonClick; the constructor rejects null.
        /// </summary>
        private readonly System.Action refreshMap;
        /// <summary>
        /// Last network passed to OnNetworkChanged; null means standalone mode, which disables the
        /// network and section area options and enables the template selector. ImportIntoNetwork
        /// reads the network from the main window instead of this field.
        /// </summary>
        private VISSIMNetwork network;
        /// <summary>
        /// Set only by ForceClose; it lets OnClosing complete a real close and stops the export
        /// handler from updating the UI after its download finishes.
        /// </summary>
        private bool isForceClosing;
        /// <summary>
        /// Optional owner; OnImportClick refuses to import while it is null because
        /// ImportIntoNetwork opens and reads networks through it.
        /// </summary>
        private readonly MainWindow2 mainWindow;
        /// <summary>
        /// Becomes true once the grid is bound and handlers are attached; UpdateImportState and
        /// OnTabSelectionChanged return early before that, so events raised while the controls are
        /// built do nothing.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Backing delegate for AddNetworkImportedHandler and RemoveNetworkImportedHandler;
        /// OnImportClick raises it only after ImportIntoNetwork returns true.
        /// </summary>
        private EventHandler networkImported;
        /// <summary>
        /// True until the constructor has copied the map visibility into showMapCheckBox, so that
        /// first assignment doesn't write the same value back through OnShowMapToggled.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Replaced by the result of each successful ImportIntoNetwork call; its count picks the
        /// colour and message shown after import, and its entries become the tooltip.
        /// </summary>
        private List<string> importWarnings = new List<string>();
        /// <summary>
        /// Built once per window by CreateDefaultSettings; this same list instance is the grid's
        /// ItemsSource, so grid edits change these objects directly and every getter below reads
        /// them.
        /// </summary>
        private readonly List<OsmRoadImportSetting> roadSettings = CreateDefaultSettings();

        /// <summary>
        /// Gets the always-visible road import settings in the same order displayed by the dialog.
        /// </summary>
        internal IReadOnlyList<OsmRoadImportSetting> GetImportSettings() => roadSettings;

        /// <summary>
        /// Registers a callback that runs after the OSM data has been imported into the network.
        /// </summary>
        internal void AddNetworkImportedHandler(EventHandler handler) => networkImported += handler;

        /// <summary>
        /// Removes a callback previously registered by <see cref="AddNetworkImportedHandler(EventHandler)"/>.
        /// </summary>
        internal void RemoveNetworkImportedHandler(EventHandler handler) => networkImported -= handler;

        /// <summary>
        /// Initialises the dialog against the shared editor state.
        /// </summary>
        internal NetworkImportWindow(IImportContext importContext, Action repaint, MainWindow2 owner = null)
        {
            context = importContext ?? throw new ArgumentNullException(nameof(importContext));
            refreshMap = repaint ?? throw new ArgumentNullException(nameof(repaint));
            mainWindow = owner;
            InitializeComponent();

            // Binding the list and subscribing to each setting means any PropertyChanged raised by
            // a setting re-runs UpdateImportState.
            settingsDataGrid.ItemsSource = roadSettings;
            foreach (OsmRoadImportSetting osmRoadImportSetting in roadSettings)
            {
                osmRoadImportSetting.PropertyChanged += OnSettingPropertyChanged;
            }

            // Set before RefreshTemplateList so the template selection it makes can already update
            // the import state; passing null falls back to the current selection.
            isInitialized = true;
            RefreshTemplateList(null);
            // UpdatePolygonControls runs on each change the drawer reports; only ForceClose
            // unsubscribes, which matches OnClosing merely hiding the window.
            context.GetPolygonDrawer().AddChangedHandler(UpdatePolygonControls);
            showMapCheckBox.IsChecked = context.IsMapShown();
            isLoading = false;
            // The current network is applied before the polygon controls are synchronised, so the
            // radio buttons, section list and template state already match it.
            OnNetworkChanged(context.GetNetwork());
            UpdatePolygonControls();
        }

        /// <summary>
        /// Ensures any polygon being drawn is cancelled and pending grid edits are committed or
        /// discarded before the dialog is hidden.
        /// </summary>
        /// <param name="e">Standard WPF closing event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The polygon drawing is cancelled on every close attempt, whether the window is
            // hidden or really closed.
            base.OnClosing(e);
            context.GetPolygonDrawer().CancelDrawing();
            if (isForceClosing)
            {
                return;
            }

            // A normal close is turned into Hide, so the same window, with its settings and
            // polygons, is reused when it is shown again.
            e.Cancel = true;
            // If the grid can't commit its open edit, both the cell and the row edits are
            // cancelled so the hidden window doesn't keep a half-finished edit.
            if (isInitialized && !CommitPendingEdits())
            {
                settingsDataGrid.CancelEdit(DataGridEditingUnit.Cell);
                settingsDataGrid.CancelEdit(DataGridEditingUnit.Row);
            }

            Hide();
        }

        /// <summary>
        /// Closes the dialog from the application shutdown handler and discards any pending polygon.
        /// </summary>
        internal void ForceClose()
        {
            // Must be set before Close so OnClosing lets the close through instead of hiding.
            isForceClosing = true;
            context.GetPolygonDrawer().RemoveChangedHandler(UpdatePolygonControls);
            Close();
        }

        /// <summary>
        /// Updates the target-network options after VISSIM is connected or disconnected.
        /// </summary>
        /// <param name="newNetwork">Loaded VISSIM network, or <see langword="null"/> in standalone mode.</param>
        internal void OnNetworkChanged(VISSIMNetwork newNetwork)
        {
            network = newNetwork;
            UpdateNetworkDependentControls();
            // Sections are rebuilt from the new network; with a null network the combo box ends up
            // empty.
            RefreshSections();
            vissimNetworkRadio.IsEnabled = newNetwork != null;
            sectionRadio.IsEnabled = newNetwork != null;
            // A checked option that has just been disabled is moved to defaultRadio, so
            // BuildNetworkFilter falls through to the map view instead of using a null network.
            if (newNetwork == null && ((vissimNetworkRadio.IsChecked ?? false) || (sectionRadio.IsChecked ?? false)))
            {
                defaultRadio.IsChecked = true;
            }

            networkStatusText.Text = newNetwork == null
                ? "The package will be exported for a standalone VISSIM executable."
                : "The selected package will be loaded into the currently loaded VISSIM network.";
        }

        /// <summary>
        /// Refreshes the section list whenever the window is activated.
        /// </summary>
        private void OnWindowActivated(object sender, EventArgs e)
        {
            // Rebuilt on each activation, keeping the current choice by reference as
            // RefreshSections does.
            RefreshSections();
        }

        /// <summary>
        /// Builds the Overpass selector for the currently chosen area mode.
        /// </summary>
        /// <returns>A selector string accepted by <c>OsmImporter.DownloadOsmAsync</c>.</returns>
        internal string BuildNetworkFilter()
        {
            // Radio buttons are tested in a fixed order and the first checked one wins; when none
            // of the three is checked, the current map view bounds are used.
            if (vissimNetworkRadio.IsChecked == true)
            {
                return NetworkGeoService.GetNetworkBoundingBox(network);
            }

            if (sectionRadio.IsChecked == true)
            {
                // A selection that isn't a ComboBoxItem, or one without a MapElement tag, passes
                // null as the section.
                return NetworkGeoService.BuildSectionPolygon(
                    network,
                    (sectionComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as MapElement);
            }

            if (customBoundsRadio.IsChecked == true)
            {
                return context.GetPolygonDrawer().BuildPolygonString();
            }

            // Fallback branch: the visible map area. A null result is reported as an
            // ArgumentException, which OnExportClick catches and shows.
            MapControl.BoundingBox boundingBox = context.GetViewBounds();
            if (boundingBox == null)
            {
                throw new ArgumentException(
                    "Draw a map polygon before importing OpenStreetMap data.");
            }

            return NetworkGeoService.BuildBoxQuery(
                boundingBox.South,
                boundingBox.West,
                boundingBox.North,
                boundingBox.East);
        }

        /// <summary>
        /// Opens a save dialog and downloads the OpenStreetMap data for the current map selection
        /// into a local package.
        /// </summary>
        private async void OnExportClick(object sender, RoutedEventArgs e)
        {
            // The original content is kept so the finally block can restore it however the handler
            // exits, including the early return when the save dialog is cancelled.
            object osmRequestButtonContent = exportButton.Content;
            try
            {
                // Building the selector first means an invalid area fails before the user is asked
                // for a file name.
                string selector = BuildNetworkFilter();
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "Save import package",
                    RestoreDirectory = true,
                    Filter = "SQLite package (*.sqlite)|*.sqlite"
                };

                if (saveFileDialog.ShowDialog(this) != true)
                {
                    return;
                }

                exportButton.IsEnabled = false;
                exportButton.Content = "Saving…";
                // The window can be force-closed while the download is awaited, so the UI is
                // updated afterwards only when isForceClosing is still false.
                await OsmImporter.DownloadOsmAsync(selector, saveFileDialog.FileName);
                if (!isForceClosing)
                {
                    // SetSelectedFile throws if the file doesn't exist after the download, and
                    // that exception lands in the catch below.
                    SetSelectedFile(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                if (!isForceClosing)
                {
                    MessageBox.Show(this, ex.Message, "Unable to save import package", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                exportButton.Content = osmRequestButtonContent;
                exportButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the selected package and enables the button that opens it for import.
        /// </summary>
        internal void SetSelectedFile(string path)
        {
            // A missing file raises an IOException instead of filling in the path; OnExportClick
            // catches it and shows its message.
            if (!File.Exists(path))
            {
                throw new IOException("The selected import package does not exist.");
            }

            filePathTextBox.Text = path;
            openFileButton.IsEnabled = true;
            fileStatusText.Text = $"{Path.GetFileName(path)} loaded successfully and ready for VISSIM / executable preview.";
            fileStatusText.ToolTip = path;
        }

        /// <summary>
        /// Switches to the import settings tab.
        /// </summary>
        private void OnOpenFileClick(object sender, RoutedEventArgs e)
        {
            // Only switches tabs; ValidateInputs and ImportIntoNetwork later read the path from
            // filePathTextBox.
            resultsTabItem.IsSelected = true;
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancels the in-progress polygon when the modeller leaves the source tab.
        /// </summary>
        /// <param name="e">Standard WPF selection event data.</param>
        private void OnTabSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so selection changes in the combo
            // boxes, list box and grid inside the tabs also arrive here; only the tab control's
            // own changes are handled.
            if (!isInitialized || !ReferenceEquals(e.Source, mainTabControl))
            {
                return;
            }

            // Switching to resultsTabItem cancels the drawing; switching to any other tab commits
            // the grid's open edit or, failing that, cancels it.
            if (resultsTabItem.IsSelected)
            {
                context.GetPolygonDrawer().CancelDrawing();
                return;
            }

            if (!CommitPendingEdits())
            {
                settingsDataGrid.CancelEdit(DataGridEditingUnit.Cell);
                settingsDataGrid.CancelEdit(DataGridEditingUnit.Row);
            }
        }

        /// <summary>
        /// Synchronises the polygon buttons and list with the model's current editing state.
        /// </summary>
        private void UpdatePolygonControls()
        {
            if (polygonListBox == null)
            {
                return;
            }

            PolygonDrawer drawer = context.GetPolygonDrawer();
            // ItemsSource is reassigned only when the drawer hands back a different list instance;
            // for the same instance, Items.Refresh makes the list box show polygons added or
            // removed in place.
            if (!ReferenceEquals(polygonListBox.ItemsSource, drawer.GetPolygons()))
            {
                polygonListBox.ItemsSource = drawer.GetPolygons();
            }
            else
            {
                polygonListBox.Items.Refresh();
            }

            polygonStatusText.Text = drawer.GetStatus();
            // While drawing, adding another polygon is disabled; one drawing button needs at least
            // three points, another needs at least one, and refreshPolygonsButton needs at least
            // one finished polygon.
            addPolygonButton.IsEnabled = !drawer.IsActive();
            removePolygonButton.IsEnabled = drawer.IsActive() && drawer.GetPoints().Count >= 3;
            clearPolygonsButton.IsEnabled = drawer.IsActive() && drawer.GetPoints().Count > 0;
            saveButton.IsEnabled = drawer.IsActive();
            refreshPolygonsButton.IsEnabled = drawer.GetPolygons().Count > 0;
            // Passing nulls re-runs the selection handler so the selected-polygon buttons and the
            // coordinate text follow the refreshed list.
            OnPolygonSelectionChanged(null, null);
        }

        private void OnAddPolygonClick(object sender, RoutedEventArgs e)
        {
            // Drawing starts only after the map is made visible and repainted, the same sequence
            // OnZoomToPolygonClick uses before zooming.
            showMapCheckBox.IsChecked = true;
            refreshMap();
            context.GetPolygonDrawer().StartDrawing();
        }

        private void OnFinishPolygonClick(object sender, RoutedEventArgs e)
        {
            context.GetPolygonDrawer().FinishPolygon();
        }

        private void OnRemoveLastPointClick(object sender, RoutedEventArgs e)
        {
            context.GetPolygonDrawer().RemoveLastPoint();
        }

        private void OnCancelDrawingClick(object sender, RoutedEventArgs e)
        {
            context.GetPolygonDrawer().CancelDrawing();
        }

        private void OnRemovePolygonClick(object sender, RoutedEventArgs e)
        {
            // With no selection, or a selection that isn't an OsmDownloadPolygon, null is passed
            // to RemovePolygon.
            context.GetPolygonDrawer().RemovePolygon(polygonListBox.SelectedItem as OsmDownloadPolygon);
        }

        private void OnClearPolygonsClick(object sender, RoutedEventArgs e)
        {
            context.GetPolygonDrawer().ClearPolygons();
        }

        private void OnCustomBoundsUnchecked(object sender, RoutedEventArgs e)
        {
            context.GetPolygonDrawer().CancelDrawing();
        }

        private void OnShowMapToggled(object sender, RoutedEventArgs e)
        {
            // isLoading suppresses the write-back during construction; a null IsChecked counts as
            // hidden.
            if (!isLoading && showMapCheckBox != null)
            {
                context.SetMapShown(showMapCheckBox.IsChecked ?? false);
            }
        }

        /// <summary>
        /// Enables the polygon operation buttons only when a row is selected.
        /// </summary>
        private void OnPolygonSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also called with null arguments from UpdatePolygonControls, and neither argument is
            // read here.
            if (selectPolygonButton == null || zoomButton == null || coordinatesText == null)
            {
                return;
            }

            OsmDownloadPolygon osmDownloadPolygon = polygonListBox.SelectedItem as OsmDownloadPolygon;
            selectPolygonButton.IsEnabled = osmDownloadPolygon != null;
            zoomButton.IsEnabled = osmDownloadPolygon != null;
            coordinatesText.Text = osmDownloadPolygon?.CoordinateSummary ?? "No polygon selected";
        }

        /// <summary>
        /// Zooms the map to the selected polygon without changing the polygon geometry.
        /// </summary>
        private void OnZoomToPolygonClick(object sender, RoutedEventArgs e)
        {
            List<Point> points = (polygonListBox.SelectedItem as OsmDownloadPolygon)?.Points;
            // Any non-null result from ValidatePoints ends the handler without zooming.
            if (PolygonDrawer.ValidatePoints(points) != null)
            {
                return;
            }

            showMapCheckBox.IsChecked = true;
            refreshMap();
            // The box spans the smallest and largest X and Y of the points, passed as min X, min
            // Y, max X, max Y; for points (2,5), (4,1) and (3,7) that is 2, 1, 4, 7.
            context.ZoomToBounds(new MapControl.BoundingBox(
                points.Min((Point point) => point.X),
                points.Min((Point point) => point.Y),
                points.Max((Point point) => point.X),
                points.Max((Point point) => point.Y)));
        }

        /// <summary>
        /// Refreshes the section list when its drop-down opens.
        /// </summary>
        private void OnSectionDropDownOpened(object sender, EventArgs e)
        {
            RefreshSections();
        }

        /// <summary>
        /// Synchronises the visible section dropdown with the open VISSIM network.
        /// </summary>
        private void RefreshSections()
        {
            if (sectionComboBox == null)
            {
                return;
            }

            // The current selection is remembered by object reference before the items are
            // cleared, and it is restored if the same MapElement instance comes back.
            MapElement linkBehaviorType =
                (sectionComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as MapElement;
            sectionComboBox.Items.Clear();

            if (network != null)
            {
                // Sections are listed by ascending ID; an unnamed section shows as "Comment " plus
                // its ID, and a named one as "ID – Name".
                foreach (MapElement linkBehaviorType2 in network.Sections.Values.OrderBy((MapElement behavior) =>
                    behavior.ID))
                {
                    System.Windows.Controls.ComboBoxItem comboBoxItem =
                        new System.Windows.Controls.ComboBoxItem
                        {
                            Content = string.IsNullOrWhiteSpace(linkBehaviorType2.Name) ?
                                "Comment " + linkBehaviorType2.ID :
                                linkBehaviorType2.ID + " – " + linkBehaviorType2.Name,
                            Tag = linkBehaviorType2
                        };
                    sectionComboBox.Items.Add(comboBoxItem);
                    if (ReferenceEquals(linkBehaviorType, linkBehaviorType2))
                    {
                        sectionComboBox.SelectedItem = comboBoxItem;
                    }
                }

                // When nothing matched and the network has exactly one section, that section is
                // selected automatically; with several sections and no previous match, the
                // selection stays empty and BuildNetworkFilter gets a null section.
                if (sectionComboBox.SelectedIndex < 0 && sectionComboBox.Items.Count == 1)
                {
                    sectionComboBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Builds the OSM category list with its initial values.
        /// </summary>
        private static List<OsmRoadImportSetting> CreateDefaultSettings()
        {
            // Twenty categories in three groups are created, all with distinct keys, which the
            // ToDictionary calls in GetLinkBehaviorMap and GetDisplayTypeMap rely on.
            List<OsmRoadImportSetting> list = new List<OsmRoadImportSetting>();
            string[] array = new string[7] { "motorway", "trunk", "primary", "secondary", "tertiary", "unclassified", "residential" };
            foreach (string text in array)
            {
                // Vehicle roads start included except unclassified and residential; motorway
                // receives 3 and 2 for the last two constructor arguments, and every other vehicle
                // road receives 1 and 1.
                list.Add(new OsmRoadImportSetting(text, "Vehicle", text != "unclassified" && text != "residential", (text == "motorway") ? 3 : 1, (text == "motorway") ? 2 : 1));
            }

            array = new string[5] { "pedestrian", "footway", "living_street", "path", "corridor" };
            foreach (string text2 in array)
            {
                // All pedestrian categories start included; pedestrian itself receives 3 and 3,
                // the others 1 and 1.
                list.Add(new OsmRoadImportSetting(text2, "Pedestrian", included: true, text2 == "pedestrian" ? 3 : 1, (text2 == "pedestrian") ? 3 : 1));
            }

            array = new string[8] { "cycleway", "cycleway.lane", "cycleway.track", "cycleway.shared_lane", "cycleway.shared_busway", "cycleway.share_busway", "cycleway.opposite_lane", "cycleway.opposite" };
            foreach (string text3 in array)
            {
                // Bicycle categories start excluded, each with 1 and 1.
                list.Add(new OsmRoadImportSetting(text3, "Bicycle", included: false, 1, 1));
            }

            return list;
        }

        /// <summary>
        /// Enables the template selector only when no VISSIM network is loaded.
        /// </summary>
        internal void UpdateNetworkDependentControls()
        {
            // A loaded network replaces the template as the import target, so the template
            // selector is usable only in standalone mode.
            bool flag = network == null;
            templateComboBox.IsEnabled = flag;
            templateStatusText.Text = flag ? "Uses the selected VISSIM template" : "Uses the currently loaded VISSIM network";
            UpdateImportState();
        }

        /// <summary>
        /// Reloads the template list when its drop-down opens.
        /// </summary>
        private void OnTemplateDropDownOpened(object sender, EventArgs e)
        {
            RefreshTemplateList(null);
        }

        /// <summary>
        /// Lists the registered templates of the program's template folder (TemplateFiles), highest
        /// version first, keeping the chosen one where it is still listed.
        /// </summary>
        private void RefreshTemplateList(VissimNetworkTemplate template)
        {
            // An explicit template argument wins over the current selection; the constructor and
            // the drop-down handler pass null, so they keep the current choice.
            VissimNetworkTemplate current = template ?? templateComboBox.SelectedItem as VissimNetworkTemplate;
            List<VissimNetworkTemplate> templates = TemplateFiles.LoadTemplates(TemplateFiles.DefaultTemplatePath());
            templateComboBox.ItemsSource = templates;
            // Matching is by file path, ignoring case; with no match or no current choice the
            // first template is taken, and an empty list leaves nothing selected.
            templateComboBox.SelectedItem = templates.FirstOrDefault(item => current != null && string.Equals(item.FilePath, current.FilePath, StringComparison.OrdinalIgnoreCase))
                ?? templates.FirstOrDefault();
        }

        /// <summary>
        /// Revalidates the import when another template is selected.
        /// </summary>
        private void OnTemplateSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateImportState();
        }

        /// <summary>
        /// Revalidates the import when one of the OSM category settings changes.
        /// </summary>
        private void OnSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateImportState();
        }

        /// <summary>
        /// Revalidates the import when the package path or the custom range option changes.
        /// </summary>
        private void OnImportInputChanged(object sender, RoutedEventArgs e)
        {
            UpdateImportState();
        }

        /// <summary>
        /// Updates the category count, the package hint and the availability of the import button.
        /// </summary>
        private void UpdateImportState()
        {
            if (!isInitialized)
            {
                return;
            }

            // With the default settings this counts 10 of 20: five vehicle roads and all five
            // pedestrian categories.
            int num = roadSettings.Count((OsmRoadImportSetting setting) => setting.Included);
            settingsCountText.Text = num + " of " + roadSettings.Count + " osm categories selected for transportation modules";
            string text = filePathTextBox.Text.Trim();
            bool flag = File.Exists(text);
            // An existing file gets the lookup text; an empty path and a missing file each get
            // their own hint.
            fileHintText.Text = (flag ? StringTable.Lookup(114453751) : (string.IsNullOrEmpty(text) ? "An import package has not been chosen." : "The selected import package does not exist."));
            // Importing needs an existing package, at least one included category or the custom
            // range option, and either a loaded network or a selected template.
            bool flag2 = num > 0 || (useCustomRangeCheckBox.IsChecked ?? false);
            bool flag3 = network != null || templateComboBox.SelectedItem is VHelper.VissimNetworkTemplate;
            importButton.IsEnabled = flag && flag2 && flag3;
            validationText.Foreground = Brushes.DimGray;
            // Messages are chosen in priority order: missing categories first, then a missing
            // target, then the summary when the package exists; otherwise the text is cleared.
            validationText.Text = ((!flag2) ? "Open the Modules tab and include at least one transportation category." : ((!flag3) ? "Choose a template file under File options → Settings first." : (flag ? ("This import request reads " + num + " osm categories to the selected VISSIM location" + ((useCustomRangeCheckBox.IsChecked ?? false) ? "." : ".")) : string.Empty)));
        }

        /// <summary>
        /// Commits an active DataGrid cell before applying a bulk selection change.
        /// </summary>
        internal bool CommitPendingEdits()
        {
            // The cell is committed first and the row only if that succeeds; false means the grid
            // stayed in edit mode, and callers then cancel or refuse.
            return settingsDataGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true)
                && settingsDataGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
        }

        /// <summary>
        /// Applies a common include/exclude rule to every module category.
        /// </summary>
        private void ApplyInclusion(Func<OsmRoadImportSetting, bool> rule)
        {
            // Bulk changes are refused while an edit can't be committed, so a half-edited row
            // isn't overwritten underneath the grid.
            if (!CommitPendingEdits())
            {
                ShowValidationError("Finish the current edit before changing the module selection.");
                return;
            }

            foreach (OsmRoadImportSetting item in roadSettings)
            {
                item.Included = rule(item);
            }

            // One recount after the loop covers all the changed rows.
            UpdateImportState();
        }

        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            ApplyInclusion((OsmRoadImportSetting _) => true);
        }

        private void OnSelectNoneClick(object sender, RoutedEventArgs e)
        {
            ApplyInclusion((OsmRoadImportSetting _) => false);
        }

        private void OnSelectVehicleClick(object sender, RoutedEventArgs e)
        {
            ApplyInclusion((OsmRoadImportSetting setting) => setting.Category == "Vehicle");
        }

        /// <summary>
        /// Collects the included category names without their field selections.
        /// </summary>
        internal HashSet<string> GetIncludedSettingNames()
        {
            // Holds keys only; the two maps below carry the per-category values.
            return new HashSet<string>(
                from setting in roadSettings
                where setting.Included
                select setting.Key);
        }

        /// <summary>
        /// Collects the link behaviour selection for every included road category.
        /// </summary>
        internal Dictionary<string, string> GetLinkBehaviorMap()
        {
            // Only included rows appear; ToDictionary throws on duplicate keys, which the distinct
            // default keys avoid.
            return roadSettings
                .Where(setting => setting.Included)
                .ToDictionary(setting => setting.Key, setting => setting.LinkBehaviorFieldValue);
        }

        /// <summary>
        /// Collects the display type selection for every included road category.
        /// </summary>
        internal Dictionary<string, string> GetDisplayTypeMap()
        {
            return roadSettings
                .Where(setting => setting.Included)
                .ToDictionary(setting => setting.Key, setting => setting.DisplayTypeFieldValue);
        }

        /// <summary>
        /// Checks that the import can run and reports the first problem found.
        /// </summary>
        internal bool ValidateInputs(out string error)
        {
            error = null;
            // Checks run in a fixed order and the first failure sets error: pending edit, package
            // file, categories, custom range bounds, and finally the template when no network is
            // loaded.
            if (!CommitPendingEdits())
            {
                error = "Finish the current road import range selection before exporting or importing.";
                return false;
            }

            if (!File.Exists(filePathTextBox.Text.Trim()))
            {
                error = "Select an existing OpenStreetMap import package.";
                return false;
            }

            if (!roadSettings.Any((OsmRoadImportSetting setting) => setting.Included) && !(useCustomRangeCheckBox.IsChecked ?? false))
            {
                error = "Open the Modules tab and include at least one transportation category.";
                return false;
            }

            // With the custom range on, both bounds must be filled; when it is off,
            // ImportIntoNetwork falls back to 4 and 30.
            if ((useCustomRangeCheckBox.IsChecked ?? false) && (!minValueUpDown.Value.HasValue || !maxValueUpDown.Value.HasValue))
            {
                error = "Set both the minimum and maximum link-distance section values.";
                return false;
            }

            if (network == null)
            {
                try
                {
                    // Resolving the template here surfaces its IOException message before anything
                    // is imported; exceptions of other types are not caught and reach the caller.
                    NetworkTemplateLoader.ResolveTemplate(templateComboBox.SelectedItem as VHelper.VissimNetworkTemplate);
                }
                catch (IOException ex)
                {
                    error = ex.Message;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Displays the validation error below the import action and clears any import result tooltip.
        /// </summary>
        private void ShowValidationError(string message)
        {
            validationText.Text = message;
            // The tooltip is cleared so warnings from an earlier successful import don't linger
            // under an error.
            validationText.ToolTip = null;
            validationText.Foreground = Brushes.Firebrick;
        }

        /// <summary>
        /// Parses the edited transport names into the module's lower-case comparison set.
        /// </summary>
        private HashSet<string> ParseNameFilter()
        {
            HashSet<string> hashSet = new HashSet<string>();
            string text = nameFilterTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                // Input is lower-cased, and straight apostrophes become typographic ones before
                // splitting on commas; for "Main St, O'Hara Rd" the set is {"main st", "o’hara
                // rd"}.
                text = text.ToLower();
                text = text.Replace("'", "’");
                string[] array = text.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in array)
                {
                    // Entries are trimmed after splitting, so a blank segment such as the middle
                    // of "a, ,b" is added as an empty string.
                    hashSet.Add(item.Trim());
                }
            }

            // An empty or blank text box gives an empty set.
            return hashSet;
        }

        /// <summary>
        /// Attempts the selected import into the active VISSIM editor network and displays the outcome
        /// together with any warnings.
        /// </summary>
        private void OnImportClick(object sender, RoutedEventArgs e)
        {
            // Validation also commits any open grid edit before the settings are read.
            if (!ValidateInputs(out string text))
            {
                ShowValidationError(text);
                return;
            }

            // mainWindow is optional in the constructor, so a dialog built without one can
            // validate but never import.
            if (mainWindow == null)
            {
                ShowValidationError("The VISSIM editor window is no longer available.");
                return;
            }

            try
            {
                importButton.IsEnabled = false;
                // ImportIntoNetwork either returns true or throws, so the catch below handles
                // every failure.
                if (ImportIntoNetwork(filePathTextBox.Text.Trim()))
                {
                    // Subscribers are notified only after a completed import, and before the
                    // outcome is shown.
                    networkImported?.Invoke(this, EventArgs.Empty);

                    // The text is green when there are no warnings; otherwise the warning count is
                    // shown in dark goldenrod, and each warning becomes a tooltip line.
                    validationText.Foreground = ((importWarnings.Count == 0) ? Brushes.ForestGreen : Brushes.DarkGoldenrod);
                    validationText.Text = ((importWarnings.Count == 0) ? "The OSM network was read into VISSIM." : ("The OSM network was read into VISSIM, with " + importWarnings.Count + " location warning(s)."));
                    validationText.ToolTip = ((importWarnings.Count == 0) ? null : string.Join(Environment.NewLine, importWarnings));
                }
            }
            catch (Exception ex)
            {
                ShowValidationError("The import did not complete: " + ex.Message);
            }
            finally
            {
                // Re-applies the same three conditions as UpdateImportState, so the button
                // reflects the current inputs after either success or failure.
                this.importButton.IsEnabled = File.Exists(filePathTextBox.Text.Trim()) && (roadSettings.Any((OsmRoadImportSetting setting) => setting.Included) || (useCustomRangeCheckBox.IsChecked ?? false)) && (network != null || templateComboBox.SelectedItem is VHelper.VissimNetworkTemplate);
            }
        }

        /// <summary>
        /// Selects the modeller's offline OpenStreetMap import package.
        /// </summary>
        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Select an OpenStreetMap import package";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = "SQLite package (*.sqlite)|*.sqlite";
            // Only a confirmed choice replaces the path; cancelling keeps the previous one.
            if (openFileDialog.ShowDialog(this) == true)
            {
                filePathTextBox.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Imports the selected package into the loaded VISSIM network, creating one from the
        /// selected template when none is loaded.
        /// </summary>
        private bool ImportIntoNetwork(string path)
        {
            // The network comes from the main window's host at call time, not from the network
            // field.
            VISSIMNetwork visSIMNetwork = mainWindow.NetworkHost.GetNetwork2();
            if (visSIMNetwork == null)
            {
                VissimNetworkTemplate vissimNetworkTemplate = templateComboBox.SelectedItem as VHelper.VissimNetworkTemplate;
                // With no network loaded, the template is resolved under the local application
                // data folder, in VHelper\OSM_Study, and the resolved file is opened through the
                // main window.
                string moduleRoot = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), nameof(VHelper), "OSM_Study");
                string text = NetworkTemplateLoader.ResolveTemplate(vissimNetworkTemplate, moduleRoot);

                mainWindow.OpenNetworkFile(text);
                visSIMNetwork = mainWindow.NetworkHost.GetNetwork2();
                // If opening the resolved file still leaves no network, the import stops with an
                // IOException that OnImportClick displays.
                if (visSIMNetwork == null)
                {
                    throw new IOException("The selected VISSIM link-behaviour template could not be used.");
                }
            }

            HashSet<string> includedCategories = GetIncludedSettingNames();
            HashSet<string> transportNames = ParseNameFilter();
            Dictionary<string, string> linkBehaviorFields = GetLinkBehaviorMap();
            Dictionary<string, string> displayFields = GetDisplayTypeMap();

            // Iterating over a copied key list lets the loop replace values in the dictionary.
            List<string> list = new List<string>(linkBehaviorFields.Keys);
            foreach (string item in list)
            {
                // Each chosen value is parsed as an integer ID, and an ID the network doesn't
                // define is replaced with "Comment"; "7" stays if link behaviour type 7 exists and
                // becomes "Comment" otherwise, while text that doesn't parse throws and ends the
                // import.
                int linkBehaviorType = Convert.ToInt32(linkBehaviorFields[item]);
                if (!visSIMNetwork.LinkBehaviorTypes.ContainsKey(linkBehaviorType))
                {
                    linkBehaviorFields[item] = "Comment";
                }
            }

            list = new List<string>(displayFields.Keys);
            foreach (string item2 in list)
            {
                // Display types get the same check against the network's DisplayTypes.
                int displayType = Convert.ToInt32(displayFields[item2]);
                if (!visSIMNetwork.DisplayTypes.ContainsKey(displayType))
                {
                    displayFields[item2] = "Comment";
                }
            }

            bool useMinMax = useCustomRangeCheckBox.IsChecked.Value;
            double? value = minValueUpDown.Value;
            // Empty bounds default to 4 and 30, and Min/Max put them in order, so entering 50 and
            // 10 passes 10 as the minimum and 50 as the maximum.
            double num = (value.HasValue ? new double?(value.GetValueOrDefault()) : new double?(4.0)).GetValueOrDefault();
            value = maxValueUpDown.Value;
            double num2 = (value.HasValue ? new double?(value.GetValueOrDefault()) : new double?(30.0)).GetValueOrDefault();
            double minimumLength = Math.Min(num, num2);
            double maximumLength = Math.Max(num, num2);

            importWarnings = OsmImporter.ImportOsmNetwork(visSIMNetwork, path, includedCategories,
                transportNames, linkBehaviorFields, displayFields, useMinMax,
                minimumLength, maximumLength);

            // Connectors are combined after the import, and the editor file is then flagged as
            // having unsaved VISSIM changes.
            visSIMNetwork.CombineLinkConnectors();
            mainWindow.VHelperFile.HasUnsavedVISSIMChanges = true;
            return true;
        }

        private void OnHyperlinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute makes the operating system open the link with its default handler;
            // marking the event handled stops further processing of the navigation.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
