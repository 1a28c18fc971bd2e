/*
 * Holds ten string settings, each kept in a private field and read or written through a pair of
 * overloaded methods with the same name. The overload without a parameter returns the field, and
 * the overload taking a string replaces it. Defaults come from StringTable.Lookup when an instance
 * is created, except separator and label, which start empty. Setters store the value as given,
 * with no checks, so null or empty strings can be stored.
 */
using System.Diagnostics;

public sealed class LabelSettings
{
    /// <summary>
    /// DebuggerBrowsable Never hides each field from debugger variable windows. Title, caption,
    /// prefix, suffix and notes share one lookup key, and footer and header share another.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string title = StringTable.Lookup(114456116);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string caption = StringTable.Lookup(114456116);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string footer = StringTable.Lookup(114517643);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string header = StringTable.Lookup(114517643);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string prefix = StringTable.Lookup(114456116);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string suffix = StringTable.Lookup(114456116);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string separator = string.Empty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string label = string.Empty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string tooltip = StringTable.Lookup(114545689);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string notes = StringTable.Lookup(114456116);

    /// <summary>
    /// Each getter returns whatever was last stored, which is the constructor-time default until
    /// the matching setter runs.
    /// </summary>
    public string Title()
    {
        return title;
    }

    /// <summary>
    /// Setters overwrite the field at once and notify nothing, so earlier readers keep the old
    /// value.
    /// </summary>
    public void Title(string value)
    {
        title = value;
    }

    public string Caption()
    {
        return caption;
    }

    public void Caption(string value)
    {
        caption = value;
    }

    public string Footer()
    {
        return footer;
    }

    public void Footer(string value)
    {
        footer = value;
    }

    public string Header()
    {
        return header;
    }

    public void Header(string value)
    {
        header = value;
    }

    public string Prefix()
    {
        return prefix;
    }

    public void Prefix(string value)
    {
        prefix = value;
    }

    public string Suffix()
    {
        return suffix;
    }

    public void Suffix(string value)
    {
        suffix = value;
    }

    public string Separator()
    {
        return separator;
    }

    public void Separator(string value)
    {
        separator = value;
    }

    public string Label()
    {
        return label;
    }

    public void Label(string value)
    {
        label = value;
    }

    public string Tooltip()
    {
        return tooltip;
    }

    public void Tooltip(string value)
    {
        tooltip = value;
    }

    public string Notes()
    {
        return notes;
    }

    public void Notes(string value)
    {
        notes = value;
    }
}
