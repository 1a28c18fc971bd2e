/*
 * The selectors of OutputMeasure's static constructor that exist nowhere, as the constructor set them
 * (moved here from OutputMeasure.cs). Their measures' names are hidden and nothing else tells which
 * attribute, label or pen each one shows. Left out of the build (see README).
 */
internal sealed partial class OutputMeasure
{
    static partial void SetMissingSelectors(OutputMeasure[] measures)
    {
        measures[2].labelSelector = SelectLabel2;
        measures[3].labelSelector = SelectLabel3;
        measures[4].penSelector = SelectPen4;
        measures[5].penSelector = SelectPen5;
        measures[6].valueSelector = SelectValue6;
        measures[6].penSelector = SelectPen6;
        measures[7].fallbackLabelSelector = SelectFallbackLabel7;
    }
}
