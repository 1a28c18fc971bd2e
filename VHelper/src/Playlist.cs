/*
 * Holds a title, an active flag and two option lists that are created empty in the constructor.
 * Left and Right return those same list instances, so callers add and remove items in place rather
 * than assigning new lists.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

public sealed class Playlist
{
    private string _Title;
    private bool _IsActive;
    private readonly List<OptionItem> mL;
    private readonly List<OptionItem> mM;
    public Playlist()
    {
        mL = new List<OptionItem>();
        mM = new List<OptionItem>();
    }

    public string Title
    {
        get => _Title;
        set => _Title = value;
    }

    /// <summary>
    /// Whether a title is set
    /// </summary>
    public bool HasTitle => !string.IsNullOrEmpty(Title);

    public bool IsActive
    {
        get => _IsActive;
        set => _IsActive = value;
    }


    public List<OptionItem> Left => mL;

    public List<OptionItem> Right => mM;

}
