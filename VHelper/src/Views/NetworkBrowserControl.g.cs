using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using ActiproSoftware.Windows.Controls;

namespace Views;

public sealed partial class NetworkBrowserControl : UserControl, IComponentConnector, IStyleConnector
{

	private void RefreshRowDefaults(DataGridCellEditEndingEventArgs e)
	{
		ApplyBulkEdit(e, GetCurrentEditor().Handler.doubleStep2, false, null);
	}

	private void ValidateEditedCell(DataGridCellEditEndingEventArgs e)
	{
		ApplyToSelectedRows(e, TryApplyInteger);
	}

	private void TryApplyInteger(List<long> ids, string text)
	{
		DetectorSelection selection = new DetectorSelection();
		selection.LinkIds = ids;
		if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out selection.Index))
		{
			RaiseStatusMessage(LocalizedStrings.GetString(1924313857));
			return;
		}
		selection.Owner = GetCurrentEditor().Handler;
		if (selection.Owner.intStep != null)
		{
			RunOnDispatcher(selection.BuildDetectorSelection);
		}
	}

	private IEnumerable GetSortedRoutes(object item)
	{
		DecisionMatchScope scope = new DecisionMatchScope();
		scope.owner = this;
		scope.stop = (RoutingDecision)item;
		return Enumerable.OrderBy(Enumerable.Where(scope.stop.Routes.Values, scope.MatchesStop), (DelegateCache.NodeIdLong ?? (DelegateCache.NodeIdLong = DelegateCache.Instance.GetNumber)));
	}

	private void ExecuteRowCommand(object sender, ExecutedRoutedEventArgs e)
	{
		CopyGridToClipboard((DataGrid)sender, true);
		e.Handled = true;
	}

	private Button GetRunButton()
	{
		return ApplyDecisionsButton;
	}

	private void ApplyPrimaryAction()
	{
		RaiseRoutedEvent(deleteInputRequested);
	}

	private Button GetScenarioButton()
	{
		return DeleteDecisionButton;
	}

	private void ApplySecondaryAction()
	{
		RaiseRoutedEvent(deleteDecisionRequested);
	}

	private void RaiseCorridorSelected(object sender, RoutedEventArgs e)
	{
		if (((ItemsGrid.SelectedItem as VHelper.CorridorODZoneBrowserRow) is VHelper.CorridorODZoneBrowserRow rowToOpen))
		{
			rowActivated?.Invoke(this, new ItemEventArgs3(NetworkObjectKind.CorridorODZones, rowToOpen));
		}
	}

	private void UpdateCorridorVisibility(object sender, RoutedEventArgs e)
	{
		bool flag = currentEditorKey == NetworkObjectKind.CorridorODZones;
		extraMenuItem.Visibility = ((!flag) ? Visibility.Collapsed : Visibility.Visible);
		extraMenuSeparator.Visibility = extraMenuItem.Visibility;
		extraMenuItem.IsEnabled = flag && ItemsGrid.SelectedItems.Count == 1;
	}

	private void ResetCorridorView()
	{
		corridorLoaded = false;
		if (currentEditorKey == NetworkObjectKind.CorridorODZones)
		{
			SwitchMode(NetworkObjectKind.CorridorODZones);
		}
	}

	private IEnumerable<VHelper.VISSIMSignalController> GetSignalControllers()
	{
		return ((network != null) ? Enumerable.OrderBy(network.SignalControllers.Values, (DelegateCache.SignalControllerKeyA ?? (DelegateCache.SignalControllerKeyA = DelegateCache.Instance.GetNumber))) : Enumerable.Empty<VHelper.VISSIMSignalController>()).ToList();
	}

	private void OnVehicleInputsLoaded(IList<VHelper.TrafficCompositionBrowserRow> rows)
	{
		compositionFlowBinder.UpdateItems(rows);
	}

	private void ApplyConnectorName(RoadElement road, List<long> ids, DataGridCellEditEndingEventArgs e)
	{
		LinkIdFilter filter = new LinkIdFilter();
		filter.LinkIds = ids;
		filter.NameFilter = ((TextBox)e.EditingElement).Text;
		if (filter.LinkIds.Count > 1 || (filter.NameFilter.Trim() != (road.Name ?? string.Empty)))
		{
			RunOnDispatcher(filter.BuildNamedSelection);
		}
	}

	private DataGridColumn CreateNameColumn()
	{
		DataGridTextColumn obj = new DataGridTextColumn
		{
			Width = 175.0,
			SortMemberPath = LocalizedStrings.GetString(1924310582)
		};
		dynamicColumn = obj;
		UpdateVolumeHeader(hideVolumes);
		return dynamicColumn;
	}

	private void ApplyLinkTypeEdit(RoadElement road, List<long> ids, DataGridCellEditEndingEventArgs e)
	{
		LinkTypeEditState state = new LinkTypeEditState();
		state.Keys = ids;
		if ((e.EditingElement as ComboBox)?.SelectedValue is int value)
		{
			state.Value = value;
			if (state.Keys.Count > 1 || (state.Value != road.LinkBehaviorTypeID))
			{
				RunOnDispatcher(state.BuildLongListInt);
			}
		}
	}

	private void ApplyDisplayTypeEdit(RoadElement road, List<long> ids, DataGridCellEditEndingEventArgs e)
	{
		DisplayTypeEditState state = new DisplayTypeEditState();
		state.Ids = ids;
		if ((e.EditingElement as ComboBox)?.SelectedValue is int value)
		{
			state.TypeId = value;
			if (state.Ids.Count > 1 || (state.TypeId != road.DisplayTypeID))
			{
				RunOnDispatcher(state.ResolveIdList);
			}
		}
	}

	private int GetPrecision()
	{
		return GetDistanceUnitIndex();
	}

	private DataGridColumn CreateDistanceColumn()
	{
		return new DataGridTextColumn
		{
			Header = (LocalizedStrings.GetString(1924313941) + GetDistanceUnitLabel() + LocalizedStrings.GetString(1924536465)),
			Binding = new Binding(LocalizedStrings.GetString(1924313928))
			{
				Mode = BindingMode.TwoWay,
				Converter = GetContextMenuFactory(),
				ConverterParameter = LocalizedStrings.GetString(1924566194)
			},
			Width = 150.0,
			SortMemberPath = LocalizedStrings.GetString(1924313928)
		};
	}

	private void ApplyLaneChangeDistance(RoadElement road, List<long> ids, DataGridCellEditEndingEventArgs e)
	{
		DistanceEditState state = new DistanceEditState();
		state.Keys = ids;
		string text = ((TextBox)e.EditingElement).Text.Trim();
		if (!TryParseNumber(text, out var value))
		{
			RaiseStatusMessage(LocalizedStrings.GetString(1924314282) + GetDistanceUnitLabel() + LocalizedStrings.GetString(1924545334));
		}
		else if ((state.Keys.Count != 1) || !(text == (string)GetContextMenuFactory().Convert(road.ConnectorLaneChangeDistance, typeof(string), LocalizedStrings.GetString(1924566194), CultureInfo.CurrentCulture)))
		{
			state.Ratio = UnitConverter.ToMetersIfImperial(value, GetDistanceUnitIndex());
			if (state.Keys.Count > 1 || (Math.Abs(state.Ratio - road.LaneChangeDistance) > 1E-06))
			{
				RunOnDispatcher(state.BuildDistanceUpdate);
			}
		}
	}


	private void ApplyDistributionEdit(RoadElement road, List<long> ids, DataGridCellEditEndingEventArgs e)
	{
		DistributionEditState state = new DistributionEditState();
		state.LinkIds = ids;
		if ((e.EditingElement as ComboBox)?.SelectedValue is int value)
		{
			state.Index = value;
			if (state.LinkIds.Count > 1 || (state.Index != road.LaneChangeDistanceDistributionID))
			{
				RunOnDispatcher(state.BuildDistributionUpdate);
			}
		}
	}

	private void AddColumn(string header, string bindingPath, double width, string format)
	{
		ConflictMarkersGrid.Columns.Add(GridColumnFactory2.CreateTextColumn(header, bindingPath, width, format, null, DataGridLengthUnitType.Pixel));
	}

	private void AddSimpleColumn(string header, string bindingPath, double width)
	{
		ConflictMarkersGrid.Columns.Add(GridColumnFactory2.CreateCheckBoxColumn(header, bindingPath, width));
	}

	private void OnConflictSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (((ConflictMarkersGrid.SelectedItem as VHelper.VISSIMConflictMarker) is VHelper.VISSIMConflictMarker selectedItem))
		{
			conflictMarkerSelected?.Invoke(this, selectedItem);
		}
	}


	private void ApplyLevelEdit(RoadElement road, List<long> ids, DataGridCellEditEndingEventArgs e)
	{
		LevelEditState state = new LevelEditState();
		state.Keys = ids;
		state.Text = (e.EditingElement as ComboBox)?.SelectedValue as string;
		if (state.Text != null && (state.Keys.Count > 1 || (state.Text != road.Level)))
		{
			RunOnDispatcher(state.BuildLongList);
		}
	}
}
