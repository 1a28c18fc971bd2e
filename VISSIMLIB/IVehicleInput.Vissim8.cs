/*
 * COM interface for a vehicle input that adds only a string-keyed attribute indexer, exposed to
 * COM as AttValue; reads return a VARIANT and writes take one, so values are untyped object on the
 * managed side.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("11DF7785-826E-4D2B-9709-5024181823B0")]
[TypeIdentifier()]
public interface IVehicleInput : IVehicleInputBase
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
