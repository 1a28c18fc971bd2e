namespace VISSIMLIB;

/// <summary>Base of IDrivingBehavior.</summary>
public interface IDrivingBehaviorBase
{
}
