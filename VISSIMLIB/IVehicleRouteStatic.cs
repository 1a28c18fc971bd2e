/*
 * COM interface for a static vehicle route; its only member is the attribute indexer, redeclared
 * with new and named AttValue for COM.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("443215A3-B2D2-4961-8F03-9CE7B82DD513")]
[ComImport]
public interface IVehicleRouteStatic : IVehicleRouteStaticBase
{
	[IndexerName("AttValue")]
	[DispId(1610743808)]
	new object this[[In] [MarshalAs(UnmanagedType.BStr)] string Attribut]
	{
		// Returns a VARIANT boxed as object.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		[return: MarshalAs(UnmanagedType.Struct)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		[param: In]
		[param: MarshalAs(UnmanagedType.Struct)]
		set;
	}
}
