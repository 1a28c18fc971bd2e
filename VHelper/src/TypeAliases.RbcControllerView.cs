// Global alias: the corridor editor's signal-controller panel (the browser's objectFilter, its
// GetStatusOverlay) is Views.SignalControllerDetailView: the same controller selector, phase preview and phase,
// detector, preemption and transit tables; its ShowController(controller, data) and ClearSelection() are what the
// editor calls LoadController/ocr and ResetView/ocs. CorridorEditor/RbcControllerView.xaml(.cs) is a second copy.
global using RbcControllerView = Views.SignalControllerDetailView;
