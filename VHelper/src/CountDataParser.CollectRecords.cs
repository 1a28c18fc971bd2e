/*
 * Stand-in for the KML walk that ParseRecords calls. Until it is written, ParseRecords gives an
 * empty list, so no placemark is read from a KML or KMZ file.
 */
using System.Collections.Generic;
using System.Xml.Linq;

static partial class CountDataParser
{
    static partial void CollectRecords(XElement element, List<string> path, List<LinkRecord2> records, bool isRoot);
}
