/*
 * Top-level COM interface with file operations for the network and layout, Exit, and read-only
 * access to the net, simulation, evaluation and graphics objects. Every member is an InternalCall
 * through COM, so calls run in the server and failed HRESULTs surface as COM exceptions.
 */
namespace VISSIMLIB;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport()]
[Guid("B177FAB6-9B38-44D3-B9E6-AB40919D570D")]
[TypeIdentifier()]
public interface IVissim : IObjectBase
{
	/// <summary>
	/// Both parameters are optional; omitted arguments take the attribute defaults, and Additive
	/// defaults to false.
	/// </summary>
	[DispId(1610809345)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void LoadNet([In] [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string NetPath, [In] [Optional] [DefaultParameterValue(false)] bool Additive);

	[DispId(1610809348)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SaveNet();

	[DispId(1610809349)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SaveNetAs([In] [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string NetPath);

	[DispId(1610809350)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void LoadLayout([In] [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string LayoutPath);

	[DispId(1610809351)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SaveLayout([In] [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string LayoutPath);

	[DispId(1610809354)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void Exit();

	[DispId(1610809355)]
	INet Net
	{
		[DispId(1610809355)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

	[DispId(1610809356)]
	ISimulation Simulation
	{
		[DispId(1610809356)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

	[DispId(1610809357)]
	IEvaluation Evaluation
	{
		[DispId(1610809357)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

	[DispId(1610809358)]
	IGraphics Graphics
	{
		[DispId(1610809358)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

	/// <summary>
	/// Nothing in this interface pairs this call with ResumeUpdateGUI, so the caller makes the
	/// matching resume call itself, for example in a finally block.
	/// </summary>
	[DispId(1610809365)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void SuspendUpdateGUI();

	/// <summary>
	/// enforceRedraw is optional and defaults to false when omitted.
	/// </summary>
	[DispId(1610809366)]
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ResumeUpdateGUI([In] [Optional] [DefaultParameterValue(false)] bool enforceRedraw);
}
