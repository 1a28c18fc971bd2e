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
/// c.ContainsName. The first item that passes c.MatchesType is preselected under isSelecting, so
/// OnResultSelectionChanged does not apply an editor mode for it.
/// </summary>
private void OnSearchTextChanged(object a,System.Windows.Controls.TextChangedEventArgs b){DisplayNameFilter c=new DisplayNameFilter();c.Owner=this;System.Collections.Generic.List<RoadEntry>d;if(isSelecting||sourceItems==null){}else{c.Text=SearchBox.Text==null?string.Empty:SearchBox.Text.Trim();d=string.IsNullOrEmpty(c.Text)?System.Linq.Enumerable.ToList(sourceItems):System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(sourceItems,c.ContainsName));isSelecting=true;ResultList.ItemsSource=d;ResultList.SelectedItem=System.Linq.Enumerable.FirstOrDefault(d,c.MatchesType);isSelecting=false;}}
/// <summary>
/// Down and Up move the selection one step and clamp it to the list. For example, with 5 items Down
/// from index 4 gives Min(4, 5) = 4, and Up with no selection (-1) gives Max(0, -2) = 0. These
/// moves run under isSelecting, so stepping through results never calls ApplyEditorMode; only Return does.
/// Return uses the selected item, or the first item when nothing is selected. Up and Down are
/// marked handled even when the list is empty.
/// </summary>
private void OnSearchKeyDown(object a,System.Windows.Input.KeyEventArgs b){bool c=b.Key==System.Windows.Input.Key.Escape;if(c){FilterPopupButton.IsPopupOpen=false;b.Handled=true;}else{bool d=b.Key==System.Windows.Input.Key.Down;if(d){bool e=ResultList.Items.Count>0;if(e){isSelecting=true;ResultList.SelectedIndex=System.Math.Min(ResultList.Items.Count-1,ResultList.SelectedIndex+1);ResultList.ScrollIntoView(ResultList.SelectedItem);isSelecting=false;}b.Handled=true;}else{bool f=b.Key==System.Windows.Input.Key.Up;if(f){bool g=ResultList.Items.Count>0;if(g){isSelecting=true;ResultList.SelectedIndex=System.Math.Max(0,ResultList.SelectedIndex-1);ResultList.ScrollIntoView(ResultList.SelectedItem);isSelecting=false;}b.Handled=true;}else{bool h=b.Key==System.Windows.Input.Key.Return;if(h){RoadEntry i=ResultList.SelectedItem as RoadEntry??System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Cast<RoadEntry>(ResultList.Items));ApplyEditorMode(i);b.Handled=true;}}}}}
/// <summary>
/// Only a selection made by the user (isSelecting clear) applies an editor mode, and a non-RoadEntry item
/// passes null.
/// </summary>
private void OnResultSelectionChanged(object a,System.Windows.Controls.SelectionChangedEventArgs b){bool c=isSelecting;if(c){}else{ApplyEditorMode(ResultList.SelectedItem as RoadEntry);}}
private void OnApplyFilterKeyDown(object a,System.Windows.Input.KeyEventArgs b){bool c=b.Key==System.Windows.Input.Key.Return;if(c){ApplyFilter();b.Handled=true;}}
private void OnApplyFilterClicked(object a,System.Windows.RoutedEventArgs b){ApplyFilter();}
/// <summary>
/// Clearing the text is followed by ApplyFilter, so the list is rebuilt unfiltered.
/// </summary>
private void OnClearFilterClicked(object a,System.Windows.RoutedEventArgs b){FilterBox.Clear();ApplyFilter();}
/// <summary>
/// A call that matches the current state returns at once, so the event and the scrolling below run
/// only on a real change. After the flag is cleared, the grid is rebuilt only if refreshPending is set,
/// before visibility is recomputed. Once the toggle button's text and tooltip are updated, expandedChanged is
/// raised. The current section's selected rows are then scrolled into view; for the main list the
/// scroll is queued at Loaded priority so it runs after the newly shown elements have been laid
/// out.
/// </summary>
public void SetExpanded(bool a){System.EventHandler b;bool c=IsUpdating()==a;if(c){}else{this.SetUpdating(a);bool d=!IsUpdating()&&refreshPending;if(d){RebuildGridIfNeeded();}UpdateElementVisibility();ExpandButton.Content=IsUpdating()?LocalizedStrings.GetString(1924561271):LocalizedStrings.GetString(1924561164);ExpandButton.ToolTip=IsUpdating()?LocalizedStrings.GetString(1924313575):LocalizedStrings.GetString(1924313501);b=expandedChanged;bool f=b!=null;if(f){b(this,System.EventArgs.Empty);}bool g=!IsUpdating()&&currentEditorKey==NetworkObjectKind.RoutingDecisions;if(g){bool h=RoutingDecisionsGrid.SelectedItem!=null;if(h){RoutingDecisionsGrid.ScrollIntoView(RoutingDecisionsGrid.SelectedItem);}bool i=CompositionGrid.SelectedItem!=null;if(i){CompositionGrid.ScrollIntoView(CompositionGrid.SelectedItem);}}else{bool j=!IsUpdating()&&currentEditorKey==NetworkObjectKind.VehicleInputs;if(j){bool k=VehicleInputsGrid.SelectedItem!=null;if(k){VehicleInputsGrid.ScrollIntoView(VehicleInputsGrid.SelectedItem);}}else{bool l=!IsUpdating()&&ItemsGrid.SelectedItem!=null;if(l){this.Dispatcher.BeginInvoke(new System.Action(ScrollSelectedStopIntoView),System.Windows.Threading.DispatcherPriority.Loaded,System.Array.Empty<object>());}}}}}
/// <summary>
/// Every element of every section in Sections is visited once, and Distinct covers elements shared by
/// several Sections: an element stays visible only if the current section owns it. With no current
/// section (while IsUpdating() is true) all of them collapse, but the filter controls stay visible.
/// ItemsGrid appears only for a section that has no ContentFactory element. GetSectionElements joins the single
/// ContentFactory element with the ToolbarFactory elements, and treats a null factory or a null result as empty.
/// </summary>
private void UpdateElementVisibility(){BrowserSection a=IsUpdating()?null:GetCurrentEditor();System.Collections.Generic.HashSet<System.Windows.FrameworkElement>b=new System.Collections.Generic.HashSet<System.Windows.FrameworkElement>(a==null?System.Linq.Enumerable.Empty<System.Windows.FrameworkElement>():GetSectionElements(a));foreach(System.Windows.FrameworkElement c in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.SelectMany(Sections,GetSectionElements))){c.Visibility=b.Contains(c)?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;}System.Windows.Visibility d=a==null||a.Visible?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;PlaceholderText.Visibility=d;FilterBox.Visibility=d;ApplyFilterButton.Visibility=d;ClearFilterButton.Visibility=d;ItemsGrid.Visibility=a!=null&&a.ContentFactory==null?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;ApplyModeVisibility();ConflictText.Visibility=!IsUpdating()&&currentEditorKey==NetworkObjectKind.ImportedStreetLightOD&&GetModeCount(NetworkObjectKind.ImportedStreetLightOD)==0?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;UpdateEmptyState();this.UpdateMenuButtons();}private System.Collections.Generic.IEnumerable<System.Windows.FrameworkElement>GetSectionElements(BrowserSection a){System.Collections.Generic.IEnumerable<System.Windows.FrameworkElement> b,d;if(a.ContentFactory!=null){b=new System.Windows.FrameworkElement[]{a.ContentFactory(this)};d=b;}else{d=System.Linq.Enumerable.Empty<System.Windows.FrameworkElement>();}b=a.ToolbarFactory?.Invoke(this);return System.Linq.Enumerable.Concat(d,b??System.Linq.Enumerable.Empty<System.Windows.FrameworkElement>());}private void OnSectionsCollectionChanged(object a,System.Collections.Specialized.NotifyCollectionChangedEventArgs b){UpdateEmptyState();}
/// <summary>
/// The empty panel shows only when ItemsGrid is visible, has no rows, and ConflictText is hidden. Its message
/// has three forms: one when network is null, one that includes the filter text when network exists and
/// the filter is not blank, and a general one otherwise. The object name comes from the first
/// source item passing IsDetectorOfSelectedType, falls back to a localized string, and is
/// lowercased. ConflictLinkText shows only in the filtered case.
/// </summary>
private void UpdateEmptyState(){bool a=ItemsGrid.Visibility==System.Windows.Visibility.Visible&&ItemsGrid.Items.Count==0&&ConflictText.Visibility!=System.Windows.Visibility.Visible;ConflictPanel.Visibility=a?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;if(!a){}else{string b=FilterBox.Text.Trim();bool d=network!=null&&b.Length>0;System.Collections.Generic.IList<RoadEntry> asw=sourceItems;string name;if(asw==null){name=null;}else{name=System.Linq.Enumerable.FirstOrDefault(asw,IsDetectorOfSelectedType)?.DisplayName;}if(name==null){name=LocalizedStrings.GetString(1924286027);}var e=name;ConflictHintText.Text=network==null?LocalizedStrings.GetString(1924313369):d?LocalizedStrings.GetString(1924556386)+e.ToLowerInvariant()+LocalizedStrings.GetString(1924313376)+b+LocalizedStrings.GetString(1924516463):LocalizedStrings.GetString(1924313551)+e.ToLowerInvariant()+LocalizedStrings.GetString(1924545334);ConflictLinkText.Visibility=d?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;}}
private void OnToggleExpandClicked(object a,System.Windows.RoutedEventArgs b){SetExpanded(!IsUpdating());}
/// <summary>
/// Skipped while selectingFromCode is set. In link connector mode, selectedLinkIds is rebuilt from the selected
/// RoadElement items so it always matches the grid, and other item types are ignored. The per-kind
/// requests fire before selectionCommitted, which is always raised last.
/// </summary>
private void OnScopeSelectionChanged(object a,System.Windows.Controls.SelectionChangedEventArgs b){bool c=selectingFromCode;if(c){}else{bool d=currentEditorKey==NetworkObjectKind.LinkConnectors;if(d){selectedLinkIds.Clear();selectedLinkIds.AddRange(System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<RoadElement>(ItemsGrid.SelectedItems),DelegateCache.Instance.GetLinkId));}UpdateSelectionInfo();UpdateSelectionCommands();UpdateSectionButtons();bool e=currentEditorKey==NetworkObjectKind.TravelTimeMeasurements&&IsSecondFilterChecked();if(e){RaiseTravelTimeRequested();}bool f=currentEditorKey==NetworkObjectKind.TransitLines;if(f){RaiseTransitLinesRequested();}bool g=currentEditorKey==NetworkObjectKind.DTAPaths;if(g){RaiseDtaPathsRequested();}RaiseSelectionCommitted();}}
/// <summary>
/// The edit button is enabled only in Sections mode with exactly one MapElement selected; two
/// selected, or any other mode, count as disabled. The hint text follows the same rule.
/// </summary>
private void UpdateSectionButtons(){bool a=EditSectionButton==null||EditSectionText==null;if(a){}else{int b=currentEditorKey==NetworkObjectKind.Sections?System.Linq.Enumerable.Count(System.Linq.Enumerable.OfType<MapElement>(ItemsGrid.SelectedItems)):0;EditSectionButton.IsEnabled=b==1;EditSectionText.Text=b==1?LocalizedStrings.GetString(1924313735):LocalizedStrings.GetString(1924313434);}}
/// <summary>
/// applyRequested is raised only when GetApplyTarget() returns something.
/// </summary>
private void OnApplyClicked(object a,System.Windows.RoutedEventArgs b){bool c=GetApplyTarget()==null;if(!c){applyRequested?.Invoke(this,b);}}
private void OnNewClicked(object a,System.Windows.RoutedEventArgs b){newRequested?.Invoke(this,b);}
private void OnImportClicked(object a,System.Windows.RoutedEventArgs b){importRequested?.Invoke(this,b);}
private void OnSaveClicked(object a,System.Windows.RoutedEventArgs b){saveRequested?.Invoke(this,b);}
private void OnCloseClicked(object a,System.Windows.RoutedEventArgs b){closeRequested?.Invoke(this,b);}
private void OnPrintClicked(object a,System.Windows.RoutedEventArgs b){printRequested?.Invoke(this,b);}
/// <summary>
/// Unlike the other toolbar events, completed carries EventArgs.Empty instead of the click's routed
/// arguments.
/// </summary>
private void OnCompleteClicked(object a,System.Windows.RoutedEventArgs b){completed?.Invoke(this,System.EventArgs.Empty);}
private void OnOpenClicked(object a,System.Windows.RoutedEventArgs b){openRequested?.Invoke(this,b);}
private void OnRefreshClicked(object a,System.Windows.RoutedEventArgs b){refreshRequested?.Invoke(this,b);}
private void OnShowClicked(object a,System.Windows.RoutedEventArgs b){showRequested?.Invoke(this,b);}
private void OnTravelTimeClicked(object a,System.Windows.RoutedEventArgs b){RaiseTravelTimeRequested();}
private void OnEditClicked(object a,System.Windows.RoutedEventArgs b){edited?.Invoke(this,b);}
private void OnDtaPathsClicked(object a,System.Windows.RoutedEventArgs b){RaiseDtaPathsRequested();}
private void RaiseTravelTimeRequested(){travelTimeRequested?.Invoke(this,System.EventArgs.Empty);}
private void RaiseTransitLinesRequested(){transitLinesRequested?.Invoke(this,System.EventArgs.Empty);}
private void RaiseDtaPathsRequested(){aiqu?.Invoke(this,System.EventArgs.Empty);}
private void RaiseSelectionCommitted(){System.EventHandler a=selectionCommitted;bool b=a!=null;if(b){a(this,System.EventArgs.Empty);}}
private void RaiseRoutingSelectionChanged(){System.EventHandler a=routingSelectionChanged;bool b=a!=null;if(b){a(this,System.EventArgs.Empty);}}
private void OnResetClicked(object a,System.Windows.RoutedEventArgs b){System.EventHandler c=resetToggled;bool d=c!=null;if(d){c(this,System.EventArgs.Empty);}}
/// <summary>
/// An edit of either route value box (ValueBox, SecondValueBox) refreshes the route buttons' state
/// for all routes (the route-list overload, passing null).
/// </summary>
private void OnRouteSearchTextChanged(object a,System.Windows.Controls.TextChangedEventArgs b){this.OnVehicleInputsLoaded((System.Collections.Generic.IList<RouteChoice>)null);}
/// <summary>
/// An indeterminate checkbox (null IsChecked) counts as unchecked. The null check covers calls made
/// before the border exists.
/// </summary>
private void UpdateDetailsVisibility(object a,System.Windows.RoutedEventArgs b){bool c=DetailsBorder==null;if(c){}else{DetailsBorder.Visibility=DetailsToggle.IsChecked.GetValueOrDefault()?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;}}
private void OnDeleteDecisionClicked(object a,System.Windows.RoutedEventArgs b){RaiseRoutedEvent(deleteDecisionRequested);}
private void OnDeleteInputClicked(object a,System.Windows.RoutedEventArgs b){RaiseRoutedEvent(deleteSelectedRequested);}
private void OnDeleteSelectedClicked(object a,System.Windows.RoutedEventArgs b){RaiseRoutedEvent(deleteInputRequested);}
private void OnDeleteInputKeyDown(object a,System.Windows.Input.KeyEventArgs b){bool c=IsTextBoxSource(b);if(c){}else{bool d=b.Key==System.Windows.Input.Key.Delete&&System.Windows.Input.Keyboard.Modifiers==System.Windows.Input.ModifierKeys.None&&ApplyDecisionsButton.IsEnabled;if(d){RaiseRoutedEvent(deleteInputRequested);b.Handled=true;}}}
/// <summary>
/// Delete typed inside a text box is left to the text box. Delete with no modifier keys raises the
/// request only while the delete button is enabled.
/// </summary>
private void OnDeleteDecisionKeyDown(object a,System.Windows.Input.KeyEventArgs b){bool c=IsTextBoxSource(b);if(c){}else{bool d=b.Key==System.Windows.Input.Key.Delete&&System.Windows.Input.Keyboard.Modifiers==System.Windows.Input.ModifierKeys.None&&DeleteDecisionButton.IsEnabled;if(d){RaiseRoutedEvent(deleteDecisionRequested);b.Handled=true;}}}
private void OnAddDecisionClicked(object a,System.Windows.RoutedEventArgs b){RaiseRoutedEvent(addDecisionRequested);}
private void OnEditDecisionClicked(object a,System.Windows.RoutedEventArgs b){RaiseRoutedEvent(editDecisionRequested);}
private void OnCopyClicked2(object a,System.Windows.RoutedEventArgs b){RaiseRoutedEvent(copyRequested);}
/// <summary>
/// The handler gets a new RoutedEventArgs with no routed event set; a null handler is skipped.
/// </summary>
private void RaiseRoutedEvent(System.Windows.RoutedEventHandler a){bool b=a!=null;if(b){a(this,new System.Windows.RoutedEventArgs());}}
private void OnExportClicked(object a,System.Windows.RoutedEventArgs b){RaiseRoutedEvent(exportRequested);}
/// <summary>
/// Signal groups are refreshed before routingChanged, so listeners see current groups, and
/// selectionCommitted comes last.
/// </summary>
private void OnSectionsSelectionChanged(object a,System.Windows.Controls.SelectionChangedEventArgs b){bool c=selectingFromCode;if(c){}else{RefreshSignalGroups();RaiseRoutingChanged();RaiseSelectionCommitted();}}
private void RaiseRoutingChanged(){System.EventHandler a=routingChanged;bool b=a!=null;if(b){a(this,System.EventArgs.Empty);}}
/// <summary>
/// The routing type counts as changed when exactly one of the old and new ZoneType values is null,
/// or when both have different values; for example, null to a value triggers a reload. A null
/// selection never reloads. On a change, selectedRoutes is cleared before decisions are reloaded. The
/// decisions handler rebuilds selectedRoutes from the Route items selected in CompositionGrid, then updates
/// the routes, reloads vehicle inputs, and raises the two events in order.
/// </summary>
private void OnRoutingTypeChanged(object a,System.Windows.Controls.SelectionChangedEventArgs b){bool c=suppressRoutingChange;if(c){}else{RoutingOption d=RoutingTypeSelector.SelectedItem as RoutingOption;bool t;if(d!=null){ZoneType? z=d.RoutingType,zz=lastRoutingType;t=z.GetValueOrDefault()==zz.GetValueOrDefault()&z.HasValue==zz.HasValue;}else{t=true;}bool i=t;if(!i){lastRoutingType=d.RoutingType;selectedRoutes.Clear();this.ReloadRoutingDecisions(false,null,null);}}}private void OnDecisionsSelectionChanged(object a,System.Windows.Controls.SelectionChangedEventArgs b){bool c=selectingFromCode;if(c){}else{selectedRoutes.Clear();selectedRoutes.AddRange(System.Linq.Enumerable.OfType<RouteChoice>(CompositionGrid.SelectedItems));UpdateRouteSelection();this.OnVehicleInputsLoaded((System.Collections.Generic.IList<RouteChoice>)null);RaiseRoutingSelectionChanged();RaiseSelectionCommitted();}}private void OnRoutingDecisionsMouseDown(object a,System.Windows.Input.MouseButtonEventArgs b){this.RaiseRowActivated(RoutingDecisionsGrid,b,NetworkObjectKind.RoutingDecisions,RoutingDecisionsGrid.SelectedItem);}
private void OnRoutingTurnsMouseDown(object a,System.Windows.Input.MouseButtonEventArgs b){this.RaiseRowActivated(CompositionGrid,b,NetworkObjectKind.RoutingDecisions,CompositionGrid.SelectedItem);}
/// <summary>
/// A group row reports its RepresentativeInput, and no selected group gives null, so nothing is
/// raised.
/// </summary>
private void OnVehicleInputsMouseDown(object a,System.Windows.Input.MouseButtonEventArgs b){VHelper.VehicleInputBrowserGroup aa=GetSelectedVehicleInputGroup();this.RaiseRowActivated(VehicleInputsGrid,b,NetworkObjectKind.VehicleInputs,aa?.RepresentativeInput);}
private void OnVehicleIntervalsMouseDown(object a,System.Windows.Input.MouseButtonEventArgs b){VHelper.VehicleInputIntervalBrowserRow aa=VehicleIntervalsGrid.SelectedItem as VHelper.VehicleInputIntervalBrowserRow;this.RaiseRowActivated(VehicleIntervalsGrid,b,NetworkObjectKind.VehicleInputs,aa?.Input);}
/// <summary>
/// rowActivated fires only when the click lands inside a DataGridRow (not on a header or an empty
/// area), an item is given, and the click is not on an editable cell. The item passed in is the
/// grid's selection, not read from the clicked row.
/// </summary>
private void RaiseRowActivated(System.Windows.Controls.DataGrid a,System.Windows.Input.MouseButtonEventArgs b,NetworkObjectKind d,object e){System.Windows.DependencyObject aa=b.OriginalSource as System.Windows.DependencyObject;System.Windows.Controls.DataGridRow r=aa==null?null:System.Windows.Controls.ItemsControl.ContainerFromElement(a,aa)as System.Windows.Controls.DataGridRow;System.EventHandler<ItemEventArgs3> tt;bool u=r==null||e==null||IsEditableCell(b.OriginalSource);if(u){}else{tt=rowActivated;bool v=tt!=null;if(v){tt(this,new ItemEventArgs3(d,e));}}}
/// <summary>
/// Unlike RaiseRowActivated, this uses the clicked row's own item. TryResolveRowTarget swaps the
/// kind and item through ref: a link count row becomes LinkConnectors with its road, and a turning
/// count row becomes Nodes with its node. Other kinds pass through unchanged and return true. If
/// the lookup fails, CountText shows a message (for example, one formatted with ID 42 when that road is
/// missing from network), false is returned, and no event is raised. A missing network also counts as a
/// failure.
/// </summary>
private void OnImportedRowMouseDown(object a,System.Windows.Input.MouseButtonEventArgs b){System.Windows.DependencyObject aa=b.OriginalSource as System.Windows.DependencyObject;System.Windows.Controls.DataGridRow r=aa==null?null:System.Windows.Controls.ItemsControl.ContainerFromElement(ItemsGrid,aa)as System.Windows.Controls.DataGridRow;bool u=r==null||r.Item==null||IsEditableCell(b.OriginalSource);if(u){}else{NetworkObjectKind z=currentEditorKey;object zz=r.Item;bool x=!this.TryResolveRowTarget(r.Item,ref z,ref zz);if(!x){System.EventHandler<ItemEventArgs3> qq=rowActivated;bool q=qq!=null;if(q){qq(this,new ItemEventArgs3(z,zz));}}}}private bool TryResolveRowTarget(object a,ref NetworkObjectKind b,ref object d){Intersection az=default;RoadElement ah=default;bool r=b==NetworkObjectKind.ImportedLinkCounts;if(r){VHelper.ImportedLinkCountBrowserRow aa=a as VHelper.ImportedLinkCountBrowserRow;bool v=aa==null||network==null||!network.TryGetRoad(aa.ID,out ah)||ah==null;if(v){CountText.Text=aa==null?LocalizedStrings.GetString(1924313725):System.String.Format(System.Globalization.CultureInfo.CurrentCulture,LocalizedStrings.GetString(1924313651),aa.ID);return false;}b=NetworkObjectKind.LinkConnectors;d=ah;}else{bool w=b==NetworkObjectKind.ImportedTurningCounts;if(w){VHelper.ImportedTurningCountBrowserRow aa=a as VHelper.ImportedTurningCountBrowserRow;bool x=aa==null||network==null||!network.Nodes.TryGetValue(aa.NodeID,out az)||az==null;if(x){CountText.Text=aa==null?LocalizedStrings.GetString(1924313996):System.String.Format(System.Globalization.CultureInfo.CurrentCulture,LocalizedStrings.GetString(1924314036),aa.NodeID);return false;}b=NetworkObjectKind.Nodes;d=az;}}return true;}}}
