/*
 * The image-width dialog's constructor, written from its callers (the main window's two snapshot
 * commands) and the fields the rest of the class reads: the source size, the size label, the extent
 * the ratio warning divides by, and the preset options, each shown as a radio button. The choice
 * stored by OnOkClick (a preset's Key, or the manual prefix followed by the number) is checked again
 * when the dialog opens; without a stored choice the first preset is checked.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class LaneSelectionWindow
    {
        internal LaneSelectionWindow(Size imageSize, string label, double extentWidth, List<KeyNameEntry> entries)
        {
            InitializeComponent();
            this.imageSize = imageSize;
            this.extentWidth = extentWidth;
            LabelText.Text = label;
            CountUpDown.Minimum = 500;
            CountUpDown.Maximum = 12000;
            CountUpDown.Value = DrawingHelper.ComputePixelWidth(imageSize);
            options = new List<(KeyNameEntry Entry, RadioButton Button)>();
            foreach (KeyNameEntry entry in entries)
            {
                RadioButton button = new RadioButton { Content = FormatOption(entry), GroupName = "ImageWidth" };
                button.Checked += OnOptionChecked;
                OptionsPanel.Children.Add(button);
                options.Add((entry, button));
            }
            ManualCountRadio.GroupName = "ImageWidth";

            string stored = RegistryStore.ReadValue(RuntimeGuard.Lookup(1924479664));
            string manualPrefix = RuntimeGuard.Lookup(1924479635);
            (KeyNameEntry Entry, RadioButton Button) match = default;
            if (!string.IsNullOrEmpty(stored))
            {
                match = options.Find(option => option.Entry.Key == stored);
            }
            if (match.Button != null)
            {
                match.Button.IsChecked = true;
            }
            else if (!string.IsNullOrEmpty(stored) && stored.StartsWith(manualPrefix, System.StringComparison.Ordinal)
                && int.TryParse(stored.Substring(manualPrefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out int count))
            {
                CountUpDown.Value = DrawingHelper.ClampPixelWidth(count);
                ManualCountRadio.IsChecked = true;
            }
            else if (options.Count > 0)
            {
                options[0].Button.IsChecked = true;
            }
            else
            {
                ManualCountRadio.IsChecked = true;
            }

            isReady = true;
            UpdatePreview();
        }

        private void OnOptionChecked(object sender, RoutedEventArgs e) => UpdatePreview();
    }
}
