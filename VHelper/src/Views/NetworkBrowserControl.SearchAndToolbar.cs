/*
 * Code-behind for a browser panel that filters and lists network objects, shows the elements of
 * the chosen section, and turns toolbar clicks, key presses and row clicks into events for the
 * hosting window. Search results live in the ResultList list, and the main object list is ItemsGrid. The
 * isSelecting, selectingFromCode and suppressRoutingChange flags are raised while the code changes a selection itself, so the matching
 * selection handlers do nothing during that change. The flag read by IsUpdating() drives the
 * expand toggle: while it is set, no section is current and every section element is collapsed.
 * Imported count rows are resolved to a road or node before rowActivated is raised.
 */
namespace Views{public sealed partial class NetworkBrowserControl:System.Windows.Controls.UserControl{
/// <summary>
/// Nothing happens while isSelecting is set or before sourceItems exists. The text is trimmed, so text of
/// only spaces lists every source item, and any other text keeps only the items that pass
/// filter.ContainsName. The first item that passes filter.MatchesType is preselected under isSelecting, so
/// OnResultSelectionChanged does not apply an editor mode for it.
/// </summary>
private void OnSearchTextChanged(object sender,System.Windows.Controls.TextChangedEventArgs e){DisplayNameFilter filter=new DisplayNameFilter();filter.Owner=this;System.Collections.Generic.List<RoadEntry>matches;if(isSelecting||sourceItems==null){}else{filter.Text=SearchBox.Text==null?string.Empty:SearchBox.Text.Trim();matches=string.IsNullOrEmpty(filter.Text)?System.Linq.Enumerable.ToList(sourceItems):System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(sourceItems,filter.ContainsName));isSelecting=true;ResultList.ItemsSource=matches;ResultList.SelectedItem=System.Linq.Enumerable.FirstOrDefault(matches,filter.MatchesType);isSelecting=false;}}
/// <summary>
/// Down and Up move the selection one step and clamp it to the list. For example, with 5 items Down
/// from index 4 gives Min(4, 5) = 4, and Up with no selection (-1) gives Max(0, -2) = 0. These
/// moves run under isSelecting, so stepping through results never calls ApplyEditorMode; only Return does.
/// Return uses the selected item, or the first item when nothing is selected. Up and Down are
/// marked handled even when the list is empty.
/// </summary>
private void OnSearchKeyDown(object sender,System.Windows.Input.KeyEventArgs e){bool isEscape=e.Key==System.Windows.Input.Key.Escape;if(isEscape){FilterPopupButton.IsPopupOpen=false;e.Handled=true;}else{bool isDown=e.Key==System.Windows.Input.Key.Down;if(isDown){bool canMoveDown=ResultList.Items.Count>0;if(canMoveDown){isSelecting=true;ResultList.SelectedIndex=System.Math.Min(ResultList.Items.Count-1,ResultList.SelectedIndex+1);ResultList.ScrollIntoView(ResultList.SelectedItem);isSelecting=false;}e.Handled=true;}else{bool isUp=e.Key==System.Windows.Input.Key.Up;if(isUp){bool canMoveUp=ResultList.Items.Count>0;if(canMoveUp){isSelecting=true;ResultList.SelectedIndex=System.Math.Max(0,ResultList.SelectedIndex-1);ResultList.ScrollIntoView(ResultList.SelectedItem);isSelecting=false;}e.Handled=true;}else{bool isReturn=e.Key==System.Windows.Input.Key.Return;if(isReturn){RoadEntry entry=ResultList.SelectedItem as RoadEntry??System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Cast<RoadEntry>(ResultList.Items));ApplyEditorMode(entry);e.Handled=true;}}}}}
/// <summary>
/// Only a selection made by the user (isSelecting clear) applies an editor mode, and a non-RoadEntry item
/// passes null.
/// </summary>
private void OnResultSelectionChanged(object sender,System.Windows.Controls.SelectionChangedEventArgs e){bool selecting=isSelecting;if(selecting){}else{ApplyEditorMode(ResultList.SelectedItem as RoadEntry);}}
private void OnApplyFilterKeyDown(object sender,System.Windows.Input.KeyEventArgs e){bool isReturn=e.Key==System.Windows.Input.Key.Return;if(isReturn){ApplyFilter();e.Handled=true;}}
private void OnApplyFilterClicked(object sender,System.Windows.RoutedEventArgs e){ApplyFilter();}
/// <summary>
/// Clearing the text is followed by ApplyFilter, so the list is rebuilt unfiltered.
/// </summary>
private void OnClearFilterClicked(object sender,System.Windows.RoutedEventArgs e){FilterBox.Clear();ApplyFilter();}
/// <summary>
/// A call that matches the current state returns at once, so the event and the scrolling below run
/// only on a real change. After the flag is cleared, the grid is rebuilt only if refreshPending is set,
/// before visibility is recomputed. Once the toggle button's text and tooltip are updated, expandedChanged is
/// raised. The current section's selected rows are then scrolled into view; for the main list the
/// scroll is queued at Loaded priority so it runs after the newly shown elements have been laid
/// out.
/// </summary>
public void SetExpanded(bool value){System.EventHandler handler;bool unchanged=IsUpdating()==value;if(unchanged){}else{this.SetUpdating(value);bool needsRebuild=!IsUpdating()&&refreshPending;if(needsRebuild){RebuildGridIfNeeded();}UpdateElementVisibility();ExpandButton.Content=IsUpdating()?LocalizedStrings.GetString(1924561271):LocalizedStrings.GetString(1924561164);ExpandButton.ToolTip=IsUpdating()?LocalizedStrings.GetString(1924313575):LocalizedStrings.GetString(1924313501);handler=expandedChanged;bool hasHandler=handler!=null;if(hasHandler){handler(this,System.EventArgs.Empty);}bool isRoutingDecisions=!IsUpdating()&&currentEditorKey==NetworkObjectKind.RoutingDecisions;if(isRoutingDecisions){bool hasDecision=RoutingDecisionsGrid.SelectedItem!=null;if(hasDecision){RoutingDecisionsGrid.ScrollIntoView(RoutingDecisionsGrid.SelectedItem);}bool hasRoute=CompositionGrid.SelectedItem!=null;if(hasRoute){CompositionGrid.ScrollIntoView(CompositionGrid.SelectedItem);}}else{bool isVehicleInputs=!IsUpdating()&&currentEditorKey==NetworkObjectKind.VehicleInputs;if(isVehicleInputs){bool hasInput=VehicleInputsGrid.SelectedItem!=null;if(hasInput){VehicleInputsGrid.ScrollIntoView(VehicleInputsGrid.SelectedItem);}}else{bool hasItem=!IsUpdating()&&ItemsGrid.SelectedItem!=null;if(hasItem){this.Dispatcher.BeginInvoke(new System.Action(ScrollSelectedStopIntoView),System.Windows.Threading.DispatcherPriority.Loaded,System.Array.Empty<object>());}}}}}
/// <summary>
/// Every element of every section in Sections is visited once, and Distinct covers elements shared by
/// several Sections: an element stays visible only if the current section owns it. With no current
/// section (while IsUpdating() is true) all of them collapse, but the filter controls stay visible.
/// ItemsGrid appears only for a section that has no ContentFactory element. GetSectionElements joins the single
/// ContentFactory element with the ToolbarFactory elements, and treats a null factory or a null result as empty.
/// </summary>
private void UpdateElementVisibility(){BrowserSection currentSection=IsUpdating()?null:GetCurrentEditor();System.Collections.Generic.HashSet<System.Windows.FrameworkElement>visibleElements=new System.Collections.Generic.HashSet<System.Windows.FrameworkElement>(currentSection==null?System.Linq.Enumerable.Empty<System.Windows.FrameworkElement>():GetSectionElements(currentSection));foreach(System.Windows.FrameworkElement element in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.SelectMany(Sections,GetSectionElements))){element.Visibility=visibleElements.Contains(element)?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;}System.Windows.Visibility filterVisibility=currentSection==null||currentSection.Visible?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;PlaceholderText.Visibility=filterVisibility;FilterBox.Visibility=filterVisibility;ApplyFilterButton.Visibility=filterVisibility;ClearFilterButton.Visibility=filterVisibility;ItemsGrid.Visibility=currentSection!=null&&currentSection.ContentFactory==null?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;ApplyModeVisibility();ConflictText.Visibility=!IsUpdating()&&currentEditorKey==NetworkObjectKind.ImportedStreetLightOD&&GetModeCount(NetworkObjectKind.ImportedStreetLightOD)==0?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;UpdateEmptyState();this.UpdateMenuButtons();}private System.Collections.Generic.IEnumerable<System.Windows.FrameworkElement>GetSectionElements(BrowserSection section){System.Collections.Generic.IEnumerable<System.Windows.FrameworkElement> elements,contentElements;if(section.ContentFactory!=null){elements=new System.Windows.FrameworkElement[]{section.ContentFactory(this)};contentElements=elements;}else{contentElements=System.Linq.Enumerable.Empty<System.Windows.FrameworkElement>();}elements=section.ToolbarFactory?.Invoke(this);return System.Linq.Enumerable.Concat(contentElements,elements??System.Linq.Enumerable.Empty<System.Windows.FrameworkElement>());}private void OnSectionsCollectionChanged(object sender,System.Collections.Specialized.NotifyCollectionChangedEventArgs e){UpdateEmptyState();}
/// <summary>
/// The empty panel shows only when ItemsGrid is visible, has no rows, and ConflictText is hidden. Its message
/// has three forms: one when network is null, one that includes the filter text when network exists and
/// the filter is not blank, and a general one otherwise. The object name comes from the first
/// source item passing IsDetectorOfSelectedType, falls back to a localized string, and is
/// lowercased. ConflictLinkText shows only in the filtered case.
/// </summary>
private void UpdateEmptyState(){bool isEmpty=ItemsGrid.Visibility==System.Windows.Visibility.Visible&&ItemsGrid.Items.Count==0&&ConflictText.Visibility!=System.Windows.Visibility.Visible;ConflictPanel.Visibility=isEmpty?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;if(!isEmpty){}else{string filterText=FilterBox.Text.Trim();bool isFiltered=network!=null&&filterText.Length>0;System.Collections.Generic.IList<RoadEntry> items=sourceItems;string name;if(items==null){name=null;}else{name=System.Linq.Enumerable.FirstOrDefault(items,IsDetectorOfSelectedType)?.DisplayName;}if(name==null){name=LocalizedStrings.GetString(1924286027);}var objectName=name;ConflictHintText.Text=network==null?LocalizedStrings.GetString(1924313369):isFiltered?LocalizedStrings.GetString(1924556386)+objectName.ToLowerInvariant()+LocalizedStrings.GetString(1924313376)+filterText+LocalizedStrings.GetString(1924516463):LocalizedStrings.GetString(1924313551)+objectName.ToLowerInvariant()+LocalizedStrings.GetString(1924545334);ConflictLinkText.Visibility=isFiltered?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;}}
private void OnToggleExpandClicked(object sender,System.Windows.RoutedEventArgs e){SetExpanded(!IsUpdating());}
/// <summary>
/// Skipped while selectingFromCode is set. In link connector mode, selectedLinkIds is rebuilt from the selected
/// RoadElement items so it always matches the grid, and other item types are ignored. The per-kind
/// requests fire before selectionCommitted, which is always raised last.
/// </summary>
private void OnScopeSelectionChanged(object sender,System.Windows.Controls.SelectionChangedEventArgs e){bool selecting=selectingFromCode;if(selecting){}else{bool isLinkConnectors=currentEditorKey==NetworkObjectKind.LinkConnectors;if(isLinkConnectors){selectedLinkIds.Clear();selectedLinkIds.AddRange(System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<RoadElement>(ItemsGrid.SelectedItems),DelegateCache.Instance.GetLinkId));}UpdateSelectionInfo();UpdateSelectionCommands();UpdateSectionButtons();bool isTravelTime=currentEditorKey==NetworkObjectKind.TravelTimeMeasurements&&IsSecondFilterChecked();if(isTravelTime){RaiseTravelTimeRequested();}bool isTransitLines=currentEditorKey==NetworkObjectKind.TransitLines;if(isTransitLines){RaiseTransitLinesRequested();}bool isDtaPaths=currentEditorKey==NetworkObjectKind.DTAPaths;if(isDtaPaths){RaiseDtaPathsRequested();}RaiseSelectionCommitted();}}
/// <summary>
/// The edit button is enabled only in Sections mode with exactly one MapElement selected; two
/// selected, or any other mode, count as disabled. The hint text follows the same rule.
/// </summary>
private void UpdateSectionButtons(){bool missing=EditSectionButton==null||EditSectionText==null;if(missing){}else{int selectedCount=currentEditorKey==NetworkObjectKind.Sections?System.Linq.Enumerable.Count(System.Linq.Enumerable.OfType<MapElement>(ItemsGrid.SelectedItems)):0;EditSectionButton.IsEnabled=selectedCount==1;EditSectionText.Text=selectedCount==1?LocalizedStrings.GetString(1924313735):LocalizedStrings.GetString(1924313434);}}
/// <summary>
/// applyRequested is raised only when GetApplyTarget() returns something.
/// </summary>
private void OnApplyClicked(object sender,System.Windows.RoutedEventArgs e){bool noTarget=GetApplyTarget()==null;if(!noTarget){applyRequested?.Invoke(this,e);}}
private void OnNewClicked(object sender,System.Windows.RoutedEventArgs e){newRequested?.Invoke(this,e);}
private void OnImportClicked(object sender,System.Windows.RoutedEventArgs e){importRequested?.Invoke(this,e);}
private void OnSaveClicked(object sender,System.Windows.RoutedEventArgs e){saveRequested?.Invoke(this,e);}
private void OnCloseClicked(object sender,System.Windows.RoutedEventArgs e){closeRequested?.Invoke(this,e);}
private void OnPrintClicked(object sender,System.Windows.RoutedEventArgs e){printRequested?.Invoke(this,e);}
/// <summary>
/// Unlike the other toolbar events, completed carries EventArgs.Empty instead of the click's routed
/// arguments.
/// </summary>
private void OnCompleteClicked(object sender,System.Windows.RoutedEventArgs e){completed?.Invoke(this,System.EventArgs.Empty);}
private void OnOpenClicked(object sender,System.Windows.RoutedEventArgs e){openRequested?.Invoke(this,e);}
private void OnRefreshClicked(object sender,System.Windows.RoutedEventArgs e){refreshRequested?.Invoke(this,e);}
private void OnShowClicked(object sender,System.Windows.RoutedEventArgs e){showRequested?.Invoke(this,e);}
private void OnTravelTimeClicked(object sender,System.Windows.RoutedEventArgs e){RaiseTravelTimeRequested();}
private void OnEditClicked(object sender,System.Windows.RoutedEventArgs e){edited?.Invoke(this,e);}
private void OnDtaPathsClicked(object sender,System.Windows.RoutedEventArgs e){RaiseDtaPathsRequested();}
private void RaiseTravelTimeRequested(){travelTimeRequested?.Invoke(this,System.EventArgs.Empty);}
private void RaiseTransitLinesRequested(){transitLinesRequested?.Invoke(this,System.EventArgs.Empty);}
private void RaiseDtaPathsRequested(){dtaPathsRequested?.Invoke(this,System.EventArgs.Empty);}
private void RaiseSelectionCommitted(){System.EventHandler handler=selectionCommitted;bool hasHandler=handler!=null;if(hasHandler){handler(this,System.EventArgs.Empty);}}
private void RaiseRoutingSelectionChanged(){System.EventHandler handler=routingSelectionChanged;bool hasHandler=handler!=null;if(hasHandler){handler(this,System.EventArgs.Empty);}}
private void OnResetClicked(object sender,System.Windows.RoutedEventArgs e){System.EventHandler handler=resetToggled;bool hasHandler=handler!=null;if(hasHandler){handler(this,System.EventArgs.Empty);}}
/// <summary>
/// An edit of either route value box (ValueBox, SecondValueBox) refreshes the route buttons' state
/// for all routes (the route-list overload, passing null).
/// </summary>
private void OnRouteSearchTextChanged(object sender,System.Windows.Controls.TextChangedEventArgs e){this.OnVehicleInputsLoaded((System.Collections.Generic.IList<RouteChoice>)null);}
/// <summary>
/// An indeterminate checkbox (null IsChecked) counts as unchecked. The null check covers calls made
/// before the border exists.
/// </summary>
private void UpdateDetailsVisibility(object sender,System.Windows.RoutedEventArgs e){bool noBorder=DetailsBorder==null;if(noBorder){}else{DetailsBorder.Visibility=DetailsToggle.IsChecked.GetValueOrDefault()?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;}}
private void OnDeleteDecisionClicked(object sender,System.Windows.RoutedEventArgs e){RaiseRoutedEvent(deleteDecisionRequested);}
private void OnDeleteInputClicked(object sender,System.Windows.RoutedEventArgs e){RaiseRoutedEvent(deleteSelectedRequested);}
private void OnDeleteSelectedClicked(object sender,System.Windows.RoutedEventArgs e){RaiseRoutedEvent(deleteInputRequested);}
private void OnDeleteInputKeyDown(object sender,System.Windows.Input.KeyEventArgs e){bool fromTextBox=IsTextBoxSource(e);if(fromTextBox){}else{bool isDelete=e.Key==System.Windows.Input.Key.Delete&&System.Windows.Input.Keyboard.Modifiers==System.Windows.Input.ModifierKeys.None&&ApplyDecisionsButton.IsEnabled;if(isDelete){RaiseRoutedEvent(deleteInputRequested);e.Handled=true;}}}
/// <summary>
/// Delete typed inside a text box is left to the text box. Delete with no modifier keys raises the
/// request only while the delete button is enabled.
/// </summary>
private void OnDeleteDecisionKeyDown(object sender,System.Windows.Input.KeyEventArgs e){bool fromTextBox=IsTextBoxSource(e);if(fromTextBox){}else{bool isDelete=e.Key==System.Windows.Input.Key.Delete&&System.Windows.Input.Keyboard.Modifiers==System.Windows.Input.ModifierKeys.None&&DeleteDecisionButton.IsEnabled;if(isDelete){RaiseRoutedEvent(deleteDecisionRequested);e.Handled=true;}}}
private void OnAddDecisionClicked(object sender,System.Windows.RoutedEventArgs e){RaiseRoutedEvent(addDecisionRequested);}
private void OnEditDecisionClicked(object sender,System.Windows.RoutedEventArgs e){RaiseRoutedEvent(editDecisionRequested);}
private void OnCopyClicked2(object sender,System.Windows.RoutedEventArgs e){RaiseRoutedEvent(copyRequested);}
/// <summary>
/// The handler gets a new RoutedEventArgs with no routed event set; a null handler is skipped.
/// </summary>
private void RaiseRoutedEvent(System.Windows.RoutedEventHandler handler){bool hasHandler=handler!=null;if(hasHandler){handler(this,new System.Windows.RoutedEventArgs());}}
private void OnExportClicked(object sender,System.Windows.RoutedEventArgs e){RaiseRoutedEvent(exportRequested);}
/// <summary>
/// Signal groups are refreshed before routingChanged, so listeners see current groups, and
/// selectionCommitted comes last.
/// </summary>
private void OnSectionsSelectionChanged(object sender,System.Windows.Controls.SelectionChangedEventArgs e){bool selecting=selectingFromCode;if(selecting){}else{RefreshSignalGroups();RaiseRoutingChanged();RaiseSelectionCommitted();}}
private void RaiseRoutingChanged(){System.EventHandler handler=routingChanged;bool hasHandler=handler!=null;if(hasHandler){handler(this,System.EventArgs.Empty);}}
/// <summary>
/// The routing type counts as changed when exactly one of the old and new ZoneType values is null,
/// or when both have different values; for example, null to a value triggers a reload. A null
/// selection never reloads. On a change, selectedRoutes is cleared before decisions are reloaded. The
/// decisions handler rebuilds selectedRoutes from the Route items selected in CompositionGrid, then updates
/// the routes, reloads vehicle inputs, and raises the two events in order.
/// </summary>
private void OnRoutingTypeChanged(object sender,System.Windows.Controls.SelectionChangedEventArgs e){bool suppressed=suppressRoutingChange;if(suppressed){}else{RoutingOption option=RoutingTypeSelector.SelectedItem as RoutingOption;bool sameType;if(option!=null){ZoneType? newType=option.RoutingType,lastType=lastRoutingType;sameType=newType.GetValueOrDefault()==lastType.GetValueOrDefault()&newType.HasValue==lastType.HasValue;}else{sameType=true;}bool unchanged=sameType;if(!unchanged){lastRoutingType=option.RoutingType;selectedRoutes.Clear();this.ReloadRoutingDecisions(false,null,null);}}}private void OnDecisionsSelectionChanged(object sender,System.Windows.Controls.SelectionChangedEventArgs e){bool selecting=selectingFromCode;if(selecting){}else{selectedRoutes.Clear();selectedRoutes.AddRange(System.Linq.Enumerable.OfType<RouteChoice>(CompositionGrid.SelectedItems));UpdateRouteSelection();this.OnVehicleInputsLoaded((System.Collections.Generic.IList<RouteChoice>)null);RaiseRoutingSelectionChanged();RaiseSelectionCommitted();}}private void OnRoutingDecisionsMouseDown(object sender,System.Windows.Input.MouseButtonEventArgs e){this.RaiseRowActivated(RoutingDecisionsGrid,e,NetworkObjectKind.RoutingDecisions,RoutingDecisionsGrid.SelectedItem);}
private void OnRoutingTurnsMouseDown(object sender,System.Windows.Input.MouseButtonEventArgs e){this.RaiseRowActivated(CompositionGrid,e,NetworkObjectKind.RoutingDecisions,CompositionGrid.SelectedItem);}
/// <summary>
/// A group row reports its RepresentativeInput, and no selected group gives null, so nothing is
/// raised.
/// </summary>
private void OnVehicleInputsMouseDown(object sender,System.Windows.Input.MouseButtonEventArgs e){VHelper.VehicleInputBrowserGroup inputGroup=GetSelectedVehicleInputGroup();this.RaiseRowActivated(VehicleInputsGrid,e,NetworkObjectKind.VehicleInputs,inputGroup?.RepresentativeInput);}
private void OnVehicleIntervalsMouseDown(object sender,System.Windows.Input.MouseButtonEventArgs e){VHelper.VehicleInputIntervalBrowserRow intervalRow=VehicleIntervalsGrid.SelectedItem as VHelper.VehicleInputIntervalBrowserRow;this.RaiseRowActivated(VehicleIntervalsGrid,e,NetworkObjectKind.VehicleInputs,intervalRow?.Input);}
/// <summary>
/// rowActivated fires only when the click lands inside a DataGridRow (not on a header or an empty
/// area), an item is given, and the click is not on an editable cell. The item passed in is the
/// grid's selection, not read from the clicked row.
/// </summary>
private void RaiseRowActivated(System.Windows.Controls.DataGrid grid,System.Windows.Input.MouseButtonEventArgs e,NetworkObjectKind kind,object item){System.Windows.DependencyObject source=e.OriginalSource as System.Windows.DependencyObject;System.Windows.Controls.DataGridRow row=source==null?null:System.Windows.Controls.ItemsControl.ContainerFromElement(grid,source)as System.Windows.Controls.DataGridRow;System.EventHandler<ItemEventArgs3> handler;bool ignored=row==null||item==null||IsEditableCell(e.OriginalSource);if(ignored){}else{handler=rowActivated;bool hasHandler=handler!=null;if(hasHandler){handler(this,new ItemEventArgs3(kind,item));}}}
/// <summary>
/// Unlike RaiseRowActivated, this uses the clicked row's own item. TryResolveRowTarget swaps the
/// kind and item through ref: a link count row becomes LinkConnectors with its road, and a turning
/// count row becomes Nodes with its node. Other kinds pass through unchanged and return true. If
/// the lookup fails, CountText shows a message (for example, one formatted with ID 42 when that road is
/// missing from network), false is returned, and no event is raised. A missing network also counts as a
/// failure.
/// </summary>
private void OnImportedRowMouseDown(object sender,System.Windows.Input.MouseButtonEventArgs e){System.Windows.DependencyObject source=e.OriginalSource as System.Windows.DependencyObject;System.Windows.Controls.DataGridRow row=source==null?null:System.Windows.Controls.ItemsControl.ContainerFromElement(ItemsGrid,source)as System.Windows.Controls.DataGridRow;bool ignored=row==null||row.Item==null||IsEditableCell(e.OriginalSource);if(ignored){}else{NetworkObjectKind kind=currentEditorKey;object item=row.Item;bool failed=!this.TryResolveRowTarget(row.Item,ref kind,ref item);if(!failed){System.EventHandler<ItemEventArgs3> handler=rowActivated;bool hasHandler=handler!=null;if(hasHandler){handler(this,new ItemEventArgs3(kind,item));}}}}private bool TryResolveRowTarget(object rowItem,ref NetworkObjectKind kind,ref object item){Intersection node=default;RoadElement road=default;bool isLinkCount=kind==NetworkObjectKind.ImportedLinkCounts;if(isLinkCount){VHelper.ImportedLinkCountBrowserRow linkRow=rowItem as VHelper.ImportedLinkCountBrowserRow;bool roadMissing=linkRow==null||network==null||!network.TryGetRoad(linkRow.ID,out road)||road==null;if(roadMissing){CountText.Text=linkRow==null?LocalizedStrings.GetString(1924313725):System.String.Format(System.Globalization.CultureInfo.CurrentCulture,LocalizedStrings.GetString(1924313651),linkRow.ID);return false;}kind=NetworkObjectKind.LinkConnectors;item=road;}else{bool isTurningCount=kind==NetworkObjectKind.ImportedTurningCounts;if(isTurningCount){VHelper.ImportedTurningCountBrowserRow turningRow=rowItem as VHelper.ImportedTurningCountBrowserRow;bool nodeMissing=turningRow==null||network==null||!network.Nodes.TryGetValue(turningRow.NodeID,out node)||node==null;if(nodeMissing){CountText.Text=turningRow==null?LocalizedStrings.GetString(1924313996):System.String.Format(System.Globalization.CultureInfo.CurrentCulture,LocalizedStrings.GetString(1924314036),turningRow.NodeID);return false;}kind=NetworkObjectKind.Nodes;item=node;}}return true;}}}
