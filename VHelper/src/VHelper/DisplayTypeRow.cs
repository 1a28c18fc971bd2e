/*
 * Builds a display type grid row from a LegendStyle. Fill and border styles turn from
 * underscore-separated identifiers into capitalised words. Each color appears both as a brush and
 * as #AARRGGBB text. The texture path is cut down to its file name, and the texture swatch is
 * visible only when a path exists.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    /// <summary>
    /// One row in the Display Types results grid. Colors are exposed as both
    /// hex strings and WPF brushes, so the grid can show a readable swatch.
    /// </summary>
    public sealed class DisplayTypeRow : UsageRowBase
    {
        public int UsedBy { get; set; }
        public string Usage { get; set; }
        public int Number { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }

        public string FillStyle { get; set; }
        public SolidColorBrush FillColorBrush { get; set; }
        public string FillColorText { get; set; }

        public string BorderLineStyle { get; set; }
        public SolidColorBrush BorderColorBrush { get; set; }
        public string BorderColorText { get; set; }

        public bool Invisible { get; set; }

        /// <summary>
        /// Only the filename part of the texture path is shown in the grid.
        /// </summary>
        public string TextureFilename { get; set; }
        public Brush TextureBrush { get; set; }

        public Visibility TextureSwatchVisibility { get; set; }

        public static DisplayTypeRow FromDisplayType(int number, LegendStyle displayType)
        {
            return new DisplayTypeRow
            {
                Number = number,
                ID = displayType.ID,
                Name = displayType.Name,
                FillStyle = FormatIdentifier(displayType.GetDescription()),
                FillColorBrush = new SolidColorBrush(displayType.GetFillColor()),
                FillColorText = FormatColor(displayType.GetFillColor()),
                BorderLineStyle = FormatIdentifier(displayType.GetLabel()),
                BorderColorBrush = new SolidColorBrush(displayType.GetStrokeColor()),
                BorderColorText = FormatColor(displayType.GetStrokeColor()),
                Invisible = !displayType.GetVisible(),
                TextureFilename = GetTextureFilename(displayType.GetUnit()),
                TextureBrush = Brushes.LightGray,
                TextureSwatchVisibility = string.IsNullOrWhiteSpace(displayType.GetUnit())
                    ? Visibility.Collapsed
                    : Visibility.Visible
            };
        }

        private static string FormatColor(System.Windows.Media.Color color)
        {
            // Alpha comes first, so opaque red reads #FFFF0000.
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        private static string FormatIdentifier(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            string normalized = value.ToUpperInvariant();
            // Known identifiers are matched case-insensitively against fixed text, so
            // solid_efficient becomes Solid Efficient.
            switch (normalized)
            {
                case "SOLID_EFFICIENT": return "Solid Efficient";
                case "OPAQUE": return "Opaque";
                case "SOLID": return "Solid";
                case "TRANSPARENT": return "Transparent";
            }

            // Other values are lowercased, split on underscores with empty parts dropped, and each
            // part is capitalised. For example, DASH__DOT becomes Dash Dot, and a value of only
            // underscores yields an empty string.
            string[] parts = value.ToLowerInvariant().Split(new[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1)
                return char.ToUpper(parts[0][0]) + parts[0].Substring(1);
            return string.Join(" ", parts.Select(part => char.ToUpper(part[0]) + part.Substring(1)));
        }

        private static string GetTextureFilename(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            // Either kind of slash counts as a separator. A path ending in a separator is returned
            // whole, while C:\tex\grass.png becomes grass.png.
            int separatorIndex = value.LastIndexOfAny(new[] { '\\', '/' });
            return separatorIndex < 0 || separatorIndex == value.Length - 1
                ? value
                : value.Substring(separatorIndex + 1);
        }
    }
}
