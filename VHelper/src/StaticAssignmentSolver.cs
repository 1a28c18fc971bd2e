/*
 * Routes vehicle-input volumes through a link and connector network and returns the totals in a
 * RoutingSnapshot. BuildAssignment checks and copies its arguments. AssignmentBuilder's
 * constructor indexes links, decisions and parking, and seeds one state per input and vehicle
 * type. BuildResult expands each vehicle type's distinct positions into a PathNode graph whose
 * edges carry split fractions. PropagateVolumes then pushes volume through that graph in
 * dependency order, solving each circular group of nodes as a linear system before its downstream
 * nodes run. A final check requires each type's input to equal exited plus lost plus discarded
 * volume.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using VHelper;

public static partial class StaticAssignmentSolver
{
    /// <summary>
    /// Every argument is checked before any network data is read. GetMaxGreen must lie strictly
    /// above GetMinGreen because the constructor scales every input by its overlap with that
    /// window. MaxIterations must be positive because BuildResult uses it as the expansion cap per
    /// vehicle type.
    /// </summary>
    public static RoutingSnapshot BuildAssignment(this VISSIMNetwork network, SignalTimings timings, CountingOptions options, CancellationToken cancellationToken)
    {
        if (network == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924372704));
        }
        if (timings == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924372693));
        }
        if (options == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924372702));
        }
        if (timings.GetMaxGreen() <= timings.GetMinGreen())
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924372675), RuntimeGuard.Lookup(1924372509));
        }
        if (options.GetMaxIterations() <= 0)
        {
            throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924372486));
        }
        // Enum.IsDefined rejects integers cast into UnroutedChoicePolicy or WholeLinkCountingMode
        // that match no named member. AdvanceUnrouted and GetNode would otherwise treat such
        // values as their fall-through case.
        if (!Enum.IsDefined(typeof(UnroutedChoicePolicy), options.GetUnroutedChoice()))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924372595), RuntimeGuard.Lookup(1924372569));
        }
        if (!Enum.IsDefined(typeof(WholeLinkCountingMode), options.GetWholeLinkCounting()))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924372546), RuntimeGuard.Lookup(1924372884));
        }
        // ProcessNode fills linkVolumesByLabel only in the branch taken when warnings are on and
        // whole-link counting is RouteContributions. ValidateLinks is therefore refused in every
        // other combination, where it would produce no per-label counts.
        if (options.GetValidateLinks() && (!options.GetWarnings() || options.GetWholeLinkCounting() != WholeLinkCountingMode.RouteContributions))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924372889), RuntimeGuard.Lookup(1924372959));
        }
        cancellationToken.ThrowIfCancellationRequested();

        // Fresh copies of the timings and options are built field by field. Only the copies reach
        // AssignmentBuilder and the snapshot, so changing the caller's objects after this point
        // can't alter the run or the settings stored with its result.
        var timingsCopy = new SignalTimings();
        timingsCopy.SetMinGreen(timings.GetMinGreen());
        timingsCopy.SetMaxGreen(timings.GetMaxGreen());
        timingsCopy.SetExtension(timings.GetExtension());
        timingsCopy.SetYieldTime(timings.GetYieldTime());
        timingsCopy.SetRedClearance(timings.GetRedClearance());

        var optionsCopy = new CountingOptions();
        optionsCopy.SetUseBestRoute(options.GetUseBestRoute());
        optionsCopy.SetUnroutedChoice(options.GetUnroutedChoice());
        optionsCopy.SetMaxIterations(options.GetMaxIterations());
        optionsCopy.SetWarnings(options.GetWarnings());
        optionsCopy.SetShowLabels(options.GetShowLabels());
        optionsCopy.SetWholeLinkCounting(options.GetWholeLinkCounting());
        optionsCopy.SetValidateLinks(options.GetValidateLinks());
        optionsCopy.SetKeepTemp(options.GetKeepTemp());
        optionsCopy.SetAllowOneWay(options.GetAllowOneWay());
        optionsCopy.SetSkipHidden(options.GetSkipHidden());
        optionsCopy.SetSplit(options.GetSplit());
        optionsCopy.SetMaxDistance(options.GetMaxDistance());

        // The constructor does all indexing and fills pendingStates. BuildResult consumes and
        // clears those states, so it has to run on the freshly built instance.
        return new AssignmentBuilder(network, timingsCopy, optionsCopy, cancellationToken).BuildResult();
    }

    /// <summary>
    /// Solves x = b + Tx for a group's volumes by repeated sweeps, where moves[i] lists (source
    /// index, fraction) pairs feeding member i. Each value is overwritten during the sweep, so
    /// later rows already use the new values of earlier rows. It returns true once a whole sweep
    /// changes the values by at most scale·1e-12 in total. It returns false on a non-finite change
    /// or after maxIterations sweeps, leaving values at the last sweep. Example: one member with a
    /// self-fraction of 0.5 and b = 10 goes 15, 17.5, 18.75 and settles at 20 = 10/(1 − 0.5) after
    /// about forty sweeps.
    /// </summary>
    internal static bool HasConverged(List<KeyValuePair<int, double>>[] moves, double[] b, double scale, int maxIterations, double[] values, CancellationToken Token)
    {
        int iterations = 0;
        while (iterations < maxIterations)
        {
            Token.ThrowIfCancellationRequested();
            double residual = 0.0;
            for (int i = 0; i < b.Length; i++)
            {
                double product = b[i];
                foreach (KeyValuePair<int, double> move in moves[i])
                {
                    product += values[move.Key] * move.Value;
                }
                // residual sums the absolute change of every member over this sweep. The tolerance
                // below compares this L1 measure against scale, which SolveGroup passes as the
                // group's total seed volume.
                residual += Math.Abs(product - values[i]);
                values[i] = product;
            }
            if (double.IsNaN(residual) || double.IsInfinity(residual))
            {
                return false;
            }
            if (residual <= scale * 1e-12)
            {
                return true;
            }
            iterations++;
        }
        return false;
    }

    //  Stabilized biconjugate gradient iteration on (I - T)x = b.
    internal static double[] SolveEquilibrium(List<KeyValuePair<int, double>>[] moves, double[] b, double scale, double[] initial, long maxWork, CancellationToken Token)
    {
        // Packs moves into compressed rows. Row i's columns and fractions sit between RowStart[i]
        // and RowStart[i + 1], so Multiply can form (I − T)x without walking lists. Row i holds
        // the members feeding member i, the same layout HasConverged reads.
        SparseMatrix matrix = default(SparseMatrix);
        matrix.Size = b.Length;
        matrix.RowStart = new int[matrix.Size + 1];
        // RowStart is a running sum of row lengths: rows with 2, 0 and 3 entries give 0, 2, 2, 5.
        // Its last value sizes Columns and Values.
        for (int i = 0; i < matrix.Size; i++) matrix.RowStart[i + 1] = matrix.RowStart[i] + moves[i].Count;
        matrix.Columns = new int[matrix.RowStart[matrix.Size]];
        matrix.Values = new double[matrix.RowStart[matrix.Size]];
        for (int i = 0, j = 0; i < matrix.Size; i++)
        {
            foreach (KeyValuePair<int, double> move in moves[i])
            {
                matrix.Columns[j] = move.Key;
                matrix.Values[j] = move.Value;
                j++;
            }
        }

        // The solve starts from the caller's estimate, either the last HasConverged sweep or the
        // seed. It returns that estimate at once when the residual b − (I − T)x already has an L1
        // mass within scale·1e-10.
        var x = (double[])initial.Clone();
        var residual = new double[matrix.Size];
        Multiply(x, residual, ref matrix);
        double tolerance = scale * 1e-10;
        double residualMass = 0.0;
        for (int i = 0; i < matrix.Size; i++)
        {
            residual[i] = b[i] - residual[i];
            residualMass += Math.Abs(residual[i]);
        }
        if (residualMass <= tolerance)
        {
            return x;
        }

        //  The shadow residual uses a fixed seed so results are reproducible.
        var shadow = new double[matrix.Size];
        var random = new Random(20261106);
        // Any vector not orthogonal to the residual can serve as the shadow residual. Values
        // spread over [−0.5, 0.5) make a zero rho at the first step unlikely.
        for (int i = 0; i < matrix.Size; i++) shadow[i] = random.NextDouble() - 0.5;
        var p = new double[matrix.Size];
        var v = new double[matrix.Size];
        var s = new double[matrix.Size];
        var t = new double[matrix.Size];
        // p and v are still zero, so these starting values make the first beta harmless: the first
        // search direction p is simply the initial residual.
        double previousRho = 1.0;
        double alpha = 1.0;
        double omega = 1.0;
        // Each iteration costs two products with (I − T), each touching every row and stored
        // entry, plus about ten vector passes, so the work budget is divided by that cost.
        // Example: 4 members, 6 entries and a maxWork of 1,000,000 give 1,000,000 / (2·10 + 40) =
        // 16,666 iterations.
        long iterations = maxWork / (2L * (matrix.Size + matrix.RowStart[matrix.Size]) + 10L * matrix.Size);

        for (long k = 0; k < iterations; k++)
        {
            // Cancellation is polled only on every sixteenth iteration, keeping the check out of
            // most passes of this short loop.
            if ((k & 15L) == 0L) Token.ThrowIfCancellationRequested();
            double rho = Dot(shadow, residual, ref matrix);
            // A zero or NaN rho, or a zero or NaN projection below, makes the next division
            // meaningless. null then tells SolveGroup to try direct elimination instead.
            if (rho == 0.0 || double.IsNaN(rho)) return null;
            double beta = rho / previousRho * (alpha / omega);
            for (int i = 0; i < matrix.Size; i++) p[i] = residual[i] + beta * (p[i] - omega * v[i]);
            Multiply(p, v, ref matrix);

            double projection = Dot(shadow, v, ref matrix);
            if (projection == 0.0 || double.IsNaN(projection)) return null;
            alpha = rho / projection;
            for (int i = 0; i < matrix.Size; i++) s[i] = residual[i] - alpha * v[i];
            Multiply(s, t, ref matrix);

            double tt = Dot(t, t, ref matrix);
            // omega is the step along t that best reduces s in the least-squares sense. When t is
            // all zero there is no such step, and omega becomes zero.
            omega = tt > 0.0 ? Dot(t, s, ref matrix) / tt : 0.0;

            residualMass = 0.0;
            for (int i = 0; i < matrix.Size; i++)
            {
                // x and the residual advance together, so residual stays b − (I − T)x up to
                // rounding. Its L1 mass is the stopping test.
                x[i] += alpha * p[i] + omega * s[i];
                residual[i] = s[i] - omega * t[i];
                residualMass += Math.Abs(residual[i]);
            }
            if (double.IsNaN(residualMass) || double.IsInfinity(residualMass)) return null;
            if (residualMass <= tolerance)
            {
                return x;
            }
            // A zero omega would divide by zero in the next beta. The method stops without a
            // result, even though x was already updated in this iteration.
            if (omega == 0.0) return null;
            previousRho = rho;
        }
        // Running out of the iteration budget also yields null, which makes SolveGroup go on to
        // elimination.
        return null;
    }

    /// <summary>
    /// Solves x = b + Tx exactly. It eliminates one member at a time, substitutes that member's
    /// equation into the members that depend on it, then back-substitutes. Here iterations is a
    /// budget of estimated multiply-adds, not a count of steps. Exceeding it sets methodUnavailable
    /// and returns null. A pivot of at most 1e-12 also returns null but leaves methodUnavailable
    /// false, and SolveGroup treats that case differently.
    /// </summary>
    internal static double[] SolveSparseSystem(List<KeyValuePair<int, double>>[] moves, double[] b, long iterations, CancellationToken Token, out bool methodUnavailable)
    {
        methodUnavailable = false;
        int n = b.Length;
        // dependencies[i][j] is the weight of x_j in row i. dependents[j][i] mirrors the same
        // value, so eliminating a row finds the rows that use it without scanning all rows.
        var dependencies = new Dictionary<int, double>[n];
        var dependents = new Dictionary<int, double>[n];
        var selfWeight = new double[n];
        for (int i = 0; i < n; i++) { dependencies[i] = new Dictionary<int, double>(); dependents[i] = new Dictionary<int, double>(); }
        for (int i = 0; i < n; i++)
        {
            foreach (KeyValuePair<int, double> move in moves[i])
            {
                // A member feeding itself is kept in selfWeight, because that weight moves into
                // the pivot 1 − selfWeight rather than into the off-diagonal maps. Repeated (row,
                // source) pairs are summed.
                if (move.Key == i) selfWeight[i] += move.Value;
                else
                {
                    double oldMove;
                    double value = (dependencies[i].TryGetValue(move.Key, out oldMove) ? oldMove : 0.0) + move.Value;
                    dependencies[i][move.Key] = value;
                    dependents[move.Key][i] = value;
                }
            }
        }
        var values = (double[])b.Clone();
        var order = new int[n];
        var scale = new double[n];
        var eliminatedValues = new double[n];
        var eliminatedRows = new KeyValuePair<int, double>[n][];
        var estimatedWork = new long[n];
        var rowHeap = new SortedSet<ValueTuple<long, int>>();
        // A row's elimination cost is estimated as dependencies × dependents, the number of new
        // couplings it can create. rowHeap is a SortedSet used as a priority queue, so the
        // cheapest row goes first, with ties broken by the lower index.
        for (int i = 0; i < n; i++) { estimatedWork[i] = (long)dependencies[i].Count * dependents[i].Count; rowHeap.Add((estimatedWork[i], i)); }
        long totalWork = 0L;
        for (int step = 0; step < n; step++)
        {
            if ((step & 255) == 0) Token.ThrowIfCancellationRequested();
            int row = rowHeap.Min.Item2;
            rowHeap.Remove(rowHeap.Min);
            // Eliminating row r turns x_r = values_r + self_r·x_r + Σ dep·x_j into x_r = (values_r
            // + Σ dep·x_j)/(1 − self_r). A pivot not above 1e-12, NaN included through the negated
            // test, means the row keeps nearly all of its own volume, so no finite answer exists.
            double denominator = 1.0 - selfWeight[row];
            if (!(denominator > 1e-12))
            {
                return null;
            }
            totalWork += estimatedWork[row];
            if (totalWork > iterations)
            {
                methodUnavailable = true;
                return null;
            }
            double coefficient = 1.0 / denominator;
            order[step] = row;
            scale[row] = coefficient;
            // The row's constant term and its remaining dependencies are saved now, because back
            // substitution needs them after the maps are torn down.
            eliminatedValues[row] = values[row];
            var rowDependencies = dependencies[row].ToArray();
            var rowDependents = dependents[row].ToArray();
            eliminatedRows[row] = rowDependencies;
            // Each dependent row absorbs this row's constant term, weighted by its coupling and
            // the pivot scale. It also loses its reference to the eliminated row.
            foreach (KeyValuePair<int, double> dependent in rowDependents)
            {
                dependencies[dependent.Key].Remove(row);
                values[dependent.Key] += dependent.Value * coefficient * values[row];
            }
            foreach (KeyValuePair<int, double> dependency in rowDependencies) dependents[dependency.Key].Remove(row);
            // Fill-in: every pair of a dependency j and a dependent i gains the coupling
            // dep_i·coefficient·dep_j. When i and j are the same row this becomes self weight.
            // Otherwise both mirror maps receive the same summed value.
            foreach (KeyValuePair<int, double> dependency in rowDependencies)
            {
                foreach (KeyValuePair<int, double> dependent in rowDependents)
                {
                    double contribution = dependency.Value * coefficient * dependent.Value;
                    if (dependency.Key == dependent.Key) selfWeight[dependency.Key] += contribution;
                    else
                    {
                        double oldContribution;
                        double value = (dependents[dependency.Key].TryGetValue(dependent.Key, out oldContribution) ? oldContribution : 0.0) + contribution;
                        dependents[dependency.Key][dependent.Key] = value;
                        dependencies[dependent.Key][dependency.Key] = value;
                    }
                }
            }
            // The eliminated row's maps are dropped only after every other row's reference to it
            // has been removed above.
            dependencies[row] = null;
            dependents[row] = null;
            // Only rows that touched the eliminated one can change cost. The old (work, row) pair
            // has to be removed using its old estimate before the new pair is added, or the
            // SortedSet would keep a stale entry.
            var changedRows = new HashSet<int>();
            foreach (KeyValuePair<int, double> dependency in rowDependencies) changedRows.Add(dependency.Key);
            foreach (KeyValuePair<int, double> dependent in rowDependents) changedRows.Add(dependent.Key);
            foreach (int changedRow in changedRows)
            {
                long rowWork = (long)dependencies[changedRow].Count * dependents[changedRow].Count;
                if (rowWork == estimatedWork[changedRow]) continue;
                rowHeap.Remove((estimatedWork[changedRow], changedRow));
                estimatedWork[changedRow] = rowWork;
                rowHeap.Add((rowWork, changedRow));
            }
        }
        var x = new double[n];
        // Back substitution runs in reverse elimination order, so every dependency saved for a row
        // was eliminated later and is already solved. Example: x0 = 5 + 0.5·x1 and x1 = 0.8·x0.
        // Row 0 goes first, so row 1 gets the value 4 and a self weight of 0.4. That gives x1 =
        // 4/0.6 ≈ 6.667 and x0 = 5 + 0.5·6.667 ≈ 8.333.
        for (int i = n - 1; i >= 0; i--)
        {
            int row = order[i];
            double value = eliminatedValues[row];
            foreach (KeyValuePair<int, double> dependency in eliminatedRows[row]) value += dependency.Value * x[dependency.Key];
            x[row] = scale[row] * value;
        }
        return x;
    }

    /// <summary>
    /// Accepts a candidate d when Σ|b + Td − d| is within 1e-9 of the larger of Σ|d| and Σb.
    /// SolveGroup uses it to reject results from SolveEquilibrium or SolveSparseSystem that met
    /// their own stopping rule but not the equations. A NaN residual always fails.
    /// </summary>
    internal static bool IsResidualSmall(List<KeyValuePair<int, double>>[] a, double[] b, double[] d)
    {
        double value = 0.0, scale = 0.0;
        for (int i = 0; i < b.Length; i++)
        {
            double product = b[i];
            foreach (KeyValuePair<int, double> move in a[i]) product += d[move.Key] * move.Value;
            value += Math.Abs(product - d[i]);
            scale += Math.Abs(d[i]);
        }
        return !double.IsNaN(value) && value <= Math.Max(scale, b.Sum()) * 1e-9;
    }

    /// <summary>
    /// Computes target = (I − T)·source row by row. source and target must be different arrays,
    /// because each row reads source entries other than its own.
    /// </summary>
    private static void Multiply(double[] source, double[] target, ref SparseMatrix matrix)
    {
        for (int row = 0; row < matrix.Size; row++)
        {
            double value = source[row];
            for (int j = matrix.RowStart[row]; j < matrix.RowStart[row + 1]; j++) value -= matrix.Values[j] * source[matrix.Columns[j]];
            target[row] = value;
        }
    }

    /// <summary>
    /// Plain dot product over the first matrix.Size entries; the matrix is passed only for its
    /// Size.
    /// </summary>
    private static double Dot(double[] left, double[] right, ref SparseMatrix matrix)
    {
        double sum = 0.0;
        for (int i = 0; i < matrix.Size; i++) sum += left[i] * right[i];
        return sum;
    }

    /// <summary>
    /// Collects one circular group, across all vehicle types, under the key built by DescribeGroup.
    /// SolveGroup adds each solved group's outside inflow to UnroutedVolume. ProcessNode adds
    /// volume dropped from an unsolvable group to AmbiguousVolume. BuildResult turns a positive
    /// AmbiguousVolume into a non-warning message, and a positive UnroutedVolume alone into a
    /// warning.
    /// </summary>
    private sealed class AmbiguityGroup
    {
        public string Summary;
        public string GroupKey;
        public string Description;
        public List<long> LinkIds;
        public HashSet<long> UpstreamLinkIds;
        public double UnroutedVolume;
        public double AmbiguousVolume;
        public bool IsFullyUnrouted;
    }

    /// <summary>
    /// Parking decision data prepared by RegisterParking for TryEnterParking and ProcessNode.
    /// ShareFraction of a node's volume is credited to the decision and split evenly over
    /// ExitLinkIds, the distinct lot ids its routes end in. A StatusMessage makes TryEnterParking
    /// ignore the decision, while an ErrorMessage ends allowed traffic as a terminal.
    /// </summary>
    private sealed class ParkingRouting
    {
        public long ParkingId;
        public double StartDistance;
        public double ShareFraction;
        public HashSet<int> AllowedVehicleTypes;
        public long[] ExitLinkIds;
        public string ErrorMessage;
        public string StatusMessage;
    }

    /// <summary>
    /// A static or partial routing decision at StartDistance on StartLinkId, with the vehicle types
    /// it applies to and its route options. A non-null ErrorMessage makes SplitByDecision end the
    /// whole state at the decision as one terminal.
    /// </summary>
    private sealed class RoutingDecisionSpec
    {
        public long DecisionId;
        public long StartLinkId;
        public double StartDistance;
        public bool IsPartial;
        public bool HasVehicleClassFilter;
        public string ErrorMessage;
        public HashSet<int> AllowedVehicleTypes;
        public List<RouteOption> RouteOptions = new List<RouteOption>();

        /// <summary>
        /// Sums every option's share, zero ones included. Splits divide each positive share by this
        /// total, so shares of 3 and 1 send 0.75 and 0.25 of the volume.
        /// </summary>
        public double TotalShare()
        {
            return RouteOptions.Sum(o => o.Share);
        }
    }

    /// <summary>
    /// The stretch of one link, from FromDistance to ToDistance, that a route drives over.
    /// </summary>
    private sealed class RouteLinkSpan
    {
        public long LinkId;
        public double FromDistance;
        public double ToDistance;
    }

    /// <summary>
    /// An edge of the node graph. Volume is a fraction of the source node's volume, not an absolute
    /// amount. With Path set, the edge leads to another node. With Path null it is a terminal, and
    /// Kind chooses exited, discarded, ambiguous or lost booking. Name, Source, StartId and EndId
    /// carry the text and ids for messages and connector-exit reports.
    /// </summary>
    private sealed class FlowContribution
    {
        public PathNode Path;
        public double Volume;
        public string Kind;
        public string Name;
        public string Source;
        public long StartId;
        public long EndId;
    }

    /// <summary>
    /// One route of a decision, laid out as spans along links and connectors. Key identifies it in
    /// routeVolumes and completedRouteVolumes. SourceLinkId holds the decision id, which
    /// AdvanceRouted uses to recognise a partial decision already on the trail. A non-null
    /// ErrorMessage ends any branch that picks this option as a terminal.
    /// </summary>
    private sealed class RouteOption
    {
        public string DemandSource;
        public string ErrorMessage;
        public RouteKey Key;
        public long SourceLinkId;
        public bool IsPartial;
        public double Share;
        public RouteLinkSpan[] Spans;
        public Dictionary<long, int> LinkPositions;
    }

    /// <summary>
    /// A state's position on one route of its trail. Index is the current span. Offset is the
    /// distance at which this route resumes on its current span once a partial route nested after
    /// it finishes. Note collects the texts NotePartialDecision adds to the first cursor.
    /// </summary>
    private sealed class RouteCursor
    {
        public RouteOption Option;
        public int Index;
        public double Offset;
        public string Note;
    }

    /// <summary>
    /// A network link or connector. For connectors, StartDistance is where it leaves the upstream
    /// link and EndDistance is where it arrives on the downstream link. Children lists the
    /// connectors leaving a link, which AdvanceUnrouted scans for the next turn.
    /// </summary>
    private sealed class LinkInfo
    {
        public long Id;
        public long UpstreamId;
        public long DownstreamId;
        public bool IsConnector;
        public double Length;
        public double StartDistance;
        public double EndDistance;
        public int LaneCount;
        public List<LinkInfo> Children = new List<LinkInfo>();
    }

    /// <summary>
    /// A stretch of one link that a node's state drives over, recorded by MoveTo when AllowOneWay
    /// is on. ProcessNode turns it into +volume at FromDistance and −volume at ToDistance in the
    /// profiles.
    /// </summary>
    private sealed class LinkTransition
    {
        public long LinkId;
        public double FromDistance;
        public double ToDistance;
        public string PathLabel;
    }

    /// <summary>
    /// Where a stream of one vehicle type is and how it is routed. Trail is a stack of route
    /// cursors, outermost first, with nested partial routes after it. Source names what the volume
    /// is attributed to. LaneTag holds the (link, connector) pair of the first connector taken
    /// without a route, used to report connector exits.
    /// </summary>
    private sealed class PathState
    {
        public long LinkId;
        public double Distance;
        public double Volume;
        public int VehicleTypeId;
        public string Source;
        public (long, long)? LaneTag;
        /// <summary>
        /// These markers hold the ids of the partial decision, static decision and parking decision
        /// last handled at the current distance. FindDecision and TryEnterParking pick an object at
        /// the same distance only if its id is larger, so several objects at one spot are each
        /// taken once, in id order. Any forward move resets all three.
        /// </summary>
        public long LastBoundaryId = long.MinValue;
        public long LastStartId = long.MinValue;
        public long LastStartLinkId = long.MinValue;
        public List<RouteCursor> Trail = new List<RouteCursor>();

        /// <summary>
        /// Cursors are copied one by one because AdvanceRouted and SplitByDecision change Index and
        /// Offset. Sharing them would let one branch move another branch's position.
        /// </summary>
        public PathState Clone()
        {
            return new PathState
            {
                LinkId = LinkId,
                Distance = Distance,
                Volume = Volume,
                VehicleTypeId = VehicleTypeId,
                Source = Source,
                LaneTag = LaneTag,
                LastBoundaryId = LastBoundaryId,
                LastStartId = LastStartId,
                LastStartLinkId = LastStartLinkId,
                Trail = Trail.Select(c => new RouteCursor { Option = c.Option, Index = c.Index, Offset = c.Offset, Note = c.Note }).ToList()
            };
        }
    }

    private sealed partial class AssignmentBuilder
    {
        /// <summary>
        /// AssignmentBuilder holds the whole state of one run: link and decision indexes built by
        /// the constructor, the per-vehicle-type node graph built by BuildResult, and the result
        /// buckets that ProcessNode fills. timings and options are the copies made by
        /// BuildAssignment.
        /// </summary>
        private readonly SignalTimings timings;
        private readonly CountingOptions options;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// The node being expanded in BuildResult. AddContribution, AddTerminal, MoveTo,
        /// TryEnterParking and both advance methods write into it, so they may only run inside that
        /// loop.
        /// </summary>
        private PathNode currentNode;
        /// <summary>
        /// Count of node expansions across all vehicle types, returned in the snapshot. Nodes cut
        /// off by the iteration cap aren't counted.
        /// </summary>
        private int processedSteps;
        private readonly Dictionary<long, LinkInfo> links = new Dictionary<long, LinkInfo>();
        private readonly Dictionary<long, List<RoutingDecisionSpec>> staticDecisions = new Dictionary<long, List<RoutingDecisionSpec>>();
        private readonly Dictionary<long, List<RoutingDecisionSpec>> partialDecisions = new Dictionary<long, List<RoutingDecisionSpec>>();
        private readonly Dictionary<long, List<ParkingRouting>> parkingByLink = new Dictionary<long, List<ParkingRouting>>();
        private readonly Dictionary<long, Dictionary<int, double>> parkingLotVolumes = new Dictionary<long, Dictionary<int, double>>();
        private readonly Dictionary<long, Dictionary<int, double>> parkingDecisionVolumes = new Dictionary<long, Dictionary<int, double>>();
        private readonly Dictionary<long, Dictionary<int, double>> parkingUnassignedVolumes = new Dictionary<long, Dictionary<int, double>>();
        private readonly Dictionary<long, string> parkingStatus = new Dictionary<long, string>();
        /// <summary>
        /// Seed states, one per input and vehicle type. The constructor fills them and BuildResult
        /// empties them.
        /// </summary>
        private readonly Stack<PathState> pendingStates = new Stack<PathState>();
        /// <summary>
        /// Maps a GetNode key to its node, so identical states reached along different paths share
        /// one node. It is cleared after each vehicle type.
        /// </summary>
        private readonly Dictionary<string, PathNode> nodesByKey = new Dictionary<string, PathNode>();
        /// <summary>
        /// Nodes created but not yet expanded. Because the stack is last-in-first-out, expansion
        /// goes depth first.
        /// </summary>
        private readonly Stack<PathNode> nodeStack = new Stack<PathNode>();
        private readonly Dictionary<long, Dictionary<int, double>> linkVolumes = new Dictionary<long, Dictionary<int, double>>();
        private readonly Dictionary<long, Dictionary<string, Dictionary<int, double>>> linkVolumesByLabel = new Dictionary<long, Dictionary<string, Dictionary<int, double>>>();
        private readonly Dictionary<long, Dictionary<int, double>> decisionVolumes = new Dictionary<long, Dictionary<int, double>>();
        private readonly Dictionary<long, Dictionary<int, double>> bypassVolumes = new Dictionary<long, Dictionary<int, double>>();
        private readonly Dictionary<RouteKey, Dictionary<int, double>> routeVolumes = new Dictionary<RouteKey, Dictionary<int, double>>();
        private readonly Dictionary<RouteKey, Dictionary<int, double>> completedRouteVolumes = new Dictionary<RouteKey, Dictionary<int, double>>();
        /// <summary>
        /// For each link, a sorted set of distance breakpoints holding per-type volume changes.
        /// BuildProfiles sums them into running volumes between breakpoints.
        /// </summary>
        private readonly Dictionary<long, SortedDictionary<double, Dictionary<int, double>>> volumeProfiles = new Dictionary<long, SortedDictionary<double, Dictionary<int, double>>>();
        private readonly Dictionary<int, double> inputVolumes = new Dictionary<int, double>();
        private readonly Dictionary<long, SortedDictionary<double, Dictionary<string, double>>> labelProfiles = new Dictionary<long, SortedDictionary<double, Dictionary<string, double>>>();
        private readonly Dictionary<int, double> exitedVolumes = new Dictionary<int, double>();
        private readonly Dictionary<int, double> lostVolumes = new Dictionary<int, double>();
        private readonly Dictionary<int, double> discardedVolumes = new Dictionary<int, double>();
        private readonly List<TemplateReference> messages = new List<TemplateReference>();
        /// <summary>
        /// Volume that exited after a connector choice made without a route, keyed by (source,
        /// link, connector).
        /// </summary>
        private readonly Dictionary<ValueTuple<string, long, long>, double> connectorExits = new Dictionary<ValueTuple<string, long, long>, double>();
        /// <summary>
        /// Keys of kind plus text already reported, so AddMessage emits each message once however
        /// many states trigger it.
        /// </summary>
        private readonly HashSet<string> reportedMessages = new HashSet<string>();
        /// <summary>
        /// Ambiguity groups by key. They are kept across vehicle types, so a loop found for several
        /// types is reported once with summed volume.
        /// </summary>
        private readonly Dictionary<string, AmbiguityGroup> ambiguityGroups = new Dictionary<string, AmbiguityGroup>();

        /// <summary>
        /// Reads the network into lookup tables and seeds pendingStates. It throws
        /// ArgumentException for data the run can't use: non-finite or negative lengths, input
        /// volumes or times, negative composition weights, and unknown compositions, vehicle types
        /// or classes. Links, decisions and inputs are read in sorted order, so node keys, messages
        /// and floating-point sums come out the same on every run.
        /// </summary>
        public AssignmentBuilder(VISSIMNetwork network, SignalTimings timings, CountingOptions options, CancellationToken cancellationToken)
        {
            this.timings = timings;
            this.options = options;
            this.cancellationToken = cancellationToken;

            foreach (LinkModel link in network.LinkConnectorsDict.Values.OrderBy(l => l.ID))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Links that are SegmentProfile instances count as connectors. Their StartTick and
                // EndTick give the upstream and downstream link ids.
                var connector = link as SegmentProfile;
                var info = new LinkInfo { Id = link.ID, Length = link.Length, LaneCount = link.NumofLanes, IsConnector = connector != null };
                // Lengths must be finite and non-negative, because profile breakpoints and every
                // span and position check are compared against them.
                if (!FloatingPointExtensions.IsFinite(info.Length) || info.Length < 0d)
                {
                    throw new ArgumentException(RuntimeGuard.Lookup(1924368674) + info.Id.ToString());
                }
                if (connector != null)
                {
                    info.UpstreamId = connector.StartTick();
                    info.DownstreamId = connector.EndTick();
                    info.StartDistance = connector.StartDistance();
                    info.EndDistance = connector.EndDistance();
                }
                links.Add(info.Id, info);
                linkVolumes.Add(info.Id, new Dictionary<int, double>());
                // Every profile starts with a breakpoint at 0 and, for links with positive length,
                // one at the link length. BuildProfiles therefore yields segments covering the
                // whole link even without traffic. A zero-length link keeps only the 0 breakpoint
                // and gets no segments.
                volumeProfiles.Add(info.Id, new SortedDictionary<double, Dictionary<int, double>> { { 0d, new Dictionary<int, double>() } });
                labelProfiles.Add(info.Id, new SortedDictionary<double, Dictionary<string, double>>());
                if (info.Length > 0d)
                {
                    volumeProfiles[info.Id][info.Length] = new Dictionary<int, double>();
                }
            }

            // Children is filled only after all links exist, because a connector can come before
            // its upstream link in id order. Connectors whose upstream id is unknown are left out.
            foreach (LinkInfo connector in links.Values.Where(l => l.IsConnector))
            {
                if (links.TryGetValue(connector.UpstreamId, out LinkInfo upstream))
                {
                    upstream.Children.Add(connector);
                }
            }

            // Partial decisions are indexed only when best-route use is on, and parking decisions
            // only when splitting is on. With those tables empty, FindDecision and TryEnterParking
            // never find anything of that kind.
            RegisterDecisions(network, network.StaticRoutingDecisions.Values, staticDecisions, false);
            if (options.GetUseBestRoute())
            {
                RegisterDecisions(network, network.PartialRoutingDecisions.Values, partialDecisions, true);
            }
            if (options.GetSplit())
            {
                RegisterParking(network);
            }

            foreach (KeyValuePair<Position2, VehicleInput> entry in network.VehicleInputs.OrderBy(p => p.Key.ToString()))
            {
                cancellationToken.ThrowIfCancellationRequested();
                VehicleInput input = entry.Value;
                if (!FloatingPointExtensions.IsFinite(input.Volume) || input.Volume < 0f)
                {
                    throw new ArgumentException(RuntimeGuard.Lookup(1924368650) + entry.Key.ToString());
                }
                if (!FloatingPointExtensions.IsFinite(input.StartTime) || !FloatingPointExtensions.IsFinite(input.EndTime) || input.EndTime < input.StartTime)
                {
                    throw new ArgumentException(RuntimeGuard.Lookup(1924368745) + entry.Key.ToString());
                }
                // Volumes are per hour, and only the part of the input interval inside the
                // GetMinGreen to GetMaxGreen window counts. Example: 600 per hour over 0 to 1800
                // s, with a window of 900 to 3600 s, overlaps 1800 − 900 = 900 s, giving
                // 600·900/3600 = 150. Inputs outside the window clamp to 0 and are skipped.
                double overlap = Math.Max(0f, Math.Min(timings.GetMaxGreen(), input.EndTime) - Math.Max(timings.GetMinGreen(), input.StartTime));
                double volume = input.Volume * overlap / 3600d;
                if (volume == 0d)
                {
                    continue;
                }
                // With SkipHidden on, a missing composition is skipped with a warning and one
                // whose weights add up to zero is skipped silently. With SkipHidden off, both
                // throw.
                if (!network.VehicleCompositions.TryGetValue(input.Composition, out ItemInfo composition))
                {
                    if (options.GetSkipHidden())
                    {
                        AddMessage(
                            RuntimeGuard.Lookup(1924369075),
                            RuntimeGuard.Lookup(1924369066) + entry.Key.ToString() + RuntimeGuard.Lookup(1924369025),
                            RuntimeGuard.Lookup(1924369131) + entry.Key.ToString(),
                            true);
                    }
                    else
                    {
                        throw new ArgumentException(RuntimeGuard.Lookup(1924369118) + entry.Key.ToString());
                    }
                    continue;
                }
                if (composition.GetWeights().Any(w => !FloatingPointExtensions.IsFinite(w.Value) || w.Value < 0f))
                {
                    throw new ArgumentException(RuntimeGuard.Lookup(1924368941) + entry.Key.ToString());
                }
                double totalWeight = composition.GetWeights().Sum(w => (double)w.Value);
                if (totalWeight <= 0d)
                {
                    if (options.GetSkipHidden())
                    {
                        continue;
                    }
                    throw new ArgumentException(RuntimeGuard.Lookup(1924369008) + entry.Key.ToString());
                }
                // Each vehicle type gets volume·weight/total weight, read in type order. Example:
                // 150 with weights 3 and 1 gives 112.5 and 37.5. Every positive share goes into
                // inputVolumes, which the final balance check compares against exited, lost and
                // discarded volume.
                foreach (KeyValuePair<int, float> weight in composition.GetWeights().OrderBy(w => w.Key))
                {
                    double share = volume * weight.Value / totalWeight;
                    if (share == 0d)
                    {
                        continue;
                    }
                    if (!network.VehicleTypes.Any(t => t.ID == weight.Key))
                    {
                        throw new ArgumentException(RuntimeGuard.Lookup(1924368965) + weight.Key.ToString());
                    }
                    AddVolume(inputVolumes, weight.Key, share);
                    // Each seed starts unrouted at distance 0 of the input link, with no markers
                    // set.
                    pendingStates.Push(new PathState
                    {
                        LinkId = input.LinkID,
                        VehicleTypeId = weight.Key,
                        Volume = share,
                        Source = RuntimeGuard.Lookup(1924369131) + entry.Key.ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Builds one RoutingDecisionSpec per decision and files it under its start link. Data
        /// problems don't throw here, except unknown vehicle classes; instead they set
        /// ErrorMessage, so traffic reaching the decision ends as a terminal carrying that text.
        /// Each list is then sorted by start distance and then id, which FindDecision's first-match
        /// search relies on.
        /// </summary>
        private void RegisterDecisions(VISSIMNetwork network, IEnumerable<VehicleInput2> decisions, Dictionary<long, List<RoutingDecisionSpec>> target, bool isPartial)
        {
            foreach (VehicleInput2 decision in decisions.OrderBy(d => d.ID))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var spec = new RoutingDecisionSpec
                {
                    DecisionId = decision.ID,
                    StartLinkId = decision.StartLinkID,
                    StartDistance = decision.StartDistance,
                    IsPartial = isPartial,
                    AllowedVehicleTypes = new HashSet<int>()
                };
                if (decision.AllVehTypes)
                {
                    spec.AllowedVehicleTypes.UnionWith(network.VehicleTypes.Select(t => t.ID));
                }
                else
                {
                    foreach (string vehicleClass in decision.VehicleClass)
                    {
                        if (!int.TryParse(vehicleClass, out int classId) || !network.VehicleClasses.TryGetValue(classId, out SignalSettings settings))
                        {
                            throw new ArgumentException(RuntimeGuard.Lookup(1924369337) + decision.ID.ToString());
                        }
                        spec.AllowedVehicleTypes.UnionWith(settings.AllowedIds);
                    }
                }
                // HasVehicleClassFilter is true when the classes cover fewer types than the
                // network has. NotePartialDecision only annotates decisions where it is set.
                spec.HasVehicleClassFilter = spec.AllowedVehicleTypes.Count < network.VehicleTypes.Count;
                // A decision whose Notes differ, ignoring case, from one fixed lookup text gets an
                // error message instead of being split.
                if (!string.Equals(decision.Notes, RuntimeGuard.Lookup(1924470033), StringComparison.OrdinalIgnoreCase))
                {
                    spec.ErrorMessage = RuntimeGuard.Lookup(1924369280) + decision.Notes + RuntimeGuard.Lookup(1924369380);
                }
                foreach (RouteChoice route in decision.Routes.Values.OrderBy(r => r.ID))
                {
                    RouteOption option = BuildRouteOption(route, spec);
                    // Each route's share comes from GetFractionForVehicle with the run's timings.
                    // A negative or non-finite share sets an error on the whole decision.
                    option.Share = route.GetFractionForVehicle(timings);
                    if (!FloatingPointExtensions.IsFinite(option.Share) || option.Share < 0d)
                    {
                        spec.ErrorMessage = RuntimeGuard.Lookup(1924369179);
                    }
                    spec.RouteOptions.Add(option);
                }
                // The sum is checked separately because finite shares can still add up to
                // infinity.
                if (!FloatingPointExtensions.IsFinite(spec.TotalShare()))
                {
                    spec.ErrorMessage = RuntimeGuard.Lookup(1924369279);
                }
                if (!target.TryGetValue(spec.StartLinkId, out List<RoutingDecisionSpec> list))
                {
                    target.Add(spec.StartLinkId, list = new List<RoutingDecisionSpec>());
                }
                list.Add(spec);
            }
            foreach (List<RoutingDecisionSpec> list in target.Values)
            {
                list.Sort((left, right) => left.StartDistance != right.StartDistance
                    ? left.StartDistance.CompareTo(right.StartDistance)
                    : left.DecisionId.CompareTo(right.DecisionId));
            }
        }

        /// <summary>
        /// Turns a route's link list into spans with start and end distances, checking that links
        /// and connectors alternate and connect. The first span starts at the decision and the last
        /// ends at the route's end distance. Example: links 10, 1001, 20, where connector 1001
        /// leaves link 10 at 80 m and reaches link 20 at 5 m, with the decision at 12 m and the end
        /// at 40 m, give spans 10: 12–80, 1001: 0 to its length, and 20: 5–40. The first problem
        /// sets ErrorMessage and stops, keeping the spans built so far.
        /// </summary>
        private RouteOption BuildRouteOption(RouteChoice route, RoutingDecisionSpec decision)
        {
            var key = new RouteKey(decision.IsPartial ? RoutingEnums.ZoneType.Partial : RoutingEnums.ZoneType.Static, decision.DecisionId, route.ID);
            var option = new RouteOption { DemandSource = key.DemandSource, Key = key, SourceLinkId = decision.DecisionId, IsPartial = decision.IsPartial };
            List<long> linkIds = route.BuildStaticRoute();
            var spans = new List<RouteLinkSpan>();
            for (int index = 0; index < linkIds.Count; index++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!links.TryGetValue(linkIds[index], out LinkInfo link))
                {
                    option.ErrorMessage = RuntimeGuard.Lookup(1924369241) + linkIds[index].ToString();
                    break;
                }
                double start = index == 0 ? decision.StartDistance : 0d;
                double end = index == linkIds.Count - 1 ? route.EndDistance : link.Length;
                // A plain link between two connectors is driven only from where the previous
                // connector arrives to where the next one leaves. Otherwise the ids have to
                // alternate correctly, or the option gets an error.
                if (!link.IsConnector)
                {
                    if (index > 0)
                    {
                        if (!links.TryGetValue(linkIds[index - 1], out LinkInfo previous) || !previous.IsConnector || previous.DownstreamId != link.Id)
                        {
                            option.ErrorMessage = RuntimeGuard.Lookup(1924369573) + link.Id.ToString();
                            break;
                        }
                        start = previous.EndDistance;
                    }
                    if (index < linkIds.Count - 1)
                    {
                        if (!links.TryGetValue(linkIds[index + 1], out LinkInfo next) || !next.IsConnector || next.UpstreamId != link.Id)
                        {
                            option.ErrorMessage = RuntimeGuard.Lookup(1924369573) + link.Id.ToString();
                            break;
                        }
                        end = next.StartDistance;
                    }
                }
                else if ((index > 0 && link.UpstreamId != linkIds[index - 1]) || (index < linkIds.Count - 1 && link.DownstreamId != linkIds[index + 1]))
                {
                    option.ErrorMessage = RuntimeGuard.Lookup(1924369560) + link.Id.ToString();
                    break;
                }
                // Positions may exceed the link length by up to 0.01, and fall below 0 or below
                // start by up to 1e-7, before the span is rejected. Accepted values are clamped to
                // [0, length].
                if (!FloatingPointExtensions.IsFinite(start) || !FloatingPointExtensions.IsFinite(end) || start < -1e-07 || end > link.Length + 0.01 || end < start - 1e-07)
                {
                    option.ErrorMessage = RuntimeGuard.Lookup(1924369662) + link.Id.ToString();
                    break;
                }
                spans.Add(new RouteLinkSpan { LinkId = link.Id, FromDistance = Math.Max(0d, start), ToDistance = Math.Min(link.Length, end) });
            }
            // A route that starts on a different link than its decision gets an error even when
            // all its spans are valid.
            if (route.StartLinkID != decision.StartLinkId)
            {
                option.ErrorMessage = RuntimeGuard.Lookup(1924369608);
            }
            option.Spans = spans.ToArray();
            // When a link id appears more than once, LinkPositions keeps its last index, because
            // later spans overwrite earlier ones.
            option.LinkPositions = new Dictionary<long, int>();
            for (int index = 0; index < option.Spans.Length; index++)
            {
                option.LinkPositions[option.Spans[index].LinkId] = index;
            }
            return option;
        }

        /// <summary>
        /// Expands and propagates each vehicle type in turn. It then writes the ambiguity and
        /// connector-exit messages, checks the volume balance and packs every bucket into a
        /// RoutingSnapshot.
        /// </summary>
        public RoutingSnapshot BuildResult()
        {
            // Vehicle types run one after another on separate graphs, in ascending type id. Each
            // pass builds nodes, expands them and propagates before the next type starts.
            IGrouping<int, PathState>[] groups = pendingStates.GroupBy(s => s.VehicleTypeId).OrderBy(g => g.Key).ToArray();
            pendingStates.Clear();
            foreach (IGrouping<int, PathState> group in groups)
            {
                int iterations = 0;
                // All seeds of a type that produce the same key share one node, and their volumes
                // add up. GetNode pushes each new node onto nodeStack.
                foreach (PathState pending in group)
                {
                    GetNode(pending).Volume += pending.Volume;
                }
                while (nodeStack.Count > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    currentNode = nodeStack.Pop();
                    // The node's path is normalized to volume 1, so the edges the advance methods
                    // record from this clone carry fractions.
                    PathState state = currentNode.Path.Clone();
                    // Once a type has used MaxIterations expansions, each remaining node becomes a
                    // terminal holding its whole volume. That volume ends up lost with a message
                    // rather than disappearing.
                    if (iterations >= options.GetMaxIterations())
                    {
                        AddTerminal(state, RuntimeGuard.Lookup(1924369436), RuntimeGuard.Lookup(1924369420));
                        continue;
                    }
                    processedSteps++;
                    iterations++;
                    // A state on an unknown link, or outside [−1e-7, length + 0.01], also ends as
                    // a terminal. Unrouted states go through AdvanceUnrouted and states on a route
                    // through AdvanceRouted.
                    if (!links.TryGetValue(state.LinkId, out LinkInfo link) || state.Distance < -1e-07 || state.Distance > link.Length + 0.01)
                    {
                        AddTerminal(state, RuntimeGuard.Lookup(1924369843), RuntimeGuard.Lookup(1924369833));
                    }
                    else if (state.Trail.Count == 0)
                    {
                        AdvanceUnrouted(state, link);
                    }
                    else
                    {
                        AdvanceRouted(state);
                    }
                }
                // Propagation runs once per type. nodesByKey is cleared afterwards, so no node of
                // one type is reused for the next.
                PropagateVolumes();
                nodesByKey.Clear();
                currentNode = null;
            }
            cancellationToken.ThrowIfCancellationRequested();

            // A group that lost volume gets a non-warning message, worded differently when all
            // solvers failed, and its reachable links join ambiguousLinks. A group solved without
            // loss only gets a warning about its unrouted volume.
            var ambiguousLinks = new HashSet<long>();
            foreach (AmbiguityGroup ambiguity in ambiguityGroups.Values)
            {
                if (ambiguity.AmbiguousVolume > 0d)
                {
                    string text = ambiguity.IsFullyUnrouted
                        ? RuntimeGuard.Lookup(1924370101) + ambiguity.Summary + RuntimeGuard.Lookup(1924369862) + FormatVolume(ambiguity.AmbiguousVolume) + RuntimeGuard.Lookup(1924370077) + ambiguity.GroupKey + ambiguity.Description
                        : RuntimeGuard.Lookup(1924369891) + ambiguity.Summary + RuntimeGuard.Lookup(1924369862) + FormatVolume(ambiguity.AmbiguousVolume) + RuntimeGuard.Lookup(1924369864) + ambiguity.GroupKey + ambiguity.Description;
                    messages.Add(new TemplateReference(RuntimeGuard.Lookup(1924369905), text, RuntimeGuard.Lookup(1924369925), false, ambiguity.LinkIds));
                    ambiguousLinks.UnionWith(ambiguity.UpstreamLinkIds);
                }
                else if (ambiguity.UnroutedVolume > 0d)
                {
                    messages.Add(new TemplateReference(
                        RuntimeGuard.Lookup(1924370033),
                        RuntimeGuard.Lookup(1924370019) + ambiguity.Summary + RuntimeGuard.Lookup(1924369862) + FormatVolume(ambiguity.UnroutedVolume) + RuntimeGuard.Lookup(1924370014) + ambiguity.GroupKey + ambiguity.Description,
                        RuntimeGuard.Lookup(1924369925),
                        true,
                        ambiguity.LinkIds));
                }
            }

            // Connector exits are reported in link, connector, then source order, with one warning
            // each naming both ids.
            foreach (KeyValuePair<ValueTuple<string, long, long>, double> exit in connectorExits
                .OrderBy(p => p.Key.Item2)
                .ThenBy(p => p.Key.Item3)
                .ThenBy(p => p.Key.Item1, StringComparer.Ordinal))
            {
                string text = string.Concat(
                    RuntimeGuard.Lookup(1924370375),
                    FormatVolume(exit.Value),
                    RuntimeGuard.Lookup(1924471234),
                    exit.Key.Item1,
                    RuntimeGuard.Lookup(1924370239),
                    exit.Key.Item2.ToString(),
                    RuntimeGuard.Lookup(1924370245),
                    exit.Key.Item3.ToString(),
                    RuntimeGuard.Lookup(1924370608));
                messages.Add(new TemplateReference(RuntimeGuard.Lookup(1924370408), text, exit.Key.Item1, true, new long[] { exit.Key.Item2, exit.Key.Item3 }));
            }

            // Every input type must balance: input equals exited plus lost plus discarded within
            // max(1e-6, input·1e-9). Example: 112.5 in, with 100 exited and 12.5 lost, passes.
            // Volume that went missing during propagation throws InvalidOperationException instead
            // of returning a snapshot.
            double value;
            foreach (KeyValuePair<int, double> input in inputVolumes)
            {
                double exited = exitedVolumes.TryGetValue(input.Key, out value) ? value : 0d;
                double lost = lostVolumes.TryGetValue(input.Key, out value) ? value : 0d;
                double discarded = discardedVolumes.TryGetValue(input.Key, out value) ? value : 0d;
                if (Math.Abs(input.Value - exited - lost - discarded) > Math.Max(1e-06, input.Value * 1e-09))
                {
                    throw new InvalidOperationException(RuntimeGuard.Lookup(1924370637) + input.Key.ToString());
                }
            }

            return new RoutingSnapshot(
                timings,
                options,
                linkVolumes,
                BuildProfiles(),
                inputVolumes,
                exitedVolumes,
                lostVolumes,
                messages,
                processedSteps,
                discardedVolumes,
                new GlobalSettings2(timings, parkingDecisionVolumes, parkingUnassignedVolumes, parkingLotVolumes, parkingStatus),
                linkVolumesByLabel,
                decisionVolumes,
                bypassVolumes,
                routeVolumes,
                completedRouteVolumes,
                ambiguousLinks);
        }

        /// <summary>
        /// Returns the node for a state's position and routing, creating it with its counting
        /// structures when the key is new.
        /// </summary>
        private PathNode GetNode(PathState state)
        {
            // The key is DescribeState, plus the source when labels are shown or whole-link
            // counting is RouteContributions. Streams from different sources therefore merge into
            // one node only when no per-source data has to be kept apart.
            string key = DescribeState(state)
                + (options.GetShowLabels() || options.GetWholeLinkCounting() == WholeLinkCountingMode.RouteContributions
                    ? RuntimeGuard.Lookup(1924536365) + state.Source
                    : string.Empty);
            if (!nodesByKey.TryGetValue(key, out PathNode node))
            {
                PathState path = state.Clone();
                // Node paths always carry volume 1. The real volume sits in node.Volume, and edges
                // built from the path are fractions of it.
                path.Volume = 1d;
                // At most one of LastVolumes and VolumesByLabel is created. By-label counting
                // needs warnings and RouteContributions, while plain per-link counting needs
                // warnings alone.
                bool byLabel = options.GetWarnings() && options.GetWholeLinkCounting() == WholeLinkCountingMode.RouteContributions;
                node = new PathNode { Path = path };
                node.Annotations = options.GetAllowOneWay() ? new List<LinkTransition>() : null;
                node.LastVolumes = options.GetWarnings() && !byLabel ? new Dictionary<long, double>() : null;
                node.VolumesByLabel = byLabel ? new Dictionary<string, Dictionary<long, double>>() : null;
                nodesByKey.Add(key, node);
                if (byLabel)
                {
                    // The label joins the trail's demand sources, outermost first, or is the input
                    // source for an unrouted state. A child entering a nested route extends it,
                    // which ProcessNode's prefix test relies on.
                    string label = string.Empty;
                    foreach (RouteCursor cursor in path.Trail)
                    {
                        label = label.Length == 0 ? cursor.Option.DemandSource : label + RuntimeGuard.Lookup(1924552143) + cursor.Option.DemandSource;
                    }
                    if (path.Trail.Count == 0)
                    {
                        label = path.Source;
                    }
                    node.Label = label;
                    RouteCursor last = path.Trail.LastOrDefault();
                    RouteOption option = last != null ? last.Option : null;
                    // A node isn't counted on the first link of its innermost route, which the
                    // enclosing label has already counted. It is also not counted on the last span
                    // of a partial route, where that route rejoins the route it came from.
                    node.IsCounted = option == null
                        || (path.LinkId != option.Spans[0].LinkId && (!option.IsPartial || last.Index != option.Spans.Length - 1));
                    // ShortLabel adds the first cursor's partial-decision notes on partial routes.
                    // ValidateLinks can then keep separate per-link totals for each outcome that
                    // NotePartialDecision recorded.
                    node.ShortLabel = label
                        + (option != null && option.IsPartial && path.Trail[0].Note != null
                            ? RuntimeGuard.Lookup(1924376687) + path.Trail[0].Note + RuntimeGuard.Lookup(1924562061)
                            : string.Empty);
                }
                // Only new nodes are pushed, so each distinct state is expanded once however many
                // paths lead to it.
                nodeStack.Push(node);
            }
            return node;
        }

        /// <summary>
        /// Adds an edge from the node being expanded to the node for state, carrying state.Volume
        /// as a fraction of the parent's volume. The target node is created and queued if it is
        /// new.
        /// </summary>
        private void AddContribution(PathState state)
        {
            currentNode.Contributions.Add(new FlowContribution { Path = GetNode(state), Volume = state.Volume });
        }

        /// <summary>
        /// Moves volume from the seeds through one vehicle type's graph. It finds strongly
        /// connected components with Kosaraju's algorithm and makes each cycle a RouteGroup. It
        /// then processes nodes and groups in topological order, so each one runs only after all of
        /// its outside sources.
        /// </summary>
        private void PropagateVolumes()
        {
            // Children is the reverse of the contributions. It is only used to find strongly
            // connected components below.
            foreach (PathNode node in nodesByKey.Values)
            {
                foreach (FlowContribution contribution in node.Contributions.Where(c => c.Path != null))
                {
                    contribution.Path.Children.Add(node);
                }
            }

            // First pass of Kosaraju's algorithm: an iterative depth-first search along
            // contributions records nodes in finish order. A second stack entry with true marks
            // the point where a node's descendants are done.
            var visited = new HashSet<PathNode>();
            var finishOrder = new List<PathNode>();
            foreach (PathNode root in nodesByKey.Values)
            {
                if (visited.Contains(root))
                {
                    continue;
                }
                var pending = new Stack<Tuple<PathNode, bool>>();
                pending.Push(Tuple.Create(root, false));
                while (pending.Count > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Tuple<PathNode, bool> entry = pending.Pop();
                    if (entry.Item2)
                    {
                        finishOrder.Add(entry.Item1);
                        continue;
                    }
                    if (!visited.Add(entry.Item1))
                    {
                        continue;
                    }
                    pending.Push(Tuple.Create(entry.Item1, true));
                    foreach (FlowContribution contribution in entry.Item1.Contributions)
                    {
                        if (contribution.Path != null && !visited.Contains(contribution.Path))
                        {
                            pending.Push(Tuple.Create(contribution.Path, false));
                        }
                    }
                }
            }
            visited.Clear();

            // Second pass: taking nodes in reverse finish order and walking Children, the reversed
            // edges, collects one strongly connected component per unvisited start node.
            var components = new List<List<PathNode>>();
            for (int index = finishOrder.Count - 1; index >= 0; index--)
            {
                if (!visited.Add(finishOrder[index]))
                {
                    continue;
                }
                var members = new List<PathNode>();
                var stack = new Stack<PathNode>();
                stack.Push(finishOrder[index]);
                while (stack.Count > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    PathNode member = stack.Pop();
                    members.Add(member);
                    foreach (PathNode child in member.Children)
                    {
                        if (visited.Add(child))
                        {
                            stack.Push(child);
                        }
                    }
                }
                // Only components with a cycle become groups: two or more members, or a single
                // node that contributes to itself.
                if (members.Count > 1 || members[0].Contributions.Any(c => c.Path == members[0]))
                {
                    components.Add(members);
                }
            }

            // DescribeGroup runs inside CreateGroup, while node paths and contributions are still
            // intact.
            List<RouteGroup> groups = components.Select(CreateGroup).ToList();
            foreach (RouteGroup group in groups)
            {
                foreach (PathNode member in group.Routes)
                {
                    member.Group = group;
                }
            }

            // Each edge entering a node from outside its group counts as one dependency. For a
            // group member it is also added to the group's PendingCount, so the group waits for
            // all outside inflow. Edges inside one group are left out.
            foreach (PathNode node in nodesByKey.Values)
            {
                foreach (FlowContribution contribution in node.Contributions.Where(c => c.Path != null && (c.Path.Group == null || c.Path.Group != node.Group)))
                {
                    contribution.Path.PendingDependencies++;
                    if (contribution.Path.Group != null)
                    {
                        contribution.Path.Group.PendingCount++;
                    }
                }
            }

            // Topological processing: plain nodes are taken first, then groups whose outside
            // inflow is complete. A node only runs after every source has added its volume.
            var ready = new Queue<PathNode>(nodesByKey.Values.Where(n => n.PendingDependencies == 0 && n.Group == null));
            var readyGroups = new Queue<RouteGroup>(groups.Where(g => g.PendingCount == 0));
            while (ready.Count > 0 || readyGroups.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (ready.Count > 0)
                {
                    ProcessNode(ready.Dequeue(), ready, readyGroups);
                    continue;
                }
                RouteGroup group = readyGroups.Dequeue();
                // When a group can't be solved, every member's outgoing edges are replaced by one
                // ambiguity terminal with fraction 1, so its inflow is booked as lost instead of
                // circulating. Targets outside the group are released first: their edges from this
                // member disappear, and their pending counts would otherwise never reach zero.
                if (!SolveGroup(group))
                {
                    foreach (PathNode member in group.Routes)
                    {
                        foreach (FlowContribution contribution in member.Contributions)
                        {
                            if (contribution.Path != null && contribution.Path.Group != group)
                            {
                                Release(contribution.Path, ready, readyGroups);
                            }
                        }
                        // Annotations and ParkingChoice are cleared as well, so a failed member
                        // adds neither profile volume nor parking volume.
                        member.Annotations?.Clear();
                        member.Contributions.Clear();
                        member.ParkingChoice = null;
                        member.Contributions.Add(new FlowContribution
                        {
                            Volume = 1d,
                            Kind = RuntimeGuard.Lookup(1924369905),
                            Name = group.Key,
                            Source = member.Path.Source
                        });
                    }
                }
                // Members are processed after solving. ProcessNode skips their edges inside the
                // group, because SolveGroup already folded those edges into the volumes.
                foreach (PathNode member in group.Routes)
                {
                    ProcessNode(member, ready, readyGroups);
                }
            }
        }

        /// <summary>
        /// Runs once per node, in dependency order. With positive volume it first books the node's
        /// own statistics: decision, route, parking, link and profile volumes. It then passes
        /// volume along every edge and finally releases the node's data.
        /// </summary>
        private void ProcessNode(PathNode node, Queue<PathNode> ready, Queue<RouteGroup> readyGroups)
        {
            int vehicleType = node.Path.VehicleTypeId;
            if (node.Volume > 0d)
            {
                // A node created at a decision carries ParentDecision when KeepTemp is on. Allowed
                // types count as decision volume and are spread over the routes by share; other
                // types count as bypass volume.
                if (node.ParentDecision != null)
                {
                    RoutingDecisionSpec decision = node.ParentDecision;
                    bool allowed = decision.AllowedVehicleTypes.Contains(vehicleType);
                    AddVolume(allowed ? decisionVolumes : bypassVolumes, decision.DecisionId, vehicleType, node.Volume);
                    if (allowed)
                    {
                        foreach (RouteOption option in decision.RouteOptions.Where(o => o.Share > 0d))
                        {
                            AddVolume(routeVolumes, option.Key, vehicleType, node.Volume * option.Share / decision.TotalShare());
                        }
                    }
                }
                // RouteKey is set only on the node where a static route ended, so each stream
                // completing that route is counted once.
                if (node.RouteKey.HasValue)
                {
                    AddVolume(completedRouteVolumes, node.RouteKey.Value, vehicleType, node.Volume);
                }
                if (node.ParkingChoice != null)
                {
                    // The parked share is credited to the decision and split evenly over its lots,
                    // or counted as unassigned when there are none. The node's full volume still
                    // goes on downstream through its edge.
                    double parked = node.Volume * node.ParkingChoice.ShareFraction;
                    AddVolume(parkingDecisionVolumes[node.ParkingChoice.ParkingId], vehicleType, parked);
                    if (node.ParkingChoice.ExitLinkIds.Length == 0)
                    {
                        AddVolume(parkingUnassignedVolumes[node.ParkingChoice.ParkingId], vehicleType, parked);
                    }
                    foreach (long lotId in node.ParkingChoice.ExitLinkIds)
                    {
                        AddVolume(parkingLotVolumes[lotId], vehicleType, parked / node.ParkingChoice.ExitLinkIds.Length);
                    }
                }
                // In by-label mode the node counts link volume under its own label. VolumesByLabel
                // tells it what its ancestors under that label already counted on this link.
                if (node.VolumesByLabel != null)
                {
                    if (!node.VolumesByLabel.TryGetValue(node.Label, out Dictionary<long, double> counted))
                    {
                        node.VolumesByLabel.Add(node.Label, counted = new Dictionary<long, double>());
                    }
                    double alreadyCounted = counted.TryGetValue(node.Path.LinkId, out double previous) ? previous : 0d;
                    // increment is the node's volume minus what the lineage already counted on
                    // this link, floored at zero. Example: 100 enters link 7 and the first node
                    // there counts 100; a later node still on link 7 under the same label finds
                    // 100 and adds nothing. Group members use PreviousVolume plus CarriedVolume
                    // instead, because their solved Volume includes flow circulating on the same
                    // link.
                    double increment = node.Group == null
                        ? Math.Max(0d, node.Volume - alreadyCounted)
                        : Math.Max(0d, node.PreviousVolume - alreadyCounted) + node.CarriedVolume;
                    if (node.IsCounted && increment > 0d && linkVolumes.TryGetValue(node.Path.LinkId, out Dictionary<int, double> linkTotals))
                    {
                        AddVolume(linkTotals, vehicleType, increment);
                        if (options.GetValidateLinks())
                        {
                            if (!linkVolumesByLabel.TryGetValue(node.Path.LinkId, out Dictionary<string, Dictionary<int, double>> byLabel))
                            {
                                linkVolumesByLabel.Add(node.Path.LinkId, byLabel = new Dictionary<string, Dictionary<int, double>>());
                            }
                            AddVolume(byLabel, node.ShortLabel, vehicleType, increment);
                        }
                    }
                    // Storing the node's volume under its own label lets descendants with the same
                    // or a longer label skip volume already counted on this link.
                    counted[node.Path.LinkId] = node.Volume;
                }
                else if (options.GetWarnings() && linkVolumes.TryGetValue(node.Path.LinkId, out Dictionary<int, double> volumes))
                {
                    double alreadyCounted = node.LastVolumes.TryGetValue(node.Path.LinkId, out double previous) ? previous : 0d;
                    AddVolume(volumes, vehicleType, node.Group == null
                        ? Math.Max(0d, node.Volume - alreadyCounted)
                        : Math.Max(0d, node.PreviousVolume - alreadyCounted) + node.CarriedVolume);
                    node.LastVolumes[node.Path.LinkId] = node.Volume;
                }
                // Each transition adds the node's volume from its start distance to its end
                // distance in the profiles, and also per label when labels are shown.
                if (node.Annotations != null)
                {
                    foreach (LinkTransition transition in node.Annotations)
                    {
                        AddProfileVolume(transition.LinkId, transition.FromDistance, vehicleType, node.Volume);
                        AddProfileVolume(transition.LinkId, transition.ToDistance, vehicleType, -node.Volume);
                        if (options.GetShowLabels())
                        {
                            AddLabelVolume(transition.LinkId, transition.FromDistance, transition.PathLabel, node.Volume);
                            AddLabelVolume(transition.LinkId, transition.ToDistance, transition.PathLabel, -node.Volume);
                        }
                    }
                }
            }

            // Every edge passes node volume times edge fraction on. Terminal edges book it as
            // discarded, exited or lost; edges to nodes add it to the target and release the
            // target.
            string separator = RuntimeGuard.Lookup(1924552143);
            foreach (FlowContribution contribution in node.Contributions)
            {
                double volume = node.Volume * contribution.Volume;
                if (contribution.Path == null)
                {
                    if (volume <= 0d)
                    {
                        continue;
                    }
                    // Terminal kinds are compared with the texts used where the terminals were
                    // created. The discard kind comes from AdvanceUnrouted, no kind or the
                    // connector-exit kind means an exit, and the ambiguity kind comes from failed
                    // groups. Any other kind is lost volume and is reported as a message.
                    if (contribution.Kind == RuntimeGuard.Lookup(1924370434))
                    {
                        AddVolume(discardedVolumes, vehicleType, volume);
                    }
                    else if (contribution.Kind == null || contribution.Kind == RuntimeGuard.Lookup(1924370554))
                    {
                        AddVolume(exitedVolumes, vehicleType, volume);
                        if (contribution.Kind != null)
                        {
                            var exitKey = new ValueTuple<string, long, long>(contribution.Source, contribution.StartId, contribution.EndId);
                            connectorExits[exitKey] = (connectorExits.TryGetValue(exitKey, out double existing) ? existing : 0d) + volume;
                        }
                    }
                    else if (contribution.Kind == RuntimeGuard.Lookup(1924369905))
                    {
                        AddVolume(lostVolumes, vehicleType, volume);
                        // Ambiguity terminals carry the group key in Name, which selects the group
                        // to charge.
                        ambiguityGroups[contribution.Name].AmbiguousVolume += volume;
                    }
                    else
                    {
                        AddVolume(lostVolumes, vehicleType, volume);
                        AddMessage(contribution.Kind, contribution.Name, contribution.Source, false);
                    }
                    continue;
                }

                // Edges inside the node's own group are skipped, because the solved volumes
                // already contain their flow.
                if (node.Group != null && contribution.Path.Group == node.Group)
                {
                    continue;
                }
                // Adding the volume here and then releasing the target keeps the target waiting
                // until every one of its sources has contributed.
                contribution.Path.Volume += volume;
                // Counts travel to the child under every label that equals the child's label or is
                // a prefix of it, scaled by the edge fraction. An ancestor's counts thus follow
                // nested routes, but are dropped once the child's label no longer extends them.
                if (volume > 0d && node.VolumesByLabel != null)
                {
                    foreach (KeyValuePair<string, Dictionary<long, double>> labelEntry in node.VolumesByLabel)
                    {
                        if (contribution.Path.Label != labelEntry.Key && !contribution.Path.Label.StartsWith(labelEntry.Key + separator, StringComparison.Ordinal))
                        {
                            continue;
                        }
                        if (!contribution.Path.VolumesByLabel.TryGetValue(labelEntry.Key, out Dictionary<long, double> target))
                        {
                            contribution.Path.VolumesByLabel.Add(labelEntry.Key, target = new Dictionary<long, double>());
                        }
                        // depth is the number of separators in the label, which is the trail
                        // position of the route that label ends with.
                        int depth = labelEntry.Key.Split(new[] { separator }, StringSplitOptions.None).Length - 1;
                        RouteCursor cursor = contribution.Path.Path.Trail.Count > depth ? contribution.Path.Path.Trail[depth] : null;
                        foreach (KeyValuePair<long, double> linkEntry in labelEntry.Value)
                        {
                            // Only links that route still has at or ahead of the child's cursor
                            // keep their counts; links not on that route are dropped.
                            if (cursor != null && (!cursor.Option.LinkPositions.TryGetValue(linkEntry.Key, out int position) || position < cursor.Index))
                            {
                                continue;
                            }
                            target[linkEntry.Key] = (target.TryGetValue(linkEntry.Key, out double existing) ? existing : 0d) + linkEntry.Value * contribution.Volume;
                        }
                    }
                }
                else if (volume > 0d && options.GetWarnings())
                {
                    foreach (KeyValuePair<long, double> linkEntry in node.LastVolumes)
                    {
                        contribution.Path.LastVolumes[linkEntry.Key] = (contribution.Path.LastVolumes.TryGetValue(linkEntry.Key, out double existing) ? existing : 0d) + linkEntry.Value * contribution.Volume;
                    }
                }
                Release(contribution.Path, ready, readyGroups);
            }

            // The node's bookkeeping is released once its volume has been passed on.
            node.LastVolumes = null;
            node.VolumesByLabel = null;
            node.Children.Clear();
            node.Path = null;
            node.Annotations?.Clear();
            node.Contributions.Clear();
            node.Label = null;
            node.ShortLabel = null;
        }

        /// <summary>
        /// Marks one incoming edge of node as done. For a group member the group's count drops
        /// instead, so the group is queued once, when its last outside inflow arrives.
        /// </summary>
        private static void Release(PathNode node, Queue<PathNode> ready, Queue<RouteGroup> readyGroups)
        {
            if (node.Group != null)
            {
                node.Group.PendingCount--;
                if (node.Group.PendingCount == 0)
                {
                    readyGroups.Enqueue(node.Group);
                }
            }
            else
            {
                node.PendingDependencies--;
                if (node.PendingDependencies == 0)
                {
                    ready.Enqueue(node);
                }
            }
        }

        /// <summary>
        /// Finds the steady volumes of one circular group from its outside inflow. Volume entering
        /// a member keeps circulating along the in-group edges and leaves along the others, so the
        /// result is x = seed + Tx. Returns false when nothing leaves the group, or when no solver
        /// gives an answer that passes IsResidualSmall. PropagateVolumes then turns the group's
        /// inflow into ambiguous loss.
        /// </summary>
        private bool SolveGroup(RouteGroup group)
        {
            List<PathNode> members = group.Routes;
            var indexOf = new Dictionary<PathNode, int>();
            for (int index = 0; index < members.Count; index++)
            {
                indexOf.Add(members[index], index);
            }
            // At this point member volumes hold the outside inflow only, because in-group edges
            // were left out of the dependency counts and haven't run.
            double[] seed = members.Select(m => m.Volume).ToArray();
            foreach (PathNode member in members)
            {
                member.PreviousVolume = member.Volume;
            }
            double total = seed.Sum();
            // A group with no inflow needs no solve, and its members stay at zero.
            if (total <= 0d)
            {
                return true;
            }

            // moves[target] lists (source, fraction) for every in-group edge, the layout all three
            // solvers read.
            List<KeyValuePair<int, double>>[] moves = members.Select(m => new List<KeyValuePair<int, double>>()).ToArray();
            bool leavesGroup = false;
            int moveCount = 0;
            for (int source = 0; source < members.Count; source++)
            {
                foreach (FlowContribution contribution in members[source].Contributions)
                {
                    if (contribution.Path != null && contribution.Path.Group == group)
                    {
                        moves[indexOf[contribution.Path]].Add(new KeyValuePair<int, double>(source, contribution.Volume));
                        moveCount++;
                    }
                    else if (contribution.Volume > 0d)
                    {
                        leavesGroup = true;
                    }
                }
            }
            // If no positive share ever leaves the group, the volume would circulate without end,
            // so the group is given up at once.
            if (!leavesGroup)
            {
                return false;
            }

            double[] volumes = (double[])seed.Clone();
            // Gauss-Seidel sweeps get max(1000, 50,000,000/(moves + members)). Example: 10 members
            // with 15 moves allow 2,000,000 sweeps, while 100,000 entries get only the minimum of
            // 1000.
            if (!HasConverged(moves, seed, total, Math.Max(1000, 50000000 / (moveCount + members.Count)), volumes, cancellationToken))
            {
                // SolveEquilibrium starts from the last sweep unless that sweep holds a non-finite
                // or negative value, in which case it starts from the seed.
                if (volumes.Any(v => !FloatingPointExtensions.IsFinite(v) || v < 0d))
                {
                    volumes = (double[])seed.Clone();
                }
                // SolveEquilibrium takes GetMaxDistance as its work budget, and its result counts
                // only if IsResidualSmall accepts it. Otherwise elimination runs with a
                // sixty-fourth of that budget.
                double[] solved = SolveEquilibrium(moves, seed, total, volumes, options.GetMaxDistance(), cancellationToken);
                if (solved == null || !IsResidualSmall(moves, seed, solved))
                {
                    solved = SolveSparseSystem(moves, seed, options.GetMaxDistance() / 64L, cancellationToken, out bool unavailable);
                    // Elimination that hit a near-zero pivot gives up without setting
                    // IsFullyUnrouted. Elimination that ran out of budget, or whose result fails
                    // the residual test, marks the group fully unrouted before giving up.
                    if (solved == null && !unavailable)
                    {
                        return false;
                    }
                    if (solved != null && !IsResidualSmall(moves, seed, solved))
                    {
                        solved = null;
                    }
                }
                if (solved == null)
                {
                    ambiguityGroups[group.Key].IsFullyUnrouted = true;
                    return false;
                }
                volumes = solved;
            }

            // Each member takes its solved volume, and volume arriving from members on other links
            // is summed as CarriedVolume. Example: A on link 3 and B on link 4, with A→B 0.6, B→A
            // 0.5 and an inflow of 10 into A, solve to A ≈ 14.29 and B ≈ 8.57. A carries 0.5·8.57
            // ≈ 4.29, so link 3 counts 10 + 4.29.
            for (int index = 0; index < members.Count; index++)
            {
                members[index].Volume = volumes[index];
                foreach (KeyValuePair<int, double> move in moves[index])
                {
                    if (members[move.Key].Path.LinkId != members[index].Path.LinkId)
                    {
                        members[index].CarriedVolume += volumes[move.Key] * move.Value;
                    }
                }
            }
            // Solved groups add their outside inflow to UnroutedVolume, for the warning that
            // BuildResult writes.
            ambiguityGroups[group.Key].UnroutedVolume += total;
            return true;
        }

        /// <summary>
        /// Builds the key that names a group from its distinct link and connector ids and the route
        /// keys on its members' trails. The first time a key appears, it registers an
        /// AmbiguityGroup with a summary and a sample cycle. Vehicle types whose loops cover the
        /// same links and routes share the key, and their reachable links are merged.
        /// </summary>
        private string DescribeGroup(List<PathNode> members)
        {
            List<long> linkIds = members.Select(m => m.Path.LinkId).Distinct().OrderBy(id => id).ToList();
            var upstreamLinks = new HashSet<long>(linkIds);
            var reached = new HashSet<PathNode>(members);
            // Every node reachable along contributions from the members is collected, and their
            // links are stored as UpstreamLinkIds. BuildResult adds these links to ambiguousLinks
            // when the group loses volume.
            var stack = new Stack<PathNode>(members);
            while (stack.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                foreach (FlowContribution contribution in stack.Pop().Contributions)
                {
                    if (contribution.Path != null && reached.Add(contribution.Path))
                    {
                        upstreamLinks.Add(contribution.Path.Path.LinkId);
                        stack.Push(contribution.Path);
                    }
                }
            }

            // Route keys are de-duplicated and sorted by their formatted text with ordinal
            // comparison, so the key doesn't depend on member order.
            List<string> routes = members
                .SelectMany(m => m.Path.Trail.Select(c => c.Option.Key))
                .Distinct()
                .OrderBy(k => FormatRouteKey(k), StringComparer.Ordinal)
                .Select(FormatRouteKey)
                .ToList();
            List<string> plainLinks = linkIds.Where(IsPlainLink).Select(id => id.ToString(CultureInfo.InvariantCulture)).ToList();
            List<string> connectors = linkIds.Where(IsConnectorLink).Select(id => id.ToString(CultureInfo.InvariantCulture)).ToList();

            var parts = new List<string>();
            if (plainLinks.Count > 0)
            {
                parts.Add((plainLinks.Count == 1 ? RuntimeGuard.Lookup(1924553989) : RuntimeGuard.Lookup(1924370519)) + JoinShort(plainLinks));
            }
            if (connectors.Count > 0)
            {
                parts.Add((connectors.Count == 1 ? RuntimeGuard.Lookup(1924553993) : RuntimeGuard.Lookup(1924370522)) + JoinShort(connectors));
            }
            // Link ids are sorted before the key is built, so the same loop gives the same key
            // whatever order its members were found in.
            string key = RuntimeGuard.Lookup(1924370868)
                + string.Join(RuntimeGuard.Lookup(1924559995), parts)
                + RuntimeGuard.Lookup(1924545334)
                + (routes.Count == 0
                    ? RuntimeGuard.Lookup(1924370834)
                    : RuntimeGuard.Lookup(1924370878) + JoinShort(routes) + RuntimeGuard.Lookup(1924545334));

            if (ambiguityGroups.TryGetValue(key, out AmbiguityGroup existing))
            {
                existing.UpstreamLinkIds.UnionWith(upstreamLinks);
            }
            else
            {
                var summary = new List<string>();
                if (plainLinks.Count > 0)
                {
                    summary.Add(CountLabel(plainLinks.Count, RuntimeGuard.Lookup(1924545839)));
                }
                if (connectors.Count > 0)
                {
                    summary.Add(CountLabel(connectors.Count, RuntimeGuard.Lookup(1924545808)));
                }
                summary.Add(routes.Count == 0 ? RuntimeGuard.Lookup(1924370910) : CountLabel(routes.Count, RuntimeGuard.Lookup(1924541512)));
                ambiguityGroups.Add(key, new AmbiguityGroup
                {
                    Summary = string.Join(RuntimeGuard.Lookup(1924542309), summary),
                    GroupKey = key,
                    Description = DescribeCycle(members),
                    LinkIds = linkIds,
                    UpstreamLinkIds = upstreamLinks
                });
            }
            return key;
        }

        /// <summary>
        /// Finds one concrete loop for the message. A breadth-first search inside the group starts
        /// from a member on a route, or from the first member, and stops at the first edge back to
        /// the start. The path is rebuilt from the parent links and rendered as route keys and link
        /// ids, with repeats in a row collapsed. An empty string comes back when no edge returns to
        /// the start.
        /// </summary>
        private string DescribeCycle(List<PathNode> members)
        {
            var memberSet = new HashSet<PathNode>(members);
            PathNode start = members.FirstOrDefault(m => m.Path.Trail.Count > 0) ?? members[0];
            var parent = new Dictionary<PathNode, PathNode>();
            var queue = new Queue<PathNode>();
            queue.Enqueue(start);
            PathNode closing = null;
            while (queue.Count > 0 && closing == null)
            {
                cancellationToken.ThrowIfCancellationRequested();
                PathNode current = queue.Dequeue();
                foreach (FlowContribution contribution in current.Contributions)
                {
                    if (contribution.Path == null || !memberSet.Contains(contribution.Path))
                    {
                        continue;
                    }
                    if (contribution.Path == start)
                    {
                        closing = current;
                        break;
                    }
                    if (parent.ContainsKey(contribution.Path))
                    {
                        continue;
                    }
                    parent.Add(contribution.Path, current);
                    queue.Enqueue(contribution.Path);
                }
            }
            if (closing == null)
            {
                return string.Empty;
            }

            // Walking parents from the closing node gives the loop backwards. After reversing, the
            // start stands at both ends, so a self-loop shows as start, start.
            var cycle = new List<PathNode>();
            for (PathNode node = closing; node != start; node = parent[node])
            {
                cycle.Add(node);
            }
            cycle.Add(start);
            cycle.Reverse();
            cycle.Add(start);

            var routes = new List<string>();
            var linkLabels = new List<string>();
            foreach (PathNode node in cycle)
            {
                string route = node.Path.Trail.Count == 0 ? RuntimeGuard.Lookup(1924370910) : FormatRouteKey(node.Path.Trail.Last().Option.Key);
                if (routes.Count == 0 || routes[routes.Count - 1] != route)
                {
                    routes.Add(route);
                }
                string linkId = node.Path.LinkId.ToString(CultureInfo.InvariantCulture);
                if (linkLabels.Count == 0 || linkLabels[linkLabels.Count - 1] != linkId)
                {
                    linkLabels.Add(linkId);
                }
            }
            return RuntimeGuard.Lookup(1924370895)
                + string.Join(RuntimeGuard.Lookup(1924473476), routes)
                + RuntimeGuard.Lookup(1924370727)
                + JoinPath(linkLabels)
                + RuntimeGuard.Lookup(1924556868);
        }

        /// <summary>
        /// Lists up to 24 parts in full. Longer paths show the first 12 and the last 12 around a
        /// marker, so a 30-link cycle shows links 1–12 and 19–30.
        /// </summary>
        private static string JoinPath(List<string> parts)
        {
            string separator = RuntimeGuard.Lookup(1924473476);
            return parts.Count <= 24
                ? string.Join(separator, parts)
                : string.Join(separator, parts.Take(12)) + RuntimeGuard.Lookup(1924370730) + string.Join(separator, parts.Skip(parts.Count - 12));
        }

        /// <summary>
        /// Puts the count before the noun and adds a plural suffix for any count other than 1, zero
        /// included.
        /// </summary>
        private static string CountLabel(int count, string noun)
        {
            return count.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373) + noun + (count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211));
        }

        /// <summary>
        /// Formats with a fixed format text in invariant culture and appends a fixed suffix, so
        /// messages read the same under every system locale.
        /// </summary>
        private static string FormatVolume(double volume)
        {
            return volume.ToString(RuntimeGuard.Lookup(1924584663), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924370714);
        }

        /// <summary>
        /// Marks the route as partial or static, then gives the decision and route ids in invariant
        /// culture. The same text serves as the sort key for route lists.
        /// </summary>
        private static string FormatRouteKey(RouteKey key)
        {
            return (key.Type == RoutingEnums.ZoneType.Partial ? RuntimeGuard.Lookup(1924544992) : RuntimeGuard.Lookup(1924545021))
                + RuntimeGuard.Lookup(1924370703)
                + key.Decision.ToString(CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924370814)
                + key.Route.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// More than 12 parts show the first 12 followed by the count of the rest, so 15 link ids
        /// show 12 and a count of 3.
        /// </summary>
        private static string JoinShort(List<string> parts)
        {
            if (parts.Count > 12)
            {
                return string.Join(RuntimeGuard.Lookup(1924542309), parts.Take(12))
                    + RuntimeGuard.Lookup(1924370796)
                    + (parts.Count - 12).ToString()
                    + RuntimeGuard.Lookup(1924370774);
            }
            return string.Join(RuntimeGuard.Lookup(1924542309), parts);
        }

        /// <summary>
        /// Moves an unrouted state to the next object ahead on its link: a parking decision, a
        /// static decision, or the point where the first connector leaves. It records the resulting
        /// edge or terminal on the current node. Connectors are ordered by leave position, then by
        /// more lanes, then by lower id, which fixes the default choice at a junction.
        /// </summary>
        private void AdvanceUnrouted(PathState state, LinkInfo link)
        {
            List<LinkInfo> connectors = link.Children
                .Where(c => c.StartDistance >= state.Distance - 1e-07)
                .OrderBy(c => c.StartDistance)
                .ThenByDescending(c => c.LaneCount)
                .ThenBy(c => c.Id)
                .ToList();
            // nextDistance is where the nearest connector leaves, or the link end when none is
            // ahead. Decisions and parking are searched only up to that point.
            double nextDistance = connectors.Count == 0 ? link.Length : connectors[0].StartDistance;
            RoutingDecisionSpec decision = FindDecision(staticDecisions, state, nextDistance, false);
            // Parking is checked first, up to the decision if there is one. At the same distance
            // parking therefore wins, and the decision is met on the next step.
            if (TryEnterParking(state, decision != null ? decision.StartDistance : nextDistance))
            {
                return;
            }
            // The state moves to the decision and marks it. With KeepTemp on, the node remembers a
            // valid decision with positive share for decision and route counts.
            if (decision != null)
            {
                MoveTo(state, decision.StartDistance);
                state.LastStartId = decision.DecisionId;
                if (options.GetKeepTemp() && decision.ErrorMessage == null && decision.TotalShare() > 0d)
                {
                    currentNode.ParentDecision = decision;
                }
                // Types the decision doesn't allow, and valid decisions with zero total share,
                // pass through at the decision point unchanged. The LastStartId marker changes the
                // new state's key, so the decision isn't met again.
                if (!decision.AllowedVehicleTypes.Contains(state.VehicleTypeId) || (decision.ErrorMessage == null && decision.TotalShare() <= 0d))
                {
                    AddContribution(state);
                }
                else
                {
                    SplitByDecision(state, decision, -1, 0d);
                }
                return;
            }

            MoveTo(state, nextDistance);
            // On a connector there is nothing to choose: after moving to nextDistance, the state
            // jumps to the downstream link at the connector's EndDistance.
            if (link.IsConnector)
            {
                JumpTo(state, link.DownstreamId, link.EndDistance);
                AddContribution(state);
                return;
            }
            // With no connector ahead, the whole volume leaves the network. Its terminal has no
            // kind, which counts as a plain exit, unless a connector was chosen earlier without a
            // route. In that case the exit is also reported per (source, link, connector).
            if (connectors.Count == 0)
            {
                var exit = new FlowContribution { Volume = state.Volume };
                if (state.LaneTag.HasValue)
                {
                    exit.Kind = RuntimeGuard.Lookup(1924370554);
                    exit.Source = state.Source;
                    exit.StartId = state.LaneTag.Value.Item1;
                    exit.EndId = state.LaneTag.Value.Item2;
                }
                currentNode.Contributions.Add(exit);
                return;
            }

            // candidates are the connectors leaving at that same point. The choice is ambiguous
            // when several leave there, or when the single one has fewer lanes than the link.
            List<LinkInfo> candidates = connectors.Where(c => c.StartDistance <= nextDistance + 1e-07).ToList();
            bool ambiguous = candidates.Count > 1 || candidates[0].LaneCount < link.LaneCount;
            // RequireUnambiguous ends the stream as lost, with a message naming the link.
            // DiscardAmbiguous books it as discarded. Any other policy takes the first candidate
            // and warns once per link when the choice was ambiguous.
            if (ambiguous && options.GetUnroutedChoice() == UnroutedChoicePolicy.RequireUnambiguous)
            {
                AddTerminal(state, RuntimeGuard.Lookup(1924370757), RuntimeGuard.Lookup(1924371120) + link.Id.ToString());
            }
            else if (ambiguous && options.GetUnroutedChoice() == UnroutedChoicePolicy.DiscardAmbiguous)
            {
                AddMessage(RuntimeGuard.Lookup(1924370434), RuntimeGuard.Lookup(1924371087) + link.Id.ToString(), state.Source, true);
                currentNode.Contributions.Add(new FlowContribution { Volume = state.Volume, Kind = RuntimeGuard.Lookup(1924370434) });
            }
            else
            {
                if (ambiguous)
                {
                    AddMessage(RuntimeGuard.Lookup(1924371149), RuntimeGuard.Lookup(1924371000) + link.Id.ToString(), state.Source, true);
                }
                // LaneTag keeps only the first choice made without a route, so a later exit is
                // reported against that link and connector.
                if (!state.LaneTag.HasValue)
                {
                    state.LaneTag = (link.Id, candidates[0].Id);
                }
                JumpTo(state, candidates[0].Id, 0d);
                AddContribution(state);
            }
        }

        /// <summary>
        /// Moves a state along its innermost route. Parking comes first, then a partial decision on
        /// the current span, and otherwise the state moves to the span end. There the route steps
        /// on, ends, or hands back to the route it is nested in.
        /// </summary>
        private void AdvanceRouted(PathState state)
        {
            RouteCursor cursor = state.Trail[state.Trail.Count - 1];
            RouteLinkSpan span = cursor.Option.Spans[cursor.Index];
            // Partial decisions are looked up only with best-route use on and only while the state
            // is short of its span end. The search reaches no further than the end of the current
            // span.
            RoutingDecisionSpec partial = options.GetUseBestRoute() && state.Distance < span.ToDistance - 1e-07
                ? FindDecision(partialDecisions, state, span.ToDistance, true)
                : null;
            // Parking is searched up to the partial decision if there is one, otherwise up to the
            // span end.
            if (TryEnterParking(state, partial?.StartDistance ?? span.ToDistance))
            {
                return;
            }

            // At the span end the cursor moves on, and the state jumps to the next span's link and
            // start distance.
            if (state.Distance >= span.ToDistance - 1e-07)
            {
                cursor.Index++;
                if (cursor.Index < cursor.Option.Spans.Length)
                {
                    span = cursor.Option.Spans[cursor.Index];
                    JumpTo(state, span.LinkId, span.FromDistance);
                }
                else
                {
                    // When the innermost route ends and KeepTemp is on, a static route's key is
                    // recorded on the node for completed-route counts. The route's cursor is then
                    // popped.
                    if (options.GetKeepTemp() && !cursor.Option.IsPartial)
                    {
                        currentNode.RouteKey = cursor.Option.Key;
                    }
                    state.Trail.RemoveAt(state.Trail.Count - 1);
                    // An outer route resumes on its current span at the stored Offset, and volume
                    // is attributed to its source again. With no route left, the state continues
                    // unrouted from where it is.
                    if (state.Trail.Count > 0)
                    {
                        RouteCursor outer = state.Trail[state.Trail.Count - 1];
                        state.LinkId = outer.Option.Spans[outer.Index].LinkId;
                        state.Distance = outer.Offset;
                        state.Source = outer.Option.DemandSource;
                    }
                }
                AddContribution(state);
                return;
            }

            // No partial decision lies before the span end, so the state moves there in one step.
            if (partial == null)
            {
                MoveTo(state, span.ToDistance);
                AddContribution(state);
                return;
            }

            // The state moves to the partial decision and marks it, so the next step at this point
            // looks past it.
            MoveTo(state, partial.StartDistance);
            state.LastBoundaryId = partial.DecisionId;
            NotePartialDecision(state, partial, cursor);
            // The state passes a partial decision unchanged when its type isn't allowed, or when a
            // valid decision has zero total share. It also passes when the trail already holds a
            // partial route from this same decision, which keeps a decision from nesting into
            // itself.
            if (!partial.AllowedVehicleTypes.Contains(state.VehicleTypeId)
                || state.Trail.Any(c => c.Option.IsPartial && c.Option.SourceLinkId == partial.DecisionId)
                || (partial.ErrorMessage == null && partial.TotalShare() <= 0d))
            {
                AddContribution(state);
                return;
            }

            // The route chosen by SelectReferenceRoute defines where partial routes rejoin the
            // current route: the end of its last span. Without such a route, or when it has an
            // error, the whole volume becomes a terminal.
            RouteOption reference = SelectReferenceRoute(partial);
            if (reference == null || reference.Spans.Length == 0)
            {
                AddTerminal(state, RuntimeGuard.Lookup(1924371056), RuntimeGuard.Lookup(1924371055));
                return;
            }
            if (reference.ErrorMessage != null)
            {
                AddTerminal(state, RuntimeGuard.Lookup(1924371022), reference.DemandSource + RuntimeGuard.Lookup(1924562068) + reference.ErrorMessage);
                return;
            }
            RouteLinkSpan target = reference.Spans[reference.Spans.Length - 1];
            // If that rejoin point isn't on the current route ahead of the state, the decision is
            // passed unchanged.
            int index = FindSpanIndex(cursor, state.Distance, target);
            if (index < 0)
            {
                AddContribution(state);
            }
            else if (partial.RouteOptions.Any(o => o.Spans.Length == 0 || o.Spans[o.Spans.Length - 1].LinkId != target.LinkId))
            {
                // All options must end on the rejoin link. Otherwise resuming the current route
                // would be undefined for some branches, and the whole volume becomes a terminal
                // instead.
                AddTerminal(state, RuntimeGuard.Lookup(1924371387), RuntimeGuard.Lookup(1924371357));
            }
            else
            {
                // The split stores the found span and rejoin distance in the current route's
                // cursor, where the route resumes once the partial route ends.
                SplitByDecision(state, partial, index, target.ToDistance);
            }
        }

        /// <summary>
        /// Returns the first decision on the state's link between the current distance and limit. A
        /// decision at the current distance itself is taken only if its id exceeds the marker for
        /// that kind. Example: decisions 4 and 9 both at 30 m and a state at 30 m with marker 4
        /// give decision 9. With marker 9 nothing is found until the state moves on.
        /// </summary>
        private RoutingDecisionSpec FindDecision(Dictionary<long, List<RoutingDecisionSpec>> decisions, PathState state, double limit, bool isPartial)
        {
            if (!decisions.TryGetValue(state.LinkId, out List<RoutingDecisionSpec> candidates))
            {
                return null;
            }
            long marker = isPartial ? state.LastBoundaryId : state.LastStartId;
            RoutingDecisionSpec found = candidates.FirstOrDefault(d =>
                d.StartDistance >= state.Distance - 1e-07
                && d.StartDistance <= limit + 1e-07
                && (d.StartDistance > state.Distance + 1e-07 || d.DecisionId > marker));
            // Two or more partial decisions at the same point produce one warning, because they
            // are met one after another by id at that spot.
            if (isPartial && found != null && candidates.Count(d => Math.Abs(d.StartDistance - found.StartDistance) <= 1e-07) > 1)
            {
                AddMessage(RuntimeGuard.Lookup(1924371406), RuntimeGuard.Lookup(1924371233), state.Source, true);
            }
            return found;
        }

        /// <summary>
        /// Searches the route, from the current span onward, for the span on target's link that
        /// contains target's end. On the current span the search starts at the state's distance, so
        /// a rejoin point already passed isn't matched. Returns −1 when there is none.
        /// </summary>
        private static int FindSpanIndex(RouteCursor cursor, double distance, RouteLinkSpan target)
        {
            for (int index = cursor.Index; index < cursor.Option.Spans.Length; index++)
            {
                RouteLinkSpan span = cursor.Option.Spans[index];
                double start = index == cursor.Index ? distance : span.FromDistance;
                if (span.LinkId == target.LinkId && target.ToDistance >= start - 1e-07 && target.ToDistance <= span.ToDistance + 1e-07)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// The decision's route with the largest share; the first of equal shares wins. Null when no
        /// route has a positive share.
        /// </summary>
        private static RouteOption SelectReferenceRoute(RoutingDecisionSpec decision)
        {
            return decision.RouteOptions.Where(o => o.Share > 0d).OrderByDescending(o => o.Share).FirstOrDefault();
        }

        /// <summary>
        /// In ValidateLinks mode, records on the first route cursor whether a partial decision with
        /// a class filter allows the state's type. The text enters ShortLabel, so link counts are
        /// kept apart per outcome. Decisions that AdvanceRouted wouldn't split are skipped: those
        /// with an error, zero share, already on the trail, or whose rejoin point isn't ahead. Each
        /// text is added only once.
        /// </summary>
        private void NotePartialDecision(PathState state, RoutingDecisionSpec decision, RouteCursor cursor)
        {
            if (!options.GetValidateLinks()
                || !decision.HasVehicleClassFilter
                || decision.ErrorMessage != null
                || decision.TotalShare() <= 0d
                || state.Trail.Any(c => c.Option.IsPartial && c.Option.SourceLinkId == decision.DecisionId))
            {
                return;
            }
            RouteOption reference = SelectReferenceRoute(decision);
            if (reference == null || reference.ErrorMessage != null || reference.Spans.Length == 0 || FindSpanIndex(cursor, state.Distance, reference.Spans.Last()) < 0)
            {
                return;
            }
            RouteCursor first = state.Trail[0];
            string note = RuntimeGuard.Lookup(1924376679)
                + decision.DecisionId.ToString()
                + RuntimeGuard.Lookup(1924536748)
                + (decision.AllowedVehicleTypes.Contains(state.VehicleTypeId) ? RuntimeGuard.Lookup(1924371605) : RuntimeGuard.Lookup(1924371620));
            if (first.Note == null)
            {
                first.Note = note;
            }
            else if (!first.Note.Contains(note))
            {
                first.Note = first.Note + RuntimeGuard.Lookup(1924536965) + note;
            }
        }

        /// <summary>
        /// Splits a state into one branch per option with positive share, each recorded as a new
        /// edge. A decision with an error instead sends the whole state to one terminal naming the
        /// decision and its start link.
        /// </summary>
        private void SplitByDecision(PathState state, RoutingDecisionSpec decision, int index, double offset)
        {
            if (decision.ErrorMessage != null)
            {
                AddTerminal(state, RuntimeGuard.Lookup(1924371610),
                    (decision.IsPartial ? RuntimeGuard.Lookup(1924535582) : RuntimeGuard.Lookup(1924535595))
                    + RuntimeGuard.Lookup(1924371709) + decision.DecisionId.ToString()
                    + RuntimeGuard.Lookup(1924568519) + decision.StartLinkId.ToString()
                    + RuntimeGuard.Lookup(1924562068) + decision.ErrorMessage);
                return;
            }
            double total = decision.TotalShare();
            // LaneTag is cleared, so volume now following a route is no longer tied to an earlier
            // connector choice.
            state.LaneTag = null;
            foreach (RouteOption option in decision.RouteOptions.Where(o => o.Share > 0d))
            {
                cancellationToken.ThrowIfCancellationRequested();
                PathState branch = state.Clone();
                // Each branch keeps its share of the parent's fraction: shares of 3 and 1 on a
                // fraction of 0.5 give 0.375 and 0.125.
                branch.Volume *= option.Share / total;
                branch.Source = option.DemandSource;
                if (option.ErrorMessage != null)
                {
                    AddTerminal(branch, RuntimeGuard.Lookup(1924371022), option.DemandSource + RuntimeGuard.Lookup(1924562068) + option.ErrorMessage);
                    continue;
                }
                // For a partial split, the outer cursor is set to resume at the rejoin span and
                // offset when the new route ends.
                if (index >= 0)
                {
                    RouteCursor last = branch.Trail[branch.Trail.Count - 1];
                    last.Index = index;
                    last.Offset = offset;
                }
                // The new cursor starts at span 0. The state stays at the decision point, which is
                // where the route's first span begins.
                branch.Trail.Add(new RouteCursor { Option = option });
                AddContribution(branch);
            }
        }

        /// <summary>
        /// Moves forward only. A target not beyond the current distance by more than 1e-7 changes
        /// nothing and keeps the markers, so several objects at one spot are handled by the marker
        /// rule. A forward move resets all markers and, when AllowOneWay is on, records a
        /// transition for the profiles.
        /// </summary>
        private void MoveTo(PathState state, double distance)
        {
            if (distance > state.Distance + 1e-07)
            {
                if (options.GetAllowOneWay())
                {
                    string label = state.Trail.Count == 0
                        ? state.Source
                        : string.Join(RuntimeGuard.Lookup(1924552143), state.Trail.Select(c => c.Option.DemandSource));
                    currentNode.Annotations.Add(new LinkTransition { LinkId = state.LinkId, FromDistance = state.Distance, ToDistance = distance, PathLabel = label });
                }
                state.Distance = distance;
                ResetMarkers(state);
            }
        }

        /// <summary>
        /// Placing a state on another link always resets the markers, because decisions and parking
        /// are looked up per link and the ids remembered from the old link don't apply there.
        /// </summary>
        private static void JumpTo(PathState state, long linkId, double distance)
        {
            state.LinkId = linkId;
            state.Distance = distance;
            ResetMarkers(state);
        }

        private static void ResetMarkers(PathState state)
        {
            state.LastBoundaryId = long.MinValue;
            state.LastStartId = long.MinValue;
            state.LastStartLinkId = long.MinValue;
        }

        /// <summary>
        /// Builds the key that decides which states share a node: link id, distance in a fixed
        /// format, the three markers, each cursor's demand source and span index, and the lane tag.
        /// Volume isn't part of the key, so states that differ only in volume merge, which is why
        /// node paths are normalized to 1.
        /// </summary>
        private static string DescribeState(PathState state)
        {
            string separator = RuntimeGuard.Lookup(1924536365);
            string trail = string.Join(RuntimeGuard.Lookup(1924552143), state.Trail.Select(c => c.Option.DemandSource + RuntimeGuard.Lookup(1924552170) + c.Index.ToString(CultureInfo.InvariantCulture)));
            string lane = state.LaneTag.HasValue
                ? RuntimeGuard.Lookup(1924371668) + state.LaneTag.Value.Item1.ToString() + RuntimeGuard.Lookup(1924552143) + state.LaneTag.Value.Item2.ToString()
                : string.Empty;
            return string.Concat(new[]
            {
                state.LinkId.ToString(),
                RuntimeGuard.Lookup(1924552170),
                state.Distance.ToString(RuntimeGuard.Lookup(1924537021), CultureInfo.InvariantCulture),
                separator,
                state.LastStartId.ToString(),
                separator,
                state.LastBoundaryId.ToString(),
                separator,
                state.LastStartLinkId.ToString(),
                separator,
                trail,
                lane
            });
        }

        /// <summary>
        /// Records an ending on the current node with the state's fraction. ProcessNode books it as
        /// lost volume and reports kind and name, unless the kind is one of the discard, exit or
        /// ambiguity kinds handled separately.
        /// </summary>
        private void AddTerminal(PathState state, string kind, string name)
        {
            currentNode.Contributions.Add(new FlowContribution { Volume = state.Volume, Kind = kind, Name = name, Source = state.Source });
        }

        /// <summary>
        /// Reports each kind and text pair once per run; later calls with the same pair are
        /// ignored, so the stored source is the one from the first call.
        /// </summary>
        private void AddMessage(string kind, string text, string source, bool isWarning)
        {
            if (reportedMessages.Add(kind + RuntimeGuard.Lookup(1924541734) + text))
            {
                messages.Add(new TemplateReference(kind, text, source, isWarning, null));
            }
        }

        /// <summary>
        /// Adds to a per-type total, starting from zero for a type not seen before.
        /// </summary>
        private static void AddVolume(Dictionary<int, double> volumes, int vehicleType, double volume)
        {
            volumes[vehicleType] = (volumes.TryGetValue(vehicleType, out double existing) ? existing : 0d) + volume;
        }

        private static void AddVolume<TKey>(Dictionary<TKey, Dictionary<int, double>> volumes, TKey key, int vehicleType, double volume)
        {
            if (!volumes.TryGetValue(key, out Dictionary<int, double> inner))
            {
                volumes.Add(key, inner = new Dictionary<int, double>());
            }
            AddVolume(inner, vehicleType, volume);
        }

        /// <summary>
        /// Adds a volume change at one distance, creating the breakpoint if it is new. Volume is
        /// added at a transition's start and subtracted at its end, so the running sum equals the
        /// volume on every stretch in between.
        /// </summary>
        private void AddProfileVolume(long linkId, double distance, int vehicleType, double volume)
        {
            if (!volumeProfiles[linkId].TryGetValue(distance, out Dictionary<int, double> changes))
            {
                volumeProfiles[linkId].Add(distance, changes = new Dictionary<int, double>());
            }
            AddVolume(changes, vehicleType, volume);
        }

        /// <summary>
        /// Turns each link's breakpoints into segments between consecutive breakpoints, carrying
        /// running totals of the changes seen so far; the last breakpoint only closes a segment.
        /// Example: a 100 m link with +5 at 20 and −5 at 60 gives 0–20 with no volume, 20–60 with
        /// 5, and 60–100 back at 0.
        /// </summary>
        private Dictionary<long, IReadOnlyList<DistanceProfile>> BuildProfiles()
        {
            var result = new Dictionary<long, IReadOnlyList<DistanceProfile>>();
            foreach (KeyValuePair<long, SortedDictionary<double, Dictionary<int, double>>> entry in volumeProfiles)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var profiles = new List<DistanceProfile>();
                var running = new Dictionary<int, double>();
                var runningLabels = new Dictionary<string, double>();
                KeyValuePair<double, Dictionary<int, double>>[] points = entry.Value.ToArray();
                for (int index = 0; index < points.Length - 1; index++)
                {
                    foreach (KeyValuePair<int, double> change in points[index].Value)
                    {
                        AddVolume(running, change.Key, change.Value);
                    }
                    // Label changes are looked up at the same breakpoints, because AddLabelVolume
                    // is always called with the distances of a matching AddProfileVolume call.
                    if (labelProfiles[entry.Key].TryGetValue(points[index].Key, out Dictionary<string, double> labelChanges))
                    {
                        foreach (KeyValuePair<string, double> change in labelChanges)
                        {
                            runningLabels[change.Key] = (runningLabels.TryGetValue(change.Key, out double existing) ? existing : 0d) + change.Value;
                        }
                    }
                    // Label totals between −1e-7 and zero are dropped, so finished labels vanish
                    // from later segments. Vehicle type totals slightly below zero are set to 0
                    // instead, absorbing rounding from summed volumes.
                    foreach (string label in runningLabels.Keys.ToList())
                    {
                        if (runningLabels[label] <= 0d && runningLabels[label] > -1e-07)
                        {
                            runningLabels.Remove(label);
                        }
                    }
                    foreach (int vehicleType in running.Keys.ToList())
                    {
                        if (running[vehicleType] < 0d && running[vehicleType] > -1e-07)
                        {
                            running[vehicleType] = 0d;
                        }
                    }
                    profiles.Add(new DistanceProfile(points[index].Key, points[index + 1].Key, running, runningLabels));
                }
                result.Add(entry.Key, profiles.AsReadOnly());
            }
            return result;
        }

        /// <summary>
        /// Applies the same start-and-end difference scheme per label, for segments that show which
        /// sources make up the volume.
        /// </summary>
        private void AddLabelVolume(long linkId, double distance, string label, double volume)
        {
            if (!labelProfiles[linkId].TryGetValue(distance, out Dictionary<string, double> changes))
            {
                labelProfiles[linkId].Add(distance, changes = new Dictionary<string, double>());
            }
            changes[label] = (changes.TryGetValue(label, out double existing) ? existing : 0d) + volume;
        }

        /// <summary>
        /// Builds a ParkingRouting per parking decision and files it under its start link. Data
        /// problems are collected into StatusMessage or ErrorMessage instead of throwing, except
        /// unknown vehicle classes. Volume buckets for every lot and decision are created here, and
        /// ProcessNode indexes them directly.
        /// </summary>
        private void RegisterParking(VISSIMNetwork network)
        {
            foreach (long lotId in network.ParkingLots.Keys)
            {
                parkingLotVolumes.Add(lotId, new Dictionary<int, double>());
            }
            // Decisions are taken in distance-then-id order, so each link's list is sorted the way
            // TryEnterParking's first-match search expects.
            foreach (VehicleInput2 decision in network.ParkingRoutingDecisions.Values.OrderBy(d => d.StartDistance).ThenBy(d => d.ID))
            {
                cancellationToken.ThrowIfCancellationRequested();
                parkingDecisionVolumes.Add(decision.ID, new Dictionary<int, double>());
                parkingUnassignedVolumes.Add(decision.ID, new Dictionary<int, double>());
                RouteChoice[] routes = decision.Routes.Values.Where(r => r.EndParkingLot != 0).ToArray();
                var parking = new ParkingRouting
                {
                    ParkingId = decision.ID,
                    StartDistance = decision.StartDistance,
                    AllowedVehicleTypes = new HashSet<int>(),
                    ExitLinkIds = routes.Select(r => r.EndParkingLot).Distinct().OrderBy(id => id).ToArray()
                };
                if (decision.AllVehTypes)
                {
                    parking.AllowedVehicleTypes.UnionWith(network.VehicleTypes.Select(t => t.ID));
                }
                else
                {
                    foreach (string vehicleClass in decision.VehicleClass)
                    {
                        if (!int.TryParse(vehicleClass, out int classId) || !network.VehicleClasses.TryGetValue(classId, out SignalSettings settings))
                        {
                            throw new ArgumentException(RuntimeGuard.Lookup(1924371655) + decision.ID.ToString());
                        }
                        parking.AllowedVehicleTypes.UnionWith(settings.AllowedIds);
                    }
                }

                // Time keys from GetLaneIds and from the keys of GetWeights and GetCounts are kept
                // if they are at most GetRedClearance. The largest kept time is used: its weight
                // becomes ShareFraction and its count the time distribution id.
                int[] times = decision.GetLaneIds()
                    .Concat(decision.GetWeights().Keys)
                    .Concat(decision.GetCounts().Keys)
                    .Where(IsWithinHorizon)
                    .OrderByDescending(t => t)
                    .ToArray();
                int distributionId = 0;
                // If no time qualifies, or the chosen time lacks a weight or count, the decision
                // gets a StatusMessage and TryEnterParking lets all traffic pass. An unknown
                // distribution id is an error instead.
                if (times.Length == 0 || !decision.GetWeights().TryGetValue(times[0], out parking.ShareFraction) || !decision.GetCounts().TryGetValue(times[0], out distributionId))
                {
                    parking.StatusMessage = RuntimeGuard.Lookup(1924371502);
                }
                else if (!network.TimeDistributions.ContainsKey(distributionId))
                {
                    parking.ErrorMessage = RuntimeGuard.Lookup(1924371526) + distributionId.ToString() + RuntimeGuard.Lookup(1924531851);
                }
                // Later checks overwrite ErrorMessage, so only the last problem found is reported.
                // The checks cover a share outside [0, 1], routes not ending in a lot, a notes
                // text that doesn't match, routes without a connector list, and lots missing from
                // the network.
                if (!FloatingPointExtensions.IsFinite(parking.ShareFraction) || parking.ShareFraction < 0d || parking.ShareFraction > 1d)
                {
                    parking.ErrorMessage = RuntimeGuard.Lookup(1924371885);
                }
                if (decision.Routes.Values.Any(r => r.EndParkingLot == 0))
                {
                    parking.ErrorMessage = RuntimeGuard.Lookup(1924371953);
                }
                if (!string.Equals(decision.Notes, RuntimeGuard.Lookup(1924470033), StringComparison.OrdinalIgnoreCase) || routes.Any(r => r.ComponentLinkConnector == null))
                {
                    parking.ErrorMessage = RuntimeGuard.Lookup(1924371930);
                }
                if (parking.ExitLinkIds.Any(IsUnknownParkingLot))
                {
                    parking.ErrorMessage = RuntimeGuard.Lookup(1924371713);
                }
                // Each route is also built as a RouteOption to the lot's link and position, only
                // to check that a valid path exists. Lots of any other type are rejected.
                foreach (RouteChoice route in routes)
                {
                    if (!network.ParkingLots.TryGetValue(route.EndParkingLot, out VISSIMParkingLot lot))
                    {
                        continue;
                    }
                    if (lot.LotType != ParkingLotType.REALPARKINGSPACE)
                    {
                        parking.ErrorMessage = RuntimeGuard.Lookup(1924371807) + lot.ID.ToString() + RuntimeGuard.Lookup(1924372144);
                        continue;
                    }
                    RouteOption option = BuildRouteOption(
                        new RouteChoice
                        {
                            ID = route.ID,
                            StartLinkID = decision.StartLinkID,
                            ComponentLinkConnector = route.ComponentLinkConnector,
                            EndLinkID = lot.LinkID,
                            EndDistance = lot.Position
                        },
                        new RoutingDecisionSpec { DecisionId = decision.ID, StartLinkId = decision.StartLinkID, StartDistance = decision.StartDistance });
                    if (option.ErrorMessage != null)
                    {
                        parking.ErrorMessage = RuntimeGuard.Lookup(1924372123) + route.ID.ToString() + RuntimeGuard.Lookup(1924562068) + option.ErrorMessage;
                    }
                }
                // The reported status prefers the StatusMessage, then the error, then a text that
                // depends on whether the decision has any lots.
                parkingStatus[decision.ID] = parking.StatusMessage
                    ?? parking.ErrorMessage
                    ?? (parking.ExitLinkIds.Length == 0
                        ? RuntimeGuard.Lookup(1924372002)
                        : RuntimeGuard.Lookup(1924372214) + decision.GetAlias() + RuntimeGuard.Lookup(1924372171));
                if (!parkingByLink.TryGetValue(decision.StartLinkID, out List<ParkingRouting> list))
                {
                    parkingByLink.Add(decision.StartLinkID, list = new List<ParkingRouting>());
                }
                list.Add(parking);
            }
        }

        /// <summary>
        /// Handles the first parking decision on the state's link between the current distance and
        /// limit, using the same marker rule as FindDecision. Returns false when there is none, and
        /// true after recording an edge or terminal for it.
        /// </summary>
        private bool TryEnterParking(PathState state, double limit)
        {
            if (!parkingByLink.TryGetValue(state.LinkId, out List<ParkingRouting> candidates))
            {
                return false;
            }
            ParkingRouting parking = candidates.FirstOrDefault(p =>
                p.StartDistance >= state.Distance - 1e-07
                && p.StartDistance <= limit + 1e-07
                && (p.StartDistance > state.Distance + 1e-07 || p.ParkingId > state.LastStartLinkId));
            if (parking == null)
            {
                return false;
            }
            MoveTo(state, parking.StartDistance);
            state.LastStartLinkId = parking.ParkingId;
            // Only allowed types at an active decision with a non-zero share are affected: an
            // error ends their whole volume as a terminal, otherwise the node remembers the choice
            // for ProcessNode. All other traffic continues with its full volume.
            if (parking.AllowedVehicleTypes.Contains(state.VehicleTypeId) && parking.StatusMessage == null && parking.ShareFraction != 0d)
            {
                if (parking.ErrorMessage != null)
                {
                    AddTerminal(state, RuntimeGuard.Lookup(1924372039), RuntimeGuard.Lookup(1924372402) + parking.ParkingId.ToString() + RuntimeGuard.Lookup(1924562068) + parking.ErrorMessage);
                    return true;
                }
                currentNode.ParkingChoice = parking;
                AddMessage(RuntimeGuard.Lookup(1924368254), RuntimeGuard.Lookup(1924372394), RuntimeGuard.Lookup(1924372723) + parking.ParkingId.ToString(), true);
            }
            AddContribution(state);
            return true;
        }

        private RouteGroup CreateGroup(List<PathNode> members)
        {
            return new RouteGroup { Routes = members, Key = DescribeGroup(members) };
        }

        private bool IsPlainLink(long linkId)
        {
            return !links[linkId].IsConnector;
        }

        private bool IsConnectorLink(long linkId)
        {
            return links[linkId].IsConnector;
        }

        /// <summary>
        /// Keeps time keys no later than GetRedClearance.
        /// </summary>
        private bool IsWithinHorizon(int time)
        {
            return time <= timings.GetRedClearance();
        }

        /// <summary>
        /// A lot id counts as known when RegisterParking created a volume bucket for it.
        /// </summary>
        private bool IsUnknownParkingLot(long lotId)
        {
            return !parkingLotVolumes.ContainsKey(lotId);
        }
    }

    /// <summary>
    /// A strongly connected set of nodes solved together. Key names its AmbiguityGroup, and
    /// PendingCount counts the outside edges into any member that haven't been processed yet.
    /// </summary>
    private sealed class RouteGroup
    {
        public List<PathNode> Routes;
        public string Key;
        public int PendingCount;
    }

    /// <summary>
    /// One distinct state in a vehicle type's graph. Path is the normalized state and Volume the
    /// real total. The counting fields are created by GetNode according to the options and released
    /// by ProcessNode.
    /// </summary>
    private sealed class PathNode
    {
        public PathState Path;
        public List<LinkTransition> Annotations;
        public Dictionary<long, double> LastVolumes;
        public Dictionary<string, Dictionary<long, double>> VolumesByLabel;
        public string Label;
        public string ShortLabel;
        public RouteKey? RouteKey;
        public bool IsCounted;
        public RoutingDecisionSpec ParentDecision;
        /// <summary>
        /// Total volume that reached the node; for group members, SolveGroup replaces it with the
        /// solved volume.
        /// </summary>
        public double Volume;
        public ParkingRouting ParkingChoice;
        /// <summary>
        /// Edges from outside the node's group still to be processed; the node becomes ready when
        /// this reaches zero.
        /// </summary>
        public int PendingDependencies;
        public RouteGroup Group;
        /// <summary>
        /// A group member's outside inflow before solving, used by ProcessNode for link counts.
        /// </summary>
        public double PreviousVolume;
        /// <summary>
        /// Solved volume reaching a group member from members on other links, added to link counts
        /// on top of PreviousVolume.
        /// </summary>
        public double CarriedVolume;
        /// <summary>
        /// Outgoing edges, as fractions of Volume; edges without a Path are terminals.
        /// </summary>
        public List<FlowContribution> Contributions = new List<FlowContribution>();
        /// <summary>
        /// Reverse edges filled by PropagateVolumes, used only to find components.
        /// </summary>
        public List<PathNode> Children = new List<PathNode>();
    }

    /// <summary>
    /// Compressed sparse rows of T: row i's entries sit at positions RowStart[i] to RowStart[i + 1]
    /// − 1 of Columns and Values, and Size is the member count.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct SparseMatrix
    {
        public int[] RowStart;
        public double[] Values;
        public int[] Columns;
        public int Size;
    }
}
