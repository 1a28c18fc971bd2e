/*
 * Carries a callback that checks a NetworkEditor and returns a ValidationResult; handlers get it
 * back unchanged through GetSelector.
 */
using System;
using System.Windows;
using System.Windows.Controls;

internal sealed class SelectorEventArgs : EventArgs
{
    private readonly Func<NetworkEditor, ValidationResult> selector;

    internal SelectorEventArgs(Func<NetworkEditor, ValidationResult> selector)
    {
        this.selector = selector;
    }

    internal Func<NetworkEditor, ValidationResult> GetSelector()
    {
        return selector;
    }
}
