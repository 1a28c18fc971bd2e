/*
 * Keeps two lookup tables, both empty at first: a string-to-string alias map and Route objects
 * keyed by long numbers. The getters hand out the live dictionaries and the setters replace them
 * whole, so changes made by callers land directly in this table.
 */
using System.Collections.Generic;

/// <summary>
/// 保存路径别名表与按编号索引的路线集合。
/// </summary>
public sealed class PathTable
{
    private Dictionary<string, string> _group = new Dictionary<string, string>();

    private Dictionary<long, Route> _paths = new Dictionary<long, Route>();

    /// <summary>获取路径别名表。</summary>
    public Dictionary<string, string> GetPathAliases()
    {
        return _group;
    }

    /// <summary>设置路径别名表。</summary>
    public void SetPathAliases(Dictionary<string, string> value)
    {
        _group = value;
    }

    /// <summary>按编号索引的路线集合。</summary>
    public Dictionary<long, Route> Paths
    {
        get => _paths;
        set => _paths = value;
    }
}
