/*
 * LaneSelectionWindow turns either a preset option or a manually typed number into an image pixel
 * width, recomputes the preview text and warnings whenever the choice changes, and stores the
 * choice in the registry when OK is pressed. (DcpGenerationWindow, which stood in this file, is in
 * DcpGenerationWindow.xaml.cs.)
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Window for choosing the pixel width of an exported image.
    /// </summary>
    public sealed partial class LaneSelectionWindow : Window
    {
        /// <summary>
        /// Source image size; every preview and option label scales it to the chosen width with
        /// DrawingHelper.ScaleSizeToWidth.
        /// </summary>
        private readonly Size imageSize;
        /// <summary>
        /// While this is false, UpdatePreview does nothing and value changes never switch the radio
        /// buttons, so events raised while the window is being built leave the preview alone.
        /// </summary>
        private readonly bool isReady;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double extentWidth;
        /// <summary>
        /// Each preset entry paired with its radio button; ComputeWidth and OnOkClick find the
        /// checked pair by scanning this list.
        /// </summary>
        private readonly List<(KeyNameEntry Entry, RadioButton Button)> options;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int selectedCount;

        private double GetExtentWidth() => extentWidth;

        internal int GetSelectedCount() => selectedCount;

        private void SetSelectedCount(int value)
        {
            selectedCount = value;
        }

        /// <summary>
        /// Builds an option's label from its name plus the width and height the image would have at
        /// that entry's code used as the width.
        /// </summary>
        private string FormatOption(KeyNameEntry entry)
        {
            Size size = DrawingHelper.ScaleSizeToWidth(imageSize, entry.GetCode());
            return string.Format(
                CultureInfo.CurrentCulture,
                RuntimeGuard.Lookup(1924479617),
                entry.Name, size.Width, size.Height);
        }

        private void OnManualChecked(object sender, RoutedEventArgs e) => UpdatePreview();

        /// <summary>
        /// The radio button is switched to manual only while keyboard focus is inside the spinner,
        /// so a value set by code does not change which option is selected.
        /// </summary>
        private void OnCountValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (isReady && CountUpDown.IsKeyboardFocusWithin)
            {
                ManualCountRadio.IsChecked = true;
            }

            UpdatePreview();
        }

        /// <summary>
        /// Returns the effective width: the clamped spinner value (null counts as 0) when manual is
        /// checked, otherwise the code of the checked preset, or 0 when no preset is checked.
        /// </summary>
        private int ComputeWidth()
        {
            int num;
            if (ManualCountRadio.IsChecked == true)
            {
                int? num2 = CountUpDown.Value;
                num = DrawingHelper.ClampPixelWidth(num2 ?? 0);
            }
            else
            {
                num = options.FirstOrDefault(option => option.Button.IsChecked == true).Entry?.GetCode() ?? 0;
            }

            return num;
        }

        /// <summary>
        /// Recomputes the size text, the warnings and the OK button state from the current choice;
        /// it runs after every radio or spinner change.
        /// </summary>
        private void UpdatePreview()
        {
            if (!isReady)
            {
                return;
            }

            int num = ComputeWidth();
            Size size = DrawingHelper.ScaleSizeToWidth(imageSize, num);
            // A width of 0 shows a fixed message in place of a size.
            SizeText.Text = num > 0
                ? string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924479708), size.Width, size.Height)
                : RuntimeGuard.Lookup(1924479713);
            List<string> list = new List<string>();
            // The ratio warning needs both values positive, which keeps the division from being by
            // zero. Example: width 2000 with extentWidth 500 gives 4 and 14.4.
            bool flag = extentWidth > 0.0 && num > 0;
            if (flag)
            {
                list.Add(string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924479532), num / extentWidth, 3.6 * num / extentWidth));
            }

            // The size warning fires when the scaled image has more than forty million pixels, for
            // example 8000 × 6000 = 48,000,000.
            bool flag2 = size.Width * size.Height > 4.000E+07;
            if (flag2)
            {
                list.Add(RuntimeGuard.Lookup(1924479572));
            }

            WarningText.Text = string.Join(RuntimeGuard.Lookup(1924540373), list);
            // The warning block is collapsed when the list is empty, so no blank space is left.
            WarningText.Visibility = list.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // OK is enabled only for a positive width, which matches the early return in
            // OnOkClick.
            OkButton.IsEnabled = num > 0;
        }

        /// <summary>
        /// Recomputes the width rather than relying on the last preview, and leaves the dialog open
        /// when it is not positive.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            SetSelectedCount(ComputeWidth());
            bool flag = GetSelectedCount() <= 0;
            if (flag)
            {
                return;
            }

            // A manual choice is stored as a looked-up prefix followed by the number; a preset is
            // stored by its Key. First cannot fail here, because a positive width from a preset
            // means some option is checked.
            string value = ManualCountRadio.IsChecked == true
                ? RuntimeGuard.Lookup(1924479635) + GetSelectedCount().ToString(CultureInfo.InvariantCulture)
                : options.First(option => option.Button.IsChecked == true).Entry.Key;
            RegistryStore.WriteValue(RuntimeGuard.Lookup(1924479664), value);
            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }
    }
}
