/*
 * Gates and assembles the ODME workflow for the selected corridor, keeps observed-flow and
 * turn-movement edits in step with the corridor, and opens the bottleneck report. Every builder
 * runs the same guards first: no ODME run in progress, a corridor and VHelperFile selected, and a
 * network present. Each then needs a matching result record that is current, or converged, before
 * it reads a demand matrix. Fields shared between methods link the steps. ComputeZoneVolumes
 * refills zoneNamesById and stores a signature in arterialSourceSignature, which BuildHotDemandSnapshot later checks.
 * RefreshTurnMovementRows owns turnMovementRows and its event subscriptions. Edits write straight
 * into SelectedCorridor, then RefreshAfterEdit clears the caches and refreshes the views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using VHelper;

#pragma warning disable
namespace Views
{
	public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged, IComponentConnector
	{
		/// <summary>
		/// Returns true when the session is busy, and false with an empty message when there is no
		/// session or neither task kind is active. Simulation is checked before optimization, so
		/// its message wins when both are active.
		/// </summary>
		private bool ValidateOdmeAvailability(bool showMessage, string caption, out string message)
		{
			message = string.Empty;
			if (GetNetworkSession() == null)
			{
				return false;
			}
			if (GetNetworkSession().GetLookupTable().ContainsState(TaskKind.Simulation))
			{
				message = RuntimeGuard.Lookup(1924543130);
			}
			else
			{
				if (!GetNetworkSession().GetLookupTable().ContainsState(TaskKind.Optimization))
				{
					return false;
				}
				message = RuntimeGuard.Lookup(1924447148);
			}
			// The message is shown only on request, but callers always receive it through the out
			// parameter.
			if (showMessage)
			{
				ShowMessage(message, caption, MessageBoxImage.Asterisk);
			}
			return true;
		}

		/// <summary>
		/// Runs in two stages: it builds the demand record, then passes it to a run context for the
		/// same network instance the first stage returned. result stays null on any failure, while
		/// network may already be set.
		/// </summary>
		private bool TryBuildCorridorDemand(CorridorDemandClass demandClass, out VISSIMNetwork network, out OdmeResultHolder result, out string error)
		{
			result = null;
			if (!TryBuildCorridorDemandRecord(demandClass, out network, out CorridorOdmeData data, out error))
			{
				return false;
			}
			return CreateRunContext(network).TryBuildRoutingRecord(data, out result, out error);
		}

		/// <summary>
		/// The checks run in a fixed order and the first failure sets error. data is allocated only
		/// after every check passes, so it is null on every false return; network is assigned
		/// before any check.
		/// </summary>
		private bool TryBuildCorridorDemandRecord(CorridorDemandClass demandClass, out VISSIMNetwork network, out CorridorOdmeData data, out string error)
		{
			network = GetNetwork();
			data = null;
			List<NetworkElement> list = new List<NetworkElement>();
			error = string.Empty;
			if (IsODMERunning)
			{
				error = RuntimeGuard.Lookup(1924447182);
				return false;
			}
			if (SelectedCorridor == null || VHelperFile == null)
			{
				error = RuntimeGuard.Lookup(1924447007);
				return false;
			}
			if (network == null)
			{
				error = RuntimeGuard.Lookup(1924404506);
				return false;
			}
			if (!TryResolveVehicleClasses(out SignalSettings generalClass, out SignalSettings hotClass, out error))
			{
				return false;
			}
			// Only HOT selects the HOT class; every other demand class uses the general-purpose
			// class.
			SignalSettings vehicleClass = ((demandClass == CorridorDemandClass.HOT) ? hotClass : generalClass);
			if (vehicleClass == null)
			{
				error = ((demandClass == CorridorDemandClass.HOT) ? RuntimeGuard.Lookup(1924447405) : RuntimeGuard.Lookup(1924447100));
				return false;
			}
			// The fingerprint is not required here, so a non-converged record is accepted, unlike in
			// BuildOdmeResults.
			CorridorODMEResultRecord record = FindMatchingResult(demandClass, false, false);
			if (record == null)
			{
				error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924447464), (object)GetDemandClassName(demandClass), (object)VHelperFile.WorkingPeriodStartTime, (object)GetEndTime());
				return false;
			}
			// Zones must load before the currency check and zone resolution below; odPairFilter is
			// required because it becomes the data's settings.
			if (!LoadCorridorZones(showMessageWhenFail: false) || odPairFilter == null)
			{
				error = RuntimeGuard.Lookup(1924447269);
				return false;
			}
			if (!IsResultCurrent(record))
			{
				error = DescribeDemandClass(demandClass) + RuntimeGuard.Lookup(1924447333);
				return false;
			}
			if (!CorridorOdmeApplier.TryReadDemandMatrix(record, out var values, out error))
			{
				return false;
			}
			// Only the zones targeted for this demand class are matched against the record; the
			// out list replaces the empty one created above.
			if (!CorridorZoneUtils.TryResolveZones(record, GetZonesForDemandClass(demandClass, true), out list, out error))
			{
				return false;
			}
			// The data object is filled only once the record, matrix values, zones, vehicle class
			// and odPairFilter are all known.
			data = new CorridorOdmeData();
			data.SetCorridorResult(record);
			data.SetRecords(list);
			data.Values = values;
			data.VehicleClass = vehicleClass;
			data.SetSettings(odPairFilter);
			return true;
		}

		/// <summary>
		/// Formats the demand-class name into a prefix; callers append a staleness message to it.
		/// </summary>
		private string DescribeDemandClass(CorridorDemandClass demandClass)
		{
			return string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924447314), (object)GetDemandClassName(demandClass));
		}

		/// <summary>
		/// Uses the same first three guards and messages as TryBuildCorridorDemandRecord. A
		/// general-purpose result is mandatory, while the HOT result may be absent. After an early
		/// guard failure, records is an empty list, not null.
		/// </summary>
		private bool TryRunOdmeWithFilters(ISet<int> zoneIds, ISet<string> zoneKeys, out VISSIMNetwork network, out CorridorODMEResultRecord generalRecord, out List<LinkRecord3> records, out string error)
		{
			network = GetNetwork();
			generalRecord = null;
			records = new List<LinkRecord3>();
			error = string.Empty;
			if (IsODMERunning)
			{
				error = RuntimeGuard.Lookup(1924447182);
				return false;
			}
			if (SelectedCorridor == null || VHelperFile == null)
			{
				error = RuntimeGuard.Lookup(1924447007);
				return false;
			}
			if (network == null)
			{
				error = RuntimeGuard.Lookup(1924404506);
				return false;
			}
			generalRecord = FindMatchingResult(CorridorDemandClass.GeneralPurpose, false, false);
			if (generalRecord == null)
			{
				error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924447714), (object)VHelperFile.WorkingPeriodStartTime, (object)GetEndTime());
				return false;
			}
			// The HOT lookup allows an iteration break only when no eligible demand paths exist,
			// and a null HOT record is not an error.
			CorridorODMEResultRecord record = FindMatchingResult(CorridorDemandClass.HOT, false, !HasEligibleDemandPaths());
			if (!LoadCorridorZones(showMessageWhenFail: false))
			{
				error = RuntimeGuard.Lookup(1924447548);
				return false;
			}
			// The error names the class that is stale: if general-purpose is current, flag is true
			// and the message describes HOT; otherwise it describes general-purpose. Arterial
			// corridors get one fixed message instead.
			bool flag = IsResultCurrent(generalRecord);
			if (!flag || (record != null && !IsResultCurrent(record)))
			{
				error = ((!IsArterialCorridor) ? (DescribeDemandClass(flag ? CorridorDemandClass.HOT : CorridorDemandClass.GeneralPurpose) + RuntimeGuard.Lookup(1924447500)) : RuntimeGuard.Lookup(1924447554));
				return false;
			}
			// Paths are built first, then rows; both must succeed before link demand is
			// accumulated.
			if (!CreateRunContext(network).TryBuildCorridorPaths(generalRecord, record, CorridorODZones, zoneIds, zoneKeys, out records, out error))
			{
				return false;
			}
			if (!TryBuildCorridorRows(network, generalRecord, zoneIds, zoneKeys, out var groups, out error))
			{
				return false;
			}
			AccumulateLinkDemand(records, groups);
			return true;
		}

		/// <summary>
		/// False when no corridor is selected.
		/// </summary>
		public bool IsArterialCorridor => SelectedCorridor?.CorridorType == VHelper.CorridorType.Arterial;

		/// <summary>
		/// A new runner is built on each call, so it always reflects the current network, file,
		/// selection and corridor list.
		/// </summary>
		private CorridorAnalyzer CreateOdmeRunner()
		{
			return new CorridorAnalyzer(GetNetwork(), VHelperFile, SelectedCorridor, Corridors);
		}

		private HashSet<long> GetCorridorRoadIds()
		{
			return CorridorBuilder2.CollectCorridorLinkIds(Corridors);
		}

		private string BuildCorridorKey()
		{
			return CorridorAnalyzer.BuildNetworkSignature(GetNetwork(), Corridors, VHelperFile);
		}

		/// <summary>
		/// Resets the shared collections, then replaces them, along with planLinkIds and arterialMappingStatus, with what
		/// the corridor plan provides. Returns the plan's element list.
		/// </summary>
		private List<NetworkElement> PrepareNetworkData()
		{ List<NetworkElement> __result = default; PrepareNetworkDataAside(ref __result); return __result; }

		/// <summary>
		/// zoneNamesById gets a fresh dictionary, and ComputeZoneVolumes is handed to the runner as a
		/// callback that refills that same instance. The grid, zone status and summary are
		/// refreshed after the runner returns.
		/// </summary>
		internal void RefreshZoneResults()
		{
			zoneNamesById = new Dictionary<int, string>();
			RefreshZoneResultsAside1();
			aliv?.Items.Refresh();
			UpdateZoneStatus();
			UpdateSummaryText();
		}

		/// <summary>
		/// Clears zoneNamesById in place rather than replacing it, so the runner keeps writing into the
		/// dictionary created in RefreshZoneResults. The signature saved in arterialSourceSignature is what
		/// BuildHotDemandSnapshot compares against the HOT record.
		/// </summary>
		private Dictionary<int, double> ComputeZoneVolumes()
		{ Dictionary<int, double> __result = default; ComputeZoneVolumesAside(ref __result); return __result; }

		/// <summary>
		/// On an ArterialFlowException, the offending flow definition is selected in the window
		/// first, then the exception is rethrown with its stack intact, so callers still fail.
		/// </summary>
		private List<SequenceMatcher> GetOdmeResultsForDisplay()
		{ List<SequenceMatcher> __result = default; GetOdmeResultsForDisplayAside(ref __result); return __result; }

		/// <summary>
		/// A null flow is ignored. VolumeTabs switches to alje only when both exist, and the grid scrolls
		/// to the flow if the grid is present.
		/// </summary>
		private void SelectObservedFlow(VHelper.ArterialObservedFlowDefinition flow)
		{
			if (flow == null)
			{
				return;
			}
			SelectedArterialObservedFlow = flow;
			if (VolumeTabs != null && alje != null)
			{
				VolumeTabs.SelectedItem = alje;
			}
			if (observedFlowGrid != null)
			{
				observedFlowGrid.ScrollIntoView(flow);
			}
		}

		/// <summary>
		/// Handles only committed edits in the summary value column, and never cancels the edit
		/// itself. Blank text clears the target for the working-period start. Otherwise the text
		/// must parse in the current culture as a non-negative number: for example, "1,200" under
		/// en-US stores 1200. "-5" parses but fails the check, so only an error status is set and
		/// the stored target is unchanged.
		/// </summary>
		private void OnObservedFlowCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			if (e.Column == summaryValueColumn && e.EditAction == DataGridEditAction.Commit)
			{
				if (!(e.Row.Item is VHelper.ArterialObservedFlowDefinition arterialObservedFlowDefinition))
				{
					return;
				}
				if (!(e.EditingElement is TextBox textBox) || VHelperFile == null)
				{
					return;
				}
				string text = textBox.Text.Trim();
				int workingPeriodStartTime = VHelperFile.WorkingPeriodStartTime;
				if (text.Length == 0)
				{
					arterialObservedFlowDefinition.SetEnteredTarget(workingPeriodStartTime, null);
					WindowStatus = VHelper.ArterialObservedFlowDefinition.GetDisplayName(arterialObservedFlowDefinition) + RuntimeGuard.Lookup(1924447980);
				}
				else if (double.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.CurrentCulture, out var value) && value >= 0.0)
				{
					arterialObservedFlowDefinition.SetEnteredTarget(workingPeriodStartTime, value);
					WindowStatus = VHelper.ArterialObservedFlowDefinition.GetDisplayName(arterialObservedFlowDefinition) + RuntimeGuard.Lookup(1924575421) + value.ToString(RuntimeGuard.Lookup(1924548024), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924447946) + workingPeriodStartTime + RuntimeGuard.Lookup(1924429626);
				}
				else
				{
					WindowStatus = RuntimeGuard.Lookup(1924575151) + text + RuntimeGuard.Lookup(1924575226);
				}
			}
		}

		/// <summary>
		/// Re-applies results to the zones with odPairFilter, then refreshes the summary and turn rows that
		/// depend on them.
		/// </summary>
		private void ReapplyOdmeResults()
		{
			ReapplyOdmeResultsAside1();
			UpdateObservedFlowSummary();
			RefreshTurnMovementRows();
		}

		public List<VHelper.ArterialTurnMovementRow> ArterialTurnMovementRows => turnMovementRows;

		/// <summary>
		/// Unsubscribes the old rows before replacing the list, so discarded rows no longer trigger
		/// edits. Rows load only for an arterial corridor with a selection, odPairFilter and a network.
		/// Otherwise, or after a logged InvalidOperationException, the list is empty. The new rows
		/// are then subscribed and the title and hint updated.
		/// </summary>
		internal void RefreshTurnMovementRows()
		{ RefreshTurnMovementRowsAside(); }

		/// <summary>
		/// Reacts only to one property name, and only for rows that have a Movement while a
		/// corridor is selected. A Code equal to the special lookup value is treated as empty.
		/// Every stored code matching the movement is removed, then an entry is added only when the
		/// text differs from Movement.kwx. Setting the code back to that value therefore leaves no
		/// stored entry, and repeated edits replace rather than accumulate.
		/// </summary>
		private void OnTurnMovementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{ OnTurnMovementPropertyChangedAside(sender, e); }

		/// <summary>
		/// Unless isRebuildingCorridors is set, cachedScenarioData and cachedAnalysisResult are cleared along with the zone, feasibility and
		/// result caches. The turn-row rebuild is posted at Background priority, so a row raising
		/// PropertyChanged is not unsubscribed and replaced while its own notification is still
		/// running.
		/// </summary>
		private void RefreshAfterEdit()
		{
			if (!isRebuildingCorridors)
			{
				cachedScenarioData = null;
				cachedAnalysisResult = null;
				ClearZoneCache();
				ClearFeasibilityMatrix();
				ClearResultMatrix();
			}
			RefreshViews(true, false, true);
			Dispatcher.BeginInvoke(new Action(RefreshTurnMovementRows), DispatcherPriority.Background);
		}

		/// <summary>
		/// An indeterminate checkbox (IsChecked null) counts as unchecked.
		/// </summary>
		private void OnFitsTurningCountsChanged(object sender, RoutedEventArgs e)
		{
			if (SelectedCorridor != null && sender is CheckBox checkBox)
			{
				SelectedCorridor.FitsTurningCounts = checkBox.IsChecked == true;
				WindowStatus = (SelectedCorridor.FitsTurningCounts ? RuntimeGuard.Lookup(1924432003) : RuntimeGuard.Lookup(1924432055));
				RefreshAfterEdit();
			}
		}

		private void OnRefreshTurnMovementsClick(object sender, RoutedEventArgs e)
		{
			RefreshTurnMovementRows();
		}

		/// <summary>
		/// A missing row or network does nothing. An ElementId of 0 or an unknown road only sets a
		/// status. Otherwise the analysis context is called twice, the second time with the road's
		/// extent, and the status names the road id.
		/// </summary>
		private void OnTurnMovementRowClick(object sender, RoutedEventArgs e)
		{
			if (!((sender as FrameworkElement)?.DataContext is VHelper.ArterialTurnMovementRow arterialTurnMovementRow) || GetNetwork() == null)
			{
				return;
			}
			if (arterialTurnMovementRow.ElementId == 0L || !GetNetwork().TryGetRoad(arterialTurnMovementRow.ElementId, out LinkModel lane))
			{
				WindowStatus = RuntimeGuard.Lookup(1924536473) + arterialTurnMovementRow.NodeId + RuntimeGuard.Lookup(1924540373) + arterialTurnMovementRow.Code + RuntimeGuard.Lookup(1924432089);
				return;
			}
			OnTurnMovementRowClickAside1();
			GetAnalysisContext().ShowArea(lane.GetExtent());
			WindowStatus = RuntimeGuard.Lookup(1924431930) + arterialTurnMovementRow.NodeId + RuntimeGuard.Lookup(1924540373) + arterialTurnMovementRow.Code + RuntimeGuard.Lookup(1924536494) + lane.ID + RuntimeGuard.Lookup(1924556868);
		}

		/// <summary>
		/// Returns early only when both text targets are null. Only flows with an entered target
		/// are counted, and the estimated and missing counts are subsets of that list. A null
		/// corridor yields an empty collection, so every count is zero.
		/// </summary>
		private void UpdateObservedFlowSummary()
		{ UpdateObservedFlowSummaryAside(); }

		/// <summary>
		/// ResultRecords is assigned only if BuildOdmeResults returns, so a failure leaves it as it
		/// was. Any exception is logged and shown in a message box, and the result window is not
		/// opened.
		/// </summary>
		private void RunOdme()
		{
			try
			{
				ResultRecords = BuildOdmeResults(null);
				resultsCoverAllCorridors = false;
				customStatus = null;
				ShowResultWindow(true);
				ApplyCountDifferences();
			}
			catch (Exception ex)
			{
				AppUtilities.Log.Warn(ex, RuntimeGuard.Lookup(1924431957));
				MessageBox.Show(this, ex.Message, RuntimeGuard.Lookup(1924441982));
			}
		}

		/// <summary>
		/// Zones must load first. The rows are the observed-flow rows plus the arterial seed rows,
		/// and each class's values array is aligned to that combined list. For example, with 5 rows
		/// and no eligible demand paths, HOT gets a zero double[5] and no matrix entry. Every other
		/// required class must have a converged, valid and readable record, or the method throws.
		/// </summary>
		private List<CountComparison2> BuildOdmeResults(FlowAssignment assignment)
		{ List<CountComparison2> __result = default; BuildOdmeResultsAside(assignment, ref __result); return __result; }

		/// <summary>
		/// Makes the same per-class checks as BuildOdmeResults, but returns false instead of
		/// throwing. It is true only for an arterial corridor that is idle and selected, with every
		/// required class usable. An InvalidOperationException is logged and yields false.
		/// </summary>
		private bool AreAllDemandsConverged()
		{
			if (!IsArterialCorridor || IsODMERunning || SelectedCorridor == null || VHelperFile == null)
			{
				return false;
			}
			try
			{
				CorridorDemandClass[] array = new CorridorDemandClass[2]
				{
					CorridorDemandClass.GeneralPurpose,
					CorridorDemandClass.HOT
				};
				foreach (CorridorDemandClass corridorDemandClass in array)
				{
					if (corridorDemandClass != CorridorDemandClass.HOT || HasEligibleDemandPaths())
					{
						CorridorODMEResultRecord corridorODMEResultRecord = FindMatchingResult(corridorDemandClass, true, true);
						if (corridorODMEResultRecord == null || !corridorODMEResultRecord.Converged || !IsResultValidFor(corridorODMEResultRecord, true) || !CorridorOdmeApplier.TryReadDemandMatrix(corridorODMEResultRecord, out _, out _))
						{
							return false;
						}
					}
				}
			}
			catch (InvalidOperationException ex)
			{
				DiagnosticLog.Warn(ex, RuntimeGuard.Lookup(1924432349));
				return false;
			}
			return true;
		}

		/// <summary>
		/// The record's own demand class chooses which targeted zones are resolved.
		/// </summary>
		private List<NetworkElement> GetDemandZoneRecords(CorridorODMEResultRecord record)
		{
			return CorridorZoneUtils.ResolveZonesForRecord(record, GetZonesForDemandClass(record.DemandClass, true));
		}

		/// <summary>
		/// Display zones are fetched before ReapplyOdmeResults, which also rebuilds the turn rows
		/// that the report reads through ArterialTurnMovementRows. HasEligibleDemandPaths is passed
		/// as a delegate, not as a value.
		/// </summary>
		private string BuildReportText()
		{ string __result = default; BuildReportTextAside(ref __result); return __result; }

		/// <summary>
		/// Throws unless a converged HOT record exists whose ArterialSourceSignature equals arterialSourceSignature,
		/// and which is valid and has a readable matrix. It therefore depends on ComputeZoneVolumes
		/// having set arterialSourceSignature for the current inputs.
		/// </summary>
		private MatrixResult BuildHotDemandSnapshot()
		{
			CorridorODMEResultRecord corridorODMEResultRecord = FindMatchingResult(CorridorDemandClass.HOT, true, true);
			if (corridorODMEResultRecord == null || corridorODMEResultRecord.ArterialSourceSignature != arterialSourceSignature || !IsResultValidFor(corridorODMEResultRecord, true) || !CorridorOdmeApplier.TryReadDemandMatrix(corridorODMEResultRecord, out var values, out _))
			{
				throw new InvalidOperationException(RuntimeGuard.Lookup(1924432173));
			}
			return new MatrixResult(values, GetDemandZoneRecords(corridorODMEResultRecord));
		}

		/// <summary>
		/// Nothing happens when AppInfo2.zzi(0.1) returns true or the locked-network warning fires.
		/// The context is computed inside the background-task scope, which is disposed before the
		/// modal dialog opens; a null context opens no window.
		/// </summary>
		internal void OnOpenReportClick(object sender, RoutedEventArgs e)
		{ OnOpenReportClickAside(sender, e); }

	}
}
