/*
 * Collects helpers for writing a network into its XML file. RecordElement notes the Name attribute
 * of each element that some handler in ElementHandlers accepts, then removes the element, and
 * ApplyHandlers later passes each handler the names gathered under its element name, so recording
 * must finish first. LinkAttributeWriter copies intersection values and points onto an element.
 * ElementIndex keeps ids sorted so the next element after an id can be found for ordered inserts.
 * The remaining types hold export settings, route decision values and link offsets.
 */
using OsmSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;
using VHelper;


internal static partial class NetworkXmlWriter
{
    private sealed partial class AttributeRecorder
    {
        public void RecordElement(XmlElement a)
        {
            ContextElement b = new();
            b.Element = a;
            // HandlesElement reads the element through b, which is why the element is stored on it
            // before this test.
            var c = ElementHandlers.Any(b.HandlesElement);
            if (c)
            {
                HashSet<string> d;
                // Sets are created lazily per element name and compare ordinally, so the same Name
                // seen twice is kept once and names differing only in case stay apart.
                var e = !ValuesByName.TryGetValue(b.Element.Name, out d);
                if (e)
                    ValuesByName[b.Element.Name] = d = new(StringComparer.Ordinal);
                // A missing Name attribute yields an empty string from GetAttribute, so that empty
                // name is recorded too.
                d.Add(b.Element.GetAttribute("Name"));
            }
            // Runs whether or not a handler accepted the element.
            NetworkXmlWriter.RemoveNodeWithWhitespace(b.Element);
        }

        public void ApplyHandlers(VHelper.VISSIMNetwork a, XmlElement b)
        {
            foreach (var c in ElementHandlers)
            {
                // Handlers whose element name was never recorded are skipped and never receive an
                // empty set.
                if (ValuesByName.TryGetValue(c.Item1, out var d))
                    c.Item2(a, b, d);
            }
        }

        internal sealed partial class ContextElement
        {
            public XmlElement Element;

            internal bool HandlesElement((string, Func<VISSIMNetwork, XmlElement, ISet<string>, bool>) a)
            {
                return a.Item1 == Element.Name;
            }
        }
    }

    [Serializable]
    private sealed class KeyMapper<T0>
    where T0 : class, INumberedItem
    {
        public static readonly KeyMapper<T0> Instance = new();
        public static Func<KeyValuePair<long, long>, long> KeySelector;
        public static Func<KeyValuePair<long, long>, long> ValueSelector;
        public static Func<long, string> IdFormatter;
        internal long SelectKey(KeyValuePair<long, long> a)
        {
            return a.Key;
        }

        internal long SelectValue(KeyValuePair<long, long> a)
        {
            return a.Value;
        }

        /// <summary>
        /// Invariant culture keeps the text the same on every machine: 1234 always gives "1234",
        /// with no group separators.
        /// </summary>
        internal string FormatId(long a)
        {
            return a.ToString(CultureInfo.InvariantCulture);
        }
    }

    private sealed class DataCollectionContext
    {
        public VISSIMNetwork Network;
        internal LaneInfo FindMarking(long a)
        {
            // Ids above int.MaxValue return null before the cast, so they cannot wrap to some
            // other int key; an id with no marking also gives null.
            return a <= int.MaxValue && Network.PavementMarkings.TryGetValue((int)a, out var b) ? b : null;
        }
    }

    private sealed class ElementCopier
    {
        public XmlDocument Document;
        internal XmlElement ImportElement(XmlElement a)
        {
            // The deep import brings the element's whole subtree into Document, so the copy can be
            // appended there.
            return (XmlElement)Document.ImportNode(a, true);
        }
    }

    private sealed class ConnectorClosure
    {
        public VISSIMNetwork Network;
        internal Point ToPoint(Coordinate a)
        {
            // Passes the coordinate's X and GetY() to Frame.ToRelative and returns its Point.
            return Network.Frame.ToRelative(a.X, a.GetY());
        }
    }

    private sealed class LinkAttributeWriter
    {
        public VISSIMNetwork Network;
        public XmlDocument Document;
        internal bool WriteLink(Intersection a, XmlElement b)
        {
            // The compound |= makes every setter run even after one has reported a change, and the
            // method returns true if any of them did.
            var c = false;
            // A null Name is written as an empty string.
            c |= NetworkXmlWriter.SetFlagAttribute(b, "Name", a.Name ?? string.Empty, false);
            c |= NetworkXmlWriter.SetAttributeIfMissing(b, "TravelTimeInside", XmlValueParser.FormatBool(a.GetIsVisible()), "True");
            c |= NetworkXmlWriter.SetAttributeIfMissing(b, "StopSignInside", XmlValueParser.FormatBool(a.GetIsEnabled()), "True");
            c |= NetworkXmlWriter.SetFlagAttribute(b, "RelFlows", XmlValueParser.FormatBool(a.GetIsActive()), false);
            c |= NetworkXmlWriter.SetFlagAttribute(b, "LnChngDistInside", XmlValueParser.FormatBool(a.IsEval), false);
            c |= NetworkXmlWriter.SetAttributeIfMissing(b, "MeasurementInside", XmlValueParser.FormatBool(a.GetIsLocked()), "ALL");
            c |= NetworkXmlWriter.SyncPolyline(Network, Document, b, a.Points, a.GetIsSelected());
            return c;
        }
    }

    private sealed class ElementSet
    {
        public HashSet<XmlElement> Visited;

        internal bool IsNotVisited(XmlElement a)
        {
            return !Visited.Contains(a);
        }
    }

    private sealed class ElementIndex
    {
        private readonly Dictionary<long, XmlElement> elements;
        private readonly List<long> sortedIds;

        public ElementIndex(XmlElement a, Dictionary<long, XmlElement> b)
        {
            FilterElement d = new();
            d.Element = a;
            elements = b;
            // Keys come from the dictionary, so they are unique. The entries pass through
            // FilterElement.Includes and are then sorted ascending, which BinarySearch needs.
            sortedIds = b.Where(d.Includes)
                .Select(KeyProjections.EntryKeySelector ?? (KeyProjections.EntryKeySelector = KeyProjections.Instance.SelectId))
                .OrderBy(KeyProjections.IdSelector ?? (KeyProjections.IdSelector = KeyProjections.Instance.SelectId))
                .ToList();
        }

        public XmlElement FindElement(long a)
        {
            var b = sortedIds.BinarySearch(a);
            // Picks the first id greater than a. With ids [10,20,30], a=20 is found at 1 and moves
            // to 2, which gives 30. A search for a=15 misses, and the complement gives 1, which
            // gives 20.
            b = b < 0 ? ~b : b + 1;
            // When no larger id exists, for example a=30 with the ids above, the index equals
            // Count and the result is null.
            return b < sortedIds.Count ? elements[sortedIds[b]] : null;
        }

        public void AddElement(long a, XmlElement b)
        {
            // Overwrites any element already stored under the same id.
            elements[a] = b;
            var c = sortedIds.BinarySearch(a);
            // The id is inserted only if it is absent, at its sorted position. The list stays
            // ordered without duplicates, and the id is added without passing through the
            // constructor's filter.
            if (c < 0)
                sortedIds.Insert(~c, a);
        }
        [Serializable]
        internal sealed partial class KeyProjections
        {
            public static readonly KeyProjections Instance = new KeyProjections();
            public static Func<KeyValuePair<long, XmlElement>, long> EntryKeySelector;
            public static Func<long, long> IdSelector;

            internal long SelectId(KeyValuePair<long, XmlElement> a)
            {
                return a.Key;
            }

            internal long SelectId(long a)
            {
                return a;
            }
        }

        internal sealed partial class FilterElement
        {
            public XmlElement Element;

            /// <summary>
            /// Keeps the entries whose element is a child of Element, the container the index
            /// orders.
            /// </summary>
            internal bool Includes(KeyValuePair<long, XmlElement> a)
            {
                return a.Value.ParentNode == Element;
            }
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ActionBuilder
    {
        public XmlElement Element;
        public Dictionary<string, string> Attributes;
        public List<Action> Actions;
    }
}

internal sealed class ExportSettings
{
    internal int Code;
    /// <summary>
    /// Header, Footer, Prefix and Suffix start as empty strings, not null, so they can be joined
    /// without null checks.
    /// </summary>
    internal string Header = string.Empty;
    internal string Footer = string.Empty;
    internal string Prefix = string.Empty;
    internal string Suffix = string.Empty;
}

internal sealed class DecisionRecord
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly long decisionId;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly long routeId;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly int startTime;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly double value;
    /// <summary>
    /// All four values are set only here and exposed read-only, so a record cannot change after it
    /// is built.
    /// </summary>
    public DecisionRecord(long a, long b, int d, double e)
    {
        decisionId = a;
        routeId = b;
        startTime = d;
        value = e;
    }

    public long DecisionID => decisionId;
    public long RouteID => routeId;
    public int StartTime => startTime;
    public double Value => value;
}

public sealed class LinkOffset
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long linkId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double startDistance;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double offset;
    public long LinkID
    {
        get => linkId;
        set => linkId = value;
    }

    public double StartDistance
    {
        get => startDistance;
        set => startDistance = value;
    }

    public double GetOffset()
    {
        return offset;
    }

    public void SetOffset(double a)
    {
        offset = a;
    }

    /// <summary>
    /// The "end" label shows the offset value. Each number is rounded to one decimal in the current
    /// culture, so StartDistance 12.34 and offset 5 give "start 12.3 end 5".
    /// </summary>
    public string Display => string.Format(CultureInfo.CurrentCulture, "start {0:0.#} end {1:0.#}", StartDistance, GetOffset());
}
