/*
 * Models for imported count stations, their per-interval counts and whole-day volumes, plus the
 * import settings. CountStationDay keeps a day's volumes as one comma-separated invariant-culture
 * XML attribute: Of packs an array into it and Volumes unpacks it back into fixed slots. CountAt
 * finds a single interval count by its start time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace VHelper
{
    public sealed class CountStation
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long LinkId { get; set; }
        public double DistanceMeters { get; set; }
        public string Direction { get; set; }
        public string FileName { get; set; }
        public string Day { get; set; }
        public List<CountStationCount> Counts { get; set; } = new List<CountStationCount>();
        public List<CountStationDay> Days { get; set; } = new List<CountStationDay>();

        internal int? CountAt(int startTime)
        {
            // Gives the first count whose StartTime matches exactly. It returns null when Counts
            // is null or no interval starts then, and later duplicates are ignored.
            return Counts?.FirstOrDefault(c => c.StartTime == startTime)?.Count;
        }

        /// <summary>
        /// A station is shown, and may be matched, only once it has been placed on a link.
        /// </summary>
        internal static bool IsVisibleCountStation(CountStation station)
        {
            return station != null && station.LinkId > 0;
        }

        /// <summary>
        /// The position of the link among the station's links: 0 for its own link, -1 otherwise.
        /// </summary>
        internal int FindLinkIndex(long linkId)
        {
            return LinkId == linkId ? 0 : -1;
        }

        /// <summary>
        /// True when the link sequence, walked backwards from its last link, reaches each earlier
        /// link as the adjacent link of the one after it, and ends on this station's link.
        /// </summary>
        internal bool ReverseLinkSequenceClosedUsingAdjacentLinks(IList<int> linkIds, Func<int, int?> getAdjacentLinkId)
        {
            for (int i = linkIds.Count - 1; i > 0; i--)
            {
                if (getAdjacentLinkId(linkIds[i]) != linkIds[i - 1]) return false;
            }
            return linkIds.Count > 0 && linkIds[0] == LinkId;
        }
    }

    public sealed class CountStationCount
    {
        public int StartTime { get; set; }
        public int Count { get; set; }
    }

    public sealed class CountStationDay
    {
        [XmlAttribute]
        public string Date { get; set; }

        [XmlAttribute]
        public int IntervalMinutes { get; set; }

        [XmlAttribute]
        public string Values { get; set; }

        /// <summary>
        /// The length of one count interval in minutes.
        /// </summary>
        internal int Step => IntervalMinutes;

        /// <summary>
        /// Null unless Date is exactly yyyy-MM-dd, so callers must handle a date that does not
        /// parse.
        /// </summary>
        internal DateTime? Day
        {
            get
            {
                return DateTime.TryParseExact(Date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
                    ? day
                    : null;
            }
        }

        internal double[] Volumes()
        {
            // The slot count uses integer division of a day's minutes: 15 gives 96 slots and 7
            // gives 205. A zero or negative interval gives an empty array.
            int expected = IntervalMinutes > 0 ? 1440 / IntervalMinutes : 0;
            var result = Enumerable.Repeat(double.NaN, expected).ToArray();
            string[] parts = (Values ?? string.Empty).Split(new[] { ',' });
            // Missing or unparsable entries stay NaN, and extra entries beyond the slot count are
            // dropped. For example, "1,2" at 60 minutes yields 1, 2 and then 22 NaN slots.
            for (int index = 0; index < Math.Min(expected, parts.Length); index++)
            {
                if (double.TryParse(parts[index], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    result[index] = value;
            }

            return result;
        }

        internal static CountStationDay Of(DateTime day, int intervalMinutes, double[] volumes)
        {
            return new CountStationDay
            {
                Date = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                IntervalMinutes = intervalMinutes,
                Values = string.Join(",", (volumes ?? new double[0]).Select(value => value.ToString("0.######", CultureInfo.InvariantCulture)))
            };
        }
    }

    public sealed class CountStationImportSettings
    {
        public string LocationFile { get; set; }
        public string CountsFolder { get; set; }
        public string Day { get; set; }
        public double MaxDistanceMeters { get; set; }
    }
}
