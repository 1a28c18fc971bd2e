// An alias of helper t1 (its own file, so it builds once its target does).
global using NetworkNode = RouteNode; // the vertex of the assignment graph: TrafficAssignment.2 builds BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>> where TrafficAssignment.cs and NetworkODMESession build it over RouteNode
