/// <summary>
/// Pairs a node id with label text plus optional prefix, suffix and tag. ToString returns Text
/// alone and ignores the prefix, suffix and tag.
/// </summary>
internal sealed class NodeLabel
{
    private string prefix;
    private string suffix;
    private string tag;

    public string GetPrefix() => prefix;
    public void SetPrefix(string value) => prefix = value;
    public string GetSuffix() => suffix;
    public void SetSuffix(string value) => suffix = value;
    public string GetTag() => tag;
    public void SetTag(string value) => tag = value;
    public long NodeId { get; set; }
    public string Text { get; set; }
    public override string ToString() => Text;
}
