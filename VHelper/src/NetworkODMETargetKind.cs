namespace VHelper
{
    /// <summary>
    /// What one origin–destination estimation target counts. Turn is the default: intersection
    /// mode shows the targets whose Kind is the default, narrowed by their NodeId.
    /// </summary>
    internal enum NetworkODMETargetKind
    {
        Turn,
        Link,
        Origin,
        Destination,
    }
}
