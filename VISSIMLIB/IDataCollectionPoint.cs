namespace VISSIMLIB;

/// <summary>A data collection point on a lane.</summary>
public interface IDataCollectionPoint
{
}
