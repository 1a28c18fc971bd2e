/// <summary>
/// Immutable record of a key, a name and an integer code, all set in the constructor; key and name
/// are properties, while the code is read through GetCode.
/// </summary>
internal sealed class KeyNameEntry
{
    private readonly string key;
    private readonly string name;
    private readonly int code;

    public KeyNameEntry(string key, string name, int code)
    {
        this.key = key;
        this.name = name;
        this.code = code;
    }

    public string Key
    {
        get { return key; }
    }

    public string Name
    {
        get { return name; }
    }

    public int GetCode()
    {
        return code;
    }
}
