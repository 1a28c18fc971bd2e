/*
 * Which way NodeDiagramRenderer.DrawLinkSegment lays a segment: along links (vertical pair,
 * row-based offsets) or along junctions (horizontal).
 */
public enum SegmentAxis
{
    Links,
    Junctions
}
