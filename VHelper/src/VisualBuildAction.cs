/// <summary>
/// Rebuilds the time-space visuals of a render context when reset
/// </summary>
public sealed class VisualBuildAction : IResettable
{
    private readonly NetworkRenderContext m_RenderContext;

    public VisualBuildAction(NetworkRenderContext a_RenderContext)
    {
        m_RenderContext = a_RenderContext;
    }

    public void Reset()
    {
        m_RenderContext.GetTimeSpaceRenderer().BuildTimeSpaceVisuals();
    }
}
