/// <summary>
/// Параметр с идентификатором, подписью и текущим значением.
/// </summary>
internal sealed class ParameterEntry
{
    private string _identifier;

    private string _parameter;

    private string _label;

    private string _current;

    public string GetIdentifier()
    {
        return _identifier;
    }

    public void SetIdentifier(string value)
    {
        _identifier = value;
    }

    public string Parameter
    {
        get => _parameter;
        set => _parameter = value;
    }

    public string GetLabel()
    {
        return _label;
    }

    public void SetLabel(string value)
    {
        _label = value;
    }

    public string Current
    {
        get => _current;
        set => _current = value;
    }

    public override string ToString()
    {
        // Joins Parameter, the label and Current with two lookup strings. The identifier is not
        // included. Null parts become empty in the concatenation, so the call does not throw.
        return Parameter + RuntimeGuard.Lookup(1924562068) + GetLabel() + RuntimeGuard.Lookup(1924552924) + Current;
    }
}
