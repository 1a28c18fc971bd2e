internal sealed class SpanSection
{
    private LinkModel _road;
    private double _position;
    private double _length;
    private double _endDistance;

    public SpanSection()
    {
    }

    public SpanSection(LinkModel road, double position, double? length = null, double startDistance = 0, double? endDistance = null)
    {
        SetLink(road);
        SetOffset(position);
        SetLength(length ?? position);
        StartDistance = startDistance;
        SetEndDistance(endDistance ?? startDistance + GetLength());
    }

    public LinkModel GetLink() => _road;
    public void SetLink(LinkModel value) => _road = value;

    public double GetOffset() => _position;
    public void SetOffset(double value) => _position = value;

    public double GetLength() => _length;
    public void SetLength(double value) => _length = value;

    public double StartDistance { get; set; } = 0;

    public double GetEndDistance() => _endDistance;
    public void SetEndDistance(double value) => _endDistance = value;
}
