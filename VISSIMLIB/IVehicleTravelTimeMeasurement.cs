/*
 * COM interface for one travel time measurement, exposing a string-keyed attribute indexer under
 * the COM name AttValue; the getter returns a VARIANT and the setter takes one, so callers convert
 * values themselves.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("0BC6E594-E01C-4C16-B8DD-AA1CBDBEB4A4")]
[TypeIdentifier()]
public interface IVehicleTravelTimeMeasurement : IVehicleTravelTimeMeasurementBase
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
