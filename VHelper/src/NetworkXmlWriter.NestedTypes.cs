static partial class NetworkXmlWriter
{
    private sealed partial class SignalHeadIndex
    {
        /// <summary>
        /// Copies every signal-head property onto the element and returns true if any write
        /// reported a change. The setters are combined with |=, which on bools evaluates both
        /// sides, so every attribute is written even after an earlier one has already changed.
        /// </summary>
        internal bool WriteSignalHead(VHelper.VISSIMSignalHead head, System.Xml.XmlElement element)
        {
            bool changed = false;
            // Booleans go through XmlValueParser.FormatBool so the text has the same form the
            // parser reads back.
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480030), XmlValueParser.FormatBool(head.AllVehicleTypes), false);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924480550), head.ComplianceRate);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480534), XmlValueParser.FormatBool(head.DischargeRecordActive), false);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480512), XmlValueParser.FormatBool(head.IsBlockSignal), false);
            // Link or connector id and lane id are joined into one attribute value around a
            // looked-up separator. For example, link 12 and lane 2 become "12", the separator,
            // then "2". InvariantCulture keeps the digits free of locale-specific formatting.
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924531688), head.LinkConnectorID.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373) + head.LaneID.ToString(global::System.Globalization.CultureInfo.InvariantCulture), false);
            // A null name is written as an empty string rather than handed to the setter as null.
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924553860), head.Name ?? string.Empty, false);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479941), head.Distance);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924479951), head.SignalGroup ?? string.Empty, true);
            // When the head has no type, a looked-up default value is written in its place.
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924532354), head.Type ?? RuntimeGuard.Lookup(1924480627), false);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924480608), head.AmberSpeed);
            // Normalised to empty so the Length test below cannot fail on a null group.
            string orSignalGroup = head.OrSignalGroup ?? string.Empty;

            // UseSecondaryGroups picks one of two layouts for the OR group. When it is set, the
            // first group attribute is cleared and the OR group goes into a second attribute.
            // Otherwise the OR group goes straight into the first attribute.
            if (UseSecondaryGroups)
            {
                changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480594), string.Empty, true);
                changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480583), orSignalGroup, true);

                // The secondary group type is only written when there is an OR group; with an
                // empty group that attribute is left as it is.
                if (orSignalGroup.Length > 0)
                {
                    changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480586), head.SecondaryGroupType ?? RuntimeGuard.Lookup(1924480954), false);
                }
            }
            else
            {
                changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480594), orSignalGroup, true);
            }

            // The vehicle class list is brought in line through SyncIdList, and its change flag is
            // folded into the result.
            changed |= NetworkXmlWriter.SyncIdList(element, head.VehicleClasses);
            return changed;
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing, so callers must check the result.
        /// </summary>
        internal VHelper.VISSIMSignalHead FindSignalHead(long id)
        {
            VHelper.VISSIMSignalHead head;
            return HeadsById.TryGetValue(id, out head) ? head : null;
        }
    }

    /// <summary>
    /// Builds the attribute rows for each departure of a route and reuses existing departure
    /// elements where it can. Owner and Elements must both be set before BuildRows is called.
    /// WriteConnection sets them and then calls BuildRows once per departure, passing its position.
    /// </summary>
    private sealed class LaneRowBuilder
    {
        public System.Collections.Generic.List<System.Xml.XmlElement> Elements;

        public NetworkXmlWriter.BusLineContext Owner;

        public LaneRowBuilder()
        {
        }

        /// <summary>
        /// Picks the existing element to start from in this order: the element whose link-value
        /// attribute matches this setting's formatted scale, then the element at the same position,
        /// then none. Its attributes become the starting rows, and the new scale and step count are
        /// appended last.
        /// </summary>
        internal string[][] BuildRows(ScaleSetting setting, int index)
        {
            // The filter holds the scale already formatted by XmlValueParser.FormatDouble, so the
            // comparison uses the same text form that is later written.
            NetworkXmlWriter.LinkValueFilter filter = new NetworkXmlWriter.LinkValueFilter();
            filter.LinkValue = XmlValueParser.FormatDouble(setting.GetScale());
            // The fallback by position lets a departure whose scale changed still reuse the
            // element it occupied before. For example, with existing scales [2] and new scales
            // [1.5], index 0 finds no match for 1.5 and takes Elements[0].
            System.Xml.XmlElement existing = System.Linq.Enumerable.FirstOrDefault<System.Xml.XmlElement>(Elements, new System.Func<System.Xml.XmlElement, bool>(filter.MatchesLinkValue)) ?? (index < Elements.Count ? Elements[index] : null);
            System.Collections.Generic.List<string[]> rows;

            if (existing != null)
            {
                // Every attribute of the reused element becomes a name/value row. The converter
                // delegate is created on first use and kept in a static field for later calls.
                rows = System.Linq.Enumerable.ToList<string[]>(System.Linq.Enumerable.Select<System.Xml.XmlAttribute, string[]>(System.Linq.Enumerable.OfType<System.Xml.XmlAttribute>(existing.Attributes), NetworkXmlWriter.DelegateCache.AttributeToRow ?? (NetworkXmlWriter.DelegateCache.AttributeToRow = new System.Func<System.Xml.XmlAttribute, string[]>(NetworkXmlWriter.DelegateCache.Shared.ToAttributeRow))));
            }
            else if (Owner.TemplateElement != null && !Owner.TemplateElement.HasAttribute(RuntimeGuard.Lookup(1924465269)))
            {
                // A template element exists but lacks this attribute, so the rows start empty and
                // no default is added.
                rows = new System.Collections.Generic.List<string[]>();
            }
            else
            {
                // With no template element, or with a template that carries the attribute, the
                // rows start with one default row for it.
                rows = new System.Collections.Generic.List<string[]>();
                rows.Add(new string[]
                {
                    RuntimeGuard.Lookup(1924465269), RuntimeGuard.Lookup(1924554142)
                });
            }

            // Rows that IsEmptyRow rejects are dropped before the new values are appended, so they
            // never reach the output.
            rows.RemoveAll(NetworkXmlWriter.DelegateCache.RowIsEmpty ?? (NetworkXmlWriter.DelegateCache.RowIsEmpty = new System.Predicate<string[]>(NetworkXmlWriter.DelegateCache.Shared.IsEmptyRow)));
            // The formatted scale is appended as the link-value row.
            rows.Add(new string[]
            {
                RuntimeGuard.Lookup(1924480153), filter.LinkValue
            });
            // The step count is written with InvariantCulture so it has no locale grouping.
            rows.Add(new string[]
            {
                RuntimeGuard.Lookup(1924480131), setting.GetSteps().ToString(global::System.Globalization.CultureInfo.InvariantCulture)
            });
            return rows.ToArray();
        }
    }

    /// <summary>
    /// Maps one row of a new attribute list against the existing element at the same index. When
    /// ValuesEqual treats the old and new values as equal, it keeps the element's current text, so
    /// the value is written exactly as it already stands in the file.
    /// </summary>
    private sealed class AttributeValueMapper
    {
        public int Index;

        public NetworkXmlWriter.ChildListState Source;

        public AttributeValueMapper()
        {
        }

        /// <summary>
        /// attribute[0] is the name and attribute[1] the value. The row comes back unchanged when
        /// Index is past the end of Elements, when the element lacks the attribute, or when the
        /// values differ.
        /// </summary>
        internal string[] MapAttribute(string[] attribute)
        {
            return Index < Source.Elements.Count && Source.Elements[Index].HasAttribute(attribute[0]) && NetworkXmlWriter.ValuesEqual(Source.Elements[Index].GetAttribute(attribute[0]), attribute[1]) ? new string[]
            {
                attribute[0], Source.Elements[Index].GetAttribute(attribute[0])
            } : attribute;
        }
    }

    /// <summary>
    /// StringWriter reports UTF-16 by default. Overriding Encoding makes an XmlWriter built on it
    /// declare UTF-8 in the XML declaration. The base constructor fixes number formatting to
    /// InvariantCulture.
    /// </summary>
    private sealed class Utf8StringWriter : System.IO.StringWriter
    {
        public Utf8StringWriter() : base(System.Globalization.CultureInfo.InvariantCulture)
        {
        }

        public override System.Text.Encoding Encoding
        {
            get
            {
                return System.Text.Encoding.UTF8;
            }
        }
    }

    [System.Serializable]
    private sealed partial class DelegateCache
    {

        /// <summary>
        /// The single instance whose methods back the static delegate fields below. Each field
        /// starts null and is filled the first time a caller runs the "field ?? (field = new ...)"
        /// pattern, so one delegate per field is reused afterwards.
        /// </summary>
        public readonly static NetworkXmlWriter.DelegateCache Shared = new NetworkXmlWriter.DelegateCache();

        public static System.Func<bool, bool> BoolToggle;

        public static System.Func<System.Xml.XmlAttribute, string> AttributeName;

        public static System.Func<bool, bool> BoolRelay;

        public static System.Func<bool, bool> BoolGate;

        public static System.Func<System.Xml.XmlElement, string> ElementText;

        public static System.Func<System.Xml.XmlElement, System.Collections.Generic.IEnumerable<System.Xml.XmlElement>> ElementChildren;

        public static System.Func<System.ValueTuple<string, System.Func<VHelper.VISSIMNetwork, System.Xml.XmlElement, System.Collections.Generic.ISet<string>, bool>>, string> NamedRuleFunc;

        public static System.Func<System.Collections.Generic.KeyValuePair<long, long>, string> PairKeyText;

        public static System.Func<System.Collections.Generic.KeyValuePair<long, long>, string> PairValueText;

        public static System.Func<Coordinate, object> BjeToObject;

        public static System.Func<VehicleInput, long> AfuKey;

        public static System.Func<System.Linq.IGrouping<long, VehicleInput>, bool> GroupHasItems;

        public static System.Func<System.Linq.IGrouping<long, VehicleInput>, long> GroupKey;

        public static System.Func<System.Linq.IGrouping<long, VehicleInput>, System.Collections.Generic.List<VehicleInput>> GroupItems;

        public static System.Func<System.Xml.XmlElement, bool> ElementMatches;

        public static System.Func<System.Collections.Generic.KeyValuePair<long, System.Collections.Generic.List<VehicleInput>>, long> GroupListKey;

        public static System.Func<VehicleInput, bool> AfuMatches;

        public static System.Func<VehicleInput, float> AfuValue;

        public static System.Func<int, long> IntToLink;

        public static System.Func<System.Xml.XmlAttribute, System.Collections.Generic.KeyValuePair<string, string>> AttributePair;

        public static System.Func<VHelper.VISSIMStopSign, System.Xml.XmlElement, bool> StopSignMatches;

        public static System.Func<VHelper.VISSIMSignalHead, long> SignalHeadLink;

        public static System.Func<System.Linq.IGrouping<long, VHelper.VISSIMSignalHead>, long> SignalHeadGroupKey;

        public static System.Func<System.Linq.IGrouping<long, VHelper.VISSIMSignalHead>, VHelper.VISSIMSignalHead> SignalHeadGroupFirst;

        public static System.Func<int, int> IntIdentity;

        public static System.Func<System.Xml.XmlElement, int> ElementInt;

        public static System.Func<int, int> IntSame;

        public static System.Func<int, string> IntText;

        public static System.Func<LaneSegment, System.Xml.XmlElement, bool> AbfMatches;

        public static System.Func<System.Xml.XmlElement, string> ElementName;

        public static System.Func<System.Xml.XmlElement, System.Xml.XmlElement> ElementSelf;

        public static System.Func<System.Collections.Generic.KeyValuePair<int, int>, int> PairKeyInt;

        public static System.Func<System.Collections.Generic.KeyValuePair<int, int>, int> PairValueInt;

        public static System.Func<System.Collections.Generic.KeyValuePair<int, int>, string[][]> PairKeyRows;

        public static System.Func<LaneSpeedRecord, System.Xml.XmlElement, bool> CsaMatches;

        public static System.Func<Detector, System.Xml.XmlElement, bool> HsMatches;

        public static System.Func<LinkConnector, System.Xml.XmlElement, bool> CqoMatches;

        public static System.Func<LanePosition, System.Xml.XmlElement, bool> BgsMatches;

        public static System.Func<System.Xml.XmlElement, long> ElementLong;

        public static System.Func<long, string[][]> LongRows;

        public static System.Func<long, string[][]> LongRowsAlt;

        public static System.Func<System.Xml.XmlAttribute, string[]> AttributeRow;

        public static System.Func<string[], string> RowValue;

        public static System.Func<LaneRecord, System.Xml.XmlElement, bool> CkdMatches;

        public static System.Func<System.Xml.XmlElement, System.Xml.XmlElement> ElementParent;

        public static System.Func<System.Xml.XmlElement, bool> ElementHasChildren;

        public static System.Func<System.Xml.XmlElement, System.Xml.XmlElement> ElementFirstChild;

        public static System.Func<System.Xml.XmlElement, bool> ElementIsVisible;

        public static System.Func<VehicleRoute, long> AvoLink;

        /// <summary>
        /// Used by LaneRowBuilder.BuildRows to turn an existing attribute into a name/value row.
        /// </summary>
        public static System.Func<System.Xml.XmlAttribute, string[]> AttributeToRow;

        /// <summary>
        /// Used by BuildRows to drop rows before the scale and step rows are appended.
        /// </summary>
        public static System.Predicate<string[]> RowIsEmpty;

        /// <summary>
        /// ElementKey, GroupKeyText and GroupFirstElement together let WriteConnection index
        /// existing stop elements by key.
        /// </summary>
        public static System.Func<System.Xml.XmlElement, string> ElementKey;

        public static System.Func<System.Linq.IGrouping<string, System.Xml.XmlElement>, string> GroupKeyText;

        public static System.Func<System.Linq.IGrouping<string, System.Xml.XmlElement>, System.Xml.XmlElement> GroupFirstElement;

        /// <summary>
        /// Used by WriteConnection to turn each component link connector id into rows for
        /// SyncStringMatrix.
        /// </summary>
        public static System.Func<long, string[][]> LinkRows;

        public static System.Func<System.Xml.XmlAttribute, string[]> AttributeRowAlt;

        public static System.Func<LaneInfo, System.Xml.XmlElement, bool> BmmMatches;

        public static System.Func<VHelper.VISSIMVehicleAttributeDecision, System.Xml.XmlElement, bool> DecisionMatches;

        public static System.Func<System.Xml.XmlElement, System.Xml.XmlElement> ElementSibling;

        public static System.Func<System.Xml.XmlElement, bool> ElementIsNamed;

        public static System.Func<System.Xml.XmlAttribute, bool> AttributeIsNamed;

        public static System.Func<System.Xml.XmlAttribute, string[]> AttributeToPair;

        public static System.Func<System.Xml.XmlAttribute, bool> AttributeHasValue;

        public static System.Func<System.Xml.XmlAttribute, string[]> AttributeToRowAlt;

        /// <summary>
        /// Used by WritePriorityRule to pick which children of the markers container count as
        /// existing conflict markers.
        /// </summary>
        public static System.Func<System.Xml.XmlElement, bool> ElementIsLane;

        public static System.Func<bool, bool> BoolCopy;

        public static System.Func<long, long> LongIdentity;

        public static System.Func<System.Xml.XmlElement, bool> ElementFlag;

        public static System.Func<System.Xml.XmlElement, bool> ElementFlagAlt;

        public static System.Func<System.Xml.XmlElement, bool> ElementFlagOther;

        public static System.Func<System.Xml.XmlElement, string> ElementLabel;

        public static System.Func<System.Xml.XmlElement, string> ElementCaption;

        public static System.Func<System.Collections.Generic.KeyValuePair<string, string>, string> PairToText;

        public static System.Func<System.Xml.XmlElement, bool> ElementMarked;

        public static System.Func<System.Xml.XmlElement, int> ElementCount;

        public static System.Func<int, int> IntScale;

        public static System.Func<int, int> IntOffset;

        public static System.Func<int, int> IntStep;

        public static System.Func<int, string> IntLabel;

        public static System.Func<int, int> IntShift;

        public static System.Func<System.Xml.XmlElement, int> ElementIndex;

        public static System.Func<int, int> IntIndex;

        public static System.Func<int, string> IntCaption;

        public static System.Func<System.Xml.XmlElement, bool> ElementRequired;

        public static System.Func<VehicleInput2, long> CenLong;

        public static System.Func<string, bool> StringMatches;

        public static System.Func<System.Xml.XmlElement, bool> ElementOptional;

        public static System.Func<RouteChoice, long> ApmLong;

        public static System.Func<System.Xml.XmlElement, long> ElementId;

        public static System.Func<System.Xml.XmlElement, string> ElementTag;

        public static System.Func<System.Collections.Generic.IDictionary<int, double>, int, double> DoubleLookup;

        public static System.Func<long, string> LongText;

        public static System.Func<int, int> IntDouble;

        public static System.Func<int, string[][]> IntRows;

        public static System.Func<Coordinate, object> BjeObject;

        public static System.Func<System.Xml.XmlElement, System.Collections.Generic.IEnumerable<System.Xml.XmlElement>> ElementChildList;

        public static System.Func<System.Xml.XmlElement, bool> ElementAccepted;

        public static System.Func<System.Xml.XmlElement, bool> ElementAllowed;

        public static System.Func<System.Xml.XmlElement, bool> ElementVisible;

        public static System.Func<System.Xml.XmlElement, long> ElementValue;

        public static System.Func<long, bool> LongMatches;

        public static System.Func<System.Xml.XmlElement, bool> ElementEnabled;

        /// <summary>Sort key of a child element: its name attribute, compared ordinally by the caller.</summary>
        internal string GetKey(System.Xml.XmlElement element) => element.GetAttribute(RuntimeGuard.Lookup(1924551991));

        internal string GetKey(System.ValueTuple<string, System.Func<VHelper.VISSIMNetwork, System.Xml.XmlElement, System.Collections.Generic.ISet<string>, bool>> handler) => handler.Item1;

        internal string GetKey(System.Collections.Generic.KeyValuePair<long, long> pair) => pair.Key.ToString(System.Globalization.CultureInfo.InvariantCulture);

        internal string GetValue(System.Collections.Generic.KeyValuePair<long, long> pair) => pair.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The position elements inside a link element.</summary>
        internal System.Collections.Generic.IEnumerable<System.Xml.XmlElement> GetChildElements(System.Xml.XmlElement element) => System.Linq.Enumerable.OfType<System.Xml.XmlElement>(element.GetElementsByTagName(RuntimeGuard.Lookup(1924541870)));

        /// <summary>A point's key is the point object itself, as the tracker stores it.</summary>
        internal object GetKey(Coordinate point) => point;

        internal long GetInputNumber(VehicleInput input) => input.ID;

        internal bool HasInputs(System.Linq.IGrouping<long, VehicleInput> group) => System.Linq.Enumerable.Any(group);

        internal long GetInputGroupKey(System.Linq.IGrouping<long, VehicleInput> group) => group.Key;

        internal System.Collections.Generic.List<VehicleInput> ToInputList(System.Linq.IGrouping<long, VehicleInput> group) => System.Linq.Enumerable.ToList(group);

        /// <summary>Input elements are the section's children with the input tag.</summary>
        internal bool IsInputElement(System.Xml.XmlElement element) => element.Name == RuntimeGuard.Lookup(1924479976);

        internal long GetInputListKey(System.Collections.Generic.KeyValuePair<long, System.Collections.Generic.List<VehicleInput>> entry) => entry.Key;

        /// <summary>An input is written only when its network knows the composition it draws from.</summary>
        internal bool HasKnownComposition(VehicleInput input) => input.GetNetwork() == null || input.GetNetwork().VehicleCompositions.ContainsKey(input.Composition);

        internal float GetInputStart(VehicleInput input) => input.StartTime;

        internal long ToLong(int value) => value;

        internal System.Collections.Generic.KeyValuePair<string, string> ToAttributePair(System.Xml.XmlAttribute attribute) => new System.Collections.Generic.KeyValuePair<string, string>(attribute.Name, attribute.Value);

        /// <summary>Writes a stop sign's lane, name and position; true when any attribute changed.</summary>
        internal bool WriteStopSign(VHelper.VISSIMStopSign sign, System.Xml.XmlElement element)
        {
            return WriteLanePlace(element, sign.LinkID, sign.LaneID, sign.Name, sign.Distance);
        }

        /// <summary>
        /// Writes the lane, name and position that the lane objects share, in that order; true when
        /// any attribute changed.
        /// </summary>
        private static bool WriteLanePlace(System.Xml.XmlElement element, long linkId, int laneId, string name, double position)
        {
            bool changed = NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924531688), NetworkXmlWriter.LaneXmlWriter.FormatLaneKey(linkId, laneId), false);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924553860), name ?? string.Empty, false);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479941), position);
            return changed;
        }

        /// <summary>
        /// Writes a detector's lane, name, position and length under the attributes the other lane
        /// objects and its column table use for them; true when any attribute changed.
        /// </summary>
        internal bool WriteDetector(Detector detector, System.Xml.XmlElement element)
        {
            bool changed = WriteLanePlace(element, detector.LinkID, detector.LaneID, detector.Name, detector.Position);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924531885), detector.Length);
            return changed;
        }

        internal long GetSignalHeadId(VHelper.VISSIMSignalHead head) => head.ID;

        internal long GetSignalHeadGroupKey(System.Linq.IGrouping<long, VHelper.VISSIMSignalHead> group) => group.Key;

        internal VHelper.VISSIMSignalHead GetFirstSignalHead(System.Linq.IGrouping<long, VHelper.VISSIMSignalHead> group) => System.Linq.Enumerable.First(group);

        internal int SameInt(int value) => value;

        /// <summary>Reads the number an id-list item holds in its name attribute; 0 when it does not parse.</summary>
        internal int ReadIdValue(System.Xml.XmlElement element)
        {
            int value;
            return XmlValueParser.TryParseValue<int>(element.GetAttribute(RuntimeGuard.Lookup(1924551991)), out value) ? value : 0;
        }

        internal string FormatInt(int value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Writes a priority segment's lane, length, name, position and time range, then its rule rows.</summary>
        internal bool WritePrioritySegment(LaneSegment segment, System.Xml.XmlElement element)
        {
            bool changed = NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924531688), NetworkXmlWriter.LaneXmlWriter.FormatLaneKey(segment.LinkID, segment.LaneID), false);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924531885), segment.Length);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924553860), segment.Name ?? string.Empty, false);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479941), segment.Position);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479798), segment.StartTime);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479783), segment.EndTime);
            changed |= NetworkXmlWriter.SyncRuleSet(element, segment);
            return changed;
        }

        /// <summary>The key a rule row is stored under (its third attribute, see CreateRowElement).</summary>
        internal string GetRowKey(System.Xml.XmlElement element) => element.GetAttribute(RuntimeGuard.Lookup(1924549307));

        internal System.Xml.XmlElement SameElement(System.Xml.XmlElement element) => element;

        internal int GetPairKey(System.Collections.Generic.KeyValuePair<int, int> pair) => pair.Key;

        /// <summary>Writes a speed record's lane, name, position and time range.</summary>
        internal bool WriteSpeedRecord(LaneSpeedRecord record, System.Xml.XmlElement element)
        {
            bool changed = WriteLanePlace(element, record.LinkID, record.LaneID, record.Name, record.Distance);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479798), record.StartTime);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924479783), record.EndTime);
            return changed;
        }

        /// <summary>Position elements that name a link are the ones checked for references.</summary>
        internal bool FilterReference(System.Xml.XmlElement element) => element.HasAttribute(RuntimeGuard.Lookup(1924531688));

        internal bool IsAttributeElement(System.Xml.XmlElement element) => element.Name == RuntimeGuard.Lookup(1924480462);

        internal string GetAttributeKey(System.Xml.XmlElement element) => element.GetAttribute(RuntimeGuard.Lookup(1924551991));

        internal string GetAttributeValue(System.Xml.XmlElement element) => element.GetAttribute(RuntimeGuard.Lookup(1924531897));

        internal bool IsLaneChild(System.Xml.XmlElement element) => element.Name == RuntimeGuard.Lookup(1924531688);

        internal bool IsLaneElement(System.Xml.XmlElement element) => element.Name == RuntimeGuard.Lookup(1924531688);

        internal int ParseClosureValue(System.Xml.XmlElement element) => ReadIdValue(element);

        /// <summary>
        /// The value in force at a time: the entry at or before it, else the first entry; 0 for an
        /// empty map.
        /// </summary>
        internal double ValueAt(System.Collections.Generic.IDictionary<int, double> values, int time)
        {
            double result = 0;
            bool found = false;
            foreach (System.Collections.Generic.KeyValuePair<int, double> entry in System.Linq.Enumerable.OrderBy(values, e => e.Key))
            {
                if (!found || entry.Key <= time)
                {
                    result = entry.Value;
                    found = true;
                }
                if (entry.Key > time)
                    break;
            }
            return result;
        }

        internal string[] ToAttributeRow(System.Xml.XmlAttribute attribute) => new string[] { attribute.Name, attribute.Value };

        /// <summary>Rows the builder appends itself (scale and step) are dropped from the copied ones.</summary>
        internal bool IsEmptyRow(string[] row) => row[0] == RuntimeGuard.Lookup(1924465269) || string.IsNullOrEmpty(row[1]);

        internal string GetElementKey(System.Xml.XmlElement element) => element.GetAttribute(RuntimeGuard.Lookup(1924551991));

        internal string GetGroupKeyText(System.Linq.IGrouping<string, System.Xml.XmlElement> group) => group.Key;

        internal System.Xml.XmlElement GetGroupFirst(System.Linq.IGrouping<string, System.Xml.XmlElement> group) => System.Linq.Enumerable.First(group);

        internal string[][] ToLinkRows(long id) => new string[][] { new string[] { RuntimeGuard.Lookup(1924551991), id.ToString(System.Globalization.CultureInfo.InvariantCulture) } };
    }

    /// <summary>
    /// Captures one formatted link value so it can serve as a predicate in FirstOrDefault.
    /// </summary>
    private sealed class LinkValueFilter
    {
        public string LinkValue;

        public LinkValueFilter()
        {
        }

        /// <summary>
        /// An element without the attribute yields an empty string from GetAttribute, and that
        /// empty string is what gets compared.
        /// </summary>
        internal bool MatchesLinkValue(System.Xml.XmlElement element)
        {
            return NetworkXmlWriter.ValuesEqual(element.GetAttribute(RuntimeGuard.Lookup(1924480153)), LinkValue);
        }
    }

    /// <summary>
    /// Predicate over one name/value row, used by ChildListState.MatchesRow.
    /// </summary>
    private sealed class AttributeMatchFilter
    {
        public System.Xml.XmlElement Element;

        public AttributeMatchFilter()
        {
        }

        /// <summary>
        /// Unlike ValuesEqual, this is an exact ordinal string comparison. An attribute the element
        /// lacks never matches, even when the expected value is empty.
        /// </summary>
        internal bool MatchesAttribute(string[] attribute)
        {
            return Element.HasAttribute(attribute[0]) && Element.GetAttribute(attribute[0]) == attribute[1];
        }
    }

    /// <summary>
    /// Holds the network and the link model so a coordinate can be converted through the network's
    /// frame.
    /// </summary>
    private sealed class PointClosure
    {
        public VHelper.VISSIMNetwork Network;

        public LinkModel Projection;

        public PointClosure()
        {
        }

        /// <summary>
        /// Builds a point from X and GetY() and passes it to the frame's Transform, together with
        /// the link model's IsFlagged() result.
        /// </summary>
        internal System.Windows.Point ToFramePoint(Coordinate coordinate)
        {
            return Network.Frame.ResolvePoint(coordinate.X, coordinate.GetY(), Projection.IsFlagged());
        }
    }

    /// <summary>
    /// Shared state for building the per-class rows of a priority element. ElementsByKey maps a key
    /// text to the existing row element, so values missing from the model can be taken from the
    /// file.
    /// </summary>
    private sealed class PriorityRuleContext
    {
        public LaneSegment Priority;

        public System.Collections.Generic.Dictionary<string, System.Xml.XmlElement> ElementsByKey;

        public System.Xml.XmlDocument Document;

        public PriorityRuleContext()
        {
        }

        /// <summary>
        /// Chooses the row value in order: the class value from Priority.GetClassValues(), then the
        /// attribute on the existing element with the same key, then 2. For example, entry (3, 5)
        /// with class value 1.5 gives [1.5 formatted, "5", "3"]. With no class value and no element
        /// it gives [2 formatted, "5", "3"].
        /// </summary>
        internal string[] BuildSignalRow(System.Collections.Generic.KeyValuePair<int, int> entry)
        {
            string key = entry.Key.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
            double classValue;
            System.Xml.XmlElement existing;
            string value;

            if (Priority.GetClassValues().TryGetValue(entry.Key, out classValue))
            {
                // Class values are formatted with a looked-up format string and InvariantCulture.
                value = classValue.ToString(RuntimeGuard.Lookup(1924537021), System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (ElementsByKey.TryGetValue(key, out existing) && existing.HasAttribute(RuntimeGuard.Lookup(1924480943)))
            {
                value = existing.GetAttribute(RuntimeGuard.Lookup(1924480943));
            }
            else
            {
                // The fallback 2 uses the same format string, so it is spelled the same way as
                // values from the model.
                value = (2d).ToString(RuntimeGuard.Lookup(1924537021), System.Globalization.CultureInfo.InvariantCulture);
            }

            // The row order [value, entry value, key] is the order CreateRowElement reads it back
            // in.
            return new string[]
            {
                value, entry.Value.ToString(global::System.Globalization.CultureInfo.InvariantCulture), key
            };
        }

        /// <summary>
        /// Creates one element with three attributes taken from row[0], row[1] and row[2], so the
        /// row must hold at least three entries.
        /// </summary>
        /// <summary>
        /// A row matches when the element stored under its key holds the same value and count.
        /// </summary>
        internal bool MatchesExistingRow(string[] row)
        {
            System.Xml.XmlElement existing;
            return ElementsByKey.TryGetValue(row[2], out existing) && existing.GetAttribute(RuntimeGuard.Lookup(1924480943)) == row[0] && existing.GetAttribute(RuntimeGuard.Lookup(1924548714)) == row[1];
        }

        internal System.Xml.XmlElement CreateRowElement(string[] row)
        {
            System.Xml.XmlElement element = Document.CreateElement(RuntimeGuard.Lookup(1924480915));
            element.SetAttribute(RuntimeGuard.Lookup(1924480943), row[0]);
            element.SetAttribute(RuntimeGuard.Lookup(1924548714), row[1]);
            element.SetAttribute(RuntimeGuard.Lookup(1924549307), row[2]);
            return element;
        }
    }

    /// <summary>
    /// Predicate for finding an element by tag name and id.
    /// </summary>
    private sealed class IdElementMatcher
    {
        public string ExpectedId;

        public IdElementMatcher()
        {
        }

        internal bool MatchesIdElement(System.Xml.XmlElement element)
        {
            // The tag name must match exactly, but the id comparison ignores case (ordinal).
            return element.Name == RuntimeGuard.Lookup(1924480712) && string.Equals(element.GetAttribute(RuntimeGuard.Lookup(1924553212)), ExpectedId, System.StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Links a provider of numbered items to the cached element lookup and the document, so a set
    /// of ids can be handed to a registered element handler.
    /// </summary>
    private sealed class MatchingElementWriter<T> where T : class, INumberedItem
    {
        public NetworkXmlWriter.ElementCursor Cache;

        public NetworkElementProvider<T> Source;

        public VHelper.VISSIMNetwork Network;

        public System.Xml.XmlDocument Document;

        public MatchingElementWriter()
        {
        }

        /// <summary>
        /// Only the pair's key is checked; the value is ignored.
        /// </summary>
        internal bool HasMappedKey(System.Collections.Generic.KeyValuePair<long, long> pair)
        {
            return Cache.FindElement(pair.Key) != null;
        }

        /// <summary>
        /// Does nothing unless the source reports IsRestricted().
        /// </summary>
        internal void WriteMatchingElements(System.Collections.Generic.ISet<long> ids)
        {
            if (Source.IsRestricted())
            {
                // Ids are turned into strings through KeyMapper<T>.IdFormatter, which is cached
                // once per closed generic type, and collected into an ordinal set. The handler is
                // chosen by the source's code and runs against the document root.
                NetworkXmlWriter.RunElementHandler(Network, Document.DocumentElement, Source.GetCode(), new System.Collections.Generic.HashSet<string>(System.Linq.Enumerable.Select<long, string>(ids, NetworkXmlWriter.KeyMapper<T>.IdFormatter ?? (NetworkXmlWriter.KeyMapper<T>.IdFormatter = new System.Func<long, string>(NetworkXmlWriter.KeyMapper<T>.Instance.FormatId))), System.StringComparer.Ordinal));
            }
        }
    }

    /// <summary>
    /// Holds a name-to-value dictionary so lambdas can share it.
    /// </summary>
    private sealed class AttributeHolder
    {
        public System.Collections.Generic.Dictionary<string, string> Attributes;

        public AttributeHolder()
        {
        }

        internal bool MatchesExisting(System.Collections.Generic.KeyValuePair<string, string> attribute)
        {
            string value;
            return Attributes.TryGetValue(attribute.Key, out value) && value == attribute.Value;
        }
    }

    /// <summary>
    /// Holds the settings used when writing priority rules. ConflictMarkerAttributes supplies the
    /// starting attributes for conflict markers created from scratch.
    /// </summary>
    private sealed class PriorityRuleContext2
    {
        public bool IncludeAll;

        public System.Xml.XmlDocument Document;

        public string[][] ConflictMarkerAttributes;

        public PriorityRuleContext2()
        {
        }

        /// <summary>
        /// Drops the driving-direction row from a priority rule's attribute list unless IncludeAll
        /// is set.
        /// </summary>
        internal bool KeepPriorityDirection(string[] attribute)
        {
            return IncludeAll || attribute[0] != RuntimeGuard.Lookup(1924465556);
        }

        /// <summary>
        /// Same filter for the conflict marker's direction attribute.
        /// </summary>
        internal bool KeepConflictDirection(string[] attribute)
        {
            return IncludeAll || attribute[0] != RuntimeGuard.Lookup(1924465536);
        }

        /// <summary>
        /// Writes a priority rule and its conflict markers onto the element and returns whether
        /// anything changed. Markers are matched to existing marker elements by position. Missing
        /// ones are created and surplus ones removed. For example, 2 markers against 3 existing
        /// elements updates two and removes one, while 4 markers against 3 updates three and
        /// appends one.
        /// </summary>
        internal bool WritePriorityRule(VHelper.VISSIMPriorityRule rule, System.Xml.XmlElement element)
        {
            bool changed = false;
            changed |= NetworkXmlWriter.WriteIdAttributes(element, rule.LinkID, rule.AllLanes, rule.LaneID, rule.Position);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924553860), rule.Name ?? string.Empty, false);

            // The direction attribute is only written when the element already has it or the rule
            // has a value. An absent attribute is therefore never created just to hold an empty
            // string.
            if (element.HasAttribute(RuntimeGuard.Lookup(1924465556)) || !string.IsNullOrEmpty(rule.AffectDrivingDirection))
            {
                changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924465556), rule.AffectDrivingDirection ?? string.Empty, true);
            }

            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480030), XmlValueParser.FormatBool(rule.AllVehicleTypes), false);
            // A controller id of 0 means there is no signal, so the attribute is written empty.
            // Otherwise it holds the controller id, a separator and the group id, for example 4,
            // separator, 1.
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924479951), rule.SignalControllerID == 0L ? string.Empty : rule.SignalControllerID.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373) + rule.SignalGroupID.ToString(global::System.Globalization.CultureInfo.InvariantCulture), true);

            // The signal state is only written when it is non-empty; an empty value leaves the
            // existing attribute untouched.
            if (!string.IsNullOrEmpty(rule.SignalState))
            {
                changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924465660), rule.SignalState, false);
            }

            // The markers container is looked up by child name. Only the first child with that
            // name is used.
            System.Xml.XmlElement markersElement = element[RuntimeGuard.Lookup(1924465645)];
            // The rule element's own indentation, or a looked-up default, drives the whitespace of
            // any node inserted below.
            string indent = NetworkXmlWriter.GetIndentOrDefault(element, RuntimeGuard.Lookup(1924480778));

            // When the container is missing, it is created with an inner whitespace node and
            // inserted before the rule's first child element, and the rule counts as changed.
            if (markersElement == null)
            {
                markersElement = Document.CreateElement(RuntimeGuard.Lookup(1924465645));
                markersElement.AppendChild(Document.CreateWhitespace(indent + RuntimeGuard.Lookup(1924639647)));
                NetworkXmlWriter.InsertChildBefore(element, markersElement, System.Linq.Enumerable.FirstOrDefault<System.Xml.XmlElement>(System.Linq.Enumerable.OfType<System.Xml.XmlElement>(element.ChildNodes)), indent);
                changed = true;
            }

            // Snapshot of the existing marker elements, taken before any insert or removal so the
            // positions below stay stable.
            System.Collections.Generic.List<System.Xml.XmlElement> existingMarkers = System.Linq.Enumerable.ToList<System.Xml.XmlElement>(System.Linq.Enumerable.Where<System.Xml.XmlElement>(System.Linq.Enumerable.OfType<System.Xml.XmlElement>(markersElement.ChildNodes), NetworkXmlWriter.DelegateCache.ElementIsLane ?? (NetworkXmlWriter.DelegateCache.ElementIsLane = new System.Func<System.Xml.XmlElement, bool>(NetworkXmlWriter.DelegateCache.Shared.IsLaneElement))));

            for (int index = 0; index < rule.ConflictMarkers.Count; index++)
            {
                VHelper.VISSIMConflictMarker marker = rule.ConflictMarkers[index];
                System.Xml.XmlElement markerElement;

                // Existing marker elements are reused by position, so marker i always maps to the
                // i-th existing marker element.
                if (index < existingMarkers.Count)
                {
                    markerElement = existingMarkers[index];
                }
                else
                {
                    // A new marker starts from the ConflictMarkerAttributes defaults and is then
                    // overwritten by the writes below. Passing null as the reference node makes it
                    // the last marker, one indent level deeper than the rule.
                    markerElement = Document.CreateElement(RuntimeGuard.Lookup(1924480493));

                    foreach (string[] attribute in ConflictMarkerAttributes)
                    {
                        markerElement.SetAttribute(attribute[0], attribute[1]);
                    }

                    NetworkXmlWriter.InsertChildBefore(markersElement, markerElement, null, indent + RuntimeGuard.Lookup(1924639647));
                    changed = true;
                }

                changed |= NetworkXmlWriter.WriteIdAttributes(markerElement, marker.LinkID, marker.AllLanes, marker.LaneID, marker.Position);

                if (markerElement.HasAttribute(RuntimeGuard.Lookup(1924465536)) || !string.IsNullOrEmpty(marker.EffectDrivingDirection))
                {
                    changed |= NetworkXmlWriter.SetFlagAttribute(markerElement, RuntimeGuard.Lookup(1924465536), marker.EffectDrivingDirection ?? string.Empty, true);
                }

                changed |= NetworkXmlWriter.SetFlagAttribute(markerElement, RuntimeGuard.Lookup(1924480030), XmlValueParser.FormatBool(marker.AllVehicleTypes), false);
                changed |= NetworkXmlWriter.SetDoubleAttribute(markerElement, RuntimeGuard.Lookup(1924465627), marker.MinGapTime);
                // When the element uses the alternative clearance attribute name and not the main
                // one, the value goes to the alternative name. Otherwise the main name is written,
                // so the file keeps its existing spelling.
                changed |= NetworkXmlWriter.SetDoubleAttribute(markerElement, markerElement.HasAttribute(RuntimeGuard.Lookup(1924546581)) && !markerElement.HasAttribute(RuntimeGuard.Lookup(1924465610)) ? RuntimeGuard.Lookup(1924546581) : RuntimeGuard.Lookup(1924465610), marker.MinClearance);
                changed |= NetworkXmlWriter.SetDoubleAttribute(markerElement, RuntimeGuard.Lookup(1924465467), marker.MaxSpeed);
                changed |= NetworkXmlWriter.SetFlagAttribute(markerElement, RuntimeGuard.Lookup(1924465448), XmlValueParser.FormatBool(marker.LookBeyondRedSignal), false);
                // When the marker applies to all vehicle types, an empty list is synced, which
                // clears any class ids.
                changed |= NetworkXmlWriter.SyncIdList(markerElement, marker.AllVehicleTypes ? new System.Collections.Generic.List<int>() : marker.VehicleClasses);
            }

            // Marker elements beyond the model's count are removed together with their surrounding
            // whitespace.
            for (int index = rule.ConflictMarkers.Count; index < existingMarkers.Count; index++)
            {
                NetworkXmlWriter.RemoveNodeWithWhitespace(existingMarkers[index]);
                changed = true;
            }

            // The rule's own class list follows the same rule as the markers: empty when
            // AllVehicleTypes is set.
            changed |= NetworkXmlWriter.SyncIdList(element, rule.AllVehicleTypes ? new System.Collections.Generic.List<int>() : rule.VehicleClasses);
            return changed;
        }
    }

    /// <summary>
    /// Deferred setter that writes Value to the attribute named by the context, on the context's
    /// element. Context must be set before ApplyValue runs.
    /// </summary>
    private sealed class AttributeValueSetter
    {
        public string Value;

        public NetworkXmlWriter.ElementContext Context;

        public AttributeValueSetter()
        {
        }

        internal void ApplyValue()
        {
            Context.element.SetAttribute(Context.context.contextName, Value);
        }
    }

    /// <summary>
    /// Turns range-bound default entries into attribute pairs for one integer Value. Each entry is
    /// (name, lower bound, upper bound, default).
    /// </summary>
    private sealed class DefaultAttributeContext
    {
        public int Value;

        public DefaultAttributeContext()
        {
        }

        /// <summary>
        /// Both bounds are inclusive. For example, Value 5 is in range for 5..10, and 11 is not.
        /// </summary>
        internal bool IsInRange(System.ValueTuple<string, int, int, object> entry)
        {
            return Value >= entry.Item2 && Value <= entry.Item3;
        }

        /// <summary>
        /// A double default is formatted together with Value by LaneXmlWriter.FormatValue. Any
        /// other default is cast to string, so an object that is neither double nor string makes
        /// the cast throw.
        /// </summary>
        internal System.Collections.Generic.KeyValuePair<string, string> ToAttributePair(System.ValueTuple<string, int, int, object> entry)
        {
            object defaultValue = entry.Item4;
            string text = defaultValue is double ? NetworkXmlWriter.LaneXmlWriter.FormatValue(Value, (double)defaultValue) : (string)defaultValue;
            return new System.Collections.Generic.KeyValuePair<string, string>(entry.Item1, text);
        }
    }

    /// <summary>
    /// Shared state for writing transit line elements. It holds the template elements for new
    /// departures and stops, the set of allowed stop ids, and the filter element that limits which
    /// attribute names are kept.
    /// </summary>
    private sealed class BusLineContext
    {
        public System.Xml.XmlElement FilterElement;

        public string IdAttribute;

        public System.Collections.Generic.HashSet<long> AllowedIds;

        public System.Xml.XmlElement TemplateElement;

        public System.Xml.XmlDocument Document;

        public System.Xml.XmlElement SourceElement;

        public bool IncludeExtras;

        public System.Func<RunParameters, bool> LaneFilter;

        public BusLineContext()
        {
        }

        /// <summary>
        /// With no filter element every attribute is kept. Otherwise only names present on the
        /// filter element pass, plus a looked-up name and IdAttribute, which always pass.
        /// </summary>
        internal bool IsAllowedAttribute(string[] attribute)
        {
            return FilterElement == null || FilterElement.HasAttribute(attribute[0]) || attribute[0] == RuntimeGuard.Lookup(1924553212) || attribute[0] == IdAttribute;
        }

        /// <summary>
        /// True when at least one stop's GetTicks() value is in AllowedIds. The predicate delegate
        /// is created once and kept on the instance.
        /// </summary>
        internal bool HasAllowedLane(VehicleRoute route)
        {
            return System.Linq.Enumerable.Any<RunParameters>(route.Stops, LaneFilter ?? (LaneFilter = new System.Func<RunParameters, bool>(IsAllowedLane)));
        }

        internal bool IsAllowedLane(RunParameters stop)
        {
            return AllowedIds.Contains(stop.GetTicks());
        }

        /// <summary>
        /// Writes one transit line: its scalar attributes, then departures, stops and component
        /// link connectors, and finally re-sorts the child elements. Departures are built from a
        /// snapshot of the current departure children, so that snapshot must be taken before
        /// SyncStringMatrix rewrites them.
        /// </summary>
        internal bool WriteConnection(VehicleRoute route, System.Xml.XmlElement element)
        {
            NetworkXmlWriter.LaneRowBuilder rowBuilder = new NetworkXmlWriter.LaneRowBuilder();
            rowBuilder.Owner = this;
            bool changed = false;
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924553860), route.Name ?? string.Empty, false);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924480372), route.StartLinkID.ToString(global::System.Globalization.CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924464707), route.EndLinkID.ToString(global::System.Globalization.CultureInfo.InvariantCulture), false);
            // Uses the same alternative-name rule as clearance: the alternative attribute name is
            // kept only when the element has it and lacks the main one.
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, element.HasAttribute(RuntimeGuard.Lookup(1924465072)) && !element.HasAttribute(RuntimeGuard.Lookup(1924465066)) ? RuntimeGuard.Lookup(1924465072) : RuntimeGuard.Lookup(1924465066), route.EndDistance);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924548987), route.VehicleType.ToString(global::System.Globalization.CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924548714), route.Priority.ToString(global::System.Globalization.CultureInfo.InvariantCulture), false);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924465048), route.Weight);
            // A kind of zero or less is written as an empty value.
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924549100), route.Kind <= 0 ? string.Empty : route.Kind.ToString(global::System.Globalization.CultureInfo.InvariantCulture), true);
            changed |= NetworkXmlWriter.SetDoubleAttribute(element, RuntimeGuard.Lookup(1924465034), route.Scale);
            // A null description is replaced by a looked-up default text.
            changed |= NetworkXmlWriter.SetFlagAttribute(element, RuntimeGuard.Lookup(1924465124), route.Description ?? RuntimeGuard.Lookup(1924465128), false);

            System.Xml.XmlElement departuresElement = element[RuntimeGuard.Lookup(1924465113)];
            // With no departures container, the snapshot is empty, so BuildRows falls back to the
            // template or default rows.
            rowBuilder.Elements = departuresElement != null ? System.Linq.Enumerable.ToList<System.Xml.XmlElement>(System.Linq.Enumerable.OfType<System.Xml.XmlElement>(departuresElement.ChildNodes)) : new System.Collections.Generic.List<System.Xml.XmlElement>();
            // ToList runs BuildRows for every departure, with its index, before SyncStringMatrix
            // changes the document, so every departure reads the original elements.
            changed |= NetworkXmlWriter.SyncStringListChild(element, RuntimeGuard.Lookup(1924465113), RuntimeGuard.Lookup(1924465102), System.Linq.Enumerable.ToList<string[][]>(System.Linq.Enumerable.Select<ScaleSetting, string[][]>(route.Departures, new System.Func<ScaleSetting, int, string[][]>(rowBuilder.BuildRows))));

            // Existing stop elements are indexed by key. Grouping first keeps ToDictionary from
            // throwing on duplicate keys, and the first element in document order wins.
            System.Collections.Generic.Dictionary<string, System.Xml.XmlElement> existingStops = System.Linq.Enumerable.ToDictionary<System.Linq.IGrouping<string, System.Xml.XmlElement>, string, System.Xml.XmlElement>(System.Linq.Enumerable.GroupBy<System.Xml.XmlElement, string>(System.Linq.Enumerable.OfType<System.Xml.XmlElement>(element.SelectNodes(RuntimeGuard.Lookup(1924479809))), NetworkXmlWriter.DelegateCache.ElementKey ?? (NetworkXmlWriter.DelegateCache.ElementKey = new System.Func<System.Xml.XmlElement, string>(NetworkXmlWriter.DelegateCache.Shared.GetElementKey))), NetworkXmlWriter.DelegateCache.GroupKeyText ?? (NetworkXmlWriter.DelegateCache.GroupKeyText = new System.Func<System.Linq.IGrouping<string, System.Xml.XmlElement>, string>(NetworkXmlWriter.DelegateCache.Shared.GetGroupKeyText)), NetworkXmlWriter.DelegateCache.GroupFirstElement ?? (NetworkXmlWriter.DelegateCache.GroupFirstElement = new System.Func<System.Linq.IGrouping<string, System.Xml.XmlElement>, System.Xml.XmlElement>(NetworkXmlWriter.DelegateCache.Shared.GetGroupFirst)));
            System.Collections.Generic.List<System.Xml.XmlElement> stopElements = new System.Collections.Generic.List<System.Xml.XmlElement>();

            foreach (RunParameters stop in route.Stops)
            {
                string key = stop.GetTicks().ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                System.Xml.XmlElement stopElement;

                if (existingStops.TryGetValue(key, out stopElement))
                {
                    // A matched stop is deep-cloned, and the new list built from the clones is
                    // handed to SyncElementList to apply.
                    stopElement = (System.Xml.XmlElement)stopElement.CloneNode(true);
                }
                else
                {
                    stopElement = Document.CreateElement(RuntimeGuard.Lookup(1924464954));

                    // A new stop copies every attribute of the source template when there is one.
                    // Otherwise it gets a fixed default set, and IncludeExtras adds three more
                    // attributes.
                    if (SourceElement != null)
                    {
                        foreach (System.Xml.XmlAttribute attribute in SourceElement.Attributes)
                        {
                            stopElement.SetAttribute(attribute.Name, attribute.Value);
                        }
                    }
                    else
                    {
                        stopElement.SetAttribute(RuntimeGuard.Lookup(1924464917), RuntimeGuard.Lookup(1924480774));
                        stopElement.SetAttribute(RuntimeGuard.Lookup(1924464923), RuntimeGuard.Lookup(1924481005));
                        stopElement.SetAttribute(RuntimeGuard.Lookup(1924464905), RuntimeGuard.Lookup(1924480774));
                        stopElement.SetAttribute(RuntimeGuard.Lookup(1924465020), RuntimeGuard.Lookup(1924481005));

                        if (IncludeExtras)
                        {
                            stopElement.SetAttribute(RuntimeGuard.Lookup(1924464995), RuntimeGuard.Lookup(1924480774));
                            stopElement.SetAttribute(RuntimeGuard.Lookup(1924464978), RuntimeGuard.Lookup(1924464972));
                            stopElement.SetAttribute(RuntimeGuard.Lookup(1924465332), RuntimeGuard.Lookup(1924610369));
                        }

                        stopElement.SetAttribute(RuntimeGuard.Lookup(1924465324), RuntimeGuard.Lookup(1924481005));
                        stopElement.SetAttribute(RuntimeGuard.Lookup(1924465308), RuntimeGuard.Lookup(1924480774));
                    }

                    // Only newly created stops get the key attribute set here; matched stops
                    // already carry it.
                    stopElement.SetAttribute(RuntimeGuard.Lookup(1924480247), key);
                }

                // The change flags from these setters are not collected. Only SyncElementList's
                // result counts toward changed for stops.
                NetworkXmlWriter.SetBoolAttribute(stopElement, RuntimeGuard.Lookup(1924465288), stop.GetEnabled());
                NetworkXmlWriter.SetBoolAttribute(stopElement, RuntimeGuard.Lookup(1924465407), stop.GetMarked());
                NetworkXmlWriter.SetDoubleAttribute(stopElement, RuntimeGuard.Lookup(1924465388), stop.GetWeight());
                NetworkXmlWriter.SetFlagAttribute(stopElement, RuntimeGuard.Lookup(1924465372), stop.GetActive() ? RuntimeGuard.Lookup(1924465209) : RuntimeGuard.Lookup(1924465359), false);
                // A count of zero or less is written as an empty value.
                NetworkXmlWriter.SetFlagAttribute(stopElement, RuntimeGuard.Lookup(1924549055), stop.GetCount() <= 0 ? string.Empty : stop.GetCount().ToString(global::System.Globalization.CultureInfo.InvariantCulture), true);
                NetworkXmlWriter.SetDoubleAttribute(stopElement, RuntimeGuard.Lookup(1924465194), stop.GetScale());
                // Attributes are sorted before the element joins the list.
                stopElements.Add(NetworkXmlWriter.SortAttributes(stopElement));
            }

            changed |= NetworkXmlWriter.SyncElementList(element, RuntimeGuard.Lookup(1924465157), stopElements);
            // Each component link connector id becomes a row set through the cached LinkRows
            // delegate.
            changed |= NetworkXmlWriter.SyncStringListChild(element, RuntimeGuard.Lookup(1924552087), RuntimeGuard.Lookup(1924552146), System.Linq.Enumerable.ToList<string[][]>(System.Linq.Enumerable.Select<long, string[][]>(route.ComponentLinkConnector, NetworkXmlWriter.DelegateCache.LinkRows ?? (NetworkXmlWriter.DelegateCache.LinkRows = new System.Func<long, string[][]>(NetworkXmlWriter.DelegateCache.Shared.ToLinkRows)))));
            // Sorting runs last, so children inserted by the syncs above end up in their ordered
            // positions.
            changed |= NetworkXmlWriter.SortChildElements(element);
            return changed;
        }
    }

    /// <summary>
    /// State for syncing one list of child elements against rows of attributes. Elements holds the
    /// current children, and AttributeRows holds one attribute set per child.
    /// </summary>
    private sealed class ChildListState
    {
        public System.Collections.Generic.List<System.Xml.XmlElement> Elements;

        public System.Collections.Generic.List<string[][]> AttributeRows;

        public System.Xml.XmlDocument Document;

        public string ElementName;

        public ChildListState()
        {
        }

        /// <summary>
        /// Maps each attribute of row index through AttributeValueMapper. Values that ValuesEqual
        /// treats as unchanged keep the existing element's text.
        /// </summary>
        internal string[][] FilterAttributes(string[][] attributes, int index)
        {
            NetworkXmlWriter.AttributeValueMapper mapper = new NetworkXmlWriter.AttributeValueMapper();
            mapper.Source = this;
            mapper.Index = index;
            return System.Linq.Enumerable.ToArray<string[]>(System.Linq.Enumerable.Select<string[], string[]>(attributes, new System.Func<string[], string[]>(mapper.MapAttribute)));
        }

        /// <summary>
        /// The attribute count must equal the row length and every row must match exactly. For
        /// example, row [[a,"1"],[b,"2"]] does not match an element with a="1", b="2", c="3",
        /// because 3 ≠ 2.
        /// </summary>
        internal bool MatchesRow(System.Xml.XmlElement element, int index)
        {
            NetworkXmlWriter.AttributeMatchFilter filter = new NetworkXmlWriter.AttributeMatchFilter();
            filter.Element = element;
            return filter.Element.Attributes.Count == AttributeRows[index].Length && System.Linq.Enumerable.All<string[]>(AttributeRows[index], new System.Func<string[], bool>(filter.MatchesAttribute));
        }

        /// <summary>
        /// Attributes are set in row order; when a name repeats, the later value overwrites the
        /// earlier one.
        /// </summary>
        internal System.Xml.XmlElement CreateElement(string[][] attributes)
        {
            System.Xml.XmlElement element = Document.CreateElement(ElementName);

            foreach (string[] attribute in attributes)
            {
                element.SetAttribute(attribute[0], attribute[1]);
            }

            return element;
        }
    }

    private sealed partial class AttributeRecorder
    {
        /// <summary>
        /// Collects the distinct values seen for each attribute name. Names are compared ordinally,
        /// so names that differ only in case are separate keys.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<string>> ValuesByName = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<string>>(System.StringComparer.Ordinal);

        public AttributeRecorder()
        {
        }
    }
}
