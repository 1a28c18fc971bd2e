// The main window's parts name its interfaces in two sets, (IAppHost, IViewHost, IPresenter) and
// (IMainView, AnalysisContext, IFreewayCommands); they are one set under two names:
// - IAppHost (declared nowhere) is IMainView, the host interface whose members MainWindow2.cs holds.
// - IViewHost is AnalysisContext, the tool windows' host: its members Refresh(kind), OnNetworkLoaded,
//   OnCompositionsChanged, OnVehicleInputsChanged, RefreshDisplay and RefreshMap are AnalysisContext's
//   ShowCategory, ShowAssignment, ShowTrafficCompositions, ShowVehicleInputs and RefreshView; the rest
//   joined AnalysisContext.
// - IFreewayCommands is IPresenter: one void method that clears the map's scale label (ClearScale).
global using IAppHost = IMainView;
global using IViewHost = AnalysisContext;
global using IFreewayCommands = Views.IPresenter;
