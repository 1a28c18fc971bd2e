/*
 * Keeps the corridor editor's corridors, paths, path connections and arterial observed flows
 * consistent with each other and with the project file as the user edits them. Property-change
 * handlers first repair the edited object (parent paths, connection path references, corridor
 * safeguards), then clear cached ODME and feasibility results when a modelling input changes, and
 * finally call NotifyCorridorsChanged, which writes the corridor list back to VHelperFile and
 * raises the corridors-changed event. The isCalculating flag turns off nearly all of this during a
 * calculation. The isDirty flag stops the safeguard step in OnPathPropertyChanged from re-running
 * while safeguards are already being applied. The option-rebuild and highlight helpers refresh the
 * path dropdowns and the VISSIM network highlight from the selected corridor, path or connection.
 */
namespace CorridorEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using VHelper;

    /// <summary>
    /// Event handlers and selection helpers for the corridor editor window.
    /// </summary>
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Toggles the selected arterial intersection's included state and synchronizes its display override.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnCorridorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // isRefreshingRows is checked first so that IsIncluded changes made while the rows are
            // being rebuilt are not stored as user overrides. Other property names are ignored.
            if (this.isRefreshingRows || e.PropertyName != nameof(JunctionNode.IsIncluded))
            {
                return;
            }

            JunctionNode option = sender as JunctionNode;
            FreewayCorridorDefinition corridor = this.SelectedCorridor;
            if (option == null || corridor?.CorridorType != CorridorType.Arterial)
            {
                return;
            }

            // The overrides collection is created on first use so that the removal loop and the
            // Add below always have a target.
            if (corridor.ArterialIntersectionDisplayOverrides == null)
            {
                corridor.ArterialIntersectionDisplayOverrides = new ObservableCollection<ArterialIntersectionDisplayOverride>();
            }

            // The loop walks backwards so RemoveAt does not shift entries that are still to be
            // checked. It removes every override for this access point, plus any null entries, so
            // at most one override per key can remain.
            for (int index = corridor.ArterialIntersectionDisplayOverrides.Count - 1; index >= 0; index--)
            {
                ArterialIntersectionDisplayOverride displayOverride = corridor.ArterialIntersectionDisplayOverrides[index];
                if (displayOverride == null || string.Equals(displayOverride.AccessPointKey, option.AccessPointKey, StringComparison.Ordinal))
                {
                    corridor.ArterialIntersectionDisplayOverrides.RemoveAt(index);
                }
            }

            // An override is stored only for an excluded intersection. Included is the default and
            // needs no entry. For example, unchecking key K leaves one entry {K, IsDisplayed =
            // false}; checking it again removes that entry and adds nothing.
            if (!option.IsIncluded)
            {
                corridor.ArterialIntersectionDisplayOverrides.Add(new ArterialIntersectionDisplayOverride
                {
                    AccessPointKey = option.AccessPointKey,
                    IsDisplayed = option.IsIncluded
                });
            }

            // The corridor is persisted and the overlay refreshed first. The intersection display
            // and OD zones are redrawn only while the corridor tab is showing.
            this.NotifyCorridorsChanged();
            if (this.IsCorridorTabSelected())
            {
                this.DisplaySelectedArterialIntersections(showFitAndRefreshMessage: false);
                this.RefreshCorridorOdZones();
            }

            this.WindowStatus = "Arterial intersection display flag updated. Save/Reload to refresh controller rows.";
        }

        /// <summary>
        /// Joins the identifiers of the given zones in ascending order.
        /// </summary>
        /// <param name="zones">The zones to join.</param>
        /// <returns>The joined identifiers, or an empty string when no zones are given.</returns>
        private static string JoinOrderedIds(IEnumerable<CorridorZone> zones)
        {
            // Zones are sorted by ZoneId before joining, so the same set gives the same text in
            // any input order; for example, zones 7, 3 and 5 give "3", "5", "7" joined by the
            // looked-up separator. A null sequence gives an empty string.
            return zones == null
                ? string.Empty
                : string.Join(StringTable.Lookup(114315561), zones.OrderBy(zone => zone.ZoneId).Select(zone => zone.ZoneId.ToString()));
        }

        /// <summary>
        /// Rebuilds the arterial intersection rows and reports whether any rows were found.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            // The rows are rebuilt before the count is read, so the status reports on the new
            // rows. An empty result selects the first status text and any rows select the second.
            this.RebuildArterialIntersectionRows();
            this.WindowStatus = this.ArterialIntersectionRows.Count == 0
                ? StringTable.Lookup(114329830)
                : StringTable.Lookup(114329763);
        }

        /// <summary>
        /// Populates available parent path options from the selected corridor's non-general-purpose paths and removes options of excluded paths.
        /// </summary>
        private void RebuildParentPathOptions()
        {
            // Keeps ParentPathOptions in step with the selected corridor's non-General-Purpose
            // paths. Existing option objects are updated in place rather than replaced, and a
            // single blank entry with a null PathId is kept as the "no parent" choice.
            if (this.ParentPathOptions == null)
            {
                return;
            }

            // The blank entry is inserted at the front only when it is missing. An existing blank
            // entry keeps its position and only has its name reset.
            PathOption parentOption = this.ParentPathOptions.FirstOrDefault(option => option.PathId == null);
            if (parentOption == null)
            {
                this.ParentPathOptions.Insert(0, new PathOption(null, ""));
            }
            else
            {
                parentOption.Name = "";
            }

            // Without a selected corridor or paths, only the blank entry survives; every option
            // with a PathId is removed.
            if (this.SelectedCorridor?.Paths == null)
            {
                for (int index = this.ParentPathOptions.Count - 1; index >= 0; index--)
                {
                    if (this.ParentPathOptions[index].PathId != null)
                    {
                        this.ParentPathOptions.RemoveAt(index);
                    }
                }

                return;
            }

            // General Purpose paths are left out, so they never appear as a selectable parent
            // option. The same id set is used below to prune stale options.
            HashSet<int> includedPathIds = new HashSet<int>(
                this.SelectedCorridor.Paths
                    .Where(path => path.PathType != FreewayPathType.GeneralPurpose)
                    .Select(path => path.Id));
            foreach (FreewayPathDefinition path in this.SelectedCorridor.Paths
                         .Where(path => path.PathType != FreewayPathType.GeneralPurpose))
            {
                // A path with a blank name is shown as "Path " plus its id. For example, paths {1
                // GP, 2 unnamed, 3 "Express"} give the options "Path 2" and "Express", and an
                // existing option for path 1 or a deleted path 5 is removed by the loop that
                // follows.
                string pathName = string.IsNullOrWhiteSpace(path.Name)
                    ? "Path " + path.Id
                    : path.Name;
                PathOption option = this.ParentPathOptions.FirstOrDefault(item => item.PathId == path.Id);
                if (option == null)
                {
                    this.ParentPathOptions.Add(new PathOption(path.Id, pathName));
                }
                else
                {
                    option.Name = pathName;
                }
            }

            // The loop walks backwards so removals do not skip items. The blank null-PathId entry
            // is never removed here.
            for (int index = this.ParentPathOptions.Count - 1; index >= 0; index--)
            {
                PathOption option = this.ParentPathOptions[index];
                if (option.PathId != null && !includedPathIds.Contains(option.PathId.Value))
                {
                    this.ParentPathOptions.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Populates available path options for the selected connection.
        /// </summary>
        private void RebuildPathConnectionOptions()
        {
            // Works like RebuildParentPathOptions, but this list has no blank entry. Options with
            // a null PathId are removed, so a connection can only pick a real non-General-Purpose
            // path.
            if (this.PathConnectionPathOptions == null)
            {
                return;
            }

            // Without a selected corridor or paths, the list is emptied entirely.
            if (this.SelectedCorridor?.Paths == null)
            {
                this.PathConnectionPathOptions.Clear();
                return;
            }

            HashSet<int> includedPathIds = new HashSet<int>(
                this.SelectedCorridor.Paths
                    .Where(path => path.PathType != FreewayPathType.GeneralPurpose)
                    .Select(path => path.Id));
            foreach (FreewayPathDefinition path in this.SelectedCorridor.Paths
                         .Where(path => path.PathType != FreewayPathType.GeneralPurpose))
            {
                string pathName = string.IsNullOrWhiteSpace(path.Name)
                    ? "Path " + path.Id
                    : path.Name;
                PathOption option = this.PathConnectionPathOptions.FirstOrDefault(item => item.PathId == path.Id);
                if (option == null)
                {
                    this.PathConnectionPathOptions.Add(new PathOption(path.Id, pathName));
                }
                else
                {
                    option.Name = pathName;
                }
            }

            // This reverse pass removes options for paths that were deleted or changed to General
            // Purpose, as well as any null-PathId option.
            for (int index = this.PathConnectionPathOptions.Count - 1; index >= 0; index--)
            {
                PathOption option = this.PathConnectionPathOptions[index];
                if (option.PathId == null || !includedPathIds.Contains(option.PathId.Value))
                {
                    this.PathConnectionPathOptions.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Corrects a path's parent reference, resetting invalid or cyclic parents to the General Purpose path.
        /// </summary>
        /// <param name="path">The selected path.</param>
        /// <returns><see langword="true"/> when the parent reference was changed; otherwise, <see langword="false"/>.</returns>
        private bool ResolveParentPath(FreewayPathDefinition path)
        {
            // Returns false, leaving the path unchanged, when there is no path, the path belongs
            // to no known corridor, or the corridor is arterial; arterial corridors are not given
            // a parent hierarchy here.
            if (path == null)
            {
                return false;
            }

            FreewayCorridorDefinition corridor = this.FindPathCorridor(path);
            if (corridor == null)
            {
                return false;
            }

            if (corridor.CorridorType == CorridorType.Arterial)
            {
                return false;
            }

            // A General Purpose path may not have a parent. A set parent is cleared and reported
            // as a change.
            if (path.PathType == FreewayPathType.GeneralPurpose)
            {
                if (path.ParentPathId == null)
                {
                    return false;
                }

                path.ParentPathId = null;
                return true;
            }

            // WouldCreateParentCycle returns true when the current parent is acceptable, so in
            // that case nothing is changed. Every other case, including a missing parent, falls
            // through and is reset.
            if (WouldCreateParentCycle(corridor, path, path.ParentPathId))
            {
                return false;
            }

            // The fallback parent is the corridor's General Purpose path. When there is none, or
            // it is this same path object, the parent becomes null. The status then names the path
            // that was reset.
            FreewayPathDefinition generalPurposePath = corridor.GetGeneralPurposePath();
            path.ParentPathId = generalPurposePath == null || ReferenceEquals(generalPurposePath, path)
                ? (int?)null
                : generalPurposePath.Id;
            this.WindowStatus = StringTable.Lookup(114329641) + path.Name + StringTable.Lookup(114329601);
            return true;
        }

        /// <summary>
        /// Determines whether a proposed parent assignment keeps a path inside an acyclic hierarchy.
        /// </summary>
        /// <param name="corridor">The path corridor under validation.</param>
        /// <param name="path">The path being edited.</param>
        /// <param name="parentPathId">The optional proposed parent path identifier.</param>
        /// <returns><see langword="true"/> when the parent assignment is valid and acyclic; otherwise, <see langword="false"/>.</returns>
        private static bool WouldCreateParentCycle(
            FreewayCorridorDefinition corridor,
            FreewayPathDefinition path,
            int? parentPathId)
        {
            // Returns true only for an acceptable assignment: a General Purpose path with no
            // parent, or a non-General-Purpose path whose parent exists, is not itself, and whose
            // chain of ancestors never comes back to the path. A null corridor or path gives
            // false.
            if (corridor == null || path == null)
            {
                return false;
            }
            if (path.PathType == FreewayPathType.GeneralPurpose)
            {
                return parentPathId == null;
            }

            // A missing parent, or a path named as its own parent, counts as unacceptable for a
            // non-General-Purpose path.
            if (!parentPathId.HasValue || parentPathId.Value == path.Id)
            {
                return false;
            }

            FreewayPathDefinition parent = corridor.GetPathById(parentPathId);
            if (parent == null)
            {
                return false;
            }

            // The walk climbs from the proposed parent through each ParentPathId until it reaches
            // a path with no parent or an id that cannot be found. For example, editing path 2
            // with parent 3, where 3's parent is 1 and 1 has none, visits 3 then 1 and returns
            // true. If 3's parent were 2, the walk meets 2 and returns false.
            HashSet<int> visitedPathIds = new HashSet<int>();
            for (FreewayPathDefinition candidate = parent; candidate != null; candidate = candidate.ParentPathId.HasValue ? corridor.GetPathById(candidate.ParentPathId) : null)
            {
                if (candidate.Id == path.Id)
                {
                    return false;
                }
                // The visited set ends the walk when an existing loop does not pass through the
                // edited path, for example 3 and 4 pointing at each other. Without it the for loop
                // would never finish.
                if (!visitedPathIds.Add(candidate.Id))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the corridors back to the project file and raises the corridors-changed event.
        /// </summary>
        private void NotifyCorridorsChanged()
        {
            // During a calculation nothing is written back or raised. Calling this from many
            // handlers is therefore cheap while isCalculating is set.
            if (this.isCalculating)
            {
                return;
            }

            this.ClearCountLocations();
            // ToList stores a new list holding the current corridor objects in VHelperFile. The
            // selected corridor id is stored as 0 when nothing is selected.
            this.VHelperFile.FreewayCorridors = this.Corridors.ToList();
            this.VHelperFile.SelectedFreewayCorridorId = this.SelectedCorridor != null ? this.SelectedCorridor.Id : 0;
            // The handler is copied into a local before the null check and invoke, the usual
            // pattern that keeps the event from being unsubscribed between the check and the call.
            EventHandler handler = this.corridorsChanged;
            if (handler != null)
            {
                handler.Invoke(this, EventArgs.Empty);
            }

            this.RefreshCorridorOverlay();
        }

        /// <summary>
        /// Handles individual corridor property changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnCorridorChanged(object sender, PropertyChangedEventArgs e)
        {
            FreewayCorridorDefinition corridor = sender as FreewayCorridorDefinition;
            // While a freeway corridor is selected, a visibility change on an arterial corridor
            // only sets hasPendingRefresh and does not redraw anything here.
            if (!this.isCalculating &&
                string.Equals(
                    e.PropertyName,
                    nameof(FreewayCorridorDefinition.IsVisible),
                    StringComparison.Ordinal) &&
                this.SelectedCorridor?.CorridorType == CorridorType.Freeway &&
                corridor?.CorridorType == CorridorType.Arterial)
            {
                this.hasPendingRefresh = true;
            }

            // When the selected corridor is hidden, the network view is reset. When it is shown, a
            // selected connection is highlighted in preference to the selected path.
            if (!this.isCalculating &&
                ReferenceEquals(sender, this.SelectedCorridor) &&
                string.Equals(
                    e.PropertyName,
                    nameof(FreewayCorridorDefinition.IsVisible),
                    StringComparison.Ordinal))
            {
                if (!this.SelectedCorridor.IsVisible)
                {
                    this.ResetNetworkView();
                }
                else if (this.SelectedPathConnection != null)
                {
                    this.HighlightSelectedPathConnection();
                }
                else
                {
                    this.HighlightSelectedPath();
                }
            }

            if (!this.isCalculating &&
                ReferenceEquals(sender, this.SelectedCorridor) &&
                string.Equals(
                    e.PropertyName,
                    nameof(FreewayCorridorDefinition.CorridorType),
                    StringComparison.Ordinal))
            {
                // After a corridor type change, a freeway corridor is normalized first, then the
                // corridor safeguards run. isDirty is held true meanwhile, so path change events
                // raised during the safeguards skip their own safeguard pass in
                // OnPathPropertyChanged; the finally block clears it even if the safeguards throw.
                if (this.SelectedCorridor.CorridorType == CorridorType.Freeway)
                {
                    this.NormalizeCorridor(this.SelectedCorridor);
                }

                try
                {
                    this.isDirty = true;
                    PathSynchronizer.ApplyCorridorSafeguards(this.SelectedCorridor);
                }
                finally
                {
                    this.isDirty = false;
                }

                // The connection selection is dropped and the dependent UI rebuilt, because the
                // connections and options of the old type may not apply to the new one.
                this.SelectedPathConnection = null;
                this.ApplyCorridorTypeVisibility();
                this.RebuildParentPathOptions();
                this.RebuildPathConnectionOptions();
                this.ResetDemandClass();
            }

            // This runs for every corridor property change. NotifyCorridorsChanged itself does
            // nothing during a calculation.
            this.NotifyCorridorsChanged();
        }

        /// <summary>
        /// Handles individual path property changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnPathPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FreewayPathDefinition path = sender as FreewayPathDefinition;
            // For two specific path properties, the owning corridor's safeguards are applied
            // again. The !isDirty check keeps this from running while a safeguard pass started
            // elsewhere is already changing paths.
            if (!this.isCalculating &&
                !this.isDirty &&
                path != null &&
                (string.Equals(e.PropertyName, StringTable.Lookup(114329695), StringComparison.Ordinal) ||
                    string.Equals(e.PropertyName, StringTable.Lookup(114330040), StringComparison.Ordinal)))
            {
                FreewayCorridorDefinition parentCorridor = this.FindPathCorridor(path);
                if (parentCorridor != null)
                {
                    try
                    {
                        this.isDirty = true;
                        PathSynchronizer.ApplyCorridorSafeguards(parentCorridor);
                    }
                    finally
                    {
                        this.isDirty = false;
                    }
                }
            }

            this.NotifyCorridorsChanged();

            // A change to any of these five properties invalidates the stored ODME result, the
            // feasibility matrix and the observed-flow snapshot, so results computed from the old
            // paths are not reused.
            bool enginePropertyChanged =
                string.Equals(e.PropertyName, StringTable.Lookup(114315882), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114330040), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114329993), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114330086), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114329695), StringComparison.Ordinal);
            if (!this.isCalculating && enginePropertyChanged)
            {
                this.OdmeResultStore = null;
                this.FeasibilityMatrixStore = null;
                this.ClearObservedFlowSnapshot();
            }

            // Arterial intersection rows are rebuilt only when the changed path belongs to the
            // selected corridor and that corridor is arterial. A path of another corridor does not
            // trigger a rebuild.
            bool arterialPathPropertyChanged =
                string.Equals(e.PropertyName, StringTable.Lookup(114315882), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114330086), StringComparison.Ordinal);
            if (!this.isCalculating &&
                arterialPathPropertyChanged &&
                this.SelectedCorridor?.CorridorType == CorridorType.Arterial &&
                this.SelectedCorridor.Paths.Any(p => ReferenceEquals(p, sender)))
            {
                this.RebuildArterialIntersectionRows();
            }

            if (!this.isCalculating && string.Equals(e.PropertyName, StringTable.Lookup(114330040), StringComparison.Ordinal))
            {
                this.ResetDemandClass();
            }

            // These two properties change which paths can be chosen or how they are named, so both
            // option lists are refreshed.
            if (!this.isCalculating && (string.Equals(e.PropertyName, StringTable.Lookup(114315841), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114315882), StringComparison.Ordinal)))
            {
                this.RebuildParentPathOptions();
                this.RebuildPathConnectionOptions();
            }
        }

        /// <summary>
        /// Handles individual path connection property changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnPathConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invalid path references are cleared on every change outside a calculation. If
            // clearing a reference raises this handler again, the second pass finds nothing left
            // to clear and stops.
            FreewayPathConnectionDefinition connection = sender as FreewayPathConnectionDefinition;
            if (!this.isCalculating)
            {
                this.ClearInvalidPathIds(connection);
            }

            // As in OnPathPropertyChanged, a change to one of these connection properties discards
            // the cached ODME result, the feasibility matrix and the observed-flow snapshot.
            bool enginePropertyChanged =
                string.Equals(e.PropertyName, StringTable.Lookup(114315882), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114330106), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114330057), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114330086), StringComparison.Ordinal);
            if (!this.isCalculating && enginePropertyChanged)
            {
                this.OdmeResultStore = null;
                this.FeasibilityMatrixStore = null;
                this.ClearObservedFlowSnapshot();
            }

            // The network highlight is redrawn only for the selected connection, and only for the
            // two properties matched here.
            if (!this.isCalculating &&
                ReferenceEquals(sender, this.SelectedPathConnection) &&
                (string.Equals(e.PropertyName, StringTable.Lookup(114330074), StringComparison.Ordinal) ||
                    string.Equals(e.PropertyName, StringTable.Lookup(114330086), StringComparison.Ordinal)))
            {
                this.HighlightSelectedPathConnection();
            }

            this.NotifyCorridorsChanged();
        }

        /// <summary>
        /// Handles corridor-owned arterial observed-flow property changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnArterialFlowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to these three properties return early. They neither clear results nor
            // persist the corridors.
            if (string.Equals(e.PropertyName, StringTable.Lookup(114316212), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114316174), StringComparison.Ordinal) ||
                string.Equals(e.PropertyName, StringTable.Lookup(114316185), StringComparison.Ordinal))
            {
                return;
            }

            // Any other flow change clears the cached results and the flow and connection state,
            // then recomputes the arterial statuses before the corridors are persisted.
            if (!this.isCalculating)
            {
                this.OdmeResultStore = null;
                this.FeasibilityMatrixStore = null;
                this.ClearObservedFlowSnapshot();
                this.ResetFlowState();
                this.ResetConnectionState();
                this.UpdateArterialStatuses();
            }

            this.NotifyCorridorsChanged();
        }

        /// <summary>
        /// Gets the next free arterial observed-flow identifier of a corridor.
        /// </summary>
        /// <param name="corridor">The corridor.</param>
        /// <returns>The next identifier.</returns>
        private static int NextFlowId(FreewayCorridorDefinition corridor)
        {
            // Gives one more than the highest existing id, skipping null rows. For example, ids 1
            // and 4 give 5, and the gap at 2 and 3 is not reused. A null or empty collection, or
            // one holding only nulls, gives 1.
            if (corridor?.ArterialObservedFlows == null || corridor.ArterialObservedFlows.Count == 0)
            {
                return 1;
            }

            return corridor.ArterialObservedFlows
                .Where(flow => flow != null)
                .Select(flow => flow.Id)
                .DefaultIfEmpty(0)
                .Max() + 1;
        }

        /// <summary>
        /// Creates a new arterial observed-flow collection row from the current VISSIM selection and selects it.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnAddArterialFlowClick(object sender, RoutedEventArgs e)
        {
            // Flows can only be added to an arterial corridor.
            if (this.SelectedCorridor?.CorridorType != CorridorType.Arterial)
            {
                return;
            }

            VISSIMNetwork network = this.networkHost?.networkProvider?.CurrentNetwork();
            // The value from RuntimeState.GetCurrentTime is used as the selected element id; zero
            // or a negative value counts as no selection.
            long elementId = RuntimeState.GetCurrentTime();
            if (network == null || elementId <= 0L)
            {
                System.Windows.MessageBox.Show(
                    this,
                    "Select one link or connector in VISSIM first.",
                    "Build Arterial Flow Element",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // The id is looked up in both links and connectors. If it is in both, it is treated as
            // a link because isLink is checked first.
            bool isLink = network.Links.ContainsKey(elementId);
            bool isConnector = network.Connectors.ContainsKey(elementId);
            if (!isLink && !isConnector)
            {
                System.Windows.MessageBox.Show(
                    this,
                    "Select a VISSIM link or connector. Cross VISSIM only exposes the selected element ID, not separate link/connector IDs.",
                    "Build Arterial Flow Element",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            ArterialObservedElementType elementType = isLink
                ? ArterialObservedElementType.Link
                : ArterialObservedElementType.Connector;
            // A flow is matched on element type and id together. When one already exists, it is
            // selected, shown on the Flows tab and scrolled into view instead of adding a
            // duplicate.
            ArterialObservedFlowDefinition existing = this.SelectedCorridor.ArterialObservedFlows
                .FirstOrDefault(flow => flow.ElementType == elementType && flow.ElementId == elementId);
            if (existing != null) // We have already built this element
            {
                this.SelectedArterialObservedFlow = existing;
                if (this.mainTabs != null && this.FlowsTab != null)
                {
                    this.mainTabs.SelectedItem = this.FlowsTab;
                }
                if (this.FlowsGrid != null)
                {
                    this.FlowsGrid.ScrollIntoView(existing);
                }
                this.WindowStatus = elementType + " " + elementId + " is already included in Observed Turning Movements & Volumes on the Arterial Flow Elements tab.";
                return;
            }

            // The new row gets the next free id, starts enabled, and is named from the type and
            // id, for example "Link 42".
            ArterialObservedFlowDefinition observedFlow = new ArterialObservedFlowDefinition
            {
                Id = NextFlowId(this.SelectedCorridor),
                IsEnabled = true,
                Name = elementType + " " + elementId,
                ElementType = elementType,
                ElementId = elementId
            };
            // The handler is attached before the row is added, so later edits to the row go
            // through OnArterialFlowPropertyChanged. OnRemoveArterialFlowClick detaches it again.
            observedFlow.PropertyChanged += this.OnArterialFlowPropertyChanged;
            this.SelectedCorridor.ArterialObservedFlows.Add(observedFlow);
            this.SelectedArterialObservedFlow = observedFlow;
            if (this.mainTabs != null && this.FlowsTab != null)
            {
                this.mainTabs.SelectedItem = this.FlowsTab;
            }
            this.UpdateArterialStatuses();
            this.NotifyCorridorsChanged();
        }

        /// <summary>
        /// Removes the selected arterial observed-flow row.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnRemoveArterialFlowClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedCorridor?.ArterialObservedFlows == null || this.SelectedArterialObservedFlow == null)
            {
                return;
            }

            // The index is read before removal so that the selection can move to the row now at
            // that position. For example, removing index 2 of 3 rows selects the new last row
            // (Math.Min(2, 1) = 1), and removing index 0 selects the row that was second.
            int removedIndex = this.SelectedCorridor.ArterialObservedFlows.IndexOf(this.SelectedArterialObservedFlow);
            // The handler is detached before removal so that the removed row no longer drives the
            // window.
            this.SelectedArterialObservedFlow.PropertyChanged -= this.OnArterialFlowPropertyChanged;
            this.SelectedCorridor.ArterialObservedFlows.Remove(this.SelectedArterialObservedFlow);
            this.SelectedArterialObservedFlow = this.SelectedCorridor.ArterialObservedFlows.Count == 0
                ? null
                : this.SelectedCorridor.ArterialObservedFlows[Math.Min(removedIndex, this.SelectedCorridor.ArterialObservedFlows.Count - 1)];
            // After removal, the observed-flow snapshot and the flow and connection state are
            // cleared and the statuses recomputed, like an edit in OnArterialFlowPropertyChanged.
            // The stored ODME and feasibility results are not cleared here.
            this.ClearObservedFlowSnapshot();
            this.ResetFlowState();
            this.ResetConnectionState();
            this.UpdateArterialStatuses();
            this.NotifyCorridorsChanged();
        }

        /// <summary>
        /// Redisplays the arterial intersections and updates the arterial statuses.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnReloadClick(object sender, RoutedEventArgs e)
        {
            // The intersections are redrawn without the fit/refresh message, then the statuses are
            // recomputed.
            this.DisplaySelectedArterialIntersections(showFitAndRefreshMessage: false);
            this.UpdateArterialStatuses();
        }

        /// <summary>
        /// Selects the clicked arterial observed flow and shows its link or connector on the network map.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnLocateFlowClick(object sender, RoutedEventArgs e)
        {
            // The flow comes from the DataContext of the clicked element, normally its grid row. A
            // click from any other source does nothing.
            ArterialObservedFlowDefinition flow = (sender as FrameworkElement)?.DataContext as ArterialObservedFlowDefinition;
            if (flow == null)
            {
                return;
            }

            this.SelectedArterialObservedFlow = flow;
            VISSIMNetwork network = this.networkHost?.networkProvider?.CurrentNetwork();
            LinkConnector element = null;
            if (network != null)
            {
                // The element type decides which dictionary is searched. A missing id, or no
                // loaded network, leaves element null.
                if (flow.ElementType == ArterialObservedElementType.Link)
                {
                    network.Links.TryGetValue(flow.ElementId, out Link3 link);
                    element = link;
                }
                else
                {
                    network.Connectors.TryGetValue(flow.ElementId, out RoadSegment connector);
                    element = connector;
                }
            }

            if (element == null)
            {
                // When the element cannot be found, only the status text changes. Otherwise the
                // host's first tab is selected and the map is fitted to the element's bounds.
                this.WindowStatus = StringTable.Lookup(114330309) + flow.ElementType.ToString().ToLowerInvariant() + " " + flow.ElementId + StringTable.Lookup(114315568);
            }
            else
            {
                this.networkHost.mainTabControl.SelectedIndex = 0;
                this.networkHost.SetMapBounds(element.GetBounds());
                this.WindowStatus = StringTable.Lookup(114339991) + flow.ElementType + " " + flow.ElementId + StringTable.Lookup(114315568);
            }
        }

        /// <summary>
        /// Commits pending grid edits and stores the corridors before the window closes.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Pending grid edits are committed first, so values still being typed are included
            // when the corridors are written back.
            this.CommitPendingEdits();
            this.NotifyCorridorsChanged();
            base.OnClosing(e);
        }

        /// <summary>
        /// Commits pending cell and row edits in the corridor, connection and flow grids.
        /// </summary>
        private void CommitPendingEdits()
        {
            if (this.CorridorsGrid != null)
            {
                // For each grid the cell edit is committed before the row edit, and the true
                // argument leaves edit mode. A grid that has not been created is skipped.
                this.CorridorsGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                this.CorridorsGrid.CommitEdit(DataGridEditingUnit.Row, true);
            }

            if (this.ConnectionDataGrid != null)
            {
                this.ConnectionDataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                this.ConnectionDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            }

            if (this.FlowsGrid != null)
            {
                this.FlowsGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                this.FlowsGrid.CommitEdit(DataGridEditingUnit.Row, true);
            }
        }

        /// <summary>
        /// Clears path references of a connection that no longer point to a selectable path, or that point to the same path twice.
        /// </summary>
        /// <param name="connection">The path connection.</param>
        /// <returns><see langword="true"/> when a reference was cleared; otherwise, <see langword="false"/>.</returns>
        private bool ClearInvalidPathIds(FreewayPathConnectionDefinition connection)
        {
            // Without a selected corridor or paths, nothing is checked and false is returned.
            if (connection == null || this.SelectedCorridor?.Paths == null)
            {
                return false;
            }

            bool changed = false;
            // Only non-General-Purpose paths of the selected corridor are valid targets. A
            // reference to a General Purpose path or a deleted path is cleared.
            HashSet<int> includedPathIds = new HashSet<int>(
                this.SelectedCorridor.Paths
                    .Where(path => path.PathType != FreewayPathType.GeneralPurpose)
                    .Select(path => path.Id));
            if (connection.FromPathId.HasValue && !includedPathIds.Contains(connection.FromPathId.Value))
            {
                connection.FromPathId = null;
                changed = true;
            }

            if (connection.ToPathId.HasValue && !includedPathIds.Contains(connection.ToPathId.Value))
            {
                connection.ToPathId = null;
                changed = true;
            }

            // A connection from a path to itself keeps FromPathId and drops ToPathId, and a status
            // message is shown. For example, From 2 and To 2 become From 2 and To null.
            if (connection.FromPathId.HasValue &&
                connection.ToPathId.HasValue &&
                connection.FromPathId.Value == connection.ToPathId.Value)
            {
                connection.ToPathId = null;
                this.WindowStatus = StringTable.Lookup(114330335);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Highlights the links and connectors of the selected path, or resets the network view when nothing can be shown.
        /// </summary>
        private void HighlightSelectedPath()
        {
            // The corridor comes from the path's owner, not from SelectedCorridor. A hidden
            // corridor, a missing path or an empty sequence resets the view.
            FreewayCorridorDefinition corridor = this.FindPathCorridor(this.SelectedPath);
            if (this.SelectedPath == null || corridor == null || !corridor.IsVisible || string.IsNullOrWhiteSpace(this.SelectedPath.LinkConnectorSequence))
            {
                this.ResetNetworkView();
                return;
            }

            VISSIMNetwork network = this.networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                this.ResetNetworkView();
                return;
            }

            // A sequence that fails to parse resets the view rather than leaving an old highlight
            // in place.
            if (!this.TryParseLinkIds(this.SelectedPath.LinkConnectorSequence, out List<long> parsedElements))
            {
                this.ResetNetworkView();
                return;
            }

            // Ids that are neither a link nor a connector in the loaded network are dropped. When
            // none remain, the view is reset.
            List<long> elements = parsedElements.Where(element => network.Links.ContainsKey(element) || network.Connectors.ContainsKey(element)).ToList();
            if (elements.Count == 0)
            {
                this.ResetNetworkView();
                return;
            }

            this.networkHost.HighlightElements(elements);
        }

        /// <summary>
        /// Highlights the links and connectors of the selected path connection, or resets the network view when nothing can be shown.
        /// </summary>
        private void HighlightSelectedPathConnection()
        {
            // Nothing is highlighted when the selected corridor is hidden, when the connection's
            // IsDisplayed is false, or when it has no sequence.
            if (this.SelectedPathConnection == null ||
                this.SelectedCorridor == null ||
                !this.SelectedCorridor.IsVisible ||
                !this.SelectedPathConnection.IsDisplayed ||
                string.IsNullOrWhiteSpace(this.SelectedPathConnection.LinkConnectorSequence))
            {
                this.ResetNetworkView();
                return;
            }

            if (!this.TryGetExistingLinks(this.SelectedPathConnection.LinkConnectorSequence, out List<long> elements))
            {
                this.ResetNetworkView();
                return;
            }

            this.networkHost.HighlightElements(elements);
        }

        /// <summary>
        /// Parses a link/connector sequence and keeps the identifiers present in the loaded VISSIM network.
        /// </summary>
        /// <param name="sequence">The comma-separated link/connector sequence.</param>
        /// <param name="elements">The identifiers found in the network.</param>
        /// <returns><see langword="true"/> when at least one element exists in the network; otherwise, <see langword="false"/>.</returns>
        private bool TryGetExistingLinks(
            string sequence,
            out List<long> elements)
        {
            // elements stays null when there is no network or the sequence fails to parse. It is
            // an empty list when no parsed id exists in the network, and the method returns false
            // in both cases.
            elements = null;
            VISSIMNetwork network = this.networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                return false;
            }

            if (!this.TryParseLinkIds(sequence, out List<long> parsedElements))
            {
                return false;
            }

            elements = parsedElements.Where(element => network.Links.ContainsKey(element) || network.Connectors.ContainsKey(element)).ToList();
            return elements.Count > 0;
        }
    }
}
