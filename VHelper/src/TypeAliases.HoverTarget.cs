// Global alias, in a file of its own until its target type is in the build.
// The hover/tooltip callback object(object): NetworkMapView builds new HoverTarget(GetBehaviorValue) and VisualHostElement hands it to the tooltip code, as the other views do with TooltipProvider.
global using HoverTarget = TooltipProvider;
