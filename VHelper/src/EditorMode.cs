/// <summary>
/// Kind of scale a measure is edited on: absolute levels, ratios, or categories.
/// </summary>
public enum EditorMode
{
    Absolute,
    Relative,
    Categorical
}
