/*
 * Declares managed views of COM interfaces so .NET code can drive a COM server's object model.
 * IVissim is the entry point: its Net, Simulation, Evaluation and Graphics properties return
 * further interface pointers, and the container and item interfaces below expose counts,
 * enumeration, removal, keyed lookup, filtering and attribute access by name. None of these
 * members has a C# body; the runtime's COM interop layer forwards each call to the underlying COM
 * object, and DispId serves late-bound callers. Each member marked new redeclares a base-interface
 * member on the derived interface.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
    /// <summary>
    /// TypeIdentifier makes the runtime match this interface by its Guid, so copies embedded in
    /// other assemblies count as the same type. Casting a COM object to it queries the server for
    /// this Guid and throws InvalidCastException if the server lacks it.
    /// </summary>
    [TypeIdentifier]
    [Guid("fb1dbd33-ba59-43bc-aa04-189435d3d1ee")]
    [ComImport]
    public interface IVissim : IObjectBase
    {
        /// <summary>
        /// C# fills in optional defaults at the call site, so LoadNet() sends an empty BSTR and
        /// false. What the server does with an empty path is decided on its side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809345)]
        void LoadNet([In][MarshalAs(UnmanagedType.BStr)] string NetPath = "", [In] bool Additive = false);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809348)]
        void SaveNet([In] bool NonDefaultOnly = false);

        /// <summary>
        /// Unlike SaveNet, this takes a target path, marshaled as a BSTR with the same empty-string
        /// default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809349)]
        void SaveNetAs([In][MarshalAs(UnmanagedType.BStr)] string NetPath = "", [In] bool NonDefaultOnly = false);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809350)]
        void LoadLayout([In][MarshalAs(UnmanagedType.BStr)] string LayoutPath = "");

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809351)]
        void SaveLayout([In][MarshalAs(UnmanagedType.BStr)] string LayoutPath = "");

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809355)]
        void Exit();

        /// <summary>
        /// Each read makes a COM call that returns an interface pointer wrapped in a runtime
        /// callable wrapper. Nothing here caches the result.
        /// </summary>
        [DispId(1610809356)]
        INet Net { [MethodImpl(MethodImplOptions.InternalCall)][DispId(1610809356)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(1610809357)]
        ISimulation Simulation { [MethodImpl(MethodImplOptions.InternalCall)][DispId(1610809357)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(1610809358)]
        IEvaluation Evaluation { [MethodImpl(MethodImplOptions.InternalCall)][DispId(1610809358)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(1610809359)]
        IGraphics Graphics { [MethodImpl(MethodImplOptions.InternalCall)][DispId(1610809359)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809365)]
        void SuspendUpdateGUI();

        /// <summary>
        /// EnforceRedraw defaults to true, so ResumeUpdateGUI() with no argument passes true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809366)]
        void ResumeUpdateGUI([In] bool EnforceRedraw = true);
    }

    [TypeIdentifier]
    [Guid("730c238e-7c50-41b6-83b4-0623a2103c6b")]
    [ComImport]
    public interface ISimulationRunContainer : ISimulationRunContainerBase
    {
        /// <summary>
        /// DispId -4 is the standard COM new-enumerator id. The custom marshaler wraps the server's
        /// IEnumVARIANT in an IEnumerator, which is what lets foreach walk the container.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// Redeclared with new so the member belongs to this interface as well as the base one.
        /// Each read asks the server again.
        /// </summary>
        [DispId(1610743818)]
        new int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743818)]
            get;
        }

        /// <summary>
        /// The run must be a COM object the server recognizes; the wrapper's interface pointer is
        /// passed through as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610874882)]
        void RemoveSimulationRun([In][MarshalAs(UnmanagedType.Interface)] ISimulationRun SimulationRun);
    }

    [TypeIdentifier]
    [Guid("e7dc85e6-1c9c-481e-8e9f-91eff97ff88f")]
    [ComImport]
    public interface ITimeDistribution : ITimeDistributionBase
    {
        /// <summary>
        /// IndexerName makes obj["Name"] compile to the AttValue accessors. Struct marshals values
        /// as VARIANTs, so obj["X"] = 5 sends an integer VARIANT and reads return whatever type the
        /// server puts in the VARIANT.
        /// </summary>
        [DispId(1610743808)]
        [IndexerName("AttValue")]
        new object this[[In][MarshalAs(UnmanagedType.BStr)] string Attribut]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [TypeIdentifier]
    [Guid("01ee9f71-04d8-4205-a478-933c063172ef")]
    [ComImport]
    public interface IVehicleComposition : IVehicleCompositionBase
    {
        /// <summary>
        /// Returns a container interface pointer rather than a value, so changes go through that
        /// container's own members.
        /// </summary>
        [DispId(1610809344)]
        new IVehicleCompositionRelativeFlowContainer VehCompRelFlows
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809344)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier]
    [Guid("a4244a2a-bf06-4917-b108-4f30513dcce7")]
    [ComImport]
    public interface IVehicleCompositionRelativeFlowContainer : IVehicleCompositionRelativeFlowContainerBase
    {
        /// <summary>
        /// The result comes back as a VARIANT mapped to object. If the server returns a SAFEARRAY,
        /// it arrives as a managed array that the caller must cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743812)]
        [return: MarshalAs(UnmanagedType.Struct)]
        new object GetAll();
    }

    [TypeIdentifier]
    [Guid("40d437c1-20d1-497e-bbc4-f6a911814fb7")]
    [ComImport]
    public interface IVehicleContainer : IVehicleContainerBase
    {
        /// <summary>
        /// IndexerName turns the C# indexer into the FilteredBy accessor: vehicles["expr"] sends
        /// the formula string as a BSTR and gets back a collection interface. The server, not this
        /// code, interprets the formula.
        /// </summary>
        [DispId(1610743819)]
        [IndexerName("FilteredBy")]
        new ICollectionBase this[[In][MarshalAs(UnmanagedType.BStr)] string Formula]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743819)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier]
    [Guid("18e69945-7639-4da0-bbd5-01497d9ad822")]
    [ComImport]
    public interface IVehicleInput : IVehicleInputBase
    {
        /// <summary>
        /// Same attribute-by-name pattern as ITimeDistribution; values cross as VARIANTs in both
        /// directions.
        /// </summary>
        [DispId(1610743808)]
        [IndexerName("AttValue")]
        new object this[[In][MarshalAs(UnmanagedType.BStr)] string Attribut]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [TypeIdentifier]
    [Guid("519defa0-28c5-41c2-bc08-10d5175c0534")]
    [ComImport]
    public interface IVehicleRouteStatic : IVehicleRouteStaticBase
    {
        [DispId(1610743808)]
        [IndexerName("AttValue")]
        new object this[[In][MarshalAs(UnmanagedType.BStr)] string Attribut]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [TypeIdentifier]
    [Guid("2fd6d926-31fb-4610-a90c-b09a9e30c6c6")]
    [ComImport]
    public interface IVehicleRoutingDecisionStatic : IVehicleRoutingDecisionStaticBase
    {
        [DispId(1610809344)]
        new IVehicleRouteStaticContainer VehRoutSta
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809344)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier]
    [Guid("4523ae2a-ea0d-477c-b121-67a158937f2b")]
    [ComImport]
    public interface IVehicleTypeContainer : IVehicleTypeContainerBase
    {
        /// <summary>
        /// The key is marshaled as a VARIANT, so types[100] sends an integer and types["100"] sends
        /// a string. Which of the two the server accepts is up to the server.
        /// </summary>
        [DispId(1610874880)]
        [IndexerName("ItemByKey")]
        new IVehicleType this[[In][MarshalAs(UnmanagedType.Struct)] object Key]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874880)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
