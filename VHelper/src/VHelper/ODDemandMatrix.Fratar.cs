/*
 * Balances an origin-destination demand matrix so that its row and column sums reach given
 * targets, by repeatedly scaling rows and then columns in proportion (the Fratar method). The
 * instance keeps 1-based arrays whose row 0 and column 0 hold the current column and row totals.
 * Fratar() scales those arrays in place for a fixed number of passes. RunFratar copies them into
 * zero-based working arrays and checks the inputs and options. It then masks infeasible cells and
 * derives targets for the cells that may change, tests with a maximum-flow bound whether the
 * targets can be met, and iterates until every margin is within tolerance.
 */
using System;

namespace VHelper
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Cells are addressed from 1 to NumZones on both axes; index 0 of the demand grid holds totals
    /// filled in by SumRow and SumColumn.
    /// </summary>
    internal class ODDemandMatrix
    {
        /// <summary>
        /// Totals of RowTarget and ColumnTarget; refreshed only by UpdateSum.
        /// </summary>
        public double RowTargetSum { get; set; } = 0;
        public double ColumnTargetSum { get; set; } = 0;

        /// <summary>
        /// Set by UpdateSum to whether the two target totals agree within 1e-10; Fratar() reads it
        /// to decide whether to prompt.
        /// </summary>
        public bool RowSumMatchColSum { get; set; } = true;

        /// <summary>
        /// Once the user accepts the mismatch prompt in Fratar(), this stays true so later calls
        /// skip the prompt until Init resets it.
        /// </summary>
        public bool ReportedInOutNoMatch { get; set; } = false;

        /// <summary>
        /// Defaults give a 4-zone matrix with 500 passes; all arrays are allocated by Init.
        /// </summary>
        public ODDemandMatrix(int num_zones = 4, int maxIters = 500)
        {
            Init(num_zones, maxIters);
        }

        public int NumZones { get; set; }
        /// <summary>
        /// Sized (NumZones+1) by (NumZones+1): Demand[i,0] receives row i's total from SumRow and
        /// Demand[0,j] receives column j's total from SumColumn; Demand[0,0] is not written here.
        /// </summary>
        public double[,] Demand { get; set; }
        /// <summary>
        /// Per-row sum of only the cells whose FixDemand flag is false, written by SumRow and read
        /// by MatchRow; RunFratar does not use it.
        /// </summary>
        public double[] RowSum_Mutable { get; set; }
        public double[] ColSum_Mutable { get; set; }
        /// <summary>
        /// A true flag keeps a cell out of scaling in MatchRow and MatchColumn, and becomes a
        /// locked cell in RunFratar's working copy.
        /// </summary>
        public bool[,] FixDemand { get; set; }
        /// <summary>
        /// Per-cell cost on the same 1-based layout, set and read through SetCost and GetCost.
        /// </summary>
        public double[,] Cost { get; set; }
        /// <summary>
        /// Targets are 1-based like Demand; slot 0 is allocated but the balancing loops never read
        /// it.
        /// </summary>
        public double[] RowTarget { get; set; }
        public double[] ColumnTarget { get; set; }

        /// <summary>
        /// Number of passes Fratar() runs; RunFratar uses it only when no SolverSettings is passed
        /// in.
        /// </summary>
        public int MaxIters { get; set; }
        /// <summary>
        /// Adds up only cells 1..NumZones, so the totals stored in row 0 and column 0 are not
        /// counted twice.
        /// </summary>
        public double TotalValue
        {
            get
            {
                double total = 0;

                for (int i = 1; i <= NumZones; i++)
                {
                    for (int j = 1; j <= NumZones; j++)
                    {
                        total += Demand[i, j];
                    }
                }

                return total;
            }
        }

        /// <summary>
        /// Starts from 0, so a matrix whose cells are all zero or negative reports 0 rather than
        /// its true largest value.
        /// </summary>
        public double MaxValue
        {
            get
            {
                double total = 0;
                for (int i = 1; i <= NumZones; i++)
                {
                    for (int j = 1; j <= NumZones; j++)
                    {
                        total = total < Demand[i, j] ? Demand[i, j] : total;
                    }
                }

                return total;
            }
        }

        /// <summary>
        /// Reallocates every array, so any demand, cost, targets and fixed flags set earlier are
        /// lost; each axis gets one extra slot for the totals.
        /// </summary>
        public void Init(int num_zones = 4, int maxIters = 500)
        {
            NumZones = num_zones;
            MaxIters = maxIters;
            // Resets the prompt flags so that a freshly sized matrix will warn again about
            // mismatched targets.
            RowSumMatchColSum = true;
            RowTargetSum = 0;
            ColumnTargetSum = 0;
            ReportedInOutNoMatch = false;

            // all parameters are 1-base numbering
            // sum of row and column are added.
            Demand = new double[num_zones + 1, num_zones + 1];
            FixDemand = new bool[num_zones + 1, num_zones + 1];
            Cost = new double[num_zones + 1, num_zones + 1];

            // These hold per-row and per-column sums of the unfixed cells, filled by SumRow and
            // SumColumn.
            RowSum_Mutable = new double[num_zones + 1];
            ColSum_Mutable = new double[num_zones + 1];

            RowTarget = new double[num_zones + 1];
            ColumnTarget = new double[num_zones + 1];
        }

        /// <summary>
        /// Affects only Fratar() and the default SolverSettings that RunFratar builds when none is
        /// given.
        /// </summary>
        public void SetMaxIters(int n)
        {
            MaxIters = n;
        }

        /// <summary>
        /// Indices are 1-based; passing 0 writes into the totals stored in row 0 or column 0.
        /// </summary>
        public void SetDemand(int i, int j, double value)
        {
            Demand[i, j] = value;
        }


        public double GetDemand(int i, int j)
        {
            return Demand[i, j];
        }

        /// <summary>
        /// Same 1-based access as GetDemand/SetDemand; index 0 reaches the total slots.
        /// </summary>
        public double this[int index1, int index2]
        {
            get
            {
                return Demand[index1, index2];
            }
            set
            {
                Demand[index1, index2] = value;
            }
        }

        public void SetCost(int i, int j, double value)
        {
            Cost[i, j] = value;
        }

        public double GetCost(int i, int j)
        {
            return Cost[i, j];
        }

        public void SetRowTarget(int i, double value)
        {
            RowTarget[i] = value;
        }

        public void SetColumnTarget(int j, double value)
        {
            ColumnTarget[j] = value;
        }

        /// <summary>
        /// Must run after demand or targets change, because Fratar() relies on RowSumMatchColSum
        /// being current when it decides whether to prompt.
        /// </summary>
        public void UpdateSum()
        {
            SumRow();
            SumColumn();
            // Sums the whole array, including slot 0.
            RowTargetSum = RowTarget.Sum();
            ColumnTargetSum = ColumnTarget.Sum();
            // The check is absolute: targets of 1000 and 1000.0000001 differ by 1e-7, which is
            // more than 1e-10, so they count as a mismatch.
            RowSumMatchColSum = NumericExtensions.IsWithinTolerance(RowTargetSum, ColumnTargetSum, 1e-10, false);
        }

        /// <summary>
        /// MatchRow reads both the full total in Demand[i,0] and the unfixed-only total in
        /// RowSum_Mutable[i], so this must run right before it.
        /// </summary>
        public void SumRow()
        {
            // Rows i from 1 to NumZones (because row 0 may hold sum)
            for (int i = 1; i <= NumZones; i++)
            {
                double rowTotal = 0.0;
                double mutableTotal = 0.0; // sum of cells that are NOT fixed

                for (int j = 1; j <= NumZones; j++)
                {
                    rowTotal += Demand[i, j];

                    if (!FixDemand[i, j])
                        mutableTotal += Demand[i, j];
                }

                // Store row total back into the matrix
                Demand[i, 0] = rowTotal;

                // Store the mutable-only row sum to a separate array
                RowSum_Mutable[i] = mutableTotal;
            }
        }

        /// <summary>
        /// MatchColumn reads Demand[0,j] and ColSum_Mutable[j], so this must run after MatchRow and
        /// before MatchColumn; otherwise the column totals would still reflect the cells before the
        /// rows were scaled.
        /// </summary>
        public void SumColumn()
        {
            
            // Columns j from 1 to NumZones (because column 0 may hold sum)
            for (int j = 1; j <= NumZones; j++)
            {
                double colTotal = 0.0;
                double mutableTotal = 0.0; // sum of cells that are NOT fixed

                for (int i = 1; i <= NumZones; i++)
                {
                    colTotal += Demand[i, j];

                    if (!FixDemand[i, j])  // if cell is not fixed, count it
                        mutableTotal += Demand[i, j];
                }

                // Store total column sum in row 0
                Demand[0, j] = colTotal;

                // Store the mutable-only column sum in a separate array
                ColSum_Mutable[j] = mutableTotal;
            }
        }

        /// <summary>
        /// Scales each row's unfixed cells so the row total hits RowTarget[i] while fixed cells
        /// keep their value. Example: fixed cells sum to 5, unfixed cells sum to 10, target 25, so
        /// remainTarget is 20 and each unfixed cell doubles. Demand[i,0] is not refreshed
        /// afterwards.
        /// </summary>
        public void MatchRow()
        {
            // Iterate over each row i (1..NumZones).
            for (int i = 1; i <= NumZones; i++)
            {
                // 1) Compute how much the fixed cells in this row already sum to.
                double rowFixSum = Demand[i, 0] - RowSum_Mutable[i];

                // 2) We want the row to equal RowTarget[i], so the mutable cells
                //    only need to sum to the "remaining" portion. If negative,
                //    clamp to 0.
                double remainTarget = Math.Max(0, RowTarget[i] - rowFixSum);

                // 3) Adjust all mutable cells in row i by the ratio:
                //       (remainTarget / RowSum_Mutable[i])
                //    So if remainTarget=27 and RowSum_Mutable[i]=23, each mutable cell
                //    is scaled by 27/23 = ~1.1739.
                for (int j = 1; j <= NumZones; j++)
                {
                    // A row whose unfixed cells are all zero cannot be scaled, so it keeps its
                    // current total even if that misses the target.
                    if (RowSum_Mutable[i] != 0 && !FixDemand[i, j])
                    {
                        // When remainTarget is 0, which happens whenever the fixed cells alone
                        // reach or pass the target, every unfixed cell in the row becomes 0.
                        Demand[i, j] *= (remainTarget / RowSum_Mutable[i]);
                    }
                    // If FixDemand[i,j] == true, skip it entirely.
                }
            }
        }

        /// <summary>
        /// Rows and columns are for the matrix without sum
        /// so we use index from 1 to NumZones
        /// </summary>
        public void MatchColumn()
        {
            // For each column j in [1..NumZones]
            for (int j = 1; j <= NumZones; j++)
            {
                // 1) The column sum FIXED cells in column j
                //    total column sum: Demand[0, j]
                //    mutable column sum: ColSum_Mutable[j]
                //    So the difference is how much the FIXED cells sum to:
                double colFixSum = Demand[0, j] - ColSum_Mutable[j];

                // 2) To meet the user’s column target, the mutable cells
                //    must sum to (targetForColumn - colFixSum).  If negative, clamp to 0.
                double remainTarget = Math.Max(0, ColumnTarget[j] - colFixSum);

                // 3) For each row i in [1..NumZones], if the mutable sum > 0 and cell is not fixed,
                //    multiply by (remainTarget / ColSum_Mutable[j])
                for (int i = 1; i <= NumZones; i++)
                {
                    // As with rows, a column with no unfixed demand is left as it is; a clamped
                    // remainTarget of 0 zeroes its unfixed cells.
                    if (ColSum_Mutable[j] != 0 && !FixDemand[i, j])
                    {
                        Demand[i, j] *= (remainTarget / ColSum_Mutable[j]);
                    }
                    // else, skip
                }
            }
        }

        // factory, boundary validation, and Fratar execution
        public static ODDemandMatrix CreateFromZeroBasedGrid(LabeledMatrix matrixData)
        {
            // Maps the grid's distances to demand values, its lower bounds to row targets, its
            // upper bounds to column targets and its adjacency to locked cells; both bound sets
            // must be present.
            if (matrixData == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114400166));
            }

            if (!matrixData.HasLowerBounds() || !matrixData.HasUpperBounds())
            {
                throw new ArgumentException(StringTable.Lookup(114400171), StringTable.Lookup(114400232));
            }

            return CreateFromZeroBasedGrid(
                matrixData.CloneDistances(),
                matrixData.ToLowerBoundArray(),
                matrixData.ToUpperBoundArray(),
                matrixData.CloneAdjacency());
        }

        /// <summary>
        /// Builds a 1-based matrix from zero-based inputs: values must be square, and both target
        /// arrays and any lock grid must match its size. A null lock grid leaves every cell
        /// unlocked.
        /// </summary>
        public static ODDemandMatrix CreateFromZeroBasedGrid(double[,] values, double[] rowTargets,
            double[] columnTargets, bool[,] lockedCells = null)
        {
            if (values == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114400253));
            }

            if (rowTargets == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114400194));
            }

            if (columnTargets == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114400215));
            }

            // The first dimension of values sets the zone count; an empty grid yields a matrix
            // with zero zones.
            int zoneCount = values.GetLength(0);
            if (values.GetLength(1) != zoneCount)
            {
                throw new ArgumentException(StringTable.Lookup(114400220), StringTable.Lookup(114400056));
            }

            if (rowTargets.Length != zoneCount)
            {
                throw new ArgumentException(StringTable.Lookup(114400013), StringTable.Lookup(114400120));
            }

            if (columnTargets.Length != zoneCount)
            {
                throw new ArgumentException(StringTable.Lookup(114400077), StringTable.Lookup(114400389));
            }

            // The lock grid is optional, but when given it must be exactly zoneCount by zoneCount.
            if (lockedCells != null && (lockedCells.GetLength(0) != zoneCount || lockedCells.GetLength(1) != zoneCount))
            {
                throw new ArgumentException(StringTable.Lookup(114400394), StringTable.Lookup(114400463));
            }

            // maxIters keeps its default of 500, since only the zone count is passed.
            ODDemandMatrix matrix = new(zoneCount);
            for (int row = 0; row < zoneCount; row++)
            {
                matrix.RowTarget[row + 1] = rowTargets[row];
                for (int column = 0; column < zoneCount; column++)
                {
                    matrix.Demand[row + 1, column + 1] = values[row, column];
                    // Zero-based cell (r,c) lands at (r+1,c+1), which leaves row 0 and column 0
                    // free for the totals.
                    matrix.FixDemand[row + 1, column + 1] = lockedCells != null && lockedCells[row, column];
                }
            }

            for (int column = 0; column < zoneCount; column++)
            {
                matrix.ColumnTarget[column + 1] = columnTargets[column];
            }

            // Fills the total slots, RowTargetSum, ColumnTargetSum and RowSumMatchColSum so the
            // new matrix is ready for Fratar().
            matrix.UpdateSum();
            return matrix;
        }

        // external 1-based demand matrices, zero-based masks, solver control, and result reporting are established here
        public FratarResult RunFratar(bool[,] feasibleCells, SolverSettings options = null,
            System.Threading.CancellationToken cancellationToken = default,
            IProgress<GridSpec> progress = null)
        {
            // Without caller options the iteration cap comes from MaxIters; with caller options,
            // MaxIters is ignored.
            if (options == null)
            {
                options = new SolverSettings();
                options.SetMaxIterations(MaxIters);
            }

            // Invalid options and a wrongly sized mask throw exceptions. Problems with the data
            // itself are instead collected as errors on the returned result.
            ValidateFratarOptions(options);
            ValidateFeasibilityDimensions(feasibleCells);

            int zoneCount = NumZones;
            // Zero-based working copies; scaling, masking and locking act on these, so Demand,
            // FixDemand and the targets on this instance keep their values.
            double[,] values = new double[zoneCount, zoneCount];
            bool[,] lockedCells = new bool[zoneCount, zoneCount];
            double[] rowTargets = new double[zoneCount];
            double[] columnTargets = new double[zoneCount];
            FratarResult result = new FratarResult();
            // The working values array is passed to the result up front, before it is filled and
            // scaled.
            result.SetValues(values);

            for (int row = 0; row < zoneCount; row++)
            {
                rowTargets[row] = RowTarget[row + 1];
                for (int column = 0; column < zoneCount; column++)
                {
                    values[row, column] = Demand[row + 1, column + 1];
                    lockedCells[row, column] = FixDemand[row + 1, column + 1];
                }
            }

            for (int column = 0; column < zoneCount; column++)
            {
                columnTargets[column] = ColumnTarget[column + 1];
            }

            // The original targets are recorded as clones so that the later in-place column
            // rescaling does not alter them; the adjusted column targets start equal to the
            // originals.
            result.SetRowTargets((double[])rowTargets.Clone());
            result.SetColumnTargets((double[])columnTargets.Clone());
            result.SetAdjustedColumnTargets((double[])columnTargets.Clone());
            // Every negative, NaN or infinite target or cell adds an error, and the run stops
            // before any value is changed if the result is then invalid.
            ValidateFratarValues(values, lockedCells, feasibleCells, rowTargets, columnTargets, result);
            if (!result.IsValid)
            {
                return result;
            }

            result.SetRowTargetTotal(rowTargets.Sum());
            result.SetColumnTargetTotal(columnTargets.Sum());
            // Allowed gap uses the larger total. Example: row total 1000, column total 990,
            // tolerance 0.001, step size 0.01 gives an allowed gap of max(0.01, 1.0) = 1.0, and
            // the gap of 10 exceeds it.
            double allowedSetupGap = GetAllowedError(Math.Max(result.GetRowTargetTotal(), result.GetColumnTargetTotal()), options);
            if (Math.Abs(result.GetRowTargetTotal() - result.GetColumnTargetTotal()) > allowedSetupGap)
            {
                // With the verbose option off, a target-total mismatch is reported as an error and
                // the run ends.
                if (!options.GetVerbose())
                {
                    result.GetErrors().Add(string.Format(StringTable.Lookup(114400468), result.GetRowTargetTotal(), result.GetColumnTargetTotal(), result.GetRowTargetTotal() - result.GetColumnTargetTotal()));
                    return result;
                }

                // A zero column total cannot be rescaled to the row total, because the ratio would
                // divide by zero.
                if (result.GetColumnTargetTotal() <= 0d)
                {
                    result.GetErrors().Add(StringTable.Lookup(114400709));
                    return result;
                }

                // Column targets are scaled to the row total's level. In the example above the
                // factor is 1000/990 ≈ 1.0101, so each column target rises by about 1%.
                result.SetScaleFactor(result.GetRowTargetTotal() / result.GetColumnTargetTotal());
                for (int column = 0; column < zoneCount; column++)
                {
                    columnTargets[column] *= result.GetScaleFactor();
                }

                result.SetColumnTargetsScaled(true);
                result.Warnings.Add(StringTable.Lookup(114400624));
            }

            // Recorded again here, so the adjusted targets reflect any rescaling; before this
            // point they equal the originals.
            result.SetAdjustedColumnTargets((double[])columnTargets.Clone());
            result.SetAdjustedColumnTargetTotal(columnTargets.Sum());
            // Masking runs before the mutable targets are derived, so masked cells count as fixed
            // cells worth zero.
            ApplyFeasibilityMask(values, lockedCells, feasibleCells, result);
            double[] mutableRowTargets = new double[zoneCount];
            double[] mutableColumnTargets = new double[zoneCount];
            // Derived targets are the amounts the unlocked, feasible cells must supply after fixed
            // cells are taken off each row and column.
            CalculateMutableTargets(values, lockedCells, rowTargets, columnTargets, mutableRowTargets, mutableColumnTargets, options, result);
            if (!result.IsValid)
            {
                return result;
            }

            // Marks the cells able to carry demand, then checks that each positive target has such
            // a cell and that the cells together can carry all the required flow.
            bool[,] support = BuildMutableSupport(values, lockedCells, feasibleCells, mutableRowTargets, mutableColumnTargets, options);
            ValidateTargetSupport(mutableRowTargets, mutableColumnTargets, support, options, result);
            if (!result.IsValid)
            {
                return result;
            }

            // Proportional scaling can never raise a zero cell, so supported zero cells get a
            // small seed value when the gap tolerance is positive.
            SeedFeasibleZeroCells(values, lockedCells, feasibleCells, mutableRowTargets, mutableColumnTargets, options, result);
            if (result.GetSeededCellCount() > 0)
            {
                result.Warnings.Add(result.GetSeededCellCount().ToString() + StringTable.Lookup(114400906));
            }

            // Checked before any scaling, so input that already meets every target returns as
            // converged without running an iteration.
            bool solved = CalculateMarginErrors(values, rowTargets, columnTargets, options, result);
            if (solved)
            {
                result.SetConverged(true);
                return result;
            }

            int majorIteration;
            // Each major iteration does one row pass and then one column pass; the margins are
            // measured after the column pass.
            for (majorIteration = 1; majorIteration <= options.GetMaxIterations(); majorIteration++)
            {
                // Cancellation is checked only at the start of an iteration, so a running pass
                // always completes; Iterations then counts the completed passes.
                if (cancellationToken.IsCancellationRequested)
                {
                    result.SetCancelled(true);
                    // The iteration count records only completed passes, so a request seen at the
                    // start of iteration 5 records 4.
                    result.SetIterations(majorIteration - 1);
                    return result;
                }

                // The rows are scaled first, which throws the column sums off. The column pass
                // then fixes the columns and throws the rows off slightly again, so the two passes
                // are repeated until both sides settle.
                ScaleMutableRows(values, lockedCells, feasibleCells, mutableRowTargets);
                ScaleMutableColumns(values, lockedCells, feasibleCells, mutableColumnTargets);
                result.SetIterations(majorIteration);
                bool isSolved = CalculateMarginErrors(values, rowTargets, columnTargets, options, result);
                // With a report interval of 10, progress is reported at iterations 1, 10, 20 and
                // so on, and also on the iteration that converges.
                bool shouldReport = progress != null &&
                    (isSolved || majorIteration == 1 || majorIteration % options.GetReportInterval() == 0);

                if (shouldReport)
                {
                    progress!.Report(new GridSpec(majorIteration, options.GetMaxIterations(),
                        result.GetMaxRowError(), result.GetMaxColumnError()));
                }

                if (isSolved)
                {
                    result.SetConverged(true);
                    return result;
                }
            }

            // Hitting the iteration cap leaves Converged unset and adds a warning; the partly
            // balanced values remain available on the result.
            result.Warnings.Add(StringTable.Lookup(114400978));
            return result;
        }

        /// <summary>
        /// Public Fratar inputs use matrix objects and external 1-based cells. Boundary validation checks the
        /// solver options before solver work modifies any mutable arrays.
        /// </summary>
        private static void ValidateFratarOptions(SolverSettings options)
        {
            // A tolerance and step size of zero are accepted; with both at zero, GetAllowedError
            // returns 0 and only exact matches count as solved.
            if (options.GetMaxIterations() <= 0)
            {
                throw new ArgumentOutOfRangeException(StringTable.Lookup(114400886));
            }

            // NaN is tested separately because it fails every comparison, so the negative check
            // alone would not reject it.
            if (options.GetTolerance() < 0 || double.IsNaN(options.GetTolerance()) || double.IsInfinity(options.GetTolerance()))
            {
                throw new ArgumentOutOfRangeException(StringTable.Lookup(114400834));
            }

            if (options.GetStepSize() < 0 || double.IsNaN(options.GetStepSize()) || double.IsInfinity(options.GetStepSize()))
            {
                throw new ArgumentOutOfRangeException(StringTable.Lookup(114400858));
            }

            if (options.GetGapTolerance() < 0 || double.IsNaN(options.GetGapTolerance()) || double.IsInfinity(options.GetGapTolerance()))
            {
                throw new ArgumentOutOfRangeException(StringTable.Lookup(114401202));
            }

            if (options.GetReportInterval() <= 0)
            {
                throw new ArgumentOutOfRangeException(StringTable.Lookup(114401163));
            }
        }

        /// <summary>
        /// The mask is zero-based and must be NumZones by NumZones; a true entry means the cell may
        /// hold demand.
        /// </summary>
        private void ValidateFeasibilityDimensions(bool[,] feasibleCells)
        {
            if (feasibleCells == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114401252));
            }

            // Both dimensions are checked, so a mask with the right number of rows but too few
            // columns is rejected.
            if (feasibleCells.GetLength(0) != NumZones || feasibleCells.GetLength(1) != NumZones)
            {
                throw new ArgumentException(StringTable.Lookup(114401257), StringTable.Lookup(114401079));
            }
        }

        /// <summary>
        /// Collects every bad entry instead of stopping at the first; positions are reported
        /// 1-based to match the matrix's own numbering.
        /// </summary>
        private static void ValidateFratarValues(double[,] values, bool[,] fixedCells, bool[,] feasibleCells,
            double[] rowTargets, double[] columnTargets, FratarResult result)
        {
            for (int row = 0; row < rowTargets.Length; row++)
            {
                if (!IsFiniteNonNegative(rowTargets[row]))
                {
                    result.GetErrors().Add(StringTable.Lookup(114401084) + (row + 1).ToString() + StringTable.Lookup(114401047));
                }
            }

            for (int column = 0; column < columnTargets.Length; column++)
            {
                if (!IsFiniteNonNegative(columnTargets[column]))
                {
                    result.GetErrors().Add(StringTable.Lookup(114401145) + (column + 1).ToString() + StringTable.Lookup(114401047));
                }
            }

            for (int row = 0; row < values.GetLength(0); row++)
            {
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (!IsFiniteNonNegative(values[row, column]))
                    {
                        result.GetErrors().Add(StringTable.Lookup(114401119) + (row + 1).ToString() + StringTable.Lookup(114397367) + (column + 1).ToString() + StringTable.Lookup(114401047));
                    }
                }
            }
        }

        /// <summary>
        /// Rejects negatives, NaN and both infinities; zero is allowed.
        /// </summary>
        private static bool IsFiniteNonNegative(double value)
        {
            return value >= 0 && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// A cell that is not feasible has its demand added to the masked total, is set to zero and
        /// is locked in the working copy so no scaling pass can refill it.
        /// </summary>
        private static void ApplyFeasibilityMask(double[,] values, bool[,] fixedCells, bool[,] feasibleCells,
            FratarResult result)
        {
            for (int row = 0; row < values.GetLength(0); row++)
            {
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (feasibleCells[row, column])
                    {
                        continue;
                    }

                    // The masked total grows cell by cell, so the warning below fires only if some
                    // positive demand was removed.
                    result.SetMaskedDemand(result.GetMaskedDemand() + values[row, column]);
                    values[row, column] = 0;
                    fixedCells[row, column] = true;
                }
            }

            if (result.GetMaskedDemand() > 0)
            {
                result.Warnings.Add(StringTable.Lookup(114397319));
            }
        }

        /// <summary>
        /// Mutable target = target − sum of locked cells. Example: target 50, tolerance 0.01, step
        /// size 0.001 gives an allowed error of 0.5. Locked cells summing to 52 give −2, which is
        /// an error; locked cells summing to 50.3 give −0.3, which is clamped to 0.
        /// </summary>
        private static void CalculateMutableTargets(double[,] values, bool[,] fixedCells,
            double[] rowTargets, double[] columnTargets, double[] mutableRowTargets,
            double[] mutableColumnTargets, SolverSettings options, FratarResult result)
        {
            for (int row = 0; row < values.GetLength(0); row++)
            {
                double fixedRowSum = 0d;
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (fixedCells[row, column])
                    {
                        fixedRowSum += values[row, column];
                    }
                }

                // Column targets arrive here already rescaled, so fixed column sums are taken from
                // the scaled targets.
                mutableRowTargets[row] = rowTargets[row] - fixedRowSum;
                // A shortfall within the allowance is treated as rounding and clamped; anything
                // larger means the locked cells alone exceed the target.
                if (mutableRowTargets[row] < -GetAllowedError(rowTargets[row], options))
                {
                    result.GetErrors().Add(StringTable.Lookup(114397401) + (row + 1).ToString() + StringTable.Lookup(114315568));
                }
                else if (mutableRowTargets[row] < 0)
                {
                    mutableRowTargets[row] = 0;
                }
            }

            for (int column = 0; column < values.GetLength(1); column++)
            {
                double fixedColumnSum = 0d;
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    if (fixedCells[row, column])
                    {
                        fixedColumnSum += values[row, column];
                    }
                }

                mutableColumnTargets[column] = columnTargets[column] - fixedColumnSum;
                if (mutableColumnTargets[column] < -GetAllowedError(columnTargets[column], options))
                {
                    result.GetErrors().Add(StringTable.Lookup(114397198) + (column + 1).ToString() + StringTable.Lookup(114315568));
                }
                else if (mutableColumnTargets[column] < 0)
                {
                    mutableColumnTargets[column] = 0;
                }
            }
        }

        /// <summary>
        /// A cell counts as support only if both its row and column still need positive flow, it is
        /// feasible and unlocked, and it either holds demand or will be seeded. This matches the
        /// conditions SeedFeasibleZeroCells applies.
        /// </summary>
        private static bool[,] BuildMutableSupport(double[,] values, bool[,] fixedCells, bool[,] feasibleCells,
            double[] mutableRowTargets, double[] mutableColumnTargets, SolverSettings options)
        {
            int zoneCount = values.GetLength(0);
            bool[,] support = new bool[zoneCount, zoneCount];
            for (int row = 0; row < zoneCount; row++)
            {
                if (mutableRowTargets[row] <= 0)
                {
                    continue;
                }

                for (int column = 0; column < zoneCount; column++)
                {
                    // A zero cell counts only when the gap tolerance is positive, because only
                    // then does seeding give scaling something to multiply.
                    support[row, column] = mutableColumnTargets[column] > 0
                        && feasibleCells[row, column]
                        && !fixedCells[row, column]
                        && (values[row, column] > 0 || options.GetGapTolerance() > 0);
                }
            }

            return support;
        }

        /// <summary>
        /// First confirms that each row and column still needing flow has at least one support
        /// cell, then compares the total required flow with the maximum flow the support allows.
        /// </summary>
        private static void ValidateTargetSupport(double[] mutableRowTargets, double[] mutableColumnTargets,
            bool[,] support, SolverSettings options, FratarResult result)
        {
            int zoneCount = mutableRowTargets.Length;
            for (int row = 0; row < zoneCount; row++)
            {
                if (mutableRowTargets[row] <= 0)
                {
                    continue;
                }

                bool hasSupport = false;
                for (int column = 0; column < zoneCount; column++)
                {
                    if (support[row, column])
                    {
                        hasSupport = true;
                        break;
                    }
                }

                if (!hasSupport)
                {
                    result.GetErrors().Add(StringTable.Lookup(114401084) + (row + 1).ToString() + StringTable.Lookup(114397310));
                }
            }

            for (int column = 0; column < zoneCount; column++)
            {
                if (mutableColumnTargets[column] <= 0)
                {
                    continue;
                }

                bool hasSupport = false;
                for (int row = 0; row < zoneCount; row++)
                {
                    if (support[row, column])
                    {
                        hasSupport = true;
                        break;
                    }
                }

                if (!hasSupport)
                {
                    result.GetErrors().Add(StringTable.Lookup(114401145) + (column + 1).ToString() + StringTable.Lookup(114397615));
                }
            }

            // The flow check is skipped once a row or column without support is found, because
            // those errors already make the run fail.
            if (!result.IsValid)
            {
                return;
            }

            // Required flow is the sum of the row-side mutable targets; a shortfall larger than
            // the allowed error means no placement on the support cells can meet all targets.
            double requiredFlow = mutableRowTargets.Sum();
            double maximumSupportedFlow = GetMaximumSupportedFlow(mutableRowTargets, mutableColumnTargets, support);
            if (requiredFlow - maximumSupportedFlow > GetAllowedError(requiredFlow, options))
            {
                result.GetErrors().Add(StringTable.Lookup(114397589) + maximumSupportedFlow.ToString(StringTable.Lookup(114353264)) + StringTable.Lookup(114344663) + requiredFlow.ToString(StringTable.Lookup(114353264)) + StringTable.Lookup(114397648));
            }
        }

        /// <summary>
        /// Models the problem as a bipartite flow network: the source feeds each row up to its
        /// target, each supported cell links a row to a column, and each column drains to the sink
        /// up to its target. The result is the largest total the support can carry.
        /// </summary>
        private static double GetMaximumSupportedFlow(double[] rowTargets, double[] columnTargets, bool[,] support)
        {
            int zoneCount = rowTargets.Length;
            // Nodes 0..n−1 are rows and n..2n−1 are columns, followed by the source and the sink.
            // For n = 3 there are 8 nodes, the source is 6 and the sink is 7.
            int nodeCount = zoneCount * 2 + 2;
            int source = nodeCount - 2;
            int sink = nodeCount - 1;
            double requiredFlow = rowTargets.Sum();
            double[,] residual = new double[nodeCount, nodeCount];
            for (int row = 0; row < zoneCount; row++)
            {
                residual[source, row] = rowTargets[row];
            }

            for (int column = 0; column < zoneCount; column++)
            {
                int columnNode = zoneCount + column;
                residual[columnNode, sink] = columnTargets[column];
                for (int row = 0; row < zoneCount; row++)
                {
                    if (support[row, column])
                    {
                        // Row-to-column capacity is set to the whole required flow, so these edges
                        // never bind; only the row and column targets limit the flow.
                        residual[row, columnNode] = requiredFlow;
                    }
                }
            }

            double maximumFlow = 0d;
            int[] parent = new int[nodeCount];
            // Repeats breadth-first augmenting-path searches until none reaches the sink; each
            // path adds its bottleneck capacity to the total.
            while (TryFindAugmentingPath(residual, source, sink, parent))
            {
                // The bottleneck is the smallest residual capacity along the parent chain from the
                // sink back to the source.
                double augmentation = double.MaxValue;
                for (int node = sink; node != source; node = parent[node])
                {
                    augmentation = Math.Min(augmentation, residual[parent[node], node]);
                }

                for (int node = sink; node != source; node = parent[node])
                {
                    int previousNode = parent[node];
                    residual[previousNode, node] -= augmentation;
                    // Adding the reverse capacity lets later paths undo flow sent along this edge.
                    residual[node, previousNode] += augmentation;
                }

                maximumFlow += augmentation;
            }

            return maximumFlow;
        }

        /// <summary>
        /// Breadth-first search over a dense capacity matrix. It fills parent so that following
        /// parent[] from the sink leads back to the source, and returns whether the sink was
        /// reached.
        /// </summary>
        private static bool TryFindAugmentingPath(double[,] residual, int source, int sink, int[] parent)
        {
            int nodeCount = residual.GetLength(0);
            bool[] visited = new bool[nodeCount];
            Queue<int> queue = new Queue<int>();
            // Every parent is reset to −1 first, so entries left from an earlier search cannot
            // form a false path.
            for (int node = 0; node < parent.Length; node++)
            {
                parent[node] = -1;
            }

            visited[source] = true;
            queue.Enqueue(source);
            while (queue.Count > 0)
            {
                int current = queue.Dequeue();
                for (int next = 0; next < nodeCount; next++)
                {
                    // Capacities at or below 1e-12 count as used up, so that floating-point
                    // residue cannot keep producing paths that add almost nothing.
                    if (visited[next] || residual[current, next] <= 1e-12)
                    {
                        continue;
                    }

                    parent[next] = current;
                    visited[next] = true;
                    // Returns as soon as the sink is labelled, which is enough to trace one
                    // shortest path.
                    if (next == sink)
                    {
                        return true;
                    }

                    queue.Enqueue(next);
                }
            }

            return false;
        }

        /// <summary>
        /// Gives each supported zero cell the gap tolerance as a starting value so that
        /// multiplicative scaling can grow it; each such cell is counted on the result.
        /// </summary>
        private static void SeedFeasibleZeroCells(double[,] values, bool[,] fixedCells, bool[,] feasibleCells,
            double[] mutableRowTargets, double[] mutableColumnTargets, SolverSettings options, FratarResult result)
        {
            // Without a positive gap tolerance nothing is seeded, which matches
            // BuildMutableSupport ignoring zero cells in that case.
            if (options.GetGapTolerance() <= 0)
            {
                return;
            }

            for (int row = 0; row < values.GetLength(0); row++)
            {
                if (mutableRowTargets[row] <= 0)
                {
                    continue;
                }

                for (int column = 0; column < values.GetLength(1); column++)
                {
                    // Locked, infeasible and already positive cells are skipped, as are cells
                    // whose row or column needs no more flow.
                    if (mutableColumnTargets[column] <= 0 || fixedCells[row, column] || !feasibleCells[row, column] || values[row, column] > 0)
                    {
                        continue;
                    }

                    // Every seeded cell gets the same value, the gap tolerance; the scaling passes
                    // then resize it.
                    values[row, column] = options.GetGapTolerance();
                    result.SetSeededCellCount(result.GetSeededCellCount() + 1);
                }
            }
        }

        /// <summary>
        /// Scales mutable rows independently, even if this temporarily disturbs the column totals.
        /// Zero-target rows are zeroed.
        /// </summary>
        private static void ScaleMutableRows(double[,] values, bool[,] fixedCells, bool[,] feasibleCells,
            double[] mutableTargets)
        {
            // Each row's feasible unlocked cells are multiplied by mutableTarget / mutableSum.
            // Example: target 40 and cells of 10 and 10 give a factor of 2, making them 20 and 20.
            for (int row = 0; row < values.GetLength(0); row++)
            {
                double mutableSum = 0d;
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (feasibleCells[row, column] && !fixedCells[row, column])
                    {
                        mutableSum += values[row, column];
                    }
                }

                // A zero mutable target clears the row's changeable cells, even when their sum is
                // already zero.
                if (mutableTargets[row] == 0)
                {
                    SetMutableRowToZero(values, fixedCells, feasibleCells, row);
                    continue;
                }

                // A row with a positive target but no changeable demand is left unchanged; this
                // pass cannot create demand from nothing.
                if (mutableSum > 0)
                {
                    double factor = mutableTargets[row] / mutableSum;
                    for (int column = 0; column < values.GetLength(1); column++)
                    {
                        if (feasibleCells[row, column] && !fixedCells[row, column])
                        {
                            values[row, column] *= factor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scales mutable columns. Fixed and infeasible cells stay unchanged.
        /// </summary>
        private static void ScaleMutableColumns(double[,] values, bool[,] fixedCells, bool[,] feasibleCells,
            double[] mutableTargets)
        {
            // Mirrors ScaleMutableRows column by column, with the zero-target clearing written
            // inline instead of through a helper.
            for (int column = 0; column < values.GetLength(1); column++)
            {
                double mutableSum = 0d;
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    if (feasibleCells[row, column] && !fixedCells[row, column])
                    {
                        mutableSum += values[row, column];
                    }
                }

                // Zero-target columns have their feasible unlocked cells set to 0.
                if (mutableTargets[column] == 0)
                {
                    for (int row = 0; row < values.GetLength(0); row++)
                    {
                        if (feasibleCells[row, column] && !fixedCells[row, column])
                        {
                            values[row, column] = 0d;
                        }
                    }

                    continue;
                }

                // A column with a positive target but zero changeable demand stays as it is.
                if (mutableSum > 0)
                {
                    double factor = mutableTargets[column] / mutableSum;
                    for (int row = 0; row < values.GetLength(0); row++)
                    {
                        if (feasibleCells[row, column] && !fixedCells[row, column])
                        {
                            values[row, column] *= factor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only feasible unlocked cells are cleared; locked and masked cells keep their values.
        /// </summary>
        private static void SetMutableRowToZero(double[,] values, bool[,] fixedCells, bool[,] feasibleCells, int row)
        {
            for (int column = 0; column < values.GetLength(1); column++)
            {
                if (feasibleCells[row, column] && !fixedCells[row, column])
                {
                    values[row, column] = 0d;
                }
            }
        }

        /// <summary>
        /// Compares full row and column sums, locked cells included, with the full targets, so it
        /// matches the mutable targets that were derived by taking the locked sums away. It records
        /// the largest absolute row error, column error and relative error, and returns true only
        /// when every margin is within its allowed error.
        /// </summary>
        private static bool CalculateMarginErrors(double[,] values, double[] rowTargets, double[] columnTargets,
            SolverSettings options, FratarResult result)
        {
            bool solved = true;
            double maxRowError = 0d;
            double maxColumnError = 0d;
            double maxRelativeError = 0d;

            for (int row = 0; row < values.GetLength(0); row++)
            {
                double currentRowSum = 0d;
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    currentRowSum += values[row, column];
                }

                double absoluteError = Math.Abs(currentRowSum - rowTargets[row]);
                maxRowError = Math.Max(maxRowError, absoluteError);
                maxRelativeError = Math.Max(maxRelativeError, GetRelativeError(absoluteError, rowTargets[row], options));
                // One margin outside its allowance marks the whole matrix as unsolved, but every
                // margin is still checked so that all the maximum errors are recorded.
                if (absoluteError > GetAllowedError(rowTargets[row], options))
                {
                    solved = false;
                }
            }

            for (int column = 0; column < values.GetLength(1); column++)
            {
                double currentColumnSum = 0d;
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    currentColumnSum += values[row, column];
                }

                double absoluteError = Math.Abs(currentColumnSum - columnTargets[column]);
                maxColumnError = Math.Max(maxColumnError, absoluteError);
                maxRelativeError = Math.Max(maxRelativeError, GetRelativeError(absoluteError, columnTargets[column], options));
                if (absoluteError > GetAllowedError(columnTargets[column], options))
                {
                    solved = false;
                }
            }

            // These maxima are what progress reports carry for each iteration.
            result.SetMaxRowError(maxRowError);
            result.SetMaxColumnError(maxColumnError);
            result.SetMaxRelativeError(maxRelativeError);
            return solved;
        }

        /// <summary>
        /// Allowed error is the larger of the absolute step size and the relative tolerance.
        /// Example: target 200 with tolerance 1e-4 gives 0.02, so a step size of 0.05 wins and 0.05
        /// is allowed.
        /// </summary>
        private static double GetAllowedError(double target, SolverSettings options)
        {
            return Math.Max(options.GetStepSize(), Math.Abs(target) * options.GetTolerance());
        }

        /// <summary>
        /// The denominator has a floor of the step size and 1e-12, so a zero target gives a finite
        /// ratio rather than a division by zero.
        /// </summary>
        private static double GetRelativeError(double absoluteError, double target, SolverSettings options)
        {
            double denominator = Math.Max(Math.Abs(target), Math.Max(options.GetStepSize(), 1e-12));
            return absoluteError / denominator;
        }

        /// <summary>
        /// Balances the instance's own 1-based arrays in place, with no validation, feasibility
        /// mask or convergence test.
        /// </summary>
        public void Fratar()
        {
            this.UpdateSum();

            // The prompt appears only when the target totals disagree and the user has not already
            // accepted a mismatch on this matrix.
            if (!RowSumMatchColSum && !ReportedInOutNoMatch)
            {
                // Choosing Cancel leaves the matrix untouched; choosing OK continues despite the
                // mismatch.
                if (System.Windows.MessageBox.Show(string.Format(StringTable.Lookup(114397495), RowTargetSum, ColumnTargetSum) + Environment.NewLine + StringTable.Lookup(114397549),VHelper.Properties.Settings.Default.Title,System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Hand) == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
                // Recording the acceptance stops repeat prompts on later calls.
                ReportedInOutNoMatch = true;
            }

            int it = 0;
            // Runs exactly MaxIters row-then-column passes, and at least one even when MaxIters is
            // zero or negative, because the test comes after the body. Each Sum call refreshes the
            // totals that its Match call reads.
            do
            {
                this.SumRow();
                this.MatchRow();

                this.SumColumn();
                this.MatchColumn();

                it++;
            } while (it < this.MaxIters);

            // Brings the stored totals in row 0 and column 0 up to date with the final scaled
            // cells.
            this.UpdateSum();
        }
    }
}
