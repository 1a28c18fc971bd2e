/*
 * Holds a square origin–destination demand matrix with per-zone row and column targets, and
 * balances it by repeated proportional scaling. Zones are stored 1-based in arrays sized zones+1,
 * and slot 0 of Demand holds totals: Demand[i,0] is row i's sum and Demand[0,j] is column j's,
 * both refreshed by SumRow and SumColumn. Fratar scales that storage in place and always refreshes
 * the sums before each match step. RunFratar instead copies the data into zero-based arrays,
 * validates it, masks forbidden cells and checks with a max-flow test that the targets can be
 * reached. It then optionally seeds empty cells and alternates row and column scaling until within
 * tolerance, returning everything in a FratarResult without touching Demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VHelper
{
    /// <summary>
    /// Represents an OD demand matrix.
    /// </summary>
    internal class ODDemandMatrix
    {
        /// <summary>
        /// Gets or sets the number of zones in the matrix.
        /// </summary>
        public int NumZones { get; set; }
        /// <summary>
        /// Gets or sets the demand values of the OD matrix.
        /// </summary>
        public double[,] Demand { get; set; }
        /// <summary>
        /// Gets or sets the mutable sum of row values.
        /// </summary>
        public double[] RowSum_Mutable { get; set; }
        /// <summary>
        /// Gets or sets the mutable sum of column values.
        /// </summary>
        public double[] ColSum_Mutable { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the demand values are fixed.
        /// </summary>
        public bool[,] FixDemand { get; set; }
        /// <summary>
        /// Gets or sets the cost values of the OD matrix.
        /// </summary>
        public double[,] Cost { get; set; }
        /// <summary>
        /// Gets or sets the target sum of row totals.
        /// </summary>
        public double RowTargetSum { get; set; } = 0;
        /// <summary>
        /// Gets or sets the target sum of column totals.
        /// </summary>
        public double ColumnTargetSum { get; set; } = 0;
        /// <summary>
        /// Gets or sets a value indicating whether the target sum of rows match the target sum of columns.
        /// </summary>
        public bool RowSumMatchColSum { get; set; } = true;
        /// <summary>
        /// Gets or sets the target sums of row totals for each origin.
        /// </summary>
        public double[] RowTarget { get; set; }
        /// <summary>
        /// Gets or sets the target sums of column totals for each destination.
        /// </summary>
        public double[] ColumnTarget { get; set; }
        /// <summary>
        /// Gets or sets the maximum number of iterations for balancing.
        /// </summary>
        public int MaxIters { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether an inflow/outflow mismatch warning has been shown.
        /// </summary>
        public bool ReportedInOutNoMatch { get; set; } = false;
        /// <summary>
        /// Gets the total demand value of the OD matrix.
        /// </summary>
        public double TotalValue
        {
            // Sums only the zone cells 1..NumZones, so the totals kept in row 0 and column 0 are
            // not counted twice; the sum is recomputed on every read.
            get
            {
                double sum = 0;
                for (int i = 1; i <= NumZones; i++)
                {
                    for (int j = 1; j <= NumZones; j++)
                    {
                        sum += Demand[i, j];
                    }
                }
                return sum;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ODDemandMatrix"/> class.
        /// </summary>
        /// <param name="num_zones">The number of zones in the matrix.</param>
        /// <param name="maxIters">The maximum number of iterations for matrix balancing.</param>
        public ODDemandMatrix(int num_zones = 4, int maxIters = 500)
        {
            // Delegates to Init so that construction and later re-initialisation share one
            // allocation path; with the defaults a 4-zone matrix with a 500-iteration limit is
            // created.
            Init(num_zones, maxIters);
        }
        /// <summary>
        /// Initializes the OD demand matrix with the specified number of zones and maximum iterations for calibration.
        /// </summary>
        /// <param name="num_zones">The number of zones in the matrix. Default is 4.</param>
        /// <param name="maxIters">The maximum number of iterations for calibration. Default is 500.</param>
        public void Init(int num_zones = 4, int maxIters = 500)
        {
            // Re-running Init replaces every array, so earlier demand, fixed flags and targets are
            // discarded and everything starts at zero or false.
            NumZones = num_zones;
            MaxIters = maxIters;
            RowSumMatchColSum = true;
            RowTargetSum = 0;
            ColumnTargetSum = 0;
            // Clearing the latch lets Fratar warn again about a target-total mismatch after
            // re-initialisation.
            ReportedInOutNoMatch = false;
            // One extra row and column: index 0 is reserved for the sums written by SumRow and
            // SumColumn, and zones occupy 1..num_zones. For num_zones = 3 the array is 4×4.
            Demand = new double[num_zones + 1, num_zones + 1];
            FixDemand = new bool[num_zones + 1, num_zones + 1];

            RowSum_Mutable = new double[num_zones + 1]; //row sum excluding fixed ODs
            ColSum_Mutable = new double[num_zones + 1]; //col sum excluding fixed ODs
            RowTarget = new double[num_zones + 1];//in-degree target
            ColumnTarget = new double[num_zones + 1];//outdegree target

        }
        /// <summary>
        /// Sets the demand value for the specified origin and destination.
        /// </summary>
        /// <param name="i">The origin index.</param>
        /// <param name="j">The destination index.</param>
        /// <param name="value">The demand value.</param>
        public void SetDemand(int i, int j, double value)
        {
            // No bounds or sign checks are made; writing to row 0 or column 0 hits the total
            // slots, which the next SumRow or SumColumn overwrites.
            Demand[i, j] = value;
        }

        /// <summary>
        /// Gets or sets the demand value for the specified origin and destination.
        /// </summary>
        /// <param name="index1">The origin index.</param>
        /// <param name="index2">The destination index.</param>
        /// <returns>The demand value.</returns>
        public double this[int index1, int index2]
        {
            get
            {
                // Reads the same storage as SetDemand, so index 0 returns the stored totals rather
                // than a zone cell.
                return Demand[index1, index2];
            }
            set
            {
                Demand[index1, index2] = value;
            }
        }
        /// <summary>
        /// Sets the row target for the specified row index.
        /// </summary>
        /// <param name="i">The row index.</param>
        /// <param name="value">The row target value.</param>
        public void SetRowTarget(int i, double value)
        {
            // Only the target is stored; RowTargetSum and RowSumMatchColSum stay stale until
            // UpdateSum runs.
            RowTarget[i] = value;
        }

        /// <summary>
        /// Sets the column target for the specified column index.
        /// </summary>
        /// <param name="j">The column index.</param>
        /// <param name="value">The column target value.</param>
        public void SetColumnTarget(int j, double value)
        {
            // As with SetRowTarget, the target totals and the match flag update only on the next
            // UpdateSum.
            ColumnTarget[j] = value;
        }

        /// <summary>
        /// Updates the sum of row and column targets.
        /// </summary>
        public void UpdateSum()
        {
            // Row and column target sum of OD matrix
            SumRow();
            SumColumn();
            // The sum covers the whole array including slot 0, which the shown code never writes,
            // so the total equals the zone targets as long as that slot stays zero.
            RowTargetSum = RowTarget.Sum();
            ColumnTargetSum = ColumnTarget.Sum();
            // Records whether the two target totals agree within 1e-10; Fratar reads this flag.
            RowSumMatchColSum = FloatingPointExtensions.IsNearInclusive(RowTargetSum, ColumnTargetSum, 1e-10, false);
        }
        /// <summary>
        /// Sums the values of each row in the demand matrix and updates the mutable row sum.
        /// </summary>
        public void SumRow()
        {
            // For each zone row, puts the full total in Demand[i,0] and the total of non-fixed
            // cells in RowSum_Mutable[i]. MatchRow reads both, so it must run right after this
            // with no edits in between.
            for (int i = 1; i <= NumZones; i++)
            {
                double sum = 0;
                double sum_mutable = 0;
                for (int j = 1; j <= NumZones; j++)
                {
                    sum += Demand[i, j];
                    if (FixDemand[i, j] == false)
                        sum_mutable += Demand[i, j];
                }
                Demand[i, 0] = sum;
                RowSum_Mutable[i] = sum_mutable;
            }
        }
        /// <summary>
        /// Sums the values along each column in the demand matrix and updates the mutable column sum.
        /// </summary>
        public void SumColumn()
        {
            // Column mirror of SumRow: the full total goes to Demand[0,j] and the non-fixed total
            // to ColSum_Mutable[j]. Because both loops start at 1, neither total slot is ever
            // counted in the other's sum.
            for (int j = 1; j <= NumZones; j++)
            {
                double sum = 0;
                double sum_mutable = 0;
                for (int i = 1; i <= NumZones; i++)
                {
                    sum += Demand[i, j];
                    if (FixDemand[i, j] == false)
                        sum_mutable += Demand[i, j];
                }
                Demand[0, j] = sum;
                ColSum_Mutable[j] = sum_mutable;
            }

        }
        /// <summary>
        /// Matches the row sums of the ODDemandMatrix to the target row sums by adjusting the values in each row.
        /// </summary>
        public void MatchRow()
        {
            // Scales only non-fixed cells so that the fixed cells plus the scaled mutable cells
            // reach RowTarget[i]. Example: fixed total 30, mutable total 20 and target 70 give
            // target_mutable 40 and factor 2, so the mutable cells double and the row sums to 70.
            for (int i = 1; i <= NumZones; i++)
            {
                // The fixed part is derived from the two stored sums, so sums left stale by a
                // later edit give a wrong split.
                double sum_fixed = Demand[i, 0] - RowSum_Mutable[i];
                // Clamped at 0: if the fixed cells already exceed the target (fixed 80, target
                // 70), the mutable cells are scaled to zero rather than negative, and the row
                // stays above its target.
                double target_mutable = Math.Max(0, RowTarget[i] - sum_fixed);
                for (int j = 1; j <= NumZones; j++)
                {
                    // A row with no mutable demand cannot be scaled and is left unchanged, which
                    // also avoids dividing by zero.
                    if (RowSum_Mutable[i] != 0 && FixDemand[i, j] == false)
                    {
                        Demand[i, j] *= target_mutable / RowSum_Mutable[i];
                    }
                }
            }

        }
        /// <summary>
        /// Matches the column sums of the ODDemandMatrix to the target values.
        /// </summary>
        public void MatchColumn()
        {
            // Column counterpart of MatchRow, using Demand[0,j] and ColSum_Mutable[j]; the same
            // clamp at zero and the same skip for a zero mutable sum apply.
            for (int j = 1; j <= NumZones; j++)
            {
                double sum_fixed = Demand[0, j] - ColSum_Mutable[j];
                double target_mutable = Math.Max(0, ColumnTarget[j] - sum_fixed);
                for (int i = 1; i <= NumZones; i++)
                {
                    if (ColSum_Mutable[j] != 0 && FixDemand[i, j] == false)
                    {
                        Demand[i, j] *= target_mutable / ColSum_Mutable[j];
                    }

                }
            }
        }
        /// <summary>
        /// Creates an <see cref="ODDemandMatrix"/> from a zero-based grid used for constrained matrix balancing.
        /// </summary>
        /// <param name="matrixData">The zero-based grid data to initialize the matrix from.</param>
        /// <returns>The initialized <see cref="ODDemandMatrix"/> instance.</returns>
        public static ODDemandMatrix CreateFromZeroBasedGrid(CalibrationResult matrixData)
        {
            // Both HasLowerBounds() and HasUpperBounds() must return true before any data is read; otherwise an
            // ArgumentException is thrown.
            if (matrixData == null)
                throw new ArgumentNullException("matrixData");
            if (!matrixData.HasLowerBounds() || !matrixData.HasUpperBounds())
                throw new ArgumentException("Zero-based matrix data are not available.", "matrixData");

            // The four values are passed by position as cell values, row targets, column targets
            // and locked-cell flags to the array overload, which performs all the dimension
            // checks.
            return CreateFromZeroBasedGrid(matrixData.CloneDistances(), matrixData.ToLowerBoundArray(), matrixData.ToUpperBoundArray(), matrixData.CloneAdjacency());
        }

        /// <summary>
        /// Creates an <see cref="ODDemandMatrix"/> from zero-based values and row/column targets.
        /// </summary>
        /// <param name="values">The current zero-based matrix values.</param>
        /// <param name="rowTargets">The zero-based row targets.</param>
        /// <param name="columnTargets">The zero-based column targets.</param>
        /// <param name="lockedCells">The optional zero-based locked/fixed cell flags.</param>
        /// <returns>The initialized <see cref="ODDemandMatrix"/> instance.</returns>
        public static ODDemandMatrix CreateFromZeroBasedGrid(double[,] values, double[] rowTargets, double[] columnTargets, bool[,] lockedCells = null)
        {
            // Nulls, squareness and matching lengths are all checked before any allocation, so an
            // ODDemandMatrix is never built from mismatched inputs.
            if (values == null)
                throw new ArgumentNullException("values");
            if (rowTargets == null)
                throw new ArgumentNullException("rowTargets");
            if (columnTargets == null)
                throw new ArgumentNullException("columnTargets");

            // The zone count comes from the first dimension; an empty 0×0 grid passes every check
            // and yields a matrix with no zones.
            int numZones = values.GetLength(0);
            if (values.GetLength(1) != numZones)
                throw new ArgumentException("Matrix values must be square.", "values");
            if (rowTargets.Length != numZones)
                throw new ArgumentException("Row target length must match the matrix dimension.", "rowTargets");
            if (columnTargets.Length != numZones)
                throw new ArgumentException("Column target length must match the matrix dimension.", "columnTargets");
            if (lockedCells != null && (lockedCells.GetLength(0) != numZones || lockedCells.GetLength(1) != numZones))
                throw new ArgumentException("Locked cell dimensions must match the matrix dimension.", "lockedCells");

            // Built with the default iteration limit of 500, since no limit is passed.
            ODDemandMatrix matrix = new ODDemandMatrix(numZones);

            for (int row = 0; row < numZones; row++)
            {
                // Input index r maps to internal index r+1, leaving slot 0 free for totals.
                matrix.RowTarget[row + 1] = rowTargets[row];
                for (int column = 0; column < numZones; column++)
                {
                    matrix.Demand[row + 1, column + 1] = values[row, column];
                    // With lockedCells null, every cell stays mutable.
                    matrix.FixDemand[row + 1, column + 1] = lockedCells != null && lockedCells[row, column];
                }
            }

            for (int column = 0; column < numZones; column++)
                matrix.ColumnTarget[column + 1] = columnTargets[column];

            // Fills the totals, mutable sums and target-match flag, so the new matrix is ready for
            // Fratar or MatchRow without another UpdateSum.
            matrix.UpdateSum();
            return matrix;
        }

        /// <summary>
        /// Runs Fratar constrained matrix balancing.
        /// </summary>
        /// <param name="feasibleCells">The zero-based feasibility matrix controlling allowed OD cells.</param>
        /// <param name="options">Optional Fratar convergence and diagonal policy settings.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <param name="progress">Optional iteration progress reporter.</param>
        /// <returns>A Fratar convergence result containing balanced values and diagnostics.</returns>
        public FratarResult RunFratar(bool[,] feasibleCells, SolverOptions options = null, CancellationToken cancellationToken = default(CancellationToken), IProgress<Dimensions> progress = null)
        {
            // When no options are given, a fresh SolverOptions is used with only the iteration
            // limit taken from MaxIters; every other setting keeps its constructor default.
            if (options == null)
            {
                SolverOptions defaultOptions = new SolverOptions();
                defaultOptions.SetMaxIterations(MaxIters);
                options = defaultOptions;
            }

            // Problems with the options or dimensions throw, whereas data problems found below are
            // reported through result and end the run early.
            ValidateFratarOptions(options);
            ValidateFeasibilityDimensions(feasibleCells);

            // Works on zero-based copies; Demand, FixDemand and this instance's targets are never
            // written, so the balanced matrix is only available as result.Values.
            int numZones = NumZones;
            double[,] values = new double[numZones, numZones];
            bool[,] fixedCells = new bool[numZones, numZones];
            double[] rowTargets = new double[numZones];
            double[] columnTargets = new double[numZones];
            // result.Values refers to the same array that is later masked, seeded and scaled, so
            // it always holds the current working state, even on an early return.
            FratarResult result = new FratarResult { Values = values };

            for (int row = 0; row < numZones; row++)
            {
                rowTargets[row] = RowTarget[row + 1];
                for (int column = 0; column < numZones; column++)
                {
                    values[row, column] = Demand[row + 1, column + 1];
                    fixedCells[row, column] = FixDemand[row + 1, column + 1];
                }
            }

            for (int column = 0; column < numZones; column++)
                columnTargets[column] = ColumnTarget[column + 1];

            // The targets are cloned into the result before any scaling, so the caller still sees
            // the original values.
            result.RowTargets((double[])rowTargets.Clone());
            result.ColumnTargets((double[])columnTargets.Clone());
            // ScaleFactors first gets the unscaled column targets and is replaced after any
            // scaling below.
            result.ScaleFactors((double[])columnTargets.Clone());

            // Every seed cell is checked before masking, including forbidden ones, so a negative
            // or non-finite value in a forbidden cell still fails the run.
            ValidateFratarValues(values, fixedCells, feasibleCells, rowTargets, columnTargets, result);
            if (!result.IsValid)
                return result;

            // result.Tolerance receives the row-target total and result.Damping the column-target
            // total; the steps below read them under these names.
            result.Tolerance(rowTargets.Sum());
            result.Damping(columnTargets.Sum());

            // The allowed gap is taken from the larger of the two totals. Example: step size 0.01,
            // tolerance 1e-4 and totals 1000 and 999.5 give an allowed error of max(0.01, 0.1) =
            // 0.1, so the 0.5 gap enters this branch.
            double allowedGlobalTotalError = GetAllowedError(Math.Max(result.Tolerance(), result.Damping()), options);
            if (Math.Abs(result.Tolerance() - result.Damping()) > allowedGlobalTotalError)
            {
                // With GetVerbose() false, a mismatch in the totals is fatal; with it true, the
                // column targets are rescaled instead.
                if (!options.GetVerbose())
                {
                    result.Errors().Add(string.Format("Row and column targets differ ({0:0.####} vs {1:0.####}, difference {2:0.####}).", result.Tolerance(), result.Damping(), result.Tolerance() - result.Damping()));
                    return result;
                }

                // Guards the division below against a zero column total.
                if (result.Damping() <= 0.0)
                {
                    result.Errors().Add("Cannot scale column targets because their sum is zero.");
                    return result;
                }

                // Scales every column target by row total / column total. Example: rows 100 and
                // columns 80 give Scale 1.25, so a column target of 40 becomes 50 and the columns
                // now sum to 100. The scaling is done in place, so convergence is later judged
                // against the scaled column targets.
                result.Scale(result.Tolerance() / result.Damping());
                for (int column = 0; column < numZones; column++)
                    columnTargets[column] *= result.Scale();

                result.ScaleApplied(true);
                result.Warnings.Add("Column targets were proportionally scaled to match row totals because ColumnTargetScale=True.");
            }

            // ScaleFactors and Threshold record the column targets, and their total, as they are
            // actually used from here on.
            result.ScaleFactors((double[])columnTargets.Clone());
            result.Threshold(columnTargets.Sum());
            // Masking comes after the total check, so removed demand affects neither target total.
            // It comes before the mutable targets are derived, so forbidden cells count as fixed
            // at zero.
            ApplyFeasibilityMask(values, fixedCells, feasibleCells, result);

            double[] mutableRowTargets = new double[numZones];
            double[] mutableColumnTargets = new double[numZones];

            // Subtracts the fixed cells from each target; a row or column whose fixed part exceeds
            // its target by more than the tolerance ends the run.
            CalculateMutableTargets(values, fixedCells, rowTargets, columnTargets, mutableRowTargets, mutableColumnTargets, options, result);
            if (!result.IsValid)
                return result;

            // Support marks the cells that scaling can actually fill. ValidateTargetSupport then
            // checks that every positive target has such a cell and that the whole mutable demand
            // fits through these cells.
            bool[,] support = BuildMutableSupport(values, fixedCells, feasibleCells, mutableRowTargets, mutableColumnTargets, options);
            ValidateTargetSupport(mutableRowTargets, mutableColumnTargets, support, options, result);
            if (!result.IsValid)
                return result;

            // Seeding runs only after feasibility is proven and only on cells the support check
            // counted, turning zeros into values that multiplicative scaling can grow.
            SeedFeasibleZeroCells(values, fixedCells, feasibleCells, mutableRowTargets, mutableColumnTargets, options, result);
            if (result.SkippedZones() > 0)
                result.Warnings.Add(result.SkippedZones().ToString() + " structural zero cells were seeded with the diagonal policy value.");

            // Checked once before iterating, so an already balanced seed returns without any
            // scaling and without a progress report.
            bool converged = CalculateMarginErrors(values, rowTargets, columnTargets, options, result);
            if (converged)
            {
                result.Converged(true);
                return result;
            }

            // Each iteration scales rows to their mutable targets and then columns. After the
            // column pass the column sums fit (where possible) but the rows drift, so convergence
            // is judged on both after every full pass.
            for (int iteration = 1; iteration <= options.GetMaxIterations(); iteration++)
            {
                // Cancellation is checked only at the start of an iteration. Iterations then holds
                // the number of completed passes, and the working values are left as they were
                // after the last pass.
                if (cancellationToken.IsCancellationRequested)
                {
                    result.Truncated(true);
                    result.Iterations(iteration - 1);
                    return result;
                }

                ScaleMutableRows(values, fixedCells, feasibleCells, mutableRowTargets);
                ScaleMutableColumns(values, fixedCells, feasibleCells, mutableColumnTargets);

                result.Iterations(iteration);
                converged = CalculateMarginErrors(values, rowTargets, columnTargets, options, result);
                // Progress is reported on the first pass, every GetRetryCount()-th pass and the
                // pass that converges. Example: a retry count of 10 reports passes 1, 10, 20, …
                // plus the converging pass.
                if (progress != null && (converged || iteration == 1 || iteration % options.GetRetryCount() == 0))
                    progress.Report(new Dimensions(iteration, options.GetMaxIterations(), result.MaxRowDifference(), result.MaxColumnDifference()));

                if (converged)
                {
                    result.Converged(true);
                    return result;
                }
            }

            // Reaching the limit adds only a warning, not an error; the last computed margin
            // differences stay in result.
            result.Warnings.Add("Fratar method reached the maximum number of iterations before all convergence criteria were met.");
            return result;
        }

        /// <summary>
        /// Validates Fratar options.
        /// </summary>
        /// <param name="options">The options to validate.</param>
        private static void ValidateFratarOptions(SolverOptions options)
        {
            // All five settings are checked up front so later arithmetic never sees NaN, infinity
            // or negative values. The retry count must be positive because RunFratar uses it with
            // the % operator for progress reporting, where zero would throw a
            // DivideByZeroException.
            if (options.GetMaxIterations() <= 0)
                throw new ArgumentOutOfRangeException("options");
            if (double.IsNaN(options.GetTolerance()) || double.IsInfinity(options.GetTolerance()) || options.GetTolerance() < 0.0)
                throw new ArgumentOutOfRangeException("options");
            if (double.IsNaN(options.GetStepSize()) || double.IsInfinity(options.GetStepSize()) || options.GetStepSize() < 0.0)
                throw new ArgumentOutOfRangeException("options");
            if (double.IsNaN(options.GetDamping()) || double.IsInfinity(options.GetDamping()) || options.GetDamping() < 0.0)
                throw new ArgumentOutOfRangeException("options");
            if (options.GetRetryCount() <= 0)
                throw new ArgumentOutOfRangeException("options");
        }

        /// <summary>
        /// Validates that the feasibility matrix matches this ODDemandMatrix dimension.
        /// </summary>
        /// <param name="feasibleCells">The zero-based feasibility matrix.</param>
        private void ValidateFeasibilityDimensions(bool[,] feasibleCells)
        {
            // The mask is zero-based and must be exactly NumZones × NumZones, matching the copies
            // RunFratar builds.
            if (feasibleCells == null)
                throw new ArgumentNullException("feasibleCells");
            if (feasibleCells.GetLength(0) != NumZones || feasibleCells.GetLength(1) != NumZones)
                throw new ArgumentException("The feasibility matrix dimensions do not match the OD matrix dimension.", "feasibleCells");
        }

        /// <summary>
        /// Validates numeric seed values and row/column targets.
        /// </summary>
        /// <param name="values">The zero-based working matrix.</param>
        /// <param name="fixedCells">The zero-based fixed-cell flags.</param>
        /// <param name="feasibleCells">The zero-based feasibility matrix.</param>
        /// <param name="rowTargets">The zero-based row targets.</param>
        /// <param name="columnTargets">The zero-based column targets.</param>
        /// <param name="result">The result object to update when validation fails.</param>
        private static void ValidateFratarValues(double[,] values, bool[,] fixedCells, bool[,] feasibleCells, double[] rowTargets, double[] columnTargets, FratarResult result)
        {
            // Collects every problem rather than stopping at the first, and uses 1-based positions
            // in the messages to match the zone numbering of the 1-based storage.
            for (int row = 0; row < rowTargets.Length; row++)
            {
                if (!IsFiniteNonNegative(rowTargets[row]))
                    result.Errors().Add("Row target " + (row + 1).ToString() + " must be a finite non-negative value.");
            }

            for (int column = 0; column < columnTargets.Length; column++)
            {
                if (!IsFiniteNonNegative(columnTargets[column]))
                    result.Errors().Add("Column target " + (column + 1).ToString() + " must be a finite non-negative value.");
            }

            for (int row = 0; row < values.GetLength(0); row++)
            {
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (!IsFiniteNonNegative(values[row, column]))
                        result.Errors().Add("Cell (" + (row + 1).ToString() + ", " + (column + 1).ToString() + ") must be a finite non-negative value.");
                }
            }
        }

        /// <summary>
        /// Checks whether a value is finite and non-negative.
        /// </summary>
        /// <param name="value">The value to inspect.</param>
        /// <returns><c>true</c> when the value is finite and non-negative.</returns>
        private static bool IsFiniteNonNegative(double value)
        {
            // NaN would already fail value >= 0.0; the infinity test is needed because positive
            // infinity passes that comparison.
            return !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0.0;
        }

        /// <summary>
        /// Removes non-empty values from forbidden cells and treats those cells as fixed for balancing.
        /// </summary>
        /// <param name="values">The zero-based working matrix.</param>
        /// <param name="fixedCells">The zero-based fixed-cell flags.</param>
        /// <param name="feasibleCells">The zero-based feasibility matrix.</param>
        /// <param name="result">The result object to update with masked demand.</param>
        private static void ApplyFeasibilityMask(double[,] values, bool[,] fixedCells, bool[,] feasibleCells, FratarResult result)
        {
            // Every forbidden cell is zeroed and marked fixed, so later steps treat it as a locked
            // zero: it adds nothing to the fixed totals and no scaling step touches it. Its
            // previous value, even if the cell was already fixed, is added to result.Penalty.
            for (int row = 0; row < values.GetLength(0); row++)
            {
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (feasibleCells[row, column])
                        continue;

                    result.Penalty(result.Penalty() + values[row, column]);
                    values[row, column] = 0.0;
                    fixedCells[row, column] = true;
                }
            }

            // Warns only when positive demand was removed; forbidden cells that were already zero
            // leave Penalty at 0 and add no warning.
            if (result.Penalty() > 0.0)
                result.Warnings.Add("Forbidden cells contained values; those values were masked to zero.");
        }

        /// <summary>
        /// Calculates mutable row and column targets after subtracting fixed cells.
        /// </summary>
        /// <param name="values">The zero-based working matrix.</param>
        /// <param name="fixedCells">The zero-based fixed-cell flags.</param>
        /// <param name="rowTargets">The zero-based row targets.</param>
        /// <param name="columnTargets">The zero-based column targets.</param>
        /// <param name="mutableRowTargets">The zero-based mutable row targets.</param>
        /// <param name="mutableColumnTargets">The zero-based mutable column targets.</param>
        /// <param name="options">The Fratar options.</param>
        /// <param name="result">The result object to update with diagnostics.</param>
        private static void CalculateMutableTargets(double[,] values, bool[,] fixedCells, double[] rowTargets, double[] columnTargets, double[] mutableRowTargets, double[] mutableColumnTargets, SolverOptions options, FratarResult result)
        {
            // Mutable target = target minus the sum of fixed cells, with masked forbidden cells
            // counting as fixed zeros. Example: step 0.01, tolerance 1e-3 and target 100 give an
            // allowed error of 0.1. Fixed cells of 100.05 leave −0.05, which is clamped to 0,
            // while fixed cells of 101 leave −1 and record an error.
            for (int row = 0; row < values.GetLength(0); row++)
            {
                double fixedRowTotal = 0.0;
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (fixedCells[row, column])
                        fixedRowTotal += values[row, column];
                }

                mutableRowTargets[row] = rowTargets[row] - fixedRowTotal;
                if (mutableRowTargets[row] < -GetAllowedError(rowTargets[row], options))
                    result.Errors().Add("Fixed values in row " + (row + 1).ToString() + " exceed the target.");
                else if (mutableRowTargets[row] < 0.0)
                    mutableRowTargets[row] = 0.0;
            }

            // Columns use the column targets as passed by RunFratar, which may have been rescaled,
            // so a column's fixed total is tested against the scaled target.
            for (int column = 0; column < values.GetLength(1); column++)
            {
                double fixedColumnTotal = 0.0;
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    if (fixedCells[row, column])
                        fixedColumnTotal += values[row, column];
                }

                mutableColumnTargets[column] = columnTargets[column] - fixedColumnTotal;
                if (mutableColumnTargets[column] < -GetAllowedError(columnTargets[column], options))
                    result.Errors().Add("Fixed values in column " + (column + 1).ToString() + " exceed the target.");
                else if (mutableColumnTargets[column] < 0.0)
                    mutableColumnTargets[column] = 0.0;
            }
        }

        /// <summary>
        /// Builds the mutable support matrix for positive target cells.
        /// </summary>
        /// <param name="values">The zero-based matrix values.</param>
        /// <param name="fixedCells">The zero-based fixed-cell flags.</param>
        /// <param name="feasibleCells">The zero-based feasibility matrix.</param>
        /// <param name="mutableRowTargets">The zero-based mutable row targets.</param>
        /// <param name="mutableColumnTargets">The zero-based mutable column targets.</param>
        /// <param name="options">The Fratar options.</param>
        /// <returns>The mutable support matrix.</returns>
        private static bool[,] BuildMutableSupport(double[,] values, bool[,] fixedCells, bool[,] feasibleCells, double[] mutableRowTargets, double[] mutableColumnTargets, SolverOptions options)
        {
            // A cell counts as support only if its row and column both still need positive mutable
            // demand, it is feasible and not fixed, and it either already has demand or will be
            // seeded because GetDamping() > 0. A zero cell that is not seeded can never grow under
            // multiplicative scaling.
            int numZones = values.GetLength(0);
            bool[,] support = new bool[numZones, numZones];

            for (int row = 0; row < numZones; row++)
            {
                // Rows with no mutable target leave their whole row false.
                if (mutableRowTargets[row] <= 0.0)
                    continue;

                for (int column = 0; column < numZones; column++)
                {
                    support[row, column] = mutableColumnTargets[column] > 0.0
                        && feasibleCells[row, column]
                        && !fixedCells[row, column]
                        && (values[row, column] > 0.0 || options.GetDamping() > 0.0);
                }
            }

            return support;
        }

        /// <summary>
        /// Validates that positive row/column targets have enough support and capacity.
        /// </summary>
        /// <param name="mutableRowTargets">The zero-based mutable row targets.</param>
        /// <param name="mutableColumnTargets">The zero-based mutable column targets.</param>
        /// <param name="support">The zero-based support matrix.</param>
        /// <param name="options">The Fratar options.</param>
        /// <param name="result">The result object to update with diagnostics.</param>
        private static void ValidateTargetSupport(double[] mutableRowTargets, double[] mutableColumnTargets, bool[,] support, SolverOptions options, FratarResult result)
        {
            // First pass: each positive mutable target needs at least one support cell in its row
            // or column, and failures are reported with 1-based positions.
            int numZones = mutableRowTargets.Length;
            for (int row = 0; row < numZones; row++)
            {
                if (mutableRowTargets[row] <= 0.0)
                    continue;

                bool hasSupport = false;
                for (int column = 0; column < numZones; column++)
                {
                    if (support[row, column])
                    {
                        hasSupport = true;
                        break;
                    }
                }

                if (!hasSupport)
                    result.Errors().Add("Row target " + (row + 1).ToString() + " has no feasible non-fixed destination cells.");
            }

            for (int column = 0; column < numZones; column++)
            {
                if (mutableColumnTargets[column] <= 0.0)
                    continue;

                bool hasSupport = false;
                for (int row = 0; row < numZones; row++)
                {
                    if (support[row, column])
                    {
                        hasSupport = true;
                        break;
                    }
                }

                if (!hasSupport)
                    result.Errors().Add("Column target " + (column + 1).ToString() + " has no feasible non-fixed origin cells.");
            }

            // The flow check runs only when the per-line checks left the result valid, since a
            // line without support already makes the total unreachable.
            if (!result.IsValid)
                return;

            // Support in every line is not enough, because the pattern may still route too little
            // demand. Example: row targets 5 and 5, column targets 2 and 8, row 1 may use both
            // columns but row 2 only column 1. Row 2 can then send at most 2, so the maximum flow
            // is 7 and 3 of 10 cannot be placed.
            double mutableRowTotal = mutableRowTargets.Sum();
            double maximumSupportedFlow = GetMaximumSupportedFlow(mutableRowTargets, mutableColumnTargets, support);
            // The shortfall must exceed the allowed error for the mutable total, so tiny
            // floating-point gaps in the flow are tolerated.
            if (mutableRowTotal - maximumSupportedFlow > GetAllowedError(mutableRowTotal, options))
            {
                result.Errors().Add("Feasible support can supply only " + maximumSupportedFlow.ToString("0.########") + " of " + mutableRowTotal.ToString("0.########") + " mutable demand.");
            }
        }

        /// <summary>
        /// Calculates the maximum flow supported by row targets, column targets, and per-cell support.
        /// </summary>
        /// <param name="rowTargets">The supply-side targets.</param>
        /// <param name="columnTargets">The demand-side targets.</param>
        /// <param name="support">The allowed transportation cells.</param>
        /// <returns>The maximum supported flow.</returns>
        private static double GetMaximumSupportedFlow(double[] rowTargets, double[] columnTargets, bool[,] support)
        {
            // Builds a bipartite flow network as an adjacency matrix: nodes 0..n−1 are rows,
            // n..2n−1 are columns, 2n is the source and 2n+1 the sink. For n = 3 that is 8 nodes,
            // with source 6 and sink 7. Source→row capacities are the row targets, and column→sink
            // capacities are the column targets.
            int numSources = rowTargets.Length;
            // The node count assumes there are as many columns as rows, which holds when called
            // from RunFratar because both come from NumZones.
            int numNodes = numSources * 2 + 2;
            double[,] residual = new double[numNodes, numNodes];
            int source = numNodes - 2;
            int sink = numNodes - 1;
            double totalRowTargets = rowTargets.Sum();

            for (int s = 0; s < numSources; s++)
                residual[source, s] = rowTargets[s];

            for (int t = 0; t < columnTargets.Length; t++)
            {
                int columnNode = numSources + t;
                residual[columnNode, sink] = columnTargets[t];
                for (int s = 0; s < numSources; s++)
                {
                    if (support[s, t])
                        residual[s, columnNode] = totalRowTargets;
                }
            }

            double maximumFlow = 0.0;
            int[] parent = new int[numNodes];
            // Edmonds–Karp: each round finds a breadth-first augmenting path in the residual
            // graph, pushes its bottleneck capacity along it and adds reverse capacity so later
            // paths can reroute earlier flow. It stops when no path has a residual above 1e-12.
            while (TryFindAugmentingPath(residual, source, sink, parent))
            {
                // The first walk back from the sink through parent finds the bottleneck; the
                // second walk applies it.
                double pathFlow = double.MaxValue;
                int node = sink;
                while (node != source)
                {
                    pathFlow = Math.Min(pathFlow, residual[parent[node], node]);
                    node = parent[node];
                }

                node = sink;
                while (node != source)
                {
                    int previous = parent[node];
                    residual[previous, node] -= pathFlow;
                    residual[node, previous] += pathFlow;
                    node = parent[node];
                }

                maximumFlow += pathFlow;
            }

            return maximumFlow;
        }

        /// <summary>
        /// Finds a breadth-first augmenting path.
        /// </summary>
        /// <param name="residual">The residual capacity matrix.</param>
        /// <param name="source">The source node.</param>
        /// <param name="sink">The sink node.</param>
        /// <param name="parent">The output parent array.</param>
        /// <returns><c>true</c> when an augmenting path is found.</returns>
        private static bool TryFindAugmentingPath(double[,] residual, int source, int sink, int[] parent)
        {
            // Breadth-first search over the dense residual matrix, costing O(nodes²) per call;
            // parent is reset to −1 each time so only links from this search remain.
            int numNodes = residual.GetLength(0);
            bool[] visited = new bool[numNodes];
            Queue<int> queue = new Queue<int>();

            for (int i = 0; i < parent.Length; i++)
                parent[i] = -1;

            visited[source] = true;
            queue.Enqueue(source);

            while (queue.Count > 0)
            {
                int node = queue.Dequeue();
                for (int next = 0; next < numNodes; next++)
                {
                    // Residuals at or below 1e-12 count as saturated, so floating-point leftovers
                    // from subtraction cannot keep producing endless tiny augmentations.
                    if (visited[next] || residual[node, next] <= 1e-12)
                        continue;

                    parent[next] = node;
                    visited[next] = true;
                    // Returns as soon as the sink is labelled; parent then holds a path from
                    // source to sink with the fewest edges.
                    if (next == sink)
                        return true;

                    queue.Enqueue(next);
                }
            }

            return false;
        }

        /// <summary>
        /// Seeds feasible zero-valued support cells when the diagnostic policy is enabled.
        /// </summary>
        /// <param name="values">The zero-based working matrix.</param>
        /// <param name="fixedCells">The zero-based fixed-cell flags.</param>
        /// <param name="feasibleCells">The zero-based feasibility matrix.</param>
        /// <param name="mutableRowTargets">The zero-based mutable row targets.</param>
        /// <param name="mutableColumnTargets">The zero-based mutable column targets.</param>
        /// <param name="options">The Fratar options.</param>
        /// <param name="result">The result object to update with seed count.</param>
        private static void SeedFeasibleZeroCells(double[,] values, bool[,] fixedCells, bool[,] feasibleCells, double[] mutableRowTargets, double[] mutableColumnTargets, SolverOptions options, FratarResult result)
        {
            // Seeding is off when GetDamping() is zero. Otherwise each zero cell that
            // BuildMutableSupport counted as support receives GetDamping() as its starting value,
            // and result.SkippedZones counts these cells.
            if (options.GetDamping() <= 0.0)
                return;

            for (int row = 0; row < values.GetLength(0); row++)
            {
                if (mutableRowTargets[row] <= 0.0)
                    continue;

                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (mutableColumnTargets[column] <= 0.0 || fixedCells[row, column] || !feasibleCells[row, column] || values[row, column] > 0.0)
                        continue;

                    values[row, column] = options.GetDamping();
                    result.SkippedZones(result.SkippedZones() + 1);
                }
            }
        }

        /// <summary>
        /// Scales mutable cells so their row totals equal the mutable row targets.
        /// </summary>
        /// <param name="values">The zero-based working matrix.</param>
        /// <param name="fixedCells">The zero-based fixed-cell flags.</param>
        /// <param name="feasibleCells">The zero-based feasibility matrix.</param>
        /// <param name="mutableTargets">The zero-based mutable row targets.</param>
        private static void ScaleMutableRows(double[,] values, bool[,] fixedCells, bool[,] feasibleCells, double[] mutableTargets)
        {
            // Only feasible non-fixed cells are scaled, by mutable target / mutable sum, so fixed
            // cells keep their values and the row total becomes fixed total + mutable target.
            // Example: mutable cells 2 and 6 with a mutable target of 4 give factor 0.5, leaving 1
            // and 3.
            for (int row = 0; row < values.GetLength(0); row++)
            {
                double mutableSum = 0.0;
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    if (feasibleCells[row, column] && !fixedCells[row, column])
                        mutableSum += values[row, column];
                }

                // A zero mutable target clears the row's mutable cells. A positive target with a
                // zero mutable sum leaves the row unchanged, since scaling cannot lift zeros.
                if (mutableTargets[row] == 0.0)
                    SetMutableRowToZero(values, fixedCells, feasibleCells, row);
                else if (mutableSum > 0.0)
                {
                    double factor = mutableTargets[row] / mutableSum;
                    for (int column = 0; column < values.GetLength(1); column++)
                    {
                        if (feasibleCells[row, column] && !fixedCells[row, column])
                            values[row, column] *= factor;
                    }
                }
            }
        }

        /// <summary>
        /// Scales mutable cells so their column totals equal the mutable column targets.
        /// </summary>
        /// <param name="values">The zero-based working matrix.</param>
        /// <param name="fixedCells">The zero-based fixed-cell flags.</param>
        /// <param name="feasibleCells">The zero-based feasibility matrix.</param>
        /// <param name="mutableTargets">The zero-based mutable column targets.</param>
        private static void ScaleMutableColumns(double[,] values, bool[,] fixedCells, bool[,] feasibleCells, double[] mutableTargets)
        {
            // Column counterpart of ScaleMutableRows. It runs after the row pass in each
            // iteration, so the column margins are the ones fitted last.
            for (int column = 0; column < values.GetLength(1); column++)
            {
                double mutableSum = 0.0;
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    if (feasibleCells[row, column] && !fixedCells[row, column])
                        mutableSum += values[row, column];
                }

                // A zero target clears the column's mutable cells inline, doing for columns what
                // SetMutableRowToZero does for rows.
                if (mutableTargets[column] == 0.0)
                {
                    for (int row = 0; row < values.GetLength(0); row++)
                    {
                        if (feasibleCells[row, column] && !fixedCells[row, column])
                            values[row, column] = 0.0;
                    }

                    continue;
                }

                if (mutableSum > 0.0)
                {
                    double factor = mutableTargets[column] / mutableSum;
                    for (int row = 0; row < values.GetLength(0); row++)
                    {
                        if (feasibleCells[row, column] && !fixedCells[row, column])
                            values[row, column] *= factor;
                    }
                }
            }
        }

        /// <summary>
        /// Sets all mutable cells in a zero-target row to zero.
        /// </summary>
        /// <param name="values">The zero-based working matrix.</param>
        /// <param name="fixedCells">The zero-based fixed-cell flags.</param>
        /// <param name="feasibleCells">The zero-based feasibility matrix.</param>
        /// <param name="row">The zero-based row index.</param>
        private static void SetMutableRowToZero(double[,] values, bool[,] fixedCells, bool[,] feasibleCells, int row)
        {
            // Clears only feasible non-fixed cells, so fixed demand in a zero-target row remains.
            for (int column = 0; column < values.GetLength(1); column++)
            {
                if (feasibleCells[row, column] && !fixedCells[row, column])
                    values[row, column] = 0.0;
            }
        }

        /// <summary>
        /// Calculates row and column convergence errors.
        /// </summary>
        /// <param name="values">The zero-based working matrix.</param>
        /// <param name="rowTargets">The zero-based row targets.</param>
        /// <param name="columnTargets">The zero-based column targets.</param>
        /// <param name="options">The Fratar options.</param>
        /// <param name="result">The result object to update.</param>
        /// <returns><c>true</c> when all configured convergence criteria are satisfied.</returns>
        private static bool CalculateMarginErrors(double[,] values, double[] rowTargets, double[] columnTargets, SolverOptions options, FratarResult result)
        {
            // Compares the full row and column sums, including fixed and masked cells, with the
            // row targets and the possibly rescaled column targets. It records the largest
            // absolute row error, absolute column error and relative error in result. Convergence
            // holds only if every line is within GetAllowedError of its target.
            bool converged = true;
            double maxAbsoluteRowError = 0.0;
            double maxAbsoluteColumnError = 0.0;
            double maxRelativeError = 0.0;

            for (int row = 0; row < values.GetLength(0); row++)
            {
                double rowSum = 0.0;
                for (int column = 0; column < values.GetLength(1); column++)
                    rowSum += values[row, column];

                double error = Math.Abs(rowSum - rowTargets[row]);
                maxAbsoluteRowError = Math.Max(maxAbsoluteRowError, error);
                // The relative error is only reported; convergence depends on the absolute allowed
                // error alone.
                maxRelativeError = Math.Max(maxRelativeError, GetRelativeError(error, rowTargets[row], options));
                if (error > GetAllowedError(rowTargets[row], options))
                    converged = false;
            }

            for (int column = 0; column < values.GetLength(1); column++)
            {
                double columnSum = 0.0;
                for (int row = 0; row < values.GetLength(0); row++)
                    columnSum += values[row, column];

                double error = Math.Abs(columnSum - columnTargets[column]);
                maxAbsoluteColumnError = Math.Max(maxAbsoluteColumnError, error);
                maxRelativeError = Math.Max(maxRelativeError, GetRelativeError(error, columnTargets[column], options));
                if (error > GetAllowedError(columnTargets[column], options))
                    converged = false;
            }

            result.MaxRowDifference(maxAbsoluteRowError);
            result.MaxColumnDifference(maxAbsoluteColumnError);
            result.MaxRelativeDifference(maxRelativeError);
            return converged;
        }

        /// <summary>
        /// Gets the allowed error for a target.
        /// </summary>
        /// <param name="target">The target value.</param>
        /// <param name="options">The Fratar options.</param>
        /// <returns>The allowed absolute error.</returns>
        private static double GetAllowedError(double target, SolverOptions options)
        {
            // Takes the larger of the absolute floor GetStepSize() and the relative share
            // |target|·GetTolerance(). Example: with step 0.01 and tolerance 1e-4, a target of 500
            // allows 0.05, while a target of 50 allows 0.01 because the floor wins.
            return Math.Max(options.GetStepSize(), Math.Abs(target) * options.GetTolerance());
        }

        /// <summary>
        /// Gets the relative error for an absolute error and target.
        /// </summary>
        /// <param name="absoluteError">The absolute error.</param>
        /// <param name="target">The target value.</param>
        /// <param name="options">The Fratar options.</param>
        /// <returns>The relative error.</returns>
        private static double GetRelativeError(double absoluteError, double target, SolverOptions options)
        {
            // The denominator is |target|, floored by the step size and by 1e-12, so a zero target
            // never causes division by zero. Example: error 0.5, target 0 and step 0.01 give 50;
            // with step 0 the denominator is 1e-12.
            double denominator = Math.Max(Math.Abs(target), Math.Max(options.GetStepSize(), 1e-12));
            return absoluteError / denominator;
        }

        /// <summary>
        /// Applies the Fratar method to balance the OD demand matrix.
        /// </summary>
        /// <param name="notifier">The optional target that receives warning messages.</param>
        public void Fratar(IAnalysisCommand notifier = null)//give an updated matrix
        {
            // Refreshes the sums first so that RowTargetSum and ColumnTargetSum reflect the
            // current targets before they are compared.
            UpdateSum();
            // Reads the tolerant RowSumMatchColSum flag, so only a difference beyond 1e-10
            // triggers the warning. ReportedInOutNoMatch limits the
            // warning to once per instance until Init resets it, and balancing still proceeds
            // afterwards.
            if (!RowSumMatchColSum && !ReportedInOutNoMatch)
            {
                // notifier may be null; the warning goes to whatever
                // ServiceLocator.ResolveOrDefault returns for it.
                ServiceLocator.ResolveOrDefault(notifier).LogWarning(string.Format("Association between matrix and link file is wrong (the sum of row target = {0}, and the sum of column target = {1}). {2}This reason may be that the OD trips between some IDs cannot be routed. If so, users can remove the base year traffic flows by disabling the setup in stpe \"Reassign initial route\"", RowTargetSum, ColumnTargetSum, Environment.NewLine));
                ReportedInOutNoMatch = true;
            }
            // Runs exactly MaxIters passes with no convergence test; as a do-while it runs at
            // least one pass even when MaxIters is zero or negative. Each match step must follow
            // its sum step, because MatchRow and MatchColumn read the totals and mutable sums that
            // SumRow and SumColumn have just written.
            int i = 0;
            do
            {
                SumRow();
                MatchRow();
                SumColumn();
                MatchColumn();
                i++;
            } while (i < MaxIters);
            // Leaves the total slots in Demand, the mutable sums and the target flags consistent
            // with the final balanced values.
            UpdateSum();
        }
    }
}
