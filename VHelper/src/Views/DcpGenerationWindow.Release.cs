/*
 * Moved aside unchanged from DcpGenerationWindow.OnClosed: AnalysisContext has no member that
 * certainly matches Release. Out of the build; OnClosed calls the partial stand-in.
 */
namespace Views
{
    public sealed partial class DcpGenerationWindow
    {
        partial void ReleaseAnalysisContext()
        {
            analysisContext.Release();
        }
    }
}
