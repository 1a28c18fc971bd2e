/*
 * Holds the outcome of a trip matrix estimate: the fit result, the problem that was solved, the
 * flow for each edge id, one fit row per count, and the estimated matrix. Link volume rows compare
 * the assigned volume with the counts and targets seen from the upstream and downstream sides of a
 * link, and derive a status from them. Fit rows give the signed and percentage difference between
 * assigned and target values.
 */
using System.Collections.Generic;
using MatrixLib;
using Newtonsoft.Json;

namespace VHelper
{
    internal sealed class NetworkODMELinkVolumes
    {
        public string Key { get; set; }
        [JsonIgnore]
        public string NodePair => Key?.Replace("->", " ");
        public string Name { get; set; }
        public long FromNodeId { get; set; }
        public long ToNodeId { get; set; }
        /// <summary>"from:to", the key the boundary mapping looks link volumes up by.</summary>
        [JsonIgnore]
        public string UpstreamKey => FromNodeId + ":" + ToNodeId;
        public long? UpstreamNode { get; set; }
        public long? DownstreamNode { get; set; }
        public double? UpstreamCount { get; set; }
        public double? DownstreamCount { get; set; }
        public double? UpstreamTarget { get; set; }
        public double? DownstreamTarget { get; set; }
        public double? Assigned { get; set; }
        [JsonIgnore]
        public double? Difference => Assigned - Target;
        public bool CountMismatch => Mismatch(UpstreamCount, DownstreamCount);
        public bool TargetMismatch => Mismatch(UpstreamTarget, DownstreamTarget);
        /// <summary>
        /// Target is null on any target mismatch. If either side node is missing, Target takes
        /// whichever target exists. If both nodes are set, both targets are needed and the upstream
        /// one is used. For example, with upstream 100, downstream null and both nodes set, Target
        /// is null; with the downstream node also missing, Target is 100.
        /// </summary>
        public double? Target => TargetMismatch ? null :
            UpstreamNode == null || DownstreamNode == null ? UpstreamTarget ?? DownstreamTarget :
            UpstreamTarget == null || DownstreamTarget == null ? null : UpstreamTarget;
        /// <summary>
        /// The checks run in priority order, so a target mismatch hides a count mismatch, and the
        /// Assigned status needs both a target and both nodes.
        /// </summary>
        public string Status
        {
            get
            {
                if (TargetMismatch) return ODME.CountMismatchedSharedLink;
                if (CountMismatch) return ODME.CountMismatchedTwoWayPair;
                if (Target == null) return ODME.NoExactTargetMatch;
                return UpstreamNode != null && DownstreamNode != null ? ODME.Assigned : ODME.CompleteOneWayPairRequired;
            }
        }
        /// <summary>
        /// A missing value on either side never counts as a mismatch; two present values must be
        /// near within the 0.01 tolerance of FloatingPointExtensions.
        /// </summary>
        private static bool Mismatch(double? a, double? b) => a != null && b != null && !FloatingPointExtensions.IsNearInclusive(a.Value, b.Value, 0.01, true);
    }

    internal sealed class NetworkODMEFitRow
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public double Target { get; set; }
        public double Assigned { get; set; }
        public int PathCount { get; set; }
        public double Difference => Assigned - Target;
        /// <summary>
        /// The negated test also yields null for a zero, negative or NaN target. For example,
        /// target 200 and assigned 230 give 15.
        /// </summary>
        public double? PercentDifference => !(Target > 0) ? null : 100 * Difference / Target;
    }

    internal sealed class NetworkODMEResult
    {
        public CountFitResult Fit { get; set; }
        public NetworkODMEProblem Problem { get; set; }
        public Dictionary<int, double> EdgeFlows { get; } = new Dictionary<int, double>();
        public List<NetworkODMEFitRow> Rows { get; } = new List<NetworkODMEFitRow>();
        public double[,] Matrix { get; set; }
    }

    internal sealed class NetworkODMEExcludedPair
    {
        /// <summary>
        /// Origin zone removed from the problem.
        /// </summary>
        public long OriginZone { get; set; }

        /// <summary>
        /// Destination zone removed from the problem.
        /// </summary>
        public long DestinationZone { get; set; }
    }
}
