/*
 * Stand-in for the corridor connection plan that is moved aside in CorridorBuilder2.Aside.cs (its
 * ImportBuffer members, RouteBuilder2 overload, ArterialRules and StatusRecord.zoneId stand
 * nowhere under a certain name). Until its body is supplied, BuildCorridorPlan gives an empty
 * buffer: no connections, no path entries. When CorridorBuilder2.Aside.cs builds, this file goes.
 */
using System;
using System.Collections.Generic;

internal static partial class CorridorBuilder2
{
    internal static ImportBuffer BuildCorridorPlan(VHelper.VISSIMNetwork network, VHelper.VHelperFile file, VHelper.FreewayCorridorDefinition freewayCorridor, IEnumerable<VHelper.FreewayCorridorDefinition> outerFreewayCorridors, Func<VHelper.FreewayCorridorDefinition, List<NetworkElement>> innerFreewayConnectorGenerator)
    {
        if (network == null) { throw new ArgumentNullException(nameof(network)); }
        if (freewayCorridor == null) { throw new ArgumentNullException(nameof(freewayCorridor)); }
        var result = new ImportBuffer();
        ComposeCorridorPlan(network, file, freewayCorridor, outerFreewayCorridors, innerFreewayConnectorGenerator, ref result);
        return result;
    }

    static partial void ComposeCorridorPlan(VHelper.VISSIMNetwork network, VHelper.VHelperFile file, VHelper.FreewayCorridorDefinition freewayCorridor, IEnumerable<VHelper.FreewayCorridorDefinition> outerFreewayCorridors, Func<VHelper.FreewayCorridorDefinition, List<NetworkElement>> innerFreewayConnectorGenerator, ref ImportBuffer plan);
}
