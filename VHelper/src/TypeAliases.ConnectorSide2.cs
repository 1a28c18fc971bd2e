// Global alias: the side a connector vertex is offset to (Left, Right, Link, Connector) that the corridor
// editor passes to MoveVertex is OffsetSide, the type of MoveVertex's last parameter, with the same four members.
global using ConnectorSide2 = OffsetSide;
