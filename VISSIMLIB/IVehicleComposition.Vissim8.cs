/*
 * Extends the base composition interface with one read-only property that returns the container of
 * its relative flows as a COM interface pointer.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("A3901E3E-4657-42CD-A8DB-F4038FD2FBC4")]
[TypeIdentifier()]
public interface IVehicleComposition : IVehicleCompositionBase
{
	[DispId(1610809344)]
	IVehicleCompositionRelativeFlowContainer VehCompRelFlows
	{
		[DispId(1610809344)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}
}
