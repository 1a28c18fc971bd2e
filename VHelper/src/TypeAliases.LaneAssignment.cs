// An alias in its own file, so it builds once its target does.
global using LaneAssignment = VHelper.LaneAssignment; // SegmentHitTester/VisualHitTester (global namespace) use the tag class declared in namespace VHelper
