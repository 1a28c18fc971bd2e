/*
 * COM interface for a container of simulation runs that redeclares enumeration, count and removal
 * with new so they are reachable through this interface's own vtable.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("FFF1B8A2-0806-45C1-8383-060B03B08EB9")]
[ComImport]
public interface ISimulationRunContainer : ISimulationRunContainerBase
{
	/// <summary>
	/// Dispatch id -4 marks the COM enumerator; the custom marshaler wraps the returned
	/// IEnumVARIANT so foreach works on it.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(-4)]
	[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	new IEnumerator GetEnumerator();

	[DispId(1610743818)]
	new int Count
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743818)]
		get;
	}

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1610874882)]
	new void RemoveSimulationRun([In] [MarshalAs(UnmanagedType.Interface)] ISimulationRun SimulationRun);
}
