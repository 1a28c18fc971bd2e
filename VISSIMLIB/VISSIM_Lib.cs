#pragma warning disable CS1591

namespace VISSIMLIB
{
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The GUID must equal the COM server's interface ID, or the runtime's cast to this interface
    /// fails. TypeIdentifier lets the runtime treat this interface as the same type as any other
    /// declaration with the same GUID, so objects can pass between assemblies that each declare it.
    /// No InterfaceType is given, so the default dual layout applies and calls bind by slot.
    /// Reordering or inserting members would therefore shift which server function each call
    /// reaches.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("F7C83506-39AD-4722-A575-063DF6704968")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ISimulation : VISSIMLIB.ISimulationBase
    {
        /// <summary>
        /// IndexerName gives this indexer the metadata name AttValue, while C# reads it as
        /// sim["name"]. The attribute name travels as a BSTR and the result comes back as a
        /// VARIANT, so its .NET type depends on the attribute and callers must cast or convert it.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("AttValue")]
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        object this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Attribut] {
            // The getter and setter share one DispId because COM addresses a property by a single
            // ID and tells reads from writes by the invoke flag. InternalCall with a Runtime code
            // type means the runtime supplies the call stub.
            [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // The assigned value is boxed into a VARIANT, and the server decides whether its type
            // fits the attribute. Any failing HRESULT it returns is raised as an exception in the
            // caller.
            [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }
        
        /// <summary>
        /// Takes no arguments and returns nothing, so any error shows up only as an exception
        /// mapped from the server's HRESULT.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610874880)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void RunContinuous();
        
        /// <summary>
        /// Its DispId follows RunContinuous's by one. DispIds only need to be unique within one
        /// interface, which is why other interfaces here can reuse these numbers.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610874881)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void RunSingleStep();
        
        /// <summary>
        /// Shares DispId 1610874882 with RemoveSimulationRun on ISimulationRunContainer. That
        /// causes no clash, because each interface resolves its own IDs.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610874882)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Stop();
    }
    
    /// <summary>
    /// Same COM binding rules as ISimulation. This is the collection of simulation runs, which
    /// supports enumeration, counting and removal.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("21282DF2-99E2-42BA-A37D-77109E491245")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ISimulationRunContainer : VISSIMLIB.ISimulationRunContainerBase
    {
        /// <summary>
        /// DispId -4 is the standard COM ID for the new-enumerator member. The custom marshaler
        /// wraps the server's IEnumVARIANT in a .NET IEnumerator, which is what lets foreach walk
        /// the runs.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cust" +
            "omMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// The property-level DispId and the getter's DispId must agree, because both name the same
        /// COM property.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743818)]
        int Count {
            // Read-only. Nothing on this interface adds runs, so the count can only be lowered
            // from here, by RemoveSimulationRun.
            [System.Runtime.InteropServices.DispIdAttribute(1610743818)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// The run is passed as a COM interface pointer, so it must be an object that came from the
        /// server, such as one yielded by GetEnumerator. Removing a run while a foreach over this
        /// container is in progress leaves the enumerator's behaviour up to the server.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610874882)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void RemoveSimulationRun([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] VISSIMLIB.ISimulationRun SimulationRun);
    }
    
    /// <summary>
    /// Exposes only the generic attribute indexer, so every setting of a time distribution is read
    /// and written by attribute name.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("241B013B-7DFD-404C-9642-D1FE334FC1C4")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITimeDistribution : VISSIMLIB.ITimeDistributionBase
    {
        /// <summary>
        /// Same name, DispId 1610743808 and VARIANT marshaling as ISimulation's indexer. Code that
        /// uses attributes can treat these objects alike, with only the attribute names differing.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("AttValue")]
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        object this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Attribut] {
            // The getter returns whatever the VARIANT holds, boxed, so a numeric attribute may
            // come back as an int or a double depending on the server.
            [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // On assignment the runtime converts the boxed .NET value to a VARIANT of the matching
            // type before the call.
            [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }
    }
    
    /// <summary>
    /// A vehicle composition reached here exposes only its collection of relative flows, through
    /// VehCompRelFlows.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("E22962C2-BE03-4166-8891-66E4ABB9932C")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVehicleComposition : VISSIMLIB.IVehicleCompositionBase
    {
        /// <summary>
        /// Returns a live COM container rather than a copy. Reads through it, such as GetAll,
        /// reflect the server's state at the time of each call.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809344)]
        VISSIMLIB.IVehicleCompositionRelativeFlowContainer VehCompRelFlows {
            // Marshaled as an interface pointer, so the caller receives a runtime-callable wrapper
            // around the server's container.
            [System.Runtime.InteropServices.DispIdAttribute(1610809344)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
    
    /// <summary>
    /// The container of relative flows belonging to one vehicle composition, read in bulk through
    /// GetAll.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("93F036C4-A36C-42B2-8964-71FF34F88F67")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVehicleCompositionRelativeFlowContainer : VISSIMLIB.IVehicleCompositionRelativeFlowContainerBase
    {
        /// <summary>
        /// Returns a VARIANT boxed as object, so callers must cast it to the concrete type the
        /// server places in it before indexing into it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743812)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        object GetAll();
    }
    
    /// <summary>
    /// A vehicle collection whose indexer returns a filtered subset instead of a single vehicle.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("5017A600-D9B4-49FB-8127-1775FD568EA3")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVehicleContainer : VISSIMLIB.IVehicleContainerBase
    {
        /// <summary>
        /// IndexerName exposes this indexer as FilteredBy, so C# writes it as vehicles[formula].
        /// The formula string goes to the server as a BSTR, and the server evaluates it. The result
        /// is typed only as ICollectionBase, so anything beyond the base collection members needs a
        /// cast.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("FilteredBy")]
        [System.Runtime.InteropServices.DispIdAttribute(1610743819)]
        VISSIMLIB.ICollectionBase this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Formula] {
            // The indexer has no setter, so filtered views can be obtained but not assigned.
            [System.Runtime.InteropServices.DispIdAttribute(1610743819)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
    
    /// <summary>
    /// Vehicle inputs are configured entirely through named attributes read and written with this
    /// indexer.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("B1391299-7C12-439C-8E70-2D64929F3DBE")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVehicleInput : VISSIMLIB.IVehicleInputBase
    {
        /// <summary>
        /// The attribute name is sent as a BSTR, and an unknown name surfaces as an exception
        /// mapped from the server's error result.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("AttValue")]
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        object this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Attribut] {
            // The value is unwrapped from a VARIANT, so a caller expecting a specific numeric type
            // should convert it rather than unbox it directly.
            [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // Writes go straight to the server object. No managed copy of the attribute is kept,
            // so reading it back queries the server again.
            [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }
    }
    
    /// <summary>
    /// A static route, reached through IVehicleRoutingDecisionStatic.VehRoutSta, whose settings are
    /// handled by named attributes.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("F584CDFD-E208-4667-A555-EF863B6154D0")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVehicleRouteStatic : VISSIMLIB.IVehicleRouteStaticBase
    {
        /// <summary>
        /// Same AttValue name and DispId as the other attribute indexers, so helper code written
        /// against one of these interfaces applies unchanged apart from the type.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("AttValue")]
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        object this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Attribut] {
            // Returns the VARIANT as a boxed object.
            [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // Accepts any boxed value the runtime can turn into a VARIANT. Whether the value suits
            // the attribute is decided by the server.
            [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }
    }
    
    /// <summary>
    /// A static routing decision, which here gives access only to its routes.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("FC11E1B7-BC6A-42FD-82CB-F31C65E95241")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVehicleRoutingDecisionStatic : VISSIMLIB.IVehicleRoutingDecisionStaticBase
    {
        /// <summary>
        /// VehRoutSta returns the route container for this decision. Each route obtained from it is
        /// an IVehicleRouteStatic whose attributes are edited through AttValue.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809344)]
        VISSIMLIB.IVehicleRouteStaticContainer VehRoutSta {
            // Marshaled as an interface pointer, so each read yields a wrapper around the server's
            // container.
            [System.Runtime.InteropServices.DispIdAttribute(1610809344)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
    
    /// <summary>
    /// Vehicle types looked up by key through the ItemByKey indexer.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("15D4826A-DEB3-478E-AB3A-FD12F3D04481")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVehicleTypeContainer : VISSIMLIB.IVehicleTypeContainerBase
    {
        /// <summary>
        /// The key is marshaled as a VARIANT, so any value the runtime can convert, such as an int
        /// or a string, can be passed. Whether a given key type matches is decided by the server.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("ItemByKey")]
        [System.Runtime.InteropServices.DispIdAttribute(1610874880)]
        VISSIMLIB.IVehicleType this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Key] {
            // Read-only lookup that returns an IVehicleType interface pointer, or an exception if
            // the server rejects the key.
            [System.Runtime.InteropServices.DispIdAttribute(1610874880)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
    
    /// <summary>
    /// The root object that programs start from. Its Net, Simulation, Evaluation and Graphics
    /// properties lead to every other interface declared here.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("DC2F6F64-7D88-4ADE-B617-7D96A25F19C6")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVissim : VISSIMLIB.IObjectBase
    {
        /// <summary>
        /// Both parameters are optional. Omitted arguments are filled in with the declared defaults
        /// and sent as a BSTR and a boolean.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809345)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void LoadNet([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string NetPath = "", [System.Runtime.InteropServices.InAttribute()] bool Additive = false);
        
        /// <summary>
        /// Takes only the nonDefaultOnly flag, which defaults to false.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809348)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SaveNet([System.Runtime.InteropServices.InAttribute()] bool nonDefaultOnly = false);
        
        /// <summary>
        /// Has the same optional-parameter pattern as LoadNet, with the flag defaulting to false.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809349)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SaveNetAs([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string NetPath = "", [System.Runtime.InteropServices.InAttribute()] bool nonDefaultOnly = false);
        
        /// <summary>
        /// The layout path is optional and is sent to the server as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809350)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void LoadLayout([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string LayoutPath = "");
        
        /// <summary>
        /// Mirrors LoadLayout with the same optional BSTR path. Both layout methods are separate
        /// from the network file methods above.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809351)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SaveLayout([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string LayoutPath = "");
        
        /// <summary>
        /// Ends the COM server's application. Calls through any wrapper obtained from it afterwards
        /// fail with exceptions.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809355)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Exit();
        
        /// <summary>
        /// Getter for the network object, from which containers such as the vehicle and vehicle
        /// input collections are reached.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809356)]
        VISSIMLIB.INet Net {
            // Each read fetches an interface pointer from the server, so callers that use it often
            // may keep the returned wrapper.
            [System.Runtime.InteropServices.DispIdAttribute(1610809356)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// Leads to the ISimulation declared above, with its run, step and stop methods and its
        /// attribute indexer.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809357)]
        VISSIMLIB.ISimulation Simulation {
            // Marshaled as an interface pointer and wrapped by the runtime.
            [System.Runtime.InteropServices.DispIdAttribute(1610809357)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// Read-only access to the evaluation object, typed as IEvaluation.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809358)]
        VISSIMLIB.IEvaluation Evaluation {
            // Same interface-pointer marshaling as the other root properties.
            [System.Runtime.InteropServices.DispIdAttribute(1610809358)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// Read-only access to the graphics object, typed as IGraphics.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809359)]
        VISSIMLIB.IGraphics Graphics {
            // Marshaled as an interface pointer.
            [System.Runtime.InteropServices.DispIdAttribute(1610809359)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// Takes no arguments. Its counterpart ResumeUpdateGUI is declared with the next DispId.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809366)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SuspendUpdateGUI();
        
        /// <summary>
        /// Unlike the optional flags above, enforceRedraw defaults to true, so calling
        /// ResumeUpdateGUI() with no argument sends true.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809367)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void ResumeUpdateGUI([System.Runtime.InteropServices.InAttribute()] bool enforceRedraw = true);
    }
}
#pragma warning restore CS1591
