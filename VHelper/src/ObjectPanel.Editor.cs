/*
 * ObjectPanel's members that read the network browser's editor table (NetworkBrowserControl.GetEditor),
 * moved aside unchanged from ObjectPanel.cs: that control and its table are not built (the table it
 * reads is declared nowhere). Left out of the build (see README).
 */
using Views;

public sealed partial class ObjectPanel
{
    partial void FindEditorIcon(NetworkObjectKind type, ref System.Windows.Media.ImageSource icon)
    {
        // Looks up the icon in application resources using the editor's ResourceKey. IconSource is
        // null when there is no current Application, no such resource, or the resource is not an
        // ImageSource.
        icon = System.Windows.Application.Current?.TryFindResource(NetworkBrowserControl.GetEditor(type).ResourceKey) as System.Windows.Media.ImageSource;
    }

    public DrawStyle SwatchShape => NetworkBrowserControl.GetEditor(Type).Fill;

    public System.Windows.Media.Brush EndMarkerBrush => NetworkBrowserControl.GetEditor(Type).BrushFactory?.Invoke() ?? System.Windows.Media.Brushes.Transparent;
}
