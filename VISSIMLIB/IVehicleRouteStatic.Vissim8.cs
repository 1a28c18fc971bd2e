/*
 * Gives a static vehicle route a read-write attribute indexer named AttValue for COM; the
 * attribute name is passed as a BSTR and the value as a VARIANT boxed as object.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("94471A59-83C4-41F5-A899-BBF7CA247020")]
[TypeIdentifier()]
public interface IVehicleRouteStatic : IVehicleRouteStaticBase
{

	[DispId(1610743808)]
	[IndexerName("AttValue")]
	object this[[In] [MarshalAs(UnmanagedType.BStr)] string Attribut]
	{
		[DispId(1610743808)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		get;
		[DispId(1610743808)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		[param: MarshalAs(UnmanagedType.Struct)]
		set;
	}

}
