namespace VISSIMLIB;

/// <summary>Base of every object of the simulator's object model.</summary>
public interface IObjectBase
{
}
