namespace VISSIMLIB;

/// <summary>A data collection measurement.</summary>
public interface IDataCollectionMeasurement
{
}
