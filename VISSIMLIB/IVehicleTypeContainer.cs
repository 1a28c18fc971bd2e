/*
 * COM interface for a vehicle type container: a read-only indexer, named ItemByKey for COM, passes
 * any key as a VARIANT and returns a vehicle type interface.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("570B6127-C76F-42CE-8094-335286CAFB24")]
[ComImport]
public interface IVehicleTypeContainer : IVehicleTypeContainerBase
{
	[IndexerName("ItemByKey")]
	[DispId(1610874880)]
	new IVehicleType this[[In] [MarshalAs(UnmanagedType.Struct)] object Key]
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610874880)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}
}
