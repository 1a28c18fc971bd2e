namespace VISSIMLIB;

/// <summary>Iterator over the objects of a container.</summary>
public interface IIterator
{
}
