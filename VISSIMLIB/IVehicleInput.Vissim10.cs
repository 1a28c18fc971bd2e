/*
 * Declares a COM-imported interface that extends IVehicleInputBase with one read-write attribute
 * indexer dispatched to the COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("6B6E2447-CD06-476D-8597-595B5ABC1FA5")]
    [ComImport]
    public interface IVehicleInput : IVehicleInputBase
    {
        /// <summary>
        /// Names cross as BSTR and values as VARIANT, so reads return object that the caller must
        /// cast to the expected type.
        /// </summary>
        [DispId(1610743808)]
        [IndexerName("AttValue")]
        object this[[MarshalAs(UnmanagedType.BStr), In] string Attribut]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(1610743808)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }
}
