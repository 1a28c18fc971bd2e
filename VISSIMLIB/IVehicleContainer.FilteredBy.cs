/*
 * COM interface for a vehicle container: a read-only indexer, named FilteredBy for COM, passes a
 * formula string as BSTR and returns a collection interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("63456A60-F907-4AE7-B14C-DD3F50659687")]
[ComImport]
public interface IVehicleContainer : IVehicleContainerBase
{
    [IndexerName("FilteredBy")]
    [DispId(1610743819)]
    new ICollectionBase this[[In] [MarshalAs(UnmanagedType.BStr)] string Formula] { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743819)] [return: MarshalAs(UnmanagedType.Interface)] get; }
}
