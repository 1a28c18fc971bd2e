/*
 * Declares the COM interfaces through which .NET code drives a traffic simulation server. IVissim
 * is the root: from it the network, simulation, evaluation and graphics objects are reached, and
 * containers such as the vehicle, vehicle type and simulation run containers expose their items by
 * key, by filter formula or by enumeration. Most objects read and write their data through a
 * string-keyed AttValue indexer that carries values as COM VARIANTs. Every interface is ComImport
 * with TypeIdentifier, so it is matched to the server's type by its GUID. Calls reach the server
 * through the DispId on each member.
 */
namespace VISSIMLIB
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier makes this locally declared interface type-equivalent to any other
    /// declaration with the same GUID, so the GUID must stay exactly as the server defines it.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("632A8421-6750-4165-AF4E-41B498B8BA11")]
    public interface ITimeDistribution : ITimeDistributionBase
    {
        /// <summary>
        /// The attribute name is sent as a BSTR and the value travels as a VARIANT, surfaced here
        /// as object. IndexerName makes the indexer appear as AttValue, and get and set share the
        /// property's DispId so the server sees a single property.
        /// </summary>
        [IndexerName("AttValue"), DispId(0x60020000)]
        object this[[In, MarshalAs(UnmanagedType.BStr)] string Attribut]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [ComImport, TypeIdentifier, Guid("EDC67EC5-DEDB-4F3A-8EB9-BA2E757421F0")]
    public interface IVehicleInput : IVehicleInputBase
    {
        /// <summary>
        /// Same AttValue pattern as on ITimeDistribution; callers cast the returned object to the
        /// attribute's actual type themselves.
        /// </summary>
        [IndexerName("AttValue"), DispId(0x60020000)]
        object this[[In, MarshalAs(UnmanagedType.BStr)] string Attribut]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [ComImport, TypeIdentifier, Guid("F7D374CB-67E4-42FD-AC8D-DD4B64040A03")]
    public interface IVehicleComposition : IVehicleCompositionBase
    {
        /// <summary>
        /// Returns the relative-flow container that belongs to this vehicle composition, marshalled
        /// as a COM interface pointer.
        /// </summary>
        [DispId(0x60030000)]
        IVehicleCompositionRelativeFlowContainer VehCompRelFlows
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030000)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, TypeIdentifier, Guid("E669BAC1-7A2C-4CA8-9495-25F5A4298388")]
    public interface IVehicleCompositionRelativeFlowContainer : IVehicleCompositionRelativeFlowContainerBase
    {
        /// <summary>
        /// Returns every item in one VARIANT. The signature types it only as object, so callers
        /// inspect and cast the result at run time.
        /// </summary>
        [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetAll();
    }

    [ComImport, Guid("E1EF0A71-97D4-4321-A8AF-5953ADE1E6C3"), TypeIdentifier]
    public interface IVehicleContainer : IVehicleContainerBase
    {
        /// <summary>
        /// The string goes to the server as a filter formula. The result comes back as the generic
        /// ICollectionBase rather than a vehicle-specific container.
        /// </summary>
        [IndexerName("FilteredBy"), DispId(0x6002000B)]
        ICollectionBase this[[In, MarshalAs(UnmanagedType.BStr)] string Formula]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000B)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier, ComImport, Guid("B12B5966-230B-402D-91B7-77D6598D0EB9")]
    public interface IVehicleRouteStatic : IVehicleRouteStaticBase
    {
        /// <summary>
        /// Attribute access for a static route. It reuses DispId 0x60020000 like the other AttValue
        /// indexers, which is valid because each sits in its own interface.
        /// </summary>
        [IndexerName("AttValue"), DispId(0x60020000)]
        object this[[In, MarshalAs(UnmanagedType.BStr)] string Attribut]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    [ComImport, Guid("5389A58C-D924-4705-B0D7-D18A7F86E498"), TypeIdentifier]
    public interface IVehicleRoutingDecisionStatic : IVehicleRoutingDecisionStaticBase
    {
        /// <summary>
        /// Gives the container of static routes that belong to this routing decision.
        /// </summary>
        [DispId(0x60030000)]
        IVehicleRouteStaticContainer VehRoutSta
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030000)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, TypeIdentifier, Guid("CAC136CB-418D-4FC8-8832-84B19195D45E")]
    public interface IVehicleTypeContainer : IVehicleTypeContainerBase
    {
        /// <summary>
        /// Looks up a vehicle type by key. The key is marshalled as a VARIANT, so it is passed as
        /// object and its type is not checked on the .NET side.
        /// </summary>
        [IndexerName("ItemByKey"), DispId(0x60040000)]
        IVehicleType this[[In, MarshalAs(UnmanagedType.Struct)] object Key]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60040000)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Root object of the server, from which every other interface in this file is reached.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("226EAA5E-B399-4D27-8D90-3B4D7EA9358E")]
    public interface IVissim : IObjectBase
    {
        /// <summary>
        /// Both parameters have defaults, so LoadNet() can be called with no arguments. Additive is
        /// passed as a plain bool.
        /// </summary>
        [DispId(0x60030001), MethodImpl(MethodImplOptions.InternalCall)]
        void LoadNet([In, MarshalAs(UnmanagedType.BStr)] string NetPath = "", [In] bool Additive = false);
        [DispId(0x60030004), MethodImpl(MethodImplOptions.InternalCall)]
        void SaveNet();
        [DispId(0x60030005), MethodImpl(MethodImplOptions.InternalCall)]
        void SaveNetAs([In, MarshalAs(UnmanagedType.BStr)] string NetPath = "");
        [DispId(0x60030006), MethodImpl(MethodImplOptions.InternalCall)]
        void LoadLayout([In, MarshalAs(UnmanagedType.BStr)] string LayoutPath = "");
        [DispId(0x60030007), MethodImpl(MethodImplOptions.InternalCall)]
        void SaveLayout([In, MarshalAs(UnmanagedType.BStr)] string LayoutPath = "");
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000A)]
        void Exit();
        [DispId(0x6003000B)]
        INet Net
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000B)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(0x6003000C)]
        ISimulation Simulation
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000C)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(0x6003000D)]
        IEvaluation Evaluation
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000D)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(0x6003000E)]
        IGraphics Graphics
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000E)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// SuspendUpdateGUI and ResumeUpdateGUI are separate COM calls, and nothing on this
        /// interface ties one to the other.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030015)]
        void SuspendUpdateGUI();
        /// <summary>
        /// enforceRedraw defaults to false when omitted.
        /// </summary>
        [DispId(0x60030016), MethodImpl(MethodImplOptions.InternalCall)]
        void ResumeUpdateGUI([In] bool enforceRedraw = false);
    }

    [ComImport, Guid("937CCB05-E686-4BB7-8E56-E4AF58131867"), TypeIdentifier]
    public interface ISimulationRunContainer : ISimulationRunContainerBase
    {
        /// <summary>
        /// DispId -4 is the standard COM DISPID_NEWENUM. The custom marshaler wraps the server's
        /// IEnumVARIANT as an IEnumerator, which lets foreach walk the simulation runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        IEnumerator GetEnumerator();
        /// <summary>
        /// Count has no MarshalAs attribute, so the default mapping of a 32-bit COM long to int
        /// applies.
        /// </summary>
        [DispId(0x6002000A)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000A)]
            get;
        }
        /// <summary>
        /// The run to remove is passed to the server as a COM interface pointer.
        /// </summary>
        [DispId(0x60040002), MethodImpl(MethodImplOptions.InternalCall)]
        void RemoveSimulationRun([MarshalAs(UnmanagedType.Interface), In] ISimulationRun SimulationRun);
    }
}
