/*
 * What the main window's project summary reads of a corridor definition (MainWindow2.ProjectFile.cs,
 * BuildSummaries: "N corridors ready (M freeway corridor definitions)").
 */
namespace VHelper
{
    public sealed partial class FreewayCorridorDefinition
    {
        /// <summary>
        /// A freeway corridor, as its CorridorType says (not an arterial or express corridor).
        /// Internal and read-only, so the file's XML does not carry it.
        /// </summary>
        internal bool IsFreeway => CorridorType == CorridorType.Freeway;
    }
}
