/*
 * COM interface for a vehicle composition exposing one read-only property, redeclared with new,
 * that returns its relative-flow container as a COM interface.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("FF07EDFA-015C-41CC-846D-3E7985EF2D6E")]
[ComImport]
public interface IVehicleComposition : IVehicleCompositionBase
{
	[DispId(1610809344)]
	new IVehicleCompositionRelativeFlowContainer VehCompRelFlows
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809344)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}
}
