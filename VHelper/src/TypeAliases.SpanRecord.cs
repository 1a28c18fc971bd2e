// An alias in its own file, so it builds once its target does.
global using SpanRecord = VHelper.SpanRecord; // LinkDemandResolver (global namespace) uses VHelper.SpanRecord's Index/Count/Label/Start/End/Active
