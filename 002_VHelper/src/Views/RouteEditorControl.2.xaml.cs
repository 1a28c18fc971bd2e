using MapControl;
using MapControl.UiTools;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using VHelper.Properties;
using Image = System.Windows.Controls.Image;

namespace Views;

public sealed partial class RouteEditorControl : UserControl, IComponentConnector, IStyleConnector
{
	private void HandlePreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (IsFocusMode() && e.Key == Key.Escape && !searchBox.IsKeyboardFocusWithin)
		{
			LeaveFocusMode();
			Focus();
			e.Handled = true;
			return;
		}
		if (IsPlaying() && e.Key == Key.Escape && !searchBox.IsKeyboardFocusWithin)
		{
			StopSimulation();
			Focus();
			e.Handled = true;
			return;
		}
		if (HandleGlobalKey(e) || HandleToolKey(e) || HandlePolygonKey(e) || (activeModeHandler?.OnKeyDown(e) ?? false) || HandleEditKeyDown(e) || HandleDeleteKey(e))
		{
			return;
		}
		if (e.Key == Key.Tab && IsKeyboardFocused && (Keyboard.Modifiers & ~ModifierKeys.Shift) == ModifierKeys.None && hitTester.TryHitCachedVisual((Keyboard.Modifiers & ModifierKeys.Shift) != 0))
		{
			e.Handled = true;
		}
		if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None && !IsTextEditingFocused())
		{
			object target = hitTester.GetRootVisual()?.ReadLocalValue(FrameworkElement.TagProperty);
			if (target == null || target == DependencyProperty.UnsetValue)
			{
				target = GetNetwork2()?.GetRoad(hitTester.GetTicks());
			}
			if (target != null && target != DependencyProperty.UnsetValue)
			{
				itemActivated?.Invoke(this, target);
				e.Handled = true;
			}
		}
	}

	internal void AddSelectionChangedHandler(EventHandler<object> handler)
	{
		EventHandler<object> current = itemActivated;
		EventHandler<object> expected;
		do
		{
			expected = current;
			EventHandler<object> updated = (EventHandler<object>)Delegate.Combine(expected, handler);
			current = Interlocked.CompareExchange(ref itemActivated, updated, expected);
		}
		while (!ReferenceEquals(current, expected));
	}

	internal void RemoveSelectionChangedHandler(EventHandler<object> handler)
	{
		EventHandler<object> current = itemActivated;
		EventHandler<object> expected;
		do
		{
			expected = current;
			EventHandler<object> updated = (EventHandler<object>)Delegate.Remove(expected, handler);
			current = Interlocked.CompareExchange(ref itemActivated, updated, expected);
		}
		while (!ReferenceEquals(current, expected));
	}

	internal void SyncFocusMode()
	{
		if (IsFocusMode())
		{
			LeaveFocusMode();
		}
		else
		{
			EnterFocusMode();
		}
	}

	private static bool IsTextEditingFocused()
	{
		DependencyObject element = Keyboard.FocusedElement as DependencyObject;
		while (element != null)
		{
			if (element is TextBoxBase || element is PasswordBox || element is ComboBox || element is ButtonBase || element is Popup)
			{
				return true;
			}
			DependencyObject parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
			element = parent ?? LogicalTreeHelper.GetParent(element);
		}
		return false;
	}

	private void HandleMapArrowKeys(object sender, KeyEventArgs e)
	{
		if (IsFocusMode() || IsPlaying() || IsTextEditingFocused())
		{
			return;
		}
		Location center = map.Center;
		BoundingBox view = map.ViewRectToBoundingBox(new Rect(0.0, 0.0, map.ActualWidth, map.ActualHeight));
		double halfHeight = (view.South - view.North) / 2.0;
		double halfWidth = (view.East - view.West) / 2.0;
		switch (e.Key)
		{
		case Key.Left:
			map.TargetCenter = new Location(center.Latitude, center.Longitude - halfWidth);
			break;
		case Key.Right:
			map.TargetCenter = new Location(center.Latitude, center.Longitude + halfWidth);
			break;
		case Key.Up:
			map.TargetCenter = new Location(center.Latitude - halfHeight, center.Longitude);
			break;
		case Key.Down:
			map.TargetCenter = new Location(center.Latitude + halfHeight, center.Longitude);
			break;
		case Key.PageUp:
		case Key.Add:
		case Key.OemPlus:
			map.TargetZoomLevel = Math.Floor(map.ZoomLevel + 1.5);
			break;
		case Key.PageDown:
		case Key.Subtract:
		case Key.OemMinus:
			map.TargetZoomLevel = Math.Floor(map.ZoomLevel - 1.5);
			break;
		case Key.Home:
			ZoomToNetwork();
			break;
		default:
			return;
		}
		e.Handled = true;
	}

	private void HandleMouseDownFocus(object sender, MouseButtonEventArgs e)
	{
		if (!searchBox.IsKeyboardFocusWithin)
		{
			Focus();
		}
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "9.0.21.0")]
	public void InitializeComponent()
	{
		if (contentLoaded)
		{
			return;
		}
		contentLoaded = true;
		Uri resourceLocator = new Uri(LocalizedStrings.GetString(1924212254), UriKind.Relative);
		System.Windows.Application.LoadComponent(this, resourceLocator);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "9.0.21.0")]
	internal Delegate CreateHandlerDelegate(Type delegateType, string handler)
	{
		return Delegate.CreateDelegate(delegateType, this, handler);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "9.0.21.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			((RouteEditorControl)target).MouseUp += HandleMouseDownFocus;
			((RouteEditorControl)target).KeyDown += HandleMapArrowKeys;
			((RouteEditorControl)target).PreviewKeyDown += HandlePreviewKeyDown;
			break;
		case 6:
			map = (Map)target;
			map.PreviewMouseLeftButtonDown += OnMapMouseDown;
			map.PreviewMouseLeftButtonUp += OnPreviewMouseDown;
			map.PreviewMouseRightButtonDown += OnMouseMoved;
			map.PreviewMouseRightButtonUp += UpdateCoordinateDisplay;
			map.MouseLeftButtonDown += OnMapDoubleClick;
			map.PreviewMouseMove += UpdateCoordinateDisplay;
			map.MouseLeave += OnMouseLeave;
			map.ManipulationInertiaStarting += OnManipulationInertia;
			map.ViewportChanged += OnViewportChanged;
			break;
		case 7:
			hitTester = (VisualHost)target;
			break;
		case 8:
			backgroundCanvas = (Canvas)target;
			break;
		case 9:
			networkCanvas = (Canvas)target;
			break;
		case 10:
			drawingCanvas = (Canvas)target;
			drawingCanvas.MouseLeftButtonDown += OnLayoutChanged;
			drawingCanvas.MouseMove += OnLayoutChanged;
			drawingCanvas.MouseLeave += OnDecisionRefreshed;
			drawingCanvas.MouseRightButtonDown += OnDecisionRefreshed;
			break;
		case 11:
			viewportCanvas = (Canvas)target;
			break;
		case 12:
			selectionRectangle = (Rectangle)target;
			break;
		case 13:
			toolbarPanel = (StackPanel)target;
			break;
		case 14:
			toolbarBorder = (Border)target;
			break;
		case 15:
			noneOption = (RadioButton)target;
			noneOption.Click += SelectOption;
			break;
		case 16:
			linkGroupPanel = (StackPanel)target;
			break;
		case 17:
			linkConnectorsButton = (RadioButton)target;
			linkConnectorsButton.Click += SelectOption;
			break;
		case 18:
			speedGroupPanel = (StackPanel)target;
			break;
		case 19:
			speedGroupItems = (StackPanel)target;
			break;
		case 20:
			desiredSpeedButton = (RadioButton)target;
			desiredSpeedButton.Click += SelectOption;
			break;
		case 21:
			reducedSpeedButton = (RadioButton)target;
			reducedSpeedButton.Click += SelectOption;
			break;
		case 22:
			conflictAreasButton = (RadioButton)target;
			conflictAreasButton.Click += SelectOption;
			break;
		case 23:
			priorityRulesButton = (RadioButton)target;
			priorityRulesButton.Click += SelectOption;
			break;
		case 24:
			stopSignsButton = (RadioButton)target;
			stopSignsButton.Click += SelectOption;
			break;
		case 25:
			signalHeadsButton = (RadioButton)target;
			signalHeadsButton.Click += SelectOption;
			break;
		case 26:
			detectorsButton = (RadioButton)target;
			detectorsButton.Click += SelectOption;
			break;
		case 27:
			nodeGroupContent = (StackPanel)target;
			break;
		case 28:
			nodeGroupToggle = (ToggleButton)target;
			nodeGroupToggle.Click += OnGroupSelected;
			break;
		case 29:
			nodeGroupIcon = (Image)target;
			break;
		case 30:
			nodeGroupRadio = (ToggleButton)target;
			nodeGroupRadio.Click += OnGroupPopupClosed;
			break;
		case 31:
			routeGroupPanel = (StackPanel)target;
			break;
		case 32:
			routeGroupItems = (StackPanel)target;
			break;
		case 33:
			vehicleInputsButton = (RadioButton)target;
			vehicleInputsButton.Click += SelectOption;
			break;
		case 34:
			routingDecisionsButton = (RadioButton)target;
			routingDecisionsButton.Click += SelectOption;
			break;
		case 35:
			vehicleAttributesButton = (RadioButton)target;
			vehicleAttributesButton.Click += SelectOption;
			break;
		case 36:
			parkingLotsButton = (RadioButton)target;
			parkingLotsButton.Click += SelectOption;
			break;
		case 37:
			busStopsButton = (RadioButton)target;
			busStopsButton.Click += SelectOption;
			break;
		case 38:
			transitLinesButton = (RadioButton)target;
			transitLinesButton.Click += SelectOption;
			break;
		case 39:
			sectionGroupContent = (StackPanel)target;
			break;
		case 40:
			sectionGroupToggle = (ToggleButton)target;
			sectionGroupToggle.Click += OnGroupSelected;
			break;
		case 41:
			sectionGroupIcon = (Image)target;
			break;
		case 42:
			sectionGroupRadio = (ToggleButton)target;
			sectionGroupRadio.Click += OnGroupPopupClosed;
			break;
		case 43:
			measurementGroupPanel = (StackPanel)target;
			break;
		case 44:
			obstacleGroupPanel = (StackPanel)target;
			break;
		case 45:
			nodesButton = (RadioButton)target;
			nodesButton.Click += SelectOption;
			break;
		case 46:
			dataCollectionButton = (RadioButton)target;
			dataCollectionButton.Click += SelectOption;
			break;
		case 47:
			travelTimeMeasurementsButton = (RadioButton)target;
			travelTimeMeasurementsButton.Click += SelectOption;
			break;
		case 48:
			queueCountersButton = (RadioButton)target;
			queueCountersButton.Click += SelectOption;
			break;
		case 49:
			sectionsButton = (RadioButton)target;
			sectionsButton.Click += SelectOption;
			break;
		case 50:
			obstacleGroupContent = (StackPanel)target;
			break;
		case 51:
			obstacleGroupToggle = (ToggleButton)target;
			obstacleGroupToggle.Click += OnGroupSelected;
			break;
		case 52:
			obstacleGroupIcon = (Image)target;
			break;
		case 53:
			obstacleGroupRadio = (ToggleButton)target;
			obstacleGroupRadio.Click += OnGroupPopupClosed;
			break;
		case 54:
			markingGroupPanel = (StackPanel)target;
			break;
		case 55:
			layerGroupPanel = (StackPanel)target;
			break;
		case 56:
			pavementMarkingsButton = (RadioButton)target;
			pavementMarkingsButton.Click += SelectOption;
			break;
		case 57:
			obstaclesButton = (RadioButton)target;
			obstaclesButton.Click += SelectOption;
			break;
		case 58:
			layerGroupContent = (StackPanel)target;
			break;
		case 59:
			layerGroupToggle = (ToggleButton)target;
			layerGroupToggle.Click += OnGroupSelected;
			break;
		case 60:
			layerGroupIcon = (Image)target;
			break;
		case 61:
			layerGroupRadio = (ToggleButton)target;
			layerGroupRadio.Click += OnGroupPopupClosed;
			break;
		case 62:
			modePanel = (StackPanel)target;
			break;
		case 63:
			labelsToggle = (ToggleButton)target;
			labelsToggle.Click += OnModeToggleClick;
			break;
		case 64:
			gridToggle = (ToggleButton)target;
			gridToggle.Click += OnModeToggleClick;
			break;
		case 65:
			areaModeToggle = (ToggleButton)target;
			areaModeToggle.Click += OnModeToggleClick;
			break;
		case 66:
			optionsToggle = (ToggleButton)target;
			optionsToggle.Click += OnMapLayerChanged;
			break;
		case 67:
			optionPopup = (Popup)target;
			break;
		case 68:
			optionPopupTitle = (TextBlock)target;
			break;
		case 69:
			optionList = (ItemsControl)target;
			break;
		case 70:
			detailsBorder = (Border)target;
			break;
		case 71:
			detailsIcon = (Image)target;
			break;
		case 72:
			detailsText = (TextBlock)target;
			break;
		case 73:
			detailsSubtitle = (TextBlock)target;
			break;
		case 74:
			detailsPanel = (StackPanel)target;
			break;
		case 75:
			searchBorder = (Border)target;
			break;
		case 76:
			searchBox = (TextBox)target;
			searchBox.TextChanged += OnSearchTextChanged;
			searchBox.KeyDown += OnKeyDownAsync;
			break;
		case 77:
			searchButton = (System.Windows.Controls.Button)target;
			searchButton.Click += HandleAsyncClick;
			break;
		case 78:
			resultMessage = (TextBlock)target;
			break;
		case 79:
			resultsScroller = (ScrollViewer)target;
			break;
		case 80:
			resultsPanel = (StackPanel)target;
			break;
		case 81:
			coordinateText = (CoordinateTextBlock)target;
			break;
		case 82:
			mapToolsPanel = (StackPanel)target;
			break;
		case 83:
			lockToggle = (ToggleButton)target;
			lockToggle.Checked += OnLayerMenuClosed;
			lockToggle.Unchecked += OnLayerMenuOpened;
			break;
		case 84:
			mapLayersMenu = (MapLayersMenuButton)target;
			mapLayersMenu.MapLayerChanged += OnMapLayerChanged;
			break;
		case 85:
			mapScale = (MapScale)target;
			break;
		case 86:
			groupsToggle = (ToggleButton)target;
			groupsToggle.Click += OnGroupsToggleClicked;
			break;
		case 87:
			groupsPopup = (Popup)target;
			break;
		case 88:
			groupsList = (ItemsControl)target;
			break;
		case 89:
			((System.Windows.Controls.Button)target).Click += ResetHeading;
			break;
		case 90:
			mapHost = (Canvas)target;
			break;
		case 91:
			InfoBorder = (Border)target;
			break;
		case 92:
			LinkTitleText = (TextBlock)target;
			break;
		case 93:
			LinkTypeText = (TextBlock)target;
			break;
		case 94:
			CountText = (TextBlock)target;
			break;
		case 95:
			LinkLabelText = (TextBlock)target;
			break;
		case 96:
			LinkLengthText = (TextBlock)target;
			break;
		case 97:
			DetailTitleText = (TextBlock)target;
			break;
		case 98:
			DetailValueText = (TextBlock)target;
			break;
		case 99:
			overlayCanvas = (Canvas)target;
			break;
		case 100:
			detailsPopup = (Border)target;
			break;
		case 101:
			detailsTitle = (TextBlock)target;
			break;
		case 102:
			conflictsLabel = (TextBlock)target;
			break;
		case 103:
			detailsList = (ItemsControl)target;
			break;
		case 104:
			detailsNote = (TextBlock)target;
			break;
		case 105:
			warningBorder = (Border)target;
			break;
		case 106:
			warningText = (TextBlock)target;
			break;
		case 107:
			confirmButton = (System.Windows.Controls.Button)target;
			confirmButton.Click += OnLayoutChanged;
			break;
		case 108:
			((System.Windows.Controls.Button)target).Click += OnDecisionRefreshed;
			break;
		case 109:
			legendBorder = (Border)target;
			break;
		case 110:
			legendPanel = (StackPanel)target;
			break;
		case 111:
			statusBorder = (Border)target;
			break;
		case 112:
			tooltipTitle = (TextBlock)target;
			break;
		case 113:
			NodeSubtitleText = (TextBlock)target;
			break;
		case 114:
			statusText = (TextBlock)target;
			break;
		case 115:
			statusPanel = (StackPanel)target;
			break;
		case 116:
			((System.Windows.Controls.Button)target).Click += OnZoomInClick;
			break;
		case 117:
			((System.Windows.Controls.Button)target).Click += OnZoomOutClick;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "9.0.21.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IStyleConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 2:
			((System.Windows.Controls.Button)target).Click += OnExpanderClicked;
			break;
		case 3:
			((System.Windows.Controls.Button)target).Click += OnOptionPopupClosed;
			break;
		case 4:
			((System.Windows.Controls.Button)target).Click += OnCancelClicked;
			break;
		case 5:
			((System.Windows.Controls.Button)target).Click += OnConfirmClicked;
			break;
		}
	}

	private bool HasRoad(long roadId)
	{
		return GetNetwork2().GetRoad(roadId) != null;
	}

	private int GetRoadSortKey(RoadRef zeventModifier)
	{
		return (zeventModifier.ID == conflictAreaId) ? 0 : 1;
	}

	private void OnMapSizeChanged(object sender, SizeChangedEventArgs e)
	{
		UpdateViewportItems();
	}

	private void OnCloseClicked(object sender, RoutedEventArgs e)
	{
		LeaveFocusMode();
	}

	private void OnLoaded2(object sender, RoutedEventArgs e)
	{
		AppEvents.RemoveChangedHandler(OnLayoutChanged);
		AppEvents.AddChangedHandler(OnLayoutChanged);
		if (IsConnectorActive())
		{
			OnLayoutChanged(this, EventArgs.Empty);
		}
	}

	private void OnUnloaded(object sender, RoutedEventArgs e)
	{
		AppEvents.RemoveChangedHandler(OnLayoutChanged);
	}

	internal BoundingBox GetViewBoundingBox()
	{
		if (map.ActualWidth <= 0.0 || map.ActualHeight <= 0.0)
		{
			return null;
		}
		return map.ViewRectToBoundingBox(new Rect(0.0, 0.0, map.ActualWidth, map.ActualHeight));
	}

	private void OnViewportChanged(object sender, ViewportChangedEventArgs e)
	{
		RedrawOverlay();
		UpdateViewportItems();
		BoundingBox view = GetViewBoundingBox();
		if (IsOverlayVisible() && view != null)
		{
			Settings.Default.ViewPortWest = view.West;
			Settings.Default.ViewPortEast = view.East;
			Settings.Default.ViewPortSouth = view.South;
			Settings.Default.ViewPortNorth = view.North;
		}
		if (!suppressViewEvents)
		{
			viewportChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	private Point? TryGetMapPoint(Point zLocation)
	{
		Point Result;
		return hitTester.TryMapToContentRaw(zLocation, out Result) ? new Point?(Result) : ((Point?)null);
	}

	private void OnRefreshTick(object sender, EventArgs mouseEventArgs)
	{
		RefreshChecks();
	}

	private void OnMenuHoverExpired(object sender, EventArgs mouseEventArgs)
	{
		lastToggleTime = DateTime.UtcNow;
		groupsToggle.IsChecked = false;
	}

	private void OnLayerHoverExpired(object sender, EventArgs mouseEventArgs)
	{
		lastGroupCloseTime = DateTime.UtcNow;
		if (activeGroup != null)
		{
			activeGroup.LayerCheck.IsChecked = false;
		}
	}

	private void OnOverlaySizeChanged(object sender, SizeChangedEventArgs e)
	{
		ArrangeLayout();
	}

	private void OnLayoutSizeChanged(object sender, SizeChangedEventArgs e)
	{
		ArrangeLayout();
	}

	private void OnPanelSizeChanged(object sender, SizeChangedEventArgs e)
	{
		ArrangeLayout();
	}

	private void OnDependencyChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		ArrangeLayout();
	}

	private void OnLayerPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		ArrangeLayout();
	}

	private void OnRoutedRefresh(object sender, RoutedEventArgs e)
	{
		ArrangeLayout();
	}

	private void RefreshMapState()
	{
		ToggleEditMode();
		RedrawOverlay();
	}

	private void OnMapCanvasResized(object sender, SizeChangedEventArgs e)
	{
		RedrawOverlay();
	}

	private void OnExportClicked(object sender, RoutedEventArgs e)
	{
		GetUiScheduler().Run();
	}

	private TreeNodeItem CreateNodeWithFilter(RoadEntry entry, int depth)
	{
		return CreateOptionNode(entry, depth > 0 && expandableTypes.Contains(entry.Type));
	}

	private TreeNodeItem CreateNode(RoadEntry entry)
	{
		return this.CreateOptionNode(entry, false);
	}

	private Tuple<RoadElement, double, double, int> CreateRoadPositionTuple(RoadPosition position)
	{
		return Tuple.Create(GetNetwork2().GetRoad(position.LinkID), position.Position, position.Length, position.LaneID);
	}

	private void OnResetClicked(object sender, RoutedEventArgs e)
	{
		StopSimulation();
	}

	private void ReleasePendingDrag()
	{
		if (map.IsMouseCaptured)
		{
			return;
		}
		InitializeViewState();
		if (middleDragStart.HasValue)
		{
			EndMiddleDrag();
		}
	}

	private sealed class RoadLookupClosure<T> where T : class
	{
		public Func<T, T> Resolve;

		public T Source;

		public Func<T, RoutePlanResult> SegmentSelector;

		public Func<T, long> IdSelector;

		internal Tuple<RoutePlanResult, long> Build()
		{
			T obj = Resolve.Invoke(Source);
			Tuple<RoutePlanResult, long> result;
			if (obj == null)
			{
				result = null;
			}
			else
			{
				Tuple<RoutePlanResult, long> tuple = Tuple.Create(SegmentSelector(obj), IdSelector(obj));
				result = tuple;
			}
			return result;
		}
	}

	private sealed class RouteRequestContext
	{
		public RouteEditorControl Owner;

		public NetworkEditor.RouteOptions Request;

		public NetworkEditor Builder;

		public IList<Point> Points;

		internal void Execute()
		{
			NetworkEditor.RouteOptions canProhibit;
			try
			{
				canProhibit = Owner.GetSectionBuilder().Invoke(Request, null);
			}
			finally
			{
				Owner.pendingRequest = null;
				Owner.RefreshView();
			}
			if (canProhibit == null)
			{
				Owner.RaiseMessage(LocalizedStrings.GetString(1924201385));
			}
			else
			{
				Owner.ReportSectionResult(Builder.BuildSection(Points, canProhibit));
			}
		}
	}

	private sealed class LayerMenuState
	{
		public string LayerName;

		public FrameworkElement LayerRoot;

		public FrameworkElement LayerHost;

		public ToggleButton LayerToggle;

		public Image LayerIcon;

		public ToggleButton LayerCheck;

		public List<RadioButton> LayerOptions;

		public RadioButton DefaultOption;

		public RadioButton AlternateOption;

		public List<TreeNodeItem> Nodes = new List<TreeNodeItem>();
	}

	private sealed class DistanceFilter
	{
		public int TargetIndex;

		public LinkPosition Measure;

		internal bool IsInRange(Tuple<int, double, double> range)
		{
			return range.Item1 == TargetIndex && Measure.Distance >= range.Item2 - 0.2 && Measure.Distance <= range.Item3 + 0.2;
		}
	}

	private sealed class ListBinder
	{
		public List<TreeNodeItem> TreeItems;

		public EventHandler CollapseHandler;

		internal void CollapseAll(object sender, EventArgs e)
		{
			foreach (TreeNodeItem item in TreeItems.Where((TreeNodeItem z) => z != sender))
			{
				item.IsExpanded = false;
			}
		}
	}

	private sealed partial class LinkEditMode : ComponentBinder
	{
		internal override bool AllowsSelection()
		{
			return false;
		}

		public LinkEditMode(RouteEditorControl parent, LayerInfo pavement, RadioButton rb_biking)
			: base(parent, pavement, rb_biking)
		{
		}

		internal override bool IsExclusive()
		{
			return true;
		}
	}
}
