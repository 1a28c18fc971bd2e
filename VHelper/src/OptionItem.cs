/// <summary>
/// Holds one option's label, value, category and interface flags as plain settable properties;
/// IsEnabled starts true, and HasValue, HasCategory and IsVisible are derived from Value, Category
/// and IsHidden.
/// </summary>
public sealed class OptionItem {
    public string Label { get; set; }
    public string Value { get; set; }
    public string Category { get; set; }
    public bool IsHidden { get; set; }
    public bool IsChecked { get; set; }
    public bool IsEnabled { get; set; } = true;
    public bool IsReadOnly { get; set; }
    public bool IsRequired { get; set; }
    public bool IsDefault { get; set; }
    public bool IsSelectable { get; set; }
    public string ToolTip { get; set; }

    public bool HasValue => Value != null;

    public bool HasCategory => Category != null;

    public bool IsVisible => !IsHidden;
}
