/*
 * Chooses which vehicle classes feed general-purpose or HOT demand, stores and restores
 * matrix-estimation results, and keeps the progress and status text in step. Results are keyed by
 * corridor, demand class and time window. RestoreResultsForCorridor loads a result only after
 * FindMatchingResult and IsResultValidFor confirm that its pair-rule signature and zone set still
 * match; on arterial corridors the network and source signatures must match too. FailOdmeRun
 * writes cachedResultKey and cachedFailureStatus, and CompleteOdmeRun clears them, so a failure message is
 * replayed only while the key is unchanged. The reset handler persists a cleared start time before
 * wiping generated data and regenerating zones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow
    {
        /// <summary>
        /// Rebuilds the demand-role choices for the selected corridor and restores the class last
        /// remembered for it in demandClassByCorridor. The HOT entry is offered only when eligible demand paths
        /// exist, and GeneralPurpose is always the first entry.
        /// </summary>
        private void ApplyDemandRoles()
        {
            var arterial = HasEligibleDemandPaths();
            var demandClass = SelectedCorridor != null && demandClassByCorridor.TryGetValue(SelectedCorridor, out var remembered)
                ? remembered
                : CorridorDemandClass.GeneralPurpose;
            if (!arterial) demandClass = CorridorDemandClass.GeneralPurpose;
            // isRebuildingDemandRoles is held true while the list and selection are rebuilt, and the finally block
            // resets it even if a notification throws.
            isRebuildingDemandRoles = true;
            try
            {
                ODMEDemandRoles.Clear();
                ODMEDemandRoles.Add(new KeyValuePair<CorridorDemandClass, string>(CorridorDemandClass.GeneralPurpose, LocalizedStrings.GetString(1924554413)));
                if (arterial) ODMEDemandRoles.Add(new KeyValuePair<CorridorDemandClass, string>(CorridorDemandClass.HOT, LocalizedStrings.GetString(1924554388)));
                // The backing field is set directly rather than through
                // SelectedCorridorDemandClass, and the two notifications below then announce the
                // new list and selection.
                ales = demandClass;
                if (SelectedCorridor != null) demandClassByCorridor[SelectedCorridor] = demandClass;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924462484));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924462582));
            }
            finally { isRebuildingDemandRoles = false; }
        }

        /// <summary>
        /// For HOT, only names with a known suffix qualify. Otherwise the two shared names qualify,
        /// plus high-occupancy names when no eligible demand paths exist. Because &amp;&amp; binds
        /// tighter than ||, the high-occupancy test applies only to that second case.
        /// </summary>
        private bool IsVehicleClassInScope(SignalSettings vehicleClass) => vehicleClass != null && (
            SelectedCorridorDemandClass == CorridorDemandClass.HOT ? IsHotVehicleClass(vehicleClass) :
            IsSharedVehicleClass(vehicleClass) || !HasEligibleDemandPaths() && HighOccupancyClassifier.IsHighOccupancyName(vehicleClass));

        /// <summary>
        /// Gives a sort rank with lower values first. HOT delegates to the suffix rank. Otherwise
        /// the two shared names rank 0 and 1, high-occupancy names rank 2, and anything else gets
        /// int.MaxValue so it sorts last.
        /// </summary>
        private int GetVehicleClassRank(SignalSettings vehicleClass)
        {
            var normalized = ToDisplayName(vehicleClass?.Name);
            if (SelectedCorridorDemandClass == CorridorDemandClass.HOT) return GetHotVehicleRank(vehicleClass);
            if (normalized == LocalizedStrings.GetString(1924441653)) return 0;
            if (normalized == LocalizedStrings.GetString(1924462548)) return 1;
            return HighOccupancyClassifier.IsHighOccupancyName(vehicleClass) ? 2 : int.MaxValue;
        }

        private static string ToDisplayName(string name) => CorridorOdmeApplier.NormalizeKey(name);
        private static bool IsSharedVehicleClass(SignalSettings vehicleClass)
        {
            var normalized = ToDisplayName(vehicleClass?.Name);
            return normalized == LocalizedStrings.GetString(1924441653) || normalized == LocalizedStrings.GetString(1924462548);
        }
        private static bool IsHotVehicleClass(SignalSettings vehicleClass) => NameSplitter.HasKnownSuffix(vehicleClass?.Name);
        private static int GetHotVehicleRank(SignalSettings vehicleClass) => NameSplitter.GetSuffixRank(vehicleClass?.Name);

        /// <summary>
        /// Finds the class whose demand is written and, on corridors with eligible paths, the
        /// HOT-suffix class used for feasibility. Both out values stay null and message is set
        /// whenever it returns false.
        /// </summary>
        private bool TryResolveVehicleClasses(out SignalSettings demandClass, out SignalSettings feasibilityClass, out string message)
        {
            demandClass = null; feasibilityClass = null; message = string.Empty;
            var arterial = HasEligibleDemandPaths();
            // Shared classes are offered with the stored preference preferredDemandClassId and a rank that puts the
            // first shared name (0) ahead of the other (1).
            demandClass = SelectPreferredVehicleClass(VehicleClasses.Where(IsSharedVehicleClass), preferredDemandClassId, v => ToDisplayName(v.Name) == LocalizedStrings.GetString(1924441653) ? 0 : 1);
            // The high-occupancy fallback is tried only when no eligible paths exist; with paths,
            // a missing shared class is a failure.
            if (demandClass == null && !arterial) demandClass = SelectPreferredVehicleClass(VehicleClasses.Where(v => HighOccupancyClassifier.IsHighOccupancyName(v)), preferredDemandClassId, v => 0);
            if (demandClass == null) { message = arterial ? LocalizedStrings.GetString(1924462753) : LocalizedStrings.GetString(1924462559); return false; }
            // Without eligible paths no feasibility class is needed, so success leaves
            // feasibilityClass null. UpdateDemandMappingStatus uses that null to pick the
            // one-class message.
            if (!arterial) return true;
            feasibilityClass = SelectPreferredVehicleClass(VehicleClasses.Where(IsHotVehicleClass), preferredFeasibilityClassId, GetHotVehicleRank);
            if (feasibilityClass == null) { message = LocalizedStrings.GetString(1924462667); return false; }
            return true;
        }

        private bool TryValidateVehicleClass(out string message)
        {
            message = string.Empty;
            // Fails when nothing is selected or the selection is out of scope for the current
            // demand class, returning the label that names the expected kind of class.
            if (SelectedVehicleClass == null || !IsVehicleClassInScope(SelectedVehicleClass)) { message = GetDemandClassLabel(); return false; }
            return true;
        }

        private string GetDemandClassLabel() => SelectedCorridorDemandClass == CorridorDemandClass.HOT ? LocalizedStrings.GetString(1924462898) :
            HasEligibleDemandPaths() ? LocalizedStrings.GetString(1924462947) : LocalizedStrings.GetString(1924463303);

        private void UpdateDemandMappingStatus()
        {
            // On failure the resolver's message becomes the status as it stands. On success the
            // format shows name and ID for both classes, or for the demand class alone.
            if (!TryResolveVehicleClasses(out var demandClass, out var feasibilityClass, out var message)) { ODMEDemandMappingStatus = message; return; }
            ODMEDemandMappingStatus = feasibilityClass != null
                ? string.Format(LocalizedStrings.GetString(1924463512), feasibilityClass.Name, feasibilityClass.ID, demandClass.Name, demandClass.ID)
                : string.Format(LocalizedStrings.GetString(1924463441), demandClass.Name, demandClass.ID);
        }

        private void RefreshDemandOutputs()
        {
            // Does nothing until odPairFilter is set.
            if (odPairFilter == null) return;
            var scenarioData = cachedScenarioData; var analysisResult = cachedAnalysisResult;
            ClearFeasibilityMatrix(); ClearResultMatrix(); ClearOdCellVisuals();
            var demandClassText = SelectedCorridorDemandClass == CorridorDemandClass.HOT ? LocalizedStrings.GetString(1924554388) : LocalizedStrings.GetString(1924554413);
            FeasibilityMatrixStatus = LocalizedStrings.GetString(1924463838) + demandClassText + LocalizedStrings.GetString(1924545334);
            ODMEResultMatrixStatus = LocalizedStrings.GetString(1924463649) + demandClassText + LocalizedStrings.GetString(1924463645);
            RefreshGeneralPurposeZones(); RebuildStreetLightOdMatrix();
            // The zone grid and report are refreshed only for general-purpose demand with a valid
            // zone cache; UpdateZoneStatus still runs in every case.
            if (SelectedCorridorDemandClass == CorridorDemandClass.GeneralPurpose && IsZoneCacheValid())
            {
                if (analysisResult != null) { cachedScenarioData = scenarioData; cachedAnalysisResult = analysisResult; }
                RefreshZoneGrid(); ExportZoneReport();
            }
            UpdateZoneStatus();
        }

        /// <summary>
        /// The window end is the start plus 3600, or 3600 when no file is loaded; for example a
        /// start of 25200 gives 28800.
        /// </summary>
        private int GetEndTime() => VHelperFile == null ? 3600 : VHelperFile.WorkingPeriodStartTime + 3600;
        /// <summary>
        /// Builds the key used to tell whether a cached failure or a shown matrix belongs to the
        /// current selection. Corridor 7, HOT and start 25200 give "7", "HOT", "25200" and "28800"
        /// joined by the same separator string. Invariant culture keeps the digits stable across
        /// locales.
        /// </summary>
        private string BuildResultCacheKey()
        {
            return SelectedCorridor == null || VHelperFile == null
                ? null
                : SelectedCorridor.Id.ToString(CultureInfo.InvariantCulture) + LocalizedStrings.GetString(1924541734) +
                  SelectedCorridorDemandClass + LocalizedStrings.GetString(1924541734) + VHelperFile.WorkingPeriodStartTime.ToString(CultureInfo.InvariantCulture) + LocalizedStrings.GetString(1924541734) + GetEndTime().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Looks up the stored result for the selected corridor, the given class and the current
        /// window. A zone fingerprint is passed only when requireFingerprint is set and the class
        /// has active zones; otherwise null is passed.
        /// </summary>
        private CorridorODMEResultRecord FindMatchingResult(CorridorDemandClass demandClass, bool requireFingerprint, bool requireValid)
        {
            if (VHelperFile == null || SelectedCorridor == null) return null;
            var record = VHelperFile.GetCorridorODMEResult(SelectedCorridor.Id, demandClass,
                VHelperFile.WorkingPeriodStartTime, GetEndTime(),
                !requireFingerprint || GetZonesForDemandClass(demandClass, true).Count == 0 ? null : CorridorZoneUtils.JoinZoneNames(CorridorODZones, demandClass));
            // With requireValid, a record whose pair-rule signature differs from the one the
            // current rules produce is treated as absent. A null stored signature compares as
            // empty.
            return record == null || (requireValid && !string.Equals(record.ODPairRuleSignature ?? string.Empty,
                DescribeTypedTargets(demandClass, VHelperFile.WorkingPeriodStartTime), StringComparison.Ordinal)) ? null : record;
        }

        /// <summary>
        /// Saves one estimation run. The matrix must be square, with one row target and one column
        /// target per zone ID.
        /// </summary>
        private void StoreOdmeResult(IList<string> zoneIds, double[,] values, double[] rowTargets, double[] columnTargets,
            bool converged, int iterations, double maximumRowError, double maximumColumnError, double maximumRelativeError, string status)
            { StoreOdmeResultAside(zoneIds, values, rowTargets, columnTargets, converged, iterations, maximumRowError, maximumColumnError, maximumRelativeError, status); }

        /// <summary>
        /// Returns false after logging and showing the error, so callers can stop before making
        /// further changes.
        /// </summary>
        private bool TryPersistStartTime(int? startTime, string title)
        { bool __result = default; TryPersistStartTimeAside(startTime, title, ref __result); return __result; }

        /// <summary>
        /// Shows the stored result for the current selection, or a status explaining why none is
        /// shown.
        /// </summary>
        private void RestoreResultsForCorridor()
        {
            if (VHelperFile == null || SelectedCorridor == null) return;
            // The loaded file is validated first, and arterial totals are recomputed so the checks
            // below see current zone data.
            VHelperFile.ValidateAndInitializeAfterLoad();
            if (HasEligibleDemandPaths()) ComputeArterialDemandTotals();
            // strict also requires a matching pair-rule signature; broad only needs the corridor,
            // class, window and zone fingerprint.
            var strict = FindMatchingResult(SelectedCorridorDemandClass, true, true); var broad = FindMatchingResult(SelectedCorridorDemandClass, true, false);
            // When a result exists but its pair rules changed, the shown matrix is cleared only if
            // resultCacheKey no longer equals the current key, and a stale-result status is shown.
            if (strict == null && broad != null) { if (resultCacheKey != BuildResultCacheKey()) ClearResultMatrix(); ODMEResultMatrixStatus = LocalizedStrings.GetString(1924464284); return; }
            if (strict == null)
            {
                ClearResultMatrix();
                // With no result at all, a failure text from FailOdmeRun is replayed only when it
                // was recorded for the same key; otherwise the status names the class and window.
                ODMEResultMatrixStatus = cachedFailureStatus != null && cachedResultKey == BuildResultCacheKey() ? cachedFailureStatus
                    : string.Format(LocalizedStrings.GetString(1924464348), GetDemandClassName(SelectedCorridorDemandClass), VHelperFile.WorkingPeriodStartTime, GetEndTime());
                return;
            }
            if (!IsResultValidFor(strict, true))
            {
                ClearResultMatrix(); ODMEResultMatrixStatus = string.Format(LocalizedStrings.GetString(1924464151), GetDemandClassName(strict.DemandClass), strict.StartTime, strict.EndTime); return;
            }
            // A record that passes validation can still fail to decode; its message then replaces
            // the status and the matrix stays cleared.
            if (!CorridorOdmeApplier.TryReadDemandMatrix(strict, out var values, out var restoreMessage))
            {
                ClearResultMatrix();
                ODMEResultMatrixStatus = restoreMessage;
                return;
            }
            LoadResultMatrix(strict.ZoneIds, values, strict.RowTargets.ToArray(), strict.ColumnTargets.ToArray());
            ODMEResultMatrixStatus = string.Format(LocalizedStrings.GetString(1924464546), GetDemandClassName(strict.DemandClass), strict.StartTime, strict.EndTime,
                strict.EstimatedAtUtc, string.IsNullOrWhiteSpace(strict.Status) ? string.Empty : LocalizedStrings.GetString(1924540373) + strict.Status);
        }

        /// <summary>
        /// Derives per-zone HOT totals from the valid HOT result. Each zone's total is its row
        /// target when it accepts origins plus its column target when it accepts destinations, with
        /// negatives clamped to 0; a row of 120 and a column of -5 give 120.
        /// </summary>
        private void ComputeArterialDemandTotals()
        {
            var arterial = FindMatchingResult(CorridorDemandClass.HOT, true, true);
            // Any missing list, a target list that does not match the zone count, or an invalid
            // record leaves the previous totals untouched.
            if (arterial == null || arterial.ZoneIds == null || arterial.RowTargets == null || arterial.ColumnTargets == null ||
                arterial.RowTargets.Count != arterial.ZoneIds.Count || arterial.ColumnTargets.Count != arterial.ZoneIds.Count || !IsResultValidFor(arterial, false)) return;
            // trim chooses which stored zone list is used and how current zones are formatted, so
            // both sides of the lookup use the same form.
            var trim = CorridorZoneUtils.AreZoneKeysValid(arterial, false); var idByActiveIndex = CorridorZoneUtils.SelectZoneList(arterial, trim);
            // Blank entries are skipped, and for duplicate names that differ only in case the
            // first index wins.
            var indexByZone = idByActiveIndex.Select((k, i) => new { k, i }).Where(x => !string.IsNullOrWhiteSpace(x.k))
                .GroupBy(x => x.k, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First().i, StringComparer.OrdinalIgnoreCase);
            var targets = new Dictionary<string, double>(StringComparer.Ordinal);
            foreach (var zone in CorridorODZones)
            {
                // Internal transfers, express-lane zones and zones that accept neither origins nor
                // destinations get no entry, and neither do zones missing from the stored result.
                if (zone == null || zone.IsInternalTransfer() || zone.PathType == FreewayPathType.ExpressLanes || (!zone.AcceptsOrigin() && !zone.AcceptsDestination())) continue;
                var key = CorridorZoneUtils.FormatZoneName(zone, trim); if (!indexByZone.TryGetValue(key, out var index)) continue;
                var target = 0d;
                if (zone.AcceptsOrigin()) target += Math.Max(0d, arterial.RowTargets[index]);
                if (zone.AcceptsDestination()) target += Math.Max(0d, arterial.ColumnTargets[index]);
                targets[GetZoneKey(zone)] = target;
            }
            // The totals are stored with the corridor ID and start time they were computed for.
            zoneValueCache = targets; zoneValueCorridorId = SelectedCorridor.Id; zoneValueStartTime = VHelperFile.WorkingPeriodStartTime;
            RefreshZoneGrid();
            // Exports the zone report for general-purpose demand and the corridor zones for HOT.
            if (SelectedCorridorDemandClass == CorridorDemandClass.GeneralPurpose) ExportZoneReport();
            else if (SelectedCorridorDemandClass == CorridorDemandClass.HOT) ExportCorridorZones();
            UpdateDemandMappingStatus(); UpdateZoneStatus();
        }

        /// <summary>
        /// Checks the stored zone fingerprint against the current one and then runs the full
        /// validity check. When the class has no active zones the fingerprint is null and only the
        /// validity check applies.
        /// </summary>
        internal bool IsResultCurrent(CorridorODMEResultRecord record)
        {
            if (record == null) return false;
            var currentFingerprint = GetZonesForDemandClass(record.DemandClass, true).Count == 0 ? null : CorridorZoneUtils.JoinZoneNames(CorridorODZones, record.DemandClass);
            return ((string.IsNullOrEmpty(currentFingerprint) || string.Equals(record.ZoneSetFingerprint, currentFingerprint, StringComparison.Ordinal)) && IsResultValidFor(record, true));
        }
        /// <summary>
        /// A record is valid only if its pair-rule signature matches, its arterial signatures match
        /// when this is an arterial corridor, and its zone set equals the current zones for its
        /// class.
        /// </summary>
        internal bool IsResultValidFor(CorridorODMEResultRecord record, bool requireActiveMatch)
        {
            if (record?.ZoneIds == null || !string.Equals(record.ODPairRuleSignature ?? string.Empty,
                DescribeTypedTargets(record.DemandClass, record.StartTime), StringComparison.Ordinal)) return false;
            if (IsArterialCorridor)
            {
                try
                {
                    // Zone volumes are recomputed before the signatures are compared; an
                    // InvalidOperationException anywhere in this block is logged and makes the
                    // record invalid.
                    ComputeZoneVolumes();
                    if (record.NetworkDefinitionSignature != BuildCorridorKey() || record.ArterialSourceSignature != arterialSourceSignature) return false;
                    // On corridors with eligible paths, a general-purpose result also needs a
                    // valid HOT result estimated no later than itself, built from the same
                    // arterial source.
                    if (record.DemandClass == CorridorDemandClass.GeneralPurpose && HasEligibleDemandPaths())
                    {
                        var hot = FindMatchingResult(CorridorDemandClass.HOT, true, true);
                        if (hot == null || hot.EstimatedAtUtc > record.EstimatedAtUtc || hot.ArterialSourceSignature != record.ArterialSourceSignature) return false;
                    }
                }
                catch (InvalidOperationException ex) { DiagnosticLog.Warn(ex, LocalizedStrings.GetString(1924464622)); return false; }
            }
            var trim = CorridorZoneUtils.AreZoneKeysValid(record, true);
            var ids = CorridorZoneUtils.SelectZoneList(record, trim);
            // Comparing the set size with the list size rejects stored lists that repeat a zone
            // ignoring case; SetEquals then requires exactly the current zone set.
            var storedIds = new HashSet<string>(ids, StringComparer.OrdinalIgnoreCase);
            var currentIds = new HashSet<string>(GetZonesForDemandClass(record.DemandClass, requireActiveMatch).Select(z => CorridorZoneUtils.FormatZoneName(z, trim)), StringComparer.OrdinalIgnoreCase);
            // When trim is chosen, the stored fingerprint must also equal one rebuilt from the
            // stored zone names.
            return storedIds.Count == ids.Count && storedIds.SetEquals(currentIds) &&
                   (!trim || string.Equals(record.ZoneSetFingerprint, ComputeZoneFingerprint(record.ZoneKeys), StringComparison.Ordinal));
        }

        private static string GetZoneKey(NetworkElement zone) => CorridorRuleLookup.ZoneKeyOf(zone);
        private static string ComputeZoneFingerprint(IEnumerable<string> keys) => CorridorZoneUtils.JoinSortedKeys(keys);
        private static string GetDemandClassName(CorridorDemandClass demandClass) => CorridorOdmeApplier.GetDemandClassLabel(demandClass);

        /// <summary>
        /// With no iteration count, or zero, a fixed label is used. Otherwise the text shows the
        /// iterations, plus the elapsed seconds when those are non-zero. One class uses a singular
        /// label; other counts are prefixed with the number.
        /// </summary>
        public void ShowDemandStatus(int numberOfClasses, int? iterations, int elapsedSeconds)
        {
            var passLabel = numberOfClasses == 1 ? LocalizedStrings.GetString(1924464425) : numberOfClasses.ToString() + LocalizedStrings.GetString(1924464442);
            var iterationLabel = !iterations.HasValue || iterations.Value == 0 ? LocalizedStrings.GetString(1924464463)
                : elapsedSeconds == 0 ? string.Format(LocalizedStrings.GetString(1924464486), iterations.Value)
                : string.Format(LocalizedStrings.GetString(1924464412), elapsedSeconds, iterations.Value);
            DemandStatus = LocalizedStrings.GetString(1924448384) + passLabel + LocalizedStrings.GetString(1924584562) + iterationLabel;
            WindowStatus = DemandStatus;
        }

        public void ShowPathDemandStatus(int numberOfClasses)
        {
            PathDemandOverTimeStatus = LocalizedStrings.GetString(1924448384) + (numberOfClasses == 1 ? LocalizedStrings.GetString(1924448491)
                : numberOfClasses.ToString() + LocalizedStrings.GetString(1924448506));
            WindowStatus = PathDemandOverTimeStatus;
        }

        /// <summary>
        /// Both status targets share the unit label; CongestionStatus gets the short summary and
        /// WindowStatus gets the full one.
        /// </summary>
        internal void ShowCongestionStatus(int units, CorridorSection result)
        {
            var unitLabel = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924448472), units);
            CongestionStatus = result == null ? unitLabel : unitLabel + LocalizedStrings.GetString(1924540373) + result.BuildShortSummary();
            WindowStatus = result == null ? unitLabel : unitLabel + LocalizedStrings.GetString(1924540373) + result.BuildSummary();
        }

        public void ReportOdmeProgress(int percent, string status)
        {
            // Every progress report marks the run as active, so only CompleteOdmeRun or
            // FailOdmeRun clears the running flag.
            IsODMERunning = true;
            ODMEProgress = percent;
            ODMEStatus = status ?? LocalizedStrings.GetString(1924448262);
        }

        /// <summary>
        /// Maps progress within one pass onto overall progress, with each pass taking an equal
        /// share. Pass 2 of 4 at 50% gives 25 + 25*0.5 = 37.5, which rounds to 38.
        /// </summary>
        private void ReportStepProgress(int pass, int passes, int itemPercent, string status)
        {
            // Passes below 1 become 1, the pass is clamped into 1..passes, and the item percentage
            // into 0..100.
            var normalizedPasses = Math.Max(1, passes);
            var normalizedPass = Math.Min(normalizedPasses, Math.Max(1, pass));
            var normalizedItemPercent = Math.Min(100, Math.Max(0, itemPercent));
            var rawPercent = (normalizedPass - 1) * 100d / normalizedPasses + (100d / normalizedPasses) * normalizedItemPercent / 100d;
            var percent = (int)Math.Round(rawPercent);
            // 100 is reserved for the final pass at 100%. Pass 4 of 4 at 99% computes 99.75, which
            // rounds to 100 and is held at 99.
            if (normalizedPass < normalizedPasses || normalizedItemPercent < 100) percent = Math.Min(99, percent);
            ReportOdmeProgress(percent, string.Format(LocalizedStrings.GetString(1924448353), normalizedPass, normalizedPasses, status ?? LocalizedStrings.GetString(1924448262)));
        }

        private void ClearCachedResultKeys()
        {
            cachedResultKey = null;
            cachedFailureStatus = null;
        }

        public void CompleteOdmeRun(string status)
        {
            // Clearing the cached key means RestoreResultsForCorridor stops replaying an earlier
            // failure once a run completes.
            ClearCachedResultKeys();
            ODMEProgress = 100;
            IsODMERunning = false;
            ODMEStatus = status ?? LocalizedStrings.GetString(1924448346);
            // The result status is replaced only when resultMatrixData is null; otherwise it is left as it
            // was.
            if (resultMatrixData == null) ODMEResultMatrixStatus = LocalizedStrings.GetString(1924448688);
            WindowStatus = ODMEStatus;
            UpdateRunButtonState();
        }

        public void FailOdmeRun(string status)
        {
            IsODMERunning = false;
            ODMEStatus = status ?? LocalizedStrings.GetString(1924448648);
            // The failure text is cached with the current key so that RestoreResultsForCorridor
            // can show it again while the selection is unchanged.
            cachedResultKey = BuildResultCacheKey();
            cachedFailureStatus = ODMEStatus;
            ODMEResultMatrixStatus = ODMEStatus;
            WindowStatus = ODMEStatus;
            UpdateRunButtonState();
            RefreshSummary(ODMEStatus, true);
        }

        /// <summary>
        /// Always returns false, so callers can end a check with return FailWithMessage(...); the
        /// message box falls back to the status text when message is null.
        /// </summary>
        private bool FailWithMessage(string status, bool showMessage, string title, MessageBoxImage image, string message)
        {
            FailOdmeRun(status);
            if (showMessage) System.Windows.MessageBox.Show(this, message ?? status, title, System.Windows.MessageBoxButton.OK, image);
            return false;
        }
        private bool IsOdmeTaskRunning() => calibrationScope != null;

        /// <summary>
        /// value is inverted: passing true disables the tabs and the add-path button.
        /// </summary>
        private void SetControlsEnabled(bool value)
        {
            if (MainTabs != null) MainTabs.IsEnabled = !value;
            if (AddPathButton != null) AddPathButton.IsEnabled = !value;
            UpdateControlsEnabled();
        }

        /// <summary>
        /// Returns true after informing the user only when another task holds the network lock. A
        /// lock found while this window's own estimation is running is ignored.
        /// </summary>
        private bool WarnIfNetworkLocked(string title)
        {
            var beacon = GetNetworkSession()?.GetLookupTable().FindLastJob(TaskKind.NetworkLock);
            if (beacon == null || IsODMERunning || IsOdmeTaskRunning()) return false;
            ShowMessage(LocalizedStrings.GetString(1924448741) + beacon.GetName() + LocalizedStrings.GetString(1924448724), title, MessageBoxImage.Information);
            return true;
        }

        /// <summary>
        /// Refuses while an estimation runs, then asks for confirmation with No as the default. A
        /// cleared start time is persisted first, so a save failure aborts before any data is
        /// reset.
        /// </summary>
        private void OnResetClicked2(object sender, RoutedEventArgs e)
        {
            if (IsOdmeTaskRunning() || IsODMERunning)
            {
                System.Windows.MessageBox.Show(this, LocalizedStrings.GetString(1924448719), LocalizedStrings.GetString(1924448619), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (VHelperFile == null) return;

            var phrase = LocalizedStrings.GetString(1924448957) + Environment.NewLine + Environment.NewLine + LocalizedStrings.GetString(1924449011) +
                Environment.NewLine + Environment.NewLine + LocalizedStrings.GetString(1924449206);
            var answer = System.Windows.MessageBox.Show(this, phrase, LocalizedStrings.GetString(1924449075), MessageBoxButton.YesNo,
                MessageBoxImage.Warning, MessageBoxResult.No);
            if (answer != MessageBoxResult.Yes) return;
            if (!TryPersistStartTime(null, LocalizedStrings.GetString(1924449075))) return;

            var initializingMessage = LocalizedStrings.GetString(1924449025);
            var generatingLabel = LocalizedStrings.GetString(1924449094);
            var idleProgressMessage = LocalizedStrings.GetString(1924441771);

            // Generated zones and estimation data in the file are reset before the window's
            // matrices, caches and cached network state are cleared.
            VHelperFile.ResetAllGeneratedZonesAndODMEData();
            GetAnalysisContext()?.ResetDefaults();
            ResetResults(); ClearOdCellVisuals(); ClearOdMatrix(); ClearFeasibilityMatrix(); ClearResultMatrix(); ResetCorridorZones();
            arterialSubgraph = null; arterialSubgraphKey = null; vissimNetwork = null; lastErrorMessage = null;
            FeasibilityMatrixStatus = initializingMessage;
            ODMEResultMatrixStatus = generatingLabel;
            ODMEStatus = idleProgressMessage;
            ODMEProgress = 0;

            // Zones are regenerated after the reset; the final status reports whether generation
            // succeeded.
            var generated = LoadCorridorZones(false);

            RebuildStreetLightOdMatrix();
            UpdateDemandMappingStatus();
            RefreshDiagram(true);
            WindowStatus = LocalizedStrings.GetString(1924449417) + (generated ? LocalizedStrings.GetString(1924449322) : LocalizedStrings.GetString(1924449502));
        }

        /// <summary>
        /// A named corridor gets its name wrapped in the same string on both sides; otherwise a
        /// prefix and the ID are used, with 0 for a null corridor.
        /// </summary>
        private static string GetCorridorLabel(FreewayCorridorDefinition corridor)
        {
            return (!string.IsNullOrWhiteSpace(corridor?.Name)
                ? (LocalizedStrings.GetString(1924428917) + corridor.Name + LocalizedStrings.GetString(1924428917))
                : (LocalizedStrings.GetString(1924554371) + (corridor?.Id ?? 0).ToString(CultureInfo.InvariantCulture)));
        }

        private void ApplyDemandSelection(CorridorDemandClass demandClass, SignalSettings vehicleClass)
        {
            SelectedCorridorDemandClass = demandClass;
            // The vehicle class is reassigned only when the ID differs, so the same class selected
            // again leaves the current object in place.
            if (vehicleClass != null && (SelectedVehicleClass == null || SelectedVehicleClass.ID != vehicleClass.ID)) SelectedVehicleClass = vehicleClass;
        }

        private bool CanUseHotDemand() => HighOccupancyClassifier.IsHighOccupancyClass(SelectedCorridorDemandClass) && HasEligibleDemandPaths();

        /// <summary>
        /// Prepares demand in a fixed order: rebuild the matrix, load zones, build the request,
        /// then prepare the matrix. network can be set even when the call returns false.
        /// </summary>
        private bool TryExportDemand(out global::CorridorContext network, out CorridorMatrices odMatrix, out string lifecycleMessage)
        {
            network = null; odMatrix = null; lifecycleMessage = string.Empty;
            RebuildStreetLightOdMatrix();
            if (!LoadCorridorZones(false)) { lifecycleMessage = LocalizedStrings.GetString(1924459236); return false; }
            network = BuildAssignmentRequest();
            if (!FratarRunner.TryPrepareDemand(network, out odMatrix, out lifecycleMessage)) return false;
            // An adjusted matrix refreshes the summary text before the feasibility matrix is shown
            // from its zone names and distance matrix.
            if (odMatrix.GetIsAdjusted()) UpdateSummaryText();
            SetFeasibilityMatrix(odMatrix.GetZoneNames(), odMatrix.GetDistanceMatrix());
            return true;
        }
    }
}
