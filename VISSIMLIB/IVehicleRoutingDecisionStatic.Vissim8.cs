/*
 * Adds to a static routing decision a read-only property that returns the container of its static
 * routes as a COM interface pointer.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("0D4D4CED-3CA2-4A20-A2A8-C0E66563B3A4")]
[TypeIdentifier()]
public interface IVehicleRoutingDecisionStatic : IVehicleRoutingDecisionStaticBase
{

	[DispId(1610809344)]
	IVehicleRouteStaticContainer VehRoutSta
	{
		[DispId(1610809344)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

}
