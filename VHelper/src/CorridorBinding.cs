/*
 * Pairs one corridor definition with one network element, both fixed at construction, stored as
 * given without null checks and exposed through two getters.
 */
using VHelper;

internal sealed class CorridorBinding
{
    private readonly FreewayCorridorDefinition definition;
    private readonly NetworkElement linkData;

    internal CorridorBinding(FreewayCorridorDefinition definition, NetworkElement linkData)
    {
        this.definition = definition;
        this.linkData = linkData;
    }

    internal FreewayCorridorDefinition GetDefinition()
    {
        return definition;
    }

    internal NetworkElement GetLinkData()
    {
        return linkData;
    }
}
