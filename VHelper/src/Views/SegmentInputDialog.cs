/*
 * Shows one editable row per freeway segment, built from the segment list and an optional map of
 * factor sets keyed by segment index. It records each row's loaded values so that OK can tell
 * which edits touched them. On OK it commits grid edits, checks every row and turns the rows that
 * differ from the defaults into a new index-to-factor-set map. Callers read that map through
 * GetFlowData after the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class SegmentInputDialog : Window
    {
        /// <summary>
        /// Backing list for Rows and the grid, with one row per input segment in input order.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ObservableCollection<PathSegmentState> rows;
        /// <summary>
        /// Stays null until OK passes every check, so GetFlowData returns null after a cancel.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<int, FactorSet> flowData;

        public SegmentInputDialog(IList<SegmentLaneSet> segments, IReadOnlyDictionary<int, FactorSet> factors)
        {
            if (segments == null)
            {
                // Only the segment list is required; a null factors map just gives every row the
                // defaults.
                throw new ArgumentNullException(LocalizedStrings.GetString(1924634187));
            }
            InitializeComponent();
            rows = new ObservableCollection<PathSegmentState>();
            // The loop index is both the factors key and the row's OriginalSegmentIndex, so
            // results come back under the same keys they came in with.
            for (int index = 0; index < segments.Count; index++)
            {
                VHelper.FreewaySegment segment = segments[index].GetSegment();
                FactorSet factorSet = null;
                if (factors != null)
                {
                    factors.TryGetValue(index, out factorSet);
                }
                PathSegmentState row = new PathSegmentState
                {
                    OriginalSegmentIndex = index,
                    PathNumber = index + 1,
                    LinkID = segment.LinkID,
                    SegmentType = segment.SegmentType.ToString()
                };
                // A segment with no factor set shows 100%: a missing scale becomes 1, then is
                // multiplied by 100.
                row.DemandPercent = (factorSet?.GetPrimaryScale() ?? 1d) * 100d;
                row.CapacityPercent = (factorSet?.GetSecondaryScale() ?? 1d) * 100d;
                row.QueueDensity = factorSet?.GetOptionalFactor();
                // The Set calls keep the loaded per-path data and base values, which Ok_Click
                // compares against to decide what to carry over.
                row.SetDemandByPath(factorSet?.GetPrimaryFactors());
                row.SetQueueCapacityLimit(factorSet?.GetOptionalFactor());
                row.SetCapacityByPath(factorSet?.GetSecondaryFactors());
                row.SetBaseCapacity((factorSet?.GetSecondaryScale() ?? 1d) * 100d);
                Rows.Add(row);
            }
            // Binding to this window lets the grid's ItemsSource="{Binding Rows}" resolve.
            DataContext = this;
        }

        public ObservableCollection<PathSegmentState> Rows => rows;

        public Dictionary<int, FactorSet> GetFlowData()
        {
            return flowData;
        }

        private void SetFlowData(Dictionary<int, FactorSet> value)
        {
            flowData = value;
        }

        private void RevertSelected_Click(object sender, RoutedEventArgs e)
        {
            // Copies the selection into a list before the loop, so each row is reset from a fixed
            // set.
            foreach (PathSegmentState row in segmentGrid.SelectedItems.Cast<PathSegmentState>().ToList())
            {
                row.ResetPercentages();
            }
        }

        private void RevertAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (PathSegmentState row in Rows)
            {
                row.ResetPercentages();
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Commits the cell first and then the row; if either fails, the warning appears and
            // the dialog stays open with nothing built.
            bool cellCommitted = segmentGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            bool rowCommitted = segmentGrid.CommitEdit(DataGridEditingUnit.Row, true);
            if (!cellCommitted || !rowCommitted)
            {
                MessageBox.Show(LocalizedStrings.GetString(1924634556), LocalizedStrings.GetString(1924634609), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                foreach (PathSegmentState row in Rows)
                {
                    // Percentages may be 0 but not negative, NaN or infinite; the first bad row
                    // stops the check.
                    if (!IsNonNegativeFinite(row.DemandPercent) || !IsNonNegativeFinite(row.CapacityPercent))
                    {
                        MessageBox.Show(LocalizedStrings.GetString(1924634589) + string.Format(LocalizedStrings.GetString(1924634409), row.LinkID), LocalizedStrings.GetString(1924634609), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // An empty queue density is allowed; a given value must be finite and strictly
                    // above 0, so 0 is rejected here even though 0% is accepted for the
                    // percentages.
                    bool invalidQueueDensity;
                    if (row.QueueDensity.HasValue)
                    {
                        if (IsNonNegativeFinite(row.QueueDensity.Value))
                        {
                            invalidQueueDensity = row.QueueDensity.Value <= 0d;
                        }
                        else
                        {
                            invalidQueueDensity = true;
                        }
                    }
                    else
                    {
                        invalidQueueDensity = false;
                    }
                    if (invalidQueueDensity)
                    {
                        MessageBox.Show(string.Format(LocalizedStrings.GetString(1924634481), row.LinkID) + LocalizedStrings.GetString(1924634797), LocalizedStrings.GetString(1924634609), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }
                Dictionary<int, FactorSet> result = new Dictionary<int, FactorSet>();
                foreach (PathSegmentState row in Rows)
                {
                    double demandRatio = row.DemandPercent / 100d;
                    double capacityRatio = row.CapacityPercent / 100d;
                    // Per-path demand is kept only while queue density still equals the loaded
                    // limit. Both can also be null. Any change to the density drops the per-path
                    // map.
                    Dictionary<int, double> demandByPath = Nullable.Equals(row.QueueDensity, row.GetQueueCapacityLimit()) ? row.GetDemandByPath() : null;
                    // Per-path capacity survives only if the capacity percent is within 1e-06 of
                    // its loaded base value.
                    Dictionary<int, double> capacityByPath = FloatingPointExtensions.IsNearInclusive(row.CapacityPercent, row.GetBaseCapacity(), 1e-06, false) ? row.GetCapacityByPath() : null;
                    // For example, a row at 100% demand, 100% capacity, no queue density and no
                    // per-path data is left out, so its index is absent from the result.
                    bool isDefault = FloatingPointExtensions.IsNearInclusive(demandRatio, 1d, 1e-06, false) && FloatingPointExtensions.IsNearInclusive(capacityRatio, 1d, 1e-06, false) && row.QueueDensity == null && (demandByPath == null || demandByPath.Count == 0) && (capacityByPath == null || capacityByPath.Count == 0);
                    if (isDefault)
                    {
                        continue;
                    }
                    FactorSet factorSet = new FactorSet();
                    // Percentages are stored as ratios: 80 in the grid becomes 0.8.
                    factorSet.SetPrimaryScale(demandRatio);
                    factorSet.SetSecondaryScale(capacityRatio);
                    factorSet.SetOptionalFactor(row.QueueDensity);
                    factorSet.SetPrimaryFactors(demandByPath);
                    factorSet.SetSecondaryFactors(capacityByPath);
                    result[row.OriginalSegmentIndex] = factorSet;
                }
                SetFlowData(result);
                DialogResult = true;
            }
        }

        private static bool IsNonNegativeFinite(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0d;
        }
    }
}
