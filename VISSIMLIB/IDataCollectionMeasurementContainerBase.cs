namespace VISSIMLIB;

/// <summary>Base of IDataCollectionMeasurementContainer.</summary>
public interface IDataCollectionMeasurementContainerBase
{
}
