using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	// Summary: A link (such as the road itself).

	[ComImport]
	[Guid("4B662BFD-47AD-42BE-B66E-5F86E3622190")]
	[TypeIdentifier]
	public interface ILink : ILinkBase
	{
		/// <summary>
		/// Gets or sets an attribute of the link.
		/// </summary>
		///
		/// <value>The value of the attribute of the link.</value>

		[IndexerName("AttValue")]
		[DispId(0x60020000)]
		object this[[In, MarshalAs(UnmanagedType.BStr)] string Attribut]
		{
			[DispId(0x60020000)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[DispId(0x60020000)]
			[param: In, MarshalAs(UnmanagedType.Struct)]
			set;
		}
		/// <summary>
		///  A collection of all lanes. 
		/// </summary>

		[DispId(0x60030000)]
		ILaneContainer Lanes
		{
			[DispId(0x60030000)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
