/*
 * Holds fixed string lists that are built once, when the class is first used, so every caller
 * shares the same instances. The hour and minute lists are generated as zero-padded two-digit
 * text, so 7 becomes "07".
 */
using System.Collections.Generic;
using System.Linq;

namespace Views
{
    public static class ChoiceLists
    {
        /// <summary>
        /// Order and spelling are fixed as written, including "Gary". The array is exposed only
        /// through a read-only interface, which offers callers no methods to change it.
        /// </summary>
        public static IReadOnlyList<string> LinkColors { get; } = new[]
        {
            "Red",
            "Green",
            "Blue",
            "Yellow",
            "Orange",
            "Purple",
            "Gary",
            "Cyan"
        };

        /// <summary>
        /// Mixes word options, numbered "Item" entries and several colour names that also appear in
        /// LinkColors.
        /// </summary>
        public static IReadOnlyList<string> LinkLabelModes { get; } = new[]
        {
            "Off",
            "Info",
            "Width",
            "Id",
            "Item4",
            "Item5",
            "Blue",
            "Item7",
            "Purple",
            "Orange",
            "Gary",
            "Cyan"
        };

        public static IReadOnlyList<string> LinkModes { get; } = new[]
        {
            "Car",
            "Bus",
            "Ped"
        };

        /// <summary>00-23</summary>
        public static IReadOnlyList<string> Hours { get; } = Enumerable.Range(0, 24)
                .Select(hour => hour.ToString("00"))
                .ToList();

        /// <summary>00-59</summary>
        public static IReadOnlyList<string> Minutes { get; } = Enumerable.Range(0, 60)
                .Select(minute => minute.ToString("00"))
                .ToList();

        /// <summary>
        /// The three route-choice entries keep this order.
        /// </summary>
        public static IReadOnlyList<string> RoutingTypes { get; } = new[]
        {
            "By queens",
            "By shortest distance",
            "By fastest time"
        };

        public static IReadOnlyList<string> ConflictTypes { get; } = new[]
        {
            "All",
            "MainLane",
            "NonMainLane"
        };
    }
}
