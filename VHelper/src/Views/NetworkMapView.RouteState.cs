/*
 * What the map view's overlay draws, gathered by each mode before the overlay is rebuilt
 * (BuildOverlayVisual): the route being edited, the link under the cursor, the dragged link vertex,
 * the priority rule and its conflict markers, the node or section being edited and the link being
 * drawn. Its declaration was lost; each field is named as the code that writes it names it and typed
 * from what is assigned. (The RouteState outside this class is another type.)
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class NetworkMapView
    {
        private sealed class RouteState
        {
            /// <summary>The selected routing decision and route, their cached via paths and the route's positions.</summary>
            public RoutingDecision SelectedDecision;
            public LinkEnd SelectedRoute;
            public List<ConnectorItem> CachedViaPaths;
            /// <summary>The link path found to the position under the cursor, where it ends and at which distance.</summary>
            public IList<long> CursorPath;
            public LinkLocation CursorPathEnd;
            public double CursorPathDistance;
            /// <summary>The link position under the cursor.</summary>
            public LinkLocation CursorLocation;
            public bool IsCursorOnDecision;
            public bool IsCursorOnRouteEnd;
            /// <summary>Whether the selected route is highlighted.</summary>
            public bool IsRouteHighlighted;
            public List<LinkLocation> RoutePositions;
            /// <summary>The route end the cursor snaps to.</summary>
            public LinkLocation SnapRouteEnd;
            /// <summary>The selected link connector, its dragged vertex index, position and drag target.</summary>
            public VISSIMLinkConnector SelectedConnector;
            public int DraggedVertexIndex = -1;
            public Vector? ConnectorDragOffset;
            public Point DraggedVertexPosition;
            public int DragTargetIndex = -1;
            public int HoveredVertexIndex = -1;
            /// <summary>Whether the position under the cursor can be routed to, and whether a decision is dragged.</summary>
            public bool CanRouteToCursor;
            public bool IsDecisionDragged;
            public LinkLocation NewInputLocation;
            public bool leh;
            /// <summary>The priority rule's stop line position and lane, its conflict markers and the selected one.</summary>
            public LanePosition StopLinePosition;
            public int StopLineLane;
            public List<Tuple<LanePosition, int>> ConflictMarkers;
            public bool HasPendingConflict;
            public int SelectedMarkerIndex = -2;
            /// <summary>The highlighted vertex, the edited polygon, the polygon being drawn and whether it is closed.</summary>
            public Point? HighlightedVertex;
            public List<Point> EditedPolygon;
            public List<Point> DrawnPolygon;
            public bool IsPolygonClosed;
            public OverlayStyle ActiveOverlay;
            /// <summary>The link being drawn: its points, lane widths and the connectors at its ends.</summary>
            public List<Point> DrawnLinkPoints;
            public List<float> DrawnLaneWidths;
            public LanePosition DrawnLinkStart;
            public LanePosition DrawnLinkEnd;
            /// <summary>The link under the cursor while a vehicle input or routing decision is placed.</summary>
            public bool IsHoverEmpty;
            public bool IsHoverLink;
            public LinkLocation HoverLocation;
            public VISSIMLinkConnector InputConnector;
            /// <summary>The object being placed or dragged: its position, lane and length, and whether no link is under it.</summary>
            public LanePosition HoverPosition;
            public int HoverLane;
            public double HoverLength;
            public bool HoverMissing;
            /// <summary>The selected object's position, lane, length and the brush of its kind.</summary>
            public LanePosition SelectedPosition;
            public int SelectedLane;
            public double SelectedLength;
            public System.Windows.Media.Brush SelectedBrush;
            /// <summary>The travel time measurement's ends and the link path between them.</summary>
            public LanePosition StartPosition;
            public LanePosition EndPosition;
            public List<long> PathLinks;
            public bool HasPath;
            /// <summary>The transit line's links, stops and colour.</summary>
            public List<long> LinkIds;
            public List<Tuple<VISSIMLinkConnector, double, double, int>> StopTuples;
            public bool HasRoute;
            public System.Windows.Media.Brush RouteBrush;
            /// <summary>The conflict area's lines: position, lane and direction.</summary>
            public List<Tuple<LanePosition, int, double>> ConflictLines;
            /// <summary>The route search running for the link being drawn, and the lane widths it reports.</summary>
            public object ActiveRequest;
            public IList<float> Progress;
        }
    }
}
