/*
 * Declares the top-level COM-imported interface, extending IObjectBase with file load and save
 * calls, an exit call, GUI update suspension and accessors for the Net, Simulation, Evaluation and
 * Graphics interfaces. Each member is dispatched through interop to the COM server. Paths cross as
 * BSTR strings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    [TypeIdentifier]
    [Guid("D6D80DE3-6E52-450F-86B5-B5C1129AA293")]
    [ComImport]
    public interface IVissim : IObjectBase
    {
        /// <summary>
        /// Both parameters are optional, so C# supplies the declared defaults at the call site when
        /// they are omitted; Additive is passed as a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809345)]
        void LoadNet([MarshalAs(UnmanagedType.BStr), In] string NetPath = "", [In] bool Additive = false);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809348)]
        void SaveNet();

        /// <summary>
        /// Like the other path-taking members, the default string is inserted by the caller's code
        /// when the argument is left out, and the server decides how to handle it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809349)]
        void SaveNetAs([MarshalAs(UnmanagedType.BStr), In] string NetPath = "");
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809350)]
        void LoadLayout([MarshalAs(UnmanagedType.BStr), In] string LayoutPath = "");
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809351)]
        void SaveLayout([MarshalAs(UnmanagedType.BStr), In] string LayoutPath = "");
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809354)]
        void Exit();

        /// <summary>
        /// This property and the three that follow each return a COM interface pointer fetched
        /// through interop on every read, so callers that use one repeatedly can keep the returned
        /// reference.
        /// </summary>
        [DispId(1610809355)]
        INet Net
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610809355)]
            get;
        }

        [DispId(1610809356)]
        ISimulation Simulation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610809356)]
            get;
        }

        [DispId(1610809357)]
        IEvaluation Evaluation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610809357)]
            get;
        }

        [DispId(1610809358)]
        IGraphics Graphics
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610809358)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809365)]
        void SuspendUpdateGUI();
        /// <summary>
        /// When enforceRedraw is omitted, false is passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809366)]
        void ResumeUpdateGUI([In] bool enforceRedraw = false);
    }
}
