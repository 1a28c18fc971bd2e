namespace VISSIMLIB;

/// <summary>Base of ILink.</summary>
public interface ILinkBase
{
}
