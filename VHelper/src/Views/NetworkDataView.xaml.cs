/*
 * Shows one of fourteen views of a loaded network, picked from a popup list built from the static
 * Definitions table. Each ViewDefinition gives an Activate callback that fills grids and the
 * status line, plus a GetElement callback naming the one panel to show. RefreshView runs the
 * current entry's Activate and then UpdateVisibility, which collapses every other panel and shows
 * only the toolbar controls that entry asks for. Master grids drive their detail grids through
 * selection handlers wired once in the constructor, and usage badges come from ReferenceTally
 * counts. Refreshes requested from outside wait until the control is visible and the dispatcher is
 * idle. The driving-behaviour view switches between a column-rich main grid and a compare panel,
 * following the mode combo.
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

namespace Views;

public sealed partial class NetworkDataView : UserControl
{
    /// <summary>
    /// Null until SetNetwork supplies a network; every Show method checks it and falls back to an
    /// empty grid with the shared no-network status text.
    /// </summary>
    private VISSIMNetwork? network;
    /// <summary>
    /// Set true only at the end of the constructor. Combo SelectionChanged events fire during
    /// InitializeComponent and when the constructor sets SelectedIndex, and the handlers check this
    /// flag so those early events neither refresh nor write settings.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// True while data has changed and a refresh is still owed; cleared by SetNetwork and by
    /// RunScheduledRefresh once the refresh actually runs.
    /// </summary>
    private bool refreshPending;
    /// <summary>
    /// True while a RunScheduledRefresh callback is queued on the dispatcher, so that many
    /// RequestRefresh calls produce at most one queued callback.
    /// </summary>
    private bool refreshScheduled;
    /// <summary>
    /// Raised by SetExpanded only when the state really flips and the control is initialized.
    /// </summary>
    public event EventHandler? ExpandedChanged;
    /// <summary>
    /// Forwarded from the display check boxes that AddDisplayCheckBoxColumn puts in the level grid.
    /// </summary>
    public event RoutedEventHandler? CheckBoxClicked;
    public event RoutedEventHandler? ApplyRequested;
    public event RoutedEventHandler? ResetRequested;
    public event RoutedEventHandler? CloseRequested;
    /// <summary>
    /// When true, UpdateVisibility collapses every content panel and grid, leaving only the
    /// toolbars.
    /// </summary>
    private bool expanded;
    private ViewKind currentView = ViewKind.DistanceDistribution;
    /// <summary>
    /// Holds the Tag of the selected start-time combo item. GetStartTimes compares it against three
    /// localized strings and falls back to vehicle input intervals for anything else.
    /// </summary>
    private string? startTimeSource = LocalizedStrings.GetString(1924560513);

    public NetworkDataView()
    {
        InitializeComponent();
        BuildViewList();
        LinkDetailGrids();
        // Maps the two saved flags to a mode index. The detail flag wins and gives 2 (Compare),
        // then the lane-change flag gives 1 (Details), otherwise 0. Setting the index raises
        // OnBehaviorModeChanged, which returns at once because isInitialized is still false, so
        // the saved settings are not overwritten here.
        behaviorModeCombo.SelectedIndex = VHelper.Properties.Settings.Default.DrivingBehaviorDetailView ? 2 : (VHelper.Properties.Settings.Default.DrivingBehaviorLaneChangeView ? 1 : 0);
        // Every guarded method becomes active from this point on. The view list and detail links
        // are already in place, but no view has been drawn yet.
        isInitialized = true;
        // Lets a refresh that was requested while hidden run once the control becomes visible; see
        // ScheduleRefresh.
        IsVisibleChanged += OnIsVisibleChanged;
    }

    /// <summary>
    /// The order of entries is the order of the popup list. Entries without GetElement fall back to
    /// mainGrid through the field initializer in ViewDefinition, and entries without
    /// GetToolbarElements show none of the optional toolbar controls.
    /// </summary>
    internal static readonly IReadOnlyList<ViewDefinition> Definitions = new ViewDefinition[14]
    {
        new ViewDefinition
        {
            // This kind fills modelsGrid inside displayPanel, while the Model2D3DDistribution
            // entry below uses modelPanel. The panel names do not follow the kinds, so the
            // GetElement lambda is what decides which panel appears.
            Kind = ViewKind.Model2D3D,
            Title = LocalizedStrings.GetString(1924560626),
            IconKey = LocalizedStrings.GetString(1924560623),
            Activate = (NetworkDataView a) => a.ShowModels(),
            GetElement = (NetworkDataView a) => a.displayPanel
        },
        new ViewDefinition
        {
            Kind = ViewKind.DistanceDistribution,
            Title = LocalizedStrings.GetString(1924560589),
            IconKey = LocalizedStrings.GetString(1924560417),
            Activate = (NetworkDataView a) => a.ShowDistanceDistributions(),
            GetElement = (NetworkDataView a) => a.distributionPanel
        },
        new ViewDefinition
        {
            Kind = ViewKind.SpeedDistribution,
            Title = LocalizedStrings.GetString(1924560386),
            IconKey = LocalizedStrings.GetString(1924560487),
            Activate = (NetworkDataView a) => a.ShowSpeedDistributions(),
            GetElement = (NetworkDataView a) => a.distributionPanel
        },
        new ViewDefinition
        {
            Kind = ViewKind.TimeDistribution,
            Title = LocalizedStrings.GetString(1924560449),
            IconKey = LocalizedStrings.GetString(1924560806),
            Activate = (NetworkDataView a) => a.ShowTimeDistributions(),
            GetElement = (NetworkDataView a) => a.distributionPanel
        },
        new ViewDefinition
        {
            Kind = ViewKind.Model2D3DDistribution,
            Title = LocalizedStrings.GetString(1924560780),
            IconKey = LocalizedStrings.GetString(1924560878),
            Activate = (NetworkDataView a) => a.ShowModelDistributions(),
            GetElement = (NetworkDataView a) => a.modelPanel
        },
        new ViewDefinition
        {
            Kind = ViewKind.ColorDistribution,
            Title = LocalizedStrings.GetString(1924560843),
            IconKey = LocalizedStrings.GetString(1924560687),
            Activate = (NetworkDataView a) => a.ShowColorDistributions(),
            GetElement = (NetworkDataView a) => a.colorDistributionPanel
        },
        new ViewDefinition
        {
            Kind = ViewKind.VehicleType,
            Title = LocalizedStrings.GetString(1924560648),
            IconKey = LocalizedStrings.GetString(1924560740),
            Activate = (NetworkDataView a) => a.ShowVehicleTypes()
        },
        new ViewDefinition
        {
            Kind = ViewKind.VehicleClass,
            Title = LocalizedStrings.GetString(1924560731),
            IconKey = LocalizedStrings.GetString(1924561073),
            Activate = (NetworkDataView a) => a.ShowVehicleClasses(),
            GetElement = (NetworkDataView a) => a.vehicleClassPanel
        },
        new ViewDefinition
        {
            Kind = ViewKind.DrivingBehavior,
            Title = LocalizedStrings.GetString(1924561047),
            IconKey = LocalizedStrings.GetString(1924561039),
            Activate = delegate (NetworkDataView a)
            {
                // The mode is checked again on every activation, so after a mode change the same
                // entry fills either the compare panel or the main grid. GetElement checks the
                // same condition, so the visible element always matches the one that was filled.
                if (a.IsCompareMode())
                {
                    a.ShowBehaviorComparison();
                }
                else
                {
                    a.ShowDrivingBehaviors();
                }
            },
            GetElement = (NetworkDataView a) => a.IsCompareMode() ? a.comparePanel : a.mainGrid,
            GetToolbarElements = (NetworkDataView a) => new FrameworkElement[2] { a.behaviorModeCombo, a.behaviorOptionsPanel }
        },
        new ViewDefinition
        {
            Kind = ViewKind.LinkBehaviorType,
            Title = LocalizedStrings.GetString(1924561134),
            IconKey = LocalizedStrings.GetString(1924561088),
            Activate = (NetworkDataView a) => a.ShowLinkBehaviorTypes(),
            GetElement = (NetworkDataView a) => a.colorPanel
        },
        new ViewDefinition
        {
            Kind = ViewKind.DisplayType,
            Title = LocalizedStrings.GetString(1924560930),
            IconKey = LocalizedStrings.GetString(1924560926),
            Activate = (NetworkDataView a) => a.ShowDisplayTypes()
        },
        new ViewDefinition
        {
            Kind = ViewKind.Level,
            Title = LocalizedStrings.GetString(1924560910),
            IconKey = LocalizedStrings.GetString(1924561021),
            Activate = (NetworkDataView a) => a.ShowLevels()
        },
        new ViewDefinition
        {
            Kind = ViewKind.RoutingStart,
            Title = LocalizedStrings.GetString(1924561004),
            IconKey = LocalizedStrings.GetString(1924560987),
            Activate = (NetworkDataView a) => a.ShowRoutingStarts(),
            GetElement = (NetworkDataView a) => a.routingGrid,
            GetToolbarElements = (NetworkDataView a) => new FrameworkElement[1] { a.startTimeSourceCombo }
        },
        new ViewDefinition
        {
            Kind = ViewKind.UserDefinedAttribute,
            Title = LocalizedStrings.GetString(1924561336),
            IconKey = LocalizedStrings.GetString(1924561310),
            ToolTip = LocalizedStrings.GetString(1924561380),
            Activate = (NetworkDataView a) => a.ShowUserDefinedAttributes()
        }
    };
    /// <summary>
    /// ToDictionary throws while the type is initialized if two entries share a Kind, so each
    /// ViewKind may appear only once. GetDefinition throws KeyNotFoundException for a kind that has
    /// no entry.
    /// </summary>
    private static readonly Dictionary<ViewKind, ViewDefinition> DefinitionsByKind = Definitions.ToDictionary((ViewDefinition a) => a.Kind);
    internal static ViewDefinition GetDefinition(ViewKind a) => DefinitionsByKind[a];
    /// <summary>
    /// Builds one ListBoxItem per definition, with an icon and a title. Both Selected and a
    /// mouse-up on an item route to SelectView with that item's kind.
    /// </summary>
    private void BuildViewList()
    {
        foreach (ViewDefinition panelDescriptor in Definitions)
        {
            ListBoxItem listBoxItem = new ListBoxItem
            {
                Padding = new Thickness(4.0, 3.0, 4.0, 3.0)
            };
            if (panelDescriptor.ToolTip != null)
            {
                listBoxItem.ToolTip = panelDescriptor.ToolTip;
            }
            StackPanel stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            // FindResource throws when a key cannot be resolved, so the image style and every
            // IconKey must be available as resources when the constructor runs.
            stackPanel.Children.Add(new Image
            {
                Style = (Style)FindResource(LocalizedStrings.GetString(1924561175)),
                Margin = new Thickness(0.0, 0.0, 7.0, 0.0),
                Source = (ImageSource)FindResource(panelDescriptor.IconKey)
            });
            stackPanel.Children.Add(new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Text = panelDescriptor.Title
            });
            listBoxItem.Content = stackPanel;
            // Copied into a loop-local variable so that each pair of handlers captures the kind of
            // its own item.
            ViewKind a = panelDescriptor.Kind;
            // Selected fires only when the selection changes. A click on the item that is already
            // selected raises no Selected event.
            listBoxItem.Selected += delegate
            {
                SelectView(a);
            };
            // Mouse-up also covers re-clicking the current item, so the popup still closes and the
            // view refreshes. A click on a new item can raise both events and so run two
            // refreshes.
            listBoxItem.PreviewMouseLeftButtonUp += delegate
            {
                SelectView(a);
            };
            viewList.Items.Add(listBoxItem);
        }
    }

    /// <summary>
    /// Stores the kind even before initialization; the title, icon, popup and refresh updates run
    /// only afterwards.
    /// </summary>
    internal void SelectView(ViewKind activePanel)
    {
        currentView = activePanel;
        if (isInitialized)
        {
            ViewDefinition obj = GetDefinition(activePanel);
            viewTitle.Text = obj.Title;
            // A resource reference rather than a one-time lookup, so the icon follows later
            // changes to the resource.
            viewIcon.SetResourceReference(Image.SourceProperty, obj.IconKey);
            viewPopupButton.IsPopupOpen = false;
            RefreshView();
        }
    }

    /// <summary>
    /// Shared by every master/detail view. A null list means no network: both grids are cleared and
    /// the shared no-network text is shown. Otherwise the count fills the {0} slot of statusFormat,
    /// and the first row is selected with its details displayed.
    /// </summary>
    private void ShowRows<TRow>(DataGrid contentGrid, DataGrid elementGrid, List<TRow>? rows, string statusFormat, Func<TRow, IEnumerable?> detailSelector)
    {
        if (rows == null)
        {
            contentGrid.ItemsSource = null;
            elementGrid.ItemsSource = null;
            statusText.Text = LocalizedStrings.GetString(1924541662);
            return;
        }
        contentGrid.ItemsSource = rows;
        statusText.Text = string.Format(statusFormat, rows.Count);
        if (rows.Count > 0)
        {
            // The detail grid is assigned directly below rather than left to the
            // SelectedCellsChanged handler, so it is filled at once even if that handler does not
            // fire for this selection.
            contentGrid.SelectedIndex = 0;
            elementGrid.ItemsSource = detailSelector(rows[0]);
        }
        else
        {
            // An empty list gives an empty master grid with a cleared detail grid and a zero count
            // in the status.
            elementGrid.ItemsSource = null;
        }
    }

    /// <summary>
    /// Keeps the detail grid in step with the master selection, and clears it when nothing is
    /// selected. The selector casts to a concrete row type, so the master grid must only ever hold
    /// rows of that type or the cast throws.
    /// </summary>
    private static void LinkDetailGrid(DataGrid contentGrid, DataGrid elementGrid, Func<object, IEnumerable?> detailSelector)
    {
        contentGrid.SelectedCellsChanged += delegate
        {
            object? selectedItem = contentGrid.SelectedItem;
            elementGrid.ItemsSource = ((selectedItem != null) ? detailSelector(selectedItem) : null);
        };
    }

    /// <summary>
    /// Each pair must match the row type its Show method binds. distributionGrid holds distance,
    /// speed and time rows, each read here by its own type, so that grid must hold only those three
    /// row types.
    /// </summary>
    private void LinkDetailGrids()
    {
        LinkDetailGrid(distributionGrid, distributionDetailGrid, (object e) => e switch { DistanceDistributionRow d => d.DataPoints, SpeedDistributionRow s => s.DataPoints, _ => ((TimeDistributionRow)e).DataPoints });
        LinkDetailGrid(colorDistributionGrid, colorDistributionDetailGrid, (object e) => ((Item)e).Distrib);
        LinkDetailGrid(model2D3DGrid, model2D3DDetailGrid, (object e) => ((DataUsageRecord)e).GetItems());
        LinkDetailGrid(modelsGrid, modelsDetailGrid, (object e) => ((NetworkLink)e).Distrib);
        LinkDetailGrid(vehicleClassGrid, vehicleClassDetailGrid, (object e) => ((VehicleTypeItem)e).VehicleTypeIds);
        LinkDetailGrid(linkBehaviorGrid, linkBehaviorDetailGrid, (object e) => ((SegmentGroup)e).GetRouteLinks());
    }

    /// <summary>
    /// Shows only the toolbar controls and the single content element that the current definition
    /// names. Everything in the two fixed lists that is not named is collapsed.
    /// </summary>
    private void UpdateVisibility()
    {
        ViewDefinition obj = GetDefinition(currentView);
        FrameworkElement[] array = obj.GetToolbarElements?.Invoke(this) ?? Array.Empty<FrameworkElement>();
        // Only these three controls are toggled; Close, the view popup and the status bar stay
        // visible in every view.
        FrameworkElement[] array2 = new FrameworkElement[3] { startTimeSourceCombo, behaviorModeCombo, behaviorOptionsPanel };
        foreach (FrameworkElement frameworkElement in array2)
        {
            frameworkElement.Visibility = (array.Contains(frameworkElement) ? Visibility.Visible : Visibility.Collapsed);
        }
        // Apply and Reset stay disabled without a network or when it has no driving behaviours.
        behaviorOptionsPanel.IsEnabled = network != null && network.DrivingBehaviorTypes.Count > 0;
        // When expanded, the target is null and the loop below collapses every element.
        FrameworkElement? frameworkElement2 = (IsExpanded() ? null : obj.GetElement(this));
        // This list must contain every element any GetElement can return. An element missing from
        // it would never be hidden when the view changes.
        FrameworkElement[] array3 = new FrameworkElement[9] { distributionPanel, routingGrid, modelPanel, colorDistributionPanel, vehicleClassPanel, colorPanel, displayPanel, mainGrid, comparePanel };
        foreach (FrameworkElement frameworkElement3 in array3)
        {
            frameworkElement3.Visibility = ((frameworkElement3 == frameworkElement2) ? Visibility.Visible : Visibility.Collapsed);
        }
    }

    private bool IsCompareMode()
    {
        // Index 2 is the third combo item declared in the XAML, the Compare mode.
        return behaviorModeCombo.SelectedIndex == 2;
    }

    /// <summary>
    /// Refreshes at once, whether or not the control is visible, and drops any pending request
    /// because this refresh already covers it. A callback that is already queued then finds
    /// refreshPending false and does nothing.
    /// </summary>
    public void SetNetwork(VISSIMNetwork? network)
    {
        this.network = network;
        refreshPending = false;
        RefreshView();
    }

    /// <summary>
    /// Deferred counterpart of SetNetwork, for changes inside the current network. The refresh runs
    /// later on the dispatcher, and only while the control is visible.
    /// </summary>
    internal void RequestRefresh()
    {
        refreshPending = true;
        ScheduleRefresh();
    }

    private void ScheduleRefresh()
    {
        // Nothing is queued while the control is hidden or a callback is already waiting. The
        // pending flag survives and OnIsVisibleChanged retries. ContextIdle makes the refresh wait
        // until higher-priority dispatcher work has run.
        if (refreshPending && IsVisible && !refreshScheduled)
        {
            refreshScheduled = true;
            Dispatcher.BeginInvoke(new Action(RunScheduledRefresh), DispatcherPriority.ContextIdle);
        }
    }

    /// <summary>
    /// The three button handlers only forward the click with its original arguments; the view
    /// itself changes no data here.
    /// </summary>
    private void OnApplyClick(object sender, RoutedEventArgs e)
    {
        ApplyRequested?.Invoke(this, e);
    }

    private void OnResetClick(object sender, RoutedEventArgs e)
    {
        ResetRequested?.Invoke(this, e);
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        CloseRequested?.Invoke(this, e);
    }

    public bool IsExpanded()
    {
        return expanded;
    }

    private void SetExpandedState(bool value)
    {
        expanded = value;
    }

    /// <summary>
    /// Does nothing when the state is unchanged, so ExpandedChanged fires once per real change.
    /// Before initialization only the field changes, and the button text and tooltip stay unset
    /// until a later change.
    /// </summary>
    public void SetExpanded(bool isExpanded)
    {
        if (IsExpanded() != isExpanded)
        {
            SetExpandedState(isExpanded);
            if (isInitialized)
            {
                UpdateVisibility();
                // Content and tooltip are picked from the new state, each from a pair of localized
                // strings.
                expandButton.Content = (IsExpanded() ? LocalizedStrings.GetString(1924561271) : LocalizedStrings.GetString(1924561164));
                expandButton.ToolTip = (IsExpanded() ? LocalizedStrings.GetString(1924561242) : LocalizedStrings.GetString(1924561279));
                ExpandedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private void OnStartTimeSourceChanged(object sender, SelectionChangedEventArgs e)
    {
        // A selection that is not a ComboBoxItem keeps the previous source. A Tag that is not a
        // string gives null, which GetStartTimes treats like any unknown value.
        if (startTimeSourceCombo.SelectedItem is ComboBoxItem comboBoxItem)
        {
            startTimeSource = comboBoxItem.Tag as string;
        }
        // The routing grid is rebuilt only while it is the current view; otherwise the new source
        // takes effect the next time that view activates.
        if (isInitialized && currentView == ViewKind.RoutingStart)
        {
            RefreshView();
        }
    }

    public void RefreshIfRouting()
    {
        if (currentView == ViewKind.DrivingBehavior)
        {
            RefreshView();
        }
    }

    /// <summary>
    /// Switches to the overview list of driving behaviours and shows the warning. Setting the mode
    /// raises OnBehaviorModeChanged, which refreshes only if this view was already current, and
    /// SelectView then refreshes again. Collapsing the expanded state makes the main grid visible,
    /// and the status is written after the refreshes so that the count text does not overwrite it.
    /// </summary>
    public void ShowBehaviorSearch(string warningText)
    {
        behaviorModeCombo.SelectedIndex = 0;
        SelectView(ViewKind.DrivingBehavior);
        SetExpanded(isExpanded: false);
        statusText.Text = warningText;
        // Searches the grid's items for the behaviour with ID 1. Items enumerates the data items
        // even when the view is grouped.
        VISSIMDrivingBehavior? vISSIMDrivingBehavior = mainGrid.Items.OfType<VISSIMDrivingBehavior>().FirstOrDefault((VISSIMDrivingBehavior vISSIMDrivingBehavior2) => vISSIMDrivingBehavior2.ID == 1);
        if (vISSIMDrivingBehavior != null && mainGrid.Columns.Count > 0)
        {
            // Deferred to Loaded priority so that the grouped rows exist before selecting and
            // scrolling; UpdateLayout forces the generation first.
            mainGrid.Dispatcher.BeginInvoke(new Action(delegate
            {
                mainGrid.UpdateLayout();
                mainGrid.SelectedItem = vISSIMDrivingBehavior;
                mainGrid.ScrollIntoView(vISSIMDrivingBehavior);
            }), DispatcherPriority.Loaded);
        }
    }

    /// <summary>
    /// Activate fills the grids before UpdateVisibility chooses which element to show. For driving
    /// behaviours both steps read the same mode, so the filled element is the one that is shown.
    /// </summary>
    private void RefreshView()
    {
        if (isInitialized)
        {
            GetDefinition(currentView).Activate(this);
            UpdateVisibility();
        }
    }

    private void ShowDistanceDistributions()
    {
        // Hides the three time columns without touching the headers, so the headers set just below
        // stay in place.
        SetTimeColumns(isPercentage: false);
        valueColumnA.Header = LocalizedStrings.GetString(1924561575);
        valueColumnB.Header = LocalizedStrings.GetString(1924561558);
        detailValueColumn.Header = LocalizedStrings.GetString(1924561537);
        // Rows are ordered by dictionary key and numbered by position, not by key. For example,
        // keys 5, 2 and 9 give rows numbered 1, 2 and 3 for keys 2, 5 and 9. A null network gives
        // a null list and the no-network path in ShowRows.
        List<DistanceDistributionRow>? rows = network?.DistanceDistributions.OrderBy((KeyValuePair<int, TimingProfile> a) => a.Key).Select((KeyValuePair<int, TimingProfile> a, int i) => DistanceDistributionRow.FromDistribution(i + 1, a.Value, network.ShortDistanceUnit)).ToList();
        if (rows != null)
        {
            // Usage counts are written into the row objects before they are bound, so the badge
            // columns show them on first display.
            ApplyUsage(rows, AttributeCategory.DistanceDistribution);
        }
        ShowRows(distributionGrid, distributionDetailGrid, rows, LocalizedStrings.GetString(1924561545), (DistanceDistributionRow r) => r.DataPoints);
    }

    private void ShowSpeedDistributions()
    {
        SetTimeColumns(isPercentage: false);
        // Stays null without a network, and then the headers keep whatever the previous
        // distribution view set.
        List<SpeedDistributionRow>? list = null;
        if (network != null)
        {
            string text = UnitConverter.SpeedUnitLabel(network.SpeedUnit);
            // Each header is a localized prefix, the unit label for the network's speed unit, and
            // a shared closing string.
            valueColumnA.Header = LocalizedStrings.GetString(1924561621) + text + LocalizedStrings.GetString(1924536465);
            valueColumnB.Header = LocalizedStrings.GetString(1924561606) + text + LocalizedStrings.GetString(1924536465);
            detailValueColumn.Header = LocalizedStrings.GetString(1924561459) + text + LocalizedStrings.GetString(1924536465);
            list = network.SpeedDistributions.OrderBy((KeyValuePair<int, SpeedProfile> a) => a.Key).Select((KeyValuePair<int, SpeedProfile> a, int i) => SpeedDistributionRow.FromDistribution(i + 1, a.Value, network.SpeedUnit)).ToList();
            ApplyUsage(list, AttributeCategory.SpeedDistribution);
        }
        ShowRows(distributionGrid, distributionDetailGrid, list, LocalizedStrings.GetString(1924561445), (SpeedDistributionRow r) => r.DataPoints);
    }

    private void ShowTimeDistributions()
    {
        // The time view shows the three extra columns, and SetTimeColumns sets all of its value
        // headers.
        SetTimeColumns(isPercentage: true);
        List<TimeDistributionRow>? rows = network?.TimeDistributions.OrderBy((KeyValuePair<int, DistributionStatistics> a) => a.Key).Select((KeyValuePair<int, DistributionStatistics> a, int i) => TimeDistributionRow.FromDistribution(i + 1, a.Value)).ToList();
        if (rows != null)
        {
            ApplyUsage(rows, AttributeCategory.TimeDistribution);
        }
        ShowRows(distributionGrid, distributionDetailGrid, rows, LocalizedStrings.GetString(1924561412), (TimeDistributionRow r) => r.DataPoints);
    }

    /// <summary>
    /// Only the percentage case sets headers. When it is called with false, the caller must set
    /// valueColumnA, valueColumnB and detailValueColumn itself.
    /// </summary>
    private void SetTimeColumns(bool isPercentage)
    {
        Visibility visibility = (isPercentage ? Visibility.Visible : Visibility.Collapsed);
        timeColumnA.Visibility = visibility;
        timeColumnB.Visibility = visibility;
        timeColumnC.Visibility = visibility;
        if (isPercentage)
        {
            valueColumnA.Header = LocalizedStrings.GetString(1924561508);
            valueColumnB.Header = LocalizedStrings.GetString(1924561491);
            detailValueColumn.Header = LocalizedStrings.GetString(1924561486);
        }
    }

    /// <summary>
    /// Single grid without a detail side, so ShowRows is not used. The count comes from the rows
    /// built from the chosen start-time source.
    /// </summary>
    private void ShowRoutingStarts()
    {
        if (network == null)
        {
            routingGrid.ItemsSource = null;
            statusText.Text = LocalizedStrings.GetString(1924541662);
            return;
        }
        List<Span> list = Span.BuildSpans(GetStartTimes());
        routingGrid.ItemsSource = list;
        statusText.Text = string.Format(LocalizedStrings.GetString(1924561842), list.Count);
    }

    /// <summary>
    /// Expects a non-null network, which the only caller checks first. The three localized strings
    /// select the static, partial and parking routing lists. Any other value, null included, gives
    /// the vehicle input intervals.
    /// </summary>
    private IEnumerable<int> GetStartTimes()
    {
        string? source = startTimeSource;
        if (source == LocalizedStrings.GetString(1924561814))
        {
            return network.StaticRoutingStartTimes;
        }
        if (source == LocalizedStrings.GetString(1924561801))
        {
            return network.PartialRoutingStartTimes;
        }
        if (source == LocalizedStrings.GetString(1924561891))
        {
            return network.ParkingRoutingStartTimes;
        }
        return network.VehicleInputTimeIntervals;
    }

    private void ShowColorDistributions()
    {
        // Same ordering and numbering as the other distribution views; Item rows expose the
        // Distrib list that the detail link reads.
        List<Item>? rows = network?.ColorDistributions.OrderBy((KeyValuePair<int, NamedItemGroup> a) => a.Key).Select((KeyValuePair<int, NamedItemGroup> a, int i) => Item.Create(i + 1, a.Value)).ToList();
        if (rows != null)
        {
            ApplyUsage(rows, AttributeCategory.ColorDistribution);
        }
        ShowRows(colorDistributionGrid, colorDistributionDetailGrid, rows, LocalizedStrings.GetString(1924561861), (Item r) => r.Distrib);
    }

    private void ShowModelDistributions()
    {
        // Each row also receives the full Models2D3D map, which Build uses along with the
        // distribution itself.
        List<DataUsageRecord>? rows = network?.Model2D3DDistributions.OrderBy((KeyValuePair<int, RouteGroup> a) => a.Key).Select((KeyValuePair<int, RouteGroup> a, int i) => DataUsageRecord.Build(i + 1, a.Value, network.Models2D3D)).ToList();
        if (rows != null)
        {
            ApplyUsage(rows, AttributeCategory.Model2D3DDistribution);
        }
        ShowRows(model2D3DGrid, model2D3DDetailGrid, rows, LocalizedStrings.GetString(1924561700), (DataUsageRecord r) => r.GetItems());
    }

    private void ShowModels()
    {
        // These rows go into modelsGrid inside displayPanel, and their Distrib list fills the
        // detail side.
        List<NetworkLink>? rows = network?.Models2D3D.OrderBy((KeyValuePair<int, DetectorGroup> a) => a.Key).Select((KeyValuePair<int, DetectorGroup> a, int i) => NetworkLink.FromModel2D3D(i + 1, a.Value)).ToList();
        if (rows != null)
        {
            ApplyUsage(rows, AttributeCategory.Model2D3D);
        }
        ShowRows(modelsGrid, modelsDetailGrid, rows, LocalizedStrings.GetString(1924561677), (NetworkLink r) => r.Distrib);
    }

    /// <summary>
    /// Ignored before initialization and while another view is current, so a mode change there
    /// neither saves settings nor refreshes. The two flags written here are the inverse of the
    /// mapping the constructor reads.
    /// </summary>
    private void OnBehaviorModeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!isInitialized || currentView != ViewKind.DrivingBehavior)
        {
            return;
        }
        VHelper.Properties.Settings.Default.DrivingBehaviorLaneChangeView = behaviorModeCombo.SelectedIndex == 1;
        VHelper.Properties.Settings.Default.DrivingBehaviorDetailView = IsCompareMode();
        // The selection is taken before RefreshView rebuilds the grids and loses it: first from
        // the main grid, otherwise from the first selected row of the compare list.
        VISSIMDrivingBehavior? selected = (mainGrid.SelectedItem as VISSIMDrivingBehavior) ?? (behaviorSelectionGrid.SelectedItem as DrivingBehaviorInfo)?.Behavior;
        RefreshView();
        if (selected != null)
        {
            if (IsCompareMode())
            {
                // Matched by ID because the compare list is rebuilt from new DrivingBehaviorInfo
                // objects on every refresh. With no match the selection is cleared.
                behaviorSelectionGrid.SelectedItem = behaviorSelectionGrid.Items.OfType<DrivingBehaviorInfo>().FirstOrDefault((DrivingBehaviorInfo row) => row.ID == selected.ID);
                return;
            }
            // The list mode binds the network's own behaviour objects, so the captured object can
            // be selected directly.
            mainGrid.SelectedItem = selected;
        }
    }

    /// <summary>
    /// Empties the hidden main grid, rebuilds the selectable behaviour list, and restores the
    /// previous selection by ID. If nothing was selected, it falls back to the first behaviour,
    /// then draws the detail side for the final selection.
    /// </summary>
    private void ShowBehaviorComparison()
    {
        mainGrid.ItemsSource = null;
        mainGrid.Columns.Clear();
        // IDs are read before ItemsSource is replaced, because replacing it drops the current
        // selection.
        List<int> selectedIDs = behaviorSelectionGrid.SelectedItems.OfType<DrivingBehaviorInfo>().Select((DrivingBehaviorInfo a) => a.ID).ToList();
        if (network == null)
        {
            behaviorSelectionGrid.ItemsSource = null;
            statusText.Text = LocalizedStrings.GetString(1924541662);
            ShowBehaviorDetails(new List<VISSIMDrivingBehavior>());
            return;
        }
        DrivingBehaviorComparer comparer = new DrivingBehaviorComparer(network);
        // Summaries are built once and looked up per behaviour; GetSummaryOrEmpty supplies a value
        // for IDs that have no entry.
        Dictionary<int, LinkTypeSummary> summaries = LinkTypeSummary.BuildSummaries(network);
        List<DrivingBehaviorInfo> list = network.DrivingBehaviorTypes.Values.OrderBy((VISSIMDrivingBehavior a) => a.ID).Select((VISSIMDrivingBehavior a) => comparer.CreateBehaviorRecord(a, LinkTypeSummary.GetSummaryOrEmpty(summaries, a.ID))).ToList();
        behaviorSelectionGrid.ItemsSource = list;
        // Each Add raises OnBehaviorSelectionChanged, which redraws the details for the partial
        // selection. The explicit call at the end draws the final state.
        foreach (DrivingBehaviorInfo item in list.Where((DrivingBehaviorInfo a) => selectedIDs.Contains(a.ID)))
        {
            behaviorSelectionGrid.SelectedItems.Add(item);
        }
        if (behaviorSelectionGrid.SelectedItems.Count == 0 && list.Count > 0)
        {
            behaviorSelectionGrid.SelectedItem = list[0];
        }
        statusText.Text = string.Format(LocalizedStrings.GetString(1924561767), network.DrivingBehaviorTypes.Count);
        ShowBehaviorDetails(GetSelectedBehaviors());
    }

    /// <summary>
    /// Ordered by ID rather than by click order. Selecting 7 and then 3 therefore produces compare
    /// columns for 3 and then 7.
    /// </summary>
    private List<VISSIMDrivingBehavior> GetSelectedBehaviors()
    {
        return (from a in behaviorSelectionGrid.SelectedItems.OfType<DrivingBehaviorInfo>().Select((DrivingBehaviorInfo a) => a.Behavior)
            orderby a.ID
            select a).ToList();
    }

    /// <summary>
    /// In the overview and details modes the compare panel is hidden, so selection changes there
    /// are ignored.
    /// </summary>
    private void OnBehaviorSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (isInitialized && IsCompareMode())
        {
            ShowBehaviorDetails(GetSelectedBehaviors());
        }
    }

    /// <summary>
    /// Exactly one of three states is visible. No selection shows the placeholder text, one
    /// behaviour shows section tabs, and two or more show the compare grid. The tabs and compare
    /// columns are rebuilt from scratch on every call.
    /// </summary>
    private void ShowBehaviorDetails(List<VISSIMDrivingBehavior> selectedBehaviors)
    {
        DrivingBehaviorComparer comparer = new DrivingBehaviorComparer(network);
        noSelectionText.Visibility = ((selectedBehaviors.Count == 0) ? Visibility.Visible : Visibility.Collapsed);
        sectionTabs.Visibility = ((selectedBehaviors.Count == 1) ? Visibility.Visible : Visibility.Collapsed);
        compareDock.Visibility = ((selectedBehaviors.Count > 1) ? Visibility.Visible : Visibility.Collapsed);
        // The tab index is remembered before the tabs are cleared, so moving between single
        // behaviours keeps the same section open. An unselected index of -1 becomes 0.
        int num = Math.Max(0, sectionTabs.SelectedIndex);
        sectionTabs.Items.Clear();
        if (selectedBehaviors.Count == 1)
        {
            // The template is looked up from comparePanel upward and throws if it cannot be found.
            DataTemplate dataTemplate = (DataTemplate)comparePanel.FindResource(LocalizedStrings.GetString(1924561732));
            foreach (ReportDocument item in comparer.BuildBehaviorSections(selectedBehaviors[0], false))
            {
                sectionTabs.Items.Add(new TabItem
                {
                    Header = item.GetTitle(),
                    Content = new ContentControl
                    {
                        Content = item,
                        ContentTemplate = dataTemplate,
                        Focusable = false
                    }
                });
            }
            // Clamped to the last tab. With no sections the result is -1, which leaves no tab
            // selected.
            sectionTabs.SelectedIndex = Math.Min(num, sectionTabs.Items.Count - 1);
        }
        compareGrid.Columns.Clear();
        // With fewer than two behaviours the compare grid has no columns and no data.
        if (selectedBehaviors.Count < 2)
        {
            compareGrid.ItemsSource = null;
            return;
        }
        // First column: the row label, using the same localized string for header and binding
        // path, at a fixed width.
        compareGrid.Columns.Add(new DataGridTextColumn
        {
            Header = LocalizedStrings.GetString(1924562084),
            Binding = new Binding(LocalizedStrings.GetString(1924562084)),
            Width = new DataGridLength(260.0)
        });
        // One column per behaviour. The binding path wraps the index i in two localized strings,
        // so column i reads the i-th value of each compare row. BuildCompareRows must therefore
        // keep the order of selectedBehaviors.
        for (int i = 0; i < selectedBehaviors.Count; i++)
        {
            compareGrid.Columns.Add(new DataGridTextColumn
            {
                Header = selectedBehaviors[i].ID + LocalizedStrings.GetString(1924562068) + selectedBehaviors[i].Name,
                Binding = new Binding(LocalizedStrings.GetString(1924562079) + i + LocalizedStrings.GetString(1924562061)),
                MinWidth = 120.0
            });
        }
        CollectionViewSource collectionViewSource = new CollectionViewSource
        {
            Source = comparer.BuildCompareRows(selectedBehaviors)
        };
        // Rows are grouped by a property of the compare rows; the grid shows those groups as
        // sections.
        collectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription(LocalizedStrings.GetString(1924562165)));
        compareGrid.ItemsSource = collectionViewSource.View;
        // The new view starts unfiltered, so the check-box state is applied again here.
        ApplyDifferenceFilter();
    }

    private void OnDifferencesOnlyChanged(object sender, RoutedEventArgs e)
    {
        ApplyDifferenceFilter();
    }

    /// <summary>
    /// Acts only when the compare grid holds a collection view. An indeterminate check box counts
    /// as unchecked, and a null filter shows every row.
    /// </summary>
    private void ApplyDifferenceFilter()
    {
        if (compareGrid.ItemsSource is ICollectionView collectionView)
        {
            bool? isChecked = differencesOnlyCheckBox.IsChecked;
            collectionView.Filter = (isChecked.GetValueOrDefault() ? ((object row) => ((DrivingBehaviorCompareRow)row).Differs) : null);
        }
    }

    /// <summary>
    /// Columns are rebuilt on every call because the mode decides which set appears. Rows are the
    /// network's own behaviour objects in a view grouped by one property, then sorted by that
    /// property and then by the second key.
    /// </summary>
    private void ShowDrivingBehaviors()
    {
        CreateBehaviorColumns();
        if (network == null)
        {
            mainGrid.ItemsSource = null;
            statusText.Text = LocalizedStrings.GetString(1924541662);
            return;
        }
        CollectionViewSource collectionViewSource = new CollectionViewSource
        {
            Source = network.DrivingBehaviorTypes.Values
        };
        collectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription(LocalizedStrings.GetString(1924562169)));
        collectionViewSource.SortDescriptions.Add(new SortDescription(LocalizedStrings.GetString(1924562169), ListSortDirection.Ascending));
        collectionViewSource.SortDescriptions.Add(new SortDescription(LocalizedStrings.GetString(1924535370), ListSortDirection.Ascending));
        mainGrid.ItemsSource = collectionViewSource.View;
        statusText.Text = string.Format(LocalizedStrings.GetString(1924561767), network.DrivingBehaviorTypes.Count);
    }

    private void CreateBehaviorColumns()
    {
        mainGrid.ItemsSource = null;
        mainGrid.Columns.Clear();
        // The unit label comes from the network's short distance unit, with a localized fallback
        // when there is no network. format appends a suffix to it and is passed to AddPointColumns
        // as the per-second label.
        string text = ((network == null) ? LocalizedStrings.GetString(1924532087) : UnitConverter.ShortDistanceLabel(network.ShortDistanceUnit));
        string format = text + LocalizedStrings.GetString(1924562134);
        // These first three columns are shared by both list modes.
        AddTextColumn(LocalizedStrings.GetString(1924535370), LocalizedStrings.GetString(1924535370), 70.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924535721), LocalizedStrings.GetString(1924535721), 180.0, DataGridLengthUnitType.Pixel, null);
        AddLinkTypeUsageColumn();
        // Mode 1 shows the Details column set; any other index gives the overview set below.
        if (behaviorModeCombo.SelectedIndex == 1)
        {
            AddPointColumns(text, format);
            ApplyCenteredHeaders();
        }
        else
        {
            AddBadgeColumn(LocalizedStrings.GetString(1924562136), new Binding(LocalizedStrings.GetString(1924561978)), LocalizedStrings.GetString(1924561978), 160.0, null, null);
            AddRangeColumn(LocalizedStrings.GetString(1924561963) + text + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924561951), true);
            AddTextColumn(LocalizedStrings.GetString(1924561922), LocalizedStrings.GetString(1924562043), 105.0, DataGridLengthUnitType.Pixel, null);
            AddRangeColumn(LocalizedStrings.GetString(1924562005), LocalizedStrings.GetString(1924562011), true);
            AddRangeColumn(LocalizedStrings.GetString(1924561998) + text + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924562354), true);
            AddHighlightColumn(LocalizedStrings.GetString(1924562337), LocalizedStrings.GetString(1924562327), 90.0, true, null);
            AddRangeColumn(LocalizedStrings.GetString(1924562330), LocalizedStrings.GetString(1924562316), false);
            AddHighlightColumn(LocalizedStrings.GetString(1924562419), LocalizedStrings.GetString(1924562405), 90.0, true, null);
            AddHighlightColumn(LocalizedStrings.GetString(1924562408), LocalizedStrings.GetString(1924562386), 90.0, true, null);
            AddHighlightColumn(LocalizedStrings.GetString(1924562369), LocalizedStrings.GetString(1924562379), 90.0, true, null);
            AddHighlightColumn(LocalizedStrings.GetString(1924562238), LocalizedStrings.GetString(1924562208), 90.0, true, null);
            AddHighlightColumn(LocalizedStrings.GetString(1924562199), LocalizedStrings.GetString(1924562201), 90.0, true, null);
            AddRangeColumn(LocalizedStrings.GetString(1924562188) + text + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924562290), true);
            AddRangeColumn(LocalizedStrings.GetString(1924562278), LocalizedStrings.GetString(1924562278), true);
            AddRangeColumn(LocalizedStrings.GetString(1924562263), LocalizedStrings.GetString(1924562263), true);
            // Two cell styles keyed to the grouping property. Skip(4) leaves the three shared
            // columns and the first badge column unstyled. Of the rest, columns whose header
            // starts with the given prefix get the second style, and all others get the first.
            Style style = CreateGroupCellStyle(LocalizedStrings.GetString(1924562247));
            Style style2 = CreateGroupCellStyle(LocalizedStrings.GetString(1924562609));
            foreach (DataGridColumn item in mainGrid.Columns.Skip(4))
            {
                item.CellStyle = (item.Header.ToString().StartsWith(LocalizedStrings.GetString(1924562595), StringComparison.Ordinal) ? style2 : style);
            }
            // Must run after every column has been added, since it styles only the columns present
            // at that moment.
            ApplyCenteredHeaders();
        }
    }

    /// <summary>
    /// Both bindings read the behaviour's ID. The converter with false produces the badge value and
    /// the one with true produces the cell tooltip, both from the same summaries.
    /// </summary>
    private void AddLinkTypeUsageColumn()
    {
        Dictionary<int, LinkTypeSummary> summaries = LinkTypeSummary.BuildSummaries(network);
        AddBadgeColumn(LocalizedStrings.GetString(1924543315), new Binding(LocalizedStrings.GetString(1924535370))
        {
            Converter = new IdToDescriptionConverter(summaries, false)
        }, LocalizedStrings.GetString(1924562581), 70.0, new Binding(LocalizedStrings.GetString(1924535370))
        {
            Converter = new IdToDescriptionConverter(summaries, true)
        }, null);
    }

    /// <summary>
    /// Used by every main-grid badge column; the header tooltip is assigned only when one is given.
    /// </summary>
    private void AddBadgeColumn(string header, Binding value, string badge, double width, Binding? cellToolTip, string? headerToolTip)
    {
        BadgeColumn badgeColumn = new BadgeColumn
        {
            Header = header,
            Value = value,
            Badge = badge,
            CellToolTip = cellToolTip,
            Width = new DataGridLength(width)
        };
        if (headerToolTip != null)
        {
            badgeColumn.HeaderToolTip = headerToolTip;
        }
        mainGrid.Columns.Add(badgeColumn);
    }

    /// <summary>
    /// Builds the tallies once per call and writes each row's total count and description into
    /// UsedBy and Usage, the two properties the XAML badge columns bind. The badge columns of all
    /// five master grids are then shown or hidden together, including grids that are not currently
    /// displayed.
    /// </summary>
    private void ApplyUsage<T>(IEnumerable<T> rows, AttributeCategory category) where T : UsageRowBase
    {
        Dictionary<string, ReferenceTally> tallies = ReferenceTally.BuildTallies(network, category);
        foreach (T row in rows)
        {
            ReferenceTally tally = ReferenceTally.LookupTally(tallies, row.ID);
            row.UsedBy = tally.TotalCount();
            row.Usage = tally.Description;
        }
        // The badge columns appear only when the network has file references; without them the
        // counts are still written but not shown.
        Visibility visibility = (ReferenceTally.HasFileReferences(network) ? Visibility.Visible : Visibility.Collapsed);
        foreach (DataGridColumn column in new DataGridColumn[5] { distributionBadge, colorDistributionBadge, vehicleClassBadge, model2D3DBadge, modelsBadge })
        {
            column.Visibility = visibility;
        }
    }

    /// <summary>
    /// Conditional column, so the columns after it sit one position further to the right when the
    /// network has file references.
    /// </summary>
    private void AddUsedByColumn()
    {
        if (ReferenceTally.HasFileReferences(network))
        {
            AddBadgeColumn(LocalizedStrings.GetString(1924562585), new Binding(LocalizedStrings.GetString(1924562575)), LocalizedStrings.GetString(1924562581), 75.0, new Binding(LocalizedStrings.GetString(1924562581)), LocalizedStrings.GetString(1924562674));
        }
    }

    private static Style CreateGroupCellStyle(string text)
    {
        // Binds the same property that ShowDrivingBehaviors groups and sorts by, so each cell is
        // styled according to its row's group.
        return GridColumnFactory2.CreateRowStyle(new Binding(LocalizedStrings.GetString(1924562169)), text, LocalizedStrings.GetString(1924562435), null, true);
    }

    /// <summary>
    /// One header style and one text style are shared by all current columns. Headers wrap and
    /// centre their text, and their tooltip is bound to a property of the header itself. Text
    /// columns keep the default DataGridTextColumn element style and only gain centring; template
    /// columns are left as they are.
    /// </summary>
    private void ApplyCenteredHeaders()
    {
        FrameworkElementFactory headerText = new FrameworkElementFactory(typeof(TextBlock));
        headerText.SetBinding(TextBlock.TextProperty, new Binding());
        headerText.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        headerText.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
        Style headerStyle = new Style(typeof(DataGridColumnHeader));
        headerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
        headerStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        headerStyle.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, new DataTemplate
        {
            VisualTree = headerText
        }));
        headerStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new Binding(LocalizedStrings.GetString(1924562519))
        {
            RelativeSource = RelativeSource.Self
        }));
        Style cellStyle = new Style(typeof(TextBlock), DataGridTextColumn.DefaultElementStyle);
        cellStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        cellStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
        cellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
        foreach (DataGridColumn column in mainGrid.Columns)
        {
            column.HeaderStyle = headerStyle;
            if (column is DataGridTextColumn textColumn)
            {
                textColumn.ElementStyle = cellStyle;
            }
        }
    }

    private void AddPointColumns(string distanceUnit, string unitPerSecond)
    {
        // Details-mode column set. Several headers splice in the per-second label or the distance
        // label between a localized prefix and the shared closing string.
        AddTextColumn(LocalizedStrings.GetString(1924562501), LocalizedStrings.GetString(1924562866), 125.0, DataGridLengthUnitType.Pixel, null);
        AddRangeColumn(LocalizedStrings.GetString(1924562850) + unitPerSecond + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924562840), true);
        AddRangeColumn(LocalizedStrings.GetString(1924562826) + unitPerSecond + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924562927), true);
        AddRangeColumn(LocalizedStrings.GetString(1924562907), LocalizedStrings.GetString(1924562730), true);
        AddRangeColumn(LocalizedStrings.GetString(1924562688), LocalizedStrings.GetString(1924562782), true);
        AddRangeColumn(LocalizedStrings.GetString(1924546742) + unitPerSecond + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924546731), true);
        AddRangeColumn(LocalizedStrings.GetString(1924546693) + unitPerSecond + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924546789), true);
        AddHighlightColumn(LocalizedStrings.GetString(1924546769), LocalizedStrings.GetString(1924546760), 105.0, true, null);
        AddRangeColumn(LocalizedStrings.GetString(1924546617) + distanceUnit + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924546581), true);
        AddHighlightColumn(LocalizedStrings.GetString(1924546587), LocalizedStrings.GetString(1924546658), 185.0, false, null);
        AddRangeColumn(LocalizedStrings.GetString(1924546653), LocalizedStrings.GetString(1924546993), true);
        AddRangeColumn(LocalizedStrings.GetString(1924546990) + unitPerSecond + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924546945), true);
        AddCheckBoxColumn(LocalizedStrings.GetString(1924547057), LocalizedStrings.GetString(1924547031), 135.0);
        AddHighlightColumn(LocalizedStrings.GetString(1924547015), LocalizedStrings.GetString(1924546853), 130.0, false, null);
        // Falls back to unit 0 without a network, for both the header label and the rounding
        // converter.
        int speedUnit = network?.SpeedUnit ?? 0;
        AddHighlightColumn(LocalizedStrings.GetString(1924546835) + UnitConverter.SpeedUnitLabel(speedUnit) + LocalizedStrings.GetString(1924562061), LocalizedStrings.GetString(1924546929), 160.0, false, new RoundingConverter(speedUnit));
        AddHighlightColumn(LocalizedStrings.GetString(1924546920), LocalizedStrings.GetString(1924546885), 95.0, true, null);
        AddHighlightColumn(LocalizedStrings.GetString(1924547250), LocalizedStrings.GetString(1924547241), 105.0, true, null);
        AddHighlightColumn(LocalizedStrings.GetString(1924547231), LocalizedStrings.GetString(1924547314), 135.0, true, null);
        // TargetNullValue shows a localized placeholder instead of an empty cell when the value is
        // null.
        mainGrid.Columns.Add(new DataGridTextColumn
        {
            Header = LocalizedStrings.GetString(1924547284),
            Binding = new Binding(LocalizedStrings.GetString(1924547267))
            {
                TargetNullValue = LocalizedStrings.GetString(1924547126)
            },
            Width = new DataGridLength(120.0)
        });
        AddSpeedColumn(LocalizedStrings.GetString(1924547106), LocalizedStrings.GetString(1924547079));
        // The converter receives the network, whose data it reads for the conversion; null values
        // show the same placeholder.
        mainGrid.Columns.Add(new DataGridTextColumn
        {
            Header = LocalizedStrings.GetString(1924547186),
            Binding = new Binding(LocalizedStrings.GetString(1924547140))
            {
                Converter = new TimeDistributionConverter(network),
                TargetNullValue = LocalizedStrings.GetString(1924547126)
            },
            Width = new DataGridLength(210.0)
        });
    }

    /// <summary>
    /// The converter rounds for display only. SortMemberPath names the raw property, so sorting
    /// follows the underlying value.
    /// </summary>
    private void AddSpeedColumn(string headerPrefix, string bindingPath)
    {
        int speedUnit = network?.SpeedUnit ?? 0;
        mainGrid.Columns.Add(new DataGridTextColumn
        {
            Header = headerPrefix + LocalizedStrings.GetString(1924547517) + UnitConverter.SpeedUnitLabel(speedUnit) + LocalizedStrings.GetString(1924562061),
            Binding = new Binding(bindingPath)
            {
                Converter = new RoundingConverter(speedUnit),
                TargetNullValue = LocalizedStrings.GetString(1924547126)
            },
            Width = new DataGridLength(160.0),
            SortMemberPath = bindingPath
        });
    }

    /// <summary>
    /// Columns are created even without a network, so the headers appear above an empty grid.
    /// </summary>

    private void ShowLevels()
    {
        CreateLevelColumns();
        if (network == null)
        {
            mainGrid.ItemsSource = null;
            statusText.Text = LocalizedStrings.GetString(1924541662);
        }
        else
        {
            // Levels are ordered by name, not by key, and bound as a snapshot list.
            mainGrid.ItemsSource = network.Levels.Values.OrderBy((MapLayerItem2 a) => a.Name).ToList();
            statusText.Text = string.Format(LocalizedStrings.GetString(1924547729), network.Levels.Count, (network.Levels.Count == 1) ? LocalizedStrings.GetString(1924547831) : LocalizedStrings.GetString(1924547712));
        }
    }

    private void ShowVehicleTypes()
    {
        // The used-by column in the main grid is added by AddUsedByColumn under the same
        // file-reference condition that ApplyUsage uses for the other grids.
        CreateVehicleTypeColumns();
        if (network == null)
        {
            mainGrid.ItemsSource = null;
            statusText.Text = LocalizedStrings.GetString(1924541662);
            return;
        }
        // Rows are numbered by position after sorting by ID, and each receives the network so it
        // can read related data.
        List<VehicleTypeRow> rows = network.VehicleTypes.OrderBy((VISSIMVehicleType r) => r.ID).Select((VISSIMVehicleType t, int i) => VehicleTypeRow.FromVehicleType(i + 1, t, network)).ToList();
        // Also shows or hides the five badge columns of the master/detail panels, even though this
        // view uses the main grid.
        ApplyUsage(rows, AttributeCategory.VehicleType);
        mainGrid.ItemsSource = rows;
        statusText.Text = string.Format(LocalizedStrings.GetString(1924547835), rows.Count);
    }

    private void CreateVehicleTypeColumns()
    {
        mainGrid.ItemsSource = null;
        mainGrid.Columns.Clear();
        AddTextColumn(LocalizedStrings.GetString(1924547804), LocalizedStrings.GetString(1924547804), 90.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924536563), LocalizedStrings.GetString(1924535370), 70.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924535721), LocalizedStrings.GetString(1924535721), 140.0, DataGridLengthUnitType.Pixel, null);
        AddUsedByColumn();
        AddTextColumn(LocalizedStrings.GetString(1924547779), LocalizedStrings.GetString(1924547779), 100.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924547632), LocalizedStrings.GetString(1924547631), 145.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924547587), LocalizedStrings.GetString(1924547709), 130.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924547669), LocalizedStrings.GetString(1924547652), 150.0, DataGridLengthUnitType.Pixel, null);
        // The last argument becomes the column's tooltip.
        AddTextColumn(LocalizedStrings.GetString(1924561978), LocalizedStrings.GetString(1924561978), 90.0, DataGridLengthUnitType.Pixel, LocalizedStrings.GetString(1924548024));
    }

    private void ShowVehicleClasses()
    {
        // The detail side of each class lists the vehicle type IDs that the row exposes.
        List<VehicleTypeItem>? list = network?.VehicleClasses.OrderBy((KeyValuePair<int, SignalSettings> a) => a.Key).Select((KeyValuePair<int, SignalSettings> a, int i) => VehicleTypeItem.CreateFromComposition(i + 1, a.Value, network)).ToList();
        if (list != null)
        {
            ApplyUsage(list, AttributeCategory.VehicleClass);
        }
        ShowRows(vehicleClassGrid, vehicleClassDetailGrid, list, LocalizedStrings.GetString(1924548003), (VehicleTypeItem r) => r.VehicleTypeIds);
    }

    private void ShowLinkBehaviorTypes()
    {
        List<SegmentGroup>? rows = null;
        if (network != null)
        {
            rows = network.LinkBehaviorTypes.OrderBy((KeyValuePair<int, VehicleTypeMix> a) => a.Key).Select((KeyValuePair<int, VehicleTypeMix> a, int i) => SegmentGroup.Create(i + 1, a.Value, network)).ToList();
        }
        ShowRows(linkBehaviorGrid, linkBehaviorDetailGrid, rows, LocalizedStrings.GetString(1924547974), (SegmentGroup r) => r.GetRouteLinks());
    }

    private void CreateDisplayTypeColumns()
    {
        mainGrid.ItemsSource = null;
        mainGrid.Columns.Clear();
        AddTextColumn(LocalizedStrings.GetString(1924547804), LocalizedStrings.GetString(1924547804), 90.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924536563), LocalizedStrings.GetString(1924535370), 70.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924535721), LocalizedStrings.GetString(1924535721), 150.0, DataGridLengthUnitType.Pixel, null);
        AddUsedByColumn();
        AddTextColumn(LocalizedStrings.GetString(1924548058), LocalizedStrings.GetString(1924548058), 85.0, DataGridLengthUnitType.Pixel, null);
        AddTemplateColumn(LocalizedStrings.GetString(1924548042), LocalizedStrings.GetString(1924547898), LocalizedStrings.GetString(1924547857), 165.0);
        AddTextColumn(LocalizedStrings.GetString(1924547853), LocalizedStrings.GetString(1924547853), 120.0, DataGridLengthUnitType.Pixel, null);
        AddTemplateColumn(LocalizedStrings.GetString(1924547963), LocalizedStrings.GetString(1924547925), LocalizedStrings.GetString(1924547906), 165.0);
        AddCheckBoxColumn(LocalizedStrings.GetString(1924548280), LocalizedStrings.GetString(1924548280), 75.0);
        // The star width takes whatever horizontal space the fixed-width columns leave.
        AddFillColumn(LocalizedStrings.GetString(1924548264), 1.0, DataGridLengthUnitType.Star);
    }

    /// <summary>
    /// Unlike the other views, the level badges use converters over tallies keyed by name. The
    /// value and the tooltip both bind the same property, told apart by the converters' boolean
    /// flag.
    /// </summary>
    private void CreateLevelColumns()
    {
        mainGrid.ItemsSource = null;
        mainGrid.Columns.Clear();
        AddTextColumn(LocalizedStrings.GetString(1924536563), LocalizedStrings.GetString(1924535370), 70.0, DataGridLengthUnitType.Pixel, null);
        AddTextColumn(LocalizedStrings.GetString(1924535721), LocalizedStrings.GetString(1924535721), 180.0, DataGridLengthUnitType.Pixel, null);
        if (ReferenceTally.HasFileReferences(network))
        {
            Dictionary<string, ReferenceTally> dictionary = ReferenceTally.BuildTallies(network, AttributeCategory.Level);
            AddBadgeColumn(LocalizedStrings.GetString(1924562585), new Binding(LocalizedStrings.GetString(1924535370))
            {
                Converter = new NameToDescriptionConverter(dictionary, false)
            }, LocalizedStrings.GetString(1924562581), 75.0, new Binding(LocalizedStrings.GetString(1924535370))
            {
                Converter = new NameToDescriptionConverter(dictionary, true)
            }, LocalizedStrings.GetString(1924562674));
        }
        AddDisplayCheckBoxColumn();
        AddTextColumn(LocalizedStrings.GetString(1924548230), LocalizedStrings.GetString(1924548230), 90.0, DataGridLengthUnitType.Pixel, null);
    }

    /// <summary>
    /// Each Add helper appends to mainGrid, so the order of calls is the column order.
    /// </summary>
    private void AddTextColumn(string header, string binding, double width, DataGridLengthUnitType unitType, string? toolTip)
    {
        mainGrid.Columns.Add(GridColumnFactory2.CreateTextColumn(header, binding, width, toolTip, null, unitType));
    }

    private void AddCheckBoxColumn(string header, string binding, double width)
    {
        mainGrid.Columns.Add(GridColumnFactory2.CreateCheckBoxColumn(header, binding, width));
    }

    /// <summary>
    /// A template column whose check box writes through a two-way binding on every change, so
    /// ticking it updates the level object without a DataGrid edit cycle. Click is raised after the
    /// toggle, so CheckBoxClicked subscribers see the new value.
    /// </summary>
    private void AddDisplayCheckBoxColumn()
    {
        FrameworkElementFactory child = new FrameworkElementFactory(typeof(CheckBox));
        child.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        child.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        child.SetBinding(ToggleButton.IsCheckedProperty, new Binding(LocalizedStrings.GetString(1924548341))
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        child.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnDisplayCheckBoxClick));
        mainGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = LocalizedStrings.GetString(1924548341),
            SortMemberPath = LocalizedStrings.GetString(1924548341),
            CellTemplate = new DataTemplate
            {
                VisualTree = child
            },
            Width = new DataGridLength(75.0)
        });
    }

    private void OnDisplayCheckBoxClick(object sender, RoutedEventArgs e)
    {
        CheckBoxClicked?.Invoke(this, e);
    }

    private void AddTemplateColumn(string header, string binding, string body, double width)
    {
        mainGrid.Columns.Add(GridColumnFactory2.CreateTemplateColumn(header, binding, body, new DataGridLength(width), null));
    }

    /// <summary>
    /// Uses a fixed binding and body string; only the header and width differ per call.
    /// </summary>
    private void AddFillColumn(string header, double width, DataGridLengthUnitType unitType)
    {
        mainGrid.Columns.Add(GridColumnFactory2.CreateTemplateColumn(header, LocalizedStrings.GetString(1924548347), LocalizedStrings.GetString(1924548264), new DataGridLength(width, unitType), LocalizedStrings.GetString(1924548308)));
    }

    /// <summary>
    /// Builds a RangeSlider cell whose minimum, maximum, default value, tooltip and optional range
    /// all come from properties named by par plus fixed suffixes. Every row type shown with such a
    /// column must expose those properties. Without withRange, only the plain minimum, maximum,
    /// value, default and tooltip bindings are set.
    /// </summary>
    private void AddRangeColumn(string header, string par, bool withRange)
    {
        FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(RangeSlider));
        frameworkElementFactory.SetValue(Control.ForegroundProperty, Brushes.Black);
        frameworkElementFactory.SetValue(FrameworkElement.WidthProperty, 140.0);
        frameworkElementFactory.SetValue(FrameworkElement.HeightProperty, 40.0);
        frameworkElementFactory.SetBinding(RangeSlider.MinProperty, new Binding(par + LocalizedStrings.GetString(1924548298)));
        if (withRange)
        {
            // The exclusive lower bound is bound only for the two parameters that
            // CreateBehaviorColumns passes with a distance-unit header.
            if (par == LocalizedStrings.GetString(1924561951) || par == LocalizedStrings.GetString(1924562290))
            {
                frameworkElementFactory.SetBinding(RangeSlider.RangeMinExclusiveProperty, new Binding(par + LocalizedStrings.GetString(1924548159)));
            }
            frameworkElementFactory.SetBinding(RangeSlider.RangeMinProperty, new Binding(par + LocalizedStrings.GetString(1924548118)));
            frameworkElementFactory.SetBinding(RangeSlider.RangeMaxProperty, new Binding(par + LocalizedStrings.GetString(1924548102)));
        }
        frameworkElementFactory.SetBinding(RangeSlider.MaxProperty, new Binding(par + LocalizedStrings.GetString(1924548214)));
        frameworkElementFactory.SetBinding(RangeSlider.DefaultValueProperty, new Binding(par + LocalizedStrings.GetString(1924548219)));
        frameworkElementFactory.SetBinding(FrameworkElement.ToolTipProperty, new Binding(par + LocalizedStrings.GetString(1924548200)));
        frameworkElementFactory.SetBinding(RangeSlider.ValueProperty, new Binding(par));
        // The border adds top padding and centres the slider vertically inside the fixed 150-pixel
        // column.
        FrameworkElementFactory frameworkElementFactory2 = new FrameworkElementFactory(typeof(Border));
        frameworkElementFactory2.SetValue(Border.PaddingProperty, new Thickness(0.0, 12.0, 0.0, 0.0));
        frameworkElementFactory2.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        frameworkElementFactory2.AppendChild(frameworkElementFactory);
        // Sorting uses the parameter's own value instead of the slider.
        mainGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = header,
            SortMemberPath = par,
            CellTemplate = new DataTemplate
            {
                VisualTree = frameworkElementFactory2
            },
            Width = new DataGridLength(150.0)
        });
    }

    /// <summary>
    /// The background comes from HighlightChangeConverter applied to the value and the same default
    /// property that the range sliders bind. The optional converter formats only the displayed text
    /// and does not affect that comparison.
    /// </summary>
    private void AddHighlightColumn(string header, string binding, double width, bool showToolTip, IValueConverter? converter)
    {
        MultiBinding multiBinding = new MultiBinding
        {
            Converter = new HighlightChangeConverter()
        };
        multiBinding.Bindings.Add(new Binding(binding));
        multiBinding.Bindings.Add(new Binding(binding + LocalizedStrings.GetString(1924548219)));
        FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(Border));
        frameworkElementFactory.SetValue(Border.PaddingProperty, new Thickness(4.0, 2.0, 4.0, 2.0));
        frameworkElementFactory.SetBinding(Border.BackgroundProperty, multiBinding);
        if (showToolTip)
        {
            // Uses the same tooltip suffix as the range slider cells, so both column kinds show
            // the same text for a parameter.
            frameworkElementFactory.SetBinding(FrameworkElement.ToolTipProperty, new Binding(binding + LocalizedStrings.GetString(1924548200)));
        }
        FrameworkElementFactory frameworkElementFactory2 = new FrameworkElementFactory(typeof(TextBlock));
        frameworkElementFactory2.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        frameworkElementFactory2.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        frameworkElementFactory2.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
        frameworkElementFactory2.SetBinding(TextBlock.TextProperty, new Binding(binding)
        {
            Converter = converter
        });
        frameworkElementFactory.AppendChild(frameworkElementFactory2);
        mainGrid.Columns.Add(new DataGridTemplateColumn
        {
            Header = header,
            SortMemberPath = binding,
            CellTemplate = new DataTemplate
            {
                VisualTree = frameworkElementFactory
            },
            Width = new DataGridLength(width)
        });
    }

    private void OnExpandClick(object sender, RoutedEventArgs e)
    {
        SetExpanded(!IsExpanded());
    }

    /// <summary>
    /// Retries a deferred refresh when the control is shown; when it becomes hidden,
    /// ScheduleRefresh finds IsVisible false and queues nothing.
    /// </summary>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        ScheduleRefresh();
    }

    /// <summary>
    /// Clears the queued flag first, so a request made during the refresh can queue another one. It
    /// checks again because the control may have been hidden, or SetNetwork may already have
    /// refreshed, while the callback waited. A hidden control keeps the request pending.
    /// </summary>
    private void RunScheduledRefresh()
    {
        refreshScheduled = false;
        if (refreshPending && IsVisible)
        {
            refreshPending = false;
            RefreshView();
        }
    }

    /// <summary>
    /// One entry of the view table. Kind is the lookup key, Activate fills the data and is
    /// required, GetToolbarElements may be null for no extra toolbar controls, and GetElement
    /// defaults to the main grid.
    /// </summary>
    internal sealed class ViewDefinition
    {
        public ViewKind Kind;
        public string Title;
        public string IconKey;
        public string? ToolTip;
        public Action<NetworkDataView> Activate;
        public Func<NetworkDataView, FrameworkElement[]>? GetToolbarElements;
        public Func<NetworkDataView, FrameworkElement> GetElement = (NetworkDataView a) => a.mainGrid;
    }
}
