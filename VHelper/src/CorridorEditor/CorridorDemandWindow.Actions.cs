/*
 * Adds the window's command handlers and the helpers they use. AllocateDemandShare spreads a
 * vehicle volume over connector indices by weight, falling back from flow weights to link volumes
 * to equal weights, and the Resolve and Lookup helpers map connector ids through id dictionaries.
 * The export, reset and remove handlers act on the selected matrix or corridor. The three apply
 * paths write static routings, vehicle compositions and vehicle inputs into the current network.
 * Each apply path validates first, edits the network inside a try, marks the file as changed,
 * registers the feature with the edit tracker and refreshes the host. Inputs need compositions
 * that can be found under the same FormatSegmentKey value, so compositions are applied before
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using Microsoft.Win32;

using VHelper;



namespace CorridorEditor
{
	public sealed partial class CorridorDemandWindow : Window, System.ComponentModel.INotifyPropertyChanged
	{
		#region Commands

        /// <summary>
        /// Splits demandVehicleVolume over requestedTargets in proportion to weights and adds each
        /// share into finalVolumes at the target index, so every target must be a valid index
        /// there. Returns the total added, and lists in affectedConnectorIds the targets that got a
        /// positive share. Targets are treated as distinct, and the equal-weight fallback's
        /// ToDictionary throws on a repeated one.
        /// </summary>
        private double AllocateDemandShare(double demandVehicleVolume, int volumeDivisor, IList<int> requestedTargets, IList<RouteNode> destinationTemplates, LabeledMatrix templates, int?[] destinations, double[] finalVolumes, int finalVolumesOffset, HashSet<long> expressLaneConnectorIds, bool isEndOfPeriodRangeInclusive, out List<int> affectedConnectorIds)
        {
            // Assigned before the early return, so callers always get a list, empty when nothing
            // is allocated.
            affectedConnectorIds = new List<int>();
            // No volume, no targets or no output array: nothing is written and 0 is returned.
            if (demandVehicleVolume <= 0 || requestedTargets == null || requestedTargets.Count == 0 || finalVolumes == null)
                return 0;

            var weights = BuildLinkFlowMap(requestedTargets, templates, destinations, volumeDivisor, isEndOfPeriodRangeInclusive);
            // Flow weights that sum to zero or less fall back to link volumes from the network.
            if (weights.Values.Sum() <= 0)
                weights = BuildLinkDemandMap(requestedTargets, destinationTemplates, finalVolumesOffset, expressLaneConnectorIds);
            // Last fallback gives every target weight 1.0, so the volume is split evenly.
            if (weights.Values.Sum() <= 0)
                weights = requestedTargets.ToDictionary(t => t, t => 1.0);

            var total = weights.Values.Sum();
            if (total <= 0)
                return 0;

            var distributedVolume = 0.0;
            foreach (var target in requestedTargets)
            {
                // Targets with a non-positive weight are skipped and receive nothing.
                if (!weights.TryGetValue(target, out var weight) || weight <= 0)
                    continue;

                // Example: volume 300 with weights {4: 1, 7: 2} gives total 3, so index 4 gets 100
                // and index 7 gets 200.
                var increment = demandVehicleVolume * weight / total;
                finalVolumes[target] += increment;
                distributedVolume += increment;

                if (increment > 0)
                    affectedConnectorIds.Add(target);
            }

            return distributedVolume;
        }

        /// <summary>
        /// One weight per target from SumTravelTimePair over the templates and destinations; a
        /// repeated target overwrites its earlier entry.
        /// </summary>
        private static Dictionary<int, double> BuildLinkFlowMap(IList<int> requestedTargets, LabeledMatrix templates, int?[] destinations, int volumeDivisor, bool isEndOfPeriodRangeInclusive)
        {
            var weights = new Dictionary<int, double>();
            foreach (var target in requestedTargets)
                weights[target] = SumTravelTimePair(templates, destinations, target, volumeDivisor, isEndOfPeriodRangeInclusive);
            return weights;
        }

        /// <summary>
        /// Weights each target by the Total-class volume that TryFindZoneLinkVolume finds for its
        /// destination template. The weight stays 0 when there is no current network, the index is
        /// outside destinationTemplates, the lookup fails, or the volume is not positive.
        /// </summary>
        private Dictionary<int, double> BuildLinkDemandMap(IList<int> requestedTargets, IList<RouteNode> destinationTemplates, int finalVolumesOffset, HashSet<long> expressLaneConnectorIds)
        {
            var weights = new Dictionary<int, double>();
            var network = networkHost?.networkProvider?.CurrentNetwork();

            foreach (var target in requestedTargets)
            {
                var weight = 0.0;
                if (network != null && target >= 0 && target < destinationTemplates.Count)
                {
                    if (TryFindZoneLinkVolume(network, destinationTemplates[target], finalVolumesOffset, VehicleClass.Total, expressLaneConnectorIds, out var value) && value > 0)
                        weight = value;
                }

                weights[target] = weight;
            }

            return weights;
        }

        /// <summary>
        /// Maps a destination template to a value in destinationConnectorIds. It first tries the
        /// connector found under GetZoneLinkId, then the template's LinkId, then its Span(). When
        /// no lookup matches, it returns int.MaxValue if isEndOfPeriodRangeInclusive is set and
        /// int.MinValue otherwise.
        /// </summary>
        private int ResolveEntryConnector(RouteNode destinationTemplate, VHelper.VISSIMNetwork network, Dictionary<long, int> destinationConnectorIds, bool isEndOfPeriodRangeInclusive)
        {
            if (destinationTemplate == null || destinationConnectorIds == null)
                return isEndOfPeriodRangeInclusive ? int.MaxValue : int.MinValue;

            if (network?.Connectors != null && network.Connectors.TryGetValue(GetZoneLinkId(destinationTemplate), out var connectorTemplate) && connectorTemplate != null)
            {
                // With the flag set the connector's source id is tried before its link id; without
                // it the order is reversed.
                if (TryLookupLink(isEndOfPeriodRangeInclusive ? connectorTemplate.GetSourceId() : connectorTemplate.GetLinkId(), destinationConnectorIds, out var value))
                    return value;
                if (TryLookupLink(isEndOfPeriodRangeInclusive ? connectorTemplate.GetLinkId() : connectorTemplate.GetSourceId(), destinationConnectorIds, out value))
                    return value;
            }

            if (TryLookupLink(destinationTemplate.LinkId, destinationConnectorIds, out var linkValue) || TryLookupLink(destinationTemplate.Span(), destinationConnectorIds, out linkValue))
                return linkValue;

            return isEndOfPeriodRangeInclusive ? int.MaxValue : int.MinValue;
        }

        /// <summary>
        /// Same lookup for a bare connector, but the preference order is the reverse of
        /// ResolveEntryConnector: with the flag set the link id is tried first, then the source id.
        /// </summary>
        private int ResolveConnectorNode(RoadSegment connectorTemplate, Dictionary<long, int> destinationConnectorIds, bool isEndOfPeriodRangeInclusive)
        {
            if (connectorTemplate == null || destinationConnectorIds == null)
                return isEndOfPeriodRangeInclusive ? int.MaxValue : int.MinValue;

            if (TryLookupLink(isEndOfPeriodRangeInclusive ? connectorTemplate.GetLinkId() : connectorTemplate.GetSourceId(), destinationConnectorIds, out var value))
                return value;
            if (TryLookupLink(isEndOfPeriodRangeInclusive ? connectorTemplate.GetSourceId() : connectorTemplate.GetLinkId(), destinationConnectorIds, out value))
                return value;

            return isEndOfPeriodRangeInclusive ? int.MaxValue : int.MinValue;
        }

        /// <summary>
        /// Ids of zero or below never match. value is 0 whenever the result is false.
        /// </summary>
        private static bool TryLookupLink(long laneId, Dictionary<long, int> destinationConnectorIds, out int value)
        {
            value = 0;
            return laneId > 0 && destinationConnectorIds != null && destinationConnectorIds.TryGetValue(laneId, out value);
        }

        /// <summary>
        /// True when the template's path type is ExpressLanes, or when its LinkId or its Span() is
        /// in the express-lane set.
        /// </summary>
        private static bool IsExpressLaneSelected(RouteNode destinationTemplate, HashSet<long> expressLaneConnectorIds)
        {
            if (destinationTemplate == null)
                return false;
            if (destinationTemplate.PathType == FreewayPathType.ExpressLanes)
                return true;

            return ContainsLinkId(destinationTemplate.LinkId, expressLaneConnectorIds)
                || ContainsLinkId(destinationTemplate.Span(), expressLaneConnectorIds);
        }

        /// <summary>
        /// A null set or a non-positive id counts as not contained.
        /// </summary>
        private static bool ContainsLinkId(long laneId, HashSet<long> expressLaneConnectorIds)
        {
            return laneId > 0 && expressLaneConnectorIds != null && expressLaneConnectorIds.Contains(laneId);
        }

        /// <summary>
        /// Builds a one-line route label. It starts with the start-time text, or an alternate text
        /// when startTime is 0 or less, followed by the three values uls, gei and gej. The class
        /// name is appended after a space when not blank. Further segments are added only when
        /// umb() is true, geh() is positive or ulz() is positive.
        /// </summary>
        private static string DescribeRoute(FratarResult segment, int startTime, string demandClassName)
        {
            var builder = new StringBuilder();
            if (startTime > 0)
                builder.AppendFormat(StringTable.Lookup(114389267), startTime);
            else
                builder.Append(StringTable.Lookup(114389341));

            builder.AppendFormat(StringTable.Lookup(114389701), segment.uls(), segment.gei(), segment.gej());

            if (!string.IsNullOrWhiteSpace(demandClassName))
            {
                builder.Append(' ');
                builder.Append(demandClassName);
            }

            if (segment.umb())
                builder.AppendFormat(StringTable.Lookup(114389606), segment.geg());

            if (segment.geh() > 0)
                builder.AppendFormat(StringTable.Lookup(114389930), segment.geh());

            if (segment.ulz() > 0)
                builder.AppendFormat(StringTable.Lookup(114390005), segment.ulz());

            return builder.ToString();
		}

        /// <summary>
        /// Saves the selected matrix as CSV. If no matrix is selected it shows an information box
        /// and returns before any dialog opens.
        /// </summary>
        private void OnExportClick(object sender, RoutedEventArgs args)
        {
			if (!TryGetSelectedMatrix(out var reportName, out var segmentNames, out var demandVolumes, out var reportScaling, out var reportOffsets))
			{
                MessageBox.Show(this, StringTable.Lookup(114389792), StringTable.Lookup(114389786), MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

            // A corridor without a usable name falls back to a fixed text for the file name.
            var corridorName = SelectedCorridor != null && !string.IsNullOrWhiteSpace(SelectedCorridor.Name)
                ? SelectedCorridor.Name
                : StringTable.Lookup(114389875);

            var saveFileDialog = new SaveFileDialog
            {
                Title = StringTable.Lookup(114389828) + reportName,
                Filter = StringTable.Lookup(114389846),
                DefaultExt = StringTable.Lookup(114318617),
                AddExtension = true,
                OverwritePrompt = true,
                FileName = SanitizeFileName(corridorName + StringTable.Lookup(114390148) + reportName) + StringTable.Lookup(114318617)
			};

            // A cancelled or closed dialog returns without writing.
            if (saveFileDialog.ShowDialog(this) != true)
                return;

			try
			{
                var content = BuildMatrixCsv(segmentNames, demandVolumes, reportScaling, reportOffsets);
                // UTF8Encoding(true) writes a byte-order mark at the start of the file.
                File.WriteAllText(saveFileDialog.FileName, content, new UTF8Encoding(true));
                WindowStatus = reportName + StringTable.Lookup(114390156) + saveFileDialog.FileName;
			}
			catch (Exception e)
			{
                // Failures in building or writing the CSV are shown in an error box; WindowStatus
                // is left unchanged.
                MessageBox.Show(this, StringTable.Lookup(114390168) + Environment.NewLine + e.Message, StringTable.Lookup(114389786), MessageBoxButton.OK, MessageBoxImage.Error);
			}
        }

        /// <summary>
        /// Passes null with true to DisplayReport, which serves as this window's reset of the
        /// report view.
        /// </summary>
        private void OnResetClick2(object sender, RoutedEventArgs args)
        {
            DisplayReport(null, true);
		}

        /// <summary>
        /// Deletes the selected corridor's stored ODME results after confirmation and returns the
        /// window to its no-results state.
        /// </summary>
        private void OnRemoveResultsClick(object sender, RoutedEventArgs args)
        {
			// Refused while an ODME run is active.
			if (IsODMERunning)
			{
                MessageBox.Show(this, StringTable.Lookup(114390213), StringTable.Lookup(114390025), MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

            if (SelectedCorridor == null || VHelperFile == null)
            {
                ShowInfoMessage();
				return;
			}

            var corridorName = !string.IsNullOrWhiteSpace(SelectedCorridor.Name)
                ? SelectedCorridor.Name
                : StringTable.Lookup(114341992) + SelectedCorridor.Id.ToString(CultureInfo.InvariantCulture);

			// The confirmation defaults to No, so only an explicit Yes proceeds.
			if (MessageBox.Show(
                this,
                StringTable.Lookup(114390112) + corridorName + StringTable.Lookup(114390107) + Environment.NewLine + Environment.NewLine + StringTable.Lookup(114390457),
                StringTable.Lookup(114390025),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No) != MessageBoxResult.Yes)
			{
				return;
			}

			// The corridor id must be saved first; if that fails, nothing is removed.
			if (!SaveSelectedCorridorId(SelectedCorridor.Id, StringTable.Lookup(114390025)))
				return;

            var removedCount = VHelperFile.RemoveCorridorODMEResults(SelectedCorridor.Id);
            // Both stores are cleared before the resets and rebuilds that follow.
            OdmeResultStore = null;
            FeasibilityMatrixStore = null;

            ClearObservedFlowSnapshot();
            ClearRouteVisuals();
            ResetFlowState();
            ResetConnectionState();
            ApplyCorridorAssignments();
            RebuildODMatrix();
            UpdateZoneMappingStatus();
            UpdateDemandMappingStatus();

            FeasibilityMatrixStatus = StringTable.Lookup(114390386);
            ODMEResultMatrixStatus = StringTable.Lookup(114390707);
            ODMEStatus = StringTable.Lookup(114353080);
            ODMEProgress = 0;
            UpdateGenerateButton();

            // removedCount is the value returned by RemoveCorridorODMEResults.
            WindowStatus = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114390567), corridorName, removedCount);
        }

		private void OnApplyRoutingsClick(object sender, RoutedEventArgs args)
		{
			if (!TryApplyRoutings(true, out _))
				return;

            RefreshNetworkSummary();
		}

		/// <summary>
		/// Writes static routing decisions for the general-purpose result and, when available, the
		/// HOT result. With showPrompts false no boxes appear and the caller reads applyMessage
		/// instead. Returns false on a build failure or an exception.
		/// </summary>
		private bool TryApplyRoutings(bool showPrompts, out string applyMessage)
		{
			applyMessage = string.Empty;
			if (!TryBuildOdmeResult(VHelper.CorridorDemandClass.GeneralPurpose, out var network, out var period, out applyMessage))
			{
				if (showPrompts)
					ShowMessage(applyMessage, StringTable.Lookup(114390594), MessageBoxImage.Error);
				return false;
			}

			var periods = new List<OdmeResult> { period };
			// HOT is included only when CanUseHotDemand allows it and a stored HOT matrix exists.
			// A HOT build failure aborts the whole apply before the network is touched.
			var hotEntry = FindStoredMatrixResult(VHelper.CorridorDemandClass.HOT);
			if (CanUseHotDemand() && hotEntry != null)
			{
				if (!TryBuildOdmeResult(VHelper.CorridorDemandClass.HOT, out var hotNetwork, out var hotPeriod, out applyMessage))
				{
					if (showPrompts)
						ShowMessage(applyMessage, StringTable.Lookup(114390594), MessageBoxImage.Error);
					return false;
				}

				periods.Add(hotPeriod);
			}

			// When all periods have zero volume, the method reports it and returns true without
			// changing the network.
			if (periods.Sum(p => p.Volume) == 0)
			{
				if (showPrompts)
					ShowMessage(StringTable.Lookup(114390950), StringTable.Lookup(114390594), MessageBoxImage.Information);
				return true;
			}

			try
			{
				// The working period's start time is added to StaticRoutingStartTimes once, and
				// the list is kept sorted.
				var startTime = VHelperFile.WorkingPeriodStartTime;
				if (!network.StaticRoutingStartTimes.Contains(startTime))
					network.StaticRoutingStartTimes.Add(startTime);
				network.StaticRoutingStartTimes.Sort();

				var connectorsModified = 0;
				var releasedInputVolume = 0;
				var overriddenVolume = 0;

				// The three counters accumulate across periods through ref, so the totals cover GP
				// and HOT together.
				foreach (var demandPeriod in periods)
					ImportRoutingDecisions(network, demandPeriod, ref connectorsModified, ref releasedInputVolume, ref overriddenVolume);

                VHelperFile.HasUnsavedVISSIMChanges = true;
				network.GetEditTracker().AddItem(NetworkFeature.StaticRouting);

                networkHost.RefreshRoutingView();
			    // The extra host refresh runs only when the ShowRouting setting is on.
			    if (VHelper.Properties.Settings.Default.ShowRouting)
                    networkHost.nja();
                networkHost.RefreshErrorMessages();

				// The status shows the start and end times of the general-purpose period only,
				// even when HOT was also applied.
				WindowStatus = string.Format(
                    CultureInfo.InvariantCulture,
                    StringTable.Lookup(114390941),
                    releasedInputVolume,
                    overriddenVolume,
                    periods.Count > 1 ? StringTable.Lookup(114391002) : string.Empty,
                    period.nar().StartTime, period.nar().EndTime);

				if (showPrompts)
                    ShowMessage(string.Format(
						CultureInfo.InvariantCulture,
						StringTable.Lookup(114390827),
                        connectorsModified,
                        releasedInputVolume,
                        overriddenVolume,
						string.Join(StringTable.Lookup(114327712), periods.Select(p => p.nar().StartTime + StringTable.Lookup(114303779) + p.nar().EndTime))),
						StringTable.Lookup(114390594),
						MessageBoxImage.Information);

				return true;
			}
			catch (Exception e)
			{
				applyMessage = StringTable.Lookup(114390853) + Environment.NewLine + e.Message;
				if (showPrompts)
					ShowMessage(applyMessage, StringTable.Lookup(114390594), MessageBoxImage.Error);
				return false;
			}
		}

		private void OnApplyCompositionsClick(object sender, RoutedEventArgs args)
		{
			if (!TryApplyCompositions(true, null, null, out _))
				return;

            RefreshNetworkSummary();
		}

		/// <summary>
		/// Creates or rewrites one vehicle composition per eligible demand class, keyed by
		/// FormatSegmentKey of corridor, start time and the class's LinkId. A first pass only
		/// checks and collects; the network changes only after every class has all the vehicle
		/// types it needs.
		/// </summary>
		private bool TryApplyCompositions(bool showPrompts, ISet<int> corridorIdsOverride, ISet<string> demandClassNamesOverride, out string generateMessage)
		{
			generateMessage = string.Empty;
			if (!TryPrepareOdmeRun(corridorIdsOverride, demandClassNamesOverride, out var network, out var simulationParameters, out var eligibleDemandClasses, out generateMessage))
			{
				if (showPrompts)
					ShowMessage(generateMessage, StringTable.Lookup(114387114), MessageBoxImage.Error);
				return false;
			}

			// The two flags ask ValidateVehicleTypes for the occupancy types needed by classes
			// with mhe below 1 and classes with mhe above 0.
			if (!ValidateVehicleTypes(network, eligibleDemandClasses.Any(a => a.mhe < 1), eligibleDemandClasses.Any(a => a.mhe > 0), out var gpMaximumOccupancy, out var hotMaximumOccupancy, out var truckMaximumOccupancy, out generateMessage))
			{
				if (showPrompts)
					ShowMessage(generateMessage, StringTable.Lookup(114387114), MessageBoxImage.Error);
				return false;
			}

			var periodNames = new Dictionary<long, SignalPlanEntry>();
			var periodCompositions = new Dictionary<long, Dictionary<int, int>>();
			var classesNeedingCompositions = new List<string>();
			foreach (var demandClass in eligibleDemandClasses)
			{
				var entryFilter = new CompositionQuery
				{
					muj = FormatSegmentKey(simulationParameters.CorridorId, simulationParameters.StartTime, demandClass.LinkId)
				};
				// Finds an existing composition for this class through the query; null means one
				// will be created in the second pass.
				var baseComposition = network.VehicleCompositions.Values.FirstOrDefault(entryFilter.muk);
				// Each occupancy type is passed only when its share, las() or lau(), is above
				// 1e-06; otherwise null is passed in its slot.
				var periodComposition = MapVehicleTypeIds(network, demandClass.LinkId, new[]
				{
					demandClass.las() > 1e-06 ? gpMaximumOccupancy : null,
					demandClass.las() > 1e-06 ? hotMaximumOccupancy : null,
					demandClass.lau() > 1e-06 ? truckMaximumOccupancy : null
				});

				periodNames[demandClass.LinkId] = baseComposition;
				periodCompositions[demandClass.LinkId] = periodComposition;

				var missingVehicleTypes = new List<string>();
				if (demandClass.las() > 1e-06)
				{
					// A share from las() needs both the GP and HOT types. The truck type is
					// checked for null explicitly in the next test.
					if (!periodComposition.ContainsKey(gpMaximumOccupancy.ID))
						missingVehicleTypes.Add(gpMaximumOccupancy.Name);
					if (!periodComposition.ContainsKey(hotMaximumOccupancy.ID))
						missingVehicleTypes.Add(hotMaximumOccupancy.Name);
				}

				if (truckMaximumOccupancy != null && demandClass.lau() > 1e-06 && !periodComposition.ContainsKey(truckMaximumOccupancy.ID))
					missingVehicleTypes.Add(truckMaximumOccupancy.Name);

				if (missingVehicleTypes.Count > 0)
					classesNeedingCompositions.Add(string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114387080), demandClass.LinkId, string.Join(StringTable.Lookup(114315561), missingVehicleTypes)));
			}

			// Missing types are reported to DiagnosticReporter and to the caller, and the method
			// fails before any composition is written.
			if (classesNeedingCompositions.Count > 0)
			{
				var issuesToDisplay = string.Join(Environment.NewLine, classesNeedingCompositions);
				DiagnosticReporter.Report(network, StringTable.Lookup(114387114), StringTable.Lookup(114387172) + Environment.NewLine + issuesToDisplay, StringTable.Lookup(114387161));
                networkHost.RefreshErrorMessages();
				generateMessage = FormatMessageList(classesNeedingCompositions);
				if (showPrompts)
					ShowMessage(generateMessage, StringTable.Lookup(114387114), MessageBoxImage.Error);
				return false;
			}

			try
			{
				// New compositions take consecutive ids counting up from NextCompositionId.
				var nextPeriodCompositionId = NextCompositionId(network);
				var generatedCount = 0;
				var skippedCount = 0;

				foreach (var demandClass in eligibleDemandClasses)
				{
					var periodName = FormatSegmentKey(simulationParameters.CorridorId, simulationParameters.StartTime, demandClass.LinkId);
					var periodComposition = periodNames[demandClass.LinkId];
					var shouldAddComposition = periodComposition == null;
					if (shouldAddComposition)
					{
						periodComposition = new SignalPlanEntry
						{
							ID = nextPeriodCompositionId++,
							Name = periodName
						};
					}

					var periodVolumes = periodCompositions[demandClass.LinkId];

					// Reused compositions are renamed to the key and have both value lists
					// cleared, so only the shares set below remain.
					periodComposition.Name = periodName;
					periodComposition.FloatValues().Clear();
					periodComposition.IntValues().Clear();

					// las() is split 95/5 between GP and HOT: las 0.8 gives 0.76 and 0.04, while
					// the truck share is lau() unchanged.
					SetVehicleCompositionShare(periodComposition, gpMaximumOccupancy, demandClass.las() * 0.95, periodVolumes);
					SetVehicleCompositionShare(periodComposition, hotMaximumOccupancy, demandClass.las() * 0.05, periodVolumes);
					SetVehicleCompositionShare(periodComposition, truckMaximumOccupancy, demandClass.lau(), periodVolumes);

					if (shouldAddComposition)
					{
						network.VehicleCompositions.Add(periodComposition.ID, periodComposition);
						generatedCount++;
						continue;
					}

					// skippedCount counts existing compositions that were rewritten in place
					// rather than added.
					skippedCount++;
				}

                VHelperFile.HasUnsavedVISSIMChanges = true;
				network.GetEditTracker().AddItem(NetworkFeature.VehicleCompositions);
                networkHost.ResetSecondaryPanel();
                networkHost.RefreshErrorMessages();

				WindowStatus = string.Format(
                    CultureInfo.InvariantCulture,
                    StringTable.Lookup(114387061),
                    generatedCount,
                    skippedCount,
                    simulationParameters.StartTime,
                    simulationParameters.EndTime);

				if (showPrompts)
					ShowMessage(string.Format(
                        CultureInfo.InvariantCulture,
                        StringTable.Lookup(114387388),
                        generatedCount, skippedCount),
                        StringTable.Lookup(114387114),
                        MessageBoxImage.Information);

				return true;
			}
			catch (Exception e)
			{
				generateMessage = StringTable.Lookup(114387434) + Environment.NewLine + e.Message;
				if (showPrompts)
					ShowMessage(generateMessage, StringTable.Lookup(114387114), MessageBoxImage.Error);
				return false;
			}
		}

		private void OnApplyInputsClick(object sender, RoutedEventArgs args)
		{
			if (!TryApplyVehicleInputs(true, null, null, out _))
				return;

			RefreshNetworkSummary();
		}
		
		/// <summary>
		/// Writes one vehicle input per eligible class and per start time in inputIntervals. Each
		/// input links to the class's composition, and its volume is the class volume times any
		/// distribution factor for that start time. Every class must already have a composition
		/// under its FormatSegmentKey, or the method fails before the network is changed.
		/// </summary>
		private bool TryApplyVehicleInputs(bool showPrompts, ISet<int> corridorIdsOverride, ISet<string> demandClassNamesOverride, out string generateMessage)
		{
			var parameters = new InputContext();
			generateMessage = string.Empty;
			if (!TryPrepareOdmeRun(corridorIdsOverride, demandClassNamesOverride, out parameters.mrg, out parameters.mrh, out var eligibleDemandClasses, out generateMessage))
			{
				if (showPrompts)
					ShowMessage(generateMessage, StringTable.Lookup(114387417), MessageBoxImage.Error);
				return false;
			}

			parameters.mre = VHelperFile.WorkingPeriodStartTime;
			// mrf is one hour (3600) after the working period start; it is used only in the status
			// text.
			parameters.mrf = parameters.mre + 3600L;
			// inputIntervals holds the existing intervals that pass mrj, plus the working start.
			// volumeIntervals holds all intervals plus the start, so an input's end time can reach
			// the next interval even if that one fails mrj. Example: intervals [0, 900, 1800] with
			// start 900 give an input at 900 ending at 1800.
			var inputIntervals = parameters.mrg.VehicleInputTimeIntervals.Where(parameters.mrj).Append(parameters.mre).Distinct().OrderBy(v => v).ToList();
			var volumeIntervals = parameters.mrg.VehicleInputTimeIntervals.Append(parameters.mre).Distinct().OrderBy(v => v).ToList();

			var periodCompositionsByDemandClass = new Dictionary<long, SignalPlanEntry>();
			foreach (var demandClass in eligibleDemandClasses)
			{
				var filter = new InputQuery { linkName = FormatSegmentKey(parameters.mrh.CorridorId, parameters.mrh.StartTime, demandClass.LinkId) };
				var periodComposition = parameters.mrg.VehicleCompositions.Values.FirstOrDefault(filter.mxq);
				if (periodComposition == null)
				{
					generateMessage = StringTable.Lookup(114387261) + demandClass.LinkId.ToString() + StringTable.Lookup(114315568);
					if (showPrompts)
						ShowMessage(generateMessage, StringTable.Lookup(114387417), MessageBoxImage.Error);
					return false;
				}

				periodCompositionsByDemandClass[demandClass.LinkId] = periodComposition;
			}

			try
			{
				if (!parameters.mrg.VehicleInputTimeIntervals.Contains(parameters.mre))
					parameters.mrg.VehicleInputTimeIntervals.Add(parameters.mre);
				parameters.mrg.VehicleInputTimeIntervals.Sort();

				// Inputs matching mrj are zeroed first, so any of them not rewritten below end
				// with volume 0.
				foreach (var input in parameters.mrg.VehicleInputs.Values.Where(parameters.mrj))
					input.Volume = 0;

				// Starting id for new inputs; it is advanced past ids already used by
				// HasInputForId and past each id handed out.
				var lowerPriorityVolumeType = FindFreeInputId(parameters.mrg);
				var createdCount = 0;
				var updatedCount = 0;

				foreach (var demandClass in eligibleDemandClasses)
				{
					var demandFilter = new InputRow();
					demandFilter.mode = parameters;
					demandFilter.link = demandClass;
					
					var inputName = FormatLinkLabel(demandFilter.mode.mrg, demandFilter.link.LinkId);
					var periodComposition = periodCompositionsByDemandClass[demandFilter.link.LinkId].ID;
					var existing = demandFilter.mode.mrg.VehicleInputs.Values.FirstOrDefault(demandFilter.nbd);
					int priorityVolumeType;
					if (existing != null)
					{
						// An existing input for the link, found through nbd, keeps its id number,
						// so the ids of its other intervals line up with it.
						TryParseInputId(existing.ID, out priorityVolumeType);
					}
					else
					{
						while (HasInputForId(demandFilter.mode.mrg, lowerPriorityVolumeType))
							lowerPriorityVolumeType++;
						priorityVolumeType = lowerPriorityVolumeType++;
					}

					foreach (var startTime in inputIntervals)
					{
						// The input id combines the id number and the interval start, giving one
						// input per link per interval.
						var inputID = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114321392), priorityVolumeType, startTime);
						var isNewInput = !demandFilter.mode.mrg.VehicleInputs.TryGetValue(inputID, out var input);
						if (isNewInput)
						{
							// New inputs get fixed initial settings before the shared fields below
							// are applied; existing inputs keep theirs.
							input = new VehicleInput { ID = inputID };
							input.kxm(false);
							input.Cont = false;
							input.VolType = StringTable.Lookup(114319519);
						}

						input.Name = inputName;
						input.LinkID = demandFilter.link.LinkId;
						input.StartTime = startTime;
						// End time is the next value in volumeIntervals above startTime.
						input.EndTime = FirstValueAbove(volumeIntervals, startTime);

						var distributionFactor = 1.0;
						// TryGetValue writes 0 into distributionFactor on a miss, so a missing
						// factor is reset to 1.0. A link absent from LinkConnectorsDict keeps 1.0.
						if (demandFilter.mode.mrg.LinkConnectorsDict.TryGetValue(demandFilter.link.LinkId, out var linkConnectorIndexEntry) && !linkConnectorIndexEntry.uow().TryGetValue(startTime, out distributionFactor))
							distributionFactor = 1.0;

						// Example: class volume 500 with factor 0.25 gives 125, stored as float.
						input.Volume = Convert.ToSingle(demandFilter.link.Volume * distributionFactor);
						input.kxm(periodComposition);

						if (isNewInput)
						{
							demandFilter.mode.mrg.VehicleInputs.Add(input.ID, input);
							createdCount++;
							continue;
						}

						updatedCount++;
					}
				}

                VHelperFile.HasUnsavedVISSIMChanges = true;
				parameters.mrg.GetEditTracker().AddItem(NetworkFeature.VehicleInputs);
                networkHost.ResetRoutingPanel();
                networkHost.RefreshErrorMessages();

				WindowStatus = string.Format(
                    CultureInfo.InvariantCulture,
                    StringTable.Lookup(114387281),
                    createdCount, updatedCount,
                    parameters.mre, parameters.mrf,
                    inputIntervals.Count);

				if (showPrompts)
					ShowMessage(string.Format(
						CultureInfo.InvariantCulture,
						StringTable.Lookup(114387662),
                        createdCount, updatedCount,
                        inputIntervals.Count),
						StringTable.Lookup(114387417),
						MessageBoxImage.Information);

				return true;
			}
			catch (Exception e)
			{
				generateMessage = StringTable.Lookup(114387870) + Environment.NewLine + e.Message;
				if (showPrompts)
					ShowMessage(generateMessage, StringTable.Lookup(114387417), MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>
		/// Shows an OK-only message box owned by this window with the given icon.
		/// </summary>
		private void ShowMessage(string message, string title, MessageBoxImage image)
        {
            MessageBox.Show(this, message, title, MessageBoxButton.OK, image);
		}
		#endregion
	}
}
