/*
 * The change viewer's row tests and selectors: the filter the grid and the totals apply, the
 * projections used to fill the type list and to group the export, and the background analysis,
 * which compares the two files through XmlDiffer.CompareDocuments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Views
{
    public sealed partial class ChangeViewer
    {
        private sealed partial class FilterState
        {
            /// <summary>Delegates to the record's own category rule.</summary>
            public bool MatchesCategories(NetworkChangeRecord item) => item.MatchesCategories(Categories);

            /// <summary>No name or the "(tất cả)" entry lets every object type through.</summary>
            public bool MatchesSource(NetworkChangeRecord item) => SourceName == null || SourceName == "(tất cả)" || DelegateCache.Instance.CategoryNameOf(item) == SourceName;

            /// <summary>
            /// Index 0 (or no selection) lets every kind through; index n keeps the records of the
            /// (n - 1)th ChangeKind: Added, Removed, Changed.
            /// </summary>
            public bool MatchesKind(NetworkChangeRecord item) => KindIndex <= 0 || (int)item.Kind == KindIndex - 1;

            public ChangeDescriptor ToDescriptor(NetworkChangeRecord item) => new ChangeDescriptor(item, Categories);

            /// <summary>
            /// The totals count per kind, so they apply the category and type filters but not the
            /// kind filter.
            /// </summary>
            public bool IncludeInTotals(NetworkChangeRecord item) => MatchesCategories(item) && MatchesSource(item);
        }

        private sealed partial class DelegateCache
        {
            public NetworkChangeRecord ChangeOf(ChangeDescriptor row) => row.GetChange();

            public NetworkChangeRecord ExportChangeOf(ChangeDescriptor row) => row.GetChange();

            /// <summary>The object type label the type list shows and filters by.</summary>
            public string CategoryNameOf(NetworkChangeRecord item) => item.TypeName ?? string.Empty;

            public string SortKeyOf(string name) => name;

            public int CategoryOrderOf(SettingsCategory category) => (int)category;

            public string CategoryLabelOf(SettingsCategory category) => category.ToString();

            public string GroupKeyOf(NetworkChangeRecord item) => item.TypeName ?? string.Empty;

            public string GroupNameOf(IGrouping<string, NetworkChangeRecord> group) => group.Key;

            public bool IsAdded(NetworkChangeRecord item) => item.Kind == ChangeKind.Added;

            public bool IsRemoved(NetworkChangeRecord item) => item.Kind == ChangeKind.Removed;

            public bool IsChanged(NetworkChangeRecord item) => item.Kind == ChangeKind.Changed;
        }

        private sealed partial class LoadContext
        {
            /// <summary>The left file is the older document, the right file the newer one.</summary>
            public ReportSection2 Analyze()
            {
                XDocument older = XDocument.Load(LeftPath);
                Cancellation.Token.ThrowIfCancellationRequested();
                XDocument newer = XDocument.Load(RightPath);
                return XmlDiffer.CompareDocuments(older, newer, Threshold, Cancellation.Token);
            }
        }
    }
}
