/*
 * Attaches a KeyDown handler that closes the given window on Escape and ignores other keys; each
 * call adds one more handler.
 */
using System.Windows;
using System.Windows.Input;

internal static class KeyboardShortcutBinder
{
    /// <summary>
    /// closes the window when esc is pressed
    /// </summary>
    public static void BindKeyDown(Window window)
    {
        window.KeyDown += (object sender, KeyEventArgs e) =>
        {
            if (e.Key == Key.Escape)
            {
                window.Close();
            }
        };
    }
}
