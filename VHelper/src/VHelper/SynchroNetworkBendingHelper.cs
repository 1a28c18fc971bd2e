/*
 * Models a road network as nodes keyed by ID and directed links keyed by source>target strings,
 * and derives link flows from the nodes' turning volumes. Each link carries two flows, UFlow and
 * DFlow, filled from turns at different nodes. CalculateLinkFlowFromTurns must run first: it
 * clears every flow, then credits each turning movement at eligible nodes to the links on either
 * side of the node. UpdateBendExternalLinkFlows then walks outward from the regular intersections
 * breadth-first. At roundabout nodes it fills zero flows from a paired link. On links whose far
 * node is not regular, it copies a nonzero end onto a zero end.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VHelper;

class SynchroLink
{
    /// <summary>
    /// These defaults apply when JSON omits a value; a Time of 0 means InitCheck will derive it
    /// from Length and Speed.
    /// </summary>
    public double Speed { get; set; } = 30;
    public double Time { get; set; } = 0;
    public bool IsCurve { get; set; } = false;
    public double UFlow { get; set; } = 0;
    public double DFlow { get; set; } = 0;

    /// <summary>
    /// Private, so outside the class only Json.NET reaches it through the attribute; InitCheck does
    /// not run on this path, so a loaded Time of 0 stays 0.
    /// </summary>
    [JsonConstructor]
    private SynchroLink()
    {
    }

    public SynchroLink(long fromNode, long toNode, int num_lanes, double length, double speed, double time)
    {
        SourceNodeID = fromNode;
        TargetNodeID = toNode;
        NumLanes = num_lanes;
        Length = length;
        // Speed is floored at 0.1 so that InitCheck's derivation never divides by zero or by a
        // negative speed.
        Speed = Math.Max(0.1, speed);
        Time = time;

        InitCheck();
    }

    public SynchroLink(long fromNode, long toNode, int num_lanes, double length, double speed, double time, string name) : this(fromNode, toNode, num_lanes, length, speed, time)
    {
        Name = name;
    }

    public long SourceNodeID { get; set; }

    public long TargetNodeID { get; set; }

    public int NumLanes { get; set; }

    public string Name { get; set; }

    public double Length { get; set; }

    public Point CurvePoint1 { get; set; }

    public Point CurvePoint2 { get; set; }

    /// <summary>
    /// Derives Time only when it is exactly 0; for example, Length 528 and Speed 30 give 528 / 30 /
    /// 5280 * 3600 = 12.
    /// </summary>
    public void InitCheck()
    {
        if (Time == 0)
        {
            Time = Length / Speed / 5280 * 3600;
        }
    }

    /// <summary>
    /// Copies a positive flow to the other end only when that end is exactly 0; two nonzero ends
    /// are left as they are, even if unequal, and two zero ends stay zero.
    /// </summary>
    public void MatchUFlow_DFlow()
    {
        if (DFlow == 0 && UFlow > 0)
        {
            DFlow = UFlow;
        }

        if (UFlow == 0 && DFlow > 0)
        {
            UFlow = DFlow;
        }
    }
}

partial class SynchroNetwork
{
    public Dictionary<long, SynchroNode> Nodes { get; set; } = new Dictionary<long, SynchroNode>();

    public Dictionary<string, SynchroLink> Links { get; set; } = new Dictionary<string, SynchroLink>();
    
    /// <summary>
    /// A curve link takes its second curve point from the reverse link's first point when that link
    /// exists and is also curved; otherwise it reuses its own first point for both.
    /// </summary>
    public void GetCurvePointFromOppositeLink()
    {
        foreach (var link in Links.Values)
        {
            if (link.IsCurve)
            {
                var opp = GetLink(link.TargetNodeID, link.SourceNodeID);

                if (opp != null && opp.IsCurve)
                {
                    link.CurvePoint2 = opp.CurvePoint1;
                }
                else
                {
                    link.CurvePoint2 = link.CurvePoint1;
                }
            }
        }
    }   
    
    // check function
    public bool isNodePresent(long nodeID) // given an id, is it present in Node list
    {
        return Nodes.ContainsKey(nodeID) ? true : false;        
    }

    public bool IsLinkPresent(long source, long target) // given <source, target>, is it present in Link list
    {
        // The key format matches the one AddLink stores, for example 12>34 for source 12 and
        // target 34.
        return Links.ContainsKey( $"{source}>{target}");        
    }

    // get node from node ID or link from <source, target>, if not present, return null
    public SynchroNode GetNode(long nodeID) // given an id, if exist in Node list, return the node
    {
        return isNodePresent(nodeID) ? Nodes[nodeID] : null;        
    }

    public SynchroLink GetLink(long source, long target) // given <source, target>, if exist in Link list, return the link
    {
        return IsLinkPresent(source, target) ? Links[$"{source}>{target}"] : null;        
    }
    
    // range search
    public IEnumerable<SynchroLink> GetInLinks(long targetNodeID) // given the target node ID, retrieve all the links with the node as its target node 
    {
        // Scans every link on each call and yields lazily, so the cost grows with the whole
        // network, not with the node's number of links.
        foreach (var link in Links.Values)
        {
            if (link.TargetNodeID == targetNodeID)
            {
                yield return link;
            }
        }
    }

    public IEnumerable<SynchroLink> GetOutLinks(long srcNodeID) // given the source node ID, retrieve all the links with the node as its source node 
    {
        foreach (var link in Links.Values)
        {
            if (link.SourceNodeID == srcNodeID)
            {
                yield return link;
            }
        }
    }

    public void AddNode(SynchroNode node)
    {
        // A repeated ID keeps the first node, and the new one is ignored without error.
        if (!Nodes.ContainsKey(node.ID))
        {
            Nodes.Add(node.ID, node);
        }
    }

    public void AddLink(SynchroLink link)
    {
        var source = link.SourceNodeID;
        var target = link.TargetNodeID;

        // A link is stored only if both end nodes were added first and the pair isn't already
        // present; otherwise it is dropped silently, so nodes must be added before their links.
        if (isNodePresent(source) && isNodePresent(target))
        {
            if (!IsLinkPresent(source, target))
            {
                Links.Add($"{source}>{target}", link);
            }
        }
    }

    // after bending the bad links (inside the roundabout), need to update the flow of the bad links from turn volume at non-rmp-intersection
    // after update the correct link flow, link flows under <smallest, largest bad link flow> will be 0 -> update flow from outside/inside
    public void CalculateLinkFlowFromTurns()
    {
        // Flows are rebuilt from zero, so running this twice gives the same result instead of
        // doubling.
        ClearUDFlow(); // clear any UDFlow

        foreach (var node in Nodes.Values)
        {
            if (node.NodeType == 0 || node.NodeType == 3 || node.NodeType == 4) // non-rmp or unmarked node
            {
                foreach (var pair in node.TurnVolume)
                {
                    // Turn keys hold the from node, this node and the to node, separated by '>'.
                    // For example, key 10>20>30 at node 20 with volume 150 adds 150 to UFlow of
                    // link 20>30 and 150 to DFlow of link 10>20. The middle part is not read;
                    // node.ID is used instead.
                    var turn = pair.Key.Split('>');
                    var node_1 = Convert.ToInt64(turn[0]);
                    var node_2 = node.ID;
                    var node_3 = Convert.ToInt64(turn[2]);

                    // A link missing from the network loses only its own share of the turn; the
                    // link on the other side is still credited.
                    var link_in = GetLink(node_2, node_3); // flow from node_2 to node_3
                    if (link_in != null) 
                    {
                        link_in.UFlow += pair.Value;
                    }

                    var link_out = GetLink(node_1, node_2); // flow from node_1 to node_2
                    if (link_out != null)
                    {
                        link_out.DFlow += pair.Value;
                    }
                }
            }
        }
    }

    // bending means to deal with the rmp iterscation
    // once up/download the correct flow for the links inside the roundabout and the lower bound of the link within rmp, update the flow of the link outside the rmp
    // BFS traversal started from the regular intersections -> will spread flows in the link small/larger than the wrong link
    public void UpdateBendExternalLinkFlows()
    {
        BreadthFirstTraversal();
    }

    public void BreadthFirstTraversal()
    {
        Queue<SynchroNode> queue = new Queue<SynchroNode>();

        // Every regular intersection is a starting point and is marked visited before the loop, so
        // each node is enqueued at most once.
        foreach (var node in Nodes.Values)
        {
            node.Visited = false;

            if (node.IsRegularIntersection)
            {
                queue.Enqueue(node);
                node.Visited = true;
            }
        }

        while (queue.Count != 0)
        {
            SynchroNode node = queue.Dequeue();
            node.Visited = true; 

            // Links are followed in both directions, so the walk spreads over the network as if it
            // were undirected.
            foreach (var link_out in GetOutLinks(node.ID))
            {
                var node_next = GetNode(link_out.TargetNodeID);

                if (node_next != null)
                {
                    // Flow is adjusted only on links whose far node is not a regular intersection;
                    // links between regular intersections keep their turn-derived flows.
                    if (node_next.IsRegularIntersection == false)
                    {
                        if (node.NodeType == 2) // this node is the roundabout node and next node is not regular node
                        {
                            // need to check at back is leading to the roundabout
                            var link_in = GetInLink(node.ID, link_out.TargetNodeID); 

                            if (link_in != null && link_out.UFlow == 0) // this link leads out from the roundabout, while UFlow is 0
                            {
                                link_out.UFlow = link_in.DFlow; // set UFlow from the continuous link
                            }
                        }

                        link_out.MatchUFlow_DFlow(); // update other direction flow in this unmarked node 
                    }

                    if (node_next.Visited == false)
                    {
                        queue.Enqueue(node_next);
                        node_next.Visited = true;
                    }
                }
            }    

            foreach (var link_in in GetInLinks(node.ID))
            {
                var node_next = GetNode(link_in.SourceNodeID);

                if (node_next != null)
                {
                    if (node_next.IsRegularIntersection == false)
                    {
                        if (node.NodeType == 2) // this node is the roundabout node and next node is not regular node
                        {
                            // need to check at back is leading to the roundabout
                            var link_out = GetOutLink(node.ID, link_in.SourceNodeID);

                            if (link_out != null && link_in.DFlow == 0) // this link leads into the roundabout, while DFlow is 0
                            {
                                link_in.DFlow = link_out.UFlow; // set DFlow from the continuous link
                            }
                        }

                        link_in.MatchUFlow_DFlow(); // update other direction flow in this unmarked node 
                    }

                    if (node_next.Visited == false)
                    {
                        queue.Enqueue(node_next);
                        node_next.Visited = true;
                    }
                }
            }
        }
    }

    public void ClearUDFlow()
    {
        foreach (var link in Links.Values)
        {
            link.UFlow = 0;
            link.DFlow = 0;
        }
    }
}
