namespace VISSIMLIB;

/// <summary>Base of ILaneContainer.</summary>
public interface ILaneContainerBase
{
}
