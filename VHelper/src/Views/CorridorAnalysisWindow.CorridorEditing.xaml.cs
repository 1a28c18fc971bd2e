/*
 * Keeps a corridor editor in step with its corridors, paths, path connections and observed flows,
 * and writes each edit back to VHelperFile. SubscribeCorridor attaches the four change handlers,
 * and each handler follows the same pattern: repair or re-sequence the edited object, drop cached
 * results that the change affects, rebuild the path option lists, then end in RefreshViews. While
 * isRebuildingCorridors is set, all of this follow-up work is skipped, and while isApplyingSequences is set, re-sequencing is not
 * started again. The handlers also highlight or zoom to the parsed link and connector ids in the
 * analysis context. A per-visual snapshot of view settings is saved in visualOptions and restored from it.
 */
using System.Windows;
using System.Printing;
namespace Views{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    
    
    public sealed partial class CorridorAnalysisWindow : global::System.Windows.Window, global::System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Syncs ParentPathOptions with the selected corridor's paths. The list keeps exactly one
        /// entry with a null PathId, which stands for no parent, and it keeps one entry per path
        /// id. Existing entries are updated in place rather than replaced, so any reference to an
        /// option object stays in the list. If the list is null, the method does nothing.
        /// </summary>
        private void RebuildParentPathOptions()
        {
            int index;
            int reverseIndex;
            
            if(ParentPathOptions == null)
            {
                return;
            }
            // The first null-id entry is reused and its name is blanked. A new one is inserted at
            // index 0 only when none exists; an existing entry is not moved to the top.
            NamedPath emptyOption = ParentPathOptions.FirstOrDefault(option => option?.PathId == null);
            if(emptyOption == null)
            {
                ParentPathOptions.Insert(0, new NamedPath(null, string.Empty));
            }
            else
            {
                emptyOption.Name = string.Empty;
            }
            // With no selected corridor or no path collection, everything except the null-id entry
            // is removed, walking backwards so that RemoveAt does not shift entries still to be
            // visited.
            if(SelectedCorridor?.Paths == null)
            {
                for (index = ParentPathOptions.Count - 1; index >= 0; index--)
                {
                    if(ParentPathOptions[index].PathId != null)
                    {
                        ParentPathOptions.RemoveAt(index);
                    }
                }
                return;
            }
            // Snapshot of the current ids, used below to spot options whose path is gone. Null
            // paths are skipped both here and in the loop.
            System.Collections.Generic.HashSet<int> pathIds = new System.Collections.Generic.HashSet<int>(SelectedCorridor.Paths.Where(path => path != null).Select(path => path.Id));
            foreach (var path in SelectedCorridor.Paths.Where(candidate => candidate != null))
            {
                // An unnamed path gets a localized prefix followed by its id. If two paths share
                // an id, they map to one option and the later name wins.
                System.String name = string.IsNullOrWhiteSpace(path.Name) ? LocalizedStrings.GetString(1924589818) + path.Id.ToString() : path.Name;
                NamedPath existing = ParentPathOptions.FirstOrDefault(option => option?.PathId == path.Id);
                if(existing == null)
                {
                    ParentPathOptions.Add(new NamedPath(path.Id, name));
                    continue;
                }
                existing.Name = name;
            }
            // Reverse walk that drops options for ids no longer in the corridor. The null-id entry
            // is kept because HasValue is false for it.
            for (reverseIndex = ParentPathOptions.Count - 1; reverseIndex >= 0; reverseIndex--)
            {
                NamedPath option = ParentPathOptions[reverseIndex];
                if(option.PathId.HasValue && !pathIds.Contains(option.PathId.Value))
                {
                    ParentPathOptions.RemoveAt(reverseIndex);
                }
            }
        }
        
        /// <summary>
        /// Same sync as RebuildParentPathOptions, but for PathConnectionPathOptions, which carries
        /// no empty entry. Any null-id option is removed in the final pass, and with no selected
        /// paths the list is simply cleared.
        /// </summary>
        private void RebuildPathConnectionOptions()
        {
            int index;
            if(PathConnectionPathOptions == null)
            {
                return;
            }
            if(SelectedCorridor?.Paths == null)
            {
                PathConnectionPathOptions.Clear();
                return;
            }
            System.Collections.Generic.HashSet<int> pathIds = new System.Collections.Generic.HashSet<int>(SelectedCorridor.Paths.Where(path => path != null).Select(path => path.Id));
            foreach (var path in SelectedCorridor.Paths.Where(candidate => candidate != null))
            {
                System.String name = string.IsNullOrWhiteSpace(path.Name) ? LocalizedStrings.GetString(1924589818) + path.Id.ToString() : path.Name;
                NamedPath existing = PathConnectionPathOptions.FirstOrDefault(option => option?.PathId == path.Id);
                if(existing == null)
                {
                    PathConnectionPathOptions.Add(new NamedPath(path.Id, name));
                    continue;
                }
                existing.Name = name;
            }
            for (index = PathConnectionPathOptions.Count - 1; index >= 0; index--)
            {
                NamedPath option = PathConnectionPathOptions[index];
                // Unlike the parent list, options without a PathId are removed here too.
                if(!option.PathId.HasValue || !pathIds.Contains(option.PathId.Value))
                {
                    PathConnectionPathOptions.RemoveAt(index);
                }
            }
        }
        
        /// <summary>
        /// Runs ReparentPathToGeneralPurpose on the path and its owning corridor, which is null if
        /// no corridor holds the path. It reports each message through JoinZoneNames and returns
        /// the validator's verdict unchanged.
        /// </summary>
        private bool ValidatePath(VHelper.FreewayPathDefinition path)
        { bool __result = default; ValidatePathAside(path, ref __result); return __result; }
        
        /// <summary>
        /// Each message is assigned to WindowStatus in turn, so only the last one remains visible.
        /// An empty sequence leaves WindowStatus untouched.
        /// </summary>
        private void JoinZoneNames(System.Collections.Generic.IEnumerable<System.String> messages)
        {
            foreach (var message in messages)
            {
                WindowStatus = message;
            }
        }
        
        /// <summary>
        /// Common tail of every change handler. While isRebuildingCorridors is set, it returns before touching
        /// results, VHelperFile or the diagram. Otherwise results are reset first, then the view is
        /// refreshed either through the timer or right away.
        /// </summary>
        private void RefreshViews(bool restartTimer, bool isPathChange, bool redrawDiagram)
        {
            if(isRebuildingCorridors)
            {
                return;
            }
            ResetResults();
            if(restartTimer)
            {
                ResetAndRestartTimer(isPathChange);
            }
            else
            {
                RefreshViews();
            }
            // The full corridor list and the selected id are copied into VHelperFile on every
            // refresh. The id is 0 when nothing is selected.
            VHelperFile.FreewayCorridors = Corridors.ToList();
            VHelperFile.SelectedFreewayCorridorId = SelectedCorridor?.Id ?? 0;
            if(!isPathChange)
            {
                // Path-level changes skip this invalidation of the analysis context. Corridor and
                // observed-flow changes always run it, and the null-conditional covers a missing
                // context.
                GetAnalysisContext()?.Invalidate();
            }
            if(redrawDiagram)
            {
                RefreshDiagram(true);
            }
        }
        
        /// <summary>
        /// Handles property changes on any subscribed corridor, not only the selected one. The
        /// PropertyName comparisons use localized keys, so the comparison values come from
        /// LocalizedStrings rather than literals.
        /// </summary>
        private void OnCorridorChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var corridor = sender as VHelper.FreewayCorridorDefinition;
            bool arterialVisibilityChanged;
            bool isNameChange;
            bool isVisibilityChange;
            // isResultShown is set only when a freeway corridor is selected and the raising corridor is an
            // arterial, for the same property key that is later treated as the visibility change.
            arterialVisibilityChanged = !isRebuildingCorridors && e.PropertyName == LocalizedStrings.GetString(1924436594)
                && SelectedCorridor?.CorridorType == VHelper.CorridorType.Freeway
                && corridor?.CorridorType == VHelper.CorridorType.Arterial;
            if(arterialVisibilityChanged)
            {
                isResultShown = true;
            }
            // For the selected corridor, this visibility key either clears the highlight or
            // re-highlights. The selected path connection takes precedence over the selected path.
            if(!isRebuildingCorridors && sender == SelectedCorridor && e.PropertyName == LocalizedStrings.GetString(1924436594))
            {
                if(!SelectedCorridor.IsVisible)
                {
                    ClearHighlight();
                }
                else if(SelectedPathConnection != null)
                {
                    SelectPathConnectionLinks();
                }
                else
                {
                    SelectPathLinks();
                }
            }
            if(!isRebuildingCorridors && sender == SelectedCorridor && e.PropertyName == LocalizedStrings.GetString(1924436578))
            {
                if(SelectedCorridor.CorridorType == VHelper.CorridorType.Freeway)
                {
                    OnCorridorChangedAside1();
                }
                // isApplyingSequences is raised around ApplyCorridorSequences so that path changes fired during
                // re-sequencing do not start another ApplyCorridorSequences in OnPathChanged. The
                // finally block clears the flag even if the call throws.
                try
                {
                    isApplyingSequences = true;
                    OnCorridorChangedAside2();
                }
                finally
                {
                    isApplyingSequences = false;
                }
                // After re-sequencing, the connection selection is dropped and both option lists
                // are rebuilt, because paths may have been reshaped.
                SelectedPathConnection = null;
                RefreshCorridorView();
                RebuildParentPathOptions();
                RebuildPathConnectionOptions();
                RefreshAllCorridors();
            }
            isNameChange = e.PropertyName == LocalizedStrings.GetString(1924535721);
            isVisibilityChange = e.PropertyName == LocalizedStrings.GetString(1924436594);
            // When isNameChange holds, the timer is not restarted and the diagram is not redrawn.
            // When isVisibilityChange holds, the diagram is redrawn without a timer restart. Any
            // other change does both.
            this.RefreshViews(!isNameChange && !isVisibilityChange, false, !isNameChange);
        }
        private void OnPathChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        { OnPathChangedAside(sender, e); }
        /// <summary>
        /// Every change to a connection runs RepairConnection against the selected corridor, unless
        /// isRebuildingCorridors is set. Its messages reach WindowStatus.
        /// </summary>
        private void OnPathConnectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var connection = sender as VHelper.FreewayPathConnectionDefinition;
            bool affectsResults;
            if(!isRebuildingCorridors)
            {
                this.ValidatePathConnection(connection);
            }
            affectsResults = e.PropertyName == LocalizedStrings.GetString(1924558696) || e.PropertyName == LocalizedStrings.GetString(1924436957) || e.PropertyName == LocalizedStrings.GetString(1924436940) || e.PropertyName == LocalizedStrings.GetString(1924436985);
            if(!isRebuildingCorridors && affectsResults)
            {
                cachedScenarioData = null;
                cachedAnalysisResult = null;
                ClearZoneCache();
            }
            // The link highlight is refreshed only when the edited connection is the selected one.
            if(!isRebuildingCorridors && sender == SelectedPathConnection && (e.PropertyName == LocalizedStrings.GetString(1924436797) || e.PropertyName == LocalizedStrings.GetString(1924436985)))
            {
                SelectPathConnectionLinks();
            }
            // A name change refreshes without restarting the timer, but the diagram is still
            // redrawn.
            this.RefreshViews(e.PropertyName != LocalizedStrings.GetString(1924535721), true, true);
        }
        /// <summary>
        /// Edits to observed flows fall into three groups. Five properties are ignored entirely. A
        /// name change refreshes without the timer or a redraw. Anything else clears cached
        /// results, clears the feasibility and result matrices, reapplies ODME results and does a
        /// full refresh.
        /// </summary>
        private void OnObservedFlowChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == LocalizedStrings.GetString(1924559000) || e.PropertyName == LocalizedStrings.GetString(1924559094) || e.PropertyName == LocalizedStrings.GetString(1924559073) || e.PropertyName == LocalizedStrings.GetString(1924559058) || e.PropertyName == LocalizedStrings.GetString(1924559049))
            {
                return;
            }
            if(e.PropertyName == LocalizedStrings.GetString(1924535721))
            {
                this.RefreshViews(false, false, false);
                return;
            }
            // While isRebuildingCorridors is set, the cache clearing is skipped, but RefreshViews is still called;
            // it then returns at once for the same flag.
            if(!isRebuildingCorridors)
            {
                cachedScenarioData = null;
                cachedAnalysisResult = null;
                ClearZoneCache();
                ClearFeasibilityMatrix();
                ClearResultMatrix();
                this.ReapplyOdmeResults();
            }
            this.RefreshViews(true, false, true);
        }
        /// <summary>
        /// Returns one more than the largest id among non-null flows. For example, ids 1 and 4 give
        /// 5. Both an empty list and a list holding only nulls give 1, the latter through
        /// DefaultIfEmpty(0).
        /// </summary>
        private static int NextObservedFlowId(VHelper.FreewayCorridorDefinition corridor)
        {
            if(corridor?.ArterialObservedFlows == null || corridor.ArterialObservedFlows.Count == 0)
            {
                return 1;
            }
            else
            {
                return corridor.ArterialObservedFlows.Where(flow => flow != null).Select(flow => flow.Id).DefaultIfEmpty(0).Max() + 1;
            }
        }
        /// <summary>
        /// Adds an observed flow for the element whose id AppState.GetTick returns, but only when
        /// an arterial corridor is selected. If the element already has a flow, that flow is
        /// selected and scrolled to instead of adding a duplicate.
        /// </summary>
        private void AddObservedFlow(object sender, System.Windows.RoutedEventArgs e)
        {
            VHelper.VISSIMNetwork network;
            VHelper.ArterialObservedFlowDefinition existing;
            VHelper.ArterialObservedFlowDefinition added;
            bool isLink, isConnector;
            long elementId;
            VHelper.ArterialObservedElementType elementType;
            if(SelectedCorridor?.CorridorType != VHelper.CorridorType.Arterial)
            {
                return;
            }
            network = GetNetwork();
            elementId = AppState.GetTick();
            // With no network, or with a non-positive id, an information box is shown and nothing
            // is added.
            if(network == null || elementId <= 0L)
            {
                MessageBox.Show(this, LocalizedStrings.GetString(1924436783), LocalizedStrings.GetString(1924436834), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            isLink = network.Links.ContainsKey(elementId);
            isConnector = network.Connectors.ContainsKey(elementId);
            if(!isLink && !isConnector)
            {
                MessageBox.Show(this, LocalizedStrings.GetString(1924436801), LocalizedStrings.GetString(1924436834), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Links are checked first, so an id found in both Links and Connectors is recorded as
            // a link.
            elementType = isLink ? VHelper.ArterialObservedElementType.Link : VHelper.ArterialObservedElementType.Connector;
            // Duplicates are detected on the pair of element type and id, not on the id alone.
            existing = SelectedCorridor.ArterialObservedFlows.FirstOrDefault(flow => flow != null && flow.ElementType == elementType && flow.ElementId == elementId);
            if(existing != null)
            {
                SelectedArterialObservedFlow = existing;
                if(VolumeTabs != null && alje != null)
                {
                    VolumeTabs.SelectedItem = alje;
                }
                if(observedFlowGrid != null)
                {
                    observedFlowGrid.ScrollIntoView(existing);
                }
                
                WindowStatus = elementType.ToString() + LocalizedStrings.GetString(1924540373) + elementId.ToString() + LocalizedStrings.GetString(1924437127);
                return;
            }
            added = new VHelper.ArterialObservedFlowDefinition
            {
                Id = NextObservedFlowId(SelectedCorridor), 
                IsEnabled = true,
                Name = elementType.ToString() + LocalizedStrings.GetString(1924540373) + elementId.ToString(),
                ElementType = elementType, 
                ElementId = elementId
            };
            // A new flow is subscribed here because SubscribeCorridor only attached handlers to
            // flows present at subscription time. RemoveObservedFlow detaches it again.
            added.PropertyChanged += OnObservedFlowChanged;
            SelectedCorridor.ArterialObservedFlows.Add(added);
            SelectedArterialObservedFlow = added;
            if(VolumeTabs != null && alje != null)
            {
                VolumeTabs.SelectedItem = alje;
            }
            ClearZoneCache();
            ClearFeasibilityMatrix();
            ClearResultMatrix();
            this.ReapplyOdmeResults();
            this.RefreshViews(true, false, true);
        }
        
        /// <summary>
        /// Removes the selected flow, detaching its handler first, then selects the flow at the
        /// same position, or the new last one. For example, removing index 2 from three flows
        /// leaves two, and Min(2, 1) selects index 1. Once the list is empty, the selection becomes
        /// null.
        /// </summary>
        private void RemoveObservedFlow(object sender, System.Windows.RoutedEventArgs e)
        {
            int index;
            if(SelectedCorridor?.ArterialObservedFlows == null || SelectedArterialObservedFlow == null)
            {
                return;
            }
            index = SelectedCorridor.ArterialObservedFlows.IndexOf(SelectedArterialObservedFlow);
            SelectedArterialObservedFlow.PropertyChanged -= OnObservedFlowChanged;
            SelectedCorridor.ArterialObservedFlows.Remove(SelectedArterialObservedFlow);
            SelectedArterialObservedFlow = SelectedCorridor.ArterialObservedFlows.Count == 0 ?
                null :
                SelectedCorridor.ArterialObservedFlows[System.Math.Min(index, SelectedCorridor.ArterialObservedFlows.Count - 1)];
            // The caches are cleared without checking isRebuildingCorridors, unlike in the change handlers.
            ClearZoneCache();
            ClearFeasibilityMatrix();
            ClearResultMatrix();
            this.ReapplyOdmeResults();
            this.RefreshViews(true, false, true);
        }
        
        private void OnClearSelection(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadCorridorZones(false);
            this.ReapplyOdmeResults();
        }
        
        /// <summary>
        /// Row action for an observed flow. The flow comes from the sender's DataContext, and the
        /// element is looked up in Links or Connectors according to ElementType.
        /// </summary>
        private void OnObservedFlowSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            VHelper.VISSIMNetwork network;
            LinkModel element;
            VHelper.ArterialObservedFlowDefinition flow = (sender as FrameworkElement)?.DataContext as VHelper.ArterialObservedFlowDefinition;              
            if(flow == null)
            {
                return;
            }
            SelectedArterialObservedFlow = flow;
            network = GetNetwork();
            element = null;
            if(network != null)
            {
                if(flow.ElementType == VHelper.ArterialObservedElementType.Link)
                {
                    network.Links.TryGetValue(flow.ElementId, out LinkGeometry link);
                    element = link;
                }
                else
                {
                    network.Connectors.TryGetValue(flow.ElementId, out SegmentProfile connector);
                    element = connector;
                }
            }
            // If the element is missing, including when there is no network, only a status message
            // is shown; the current selection and zoom stay as they are.
            if(element == null)
            {
                WindowStatus = LocalizedStrings.GetString(1924437208) + flow.ElementType.ToString().ToLowerInvariant() + LocalizedStrings.GetString(1924540373) + flow.ElementId.ToString() + LocalizedStrings.GetString(1924545334);
                return;
            }
            GetAnalysisContext().ClearSelection();
            GetAnalysisContext().ShowArea(element.GetExtent());
            WindowStatus = LocalizedStrings.GetString(1924437046) + flow.ElementType.ToString() + LocalizedStrings.GetString(1924540373) + flow.ElementId.ToString() + LocalizedStrings.GetString(1924545334);
        }
        
        /// <summary>
        /// Commits any pending cell edit and then its row in each grid that exists, so values typed
        /// into a grid reach the bound objects. The cell is committed before the row so that the
        /// row commit includes the edited cell.
        /// </summary>
        private void CommitAllGrids()
        {
            if(PathGrid != null)
            {
                PathGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                PathGrid.CommitEdit(DataGridEditingUnit.Row, true);
            }
            if(pathGrid != null)
            {
                pathGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                pathGrid.CommitEdit(DataGridEditingUnit.Row, true);
            }
            if(observedFlowGrid != null)
            {
                observedFlowGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                observedFlowGrid.CommitEdit(DataGridEditingUnit.Row, true);
            }
        }
        
        /// <summary>
        /// Repairs a connection against SelectedCorridor, reports each message to WindowStatus and
        /// returns the validator's result.
        /// </summary>
        private bool ValidatePathConnection(VHelper.FreewayPathConnectionDefinition connection)
        { bool __result = default; ValidatePathConnectionAside(connection, ref __result); return __result; }
        /// <summary>
        /// Highlights the selected path's links and connectors, provided its owning corridor is
        /// visible. Every failure clears the highlight, so no stale selection is left. Parsed ids
        /// that are in neither Links nor Connectors are dropped; for example, parsed ids 10 and 999
        /// with only 10 in the network highlight just 10.
        /// </summary>
        private void SelectPathLinks()
        {
            VHelper.FreewayCorridorDefinition corridor = FindCorridorForPath(SelectedPath);
            List<long> ids;
            if(SelectedPath == null || corridor == null || 
                !corridor.IsVisible || string.IsNullOrWhiteSpace(SelectedPath.LinkConnectorSequence))
            {
                ClearHighlight();
                return;
            }
            VHelper.VISSIMNetwork network = GetNetwork();            
            if(network == null)
            {
                ClearHighlight();
                return;
            }
            if(!IdParser.TryParseIdList(SelectedPath.LinkConnectorSequence, out List<long> parsedIds))
            {
                ClearHighlight();
                return;
            }
            ids = parsedIds.Where(id => network.Links.ContainsKey(id) || network.Connectors.ContainsKey(id)).ToList();
            if(ids.Count == 0)
            {
                ClearHighlight();
                return;
            }
            GetAnalysisContext().HighlightLinks(ids);
        }
        
        /// <summary>
        /// Same highlighting for the selected path connection. It also requires the connection to
        /// be displayed and uses SelectedCorridor rather than looking up the owner.
        /// </summary>
        private void SelectPathConnectionLinks()
        {
            if(SelectedPathConnection == null || SelectedCorridor == null || 
                !SelectedCorridor.IsVisible || !SelectedPathConnection.IsDisplayed || 
                string.IsNullOrWhiteSpace(SelectedPathConnection.LinkConnectorSequence))
            {
                ClearHighlight();
                return;
            }  
            List<long> ids;
            if(!this.TryResolveConnectorSequence(SelectedPathConnection.LinkConnectorSequence, out ids))
            {
                ClearHighlight();
                return;
            }            
            GetAnalysisContext().HighlightLinks(ids);
        }
        
        /// <summary>
        /// ids is null when there is no network or parsing fails. It is an empty list when parsing
        /// succeeds but no id matches a link or connector. Only a non-empty list returns true.
        /// </summary>
        private bool TryResolveConnectorSequence(string sequence, out List<long> ids)
        {
            VHelper.VISSIMNetwork network = GetNetwork();
            ids = null;
            if(network == null)
            {
                return false;
            }
            List<long> parsedIds;
            if(!IdParser.TryParseIdList(sequence, out parsedIds))
            {
                return false;
            }
            ids = parsedIds.Where(id => network.Links.ContainsKey(id) || network.Connectors.ContainsKey(id)).ToList();
            return ids.Count > 0;
        }
        
        /// <summary>
        /// Checks a sequence typed by the user and zooms to it, escalating the feedback by stage. A
        /// missing network raises a warning and unparsable text raises an error through
        /// GetOrCreateCommand. An empty sequence, ids unknown to the network, or bounds that are
        /// null or not finite only set WindowStatus. Only success clears the selection and zooms.
        /// </summary>
        private bool ValidateSequenceInput(string sequence, string label, string name)
        {
            FitMetrics bounds;
            string trimmed;
            List<long> ids;
            string displayName;
            VHelper.VISSIMNetwork network = GetNetwork();            
            if(network == null)
            {
                GetOrCreateCommand().LogWarning(LocalizedStrings.GetString(1924404506));
                return false;
            }
            trimmed = sequence?.Trim() ?? string.Empty;
            // A blank name falls back to the label, so messages always name something.
            displayName = string.IsNullOrWhiteSpace(name) ? label : name;
            if(string.IsNullOrWhiteSpace(trimmed))
            {
                WindowStatus = LocalizedStrings.GetString(1924437025) + label + LocalizedStrings.GetString(1924437021) + displayName + LocalizedStrings.GetString(1924436996);
                return false;
            }
            if(!IdParser.TryParseIdList(trimmed, out List<long> parsedIds))
            {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924437025) + label + LocalizedStrings.GetString(1924437021) + displayName + LocalizedStrings.GetString(1924437080));
                return false;
            }
            ids = parsedIds.Where(id => network.Links.ContainsKey(id) || network.Connectors.ContainsKey(id)).ToList();
            if(ids.Count == 0)
            {
                WindowStatus = LocalizedStrings.GetString(1924437025) + label + LocalizedStrings.GetString(1924437021) + displayName + LocalizedStrings.GetString(1924437417);
                return false;
            }
            // Bounds are computed only from the ids the network knows, and a non-finite result is
            // rejected before it can reach ZoomToExtent.
            bounds = RoadGeometry.GetRoadsBounds(network, ids);
            if(bounds == null || !RoadGeometry.IsBoundsFinite(bounds))
            {
                WindowStatus = LocalizedStrings.GetString(1924437469) + label + LocalizedStrings.GetString(1924437021) + displayName + LocalizedStrings.GetString(1924635941);
                return false;
            }
            GetAnalysisContext().ClearSelection();
            GetAnalysisContext().ShowArea(bounds);
            WindowStatus = LocalizedStrings.GetString(1924437046) + label + LocalizedStrings.GetString(1924562068) + displayName;
            return true;
        }
        
        private void ClearHighlight()
        {
            // HighlightLinks(null) is the clearing call. Nothing happens when there is no analysis
            // context.
            GetAnalysisContext()?.HighlightLinks(null);
        }
        
        /// <summary>
        /// Runs RepairPathLinkSequence with the current network and the path's owning corridor,
        /// either of which may be null, then reports the messages and returns the result.
        /// </summary>
        private bool ValidatePathForCorridor(VHelper.FreewayPathDefinition path)
        { bool __result = default; ValidatePathForCorridorAside(path, ref __result); return __result; }
        /// <summary>
        /// Finds the owning corridor by searching each corridor's Paths with Contains. A null path,
        /// or a path held by no corridor, yields null.
        /// </summary>
        private VHelper.FreewayCorridorDefinition FindCorridorForPath(VHelper.FreewayPathDefinition path)
        {
            if(path == null)
            {
                return null;
            }
            return Corridors.FirstOrDefault(corridor => corridor.Paths.Contains(path));
        }
        
        /// <summary>
        /// Attaches the four change handlers to a corridor and to every non-null child present
        /// right now. Each call must be balanced by UnsubscribeCorridor, because subscribing twice
        /// makes every handler fire twice per change.
        /// </summary>
        private void SubscribeCorridor(VHelper.FreewayCorridorDefinition corridor)
        {
            corridor.PropertyChanged += this.OnCorridorChanged;
            foreach (var path in corridor.Paths)
            {
                if(path != null)
                {
                    path.PropertyChanged += this.OnPathChanged;
                }
            }
            if(corridor.PathConnections != null)
            {
                foreach (var connection in corridor.PathConnections)
                {
                    if(connection != null)
                    {
                        connection.PropertyChanged += OnPathConnectionChanged;
                    }
                }
            }
            if(corridor.ArterialObservedFlows != null)
            {
                foreach (var flow in corridor.ArterialObservedFlows)
                {
                    if(flow != null)
                    {
                        flow.PropertyChanged += OnObservedFlowChanged;
                    }
                }
            }
        }
        
        /// <summary>
        /// Mirror of SubscribeCorridor. Children added after subscription are detached here only if
        /// they were subscribed themselves, as AddObservedFlow does for flows.
        /// </summary>
        private void UnsubscribeCorridor(VHelper.FreewayCorridorDefinition corridor)
        {
            corridor.PropertyChanged -= this.OnCorridorChanged;
            foreach (var path in corridor.Paths)
            {
                if(path != null)
                {
                    path.PropertyChanged -= this.OnPathChanged;
                }
            }
            if(corridor.PathConnections != null)
            {
                foreach (var connection in corridor.PathConnections)
                {
                    if(connection != null)
                    {
                        connection.PropertyChanged -= OnPathConnectionChanged;
                    }
                }
            }
            if(corridor.ArterialObservedFlows != null)
            {
                foreach (var flow in corridor.ArterialObservedFlows)
                {
                    if(flow != null)
                    {
                        flow.PropertyChanged -= OnObservedFlowChanged;
                    }
                }
            }
        }
        
        private void UnsubscribeAllCorridors()
        {
            foreach (var corridor in Corridors)
            {
                if(corridor != null)
                {
                    UnsubscribeCorridor(corridor);
                }
            }
        }
        
        /// <summary>
        /// Stores the current view fields under the active visual activeVisual. Removing first replaces any
        /// earlier entry for that visual. When activeVisual is null, nothing is stored.
        /// </summary>
        private void SaveVisualState()
        {
            if(activeVisual == null)
            {
                return;
            }

            visualOptions.Remove(activeVisual);
            visualOptions.Add(activeVisual, new ExecutionOptions
            {
                file = VHelperFile,
                mode = viewMode,
                label = activeLabel,
                showResult = isResultShown,
                corridorId = savedStartTime,
                parentId = alff,
                isRefresh = showCorridorODZones,
                isInitial = isAssigning
            });
        }
        
        /// <summary>
        /// Restores the snapshot saved for visual into the view fields. It does nothing when visual
        /// is null, already current, unknown to visualOptions, or saved for a different VHelperFile. The
        /// stored isRefresh and isInitial values are also pushed into the two stick-diagram
        /// visibility properties.
        /// </summary>
        private void RestoreVisualState(System.Windows.Media.Visual visual)
        {
            ExecutionOptions options;
            if(visual == null || visual == activeVisual || !visualOptions.TryGetValue(visual, out options) || options.file != VHelperFile)
            {
                return;
            }
            activeVisual = visual;
            viewMode = options.mode;
            activeLabel = options.label;
            isResultShown = options.showResult;
            savedStartTime = options.corridorId;
            alff = options.parentId;
            showCorridorODZones = options.isRefresh;
            isAssigning = options.isInitial;
            ShowCorridorODZonesOnStickDiagram = options.isRefresh;
            ShowInternalCorridorODZonesOnStickDiagram = options.isInitial;
        }
        
        private CorridorStage GetViewMode()
        {
            return viewMode;
        }
        /// <summary>
        /// Records the stage and rebinds activeVisual to the active canvas visual. For the default stage
        /// activeVisual becomes null, so the following SaveVisualState stores nothing. isResultShown is reset and
        /// savedStartTime is taken from VHelperFile.
        /// </summary>
        private void ApplyViewMode(CorridorStage mode)
        {
            viewMode = mode;
            activeVisual = mode == default(CorridorStage) ? null : GetNetworkView()?.zoomableCanvas?.GetVisual();
            activeLabel = CorridorStateKey();
            isResultShown = false;
            savedStartTime = VHelperFile?.WorkingPeriodStartTime;
            SaveVisualState();
        }
        
        /// <summary>
        /// The three option fields are set before ApplyViewMode, so the snapshot that ApplyViewMode
        /// saves already contains them.
        /// </summary>
        private void ApplyViewModeWithOptions(CorridorStage mode, int? parentId, bool showOD, bool showInternalOD)
        {
            alff = parentId;
            showCorridorODZones = showOD;
            isAssigning = showInternalOD;
            this.ApplyViewMode(mode);
        }
    }
}
