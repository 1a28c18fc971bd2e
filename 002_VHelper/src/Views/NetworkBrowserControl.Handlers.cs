/*
 * Handlers and helpers of the browser whose bodies were lost, written from their call sites: the
 * grids' copy (menu, Copy command and copy button) and the selected routing decisions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;

namespace Views
{
    public sealed partial class NetworkBrowserControl
    {
        /// <summary>
        /// Copies the grid's selected rows (in grid order) or all its rows to the clipboard as tab
        /// text. A grid with an export context is copied with its linked rows (BuildClipboardText);
        /// the status line tells how many rows were copied.
        /// </summary>
        private void CopyGridToClipboard(DataGrid grid, bool selectedOnly)
        {
            List<object> items = selectedOnly ? DataGridExporter.CollectSelectedItems<object>(grid) : grid.Items.Cast<object>().ToList();
            // The blank new-row line of an editable grid is no data row.
            items.Remove(CollectionView.NewItemPlaceholder);
            if (items.Count == 0)
            {
                RaiseStatusMessage("Nothing to copy.");
                return;
            }

            ExportContextScope context;
            string text = exportContexts != null && exportContexts.TryGetValue(grid, out context) && context.linkedGrid != null
                ? BuildClipboardText(grid, context, items)
                : DataGridExporter.ToTabText(grid, items);
            try
            {
                Clipboard.SetText(text);
            }
            catch (ExternalException)
            {
                // Another program holds the clipboard open.
                RaiseStatusMessage("The clipboard could not be set.");
                return;
            }

            RaiseStatusMessage(items.Count == 1 ? "1 row copied." : items.Count.ToString(System.Globalization.CultureInfo.CurrentCulture) + " rows copied.");
        }

        /// <summary>
        /// The routing decisions selected in the routing decision grid.
        /// </summary>
        private List<RoutingDecision> GetSelectedDecisions()
        {
            return RoutingDecisionsGrid.SelectedItems.OfType<RoutingDecision>().ToList();
        }

        /// <summary>
        /// Gives the links' entry its object colour; moved aside (NetworkBrowserControl.Aside.cs)
        /// until the links' colour is known.
        /// </summary>
        static partial void ApplyLinkObjectColor(ObjectPanel panel);
    }
}
