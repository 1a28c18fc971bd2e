/*
 * Base of the buffer and table classes whose lists can be emptied in place. It is a ComponentBase,
 * and each subclass overrides the one clearing method it needs; the base versions do nothing.
 */
public abstract class ResettableBase : ComponentBase
{
    internal virtual void Reset()
    {
    }

    internal virtual void ResetCollections()
    {
    }

    internal virtual void ResetLists()
    {
    }

    internal virtual void ClearBuffers()
    {
    }

    internal virtual void ClearFlagRows()
    {
    }

    internal virtual void ClearHistories()
    {
    }

    internal virtual void ClearLabels()
    {
    }

    internal virtual void ClearStates()
    {
    }
}
