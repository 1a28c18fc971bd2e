/*
 * Holds one vehicle as a class name plus six settable text attributes, with no checks on any
 * value.
 */
using System.Diagnostics.CodeAnalysis;

public sealed partial class VehicleRecord
{
    public string VehClass { get; set; }
    public string Attribute1 { get; set; }
    public string Attribute2 { get; set; }
    public string Attribute3 { get; set; }
    public string Attribute4 { get; set; }
    public string Attribute5 { get; set; }
    public string Attribute6 { get; set; }
}
