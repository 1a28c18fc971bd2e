/*
 * Stand-ins for the settings window's pieces moved aside in SettingsWindow.Aside.cs. Until they
 * build:
 * - SelectDefaultAgency: the agency tab opens with no agency chosen (the user picks one);
 * - FillPreviewRanges / ShowPreviewRows: the agency preview keeps the ranges of the stored
 *   settings and lists no preview rows;
 * - FillSettingsRows: the list of all settings stays empty;
 * - CollectNodeTurnStarts: the turn summary reports no turn-count start for the nodes;
 * - ValidateInputs: saving checks the thresholds and agency ranges only, not the other inputs;
 * - GetDefaultSettingsFolder: the open-folder button opens nothing.
 */
using System.Collections.Generic;

namespace CorridorEditor
{
    public sealed partial class SettingsWindow
    {
        // chooses the default agency in the agency list (IsDefaultAgency)
        partial void SelectDefaultAgency();

        // copies the range boxes of the preview metrics (IsPreviewMetric) into the preview settings
        partial void FillPreviewRanges(IReadOnlyList<BehaviorParameter> formatters, VHelper.Properties.Settings previewSettings);

        // one preview row per parameter (CreatePreviewRow)
        partial void ShowPreviewRows(IReadOnlyList<BehaviorParameter> formatters, VHelper.Properties.Settings previewSettings);

        // the rows of all settings (SettingsRowSource.gzk)
        partial void FillSettingsRows();

        // the nodes' turn-count start times that apply to the working period
        partial void CollectNodeTurnStarts(VHelper.VISSIMNetwork network, int periodStart, ref List<int> startTimes);

        // the window's own input check before saving (WindowValidator.jnt)
        partial void ValidateInputs(ref bool inputsValid);

        // the folder the open-folder button opens (VHelperFileIO.GetDefaultSettingsPath)
        partial void GetDefaultSettingsFolder(ref string folder);
    }
}
