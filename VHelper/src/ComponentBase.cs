/// <summary>
/// Abstract base whose Initialize hook does nothing unless a subclass overrides it.
/// </summary>
public abstract class ComponentBase
{
    protected ComponentBase()
    {
    }

    internal virtual void Initialize()
    {
    }
}
