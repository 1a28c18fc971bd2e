/*
 * COM interface for one vehicle: read and write its attributes by name, get the lane it is on, and
 * move it to a position on a link.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("D3BDC864-633D-4CF8-8916-202C05C69756")]
[TypeIdentifier()]
public interface IVehicle : IVehicleBase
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


	[DispId(1610809344)]
	ILane Lane
	{
		[DispId(1610809344)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

	/// <summary>
	/// Link is marshalled as a VARIANT, so any object can be passed here and its handling is left
	/// to the COM server.
	/// </summary>
	[DispId(1610874880)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void MoveToLinkPosition([In] [MarshalAs(UnmanagedType.Struct)] object Link, [In] int Lane, [In] double Position);
}
