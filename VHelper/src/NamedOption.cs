/// <summary>
/// Plain holder of an integer ID and a name, with no validation and no change notification.
/// </summary>
public sealed class NamedOption
{
    private int id;

    private string name;

    public int ID
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }
}
