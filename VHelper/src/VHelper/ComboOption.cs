/*
 * Pairs a stored value with its display text for combo box items. ToString returns Display, so
 * controls that show items through ToString display that text.
 */
namespace VHelper;

/// <summary>Value and display text pair for combo box items.</summary>
internal sealed class ComboOption
{
    public ComboOption(object value, string display)
    {
        Value = value;
        Display = display;
    }

    public object Value { get; }

    public string Display { get; }

    public override string ToString() => Display;
}
