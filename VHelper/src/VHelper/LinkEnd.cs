namespace VHelper
{
    /// <summary>
    /// Which end of a travel-time measurement a position along a path is taken for.
    /// </summary>
    public enum LinkEnd
    {
        Start,
        End
    }
}
