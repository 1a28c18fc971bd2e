/*
 * Builds WPF FormattedText from shared typefaces. The text is left-to-right and culture-invariant,
 * drawn at a given pixel size and brush, with the requested alignment. PrimaryTypeface is used
 * when no typeface is passed.
 */
using System.Windows;
using System.Windows.Media;
using System.Globalization;

internal static class TextFormatting
{
    internal static readonly Typeface PrimaryTypeface = new Typeface("Malgun Gothic");
    internal static readonly Typeface SecondaryTypeface = new Typeface("Malgun Gothic Bold");
    /// <summary>
    /// Same family and default style as PrimaryTypeface.
    /// </summary>
    internal static readonly Typeface TertiaryTypeface = new Typeface("Malgun Gothic");

    internal static FormattedText CreateFormattedText(string text, double sizeInPixels, Brush brush,
        double pixelsPerDip, TextAlignment textAlignment, Typeface typeface = null)
    {
        // A null typeface argument falls back to PrimaryTypeface, so callers may omit it.
        return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            typeface ?? PrimaryTypeface, sizeInPixels, brush, pixelsPerDip)
        { TextAlignment = textAlignment };
    }
}
