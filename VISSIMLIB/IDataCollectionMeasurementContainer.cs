using System;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	// Summary: A collection of DataCollectionMeasurement objects. 

	[ComImport]
	[Guid("733951E0-5DEF-4842-B6DF-AD617FF2368B")]
	[TypeIdentifier]
	public interface IDataCollectionMeasurementContainer : IDataCollectionMeasurementContainerBase
	{
		/// <summary>
		/// Adds a data collection measurement. The data collection measurement is fundamental to 
		/// later being able to evaluate the data to compare a simulation with the actual counted data. 
		/// </summary>

		[DispId(0x60040002)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IDataCollectionMeasurement AddDataCollectionMeasurement([MarshalAs(UnmanagedType.Struct), In] object Key);
	}
}
