/*
 * Declares a COM-imported interface that extends IVehicleRoutingDecisionStaticBase with one
 * read-only property returning the VehRoutSta container.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("1B6E9097-88AA-467A-9EC9-4D1C83266BA2")]
    [ComImport]
    public interface IVehicleRoutingDecisionStatic : IVehicleRoutingDecisionStaticBase
    {
        /// <summary>
        /// Each read goes through interop and yields a COM interface pointer.
        /// </summary>
        [DispId(1610809344)]
        IVehicleRouteStaticContainer VehRoutSta
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610809344)]
            get;
        }
    }
}
