/*
 * Holds the input for estimating a trip matrix: edges with costs, paths from origin to destination
 * built from those edges, and a problem that collects paths, count controls, seed values, a
 * feasibility grid, errors and notes. A path is written to JSON as its edge ids only. Reading JSON
 * accepts either full edges under "Edges" or a list of ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatrixLib;

namespace VHelper
{
    internal sealed class NetworkODMEEdge
    {
        public int Id { get; set; }
        public long From { get; set; }
        public long To { get; set; }
        public string OriginalLinkKey { get; set; }
        public string MovementKey { get; set; }
        public long OriginalNodeId { get; set; }
        public double Cost { get; set; }
        public double StartDistance { get; set; }
        public double EndDistance { get; set; }
        public List<long> InsideNodes { get; set; } = new List<long>();
        /// <summary>
        /// An edge is a turn exactly when it has a movement key; a null key marks a plain link
        /// edge.
        /// </summary>
        public bool IsTurn => MovementKey != null;
    }

    internal sealed class NetworkODMEPath
    {
        public int Origin { get; set; }
        public int Destination { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public List<NetworkODMEEdge> Edges { get; set; }

        [Newtonsoft.Json.JsonProperty("Edges")]
        private List<NetworkODMEEdge> SavedEdges { set { Edges = value; } }

        /// <summary>
        /// Replace makes the reader assign a new list through the setter rather than add to the
        /// list the getter returns; once Edges is set, the getter ignores the stored ids.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public List<int> EdgeIds
        {
            get { return Edges?.Select(edge => edge.Id).ToList() ?? _edgeIds; }
            set { _edgeIds = value; }
        }
        private List<int> _edgeIds;

        [Newtonsoft.Json.JsonIgnore]
        public double Cost => Edges.Sum(edge => edge.Cost);
    }

    internal sealed class NetworkODMEProblem
    {
        public double[] Seeds { get; set; }
        public bool[,] Feasible { get; set; }
        public List<NetworkODMEPath> Paths { get; } = new List<NetworkODMEPath>();
        public List<CountFitControl> Controls { get; } = new List<CountFitControl>();
        public List<string> Errors { get; } = new List<string>();
        public List<string> Notes { get; } = new List<string>();
    }
}
