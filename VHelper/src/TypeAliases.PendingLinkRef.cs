// An alias of helper t1 (its own file, so it builds once its target does).
global using PendingLinkRef = NetworkEditor.PriorityRuleData; // NetworkMapView's rule factory Func<PendingLinkRef, VISSIMPriorityRule, …> is RouteEditorControl's Func<NetworkEditor.PriorityRuleData, VISSIMPriorityRule, …>
