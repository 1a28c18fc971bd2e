public sealed partial class ReportRow
{
    /// <summary>
    /// These fields and the accessors below do no validation. Setters accept null, and getters
    /// return whatever value was last stored, or null if nothing was set.
    /// </summary>
    private string name;
    private string notes;

    public string GetName()
    {
        return this.name;
    }

    public void SetName(string value)
    {
        this.name = value;
    }

    public string GetCode()
    {
        return this.code;
    }

    public void SetCode(string value)
    {
        this.code = value;
    }

    public string GetCategory()
    {
        return this.category;
    }

    public void SetCategory(string value)
    {
        this.category = value;
    }

    public string GetNotes()
    {
        return this.notes;
    }

    public void SetNotes(string value)
    {
        this.notes = value;
    }

    public double GetAmount()
    {
        return this.amount;
    }

    /// <summary>
    /// Any double is stored as given, including NaN, infinities and negative values.
    /// </summary>
    public void SetAmount(double value)
    {
        this.amount = value;
    }
}
