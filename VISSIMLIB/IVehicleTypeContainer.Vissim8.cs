/*
 * Adds a keyed lookup, named ItemByKey for COM, to the vehicle type container; any object may be
 * passed as the key, since it travels as a VARIANT.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("20147CEC-1401-4090-9D9F-17705AC43718")]
[TypeIdentifier()]
public interface IVehicleTypeContainer : IVehicleTypeContainerBase
{

	[DispId(1610874880)]
	[IndexerName("ItemByKey")]
	IVehicleType this[[In] [MarshalAs(UnmanagedType.Struct)] object Key]
	{
		[DispId(1610874880)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

}
