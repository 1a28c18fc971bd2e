/*
 * The corridor-wide form of BuildSegments (lost; written from its caller, the zone-number labels
 * of ConnectorLabelPlacer): every corridor of the file, or only the selected one, is built through
 * BuildSegments(corridor), and each element is paired with the corridor it came from.
 */
using System.Collections.Generic;

internal sealed partial class CorridorSegmentBuilder {
    internal List<CorridorBinding> BuildSegments(bool selectedOnly) {
        List<CorridorBinding> bindings = new List<CorridorBinding>();
        IEnumerable<VHelper.FreewayCorridorDefinition> corridors = selectedOnly
            ? new[] { file.GetSelectedFreewayCorridor() }
            : file.FreewayCorridors ?? new List<VHelper.FreewayCorridorDefinition>();
        foreach (VHelper.FreewayCorridorDefinition corridor in corridors) {
            if (corridor == null) {
                continue;
            }
            foreach (NetworkElement element in BuildSegments(corridor)) {
                bindings.Add(new CorridorBinding(corridor, element));
            }
        }
        return bindings;
    }
}
