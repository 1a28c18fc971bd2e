/*
 * Parts of the network browser moved aside unchanged (out of the build): each needs members that
 * stand nowhere under any name, or has several equally fitting candidates. Where the rest of the
 * control calls a piece, a partial-method stand-in stands in NetworkBrowserControl.Handlers.cs or
 * .EditsAndFilters.cs / NetworkBrowserControl.RouteFilterAndRows.xaml.cs, so the call does nothing until the piece is written.
 * - ApplyLinkObjectColor (from ApplyColorRules): the links' object colour getter autm is lost and
 *   no colour of the links stands anywhere; the links' entry has no object colour.
 * - WireIntervalEdits, WireSecondaryMenu (from WireGridEvents) with GridEventWirer's
 *   OnCommandExecuted, OnCommandCanExecute and UpdateSecondaryMenu: the interval grid's edit
 *   handler aivy, its paste (ExecuteColumnCommand, editableColumn) and the composition menu item's
 *   click ajin and route test IsCountedRoute are lost.
 * - WireLaneEdits (from NetworkBrowserControl.LaneGrid.g.cs BindColumns): the lane grid's edit handler aivw is lost.
 * - ApplyVehicleTypeMap (lane removal: its closure LinkCountClosure and the edit session are lost;
 *   deleting lanes in the lane grid does nothing) and ApplyLaneCountEdit (its closure's four
 *   members ajbj/ajbk/ajbl/ausu are lost; the links' lanes column is not offered).
 * - GetRoadRowSources, GetLinkRowSources: lost column iterators (ReportSectionEnumerator,
 *   CompositionRowSource); nothing calls them (the links' columns are BuildLinkColumns).
 * - OnRequestConflicts with ConflictSelection: Edit(keys, 1) has several candidates; the page's
 *   handler (in Handlers) calls it through the stand-in OnRequestConflictsAside.
 * - The lane grid's selection menu: OnContextMenuOpened, CreateMenuItem, MenuItemState,
 *   GetLaneRows, GetLaneRowsInRange, LaneSelector (NetworkEditor.OnNetworkChanged with five
 *   arguments, its report overload and the labels NetworkEditor.aqal stand nowhere); the page's
 *   handler OnContextMenuOpened (in Handlers) calls it through the stand-in OnContextMenuOpenedAside.
 * - The signal head table (BuildSignalHeadRows, ApplySignalHeadEdit, ApplySignalHeadTypeEdit,
 *   SignalHeadSelector): the editor has no signal head change under any name and UpFilterClosure
 *   stands nowhere; the signal heads show the common columns.
 * - CreateValueColumn (TotalValueConverter stands nowhere) and CreateVisibilityColumn (its click
 *   handler OnVisibilityToggled is lost); nothing calls either.
 * - GetBrowserRows, ComputeCacheKey: the corridor OD zone rows' generator GenerateRows and the
 *   signatures NetworkStateTracker.GetSignature / Snapshot.GetDataSignature stand nowhere; the
 *   corridor OD zone section lists no rows.
 * - From NetworkBrowserControl.RouteFilterAndRows.xaml.cs (another version's builders): OnVehicleInputsLoaded(IList<RouteChoice>)
 *   (which routes and decisions count as added is lost), BuildTrafficCompositionRows (replaced by
 *   this version's CompositionRowScope, in Handlers), BuildLinkCountRows, BuildCountColumns,
 *   HasLinkCountsForType and SelectColumnItems (the links' count members stand nowhere),
 *   BuildTurningCountRows and GetDistinctNodeNames (replaced by this version's
 *   TurningCountRowProjector, in Handlers), BuildStreetLightRows (its period members stand
 *   nowhere); BuildLinkCountRows and BuildStreetLightRows stand in Handlers and call these two
 *   through the stand-ins BuildLinkCountRowsAside / BuildStreetLightRowsAside, so the imported
 *   link count and StreetLight OD sections list no rows until they are written.
 * - Closure classes nothing creates (their creating code is lost; several read data-record
 *   members that exist nowhere): LinkIdSelector, ExpectedFlowUpdater, SpeedUpdater,
 *   LaneRoadMatcher, NotesUpdater, ParkingCapacityUpdater, CorridorRowFactory, ImportNameUpdater,
 *   ItemListScope, TypeFilterScope, LongKeysScope, DoubleValueScope, SignalValueScope,
 *   VehicleAttributeScope, ODRowScope, ReferenceScope, TextValueScope, DoubleFilterScope,
 *   DoubleSetScope, DistanceScope, LaneBanScope, LaneKeyScope, LaneKeyStep, LaneFilterScope,
 *   TupleFilterScope, FlowRateAssigner, WidthAssigner, ObjectCallState, SignalHeadNameAssigner.
 * The other version (src/CorridorEditor/DataBrowserControl*, a browser without editing) was read
 * for every piece: it has no cell edit, paste, menu item, lane grid, popup, visibility column or
 * link count/OD row builders of this version's shape, and its links' entry gets no colour (so
 * nothing there for autm, aivy, aivw, ajin, IsCountedRoute, ExecuteColumnCommand/editableColumn or
 * OnVisibilityToggled); its value column takes a converter that stands nowhere here either
 * (CellValueConverter, as TotalValueConverter). Its UpdateButtons is OnVehicleInputsLoaded's twin
 * (called at the same places: UpdateSummary~UpdateCountLabels, ReloadRoutes~ResetRouteSelection),
 * but it counts the selected and all routes on two buttons, not the added routes and decisions the
 * piece reads (auzi, aupw/auwb, aurb), so it gives them no twin.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Views
{
	public sealed partial class NetworkBrowserControl
	{
		static partial void ApplyLinkObjectColor(ObjectPanel panel)
		{
			// No colour setter is passed here, only a getter and the "CornerRadius" argument.
			panel.SetObjectColorAccessors((NetworkBrowserControl.DelegateCache.GetColorA != null) ? NetworkBrowserControl.DelegateCache.GetColorA : (NetworkBrowserControl.DelegateCache.GetColorA = new Func<Color>(NetworkBrowserControl.DelegateCache.Instance.autm)), null, "CornerRadius");
		}

		// From WireGridEvents (NetworkBrowserControl.GridSetup.cs): the interval grid's edit handler aivy is
		// lost, and its paste reads the current column against a column field that is lost.
		partial void WireIntervalEdits(NetworkBrowserControl.GridEventWirer wirer)
		{
				// Paste on the interval grid is routed through the wirer, which decides both
				// whether the command can run and what it does.
				this.VehicleIntervalsGrid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, new ExecutedRoutedEventHandler(wirer.OnCommandExecuted), new CanExecuteRoutedEventHandler(wirer.OnCommandCanExecute)));
				this.VehicleIntervalsGrid.CellEditEnding += new EventHandler<DataGridCellEditEndingEventArgs>(this.aivy);
		}

		// From WireGridEvents: the composition menu item's click handler ajin and its route test
		// IsCountedRoute are lost.
		partial void WireSecondaryMenu(NetworkBrowserControl.GridEventWirer wirer)
		{
				wirer.SecondaryMenuItem = new MenuItem();
				wirer.SecondaryMenuItem.Click += new RoutedEventHandler(wirer.ajin);
				// Insert at index 2 requires the composition menu to already hold at least two
				// items, or ItemCollection.Insert throws.
				this.CompositionGrid.ContextMenu.Items.Insert(2, wirer.SecondaryMenuItem);
				this.CompositionGrid.ContextMenu.Opened += new RoutedEventHandler(wirer.UpdateSecondaryMenu);
		}

		// From NetworkBrowserControl.GridSetup.cs
		/// <summary>
		/// Returns a lazily enumerated sequence bound to this control; nothing is produced until it
		/// is enumerated.
		/// </summary>
		private IEnumerable<ColumnSpec> GetRoadRowSources()
		{
			checked
			{
				return new NetworkBrowserControl.ReportSectionEnumerator(-2)
				{
					ajzl = this
				};
			}
		}

		// From NetworkBrowserControl.GridSetup.cs
		private IEnumerable<ColumnSpec> GetLinkRowSources()
		{
			checked
			{
				return new NetworkBrowserControl.CompositionRowSource(-2)
				{
					ajdq = this
				};
			}
		}

		// From NetworkBrowserControl.GridSetup.cs
		/// <summary>
		/// The text is parsed as an integer in the current culture, and an unparsable value only
		/// shows a status message. A single-row edit equal to the current lane count is a no-op.
		/// Otherwise the keys are resolved and filtered into links. If the count is at least 1 and
		/// those links pass the any/all checks, a per-link map keyed by link id is applied. Every
		/// other case, including "0", goes through RunOnDispatcher.
		/// </summary>
		private void ApplyLaneCountEdit(LinkModel road, List<long> ids, DataGridCellEditEndingEventArgs e)
		{
			checked
			{
				NetworkBrowserControl.CellEditHandler handler = new NetworkBrowserControl.CellEditHandler();
				handler.owner = this;
				handler.keys = ids;
				string text = ((TextBox)e.EditingElement).Text.Trim();
				bool flag = !int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out handler.index);
				if (flag)
				{
					this.RaiseStatusMessage("値が無効です");
				}
				else
				{
					bool flag2 = handler.keys.Count == 1 && handler.index == road.NumofLanes;
					if (!flag2)
					{
						List<LinkModel> list = Enumerable.ToList<LinkModel>(Enumerable.Where<LinkModel>(Enumerable.Select<long, LinkModel>(handler.keys, new Func<long, LinkModel>(handler.ajbj)), NetworkBrowserControl.DelegateCache.LinkFilterA ?? (NetworkBrowserControl.DelegateCache.LinkFilterA = new Func<LinkModel, bool>(NetworkBrowserControl.DelegateCache.Instance.IsLinkFound))));
						bool flag3 = handler.index >= 1 && Enumerable.Any<LinkModel>(list, new Func<LinkModel, bool>(handler.ajbj)) && Enumerable.All<LinkModel>(list, new Func<LinkModel, bool>(handler.ajbk));
						if (flag3)
						{
							// Only links passing ajbl enter the map, and each link id must be
							// unique or ToDictionary throws.
							this.ApplyVehicleTypeMap(Enumerable.ToDictionary<LinkModel, long, IList<int>>(Enumerable.Where<LinkModel>(list, new Func<LinkModel, bool>(handler.ajbl)), (NetworkBrowserControl.DelegateCache.LinkKeyB ?? (NetworkBrowserControl.DelegateCache.LinkKeyB = new Func<LinkModel, long>(NetworkBrowserControl.DelegateCache.Instance.GetLinkId))), new Func<LinkModel, IList<int>>(handler.ausu)));
						}
						else
						{
							this.RunOnDispatcher(new Func<NetworkEditor, ValidationResult>(handler.ajbj));
						}
					}
				}
			}
		}

		// From NetworkBrowserControl.EditsAndFilters.cs
		/// <summary>
		/// Both branches defer the work, so the caller returns before the counts are applied.
		/// Without an editSession the closure goes through RunOnDispatcher as a builder step; with
		/// one, RaiseCounts is posted straight to the dispatcher.
		/// </summary>
		partial void ApplyVehicleTypeMap(Dictionary<long, IList<int>> counts)
		{
			LinkCountClosure closure = new LinkCountClosure();
			closure.Counts = counts;
			closure.Owner = this;
			if (editSession == null)
			{
				RunOnDispatcher(closure.BuildCounts);
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(closure.RaiseCounts), DispatcherPriority.Background);
			}
		}

		// From NetworkBrowserControl.FiltersAndBinders.cs (nothing creates it)
        /// <summary>
        /// Holds the link IDs that BuildLinkSelection passes to RouteBuilder.SelectLinks.
        /// </summary>
        private sealed class LinkIdSelector {
            public List<long> LinkIds;
            public LinkIdSelector() {
            }
            internal RoutePlanResult BuildLinkSelection(RouteBuilder builder) {
                return builder.SelectLinks(LinkIds);
            }
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs (nothing creates it)
        private sealed class ExpectedFlowUpdater {
            public double FlowValue;
            public ExpectedFlowUpdater() {
            }
            /// <summary>
            /// Bulk-edit callback: every sample gets the same FlowValue, the segment is not
            /// consulted, and the constant true return lets every sample be accepted.
            /// </summary>
            internal bool ApplyFlowValue(LaneSegment segment, RouteBuilder.TravelTimeSample sample) {
                sample.ExpectedFlow = FlowValue;
                return true;
            }
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs (nothing creates it)
        private sealed class SpeedUpdater {
            public double SpeedValue;
            public SpeedUpdater() {
            }
            /// <summary>
            /// Same pattern as the flow updater: every sample gets SpeedValue and is accepted.
            /// </summary>
            internal bool ApplySpeedValue(LaneSegment segment, RouteBuilder.TravelTimeSample sample) {
                sample.Speed = SpeedValue;
                return true;
            }
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs (nothing creates it)
        private sealed class LaneRoadMatcher {
            public LaneBrowserRow Reference;
            public long RoadId;
            public List<int> LaneNumbers;
            public double Share;
            public LaneRoadMatcher() {
            }
            internal bool IsSameRoad(LaneBrowserRow row) {
                // Matches rows on the same road as Reference, comparing road IDs only.
                return row.RoadID == Reference.RoadID;
            }

            internal RoutePlanResult BuildLaneSelection(RouteBuilder builder) {
                // Uses RoadId, LaneNumbers and Share, independent of Reference.
                return builder.ApplyChanges(RoadId, LaneNumbers, Share);
            }
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs (nothing creates it)
        private sealed class NotesUpdater {
            public string NotesValue;
            public NotesUpdater() {
            }
            /// <summary>
            /// Every detector gets the same notes text; the detector object itself is not read.
            /// </summary>
            internal bool ApplyNotes(Detector detector, RouteBuilder.DetectorData data) {
                data.Notes = NotesValue;
                return true;
            }
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs (nothing creates it)
        private sealed class ParkingCapacityUpdater {
            public double CapacityValue;
            public ParkingCapacityUpdater() {
            }
            internal bool ApplyCapacity(VISSIMParkingLot parkingLot, RouteBuilder.ParkingLotData data) {
                // Every parking lot gets the same capacity.
                data.Capacity = CapacityValue;
                return true;
            }
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs (nothing creates it)
        private sealed class CorridorRowFactory {
            public FreewayCorridorDefinition Definition;
            public CorridorRowFactory() {
            }
            /// <summary>
            /// Corridor type is Arterial or else the other label. Zone type is checked in order:
            /// internal transfer first, then Both ends, then origin-accepting, otherwise the last
            /// label. So a transfer zone whose type is Both still shows as a transfer.
            /// </summary>
            internal CorridorODZoneBrowserRow CreateCorridorRow(ZoneDefinition zone) {
                return new CorridorODZoneBrowserRow
                {
                    Corridor = Definition.Name,
                    CorridorType = ((Definition.CorridorType == VHelper.CorridorType.Arterial) ? LocalizedStrings.GetString(1924552709) : LocalizedStrings.GetString(1924552899)),
                    ZoneID = zone.ZoneId,
                    StreetLightZone = zone.StreetLightZoneId,
                    ZoneType = zone.IsInternalTransfer() ? LocalizedStrings.GetString(1924285666) : ((zone.Type == ConnectionEnd.Both) ? LocalizedStrings.GetString(1924285689) : (zone.AcceptsOrigin() ? LocalizedStrings.GetString(1924558316) : LocalizedStrings.GetString(1924558322))),
                    Description = zone.Description,
                    Link = zone.GetLinkNumber(),
                    Ramp = zone.GetStartNodeId(),
                    Target = zone.GetSpeed(),
                    TargetSource = FormatLinkLabel(zone.GetComment()),
                    Zone = zone,
                    CorridorID = this.Definition.Id
                };
            }
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs (nothing creates it)
        private sealed class ImportNameUpdater {
            public string NameValue;
            public ImportNameUpdater() {
            }
            internal bool ApplyName(RouteOptions options, RouteBuilder.RouteRequest request) {
                // Every request gets the same name.
                request.Name = NameValue;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class ItemListScope
        {
            public List<KeyedValue> items;

            /// <summary>
            /// Hands the whole captured list of KeyedValue items to the editor as one edit.
            /// </summary>
            internal ValidationResult BuildItemsStep(NetworkEditor editor)
            {
                return editor.Edit(items);
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class TypeFilterScope
        {
            public string typeName;

            internal bool ApplyTypeName(LaneSegment segment, NetworkEditor.TravelTimeSample sample)
            {
                sample.TypeName = typeName;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class LongKeysScope
        {
            public List<long> keys;

            internal ValidationResult BuildLongKeysStep(NetworkEditor editor)
            {
                // Unlike the other key scopes, this one removes the keyed objects instead of
                // editing them.
                return editor.Remove(keys);
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class DoubleValueScope
        {
            public double value;

            internal bool ApplyDoubleValue(LaneInfo lane, NetworkEditor.SignalHeadData data)
            {
                data.Value = value;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class SignalValueScope
        {
            public double value;

            internal bool ApplySignalValue(VISSIMSignalHead signalHead, NetworkEditor.SignalHeadSettings settings)
            {
                settings.Value = value;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class VehicleAttributeScope
        {
            public string text;

            internal bool ApplyAttribute(VISSIMVehicleAttributeDecision decision, NetworkEditor.VehicleAttributeData data)
            {
                data.Text = text;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class ODRowScope
        {
            public string sourceFile;
            public string sourcePath;
            public string worksheet;

            internal ImportedStreetLightODBrowserRow CreateODRow(ReportRow row)
            {
                // Copies one report row into a browser row: Code becomes the origin zone, Category
                // the destination zone, Unit the day type and Description the day part.
                return new ImportedStreetLightODBrowserRow
                {
                    SourceFile = sourceFile,
                    SourcePath = sourcePath,
                    Worksheet = worksheet,
                    OriginZone = row.Code,
                    DestinationZone = row.Category,
                    DayType = row.Unit,
                    DayPart = row.Description,
                    Trips = row.Amount
                };
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class ReferenceScope
        {
            public string reference;

            internal bool ApplyReference(ElevatedObstacle obstacle, NetworkEditor.SignalData data)
            {
                data.Reference = reference;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class TextValueScope
        {
            public string text;

            internal bool ApplyText(LaneSpeedRecord record, NetworkEditor.ConnectorData data)
            {
                data.Text = text;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class DoubleFilterScope
        {
            public double value;

            internal bool ApplyValue(VISSIMVehicleAttributeDecision decision, NetworkEditor.VehicleAttributeData data)
            {
                data.Value = value;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class DoubleSetScope
        {
            public double value;

            internal bool ApplyDoubleSet(LaneRecord lane, NetworkEditor.LinkData data)
            {
                data.Value = value;
                return true;
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        /// <summary>
        /// Shared state for a lane ban edit. banBlocked selects the blocked-lane mode, and
        /// otherwise leftSide chooses between the left and right vehicle-class bans. lanes holds
        /// the (road id, lane number) pairs the edit applies to.
        /// </summary>
        private sealed class LaneBanScope
        {
            public bool banBlocked;
            public bool leftSide;
            public List<int> laneNumbers;
            public NetworkBrowserControl owner;
            public List<Tuple<long, int>> lanes;
            public VehicleClassFilter.ChoiceOptions modeOptions;

            internal bool CanBanLane(LaneBrowserRow row)
            {
                // In blocked mode every row qualifies. Otherwise the row's left or right
                // capability flag decides.
                return banBlocked || (leftSide ? row.CanBanLeftClasses : row.CanBanRightClasses);
            }

            internal string GetLaneBanText(LaneBrowserRow row)
            {
                return banBlocked ? row.Blocked : (leftSide ? row.NoLeftClasses : row.NoRightClasses);
            }

            internal IEnumerable<int> GetLaneNumbers(int laneNumber)
            {
                // Only lane number 0 returns the captured list of lane numbers. Every other number
                // returns null, so callers must handle null.
                return laneNumber == 0 ? laneNumbers : null;
            }

            internal void ApplyLaneBan(bool isBan, List<int> classes)
            {
                var keyScope = new LaneKeyScope { owner = this, classes = classes };

                if (!banBlocked)
                {
                    // Side-specific mode: the step edits the lanes' left or right class list with
                    // the chosen classes.
                    owner.RunOnDispatcher(keyScope.BuildLaneKeysStep);
                }
                else
                {
                    // Blocked mode: the combo box's SelectedIndex is cast straight to
                    // VehicleClassMode, so the item order in that combo must match the enum's
                    // numeric values.
                    var step = new LaneKeyStep
                    {
                        laneKeyScope = keyScope,
                        mode = (NetworkEditor.VehicleClassMode)modeOptions.SelectedIndex
                    };
                    owner.RunOnDispatcher(step.BuildLaneKeyStep);
                }
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class LaneKeyScope
        {
            public List<int> classes;
            public LaneBanScope owner;

            internal ValidationResult BuildLaneKeysStep(NetworkEditor editor)
            {
                return editor.Edit(owner.lanes, owner.leftSide, classes);
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class LaneKeyStep
        {
            public NetworkEditor.VehicleClassMode mode;
            public LaneKeyScope laneKeyScope;

            internal ValidationResult BuildLaneKeyStep(NetworkEditor editor)
            {
                // Blocked-mode edit: passes the lanes, the chosen classes and the VehicleClassMode
                // cast from the combo index.
                return editor.Edit(laneKeyScope.owner.lanes, laneKeyScope.classes, mode);
            }
        }

		// From NetworkBrowserControl.RowsAndAssigners.cs (nothing creates it)
    /// <summary>
    /// Captures a lane list and a mode so that ResolveLaneFilter matches Func&lt;NetworkEditor,
    /// ValidationResult&gt;. Both fields must be assigned before the delegate runs, because they
    /// are read only when it is invoked.
    /// </summary>
    private sealed class LaneFilterScope
    {
      internal ValidationResult ResolveLaneFilter(NetworkEditor a)
      {
        return a.ifw((IEnumerable<Position2>)this.Lanes, this.Mode);
      }

      public List<Position2> Lanes;

      public int Mode;
    }

		// From NetworkBrowserControl.RowsAndAssigners.cs (nothing creates it)
    /// <summary>
    /// The two methods differ only in the editor method they call. Settings.Value is read at
    /// invocation, so a change made to the holder after capture is still seen.
    /// </summary>
    private sealed class TupleFilterScope
    {
      internal ValidationResult ResolveTupleFilter(NetworkEditor a)
      {
        return a.ifw((IEnumerable<Tuple<long, int>>)this.Keys, this.Settings.Value);
      }

      internal ValidationResult ResolveTupleFilterExact(NetworkEditor a)
      {
        return a.ifx((IEnumerable<Tuple<long, int>>)this.Keys, this.Settings.Value);
      }

      public List<Tuple<long, int>> Keys;

      public NetworkBrowserControl.IntHolder Settings;
    }

		// From NetworkBrowserControl.RowsAndAssigners.cs (nothing creates it)
    /// <summary>
    /// Always returns true after storing the captured rate in the detector record.
    /// </summary>
    private sealed class FlowRateAssigner
    {
      internal bool AssignFlowRate(Detector a, NetworkEditor.DetectorData b)
      {
        b.ioi = this.FlowRate;
        return true;
      }

      public double FlowRate;
    }

		// From NetworkBrowserControl.RowsAndAssigners.cs (nothing creates it)
    private sealed class WidthAssigner
    {
      /// <summary>
      /// Always returns true after storing the captured width in the signal head record.
      /// </summary>
      internal bool AssignWidth(LaneInfo a, NetworkEditor.SignalHeadData b)
      {
        b.iwf = this.Width2;
        return true;
      }

      public double Width2;
    }

		// From NetworkBrowserControl.RowsAndAssigners.cs (nothing creates it)
    private sealed class ObjectCallState
    {
      /// <summary>
      /// Scope must be non-null when this runs, because its Key is read at call time.
      /// </summary>
      internal ValidationResult ResolveSelection(NetworkEditor a)
      {
        return a.ifw(this.Scope.Key, this.Flag, (IEnumerable<int>)this.Ids);
      }

      public bool Flag;

      public List<int> Ids;

      public ActionContext Scope;
    }

		// From NetworkBrowserControl.RowsAndAssigners.cs (nothing creates it)
    private sealed class SignalHeadNameAssigner
    {
      internal bool AssignName(VISSIMSignalHead a, NetworkEditor.SignalHeadSettings b)
      {
        b.izb = this.Name;
        return true;
      }

      public string Name;
    }

		// From NetworkBrowserControl.EditScopes.xaml.cs: Edit(keys, 1) has several candidates
        private sealed class ConflictSelection
        {
            public List<long> keys;

            internal ValidationResult BuildKeysStep(NetworkEditor editor)
            {
                // Passes the captured keys together with the fixed argument 1 to this Edit
                // overload.
                return editor.Edit(keys, 1);
            }
        }

		// From NetworkBrowserControl.LaneGrid.g.cs (the page's handler OnRequestConflicts calls it through this stand-in)
        partial void OnRequestConflictsAside(object a, global::System.Windows.RoutedEventArgs b) {
            global::Views.NetworkBrowserControl.ConflictSelection d = new global::Views.NetworkBrowserControl.ConflictSelection();
            d.keys = this.ItemsGrid.SelectedItems.OfType<global::LinkModel>().Select(global::Views.NetworkBrowserControl.DelegateCache.LinkKeyD ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetLinkId).ToList();
            bool e = d.keys.Count > 0;
            if (e) {
                this.RunOnDispatcher(d.BuildKeysStep);
            }
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs: the interval grid's paste (ExecuteColumnCommand and editableColumn are
		// lost) and the composition menu item's update (IsCountedRoute is lost).
		private sealed partial class GridEventWirer
		{
            internal void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e) {
                Owner.ExecuteColumnCommand();
                // Marking the event handled stops it from routing further once the column command
                // has run.
                e.Handled = true;
            }
            internal void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
                // Executable only while the current cell is in the editable column; this compares
                // column references.
                e.CanExecute = Owner.ItemsGrid.CurrentCell.Column == Owner.editableColumn;
                e.Handled = true;
            }
            internal void UpdateSecondaryMenu(object sender, RoutedEventArgs e) {
                // Counts only selected items that are Route and pass IsCountedRoute; other
                // selected rows are ignored.
                int count = System.Linq.Enumerable.Count(System.Linq.Enumerable.OfType<Route>(Owner.CompositionGrid.SelectedItems), DelegateCache.Instance.IsCountedRoute);
                SecondaryMenuItem.IsEnabled = count > 0;
                // Only counts above 1 use the count format; 1 uses fixed text, and 0 also uses it
                // but disables the entry.
                SecondaryMenuItem.Header = ((count > 1) ? string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924285831), count) : LocalizedStrings.GetString(1924285882));
                SecondaryMenuItem.ToolTip = LocalizedStrings.GetString(1924285907);
            }
		}

		// From NetworkBrowserControl.EditsAndFilters.cs
		/// <summary>
		/// Group options include labels already on signal heads. Type options are the static Types
		/// list followed by the labels in use, passed through the cached filter and with duplicates
		/// removed. Each editable column sends its edits by key to its own apply method.
		/// </summary>
		private IEnumerable<ColumnSpec> BuildSignalHeadRows()
		{
			IEnumerable<string> headLabels = network?.AllSignalHeads.Select(DelegateCache.SignalHeadLabelA ?? (DelegateCache.SignalHeadLabelA = new Func<VISSIMSignalHead, string>(DelegateCache.Instance.InvokeSignalHeadLabelA)));
			List<TextOption> groupOptions = BuildSignalGroupOptions(headLabels);
			string[] types = VISSIMSignalHead.Types;
			IEnumerable<string> usedTypes = network?.AllSignalHeads.Select(DelegateCache.SignalHeadLabelB ?? (DelegateCache.SignalHeadLabelB = new Func<VISSIMSignalHead, string>(DelegateCache.Instance.InvokeSignalHeadLabelB)));
			// Without a network usedTypes is null, and Concat would throw on it, so it is replaced
			// by an empty sequence.
			if (usedTypes == null)
			{
				usedTypes = Enumerable.Empty<string>();
			}
			List<TextOption> typeOptions = types.Concat(usedTypes)
				.Where(DelegateCache.TextFilterC ?? (DelegateCache.TextFilterC = new Func<string, bool>(DelegateCache.Instance.InvokeTextFilterC)))
				.Distinct()
				.Select(DelegateCache.TextToOption ?? (DelegateCache.TextToOption = new Func<string, TextOption>(DelegateCache.Instance.InvokeTextToOption)))
				.ToList();
			return new ColumnSpec[]
			{
				CreateFullSpec(LocalizedStrings.GetString(1924298297), LocalizedStrings.GetString(1924535370), 70.0, null, null),
				CreateToggleSpec(true),
				CreateFullSpec(LocalizedStrings.GetString(1924298275), LocalizedStrings.GetString(1924298269), 95.0, null, LocalizedStrings.GetString(1924300342)),
				CreateEditSpec(LocalizedStrings.GetString(1924411629), LocalizedStrings.GetString(1924291918)),
				CreateChoiceSpec(LocalizedStrings.GetString(1924292229), LocalizedStrings.GetString(1924292235), 110.0, groupOptions, CreateCellEditHandler<VISSIMSignalHead>(DelegateCache.SignalHeadKeyA ?? (DelegateCache.SignalHeadKeyA = new Func<VISSIMSignalHead, long>(DelegateCache.Instance.InvokeSignalHeadKeyA)), ApplySignalHeadEdit)),
				CreateChoiceSpec(LocalizedStrings.GetString(1924625640), LocalizedStrings.GetString(1924292141), 100.0, typeOptions, CreateCellEditHandler<VISSIMSignalHead>(DelegateCache.SignalHeadKeyB ?? (DelegateCache.SignalHeadKeyB = new Func<VISSIMSignalHead, long>(DelegateCache.Instance.InvokeSignalHeadKeyB)), ApplySignalHeadTypeEdit)),
				CreateFullSpec(LocalizedStrings.GetString(1924292115), LocalizedStrings.GetString(1924292108), 110.0, null, null),
				CreateFullSpec(LocalizedStrings.GetString(1924292192), LocalizedStrings.GetString(1924292179), 85.0, LocalizedStrings.GetString(1924587846), null),
				CreateTextSpec(LocalizedStrings.GetString(1924292174), LocalizedStrings.GetString(1924292539), 85.0),
				CreateTextSpec(LocalizedStrings.GetString(1924635929), LocalizedStrings.GetString(1924299089), 110.0)
			};
		}

		// From NetworkBrowserControl.EditScopes.xaml.cs
        /// <summary>
        /// Same flow as ApplyStopSignEdit, but the parsed range goes into the selector's StartValue
        /// and EndValue, and BuildSignalSelection produces the step.
        /// </summary>
        private void ApplySignalHeadEdit(VISSIMSignalHead signalHead, List<long> ids, DataGridCellEditEndingEventArgs e)
        {
            var selector = new SignalHeadSelector { LinkIds = ids };
            string value = (e.EditingElement as ComboBox)?.SelectedValue as string;

            if (value == null ||
                (selector.LinkIds.Count == 1 && value == signalHead.SignalGroupKey) ||
                !TryParseRange(value, out selector.StartValue, out selector.EndValue))
                return;

            RunOnDispatcher(selector.BuildSignalSelection);
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs
        private void ApplySignalHeadTypeEdit(VISSIMSignalHead signalHead, List<long> ids, DataGridCellEditEndingEventArgs e)
        {
            // The type text is taken as it is, with no range parsing. Only a null selection or an
            // unchanged single-row value stops the edit.
            var filter = new UpFilterClosure { Keys = ids };
            filter.Text = (e.EditingElement as ComboBox)?.SelectedValue as string;

            if (filter.Text == null ||
                (filter.Keys.Count == 1 && filter.Text == signalHead.Type))
                return;

            RunOnDispatcher(filter.BuildUpFilter);
        }

		// From NetworkBrowserControl.FiltersAndBinders.cs
        private sealed class SignalHeadSelector {
            public List<long> LinkIds;
            public long StartValue;
            public long EndValue;
            public Func<VISSIMSignalHead, RouteBuilder.SignalHeadSettings, bool> SignalPredicate;
            public SignalHeadSelector() {
            }
            internal RoutePlanResult BuildSignalSelection(RouteBuilder builder) {
                // The label depends on whether StartValue is zero; the range delegate is created
                // on first use and cached in SignalPredicate, so later calls reuse it.
                return builder.ApplyChanges(LinkIds, (StartValue == 0L) ? LocalizedStrings.GetString(1924494697) : LocalizedStrings.GetString(1924285410), SignalPredicate ?? (SignalPredicate = ApplySignalRange));
            }

            /// <summary>
            /// Copies the same range to every head's settings; a zero StartValue also sets both
            /// references to 0. The head itself is not read.
            /// </summary>
            internal bool ApplySignalRange(VISSIMSignalHead head, RouteBuilder.SignalHeadSettings settings) {
                settings.FromValue = StartValue;
                settings.ToValue = EndValue;
                bool isCleared = StartValue == 0L;
                if (isCleared) {
                    settings.PrimaryReference = settings.SecondaryReference = 0L;
                }
                return true;
            }
        }

		// From NetworkBrowserControl.EditorModes.xaml.cs (nothing calls it)
        private DataGridColumn CreateValueColumn()
        {
            // The total combines the row item with two properties of this control through
            // TotalValueConverter. The same MultiBinding also serves clipboard copies, so copied
            // text matches the displayed text.
            var a = new MultiBinding
            {
                Converter = new TotalValueConverter()
            };
            a.Bindings.Add(new Binding());
            a.Bindings.Add(new Binding(LocalizedStrings.GetString(1924456401))
            {
                Source = this
            });
            a.Bindings.Add(new Binding(LocalizedStrings.GetString(1924288226))
            {
                Source = this
            });
            // A template column needs a DataTemplate visual tree, so the right-aligned TextBlock
            // is built with FrameworkElementFactory.
            var b = new FrameworkElementFactory(typeof(TextBlock));
            b.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
            b.SetValue(MarginProperty, new Thickness(4, 0, 4, 0));
            b.SetBinding(TextBlock.TextProperty, a);
            return new DataGridTemplateColumn
            {
                Header = LocalizedStrings.GetString(1924572620), CellTemplate = new DataTemplate
                    {VisualTree = b}, ClipboardContentBinding = a, Width = new DataGridLength(80)
            };
        }

		// From NetworkBrowserControl.g.cs (nothing calls it)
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

		// From NetworkBrowserControl.xaml.cs
        /// <summary>
        /// Rows are regenerated when nothing is cached, when the key is null or when the key
        /// differs from corridorFilterText. Because a null key always forces a rebuild, rows are not reused after
        /// a key failure.
        /// </summary>
        private List<CorridorODZoneBrowserRow> GetBrowserRows()
        {
            string signature = ComputeCacheKey();
            if (corridorZoneRows == null || signature == null || signature != corridorFilterText)
            {
                // This is computed before corridorZoneRows is replaced, so the first build never requests a
                // refresh. A rebuild requests one only when the corridor OD zones editor is
                // current.
                bool refreshCurrentRows = corridorZoneRows != null && currentEditorKey == NetworkObjectKind.CorridorODZones;
                corridorZoneRows = GenerateRows(network, document);
                corridorFilterText = signature;

                // No refresh is queued when the key is null; since a null key rebuilds on every
                // call, each call would otherwise queue another refresh.
                if (refreshCurrentRows && signature != null)
                {
                    RequestRefresh();
                }
            }

            return corridorZoneRows;
        }

		// From NetworkBrowserControl.xaml.cs
        private string ComputeCacheKey()
        {
            // With no network or document, the key is the empty string. Repeated calls then match
            // the stored key and reuse the cached rows.
            if (network == null || document == null)
            {
                return string.Empty;
            }

            // The key combines object identity hashes, so swapping an instance changes it even if
            // the contents are equal. It also includes version and signature values, the working
            // period start, the present zone assignments, and the XML text of the corridor list so
            // that content edits register.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<FreewayCorridorDefinition>));
                using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
                {
                    // A null corridor collection is serialized as an empty list, so it yields the
                    // same text as an empty collection.
                    serializer.Serialize(stringWriter, document.FreewayCorridors?.ToList() ?? Enumerable.Empty<FreewayCorridorDefinition>().ToList());
                    return string.Join(LocalizedStrings.GetString(1924541734),
                        RuntimeHelpers.GetHashCode(network),
                        RuntimeHelpers.GetHashCode(document),
                        network.GetEditTracker().GetSignature(),
                        CountDataVersion,
                        document.WorkingPeriodStartTime,
                        string.Join(LocalizedStrings.GetString(1924536965), (document.GeneratedZoneAssignments ?? new List<GeneratedZoneAssignment>())
                            .Where(DelegateCache.Instance.IsAssignmentPresent)
                            .Select<GeneratedZoneAssignment, string>(DelegateCache.Instance.DescribeAssignment)),
                        RuntimeHelpers.GetHashCode(document.StreetLightODData),
                        document.StreetLightODData?.GetDataSignature() ?? 0,
                        stringWriter.ToString());
                }
            }
            catch (InvalidOperationException)
            {
                // XmlSerializer reports construction and serialization failures as
                // InvalidOperationException. The null key this returns makes GetBrowserRows
                // rebuild on every call without queuing a refresh.
                return null;
            }
        }

		// From NetworkBrowserControl.LaneGrid.g.cs (BindColumns): the lane grid's edit handler aivw is lost.
		partial void WireLaneEdits()
		{
            this.PriorityGrid.CellEditEnding += new global::System.EventHandler<global::System.Windows.Controls.DataGridCellEditEndingEventArgs>(this.aivw);
		}

		// From NetworkBrowserControl.LaneGrid.g.cs (the page's handler OnContextMenuOpened calls it through this stand-in)
        partial void OnContextMenuOpenedAside(object a, global::System.Windows.RoutedEventArgs b) {
            global::System.Windows.Controls.ContextMenu i = new global::System.Windows.Controls.ContextMenu() {PlacementTarget = this.ContextMenuButton, Placement = global::System.Windows.Controls.Primitives.PlacementMode.Bottom};
            global::System.Func<string, bool, int, int, string, global::System.Windows.Controls.MenuItem> n = this.CreateMenuItem;
            foreach (bool d in new bool[] { true, false }) {
                string x = d ? RuntimeGuard.Lookup(1924280030) : RuntimeGuard.Lookup(1924280042);
                string y = d ? RuntimeGuard.Lookup(1924291029) : RuntimeGuard.Lookup(1924291066);
                if (!d) {
                    i.Items.Add(new global::System.Windows.Controls.Separator());
                }

                i.Items.Add(n(y + RuntimeGuard.Lookup(1924588338), d, 1, 1, (d ? RuntimeGuard.Lookup(1924291016) : RuntimeGuard.Lookup(1924291013)) + RuntimeGuard.Lookup(1924290851)));
                i.Items.Add(n(y + RuntimeGuard.Lookup(1924290940), d, 1, 2, (d ? RuntimeGuard.Lookup(1924290905) : RuntimeGuard.Lookup(1924290925)) + RuntimeGuard.Lookup(1924291263)));
                global::System.Windows.Controls.MenuItem z = new global::System.Windows.Controls.MenuItem() {Header = RuntimeGuard.Lookup(1924291210) + x};
                for (int e = 2; e <= 5; e++) {
                    z.Items.Add(n(global::NetworkEditor.aqal(e) + RuntimeGuard.Lookup(1924588338), d, e, e, RuntimeGuard.Lookup(1924652419) + global::NetworkEditor.aqal(e) + RuntimeGuard.Lookup(1924279862) + x + RuntimeGuard.Lookup(1924291297) + (e + 1).ToString(global::System.Globalization.CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924291264)));
                }

                i.Items.Add(z);
            }

            i.IsOpen = true;
        }

		// From NetworkBrowserControl.LaneGrid.g.cs
        internal global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.LaneBrowserRow> GetLaneRows(bool a, int b) {
            return this.GetLaneRowsInRange(a, 1, b);
        }

		// From NetworkBrowserControl.LaneGrid.g.cs
        internal global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.LaneBrowserRow> GetLaneRowsInRange(bool a, int b, int d) {
            global::Views.NetworkBrowserControl.LaneSelector e = new global::Views.NetworkBrowserControl.LaneSelector();
            e.owner = this;
            global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.LaneBrowserRow> n = this.PriorityGrid.Items.OfType<global::Views.NetworkBrowserControl.LaneBrowserRow>().ToList();
            global::System.Collections.Generic.List<global::LinkModel> j = n.Select(global::Views.NetworkBrowserControl.DelegateCache.LaneRoad ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetRoad).Distinct().OrderBy(global::Views.NetworkBrowserControl.DelegateCache.LinkKeyE ??= global::Views.NetworkBrowserControl.DelegateCache.Instance.GetLinkId).ToList();
            bool y = j.Count == 0 || this.network == null;
            if (y) {
                this.RaiseStatusMessage(RuntimeGuard.Lookup(1924291134));
                return new global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.LaneBrowserRow>();
            }

            global::NetworkEditor.CollectionHolder t = global::NetworkEditor.OnNetworkChanged(this.network, j, a, b, d);
            e.laneSet = new global::System.Collections.Generic.HashSet<global::System.Tuple<long, int>>(t.Lanes);
            global::System.Collections.Generic.List<global::Views.NetworkBrowserControl.LaneBrowserRow> i = n.Where(e.IsInLaneSet).ToList();
            this.PriorityGrid.SelectedItems.Clear();
            foreach (global::Views.NetworkBrowserControl.LaneBrowserRow row in i) {
                this.PriorityGrid.SelectedItems.Add(row);
            }

            if (i.Count > 0) {
                this.PriorityGrid.ScrollIntoView(i[0]);
                this.Dispatcher.BeginInvoke(new global::System.Action(e.FocusLaneGrid), global::System.Windows.Threading.DispatcherPriority.Input, new object[0]);
            }

            this.RaiseStatusMessage(global::NetworkEditor.OnNetworkChanged(t, j));
            return i;
        }

		// From NetworkBrowserControl.g.cs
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

		// From NetworkBrowserControl.EditScopes.xaml.cs
        private sealed class MenuItemState
        {
            public bool flagA;
            public int valueA;
            public int valueB;
            public NetworkBrowserControl owner;

            internal void OnToggleClicked(object sender, RoutedEventArgs e)
            {
                // Passes the flag and the two values captured when the menu item was built.
                owner.GetLaneRowsInRange(flagA, valueA, valueB);
            }
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs
        private sealed class LaneSelector
        {
            public HashSet<Tuple<long, int>> laneSet;
            public NetworkBrowserControl owner;

            internal bool IsInLaneSet(LaneBrowserRow row)
            {
                // Tuple equality compares components, so a newly created (RoadID, Number) tuple
                // finds the lane stored in the set.
                return laneSet.Contains(Tuple.Create(row.RoadID, row.Number));
            }

            internal void FocusLaneGrid()
            {
                owner.PriorityGrid.Focus();
            }
        }

		// From NetworkBrowserControl.RouteFilterAndRows.xaml.cs
        partial void OnVehicleInputsLoaded(IList<RouteChoice> a)
        {
            // Named controls can still be null before the XAML has loaded, so the method does
            // nothing until every one it touches exists.
            if (routeFilter == null || DeleteDecisionButton == null || AddAllButton == null || ValueBox == null || SecondValueBox == null || MoveButton == null || DetailsToggle == null || DetailsBorder == null) return;
            int added = selectedRoutes.Count(b => b.auzi); DeleteDecisionButton.ToolTip = added == 0 ? "No added routes" : string.Format(CultureInfo.CurrentCulture, "Delete {0} added route {1}. Original routes unchanged", added, added == 1 ? "route" : "routes", added == 1 ? "is" : "are"); DeleteDecisionButton.IsEnabled = added > 0;
            if (ApplyDecisionsButton != null) { int addedDecisions = aupw().Count(b => b.auwb()); ApplyDecisionsButton.ToolTip = addedDecisions == 0 ? "No added decisions" : string.Format(CultureInfo.CurrentCulture, "Delete {0} added routing decision {1} and its routes; original decisions unchanged", addedDecisions, addedDecisions == 1 ? "decision" : "decisions", addedDecisions == 1 ? "its" : "their", addedDecisions == 1 ? "is" : "are"); ApplyDecisionsButton.IsEnabled = addedDecisions > 0; }
            // A null list falls back to all routes; only routes with auzi set can be deleted by
            // this button.
            a = a ?? GetAllRoutes(); int selectedAdded = a.Count(b => b.auzi); AddAllButton.Content = string.Format("Delete Selected ({0} added)", selectedAdded, selectedAdded == 1 ? "route" : "routes"); AddAllButton.IsEnabled = selectedAdded > 0;
            // n means filter text is typed, dv means routeFilter has applied text, d means the typed text
            // equals the applied text exactly, and e means the typed text contains a semicolon.
            string id = GetFilterText(), y = GetSearchText(); bool n = !string.IsNullOrWhiteSpace(id), dv = !string.IsNullOrWhiteSpace(routeFilter.GetAppliedText()); bool d = dv && string.Equals(id, routeFilter.GetAppliedText(), StringComparison.Ordinal), e = id.Contains(";");
            // Routes are split out only when the typed text is already applied and has no
            // semicolon; set keeps those that also satisfy aurb.
            bool del = string.Equals(id, y, StringComparison.Ordinal); List<RouteChoice> clone = d && !e ? a.Where(r => routeFilter.PassesFilter(r)).ToList() : new List<RouteChoice>(), set = clone.Where(aurb).ToList();
            // skip counts filtered routes failing aurb and normal counts routes outside the
            // filter. For example, 10 routes with 6 filtered and 4 in set give skip 2, normal 4
            // and the label "Set Selected (4 routes)".
            int skip = clone.Count - set.Count, normal = a.Count - clone.Count; ApplyValueFilterButton.IsEnabled = n && !d; ClearValueFilterButton.IsEnabled = dv || n || !string.IsNullOrWhiteSpace(y); ((UIElement)SecondValueBox).IsEnabled = n && !e; MoveUpButton.IsEnabled = n && !e; MoveButton.IsEnabled = d && !e && !string.IsNullOrWhiteSpace(y) && !del && set.Count > 0; MoveButton.Content = $"Set Selected ({set.Count} {(set.Count == 1 ? "route" : "routes")})";
            string tip = normal > 0 & d && !e ? string.Format("Set the preselected value on {0} selected {1}. Select routes with a different value to set their original routes", normal, normal == 1 ? "route" : "routes") : "Select routes matching the preselected value";
            // The extra tooltip line is produced by VISSIMNetwork.DescribeVehicleCount, whose flag
            // is the negation of network.SavesAsInp.
            if (skip > 0) tip += "\nSet Selected writes " + VISSIMNetwork.DescribeVehicleCount(!network.SavesAsInp, skip); MoveButton.ToolTip = tip;
            // When applied text exists, the edit box is highlighted. Otherwise ClearValue drops
            // the local values, so the style or default look returns instead of a fixed colour.
            if (dv) { DecisionCountText.Text = string.Format("Edit Selected Route ({0} selected)", a.Count); DetailsToggle.ToolTip = string.Format("Route update: {0}", routeFilter.GetAppliedText()); DetailsToggle.Background = new SolidColorBrush(Color.FromRgb(221, 235, 247)); DetailsToggle.BorderBrush = Brushes.SteelBlue; DetailsToggle.FontWeight = FontWeights.SemiBold; }
            else { DecisionCountText.Text = "Edit Selected Routes"; DetailsToggle.ToolTip = "Choose compatible columns from the quick menu once for successive 'Set Selected' operations"; DetailsToggle.ClearValue(Control.BackgroundProperty); DetailsToggle.ClearValue(Control.BorderBrushProperty); DetailsToggle.ClearValue(Control.FontWeightProperty); }
            // The hint follows a priority chain: no typed value, then a semicolon in the value,
            // then typed but not applied, then filter equal to the search, then routes outside the
            // filter, then the plain count.
            if (!n) RoutingDecisionsText.Text = "Type a preselected value so values from a selected route can be picked without overwriting the original route"; else if (e) RoutingDecisionsText.Text = d ? string.Format("{0} route(s) selected. Update the route field directly, or enter one route value for Set Selected", a.Count) : "Choose routes that match the preselected route field, or change the field to update one route"; else if (!d) RoutingDecisionsText.Text = "Set Selected writes the typed value. Select the source route when also copying another selected field"; else if (del && !string.IsNullOrWhiteSpace(y)) RoutingDecisionsText.Text = "Copy-and-Set can change delimited IDs only. Replace the preselected route ID first"; else if (normal > 0) RoutingDecisionsText.Text = string.Format("Set Selected updates {0} selected route(s). Select routes with '{1}' to set their original routes", a.Count, a.Count == 1 ? "route" : "routes", set.Count, normal); else RoutingDecisionsText.Text = string.Format("Set Selected updates {0} selected route(s)", a.Count, a.Count == 1 ? "route" : "routes");
        }

		// From NetworkBrowserControl.RouteFilterAndRows.xaml.cs
        private IList<TrafficCompositionBrowserRow> BuildTrafficCompositionRows()
        {
            if (network == null || network.VehicleTypes == null || network.VehicleCompositions == null) return new List<TrafficCompositionBrowserRow>();
            Dictionary<int, VISSIMVehicleType> vehicleTypes = network.VehicleTypes.Where(p => p != null).GroupBy(p => p.ID).ToDictionary(g => g.Key, g => g.First());
            // Compositions are sorted by ID and null entries are skipped, so the grid order does
            // not depend on dictionary order.
            return network.VehicleCompositions.Values.Where(p => p != null).OrderBy(p => p.ID).Select(composition => new TrafficCompositionBrowserRow { ID = composition.ID, Name = composition.Name, VehicleTypeCount = composition.aujw(), VehicleTypeFlowRelativeTotal = composition.auuf(), Route = composition.aujd() }).ToList();
        }

		// From NetworkBrowserControl.RouteFilterAndRows.xaml.cs
        // (its returns now set result)
        partial void BuildLinkCountRowsAside(ref IList<ImportedLinkCountBrowserRow> result)
        {
            if (network == null) { result = new List<ImportedLinkCountBrowserRow>(); return; }
            List<CounterRequest> columns = BuildCountColumns();
            // Every row receives the same column list, so all link rows expose identical count
            // columns.
            { result = network.LinkConnectorsDict.Values.Where(p => p != null).OrderBy(p => p.Number).Select(p => new ImportedLinkCountBrowserRow(p, columns)).ToList(); return; }
        }

		// From NetworkBrowserControl.RouteFilterAndRows.xaml.cs
        private List<CounterRequest> BuildCountColumns()
        {
            List<CounterRequest> a = new List<CounterRequest>();
            if (network == null) return a;
            // Start times are gathered from every connector's aszk, then made distinct and sorted
            // ascending; they drive both the column order and the interval labels.
            List<int> timeStarts = network.LinkConnectorsDict.Values.Where(p => p != null).SelectMany(p => p.aszk).Distinct().OrderBy(p => p).ToList();
            foreach (int start in timeStarts)
            {
                // The classes are tried in a fixed order, and a column is added only when some
                // connector has counts of that class at this start. For example, start 900 with
                // Truck gives the key "900 Truck".
                foreach (VehicleClass type in new[] { VehicleClass.Total, VehicleClass.Truck, VehicleClass.GeneralPurpose, VehicleClass.Express })
                {
                    if (!HasLinkCountsForType(start, type)) continue;
                    CounterRequest column = new CounterRequest { Key = MakeColumnKey(start, type) };
                    column.SetLabel(GetCountTypeName(type) + " | " + FormatTimeInterval(start, timeStarts));
                    column.StartTime = start;
                    column.CountType = type;
                    a.Add(column);
                }
                // A raw column is added when any connector has an atsz entry at this start,
                // whatever its class.
                if (network.LinkConnectorsDict.Values.Any(p => p != null && p.atsz.Any(t => t.StartTime == start)))
                {
                    CounterRequest raw = new CounterRequest { Key = start.ToString(CultureInfo.InvariantCulture) + " Raw" };
                    raw.SetLabel("Raw | " + FormatTimeInterval(start, timeStarts));
                    raw.StartTime = start;
                    raw.Raw = true;
                    a.Add(raw);
                }
            }
            return a;
        }

		// From NetworkBrowserControl.RouteFilterAndRows.xaml.cs
        private IList<ImportedTurningCountBrowserRow> BuildTurningCountRows()
        {
            if (network == null) return new List<ImportedTurningCountBrowserRow>();
            IList<string> columns = GetDistinctNodeNames();
            // Nodes are taken in ID order, and each turning becomes a row through afmt using the
            // shared node-name columns.
            return network.Nodes.Values.Where(p => p != null).OrderBy(p => p.ID).SelectMany(node => node.asid.Values.Where(p => p != null).Select(turning => afmt(turning, columns))).ToList();
        }

		// From NetworkBrowserControl.RouteFilterAndRows.xaml.cs
        // (its returns now set result)
        partial void BuildStreetLightRowsAside(ref IList<ImportedStreetLightODBrowserRow> result)
        {
            Snapshot odData = document?.StreetLightODData;
            if (odData?.GetEntries() == null) { result = new List<ImportedStreetLightODBrowserRow>(); return; }
            // Each non-null period is flattened with its non-null OD rows into one row per
            // origin-destination pair; zone names are looked up through the period's atco.
            result = odData.GetEntries().Where(p => p != null).SelectMany(period => period.ThZoneODData.Values.Where(p => p != null).Select(row => new ImportedStreetLightODBrowserRow { PeriodID = period.atch(), PeriodName = period.PeriodName, OriginZone = row.OZoneId, OriginZoneName = period.atco(row.OZoneId), DestinationZone = row.DZoneId, DestinationZoneName = period.atco(row.DZoneId), Total = row.TTotal, Truck = row.IsTruck, Car = row.IsCar, Transit = row.IsTransit, GeneralPurpose = row.IsGeneralPurpose, Bike = row.IsBike, Pedestrian = row.IsPedestrian, Express = row.IsExpress, Unknown = row.IsUnknown })).ToList();
        }

		// From NetworkBrowserControl.RouteFilterAndRows.xaml.cs
        private IList<string> GetDistinctNodeNames()
        {
            if (network == null) return new List<string>();
            // Names are collected from every node's asid values, through auzx and auzj, to atjm().
            // Blank names are dropped, and duplicates are removed case-insensitively. They are
            // ordered by BuildSortKey, then by the name itself.
            return network.Nodes.Values.Where(p => p != null).SelectMany(p => p.asid.Values).Where(p => p != null).SelectMany(p => p.auzx.Values.Where(q => q != null).SelectMany(q => q.auzj.Values).Where(q => q != null).Select(q => q.atjm())).Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(BuildSortKey).ThenBy(p => p).ToList();
        }

		// From NetworkBrowserControl.RouteFilterAndRows.xaml.cs
        private bool HasLinkCountsForType(int a, VehicleClass b) => network.LinkConnectorsDict.Values.Any(p => p != null && p.atsz.Any(t => t.StartTime == a && t.CountType == b));

		// From NetworkBrowserControl.EditorModes.xaml.cs
        private IEnumerable<ColumnSpec> SelectColumnItems()
        {
            // Select is deferred, so the column specs are produced only when the caller enumerates
            // the result.
            return BuildCountColumns().Select(DelegateCache.Instance.ToCountColumnSpec);
        }

		// From NetworkBrowserControl.EditScopes.xaml.cs (nothing creates it)
        private sealed class DistanceScope
        {
            public double distance;

            internal bool ApplyDistance(LaneRecord lane, NetworkEditor.LinkData data)
            {
                data.Distance = distance;
                return true;
            }
        }
	}
}
