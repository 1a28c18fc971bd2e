/*
 * COM interface for a vehicle input that redeclares the by-name attribute indexer from its base so
 * it is reachable through this interface.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("EC48DB9C-FF14-4001-B004-98ACB1943474")]
[ComImport]
public interface IVehicleInput : IVehicleInputBase
{
	/// <summary>
	/// Values cross as VARIANT; callers cast what they read.
	/// </summary>
	[IndexerName("AttValue")]
	[DispId(1610743808)]
	new object this[[In] [MarshalAs(UnmanagedType.BStr)] string Attribut]
	{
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
