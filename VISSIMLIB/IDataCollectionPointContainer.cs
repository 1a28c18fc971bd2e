using System;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	// Summary: A collection of data collection points. 

	[ComImport]
	[Guid("EA5E786E-442B-4E93-A011-67B06A085FA0")]
	[TypeIdentifier]
	public interface IDataCollectionPointContainer : IDataCollectionPointContainerBase
	{
		/// <summary>
		/// Add a new data collection point at the given position on a particular lane.
		/// </summary>

		[DispId(0x60040002)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IDataCollectionPoint AddDataCollectionPoint([MarshalAs(UnmanagedType.Struct), In] object Key, [MarshalAs(UnmanagedType.Interface), In] ILane Lane, [In] double Pos);
	}
}
