/*
 * Wraps a VISSIMDrivingBehavior together with four free-text fields: Model, Category, Tag and
 * Notes. The behavior is stored through SetBehavior, and ID and Name are read from it on every
 * access.
 */
using VHelper;

public sealed class DrivingBehaviorEntry
{
    #region members

    private VISSIMDrivingBehavior _vISSIMDrivingBehavior;
    private string _model;
    private string _category;
    private string _tag;
    private string _notes;

    #endregion

    public DrivingBehaviorEntry()
    {
    }

    public VISSIMDrivingBehavior GetBehavior()
    {
        return _vISSIMDrivingBehavior;
    }

    public void SetBehavior(VISSIMDrivingBehavior rhs)
    {
        _vISSIMDrivingBehavior = rhs;
    }

    /// <summary>
    /// Reads through the stored behavior, so the value follows whatever SetBehavior last assigned.
    /// </summary>
    public int ID => GetBehavior().ID;

    public string Name => GetBehavior().Name;

    public string Model
    {
        get => _model;
        set => _model = value;
    }

    public string Category
    {
        get => _category;
        set => _category = value;
    }

    public string Tag
    {
        get => _tag;
        set => _tag = value;
    }

    public string Notes
    {
        get => _notes;
        set => _notes = value;
    }
} //  End of 'DrivingBehaviorEntry' class.
