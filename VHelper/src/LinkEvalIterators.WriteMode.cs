internal static partial class LinkEvalIterators
{
    /// <summary>
    /// How a SectionWriter lays out its sections; Legacy keeps the older layout.
    /// </summary>
    internal enum WriteMode
    {
        Legacy,
    }
}
