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
            Station = match.Station()?.Name ?? string.Empty;
            File = Path.GetFileName(match.Count()?.GetFileName() ?? string.Empty);
            Direction = match.Count()?.GetDirection() ?? string.Empty;
            // The label depends on the link's runtime type: a LinkItem shows as Road, and anything
            // else shows as Connector.
            Road = match.Link() == null ? string.Empty : (match.Link() is LinkItem ? "Road " : "Connector ") + match.Link().ID.ToString(CultureInfo.InvariantCulture);
            Distance = match.Link() == null ? string.Empty : match.DistanceMeters().ToString("0.#", culture);
            // One cell per requested hour, in the given order; an hour with no count shows empty.
            Counts = hours.Select(hour => match.CountForHour(hour)?.ToString() ?? string.Empty).ToList();
            Note = match.WarningText() ?? string.Empty;
        }

        internal CountStationEntry Match => _match;
        public bool Use
        {
            get => _match.IsIncluded();
            // Setting true stores false unless the entry has a link and at least one valid hour.
            // The callback runs either way.
            set { _match.SetIncluded(value && _match.Link() != null && _match.ValidHours().Count > 0); _changed?.Invoke(); }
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
