/*
 * One table of the network database as the table preview lists it: its name in the database (Label),
 * the name shown for it and its row count. Moved out of DemandReportBuilder.cs, which is not built, since the
 * network database builds on it.
 */
internal sealed class TableSummary
{
    private string minimumText;
    private long progress;

    public TableSummary()
    {

    }

    internal string Label()
    {
        return this.minimumText;
    }

    internal void Label(string value)
    {
        this.minimumText = value;
    }

    public string Name { get; set; }

    public long Rows { get => this.progress; set => this.progress = value; }

    public override string ToString()
    {
        return $"{this.Name} ({this.Rows.ToString("N0")})";
    }
}
