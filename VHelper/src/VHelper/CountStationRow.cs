/*
 * Presents one matched count station entry as a grid row. The constructor copies display text from
 * the entry once, while Use reads and writes the entry's inclusion state directly and then fires
 * the change callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using NLog;

namespace VHelper
{
    internal sealed class CountStationRow
    {
        private readonly CountStationEntry _match;
        private readonly Action _changed;

        internal CountStationRow(CountStationEntry match, IList<int> hours, Action changed)
        {
            _match = match;
            _changed = changed;
            var culture = CultureInfo.CurrentCulture;
            Station = match.GetRecord()?.Name ?? string.Empty;
            File = Path.GetFileName(match.GetSeries()?.GetName() ?? string.Empty);
            Direction = match.GetSeries()?.GetLabel() ?? string.Empty;
            // The label depends on the link's runtime type: a LinkGeometry shows as Road, and anything
            // else shows as Connector.
            Road = match.GetLink() == null ? string.Empty : (match.GetLink() is LinkGeometry ? "Road " : "Connector ") + match.GetLink().ID.ToString(CultureInfo.InvariantCulture);
            Distance = match.GetLink() == null ? string.Empty : match.GetDistance().ToString("0.#", culture);
            // One cell per requested hour, in the given order; an hour with no count shows empty.
            Counts = hours.Select(hour => (match.GetCounts().TryGetValue(hour, out int count) ? count.ToString() : null) ?? string.Empty).ToList();
            Note = match.GetMessage() ?? string.Empty;
        }

        internal CountStationEntry Match => _match;
        public bool Use
        {
            get => _match.GetIsMatched();
            // Setting true stores false unless the entry has a link and at least one valid hour.
            // The callback runs either way.
            set { _match.SetIsMatched(value && _match.GetLink() != null && _match.GetCounts().Count > 0); _changed?.Invoke(); }
        }
        public string Station { get; }
        public string File { get; }
        public string Direction { get; }
        public string Road { get; }
        public string Distance { get; }
        public List<string> Counts { get; }
        public string Note { get; }
    }

}
