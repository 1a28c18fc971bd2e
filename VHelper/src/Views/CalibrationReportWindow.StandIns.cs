/*
 * Partial-method stand-ins for the CalibrationReportWindow pieces moved aside into
 * CalibrationReportWindow.Aside.cs (out of the build), and the two button handlers named by the
 * window's XAML whose bodies stand nowhere (applying a bottleneck's CC1 to the network; filling
 * field travel times from speed data): until written, those buttons do nothing.
 */
using System.Collections.Generic;
using System.Windows;

namespace Views
{
    public sealed partial class CalibrationReportWindow
    {
        partial void LoadSavedOverrides(VHelper.Calibration.CalibrationReportSettings settings);

        partial void LoadSavedLinkClasses(VHelper.Calibration.CalibrationReportSettings settings);

        partial void SelectSavedHours(VHelper.Calibration.CalibrationReportSettings settings, List<HourItem> hours);

        static partial void FindHourName(VHelper.VISSIMNetwork network, int start, ref string hourName);

        partial void ReadSavedFieldTimes(VHelper.Calibration.CalibrationReportSettings settings, ref Dictionary<long, VHelper.Calibration.CalibrationTravelTimeInput> savedField);

        partial void OnRunClickAside(object _, RoutedEventArgs __);

        partial void ShowRunStatus(VHelper.Calibration.CalibrationReport report, string runText);

        private void OnApplyBottleneckClick(object sender, RoutedEventArgs e)
        {
            ApplyBottleneck(sender, e);
        }

        partial void ApplyBottleneck(object sender, RoutedEventArgs e);

        private void OnFillFromSpeedsClick(object sender, RoutedEventArgs e)
        {
            FillFromSpeeds(sender, e);
        }

        partial void FillFromSpeeds(object sender, RoutedEventArgs e);
    }
}
