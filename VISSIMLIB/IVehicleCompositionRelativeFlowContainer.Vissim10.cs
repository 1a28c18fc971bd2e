/*
 * Declares a COM-imported interface that extends IVehicleCompositionRelativeFlowContainerBase with
 * a single bulk-read method.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("81848099-0F2C-416B-9FD4-B97B762DDE61")]
    [ComImport]
    public interface IVehicleCompositionRelativeFlowContainer : IVehicleCompositionRelativeFlowContainerBase
    {
        /// <summary>
        /// The result crosses as one VARIANT boxed as object, so callers must inspect or cast it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(1610743812)]
        object GetAll();
    }
}
