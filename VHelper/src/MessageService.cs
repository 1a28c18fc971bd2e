/*
 * Shows user messages through WPF dialogs and writes warnings and errors to the application log.
 * Every dialog goes through ShowMessage, which moves the call onto the UI thread when needed and
 * picks a visible owner window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

internal sealed class MessageService : IAnalysisCommand
{
    private readonly Window owner;

    internal MessageService(Window owner = null)
    {
        this.owner = owner;
    }

    public void LogInfo(string message)
    {
        this.ShowMessage(message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    public void LogWarning(string message)
    {
        AppUtilities.Log.Warn(message);
        this.ShowMessage(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }

    /// <summary>
    /// With an exception, the whole report is left to ErrorDialog and nothing is logged here.
    /// </summary>
    public void LogError(string message, Exception exception = null)
    {
        if (exception != null)
        {
            ErrorDialog.ShowError(this.owner, message, exception);
        }
        else
        {
            AppUtilities.Log.Error(message);
            this.ShowMessage(message, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    public bool ConfirmYesNo(string message)
    {
        return this.ShowMessage(message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }

    private MessageBoxResult ShowMessage(string text, MessageBoxButton buttons, MessageBoxImage icon)
    {
        Dispatcher dispatcher = Application.Current?.Dispatcher;
        // Without a running WPF application the text is only logged and No is returned, so
        // ConfirmYesNo answers false.
        if (dispatcher == null)
        {
            AppUtilities.Log.Info(text);
            return MessageBoxResult.No;
        }
        if (!dispatcher.CheckAccess())
        {
            // Invoke blocks until the UI thread has shown the dialog, so the caller still gets the
            // button that was pressed.
            return dispatcher.Invoke(() => this.ShowMessage(text, buttons, icon));
        }
        return MessageDialogs.ShowMessage(this.GetOwnerWindow(), text, buttons, icon, MessageBoxResult.None);
    }

    private Window GetOwnerWindow()
    {
        if (this.owner != null && this.owner.IsVisible)
        {
            return this.owner;
        }
        // Falls back to the first visible application window, or null when none is visible.
        return Application.Current.Windows.OfType<Window>().FirstOrDefault(window => window.IsVisible);
    }
}
