/*
 * NetworkXmlWriter's parking-lot group, moved aside unchanged from NetworkXmlWriter.RecordGroups.cs: the two
 * version rules it asks of NetworkEditor (IsMajorFlowVersion, GetFlowVersionValue) exist nowhere.
 * Left out of the build (see README); when it comes in, the stand-in WriteParkingLotRecords in
 * NetworkXmlWriter.RecordGroups.cs goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VHelper;

internal static partial class NetworkXmlWriter {
    static partial void SyncParkingLots(VISSIMNetwork network, XmlDocument document, ref bool changed) {
        changed = WriteParkingLotRecords(network, document);
    }

    /// <summary>
    /// Columns come from the first existing parking-lot element when there is one. Otherwise they
    /// come from a default table shaped by three version checks.
    /// </summary>
    private static bool WriteParkingLotRecords(VISSIMNetwork network, XmlDocument document) {
        List<string[]> attributes;
        var context = new ParkingLotContext();
        var cursor = new ElementCursor(document, ConflictMarkerRules.ParkingLots, network);
        // The first element found by the cursor serves as the template, so new elements copy its
        // attribute set.
        var template = cursor.EnumerateElements().FirstOrDefault();

        var version = ReadVersionNumber(document);
        context.isMajorFlow = NetworkEditor.IsMajorFlowVersion(version);
        // At version 801 or above one key row uses the newer name. For example, version 800 keeps
        // the older name.
        var useNewKey = version >= 801;
        // The forward flag is stored on the context so that WriteParkingLot can read it, and it
        // also adds one row to the default table.
        context.isForward = version >= 1000;

        string[][] columns;

        // With no template, the default table is built. The useNewKey choice only matters in this
        // branch.
        if (template == null) {
            attributes = new List<string[]> { new[] { RuntimeGuard.Lookup(1924468902), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924469239), RuntimeGuard.Lookup(1924480774) },
                                new[] { RuntimeGuard.Lookup(1924464832), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924464695), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924480850), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924548678), RuntimeGuard.Lookup(1924554142) },
                                new[] { useNewKey ? RuntimeGuard.Lookup(1924464823) : RuntimeGuard.Lookup(1924480835),
                                        RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924469222), RuntimeGuard.Lookup(1924481005) },
                                new[] { RuntimeGuard.Lookup(1924464791), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924464775), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924531688), string.Empty },
                                new[] { RuntimeGuard.Lookup(1924480892), RuntimeGuard.Lookup(1924469207) },
                                new[] { RuntimeGuard.Lookup(1924531885), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924553860), string.Empty },
                                new[] { RuntimeGuard.Lookup(1924553212), string.Empty },
                                new[] { RuntimeGuard.Lookup(1924464883), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924464864), RuntimeGuard.Lookup(1924469215) },
                                new[] { RuntimeGuard.Lookup(1924464678), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924464656), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924464848), RuntimeGuard.Lookup(1924469215) },
                                new[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) },
                                new[] { RuntimeGuard.Lookup(1924480876), RuntimeGuard.Lookup(1924610369) },
                                new[] { RuntimeGuard.Lookup(1924464805), RuntimeGuard.Lookup(1924469187) },
                                new[] { RuntimeGuard.Lookup(1924532354), RuntimeGuard.Lookup(1924469194) } };

            // The major-flow rows are added when IsMajorFlowVersion accepts the version, and one
            // of them takes its value from GetFlowVersionValue. The forward row is added at 1000
            // or above. All rows are then sorted by name with ordinal comparison, so uppercase
            // names sort before lowercase ones.
            columns = attributes
            .Concat(context.isMajorFlow
                ? new[] { new[] { RuntimeGuard.Lookup(1924464758), RuntimeGuard.Lookup(1924468031) },
                        new[] { RuntimeGuard.Lookup(1924464640), NetworkEditor.GetFlowVersionValue(version) },
                        new[] { RuntimeGuard.Lookup(1924464722), RuntimeGuard.Lookup(1924468031) } }
                : new string[0][])
            .Concat(context.isForward
                ? new[] { new[] { RuntimeGuard.Lookup(1924464738), RuntimeGuard.Lookup(1924468031) } }
                : new string[0][]).OrderBy(row => row[0], StringComparer.Ordinal).ToArray();
        } else {
            // The template branch keeps the template's attribute order and values as they stand.
            // The version flags still reach the context but change no columns here.
            columns = template.Attributes.OfType<XmlAttribute>().Select(attribute => new[] { attribute.Name, attribute.Value }).ToArray();
        }

        // The same cursor that found the template is passed in, and WriteParkingLot does the
        // per-lot writing.
        return SyncItems<VISSIMParkingLot>(network, document,
            ConflictMarkerRules.ParkingLots,
            columns, context.WriteParkingLot, null, null, cursor);
    }
}
