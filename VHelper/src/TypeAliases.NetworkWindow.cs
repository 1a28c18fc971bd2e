// Global alias (its target is not in the build yet; this file builds once it is).
// The program's main window (Application.MainWindow, CurrentFilePath, INotifyPropertyChanged) = Views.MainWindow2.
global using NetworkWindow = Views.MainWindow2;
