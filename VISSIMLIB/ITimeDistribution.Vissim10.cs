/*
 * Declares a COM-imported interface that extends ITimeDistributionBase with one read-write
 * attribute indexer whose calls go straight to the COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("9C013E81-0AC3-4AAA-B4B3-05C072A910D5")]
    [ComImport]
    public interface ITimeDistribution : ITimeDistributionBase
    {
        /// <summary>
        /// The name crosses as a BSTR and the value as a VARIANT, so reads return object and need a
        /// cast.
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
