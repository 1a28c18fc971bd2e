/*
 * Moved aside unchanged from ImportWindow_Closed: AnalysisContext has no member that certainly
 * matches Detach. Out of the build; ImportWindow_Closed calls the partial stand-in.
 */
namespace Views
{
    public sealed partial class ImportWindow
    {
        partial void DetachContext()
        {
            m_Context.Detach();
        }
    }
}
