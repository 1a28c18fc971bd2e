/*
 * Holds one finding: the conflict area ID, the involved links as a single string, and the evidence
 * text.
 */
namespace VHelper
{
    /// <summary>
    /// A conflict area detected between two or more overlapping grade-separated
    /// corridors.
    /// </summary>
    internal sealed class GradeSeparatedConflictFinding
    {
        public long ConflictAreaID { get; set; }
        public string Links { get; set; }
        public string Evidence { get; set; }
    }
}
