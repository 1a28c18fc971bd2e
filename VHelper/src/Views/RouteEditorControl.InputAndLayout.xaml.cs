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
		if (IsMeasuring() && e.Key == Key.Escape && !searchBox.IsKeyboardFocusWithin)
		{
			StopMeasuring();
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
		if (HandleDetailsKeyDown(e) || CancelLinkDrawingOnEscape(e) || HandlePolygonKey(e) || (activeModeHandler?.OnKeyDown(e) ?? false) || HandleEditKeyDown(e) || HandleDeleteKey(e))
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
		if (IsMeasuring())
		{
			StopMeasuring();
		}
		else
		{
			StartMeasuring();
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
		if (IsMeasuring() || IsPlaying() || IsTextEditingFocused())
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
			map.TargetZoomLevel = Math.Ceiling(map.ZoomLevel - 1.5);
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
		DrawMeasurePath();
	}

	private void OnCloseClicked(object sender, RoutedEventArgs e)
	{
		StopMeasuring();
	}

	private void OnLoaded2(object sender, RoutedEventArgs e)
	{
		AppState.RemoveChangedHandler(OnLayoutChanged);
		AppState.AddChangedHandler(OnLayoutChanged);
		if (IsConnectorActive())
		{
			OnLayoutChanged(this, EventArgs.Empty);
		}
	}

	private void OnUnloaded(object sender, RoutedEventArgs e)
	{
		AppState.RemoveChangedHandler(OnLayoutChanged);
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
		DrawMeasurePath();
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
		return hitTester.TryMapToContentRaw(zLocation, out Result) ? new Point?(Result) : null;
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
		lastGroupTime = DateTime.UtcNow;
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
		this.GetUiScheduler().CancelDrawing();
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

		private void ClearActiveIndex()
		{
			view.editState.targetIndex = -1;
		}
	}
}
