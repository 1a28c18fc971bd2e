/*
 * Pairs a status badge's text with the tone it is shown in.
 */
using Views;

namespace VHelper
{
    public sealed class StatusBadgeValue
    {
        public string Text { get; set; }
        public StatusTone Tone { get; set; }
    }

}
