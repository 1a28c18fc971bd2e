/*
 * Stand-ins for the pieces of the bottleneck editor window moved aside into
 * BottleneckEditorWindow.Aside.cs (out of the build). Each is a partial method with no body here,
 * so a call to it does nothing while the piece stays aside.
 */
#pragma warning disable
namespace Views
{
    using System.Collections.Generic;
    using VHelper;

    public sealed partial class BottleneckEditorWindow
    {
        // The selected row's analysis (FreewayAnalysis.Analyze is lost): while aside, no analysis
        // is made, so _analysis stays null and the detail panes stay empty.
        partial void ShowAnalysisAside(BottleneckRow bottleneckRow);

        // Saving the row's recalculated bottleneck (FreewayAnalysis.SaveBottleneck is lost); never
        // reached while ShowAnalysisAside is aside, since Save needs an analysis.
        partial void SaveSelectedRowAside(BottleneckRow bottleneckRow);

        // The whole-path analysis (FreewayAnalysis.AnalyzePath and SummarizeResults are lost):
        // while aside, Analyze path saves nothing and reports nothing.
        partial void AnalyzeWholePathAside(FreewayPathRecord path, List<RouteLink> value);

        // The profile footnote's valid-samples clause (BottleneckRecord.HasValidSamples stands
        // aside): while aside, the footnote ends without it.
        partial void AppendSamplesNoteAside(List<MeasurementSample> list, ref string text);
    }
}
