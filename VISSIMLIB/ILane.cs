namespace VISSIMLIB;

/// <summary>A lane of a link.</summary>
public interface ILane
{
}
