namespace VHelper
{
    // Moved aside unchanged from VISSIMNetwork.ChangeFlags.cs: builds together with src/RoadNetworkBuilder.cs (ConnectorGraph2).
    public partial class VISSIMNetwork
    {
        internal ConnectorGraph2 ConnectorGraph;
        internal ConnectorGraph2 endNodeLookup;
    }
}
