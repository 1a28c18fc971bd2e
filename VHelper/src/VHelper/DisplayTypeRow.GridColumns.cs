/*
 * Provides a grid row that shows one LegendStyle as display-ready values. FromDisplayType copies
 * the style's ID, name and visibility. It converts the style's colors, style identifiers and
 * texture path into brushes and text through the three private formatting helpers.
 */
using System;
using System.IO; using System.IO.Compression; using System.Net; using System.Text;
using System.Linq;
using System.Windows; using System.Windows.Controls; using System.Windows.Controls.Primitives;
using System.Windows.Media; using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;

namespace VHelper {
  public sealed class DisplayTypeRow : RowBase {
    public int UsedBy { get; set; }
    public string Usage { get; set; }
    /// <summary>
    /// The new modifier means this property does not override any inherited Number, so code holding
    /// the row as RowBase does not reach this value.
    /// </summary>
    public new int Number { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public string FillStyle { get; set; }
    public System.Windows.Media.SolidColorBrush FillColorBrush { get; set; }
    public string FillColorText { get; set; }
    public string BorderLineStyle { get; set; }
    public System.Windows.Media.SolidColorBrush BorderColorBrush { get; set; }
    public string BorderColorText { get; set; }
    public bool Invisible { get; set; }
    public string TextureFilename { get; set; }
    public System.Windows.Media.Brush TextureBrush { get; set; }
    public System.Windows.Visibility TextureSwatchVisibility { get; set; }

    /// <summary>
    /// Number comes from the caller, not from the style. TextureBrush always starts as a plain
    /// light gray brush whatever the texture, and the swatch is shown only when the texture path is
    /// not blank. Invisible is the negation of IsVisible.
    /// </summary>
    public static DisplayTypeRow FromDisplayType(int number, LegendStyle displayType) {
      return new DisplayTypeRow {
        Number = number,
        ID = displayType.ID,
        Name = displayType.Name,
        FillStyle = FormatIdentifier(displayType.acze()),
        FillColorBrush = new System.Windows.Media.SolidColorBrush(displayType.aczf()),
        FillColorText = FormatColor(displayType.aczf()),
        BorderLineStyle = FormatIdentifier(displayType.crl()),
        BorderColorBrush = new System.Windows.Media.SolidColorBrush(displayType.aczg()),
        BorderColorText = FormatColor(displayType.aczg()),
        Invisible = !displayType.IsVisible,
        TextureFilename = GetTextureFilename(displayType.crm()),
        TextureBrush = System.Windows.Media.Brushes.LightGray,
        TextureSwatchVisibility = string.IsNullOrWhiteSpace(displayType.crm()) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible,
      };
    }

    /// <summary>
    /// Passes alpha, red, green and blue, in that order, as arguments 0 to 3 of the resource format
    /// string.
    /// </summary>
    private static string FormatColor(System.Windows.Media.Color color) {
      return string.Format(ResourceStrings.GetString(752243339), color.A, color.R, color.G, color.B);
    }

    /// <summary>
    /// Blank input gives an empty string, and four upper-cased values map to fixed texts. Any other
    /// value is lowercased, split on underscores and each part capitalized, e.g. "DASH_DOT" gives
    /// "Dash" and "Dot" joined by the separator string unless it is one of the four special values.
    /// Input made only of underscores yields no parts and an empty result.
    /// </summary>
    private static string FormatIdentifier(string value) {
      string returns, source;
      string[] parts;

      if (string.IsNullOrWhiteSpace(value)) { returns = string.Empty; } else {
        string sentenceCase = value.ToUpperInvariant();
        if (sentenceCase == ResourceStrings.GetString(752255493)) { returns = ResourceStrings.GetString(752255559); }
        else if (sentenceCase == ResourceStrings.GetString(752255605)) { returns = ResourceStrings.GetString(752255920); }
        else if (sentenceCase == ResourceStrings.GetString(752255589)) { returns = ResourceStrings.GetString(752255905); }
        else if (sentenceCase == ResourceStrings.GetString(752255574)) { returns = ResourceStrings.GetString(752255891); }
        else {
          source = value.ToLowerInvariant();
          parts = source.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

          // The split removes empty entries, so part[0] always exists here.
          if (parts.Length == 1) { returns = string.Concat(char.ToUpper(parts[0][0]).ToString(), parts[0].Substring(1)); } else { returns = string.Join(ResourceStrings.GetString(752231562), parts.Select(part => string.Concat(char.ToUpper(part[0]).ToString(), part.Substring(1)))); }
        }
      }
      return returns;
    }

    /// <summary>
    /// Keeps only the text after the last backslash or forward slash, e.g. "tex\grass.png" gives
    /// "grass.png". A value with no separator, or one ending in a separator such as "dir/", is
    /// returned unchanged, and blank input gives an empty string.
    /// </summary>
    private static string GetTextureFilename(string value) {
      int separatorIndex; string returns;

      if (string.IsNullOrWhiteSpace(value)) { returns = string.Empty; } else {
        separatorIndex = value.LastIndexOfAny(new char[] { '\\', '/' });
        returns = separatorIndex < 0 || separatorIndex == value.Length - 1 ? value : value.Substring(separatorIndex + 1);
      }
      return returns;
    }
  }
}
