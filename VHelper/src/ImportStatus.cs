/// <summary>
/// Holds one import step's texts, flags and ordering numbers as plain fields behind get and set
/// methods. Create fills only the description, detail and enabled flag. Active and visible start
/// false, level, rank and order start at zero, and Status stays null.
/// </summary>
internal sealed class ImportStatus
{
    private bool active;
    /// <summary>
    /// Starts as an empty string, while detail is null until it is set.
    /// </summary>
    private string description = string.Empty;
    private bool visible;
    private string detail;
    private bool enabled;
    private int level;
    private int rank;
    private int order;

    public bool IsActive() => active;
    public void SetActive(bool value) => active = value;
    public string GetDescription() => description;
    public void SetDescription(string value) => description = value;
    public bool IsVisible() => visible;
    public void SetVisible(bool value) => visible = value;

    public string Status { get; set; }

    public string GetDetail() => detail;
    public void SetDetail(string value) => detail = value;
    public bool IsEnabled() => enabled;
    public void SetEnabled(bool value) => enabled = value;
    public int GetLevel() => level;
    public void SetLevel(int value) => level = value;
    public int GetRank() => rank;
    public void SetRank(int value) => rank = value;
    public int GetOrder() => order;
    public void SetOrder(int value) => order = value;

    internal static ImportStatus Create(string text,
                                        bool isEnabled)
    {
        var status = new ImportStatus();
        // The same text goes into both description and detail, so they differ only if one is
        // changed later.
        status.SetDescription(text);
        status.SetDetail(text);
        status.SetEnabled(isEnabled);

        return status;
    }
}
