/// <summary>
/// Holds seven independent string fields, each read and written through its own public get and set
/// pair, with no link between them. Every field starts as null. The setters store whatever they are
/// given, including null or empty strings, without validation or notification. Callers therefore
/// cannot tell an unset label from one set to null and should check for null before using any
/// value.
/// </summary>
public sealed class ReportLabels
{
    private string header;
    private string footer;
    private string caption;
    private string note;
    private string unit;
    private string format;
    private string suffix;

    public ReportLabels()
    {
    }

    public string GetHeader()
    {
        return header;
    }

    public void SetHeader(string value)
    {
        header = value;
    }

    public string GetFooter()
    {
        return footer;
    }

    public void SetFooter(string value)
    {
        footer = value;
    }

    public string GetCaption()
    {
        return caption;
    }

    public void SetCaption(string value)
    {
        caption = value;
    }

    public string GetNote()
    {
        return note;
    }

    public void SetNote(string value)
    {
        note = value;
    }

    public string GetUnit()
    {
        return unit;
    }

    public void SetUnit(string value)
    {
        unit = value;
    }

    public string GetFormat()
    {
        return format;
    }

    public void SetFormat(string value)
    {
        format = value;
    }

    public string GetSuffix()
    {
        return suffix;
    }

    public void SetSuffix(string value)
    {
        suffix = value;
    }
}
