/*
 * Writes edits to the road network into the simulator's XML document, and each writer reports
 * whether the document actually changed. LaneXmlWriter rebuilds a link's lanes element from the
 * in-memory link, and the document version decides which attributes and child elements it writes.
 * ElementCursor manages the children of one name under one parent element: it indexes them by id
 * on first use, creates, drops or recreates them as the edit tracker directs, and renumbers them
 * while keeping ascending id order. The small context classes carry per-object state into the
 * attribute writers for obstacles, parking lots and link settings, and each one ORs together the
 * change flags returned by the shared setters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using VHelper;

internal static partial class NetworkXmlWriter
{
    private sealed partial class LaneXmlWriter
    {
        /// <summary>
        /// Rebuilds the lanes element under parent with one lane child per lane of Link, in lane
        /// order. LaneLink and Version decide which parts are written, so the same link produces
        /// different markup for different document versions.
        /// </summary>
        private void WriteLanes (XmlElement parent)
        {
            XmlElement lanesElement = this.AppendElement (parent, RuntimeGuard.Lookup (1924532508), 3, Array.Empty<(string, string)> ());
            // Transition child elements are written only when a lane link exists and the version
            // is at least 1300. Below 1300 a lane link instead filters lanes out of the loop.
            bool writeTransitions = LaneLink != null && Version >= 1300;
            for (int index = 0; index < Link.NumofLanes; index++)
            {
                // Lanes are numbered from 1 for the lookup maps and closure sets, while the lists
                // read from Link and LaneLink are indexed from 0.
                int laneNumber = index + 1;
                // For documents older than 1300 with a lane link, a lane whose start or end entry
                // is 0 gets no lane element at all, so the number of lanes written can be smaller
                // than NumofLanes.
                if (LaneLink != null && Version < 1300 && (LaneLink.GetFromLanes ()[index] == 0 || LaneLink.GetToLanes ()[index] == 0))
                {
                    continue;
                }

                List<(string, string)> attributes = new List<(string, string)> ();
                int typeId;
                // Type and lane-type attributes are added only when the link's maps hold an entry
                // for this lane number, so a lane without one is written without those attributes.
                if (Link.GetTypeIdMap ().TryGetValue (laneNumber, out typeId))
                {
                    attributes.Add ((RuntimeGuard.Lookup (1924548511), typeId.ToString (CultureInfo.InvariantCulture)));
                }

                int laneTypeId;
                if (Link.GetLaneTypeMap ().TryGetValue (laneNumber, out laneTypeId))
                {
                    attributes.Add ((RuntimeGuard.Lookup (1924549365), laneTypeId.ToString (CultureInfo.InvariantCulture)));
                }

                // The attribute id is written only for version 1000 and later, and only when the
                // list reaches this index and holds a positive value. A shorter list or a 0 entry
                // leaves the attribute out.
                if (Version >= 1000 && index < Link.GetLaneAttributeIds ().Count && Link.GetLaneAttributeIds ()[index] > 0)
                {
                    int attributeId = Link.GetLaneAttributeIds ()[index];
                    attributes.Add ((RuntimeGuard.Lookup (1924466118), attributeId.ToString (CultureInfo.InvariantCulture)));
                }

                // Width is written only when there is no lane link.
                if (LaneLink == null)
                {
                    // Versions 301 to 599 allow 2 decimal digits and all others allow 6. The cap
                    // is then lowered to the width's own decimal count, so for version 450 a width
                    // with 4 decimal places is written with 2 digits, and a width with 1 decimal
                    // place keeps 1 digit.
                    int digits = Version >= 301 && Version < 600 ? 2 : 6;
                    digits = Math.Min (digits, AppUtilities.GetDecimalPlaces (Link.GetLanewidths ()[index]));
                    attributes.Add ((RuntimeGuard.Lookup (1924480204), XmlValueParser.FormatFloatWithDigits (Link.GetLanewidths ()[index], digits, false)));
                }

                // The numeric argument is the nesting level. The closing AppendIndent calls below
                // pass the same level as the matching AppendElement.
                XmlElement laneElement = this.AppendElement (lanesElement, RuntimeGuard.Lookup (1924531688), 4, attributes.ToArray ());
                // Child elements are appended in a fixed order: closures, start transition,
                // left-change ban, right-change ban, end transition. Moving any of these calls
                // changes the order of the children in the written file.
                if (Link.LaneClosuresClass.HasLane (laneNumber))
                {
                    // The selector delegate is created on the first call and kept in a static
                    // field, so later lanes reuse the same instance.
                    this.AppendElementList (laneElement, RuntimeGuard.Lookup (1924549121), RuntimeGuard.Lookup (1924552146), 5, Link.LaneClosuresClass.GetClosures (laneNumber).Select<int, string> (DelegateCache.laneIdSelector ?? (DelegateCache.laneIdSelector = DelegateCache.Instance.FormatLaneId)));
                }

                // A start transition is written only for lanes whose start entry is positive, as a
                // single key built from the lane link's start id and that entry.
                if (writeTransitions && LaneLink.GetFromLanes ()[index] > 0)
                {
                    this.AppendElementList (laneElement, RuntimeGuard.Lookup (1924465968), RuntimeGuard.Lookup (1924465952), 5, new string[] { FormatLaneKey (LaneLink.StartTick (), LaneLink.GetFromLanes ()[index]) });
                }

                this.WriteLaneClosures (laneElement, RuntimeGuard.Lookup (1924465936), Link.IsNoLeftLaneChange (laneNumber), Link.NoLeftLaneChangeVehicleClassbyLane, laneNumber);
                this.WriteLaneClosures (laneElement, RuntimeGuard.Lookup (1924465926), Link.IsNoRightLaneChange (laneNumber), Link.NoRightLaneChangeVehicleClassbyLane, laneNumber);
                if (writeTransitions && LaneLink.GetToLanes ()[index] > 0)
                {
                    this.AppendElementList (laneElement, RuntimeGuard.Lookup (1924466036), RuntimeGuard.Lookup (1924465952), 5, new string[] { FormatLaneKey (LaneLink.EndTick (), LaneLink.GetToLanes ()[index]) });
                }

                // Writes the indentation before the lane's closing tag, after all of its children
                // are in place.
                this.AppendIndent (laneElement, 4);
            }

            this.AppendIndent (lanesElement, 3);
        }

        /// <summary>
        /// Joins a link id and a lane number with a separator, using invariant culture so the
        /// output does not depend on locale. Link 42 with lane 3 gives "42", the separator, then
        /// "3".
        /// </summary>
        internal static string FormatLaneKey (long linkId, int lane) => linkId.ToString (CultureInfo.InvariantCulture) + RuntimeGuard.Lookup (1924540373) + lane.ToString (CultureInfo.InvariantCulture);

        /// <summary>
        /// Writes one lane-change ban element for laneNumber, holding a bool attribute for
        /// isBlocked and, when closures has entries for the lane, a list of its ids.
        /// </summary>
        private void WriteLaneClosures (XmlElement parent, string name, bool isBlocked, LaneClosureSet closures, int laneNumber)
        {
            // When the lane is not blocked and has no closures, nothing is appended, so
            // unrestricted lanes get no ban element.
            if (!isBlocked && !closures.HasLane (laneNumber))
            {
                return;
            }

            XmlElement element = this.AppendElement (parent, name, 5, new (string, string)[] { (RuntimeGuard.Lookup (1924480030), XmlValueParser.FormatBool (isBlocked)) });
            // A lane can have class entries while isBlocked is false. The element is then written
            // with a false flag plus the list.
            if (closures.HasLane (laneNumber))
            {
                this.AppendElementList (element, RuntimeGuard.Lookup (1924549157), RuntimeGuard.Lookup (1924552146), 6, closures.GetClosures (laneNumber).Select<int, string> (DelegateCache.closureIdSelector ?? (DelegateCache.closureIdSelector = DelegateCache.Instance.FormatClosureId)));
            }

            this.AppendIndent (element, 5);
        }

        internal sealed class AttributeName
        {
            public string label;

            /// <summary>Attributes are kept in ordinal name order; this finds the first one after label.</summary>
            internal bool IsAfterLabel (XmlAttribute attribute) => string.CompareOrdinal (attribute.Name, label) > 0;
        }

        [Serializable]
        internal sealed partial class DelegateCache
        {
            /// <summary>
            /// Single instance whose methods supply the cached selector delegates.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache ();
            /// <summary>
            /// The static selector fields start as null and are filled on first use by the
            /// expressions that read them.
            /// </summary>
            public static Func<int, string> vehicleClassSelector;
            public static Func<int, string> laneIdSelector;
            public static Func<int, string> closureIdSelector;

            internal string FormatLaneId (int id) => id.ToString (CultureInfo.InvariantCulture);

            internal string FormatClosureId (int id) => id.ToString (CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Binds the link element to the writer's child writers, so WriteLink can run them as one
        /// list of actions per file version.
        /// </summary>
        internal sealed class LaneWriteContext
        {
            public LaneXmlWriter writer;
            public XmlElement element;

            internal void WriteUserDefinedAttributes () => writer.WriteUserDefinedAttributes (element);

            internal void WriteStartUsage () => writer.WriteLaneUsage (element, RuntimeGuard.Lookup (1924465528));

            internal void WritePoints () => writer.WritePoints (element);

            internal void WriteLabel () => writer.WriteLabel (element);

            internal void WriteLanes () => writer.WriteLanes (element);

            internal void WriteVehicleTypes () => writer.WriteLaneNumbers (element);

            internal void WriteLaneRanges () => writer.WriteLaneRanges (element);

            internal void WriteEndUsage () => writer.WriteLaneUsage (element, RuntimeGuard.Lookup (1924465492));
        }
    }

    /// <summary>
    /// Holds a list of untyped items for lane synchronisation.
    /// </summary>
    private sealed class LaneSyncState
    {
        public List<object> items;

        /// <summary>The lane's new number (from 1), or 0 when the lane is gone.</summary>
        internal int GetLaneIndex (object lane) => items.IndexOf (lane) + 1;
    }

    private sealed class NodeContext
    {
        public VISSIMNetwork network;
        public XmlDocument document;

        /// <summary>
        /// Copies the obstacle's display type, height, level, name, offset, distance and points
        /// onto element. Returns true if any of these writes changed the document.
        /// </summary>
        internal bool WriteDisplayTypeAttributes (ElevatedObstacle obstacle, XmlElement element)
        {
            // Each setter is combined with the non-short-circuiting |=, so every attribute is
            // still written after the first change is detected.
            bool changed = false;
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924548511), obstacle.DisplayTypeID.ToString (CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924465274), obstacle.Height);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924547831), obstacle.Level.ToString (CultureInfo.InvariantCulture), false);
            // A null name is written as an empty string.
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924553860), obstacle.Name ?? string.Empty, false);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924465257), obstacle.ZOffsetB);
            // When the obstacle has no distance, the attribute is written with an empty value and
            // the final flag set, the same call pattern used elsewhere for absent values.
            if (obstacle.ObstacleDistance.HasValue)
            {
                changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924465246), obstacle.ObstacleDistance.Value);
            }
            else
            {
                changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924465246), string.Empty, true);
            }

            // Point synchronisation runs last, and its change result is merged like the attribute
            // writes above.
            changed |= NetworkXmlWriter.SyncPolyline (network, document, element, obstacle.Points, obstacle.GetFlag ());
            return changed;
        }
    }

    private sealed class ContextNameHolder
    {
        public string contextName;
    }

    private sealed class PointDistanceCalculator
    {
        public int pointIndex;
        public NetworkXmlWriter.PointListHolder polygon;

        /// <summary>
        /// Squared distance from point to the polygon vertex at pointIndex. It ranks distances in
        /// the same order as true distance but needs no square root.
        /// </summary>
        internal double DistanceSquaredTo (System.Windows.Point point) => (point - polygon.Points[pointIndex]).LengthSquared;
    }

    private sealed class DcpIdFilter
    {
        public DataCollectionMeasurement dcpNetwork;
        public HashSet<long> selectedIds;

        /// <summary>
        /// True when the id's membership in the network's DCP id list equals its membership in
        /// selectedIds, meaning it is in both or in neither.
        /// </summary>
        internal bool MatchesDcpSelection (long id) => dcpNetwork.DCPIDsList.Contains (id) == selectedIds.Contains (id);
    }

    private sealed class ElementOrderComparer
    {
        public IList<string> order;
        public XmlElement referenceElement;

        /// <summary>
        /// With no order list, element names are compared ordinally. With a list, their positions
        /// in it are compared, and a name missing from the list has index -1, which places it
        /// before every listed name.
        /// </summary>
        internal bool IsAfterReference (XmlElement element) => order == null ? string.CompareOrdinal (element.Name, referenceElement.Name) > 0 : order.IndexOf (element.Name) > order.IndexOf (referenceElement.Name);
    }

    /// <summary>
    /// Keeps the children of one element name under one parent element, indexed by id, and inserts
    /// new or renumbered children in ascending id position.
    /// </summary>
    private sealed class ElementCursor
    {
        private readonly XmlDocument document;
        private readonly string parentName;
        private readonly string elementName;
        private readonly RuleBase selection;
        private readonly VISSIMNetwork vissimNetwork;
        /// <summary>
        /// Built by GetElementMap on first use. Every later add or remove updates it so it stays in
        /// step with the DOM.
        /// </summary>
        private Dictionary<long, XmlElement> elementsById;
        /// <summary>
        /// Ids of the parent's children in document order, built on the first insertion.
        /// </summary>
        private List<long> sortedIds;
        /// <summary>
        /// True while sortedIds is strictly increasing and each next neighbour can be found in the
        /// map. Once false, insertion falls back to scanning the children.
        /// </summary>
        private bool isSorted;
        /// <summary>
        /// Ids placed by RemapElements. GetOrCreateElement keeps these even when the tracker
        /// reports them changed.
        /// </summary>
        private readonly HashSet<long> insertedIds = new HashSet<long> ();

        public ElementCursor (XmlDocument document, string parentName, string elementName)
        {
            this.document = document;
            this.parentName = parentName;
            this.elementName = elementName;
        }

        /// <summary>
        /// Takes the parent and element names from the selection's subcategory and code. Only this
        /// constructor sets selection, which enables tracker-based recreation and filtering.
        /// </summary>
        public ElementCursor (XmlDocument document, RuleBase selection, VISSIMNetwork vissimNetwork) : this (document, selection.GetSubcategory (), selection.GetCode ())
        {
            this.selection = selection;
            this.vissimNetwork = vissimNetwork;
        }

        public ChangeTrackingCache GetSelection () => vissimNetwork.GetEditTracker ().GetNodeCache (selection);

        public XmlElement FindElement (long id)
        {
            XmlElement element;
            return GetElementMap ().TryGetValue (id, out element) ? element : null;
        }

        /// <summary>
        /// Returns the matching children that IsOwnedElement accepts. A missing parent gives an
        /// empty sequence instead of an exception.
        /// </summary>
        public IEnumerable<XmlElement> EnumerateElements ()
        {
            XmlElement parent = document.DocumentElement[parentName];
            IEnumerable<XmlElement> children = parent?.ChildNodes.OfType<XmlElement> () ?? Enumerable.Empty<XmlElement> ();
            return children.Where (IsOwnedElement);
        }

        /// <summary>
        /// Combines the tracker's sorted keys, its All flag and the selection's link ids.
        /// </summary>
        public IEnumerable<long> EnumerateIds () => CollectIds (GetSelection ().GetSortedKeys (), GetSelection ().All, selection.GetLinkIds (vissimNetwork));

        /// <summary>
        /// Returns ids in ascending order with duplicates merged. When includeAll is false only
        /// baseIds are returned. Otherwise extraIds and the ids of every existing child are added,
        /// so elements not in the tracker are visited too.
        /// </summary>
        public IEnumerable<long> CollectIds (IEnumerable<long> baseIds, bool includeAll, IEnumerable<long> extraIds)
        {
            SortedSet<long> ids = new SortedSet<long> (baseIds);
            if (!includeAll)
            {
                return ids;
            }

            ids.UnionWith (extraIds);
            ids.UnionWith (GetElementMap ().Keys);
            return ids;
        }

        /// <summary>
        /// Returns the element for id when keep is true, creating it if needed, or removes it and
        /// returns null when keep is false. changed is only ever set to true, never reset, so one
        /// flag can collect the results of many calls.
        /// </summary>
        public XmlElement GetOrCreateElement (long id, bool keep, string[][] defaults, ref bool changed)
        {
            XmlElement element = FindElement (id);
            // An element the tracker reports as changed is removed, and a fresh one is built below
            // from defaults, so none of its old attributes carry over. Elements placed by
            // RemapElements during this cursor's life are excluded, so a renumbered element
            // survives.
            if (element != null && keep && selection != null && GetSelection ().IsChanged (id) && !insertedIds.Contains (id))
            {
                NetworkXmlWriter.RemoveNodeWithWhitespace (element);
                elementsById.Remove (id);
                // sortedIds is null until the first insertion, hence the null-conditional removal.
                sortedIds?.Remove (id);
                element = null;
                changed = true;
            }

            if (!keep)
            {
                if (element != null)
                {
                    NetworkXmlWriter.RemoveNodeWithWhitespace (element);
                    elementsById.Remove (id);
                    sortedIds?.Remove (id);
                    changed = true;
                }

                return null;
            }

            if (element != null)
            {
                return element;
            }

            // A missing parent element is created on demand before the new child is inserted.
            XmlElement parent = document.DocumentElement[parentName] ?? NetworkXmlWriter.AddChildElement (document, parentName);
            element = document.CreateElement (elementName);
            // Each defaults entry is a name/value pair. The id attribute is set afterwards, so an
            // id in defaults is overwritten.
            foreach (string[] attribute in defaults)
            {
                element.SetAttribute (attribute[0], attribute[1]);
            }

            element.SetAttribute (RuntimeGuard.Lookup (1924553212), id.ToString (CultureInfo.InvariantCulture));
            // InsertElementInOrder returns the neighbour used for placement and updates sortedIds
            // for the new id.
            NetworkXmlWriter.InsertElementAt (parent, element, id, InsertElementInOrder (parent, id));
            elementsById[id] = element;
            changed = true;
            return element;
        }

        /// <summary>
        /// Renumbers children by idMap, which maps old ids to new ones. Every mapped element is
        /// first detached, then existing elements holding target ids are reported and removed, and
        /// finally the moved elements are reinserted under their new ids. Given elements 3, 5 and 7
        /// and the map {3→5, 5→7}, the first pass removes 3 and 5. Target 5 is then free and 7 is
        /// taken, so onConflict receives {7}, element 7 is removed, and old 3 and old 5 return as 5
        /// and 7.
        /// </summary>
        public void RemapElements (IReadOnlyDictionary<long, long> idMap, Action<ISet<long>> onConflict)
        {
            List<KeyValuePair<long, XmlElement>> moved = new List<KeyValuePair<long, XmlElement>> ();
            XmlElement parent = null;
            foreach (KeyValuePair<long, long> pair in idMap)
            {
                XmlElement element = FindElement (pair.Key);
                if (element == null)
                {
                    continue;
                }

                // The parent is taken from the first element found. Every mapped element is
                // assumed to share it with the others.
                parent = parent ?? (XmlElement)element.ParentNode;
                moved.Add (new KeyValuePair<long, XmlElement> (pair.Value, element));
                NetworkXmlWriter.RemoveNodeWithWhitespace (element);
                elementsById.Remove (pair.Key);
                sortedIds?.Remove (pair.Key);
            }

            if (moved.Count == 0)
            {
                return;
            }

            // The conflict check runs only after all mapped elements are detached, so a target
            // that was itself a moved source does not count as a conflict.
            HashSet<long> conflicts = new HashSet<long> (moved.Select<KeyValuePair<long, XmlElement>, long> (SelectionDelegates.keySelector ?? (SelectionDelegates.keySelector = SelectionDelegates.Instance.SelectKey)).Where (HasElement));
            if (conflicts.Count > 0)
            {
                // onConflict runs while the conflicting elements are still in the document.
                onConflict (conflicts);
                foreach (long conflictId in conflicts)
                {
                    NetworkXmlWriter.RemoveNodeWithWhitespace (FindElement (conflictId));
                    elementsById.Remove (conflictId);
                    sortedIds?.Remove (conflictId);
                }
            }

            // Elements are reinserted in ascending new-id order. They are also recorded in
            // insertedIds so that GetOrCreateElement keeps them.
            foreach (KeyValuePair<long, XmlElement> entry in moved.OrderBy<KeyValuePair<long, XmlElement>, long> (SelectionDelegates.orderSelector ?? (SelectionDelegates.orderSelector = SelectionDelegates.Instance.SelectOrder)))
            {
                entry.Value.SetAttribute (RuntimeGuard.Lookup (1924553212), entry.Key.ToString (CultureInfo.InvariantCulture));
                NetworkXmlWriter.InsertElementAt (parent, entry.Value, entry.Key, InsertElementInOrder (parent, entry.Key));
                elementsById[entry.Key] = entry.Value;
                insertedIds.Add (entry.Key);
            }
        }

        /// <summary>
        /// Finds the element that the child with this id should be placed next to, and keeps
        /// sortedIds up to date when possible.
        /// </summary>
        private XmlElement InsertElementInOrder (XmlElement parent, long id)
        {
            IdHolder holder = new IdHolder ();
            holder.id = id;
            // On first use, reads the id of every child that has a parseable one, including
            // children with other element names. A repeated or decreasing id marks the list as
            // unsorted.
            if (sortedIds == null)
            {
                sortedIds = new List<long> ();
                isSorted = true;
                foreach (XmlElement child in parent.ChildNodes.OfType<XmlElement> ())
                {
                    long childId;
                    if (XmlValueParser.TryParseValue<long> (child.GetAttribute (RuntimeGuard.Lookup (1924553212)), out childId))
                    {
                        if (sortedIds.Count > 0 && childId <= sortedIds[sortedIds.Count - 1])
                        {
                            isSorted = false;
                        }

                        sortedIds.Add (childId);
                    }
                }
            }

            XmlElement next = null;
            if (isSorted)
            {
                // BinarySearch gives the complement of the insertion point when id is absent, or
                // the match index, after which it inserts. With sortedIds [2, 5, 9] and id 7 the
                // position is 2, the neighbour is the element with id 9, and the list becomes [2,
                // 5, 7, 9]. With id 12 the position is 3, there is no neighbour, and 12 is
                // appended.
                int position = sortedIds.BinarySearch (holder.id);
                position = position < 0 ? ~position : position + 1;
                // If the id at that position has no element in the map, for example a child of
                // another name, the sorted shortcut is dropped for the rest of this cursor's life.
                if (position < sortedIds.Count && !GetElementMap ().TryGetValue (sortedIds[position], out next))
                {
                    isSorted = false;
                }

                if (position < sortedIds.Count && isSorted)
                {
                    sortedIds.Insert (position, holder.id);
                }
                else if (isSorted)
                {
                    sortedIds.Add (holder.id);
                }
            }

            if (!isSorted)
            {
                // Unsorted fallback: a linear scan of the children using the holder's predicate.
                next = parent.ChildNodes.OfType<XmlElement> ().FirstOrDefault (holder.MatchesId);
            }

            return next;
        }

        /// <summary>
        /// Built once from the parent's current children. Only children with the cursor's element
        /// name and a parseable id are included, and on duplicate ids the first one in document
        /// order is kept.
        /// </summary>
        private Dictionary<long, XmlElement> GetElementMap ()
        {
            if (elementsById != null)
            {
                return elementsById;
            }

            elementsById = new Dictionary<long, XmlElement> ();
            XmlElement parent = document.DocumentElement[parentName];
            IEnumerable<XmlElement> children = parent?.ChildNodes.OfType<XmlElement> () ?? Enumerable.Empty<XmlElement> ();
            foreach (XmlElement child in children)
            {
                long id;
                if (child.Name == elementName && XmlValueParser.TryParseValue<long> (child.GetAttribute (RuntimeGuard.Lookup (1924553212)), out id) && !elementsById.ContainsKey (id))
                {
                    elementsById[id] = child;
                }
            }

            return elementsById;
        }

        /// <summary>
        /// Accepts an element with the cursor's name unless a selection exists, its id parses, and
        /// the tracker reports that id as changed. Elements with unparseable ids are always
        /// accepted.
        /// </summary>
        private bool IsOwnedElement (XmlElement element)
        {
            long id;
            return element.Name == elementName && (selection == null || !XmlValueParser.TryParseValue<long> (element.GetAttribute (RuntimeGuard.Lookup (1924553212)), out id) || !GetSelection ().IsChanged (id));
        }

        private bool HasElement (long id) => FindElement (id) != null;

        [Serializable]
        internal sealed partial class SelectionDelegates
        {
            public static readonly SelectionDelegates Instance = new SelectionDelegates ();
            public static Func<KeyValuePair<long, XmlElement>, long> keySelector;
            public static Func<KeyValuePair<long, XmlElement>, long> orderSelector;

            internal long SelectKey (KeyValuePair<long, XmlElement> entry) => entry.Key;

            internal long SelectOrder (KeyValuePair<long, XmlElement> entry) => entry.Key;
        }

        internal sealed partial class IdHolder
        {
            public long id;

            /// <summary>The first child whose id is above the held one is the insertion neighbour.</summary>
            internal bool MatchesId (XmlElement element)
            {
                long childId;
                return XmlValueParser.TryParseValue<long> (element.GetAttribute (RuntimeGuard.Lookup (1924553212)), out childId) && childId > id;
            }
        }
    }

    private sealed class ElementNameHolder
    {
        public string elementName;
    }

    private sealed class AttributeFilter
    {
        public XmlElement element;
        public XmlDocument document;
        public bool useLegacyAttributes;

        /// <summary>
        /// With an existing element, an attribute is accepted only if the element already has it or
        /// it is the id attribute. Without an element, the document version decides: version 600
        /// and later accept every attribute, and earlier versions reject names that start with one
        /// fixed prefix.
        /// </summary>
        internal bool IsSupportedAttribute (string[] attribute) => element != null ? element.HasAttribute (attribute[0]) || attribute[0] == RuntimeGuard.Lookup (1924553212) : NetworkXmlWriter.ReadVersionNumber (document) >= 600 || !attribute[0].StartsWith (RuntimeGuard.Lookup (1924465231), StringComparison.Ordinal);

        /// <summary>
        /// Writes two link ids and a status onto target, choosing between two attribute-name pairs
        /// so that an element keeps the naming it already uses.
        /// </summary>
        internal bool WriteLinkAttributes (LinkSettings settings, XmlElement target)
        {
            bool changed = false;
            // The first naming pair is chosen when target already has its first attribute. It is
            // also chosen when target has neither name and useLegacyAttributes is set. Otherwise
            // the second pair is used.
            bool useNewNames = target.HasAttribute (RuntimeGuard.Lookup (1924465596)) || (!target.HasAttribute (RuntimeGuard.Lookup (1924532231)) && useLegacyAttributes);
            changed |= NetworkXmlWriter.SetFlagAttribute (target, useNewNames ? RuntimeGuard.Lookup (1924465596) : RuntimeGuard.Lookup (1924532231), settings.Link1.ToString (CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetFlagAttribute (target, useNewNames ? RuntimeGuard.Lookup (1924465568) : RuntimeGuard.Lookup (1924532235), settings.Link2.ToString (CultureInfo.InvariantCulture), false);
            // A null status is written as a fixed default value.
            changed |= NetworkXmlWriter.SetFlagAttribute (target, RuntimeGuard.Lookup (1924532351), settings.Status ?? RuntimeGuard.Lookup (1924632252), false);
            return changed;
        }
    }

    private sealed class ElementContext
    {
        public XmlElement element;
        public NetworkXmlWriter.ContextNameHolder context;
    }

    private sealed class AttributeChangeDetector
    {
        public XmlElement element;

        /// <summary>
        /// An attribute counts as changed when element lacks that name or ValuesEqual rejects the
        /// two values.
        /// </summary>
        internal bool IsChangedAttribute (XmlAttribute attribute) => !element.HasAttribute (attribute.Name) || !NetworkXmlWriter.ValuesEqual (attribute.Value, element.GetAttribute (attribute.Name));
    }

    private sealed class ParkingLotContext
    {
        public bool isMajorFlow;
        public bool isForward;

        /// <summary>
        /// Copies the parking lot's fields onto element and returns true if any write changed it.
        /// Optional attributes are written only when element already has them or the lot holds a
        /// non-default value, so existing files do not gain attributes they never had.
        /// </summary>
        internal bool WriteParkingLot (VISSIMParkingLot lot, XmlElement element)
        {
            bool changed = false;
            string linkId = lot.LinkID.ToString (CultureInfo.InvariantCulture);
            // A positive LaneID stores the position as link and lane under one attribute name.
            // Otherwise only the link id is stored under the other name. The name not in use is
            // written with an empty value and the flag set.
            bool hasLane = lot.LaneID > 0;
            bool hadOldPosition = element.HasAttribute (hasLane ? RuntimeGuard.Lookup (1924480511) : RuntimeGuard.Lookup (1924531688));
            changed |= NetworkXmlWriter.SetFlagAttribute (element, hasLane ? RuntimeGuard.Lookup (1924480511) : RuntimeGuard.Lookup (1924531688), string.Empty, true);
            // For link 12 and lane 3 the value is "12", the separator, then "3". For lane 0 it is
            // just "12".
            string position = hasLane ? linkId + RuntimeGuard.Lookup (1924540373) + lot.LaneID.ToString (CultureInfo.InvariantCulture) : linkId;
            changed |= NetworkXmlWriter.SetFlagAttribute (element, hasLane ? RuntimeGuard.Lookup (1924531688) : RuntimeGuard.Lookup (1924480511), position, false);
            // Attributes are sorted again only when the stale position name was present before
            // this write.
            if (hadOldPosition)
            {
                NetworkXmlWriter.SortAttributes (element);
            }

            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924531885), lot.Length);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924479941), lot.Position);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924553860), lot.Name ?? string.Empty, false);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924553212), lot.ID.ToString (CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924532354), lot.LotType.ToString (), false);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924480892), lot.LengthPerSpace);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924480876), lot.RelativeFlow);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924480850), lot.Capacity.ToString (CultureInfo.InvariantCulture), false);
            // Zone id 0 is written as an empty value with the flag set.
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924653802), lot.ZoneID != 0L ? lot.ZoneID.ToString (CultureInfo.InvariantCulture) : string.Empty, true);
            // Whichever of the two group attribute names the element already uses is kept, and the
            // second name is used when neither is present.
            string groupAttribute = element.HasAttribute (RuntimeGuard.Lookup (1924480835)) ? RuntimeGuard.Lookup (1924480835) : RuntimeGuard.Lookup (1924464823);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, groupAttribute, lot.DestinationGroup.ToString (CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464805), lot.RoutingDecisionDistance);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924464791), lot.InitialOccupancy.ToString (CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924464775), lot.InitialOccupancyComposition != 0 ? lot.InitialOccupancyComposition.ToString (CultureInfo.InvariantCulture) : string.Empty, true);
            changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924548678), lot.DefaultDesiredSpeed.ToString (CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464883), lot.OpenFrom);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464864), lot.OpenUntil);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464848), lot.MaxParkingTime);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464832), lot.Attraction);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464695), lot.AttractionLast);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464678), lot.ParkingFeeFlat);
            changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464656), lot.ParkingFeePerHour);
            if (element.HasAttribute (RuntimeGuard.Lookup (1924464640)) || !string.IsNullOrEmpty (lot.ParkingDirection))
            {
                changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924464640), lot.ParkingDirection ?? string.Empty, true);
            }

            if (element.HasAttribute (RuntimeGuard.Lookup (1924549107)) || lot.BlockingTimeDistribution != 0)
            {
                changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924549107), lot.BlockingTimeDistribution != 0 ? lot.BlockingTimeDistribution.ToString (CultureInfo.InvariantCulture) : string.Empty, true);
            }

            if (element.HasAttribute (RuntimeGuard.Lookup (1924548999)) || lot.DirectionChangeDistribution != 0)
            {
                changed |= NetworkXmlWriter.SetFlagAttribute (element, RuntimeGuard.Lookup (1924548999), lot.DirectionChangeDistribution != 0 ? lot.DirectionChangeDistribution.ToString (CultureInfo.InvariantCulture) : string.Empty, true);
            }

            // The major-flow gap time and the reverse speed are tied to isMajorFlow, while the
            // forward speed depends on isForward.
            if (element.HasAttribute (RuntimeGuard.Lookup (1924464758)) || isMajorFlow)
            {
                changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464758), lot.MinGapTimeMajorFlow);
            }

            if (element.HasAttribute (RuntimeGuard.Lookup (1924464738)) || isForward)
            {
                changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464738), lot.SpeedForward);
            }

            if (element.HasAttribute (RuntimeGuard.Lookup (1924464722)) || isMajorFlow)
            {
                changed |= NetworkXmlWriter.SetDoubleAttribute (element, RuntimeGuard.Lookup (1924464722), lot.SpeedReverse);
            }

            return changed;
        }
    }

    private sealed class ElementFactory
    {
        public XmlDocument document;
        public string elementName;

        /// <summary>
        /// The new element is always named elementName. The name argument becomes the value of an
        /// attribute, not the tag name.
        /// </summary>
        internal XmlElement CreateNamedElement (string name)
        {
            XmlElement element = document.CreateElement (elementName);
            element.SetAttribute (RuntimeGuard.Lookup (1924551991), name);
            return element;
        }
    }

    /// <summary>
    /// Built once per document. It caches the version, a version-dependent prefix and an id index
    /// of the nodes matched by a fixed query, while the set and object map start empty for callers
    /// to fill.
    /// </summary>
    private sealed class NetworkElementIndex
    {
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly VISSIMNetwork network;
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly XmlDocument document;
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly int documentVersion;
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly string elementPrefix;
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Dictionary<long, XmlElement> elementsById = new Dictionary<long, XmlElement> ();
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly HashSet<XmlElement> elementSet = new HashSet<XmlElement> ();
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Dictionary<long, ConflictResult> objectsById = new Dictionary<long, ConflictResult> ();

        public NetworkElementIndex (VISSIMNetwork network, XmlDocument document)
        {
            this.network = network;
            this.document = document;
            documentVersion = NetworkXmlWriter.ReadVersionNumber (document);
            // Documents at version 600 or later get one prefix, and all earlier versions get the
            // other.
            elementPrefix = GetDocumentVersion () >= 600 ? RuntimeGuard.Lookup (1924466010) : RuntimeGuard.Lookup (1924466042);
            foreach (XmlElement element in document.SelectNodes (RuntimeGuard.Lookup (1924466349)).OfType<XmlElement> ())
            {
                long id;
                if (XmlValueParser.TryParseValue<long> (element.GetAttribute (RuntimeGuard.Lookup (1924553212)), out id))
                {
                    // When a query result repeats an id, the later node replaces the earlier one
                    // in the index.
                    GetElementsById ()[id] = element;
                }
            }
        }

        public VISSIMNetwork GetNetwork () => network;

        public XmlDocument GetDocument () => document;

        public int GetDocumentVersion () => documentVersion;

        public string GetElementPrefix () => elementPrefix;

        public Dictionary<long, XmlElement> GetElementsById () => elementsById;

        public HashSet<XmlElement> GetElementSet () => elementSet;

        public Dictionary<long, ConflictResult> GetObjectsById () => objectsById;
    }

    private sealed class FractionContext
    {
        public Func<IDictionary<int, double>, int, double> interpolator;
        public SortedDictionary<int, double> sortedValues;
        public RouteChoice source;
        public string name;

        /// <summary>The file and the route give the same fraction at this time (within 1e-9).</summary>
        internal bool IsUnchanged (int time) => Math.Abs (interpolator (sortedValues, time) - interpolator (source.Fractions, time)) < 1E-09;

        /// <summary>One "name time:fraction" entry, the time in milliseconds as the file keeps it.</summary>
        internal string FormatEntry (KeyValuePair<int, double> entry) => name + " " + (entry.Key * 1000L).ToString (CultureInfo.InvariantCulture) + ":" + XmlValueParser.FormatDouble (entry.Value);
    }

    private sealed class PointXmlWriter
    {
        public VISSIMNetwork network;
        public bool flipY;
        public List<System.Windows.Point> points;
        public XmlDocument document;

        /// <summary>
        /// Maps a point through the network frame, and flipY tells the frame whether to invert the
        /// vertical axis.
        /// </summary>
        internal System.Windows.Point TransformPoint (System.Windows.Point point) => network.Frame.ResolvePoint (point.X, point.Y, flipY);

        /// <summary>
        /// A file point matches when it lies within 1e-6 of the wanted point at the same index.
        /// </summary>
        internal bool PointMatches (XmlElement element, int index) => (NetworkXmlWriter.ReadPoint (element) - points[index]).Length < 1E-06;

        /// <summary>
        /// Builds a point element with X and Y attributes formatted by XmlValueParser. The element
        /// is not attached to the document here.
        /// </summary>
        internal XmlElement CreatePointElement (System.Windows.Point point)
        {
            XmlElement element = document.CreateElement (RuntimeGuard.Lookup (1924465524));
            element.SetAttribute (RuntimeGuard.Lookup (1924465412), XmlValueParser.FormatDouble (point.X));
            element.SetAttribute (RuntimeGuard.Lookup (1924465420), XmlValueParser.FormatDouble (point.Y));
            return element;
        }
    }

    private sealed class AttributeNameFilter
    {
        public ISet<string> names;
        public Func<XmlElement, bool> filter;

        /// <summary>
        /// Matches elements whose name attribute value is in names. An element without the
        /// attribute is tested with an empty string.
        /// </summary>
        internal bool IsNamedElement (XmlElement element) => names.Contains (element.GetAttribute (RuntimeGuard.Lookup (1924551991)));
    }

    private sealed partial class SignalHeadIndex
    {
        public bool UseSecondaryGroups;
        public Dictionary<long, VISSIMSignalHead> HeadsById;
    }
}
