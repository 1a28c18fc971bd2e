/*
 * Reports a failure to the user: the error is written to the application log with its exception,
 * then a box shows the caller's message as caption and the exception's message as text.
 */
using System;
using System.Windows;

internal static class ErrorDialog
{
    internal static void ShowError(Window owner, string message, Exception exception)
    {
        AppUtilities.Log.Error(exception, message);
        string text = exception?.Message ?? message;
        // A null owner selects the MessageBox.Show overload without an owner window.
        if (owner != null)
        {
            MessageBox.Show(owner, text, message, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else
        {
            MessageBox.Show(text, message, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
