/// <summary>
/// Search filters held as public fields; nullable bounds and flags stay null until set, while
/// Limit, Offset and MinSize start at zero.
/// </summary>
internal sealed class SearchCriteria
{
    public int Limit;
    public string Keyword;
    public int Offset;
    public RoutingEnums.ConnectionEnd Mode;
    public long MinSize;
    public long? MaxSize;
    public long? MinDate;
    public long? MaxDate;
    public bool? IsArchived;
    public bool? IsStarred;
    public bool IncludeHidden;
    public bool? IsPublic;
    public string Owner;
}
