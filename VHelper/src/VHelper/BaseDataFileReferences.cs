/*
 * Walks a scenario XML document and counts, per file kind and numeric file id, how often each kind
 * of record refers to that file. The static Scan creates an instance and recurses from the root
 * element. Attributes whose names are in AttributeKinds are split into ids, and ReferenceFile
 * children of known holder elements give their File attribute. Add tallies each valid id under the
 * record's display name, taken from DisplayNames or else HumanName. SkippedElements prunes whole
 * subtrees and IgnoredAttributes vetoes single "Element.Attribute" pairs. SourcesOf then reads the
 * tallies back, giving an empty map for anything not found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace VHelper
{
    /// <summary>
    /// Which base-data files a scenario's records point at. A data attribute holds a space-separated
    /// list of file ids; this collects, per kind and id, the names of the records that use each file.
    /// </summary>
    public sealed class BaseDataFileReferences
    {
        /// <summary>The attributes that hold file ids, and the kind of file each one refers to.</summary>
        static readonly System.Collections.Generic.Dictionary<string, AttributeCategory> AttributeKinds = new System.Collections.Generic.Dictionary<string, AttributeCategory>
        {
            { ResourceStrings.Lookup(1924548511), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924548489), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924548583), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924548568), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924548409), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924548375), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924548364), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924548474), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924548439), AttributeCategory.Lane },
            { ResourceStrings.Lookup(1924547831), AttributeCategory.Name },
            { ResourceStrings.Lookup(1924548419), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548786), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548780), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548766), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548744), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548858), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548817), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548815), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548646), AttributeCategory.Profile },
            { ResourceStrings.Lookup(1924548636), AttributeCategory.Routing },
            { ResourceStrings.Lookup(1924548619), AttributeCategory.Routing },
            { ResourceStrings.Lookup(1924548730), AttributeCategory.Transit },
            { ResourceStrings.Lookup(1924548714), AttributeCategory.Incident },
            { ResourceStrings.Lookup(1924548678), AttributeCategory.Incident },
            { ResourceStrings.Lookup(1924562043), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924547140), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924549055), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924549032), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924548999), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924549107), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924549100), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924549081), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924548917), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924548902), AttributeCategory.Emission },
            { ResourceStrings.Lookup(1924548884), AttributeCategory.Demand },
            { ResourceStrings.Lookup(1924548867), AttributeCategory.Demand },
            { ResourceStrings.Lookup(1924548987), AttributeCategory.Disincentive },
            { ResourceStrings.Lookup(1924548969), AttributeCategory.Disincentive },
            { ResourceStrings.Lookup(1924548935), AttributeCategory.Disincentive },
            { ResourceStrings.Lookup(1924549307), AttributeCategory.SignalTiming },
            { ResourceStrings.Lookup(1924549288), AttributeCategory.SignalController },
            { ResourceStrings.Lookup(1924549272), AttributeCategory.SignalController },
            { ResourceStrings.Lookup(1924549365), AttributeCategory.VehicleInput },
            { ResourceStrings.Lookup(1924549345), AttributeCategory.VehicleInput },
            { ResourceStrings.Lookup(1924549317), AttributeCategory.VehicleInput }
        };

        /// <summary>The elements whose "ReferenceFile" child names a file, and the kind of that file.</summary>
        static readonly System.Collections.Generic.Dictionary<string, AttributeCategory> ReferenceHolderKinds = new System.Collections.Generic.Dictionary<string, AttributeCategory>
        {
            { ResourceStrings.Lookup(1924549157), AttributeCategory.SignalTiming },
            { ResourceStrings.Lookup(1924549140), AttributeCategory.SignalTiming },
            { ResourceStrings.Lookup(1924549121), AttributeCategory.SignalTiming },
            { ResourceStrings.Lookup(1924549241), AttributeCategory.SignalTiming },
            { ResourceStrings.Lookup(1924549208), AttributeCategory.Disincentive }
        };

        /// <summary>"Element.Attribute" pairs that do not hold file references.</summary>
        static readonly System.Collections.Generic.HashSet<string> IgnoredAttributes = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal)
        {
            ResourceStrings.Lookup(1924549193),
            ResourceStrings.Lookup(1924549542),
            ResourceStrings.Lookup(1924549535),
            ResourceStrings.Lookup(1924549617),
            ResourceStrings.Lookup(1924549610),
            ResourceStrings.Lookup(1924549573),
            ResourceStrings.Lookup(1924549425),
            ResourceStrings.Lookup(1924549420),
            ResourceStrings.Lookup(1924549383),
            ResourceStrings.Lookup(1924549502),
            ResourceStrings.Lookup(1924549466),
            ResourceStrings.Lookup(1924549794),
            ResourceStrings.Lookup(1924549771),
            ResourceStrings.Lookup(1924549845),
            ResourceStrings.Lookup(1924549682),
            ResourceStrings.Lookup(1924549637),
            ResourceStrings.Lookup(1924549737),
            ResourceStrings.Lookup(1924549708),
            ResourceStrings.Lookup(1924550041),
            ResourceStrings.Lookup(1924550124),
            ResourceStrings.Lookup(1924549939),
            ResourceStrings.Lookup(1924549905),
            ResourceStrings.Lookup(1924550000),
            ResourceStrings.Lookup(1924549959),
            ResourceStrings.Lookup(1924550288),
            ResourceStrings.Lookup(1924550371),
            ResourceStrings.Lookup(1924550199),
            ResourceStrings.Lookup(1924550168),
            ResourceStrings.Lookup(1924550246),
            ResourceStrings.Lookup(1924550237),
            ResourceStrings.Lookup(1924550582),
            ResourceStrings.Lookup(1924550568),
            ResourceStrings.Lookup(1924550542),
            ResourceStrings.Lookup(1924550632),
            ResourceStrings.Lookup(1924550606),
            ResourceStrings.Lookup(1924550447),
            ResourceStrings.Lookup(1924550517),
            ResourceStrings.Lookup(1924550505),
            ResourceStrings.Lookup(1924550476),
            ResourceStrings.Lookup(1924550826),
            ResourceStrings.Lookup(1924550797),
            ResourceStrings.Lookup(1924550884),
            ResourceStrings.Lookup(1924550872),
            ResourceStrings.Lookup(1924550718),
            ResourceStrings.Lookup(1924550686),
            ResourceStrings.Lookup(1924550768),
            ResourceStrings.Lookup(1924550746),
            ResourceStrings.Lookup(1924551080),
            ResourceStrings.Lookup(1924551161)
        };

        /// <summary>Display names for record names that the plain word split does not render well.</summary>
        static readonly System.Collections.Generic.Dictionary<string, string> DisplayNames = new System.Collections.Generic.Dictionary<string, string>
        {
            { ResourceStrings.Lookup(1924551118), ResourceStrings.Lookup(1924550968) },
            { ResourceStrings.Lookup(1924550930), ResourceStrings.Lookup(1924550968) },
            { ResourceStrings.Lookup(1924551026), ResourceStrings.Lookup(1924550968) },
            { ResourceStrings.Lookup(1924551005), ResourceStrings.Lookup(1924550987) },
            { ResourceStrings.Lookup(1924551331), ResourceStrings.Lookup(1924551323) },
            { ResourceStrings.Lookup(1924551420), ResourceStrings.Lookup(1924551403) },
            { ResourceStrings.Lookup(1924551360), ResourceStrings.Lookup(1924551208) },
            { ResourceStrings.Lookup(1924551182), ResourceStrings.Lookup(1924551268) },
            { ResourceStrings.Lookup(1924551260), ResourceStrings.Lookup(1924551240) },
            { ResourceStrings.Lookup(1924551585), ResourceStrings.Lookup(1924551583) },
            { ResourceStrings.Lookup(1924551669), ResourceStrings.Lookup(1924551633) },
            { ResourceStrings.Lookup(1924551481), ResourceStrings.Lookup(1924551437) },
            { ResourceStrings.Lookup(1924551535), ResourceStrings.Lookup(1924551501) },
            { ResourceStrings.Lookup(1924551853), ResourceStrings.Lookup(1924551817) },
            { ResourceStrings.Lookup(1924551913), ResourceStrings.Lookup(1924551899) },
            { ResourceStrings.Lookup(1924551719), ResourceStrings.Lookup(1924551702) },
            { ResourceStrings.Lookup(1924551689), ResourceStrings.Lookup(1924551804) },
            { ResourceStrings.Lookup(1924551760), ResourceStrings.Lookup(1924551758) }
        };

        /// <summary>Whole elements that do not hold file references and are not searched.</summary>
        static readonly System.Collections.Generic.HashSet<string> SkippedElements = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal)
        {
            ResourceStrings.Lookup(1924552102),
            ResourceStrings.Lookup(1924552087),
            ResourceStrings.Lookup(1924552069),
            ResourceStrings.Lookup(1924552074),
            ResourceStrings.Lookup(1924552184)
        };

        /// <summary>What was found, by kind and then id then the naming source.</summary>
        readonly System.Collections.Generic.Dictionary<AttributeCategory, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, int>>> _sources = new System.Collections.Generic.Dictionary<AttributeCategory, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, int>>>();

        /// <summary>
        /// Reads every file reference in the document: the naming source for every file id a kind refers to,
        /// each paired with how many records used it.
        /// </summary>
        public static BaseDataFileReferences Scan(XmlDocument xml)
        {
            // A fresh instance has no tallies; for a null document or one without a root element
            // it is returned as is, so callers always get an object whose SourcesOf answers empty.
            var references = new BaseDataFileReferences();
            if (xml?.DocumentElement != null)
                references.Scan(xml.DocumentElement);
            return references;
        }

        /// <summary>The naming sources of one kind's file id, each with how many records used it -- empty
        /// when no record references that file.</summary>
        public IReadOnlyDictionary<string, int> SourcesOf(AttributeCategory kind, string id)
        {
            // Looks up kind, then id. The id must be written the way Add stores it, the invariant
            // decimal form of an int, so "7" matches but "007" or "+7" does not. A miss at either
            // level returns a new empty dictionary, never null; a hit returns the stored tally map
            // itself.
            return _sources.TryGetValue(kind, out var byId) && byId.TryGetValue(id, out var sources)
                ? sources
                : new Dictionary<string, int>();
        }

        /// <summary>
        /// Recurses depth-first through child elements, so each element under a non-skipped one is
        /// visited once; recursion depth follows the XML nesting.
        /// </summary>
        void Scan(XmlElement element)
        {
            // Returning here, before the child loop, prunes the whole subtree, so nothing under a
            // SkippedElements name is tallied; names compare ordinally and case-sensitively.
            if (SkippedElements.Contains(element.Name))
                return;
            foreach (XmlAttribute attribute in element.Attributes)
            {
                // An attribute counts only if its name alone is in AttributeKinds, which applies
                // on every element, and its "Element.Attribute" pair is not in IgnoredAttributes,
                // so one element can opt out of an attribute that counts elsewhere. Because these
                // tables are filled by collection initializers, a key repeated in a dictionary
                // would throw when the type is first used.
                if (!AttributeKinds.TryGetValue(attribute.Name, out AttributeCategory kind) || IgnoredAttributes.Contains(element.Name + "." + attribute.Name))
                    continue;
                // The record that names the file is the element carrying the attribute.
                Add(kind, attribute.Value, element.Name);
            }
            // A reference file is named after the element that holds its parent.
            if (element.Name == "ReferenceFile" && element.ParentNode is XmlElement referenceHolder
                && ReferenceHolderKinds.TryGetValue(referenceHolder.Name, out AttributeCategory referenceKind)
                && !IgnoredAttributes.Contains((((referenceHolder.ParentNode as XmlElement)?.Name) ?? string.Empty) + "." + referenceHolder.Name))
                Add(referenceKind, element.GetAttribute("File"),
                    ((referenceHolder.ParentNode as XmlElement)?.Name) ?? string.Empty);
            // Children are visited only after this element's attributes and the ReferenceFile
            // rule. That rule tallies the File attribute under the name of the holder's parent and
            // checks "Parent.Holder" against IgnoredAttributes; when the holder's parent is not an
            // element, the name is empty. A missing File attribute reads as empty text, which Add
            // skips.
            foreach (XmlNode child in element.ChildNodes)
            {
                // Text, comment and other non-element nodes are not recursed into.
                if (child is XmlElement childElement)
                    Scan(childElement);
            }
        }

        /// <summary>A space-separated list of file ids; 0 or text that is not a number is skipped.</summary>
        void Add(AttributeCategory kind, string ids, string name)
        {
            // Splits on spaces only, dropping empty pieces, so "3  5" gives two ids and a null
            // list adds nothing; "3,5" stays one piece and fails to parse.
            foreach (var text in (ids ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Invariant integer parsing allows surrounding whitespace and a leading sign; text
                // that is not a number, overflows an int or equals 0 is skipped without error.
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) || id == 0)
                    continue;
                // Kind and id maps are created only once a valid id arrives, so SourcesOf never
                // finds an empty inner map.
                if (!_sources.TryGetValue(kind, out var byId))
                    _sources[kind] = byId = new Dictionary<string, Dictionary<string, int>>();
                // The id is stored reformatted, so "+05" and "5" fall under the same key "5".
                var key = id.ToString(CultureInfo.InvariantCulture);
                if (!byId.TryGetValue(key, out var sources))
                    byId[key] = sources = new Dictionary<string, int>();
                // A DisplayNames entry overrides the split name; several record names map to the
                // same display name and then share one tally.
                string source = DisplayNames.TryGetValue(name, out var displayName) ? displayName : HumanName(name);
                // TryGetValue leaves seen at 0 for a new source, so its first use stores 1.
                // Example: ids "12 0 x 12" on a BaseLaneItem element count "base lane item" twice
                // under id "12", skipping 0 and x.
                sources.TryGetValue(source, out int seen);
                sources[source] = seen + 1;
            }
        }

        /// <summary>The name split into lowercase words at each capital: "BaseLaneItem" reads
        /// "base lane item".</summary>
        static string HumanName(string name)
        {
            // A space goes before each uppercase letter except at the start, and every character
            // is lowered invariantly; a run of capitals splits letter by letter, so "ABItem" reads
            // "a b item", and an empty name gives an empty string.
            var text = new StringBuilder();
            foreach (char c in name)
            {
                if (char.IsUpper(c) && text.Length > 0)
                    text.Append(' ');
                text.Append(char.ToLowerInvariant(c));
            }
            return text.ToString();
        }
    }
}
