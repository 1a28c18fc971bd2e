public sealed partial class ParameterSet
{
    /// <summary>
    /// These four fields are plain backing stores with no validation, so each setter stores
    /// whatever it is given, including null.
    /// </summary>
    private string keyword;

    private string parameter;

    private string[] values;

    private bool isEnabled;

    public string GetKeyword()
    {
        return keyword;
    }

    public void SetKeyword(string value)
    {
        keyword = value;
    }

    public string Parameter
    {
        get
        {
            return parameter;
        }
        set
        {
            parameter = value;
        }
    }

    /// <summary>
    /// Returns the stored array itself rather than a copy, so changing its elements changes this
    /// set's values too.
    /// </summary>
    public string[] GetValues()
    {
        return values;
    }

    /// <summary>
    /// Stores the caller's array reference, so later edits the caller makes to that array show up
    /// here.
    /// </summary>
    public void SetValues(string[] value)
    {
        values = value;
    }

    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            isEnabled = value;
        }
    }
}
