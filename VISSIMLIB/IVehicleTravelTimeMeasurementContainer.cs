/*
 * Container of travel time measurements with a read-only lookup exposed to COM as ItemByKey; the
 * key is passed as a VARIANT and the matching measurement is returned as an interface pointer.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("80D7B674-803E-4F7B-95F1-B245F54BB081")]
[TypeIdentifier()]
public interface IVehicleTravelTimeMeasurementContainer : IVehicleTravelTimeMeasurementContainerBase
{

	[DispId(1610874880)]
	[IndexerName("ItemByKey")]
	IVehicleTravelTimeMeasurement this[[In] [MarshalAs(UnmanagedType.Struct)] object Key]
	{
		[DispId(1610874880)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

}
