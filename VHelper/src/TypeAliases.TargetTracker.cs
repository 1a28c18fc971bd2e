// An alias in its own file, so it builds once its target does.
global using TargetTracker = CountFitControlResult; // AnalysisResult (the count-fit result, with the shape of ConnectionCache) lists one per count target, as ConnectionCache.GetControls() lists CountFitControlResult in CountFitSolver.CorridorOd
