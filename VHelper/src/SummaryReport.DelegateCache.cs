/*
 * The lambda bodies of SummaryReport's cache (lost; written from the cache fields and the report
 * text around them): an item counts as active when its import succeeded and as idle otherwise;
 * the two sums are the items' first and second counters; the long form is taken when no item
 * ended in an exception, and it lists the messages of the items that did not succeed, each line
 * indented under the heading.
 */
internal sealed partial class SummaryReport
{
    private sealed partial class SummaryDelegateCache
    {
        internal bool IsActive(SolverStatus status)
        {
            return status.Succeeded();
        }

        internal bool IsIdle(SolverStatus status)
        {
            return !status.Succeeded();
        }

        internal int GetAttempt(SolverStatus status)
        {
            return status.Attempt();
        }

        internal int GetMaxAttempts(SolverStatus status)
        {
            return status.MaxAttempts();
        }

        internal bool HasNoError(SolverStatus status)
        {
            return status.Error() == null;
        }

        internal bool IsFailedWithMessage(SolverStatus status)
        {
            return !status.Succeeded() && !string.IsNullOrEmpty(status.Message());
        }

        internal string GetMessage(SolverStatus status)
        {
            return status.Message();
        }

        internal string IndentLine(string line)
        {
            return "  " + line;
        }
    }
}
