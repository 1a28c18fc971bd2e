using System.Runtime.CompilerServices;

namespace VISSIMLIB;

/// <summary>The static vehicle routing decisions.</summary>
public interface IVehicleRoutingDecisionStaticContainer
{
    [IndexerName("ItemByKey")]
    IVehicleRoutingDecisionStatic this[object Key] { get; }

    IVehicleRoutingDecisionStatic AddVehicleRoutingDecisionStatic(object Key, ILink Link, double Pos);
}
