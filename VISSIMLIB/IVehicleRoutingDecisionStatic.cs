/*
 * COM interface for a static routing decision exposing one read-only property, redeclared with
 * new, that returns its container of static routes as a COM interface.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("0B74C418-110A-4017-A143-97B227196A15")]
[ComImport]
public interface IVehicleRoutingDecisionStatic : IVehicleRoutingDecisionStaticBase
{
	[DispId(1610809344)]
	new IVehicleRouteStaticContainer VehRoutSta
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809344)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}
}
