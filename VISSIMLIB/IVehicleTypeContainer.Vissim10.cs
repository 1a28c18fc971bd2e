/*
 * Declares a COM-imported interface that extends IVehicleTypeContainerBase with a read-only
 * indexer looking up one IVehicleType by key.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("E9CB8CB6-F1B9-4AE6-8BB0-FCC58FFCFB6F")]
    [ComImport]
    public interface IVehicleTypeContainer : IVehicleTypeContainerBase
    {
        /// <summary>
        /// The key is passed as a VARIANT, so the managed type of the argument decides which
        /// variant type the server receives.
        /// </summary>
        [DispId(1610874880)]
        [IndexerName("ItemByKey")]
        IVehicleType this[[MarshalAs(UnmanagedType.Struct), In] object Key]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610874880)]
            get;
        }
    }
}
