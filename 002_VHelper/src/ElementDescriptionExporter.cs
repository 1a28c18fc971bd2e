/*
 * Writes one description line for each row BuildRows produces for a link, followed by one prefixed
 * line per parameter of that row.
 */
using System.Collections.Generic;
using VHelper;

internal sealed partial class ElementDescriptionExporter
{
    private readonly VISSIMNetwork network;
    private readonly int selectedId;
    private readonly string selectedText;
    private readonly Dictionary<int, List<ParameterEntry>> changedParameters;
    private readonly Dictionary<int, RouteIdentifier> presets;
    private readonly Dictionary<int, string> labels;

    /// <summary>
    /// Takes the maps DrivingBehaviorHelper.BuildComparison builds, keyed by behaviour ID: changed
    /// parameters, matched preset and group label. The selected ID is 0 when none was found.
    /// </summary>
    internal ElementDescriptionExporter(VISSIMNetwork network, int selectedId, string selectedText, Dictionary<int, List<ParameterEntry>> changedParameters, Dictionary<int, RouteIdentifier> presets, Dictionary<int, string> labels)
    {
        this.network = network;
        this.selectedId = selectedId;
        this.selectedText = selectedText;
        this.changedParameters = changedParameters;
        this.presets = presets;
        this.labels = labels;
    }

    internal int GetId() => selectedId;

    /// <summary>
    /// The label of the group the behaviour falls in; null for an ID the comparison did not see.
    /// </summary>
    internal string GetNameById(int id) => labels.TryGetValue(id, out var label) ? label : null;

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
