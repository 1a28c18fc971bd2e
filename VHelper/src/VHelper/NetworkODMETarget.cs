/*
 * A record with no behaviour for one origin–destination estimation target. It keeps identity,
 * target values, graph mapping, count position and issue text side by side, and any consistency
 * between these fields is left to the code that fills it.
 */
using System.Collections.Generic;

namespace VHelper
{
    internal sealed class NetworkODMETarget
    {
        public string Key { get; set; }

        /// <summary>
        /// Serialized as the enum member name, not its number, so renaming a member changes the
        /// stored JSON.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public NetworkODMETargetKind Kind { get; set; }

        public string Name { get; set; }
        public long NodeId { get; set; }
        public string MovementKey { get; set; }
        public double? ImportedTarget { get; set; }
        public double? Target { get; set; }
        public bool Included { get; set; } = true;
        public bool? AutoFromTurns { get; set; }
        public int PathCount { get; set; }
        public string Status { get; set; }
        public long GraphVertex { get; set; }
        public string MappingIssue { get; set; }
        public string Source { get; set; }
        public long? EntryElementId { get; set; }
        public long? ExitElementId { get; set; }
        public List<int> EntryEdges { get; set; } = new List<int>();
        public List<int> ExitEdges { get; set; } = new List<int>();
        public double? CountPositionMeters { get; set; }
        public bool RequiresCountPosition { get; set; }
        public string CountSectionKey { get; set; } = RuntimeGuard.Lookup(1924296261);
        /// <summary>
        /// There is no setter: the list is created once with the target, and callers add keys to it
        /// in place.
        /// </summary>
        public List<string> LinkKeys { get; } = new List<string>();
        public string CountMapping { get; set; }
        public bool? AutoFromLinkCount { get; set; }
        public string SourceIssue { get; set; }
    }
}
