/*
 * Removes vehicle compositions, vehicle inputs and static routes from a network, and keeps the
 * corridor zones, the edit tracker and the analysis context in step after each removal. Small
 * predicates decide whether paths, connections, zones and origin–destination rules belong to the
 * current selection, which is held in SelectedPath, SelectedCorridorDemandClass, fileNameFilter
 * (origin key) and destinationZoneKey. Other helpers format the count-fit summary, order and build
 * grid columns, and refresh views once results are applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;


namespace Views
{
    /// <summary>
    /// CorridorAnalysisWindow.xaml 的交互逻辑
    /// </summary>
    public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged

    {
        private void ClearCompositions(VISSIMNetwork network)
        {
            network.DeleteAllVehicleCompositions();
            // The data is deleted first, so zone listeners and the dirty mark both see the emptied
            // network.
            OnCorridorZonesChanged();
            network.GetEditTracker().AddItem(NetworkFeature.VehicleCompositions);
            GetAnalysisContext().OnVehicleCompositionsCleared();
        }
        private void ClearVehicleInputs(VISSIMNetwork network)
        {
            network.DeleteAllVehicleInputs();
            OnCorridorZonesChanged();
            network.GetEditTracker().AddItem(NetworkFeature.VehicleInputs);
            // Demand is reset after input or route removal but not after composition removal.
            network.ResetDemand();
            GetAnalysisContext().OnVehicleInputsCleared();
        }
        private void ClearStaticRoutings(VISSIMNetwork network)
        {
            network.DeleteAllStaticRoutings();
            OnCorridorZonesChanged();
            network.GetEditTracker().AddItem(NetworkFeature.StaticRoutings);
            network.ResetDemand();
            GetAnalysisContext().OnStaticRoutingsCleared();
        }
        private string DescribeCountFit(List<CountComparison2> comparisons)
        {
            // Example: 3 of 5 comparisons within a threshold of 10 gives "3", text, "5", text,
            // "10", text, with the text pieces taken from LocalizedStrings.
            return comparisons.Count(comparison => !comparison.IsOverThreshold).ToString() + LocalizedStrings.GetString(1924530603) + comparisons.Count.ToString() + LocalizedStrings.GetString(1924473476) + ODMECountDifferenceThresholdPercent.ToString() + LocalizedStrings.GetString(1924581617);
        }
        private bool IsChildOfSelectedPath(FreewayPathDefinition path)
        {
            // A null path returns false instead of throwing, but SelectedPath must be non-null.
            if (path == null)
                return false;

            return path.ParentPathId == SelectedPath.Id;
        }
        private bool IsConnectedToSelectedPath(FreewayPathConnectionDefinition connection)
        {
            if (connection == null)
                return false;

            // A connection counts if either end is the selected path.
            return connection.FromPathId == SelectedPath.Id || connection.ToPathId == SelectedPath.Id;
        }
        private void ShowInfoMessage()
        {
            MessageBox.Show(this, LocalizedStrings.GetString(1924447007), LocalizedStrings.GetString(1924628391), MessageBoxButton.OK, MessageBoxImage.Information);
        }
        private void RefreshAfterApply()
        {
            // Views are rebuilt before the context is notified; a null context is skipped, and the
            // controller refreshes last.
            RefreshViews(false, false, false);
            GetAnalysisContext()?.OnResultsApplied();
            RefreshAfterApplyAside1();
        }
        private void SetColumnIndex(DataGridColumn column, int index)
        {
            // The indexer adds or overwrites, so setting a column again replaces its earlier
            // index.
            columnOrder[column] = index;
        }
        private void SubscribeCell(ODMatrixCellViewModel cell)
        {
            // Each call adds another handler, so subscribing one cell twice raises
            // OnMatrixPropertyChanged twice per change.
            cell.PropertyChanged += OnMatrixPropertyChanged;
        }
        private DataGridColumn FindColumnByHeader(string header, int index)
        {
            // Always creates a new text column from the header and index rather than searching
            // existing columns.
            return CreateTextColumn(header, index, LocalizedStrings.GetString(1924473486), LocalizedStrings.GetString(1924566194));
        }
        private bool IsMatchingOdRule(NetworkElement zone)
        {
            return GetZoneKey(zone) == fileNameFilter;
        }
        private bool IsMatchingOdRuleOrigin(NetworkElement zone)
        {
            return GetZoneKey(zone) == destinationZoneKey;
        }
        private bool IsSelectedOdPairRule(CorridorODPairRule rule)
        {
            // A rule matches only when its demand class, origin key and destination key all equal
            // the current selection; null gives false.
            return rule != null && rule.DemandClass == SelectedCorridorDemandClass && rule.OriginZoneKey == fileNameFilter && rule.DestinationZoneKey == destinationZoneKey;
        }
        private bool IsOriginZone(NetworkElement zone)
        {
            return GetZoneKey(zone) == fileNameFilter;
        }
        private bool IsDestinationZone(NetworkElement zone)
        {
            return GetZoneKey(zone) == destinationZoneKey;
        }
        private bool MatchesSelectedOdPair(CorridorODPairRule rule)
        {
            return rule != null && rule.DemandClass == SelectedCorridorDemandClass && rule.OriginZoneKey == fileNameFilter && rule.DestinationZoneKey == destinationZoneKey;
        }
        private bool FilterZone(object item)
        {
            // Items that are not a NetworkElement reach MatchesSearchTerms as null.
            return MatchesSearchTerms(item as NetworkElement, zoneSearchText);
        }
        private void OnRulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the rule collection (add, remove or reset) rebuilds the summary text.
            UpdateSummaryText();
        }
        private bool IsSelectedCorridor(FreewayCorridorDefinition corridor)
        {
            // Compares with the id held by VHelperFile; a null corridor throws.
            return corridor.Id == VHelperFile.SelectedFreewayCorridorId;
        }
    }
}
