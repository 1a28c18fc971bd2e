/*
 * The tag of a road-graph edge: the link or connector it runs along, its offset (the edge cost) and
 * its length, with the distances where it starts and ends.
 */
internal sealed class LinkSegment
{
    private LinkModel _link;
    private double _offset;
    private double _length;
    private double _endDistance;

    public LinkSegment(LinkModel link, double offset, double? length = null, double startDistance = 0, double? endDistance = null)
    {
        _link = link;
        _offset = offset;
        _length = length ?? offset;
        StartDistance = startDistance;
        _endDistance = endDistance ?? startDistance + _length;
    }

    public LinkModel GetLink() => _link;

    public double GetOffset() => _offset;

    public double GetLength() => _length;

    public double StartDistance { get; set; }

    public double GetEndDistance() => _endDistance;
}
