using System.Runtime.CompilerServices;

namespace VISSIMLIB;

/// <summary>The share of one vehicle type in a vehicle composition.</summary>
public interface IVehicleCompositionRelativeFlow
{
    [IndexerName("AttValue")]
    object this[string Attribut] { get; set; }
}
