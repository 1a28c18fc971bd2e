/*
 * COM interface for a time distribution that redeclares only the by-name attribute indexer from
 * its base, hiding the inherited one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB;

[TypeIdentifier]
[Guid("40B8E8D1-0596-4B37-8AF1-437C1B9DBC4F")]
[ComImport]
public interface ITimeDistribution : ITimeDistributionBase
{
	[IndexerName("AttValue")]
	[DispId(1610743808)]
	new object this[[In] [MarshalAs(UnmanagedType.BStr)] string Attribut]
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		[return: MarshalAs(UnmanagedType.Struct)]
		get;
		// The setter converts the given object to a VARIANT before the call.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		[param: In]
		[param: MarshalAs(UnmanagedType.Struct)]
		set;
	}
}
