/*
 * Edits a position, stored in meters but typed and shown in the chosen distance unit, plus a
 * positive count that must not already be in use. Every text or checkbox change runs the full
 * validation, which also stores the parsed values, refreshes the preview and enables OK only when
 * there is no error. After DialogResult is true the caller reads the results through the getters.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Views;

/// <summary>
/// Dialog that edits a position and a positive number with a live preview.
/// </summary>
public sealed partial class VolumeEditDialog : Window
{
    private readonly NetworkEditor.LaneGeometryMath geometry;
    private readonly int distanceUnit;
    private readonly Func<long, bool> isCountInUse;
    private double currentValue;
    private long count;

    internal VolumeEditDialog(NetworkEditor.LaneGeometryMath geometry, int distanceUnit, Func<long, bool> isCountInUse)
    {
        InitializeComponent();
        this.geometry = geometry;
        this.distanceUnit = distanceUnit;
        this.isCountInUse = isCountInUse;
        Title = LocalizedStrings.GetString(1924392113) + geometry.linkId.ToString(CultureInfo.CurrentCulture);
        modelValueText.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924392099), geometry.linkId, FormatWithUnit(geometry.laneCount));
        unitText.Text = LocalizedStrings.GetString(1924392071) + UnitConverter.ShortDistanceLabel(distanceUnit) + LocalizedStrings.GetString(1924536465);
        valueInput.Text = FormatValue(geometry.width);
        countInput.Text = geometry.fromLinkId.ToString(CultureInfo.CurrentCulture);
        overrideCheckBox.Content = LocalizedStrings.GetString(1924392188) + geometry.toLinkId.ToString(CultureInfo.CurrentCulture);
        Loaded += dialog_Loaded;
        // The first preview call validates the starting values, so OK and the error text are
        // correct as soon as the dialog opens.
        UpdatePreview();
    }

    internal double GetCurrentValue() => currentValue;

    internal long GetCount() => count;

    internal bool IsOverrideChecked() => overrideCheckBox.IsChecked.GetValueOrDefault();

    /// <summary>
    /// Validates the inputs and stores the parsed values.
    /// </summary>
    /// <returns>An error message, or <c>null</c> when the inputs are valid.</returns>
    internal string? ValidateInput()
    {
        string text = (valueInput.Text ?? string.Empty).Trim();
        // Unchanged text keeps the exact stored value, so the rounding of the display format and
        // unit conversion never alters a value the user did not touch.
        if (text == FormatValue(geometry.width))
            currentValue = geometry.width;
        else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double parsedValue))
            currentValue = UnitConverter.ToMetersIfImperial(parsedValue, distanceUnit);
        else
            return LocalizedStrings.GetString(1924392155);

        // The 1e-9 tolerance lets a value at a bound pass after unit conversion.
        if (GetCurrentValue() < geometry.GetFirstOffset() - 1e-9 || GetCurrentValue() > geometry.GetLastOffset() + 1e-9)
            return LocalizedStrings.GetString(1924391975) + FormatWithUnit(geometry.GetFirstOffset()) + LocalizedStrings.GetString(1924559995) +
                   FormatWithUnit(geometry.GetLastOffset()) + LocalizedStrings.GetString(1924391954);

        // Text that is not an integer, and zero or negative counts, are rejected.
        if (!long.TryParse((countInput.Text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out long parsedCount) || parsedCount <= 0)
            return LocalizedStrings.GetString(1924274687);

        // The count is stored before the in-use check, so the preview shows it even when it is
        // rejected.
        count = parsedCount;
        if (isCountInUse(parsedCount))
            return LocalizedStrings.GetString(1924392048) + parsedCount.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924392028);

        return null;
    }

    private void input_Changed(object sender, EventArgs e) => UpdatePreview();

    private void UpdatePreview()
    {
        // Input events can fire while InitializeComponent is still building the window, before
        // later elements are assigned.
        if (confirmButton is null || previewValueText is null)
            return;

        string? error = ValidateInput();
        // The preview uses the value clamped to the bounds, so with bounds 0 to 100 an entry of
        // 150 previews as 100 while OK stays disabled.
        double clamped = Math.Max(geometry.GetFirstOffset(), Math.Min(geometry.GetLastOffset(), GetCurrentValue()));
        previewValueText.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924392012), geometry.linkId, FormatWithUnit(geometry.GetFirstOffset(clamped)));
        // Until a valid count has been parsed the field is 0 and a placeholder text is shown.
        previewCountText.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924392363),
            GetCount() > 0 ? GetCount().ToString(CultureInfo.CurrentCulture) : LocalizedStrings.GetString(1924541588),
            FormatWithUnit(geometry.GetLastOffset(clamped)));
        confirmButton.IsEnabled = error is null;
        errorText.Text = error ?? string.Empty;
        errorText.Visibility = error is null ? Visibility.Collapsed : Visibility.Visible;
    }

    private void confirmButton_Click(object sender, RoutedEventArgs e)
    {
        // Validation runs again on click so the stored values match the current text before the
        // dialog closes.
        if (ValidateInput() is null)
            DialogResult = true;
    }

    private string FormatValue(double value) =>
        UnitConverter.FromMetersIfImperial(value, distanceUnit).ToString(LocalizedStrings.GetString(1924565114), CultureInfo.CurrentCulture);

    private string FormatWithUnit(double value) =>
        FormatValue(value) + LocalizedStrings.GetString(1924540373) + UnitConverter.ShortDistanceLabel(distanceUnit);

    private void dialog_Loaded(object sender, RoutedEventArgs e)
    {
        // The value box gets focus with its text selected, so typing replaces it.
        valueInput.Focus();
        valueInput.SelectAll();
    }
}
