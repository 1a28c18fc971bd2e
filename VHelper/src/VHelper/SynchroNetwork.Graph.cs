/*
 * Holds a directed road graph: nodes in a dictionary keyed by node ID and links in dictionaries
 * keyed by the string "source_target", so every lookup, presence test, add and remove rebuilds
 * that key from the two endpoint IDs. In-link and out-link queries scan every link, and node
 * degrees, node removal and the flow traversal are built on them. Flow work happens in two stages
 * that share each link's UFlow and DFlow fields. CalculateLinkFlowFromTurns zeroes those fields
 * and refills them from node turn volumes. BreadthFirstTraversal then fills in and reconciles
 * flows on links that touch non-regular nodes, so running the first stage again wipes what the
 * second produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
    partial class SynchroNetwork
    {

        /// <summary>
        /// Keyed by node ID; AddNode keeps the first node stored for an ID and ignores later ones.
        /// </summary>
        public Dictionary<long, SynchroNode> Nodes { get; set; } = [];
        /// <summary>
        /// Keyed by "source_target": a link from node 3 to node 7 is stored under "3_7", so there
        /// is at most one link per ordered pair and the reverse direction is a separate entry.
        /// ImaginaryLinks uses the same keys but is not counted by LinksCount or searched by
        /// in-link and out-link queries.
        /// </summary>
        public Dictionary<string, SynchroLink> Links { get; set; } = [];

        //These are links between middle nodes (curve points)
        public Dictionary<string, SynchroLink> ImaginaryLinks { get; set; } = [];


        public SynchroNetwork()
        {
        }

        public IEnumerable<string> GetAllNodesID()
        {
            foreach (var node in Nodes.Values)
            {
                yield return node.ID.ToString();
            }
        }

        /// <summary>
        /// Returns 0 for an ID not in Nodes without scanning; otherwise it walks every link to
        /// count those whose target is nodeID.
        /// </summary>
        public int GetInDegree(long nodeID)
        {
            if (isNodePresent(nodeID))
            {
                return GetInLinks(nodeID).Count();
            }

            return 0;
        }

        /// <summary>
        /// Same as GetInDegree but counts links whose source is nodeID; each call is a full scan of
        /// Links.
        /// </summary>
        public int GetOutDegree(long nodeID)
        {
            if (isNodePresent(nodeID))
            {
                return GetOutLinks(nodeID).Count();
            }

            return 0;
        }

        /// <summary>
        /// CurrLink.CurvePoint2 is given the Opposite link's CurvePoint1. This function is
        /// executed while reading the network file (done once)
        /// </summary>
        public void GetCurvePointFromOppositeLink()
        {
            foreach (var currLink in Links.Values)
            {
                if (currLink.IsCurve)
                {
                    // The reverse direction is looked up among real links first and then among
                    // imaginary ones; if neither exists, CurvePoint2 is left unchanged. Example: a
                    // curved link 3_7 takes CurvePoint1 of link 7_3.
                    SynchroLink oppLink = GetLink(currLink.TargetNodeID, currLink.SourceNodeID);
                    if (oppLink == null)
                    {
                        oppLink = GetImaginaryLink(currLink.TargetNodeID, currLink.SourceNodeID);
                    }
                    if (oppLink != null)
                    {
                        currLink.CurvePoint2 = oppLink.CurvePoint1;
                    }
                }
            }
        }


        public string HighlightPath { get; set; }


        #region Count

        public int NodesCount
        {
            get
            {
                return Nodes.Count;
            }
        }

        public int LinksCount
        {
            get
            {
                return Links.Count;
            }
        }
        #endregion

        #region Is

        public bool isNodePresent(long nodeID)
        {
            if (Nodes.ContainsKey(nodeID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the same key that AddLink uses, so the test is directional: IsLinkPresent(3, 7)
        /// is false when only 7_3 exists.
        /// </summary>
        public bool IsLinkPresent(long source, long target)
        {
            return Links.ContainsKey(source + "_" + target);
        }

        #endregion


        public SynchroNode GetNode(long nodeID)
        {
            return isNodePresent(nodeID) ? Nodes[nodeID] : null;
        }

        public SynchroLink GetLink(long source, long target)
        {
            return IsLinkPresent(source, target) ? Links[source + "_" + target] : null;
        }

        /// <summary>
        /// Expects an ID of the form "source_target"; both parts go through Convert.ToInt32 and any
        /// parts after the second are ignored.
        /// </summary>
        public SynchroLink GetLink(string link_id)
        {
            string[] tokens = link_id.Split(["_"], StringSplitOptions.None);
            int source = Convert.ToInt32(tokens[0]);
            int target = Convert.ToInt32(tokens[1]);
            return GetLink(source, target);
        }

        public SynchroLink GetImaginaryLink(long source, long target)
        {
            string linkID = source + "_" + target;
            return ImaginaryLinks.ContainsKey(linkID) ? ImaginaryLinks[linkID] : null;
        }

        /// <summary>
        /// Lazy: the filter runs only when enumerated and walks all links each time, so a caller
        /// that changes Links while enumerating must first copy the results into a list, as
        /// RemoveNode does.
        /// </summary>
        public IEnumerable<SynchroLink> GetInLinks(long targetNodeID)
        {
            foreach (var link in Links.Where(k => k.Value.TargetNodeID == targetNodeID).Select(k => k.Value))
            {
                yield return link;
            }
        }

        public IEnumerable<SynchroLink> GetOutLinks(long srcNodeID)
        {
            foreach (var link in Links.Where(k => k.Value.SourceNodeID == srcNodeID).Select(k => k.Value))
            {
                yield return link;
            }
        }

        #region Add

        public void AddNode(SynchroNode node)
        {
            if (!Nodes.ContainsKey(node.ID))
            {
                Nodes.Add(node.ID, node);
            }
        }

        public void RemoveNode(SynchroNode node)
        {
            if (Nodes.ContainsKey(node.ID))
            {
                // The node goes first, then the keys of its incoming links (first list) and
                // outgoing links (second list) are collected with ToList before removal, because
                // removing from Links while the lazy query still enumerates it would throw.
                Nodes.Remove(node.ID);

                //We need to remove all its in-links and out-links also.
                var deleted_out_areacode = GetInLinks(node.ID).Select(l => l.SourceNodeID + "_" + l.TargetNodeID).ToList();

                foreach (var key in deleted_out_areacode)
                {
                    Links.Remove(key);
                }

                var deleted_in_areacode = GetOutLinks(node.ID).Select(l => l.SourceNodeID + "_" + l.TargetNodeID).ToList();

                foreach (var key in deleted_in_areacode)
                {
                    Links.Remove(key);
                }
            }
        }

        /// <summary>
        /// A link is stored only when both endpoint nodes already exist and that direction is not
        /// yet present; otherwise it is dropped without notice, so nodes must be added before their
        /// links.
        /// </summary>
        public void AddLink(SynchroLink link)
        {
            long sid = link.SourceNodeID;
            long tid = link.TargetNodeID;

            if (isNodePresent(sid) && isNodePresent(tid))
            {
                if (!IsLinkPresent(sid, tid))
                {
                    Links.Add(sid + "_" + tid, link);
                }
            }
        }

        public void RemoveLink(SynchroLink link)
        {
            string key = link.SourceNodeID + "_" + link.TargetNodeID;

            if (Links.ContainsKey(key))
            {
                Links.Remove(key);
            }
        }

        /// <summary>
        /// Unlike AddLink, endpoints are not checked against Nodes; only a duplicate direction is
        /// ignored.
        /// </summary>
        public void AddImaginaryLink(SynchroLink link)
        {
            long sid = link.SourceNodeID;
            long tid = link.TargetNodeID;

            if (!ImaginaryLinks.ContainsKey(sid + "_" + tid))
            {
                ImaginaryLinks.Add(sid + "_" + tid, link);
            }
        }

        #endregion 

        /// <summary>
        /// Zeroes all flows first, then, only for regular, merge and diverge nodes, credits each
        /// turn volume to the two links of that turn. Example: at node 5, key "3-5-7" with volume
        /// 100 adds 100 to UFlow of link 5_7 and 100 to DFlow of link 3_5. A turn whose link is
        /// absent adds nothing to that link.
        /// </summary>
        public void CalculateLinkFlowFromTurns()
        {
            ClearUDFlow();

            foreach (var node in Nodes.Values)
            {
                if (node.NodeType == (int)NodeTypeEnum.RegularNode ||
                    node.NodeType == (int)NodeTypeEnum.Merge ||
                    node.NodeType == (int)NodeTypeEnum.Diverge)
                {
                    foreach (var key in node.TurnVolume)
                    {
                        // Keys are split on '-' and need at least three parts; the middle part is
                        // not read, because the node's own ID is used instead, and the outer parts
                        // must parse as Int32.
                        string[] tokens = key.Key.Split(["-"], StringSplitOptions.None);

                        int from = Convert.ToInt32(tokens[0]);
                        long mid = node.ID;
                        int to = Convert.ToInt32(tokens[2]);

                        var fromMid = GetLink(mid, to);

                        if (fromMid != null)
                            fromMid.UFlow += key.Value;

                        var midTo = GetLink(from, mid);
                        if (midTo != null)
                            midTo.DFlow += key.Value;
                    }
                }
            }
        }

        public void UpdateBendExternalLinkFlows()
        {
            BreadthFirstTraversal();
        }

        /// <summary>
        /// Multi-source breadth-first walk: every regular intersection is queued up front, and the
        /// walk then spreads along links in both directions. Because a node is marked visited when
        /// it is enqueued, each node reachable from a regular intersection is dequeued exactly
        /// once, and unreachable nodes are never touched. Links between two regular intersections
        /// are left as they are. Every other link met on the way is adjusted, and a link between
        /// two non-regular nodes is handled twice, once from each end.
        /// </summary>
        public void BreadthFirstTraversal()
        {
            Queue<SynchroNode> regularNodesQueue = new Queue<SynchroNode>();

            // Visited is reset on every node so a repeated run starts fresh; seeds are marked as
            // they are queued so a neighbour never queues them again.
            foreach (var node in Nodes.Values)
            {
                node.Visited = false;
                if (node.IsRegularIntersection)
                {
                    regularNodesQueue.Enqueue(node);
                    node.Visited = true;
                }
            }

            while (regularNodesQueue.Count > 0)
            {
                SynchroNode currnode = regularNodesQueue.Dequeue();

                currnode.Visited = true;

                //Outgoing edges
                foreach (var link in GetOutLinks(currnode.ID))
                {
                    SynchroNode adjnode = GetNode(link.TargetNodeID);

                    if (adjnode != null)
                    {
                        if (!adjnode.IsRegularIntersection)
                        {
                            // At a Split node, an outgoing link with UFlow 0 takes the DFlow of
                            // the link returning from the same neighbour: if 9_4 has DFlow 120 and
                            // 4_9 has UFlow 0, then 4_9 gets UFlow 120. A nonzero UFlow is kept.
                            if (currnode.NodeType == (int)NodeTypeEnum.Split)
                            {
                                //Handling routing for external links (entering into or exiting from ramps)
                                var inlink = GetLink(link.TargetNodeID, currnode.ID);
                                if (inlink != null && link.UFlow == 0)
                                {
                                    link.UFlow = inlink.DFlow;
                                }
                            }

                            //Match UFlow and DFlow
                            link.MatchUFlow_DFlow();
                        }


                        if (!(adjnode.Visited))
                        {
                            regularNodesQueue.Enqueue(adjnode);
                            adjnode.Visited = true;
                        }
                    }
                }

                //Incoming edges
                foreach (var link in GetInLinks(currnode.ID))
                {
                    SynchroNode adjnode = GetNode(link.SourceNodeID);

                    if (adjnode != null)
                    {
                        if (!adjnode.IsRegularIntersection)
                        {
                            // Mirror of the outgoing case: an incoming link with DFlow 0 takes the
                            // UFlow of the link from this node back to the same neighbour.
                            if (currnode.NodeType == (int)NodeTypeEnum.Split)
                            {
                                //Handling routing for external links (entering into or exiting from ramps)
                                var outLink = GetLink(currnode.ID, link.SourceNodeID);
                                if (outLink != null && link.DFlow == 0)
                                {
                                    link.DFlow = outLink.UFlow;
                                }
                            }

                            //Match UFlow and DFlow
                            link.MatchUFlow_DFlow();
                        }

                        if (!(adjnode.Visited))
                        {
                            regularNodesQueue.Enqueue(adjnode);
                            adjnode.Visited = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only real links are reset; imaginary links keep their flows.
        /// </summary>
        public void ClearUDFlow()
        {
            foreach (var link in Links.Values)
            {
                link.UFlow = 0;
                link.DFlow = 0;
            }
        }
    }
}
