/*
 * Closure classes and one edit helper of the browser whose declarations were lost: the parts
 * create them, set the fields named here and hand their methods on as delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using VHelper;

namespace Views
{
    public sealed partial class NetworkBrowserControl
    {
        /// <summary>The per-type test a section uses when it is given no predicate of its own.</summary>
        private sealed class TypeCache<T> where T : class
        {
            public static readonly TypeCache<T> Instance = new TypeCache<T>();

            public static Func<object, bool> Predicate;

            internal bool IsT0(object a) => a is T;
        }

        /// <summary>One numeric bulk edit: the state's step runs on the keys with the value in meters.</summary>
        private sealed class ProcessLaunchClosure
        {
            public BulkEditState Request;
            public List<long> Keys;
            public double Ratio;

            internal ValidationResult Invoke3(NetworkEditor editor) => Request.editAction(editor, Keys, Ratio);
        }

        /// <summary>
        /// Hands the edited text and the keys of the rows it applies to on to apply: every selected
        /// row of the main grid when the edited row is one of them, otherwise the edited row alone.
        /// Rows are keyed by the current section's id selector; rows without an id are skipped.
        /// </summary>
        private void ApplyToSelectedRows(DataGridCellEditEndingEventArgs e, Action<List<long>, string> apply)
        {
            Func<object, long?> idSelector = GetCurrentEditor().IdSelector ?? (item => (item as INumberedItem)?.Number);
            IEnumerable<object> rows = ItemsGrid.SelectedItems.Contains(e.Row.Item) ? ItemsGrid.SelectedItems.Cast<object>() : new[] { e.Row.Item };
            List<long> keys = rows.Select(idSelector).Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList();
            string text = ((e.EditingElement as TextBox)?.Text ?? string.Empty).Trim();
            if (keys.Count > 0)
            {
                apply(keys, text);
            }
        }

        /// <summary>The link behaviour type edit of the link table: the type chosen for the keyed links.</summary>
        private sealed class LinkTypeEditState
        {
            public List<long> Keys;
            public int Value;

            internal ValidationResult BuildLongListInt(NetworkEditor editor)
            {
                return editor.SetLinkBehaviorType(Keys, Value);
            }
        }
        /// <summary>A lane change distance edit of connectors (in meters).</summary>
        private sealed class DistanceEditState
        {
            public List<long> Keys;
            public double Ratio;

            internal ValidationResult BuildDistanceUpdate(NetworkEditor editor) => editor.SetLaneChangeDistance(Keys, Ratio) ?? ValidationResult.Valid(editor.GetEventLog().GetUndoDescription(), null);
        }

        /// <summary>A level edit of links and connectors.</summary>
        private sealed class LevelEditState
        {
            public List<long> Keys;
            public string Text;

            internal ValidationResult BuildLongList(NetworkEditor editor) => editor.SetLevels(Keys, Text);
        }

        private sealed partial class DistributionEditState
        {
            internal ValidationResult BuildDistributionUpdate(NetworkEditor editor) => editor.SetLaneChangeDistanceDistribution(LinkIds, Index);
        }

        private sealed partial class ConditionEvaluator
        {
            internal sealed partial class PropertyInfoScope
            {
                /// <summary>The conditions are settings' properties; the value is written to the settings.</summary>
                internal void SetValue(bool value) => propertyInfo.SetValue(propertyInfo.GetGetMethod().IsStatic ? null : VHelper.Properties.Settings.Default, value);
            }
        }

        /// <summary>The entry of the object kind asked for.</summary>
        private sealed class SelectionFilter
        {
            public NetworkObjectKind Type;

            internal bool MatchesType(ObjectPanel panel) => panel.Type == Type;
        }

        /// <summary>Selected routes that no decision of the current kind holds any more.</summary>
        private sealed class ExcludedNodeFilter
        {
            public HashSet<RouteChoice> Excluded;

            internal bool IsNotExcluded(RouteChoice route) => !Excluded.Contains(route);
        }

        /// <summary>An entry's object colour: the colour stored for the key, else the default.</summary>
        private sealed class ColorAccessorClosure
        {
            public string Key;
            public System.Windows.Media.Color Color;

            internal System.Windows.Media.Color GetColor() => NetworkPalette.GetObjectColor(Key, Color);

            internal void SetColor(System.Windows.Media.Color value) => NetworkPalette.SetObjectColorOverride(Key, value);
        }

        /// <summary>The road SelectRoadById selects, scrolled into view once the grid is laid out.</summary>
        private sealed class RoadSelectContext
        {
            public NetworkBrowserControl Owner;
            public LinkModel Link;

            internal void ScrollToLink() => Owner.ItemsGrid.ScrollIntoView(Link);
        }

        /// <summary>The object SelectItem selects: its vehicle input, its kind and its row.</summary>
        private sealed class ItemSelectContext
        {
            public NetworkBrowserControl Owner;
            public VehicleInput Entry;
            public NetworkObjectKind Type;
            public object Item;

            internal bool MatchesEntry(KeyValuePair<Position2, VehicleInput> entry) => entry.Value == Entry;

            internal bool MatchesType(ObjectPanel panel) => panel.Type == Type;

            internal void ScrollToItem() => Owner.ItemsGrid.ScrollIntoView(Item);
        }

        /// <summary>The object kind entries whose name holds the search text (any case).</summary>
        private sealed class DisplayNameFilter
        {
            public NetworkBrowserControl Owner;
            public string Text;

            internal bool ContainsName(ObjectPanel panel) => panel.DisplayName != null && panel.DisplayName.IndexOf(Text, StringComparison.CurrentCultureIgnoreCase) >= 0;

            /// <summary>The entry of the kind shown now (preselected in the result list).</summary>
            internal bool MatchesType(ObjectPanel panel) => panel.Type == Owner.currentEditorKey;
        }

        /// <summary>
        /// The lane grid's state while it is rebuilt: the lanes selected before (reselected
        /// after), the type options of the links' types and the type ids the lanes use beyond them.
        /// </summary>
        private sealed class LaneFilter
        {
            public NetworkBrowserControl Owner;
            public HashSet<Tuple<long, int>> LaneKeys;
            public List<TypeOption> AllTypes;
            public List<TypeOption> SelectedTypes;
            public Func<LaneBrowserRow, bool> LanePredicate;

            /// <summary>A selected link or connector the network still holds.</summary>
            internal bool HasConnector(LinkModel road)
            {
                LinkModel current;
                return road != null && Owner.network != null && Owner.network.TryGetRoad(road.ID, out current) && current == road;
            }

            /// <summary>A behaviour type id a lane uses that the behaviour type options lack.</summary>
            internal bool AllTypesMatch(int id) => !AllTypes.Any(option => option.ID == id);

            /// <summary>A display type id a lane uses that the display type options lack.</summary>
            internal bool AllSelectedMatch(int id) => !SelectedTypes.Any(option => option.ID == id);

            internal bool HasLaneKey(LaneBrowserRow row) => LaneKeys.Contains(Tuple.Create(row.RoadID, row.Number));
        }
    }
}
