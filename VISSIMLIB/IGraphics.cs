using System;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	// Summary: The basic graphics object for accessing graphical components of Vissim.

	[ComImport]
	[Guid("B599E8F7-FB7A-43AE-8433-C6110DD34603")]
	[TypeIdentifier]
	public interface IGraphics : IObjectBase
	{
		/// <summary>
		///  Gets the current, i.e. active, window for displaying the road network. 
		/// </summary>

		[DispId(0x60030000)]
		INetworkWindow CurrentNetworkWindow
		{
			[DispId(0x60030000)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
