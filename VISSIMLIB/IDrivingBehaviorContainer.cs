using System.Runtime.CompilerServices;

namespace VISSIMLIB;

/// <summary>The driving behaviours.</summary>
public interface IDrivingBehaviorContainer
{
    [IndexerName("ItemByKey")]
    IDrivingBehavior this[object Key] { get; }

    IDrivingBehavior AddDrivingBehavior(object Key);
}
