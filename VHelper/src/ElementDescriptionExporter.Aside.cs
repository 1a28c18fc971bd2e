/*
 * GetDescriptionLines, moved unchanged out of ElementDescriptionExporter.cs. Its parameter type
 * LinkElement and the BuildRows method it walks exist nowhere. The rows BuildRows yields match
 * DrivingBehaviorRecord (a name, a behaviour, its parameter entries and a RouteIdentifier whose
 * Label the line shows), but the code does not show which link type is meant, which behaviours of
 * a link make its rows, or what a row's name is. Nothing calls GetDescriptionLines.
 */
using System.Collections.Generic;
using VHelper;

internal sealed partial class ElementDescriptionExporter
{
    internal IEnumerable<string> GetDescriptionLines(LinkElement link)
    {
        foreach (var linkReference in BuildRows(link))
        {
            // The category part is left out when the category is null, and the name part when
            // GetId() returns 0 or the row has no behaviour.
            yield return DrivingBehaviorHelper.DescribeBehavior(linkReference.Behavior())
                + RuntimeGuard.Lookup(1924536494) + linkReference.Description() + RuntimeGuard.Lookup(1924536465)
                + (linkReference.Category() == null ? string.Empty : RuntimeGuard.Lookup(1924552494) + linkReference.Category().Label)
                + (GetId() == 0 || linkReference.Behavior() == null ? string.Empty : RuntimeGuard.Lookup(1924552478) + GetNameById(linkReference.Behavior().ID))
                + RuntimeGuard.Lookup(1924536365);

            foreach (var connectorReference in linkReference.Parameters())
                yield return RuntimeGuard.Lookup(1924552451) + connectorReference;
        }
    }
}
