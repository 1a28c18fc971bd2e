/*
 * COM interface for the vehicle collection. It covers enumeration, bulk attribute reads, a count,
 * lookup by key, and adding or removing vehicles. Lookup and add both return IVehicle interface
 * pointers.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("BFA88A82-68D8-41BA-9990-C3AF58AF38D0")]
[TypeIdentifier()]
public interface IVehicleContainer : IVehicleContainerBase
{

	/// <summary>
	/// Dispatch id -4 is the standard COM new-enumerator id, and the custom marshaler wraps the
	/// returned enumerator as a .NET IEnumerator so that foreach works over the container.
	/// </summary>
	[DispId(-4)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	global::System.Collections.IEnumerator GetEnumerator();


	/// <summary>
	/// Both bulk reads return one VARIANT rather than typed values, so the caller unpacks the
	/// result; GetMultipleAttributes also takes its attribute list as a VARIANT.
	/// </summary>
	[DispId(1610743809)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.Struct)]
	object GetMultiAttValues([In] [MarshalAs(UnmanagedType.BStr)] string Attribut);

	[DispId(1610743812)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.Struct)]
	object GetAll();


	[DispId(1610743814)]
	IIterator Iterator
	{
		[DispId(1610743814)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

	[DispId(1610743817)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.Struct)]
	object GetMultipleAttributes([In] [MarshalAs(UnmanagedType.Struct)] object AttrIDs);


	[DispId(1610743818)]
	int Count
	{
		[DispId(1610743818)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		get;
	}


	/// <summary>
	/// Exposed to COM as ItemByKey; the key travels as a VARIANT, so its type is not checked on the
	/// managed side.
	/// </summary>
	[DispId(1610874880)]
	[IndexerName("ItemByKey")]
	IVehicle this[[In] [MarshalAs(UnmanagedType.Struct)] object Key]
	{
		[DispId(1610874880)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

	/// <summary>
	/// Interaction is optional and defaults to true when omitted; the created vehicle is returned
	/// as an IVehicle.
	/// </summary>
	[DispId(1610940418)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IVehicle AddVehicleAtLinkPosition([In] [MarshalAs(UnmanagedType.Struct)] object VehicleType, [In] [MarshalAs(UnmanagedType.Struct)] object Link, [In] int Lane, [In] double Position, [In] double DesiredSpeed, [In] [Optional] [DefaultParameterValue(true)] bool Interaction);

	[DispId(1610940420)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void RemoveVehicle([In] [MarshalAs(UnmanagedType.Struct)] object Vehicle);
}
