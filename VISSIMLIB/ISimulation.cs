/*
 * COM interface for a simulation object: an indexer reads and writes attribute values by name, and
 * three methods start continuous running, advance one step or stop, each carried out by the COM
 * object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("70046E18-38B4-4BF6-9B2E-F5E030CA219C")]
[ComImport]
public interface ISimulation : ISimulationBase
{
	/// <summary>
	/// Exposed to COM as AttValue; values cross as VARIANT, so callers must cast what they read.
	/// </summary>
	[IndexerName("AttValue")]
	[DispId(1610743808)]
	object this[[In] [MarshalAs(UnmanagedType.BStr)] string Attribut]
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
