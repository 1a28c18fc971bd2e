/*
 * What a drop onto the main window holds, as ClassifyDrop finds it and DropContext.HandleDrop acts
 * on it: a project file, network/data files, evaluation (run-error) files, something unsupported,
 * or nothing. The second names are the ones HandleDrop switches on.
 */
namespace Views
{
    public sealed partial class MainWindow2 : System.Windows.Window
    {
        internal enum DropKind
        {
            None,
            Project,
            Network,
            Evaluation,
            Unsupported,
            ProjectFile = Project,
            DataFiles = Network,
            ErrorFiles = Evaluation
        }
    }
}
