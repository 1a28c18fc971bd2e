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
}
