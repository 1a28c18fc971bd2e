// Global alias (its target is not in the build yet; this file builds once it is).
// Visual host's hit tester (clear, hit test at a point, step through hits) = VisualHitTester (its ftk overloads are ClearSelection/HitTest/...).
global using HitTester = VisualHitTester;
