/*
 * A text-and-tone pair that a status badge binds to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace VHelper
{
    public sealed class StatusBadgeValue
    {
        public string Text { get; set; }
        public Views.StatusLevel Tone { get; set; }
    }
}
