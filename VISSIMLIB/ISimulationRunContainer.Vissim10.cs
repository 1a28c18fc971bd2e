/*
 * Declares a COM-imported container interface that adds enumeration, an item count and removal of
 * one ISimulationRun, which is passed to the server as a COM interface pointer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("33AC6549-4925-4669-A5D6-80D55665DE63")]
    [ComImport]
    public interface ISimulationRunContainer : ISimulationRunContainerBase
    {
        /// <summary>
        /// The custom marshaler wraps the COM enumerator returned here as a .NET IEnumerator, which
        /// lets a foreach loop walk the container's items.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        IEnumerator GetEnumerator();

        [DispId(1610743818)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743818)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610874882)]
        void RemoveSimulationRun([MarshalAs(UnmanagedType.Interface), In] ISimulationRun SimulationRun);
    }
}
