/*
 * Declares three enums, each numbered upward from zero: comparison outcomes, boundary actions and
 * element states.
 */
namespace Views
{
    public enum ComparisonResult
    {
        Same = 0,
        IgnoredNumericFormat = 1,
        Different = 2,
        Missing = 3,
    }

    public enum BoundaryAction
    {
        Preserved = 0,
        Removed = 1,
        ProposedBoundary = 2,
    }

    public enum ElementState
    {
        Unchanged = 0,
        Synthetic = 1,
        Removed = 2,
        Blocked = 3,
    }
}
