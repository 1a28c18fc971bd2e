// VHelper.TripleInputDialog
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace VHelper
{
    /// <summary>Dialog for entering three bounded whole-number settings.</summary>
    internal sealed class TripleInputDialog : System.Windows.Window
    {
        /// <summary>
        /// Spinner controls, one per setting. Their Value is int? and becomes null when the user
        /// clears the box, which is what disables OK.
        /// </summary>
        private readonly IntegerUpDown scaleInput;
        private readonly IntegerUpDown paddingInput;
        private readonly IntegerUpDown intervalInput;
        private readonly Button okButton;
        /// <summary>
        /// Holds the confirmed settings. It stays null until OK is clicked with all three values
        /// present, so a cancelled dialog gives null from GetResult.
        /// </summary>
        private RenderSettings? result;

        internal TripleInputDialog(int interval, RenderSettings? initial)
        {
            // A null initial value is rejected up front because the three spinners are seeded from
            // it below.
            if (initial is null)
            {
                throw new System.ArgumentNullException(RuntimeGuard.Lookup(1924641224));
            }

            this.Title = RuntimeGuard.Lookup(1924641085);
            this.Background = System.Windows.SystemColors.WindowBrush;
            // The width is fixed at 440 and the height follows the content, with resizing turned
            // off.
            this.Width = 440;
            this.SizeToContent = System.Windows.SizeToContent.Height;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            // WindowPlacement is given a key for this window, and the key text comes from
            // RuntimeGuard.Lookup.
            WindowPlacement.SetKey(this, RuntimeGuard.Lookup(1924641040));

            System.Windows.Controls.StackPanel layout = new System.Windows.Controls.StackPanel
            {
                Margin = new System.Windows.Thickness(16),
                Background = System.Windows.SystemColors.WindowBrush
            };
            layout.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = RuntimeGuard.Lookup(1924641137),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Margin = new System.Windows.Thickness(0, 0, 0, 12)
            });

            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            // The first column is star-sized and holds the labels. The second is a fixed 85-pixel
            // column for the spinners.
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(85) });
            // Each CreateInput call appends a grid row, so this call order fixes the rows: scale
            // in row 0 (1 to 100), padding in row 1 (0 to 100), interval in row 2 (30 to 200).
            this.scaleInput = CreateInput(grid, RuntimeGuard.Lookup(1924627002), 1, 100, initial.Scale());
            this.paddingInput = CreateInput(grid, RuntimeGuard.Lookup(1924641772), 0, 100, initial.Padding());
            // The interval label joins two looked-up texts around
            // UnitConverter.SpeedUnitLabel(interval). The interval parameter is used only here.
            this.intervalInput = CreateInput(grid, RuntimeGuard.Lookup(1924641741) + UnitConverter.SpeedUnitLabel(interval) + RuntimeGuard.Lookup(1924536465), 30, 200, initial.Interval());
            layout.Children.Add(grid);

            System.Windows.Controls.StackPanel buttons = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new System.Windows.Thickness(0, 12, 0, 0)
            };
            // IsDefault makes Enter trigger this button.
            this.okButton = new System.Windows.Controls.Button
            {
                Content = RuntimeGuard.Lookup(1924641587),
                IsDefault = true,
                MinWidth = 110,
                Padding = new System.Windows.Thickness(8, 4, 8, 4)
            };
            this.okButton.Click += this.OnOkClick;
            buttons.Children.Add(this.okButton);
            // IsCancel lets Escape close the dialog without setting a result, so GetResult stays
            // null.
            buttons.Children.Add(new System.Windows.Controls.Button
            {
                Content = RuntimeGuard.Lookup(1924641570),
                IsCancel = true,
                MinWidth = 75,
                Padding = new System.Windows.Thickness(8, 4, 8, 4),
                Margin = new System.Windows.Thickness(8, 0, 0, 0)
            });
            layout.Children.Add(buttons);

            this.Content = layout;
            // Handlers are attached only after okButton exists, because OnValueChanged reads it.
            // The spinners' starting values were set in CreateInput, before any handler was
            // attached.
            this.scaleInput.ValueChanged += this.OnValueChanged;
            this.paddingInput.ValueChanged += this.OnValueChanged;
            this.intervalInput.ValueChanged += this.OnValueChanged;
            // Sets the starting enabled state, since no ValueChanged event has fired yet.
            this.UpdateOkButton();
        }

        internal RenderSettings? GetResult()
        {
            return this.result;
        }

        private void SetResult(RenderSettings? value)
        {
            this.result = value;
        }

        private static IntegerUpDown CreateInput(System.Windows.Controls.Grid grid, string label, int minimum, int maximum, int value)
        {
            // The new row index equals the row count before adding, so the first call gets row 0,
            // the second row 1.
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });

            IntegerUpDown control = new IntegerUpDown
            {
                Minimum = minimum,
                Maximum = maximum,
                Value = value,
                Margin = new System.Windows.Thickness(0, 0, 0, 8)
            };
            // Target links the label to its spinner, so the label's access key moves focus to the
            // spinner.
            System.Windows.Controls.Label controlLabel = new System.Windows.Controls.Label
            {
                Content = label,
                Target = control,
                Padding = new System.Windows.Thickness(0, 2, 8, 8)
            };
            System.Windows.Controls.Grid.SetRow(controlLabel, row);
            System.Windows.Controls.Grid.SetRow(control, row);
            // The label keeps the default column 0. Only the spinner is moved to column 1.
            System.Windows.Controls.Grid.SetColumn(control, 1);
            grid.Children.Add(controlLabel);
            grid.Children.Add(control);
            return control;
        }

        private RenderSettings? ReadResult()
        {
            // All three values must be non-null, and the null-forgiving operators below depend on
            // this check.
            bool hasValue = this.scaleInput.Value.HasValue && this.paddingInput.Value.HasValue && this.intervalInput.Value.HasValue;
            return hasValue
                ? new RenderSettings(this.scaleInput.Value!.Value, this.paddingInput.Value!.Value, this.intervalInput.Value!.Value)
                : null;
        }

        private void UpdateOkButton()
        {
            // Uses the same condition as ReadResult, so an enabled button means ReadResult returns
            // settings.
            this.okButton.IsEnabled = this.scaleInput.Value.HasValue
                && this.paddingInput.Value.HasValue
                && this.intervalInput.Value.HasValue;
        }

        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SetResult(this.ReadResult());
            // DialogResult is set only when there is a result. Setting it closes a window opened
            // with ShowDialog and makes that call return true.
            if (this.GetResult() is not null)
            {
                this.DialogResult = true;
            }
        }

        private void OnValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object?> e)
        {
            // Any change, including clearing a box to null, re-checks the OK button.
            this.UpdateOkButton();
        }
    }
}
