/*
 * Declares a COM-imported interface that extends IVehicleRouteStaticBase with one read-write
 * attribute indexer dispatched to the COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("CE40C439-7F5A-4E31-9E7B-62C01E56A3CA")]
    [ComImport]
    public interface IVehicleRouteStatic : IVehicleRouteStaticBase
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
