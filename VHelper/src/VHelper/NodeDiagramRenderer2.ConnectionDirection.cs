namespace VHelper
{
    public sealed partial class NodeDiagramRenderer2
    {
        /// <summary>
        /// Which way a node-diagram connection runs: along a row (between columns) or along a
        /// column (between rows).
        /// </summary>
        public enum ConnectionDirection
        {
            MinorLane,
            MinorCol
        }
    }
}
