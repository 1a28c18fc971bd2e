using System.Runtime.CompilerServices;

namespace VISSIMLIB;

/// <summary>The link behaviour types.</summary>
public interface ILinkBehaviorTypeContainer
{
    [IndexerName("ItemByKey")]
    ILinkBehaviorType this[object Key] { get; }

    ILinkBehaviorType AddLinkBehaviorType(object Key);
}
