using System.Linq;

namespace Views {
    public sealed partial class NetworkBrowserControl : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector {
        private static global::System.Collections.Generic.IList<global::Views.NetworkBrowserControl.TypeOption> MergeTypeOptions(global::System.Collections.Generic.IDictionary<int, string> a, global::System.Collections.Generic.IEnumerable<int> b) {
            global::System.Collections.Generic.SortedDictionary<int, string> d = new global::System.Collections.Generic.SortedDictionary<int, string>();
            foreach (global::System.Collections.Generic.KeyValuePair<int, string> x in a ?? new global::System.Collections.Generic.Dictionary<int, string>()) {
                d[x.Key] = x.Value;
            }

            foreach (int j in b ?? global::System.Linq.Enumerable.Empty<int>()) {
                bool n = !d.ContainsKey(j);
                if (n) {
                    d[j] = null;
                }
            }

            return global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Select(d, global::Views.NetworkBrowserControl.DelegateCache.KeyedTypeOption ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.ToTypeOption));
        }

        private void OnBeginningEdit(object a, global::System.Windows.Controls.DataGridBeginningEditEventArgs b) {
            global::ColumnSpec d = GetSpec(b.Column);
            bool e = !this.GetCurrentEditor().IsReadOnly() || d == null || !d.HasCellEditEnding() || (d.IsReadOnly && !(b.Row.Item is global::SegmentProfile));
            if (e) {
                b.Cancel = true;
            }
        }

        private void OnCellEditEnding(object a, global::System.Windows.Controls.DataGridCellEditEndingEventArgs b) {
            bool d = b.EditAction == global::System.Windows.Controls.DataGridEditAction.Commit;
            if (d) {
                GetSpec(b.Column)?.CellEditEnding?.Invoke(b);
            }
        }

        private void OnPreviewDelete(object a, global::System.Windows.Input.KeyEventArgs b) {
            bool d = IsTextBoxSource(b) || b.Key != global::System.Windows.Input.Key.Delete || global::System.Windows.Input.Keyboard.Modifiers != global::System.Windows.Input.ModifierKeys.None || this.currentEditorKey != default(global::Views.NetworkObjectKind) && !this.HasActiveSelection() || this.ItemsGrid.SelectedItems.Count == 0;
            if (!d) {
                this.DeleteSelection();
                b.Handled = true;
            }
        }

        internal void AddConflictMarkersChanged(global::System.EventHandler<global::GroupingEventArgs> a) {
            global::System.EventHandler<global::GroupingEventArgs> b = this.grouped;
            global::System.EventHandler<global::GroupingEventArgs> d;
            do {
                d = b;
                global::System.EventHandler<global::GroupingEventArgs> e = (global::System.EventHandler<global::GroupingEventArgs>)global::System.Delegate.Combine(d, a);
                b = global::System.Threading.Interlocked.CompareExchange(ref this.grouped, e, d);
            } while ((object)b != d);
        }

        internal void RemoveConflictMarkersChanged(global::System.EventHandler<global::GroupingEventArgs> a) {
            global::System.EventHandler<global::GroupingEventArgs> b = this.grouped;
            global::System.EventHandler<global::GroupingEventArgs> d;
            do {
                d = b;
                global::System.EventHandler<global::GroupingEventArgs> e = (global::System.EventHandler<global::GroupingEventArgs>)global::System.Delegate.Remove(d, a);
                b = global::System.Threading.Interlocked.CompareExchange(ref this.grouped, e, d);
            } while ((object)b != d);
        }

        private void BindColumns() {
            global::Views.NetworkBrowserControl.ContextMenuHandlers a = new global::Views.NetworkBrowserControl.ContextMenuHandlers();
            a.Owner = this;
            this.PriorityValueColumn.Binding = (global::System.Windows.Data.BindingBase)new global::System.Windows.Data.Binding(RuntimeGuard.Lookup(1924300579)){Mode = global::System.Windows.Data.BindingMode.TwoWay, Converter = (global::System.Windows.Data.IValueConverter)this.GetContextMenuFactory(), ConverterParameter = RuntimeGuard.Lookup(1924557093)};
            this.PriorityFromColumn.SelectedValueBinding = (global::System.Windows.Data.BindingBase)new global::System.Windows.Data.Binding(RuntimeGuard.Lookup(1924289874)){Mode = global::System.Windows.Data.BindingMode.TwoWay, Converter = (global::System.Windows.Data.IValueConverter)global::Views.NetworkBrowserControl.BindingConverters.Instance};
            this.PriorityFromColumn.ClipboardContentBinding = (global::System.Windows.Data.BindingBase)new global::System.Windows.Data.Binding(RuntimeGuard.Lookup(1924289874)){Mode = global::System.Windows.Data.BindingMode.OneWay};
            this.PriorityToColumn.SelectedValueBinding = (global::System.Windows.Data.BindingBase)new global::System.Windows.Data.Binding(RuntimeGuard.Lookup(1924535491)){Mode = global::System.Windows.Data.BindingMode.TwoWay, Converter = (global::System.Windows.Data.IValueConverter)global::Views.NetworkBrowserControl.BindingConverters.Instance};
            this.PriorityToColumn.ClipboardContentBinding = (global::System.Windows.Data.BindingBase)new global::System.Windows.Data.Binding(RuntimeGuard.Lookup(1924535491)){Mode = global::System.Windows.Data.BindingMode.OneWay};
            this.WireLaneEdits();
            this.PriorityGrid.PreviewKeyDown += new global::System.Windows.Input.KeyEventHandler(this.HandleDeleteKeyDown);
            this.PriorityGrid.SelectionChanged += new global::System.Windows.Controls.SelectionChangedEventHandler(a.OnSelectionChanged);
            this.AttachMouseSelection(this.PriorityGrid, null);
            this.AttachMouseSelection(this.ItemsGrid, a.RefreshStopGrid);
            this.AttachMouseSelection(this.VehicleIntervalsGrid, null);
            this.AttachMouseSelection(this.CompositionGrid, a.RefreshSignalGrid);
            this.PriorityGrid.CommandBindings.Add(new global::System.Windows.Input.CommandBinding(global::System.Windows.Input.ApplicationCommands.Copy, a.OnExecuteSelectAll, a.OnCanExecuteSelectAll));
            this.PriorityGrid.ContextMenu = this.CreateGridContextMenu(this.PriorityGrid);
            a.menuItem = new global::System.Windows.Controls.MenuItem(){InputGestureText = RuntimeGuard.Lookup(1924288509)};
            a.menuItem.Click += new global::System.Windows.RoutedEventHandler(a.OnLoadedRefresh);
            this.PriorityGrid.ContextMenu.Items.Insert(0, a.menuItem);
            this.PriorityGrid.ContextMenu.Items.Insert(1, new global::System.Windows.Controls.Separator());
            this.PriorityGrid.ContextMenu.Opened += new global::System.Windows.RoutedEventHandler(a.UpdateSelectionHeader);
            this.Loaded += a.OnModeChanged;
            this.InitializePriorityGrid();
        }

        private void ApplyModeVisibility() {
            if ((object)this.DetailPanel == null) {
                return;
            }

            bool a = this.ItemsGrid.Visibility == global::System.Windows.Visibility.Visible;
            bool b = this.currentEditorKey == global::Views.NetworkObjectKind.LinkConnectors & a;
            bool d = this.currentEditorKey == global::Views.NetworkObjectKind.PriorityRules & a;
            bool e = b | d;
            global::System.Windows.Visibility i = b ? global::System.Windows.Visibility.Visible : global::System.Windows.Visibility.Collapsed;
            global::System.Windows.Visibility j = d ? global::System.Windows.Visibility.Visible : global::System.Windows.Visibility.Collapsed;
            bool n = this.DetailPanel.Visibility == i && this.PriorityPanel.Visibility == j;
            if (n) {
                return;
            }

            this.DetailPanel.Visibility = i;
            this.PriorityPanel.Visibility = j;
            this.MainSplitter.Visibility = (e ? global::System.Windows.Visibility.Visible : global::System.Windows.Visibility.Collapsed);
            this.LeftColumn.Width = new global::System.Windows.GridLength(e ? 3 : 1, global::System.Windows.GridUnitType.Star);
            this.SplitterColumn.Width = new global::System.Windows.GridLength(e ? 5 : 0);
            this.RightColumn.Width = e ? new global::System.Windows.GridLength(2, global::System.Windows.GridUnitType.Star) : new global::System.Windows.GridLength(0);
            bool t = b;
            if (t) {
                this.UpdateLaneGrid();
            }

            bool x = d;
            if (x) {
                this.UpdatePriorityView();
            }
        }

        private global::System.Collections.Generic.IEnumerable<global::ColumnSpec> BuildColumnDescriptors() {
            return new global::ColumnSpec[] { CreateFullSpec(RuntimeGuard.Lookup(1924298297), RuntimeGuard.Lookup(1924535370), 70, null, null), this.CreateToggleSpec(false), CreateFullSpec(RuntimeGuard.Lookup(1924298275), RuntimeGuard.Lookup(1924298269), 95, null, RuntimeGuard.Lookup(1924484073)), CreateParameterSpec(RuntimeGuard.Lookup(1924419983), RuntimeGuard.Lookup(1924419983), 105, RuntimeGuard.Lookup(1924417675)), CreateTextSpec(RuntimeGuard.Lookup(1924289871), RuntimeGuard.Lookup(1924535610), 70), CreateTextSpec(RuntimeGuard.Lookup(1924299109), RuntimeGuard.Lookup(1924299089), 90), CreateFullSpec(RuntimeGuard.Lookup(1924299087), RuntimeGuard.Lookup(1924298255), 100, null, null), CreateFullSpec(RuntimeGuard.Lookup(1924290239), RuntimeGuard.Lookup(1924290196), 120, null, null), CreateFullSpec(RuntimeGuard.Lookup(1924290187), RuntimeGuard.Lookup(1924290280), 150, null, null), CreateFullSpec(RuntimeGuard.Lookup(1924290100), RuntimeGuard.Lookup(1924290093), 110, null, null) };
        }

        private void InitializePriorityGrid() {
            global::System.Action<string, string, double, string> a = this.AddColumn;
            global::System.Action<string, string, double> b = this.AddSimpleColumn;
            a(RuntimeGuard.Lookup(1924290055), RuntimeGuard.Lookup(1924290163), 85, null);
            a(RuntimeGuard.Lookup(1924298275), RuntimeGuard.Lookup(1924298269), 95, null);
            this.ConflictMarkersGrid.Columns.Add(new global::System.Windows.Controls.DataGridTextColumn(){Header = RuntimeGuard.Lookup(1924419983), Binding = (global::System.Windows.Data.BindingBase)new global::System.Windows.Data.Binding(RuntimeGuard.Lookup(1924419983)){Mode = global::System.Windows.Data.BindingMode.OneWay, Converter = (global::System.Windows.Data.IValueConverter)this.GetContextMenuFactory(), ConverterParameter = RuntimeGuard.Lookup(1924417675)}, Width = new global::System.Windows.Controls.DataGridLength(90)});
            b(RuntimeGuard.Lookup(1924289871), RuntimeGuard.Lookup(1924535610), 70);
            b(RuntimeGuard.Lookup(1924299109), RuntimeGuard.Lookup(1924299089), 90);
            a(RuntimeGuard.Lookup(1924299087), RuntimeGuard.Lookup(1924298255), 90, null);
            a(RuntimeGuard.Lookup(1924290158), RuntimeGuard.Lookup(1924290118), 110, RuntimeGuard.Lookup(1924566194));
            a(RuntimeGuard.Lookup(1924290481), RuntimeGuard.Lookup(1924290472), 115, RuntimeGuard.Lookup(1924566194));
            a(RuntimeGuard.Lookup(1924290437), RuntimeGuard.Lookup(1924290557), 110, RuntimeGuard.Lookup(1924554142));
            b(RuntimeGuard.Lookup(1924290530), RuntimeGuard.Lookup(1924290496), 150);
            a(RuntimeGuard.Lookup(1924290362), RuntimeGuard.Lookup(1924290331), 150, null);
            this.ConflictMarkersGrid.SelectionChanged += new global::System.Windows.Controls.SelectionChangedEventHandler(this.OnConflictSelectionChanged);
        }

        internal void AddConflictMarkersChanged(global::System.EventHandler<global::VHelper.VISSIMConflictMarker> a) {
            global::System.EventHandler<global::VHelper.VISSIMConflictMarker> b = this.conflictMarkerSelected;
            global::System.EventHandler<global::VHelper.VISSIMConflictMarker> d;
            do {
                d = b;
                global::System.EventHandler<global::VHelper.VISSIMConflictMarker> e = (global::System.EventHandler<global::VHelper.VISSIMConflictMarker>)global::System.Delegate.Combine(d, a);
                b = global::System.Threading.Interlocked.CompareExchange(ref this.conflictMarkerSelected, e, d);
            } while ((object)b != d);
        }

        internal void RemoveConflictMarkersChanged(global::System.EventHandler<global::VHelper.VISSIMConflictMarker> a) {
            global::System.EventHandler<global::VHelper.VISSIMConflictMarker> b = this.conflictMarkerSelected;
            global::System.EventHandler<global::VHelper.VISSIMConflictMarker> d;
            do {
                d = b;
                global::System.EventHandler<global::VHelper.VISSIMConflictMarker> e = (global::System.EventHandler<global::VHelper.VISSIMConflictMarker>)global::System.Delegate.Remove(d, a);
                b = global::System.Threading.Interlocked.CompareExchange(ref this.conflictMarkerSelected, e, d);
            } while ((object)b != d);
        }

        private void UpdatePriorityView() {
            bool d = (object)this.ConflictMarkersGrid == null || this.PriorityPanel.Visibility != global::System.Windows.Visibility.Visible;
            if (d) {
                return;
            }

            var a = this.ItemsGrid.SelectedItems.OfType<global::VHelper.VISSIMPriorityRule>().ToList();
            var j = a.Count <= 0 ? this.network?.PriorityRules.Values.ToList() ?? new global::System.Collections.Generic.List<global::VHelper.VISSIMPriorityRule>() : a;
            var b = j.OrderBy(global::Views.NetworkBrowserControl.DelegateCache.PriorityRuleKey ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetRuleId).SelectMany(global::Views.NetworkBrowserControl.DelegateCache.RuleConflictMarkers ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetConflictMarkers).ToList();
            this.ConflictMarkersGrid.ItemsSource = b;
            this.PriorityText.Text = (a.Count == 1 ? string.Format(global::System.Globalization.CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924290375), a[0].ID, b.Count) : string.Format(global::System.Globalization.CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924290407), b.Count));
        }

        private void UpdateLaneGrid() {
            global::Views.NetworkBrowserControl.LaneFilter b = new global::Views.NetworkBrowserControl.LaneFilter();
            b.Owner = this;
            bool z = this.PriorityGrid == null || this.DetailPanel.Visibility != global::System.Windows.Visibility.Visible;
            if (z) {
                return;
            }

            b.LaneKeys = new global::System.Collections.Generic.HashSet<global::System.Tuple<long, int>>(this.PriorityGrid.SelectedItems.OfType<global::Views.NetworkBrowserControl.LaneBrowserRow>().Select(global::Views.NetworkBrowserControl.DelegateCache.LaneRowKey ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetLaneKey));
            global::System.Collections.Generic.List<global::LinkModel> i = this.ItemsGrid.SelectedItems.OfType<global::LinkModel>().Where(b.HasConnector).OrderBy(global::Views.NetworkBrowserControl.DelegateCache.LinkKeyC ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetLinkId).ToList();
            global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.LaneBrowserRow> n = new global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.LaneBrowserRow>();
            foreach (global::LinkModel d in i) {
                global::SegmentProfile e = d as global::SegmentProfile;
                for (int a = 0; a < d.NumofLanes; a++) {
                    string y = null;
                    if (e != null) {
                        int startLane = a < e.GetFromLanes().Count ? e.GetFromLanes()[a] : 0;
                        int endLane = a < e.GetToLanes().Count ? e.GetToLanes()[a] : 0;
                        string start = startLane <= 0 ? RuntimeGuard.Lookup(1924555694) : e.StartTick().ToString() + RuntimeGuard.Lookup(1924544803) + startLane.ToString();
                        string end = endLane <= 0 ? RuntimeGuard.Lookup(1924555694) : e.EndTick().ToString() + RuntimeGuard.Lookup(1924544803) + endLane.ToString();
                        y = start + RuntimeGuard.Lookup(1924552924) + end;
                    }

                    global::System.Collections.Generic.List<int> closures = d.LaneClosuresClass.GetClosures(a + 1);
                    n.Add(new global::Views.NetworkBrowserControl.LaneBrowserRow() {
                        Road = d,
                        Number = a + 1,
                        Width = e == null && a < d.GetLanewidths().Count ? d.GetLanewidths()[a] : float.NaN,
                        Blocked = FormatVehicleTypeList(closures),
                        BehaviorType = d.GetLaneTypeMap().TryGetValue(a + 1, out int behaviorType) ? new int?(behaviorType) : null,
                        DisplayType = d.GetTypeIdMap().TryGetValue(a + 1, out int displayType) ? new int?(displayType) : null,
                        NoLeftAll = d.IsNoLeftLaneChange(a + 1),
                        NoLeftClasses = FormatVehicleTypeList(d.NoLeftLaneChangeVehicleClassbyLane.GetClosures(a + 1)),
                        NoRightAll = d.IsNoRightLaneChange(a + 1),
                        NoRightClasses = FormatVehicleTypeList(d.NoRightLaneChangeVehicleClassbyLane.GetClosures(a + 1)),
                        Joins = y
                    });
                }
            }

            this.PriorityValueColumn.Header = RuntimeGuard.Lookup(1924290706) + this.GetDistanceUnitLabel() + RuntimeGuard.Lookup(1924536465);
            global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.TypeOption> t = new global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.TypeOption>() { global::Views.NetworkBrowserControl.TypeOption.Shown(0, RuntimeGuard.Lookup(1924290688)) };
            b.AllTypes = this.GetLinkBehaviorTypeOptions().ToList();
            t.AddRange(b.AllTypes.Concat(i.SelectMany(global::Views.NetworkBrowserControl.DelegateCache.LaneBehaviorTypes ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetLaneBehaviorTypes).Where(b.AllTypesMatch).Distinct().Select(global::Views.NetworkBrowserControl.DelegateCache.IntToTypeOptionA ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.ToUnnamedTypeOption)));
            this.PriorityFromColumn.ItemsSource = t;
            this.PriorityFromColumn.Visibility = this.network != null && this.network.NetworkVersion >= 700 ? global::System.Windows.Visibility.Visible : global::System.Windows.Visibility.Collapsed;
            global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.TypeOption> x = new global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.TypeOption>() { global::Views.NetworkBrowserControl.TypeOption.Shown(0, RuntimeGuard.Lookup(1924290688)) };
            b.SelectedTypes = this.GetDisplayTypeOptions().ToList();
            x.AddRange(b.SelectedTypes.Concat(i.SelectMany(global::Views.NetworkBrowserControl.DelegateCache.LaneDisplayTypes ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetLaneDisplayTypes).Where(b.AllSelectedMatch).Distinct().Select(global::Views.NetworkBrowserControl.DelegateCache.IntToTypeOptionB ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.ToUnnamedTypeOption)));
            this.PriorityToColumn.ItemsSource = x;
            this.PriorityToColumn.Visibility = this.network != null && this.network.NetworkVersion >= 600 ? global::System.Windows.Visibility.Visible : global::System.Windows.Visibility.Collapsed;
            global::DataGridEdits.CancelEdits(this.PriorityGrid);
            this.PriorityGrid.ItemsSource = n;
            b.LanePredicate ??= b.HasLaneKey;
            foreach (global::Views.NetworkBrowserControl.LaneBrowserRow row in n.Where(b.LanePredicate)) {
                this.PriorityGrid.SelectedItems.Add(row);
            }

            this.SummaryText.Text = (i.Count == 0 ? RuntimeGuard.Lookup(1924290614) : (i.Count == 1 ? RuntimeGuard.Lookup(1924290758) + DescribeRoad(i[0]) : string.Format(global::System.Globalization.CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924290813), i.Count)));
            this.UpdateButtonStates();
        }

        private void UpdateButtonStates() {
            bool b = this.ApplyButton != null;
            if (b) {
                this.ApplyButton.IsEnabled = this.ItemsGrid.SelectedItems.Count > 0;
                this.ContextMenuButton.IsEnabled = this.PriorityGrid.Items.Count > 0;
                int a = this.PriorityGrid.SelectedItems.Count;
                this.ConfirmButton.IsEnabled = a > 0;
                this.ConfirmButton.ToolTip = (a == 0 ? RuntimeGuard.Lookup(1924290962) : (a == 1 ? RuntimeGuard.Lookup(1924290651) : string.Format(global::System.Globalization.CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924290590), a)));
            }
        }


        private void OnApplyClick(object a, global::System.Windows.RoutedEventArgs b) {
            this.ApplyLaneSelection();
        }




        private void ApplyLaneSelection() {
            var a = this.PriorityGrid.SelectedItems.OfType<global::Views.NetworkBrowserControl.LaneBrowserRow>().GroupBy(global::Views.NetworkBrowserControl.DelegateCache.LaneRoadKey ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetRoadId).ToDictionary(global::Views.NetworkBrowserControl.DelegateCache.LaneGroupKey ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetGroupKey, global::Views.NetworkBrowserControl.DelegateCache.LaneGroupNumbers ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetLaneNumbers);
            bool b = a.Count > 0;
            if (b) {
                this.ApplyVehicleTypeMap(a);
            }
        }
    }
}
