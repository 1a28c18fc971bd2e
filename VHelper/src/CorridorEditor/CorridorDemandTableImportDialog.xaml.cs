/*
 * The window builds tab-separated text reports of corridor connection records and excluded links,
 * and it manages per-corridor origin–destination pair rules (exclusion or fixed value) for the
 * selected demand class. All rule access goes through GetRulesForClass, which filters
 * SelectedCorridor.ODPairRules by TrafficClass, so lookup, validation, serialization and
 * fixed-target generation all see the same subset. The focused pair is kept as two zone keys in
 * networkFolder and outputFolder. Grid, list and button handlers set those keys, and
 * RefreshPairDetails reads them to fill the detail panel. RefreshPairList sets isBusy while it
 * rebinds the list, so OnPairSelectionChanged ignores the selection events that rebinding raises.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes, in order: a header; totals over all connection records (overall, per demand
        /// class, included); one summary line per non-null corridor sorted by Id; a 160-dash
        /// separator; then one tab-separated line per record sorted by CorridorId and then Index.
        /// Free text passes through SanitizeField so that embedded tabs or line breaks cannot shift
        /// columns or split rows.
        /// </summary>
        void BuildDemandReport(StringBuilder lineBuilder)
        {
            lineBuilder.AppendLine(StringTable.Lookup(114342026));
            // Null corridors are dropped only from the per-corridor summary. The totals and the
            // detail section read connectionRecords directly, so they still count records whose
            // CorridorId matches no listed corridor.
            var sortedCorridors = Corridors.Where(x => x != null).OrderBy(x => x.Id).ToList();
            lineBuilder.AppendLine(StringTable.Lookup(114342120) + sortedCorridors.Count.ToString());
            lineBuilder.AppendLine(StringTable.Lookup(114342099) + connectionRecords.Count.ToString());
            lineBuilder.AppendLine(StringTable.Lookup(114341939)
                + connectionRecords.Count(x => x.DemandClass == CorridorDemandClass.GeneralPurpose).ToString()
                + StringTable.Lookup(114341899)
                + connectionRecords.Count(x => x.DemandClass == CorridorDemandClass.HOT).ToString()
                + StringTable.Lookup(114341913)
                + connectionRecords.Count(x => x.IsIncluded).ToString()
                + StringTable.Lookup(114318631));
            foreach (var corridor in sortedCorridors)
            {
                // Each corridor rescans the whole record list, so this section costs corridors ×
                // records comparisons.
                var corridorRows = connectionRecords.Where(x => x.CorridorId == corridor.Id).ToList();
                lineBuilder.Append(StringTable.Lookup(114341992))
                    .Append(corridor.Id).Append(StringTable.Lookup(114315431))
                    .Append(SanitizeField(corridor.Name)).Append(StringTable.Lookup(114342008))
                    .Append(corridorRows.Count).Append(StringTable.Lookup(114341972))
                    .Append(corridorRows.Count(x => x.DemandClass == CorridorDemandClass.GeneralPurpose)).Append(StringTable.Lookup(114342304))
                    .Append(corridorRows.Count(x => x.DemandClass == CorridorDemandClass.HOT)).Append(StringTable.Lookup(114342334))
                    .AppendLine(corridorRows.Count(x => x.IsIncluded).ToString(CultureInfo.InvariantCulture));
            }
            lineBuilder.AppendLine(new string('-', 160));
            lineBuilder.AppendLine(StringTable.Lookup(114342285));
            // With no records, a placeholder line stands in for the detail rows and the loop below
            // writes nothing.
            if (connectionRecords.Count == 0)
            {
                lineBuilder.AppendLine(StringTable.Lookup(114342152));
            }
            foreach (var row in connectionRecords.OrderBy(x => x.CorridorId).ThenBy(x => x.Index))
            {
                lineBuilder.Append(row.CorridorId).Append('\t')
                    .Append(SanitizeField(row.CorridorName)).Append('\t')
                    .Append(row.Index).Append('\t')
                    .Append((object)row.DemandClass).Append('\t')
                    .Append(row.LinkNo).Append('\t')
                    .Append(SanitizeField(row.FromLabel)).Append('\t')
                    .Append(SanitizeField(row.ToLabel)).Append('\t')
                    .Append(SanitizeField(row.FromZone)).Append('\t')
                    .Append(SanitizeField(row.ToZone)).Append('\t')
                    .Append(SanitizeField(row.PathText)).Append('\t')
                    .AppendLine(SanitizeField(row.Convergence));
            }
            lineBuilder.AppendLine();
        }

        /// <summary>
        /// Writes a header, the counts of excluded links split by IsHot, a separator, and one
        /// tab-separated line per excluded link sorted by origin zone and then destination zone.
        /// Each id list is joined with one separator. PathLinkIds entries are sorted by key, each
        /// value list is joined the same way, and the groups are joined with a second separator, so
        /// the text does not depend on insertion order.
        /// </summary>
        void BuildSegmentReport(StringBuilder lineBuilder)
        {
            lineBuilder.AppendLine(StringTable.Lookup(114342221));
            lineBuilder.AppendLine(StringTable.Lookup(114342583) + excludedLinks.Count(x => !x.IsHot).ToString());
            lineBuilder.AppendLine(StringTable.Lookup(114342626) + excludedLinks.Count(x => x.IsHot).ToString());
            lineBuilder.AppendLine(new string('-', 160));
            lineBuilder.AppendLine(StringTable.Lookup(114342597));
            if (excludedLinks.Count == 0)
            {
                lineBuilder.AppendLine(StringTable.Lookup(114342464));
            }
            foreach (var row in excludedLinks.OrderBy(x => x.OriginZoneId).ThenBy(x => x.DestinationZoneId))
            {
                lineBuilder.Append(row.Index).Append('\t')
                    .Append(row.OriginZoneId).Append('\t')
                    .Append(row.DestinationZoneId).Append('\t')
                    .Append(row.IsHot ? StringTable.Lookup(114342806) : StringTable.Lookup(114342788)).Append('\t')
                    .Append(string.Join<int>(StringTable.Lookup(114315561), row.OriginLinkIds)).Append('\t')
                    .Append(string.Join<int>(StringTable.Lookup(114315561), row.DestinationLinkIds)).Append('\t')
                    .Append(string.Join(StringTable.Lookup(114342887), row.PathLinkIds
                        .OrderBy(x => x.Key)
                        .Select(x => string.Join(StringTable.Lookup(114315561), x.Value)))).Append('\t')
                    .Append(string.Join<int>(StringTable.Lookup(114315561), row.CorridorIds)).Append('\t')
                    .AppendLine(SanitizeField(row.Reason));
            }
            lineBuilder.AppendLine();
        }

        /// <summary>
        /// Returns an empty string for null and otherwise the invariant-culture digits, so the
        /// output does not vary with the user's locale.
        /// </summary>
        static string FormatNullableBool(long? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// Returns an empty string for null and otherwise bool.ToString, which gives "True" or
        /// "False".
        /// </summary>
        static string FormatNullableBool(bool? value)
        {
            return value.HasValue ? value.Value.ToString() : string.Empty;
        }

        /// <summary>
        /// Null, empty and whitespace-only input all become an empty string. Otherwise each tab, CR
        /// and LF becomes a space and the ends are trimmed, so "A\tB\r\n" becomes "A B". Interior
        /// runs are not collapsed, so "A\r\nB" becomes "A  B".
        /// </summary>
        static string SanitizeField(string value)
        {
            return string.IsNullOrWhiteSpace(value)
                ? string.Empty
                : value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
        }

        /// <summary>
        /// With no selected corridor or a null rule list, this yields an empty sequence, so callers
        /// see "no rules". The filter is lazy and reflects the list at the time it is enumerated.
        /// </summary>
        IEnumerable<CorridorODPairRule> GetRulesForClass(CorridorDemandClass demandClass)
        {
            return (SelectedCorridor?.ODPairRules ?? new List<CorridorODPairRule>())
                .Where(x => x.TrafficClass == demandClass);
        }

        /// <summary>
        /// Both zones are reduced to ZoneKeyOf keys, and the match uses ordinal string equality. If
        /// duplicates exist, the first matching rule wins; ValidateRules is the check that rejects
        /// such duplicates.
        /// </summary>
        CorridorODPairRule FindRule(RouteNode origin, RouteNode destination, CorridorDemandClass demandClass)
        {
            return FindRuleByKeys(ZoneKeyOf(origin), ZoneKeyOf(destination), demandClass);
        }

        CorridorODPairRule FindRuleByKeys(string originKey, string destinationKey, CorridorDemandClass demandClass)
        {
            return GetRulesForClass(demandClass)
                .FirstOrDefault(x => x.OriginZoneKey == originKey && x.DestinationZoneKey == destinationKey);
        }

        /// <summary>
        /// An index outside the zone list counts as "not excluded" instead of throwing. Only a rule
        /// whose Mode is Excluded returns true; a FixedValue rule for the pair does not.
        /// </summary>
        bool IsPairExcluded(IList<RouteNode> zones, int originIndex, int destinationIndex, CorridorDemandClass demandClass)
        {
            if (originIndex < 0 || destinationIndex < 0 || originIndex >= zones.Count || destinationIndex >= zones.Count)
            {
                return false;
            }
            var rule = FindRule(zones[originIndex], zones[destinationIndex], demandClass);
            return rule != null && rule.Mode == CorridorODPairRuleMode.Excluded;
        }

        bool IsPairReachable(RouteNode origin, RouteNode destination)
        {
            // Because && binds tighter than ||, the last clause reads as (arterial corridor
            // selected AND LinkDemandResolver already treats the pair as connected). A null
            // routeFinder makes every pair unreachable, even on the non-arterial path.
            if (origin == null || destination == null || !origin.IsOrigin() || !destination.IsDestination()
                || origin.ZoneId == destination.ZoneId || routeFinder == null
                || IsArterialCorridorSelected() && LinkDemandResolver.IsConnectedPair(origin, destination))
            {
                return false;
            }
            if (!IsArterialCorridorSelected())
            {
                // Non-arterial corridors skip routing and defer entirely to CanPairZones.
                return CanPairZones(origin, destination);
            }
            try
            {
                // For arterial corridors, a pair is reachable when a general-purpose route search
                // returns a non-empty first item. Any exception from the search is caught and
                // reported as unreachable.
                return routeFinder.FindRoute(origin, destination, CorridorDemandClass.GeneralPurpose).Item1.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The rule lookup always uses the HOT class. A FixedValue rule supplies its value;
        /// otherwise GetPairCost decides. Out-of-range indices skip the rule lookup but are still
        /// passed to GetPairCost.
        /// </summary>
        double GetPairValue(IList<RouteNode> zones, int originIndex, int destinationIndex, int?[] costs)
        {
            var rule = originIndex >= 0 && destinationIndex >= 0 && originIndex < zones.Count && destinationIndex < zones.Count
                ? FindRule(zones[originIndex], zones[destinationIndex], CorridorDemandClass.HOT)
                : null;
            return rule?.Mode == CorridorODPairRuleMode.FixedValue ? rule.FixedValue : GetPairCost(originIndex, destinationIndex, costs);
        }

        /// <summary>
        /// Maps each zone key to its position in zones. ToDictionary throws if two zones share a
        /// key. For each FixedValue rule whose two keys are both present, a LockedODPair target is
        /// created that carries the fixed value and lists every network pair index with matching
        /// Origin/DestinationIndex. Example: zones [A,B,C] and a rule B→C give indices (1,2); if
        /// network pair 4 is (1,2), the target's indices are [4]. The zone positions must therefore
        /// match the list the network pairs were built from.
        /// </summary>
        void GenerateFixedRules(IList<RouteNode> zones, CorridorNetwork network, CorridorDemandClass demandClass)
        {
            var zoneIndices = zones
                .Select((zone, index) => new { zone, index })
                .ToDictionary(x => ZoneKeyOf(x.zone), x => x.index);
            foreach (var rule in GetRulesForClass(demandClass).Where(x => x.Mode == CorridorODPairRuleMode.FixedValue))
            {
                int originIndex;
                int destinationIndex;
                // A null key becomes an empty string because Dictionary.TryGetValue throws on a
                // null key. Rules naming zones that are not in the list are skipped silently.
                if (!zoneIndices.TryGetValue(rule.OriginZoneKey ?? string.Empty, out originIndex)
                    || !zoneIndices.TryGetValue(rule.DestinationZoneKey ?? string.Empty, out destinationIndex))
                {
                    continue;
                }
                var target = new TargetDescriptor(
                    StringTable.Lookup(114342893) + zones[originIndex].ZoneId.ToString() + StringTable.Lookup(114353052) + zones[destinationIndex].ZoneId.ToString(),
                    TransferKind.LockedODPair, rule.FixedValue, 0L, true);
                // Every rule scans all network pairs, so the cost is rules × pairs.
                target.GetIndices().AddRange(Enumerable.Range(0, network.GetPairs().Count)
                    .Where(k => network.GetPairs()[k].OriginIndex == originIndex && network.GetPairs()[k].DestinationIndex == destinationIndex));
                network.GetTargets().Add(target);
            }
        }

        /// <summary>
        /// Rules are sorted ordinally by origin key and then destination key, so equal rule sets
        /// give equal strings regardless of list order. Each rule contributes four fields: origin,
        /// destination, mode name, and the fixed value in invariant culture. The same separator is
        /// used inside and between rules, so a reader must take the fields four at a time.
        /// </summary>
        string SerializeRules(CorridorDemandClass demandClass)
        {
            return string.Join(StringTable.Lookup(114355573), GetRulesForClass(demandClass)
                .OrderBy(x => x.OriginZoneKey, StringComparer.Ordinal)
                .ThenBy(x => x.DestinationZoneKey, StringComparer.Ordinal)
                .Select(x => x.OriginZoneKey + StringTable.Lookup(114355573) + x.DestinationZoneKey + StringTable.Lookup(114355573)
                    + x.Mode.ToString() + StringTable.Lookup(114355573) + x.FixedValue.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Checks only the selected class's rules, and the message stays null on success. An empty
        /// rule set is valid without checking corridor readiness. Otherwise the corridor must pass
        /// EnsureCorridorReady(false). Then every rule must have non-blank keys, a key pair not
        /// seen before, a defined Mode, and, for FixedValue only, a finite non-negative value. Both
        /// keys must also name a zone in CorridorODZones. The first failure sets its message and
        /// returns false.
        /// </summary>
        bool ValidateRules(out string message)
        {
            message = null;
            var rules = GetRulesForClass(SelectedCorridorDemandClass).ToList();
            if (rules.Count == 0)
            {
                return true;
            }
            if (!EnsureCorridorReady(false))
            {
                message = StringTable.Lookup(114342904);
                return false;
            }
            var seenKeys = new HashSet<string>(StringComparer.Ordinal);
            var zoneKeys = new HashSet<string>(CorridorODZones.Where(z => z != null).Select(ZoneKeyOf), StringComparer.Ordinal);
            foreach (var rule in rules)
            {
                // The duplicate check keys on origin and destination joined by the separator.
                // HashSet.Add returns false on the second occurrence, which fails the rule.
                var key = rule.OriginZoneKey + StringTable.Lookup(114355573) + rule.DestinationZoneKey;
                if (string.IsNullOrWhiteSpace(rule.OriginZoneKey) || string.IsNullOrWhiteSpace(rule.DestinationZoneKey) || !seenKeys.Add(key) || !Enum.IsDefined(typeof(CorridorODPairRuleMode), rule.Mode) || (rule.Mode == CorridorODPairRuleMode.FixedValue && (rule.FixedValue < 0d || double.IsNaN(rule.FixedValue) || double.IsInfinity(rule.FixedValue))))
                {
                    message = StringTable.Lookup(114342674);
                    return false;
                }
                if (!zoneKeys.Contains(rule.OriginZoneKey) || !zoneKeys.Contains(rule.DestinationZoneKey))
                {
                    message = StringTable.Lookup(114343057);
                    return false;
                }
            }
            return true;
        }

        void OnToggleDetailClicked(object sender, RoutedEventArgs e)
        {
            if (ResultBorder == null)
            {
                return;
            }
            // The border's visibility is set before SelectPairFromGrid runs, because that method
            // returns early unless the panel is visible.
            bool show = ResultBorder.Visibility != Visibility.Visible;
            ResultBorder.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            ResultSplitter.Visibility = ResultBorder.Visibility;
            if (show)
            {
                RefreshPairList();
                SelectPairFromGrid(FeasibilityGrid);
            }
        }

        /// <summary>
        /// Requires a selected demand cell and otherwise shows an information message. The
        /// feasibility matrix is rebuilt first when zoneNames is null. The pair is focused before
        /// RefreshPairList runs, so the list can preselect the matching rule item.
        /// </summary>
        void OnEditCorridorClicked(object sender, RoutedEventArgs e)
        {
            MatrixCell cell;
            if (!TryGetSelectedDemandCell(DemandGrid, out cell))
            {
                MessageBox.Show(this, StringTable.Lookup(114342940), StringTable.Lookup(114342982), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (zoneNames == null)
            {
                RebuildFeasibilityMatrix();
            }
            mainTabs.SelectedItem = FeasibilityTab;
            ResultBorder.Visibility = Visibility.Visible;
            ResultSplitter.Visibility = Visibility.Visible;
            SelectZonePair(cell.OriginZone, cell.DestinationZone);
            RefreshPairList();
        }

        void SelectPairFromGrid(DataGrid grid)
        {
            if (ResultBorder == null || ResultBorder.Visibility != Visibility.Visible)
            {
                return;
            }
            MatrixCell cell;
            if (TryGetSelectedDemandCell(grid, out cell))
            {
                SelectZonePair(cell.OriginZone, cell.DestinationZone);
            }
        }

        /// <summary>
        /// Zones are matched by comparing their invariant-culture ZoneId text with the cell's
        /// strings. If either zone is not found, the focused pair and the detail panel stay
        /// unchanged.
        /// </summary>
        void SelectZonePair(string originZone, string destinationZone)
        {
            List<RouteNode> zones = GetZonesForSelectedClass(false);
            var origin = zones.FirstOrDefault(x => x.ZoneId.ToString(CultureInfo.InvariantCulture) == originZone);
            var destination = zones.FirstOrDefault(x => x.ZoneId.ToString(CultureInfo.InvariantCulture) == destinationZone);
            if (origin == null || destination == null)
            {
                return;
            }
            networkFolder = ZoneKeyOf(origin);
            outputFolder = ZoneKeyOf(destination);
            RefreshPairDetails();
        }

        void OnPairSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised by RefreshPairList's own rebinding are ignored here, so
            // they do not overwrite the focused pair.
            if (isBusy)
            {
                return;
            }
            var item = ScenarioListBox.SelectedItem as PairRuleItem;
            if (item == null)
            {
                return;
            }
            networkFolder = item.GetRule().OriginZoneKey;
            outputFolder = item.GetRule().DestinationZoneKey;
            RefreshPairDetails();
        }

        void RefreshPairList()
        {
            if (ScenarioListBox == null)
            {
                return;
            }
            // GroupBy keeps the first zone for each key, which avoids the exception ToDictionary
            // would throw on duplicate keys.
            var zonesByKey = CorridorODZones
                .Where(x => x != null)
                .GroupBy(ZoneKeyOf)
                .ToDictionary(g => g.Key, g => g.First());
            var items = GetRulesForClass(SelectedCorridorDemandClass)
                .OrderBy(x => x.OriginZoneKey, StringComparer.Ordinal)
                .ThenBy(x => x.DestinationZoneKey, StringComparer.Ordinal)
                .Select(rule => new PairRuleItem(rule, zonesByKey))
                .ToList();
            // The try/finally resets isBusy even if binding throws, so later user selections are
            // not ignored. If no item matches the focused pair, the selection is cleared.
            isBusy = true;
            try
            {
                ScenarioListBox.ItemsSource = items;
                ScenarioListBox.SelectedItem = items.FirstOrDefault(x => x.GetRule().OriginZoneKey == networkFolder && x.GetRule().DestinationZoneKey == outputFolder);
            }
            finally
            {
                isBusy = false;
            }
            RunOdmeButton.Content = StringTable.Lookup(114342994) + items.Count.ToString() + StringTable.Lookup(114318631);
            ResultCountText.Text = StringTable.Lookup(114343343)
                + (SelectedCorridorDemandClass == CorridorDemandClass.HOT ? StringTable.Lookup(114306554) : StringTable.Lookup(114351294))
                + StringTable.Lookup(114343346) + items.Count.ToString() + StringTable.Lookup(114318631);
            RefreshPairDetails();
        }

        /// <summary>
        /// Resolves the focused keys to zones in CorridorODZones; if either is missing, placeholder
        /// texts are shown. Otherwise it shows the demand value from demandData, with the origin
        /// name as row and the destination name as column, when both are listed there. It also
        /// shows the connection status and the rule text. A connected pair is reported ahead of a
        /// reachable one.
        /// </summary>
        void RefreshPairDetails()
        {
            if (ResultHeaderText == null)
            {
                return;
            }
            var zones = CorridorODZones.Where(x => x != null).ToList();
            var origin = zones.FirstOrDefault(x => ZoneKeyOf(x) == networkFolder);
            var destination = zones.FirstOrDefault(x => ZoneKeyOf(x) == outputFolder);
            if (origin == null || destination == null)
            {
                ResultHeaderText.Text = StringTable.Lookup(114343310);
                ResultSummaryText.Text = StringTable.Lookup(114343395);
                return;
            }
            ResultHeaderText.Text = StringTable.Lookup(114353148) + origin.ZoneId.ToString() + StringTable.Lookup(114353156) + destination.ZoneId.ToString();
            bool connected = IsArterialCorridorSelected() && LinkDemandResolver.IsConnectedPair(origin, destination);
            // A pair counts as reachable only when both zones are enabled, so disabled zones never
            // reach the route search.
            bool reachable = origin.IsEnabled && destination.IsEnabled && IsPairReachable(origin, destination);
            var rule = FindRule(origin, destination, SelectedCorridorDemandClass);
            string demandText = StringTable.Lookup(114302817);
            if (demandData != null)
            {
                int row = demandData.GetNames().IndexOf(origin.ZoneId.ToString(CultureInfo.InvariantCulture));
                int column = demandData.GetNames().IndexOf(destination.ZoneId.ToString(CultureInfo.InvariantCulture));
                if (row >= 0 && column >= 0)
                {
                    demandText = demandData.GetDistance(row, column).ToString(StringTable.Lookup(114353264), CultureInfo.CurrentCulture);
                }
            }
            string ruleText;
            if (rule != null)
            {
                ruleText = rule.Mode != CorridorODPairRuleMode.Excluded
                    ? StringTable.Lookup(114343579) + rule.FixedValue.ToString(StringTable.Lookup(114353264), CultureInfo.CurrentCulture) + StringTable.Lookup(114343659)
                    : StringTable.Lookup(114353220);
            }
            else
            {
                ruleText = StringTable.Lookup(114343678);
            }
            ResultSummaryText.Text = string.Concat(
                StringTable.Lookup(114343208),
                demandText,
                StringTable.Lookup(114343172),
                connected ? StringTable.Lookup(114343247) : reachable ? StringTable.Lookup(114343284) : StringTable.Lookup(114343195),
                StringTable.Lookup(114343566),
                ruleText,
                IsArterialCorridorSelected() ? StringTable.Lookup(114343616) : string.Empty);
            // Pre-fills the entry box that OnSetFixedValueClicked parses. The fixed value is
            // formatted in the current culture, matching that parse. When no demand value was
            // found, a replacement string is used instead of the placeholder.
            ResultFilterTextBox.Text = rule?.Mode == CorridorODPairRuleMode.FixedValue
                ? rule.FixedValue.ToString(CultureInfo.CurrentCulture)
                : (demandText == StringTable.Lookup(114302817) ? StringTable.Lookup(114323321) : demandText);
        }

        void OnExcludeClicked(object sender, RoutedEventArgs e)
        {
            // Exclusion rules carry a fixed value of 0, which ValidateRules ignores for that mode.
            AddOdPairRule(CorridorODPairRuleMode.Excluded, 0d);
        }

        void OnSetFixedValueClicked(object sender, RoutedEventArgs e)
        {
            double value;
            // Applies the same bounds as ValidateRules: the value must be finite and non-negative.
            // NumberStyles.Float accepts "1e3" but rejects group separators such as "1,000" in
            // en-US.
            if (!double.TryParse(ResultFilterTextBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) || double.IsNaN(value) || double.IsInfinity(value) || value < 0d)
            {
                MessageBox.Show(this, StringTable.Lookup(114343435), StringTable.Lookup(114342982), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            AddOdPairRule(CorridorODPairRuleMode.FixedValue, value);
        }

        void OnRemoveRulesClicked(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor?.ODPairRules == null)
            {
                return;
            }
            // Removes only the selected class's rules and leaves other classes' rules in place.
            // The views are refreshed only when something was actually removed.
            int removed = SelectedCorridor.ODPairRules.RemoveAll(x => x.TrafficClass == SelectedCorridorDemandClass);
            if (removed > 0)
            {
                RefreshAfterRuleChange();
            }
        }
    }
}
