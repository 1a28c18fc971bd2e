/*
 * Shows tables that describe a VISSIMNetwork: speed, time and distance distributions, colors,
 * vehicle types and classes, link behavior types, levels, routing start times, 2D/3D models and
 * driving behaviors. Each selection handler stores a ViewState in currentState and calls Refresh.
 * Refresh dispatches to one Show method, which rebuilds row lists from the network, binds them to
 * a grid and writes summaryText; Refresh then calls UpdateVisibility so only the panel for that
 * state is visible. Several states share behaviorGrid, so the Show methods that use it clear and
 * rebuild its columns each time. While the started flag is set, every data panel is collapsed, and
 * isInitialized blocks all UI updates until the constructor has finished. viewModeCombo picks one
 * of three driving-behavior layouts, and that choice is stored in application settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class NetworkStatisticsView : UserControl
    {
        /// <summary>
        /// Source of every table. It stays null until SetNetwork is called, and each Show method
        /// checks it and shows an empty state when it is null.
        /// </summary>
        private VISSIMNetwork network;
        /// <summary>
        /// Set only as the last step of the constructor. Until then handlers record state changes
        /// but leave the controls and events alone.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// When true, UpdateVisibility collapses every data panel. It is changed only through
        /// SetStarted.
        /// </summary>
        private bool started;
        /// <summary>
        /// Picks the table that Refresh builds. Handlers set it even before initialization, so a
        /// later Refresh shows the chosen table.
        /// </summary>
        private ViewState currentState = ViewState.SpeedDistributions;
        /// <summary>
        /// The row lists below hold the rows last bound to the grids. Each Show method rebuilds its
        /// list from the network on every Refresh of its state and resets it to an empty list when
        /// no network is set.
        /// </summary>
        private List<SpeedDistributionRow> speedRows = new List<SpeedDistributionRow>();
        private List<TimeDistributionRow> timeRows = new List<TimeDistributionRow>();
        private List<DistanceDistributionRow> distanceRows = new List<DistanceDistributionRow>();
        private List<ColorDistributionRow> colorRows = new List<ColorDistributionRow>();
        private List<VehicleTypeRow> vehicleTypeRows = new List<VehicleTypeRow>();
        private List<VehicleClassRow> vehicleClassRows = new List<VehicleClassRow>();
        private List<LinkExport> linkBehaviorRows = new List<LinkExport>();
        private List<DisplayTypeRow> displayTypeRows = new List<DisplayTypeRow>();
        private List<DataUsageRecord> modelDistributionRows = new List<DataUsageRecord>();
        private List<ModelRow> modelRows = new List<ModelRow>();
        /// <summary>
        /// Selected routing kind, compared in GetRoutingStartTimes against three looked-up strings.
        /// Any other value, including null from a combo item whose Tag is not a string, falls
        /// through to the vehicle input intervals.
        /// </summary>
        private string routingType = StringTable.Lookup(114317242);

        public NetworkStatisticsView()
        {
            this.InitializeComponent();
            // Restores the saved driving-behavior layout. The detail flag is checked first, so
            // index 2 wins when both flags are true; otherwise 1 is the lane-change layout and 0
            // the overview. This runs while isInitialized is still false, so if OnViewModeChanged
            // is raised here it returns at its guard and does not write the settings back.
            this.viewModeCombo.SelectedIndex = VHelper.Properties.Settings.Default.DrivingBehaviorDetailView ? 2 :
                VHelper.Properties.Settings.Default.DrivingBehaviorLaneChangeView ? 1 : 0;
            this.isInitialized = true;
        }

        /// <summary>
        /// Index 2 of viewModeCombo is the detail layout; 1 is the lane-change column set and 0 the
        /// general overview columns.
        /// </summary>
        private bool IsDetailView() => this.viewModeCombo.SelectedIndex == 2;

        /// <summary>
        /// Replaces the network and rebuilds the current table at once. Passing null shows the
        /// empty-state text in whichever table is current.
        /// </summary>
        public void SetNetwork(VISSIMNetwork value)
        {
            this.network = value;
            this.Refresh();
        }

        /// <summary>
        /// Raised by SetStarted only when the started flag actually changes and the control is
        /// already initialized.
        /// </summary>
        public event EventHandler ModeChanged;

        /// <summary>
        /// Raised when a checkbox in the levels visibility column is clicked. The sender is this
        /// view, not the checkbox.
        /// </summary>
        public event RoutedEventHandler ToggleClicked;

        /// <summary>
        /// The three action events forward button clicks, with this view as sender and the original
        /// routed arguments.
        /// </summary>
        public event RoutedEventHandler PrimaryActionRequested;

        public event RoutedEventHandler SecondaryActionRequested;

        public event RoutedEventHandler TertiaryActionRequested;

        private void OnPrimaryActionClick(object sender, RoutedEventArgs e) => this.PrimaryActionRequested?.Invoke(this, e);
        private void OnSecondaryActionClick(object sender, RoutedEventArgs e) => this.SecondaryActionRequested?.Invoke(this, e);
        private void OnTertiaryActionClick(object sender, RoutedEventArgs e) => this.TertiaryActionRequested?.Invoke(this, e);

        public bool IsStarted() => this.started;
        private void StoreStarted(bool value) => this.started = value;

        /// <summary>
        /// Does nothing when the value is unchanged, so ModeChanged fires only on real transitions.
        /// Before initialization the flag is stored silently, and the toggle button text and
        /// tooltip are not updated.
        /// </summary>
        public void SetStarted(bool value)
        {
            if (this.IsStarted() != value)
            {
                this.StoreStarted(value);
                if (this.isInitialized)
                {
                    this.UpdateVisibility();
                    // The button text and the tooltip each pick one of two looked-up strings,
                    // based on the new state.
                    this.toggleButton.Content = this.IsStarted() ? StringTable.Lookup(114317214) : StringTable.Lookup(114317207);
                    this.toggleButton.ToolTip = this.IsStarted() ? StringTable.Lookup(114317249) : StringTable.Lookup(114317286);
                    this.ModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Every selection handler below follows the same order: record the state, stop if not
        /// initialized, set the status text and icon resource, close the action popup, then
        /// Refresh.
        /// </summary>
        private void OnSpeedDistributionsSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.SpeedDistributions;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114317102);
            // The icon is set as a resource reference, so the image is looked up by key in the
            // resources in scope and follows later changes to that resource.
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114317058));
            // Closes the action popup once a table has been chosen.
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnTimeDistributionsSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.TimeDistributions;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114317074);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114317175));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnDistanceDistributionsSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.DistanceDistributions;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114317176);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114317145));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnColorDistributionsSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.ColorDistributions;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313347);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313447));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnVehicleTypesSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.VehicleTypes;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313412);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313424));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnVehicleClassesSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.VehicleClasses;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313266);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313228));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnLinkBehaviorTypesSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.LinkBehaviorTypes;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313320);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313294));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnDisplayTypesSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.DisplayTypes;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313645);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313657));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnModelDistributionsSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.Model2D3DDistributions;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313609);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313719));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnRoutingStartTimesSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.RoutingStartTimes;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313720);
            // Uses the same icon resource key as the time distributions.
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114317175));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnLevelsSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.Levels;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313683);
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313510));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnUserDefinedAttributesSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.UserDefinedAttributes;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313525);
            // Uses the same icon resource key as the vehicle classes.
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313228));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        private void OnModelsSelected(object sender, RoutedEventArgs e)
        {
            this.currentState = ViewState.Models2D3D;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313495);
            // Uses the same icon resource key as the model distributions.
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313719));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        /// <summary>
        /// Stores the routing kind from the selected item's Tag whatever table is shown, so the
        /// choice applies the next time routing start times are shown. Only that table is rebuilt
        /// at once.
        /// </summary>
        private void OnRoutingTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.routingTypeCombo.SelectedItem is ComboBoxItem selectedItem)
            {
                // A Tag that is not a string sets routingType to null, which GetRoutingStartTimes
                // treats as the vehicle input intervals.
                this.routingType = selectedItem.Tag as string;
            }
            if (!this.isInitialized || this.currentState != ViewState.RoutingStartTimes)
            {
                return;
            }

            this.Refresh();
        }
        /// <summary>
        /// The click handler and ShowDrivingBehaviorNamed share ShowDrivingBehaviors.
        /// </summary>
        private void OnDrivingBehaviorsSelected(object sender, RoutedEventArgs e) => this.ShowDrivingBehaviors();
        private void ShowDrivingBehaviors()
        {
            this.currentState = ViewState.DrivingBehaviors;
            if (!this.isInitialized)
            {
                return;
            }

            this.statusText.Text = StringTable.Lookup(114313572);
            // Uses the same icon resource key as the link behavior types.
            this.statusIcon.SetResourceReference(Image.SourceProperty, (object)StringTable.Lookup(114313294));
            this.actionPopup.IsPopupOpen = false;
            this.Refresh();
        }
        /// <summary>
        /// Lets the host rebuild the table after driving behaviors change elsewhere. Any other
        /// current state is left untouched.
        /// </summary>
        public void RefreshIfState12Active()
        {
            if (this.currentState != ViewState.DrivingBehaviors)
            {
                return;
            }

            this.Refresh();
        }
        /// <summary>
        /// Switches to the driving-behavior overview and clears started so the panels become
        /// visible. It then puts the given name into the summary text, replacing the count that
        /// Refresh wrote.
        /// </summary>
        public void ShowDrivingBehaviorNamed(string name)
        {
            this.viewModeCombo.SelectedIndex = 0;
            this.ShowDrivingBehaviors();
            this.SetStarted(false);
            this.summaryText.Text = name;
            // Looks for the behavior with ID 0 among the overview grid items. If there is no such
            // item, or the grid has no columns, nothing is selected.
            VISSIMDrivingBehavior behavior = this.behaviorGrid.Items.OfType<VISSIMDrivingBehavior>().FirstOrDefault(item => item.ID == 0);
            if (behavior == null || this.behaviorGrid.Columns.Count <= 0)
            {
                return;
            }

            // Selection is deferred to Loaded priority, so it runs after the dispatcher has
            // handled work queued at higher priorities, such as data binding and rendering of the
            // newly bound grid.
            this.behaviorGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.behaviorGrid.SelectedItem = behavior;
                // Moves the current cell to the fourth column only when the grid has more than
                // three columns; otherwise only the row stays selected.
                if (this.behaviorGrid.Columns.Count <= 3)
                {
                    return;
                }

                this.behaviorGrid.CurrentCell = new DataGridCellInfo(behavior, this.behaviorGrid.Columns[3]);
                this.behaviorGrid.Focus();
            }), DispatcherPriority.Loaded);
        }
        /// <summary>
        /// Central rebuild. It picks the Show method for currentState and then updates panel
        /// visibility, so every caller gets both steps in this order. Calls made before
        /// initialization are ignored.
        /// </summary>
        private void Refresh()
        {
            if (!this.isInitialized)
            {
                return;
            }

            switch (this.currentState)
            {
                case ViewState.SpeedDistributions:
                    this.ShowSpeedDistributions();
                    break;
                case ViewState.TimeDistributions:
                    this.ShowTimeDistributions();
                    break;
                case ViewState.DistanceDistributions:
                    this.ShowDistanceDistributions();
                    break;
                case ViewState.ColorDistributions:
                    this.ShowColorDistributions();
                    break;
                case ViewState.VehicleTypes:
                    this.ShowVehicleTypes();
                    break;
                case ViewState.VehicleClasses:
                    this.ShowVehicleClasses();
                    break;
                case ViewState.LinkBehaviorTypes:
                    this.ShowLinkBehaviorTypes();
                    break;
                case ViewState.DisplayTypes:
                    this.ShowDisplayTypes();
                    break;
                case ViewState.Levels:
                    this.ShowLevels();
                    break;
                case ViewState.RoutingStartTimes:
                    this.ShowRoutingStartTimes();
                    break;
                case ViewState.Model2D3DDistributions:
                    this.ShowModelDistributions();
                    break;
                case ViewState.Models2D3D:
                    this.ShowModels();
                    break;
                case ViewState.DrivingBehaviors:
                    // Driving behaviors use the detail builder for combo index 2 and the column
                    // grid for indexes 0 and 1. Each builder clears behaviorGrid before using it.
                    if (this.IsDetailView())
                        this.ShowDrivingBehaviorDetails();
                    else
                        this.ShowDrivingBehaviorOverview();
                    break;
                case ViewState.UserDefinedAttributes:
                    this.ShowUserDefinedAttributes();
                    break;
            }
            // Runs after the Show method so that visibility reflects the rebuilt data, for example
            // whether behaviorPanel is enabled for the current network.
            this.UpdateVisibility();
        }
        /// <summary>
        /// Distance headers are set before the null check, unlike the speed headers, because they
        /// do not depend on the network's units.
        /// </summary>
        private void ShowDistanceDistributions()
        {
            // Collapses the three time-only columns. When passed false, SetTimeColumnsVisible
            // leaves the headers for this method to set.
            this.SetTimeColumnsVisible(false);
            this.distanceColumn.Header = (object)StringTable.Lookup(114313596);
            this.frequencyColumn.Header = (object)StringTable.Lookup(114313547);
            this.valueColumn.Header = (object)StringTable.Lookup(114313562);
            if (this.network == null)
            {
                this.distanceRows = new List<DistanceDistributionRow>();
                this.distributionGrid.ItemsSource = null;
                this.distributionDetailGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                // Rows are ordered by dictionary key and numbered from 1 by position, not by key.
                // For example, keys 5, 2, 9 become rows 1, 2, 3 for keys 2, 5, 9.
                this.distanceRows = this.network.DistanceDistributions.OrderBy<KeyValuePair<int, TimingProfile>, int>(pair => pair.Key).Select<KeyValuePair<int, TimingProfile>, DistanceDistributionRow>(this.CreateDistanceRow).ToList<DistanceDistributionRow>();
                this.distributionGrid.ItemsSource = (IEnumerable)this.distanceRows;
                // The summary is a looked-up format string filled with the row count.
                this.summaryText.Text = string.Format(StringTable.Lookup(114313890), (object)this.distanceRows.Count);
                // Selects the first row and shows its points directly, so the detail grid is
                // filled without waiting for a selection event. With no rows the detail grid is
                // cleared.
                if (this.distanceRows.Count > 0)
                {
                    this.distributionGrid.SelectedIndex = 0;
                    this.distributionDetailGrid.ItemsSource = (IEnumerable)this.distanceRows[0].DataPoints;
                }
                else
                    this.distributionDetailGrid.ItemsSource = null;
            }
        }
        private void ShowSpeedDistributions()
        {
            this.SetTimeColumnsVisible(false);
            if (this.network == null)
            {
                this.speedRows = new List<SpeedDistributionRow>();
                this.distributionGrid.ItemsSource = null;
                this.distributionDetailGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                // Speed headers place the network's speed unit label between two looked-up
                // strings, so they can only be set when a network exists.
                string speedUnit = UnitConverter.SpeedUnitLabel(this.network.SpeedUnit);
                this.distanceColumn.Header = (object)(StringTable.Lookup(114313870) + speedUnit + StringTable.Lookup(114318631));
                this.frequencyColumn.Header = (object)(StringTable.Lookup(114313883) + speedUnit + StringTable.Lookup(114318631));
                this.valueColumn.Header = (object)(StringTable.Lookup(114313960) + speedUnit + StringTable.Lookup(114318631));
                this.speedRows = this.network.SpeedDistributions.OrderBy<KeyValuePair<int, SpeedProfile>, int>(pair => pair.Key).Select<KeyValuePair<int, SpeedProfile>, SpeedDistributionRow>(this.CreateSpeedRow).ToList<SpeedDistributionRow>();
                this.distributionGrid.ItemsSource = (IEnumerable)this.speedRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114313982), (object)this.speedRows.Count);
                if (this.speedRows.Count > 0)
                {
                    this.distributionGrid.SelectedIndex = 0;
                    this.distributionDetailGrid.ItemsSource = (IEnumerable)this.speedRows[0].DataPoints;
                }
                else
                    this.distributionDetailGrid.ItemsSource = null;
            }
        }
        private void ShowTimeDistributions()
        {
            this.SetTimeColumnsVisible(true);
            if (this.network == null)
            {
                this.timeRows = new List<TimeDistributionRow>();
                this.distributionGrid.ItemsSource = null;
                this.distributionDetailGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                // Time rows are numbered the same way, by sorted position plus one.
                this.timeRows = this.network.TimeDistributions.OrderBy<KeyValuePair<int, TimeDistribution>, int>(pair => pair.Key).Select<KeyValuePair<int, TimeDistribution>, TimeDistributionRow>((pair, index) => TimeDistributionRow.FromDistribution(index + 1, pair.Value)).ToList<TimeDistributionRow>();
                this.distributionGrid.ItemsSource = (IEnumerable)this.timeRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114313949), (object)this.timeRows.Count);
                if (this.timeRows.Count > 0)
                {
                    this.distributionGrid.SelectedIndex = 0;
                    this.distributionDetailGrid.ItemsSource = (IEnumerable)this.timeRows[0].DataPoints;
                }
                else
                    this.distributionDetailGrid.ItemsSource = null;
            }
        }
        /// <summary>
        /// Shows or collapses the three columns used only by the time table. When making them
        /// visible it also sets the three shared headers for time data; callers that hide the
        /// columns set those headers themselves.
        /// </summary>
        private void SetTimeColumnsVisible(bool visible)
        {
            Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            this.rangeColumn.Visibility = visibility;
            this.firstExtraColumn.Visibility = visibility;
            this.secondExtraColumn.Visibility = visibility;
            if (!visible)
            {
                return;
            }

            this.distanceColumn.Header = (object)StringTable.Lookup(114313789);
            this.frequencyColumn.Header = (object)StringTable.Lookup(114313736);
            this.valueColumn.Header = (object)StringTable.Lookup(114313827);
        }
        /// <summary>
        /// The distribution grid holds speed, time or distance rows depending on the state, so the
        /// type of the selected row decides which DataPoints feed the detail grid. No selection, or
        /// a row of any other type, clears the detail grid.
        /// </summary>
        private void OnDistributionSelectionChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (this.distributionGrid.SelectedItem is SpeedDistributionRow speedRow)
            {
                this.distributionDetailGrid.ItemsSource = (IEnumerable)speedRow.DataPoints;
            }
            else
            {
                TimeDistributionRow timeRow = this.distributionGrid.SelectedItem as TimeDistributionRow;
                if (timeRow != null)
                {
                    this.distributionDetailGrid.ItemsSource = (IEnumerable)timeRow.DataPoints;
                }
                else
                {
                    DistanceDistributionRow distanceRow = this.distributionGrid.SelectedItem as DistanceDistributionRow;
                    this.distributionDetailGrid.ItemsSource = (IEnumerable)distanceRow?.DataPoints;
                }
            }
        }
        /// <summary>
        /// The bound rows are spans built from the start times of the chosen routing kind. The
        /// summary counts spans, not individual times.
        /// </summary>
        private void ShowRoutingStartTimes()
        {
            if (this.network == null)
            {
                this.routingStartGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                List<Span> list = Span.BuildSpans(this.GetRoutingStartTimes());
                this.routingStartGrid.ItemsSource = (IEnumerable)list;
                this.summaryText.Text = string.Format(StringTable.Lookup(114313847), (object)list.Count);
            }
        }
        /// <summary>
        /// Compares routingType with three looked-up strings in order. The first match returns the
        /// static, partial or parking routing start times; anything else returns the vehicle input
        /// time intervals. Requires a non-null network.
        /// </summary>
        private IEnumerable<int> GetRoutingStartTimes()
        {
            if (this.routingType == StringTable.Lookup(114313803))
                return this.network.StaticRoutingStartTimes;
            if (this.routingType == StringTable.Lookup(114314146))
                return this.network.PartialRoutingStartTimes;
            if (this.routingType == StringTable.Lookup(114314168))
                return this.network.ParkingRoutingStartTimes;
            return this.network.VehicleInputTimeIntervals;
        }
        private void ShowColorDistributions()
        {
            if (this.network == null)
            {
                this.colorRows = new List<ColorDistributionRow>();
                this.colorGrid.ItemsSource = null;
                this.colorDetailGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                // Color rows follow the same rule: sorted by key and numbered by position plus
                // one.
                this.colorRows = this.network.ColorDistributions.OrderBy<KeyValuePair<int, NamedItemGroup>, int>(pair => pair.Key).Select<KeyValuePair<int, NamedItemGroup>, ColorDistributionRow>((pair, index) => ColorDistributionRow.Create(index + 1, pair.Value)).ToList<ColorDistributionRow>();
                this.colorGrid.ItemsSource = (IEnumerable)this.colorRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114314142), (object)this.colorRows.Count);
                if (this.colorRows.Count > 0)
                {
                    this.colorGrid.SelectedIndex = 0;
                    // The first row's Distrib fills the detail grid at once.
                    this.colorDetailGrid.ItemsSource = (IEnumerable)this.colorRows[0].Distrib;
                }
                else
                    this.colorDetailGrid.ItemsSource = null;
            }
        }
        /// <summary>
        /// Shows the selected row's Distrib, or clears the detail grid when nothing is selected or
        /// the selected row is not a color row.
        /// </summary>
        private void OnColorSelectionChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            this.colorDetailGrid.ItemsSource = (this.colorGrid.SelectedItem is ColorDistributionRow colorRow ? colorRow.Distrib : null);
        }
        private void ShowModelDistributions()
        {
            if (this.network == null)
            {
                this.modelDistributionRows = new List<DataUsageRecord>();
                this.modelDistributionGrid.ItemsSource = null;
                this.modelDistributionDetailGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                // Each row is built from its distribution together with the network's full
                // Models2D3D dictionary.
                this.modelDistributionRows = this.network.Model2D3DDistributions.OrderBy<KeyValuePair<int, Model2D3DDistribution>, int>(pair => pair.Key).Select<KeyValuePair<int, Model2D3DDistribution>, DataUsageRecord>(this.CreateModelDistributionRow).ToList<DataUsageRecord>();
                this.modelDistributionGrid.ItemsSource = (IEnumerable)this.modelDistributionRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114314237), (object)this.modelDistributionRows.Count);
                if (this.modelDistributionRows.Count > 0)
                {
                    this.modelDistributionGrid.SelectedIndex = 0;
                    // The detail grid is filled from GetItems of the first row.
                    this.modelDistributionDetailGrid.ItemsSource = (IEnumerable)this.modelDistributionRows[0].GetItems();
                }
                else
                    this.modelDistributionDetailGrid.ItemsSource = null;
            }
        }
        /// <summary>
        /// Keeps the model distribution detail grid in step with the selection, clearing it when no
        /// DataUsageRecord is selected.
        /// </summary>
        private void OnModelDistributionSelectionChanged(object sender, SelectedCellsChangedEventArgs e) => this.modelDistributionDetailGrid.ItemsSource = (this.modelDistributionGrid.SelectedItem is DataUsageRecord summary ? summary.GetItems() : null);
        private void ShowModels()
        {
            if (this.network == null)
            {
                this.modelRows = new List<ModelRow>();
                this.modelGrid.ItemsSource = null;
                this.modelDetailGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                // Model rows come from the network's Models2D3D entries, sorted by key and
                // numbered from 1.
                this.modelRows = this.network.Models2D3D.OrderBy<KeyValuePair<int, DetectorGroup>, int>(pair => pair.Key).Select<KeyValuePair<int, DetectorGroup>, ModelRow>((pair, index) => ModelRow.Create(index + 1, pair.Value)).ToList<ModelRow>();
                this.modelGrid.ItemsSource = (IEnumerable)this.modelRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114314022), (object)this.modelRows.Count);
                if (this.modelRows.Count > 0)
                {
                    this.modelGrid.SelectedIndex = 0;
                    // The detail grid lists GetEntries of the first model row.
                    this.modelDetailGrid.ItemsSource = (IEnumerable)this.modelRows[0].GetEntries();
                }
                else
                    this.modelDetailGrid.ItemsSource = null;
            }
        }
        /// <summary>
        /// Keeps the model detail grid in step with the selection, clearing it when no ModelRow is
        /// selected.
        /// </summary>
        private void OnModelSelectionChanged(object sender, SelectedCellsChangedEventArgs e) => this.modelDetailGrid.ItemsSource = (this.modelGrid.SelectedItem is ModelRow modelRow ? modelRow.GetEntries() : null);
        /// <summary>
        /// Saves the layout choice and keeps the selected behavior across the switch. It does
        /// nothing before initialization or outside the driving-behavior state, so the settings
        /// change only while that table is shown.
        /// </summary>
        private void OnViewModeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.isInitialized || this.currentState != ViewState.DrivingBehaviors)
            {
                return;
            }

            // Index 1 sets the lane-change flag and index 2 the detail flag; index 0 clears both.
            VHelper.Properties.Settings.Default.DrivingBehaviorLaneChangeView = this.viewModeCombo.SelectedIndex == 1;
            VHelper.Properties.Settings.Default.DrivingBehaviorDetailView = this.IsDetailView();
            // Read before Refresh replaces the grids' items. In the overview layouts the selection
            // lives in behaviorGrid; in the detail layout it lives in behaviorSelectionGrid, as a
            // DrivingBehaviorInfo that wraps the behavior.
            VISSIMDrivingBehavior selectedBehavior = this.behaviorGrid.SelectedItem as VISSIMDrivingBehavior ?? (this.behaviorSelectionGrid.SelectedItem as DrivingBehaviorInfo)?.Behavior;
            this.Refresh();
            if (selectedBehavior == null)
                return;
            // In the detail layout the entries are newly built DrivingBehaviorInfo objects, so the
            // match is made by ID. The overview grid holds the network's behavior objects
            // themselves, so the captured object is selected directly.
            if (this.IsDetailView())
                this.behaviorSelectionGrid.SelectedItem = this.behaviorSelectionGrid.Items.OfType<DrivingBehaviorInfo>().FirstOrDefault(entry => entry.ID == selectedBehavior.ID);
            else
                this.behaviorGrid.SelectedItem = (object)selectedBehavior;
        }
        /// <summary>
        /// Builds the detail layout: a selection grid that lists every behavior and, for the chosen
        /// ones, tabs or a comparison grid. The previous selection is kept by ID across the
        /// rebuild.
        /// </summary>
        private void ShowDrivingBehaviorDetails()
        {
            // IDs are read before ItemsSource is replaced, because the new entries are different
            // objects and the old selection cannot carry over to them.
            List<int> selectedIds = this.behaviorSelectionGrid.SelectedItems.OfType<DrivingBehaviorInfo>().Select<DrivingBehaviorInfo, int>(entry => entry.ID).ToList<int>();
            // behaviorGrid is emptied of items and columns because the overview layouts fill it;
            // UpdateVisibility keeps it hidden in this layout.
            this.behaviorGrid.ItemsSource = null;
            this.behaviorGrid.Columns.Clear();
            if (this.network == null)
            {
                this.behaviorSelectionGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
                // With no network an empty list is passed. This shows the empty-behavior text and
                // clears both the tabs and the comparison grid.
                this.ShowBehaviorDetails(new List<VISSIMDrivingBehavior>());
            }
            else
            {
                DrivingBehaviorComparer behaviorFactory = new DrivingBehaviorComparer(this.network);
                // Summaries are built once per refresh and keyed by behavior ID. A behavior
                // without an entry gets an empty summary.
                Dictionary<int, LinkTypeSummary> summaries = LinkTypeSummary.BuildSummaries(this.network);
                List<DrivingBehaviorInfo> entries = this.network.DrivingBehaviorTypes.Values.OrderBy<VISSIMDrivingBehavior, int>(behavior => behavior.ID).Select<VISSIMDrivingBehavior, DrivingBehaviorInfo>(behavior => behaviorFactory.CreateBehaviorRecord(behavior, LinkTypeSummary.GetSummaryOrEmpty(summaries, behavior.ID))).ToList<DrivingBehaviorInfo>();
                this.behaviorSelectionGrid.ItemsSource = (IEnumerable)entries;
                // Re-selects entries whose IDs were selected before. IDs no longer present in the
                // network are dropped.
                foreach (DrivingBehaviorInfo selectionItem in entries.Where<DrivingBehaviorInfo>(entry => selectedIds.Contains(entry.ID)))
                    this.behaviorSelectionGrid.SelectedItems.Add((object)selectionItem);
                // When none of the old IDs match, the first behavior is selected, so the detail
                // area shows something whenever the network has behaviors.
                if (this.behaviorSelectionGrid.SelectedItems.Count == 0 && entries.Count > 0)
                    this.behaviorSelectionGrid.SelectedItem = (object)entries[0];
                // Counts every behavior in the network, not only the selected ones.
                this.summaryText.Text = string.Format(StringTable.Lookup(114314044), (object)this.network.DrivingBehaviorTypes.Count);
                // Builds the detail area from the restored selection.
                this.ShowBehaviorDetails(this.GetSelectedBehaviors());
            }
        }
        /// <summary>
        /// Returns the selected behaviors sorted by ID, whatever order they were clicked in, so the
        /// comparison columns run in ascending ID order.
        /// </summary>
        private List<VISSIMDrivingBehavior> GetSelectedBehaviors() => this.behaviorSelectionGrid.SelectedItems.OfType<DrivingBehaviorInfo>().Select<DrivingBehaviorInfo, VISSIMDrivingBehavior>(entry => entry.Behavior).OrderBy<VISSIMDrivingBehavior, int>(behavior => behavior.ID).ToList<VISSIMDrivingBehavior>();

        /// <summary>
        /// Rebuilds only the detail area, not the whole table, and only in the detail layout.
        /// Selection changes while another layout is shown are ignored.
        /// </summary>
        private void OnBehaviorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.isInitialized || !this.IsDetailView())
            {
                return;
            }

            this.ShowBehaviorDetails(this.GetSelectedBehaviors());
        }
        /// <summary>
        /// Picks the display by count: zero shows the empty text, one shows a tab per section, two
        /// or more show the comparison grid. The previous tab index is kept where possible, so
        /// moving between single behaviors stays on the same section.
        /// </summary>
        private void ShowBehaviorDetails(List<VISSIMDrivingBehavior> behaviors)
        {
            this.emptyBehaviorText.Visibility = behaviors.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            this.behaviorTabs.Visibility = behaviors.Count == 1 ? Visibility.Visible : Visibility.Collapsed;
            this.multiBehaviorPanel.Visibility = behaviors.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            DrivingBehaviorComparer behaviorFactory = new DrivingBehaviorComparer(this.network);
            // SelectedIndex is -1 when no tab was selected; Math.Max turns that into 0.
            int num = Math.Max(0, this.behaviorTabs.SelectedIndex);
            this.behaviorTabs.Items.Clear();
            if (behaviors.Count == 1)
            {
                // A single data template, found in the detail panel's resources under a looked-up
                // key, renders every section.
                DataTemplate dataTemplate = (DataTemplate)this.behaviorDetailPanel.FindResource((object)StringTable.Lookup(114314013));
                // One tab per section, titled by GetTitle. The ContentControl that wraps each
                // section is not focusable itself.
                foreach (ReportDocument parameter in behaviorFactory.BuildBehaviorSections(behaviors[0], false))
                    this.behaviorTabs.Items.Add((object)new TabItem()
                    {
                        Header = (object)parameter.GetTitle(),
                        Content = (object)new ContentControl()
                        {
                            Content = (object)parameter,
                            ContentTemplate = dataTemplate,
                            Focusable = false
                        }
                    });
                // Clamps the kept index to the new tab count. A previous index of 4 with three
                // sections selects index 2; with no sections the result is -1, leaving no tab
                // selected.
                this.behaviorTabs.SelectedIndex = Math.Min(num, this.behaviorTabs.Items.Count - 1);
            }
            // Comparison columns are rebuilt on every call because their number depends on how
            // many behaviors are selected.
            this.comparisonGrid.Columns.Clear();
            if (behaviors.Count < 2)
            {
                this.comparisonGrid.ItemsSource = null;
            }
            else
            {
                // The first column names each compared parameter. Its header and its binding path
                // are the same looked-up string, and it is 260 pixels wide.
                this.comparisonGrid.Columns.Add((DataGridColumn)new DataGridTextColumn()
                {
                    Header = (object)StringTable.Lookup(114314109),
                    Binding = (BindingBase)new Binding(StringTable.Lookup(114314109)),
                    Width = new DataGridLength(260.0)
                });
                // Adds one column per behavior. Its header is the behavior ID, a separator and the
                // name; its binding path is a prefix, the loop index and a suffix. For example,
                // three behaviors give four columns, with bindings built from indexes 0, 1 and 2.
                for (int index = 0; index < behaviors.Count; ++index)
                {
                    this.comparisonGrid.Columns.Add((DataGridColumn)new DataGridTextColumn()
                    {
                        Header = (object)(behaviors[index].ID.ToString() + StringTable.Lookup(114323134) + behaviors[index].Name),
                        Binding = (BindingBase)new Binding(StringTable.Lookup(114314061) + index.ToString() + StringTable.Lookup(114314079)),
                        MinWidth = 120.0
                    });
                }
                // Compare rows are built for the sorted behaviors and grouped by a looked-up
                // property through a collection view. The view also carries the filter.
                CollectionViewSource collectionViewSource = new CollectionViewSource()
                {
                    Source = (object)behaviorFactory.BuildCompareRows((IList<VISSIMDrivingBehavior>)behaviors)
                };
                collectionViewSource.GroupDescriptions.Add((GroupDescription)new PropertyGroupDescription(StringTable.Lookup(114314407)));
                this.comparisonGrid.ItemsSource = (IEnumerable)collectionViewSource.View;
                // Applied at once, so that a checked groupCheckBox also filters the new rows.
                this.ApplyComparisonFilter();
            }
        }
        private void OnGroupCheckBoxChanged(object sender, RoutedEventArgs e) => this.ApplyComparisonFilter();
        /// <summary>
        /// When groupCheckBox is checked, only compare rows whose Differs is true stay visible;
        /// otherwise the filter is removed. Does nothing unless the comparison grid is bound to a
        /// collection view, as with fewer than two behaviors.
        /// </summary>
        private void ApplyComparisonFilter()
        {
            if (!(this.comparisonGrid.ItemsSource is ICollectionView itemsView))
                return;
            // GetValueOrDefault treats the null, indeterminate state as unchecked.
            bool isGrouped = this.groupCheckBox.IsChecked.GetValueOrDefault();
            itemsView.Filter = isGrouped ? new Predicate<object>(row => row is DrivingBehaviorCompareRow compareRow && compareRow.Differs) : null;
        }
        /// <summary>
        /// Builds the overview layouts. It first creates the columns for the mode in viewModeCombo,
        /// then binds a grouped, sorted view of all behaviors.
        /// </summary>
        private void ShowDrivingBehaviorOverview()
        {
            this.CreateDrivingBehaviorColumns();
            if (this.network == null)
            {
                this.behaviorGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                CollectionViewSource collectionViewSource = new CollectionViewSource()
                {
                    Source = (object)this.network.DrivingBehaviorTypes.Values
                };
                // Groups by one looked-up property and sorts first by that same property, then by
                // the property bound to the first column.
                collectionViewSource.GroupDescriptions.Add((GroupDescription)new PropertyGroupDescription(StringTable.Lookup(114314411)));
                collectionViewSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114314411), ListSortDirection.Ascending));
                collectionViewSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114319286), ListSortDirection.Ascending));
                this.behaviorGrid.ItemsSource = (IEnumerable)collectionViewSource.View;
                this.summaryText.Text = string.Format(StringTable.Lookup(114314044), (object)this.network.DrivingBehaviorTypes.Count);
            }
        }
        /// <summary>
        /// Rebuilds the overview columns. Both modes start with the same two text columns; mode 1
        /// adds the lane-change set, and any other mode adds the general set with category cell
        /// styles.
        /// </summary>
        private void CreateDrivingBehaviorColumns()
        {
            // Clearing ItemsSource first leaves the grid empty until the caller binds new items.
            this.behaviorGrid.ItemsSource = null;
            this.behaviorGrid.Columns.Clear();
            // Without a network the unit label falls back to a looked-up string. distanceUnitLabel
            // adds a looked-up suffix to it and is used only by the lane-change headers.
            string distanceUnit = this.network == null ? StringTable.Lookup(114314372) : UnitConverter.ShortDistanceLabel(this.network.ShortDistanceUnit);
            string distanceUnitLabel = distanceUnit + StringTable.Lookup(114314380);
            this.AddTextColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 70.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 180.0, DataGridLengthUnitType.Pixel);
            if (this.viewModeCombo.SelectedIndex == 1)
            {
                this.AddLaneChangeColumns(distanceUnit, distanceUnitLabel);
                this.ApplyCenteredHeaderStyle();
            }
            else
            {
                this.AddTextColumn(StringTable.Lookup(114314386), StringTable.Lookup(114314480), 160.0, DataGridLengthUnitType.Pixel, StringTable.Lookup(114314433));
                this.AddParameterColumn(StringTable.Lookup(114314440) + distanceUnit + StringTable.Lookup(114314079), StringTable.Lookup(114314460), true);
                this.AddTextColumn(StringTable.Lookup(114314287), StringTable.Lookup(114314296), 105.0, DataGridLengthUnitType.Pixel);
                this.AddParameterColumn(StringTable.Lookup(114314262), StringTable.Lookup(114314264), true);
                this.AddParameterColumn(StringTable.Lookup(114314347) + distanceUnit + StringTable.Lookup(114314079), StringTable.Lookup(114314367), true);
                this.AddValueColumn(StringTable.Lookup(114314306), StringTable.Lookup(114314324), 90.0, true);
                this.AddParameterColumn(StringTable.Lookup(114314663), StringTable.Lookup(114314669), false);
                this.AddValueColumn(StringTable.Lookup(114314672), StringTable.Lookup(114314630), 90.0, true);
                this.AddValueColumn(StringTable.Lookup(114314633), StringTable.Lookup(114314655), 90.0, true);
                this.AddValueColumn(StringTable.Lookup(114314722), StringTable.Lookup(114314728), 90.0, true);
                this.AddValueColumn(StringTable.Lookup(114314747), StringTable.Lookup(114314689), 90.0, true);
                this.AddValueColumn(StringTable.Lookup(114314708), StringTable.Lookup(114314714), 90.0, true);
                this.AddParameterColumn(StringTable.Lookup(114314541) + distanceUnit + StringTable.Lookup(114314079), StringTable.Lookup(114314559), true);
                this.AddParameterColumn(StringTable.Lookup(114314499), StringTable.Lookup(114314499), true);
                this.AddParameterColumn(StringTable.Lookup(114314516), StringTable.Lookup(114314516), true);
                // Builds two category styles, one for each looked-up category value.
                Style firstCategoryStyle = CreateCategoryCellStyle(StringTable.Lookup(114314596));
                Style secondCategoryStyle = CreateCategoryCellStyle(StringTable.Lookup(114314610));
                // Skips the first three columns. Each later column gets the second style when its
                // header starts with a looked-up prefix, and the first style otherwise. The
                // headers here are strings, so ToString returns their text.
                foreach (DataGridColumn dataGridColumn in this.behaviorGrid.Columns.Skip<DataGridColumn>(3))
                    dataGridColumn.CellStyle = !dataGridColumn.Header.ToString().StartsWith(StringTable.Lookup(114314560), StringComparison.Ordinal) ? firstCategoryStyle : secondCategoryStyle;
                // The header style is applied last so that it covers every column created above.
                this.ApplyCenteredHeaderStyle();
            }
        }
        /// <summary>
        /// Builds a cell style for one category. When the row's looked-up category property equals
        /// that value, the cell template is replaced with a plain light-gray Border (RGB 230, 230,
        /// 230) and a fixed tooltip is set. The new template has no content presenter, so the
        /// cell's value is not drawn for those rows; other rows keep the default cell.
        /// </summary>
        private static Style CreateCategoryCellStyle(string category)
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Border));
            factory.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb((byte)230, (byte)230, (byte)230)));
            DataTrigger dataTrigger = new DataTrigger()
            {
                Binding = (BindingBase)new Binding(StringTable.Lookup(114314411)),
                Value = (object)category
            };
            dataTrigger.Setters.Add((SetterBase)new Setter(Control.TemplateProperty, (object)new ControlTemplate(typeof(DataGridCell)) { VisualTree = factory }));
            dataTrigger.Setters.Add((SetterBase)new Setter(ToolTipProperty, (object)StringTable.Lookup(114314582)));
            Style cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Triggers.Add((TriggerBase)dataTrigger);
            return cellStyle;
        }
        /// <summary>
        /// Gives every current behaviorGrid column a centered, wrapping header and centers the text
        /// in its cells. The header tooltip binds through RelativeSource Self to a looked-up path
        /// on the header. Must run after the columns exist; columns added later keep the default
        /// styles.
        /// </summary>
        private void ApplyCenteredHeaderStyle()
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
            // An empty Binding uses the header content itself as the text.
            factory.SetBinding(TextBlock.TextProperty, (BindingBase)new Binding());
            factory.SetValue(TextBlock.TextWrappingProperty, (object)TextWrapping.Wrap);
            factory.SetValue(TextBlock.TextAlignmentProperty, (object)TextAlignment.Center);
            Style headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add((SetterBase)new Setter(Control.HorizontalContentAlignmentProperty, (object)HorizontalAlignment.Center));
            headerStyle.Setters.Add((SetterBase)new Setter(Control.VerticalContentAlignmentProperty, (object)VerticalAlignment.Center));
            headerStyle.Setters.Add((SetterBase)new Setter(ContentControl.ContentTemplateProperty, (object)new DataTemplate()
            {
                VisualTree = factory
            }));
            headerStyle.Setters.Add((SetterBase)new Setter(ToolTipProperty, (object)new Binding(StringTable.Lookup(114314938)) { RelativeSource = RelativeSource.Self }));
            // Based on DataGridTextColumn's default element style so that style's other settings
            // are kept.
            Style elementStyle = new Style(typeof(TextBlock), DataGridTextColumn.DefaultElementStyle);
            elementStyle.Setters.Add((SetterBase)new Setter(HorizontalAlignmentProperty, (object)HorizontalAlignment.Stretch));
            elementStyle.Setters.Add((SetterBase)new Setter(VerticalAlignmentProperty, (object)VerticalAlignment.Center));
            elementStyle.Setters.Add((SetterBase)new Setter(TextBlock.TextAlignmentProperty, (object)TextAlignment.Center));
            foreach (DataGridColumn dataGridColumn in this.behaviorGrid.Columns)
            {
                dataGridColumn.HeaderStyle = headerStyle;
                // Only text columns take the element style; template columns keep their own cell
                // templates.
                if (dataGridColumn is DataGridTextColumn textColumn)
                    textColumn.ElementStyle = elementStyle;
            }
        }
        /// <summary>
        /// Appends the lane-change columns in display order. Headers combine looked-up text with
        /// the distance unit or its labeled form. Speed columns use the network's speed unit, or
        /// unit 0 when there is no network.
        /// </summary>
        private void AddLaneChangeColumns(string distanceUnit, string distanceUnitLabel)
        {
            this.AddTextColumn(StringTable.Lookup(114314892), StringTable.Lookup(114314981), 125.0, DataGridLengthUnitType.Pixel);
            this.AddParameterColumn(StringTable.Lookup(114314997) + distanceUnitLabel + StringTable.Lookup(114314079), StringTable.Lookup(114314959), true);
            this.AddParameterColumn(StringTable.Lookup(114314973) + distanceUnitLabel + StringTable.Lookup(114314079), StringTable.Lookup(114314802), true);
            this.AddParameterColumn(StringTable.Lookup(114314766), StringTable.Lookup(114314877), true);
            this.AddParameterColumn(StringTable.Lookup(114314839), StringTable.Lookup(114315137), true);
            this.AddParameterColumn(StringTable.Lookup(114315161) + distanceUnitLabel + StringTable.Lookup(114314079), StringTable.Lookup(114315262), true);
            this.AddParameterColumn(StringTable.Lookup(114315212) + distanceUnitLabel + StringTable.Lookup(114314079), StringTable.Lookup(114315052), true);
            this.AddValueColumn(StringTable.Lookup(114315064), StringTable.Lookup(114315039), 105.0, true);
            this.AddParameterColumn(StringTable.Lookup(114315104) + distanceUnit + StringTable.Lookup(114314079), StringTable.Lookup(114315132), true);
            this.AddValueColumn(StringTable.Lookup(114315086), StringTable.Lookup(114311349), 185.0);
            this.AddParameterColumn(StringTable.Lookup(114311300), StringTable.Lookup(114311320), true);
            this.AddParameterColumn(StringTable.Lookup(114311409) + distanceUnitLabel + StringTable.Lookup(114314079), StringTable.Lookup(114311368), true);
            this.AddCheckBoxColumn(StringTable.Lookup(114311384), StringTable.Lookup(114311226), 135.0);
            this.AddValueColumn(StringTable.Lookup(114311178), StringTable.Lookup(114311276), 130.0);
            int speedUnit = this.network?.SpeedUnit ?? 0;
            // DecimalFormatConverter formats this value for the same speed unit that appears in
            // the header.
            this.AddValueColumn(StringTable.Lookup(114311238) + UnitConverter.SpeedUnitLabel(speedUnit) + StringTable.Lookup(114314079), StringTable.Lookup(114311256), 160.0, false, (IValueConverter)new DecimalFormatConverter(speedUnit));
            this.AddValueColumn(StringTable.Lookup(114311615), StringTable.Lookup(114311564), 95.0, true);
            this.AddValueColumn(StringTable.Lookup(114311653), StringTable.Lookup(114311664), 105.0, true);
            this.AddValueColumn(StringTable.Lookup(114311618), StringTable.Lookup(114311461), 135.0, true);
            // Null values in this column show a fixed looked-up placeholder.
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTextColumn()
            {
                Header = (object)StringTable.Lookup(114311483),
                Binding = (BindingBase)new Binding(StringTable.Lookup(114311446))
                {
                    TargetNullValue = (object)StringTable.Lookup(114311449)
                },
                Width = new DataGridLength(120.0)
            });
            this.AddSpeedColumn(StringTable.Lookup(114311541), StringTable.Lookup(114311498));
            // Values pass through a TimeDistributionLabelConverter built with the current network;
            // null values show the same placeholder.
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTextColumn()
            {
                Header = (object)StringTable.Lookup(114311845),
                Binding = (BindingBase)new Binding(StringTable.Lookup(114311819))
                {
                    Converter = (IValueConverter)new TimeDistributionLabelConverter(this.network),
                    TargetNullValue = (object)StringTable.Lookup(114311449)
                },
                Width = new DataGridLength(210.0)
            });
        }
        /// <summary>
        /// Adds a text column whose header joins the given text, a separator and the speed unit
        /// label. Values are formatted for that unit and nulls show the placeholder. SortMemberPath
        /// is the raw path, so sorting compares the bound values.
        /// </summary>
        private void AddSpeedColumn(string header, string path)
        {
            int speedUnit = this.network?.SpeedUnit ?? 0;
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTextColumn()
            {
                Header = (object)(header + StringTable.Lookup(114311908) + UnitConverter.SpeedUnitLabel(speedUnit) + StringTable.Lookup(114314079)),
                Binding = (BindingBase)new Binding(path)
                {
                    Converter = (IValueConverter)new DecimalFormatConverter(speedUnit),
                    TargetNullValue = (object)StringTable.Lookup(114311449)
                },
                Width = new DataGridLength(160.0),
                SortMemberPath = path
            });
        }
        /// <summary>
        /// Shows the levels in behaviorGrid with their own column set, sorted by name.
        /// </summary>
        private void ShowLevels()
        {
            this.CreateLevelColumns();
            if (this.network == null)
            {
                this.behaviorGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                // OrderBy on Name uses the default string comparer, which depends on the current
                // culture.
                this.behaviorGrid.ItemsSource = (IEnumerable)this.network.Levels.Values.OrderBy<Level, string>(level => level.Name).ToList<Level>();
                int levelCount = this.network.Levels.Count;
                // The format receives the count and one of two looked-up words, chosen by whether
                // the count is exactly one.
                this.summaryText.Text = string.Format(StringTable.Lookup(114312184), (object)this.network.Levels.Count, levelCount == 1 ? (object)StringTable.Lookup(114312154) : (object)StringTable.Lookup(114312151));
            }
        }
        /// <summary>
        /// Vehicle types are ordered by ID and numbered by position from 1; each row is also given
        /// the network.
        /// </summary>
        private void ShowVehicleTypes()
        {
            this.CreateVehicleTypeColumns();
            if (this.network == null)
            {
                this.vehicleTypeRows = new List<VehicleTypeRow>();
                this.behaviorGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                this.vehicleTypeRows = this.network.VehicleTypes.OrderBy<VISSIMVehicleType, int>(vehicleType => vehicleType.ID).Select<VISSIMVehicleType, VehicleTypeRow>(this.CreateVehicleTypeRow).ToList<VehicleTypeRow>();
                this.behaviorGrid.ItemsSource = (IEnumerable)this.vehicleTypeRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114311982), (object)this.vehicleTypeRows.Count);
            }
        }
        /// <summary>
        /// Eight read-only text columns, the last with a looked-up string format. The column set is
        /// rebuilt each time because behaviorGrid is shared between states.
        /// </summary>
        private void CreateVehicleTypeColumns()
        {
            this.behaviorGrid.ItemsSource = null;
            this.behaviorGrid.Columns.Clear();
            this.AddTextColumn(StringTable.Lookup(114311939), StringTable.Lookup(114311939), 90.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114315417), StringTable.Lookup(114319286), 70.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 140.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114311958), StringTable.Lookup(114311958), 100.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114312039), StringTable.Lookup(114312050), 145.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114312022), StringTable.Lookup(114312356), 130.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114312380), StringTable.Lookup(114312331), 150.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114314480), StringTable.Lookup(114314480), 90.0, DataGridLengthUnitType.Pixel, StringTable.Lookup(114314433));
        }
        /// <summary>
        /// Vehicle classes use their own master grid and detail grid, both filled by the same
        /// sort-and-number pattern as the distributions.
        /// </summary>
        private void ShowVehicleClasses()
        {
            if (this.network == null)
            {
                this.vehicleClassRows = new List<VehicleClassRow>();
                this.vehicleClassGrid.ItemsSource = null;
                this.vehicleClassDetailGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                this.vehicleClassRows = this.network.VehicleClasses.OrderBy<KeyValuePair<int, VehicleClass2>, int>(pair => pair.Key).Select<KeyValuePair<int, VehicleClass2>, VehicleClassRow>(this.CreateVehicleClassRow).ToList<VehicleClassRow>();
                this.vehicleClassGrid.ItemsSource = (IEnumerable)this.vehicleClassRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114312431), (object)this.vehicleClassRows.Count);
                if (this.vehicleClassRows.Count > 0)
                {
                    this.vehicleClassGrid.SelectedIndex = 0;
                    // The detail grid lists the vehicle type IDs of the first class.
                    this.vehicleClassDetailGrid.ItemsSource = (IEnumerable)this.vehicleClassRows[0].VehicleTypeIds;
                }
                else
                    this.vehicleClassDetailGrid.ItemsSource = null;
            }
        }
        /// <summary>
        /// Keeps the detail grid on the selected class's VehicleTypeIds, clearing it when no
        /// VehicleClassRow is selected.
        /// </summary>
        private void OnVehicleClassSelectionChanged(object sender, SelectedCellsChangedEventArgs e) => this.vehicleClassDetailGrid.ItemsSource = (this.vehicleClassGrid.SelectedItem is VehicleClassRow classRow ? classRow.VehicleTypeIds : null);
        /// <summary>
        /// Link behavior types follow the same master-detail pattern, with the connections of the
        /// selected row in the detail grid.
        /// </summary>
        private void ShowLinkBehaviorTypes()
        {
            if (this.network == null)
            {
                this.linkBehaviorRows = new List<LinkExport>();
                this.linkBehaviorGrid.ItemsSource = null;
                this.linkBehaviorDetailGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                this.linkBehaviorRows = this.network.LinkBehaviorTypes.OrderBy<KeyValuePair<int, LinkBehaviorType>, int>(pair => pair.Key).Select<KeyValuePair<int, LinkBehaviorType>, LinkExport>(this.CreateLinkBehaviorRow).ToList<LinkExport>();
                this.linkBehaviorGrid.ItemsSource = (IEnumerable)this.linkBehaviorRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114312386), (object)this.linkBehaviorRows.Count);
                if (this.linkBehaviorRows.Count > 0)
                {
                    this.linkBehaviorGrid.SelectedIndex = 0;
                    // The detail grid is filled from GetConnections of the first row.
                    this.linkBehaviorDetailGrid.ItemsSource = (IEnumerable)this.linkBehaviorRows[0].GetConnections();
                }
                else
                    this.linkBehaviorDetailGrid.ItemsSource = null;
            }
        }
        /// <summary>
        /// Keeps the link detail grid in step with the selection, clearing it when no LinkExport is
        /// selected.
        /// </summary>
        private void OnLinkBehaviorSelectionChanged(object sender, SelectedCellsChangedEventArgs e) => this.linkBehaviorDetailGrid.ItemsSource = (this.linkBehaviorGrid.SelectedItem is LinkExport linkRow ? linkRow.GetConnections() : null);
        /// <summary>
        /// Column set for display types: text columns, two color columns that pair a swatch with
        /// text, a read-only checkbox column and a star-width swatch column that fills the
        /// remaining width.
        /// </summary>
        private void CreateDisplayTypeColumns()
        {
            this.behaviorGrid.ItemsSource = null;
            this.behaviorGrid.Columns.Clear();
            this.AddTextColumn(StringTable.Lookup(114311939), StringTable.Lookup(114311939), 90.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114315417), StringTable.Lookup(114319286), 70.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 150.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114312198), StringTable.Lookup(114312198), 85.0, DataGridLengthUnitType.Pixel);
            this.AddColorColumn(StringTable.Lookup(114312214), StringTable.Lookup(114312294), StringTable.Lookup(114312305), 165.0);
            this.AddTextColumn(StringTable.Lookup(114312269), StringTable.Lookup(114312269), 120.0, DataGridLengthUnitType.Pixel);
            this.AddColorColumn(StringTable.Lookup(114312615), StringTable.Lookup(114312629), StringTable.Lookup(114312590), 165.0);
            this.AddCheckBoxColumn(StringTable.Lookup(114312600), StringTable.Lookup(114312600), 75.0);
            this.AddSwatchColumn(StringTable.Lookup(114312680), 1.0, DataGridLengthUnitType.Star);
        }
        /// <summary>
        /// Level columns: ID, name, an editable visibility checkbox and one more text column.
        /// </summary>
        private void CreateLevelColumns()
        {
            this.behaviorGrid.ItemsSource = null;
            this.behaviorGrid.Columns.Clear();
            this.AddTextColumn(StringTable.Lookup(114315417), StringTable.Lookup(114319286), 70.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 180.0, DataGridLengthUnitType.Pixel);
            this.AddVisibleCheckBoxColumn();
            this.AddTextColumn(StringTable.Lookup(114312642), StringTable.Lookup(114312642), 90.0, DataGridLengthUnitType.Pixel);
        }
        /// <summary>
        /// Adds a one-way text column, so edits in the grid never write back to the row. The format
        /// is applied only when it is non-empty, and unitType allows pixel or star widths.
        /// </summary>
        private void AddTextColumn(string header, string path, double width, DataGridLengthUnitType unitType, string format = null)
        {
            Binding binding = new Binding(path)
            {
                Mode = BindingMode.OneWay
            };
            if (!string.IsNullOrEmpty(format))
                binding.StringFormat = format;
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTextColumn()
            {
                Header = (object)header,
                Binding = (BindingBase)binding,
                Width = new DataGridLength(width, unitType)
            });
        }
        /// <summary>
        /// Read-only checkbox column. The one-way binding shows the value, but toggling a cell does
        /// not change the source.
        /// </summary>
        private void AddCheckBoxColumn(string header, string path, double width) => this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridCheckBoxColumn()
        {
            Header = (object)header,
            Binding = (BindingBase)new Binding(path)
            {
                Mode = BindingMode.OneWay
            },
            Width = new DataGridLength(width)
        });
        /// <summary>
        /// Editable checkbox column. The two-way binding with PropertyChanged writes the value back
        /// as soon as the box is toggled, and each click also raises ToggleClicked. The header,
        /// sort path and binding path are the same looked-up string.
        /// </summary>
        private void AddVisibleCheckBoxColumn()
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(CheckBox));
            factory.SetValue(HorizontalAlignmentProperty, (object)HorizontalAlignment.Center);
            factory.SetValue(VerticalAlignmentProperty, (object)VerticalAlignment.Center);
            factory.SetBinding(ToggleButton.IsCheckedProperty, (BindingBase)new Binding(StringTable.Lookup(114312661))
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            factory.AddHandler(ButtonBase.ClickEvent, (Delegate)new RoutedEventHandler(this.OnToggleCheckBoxClick));
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTemplateColumn()
            {
                Header = (object)StringTable.Lookup(114312661),
                SortMemberPath = StringTable.Lookup(114312661),
                CellTemplate = new DataTemplate() { VisualTree = factory },
                Width = new DataGridLength(75.0)
            });
        }
        private void OnToggleCheckBoxClick(object sender, RoutedEventArgs e) => this.ToggleClicked?.Invoke(this, e);
        /// <summary>
        /// Template column that shows an 18-pixel bordered swatch, bound to colorPath, next to text
        /// bound to textPath. Sorting uses the text.
        /// </summary>
        private void AddColorColumn(string header, string colorPath, string textPath, double width)
        {
            FrameworkElementFactory panelFactory = new FrameworkElementFactory(typeof(StackPanel));
            panelFactory.SetValue(StackPanel.OrientationProperty, (object)Orientation.Horizontal);
            FrameworkElementFactory swatchFactory = new FrameworkElementFactory(typeof(Border));
            swatchFactory.SetValue(WidthProperty, (object)18.0);
            swatchFactory.SetValue(HeightProperty, (object)18.0);
            swatchFactory.SetValue(MarginProperty, (object)new Thickness(0.0, 0.0, 7.0, 0.0));
            swatchFactory.SetValue(Border.BorderBrushProperty, (object)Brushes.Gray);
            swatchFactory.SetValue(Border.BorderThicknessProperty, (object)new Thickness(1.0));
            swatchFactory.SetBinding(Border.BackgroundProperty, (BindingBase)new Binding(colorPath));
            panelFactory.AppendChild(swatchFactory);
            FrameworkElementFactory textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetValue(VerticalAlignmentProperty, (object)VerticalAlignment.Center);
            textFactory.SetBinding(TextBlock.TextProperty, (BindingBase)new Binding(textPath));
            panelFactory.AppendChild(textFactory);
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTemplateColumn()
            {
                Header = (object)header,
                SortMemberPath = textPath,
                CellTemplate = new DataTemplate() { VisualTree = panelFactory },
                Width = new DataGridLength(width)
            });
        }
        /// <summary>
        /// Works like AddColorColumn but with fixed looked-up paths. The swatch's Visibility is
        /// also bound, so a row can hide its swatch and keep its text.
        /// </summary>
        private void AddSwatchColumn(string header, double width, DataGridLengthUnitType unitType)
        {
            FrameworkElementFactory panelFactory = new FrameworkElementFactory(typeof(StackPanel));
            panelFactory.SetValue(StackPanel.OrientationProperty, (object)Orientation.Horizontal);
            FrameworkElementFactory swatchFactory = new FrameworkElementFactory(typeof(Border));
            swatchFactory.SetValue(WidthProperty, (object)18.0);
            swatchFactory.SetValue(HeightProperty, (object)18.0);
            swatchFactory.SetValue(MarginProperty, (object)new Thickness(0.0, 0.0, 7.0, 0.0));
            swatchFactory.SetValue(Border.BorderBrushProperty, (object)Brushes.Gray);
            swatchFactory.SetValue(Border.BorderThicknessProperty, (object)new Thickness(1.0));
            swatchFactory.SetBinding(VisibilityProperty, (BindingBase)new Binding(StringTable.Lookup(114312487)));
            swatchFactory.SetBinding(Border.BackgroundProperty, (BindingBase)new Binding(StringTable.Lookup(114312505)));
            panelFactory.AppendChild(swatchFactory);
            FrameworkElementFactory textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetValue(VerticalAlignmentProperty, (object)VerticalAlignment.Center);
            textFactory.SetBinding(TextBlock.TextProperty, (BindingBase)new Binding(StringTable.Lookup(114312680)));
            panelFactory.AppendChild(textFactory);
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTemplateColumn()
            {
                Header = (object)header,
                SortMemberPath = StringTable.Lookup(114312680),
                CellTemplate = new DataTemplate() { VisualTree = panelFactory },
                Width = new DataGridLength(width, unitType)
            });
        }
        /// <summary>
        /// Template column that draws each value as a Views.RangeSlider. Every slider property
        /// binds to the column path plus a looked-up suffix, so row objects must expose those
        /// companion properties. showRange adds the range bounds, and two specific paths also bind
        /// RangeMinExclusive.
        /// </summary>
        private void AddParameterColumn(string header, string path, bool showRange)
        {
            FrameworkElementFactory cellFactory = new FrameworkElementFactory(typeof(Views.RangeSlider));
            cellFactory.SetValue(Control.ForegroundProperty, (object)Brushes.Black);
            cellFactory.SetValue(WidthProperty, (object)140.0);
            cellFactory.SetValue(HeightProperty, (object)40.0);
            cellFactory.SetBinding(Views.RangeSlider.MinProperty, (BindingBase)new Binding(path + StringTable.Lookup(114312470)));
            if (showRange)
            {
                if (path == StringTable.Lookup(114314460) || path == StringTable.Lookup(114314559))
                {
                    cellFactory.SetBinding(Views.RangeSlider.RangeMinExclusiveProperty,
                        (BindingBase)new Binding(path + StringTable.Lookup(114312475)));
                }

                cellFactory.SetBinding(Views.RangeSlider.RangeMinProperty,
                    (BindingBase)new Binding(path + StringTable.Lookup(114312562)));
                cellFactory.SetBinding(Views.RangeSlider.RangeMaxProperty,
                    (BindingBase)new Binding(path + StringTable.Lookup(114312514)));
            }

            cellFactory.SetBinding(Views.RangeSlider.MaxProperty,
                (BindingBase)new Binding(path + StringTable.Lookup(114312530)));
            cellFactory.SetBinding(Views.RangeSlider.DefaultValueProperty,
                (BindingBase)new Binding(path + StringTable.Lookup(114312871)));
            // The tooltip uses the same suffix as the AddValueColumn tooltip, so both column kinds
            // read the same companion text.
            cellFactory.SetBinding(ToolTipProperty, (BindingBase)new Binding(path + StringTable.Lookup(114312872)));
            cellFactory.SetBinding(Views.RangeSlider.ValueProperty, (BindingBase)new Binding(path));
            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
            // Top padding pushes the 140 by 40 slider down inside the 150-pixel-wide cell.
            borderFactory.SetValue(Border.PaddingProperty, (object)new Thickness(0.0, 12.0, 0.0, 0.0));
            borderFactory.SetValue(VerticalAlignmentProperty, (object)VerticalAlignment.Center);
            borderFactory.AppendChild(cellFactory);
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTemplateColumn()
            {
                Header = (object)header,
                SortMemberPath = path,
                CellTemplate = new DataTemplate() { VisualTree = borderFactory },
                Width = new DataGridLength(150.0)
            });
        }
        /// <summary>
        /// Template column of centered text on a background computed by HighlightChangeConverter.
        /// The converter receives the value and its companion at the suffix that AddParameterColumn
        /// binds as the slider's default value. The optional converter formats only the text, not
        /// the values passed to the background converter.
        /// </summary>
        private void AddValueColumn(string header, string path, double width, bool showToolTip = false, IValueConverter converter = null)
        {
            MultiBinding multiBinding = new MultiBinding()
            {
                Converter = (IMultiValueConverter)new HighlightChangeConverter()
            };
            multiBinding.Bindings.Add((BindingBase)new Binding(path));
            multiBinding.Bindings.Add((BindingBase)new Binding(path + StringTable.Lookup(114312871)));
            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(Border.PaddingProperty, (object)new Thickness(4.0, 2.0, 4.0, 2.0));
            borderFactory.SetBinding(Border.BackgroundProperty, (BindingBase)multiBinding);
            // The tooltip reads the same companion suffix as the slider tooltip.
            if (showToolTip)
                borderFactory.SetBinding(ToolTipProperty, (BindingBase)new Binding(path + StringTable.Lookup(114312872)));
            FrameworkElementFactory textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetValue(HorizontalAlignmentProperty, (object)HorizontalAlignment.Center);
            textFactory.SetValue(VerticalAlignmentProperty, (object)VerticalAlignment.Center);
            textFactory.SetValue(TextBlock.TextAlignmentProperty, (object)TextAlignment.Center);
            textFactory.SetBinding(TextBlock.TextProperty, (BindingBase)new Binding(path)
            {
                Converter = converter
            });
            borderFactory.AppendChild(textFactory);
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTemplateColumn()
            {
                Header = (object)header,
                SortMemberPath = path,
                CellTemplate = new DataTemplate() { VisualTree = borderFactory },
                Width = new DataGridLength(width)
            });
        }
        /// <summary>
        /// Derives the visibility of every panel from currentState, the started flag and the view
        /// mode. While started is set, all data panels collapse, but the routing and view-mode
        /// combos depend only on the state.
        /// </summary>
        private void UpdateVisibility()
        {
            bool notStarted = !this.IsStarted();
            bool showDistributions = notStarted && (this.currentState == ViewState.SpeedDistributions || this.currentState == ViewState.TimeDistributions || this.currentState == ViewState.DistanceDistributions);
            bool showRoutingStarts = notStarted && this.currentState == ViewState.RoutingStartTimes;
            bool showModelDistributions = notStarted && this.currentState == ViewState.Model2D3DDistributions;
            bool showColors = notStarted && this.currentState == ViewState.ColorDistributions;
            bool showVehicleClasses = notStarted && this.currentState == ViewState.VehicleClasses;
            bool showLinkBehaviors = notStarted && this.currentState == ViewState.LinkBehaviorTypes;
            bool showModels = notStarted && this.currentState == ViewState.Models2D3D;
            bool showBehaviorDetails = notStarted && this.currentState == ViewState.DrivingBehaviors && this.IsDetailView();
            // behaviorGrid is the fallback for states without a panel of their own, such as
            // vehicle types, levels and the two overview layouts of driving behaviors. For
            // example, DrivingBehaviors at index 2 shows the detail panel and hides this grid.
            bool showBehaviorGrid = notStarted && !showBehaviorDetails && this.currentState != ViewState.SpeedDistributions &&
                this.currentState != ViewState.TimeDistributions && this.currentState != ViewState.DistanceDistributions &&
                this.currentState != ViewState.ColorDistributions && this.currentState != ViewState.VehicleClasses &&
                this.currentState != ViewState.LinkBehaviorTypes && this.currentState != ViewState.RoutingStartTimes &&
                this.currentState != ViewState.Model2D3DDistributions && this.currentState != ViewState.Models2D3D;
            this.routingTypeCombo.Visibility = this.currentState == ViewState.RoutingStartTimes ? Visibility.Visible : Visibility.Collapsed;
            this.viewModeCombo.Visibility = this.currentState == ViewState.DrivingBehaviors ? Visibility.Visible : Visibility.Collapsed;
            // behaviorPanel follows viewModeCombo's visibility and is enabled only when the
            // network has at least one driving behavior.
            this.behaviorPanel.Visibility = this.viewModeCombo.Visibility;
            this.behaviorPanel.IsEnabled = this.network != null && this.network.DrivingBehaviorTypes.Count > 0;
            this.distributionPanel.Visibility = showDistributions ? Visibility.Visible : Visibility.Collapsed;
            this.routingStartGrid.Visibility = showRoutingStarts ? Visibility.Visible : Visibility.Collapsed;
            this.modelDistributionPanel.Visibility = showModelDistributions ? Visibility.Visible : Visibility.Collapsed;
            this.colorPanel.Visibility = showColors ? Visibility.Visible : Visibility.Collapsed;
            this.vehicleClassPanel.Visibility = showVehicleClasses ? Visibility.Visible : Visibility.Collapsed;
            this.linkPanel.Visibility = showLinkBehaviors ? Visibility.Visible : Visibility.Collapsed;
            this.modelPanel.Visibility = showModels ? Visibility.Visible : Visibility.Collapsed;
            this.behaviorGrid.Visibility = showBehaviorGrid ? Visibility.Visible : Visibility.Collapsed;
            this.behaviorDetailPanel.Visibility = showBehaviorDetails ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Flips started; SetStarted then updates the button and raises ModeChanged.
        /// </summary>
        private void OnToggleButtonClick(object sender, RoutedEventArgs e) => this.SetStarted(!this.IsStarted());
        /// <summary>
        /// These row factories match the indexed Select overload and add one to give 1-based row
        /// numbers. They read units or lookups from the network, so they are called only when the
        /// network is non-null.
        /// </summary>
        private DistanceDistributionRow CreateDistanceRow(KeyValuePair<int, TimingProfile> pair, int index) => DistanceDistributionRow.FromDistribution(index + 1, pair.Value, this.network.ShortDistanceUnit);
        private SpeedDistributionRow CreateSpeedRow(KeyValuePair<int, SpeedProfile> pair, int index) => SpeedDistributionRow.FromDistribution(index + 1, pair.Value, this.network.SpeedUnit);
        private DataUsageRecord CreateModelDistributionRow(KeyValuePair<int, Model2D3DDistribution> pair, int index) => DataUsageRecord.Build(index + 1, pair.Value, this.network.Models2D3D);
        private VehicleTypeRow CreateVehicleTypeRow(VISSIMVehicleType vehicleType, int index) => VehicleTypeRow.FromVehicleType(index + 1, vehicleType, this.network);
        private VehicleClassRow CreateVehicleClassRow(KeyValuePair<int, VehicleClass2> pair, int index) => VehicleClassRow.CreateFromComposition(index + 1, pair.Value, this.network);
        private LinkExport CreateLinkBehaviorRow(KeyValuePair<int, LinkBehaviorType> pair, int index) => LinkExport.CreateFromDefinition(index + 1, pair.Value, this.network);
    }
}
