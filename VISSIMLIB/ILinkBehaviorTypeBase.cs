namespace VISSIMLIB;

/// <summary>Base of ILinkBehaviorType.</summary>
public interface ILinkBehaviorTypeBase
{
}
