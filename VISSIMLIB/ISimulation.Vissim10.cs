/*
 * Declares a COM-imported interface that extends ISimulationBase with a string-keyed attribute
 * indexer and three parameterless calls. None of these members has a managed body: each call is
 * dispatched to the underlying COM object through the runtime's interop layer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("EA367B62-23A4-46FC-B89E-3441B5870CF7")]
    [ComImport]
    public interface ISimulation : ISimulationBase
    {
        /// <summary>
        /// The attribute name is sent as a BSTR and the value crosses as a VARIANT, so the getter's
        /// object result has to be cast by the caller.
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

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610874880)]
        void RunContinuous();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610874881)]
        void RunSingleStep();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610874882)]
        void Stop();
    }
}
