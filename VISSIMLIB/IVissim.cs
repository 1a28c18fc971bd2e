/*
 * COM interface whose methods load and save the network and layout by path and call Exit, whose
 * read-only properties return the net, simulation, evaluation and graphics interfaces, and whose
 * last two methods suspend and resume GUI updates. Each member is implemented by the COM runtime
 * rather than in managed code, and declaration order sets the vtable slots, so members must not be
 * reordered.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("B4773EA4-2374-4579-ACD6-125FA796B836")]
[ComImport]
public interface IVissim : IObjectBase
{
    /// <summary>
    /// Defaults for optional parameters are filled in by the C# compiler at the call site, and bool
    /// parameters are marshaled as VARIANT_BOOL.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610809345)]
    void LoadNet([In] [MarshalAs(UnmanagedType.BStr)] string NetPath = "", [In] bool Additive = false);
    
    [DispId(1610809348)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SaveNet([In] bool NonDefaultOnly = false);
    
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610809349)]
    void SaveNetAs([In] [MarshalAs(UnmanagedType.BStr)] string NetPath = "", [In] bool NonDefaultOnly = false);
    
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610809350)]
    void LoadLayout([In] [MarshalAs(UnmanagedType.BStr)] string LayoutPath = "");

    [DispId(1610809351)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SaveLayout([In] [MarshalAs(UnmanagedType.BStr)] string LayoutPath = "");

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610809355)]
    void Exit();

    /// <summary>
    /// Getters hand back COM interface pointers wrapped as managed objects.
    /// </summary>
    [DispId(1610809356)]
    INet Net
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809356)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    [DispId(1610809357)]
    ISimulation Simulation
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809357)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    [DispId(1610809358)]
    IEvaluation Evaluation
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809358)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    [DispId(1610809359)]
    IGraphics Graphics
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809359)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    [DispId(1610809365)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SuspendUpdateGUI();

    /// <summary>
    /// EnforceRedraw is true when the caller omits it.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610809366)]
    void ResumeUpdateGUI([In] bool EnforceRedraw = true);
}
