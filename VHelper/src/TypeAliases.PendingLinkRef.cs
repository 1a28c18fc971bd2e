// An alias in its own file, so it builds once its target does.
global using PendingLinkRef = NetworkEditor.PriorityRuleData; // NetworkMapView's rule factory Func<PendingLinkRef, VISSIMPriorityRule, …> is RouteEditorControl's Func<NetworkEditor.PriorityRuleData, VISSIMPriorityRule, …>
