/*
 * Wraps a NetworkChangeRecord as a display row. The count, the detail text and the links text are
 * computed once in the constructor from the category filter, while the other properties read the
 * record each time they are accessed.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Views;

/// <summary>
/// 网络变更的显示行：类型、编号、名称、相关路段及变更明细。
/// </summary>
public sealed class ChangeDescriptor
{
    private readonly NetworkChangeRecord change;
    private readonly string linksText;
    private readonly int count;
    private readonly string detailText;

    internal ChangeDescriptor(NetworkChangeRecord change, ISet<SettingsCategory> categories)
    {
        this.change = change;
        List<PathReference> items = change.FilterItems(categories).ToList();
        // Only Changed records count their filtered items. Three items in the chosen categories
        // give 3, none give 0, and Added or Removed always give 1.
        count = change.Kind == ChangeKind.Changed ? items.Count : 1;
        // For Changed, the detail is the names of the filtered items joined together, which is
        // empty when nothing matched; Added and Removed get fixed texts.
        detailText = change.Kind == ChangeKind.Changed
            ? string.Join(RuntimeGuard.Lookup(1924560001), items.Select(item => item.Path))
            : change.Kind == ChangeKind.Added
                ? RuntimeGuard.Lookup(1924151542)
                : RuntimeGuard.Lookup(1924151451);
        linksText = string.Join(RuntimeGuard.Lookup(1924542309), change.Links);
    }

    internal NetworkChangeRecord GetChange()
    {
        return change;
    }

    public ChangeKind Kind
    {
        get { return GetChange().Kind; }
    }

    public string KindLabel
    {
        get { return KindToLabel(GetChange().Kind); }
    }

    public string TypeName
    {
        get { return GetChange().TypeName; }
    }

    public string Number
    {
        get { return GetChange().Number; }
    }

    public long NumberOrder
    {
        get
        {
            // Gives a sort key in which non-numeric numbers sort last: "42" gives 42, "A1" gives
            // long.MaxValue, and the Integer style allows a sign and surrounding whitespace.
            return long.TryParse(GetChange().Number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number)
                ? number
                : long.MaxValue;
        }
    }

    public string Name
    {
        get { return GetChange().Name; }
    }

    public string LinksText
    {
        get { return linksText; }
    }

    public int Count
    {
        get { return count; }
    }

    public string DetailText
    {
        get { return detailText; }
    }

    internal static string KindToLabel(ChangeKind kind)
    {
        switch (kind)
        {
            case ChangeKind.Added:
                return RuntimeGuard.Lookup(1924151407);
            case ChangeKind.Removed:
                return RuntimeGuard.Lookup(1924151385);
            // Every kind other than Added and Removed, Changed included, falls through to this
            // label.
            default:
                return RuntimeGuard.Lookup(1924151371);
        }
    }
}
