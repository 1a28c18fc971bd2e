/// <summary>
/// Holds descriptive settings for one network object, including an owner of type PassFailState.
/// </summary>
internal sealed class ObjectMetadata
{
    internal string Name { get; set; }
    internal string Description { get; set; }
    internal string Category { get; set; }
    internal string Kind { get; set; }
    internal string Source { get; set; }
    internal PassFailState Owner { get; set; }
    internal string Notes { get; set; }
}
