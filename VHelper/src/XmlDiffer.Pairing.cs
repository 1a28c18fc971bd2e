/*
 * How XmlDiffer matches the child objects of an older and a newer element: siblings of one
 * element name are keyed by the first key attribute that all of them carry (FindKeyAttributes,
 * BuildElementKey) and matched by that key; siblings with no common key are matched by position.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

public static partial class XmlDiffer
{
    /// <summary>
    /// Yields one pair per matched object, then the unmatched ones with the other side null,
    /// in the order the older children stand, followed by the newer-only ones. The qualifier is
    /// the key text for keyed siblings; for unkeyed siblings it is the 1-based position when the
    /// name occurs more than once on a side, and empty otherwise.
    /// </summary>
    private static IEnumerable<ElementPair> PairElements(
        IEnumerable<XElement> olderElements,
        IEnumerable<XElement> newerElements)
    {
        List<XElement> older = (olderElements ?? Enumerable.Empty<XElement>()).ToList();
        List<XElement> newer = (newerElements ?? Enumerable.Empty<XElement>()).ToList();
        // Element names in first-seen order, older document first.
        List<XName> names = older.Concat(newer).Select(element => element.Name).Distinct().ToList();
        foreach (XName name in names)
        {
            List<XElement> olderGroup = older.Where(element => element.Name == name).ToList();
            List<XElement> newerGroup = newer.Where(element => element.Name == name).ToList();
            string[] fields = FindKeyAttributes(olderGroup.Concat(newerGroup));
            if (fields.Length > 0)
            {
                // Equal keys are matched in document order, so a key that stands twice on both
                // sides pairs first with first and second with second.
                Dictionary<string, Queue<XElement>> newerByKey = new Dictionary<string, Queue<XElement>>();
                foreach (XElement element in newerGroup)
                {
                    string key = BuildElementKey(element, fields);
                    if (!newerByKey.TryGetValue(key, out Queue<XElement> queue))
                    {
                        newerByKey.Add(key, queue = new Queue<XElement>());
                    }
                    queue.Enqueue(element);
                }

                HashSet<XElement> matched = new HashSet<XElement>();
                foreach (XElement element in olderGroup)
                {
                    string key = BuildElementKey(element, fields);
                    XElement partner = newerByKey.TryGetValue(key, out Queue<XElement> queue) && queue.Count > 0 ? queue.Dequeue() : null;
                    if (partner != null)
                    {
                        matched.Add(partner);
                    }
                    yield return new ElementPair { Left = element, Right = partner, Qualifier = key };
                }
                foreach (XElement element in newerGroup.Where(element => !matched.Contains(element)))
                {
                    yield return new ElementPair { Left = null, Right = element, Qualifier = BuildElementKey(element, fields) };
                }
            }
            else
            {
                bool numbered = olderGroup.Count > 1 || newerGroup.Count > 1;
                int count = System.Math.Max(olderGroup.Count, newerGroup.Count);
                for (int i = 0; i < count; i++)
                {
                    yield return new ElementPair
                    {
                        Left = i < olderGroup.Count ? olderGroup[i] : null,
                        Right = i < newerGroup.Count ? newerGroup[i] : null,
                        Qualifier = numbered ? (i + 1).ToString(CultureInfo.InvariantCulture) : string.Empty
                    };
                }
            }
        }
    }
}
