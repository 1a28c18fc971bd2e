namespace VHelper
{
    /// <summary>Which end of a travel time measurement a cumulative position along a path is taken for.</summary>
    internal enum PositionKind
    {
        Start,
        End
    }
}
