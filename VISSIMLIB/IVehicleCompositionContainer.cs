using System.Runtime.CompilerServices;

namespace VISSIMLIB;

/// <summary>The vehicle compositions.</summary>
public interface IVehicleCompositionContainer
{
    [IndexerName("ItemByKey")]
    IVehicleComposition this[object Key] { get; }

    IVehicleComposition AddVehicleComposition(object Key);
}
