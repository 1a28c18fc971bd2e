/// <summary>
/// How an ItemFilterState narrows its segments; None is the unfiltered default.
/// </summary>
internal enum FilterMode
{
    None,
}
