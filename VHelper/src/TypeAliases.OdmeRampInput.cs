// Global alias (its target is not in the build yet; this file builds once it is).
// Snapped corridor path with per-segment checks: CorridorDemandWindow.OdmeRoutes walks mqv().vil() against vrm() exactly as CorridorBuilder walks RoutePlanBundle.GetPlan().GetSegments() against GetChecks().
global using OdmeRampInput = RoutePlanBundle;
