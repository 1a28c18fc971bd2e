/// <summary>
/// Record of one item with an ID, label, description, four bounds, a code and a MatchKind.
/// </summary>
internal sealed class NodeRecord
{
    public MatchKind source;
    public long Identifier;
    public string Label;
    public string Description;
    public float Left;
    public float Top;
    public float Right;
    public float Bottom;
    public string Code;
}
