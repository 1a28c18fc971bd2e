/*
 * A display row pairing a parameter with its current and recommended values, all as text.
 */
using Clipper2Lib;

namespace VHelper
{
    internal sealed class DotRangePreviewRow
    {
        public DotRangePreviewRow()
        {
        }
        public string Parameter { get; set; }
        public string Current { get; set; }
        public string Recommended { get; set; }
    }
}
