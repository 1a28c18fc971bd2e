namespace VISSIMLIB;

/// <summary>Base of IDataCollectionPointContainer.</summary>
public interface IDataCollectionPointContainerBase
{
}
