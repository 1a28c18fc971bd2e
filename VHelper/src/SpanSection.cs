/// <summary>
/// Describes a span on a LinkModel by position, length and start and end distances. The full
/// constructor fills in values that are left out.
/// </summary>
internal sealed class SpanSection
{
    private LinkModel _road;
    private double _position;
    private double _length;
    private double _endDistance;

    public SpanSection()
    {
    }

    /// <summary>
    /// With position 120, no length and start 30, the length becomes 120 and the end 150. SetLength
    /// must run before SetEndDistance, because the default end reads GetLength.
    /// </summary>
    public SpanSection(LinkModel road, double position, double? length = null, double startDistance = 0, double? endDistance = null)
    {
        SetRoad(road);
        SetPosition(position);
        SetLength(length ?? position);
        StartDistance = startDistance;
        SetEndDistance(endDistance ?? startDistance + GetLength());
    }

    public LinkModel GetRoad() => _road;
    public void SetRoad(LinkModel value) => _road = value;

    public double GetPosition() => _position;
    public void SetPosition(double value) => _position = value;

    public double GetLength() => _length;
    public void SetLength(double value) => _length = value;

    public double StartDistance { get; set; } = 0;

    public double GetEndDistance() => _endDistance;
    public void SetEndDistance(double value) => _endDistance = value;
}
