/*
 * Declares a COM-imported interface that extends IVehicleCompositionBase with one read-only
 * property exposing its relative-flow container as a COM interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("191A738C-86B8-4468-9419-C4A035B70289")]
    [ComImport]
    public interface IVehicleComposition : IVehicleCompositionBase
    {
        /// <summary>
        /// Each read goes through interop and yields an interface pointer, not a managed copy.
        /// </summary>
        [DispId(1610809344)]
        IVehicleCompositionRelativeFlowContainer VehCompRelFlows
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610809344)]
            get;
        }
    }
}
