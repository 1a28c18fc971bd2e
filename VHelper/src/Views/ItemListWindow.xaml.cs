/*
 * Shows a list of CountComparison2 rows in a grid under a heading, decides which columns appear
 * from two flags and from what the rows contain, and passes a double-clicked row to every
 * subscribed handler. The constructor loads the markup, binds keys and then calls Populate.
 * Populate can be called again later to reload the rows and decide every column afresh. Column
 * tests go through PredicateCache, whose static delegate fields are shared by all windows and
 * filled on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    public sealed partial class ItemListWindow : Window
    {
        /// <summary>
        /// Multicast handler list that stays null until the first AddActivatedHandler, which is why
        /// the double-click path invokes it with ?. so that nothing fails when no handler is
        /// subscribed.
        /// </summary>
        private Action<CountComparison2> activated;

        internal ItemListWindow(
            IList<CountComparison2> items,
            bool showBounds,
            string title,
            string heading,
            bool showFlags = false)
        {
            // InitializeComponent must run before Populate so that the named columns and
            // DescriptionText exist when Populate sets them.
            InitializeComponent();
            KeyboardShortcutBinder.BindKeyDown(this);
            Populate(items, showBounds, title, heading, showFlags);
        }

        internal void AddActivatedHandler(Action<CountComparison2> handler)
        {
            activated += handler;
        }

        internal void RemoveActivatedHandler(Action<CountComparison2> handler)
        {
            activated -= handler;
        }

        internal void Populate(
            IList<CountComparison2> items,
            bool showBounds,
            string title,
            string heading,
            bool showFlags)
        {
            Title = title;
            DescriptionText.Text = heading;

            // Each ?? creates the delegate from the shared instance once and stores it, so later
            // calls reuse that delegate. A null items list makes every one of these tests false,
            // which hides each column that depends on row content.
            bool hasPrimary = items != null && items.Any(PredicateCache.PrimaryPredicate ?? (PredicateCache.PrimaryPredicate = PredicateCache.Instance.IsPrimary));
            bool hasSecondary = items != null && items.Any(PredicateCache.SecondaryPredicate ?? (PredicateCache.SecondaryPredicate = PredicateCache.Instance.IsSecondary));
            FlagColumn.Visibility = showFlags ? Visibility.Visible : Visibility.Collapsed;
            // Example: showFlags false with showBounds true shows Primary, Bound and SecondBound
            // and collapses Secondary. With showFlags true the bound pair is always hidden, and
            // Primary and Secondary each appear only if some row passes their test.
            PrimaryColumn.Visibility = showFlags
                ? hasPrimary ? Visibility.Visible : Visibility.Collapsed
                : showBounds ? Visibility.Visible : Visibility.Collapsed;
            BoundColumn.Visibility = showBounds && !showFlags ? Visibility.Visible : Visibility.Collapsed;
            SecondBoundColumn.Visibility = BoundColumn.Visibility;
            SecondaryColumn.Visibility = showFlags
                ? hasSecondary ? Visibility.Visible : Visibility.Collapsed
                : !showBounds ? Visibility.Visible : Visibility.Collapsed;
            bool hasSummary = items != null && items.Any(PredicateCache.SummaryPredicate ?? (PredicateCache.SummaryPredicate = PredicateCache.Instance.HasSummary));
            // Summary columns appear whenever Secondary is visible, even if no row has a summary,
            // so this line must come after the Secondary assignment.
            SummaryColumn.Visibility = SecondaryColumn.Visibility == Visibility.Visible || hasSummary ? Visibility.Visible : Visibility.Collapsed;
            SecondSummaryColumn.Visibility = SummaryColumn.Visibility;
            DetailColumn.Visibility = items != null && items.Any(PredicateCache.DetailPredicate ?? (PredicateCache.DetailPredicate = PredicateCache.Instance.HasDetail))
                ? Visibility.Visible
                : Visibility.Collapsed;
            StatusColumn.Visibility = items != null && items.Any(PredicateCache.StatusPredicate ?? (PredicateCache.StatusPredicate = PredicateCache.Instance.HasStatus))
                ? Visibility.Visible
                : Visibility.Collapsed;
            SecondStatusColumn.Visibility = StatusColumn.Visibility;

            // Refresh after assigning the source so the view is rebuilt even when the same list
            // instance is passed in again.
            ItemsGrid.ItemsSource = items;
            ItemsGrid.Items.Refresh();
        }

        internal void SetHeaderText(string heading)
        {
            DescriptionText.Text = heading;
            ItemsGrid.Items.Refresh();
        }

        private void OnItemsGridMouseDoubleClick(object sender, MouseButtonEventArgs eventArgs)
        {
            DependencyObject source = eventArgs.OriginalSource as DependencyObject;
            // Walks from the clicked element up to its row container. A click on a header or on
            // empty space finds no row, so no handler runs and the event stays unhandled.
            DataGridRow row = ItemsControl.ContainerFromElement(ItemsGrid, source) as DataGridRow;
            if (row?.Item is CountComparison2 item)
            {
                activated?.Invoke(item);
                eventArgs.Handled = true;
            }
        }

        private sealed partial class PredicateCache
        {
            public static readonly PredicateCache Instance = new PredicateCache();
            public static Func<CountComparison2, bool> PrimaryPredicate;
            public static Func<CountComparison2, bool> SecondaryPredicate;
            public static Func<CountComparison2, bool> SummaryPredicate;
            public static Func<CountComparison2, bool> DetailPredicate;
            public static Func<CountComparison2, bool> StatusPredicate;
        }
    }
}
