/*
 * One corridor entry or exit of the corridor demand model: the input id, its zone, the corridor zone
 * it joins, the link it enters or leaves by, the links it runs along and its counted volume.
 */
using System.Collections.Generic;

namespace CorridorEditor
{
    internal sealed class RoutePathBuilder
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>True for an entry (origin side), false for an exit.</summary>
        public bool IsOrigin { get; set; }

        public int ZoneIndex { get; set; }

        /// <summary>The corridor zone the path joins; -1 when it joins none.</summary>
        public int TargetIndex { get; set; } = -1;

        public long LinkId { get; set; }

        public double? Volume { get; set; }

        public List<long> LinkSequence { get; } = new List<long>();

        public int GetPathId() => Id;

        public bool IsEntry() => IsOrigin;

        public int GetZoneIndex() => ZoneIndex;

        public int GetCorridorZoneIndex() => TargetIndex;

        public long GetLinkId() => LinkId;

        public double? GetVolume() => Volume;

        public List<long> GetLinkIds() => LinkSequence;
    }
}
