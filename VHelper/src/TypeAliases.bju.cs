// An alias in its own file, so it builds once its target does.
global using bju = DiagramDataSource; // AppState.GetProvider/SetProvider hold it; CorridorAnalysisWindow (its toolbar piece) sets the same provider as DiagramDataSource
