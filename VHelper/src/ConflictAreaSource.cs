/*
 * A conflict area the connector check suggests adding: the ID of the conflict it stands for, a
 * name built from the two links, and the suggested shape. The network keeps them in ConflictAreas2.
 */
internal sealed class ConflictAreaSource
{
    private long id;
    private string name;
    private string shape;

    /// <summary>The conflict area's ID, under the name the editor's callers use.</summary>
    internal long GetId() => id;

    internal void SetId(long value) => id = value;

    internal void SetName(string value) => name = value;

    internal void SetShape(string value) => shape = value;
}
