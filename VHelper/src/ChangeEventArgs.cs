/*
 * Carries a CalcState, a label and an active flag as an event payload; all three are fixed at
 * construction and exposed only through getters.
 */
using System;

internal sealed class ChangeEventArgs : EventArgs
{
    private readonly CalcState item;
    private readonly string label;
    private readonly bool isActive;

    internal ChangeEventArgs(CalcState item, string label, bool isActive)
    {
        this.item = item;
        this.label = label;
        this.isActive = isActive;
    }

    internal CalcState GetItem()
    {
        return item;
    }

    internal string GetLabel()
    {
        return label;
    }

    internal bool GetIsActive()
    {
        return isActive;
    }
}
