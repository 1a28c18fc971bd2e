/// <summary>
/// Wraps a single long ID in a mutable reference type.
/// </summary>
public sealed class RecordKey
{
    public long ID { get; set; }
}
