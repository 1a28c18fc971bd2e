/*
 * COM interface whose only redeclared method, GetAll, returns a VARIANT as a plain object, so
 * callers must cast the result themselves.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("D58C88BD-D7DB-463C-9F20-B437F5C64DB6")]
[ComImport]
public interface IVehicleCompositionRelativeFlowContainer : IVehicleCompositionRelativeFlowContainerBase
{
	[DispId(1610743812)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.Struct)]
	new object GetAll();
}
