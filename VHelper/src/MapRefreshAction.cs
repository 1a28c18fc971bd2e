/*
 * Draws the network map of a render context: the context's visual builder runs its full stage list
 * (BuildVISSIMNetworkVisuals) into the root visual it holds. The diagram dispatcher uses it for the
 * Network kind, as it uses the diagram renderers for the other kinds.
 */
public sealed class MapRefreshAction
{
    private readonly NetworkRenderContext renderContext;

    public MapRefreshAction(NetworkRenderContext renderContext)
    {
        this.renderContext = renderContext;
    }

    public void RenderAll()
    {
        renderContext.GetVisualBuilder().BuildVISSIMNetworkVisuals();
    }
}
