/*
 * Which busy flag guards a main-window update entry: Always and None run it unguarded; preloadRun,
 * loadRun and routingRun skip it while the vehicle-input, link or routing update runs.
 */
namespace Views
{
    public sealed partial class MainWindow2
    {
        internal enum ActionGate
        {
            Always,
            None,
            preloadRun,
            loadRun,
            routingRun
        }
    }
}
