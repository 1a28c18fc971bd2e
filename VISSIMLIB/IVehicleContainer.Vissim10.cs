/*
 * Declares a COM-imported interface that extends IVehicleContainerBase with a read-only indexer
 * returning a collection for a given formula string.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("EE0A7881-7B8A-43F9-B097-C930C8B291DC")]
    [ComImport]
    public interface IVehicleContainer : IVehicleContainerBase
    {
        /// <summary>
        /// The formula is sent as a BSTR, and the resulting ICollectionBase is a COM interface
        /// obtained from the server on each access.
        /// </summary>
        [DispId(1610743819)]
        [IndexerName("FilteredBy")]
        ICollectionBase this[[MarshalAs(UnmanagedType.BStr), In] string Formula]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610743819)]
            get;
        }
    }
}
