/*
 * Plain row and descriptor types for the driving behavior dialog. They cover a preview of current
 * against recommended parameter text, a guidance source with its identifier, name, guide link and
 * note, and a comparison row holding one parameter's values across several behaviors.
 */
using System.Windows;
using Microsoft.Win32;

namespace VHelper
{
    internal sealed class DotRangePreviewRow
    {
        public string Parameter { get; set; }
        public string Current { get; set; }
        public string Recommended { get; set; }
    }

    /// <summary>
    /// Agencies / guidance sources offered by the Driving Behavior dialog.
    /// </summary>
    internal sealed class DrivingBehaviorAgency
    {
        public DrivingBehaviorAgency(string id, string name, string guideUrl, string sourceNote)
        {
            Id = id;
            Name = name;
            GuideUrl = guideUrl;
            SourceNote = sourceNote;
        }

        public string Id { get; }
        public string Name { get; }
        /// <summary>Link to the agency's own driving-behavior guidance document.</summary>
        public string GuideUrl { get; }
        public string SourceNote { get; }
    }

    /// <summary>
    /// One row of the cross-Driving-Behavior comparison table: a parameter and its
    /// value in each Driving Behavior.
    /// </summary>
    public sealed class DrivingBehaviorCompareRow
    {
        public string Group { get; set; }
        public string Parameter { get; set; }
        /// <summary>
        /// One entry per compared behavior, in column order. Differs is set by the caller and is
        /// not computed from these values.
        /// </summary>
        public string[] Values { get; set; }
        public bool Differs { get; set; }
    }
}
