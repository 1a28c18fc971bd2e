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
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "9.0.21.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int a, object b)
	{
		switch (a)
		{
			case 1:
				Root = (NetworkBrowserControl)b;
				break;
			case 2:
				FilterPopupButton = (PopupButton)b;
				FilterPopupButton.PopupOpened += new RoutedEventHandler(OnReset);
				break;
			case 3:
				FilterIcon = (Image)b;
				break;
			case 4:
				FilterText = (TextBlock)b;
				break;
			case 5:
				SearchBox = (TextBox)b;
				SearchBox.TextChanged += OnSearchTextChanged;
				SearchBox.PreviewKeyDown += OnSearchKeyDown;
				break;
			case 6:
				ResultList = (ListBox)b;
				ResultList.SelectionChanged += OnResultSelectionChanged;
				break;
			case 7:
				DeleteInputButton = (Button)b;
				DeleteInputButton.Click += OnDeleteInputClicked;
				break;
			case 8:
				DeleteButton = (Button)b;
				DeleteButton.Click += OnDeleteClicked;
				break;
			case 9:
				OptionsPopupButton = (PopupButton)b;
				break;
			case 10:
				PlaceholderText = (TextBlock)b;
				break;
			case 11:
				FilterBox = (TextBox)b;
				FilterBox.PreviewKeyDown += OnApplyFilterKeyDown;
				break;
			case 12:
				FilterBoxIcon = (Image)b;
				break;
			case 13:
				ApplyFilterButton = (Button)b;
				ApplyFilterButton.Click += OnApplyFilterClicked;
				break;
			case 14:
				ClearFilterButton = (Button)b;
				ClearFilterButton.Click += OnClearFilterClicked;
				break;
			case 15:
				MenuButton = (Button)b;
				MenuButton.Click += OnMenuButtonClicked;
				break;
			case 16:
				CopyButton = (Button)b;
				CopyButton.Click += OnCopyClicked;
				break;
			case 17:
				CountText = (TextBlock)b;
				break;
			case 18:
				ExpandButton = (Button)b;
				ExpandButton.Click += OnToggleExpandClicked;
				break;
			case 19:
				NewSectionBorder = (Border)b;
				break;
			case 20:
				((Button)b).Click += OnNewClicked;
				break;
			case 21:
				OpenButton = (Button)b;
				OpenButton.Click += OnOpenClicked;
				break;
			case 22:
				RefreshButton = (Button)b;
				RefreshButton.Click += OnRefreshClicked;
				break;
			case 23:
				((Button)b).Click += OnShowClicked;
				break;
			case 24:
				TravelTimeCheckBox = (CheckBox)b;
				TravelTimeCheckBox.Checked += OnTravelTimeClicked;
				TravelTimeCheckBox.Unchecked += OnTravelTimeClicked;
				break;
			case 25:
				ImportBorder = (Border)b;
				break;
			case 26:
				((Button)b).Click += OnImportClicked;
				break;
			case 27:
				SaveButton = (Button)b;
				SaveButton.Click += OnSaveClicked;
				break;
			case 28:
				CloseBorder = (Border)b;
				break;
			case 29:
				((Button)b).Click += OnCloseClicked;
				break;
			case 30:
				PrintBorder = (Border)b;
				break;
			case 31:
				PrintButton = (Button)b;
				PrintButton.Click += OnPrintClicked;
				break;
			case 32:
				CompleteBorder = (Border)b;
				break;
			case 33:
				((CheckBox)b).Checked += OnCompleteClicked;
				((CheckBox)b).Unchecked += OnCompleteClicked;
				break;
			case 34:
				EditSectionBorder = (Border)b;
				break;
			case 35:
				EditSectionButton = (Button)b;
				EditSectionButton.Click += OnApplyClicked;
				break;
			case 36:
				EditSectionCheckBox = (CheckBox)b;
				break;
			case 37:
				EditSectionText = (TextBlock)b;
				break;
			case 38:
				FirstValueBorder = (Border)b;
				break;
			case 39:
				FirstNumberBox = (NumTextBox.NumTextBox)b;
				break;
			case 40:
				FirstIncreaseButton = (Button)b;
				break;
			case 41:
				FirstDecreaseButton = (Button)b;
				break;
			case 42:
				FirstValueText = (TextBlock)b;
				break;
			case 43:
				EditBorder = (Border)b;
				break;
			case 44:
				((Button)b).Click += OnEditClicked;
				break;
			case 45:
				DtaPathsCheckBox = (CheckBox)b;
				DtaPathsCheckBox.Checked += OnDtaPathsClicked;
				DtaPathsCheckBox.Unchecked += OnDtaPathsClicked;
				break;
			case 46:
				SecondNumberBox = (NumTextBox.NumTextBox)b;
				break;
			case 47:
				SecondIncreaseButton = (Button)b;
				break;
			case 48:
				SecondDecreaseButton = (Button)b;
				break;
			case 49:
				SecondValueText = (TextBlock)b;
				break;
			case 50:
				MainGrid = (Grid)b;
				break;
			case 51:
				LeftColumn = (ColumnDefinition)b;
				break;
			case 52:
				SplitterColumn = (ColumnDefinition)b;
				break;
			case 53:
				RightColumn = (ColumnDefinition)b;
				break;
			case 54:
				ItemsGrid = (DataGrid)b;
				ItemsGrid.SelectionChanged += OnScopeSelectionChanged;
				ItemsGrid.MouseDoubleClick += OnImportedRowMouseDown;
				break;
			case 55:
				MainSplitter = (GridSplitter)b;
				break;
			case 56:
				DetailPanel = (Grid)b;
				break;
			case 57:
				ConfirmButton = (Button)b;
				ConfirmButton.Click += OnApplyClick;
				break;
			case 58:
				ApplyButton = (Button)b;
				ApplyButton.Click += OnRequestConflicts;
				break;
			case 59:
				ContextMenuButton = (Button)b;
				ContextMenuButton.Click += OnContextMenuOpened;
				break;
			case 60:
				SummaryText = (TextBlock)b;
				break;
			case 61:
				PriorityGrid = (DataGrid)b;
				break;
			case 62:
				PriorityFromColumn = (DataGridComboBoxColumn)b;
				break;
			case 63:
				PriorityToColumn = (DataGridComboBoxColumn)b;
				break;
			case 64:
				PriorityValueColumn = (DataGridTextColumn)b;
				break;
			case 65:
				PriorityColumn1 = (DataGridTemplateColumn)b;
				break;
			case 67:
				PriorityColumn2 = (DataGridTemplateColumn)b;
				break;
			case 69:
				PriorityColumn3 = (DataGridTemplateColumn)b;
				break;
			case 71:
				PriorityColumn4 = (DataGridTemplateColumn)b;
				break;
			case 73:
				PriorityColumn5 = (DataGridTemplateColumn)b;
				break;
			case 75:
				PriorityPanel = (Grid)b;
				break;
			case 76:
				PriorityText = (TextBlock)b;
				break;
			case 77:
				ConflictMarkersGrid = (DataGrid)b;
				break;
			case 78:
				ConflictText = (TextBlock)b;
				break;
			case 79:
				ConflictPanel = (StackPanel)b;
				break;
			case 80:
				ConflictHintText = (TextBlock)b;
				break;
			case 81:
				ConflictLinkText = (TextBlock)b;
				break;
			case 82:
				((Hyperlink)b).Click += OnClearFilterClicked;
				break;
			case 83:
				MatrixPanel = (Grid)b;
				break;
			case 84:
				MatrixSelector = (ComboBox)b;
				MatrixSelector.SelectionChanged += OnMatrixSelectionChanged;
				break;
			case 85:
				MatrixText = (TextBlock)b;
				break;
			case 86:
				MatrixGrid = (DataGrid)b;
				MatrixGrid.CurrentCellChanged += OnMatrixCellChanged;
				break;
			case 87:
				RoutingPanel = (Grid)b;
				break;
			case 88:
				RoutingTypeSelector = (ComboBox)b;
				RoutingTypeSelector.SelectionChanged += OnRoutingTypeChanged;
				break;
			case 89:
				RoutingTypeText = (TextBlock)b;
				break;
			case 90:
				DetailsToggle = (ToggleButton)b;
				DetailsToggle.Checked += UpdateDetailsVisibility;
				DetailsToggle.Unchecked += UpdateDetailsVisibility;
				break;
			case 91:
				DecisionCountText = (TextBlock)b;
				break;
			case 92:
				AddAllButton = (Button)b;
				AddAllButton.Click += OnAddDecisionClicked;
				break;
			case 93:
				ApplyDecisionsButton = (Button)b;
				ApplyDecisionsButton.Click += OnDeleteSelectedClicked;
				break;
			case 94:
				DetailsBorder = (Border)b;
				break;
			case 95:
				ValueBox = (NumTextBox.NumTextBox)b;
				((TextBoxBase)ValueBox).TextChanged += OnValueTextChanged;
				break;
			case 96:
				ApplyValueFilterButton = (Button)b;
				ApplyValueFilterButton.Click += OnFilterApplied;
				break;
			case 97:
				ClearValueFilterButton = (Button)b;
				ClearValueFilterButton.Click += OnFilterCleared;
				break;
			case 98:
				SecondValueBox = (NumTextBox.NumTextBox)b;
				((TextBoxBase)SecondValueBox).TextChanged += OnValueTextChanged;
				break;
			case 99:
				RoutingDecisionsText = (TextBlock)b;
				break;
			case 100:
				MoveUpButton = (Button)b;
				MoveUpButton.Click += OnEditDecisionClicked;
				break;
			case 101:
				MoveButton = (Button)b;
				MoveButton.Click += OnCopyClicked2;
				break;
			case 102:
				RoutingDecisionsGrid = (DataGrid)b;
				RoutingDecisionsGrid.BeginningEdit += CancelNonEditableRouteEdit;
				RoutingDecisionsGrid.CellEditEnding += OnLabelCellEdited;
				RoutingDecisionsGrid.SelectionChanged += OnRoutingDecisionSelectionChanged;
				RoutingDecisionsGrid.PreviewKeyDown += OnDeleteInputKeyDown;
				RoutingDecisionsGrid.MouseDoubleClick += OnRoutingDecisionsMouseDown;
				break;
			case 103:
				decisionNameColumn = (DataGridTextColumn)b;
				break;
			case 106:
				RoutingDecisionsHeader = (TextBlock)b;
				break;
			case 107:
				((ToggleButton)((ToggleSwitch)b)).Checked += OnResetClicked;
				((ToggleButton)((ToggleSwitch)b)).Unchecked += OnResetClicked;
				break;
			case 108:
				DeleteDecisionButton = (Button)b;
				DeleteDecisionButton.Click += OnDeleteDecisionClicked;
				break;
			case 109:
				RoutesText = (TextBlock)b;
				break;
			case 110:
				CompositionGrid = (DataGrid)b;
				CompositionGrid.BeginningEdit += CancelRouteEdit;
				CompositionGrid.CellEditEnding += OnRouteCellEdited;
				CompositionGrid.SelectionChanged += OnDecisionsSelectionChanged;
				CompositionGrid.PreviewKeyDown += OnDeleteDecisionKeyDown;
				CompositionGrid.MouseDoubleClick += OnRoutingTurnsMouseDown;
				break;
			case 111:
				pathColumn = (DataGridTextColumn)b;
				break;
			case 112:
				routeNameColumn = (DataGridTextColumn)b;
				break;
			case 113:
				routeFlowColumn = (DataGridTextColumn)b;
				break;
			case 114:
				InputsText = (TextBlock)b;
				break;
			case 115:
				InputsFilterBox = (TextBox)b;
				break;
			case 116:
				InputsPanel = (Grid)b;
				break;
			case 117:
				vehicleGroupLabel = (TextBlock)b;
				break;
			case 118:
				VehicleInputsGrid = (DataGrid)b;
				VehicleInputsGrid.SelectionChanged += OnVehicleInputSelectionChanged;
				VehicleInputsGrid.MouseDoubleClick += OnVehicleInputsMouseDown;
				break;
			case 119:
				vehicleGroupNameColumn = (DataGridTextColumn)b;
				break;
			case 120:
				vehicleIntervalLabel = (TextBlock)b;
				break;
			case 121:
				vehicleIntervalCountLabel = (TextBlock)b;
				break;
			case 122:
				VehicleIntervalsGrid = (DataGrid)b;
				VehicleIntervalsGrid.MouseDoubleClick += OnVehicleIntervalsMouseDown;
				break;
			case 123:
				componentColumn = (DataGridTextColumn)b;
				break;
			case 124:
				intervalColumn = (DataGridTextColumn)b;
				break;
			case 125:
				compositionColumn = (DataGridComboBoxColumn)b;
				break;
			case 126:
				CompositionPanel = (Grid)b;
				break;
			case 127:
				compositionLabel = (TextBlock)b;
				break;
			case 128:
				TrafficCompositionsGrid = (DataGrid)b;
				TrafficCompositionsGrid.SelectionChanged += OnCompositionSelectionChanged;
				break;
			case 129:
				compositionFlowLabel = (TextBlock)b;
				break;
			case 130:
				compositionFlowText = (TextBlock)b;
				break;
			case 131:
				compositionFlowGrid = (DataGrid)b;
				break;
			case 132:
				flowColumn = (DataGridTextColumn)b;
				break;
			case 133:
				SignalPanel = (Grid)b;
				break;
			case 134:
				ExportButton = (Button)b;
				ExportButton.Click += OnExportClicked;
				break;
			case 135:
				signalControllerLabel = (TextBlock)b;
				break;
			case 136:
				SectionsGrid = (DataGrid)b;
				SectionsGrid.SelectionChanged += OnSectionsSelectionChanged;
				break;
			case 137:
				SectionsText = (TextBlock)b;
				break;
			case 138:
				detailGrid = (DataGrid)b;
				break;
			case 139:
				DetailText = (TextBlock)b;
				break;
			case 140:
				SignalControllerDetail = (SignalControllerDetailView)b;
				break;
			case 141:
				StatusText = (TextBlock)b;
				break;
			default:
				isComponentLoaded = true;
				break;
		}
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "9.0.21.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IStyleConnector.Connect(int a, object b)
	{
		switch (a)
		{
			case 66:
				((Button)b).Click += OnPriorityRowClicked;
				break;
			case 68:
				((Button)b).Click += OnPriorityRowSecondaryClicked;
				break;
			case 70:
				((Button)b).Click += OnPriorityRowClicked;
				break;
			case 72:
				((Button)b).Click += OnPriorityRowSecondaryClicked;
				break;
			case 74:
				((Button)b).Click += OnPriorityRowClicked;
				break;
			case 104:
				((CheckBox)b).Click += OnVehicleCheckChanged;
				break;
			case 105:
				((Button)b).Click += OnVehicleTypesClicked;
				break;
			case 67:
			case 69:
			case 71:
			case 73:
				break;
		}
	}

	private void RefreshRowDefaults(DataGridCellEditEndingEventArgs e)
	{
		ApplyBulkEdit(e, GetCurrentEditor().Handler.doubleStep2, false, null);
	}

	private void ValidateEditedCell(DataGridCellEditEndingEventArgs e)
	{
		ApplyTextEdit(e, TryApplyInteger);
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
		CopyRows((DataGrid)sender, true);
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
			RowActivated?.Invoke(this, new ItemEventArgs3(NetworkObjectKind.CorridorODZones, rowToOpen));
		}
	}

	private void UpdateCorridorVisibility(object sender, RoutedEventArgs e)
	{
		bool flag = currentEditorKey == NetworkObjectKind.CorridorODZones;
		CorridorActionButton.Visibility = ((!flag) ? Visibility.Collapsed : Visibility.Visible);
		CorridorActionSeparator.Visibility = CorridorActionButton.Visibility;
		CorridorActionButton.IsEnabled = flag && ItemsGrid.SelectedItems.Count == 1;
	}

	private void ResetCorridorView()
	{
		isCorridorLoaded = false;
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
		compositionBinder.UpdateItems(rows);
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
		nameColumn = obj;
		UpdateVolumeHeader(useVolumeHeader);
		return nameColumn;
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
			state.DisplayTypeId = value;
			if (state.Ids.Count > 1 || (state.DisplayTypeId != road.DisplayTypeID))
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

	private DataGridColumn CreateVisibilityColumn()
	{
		string text = LocalizedStrings.GetString(1924289825);
		FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(CheckBox));
		frameworkElementFactory.SetBinding(ToggleButton.IsCheckedProperty, new Binding(text)
		{
			Mode = BindingMode.OneWay
		});
		frameworkElementFactory.SetBinding(UIElement.VisibilityProperty, new Binding(text)
		{
			Converter = NullToVisibilityConverter.Instance
		});
		frameworkElementFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
		frameworkElementFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
		frameworkElementFactory.SetValue(FrameworkElement.ToolTipProperty, LocalizedStrings.GetString(1924314340));
		frameworkElementFactory.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnVisibilityToggled));
		return new DataGridTemplateColumn
		{
			Header = LocalizedStrings.GetString(1924314163),
			CellTemplate = new DataTemplate
			{
				VisualTree = frameworkElementFactory
			},
			Width = 185.0,
			SortMemberPath = text,
			ClipboardContentBinding = new Binding(text)
			{
				Mode = BindingMode.OneWay
			}
		};
	}

	private void ApplyDistributionEdit(RoadElement road, List<long> ids, DataGridCellEditEndingEventArgs e)
	{
		DistributionEditState state = new DistributionEditState();
		state.Keys = ids;
		if ((e.EditingElement as ComboBox)?.SelectedValue is int value)
		{
			state.DistributionId = value;
			if (state.Keys.Count > 1 || (state.DistributionId != road.LaneChangeDistanceDistributionID))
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
			ConflictMarkerSelected?.Invoke(this, selectedItem);
		}
	}

	private MenuItem CreateMenuItem(string header, bool flag, int first, int second, string toolTip)
	{
		MenuItemState state = new MenuItemState();
		state.owner = this;
		state.flagA = flag;
		state.valueA = first;
		state.valueB = second;
		MenuItem obj = new MenuItem
		{
			Header = header,
			ToolTip = (toolTip + LocalizedStrings.GetString(1924314143))
		};
		MenuItem obj2 = obj;
		obj2.Click += state.OnToggleClicked;
		return obj;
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
