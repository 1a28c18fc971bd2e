/*
 * Adds a GetAll call to the relative-flow container; the result comes back as a VARIANT boxed as
 * object, so callers must cast it themselves.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("9751C6F1-7F80-4FBD-93A0-607F6D3B559D")]
[TypeIdentifier()]
public interface IVehicleCompositionRelativeFlowContainer : IVehicleCompositionRelativeFlowContainerBase
{
	[DispId(1610743812)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.Struct)]
	object GetAll();
}
