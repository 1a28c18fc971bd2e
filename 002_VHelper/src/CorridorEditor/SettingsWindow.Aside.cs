/*
 * Moved aside unchanged from SettingsWindow.xaml.cs: pieces that call helpers standing in no file
 * of the project, each with several fitting candidates or none: the default agency test
 * (IsDefaultAgency: the catalog keys its default parameters and the other window its default
 * agency under two different hidden ids), the preview metric test and row (IsPreviewMetric,
 * CreatePreviewRow), the settings row source (SettingsRowSource.gzk), the nodes' turn-count start
 * (GetNodeTurnStart, IsRelevantTurnStart: the network's Intersection holds no start time), the
 * window check (WindowValidator.jnt) and the settings folder (VHelperFileIO.GetDefaultSettingsPath).
 * The lines are as they stood; a declared variable is set here through the ref parameter. Out of
 * the build; SettingsWindow.StandIns.cs holds the stand-ins.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class SettingsWindow
    {
        partial void SelectDefaultAgency()
        {
            AgencyComboBox.SelectedItem = DrivingBehaviorCatalog.DrivingBehaviorAgencies.Single(IsDefaultAgency);
        }

        partial void FillPreviewRanges(IReadOnlyList<BehaviorParameter> formatters, VHelper.Properties.Settings previewSettings)
        {
            foreach (BehaviorParameter formatter in formatters.Where(IsPreviewMetric))
            {
                foreach (string suffix in new[] { StringTable.Lookup(114312927), StringTable.Lookup(114312741) })
                {
                    string key = formatter.GetSectionName() + StringTable.Lookup(114451717) + suffix;
                    double? value = GetRangeUpDown(formatter.GetSectionName(), suffix).Value;
                    previewSettings[key] = value.HasValue ? value.Value : (double)settings[key];
                }
            }
        }

        partial void ShowPreviewRows(IReadOnlyList<BehaviorParameter> formatters, VHelper.Properties.Settings previewSettings)
        {
            PreviewDataGrid.ItemsSource = formatters.Select(formatter => CreatePreviewRow(formatter, previewSettings)).ToList();
        }

        partial void FillSettingsRows()
        {
                SettingsDataGrid.ItemsSource = new SettingsRowSource(settings).gzk();
        }

        partial void CollectNodeTurnStarts(VHelper.VISSIMNetwork network, int periodStart, ref List<int> startTimes)
        {
                startTimes = network?.Nodes.Values
                    .Select(node => GetNodeTurnStart(node, periodStart))
                    .Where(start => IsRelevantTurnStart(start, periodStart))
                    .Distinct()
                    .ToList();
        }

        partial void ValidateInputs(ref bool inputsValid)
        {
            // the condition stood in OnSaveClick:
            // if (!WindowValidator.jnt(this) || !ValidateSpeedThresholds()
            inputsValid = WindowValidator.jnt(this);
        }

        partial void GetDefaultSettingsFolder(ref string folder)
        {
                folder = VHelperFileIO.GetDefaultSettingsPath();
        }
    }
}
