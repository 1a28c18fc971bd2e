/// <summary>
/// 带范围、标签与类别的路径引用。
/// </summary>
public sealed class PathReference
{
    private readonly string _path;

    private readonly string _scope;

    private readonly string _label;

    private readonly RoutingEnums.SettingsCategory _category;

    /// <summary>
    /// Stores the four values as given, with no checks; they cannot change afterwards.
    /// </summary>
    public PathReference(string path, string scope, string label, RoutingEnums.SettingsCategory category)
    {
        _path = path;
        _scope = scope;
        _label = label;
        _category = category;
    }

    public string Path => _path;

    public string GetScope()
    {
        return _scope;
    }

    public string GetLabel()
    {
        return _label;
    }

    public RoutingEnums.SettingsCategory Category => _category;

    public bool AtCategory(System.Collections.Generic.ISet<RoutingEnums.SettingsCategory> categories) => categories.Contains(Category);

    /// <summary>
    /// A null scope or label falls back to the same Lookup text. The parts are joined in the order
    /// path, scope, label with two Lookup separators, and Category is left out.
    /// </summary>
    public override string ToString()
    {
        var scope = GetScope() ?? RuntimeGuard.Lookup(1924416239);
        var label = GetLabel() ?? RuntimeGuard.Lookup(1924416239);
        return Path + RuntimeGuard.Lookup(1924562068) + scope + RuntimeGuard.Lookup(1924552924) + label;
    }
}
