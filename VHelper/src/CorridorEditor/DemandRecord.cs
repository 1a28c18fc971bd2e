/*
 * One candidate demand of the corridor demand model: a zone reached through one entry or exit input,
 * with its route cost, weight, share of the input's volume and where its value came from.
 */
namespace CorridorEditor
{
    internal sealed class DemandRecord
    {
        /// <summary>The zone of the demand; -1 for an input that joins no corridor zone.</summary>
        public int ZoneIndex { get; set; }

        public int InputId { get; set; }

        public double Weight { get; set; }

        public double Cost { get; set; }

        public bool IsObserved { get; set; }

        public bool IsLocked { get; set; }

        public string Source { get; set; }

        public double? Volume { get; set; }

        public int GetZoneIndex() => ZoneIndex;

        public int GetPathId() => InputId;

        public double GetWeight() => Weight;

        public string GetLabel() => Source;

        public double? GetVolume() => Volume;
    }
}
