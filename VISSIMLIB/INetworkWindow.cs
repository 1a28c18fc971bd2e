using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	// Summary: The main network window of Vissim, which allows for example zooming 

	[ComImport]
	[Guid("B555138D-417E-4F0E-B7AB-36BAA2440A0D")]
	[TypeIdentifier]
	public interface INetworkWindow : IObjectBase
	{
		/// <summary>
		/// Gets or sets an attribute of network window.
		/// </summary>
		///
		/// <value>The value of the attribute of the network window.</value>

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
		/// Zoom the network plan's current view to the rectangle that is specified.
		/// </summary>
		///
		/// <param name="X1"> X coordinate of lower left corner (in map units e.g. metres). </param>
		/// <param name="Y1"> Y coordinate of lower left corner (in map units e.g. metres).</param>
		/// <param name="X2"> X coordinate of upper right corner (in map units e.g. metres).</param>
		/// <param name="Y2"> Y coordinate of upper right corner (in map units e.g. metres).</param>

		[DispId(0x60030003)]
		void ZoomTo([In] double X1, [In] double Y1, [In] double X2, [In] double Y2);
	}
}
