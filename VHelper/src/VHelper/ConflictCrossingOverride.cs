/*
 * Holds a conflict area ID, two link IDs and a geometry signature string.
 */
namespace VHelper;

public sealed class ConflictCrossingOverride
{
    public long ConflictAreaID { get; set; }
    public long LinkA { get; set; }
    public long LinkB { get; set; }
    public string GeometrySignature { get; set; }
}
