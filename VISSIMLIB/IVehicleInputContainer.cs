using System.Runtime.CompilerServices;

namespace VISSIMLIB;

/// <summary>The vehicle inputs.</summary>
public interface IVehicleInputContainer
{
    [IndexerName("ItemByKey")]
    IVehicleInput this[object Key] { get; }

    IVehicleInput AddVehicleInput(object Key, ILink Link);
}
