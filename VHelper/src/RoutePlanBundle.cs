/*
 * Pairs a freeway plan with its lane-set checks, and stores both references as they are passed in.
 */
using System.Collections.Generic;

internal sealed class RoutePlanBundle
{
    private readonly FreewayPathRecord _plan;
    private readonly List<SegmentLaneSet> _checks;

    internal RoutePlanBundle(FreewayPathRecord plan, List<SegmentLaneSet> checks)
    {
        _plan = plan;
        _checks = checks;
    }

    internal FreewayPathRecord GetPlan()
    {
        return _plan;
    }

    internal List<SegmentLaneSet> GetChecks()
    {
        return _checks;
    }
}
