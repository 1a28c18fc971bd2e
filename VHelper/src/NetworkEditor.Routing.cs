/*
 * Deleting static routing decisions in one command, for the routing settings window's "delete
 * decisions" action; it works like the editor's other bulk deletes.
 */
using System.Collections.Generic;

internal sealed partial class NetworkEditor
{
    internal ValidationResult DeleteStaticRoutingDecisions(List<long> ids)
    {
        return DeleteEntries(network.StaticRoutingDecisions, ids, "static routing decision");
    }
}
